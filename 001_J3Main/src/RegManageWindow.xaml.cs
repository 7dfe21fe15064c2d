using System.Windows;
using MjLib;

namespace J3Main
{
    /// <summary>
    /// 제품등록 관리자 : 현재 등록 상태를 보여 주고, 사용자가 입력한 인증번호를 options 의 "Serialnum" 에
    /// 저장한다. 인증번호의 확인은 다음 시작 때 LoginWindow 가 하며, 이 창은 키를 만들거나 검사를 통과시키지
    /// 않는다 (GVar.License 는 바꾸지 않는다).
    /// </summary>
    public partial class RegManageWindow : Window
    {
        /// <summary>
        /// 등록 대상 (BASIC : 프로그램 기본 인증번호)
        /// </summary>
        public enum RegMode
        {
            BASIC
        }

        private RegMode m_regMode;
        private bool m_isReadOnly;

        /// <param name="_regMode">등록 대상</param>
        /// <param name="_isReadOnly">true 이면 등록 상태만 보여 주고 인증번호를 받지 않는다</param>
        public RegManageWindow(RegMode _regMode, bool _isReadOnly)
        {
            InitializeComponent();

            m_regMode = _regMode;
            m_isReadOnly = _isReadOnly;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            txtAppVer.Text = GVar.AppVer;
            txtUserType.Text = GVar.License.IsDemoUser ? "체험판" : "정품";
            txtRegisterId.Text = GVar.ConfigDB.GetValue("mjmemberid", "", false);
            txtSerialNum.Text = GVar.ConfigDB.GetValue("Serialnum", "", false);

            txtSerialNum.IsReadOnly = m_isReadOnly;
            btnSave.IsEnabled = !m_isReadOnly;
            txtSerialNum.Focus();
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            string serialNum = txtSerialNum.Text.Trim();
            if (serialNum == string.Empty)
            {
                MsgBox.ShowInformation("인증번호를 입력하십시오.");
                txtSerialNum.Focus();
                return;
            }

            if (m_regMode == RegMode.BASIC && GVar.ConfigDB.SetValue("Serialnum", serialNum))
            {
                MsgBox.ShowInformation("인증번호를 저장했습니다.\n\n프로그램을 다시 시작하면 인증번호를 확인합니다.");
                Close();
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
