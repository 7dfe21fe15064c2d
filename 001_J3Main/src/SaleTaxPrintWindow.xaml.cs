/*
 * Shows a modal dialog where the user picks how a sales tax invoice is output and adjusts the
 * print options kept in the per-PC config store. On load, the publish mode decides the title,
 * colouring and which action buttons and option panels show. The printer list, the saved options,
 * the recent account list and the seal image are then read back into the controls. Most controls
 * write their value to the config as soon as they are clicked or changed, and the closing handler
 * writes the paper, printer, office, font and seal-kind choices once more. The action buttons only
 * set M_iResult and close the dialog, and the caller reads that code to decide what to do next.
 */
using DevExpress.Xpf.Editors;
using J3Main.DbObject;
using J3Main.Modules;
using J3Main.Properties;
using MjLib;
using MjWpfControls;
using MjWpfForms;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing.Printing;
using System.IO;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace J3Main
{
    public partial class SaleTaxPrintWindow : Window
    {
        private SaleTaxTable m_dbObject = null;
        /// <summary>
        /// Per-user config for this window, looked up in the constructor and handed to the shared
        /// load and closing helpers.
        /// </summary>
        private IConfigManager m_cfgForm = null;
        /// <summary>
        /// Chosen by the caller; it decides the title suffix, panel colour and visible controls in
        /// Window_Loaded and which function keys act in Window_PreviewKeyDown.
        /// </summary>
        private SaleTaxManageUC.PublishMode m_PublishMode = SaleTaxManageUC.PublishMode.PUBLISH;

        /// <summary>
        /// 프린트 선택시 리턴값 
        /// 0 : 윈도우 닫기시 사용 선택
        /// 1 : 인쇄 생략
        /// 2 : 종이 인쇄
        /// 3 : 국세청 인쇄
        /// 4 : 이메일 인쇄
        /// 5 : DB 삭제
        /// </summary>
        public int M_iResult { get; set; }        

        /// <summary>
        /// The mode is stored before the window loads, since Window_Loaded and the key handler both
        /// branch on it.
        /// </summary>
        public SaleTaxPrintWindow(SaleTaxManageUC.PublishMode _PublishMode)
        {
            InitializeComponent();
            m_PublishMode = _PublishMode;
            m_dbObject = new SaleTaxTable(GVar.Db);
            // The config entry is keyed by this window's type name, "SaleTaxPrintWindow".
            m_cfgForm = GMod.GetUserConfig(this.GetType().Name, BizConfigLocation.UserConfig);            
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Reset here so a dialog closed without pressing an action button reports 0 to the
            // caller.
            M_iResult = 0;
            // If the shared load step fails, the window closes at once; Close raises
            // Window_Closing, which still runs Last_Setting.
            if (false == GMod.WindowLoadedCommon(this, m_cfgForm))
            {
                this.Close();
                return;
            }

            // Each mode appends its label to the XAML title and picks a panel colour. CANCEL swaps
            // the skip button for the delete button and hides the card/cash choice. SETUP hides
            // all five result buttons, so the window only edits options.
            switch(m_PublishMode)
            {
                case SaleTaxManageUC.PublishMode.PUBLISH:
                    this.Title = this.Title + " - 『발행』";
                    ControlsUtil.SetDocumentPanelBackground(backPanel, BizMode.SALE, true);
                    btnIgnorePrint.Visibility = Visibility.Visible;
                    btnRecDel.Visibility = Visibility.Collapsed;
                    break;

                case SaleTaxManageUC.PublishMode.CANCEL:
                    this.Title = this.Title + " - 『취소』";
                    ControlsUtil.SetDocumentPanelBackground(backPanel, BizMode.BUY, true);
                    btnIgnorePrint.Visibility = Visibility.Collapsed;
                    btnRecDel.Visibility = Visibility.Visible;
                    chkCard.Visibility = Visibility.Collapsed;
                    chkCash.Visibility = Visibility.Collapsed;
                    dkp_1.Visibility = Visibility.Collapsed;
                    dkp_2.Visibility = Visibility.Collapsed;
                    dkp_4.Visibility = Visibility.Collapsed;
                    dkp_5.Visibility = Visibility.Collapsed;
                    // Hidden rather than Collapsed, so these two panels keep their space in the
                    // layout.
                    dkp_6.Visibility = Visibility.Hidden;
                    dkp_7.Visibility = Visibility.Hidden;
                    break;

                case SaleTaxManageUC.PublishMode.SETUP:
                    this.Title = this.Title + " - 『인쇄설정』";
                    ControlsUtil.SetDocumentPanelBackground(backPanel, BizMode.BOTH, true);
                    btnIgnorePrint.Visibility = Visibility.Collapsed;
                    btnRecDel.Visibility = Visibility.Collapsed;
                    btnPaperPrint.Visibility = Visibility.Collapsed;
                    btnNtsPrint.Visibility = Visibility.Collapsed;
                    btnEmailPrint.Visibility = Visibility.Collapsed;
                    chkCard.Visibility = Visibility.Collapsed;
                    chkCash.Visibility = Visibility.Collapsed;
                    dkp_1.Visibility = Visibility.Hidden;
                    dkp_2.Visibility = Visibility.Hidden;
                    dkp_4.Visibility = Visibility.Hidden;
                    dkp_5.Visibility = Visibility.Hidden;
                    dkp_6.Visibility = Visibility.Hidden;
                    dkp_7.Visibility = Visibility.Hidden;
                    break;
            }

            // The first selection made by these fills finds RemovedItems empty, so the
            // SelectionChanged handlers do not write the loaded values straight back to config.
            SetPrint();
            InitMember();
            LoadRecentBookno();

            // Restores the seal picture from its stored URI text; an empty value or a file that no
            // longer exists leaves the image blank.
            Image_Fresh(imgSeal,GVar.ConfigPC.GetValue("세금계산서인쇄_도장", ""));

            // Both dates start at today on every open; config decides only whether the pickers are
            // enabled, not their value.
            dtpPrndate.DateTime = DateTime.Today;
            dtpDealdate.DateTime = DateTime.Today;
        }

        /// <summary>
        /// Reads each option key from the per-PC config and sets the matching control. Flag keys
        /// hold the text "True" or "False", as the click handlers below write them, and a missing
        /// key falls back to the default given in each call.
        /// </summary>
        private void InitMember()
        {
            FillComboBoxUtil.Fill(cmbOffice, OfficesTable.GetFillComboBoxData(false), FillComboBoxUtil.TopItemType.NONE, null);

            // The seal kind is stored by its key, "0" or "1", not by its display text.
            List<KeyValuePair<string, string>> comboSealList = new List<KeyValuePair<string, string>>();
            comboSealList.Add(new KeyValuePair<string, string>("0", "사업장 도장"));
            comboSealList.Add(new KeyValuePair<string, string>("1", "계산서 도장"));
            cmbSealKind.DisplayMemberPath = "Value";
            cmbSealKind.SelectedValuePath = "Key";

            cmbSealKind.ItemsSource = comboSealList;

            cmbSealKind.SelectedValue = GVar.ConfigPC.GetValue("세금계산서인쇄_도장종류", "0");

            // With the always-use-login-office flag off, the saved office is selected (falling
            // back to the login user's office code as text) and the user may change it. With it
            // on, the login office is forced and the box is locked.
            if (GVar.ConfigPC.GetValue("세금계산서인쇄_항상로그인사업장", "False") == "False")
            {
                cmbOffice.SelectedValue = GVar.ConfigPC.GetValue("세금계산서인쇄_사업장설정", GVar.LoginUser.OfficeCode.ToString());
                cmbOffice.IsEnabled = true;
                chkLoginOCode.IsChecked = false;
            }
            else
            {
                cmbOffice.SelectedValue = GVar.LoginUser.OfficeCode;
                cmbOffice.IsEnabled = false;
                chkLoginOCode.IsChecked = true;
            }

            if (GVar.ConfigPC.GetValue("세금계산서인쇄_SMS발송", "False") == "False")
            {
                chkSMS.IsChecked = false;
            }
            else
            {
                chkSMS.IsChecked = true;
            }

            if (GVar.ConfigPC.GetValue("세금계산서인쇄_도장인쇄여부", "False") == "False")
            {
                chkSeal.IsChecked = false;
            }
            else
            {
                chkSeal.IsChecked = true;
            }

            // Seal kind can be chosen only while seal printing is on; chkSeal_Click keeps this in
            // step afterwards.
            if( (bool)chkSeal.IsChecked & chkSeal.IsChecked != null)
            {
                cmbSealKind.IsEnabled = true;
            }
            else
            {
                cmbSealKind.IsEnabled = false;
            }

            if (GVar.ConfigPC.GetValue("세금계산서인쇄_면세양식", "False") == "False")
            {
                chkFreeTaxForm.IsChecked = false;
            }
            else
            {
                chkFreeTaxForm.IsChecked = true;
            }

            if (GVar.ConfigPC.GetValue("세금계산서인쇄_미리보기생략", "False") == "False")
            {
                chkSkipPreview.IsChecked = false;
            }
            else
            {
                chkSkipPreview.IsChecked = true;
            }

            if (GVar.ConfigPC.GetValue("세금계산서인쇄_일련번호인쇄", "False") == "False")
            {
                chkPrnSerial.IsChecked = false;
            }
            else
            {
                chkPrnSerial.IsChecked = true;
            }

            if (GVar.ConfigPC.GetValue("세금계산서인쇄_책번호인쇄", "False") == "False")
            {
                chkPrnBookNo.IsChecked = false;
            }
            else
            {
                chkPrnBookNo.IsChecked = true;
            }

            if (GVar.ConfigPC.GetValue("세금계산서인쇄_메일선택", "False") == "False")
            {
                chkSelMail.IsChecked = false;
            }
            else
            {
                chkSelMail.IsChecked = true;
            }

            if (GVar.ConfigPC.GetValue("세금계산서인쇄_영세발행", "False") == "False")
            {
                chkZeroTaxForm.IsChecked = false;
            }
            else
            {
                chkZeroTaxForm.IsChecked = true;
            }

            if (GVar.ConfigPC.GetValue("세금계산서인쇄_공급자정보인쇄", "False") == "False")
            {
                chkCPPrn.IsChecked = false;
            }
            else
            {
                chkCPPrn.IsChecked = true;
            }
            if (GVar.ConfigPC.GetValue("세금계산서인쇄_담당자인쇄", "False") == "False")
            {
                chkDamDang.IsChecked = false;
            }
            else
            {
                chkDamDang.IsChecked = true;
            }
            if (GVar.ConfigPC.GetValue("세금계산서인쇄_공급자", "False") == "False")
            {
                chk_Phone.IsChecked = false;
            }
            else
            {
                chk_Phone.IsChecked = true;
            }

            if (GVar.ConfigPC.GetValue("세금계산서인쇄_부가세0표시", "False") == "False")
            {
                chkTaxZero.IsChecked = false;
            }
            else
            {
                chkTaxZero.IsChecked = true;
            }
            if (GVar.ConfigPC.GetValue("세금계산서인쇄_하단여백보정", "False") == "False")
            {
                chkBottomMagin.IsChecked = false;
            }
            else
            {
                chkBottomMagin.IsChecked = true;
            }
            if (GVar.ConfigPC.GetValue("세금계산서인쇄_비고표기", "False") == "False")
            {
                chkPrintBigo.IsChecked = false;
            }
            else
            {
                chkPrintBigo.IsChecked = true;
            }
            if (GVar.ConfigPC.GetValue("세금계산서인쇄_매출비고표기", "False") == "False")
            {
                chkUseSaleBigo.IsChecked = false;
            }
            else
            {
                chkUseSaleBigo.IsChecked = true;
            }
            if (GVar.ConfigPC.GetValue("세금계산서인쇄_외 몇건으로 표기", "False") == "False")
            {
                chkEtaxType.IsChecked = false;
            }
            else
            {
                chkEtaxType.IsChecked = true;
            }
            // Each custom date picker is enabled only when its override box is on;
            // chkPrnDateCust_Click and chkDealDateCust_Click repeat this when the box is toggled.
            if (GVar.ConfigPC.GetValue("세금계산서인쇄_작성일자임의지정", "False") == "False")
            {
                dtpPrndate.IsEnabled = false;
                chkPrnDateCust.IsChecked = false;
            }
            else
            {
                dtpPrndate.IsEnabled = true;
                chkPrnDateCust.IsChecked = true;
            }
            if (GVar.ConfigPC.GetValue("세금계산서인쇄_거래일자임의지정", "False") == "False")
            {
                dtpDealdate.IsEnabled = false;
                chkDealDateCust.IsChecked = false;
            }
            else
            {
                dtpDealdate.IsEnabled = true;
                chkDealDateCust.IsChecked = true;
            }

            // The stored paper style is an index into the combo box items. For example, "1"
            // selects the second item, which is the only style that enables the tax-free form box.
            cmbPaperStyle.SelectedIndex = int.Parse(GVar.ConfigPC.GetValue("세금계산서인쇄_용지선택", "0"));

            if (cmbPaperStyle.SelectedIndex == 1)
            {
                chkFreeTaxForm.IsEnabled = true;
            }
            else
            {
                chkFreeTaxForm.IsEnabled = false;
            }

            // Font size is kept as free text, default "11", and is written back as text rather
            // than as an index.
            cmbFontSize.Text = GVar.ConfigPC.GetValue("세금계산서인쇄_상품명폰트", "11");

            // The radio options are only ever switched on here; a group whose keys are all missing
            // or "False" leaves its buttons as the XAML set them.
            if (GVar.ConfigPC.GetValue("세금계산서인쇄_청구", "False") == "True")
            {
                rdoBillType_Charge.IsChecked = true;
            }

            if (GVar.ConfigPC.GetValue("세금계산서인쇄_영수", "False") == "True")
            {
                rdoBillType_Receipt.IsChecked = true;
            }

            if (GVar.ConfigPC.GetValue("세금계산서인쇄_작성일자공란", "False") == "True")
            {
                rdoPrnDate_Empty.IsChecked = true;
            }
            if (GVar.ConfigPC.GetValue("세금계산서인쇄_작성일자그대로인쇄", "False") == "True")
            {
                rdoPrnDate_Visible.IsChecked = true;
            }
            if (GVar.ConfigPC.GetValue("세금계산서인쇄_작성일자년월만인쇄", "False") == "True")
            {
                rdoPrnDate_Ym.IsChecked = true;
            }

            if (GVar.ConfigPC.GetValue("세금계산서인쇄_거래일자공란", "False") == "True")
            {
                rdoDealDate_Empty.IsChecked = true;
            }
            if (GVar.ConfigPC.GetValue("세금계산서인쇄_거래일자그대로인쇄", "False") == "True")
            {
                rdoDealDate_Visible.IsChecked = true;
            }
            if (GVar.ConfigPC.GetValue("세금계산서인쇄_거래일자월만인쇄", "False") == "True")
            {
                rdoDealDate_Ym.IsChecked=true;
            }
        }

        /// <summary>
        /// Lists every installed printer by name and selects the name saved for invoice printing,
        /// or the system default queue's full name when nothing is saved yet.
        /// </summary>
        private void SetPrint()
        {
            //Print 장치 목록        
            foreach (string fPrinterName in PrinterSettings.InstalledPrinters)
            {
                cmbPrint_Setting.Items.Add(fPrinterName);
            }

            string m_default = new LocalPrintServer().DefaultPrintQueue.FullName;

            //Print 장치 선택
            if (Settings.Default.Printer_ETax == "")
                cmbPrint_Setting.SelectedItem = m_default;
            else
                cmbPrint_Setting.SelectedItem = Settings.Default.Printer_ETax;
        }

        /// <summary>
        /// Saves the remaining combo box choices before the shared closing helper runs. Closing
        /// fires for the action buttons as well as for the early closes in Window_Loaded and
        /// Window_ContentRendered.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            Last_Setting();
            GMod.WindowClosingCommon(this, m_cfgForm);
        }

        /// <summary>
        /// Function keys mirror the action buttons: F4 delete, F7 paper, F8 the NTS button, F12
        /// skip. A key pressed with no modifier is marked handled even when the mode hides its
        /// button, so it goes no further; with a modifier it passes through untouched.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {            
            switch (e.Key)
            {
                case Key.F4:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        if (m_PublishMode == SaleTaxManageUC.PublishMode.CANCEL)
                        {
                            ControlsUtil.PerformClick(btnRecDel);
                        }
                        // Handled even outside CANCEL mode, so an unmodified F4 does nothing else
                        // in this window.
                        e.Handled = true;
                    }
                    break;
                case Key.F7:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        if (m_PublishMode == SaleTaxManageUC.PublishMode.PUBLISH  || m_PublishMode == SaleTaxManageUC.PublishMode.CANCEL)
                        {
                            ControlsUtil.PerformClick(btnPaperPrint);
                        }
                        e.Handled = true;
                    }
                    break;

                case Key.F8:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        if (m_PublishMode == SaleTaxManageUC.PublishMode.PUBLISH || m_PublishMode == SaleTaxManageUC.PublishMode.CANCEL)
                        {
                            ControlsUtil.PerformClick(btnNtsPrint);
                        }
                        e.Handled = true;
                    }
                    break;

                case Key.F12:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        if (m_PublishMode == SaleTaxManageUC.PublishMode.PUBLISH)
                        {
                            ControlsUtil.PerformClick(btnIgnorePrint);
                        }
                        e.Handled = true;
                    }
                    break;
                default:                    
                    break;
            }
        }

        /// <summary>
        /// Authority is checked after the window is drawn. A user without input rights on the sale
        /// tax screen sees the window close at once, with M_iResult still 0.
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            if (false == GVar.Auth.CheckAuth("SaleTaxManageUC", AuthorityType.INPUT, false, true, true)) // 권한
            {
                this.Close();
            }
        }

        /// <summary>
        /// Writes the combo box choices again on close, so the last visible state is stored even
        /// where a SelectionChanged handler skipped the first selection.
        /// </summary>
        private void Last_Setting()
        {
            GVar.ConfigPC.SetValue("세금계산서인쇄_용지선택", cmbPaperStyle.SelectedIndex.ToString());
            // With no printer selected, SelectedItem is null and the ?? keeps the stored name, so
            // an empty list never blanks the setting.
            Settings.Default.Printer_ETax = cmbPrint_Setting.SelectedItem?.ToString() ?? Settings.Default.Printer_ETax;
            Settings.Default.Save();
            GVar.ConfigPC.SetValue("세금계산서인쇄_사업장설정", cmbOffice.SelectedValue.ToString());
            GVar.ConfigPC.SetValue("세금계산서인쇄_상품명폰트", cmbFontSize.Text.ToString());
            GVar.ConfigPC.SetValue("세금계산서인쇄_도장종류", cmbSealKind.SelectedValue.ToString());
        }

        /// <summary>
        /// Each result button stores its code and sets DialogResult, which closes the modal window
        /// and makes ShowDialog return true.
        /// </summary>
        private void btnIgnorePrint_Click(object sender, RoutedEventArgs e)
        {
            M_iResult = 1;
            this.DialogResult = true;
        }

        private void btnRecDel_Click(object sender, RoutedEventArgs e)
        {
            M_iResult = 5;
            this.DialogResult = true;
        }

        private void btnPaperPrint_Click(object sender, RoutedEventArgs e)
        {
            M_iResult = 2;
            this.DialogResult = true;
        }

        private void btnNtsPrint_Click(object sender, RoutedEventArgs e)
        {
            M_iResult = 3;            
            this.DialogResult = true;
        }

        private void btnEmailPrint_Click(object sender, RoutedEventArgs e)
        {
            M_iResult = 4;
            this.DialogResult = true;
        }

        /// <summary>
        /// Each option check box writes its state at once as "True" or "False", the same text
        /// InitMember tests against, so these options do not depend on a normal close.
        /// </summary>
        private void chkSMS_Click(object sender, RoutedEventArgs e)
        {
            GVar.ConfigPC.SetValue("세금계산서인쇄_SMS발송", chkSMS.IsChecked.ToString());
        }

        /// <summary>
        /// Besides saving, toggling seal printing enables or disables the seal-kind box to match.
        /// </summary>
        private void chkSeal_Click(object sender, RoutedEventArgs e)
        {
            GVar.ConfigPC.SetValue("세금계산서인쇄_도장인쇄여부", chkSeal.IsChecked.ToString());

            if ((bool)chkSeal.IsChecked & chkSeal.IsChecked != null)
            {
                cmbSealKind.IsEnabled = true;
            }
            else
            {
                cmbSealKind.IsEnabled = false;
            }
        }

        /// <summary>
        /// Turning the flag on snaps the office back to the login user's office and locks the box;
        /// turning it off only unlocks the box and keeps the current office.
        /// </summary>
        private void chkLoginOCode_Click(object sender, RoutedEventArgs e)
        {
            GVar.ConfigPC.SetValue("세금계산서인쇄_항상로그인사업장", chkLoginOCode.IsChecked.ToString());

            if ((bool)chkLoginOCode.IsChecked & chkLoginOCode.IsChecked != null)
            {
                cmbOffice.SelectedValue = GVar.LoginUser.OfficeCode;
                cmbOffice.IsEnabled = false;
            }
            else
            {
                cmbOffice.IsEnabled = true;
            }
        }

        private void chkFreeTaxForm_Click(object sender, RoutedEventArgs e)
        {
            GVar.ConfigPC.SetValue("세금계산서인쇄_면세양식", chkFreeTaxForm.IsChecked.ToString());
        }

        private void chkSkipPreview_Click(object sender, RoutedEventArgs e)
        {
            GVar.ConfigPC.SetValue("세금계산서인쇄_미리보기생략", chkSkipPreview.IsChecked.ToString());
        }

        private void chkPrnSerial_Click(object sender, RoutedEventArgs e)
        {
            GVar.ConfigPC.SetValue("세금계산서인쇄_일련번호인쇄", chkPrnSerial.IsChecked.ToString());
        }

        private void chkPrnBookNo_Click(object sender, RoutedEventArgs e)
        {
            GVar.ConfigPC.SetValue("세금계산서인쇄_책번호인쇄", chkPrnBookNo.IsChecked.ToString());
        }

        private void chkSelMail_Click(object sender, RoutedEventArgs e)
        {
            GVar.ConfigPC.SetValue("세금계산서인쇄_메일선택", chkSelMail.IsChecked.ToString());
        }

        private void chkZeroTaxForm_Click(object sender, RoutedEventArgs e)
        {
            GVar.ConfigPC.SetValue("세금계산서인쇄_영세발행", chkZeroTaxForm.IsChecked.ToString());
        }

        private void chkCPPrn_Click(object sender, RoutedEventArgs e)
        {
            GVar.ConfigPC.SetValue("세금계산서인쇄_공급자정보인쇄", chkCPPrn.IsChecked.ToString());
        }

        private void chkDamDang_Click(object sender, RoutedEventArgs e)
        {
            GVar.ConfigPC.SetValue("세금계산서인쇄_담당자인쇄", chkDamDang.IsChecked.ToString());
        }

        private void chk_Phone_Click(object sender, RoutedEventArgs e)
        {
            GVar.ConfigPC.SetValue("세금계산서인쇄_공급자", chk_Phone.IsChecked.ToString());
        }

        private void chkTaxZero_Click(object sender, RoutedEventArgs e)
        {
            GVar.ConfigPC.SetValue("세금계산서인쇄_부가세0표시", chkTaxZero.IsChecked.ToString());
        }

        private void chkBottomMagin_Click(object sender, RoutedEventArgs e)
        {
            GVar.ConfigPC.SetValue("세금계산서인쇄_하단여백보정", chkBottomMagin.IsChecked.ToString());
        }

        private void chkPrintBigo_Click(object sender, RoutedEventArgs e)
        {
            GVar.ConfigPC.SetValue("세금계산서인쇄_비고표기", chkPrintBigo.IsChecked.ToString());
        }

        private void chkUseSaleBigo_Click(object sender, RoutedEventArgs e)
        {
            GVar.ConfigPC.SetValue("세금계산서인쇄_매출비고표기", chkUseSaleBigo.IsChecked.ToString());
        }

        private void chkEtaxType_Click(object sender, RoutedEventArgs e)
        {
            GVar.ConfigPC.SetValue("세금계산서인쇄_외 몇건으로 표기", chkEtaxType.IsChecked.ToString());
        }

        private void chkPrnDateCust_Click(object sender, RoutedEventArgs e)
        {
            GVar.ConfigPC.SetValue("세금계산서인쇄_작성일자임의지정", chkPrnDateCust.IsChecked.ToString());

            if ((bool)chkPrnDateCust.IsChecked & chkPrnDateCust.IsChecked != null)
            {
                dtpPrndate.IsEnabled = true;
            }
            else
            {
                dtpPrndate.IsEnabled = false;
            }
        }

        private void chkDealDateCust_Click(object sender, RoutedEventArgs e)
        {
            GVar.ConfigPC.SetValue("세금계산서인쇄_거래일자임의지정", chkDealDateCust.IsChecked.ToString());

            if ((bool)chkDealDateCust.IsChecked & chkDealDateCust.IsChecked != null)
            {
                dtpDealdate.IsEnabled = true;
            }
            else
            {
                dtpDealdate.IsEnabled = false;
            }
        }

        private void cmbPaperStyle_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // RemovedItems is empty for a first selection made out of nothing, which is the
            // load-time assignment, so that one is not saved back.
            if (e.RemovedItems.Count == 0) { return; }

            GVar.ConfigPC.SetValue("세금계산서인쇄_용지선택", cmbPaperStyle.SelectedIndex.ToString());

            // Same rule as InitMember: only the second paper style allows the tax-free form.
            if (cmbPaperStyle.SelectedIndex == 1)
            {
                chkFreeTaxForm.IsEnabled = true;
            }
            else
            {
                chkFreeTaxForm.IsEnabled = false;
            }
        }

        private void cmbSealKind_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0) { return; }

            // Stores the key, "0" or "1", of the chosen kind.
            GVar.ConfigPC.SetValue("세금계산서인쇄_도장종류", cmbSealKind.SelectedValue.ToString());
        }

        private void cmbPrint_Setting_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0) { return; }

            // Printer changes go to the application settings and are saved at once, not to the
            // per-PC config used by the other options.
            Settings.Default.Printer_ETax = cmbPrint_Setting.SelectedItem.ToString();
            Settings.Default.Save();
        }

        private void cmbOffice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0) { return; }

            GVar.ConfigPC.SetValue("세금계산서인쇄_사업장설정", cmbOffice.SelectedValue.ToString());
        }

        private void cmbFontSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0) { return; }

            GVar.ConfigPC.SetValue("세금계산서인쇄_상품명폰트", cmbFontSize.Text.ToString());
        }

        /// <summary>
        /// The account number is recorded as the newest entry whenever the box loses focus with
        /// text in it, even if it was not changed.
        /// </summary>
        private void cmbBBookNo_LostFocus(object sender, RoutedEventArgs e)
        {
            InsertRecentBookno(cmbBBookNo.Text);
        }

        /// <summary>
        /// Keeps up to 11 recent account numbers per login office in config slots 1 to 11, with the
        /// newest in slot 1. Existing entries shift down one slot until the shift reaches either
        /// the slot that held this same value, which is overwritten so the duplicate disappears, or
        /// slot 11. The new value then goes into slot 1. Example: slots A,B,C with value C give
        /// C,A,B; value D gives D,A,B,C.
        /// </summary>
        private void InsertRecentBookno(string _sValue)
        {
            // An empty value would end the list at slot 1.
            if (_sValue == "")
            {
                return;
            }

            // Already the newest entry, so nothing needs to move.
            if (_sValue == GVar.ConfigPC.GetValue("세금계산서인쇄_계좌번호_" + GVar.LoginUser.OfficeCode + "_" + "1" , ""))
            {
                return;
            }

            // insertIndex stays 0 when the value is not yet stored, so the shift below never stops
            // early and runs to the first empty slot.
            int insertIndex = 0;
            {

                string str;
                int index = 0;
                // Scans from slot 1 up to the first empty slot, which marks the end of the list.
                while (true)
                {
                    index += 1;
                    str = GVar.ConfigPC.GetValue("세금계산서인쇄_계좌번호_" + GVar.LoginUser.OfficeCode + "_" + index, "");
                    if (str == "")
                    {
                        break;
                    }

                    if (str == _sValue)
                    {
                        insertIndex = index;
                        break;
                    }
                }
            }

            {
                string shifted;
                // str holds the value read from the slot about to be overwritten, and shifted
                // carries the previous slot's value into it.
                string str = GVar.ConfigPC.GetValue("세금계산서인쇄_계좌번호_" + GVar.LoginUser.OfficeCode + "_" + 1, "");
                int index = 1;
                while (true)
                {
                    index += 1;
                    shifted = str;
                    if (shifted == "")
                    {
                        break;
                    }

                    str = GVar.ConfigPC.GetValue("세금계산서인쇄_계좌번호_" + GVar.LoginUser.OfficeCode + "_" + index, "");
                    GVar.ConfigPC.SetValue("세금계산서인쇄_계좌번호_" + GVar.LoginUser.OfficeCode + "_" + index, shifted);

                    // Stopping at insertIndex drops the old copy. Stopping at 11 drops what was in
                    // slot 11 when the list is full, so slot 12 is never written.
                    if (index == insertIndex || index >= 11) break;
                }
            }
            // Written last, after the old slot 1 value has already been copied into slot 2.
            GVar.ConfigPC.SetValue("세금계산서인쇄_계좌번호_" + GVar.LoginUser.OfficeCode + "_" + "1", _sValue);
        }

        /// <summary>
        /// Rebuilds the drop-down from slots 1 to 11 of the login office, stopping at the first
        /// empty slot; the do-while adds at most 11 entries.
        /// </summary>
        private void LoadRecentBookno()
        {
            cmbBBookNo.Items.Clear();
            int no = 0;
            do
            {
                no += 1;

                string str = GVar.ConfigPC.GetValue("세금계산서인쇄_계좌번호_" + GVar.LoginUser.OfficeCode + "_" + no, "");
                if (str == "")
                {
                    break;
                }

                cmbBBookNo.Items.Add(str);

            } while (no < 11);

            // Selects the slot 1 value, the most recent entry.
            cmbBBookNo.SelectedIndex = 0;
        }

        /// <summary>
        /// Removes the chosen row from the drop-down, then compacts the stored slots starting at
        /// slot 1: each slot takes the value of the next one, and the last filled slot is deleted.
        /// Example: slots A,B,C become B,C.
        /// </summary>
        private void btnDelBankBook_Click(object sender, RoutedEventArgs e)
        {
            int index = cmbBBookNo.SelectedIndex;

            // -1 means no row is selected, so nothing is removed.
            if (index == -1)
            {
                return;
            }

            cmbBBookNo.Items.RemoveAt(index);

            {
                int slot = 0;
                do
                {
                    slot += 1;
                    // When slot is 11 this reads slot 12, which InsertRecentBookno never writes,
                    // so the loop deletes slot 11 and stops.
                    string str = GVar.ConfigPC.GetValue("세금계산서인쇄_계좌번호_" + GVar.LoginUser.OfficeCode + "_" + (slot + 1), "");
                    if (str == "")
                    {
                        GVar.ConfigPC.DeleteKey("세금계산서인쇄_계좌번호_" + GVar.LoginUser.OfficeCode + "_" + slot);
                        break;
                    }

                    GVar.ConfigPC.SetValue("세금계산서인쇄_계좌번호_" + GVar.LoginUser.OfficeCode + "_" + slot, str);

                } while (slot < 11);
            }

            MessageBox.Show("계좌를 삭제하였습니다.", "확인");
            // Reselects the first row after the removal.
            cmbBBookNo.SelectedIndex = 0;
        }

        private void rdoBillType_Charge_Click(object sender, RoutedEventArgs e)
        {
            // Choosing charge stores charge "True" and receipt "False", keeping the two bill-type
            // keys exclusive for InitMember.
            if ((bool)rdoBillType_Charge.IsChecked & rdoBillType_Charge.IsChecked != null)
            {
                GVar.ConfigPC.SetValue("세금계산서인쇄_청구", "True");
                GVar.ConfigPC.SetValue("세금계산서인쇄_영수", "False");
            }
            else
            {
                GVar.ConfigPC.SetValue("세금계산서인쇄_청구", "False");
                GVar.ConfigPC.SetValue("세금계산서인쇄_영수", "True");
            }
        }

        private void rdoBillType_Receipt_Click(object sender, RoutedEventArgs e)
        {
            // Choosing receipt stores receipt "True" and charge "False", the mirror of
            // rdoBillType_Charge_Click.
            if ((bool)rdoBillType_Receipt.IsChecked & rdoBillType_Receipt.IsChecked != null)
            {
                GVar.ConfigPC.SetValue("세금계산서인쇄_영수", "True");
                GVar.ConfigPC.SetValue("세금계산서인쇄_청구", "False");
            }
            else
            {
                GVar.ConfigPC.SetValue("세금계산서인쇄_영구", "False");
                GVar.ConfigPC.SetValue("세금계산서인쇄_청구", "True");
            }
        }

        private void rdoPrnDate_Empty_Click(object sender, RoutedEventArgs e)
        {
            // Each issue-date radio writes all three keys of its group, so just the chosen form
            // (blank, as is, or year-month only) is "True" when InitMember restores the group.
            if ((bool)rdoPrnDate_Empty.IsChecked & rdoPrnDate_Empty.IsChecked != null)
            {
                GVar.ConfigPC.SetValue("세금계산서인쇄_작성일자공란", "True");
                GVar.ConfigPC.SetValue("세금계산서인쇄_작성일자그대로인쇄", "False");
                GVar.ConfigPC.SetValue("세금계산서인쇄_작성일자년월만인쇄", "False");
            }
            else
            {
                GVar.ConfigPC.SetValue("세금계산서인쇄_작성일자공란", "False");
                GVar.ConfigPC.SetValue("세금계산서인쇄_작성일자그대로인쇄", "True");
                GVar.ConfigPC.SetValue("세금계산서인쇄_작성일자년월만인쇄", "True");
            }
        }

        private void rdoPrnDate_Visible_Click(object sender, RoutedEventArgs e)
        {
            if ((bool)rdoPrnDate_Visible.IsChecked & rdoPrnDate_Visible.IsChecked != null)
            {
                GVar.ConfigPC.SetValue("세금계산서인쇄_작성일자공란", "False");
                GVar.ConfigPC.SetValue("세금계산서인쇄_작성일자그대로인쇄", "True");
                GVar.ConfigPC.SetValue("세금계산서인쇄_작성일자년월만인쇄", "False");
            }
            else
            {
                GVar.ConfigPC.SetValue("세금계산서인쇄_작성일자공란", "True");
                GVar.ConfigPC.SetValue("세금계산서인쇄_작성일자그대로인쇄", "False");
                GVar.ConfigPC.SetValue("세금계산서인쇄_작성일자년월만인쇄", "True");
            }
        }

        private void rdoPrnDate_Ym_Click(object sender, RoutedEventArgs e)
        {
            if ((bool)rdoPrnDate_Ym.IsChecked & rdoPrnDate_Ym.IsChecked != null)
            {
                GVar.ConfigPC.SetValue("세금계산서인쇄_작성일자공란", "False");
                GVar.ConfigPC.SetValue("세금계산서인쇄_작성일자그대로인쇄", "False");
                GVar.ConfigPC.SetValue("세금계산서인쇄_작성일자년월만인쇄", "True");
            }
            else
            {
                GVar.ConfigPC.SetValue("세금계산서인쇄_작성일자공란", "True");
                GVar.ConfigPC.SetValue("세금계산서인쇄_작성일자그대로인쇄", "True");
                GVar.ConfigPC.SetValue("세금계산서인쇄_작성일자년월만인쇄", "False");
            }
        }

        private void rdoDealDate_Empty_Click(object sender, RoutedEventArgs e)
        {
            // The deal-date group uses its own three keys in the same way, so the chosen deal-date
            // form is the one stored as "True".
            if ((bool)rdoDealDate_Empty.IsChecked & rdoDealDate_Empty.IsChecked != null)
            {
                GVar.ConfigPC.SetValue("세금계산서인쇄_거래일자공란", "True");
                GVar.ConfigPC.SetValue("세금계산서인쇄_거래일자그대로인쇄", "False");
                GVar.ConfigPC.SetValue("세금계산서인쇄_거래일자월만인쇄", "False");
            }
            else
            {
                GVar.ConfigPC.SetValue("세금계산서인쇄_거래일자공란", "False");
                GVar.ConfigPC.SetValue("세금계산서인쇄_거래일자그대로인쇄", "True");
                GVar.ConfigPC.SetValue("세금계산서인쇄_거래일자월만인쇄", "True");
            }
        }

        private void rdoDealDate_Visible_Click(object sender, RoutedEventArgs e)
        {
            if ((bool)rdoDealDate_Visible.IsChecked & rdoDealDate_Visible.IsChecked != null)
            {
                GVar.ConfigPC.SetValue("세금계산서인쇄_거래일자공란", "False");
                GVar.ConfigPC.SetValue("세금계산서인쇄_거래일자그대로인쇄", "True");
                GVar.ConfigPC.SetValue("세금계산서인쇄_거래일자월만인쇄", "False");
            }
            else
            {
                GVar.ConfigPC.SetValue("세금계산서인쇄_거래일자공란", "True");
                GVar.ConfigPC.SetValue("세금계산서인쇄_거래일자그대로인쇄", "False");
                GVar.ConfigPC.SetValue("세금계산서인쇄_거래일자월만인쇄", "True");
            }
        }

        private void rdoDealDate_Ym_Click(object sender, RoutedEventArgs e)
        {
            if ((bool)rdoDealDate_Ym.IsChecked & rdoDealDate_Ym.IsChecked != null)
            {
                GVar.ConfigPC.SetValue("세금계산서인쇄_거래일자공란", "False");
                GVar.ConfigPC.SetValue("세금계산서인쇄_거래일자그대로인쇄", "False");
                GVar.ConfigPC.SetValue("세금계산서인쇄_거래일자월만인쇄", "True");
            }
            else
            {
                GVar.ConfigPC.SetValue("세금계산서인쇄_거래일자공란", "True");
                GVar.ConfigPC.SetValue("세금계산서인쇄_거래일자그대로인쇄", "True");
                GVar.ConfigPC.SetValue("세금계산서인쇄_거래일자월만인쇄", "False");
            }
        }

        /// <summary>
        /// Lets the user pick an image, then saves the image's source URI text. If the dialog is
        /// cancelled, the current source is saved again, or an empty string when there is none.
        /// </summary>
        private void btnSeal_Click(object sender, RoutedEventArgs e)
        {
            Image_Serch(imgSeal);
            GVar.ConfigPC.SetValue("세금계산서인쇄_도장", Image_Save_Check(imgSeal));
        }

        private void btnSeal_View_Click(object sender, RoutedEventArgs e)
        {
            // There is nothing to show until a seal image is loaded.
            if (imgSeal.Source == null)
                return;

            Image_expand(new Uri(imgSeal.Source.ToString()).LocalPath);
        }

        /// <summary>
        /// Loads an image from URI text as saved by Image_Save_Check; an empty string or a path
        /// that no longer exists leaves the control unchanged.
        /// </summary>
        private void Image_Fresh(Image _img, string _data)
        {
            if (_data == string.Empty)
            {
                return;
            }

            // new Uri throws on text that is neither an absolute URI nor a rooted file path, so
            // the stored value needs the form Source.ToString() produced.
            Uri uriValue = new Uri(_data);
            
            if(!File.Exists(uriValue.LocalPath.ToString()))
            {
                return;
            }
            BitmapImage value = new BitmapImage(uriValue);
            _img.Source = value;
        }

        /// <summary>
        /// Returns the image source as URI text, or an empty string when no image is set;
        /// Image_Fresh reads this value back on the next open.
        /// </summary>
        private string Image_Save_Check(Image _img)
        {
            if (_img.Source == null)
            {
                return string.Empty;
            }

            return _img.Source.ToString();
        }

        /// <summary>
        /// Shows an open-file dialog filtered to common image types. On OK the chosen file is
        /// loaded into the control; on cancel the control keeps its current image.
        /// </summary>
        private void Image_Serch(Image _img)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.FileName = "Images";
            dlg.DefaultExt = ".jpg";
            dlg.Filter = "JPEG |*.jpg|GIF |*.gif|BMP |*.bmp|PNG |*.png|All files|*.*";

            Nullable<bool> result = dlg.ShowDialog();

            if (result == true)
            {
                string filename = dlg.FileName;
                // UriSource has to be set between BeginInit and EndInit, because EndInit starts
                // the load from it.
                BitmapImage img = new BitmapImage();
                img.BeginInit();
                img.UriSource = new Uri(filename);
                img.EndInit();
                _img.Source=img;
            }
        }

        private void Image_expand(string _path)
        {
            string sPath = @"file:///";
            Process.Start(sPath + _path);
        }

        private void chkCard_Click(object sender, RoutedEventArgs e)
        {
            // Card and cash are exclusive: checking one clears the other, and unchecking leaves
            // both clear. Neither choice is saved to config here.
            if ((bool)chkCard.IsChecked & chkCard.IsChecked != null)
            {
                chkCash.IsChecked = false;
            }
        }

        private void chkCash_Click(object sender, RoutedEventArgs e)
        {
            if ((bool)chkCash.IsChecked & chkCash.IsChecked != null)
            {
                chkCard.IsChecked = false;
            }
        }

        private void btnPaperSample_Click(object sender, RoutedEventArgs e)
        {
            // Opens an external web page about invoice paper through Process.Start.
            Process.Start("http://paper-shop.example/html/millennium/buypaper.php?category_code=07");
        }

        private void btnMargin_Click(object sender, RoutedEventArgs e)
        {
            // The margin dialog is owned by this window's owner. On OK the top and left margin
            // texts are stored as typed, with no parsing here, and a short confirmation appears.
            SaleTaxMarginWindow frm = new SaleTaxMarginWindow("SaleTaxPrintWindow");
            frm.Owner = this.Owner;

            if( frm.ShowDialog() == true )
            {
                GVar.ConfigPC.SetValue("세금계산서인쇄_위쪽여백", frm.txtUpMargin.Text);
                GVar.ConfigPC.SetValue("세금계산서인쇄_왼쪽여백", frm.txtLeftMargin.Text);
                FloatMsg.Show("여백이 설정 되었습니다!", this);
            }
        }
    }
}
