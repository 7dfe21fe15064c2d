namespace J3Main
{
    [System.ComponentModel.DesignTimeVisible(false)]
    public partial class CustomerBalanceOptionWindow : System.Windows.Window
    {
        private MjLib.IConfigManager m_cfgForm;
        private bool isModified = false;
        private bool[] isChecked = new bool[7];


        public CustomerBalanceOptionWindow(MjLib.IConfigManager cfgForm)
        {
            InitializeComponent();
            
            this.m_cfgForm = cfgForm;
        }

        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            this.chk1.IsChecked = this.isChecked[0] = bool.Parse(this.m_cfgForm.GetValue("미수_미불금현황_지연일계산", "False"));
            this.chk2.IsChecked = this.isChecked[1] = bool.Parse(this.m_cfgForm.GetValue("미수_미불금현황_잔액0포함", "False"));
            this.chk3.IsChecked = this.isChecked[2] = bool.Parse(this.m_cfgForm.GetValue("미수_미불금현황_양거래업체제외", "False"));
            this.chk4.IsChecked = this.isChecked[3] = bool.Parse(this.m_cfgForm.GetValue("미수_미불금현황_숨김업체제외", "False"));
            this.chk5.IsChecked = this.isChecked[4] = bool.Parse(this.m_cfgForm.GetValue("미수_미불금현황_무거래업체제외", "False"));
            this.chk6.IsChecked = this.isChecked[5] = bool.Parse(this.m_cfgForm.GetValue("미수_미불금현황_연락처숨김", "False"));
            this.chk7.IsChecked = this.isChecked[6] = bool.Parse(this.m_cfgForm.GetValue("미수_미불금현황_입금건거래번호연결", "False"));
            this.cmbDelayType.SelectedIndex = int.Parse(this.m_cfgForm.GetValue("미수_미불금현황_지연일계산기준", "0"));
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (this.DialogResult != true && this.isModified)
            {
                if (MjLib.MsgBox.ShowYesNo(this, J3Main.Properties.Resources.MSG_NOT_SAVED_CLOSE, MjLib.ApplicationDetails.ProductName, false) == System.Windows.MessageBoxResult.No)
                {
                    e.Cancel = true;
                }
            }
        }

        private void btnClose_Click(object sender, System.Windows.RoutedEventArgs e)
        {
        }

        private void btnSave_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.m_cfgForm.SetValue("미수_미불금현황_지연일계산", this.isChecked[0].ToString());
            this.m_cfgForm.SetValue("미수_미불금현황_잔액0포함", this.isChecked[1].ToString());
            this.m_cfgForm.SetValue("미수_미불금현황_양거래업체제외", this.isChecked[2].ToString());
            this.m_cfgForm.SetValue("미수_미불금현황_숨김업체제외", this.isChecked[3].ToString());
            this.m_cfgForm.SetValue("미수_미불금현황_무거래업체제외", this.isChecked[4].ToString());
            this.m_cfgForm.SetValue("미수_미불금현황_연락처숨김", this.isChecked[5].ToString());
            this.m_cfgForm.SetValue("미수_미불금현황_입금건거래번호연결", this.isChecked[6].ToString());
            this.m_cfgForm.SetValue("미수_미불금현황_지연일계산기준", this.cmbDelayType.SelectedIndex.ToString());
            
            this.isModified = false;
            MjWpfForms.FloatMsg.Show(J3Main.Properties.Resources.MSG_SAVE_SUCC, this.Owner);

            this.DialogResult = true;
        }

        private void CheckBox_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            int index = int.Parse(((System.Windows.Controls.CheckBox)sender).Tag.ToString());
            this.isChecked[index] = ((System.Windows.Controls.CheckBox)sender).IsChecked.Value;
            this.isModified = true;
        }

        private void Window_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            switch (e.Key)
            {
                case System.Windows.Input.Key.F2:
                    if (e.KeyboardDevice.Modifiers == System.Windows.Input.ModifierKeys.None)
                    {
                        J3Main.Modules.ControlsUtil.PerformClick(this.btnSave);
                        e.Handled = true;
                    }
                    break;
            }
        }

        public bool[] GetCheckValue()
        {
            return this.isChecked;
        }
    }
}
