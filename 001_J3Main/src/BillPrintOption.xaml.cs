/*
 * Edits the bill printing options, all read from and written back to the parent form's config
 * store except the printer name, which lives in application Settings. InitControls fills every
 * control from stored values when the window loads. Combo, radio and check changes are written the
 * moment they happen, margins and printer only when Save runs, and grid column widths plus the
 * account text only while the window is closing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using J3Main.Modules;
using J3Main.Properties;
using MjLib;
using MjWpfForms;

namespace J3Main
{
    public partial class BillPrintOptionWindow : Window
    {
        /// <summary>
        /// Shared store for every option key used here; all reads and writes in this window go
        /// through it.
        /// </summary>
        IConfigManager m_cfgForm;
        /// <summary>
        /// Fetched by the form's ID and used only to style dataGrid1.
        /// </summary>
        IConfigManager m_cfgGrid;

        /// <summary>
        /// Indexed by grid column position in InitControls, so the grid must have at most ten
        /// columns.
        /// </summary>
        double[] columnWidth = new double[10];

        // 1.생성자 ------------------------------------------------------
        public BillPrintOptionWindow(IConfigManager _parentCfgForm)
        {
            InitializeComponent();

            m_cfgForm = _parentCfgForm;
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());
        }

        // 1.Form Event --------------------------------------------------
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // If the common setup or InitControls reports failure, the window closes before
            // showing any options.
            if (!GMod.WindowLoadedCommon(this, m_cfgForm)) { Close(); return; }

            if (!InitControls()) { Close(); return; }
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            GMod.WindowClosingCommon(this, m_cfgForm);

            // 그리드
            dataGrid1.MjSaveLayout();
            // Keys use a 1-based suffix, so column 0 is stored under the key ending in 1, matching
            // what InitControls reads; ActualWidth keeps widths the user dragged.
            for (int i = 0; i < dataGrid1.Columns.Count; i++)
                m_cfgForm.SetValue("청구서_칼럼길이" + (i + 1), dataGrid1.Columns[i].ActualWidth.ToString());

            // 계좌번호 문자
            m_cfgForm.SetValue("청구서_계좌번호텍스트", txtAccount.Text);
        }

        /// <summary>
        /// Both shortcuts act only with no modifier held, and go through PerformClick so the same
        /// click handlers run as for the mouse.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.F2:
                    if (e.KeyboardDevice.Modifiers != ModifierKeys.None) break;
                    ControlsUtil.PerformClick(btnSave);
                    e.Handled = true;
                    break;

                case Key.Escape:
                    if (e.KeyboardDevice.Modifiers != ModifierKeys.None) break;
                    ControlsUtil.PerformClick(btnClose);
                    e.Handled = true;
                    break;
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        // 2.Control Event -----------------------------------------------
        private void RadioButton_Click(object sender, RoutedEventArgs e)
        {
            // The radio Tag must be integer text; the chosen mode is stored at once, and a Tag
            // other than 0 or 1 is stored but leaves the text box unchanged.
            int invoice_type = int.Parse(((RadioButton)sender).Tag.ToString());
            m_cfgForm.SetValue("청구서_계좌번호입력구분", invoice_type.ToString());
            switch (invoice_type)
            {
                case 0:
                    if (!txtAccount.IsEnabled) txtAccount.IsEnabled = true;
                    txtAccount.Focus();
                    break;
                case 1:
                    txtAccount.IsEnabled = false;
                    break;
            }
        }

        // 3.Private -----------------------------------------------------
        private bool InitControls()
        {
            // 줄 높이
            List<KeyValuePair<int, string>> listRowHeight = new List<KeyValuePair<int, string>>();
            // Every key is 0 because only SelectedIndex is stored; a stored "3" selects the "24"
            // entry.
            listRowHeight.Add(new KeyValuePair<int, string>(0, "11"));
            listRowHeight.Add(new KeyValuePair<int, string>(0, "12"));
            listRowHeight.Add(new KeyValuePair<int, string>(0, "14"));
            listRowHeight.Add(new KeyValuePair<int, string>(0, "24"));
            listRowHeight.Add(new KeyValuePair<int, string>(0, "36"));
            cmbRowHeight.ItemsSource = listRowHeight;
            cmbRowHeight.SelectedIndex = int.Parse(m_cfgForm.GetValue("청구서_줄높이", "0"));

            // 폰트 크기
            List<KeyValuePair<int, string>> listFontCBB = new List<KeyValuePair<int, string>>();
            // Builds sizes 8 to 14 with key i - 8, so a stored index of 2 selects size 10.
            for (int i = 8; i < 15; i++)
            {
                listFontCBB.Add(new KeyValuePair<int, string>(i - 8, i.ToString()));
            }
            cmbFontSize.ItemsSource = listFontCBB;
            cmbFontSize.SelectedIndex = int.Parse(m_cfgForm.GetValue("청구서_상호폰트크기", "0"));

            // 그리드 - 칼럼폭
            dataGrid1.SetMjStyle(m_cfgGrid, this, MjWpfControls.MjDataGrid.MjDataGridStyle.Static);
            // Each column has its own default width, used when no value has been saved yet.
            columnWidth[0] = double.Parse(m_cfgForm.GetValue("청구서_칼럼길이1", "75"));
            columnWidth[1] = double.Parse(m_cfgForm.GetValue("청구서_칼럼길이2", "170"));
            columnWidth[2] = double.Parse(m_cfgForm.GetValue("청구서_칼럼길이3", "55"));
            columnWidth[3] = double.Parse(m_cfgForm.GetValue("청구서_칼럼길이4", "55"));
            columnWidth[4] = double.Parse(m_cfgForm.GetValue("청구서_칼럼길이5", "55"));
            columnWidth[5] = double.Parse(m_cfgForm.GetValue("청구서_칼럼길이6", "100"));
            columnWidth[6] = double.Parse(m_cfgForm.GetValue("청구서_칼럼길이7", "70"));
            columnWidth[7] = double.Parse(m_cfgForm.GetValue("청구서_칼럼길이8", "67"));
            columnWidth[8] = double.Parse(m_cfgForm.GetValue("청구서_칼럼길이9", "101"));
            columnWidth[9] = double.Parse(m_cfgForm.GetValue("청구서_칼럼길이10", "220"));
            for (int i = 0; i < dataGrid1.Columns.Count; i++)
            {
                dataGrid1.Columns[i].Width = columnWidth[i];
            }

            // 체크
            chkDailyPrint.IsChecked = bool.Parse(m_cfgForm.GetValue("청구서_출력시일별집계", false.ToString()));
            chkOnlyDealPrint.IsChecked = bool.Parse(m_cfgForm.GetValue("청구서_명세표발행분만", false.ToString()));

            // 계좌번호
            int invoice_type = int.Parse(m_cfgForm.GetValue("청구서_계좌번호입력구분", "0"));
            // Any stored value other than 0 selects the second radio and disables the text box, as
            // RadioButton_Click does for Tag 1.
            if (invoice_type == 0)
            {
                radioBtn1.IsChecked = true;
            }
            else
            {
                radioBtn2.IsChecked = true;
                txtAccount.IsEnabled = false;
            }
            txtAccount.Text = m_cfgForm.GetValue("청구서_계좌번호텍스트", "xx은행 000-00-000000 홍길동 송금 부탁드립니다.");

            // TextBox
            txtUpMargin.Text = m_cfgForm.GetValue("위쪽여백", "0");
            txtLeftMargin.Text = m_cfgForm.GetValue("왼쪽여백", "0");

            // Combobox
            foreach (String fPrinter in System.Drawing.Printing.PrinterSettings.InstalledPrinters)
            {
                cmbPrint_Setting.Items.Add(fPrinter);
            }
            // If the saved printer is not among the installed ones, SelectedItem stays null and
            // the system default queue's name is tried next.
            cmbPrint_Setting.SelectedItem = Settings.Default.Printer_BillPrint;
            if (cmbPrint_Setting.SelectedItem == null) { cmbPrint_Setting.SelectedItem = new LocalPrintServer().DefaultPrintQueue.FullName; }

            return true;
        }

        private void cmbRowHeight_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Setting SelectedIndex in InitControls raises this with no removed items, so the
            // initial load does not write the value back.
            if (e.RemovedItems.Count == 0) return;
            m_cfgForm.SetValue("청구서_줄높이", cmbRowHeight.SelectedIndex.ToString());
        }

        private void cmbFontSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0) return;
            m_cfgForm.SetValue("청구서_상호폰트크기", cmbFontSize.SelectedIndex.ToString());
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            // Tag 0 and 1 pick the config key; IsChecked.ToString() gives "True" or "False", which
            // bool.Parse in InitControls reads back.
            if (!(sender is CheckBox)) return;

            CheckBox invoice_type = (CheckBox)sender;

            switch (int.Parse(invoice_type.Tag.ToString()))
            {
                case 0:
                    m_cfgForm.SetValue("청구서_출력시일별집계", invoice_type.IsChecked.ToString());
                    break;
                
                case 1:
                    m_cfgForm.SetValue("청구서_명세표발행분만", invoice_type.IsChecked.ToString());
                    break;
            }
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Margins and printer are persisted only here; a null printer selection keeps the
            // previously saved name.
            m_cfgForm.SetValue("위쪽여백", txtUpMargin.Text.ToString());
            m_cfgForm.SetValue("왼쪽여백", txtLeftMargin.Text.ToString());
            Settings.Default.Printer_BillPrint = cmbPrint_Setting.SelectedItem?.ToString() ?? Settings.Default.Printer_BillPrint;
            Settings.Default.Save();
            FloatMsg.Show(Properties.Resources.MSG_SAVE_SUCC, Owner);
            // Setting DialogResult closes a window shown with ShowDialog, which then fires
            // Window_Closing and saves widths and account text.
            DialogResult = true;
        }
    }
}
