/*
 * Switches the session to a different employee account without restarting the program. On load,
 * the combo box is filled with every visible employee login id and the current user's id is
 * preselected. On the Login button, the input is checked, the employee code whose login id and
 * SHA-256 password hash match is looked up, and that code is handed to GMod.LoadLoginUserInfo. The
 * dialog reports success through DialogResult only when all of these steps succeed.
 */
using MjLib;
using MjLib.DB;
using MjWpfControls;
using MjWpfForms;
using J3Main.Modules;
using J3Main.Properties;
using J3Main.Modules;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace J3Main
{
    /// <summary>
    /// LoginOtherIdWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class LoginOtherIdWindow : Window
    {
        public LoginOtherIdWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            FillUserIds();

            this.cmbUserID.Text = GVar.LoginUser.UserID;
            // The editable text box exists only inside the ComboBox template, so it is found by
            // its template part name after load; if it is not found, casing is left as typed.
            TextBox tb = this.cmbUserID.Template.FindName("PART_EditableTextBox", this.cmbUserID) as TextBox;
            if (tb != null)
                tb.CharacterCasing = CharacterCasing.Upper;

            this.cmbUserID.Focus();
        }

        private void FillUserIds()
        {
            // Hidden employees and rows with an empty login id are left out, sorted by id.
            string strSql = "SELECT login_id FROM employees WHERE hidden = 0 AND login_id<>'' ORDER BY login_id";
            DataTable dt = GVar.Db.GetDataTable(strSql, true, false);

            // Binding the DataView with DisplayMemberPath shows each row's login_id text as an
            // item.
            this.cmbUserID.ItemsSource = dt.DefaultView;
            this.cmbUserID.DisplayMemberPath = "login_id";
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                Close();
        }

        private void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            if (this.cmbUserID.Text == string.Empty)
            {
                MessageBox.Show("아이디를 입력해 주십시요.");
                this.cmbUserID.Focus();
                return;
            }

            // The comparison ignores case, so "abc" against a current "ABC" is rejected as the
            // same account.
            if (string.Compare(this.cmbUserID.Text, GVar.LoginUser.UserID, true) == 0)
            {
                MessageBox.Show("현재 로그인 한 ID와 동일합니다.");
                this.cmbUserID.Focus();
                return;
            }

            if (!IsLoginOk())
            {
                MessageBox.Show("아이디와 암호가 일치하지 않거나, 사용중단 된 아이디입니다.", "로그인 실패");
                this.txtPassword.Focus();
                return;
            }

            FloatMsg.Show("다른 ID로 로그인하였습니다.");
            // Setting DialogResult on a window opened with ShowDialog closes it and returns true
            // to the caller.
            this.DialogResult = true;
        }

        private bool IsLoginOk()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT e.code FROM employees e");
            sb.Append(" WHERE e.hidden=0");
            sb.AppendFormat(" AND e.login_id = '{0}'", GVar.Db.AddSlashes(this.cmbUserID.Text));
            // The stored login_passwd must be in the same text form that Crypto.GetSHA256Hash
            // yields, or no row will match.
            sb.AppendFormat(" AND e.login_passwd = '{0}'", Crypto.GetSHA256Hash(this.txtPassword.Password));
            string strSql = sb.ToString();

            System.Data.Common.DbDataReader sqlReader;
            // A failed query is reported to the caller as a failed login.
            if (!GVar.Db.ExecuteReader(strSql, out sqlReader, true)) return false;

            // No row means a wrong id or password, or a hidden employee; the reader is closed on
            // this path as well.
            if (!sqlReader.Read())
            {
                sqlReader.Close();
                return false;
            }

            // The reader is closed before the user info is loaded, and the final result depends on
            // LoadLoginUserInfo succeeding too.
            int employeeCode = (int)sqlReader["code"];
            sqlReader.Close();

            return GMod.LoadLoginUserInfo(employeeCode);
        }

        private void txtPassword_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter in the password box runs the same path as clicking Login.
                ControlsUtil.PerformClick(this.btnLogin);
                e.Handled = true;
                return;
            }
        }

        private void txtPassword_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            this.txtPassword.SelectAll();
        }

        private void txtPassword_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) // 처음에만 전체선택 된 상태로 바꾸기
        {
            ControlsUtil.PreviewMouseLeftButtonDownCommon(sender, e);
        }

        private void txtPassword_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            ControlsUtil.MyMoveFocus(sender, e, false);
        }
    }
}
