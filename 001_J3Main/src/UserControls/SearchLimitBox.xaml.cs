using System.Windows;
using System.Windows.Controls;
using MjLib;

namespace J3Main.UserControls
{
    /// <summary>
    /// 검색결과 제한 : 체크되어 있으면 조회 건수를 입력한 건수까지로 제한한다.
    /// 설정은 폼 구성정보에 컨트롤 이름(Name)으로 저장된다.
    /// </summary>
    public partial class SearchLimitBox : UserControl
    {
        private const int DEFAULT_LIMIT = 100;

        private IConfigManager m_cfgForm;

        public SearchLimitBox()
        {
            InitializeComponent();
            txtLimit.Text = DEFAULT_LIMIT.ToString();
        }

        public bool IsChecked
        {
            get { return chkLimit.IsChecked == true; }
        }

        /// <summary>
        /// 제한 건수 (1 이상의 숫자가 아니면 기본값)
        /// </summary>
        public int GetIntValue()
        {
            int limit;
            return (int.TryParse(txtLimit.Text, out limit) && limit > 0) ? limit : DEFAULT_LIMIT;
        }

        /// <summary>
        /// 저장된 설정을 불러온다. 이후 변경은 같은 구성정보에 저장된다.
        /// </summary>
        public void Setting(IConfigManager _cfgForm)
        {
            m_cfgForm = _cfgForm;
            chkLimit.IsChecked = _cfgForm.GetValue(Name + "_IsChecked", false.ToString()) == true.ToString();
            txtLimit.Text = _cfgForm.GetValue(Name + "_Limit", DEFAULT_LIMIT.ToString());
        }

        private void chkLimit_Click(object sender, RoutedEventArgs e)
        {
            if (m_cfgForm != null)
                m_cfgForm.SetValue(Name + "_IsChecked", IsChecked.ToString());
        }

        private void txtLimit_LostFocus(object sender, RoutedEventArgs e)
        {
            txtLimit.Text = GetIntValue().ToString();
            if (m_cfgForm != null)
                m_cfgForm.SetValue(Name + "_Limit", txtLimit.Text);
        }
    }
}
