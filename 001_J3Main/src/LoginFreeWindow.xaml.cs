/*
 * A dialog that switches the session to another employee account by login ID alone. On load it
 * lists the login IDs of visible employees, leaving out empty IDs and the current user's ID.
 * Clicking an ID looks up that employee's code, and GMod.LoadLoginUserInfo reloads the login user.
 * On success DialogResult becomes true.
 */
using System;
using System.Windows;
using System.Windows.Input;
using MjLib;

namespace J3Main
{

    public partial class LoginFreeWindow : Window
    {

        #region LoginFreeWindow - 윈도우 관련 메소드

        public LoginFreeWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            FillUserIds();
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
        }
        #endregion

        #region LoginFreeWindow - 데이터 관련 메소드
        /// <summary>
        /// Doubles single quotes so the value can sit inside a quoted SQL literal, so a'b becomes
        /// a''b; null is returned unchanged.
        /// </summary>
        private static string EscapeSql(string _value)
        {
            return _value == null ? _value : _value.Replace("'", "''");
        }

        private void FillUserIds()
        {
            string query = string.Format("SELECT login_id FROM employees WHERE hidden = 0 AND login_id NOT IN ('', '{0}') ORDER BY login_id", EscapeSql(GVar.LoginUser.UserID));
            System.Data.DataTable dtIDs = GVar.Db.GetDataTable(query, true, false);

            lstUserID.ItemsSource = dtIDs.DefaultView;
            lstUserID.DisplayMemberPath = "login_id";
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape) this.Close();
        }

        private void DoLogin(string _loginID)
        {
            // Case-insensitive comparison, so the current ID in any letter case is refused.
            if (string.Compare(_loginID, GVar.LoginUser.UserID, true) == 0)
            {
                MessageBox.Show("현재 로그인 한 ID와 동일합니다.");
                return;
            }

            if (IsLoginOk(_loginID) == false)
            {
                MessageBox.Show("로그인을 실패하였습니다.", "로그인 실패");
                return;
            }

            MjWpfForms.FloatMsg.Show("다른 ID로 로그인하였습니다.");
            DialogResult = true;
        }

        private bool IsLoginOk(string _loginID)
        {
            System.Text.StringBuilder query = new System.Text.StringBuilder();
            query.Append("SELECT e.code FROM employees e");
            query.Append(" WHERE e.hidden=0");
            query.AppendFormat(" AND e.login_id = '{0}'", EscapeSql(_loginID));

            string sqlSelect = query.ToString();

            System.Data.Common.DbDataReader reader;

            // The reader is closed on both paths after a successful ExecuteReader.
            if (GVar.Db.ExecuteReader(sqlSelect, out reader, true) == false)
                return false;

            if (!reader.Read())
            {
                reader.Close();
                return false;
            }

            // Only the first matching employee is used, and the cast expects an int code column.
            int userCode = (int)reader["code"];
            reader.Close();

            return GMod.LoadLoginUserInfo(userCode);
        }
        #endregion

        #region LoginFreeWindow - 마우스 키보드 관련 이벤트 핸들러
        private void lstUserID_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Maps the pressed element to its ListBoxItem; a press on empty list space gives null
            // and is ignored, and a single press on an item starts the login.
            var item = System.Windows.Controls.ItemsControl.ContainerFromElement(lstUserID, e.OriginalSource as DependencyObject) as System.Windows.Controls.ListBoxItem;

            if (item != null)
            {
                var row = item.DataContext as System.Data.DataRowView;

                if (row == null) return;

                DoLogin(row["login_id"].ToString());
            }
        }
        #endregion LoginFreeWindow - 마우스 키보드 관련 이벤트 핸들러
    }
}
