using System.Windows;

namespace J3Main
{
    /// <summary>
    /// 정품등록 안내창 : 등록은 등록도우미(AppAssistNet)가 맡고, 이 창은 현재 등록 상태(GVar.License)를
    /// 보여 줄 뿐 등록이나 인증 검사를 하지 않는다.
    /// </summary>
    public partial class RegistrationWindow : Window
    {
        /// <summary>
        /// 등록할 제품번호 (등록도우미에 넘긴 값)
        /// </summary>
        public int m_iAppid;

        public RegistrationWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            txtAppId.Text = m_iAppid.ToString();
            txtUserType.Text = GVar.License.IsDemoUser ? "체험판" : "정품";
            txtRegisterId.Text = GVar.License.RegisterID;
            txtRegisterName.Text = GVar.License.RegisterName;
            txtExpiration.Text = GVar.License.ExpirationDate.ToString("yyyy-MM-dd");
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
