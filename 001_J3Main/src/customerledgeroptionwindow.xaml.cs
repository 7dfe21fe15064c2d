/*
 * A dialog that edits the ledger view options kept in the supplied config store. On load it reads
 * each "매입_매출처원장_" key into both a checkbox and the isChecked array. Clicks update only the array
 * and the caller's grid, and Save writes the array and print title back to config. The caller can
 * read the live array and title through the getters, and is prompted before losing unsaved changes
 * on close.
 */
using J3Main.Modules;
using J3Main.Properties;
using MjLib;
using MjWpfControls;
using MjWpfForms;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace J3Main
{
    /// <summary>
    /// Interaction logic for CustomerLedgerOptionWindow.xaml
    /// </summary>
    public partial class CustomerLedgerOptionWindow : Window
    {
        IConfigManager m_cfgForm;
        /// <summary>
        /// Slot i matches the checkbox whose Tag is i, so chk6 is slot 5; Load and Save use the
        /// same key for each slot, and slots 3 and 8 are not read from or written to config here.
        /// </summary>
        private bool[] isChecked = new bool[15];      // 옵션 체크여부
        MjDataGrid m_Grid;
        /// <summary>
        /// Set by any checkbox click and cleared by Save; Window_Closing uses it to decide whether
        /// to warn.
        /// </summary>
        bool isModified = false;
        BizMode m_BizMode;

        public CustomerLedgerOptionWindow(MjDataGrid grid, IConfigManager cfgForm, BizMode _bizMode)
        {
            InitializeComponent();

            m_Grid = grid;
            m_cfgForm = cfgForm;
            m_BizMode = _bizMode;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // bool.Parse accepts "True"/"False" in any case and throws on any other stored text; a
            // missing key falls back to "False".
            this.chk1.IsChecked = (isChecked[0] = bool.Parse(m_cfgForm.GetValue("매입_매출처원장_일계생략", "False")));
            this.chk2.IsChecked = (isChecked[1] = bool.Parse(m_cfgForm.GetValue("매입_매출처원장_월계생략", "False")));
            this.chk3.IsChecked = (isChecked[2] = bool.Parse(m_cfgForm.GetValue("매입_매출처원장_업체계생략", "False")));
            this.chk5.IsChecked = (isChecked[4] = bool.Parse(m_cfgForm.GetValue("매입_매출처원장_건별잔액숨김", "False")));
            this.chk6.IsChecked = (isChecked[5] = bool.Parse(m_cfgForm.GetValue("매입_매출처원장_거래번호별조회", "False")));
            this.chk7.IsChecked = (isChecked[6] = bool.Parse(m_cfgForm.GetValue("매입_매출처원장_일별빈줄삽입", "False")));
            this.chk8.IsChecked = (isChecked[7] = bool.Parse(m_cfgForm.GetValue("매입_매출처원장_거래처별빈줄삽입", "False")));
            this.chk10.IsChecked = (isChecked[9] = bool.Parse(m_cfgForm.GetValue("매입_매출처원장_메일전송시비고숨김", "False")));
            this.chk11.IsChecked = (isChecked[10] = bool.Parse(m_cfgForm.GetValue("매입_매출처원장_무거래업체숨김", "False")));
            this.chk12.IsChecked = (isChecked[11] = bool.Parse(m_cfgForm.GetValue("매입_매출처원장_숨김업체포함", "False")));
            this.chk13.IsChecked = (isChecked[12] = bool.Parse(m_cfgForm.GetValue("매입_매출처원장_명세표발행분조회", "False")));
            this.chk14.IsChecked = (isChecked[13] = bool.Parse(m_cfgForm.GetValue("매입_매출처원장_계산서발행분조회", "False")));
            this.chk15.IsChecked = (isChecked[14] = bool.Parse(m_cfgForm.GetValue("매입_매출처원장_인쇄시거래처명포함", "False")));
            this.txtPrintTitle.Text = m_cfgForm.GetValue("매입_매출처원장_인쇄제목", "");
            // In SALE mode chk6 and chk13 are greyed out, but their loaded values stay in the
            // array and are saved back unchanged.
            if (m_BizMode == BizMode.SALE)
            {
                this.chk6.IsEnabled = false;
                this.chk13.IsEnabled = false;
            }

        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Save sets DialogResult to true, so closing after a save never asks; otherwise a No
            // answer cancels the close and the dialog stays open.
            if (this.DialogResult != true && isModified && MsgBox.ShowYesNo(Properties.Resources.MSG_NOT_SAVED_CLOSE, ApplicationDetails.ProductName, false) == MessageBoxResult.No)
                e.Cancel = true;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Values come from the array rather than the checkboxes, so only clicked changes or
            // loaded values are stored.
            m_cfgForm.SetValue("매입_매출처원장_일계생략", isChecked[0].ToString());
            m_cfgForm.SetValue("매입_매출처원장_월계생략", isChecked[1].ToString());
            m_cfgForm.SetValue("매입_매출처원장_업체계생략", isChecked[2].ToString());
            m_cfgForm.SetValue("매입_매출처원장_건별잔액숨김", isChecked[4].ToString());
            m_cfgForm.SetValue("매입_매출처원장_거래번호별조회", isChecked[5].ToString());
            m_cfgForm.SetValue("매입_매출처원장_일별빈줄삽입", isChecked[6].ToString());
            m_cfgForm.SetValue("매입_매출처원장_거래처별빈줄삽입", isChecked[7].ToString());
            m_cfgForm.SetValue("매입_매출처원장_메일전송시비고숨김", isChecked[9].ToString());
            m_cfgForm.SetValue("매입_매출처원장_무거래업체숨김", isChecked[10].ToString());
            m_cfgForm.SetValue("매입_매출처원장_숨김업체포함", isChecked[11].ToString());
            m_cfgForm.SetValue("매입_매출처원장_명세표발행분조회", isChecked[12].ToString());
            m_cfgForm.SetValue("매입_매출처원장_계산서발행분조회", isChecked[13].ToString());
            m_cfgForm.SetValue("매입_매출처원장_인쇄시거래처명포함", isChecked[14].ToString());
            m_cfgForm.SetValue("매입_매출처원장_인쇄제목", this.txtPrintTitle.Text);

            isModified = false;
            FloatMsg.Show(Properties.Resources.MSG_SAVE_SUCC, Owner);
            // Setting DialogResult closes a window shown with ShowDialog and tells the caller the
            // options were saved.
            this.DialogResult = true;
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            // The Tag must parse as an integer from 0 to 14, or int.Parse or the array index
            // throws.
            int i = int.Parse((sender as CheckBox).Tag.ToString());
            // IsChecked.Value throws if the box is ever left in the indeterminate (null) state.
            isChecked[i] = (sender as CheckBox).IsChecked.Value;
            isModified = true;

            // 만약 인쇄항목이 바뀌면 조회내용을 초기화시킨다.
            if (i != 14)
                m_Grid.ItemsSource = null;

            // 거래번호별 조회인 경우 dealnum 컬럼을 Visible 시킨다.
            if (i == 5)
            {
                if (isChecked[5])
                    m_Grid.Columns["dealnum"].Visible = true;
                else
                    m_Grid.Columns["dealnum"].Visible = false;
            }
        }

        /// <summary>
        /// PreviewKeyDown fires before the focused control sees the key, so F2 saves even while
        /// typing in the title box; Ctrl+F2 or Shift+F2 are ignored.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.F2:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        btnSave.PerformClick();
                        // Marking the key handled stops F2 from reaching other handlers after the
                        // save.
                        e.Handled = true;
                    }
                    break;
            }
        }

        public bool[] GetCheckValue()
        {
            // The array itself is returned, so the caller sees later clicks and any changes it
            // makes reach this window.
            return isChecked;
        }

        public string GetPrintTitle()
        {
            // Returns the text box contents, which may differ from the stored title if the dialog
            // closed without saving.
            return this.txtPrintTitle.Text;
        }

        public void SetCheckShowOnlyTaxNo(bool _ischecked)
        {
            // Writes config directly; isChecked[13] and chk14 are not updated, so a later Save in
            // this window writes the array value over it.
            m_cfgForm.SetValue("매입_매출처원장_계산서발행분조회", _ischecked.ToString());
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            // Only the text box is cleared; the stored title changes on Save.
            this.txtPrintTitle.Text = string.Empty;
        }
    }
}
