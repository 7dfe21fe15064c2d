using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using J3Main.DbObject;
using J3Main.Modules;
using MjLib;
using MjWpfForms;

namespace J3Main
{
    /// <summary>
    /// 세금계산서 발행(수금): the screen's members, start and close, and the issue (발행) button.
    /// </summary>
    public partial class ReceiveTaxManageUC : MdiChildCommon
    {
        SaleTaxTable m_dbObject;
        IConfigManager m_cfgForm;

        DataTable m_dtTable;                // 발행내역 (upper grid)
        DataTable m_dtTable_Select;         // 미발행 수금 (lower grid)
        DataTable m_dtTable_Select_Back;    // the lower grid before an issue, put back when it is undone
        DataTable m_dtTable_Print;          // one invoice's print rows
        DataTable m_dtTable_From;           // 공급자 (the issuing office)
        DataTable m_dtTable_To;             // 공급받는자 (the last customer checked)

        int m_key_code = -1;                // one-shot: a single record to query instead of the screen filters
        int m_ReceiveNO = -1;               // receive nidx handed in by SetResult
        int m_ReceiveUpdateNo = -1;         // the receive row the next issue marks
        string m_sWhere = "";               // receipts left out (their sale already has an invoice)
        string m_sCheckCondition = "";      // the same receipts as a nidx list
        bool m_bPrnSum = false;             // lower grid totalled (true) or detailed
        bool m_ChangeOcodeSearchYn = true;  // office changes query again
        int m_vattype = 1;                  // 1 전표대로, 2 포함, 3 별도

        // The issue: invoices made (",midx,midx"), their count, and the options from the print window.
        string m_sPrnno = "";
        int m_PrnCnt = 0;
        string m_sOcode = "";
        int m_iRecveid_yn = 0;              // 0 청구, 1 영수
        int m_iCard_yn = 0;                 // 0 일반, 1 카드, 2 현금
        bool m_bWritedate_yn = false;
        DateTime m_dWritedate = DateTime.Today;
        bool m_bDealdate_yn = false;
        DateTime m_dDealdate = DateTime.Today;

        // E-tax: contacts picked for the buyer, and the amended-invoice data.
        bool m_bSelectEtax = false;
        bool m_bSelectEtaxMast = false;
        bool m_bSelectEtaxDet = false;
        string[] m_sEtaxMast = new string[3];
        string[] m_sEtaxDet = new string[3];
        bool m_bTaxKindChange = false;
        string m_sTaxCngReason = "";
        string m_sTaxCngAPPV = "";
        string m_sTaxCngDate = "";
        string m_sOriginTaxtype = "";
        string m_midx_change = "";
        string m_sTaxSn = "";
        string m_sBookNo = "";
        string m_sIsueNo = "";

        // Print options, reloaded by SetPrnSetting before every print.
        bool m_bchkSMS = false;
        bool m_bchkSeal = false;
        int m_iSealKInd = 0;
        bool m_bchkFreeTaxForm = false;
        bool m_bchkSkipPreview = false;
        bool m_bchkPrnSerial = false;
        bool m_bchkPrnBookNo = false;
        bool m_bchkZeroTaxForm = false;
        bool m_bchkCPPrn = false;
        bool m_bchkDamDang = false;
        bool m_bchk_Phone = false;
        bool m_bchkTaxZero = false;
        bool m_bchkPrintBigo = false;
        bool m_bchkEtaxType = false;
        int m_iPaperStyle = 0;
        double m_dFontSize = 0;
        double m_dUpMargin = 0;
        double m_dLeftMargin = 0;
        int m_iPrintDateType = 1;
        int m_iDealDateType = 1;

        public ReceiveTaxManageUC()
        {
            InitializeComponent();

            m_dbObject = new SaleTaxTable(GVar.Db);
            m_cfgForm = GMod.GetUserConfig(GetType().Name, BizConfigLocation.UserConfig);

            ConnectEvents();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (!LoadedCommon(m_cfgForm))
            {
                Close();
                return;
            }

            dtpDate.SelectedDate1 = dtpDate.SelectedDate1.AddDays(1 - dtpDate.SelectedDate1.Day);
            dtpDate.SelectedDate2 = dtpDate.SelectedDate2.AddMonths(1).AddDays(-dtpDate.SelectedDate2.AddMonths(1).Day);

            FillComboBoxUtil.Fill(cmbOffice, OfficesTable.GetFillComboBoxData(false), FillComboBoxUtil.TopItemType.NONE, GVar.LoginUser.OfficeCode);
            FillComboBoxUtil.Fill(cmbGroup1, CustomerCategoryTable.GetFillComboBoxData("customer_category"), FillComboBoxUtil.TopItemType.ALL, m_cfgForm.GetValue("cmbGroup1", "-1"));
            FillComboBoxUtil.Fill(cmbGroup2, CustomerCategoryTable.GetFillComboBoxData("customer_category2"), FillComboBoxUtil.TopItemType.ALL, m_cfgForm.GetValue("cmbGroup2", "-1"));
            FillComboBoxUtil.Fill(cmbGroup3, CustomerCategoryTable.GetFillComboBoxData("customer_category3"), FillComboBoxUtil.TopItemType.ALL, m_cfgForm.GetValue("cmbGroup3", "-1"));

            RestoreChecked(rdoRePrn_Take, rdoRePrn_Stand, rdoVat_Total, rdoVat_Tax, rdoVat_Free, rdoVat_Zero,
                rdoPrnType_Sum, rdoPrnType_Detail, rdoPrnType_Product, rdoPrnType_Dealnum, rdoGrid_Sum, rdoGrid_Detail,
                rdoVatType_Empty, rdoVatType_In, rdoVatType_Out);
            expander1.IsExpanded = m_cfgForm.GetValue("expander1", true.ToString()) == true.ToString();
            CmbUserType.SelectedIndex = int.Parse(m_cfgForm.GetValue("CmbUserType", "0"));
            cmb0Skip.SelectedIndex = int.Parse(m_cfgForm.GetValue("cmb0Skip", "0"));

            SetCfgForm_VatType();
            Set_Form();
        }

        /// <summary>Checks the radios whose stored value is "True" (their Click handlers store them).</summary>
        private void RestoreChecked(params ToggleButton[] _buttons)
        {
            foreach (ToggleButton btn in _buttons)
            {
                if (m_cfgForm.GetValue(btn.Name, false.ToString()) == true.ToString()) btn.IsChecked = true;
            }
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            if (!GVar.Auth.CheckAuth(GetType().Name, AuthorityType.VIEW_OR_USE))
            {
                Close();
            }
        }

        private void Window_Closing(object sender, DevExpress.Xpf.Docking.Base.ItemCancelEventArgs e)
        {
            ClosingCommon(m_cfgForm);
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyboardDevice.Modifiers != ModifierKeys.None) return;
            Button btn = e.Key == Key.F3 ? btnQuery : e.Key == Key.F11 ? btnPrint : e.Key == Key.Escape ? btnClose : null;
            if (btn == null) return;
            btn.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
            e.Handled = true;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnExcel_Click(object sender, RoutedEventArgs e)
        {
            GMod.ExportToExcel(rdoRePrn_Take.IsChecked == true ? dataGrid1 : dataGrid1_Select);
        }

        private void btnSetupPrint_Click(object sender, RoutedEventArgs e)
        {
            SaleTaxPrintWindow win = new SaleTaxPrintWindow(SaleTaxManageUC.PublishMode.SETUP);
            win.Owner = Owner;
            win.ShowDialog();
        }

        /// <summary>
        /// 발행: the print window picks how. From the open receipts (미발행) the invoices are made first
        /// and then printed, sent to the tax office or kept as they are; from the issued list (발행내역)
        /// the selected invoices are printed again or sent.
        /// </summary>
        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            if (!GVar.Auth.CheckAuth(GetType().Name, AuthorityType.INPUT)) return;

            bool bTake = rdoRePrn_Take.IsChecked == true;
            if ((bTake ? dataGrid1 : dataGrid1_Select).SelectedItems.Count == 0)
            {
                MessageBox.Show("발행할 자료를 선택하여 주십시오!", "확인");
                return;
            }

            SaleTaxPrintWindow win = new SaleTaxPrintWindow(SaleTaxManageUC.PublishMode.PUBLISH);
            win.Owner = Owner;
            if (win.ShowDialog() != true) return;
            SetIssueOption(win);

            if (win.M_iResult == 4)
            {
                MessageBox.Show("준비중입니다", "확인");
                return;
            }
            if (bTake)
            {
                if (win.M_iResult == 2) PaperPrint();
                if (win.M_iResult == 3) ETaxRePrint();
                return;
            }

            Cursor = Cursors.Wait;
            bool bMade = PrnTaxNO(false);
            Cursor = Cursors.Arrow;
            if (!bMade)
            {
                if (m_sPrnno != "") UnTempPrnTaxNO();
                FloatMsg.Show("발행도중 오류가 발생하였습니다!", this);
                return;
            }
            InsertAccountbook_Mast();

            switch (win.M_iResult)
            {
                case 1:
                    Delete_Selected();
                    SaleDataRefresh();
                    FloatMsg.Show("발행을 완료하였습니다!", this);
                    break;
                case 2:
                    PaperPrint(true);
                    break;
                case 3:
                    ETaxPrint();
                    break;
            }
        }

        /// <summary>The issuing office, the 영수/청구 and card/cash kinds and the dates chosen in the print window.</summary>
        private void SetIssueOption(SaleTaxPrintWindow _win)
        {
            m_sOcode = GVar.ConfigPC.GetValue("세금계산서인쇄_사업장설정", GVar.LoginUser.OfficeCode.ToString());
            DataRow drOffice = GVar.Db.GetDataRow("offices", "code", m_sOcode, true);
            m_dtTable_From = drOffice == null ? null : drOffice.Table;

            m_iRecveid_yn = GVar.ConfigPC.GetValue("세금계산서인쇄_영수", false.ToString()) == true.ToString() ? 1 : 0;
            m_iCard_yn = _win.chkCard.IsChecked == true ? 1 : _win.chkCash.IsChecked == true ? 2 : 0;
            m_bWritedate_yn = _win.chkPrnDateCust.IsChecked == true;
            m_dWritedate = _win.dtpPrndate.DateTime;
            m_bDealdate_yn = _win.chkDealDateCust.IsChecked == true;
            m_dDealdate = _win.dtpDealdate.DateTime;
        }

        /// <summary>Prints the selected lines of the issued invoices again, one page per invoice.</summary>
        private void RePrint(PrintPreviewWindow _wnd)
        {
            var pages = dataGrid1.SelectedItems.Cast<DataRowView>()
                .GroupBy(r => r.Row["prnsn"].ToString())
                .Select(g => new { Midx = int.Parse(g.Key), Seqs = string.Join(",", g.Select(r => r.Row["seq"].ToString())) })
                .ToArray();

            _wnd.m_PageCount = pages.Length;
            _wnd.InitializeDocument();
            _wnd.m_bPrintBack = m_iPaperStyle == 1;

            for (int iPage = 0; iPage < pages.Length; iPage++)
            {
                _wnd.pageCanvas.Children.Clear();
                _wnd.Document.CurrentPageIndex = iPage;

                Print_SQL(pages[iPage].Midx, pages[iPage].Seqs);

                Print_Background(_wnd);
                Print_Header_Data(_wnd);
                Print_Product_Data(_wnd);

                _wnd.DrawPage();
            }
        }
    }
}
