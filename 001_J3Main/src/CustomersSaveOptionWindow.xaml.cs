/*
 * Edits a single customer-management VAT setting through four radio buttons, backed by the
 * IConfigManager passed in. On load the stored value (default "1") selects a button. Save writes
 * it back through the helper only when the checked button's tag differs from the stored value.
 * Closing with unsaved changes asks for confirmation.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using MjLib;
using MjWpfForms;

using J3Main.Properties;
using J3Main.BaseClasses;
using J3Main.Modules;

namespace J3Main {
	/// <summary>
	/// CustomersSaveOptionWindow.xaml에 대한 상호 작용 논리
	/// </summary>
	public partial class CustomersSaveOptionWindow : Window {
		private OptionWindowHelper m_helper;
        
		private IConfigManager m_cfgForm;
        
		/// <summary>
		/// The helper loads and saves through this array, and IsChanged reads the checked button's
		/// Tag from it.
		/// </summary>
		private RadioButton[] m_VatRadioArr;
        
        public CustomersSaveOptionWindow(IConfigManager _cfgForm) {
            InitializeComponent();
			m_helper = new OptionWindowHelper( _cfgForm);
			m_cfgForm = _cfgForm;
			m_VatRadioArr = new RadioButton[] { radioVat1,radioVat2,radioVat3,radioVat4 };
        }

		void Window_Loaded(object sender, RoutedEventArgs e) {
            // If the shared load step fails, the window closes before any button is selected.
            if (!GMod.WindowLoadedCommon(this, m_cfgForm)) {
                Close();
                return;
            }
            
			InitControls();
		}

		void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
			// The prompt is skipped after a successful save, since DialogResult is then true;
			// answering No also skips WindowClosingCommon.
			if (DialogResult != true && IsChanged()) {
				if (MsgBox.ShowYesNo(this, Properties.Resources.MSG_NOT_SAVED_CLOSE, "", false) == MessageBoxResult.No) {
					e.Cancel = true;
					return;
				}
			}
            
			GMod.WindowClosingCommon(this, m_cfgForm);
		}
		
		void Window_PreviewKeyDown(object sender, KeyEventArgs e) {
			switch (e.Key) {
				case Key.F2:
					// Only an unmodified F2 saves; Ctrl+F2 and similar pass through.
					if (e.KeyboardDevice.Modifiers ==  ModifierKeys.None) {
						ControlsUtil.PerformClick(btnSave);
						e.Handled = true;
					}					
					break;
			}
		}
		
		void btnSave_Click(object sender, RoutedEventArgs e) {
			if (!IsChanged()) {
				MsgBox.ShowInformation("수정된 내용이 없습니다.", "");
				return;
			}
			
			if (!SaveSettings()) return;
			
			FloatMsg.Show(Properties.Resources.MSG_SAVE_SUCC, Owner);
			
			DialogResult = true;
		}

		private bool InitControls() {
			LoadSettings();
						
			return true;
		}
		
		private void LoadSettings() {
			m_helper.LoadSettingRadioButton( m_VatRadioArr, "거래처관리설정_VAT구분", "1" );
		}
		
		private bool IsChanged() {
			// The default "1" matches LoadSettings, so a missing key compares as "1".
			if (m_cfgForm.GetValue( "거래처관리설정_VAT구분", "1") != ControlsUtil.GetCheckedRadioButtonTag( m_VatRadioArr )) { return true; }

			return false;
		}
	
		private bool IsValid() {
			return true;
		}
		
		private bool SaveSettings() {
			if (!IsValid()) return false;
			m_helper.SaveSettingRadioButton( m_VatRadioArr, "거래처관리설정_VAT구분" );
			
			return true;
		}
	}
}
