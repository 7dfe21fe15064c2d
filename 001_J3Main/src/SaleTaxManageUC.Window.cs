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
    /// 세금계산서 발행(매출): the screen's members, start and close, SetResult, and the members the
    /// pieces call that mirror ReceiveTaxManageUC's.
    /// </summary>
    public partial class SaleTaxManageUC : MdiChildCommon
    {
        SaleTaxTable m_dbObject;
        IConfigManager m_cfgForm;

        DataTable m_dtTable;                // 발행내역 (upper grid)
        DataTable m_dtTable_Select;         // 미발행 매출 (lower grid)
        DataTable m_dtTable_Select_Back;    // the lower grid before an issue, put back when it is undone
        DataTable m_dtTable_Print;          // one invoice's print rows
        DataTable m_dtTable_From;           // 공급자 (the issuing office)
        DataTable m_dtTable_To;             // 공급받는자 (the last customer checked)

        int m_key_code = -1;                // one-shot: a single record to query instead of the screen filters
        int m_SaleMastUpdateNo = -1;        // the sale the next issue marks (-1: the screen filters)
        string m_sWhere = "";               // sales left out (paid by card alone)
        bool m_bPrnSum = false;             // lower grid totalled (true) or per line
        bool m_bProjectView = false;        // project add-on: lines split per project
        bool m_bchkUseSaleBigo = false;     // the sale's remarks go on the invoice
        bool m_ChangeOcodeSearchYn = true;  // office changes query again
        int m_vattype = 1;                  // 1 전표대로, 2 포함, 3 별도
        string m_uuid = "";
        Action m_pendingResult;             // a SetResult that came before Window_Loaded, run at its end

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

        public SaleTaxManageUC()
        {
            InitializeComponent();

            m_dbObject = new SaleTaxTable(GVar.Db);
            m_cfgForm = GMod.GetUserConfig(GetType().Name, BizConfigLocation.UserConfig);
            m_bProjectView = GVar.ConfigDB.AddonProjectManage;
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
            fbProject.Visibility = m_bProjectView ? Visibility.Visible : Visibility.Collapsed;

            FillComboBoxUtil.Fill(cmbOffice, OfficesTable.GetFillComboBoxData(false), FillComboBoxUtil.TopItemType.NONE, GVar.LoginUser.OfficeCode);
            FillComboBoxUtil.Fill(cmbGroup1, CustomerCategoryTable.GetFillComboBoxData("customer_category"), FillComboBoxUtil.TopItemType.ALL, m_cfgForm.GetValue("cmbGroup1", "-1"));
            FillComboBoxUtil.Fill(cmbGroup2, CustomerCategoryTable.GetFillComboBoxData("customer_category2"), FillComboBoxUtil.TopItemType.ALL, m_cfgForm.GetValue("cmbGroup2", "-1"));
            FillComboBoxUtil.Fill(cmbGroup3, CustomerCategoryTable.GetFillComboBoxData("customer_category3"), FillComboBoxUtil.TopItemType.ALL, m_cfgForm.GetValue("cmbGroup3", "-1"));

            RestoreChecked(rdoRePrn_Take, rdoRePrn_Stand, rdoVat_Total, rdoVat_Tax, rdoVat_Free, rdoVat_Zero,
                rdoBill_General, rdoBill_Random, rdoPrnType_Sum, rdoPrnType_Detail, rdoPrnType_Product, rdoPrnType_Dealnum,
                rdoGrid_Sum, rdoGrid_Detail, rdoGrid_Product, rdoGrid_Dealnum, rdoVatType_Empty, rdoVatType_In, rdoVatType_Out, chkCardExcept);
            expander1.IsExpanded = m_cfgForm.GetValue("expander1", true.ToString()) == true.ToString();

            SetCfgForm_VatType();
            Set_Form();

            // Their change handlers store the choice and query again.
            cmbCardType.SelectedIndex = int.Parse(m_cfgForm.GetValue("결제구분", "0"));
            cmbPublishType.SelectedIndex = int.Parse(m_cfgForm.GetValue("발행구분", "0"));

            // Run last, so that the restored radios and the queries above don't replace the one-sale view.
            if (m_pendingResult != null)
            {
                Action pending = m_pendingResult;
                m_pendingResult = null;
                pending();
            }
        }

        /// <summary>Checks the radios and boxes whose stored value is "True" (their Click handlers store them).</summary>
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
            foreach (ComboBox cmb in new[] { cmbGroup1, cmbGroup2, cmbGroup3 })
            {
                if (cmb.SelectedValue != null) m_cfgForm.SetValue(cmb.Name, cmb.SelectedValue.ToString());
            }
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyboardDevice.Modifiers != ModifierKeys.None) return;
            Button btn = e.Key == Key.F3 ? btnQuery : e.Key == Key.F11 ? btnPrint : e.Key == Key.Escape ? btnClose : null;
            if (btn == null) return;
            btn.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
            e.Handled = true;
        }

        /// <summary>
        /// Shows one sale from another screen: its invoice (bPrnResult, by the invoice number) or its open
        /// lines (by the sale number), selected; bPrint goes on to 발행 at once.
        /// </summary>
        public void SetResult(int iMidx = -1, int iTaxNo = -1, bool bPrnResult = false, bool bPrint = false)
        {
            // On a new tab this comes before Window_Loaded, which restores the stored view: wait for it.
            if (!IsLoaded)
            {
                m_pendingResult = () => SetResult(iMidx, iTaxNo, bPrnResult, bPrint);
                return;
            }

            m_SaleMastUpdateNo = iMidx;
            m_key_code = bPrnResult ? iTaxNo : iMidx;

            (bPrnResult ? rdoRePrn_Take : rdoRePrn_Stand).IsChecked = true;
            m_cfgForm.SetValue("rdoRePrn_Take", bPrnResult.ToString());
            m_cfgForm.SetValue("rdoRePrn_Stand", (!bPrnResult).ToString());
            Set_Form();

            btnQuery.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
            MjWpfControls.MjDataGrid grid = bPrnResult ? dataGrid1 : dataGrid1_Select;
            grid.BeginSelection();
            grid.SelectAll();
            grid.EndSelection();

            if (bPrint && grid.SelectedItems.Count > 0)
            {
                btnPrint.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
            }
        }

        private void rdoRePrn_Take_Click(object sender, RoutedEventArgs e)
        {
            m_cfgForm.SetValue("rdoRePrn_Take", true.ToString());
            m_cfgForm.SetValue("rdoRePrn_Stand", false.ToString());
            Set_Form();
            btnQuery.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
        }

        private void rdoRePrn_Stand_Click(object sender, RoutedEventArgs e)
        {
            m_cfgForm.SetValue("rdoRePrn_Stand", true.ToString());
            m_cfgForm.SetValue("rdoRePrn_Take", false.ToString());
            Set_Form();
            btnQuery.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
        }

        private void chkAutoSn_Click(object sender, RoutedEventArgs e)
        {
            m_cfgForm.SetValue("chkAutoSn", chkAutoSn.IsChecked.ToString());

            bool bAuto = chkAutoSn.IsChecked == true;
            txtTaxSn.IsEnabled = txtBookNo.IsEnabled = txtIsueNo.IsEnabled = !bAuto;
            if (bAuto)
            {
                txtTaxSn.Text = txtBookNo.Text = txtIsueNo.Text = "0";
            }
            else
            {
                SetStartSerial();
            }
        }

        /// <summary>
        /// The next serial, book and issue numbers of the office (the login office when none is chosen) in
        /// the year of the period's end: a new book after issue 999.
        /// </summary>
        private void SetStartSerial()
        {
            string sWhere = " ocode = " + (cmbOffice.SelectedValue == null ? GVar.LoginUser.OfficeCode.ToString() : ToSqlNumber(cmbOffice.SelectedValue));
            sWhere += " and writedate like '" + dtpDate.SelectedDate2.Year + "%'";
            txtTaxSn.Text = m_dbObject.GetNextCode(sWhere, "taxsn", 6);

            string sBookNo = m_dbObject.GetMaxCode(sWhere, "bookno1", 3);
            txtBookNo.Text = int.Parse(sBookNo) == 0 ? "001" : sBookNo;

            string sIsueNo = m_dbObject.GetNextCode(sWhere + " and bookno1 = " + int.Parse(txtBookNo.Text), "bookno2", 3);
            if (sIsueNo.Length > 3)
            {
                txtBookNo.Text = (int.Parse(txtBookNo.Text) + 1).ToString().PadLeft(3, '0');
                sIsueNo = "001";
            }
            txtIsueNo.Text = sIsueNo;
        }

        /// <summary>
        /// Sets each open line's supply and VAT by the chosen VAT type: as on the slip (1), the total taken as
        /// VAT included (2) or VAT added on top of it (3), rounded by the VAT rounding option; taxed lines only.
        /// </summary>
        private void ReCalcVat()
        {
            if (m_dtTable_Select == null) return;

            int iVatRoundType = GVar.ConfigDB.OptTaxRoundType;
            for (int i = 0; i < m_dtTable_Select.Rows.Count; i++)
            {
                DataRow row = m_dtTable_Select.Rows[i];
                double dTotAmt = double.Parse(row["tot_amt_back"].ToString());
                Func<double, double> round = iVatRoundType == 1 ? (Func<double, double>)(x => Math.Round(x, MidpointRounding.AwayFromZero))
                                           : iVatRoundType == 2 ? (Func<double, double>)Math.Ceiling : Math.Truncate;
                double dSupAmt = round(Math.Round(dTotAmt / 1.1, 5));
                double dVat = round(dTotAmt * 0.1);

                if (m_vattype == 1)
                {
                    row["sup_amt"] = double.Parse(row["sup_amt_back"].ToString());
                    row["vat"] = double.Parse(row["vat_back"].ToString());
                }
                else if (int.Parse(row["tax_yn"].ToString()) == 1)
                {
                    row["sup_amt"] = m_vattype == 2 ? dSupAmt : dTotAmt;
                    row["vat"] = m_vattype == 2 ? dTotAmt - dSupAmt : dVat;
                }
                row["tot_amt"] = double.Parse(row["sup_amt"].ToString()) + double.Parse(row["vat"].ToString());
            }
        }

        /// <summary>Tells an open 매출관리 screen that its lines changed (their invoice numbers).</summary>
        private void SendDataChangedMsg()
        {
            SaleManageUC ucPanel = ((MainWindow)Application.Current.MainWindow)
                .GetPanelByTagName(string.Format("{0}_{1}", "SaleManageUC", BizMode.SALE), false) as SaleManageUC;
            if (ucPanel != null && ucPanel.NeedRefreshState == RefreshState.ALREADY_REFRESHED)
            {
                ucPanel.NeedRefreshState = RefreshState.JUST_NEED_REFRESH;
            }
        }

        /// <summary>
        /// Keeps the cancelling (-) copy of an amended invoice: a new immediate invoice, with new numbers, copied
        /// from the original (the table's midx) with negated quantities and amounts, and its voucher.
        /// </summary>
        private bool SaveAutoMinusTax(DataTable _dTable)
        {
            DataRow dr = _dTable.Rows[0];
            string midx = dr["midx"].ToString();

            GetETaxStartSerial(midx);

            string sSql = " INSERT INTO sale_tax_m ( ocode, taxsn, bookno1, bookno2, immd_yn, tax_type, ccode, writedate,";
            sSql += " issue_dttime, blank, remarks, recved_yn, card_yn, etax_appv_no, etax_srvc_no, cng_reason,";
            sSql += " data_created, data_creator, data_updater)";
            sSql += " SELECT a.ocode, " + int.Parse(m_sTaxSn) + ", " + int.Parse(m_sBookNo) + ", " + int.Parse(m_sIsueNo);
            sSql += " , 1, a.tax_type, a.ccode, a.writedate, a.issue_dttime, a.blank, a.remarks, a.recved_yn, a.card_yn";
            sSql += ", @pubcode, @sappvno, @changereason";
            sSql += ", NOW(), " + GVar.LoginUser.UserCode + ", " + GVar.LoginUser.UserCode;
            sSql += " from sale_tax_m as a where a.midx = " + int.Parse(midx);
            var ps = new[] { "pubcode", "sappvno", "changereason" }.Select(c => GVar.Db.CreateDbParameter("@" + c, dr[c].ToString())).ToArray();
            if (GVar.Db.ExecuteNonQuery(sSql, ps) <= 0)
            {
                MessageBox.Show("계산서 공통정보 저장중 오류가 발생했습니다.", "확인");
                return false;
            }

            int iNewMidx = m_dbObject.GetLastID();

            sSql = " INSERT INTO sale_tax_d ( midx, seq, dealdate, pname, pnorm, unit, qty, price, sup_amt, vat, remarks,";
            sSql += " data_created, data_creator, data_updater)";
            sSql += " SELECT " + iNewMidx + ", seq, dealdate, pname, pnorm, unit, -qty, price, -sup_amt, -vat, remarks";
            sSql += ", NOW(), " + GVar.LoginUser.UserCode + ", " + GVar.LoginUser.UserCode;
            sSql += " from sale_tax_d as a where a.midx = " + int.Parse(midx);
            if (GVar.Db.ExecuteNonQuery(sSql) <= 0)
            {
                MessageBox.Show("계산서 공통정보 저장중 오류가 발생했습니다.", "확인");
                return false;
            }

            InsertAccountbook_Det(iNewMidx);
            return true;
        }

        /// <summary>
        /// The open lines summed per customer, tax type and product at one price (the line filters are the
        /// detail view's); pname_real is the product name as the sale line holds it.
        /// </summary>
        private string GetSqlSelect_Product_New()
        {
            string sSql = " SELECT 0 AS mkey, a.ocode, a.ccode AS code, a.code1, a.comp_sn, a.comp_name, a.tax_yn, a.tax_name,";
            sSql += " FORMAT(MAX(a.dealdate), 'yyyy-mm') AS dealdate, a.pname, a.pname_real, a.pnorm, a.unit, SUM(a.qty) AS qty, a.price,";
            sSql += " SUM(a.sup_amt) AS sup_amt, SUM(a.vat) AS vat, SUM(a.tot_amt) AS tot_amt,";
            sSql += " SUM(a.sup_amt) AS sup_amt_back, SUM(a.vat) AS vat_back, SUM(a.tot_amt) AS tot_amt_back,";
            sSql += " a.gcode, a.const_name, '' AS remarks, '' AS remarks_det, a.comp_name_real";
            sSql += " FROM (SELECT d.ocode, d.code AS ccode, d.code1, d.comp_sn, d.comp_name, d.tax_yn, d.tax_name, CDATE(d.dealdate) AS dealdate,";
            sSql += " d.pname, IIF(d.pnorm = '', d.pname, LEFT(d.pname, LEN(d.pname) - LEN(d.pnorm & '') - 2)) AS pname_real, d.pnorm, d.unit,";
            sSql += " d.qty, d.price, d.sup_amt, d.vat, d.tot_amt, d.gcode, d.const_name, d.comp_name_real";
            sSql += " FROM (" + GetSqlSelect_Detail_New() + ") AS d) AS a";
            sSql += " GROUP BY a.ocode, a.ccode, a.code1, a.comp_sn, a.comp_name, a.tax_yn, a.tax_name, a.pname, a.pname_real,";
            sSql += " a.pnorm, a.unit, a.price, a.gcode, a.const_name, a.comp_name_real";
            return sSql;
        }

        /// <summary>The open lines one by one, in the order of their sales (거래번호).</summary>
        private void RefreshSheet_Dealnum_New()
        {
            m_bPrnSum = false;

            if (m_dtTable_Select != null) m_dtTable_Select.Dispose();
            m_dtTable_Select = GVar.Db.GetDataTable(GetSqlSelect_Detail_New() + " ORDER BY a.comp_name, a.code, a.midx, a.seq", true, false);
            GVar.Db.CreateTablePrimaryKey(m_dtTable_Select, new string[] { "mkey" });
            dataGrid1_Select.ItemsSource = m_dtTable_Select;

            if (m_dtTable_Select.Rows.Count == 0)
            {
                FloatMsg.Show(Properties.Resources.MSG_ROWS_ZERO, this);
                return;
            }
            dataGrid1_Select.Columns["comp_name_real"].GroupIndex = 0;
            dataGrid1_Select.ExpandAllGroups();
        }
    }
}
