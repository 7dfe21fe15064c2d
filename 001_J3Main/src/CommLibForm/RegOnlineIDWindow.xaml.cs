using System.Windows;

namespace J3Main.CommLibForm
{
    /// <summary>
    /// 온라인 DB 인증에 쓸 회원 ID 입력 (ModDBKey.CheckOnlineCert 에서 ID 가 없을 때)
    /// </summary>
    public partial class RegOnlineIDWindow : Window
    {
        /// <summary>
        /// 입력한 회원 ID (취소하면 빈 문자열)
        /// </summary>
        public string m_sLogId = string.Empty;

        public RegOnlineIDWindow()
        {
            InitializeComponent();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            m_sLogId = txtLogId.Text.Trim();
            DialogResult = true;
        }
    }
}
