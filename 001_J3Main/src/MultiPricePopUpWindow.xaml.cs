/*
 * Small modal prompt that returns either a count or a value to apply, depending on the
 * MultPriceType passed to the constructor. The caller sets M_DefMType and M_iDefMType before the
 * window loads. M_DefMType chooses between free text entry and a combo selection, and M_iDefMType
 * sets the combo's initial index. btnOk validates the input, stores it in MultiNumber (SEARCH) or
 * SaveDate (SAVE), and closes with DialogResult true. The caller reads the result through the
 * ResultBox properties only after that.
 */
using System.Windows;
using System.Windows.Controls;
using J3Main.DbObject;
using J3Main.Modules;
using MjLib;


namespace J3Main
{
    public partial class MultiPricePopUpWindow : Window
    {
        public enum MultPriceType
        {
            SEARCH = 0,
            SAVE = 1,
        }

        private IConfigManager m_cfgForm;
        public bool M_DefMType;
        public int M_iDefMType;

        /// <summary>
        /// Chosen once in the constructor; Window_Loaded, btnOk_Click and txtCnt_KeyDown all switch
        /// on it.
        /// </summary>
        public MultPriceType m_MultPriceType { get; set; }

        private int MultiNumber;
        /// <summary>
        /// Holds the SAVE result: the parsed number in text mode, or the combo's selected index in
        /// combo mode.
        /// </summary>
        private double SaveDate;
        public int ResultBox_MultiNumber
        {
            get { return MultiNumber; }
        }
        public double ResultBox_SaveDate
        {
            get { return SaveDate; }
        }
        public MultiPricePopUpWindow(MultPriceType _MultPriceType)
        {
            InitializeComponent();
            m_MultPriceType = _MultPriceType;
            m_cfgForm = GMod.GetUserConfig(this.GetType().Name, BizConfigLocation.UserConfig);
            M_DefMType = false;
            M_iDefMType = 0;
        }
        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            if (GMod.WindowLoadedCommon(this, m_cfgForm) == false)
            {
                Close();
                return;
            }

            switch (m_MultPriceType)
            {
                case MultPriceType.SEARCH:
                    title1.Content = "다중단가 최대갯수를 직접 입력하세요.";
                    title2.Content = "(최대 255이하로 설정가능합니다.)";
                    break;
                case MultPriceType.SAVE:
                    title1.Content = "현재 선택된 칼럼(붉은색)의 모든값을 동시에 수정하는 기능입니다.\n적용할 값을 입력하세요.";
                    title2.Content = "※적용후 복구는 불가능합니다.";
                    // Only SAVE mode swaps between the text panel and the combo panel; SEARCH
                    // leaves their visibility unchanged.
                    if (M_DefMType == false)
                    {
                        dck_txt.Visibility = System.Windows.Visibility.Visible;
                        dck_combo.Visibility = System.Windows.Visibility.Collapsed;
                    }
                    else
                    {
                        dck_txt.Visibility = System.Windows.Visibility.Collapsed;
                        dck_combo.Visibility = System.Windows.Visibility.Visible;
                    }
                    break;
            }

            cmbDefMType.SelectedIndex = M_iDefMType;

            txtCnt.Focus();
        }
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            GMod.WindowClosingCommon(this, m_cfgForm);
        }

        private void btnOk_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The empty-input check follows M_DefMType, not the mode, so the combo is checked
            // whenever M_DefMType is true.
            if (M_DefMType == false)
            {
                if (txtCnt.Text == "")
                {
                    System.Windows.MessageBox.Show("적용할 값을 입력하십시오", "확인");
                    return;
                }
            }
            else
            {
                if (cmbDefMType.SelectedIndex == -1)
                {
                    System.Windows.MessageBox.Show("적용할 값을 선택하십시오", "확인");
                    return;
                }
            }

            switch (m_MultPriceType)
            {
                case MultPriceType.SEARCH:
                    int cnt;
                    // Accepts whole numbers from 0 to 254 inclusive. For example, 255 or -1 are
                    // rejected and focus returns to the text box.
                    if (!int.TryParse(txtCnt.Text, out cnt) || cnt > 254 || cnt < 0)
                    {
                        System.Windows.MessageBox.Show("최소0 ~ 최대254 까지 가능합니다!");
                        txtCnt.Focus();
                        return;
                    }
                    MultiNumber = cnt;
                    break;
                case MultPriceType.SAVE:
                    if (M_DefMType == false)
                    {
                        double val;
                        if (!double.TryParse(txtCnt.Text, out val))
                        {
                            System.Windows.MessageBox.Show("적용할 값을 입력하십시오", "확인");
                            txtCnt.Focus();
                            return;
                        }
                        SaveDate = val;
                    }
                    else
                    {
                        // In combo mode the stored value is the selected index, so the second
                        // entry gives 1.0.
                        SaveDate = cmbDefMType.SelectedIndex;
                    }
                    break;
            }
            // DialogResult is set only after validation passes; every early return leaves the
            // window open.
            DialogResult = true;
            Close();
        }
        private void txtCnt_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Enter)
            {
                switch (m_MultPriceType)
                {
                    case MultPriceType.SEARCH:
                        int cnt;
                        // SEARCH applies the same 0 to 254 range before submitting. SAVE submits
                        // directly and relies on btnOk_Click to validate.
                        if (int.TryParse(txtCnt.Text, out cnt) && cnt < 255 && cnt > -1)
                        {
                            ControlsUtil.PerformClick(btnOk); e.Handled = true;
                        }
                        else
                        {
                            System.Windows.MessageBox.Show("최소0 ~ 최대254 까지 가능합니다!");
                            txtCnt.Focus();
                        }
                        break;
                    case MultPriceType.SAVE:
                        ControlsUtil.PerformClick(btnOk); e.Handled = true;
                        break;
                }
            }
        }
    }
}
