namespace J3Main
{
    [System.ComponentModel.DesignTimeVisible(false)]
    public class CustomerBalanceOptionWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector
    {
        private MjLib.IConfigManager m_cfgForm;
        private bool isModified = false;
        private bool[] isChecked = new bool[7];

        internal System.Windows.Controls.GroupBox temp;
        internal System.Windows.Controls.CheckBox chk1;
        internal MjWpfControls.MjComboBox cmbDelayType;
        internal System.Windows.Controls.CheckBox chk2;
        internal System.Windows.Controls.CheckBox chk3;
        internal System.Windows.Controls.CheckBox chk4;
        internal System.Windows.Controls.CheckBox chk5;
        internal System.Windows.Controls.CheckBox chk6;
        internal System.Windows.Controls.CheckBox chk7;
        internal System.Windows.Controls.Button btnSave;
        internal System.Windows.Controls.Button btnClose;

        private bool _contentLoaded;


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

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/OffLineJego3CS;component/form/customerbalanceoptionwindow.xaml", System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    ((J3Main.CustomerBalanceOptionWindow)(target)).Loaded += new System.Windows.RoutedEventHandler(this.Window_Loaded);
                    ((J3Main.CustomerBalanceOptionWindow)(target)).Closing += new System.ComponentModel.CancelEventHandler(this.Window_Closing);
                    ((J3Main.CustomerBalanceOptionWindow)(target)).PreviewKeyDown += new System.Windows.Input.KeyEventHandler(this.Window_PreviewKeyDown);
                    return;
                case 2:
                    this.temp = ((System.Windows.Controls.GroupBox)(target));
                    return;
                case 3:
                    this.chk1 = ((System.Windows.Controls.CheckBox)(target));
                    
                    #line 25 "..\..\..\form\CustomerBalanceOptionWindow.xaml"
                    this.chk1.Click += new System.Windows.RoutedEventHandler(this.CheckBox_Click);
                    
                    #line default
                    #line hidden
                    return;
                case 4:
                    this.cmbDelayType = ((MjWpfControls.MjComboBox)(target));
                    return;
                case 5:
                    this.chk2 = ((System.Windows.Controls.CheckBox)(target));
                    
                    #line 33 "..\..\..\form\CustomerBalanceOptionWindow.xaml"
                    this.chk2.Click += new System.Windows.RoutedEventHandler(this.CheckBox_Click);
                    
                    #line default
                    #line hidden
                    return;
                case 6:
                    this.chk3 = ((System.Windows.Controls.CheckBox)(target));
                    
                    #line 35 "..\..\..\form\CustomerBalanceOptionWindow.xaml"
                    this.chk3.Click += new System.Windows.RoutedEventHandler(this.CheckBox_Click);
                    
                    #line default
                    #line hidden
                    return;
                case 7:
                    this.chk4 = ((System.Windows.Controls.CheckBox)(target));
                    
                    #line 38 "..\..\..\form\CustomerBalanceOptionWindow.xaml"
                    this.chk4.Click += new System.Windows.RoutedEventHandler(this.CheckBox_Click);
                    
                    #line default
                    #line hidden
                    return;
                case 8:
                    this.chk5 = ((System.Windows.Controls.CheckBox)(target));
                    
                    #line 41 "..\..\..\form\CustomerBalanceOptionWindow.xaml"
                    this.chk5.Click += new System.Windows.RoutedEventHandler(this.CheckBox_Click);
                    
                    #line default
                    #line hidden
                    return;
                case 9:
                    this.chk6 = ((System.Windows.Controls.CheckBox)(target));
                    
                    #line 44 "..\..\..\form\CustomerBalanceOptionWindow.xaml"
                    this.chk6.Click += new System.Windows.RoutedEventHandler(this.CheckBox_Click);
                    
                    #line default
                    #line hidden
                    return;
                case 10:
                    this.chk7 = ((System.Windows.Controls.CheckBox)(target));
                    
                    #line 47 "..\..\..\form\CustomerBalanceOptionWindow.xaml"
                    this.chk7.Click += new System.Windows.RoutedEventHandler(this.CheckBox_Click);
                    
                    #line default
                    #line hidden
                    return;
                case 11:
                    this.btnSave = ((System.Windows.Controls.Button)(target));
                    
                    #line 54 "..\..\..\form\CustomerBalanceOptionWindow.xaml"
                    this.btnSave.Click += new System.Windows.RoutedEventHandler(this.btnSave_Click);
                    
                    #line default
                    #line hidden
                    return;
                case 12:
                    this.btnClose = ((System.Windows.Controls.Button)(target));
                    
                    #line 55 "..\..\..\form\CustomerBalanceOptionWindow.xaml"
                    this.btnClose.Click += new System.Windows.RoutedEventHandler(this.btnClose_Click);
                    
                    #line default
                    #line hidden
                    return;
            }
            this._contentLoaded = true;
        }
    }
}
