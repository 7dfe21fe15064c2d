/*
 * Builds the customer billing-statement screen: it queries one summary row per customer, with
 * carry-forward balance, sales, discounts, receipts and closing balance, and fills the main grid.
 * A second query loads the sale and receipt detail lines behind those rows into a hidden print
 * grid. Print reads both tables for the customers selected in the main grid and draws paged
 * statements into a PrintPreviewWindow. The print button shows that window, and the email button
 * captures the same pages to attach them. RefreshSheet must have run before Print, because Print
 * looks up rows in both cached tables by customer code. Options from BillPrintOptionWindow decide
 * how the queries are built and how rows are laid out.
 */
using DevExpress.Xpf.Grid;
using J3Main.DbObject;
using J3Main.Modules;
using J3Main.UserControls;
using J3Main.Properties;
using MjLib;
using MjLib.DB;
using MjWpfControls;
using MjWpfForms;
using MjWpfForms.Email;
using System;
using System.Data;
using System.Linq;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace J3Main
{
    [System.ComponentModel.DesignTimeVisible(false)]
    public partial class BillPrintReportUC : MdiChildCommon
    {
        /// <summary>
        /// Widths of the ten statement columns, reloaded from config and scaled on every page Print
        /// draws.
        /// </summary>
        double[] columnWidth = new double[10];
        string m_sTableNameM = string.Empty;
        string m_sTableNameD = string.Empty;
        string m_sTableName2 = string.Empty;
        string m_sFieldName = string.Empty;
        /// <summary>
        /// Summary result of RefreshSheet, one row per customer keyed by "code"; bound to dataGrid1
        /// and searched by Print for header and balance values.
        /// </summary>
        private DataTable m_dtTable = null;
        /// <summary>
        /// Detail lines (sales and receipts) of RefreshSheet keyed by "comp_code"; bound to
        /// dataGrid_Print and split per customer by Print.
        /// </summary>
        private DataTable m_dtTable2 = null;
        /// <summary>
        /// Per-form user settings: filter choices, print options, margins, column widths and font
        /// sizes are all read from and written to this store.
        /// </summary>
        private IConfigManager m_cfgForm = null;
        private IConfigManager m_cfgGrid = null;

        /// <summary>
        /// When true, the detail query groups sale lines into one row per customer and day; read
        /// from config at start and after the option dialog.
        /// </summary>
        private bool isDailyPrint = false;
        /// <summary>
        /// When true, the detail query keeps only sales whose receipt_yn flag is set.
        /// </summary>
        private bool isOnlyDealPrint = false;
        /// <summary>
        /// 0 prints the fixed AccountText on every statement; any other value prints each
        /// customer's own bank account, and 1 also makes RefreshSheet add the bank joins and the
        /// bankname column.
        /// </summary>
        private int CustAccount_cate = 0;
        /// <summary>
        /// Free account text printed when CustAccount_cate is 0; only used when drawing, so
        /// changing it needs no re-query.
        /// </summary>
        private string AccountText = string.Empty;
        /// <summary>
        /// Pages needed per selected customer, in selection order, filled by Print and also handed
        /// to the email capture so it can be split by customer.
        /// </summary>
        private int[] m_PageCount = null;
        /// <summary>
        /// Row pitches in page layout units; Print picks one of these as the body row step from the
        /// "청구서_줄높이" setting.
        /// </summary>
        private const double rowHeight_1 = 4;
        private const double rowHeight_2 = 5;
        private const double rowHeight_3 = 6;
        private const double rowHeight_4 = 7.5;
        private const double rowHeight_5 = 10;
        /// <summary>
        /// Font sizes for the customer and supplier names; the "청구서_상호폰트크기" setting 0..6 selects
        /// 10..16, and 15 and 13 are also used directly for labels.
        /// </summary>
        private const double compFontSize_1 = 10;
        private const double compFontSize_2 = 11;
        private const double compFontSize_3 = 12;
        private const double compFontSize_4 = 13;
        private const double compFontSize_5 = 14;
        private const double compFontSize_6 = 15;
        private const double compFontSize_7 = 16;

        /// <summary>
        /// Settings must be loaded here, before Loaded fires, because InitControls and every
        /// handler read m_cfgForm.
        /// </summary>
        public BillPrintReportUC()
        {
            InitializeComponent();

            // Form settings are keyed by the concrete class name; the grid settings are then keyed
            // by that store's ID.
            m_cfgForm = GMod.GetUserConfig(this.GetType().Name);
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());
        }

        /// <summary>
        /// A failed initialisation closes the form right away, so no query ever runs against
        /// half-set-up controls.
        /// </summary>
        private void MdiChildCommon_Loaded(object sender, RoutedEventArgs e)
        {
            if (!InitControls())
            {
                this.Close();
                return;
            }
        }

        /// <summary>
        /// Saves form settings and the grid layout so the next open restores column order and
        /// filter choices.
        /// </summary>
        private void MdiChildCommon_Closing(object sender, DevExpress.Xpf.Docking.Base.ItemCancelEventArgs e)
        {
            ClosingCommon(m_cfgForm);
            dataGrid1.MjSaveLayout();
        }

        /// <summary>
        /// F5 queries, F7 prints and F8 exports, each only with no modifier keys held, by pressing
        /// the same buttons the mouse would.
        /// </summary>
        private void MdiChildCommon_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.F5:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None) ControlsUtil.PerformClick(btnQuery);
                    break;
                case Key.F7:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None) ControlsUtil.PerformClick(btnPrint);
                    break;
                case Key.F8:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None) ControlsUtil.PerformClick(btnExcel);
                    break;
            }
        }

        /// <summary>
        /// Builds the statement pages for the selected customers and shows them in a modal preview
        /// targeted at the chosen printer.
        /// </summary>
        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            System.Printing.PrintServer localPrintServer = new System.Printing.PrintServer();
            PrintQueueCollection queueCollection = localPrintServer.GetPrintQueues();
            // Without any installed print queue there is nowhere to send the statement, so the
            // handler stops before building pages.
            int printerQCount = queueCollection.Count();

            if (printerQCount == 0)
            {    // 설치된 프린터가 없는 경우
                System.Windows.MessageBox.Show("내컴퓨터에 설치된 프린터를 찾을 수 없습니다.", "확인");
                return;
            }

            // Print works only from the grid selection; with nothing selected there would be zero
            // pages.
            if (dataGrid1.SelectedItems.Count == 0)
            {
                MsgBox.ShowExclamation("거래처를 선택하세요.");
                return;
            }

            PrintPreviewWindow dlg = new PrintPreviewWindow(true);
            dlg.Owner = this.Owner;
            // The printer saved in the app settings wins; an empty setting falls back to the local
            // default queue's full name.
            PrintQueue defaultQueue = new LocalPrintServer().DefaultPrintQueue;
            string strPrinterName = Settings.Default.Printer_BillPrint;
            if (strPrinterName == "") strPrinterName = defaultQueue.FullName;
            dlg.m_PrintName = strPrinterName;
            // Pages must be drawn into the window before ShowDialog, because the dialog blocks
            // until closed.
            Print(dlg);      // 인쇄 페이지 오픈
            dlg.ShowDialog();
        }

        private void btnExcel_Click(object sender, RoutedEventArgs e)
        {
            GMod.ExportToExcel(dataGrid1);
        }

        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            RefreshSheet();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Returns false when the common load step fails, which makes the Loaded handler close the
        /// form. Otherwise it wires the customer finder for sales, restores the three category
        /// filters, sets up the grid, moves the start date back to the first day of its month (the
        /// 17th moves by 1 − 17 = −16 days to the 1st) and reads the print options.
        /// </summary>
        private bool InitControls()
        {
            if (!LoadedCommon(m_cfgForm)) return false;

            // [begin] - fbCustomer
            CustomersFindWindow.Params parms = new CustomersFindWindow.Params();
            // The customer finder is limited to sale-side customers, matching the biztype filter
            // RefreshSheet applies.
            parms.BizMode = BizMode.SALE;
            fbCustomer.Parms = parms;
            // [end] - fbCustomer

            // [begin] - cmbGroup
            FillComboBoxUtil.Fill(this.cmbGroup1, CustomerCategoryTable.GetFillComboBoxData("customer_category"), "분류1", m_cfgForm.GetValue("청구서발행_분류변경", "-1"));
            // Each category combo is filled from its own table and preselects the value saved by
            // its SelectionChanged handler, "-1" when nothing was saved.
            FillComboBoxUtil.Fill(this.cmbGroup2, CustomerCategoryTable.GetFillComboBoxData("customer_category2"), "분류2", m_cfgForm.GetValue("청구서발행_분류변경2", "-1"));
            FillComboBoxUtil.Fill(this.cmbGroup3, CustomerCategoryTable.GetFillComboBoxData("customer_category3"), "분류3", m_cfgForm.GetValue("청구서발행_분류변경3", "-1"));
            // [end] - cmbGroup

            InitSpread();
            // [begin] - 기준일
            this.dtpDate.SelectedDate1 = this.dtpDate.SelectedDate1.AddDays(1 - dtpDate.SelectedDate1.Day);
            // [end] - 기준일

            isDailyPrint = bool.Parse(m_cfgForm.GetValue("청구서_출력시일별집계", false.ToString()));
            // Options are parsed here, and btnPrintOption_Click parses them again after the dialog
            // closes so the fields stay in step with the config store.
            isOnlyDealPrint = bool.Parse(m_cfgForm.GetValue("청구서_명세표발행분만", false.ToString()));
            CustAccount_cate = int.Parse(m_cfgForm.GetValue("청구서_계좌번호입력구분", "0"));
            AccountText = m_cfgForm.GetValue("청구서_계좌번호텍스트", "xx은행 000-00-000000 홍길동 송금 부탁드립니다.");
            return true;
        }

        private void InitSpread()
        {
            // Grid style and layout come from the per-user grid config loaded in the constructor.
            dataGrid1.SetMjStyle(m_cfgGrid, this);

            // The five money columns use the configured decimal count, and each also gets a footer
            // total with the same precision.
            dataGrid1.SetColumnTypeNumber("pre_bal", GVar.ConfigDB.OptAmtDecNum, false, false, true);
            dataGrid1.SetColumnTypeNumber("sale_amount", GVar.ConfigDB.OptAmtDecNum, false, false, true);
            dataGrid1.SetColumnTypeNumber("dc_amount", GVar.ConfigDB.OptAmtDecNum, false, false, true);
            dataGrid1.SetColumnTypeNumber("recv_price", GVar.ConfigDB.OptAmtDecNum, false, false, true);
            dataGrid1.SetColumnTypeNumber("balance", GVar.ConfigDB.OptAmtDecNum, false, false, true);

            dataGrid1.AddTotalSummary("pre_bal", GVar.ConfigDB.OptAmtDecNum);
            dataGrid1.AddTotalSummary("sale_amount", GVar.ConfigDB.OptAmtDecNum);
            dataGrid1.AddTotalSummary("dc_amount", GVar.ConfigDB.OptAmtDecNum);
            dataGrid1.AddTotalSummary("recv_price", GVar.ConfigDB.OptAmtDecNum);
            dataGrid1.AddTotalSummary("balance", GVar.ConfigDB.OptAmtDecNum);
        }

        /// <summary>
        /// Rebuilds both queries from the current filters and options, reloads both tables and
        /// rebinds both grids. Any database error is reported and leaves the grids unbound. The
        /// summary SQL has five parts joined on customer code: customer master (a), sales before
        /// the period (b), receipts before the period (c), sales in the period (d) and receipts in
        /// the period (e).
        /// </summary>
        private void RefreshSheet(bool isSkipMsgBox = false)
        {
            string sQuery = string.Empty;
            string sQueryP = string.Empty;
            string sQuery4 = string.Empty;
            string atMonth = string.Empty;
            string yestDay = string.Empty;
            string _item = string.Empty;
            string _sql = string.Empty;

            // Unbinding first clears stale rows and selection so Print cannot pair an old
            // selection with new tables.
            dataGrid1.ItemsSource = null;
            dataGrid_Print.ItemsSource = null;
            dataGrid1.SelectedItems.Clear();
            this.Cursor = Cursors.Wait;

            // 사용자 설정값 가져오기.
            atMonth = DbObject.Options.GetLastBeginMonth(GVar.Db, dtpDate.SelectedDate1) + "-01";
            // GetLastBeginMonth yields a year-month; a "0000-00" result is rewritten so the date
            // literal has month 01 instead of 00.
            if (atMonth == "0000-00-01") atMonth = "0000-01-01";

            // Pre-period sums run from the begin-balance month up to the day before the chosen
            // start, so they meet the in-period range with no gap or overlap.
            yestDay = dtpDate.SelectedDate1.AddDays(-1).ToString("yyyy-MM-dd");

            // _item is the shared in-period filter; every clause starts with " AND", and later
            // Substring(4) drops the first " AND" to turn it into a WHERE clause.
            _item += string.Format(" AND s.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#", dtpDate.Text1, dtpDate.Text2);

            // A chosen customer alone defines the set; without one, the office, not-hidden and the
            // two sale business types filters apply instead.
            if (fbCustomer.Code != String.Empty)
            {
                _item += " AND c.code = " + int.Parse(fbCustomer.Code);
            }
            else
            {
                _item += " AND c.ocode = " + GVar.LoginUser.OfficeCode;
                _item += " AND c.hidden = 0";
                _item += " AND (c.biztype = " + DbObject.BizType.MAECHUL + " OR c.biztype = " + DbObject.BizType.MO_MAECHUL + ")";
            }

            if (fbEmployees.Code != string.Empty)
                _item += " AND c.charge_code = " + int.Parse(fbEmployees.Code);

            // Index 0 of each category combo means no filter, so only a real choice adds a
            // condition.
            if (cmbGroup1.SelectedIndex > 0)
                _item += " AND c.cust_cate_code = " + cmbGroup1.SelectedValue;

            if (cmbGroup2.SelectedIndex > 0)
                _item += " AND c.cust_cate2_code = " + cmbGroup2.SelectedValue;

            if (cmbGroup3.SelectedIndex > 0)
                _item += " AND c.cust_cate3_code = " + cmbGroup3.SelectedValue;

            // Outer query adds the computed balance to every row of the inner joined result.
            sQuery = " SELECT a.* ";                                                        // 거래처코드, 품분류, 이월금액, 판매액, 할인액, 금회입금, 수금할인액

            // balance = pre_bal + sale_amount − dc_amount − recv_price; e.g. 100,000 + 55,000 −
            // 6,000 − 30,000 = 119,000.
            sQuery += ", pre_bal + sale_amount - dc_amount - recv_price AS balance";
            sQuery += " FROM (";
            // Customer master columns are passed through under new names, "code1" becoming
            // comp_code and the employee name becoming charge_name.
            sQuery += " SELECT a.code, a.code1 as comp_code, a.comp_name, a.comp_alias, a.telno, a.hpno, a.faxno, a.email, a.settlement_day, a.ceo_name, a.comp_sn, a.address, a.remarks, a.name as charge_name";
            if (CustAccount_cate == 1)
            {
                sQuery += ", a.bankname";
            }
            // pre_bal is the begin balance plus pre-period sales (b) plus the negated pre-period
            // receipts (c); IIF(ISNULL(...)) turns a missing LEFT JOIN match into 0. sale_amount
            // adds the discount back onto the line totals, giving the gross amount.
            sQuery += ", a.begin_recvbl + IIF(ISNULL(b.tot_amt), 0, b.tot_amt) + IIF(ISNULL(c.tot_amt), 0, c.tot_amt) AS pre_bal, IIF(ISNULL(d.sumtot + d.sumdc), 0, d.sumtot + d.sumdc) AS sale_amount ";
            // dc_amount combines sale-line discounts and receipt discounts for the period.
            sQuery += ", IIF(ISNULL(d.sumdc), 0, d.sumdc) + IIF(ISNULL(e.sumdc), 0, e.sumdc) AS dc_amount";
            // Receipts in the period count amount plus used points, matching the receive column of
            // the detail query.
            sQuery += ", IIF(ISNULL(e.sumtot), 0, e.sumtot) AS recv_price";
            // Access-style SQL needs each join nested in its own parentheses, so four opening
            // brackets are laid down here for the four LEFT JOINs b to e.
            sQuery += " FROM ((((";

            // from
            sQuery += " SELECT c.code, c.code1, c.comp_name, c.comp_alias, c.telno, c.hpno, c.faxno, c.email, c.settlement_day, c.ceo_name, c.comp_sn, CONCAT(c.addr_m, ' ', c.addr_d) AS address, c.remarks, e.name, b.begin_recvbl";
            if (CustAccount_cate == 1)
            {
                sQuery += ", IIF(ISNULL(CONCAT(bk.name, ' ', IIF(ISNULL(bkb.name),'',bkb.name), '', ' (', bkb.acntnumber, ')')),'',CONCAT(bk.name, ' ', IIF(ISNULL(bkb.name),'',bkb.name), '', ' (', bkb.acntnumber, ')')) AS bankname";
            }
            // One extra "(" is prepended per optional join below, each closed by that join's
            // trailing ")"; the bank pair adds one "(" but only the bankbook join closes one,
            // because the bank join is the last in the chain.
            if (cmbGroup1.SelectedIndex > 0)                                    //판매처 분류. 조건 변경시 새로 추가하시면 됩니다
                _sql += "(";
            if (cmbGroup2.SelectedIndex > 0)
                _sql += "(";
            if (cmbGroup3.SelectedIndex > 0)
                _sql += "(";
            if (CustAccount_cate == 1)
            {
                _sql += "(";
            }
            // The two fixed inner joins (begin balance, charge employee) need the two brackets
            // written here; a customer without either row drops out of the statement list.
            sQuery += " FROM " + _sql + "((customers AS c";
            // customer_begin_balance holds one row per customer and month, narrowed by yyyymm in
            // the WHERE clause below.
            sQuery += " INNER JOIN customer_begin_balance AS b ON (c.code = b.ccode))";
            sQuery += " INNER JOIN employees AS e ON (c.charge_code = e.code))";
            if (cmbGroup1.SelectedIndex > 0)                                    //판매처 분류. 조건 변경시 새로 추가하시면 됩니다
                sQuery += " INNER JOIN customer_category AS cc1 ON (c.cust_cate_code = cc1.code))";
            if (cmbGroup2.SelectedIndex > 0)
                sQuery += " INNER JOIN customer_category2 AS cc2 ON (c.cust_cate2_code = cc2.code))";
            if (cmbGroup3.SelectedIndex > 0)
                sQuery += " INNER JOIN customer_category3 AS cc3 ON (c.cust_cate3_code = cc3.code))";

            // LEFT JOINs keep customers who have no bankbook; the IIF wrapper above turns a null
            // concatenation into an empty string.
            if (CustAccount_cate == 1)
            {
                sQuery += " LEFT JOIN bankbook as bkb on (c.bankbook_code_sale = bkb.nidx))";
                sQuery += " LEFT JOIN bank as bk on (bkb.bankcode = bk.code)";
            }

            // where
            sQuery += " WHERE b.yyyymm = " + DbObject.Options.GetLastBeginMonth(GVar.Db, dtpDate.SelectedDate1).Replace("-", String.Empty);

            // The begin-balance month is the same one used for atMonth, with dashes removed to
            // match the stored yyyymm key; the office filter applies here even when a single
            // customer is chosen.
            sQuery += " AND c.ocode = " + GVar.LoginUser.OfficeCode;
            if (fbCustomer.Code != String.Empty)
                sQuery += " AND c.code = " + int.Parse(fbCustomer.Code);
            else
            {
                sQuery += " AND c.hidden = 0";
                sQuery += " AND (c.biztype = " + DbObject.BizType.MAECHUL + " OR c.biztype = " + DbObject.BizType.MO_MAECHUL + ")";
            }
            if (fbEmployees.Code != string.Empty)
                sQuery += " AND c.charge_code = " + int.Parse(fbEmployees.Code);

            if (cmbGroup1.SelectedIndex > 0)                                    // 분류1
                sQuery += " AND c.cust_cate_code = " + cmbGroup1.SelectedValue;

            if (cmbGroup2.SelectedIndex > 0)                                    // 분류2
                sQuery += " AND c.cust_cate2_code = " + cmbGroup2.SelectedValue;

            if (cmbGroup3.SelectedIndex > 0)                                    // 분류3
                sQuery += " AND c.cust_cate3_code = " + cmbGroup3.SelectedValue;
            // where End
            sQuery += ") AS a";
            // query begin
            _sql = string.Empty;

            // _sql is rebuilt without the bank bracket, since the subqueries below join only the
            // category tables.
            if (cmbGroup1.SelectedIndex > 0)                                    //판매처 분류. 조건 변경시 새로 추가하시면 됩니다
                _sql += "(";
            if (cmbGroup2.SelectedIndex > 0)
                _sql += "(";
            if (cmbGroup3.SelectedIndex > 0)
                _sql += "(";
            // Subquery b: gross line totals of sales from the begin month to the day before the
            // period start, per customer.
            sQuery += " LEFT JOIN (";
            sQuery += " SELECT s.ccode, SUM(sd.tot_amt) AS tot_amt";

            sQuery += " FROM " + _sql + "((sale_m AS s";
            sQuery += " INNER JOIN sale_d AS sd ON (s.midx = sd.midx))";
            sQuery += " INNER JOIN customers AS c ON (s.ccode = c.code))";

            if (cmbGroup1.SelectedIndex > 0)                                    //판매처 분류. 조건 변경시 새로 추가하시면 됩니다
                sQuery += " INNER JOIN customer_category AS cc1 ON (c.cust_cate_code = cc1.code))";
            if (cmbGroup2.SelectedIndex > 0)
                sQuery += " INNER JOIN customer_category2 AS cc2 ON (c.cust_cate2_code = cc2.code))";
            if (cmbGroup3.SelectedIndex > 0)
                sQuery += " INNER JOIN customer_category3 AS cc3 ON (c.cust_cate3_code = cc3.code))";

            // All four subqueries repeat the customer filters so their sums cover exactly the
            // customers listed in part a.
            sQuery += string.Format(" WHERE s.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#", atMonth, yestDay);

            if (fbCustomer.Code != string.Empty)
                sQuery += " AND c.code = " + int.Parse(fbCustomer.Code);
            else
            {
                sQuery += " AND c.ocode = " + GVar.LoginUser.OfficeCode;
                sQuery += " AND c.hidden = 0";
                sQuery += " AND (c.biztype = " + DbObject.BizType.MAECHUL + " OR c.biztype = " + DbObject.BizType.MO_MAECHUL + ")";
            }
            if (fbEmployees.Code != string.Empty)
                sQuery += " AND c.charge_code = " + int.Parse(fbEmployees.Code);

            if (cmbGroup1.SelectedIndex > 0)
                sQuery += " AND c.cust_cate_code = " + cmbGroup1.SelectedValue.ToString();    //판매처 분류. 조건 변경시 새로 추가하시면 됩니다
            if (cmbGroup2.SelectedIndex > 0)
                sQuery += " AND c.cust_cate2_code = " + cmbGroup2.SelectedValue;
            if (cmbGroup3.SelectedIndex > 0)
                sQuery += " AND c.cust_cate3_code = " + cmbGroup3.SelectedValue;

            // Grouping by customer gives at most one row per customer, so the LEFT JOIN cannot
            // duplicate master rows.
            sQuery += " GROUP BY s.ccode";
            sQuery += ") AS b ON (a.code = b.ccode))";
            sQuery += " LEFT JOIN (";
            // Subquery c: pre-period receipts including discount and points, multiplied by −1 so
            // pre_bal can simply add them.
            sQuery += " SELECT s.ccode, SUM(s.amount + s.dc + s.usepoint) * -1 AS tot_amt";
            sQuery += " FROM " + _sql + "(receive AS s";
            sQuery += " INNER JOIN customers AS c ON (s.ccode = c.code))";

            if (cmbGroup1.SelectedIndex > 0)                                    //판매처 분류. 조건 변경시 새로 추가하시면 됩니다
                sQuery += " INNER JOIN customer_category AS cc1 ON (c.cust_cate_code = cc1.code))";
            if (cmbGroup2.SelectedIndex > 0)
                sQuery += " INNER JOIN customer_category2 AS cc2 ON (c.cust_cate2_code = cc2.code))";
            if (cmbGroup3.SelectedIndex > 0)
                sQuery += " INNER JOIN customer_category3 AS cc3 ON (c.cust_cate3_code = cc3.code))";

            sQuery += string.Format(" WHERE s.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#", atMonth, yestDay);

            if (fbCustomer.Code != string.Empty)
                sQuery += " AND c.code = " + int.Parse(fbCustomer.Code);
            else
            {
                sQuery += " AND c.ocode = " + GVar.LoginUser.OfficeCode;
                sQuery += " AND c.hidden = 0";
                sQuery += " AND (c.biztype = " + DbObject.BizType.MAECHUL + " OR c.biztype = " + DbObject.BizType.MO_MAECHUL + ")";
            }
            if (fbEmployees.Code != string.Empty)
                sQuery += " AND c.charge_code = " + int.Parse(fbEmployees.Code);

            if (cmbGroup1.SelectedIndex > 0)
                sQuery += " AND c.cust_cate_code = " + cmbGroup1.SelectedValue;
            if (cmbGroup2.SelectedIndex > 0)
                sQuery += " AND c.cust_cate2_code = " + cmbGroup2.SelectedValue;
            if (cmbGroup3.SelectedIndex > 0)
                sQuery += " AND c.cust_cate3_code = " + cmbGroup3.SelectedValue;

            sQuery += " GROUP BY s.ccode";
            sQuery += ") AS c ON (a.code = c.ccode))";
            // Subquery d: in-period sales, with discounts and line totals summed separately.
            sQuery += " LEFT JOIN (";
            sQuery += " SELECT s.ccode, SUM(sd.dc) AS sumdc, SUM(sd.tot_amt) AS sumtot";

            sQuery += " FROM " + _sql + "((sale_m AS s";
            sQuery += " INNER JOIN sale_d AS sd ON (s.midx = sd.midx))";
            sQuery += " INNER JOIN customers AS c ON (c.code = s.ccode))";

            if (cmbGroup1.SelectedIndex > 0)
                sQuery += " INNER JOIN customer_category AS cc1 ON (c.cust_cate_code = cc1.code))";
            if (cmbGroup2.SelectedIndex > 0)
                sQuery += " INNER JOIN customer_category2 AS cc2 ON (c.cust_cate2_code = cc2.code))";
            if (cmbGroup3.SelectedIndex > 0)
                sQuery += " INNER JOIN customer_category3 AS cc3 ON (c.cust_cate3_code = cc3.code))";

            // _item always holds the date clause, so this check never skips; Substring(4) removes
            // the leading " AND".
            if (!string.IsNullOrEmpty(_item))
            {
                sQuery += " WHERE" + _item.Substring(4);
            }

            sQuery += " GROUP BY s.ccode";
            sQuery += ") AS d ON (a.code = d.ccode))";
            sQuery += " LEFT JOIN (";
            // Subquery e: in-period receipts, discount summed apart from amount plus points.
            sQuery += " SELECT s.ccode, SUM(s.dc) AS sumdc, SUM(s.amount + s.usepoint) AS sumtot";
            sQuery += " FROM " + _sql + "(receive AS s";
            sQuery += " INNER JOIN customers AS c ON (s.ccode = c.code))";

            if (cmbGroup1.SelectedIndex > 0)
                sQuery += " INNER JOIN customer_category AS cc1 ON (c.cust_cate_code = cc1.code))";
            if (cmbGroup2.SelectedIndex > 0)
                sQuery += " INNER JOIN customer_category2 AS cc2 ON (c.cust_cate2_code = cc2.code))";
            if (cmbGroup3.SelectedIndex > 0)
                sQuery += " INNER JOIN customer_category3 AS cc3 ON (c.cust_cate3_code = cc3.code))";

            if (!string.IsNullOrEmpty(_item))
            {
                sQuery += " WHERE" + _item.Substring(4);
            }

            sQuery += " GROUP BY s.ccode";
            // Closing the last join and aliasing the whole set as "a" lets the outer WHERE and
            // ORDER BY refer to a.pre_bal and the rest.
            sQuery += ") AS e ON (a.code = e.ccode)) AS a";

            // set End

            sQuery4 = string.Empty;
            // Customers with no carry-forward, no sales and no receipts are left out; dc_amount
            // alone does not keep a row.
            sQuery4 = " WHERE a.pre_bal <> 0 OR a.sale_amount <> 0 OR a.recv_price <> 0";

            sQuery4 += " ORDER BY a.code";

            sQuery += sQuery4;

            this.Cursor = Cursors.Wait;
            try
            {
                // The previous table is disposed before replacing it, because both grids and Print
                // only ever use the latest one.
                if (m_dtTable != null) m_dtTable.Dispose();
                m_dtTable = GVar.Db.GetDataTable(sQuery);
            }
            catch (Exception ex)
            {
                GMod.ExceptionCommon(ex);
                return;
            }

            // Binding happens before the detail query, so the summary grid shows results even if
            // the detail query then fails.
            dataGrid1.ItemsSource = m_dtTable;
            // The outer select renames ccode to comp_code so Print can filter detail rows with the
            // same key values as the summary "code" column; remain_amount starts at 0.
            sQueryP = " SELECT a.ccode as comp_code, a.comp_alias, a.dealdate, a.pname, a.qty, a.unit, a.price, a.tot_amt as sale_amount, a.dc, a.receive, 0 as remain_amount, a.remarks";
            sQueryP += " FROM (";
            // Normal mode lists each sale line; sale_amount becomes line total plus discount, so
            // subtracting dc later nets back to the line total.
            if (isDailyPrint == false)
            {
                sQueryP += " SELECT s.ccode, c.comp_alias, FORMAT(s.dealdate, 'yyyy-mm-dd') as dealdate, sd.pname, p.unit, sd.price, sd.remarks, sd.qty, sd.tot_amt + sd.dc as tot_amt, sd.dc, 0 as receive";
            }
            else
            {
                // Daily mode keeps one row per customer and date: quantities and amounts are
                // summed, and pname shows one item name plus the number of further lines when
                // there are several, while unit, price and remarks are blanked.
                sQueryP += " SELECT s.ccode, c.comp_alias, FORMAT(s.dealdate, 'yyyy-mm-dd') as dealdate, CONCAT(sd.pname, IF( COUNT(*) > 1, CONCAT(' 외 ', COUNT(*) - 1, '건'), '')) as pname, '' as unit, 0 as price, '' as remarks, SUM(sd.qty) as qty, SUM(sd.tot_amt) + SUM(sd.dc) as tot_amt, SUM(sd.dc) as dc, 0 as receive";
            }
            sQueryP += " FROM (((sale_m as s";
            sQueryP += " INNER JOIN sale_d as sd on (s.midx = sd.midx))";
            sQueryP += " INNER JOIN customers as c on (s.ccode = c.code))";
            sQueryP += " INNER JOIN product_m as p on (sd.pcode = p.code))";

            // Sale lines use the same period and customer filters as the summary through _item.
            if (!string.IsNullOrEmpty(_item))
            {
                sQueryP += " WHERE" + _item.Substring(4);
            }
            // Appended after the WHERE from _item, which always exists, so the AND is always
            // valid.
            if (isOnlyDealPrint == true)
                sQueryP += " AND s.receipt_yn = true";
            if (isDailyPrint == true)
            {
                // Grouping also by comp_alias is needed because that column is selected without an
                // aggregate.
                sQueryP += " GROUP BY s.ccode, c.comp_alias, s.dealdate";
            }
            // Both halves of the UNION list the same eleven columns in the same order; receipt
            // rows carry 0 quantity and 0 sale amount and put their money in receive.
            sQueryP += " UNION ALL";
            sQueryP += " SELECT s.ccode, c.comp_alias, FORMAT(s.dealdate, 'yyyy-mm-dd') as dealdate, CONCAT('입금','(', cd.name, ')') as pname, '' as unit, 0 as price, '' as remarks, 0 as qty, 0 as tot_amt, s.dc";
            sQueryP += ", s.amount + s.usepoint as receive";
            sQueryP += " FROM (receive as s";
            // Receipt rows take their label from code_dictionary entries of category 6; a receipt
            // whose deal type has no such entry is dropped.
            sQueryP += " INNER JOIN code_dictionary as cd on (s.dealtype = cd.code AND cd.cate_code = 6))";
            sQueryP += " INNER JOIN customers as c on (s.ccode = c.code)";
            // Receipt rows are limited only by date; Print later picks each customer's rows with
            // Select on comp_code.
            sQueryP += string.Format(" WHERE s.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#", dtpDate.Text1, dtpDate.Text2);
            sQueryP += ") AS a";
            // dealdate is a zero-padded yyyy-mm-dd string here, so text order is date order, and
            // Print meets each customer's lines in date order.
            sQueryP += " ORDER BY a.ccode, a.dealdate";

            try
            {
                if (m_dtTable2 != null) m_dtTable2.Dispose();
                m_dtTable2 = GVar.Db.GetDataTable(sQueryP);
            }
            catch (Exception ex)
            {
                GMod.ExceptionCommon(ex);
                return;
            }
            dataGrid_Print.ItemsSource = m_dtTable2;
            // The notice checks only the summary table; an empty detail table with summary rows
            // still prints carry-forward and totals.
            if (m_dtTable.Rows.Count == 0) FloatMsg.Show(Properties.Resources.MSG_ROWS_ZERO, this);
            dataGrid1.Focus();

            this.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Access is checked once the window has rendered; without VIEW_OR_USE rights the form
        /// closes before any query runs.
        /// </summary>
        private void MdiChildCommon_ContentRendered(object sender, EventArgs e)
        {
            if (!GVar.Auth.CheckAuth(this.GetType().Name, AuthorityType.VIEW_OR_USE)) { this.Close(); return; }
            RefreshSheet();
        }

        private void cmbGroup1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A selection with nothing removed, such as the first value set while filling the
            // combo, neither saves nor re-queries.
            if (e.RemovedItems.Count.Equals(0)) return;

            if (cmbGroup1.SelectedValue != null)
            {
                m_cfgForm.SetValue("청구서발행_분류변경", cmbGroup1.SelectedValue.ToString());
            }
            else
            {
                // When the selection becomes null the stored value is written back unchanged, so
                // the saved choice survives.
                m_cfgForm.SetValue("청구서발행_분류변경", m_cfgForm.GetValue("청구서발행_분류변경", "-1"));
            }
            RefreshSheet();
        }

        private void cmbGroup2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count.Equals(0)) return;

            if (cmbGroup2.SelectedValue != null)
            {
                m_cfgForm.SetValue("청구서발행_분류변경2", cmbGroup2.SelectedValue.ToString());
            }
            else
            {
                m_cfgForm.SetValue("청구서발행_분류변경2", m_cfgForm.GetValue("청구서발행_분류변경2", "-1"));
            }
            RefreshSheet();
        }

        private void cmbGroup3_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count.Equals(0)) return;

            if (cmbGroup3.SelectedValue != null)
            {
                m_cfgForm.SetValue("청구서발행_분류변경3", cmbGroup3.SelectedValue.ToString());
            }
            else
            {
                m_cfgForm.SetValue("청구서발행_분류변경3", m_cfgForm.GetValue("청구서발행_분류변경3", "-1"));
            }
            RefreshSheet();
        }

        private void fbEmployees_AfterFind(object sender, bool succ)
        {
        }

        private void fbCustomer_AfterFind(object sender, bool succ)
        {
        }

        /// <summary>
        /// Opens the option dialog, which writes to m_cfgForm, then copies changed values into the
        /// fields. Changes to daily grouping, deal-only filter or account mode alter the SQL and so
        /// trigger RefreshSheet; a changed AccountText only affects drawing and does not.
        /// </summary>
        private void btnPrintOption_Click(object sender, RoutedEventArgs e)
        {
            Window opt = new BillPrintOptionWindow(m_cfgForm);
            opt.Owner = Window.GetWindow(this);
            opt.ShowDialog();

            bool isFilterChanged = false;
            // Each option is compared with its field first so an unchanged setting leaves the
            // isFilterChanged flag false.
            if (isDailyPrint != bool.Parse(m_cfgForm.GetValue("청구서_출력시일별집계", false.ToString())))
            {
                isDailyPrint = bool.Parse(m_cfgForm.GetValue("청구서_출력시일별집계", false.ToString()));
                isFilterChanged = true;
            }
            if (isOnlyDealPrint != bool.Parse(m_cfgForm.GetValue("청구서_명세표발행분만", false.ToString())))
            {
                isOnlyDealPrint = bool.Parse(m_cfgForm.GetValue("청구서_명세표발행분만", false.ToString()));
                isFilterChanged = true;
            }
            if (CustAccount_cate != int.Parse(m_cfgForm.GetValue("청구서_계좌번호입력구분", "0")))
            {
                CustAccount_cate = int.Parse(m_cfgForm.GetValue("청구서_계좌번호입력구분", "0"));
                isFilterChanged = true;
            }
            if (AccountText != m_cfgForm.GetValue("청구서_계좌번호텍스트", "xx은행 000-00-000000 홍길동 송금 부탁드립니다."))
            {
                AccountText = m_cfgForm.GetValue("청구서_계좌번호텍스트", "xx은행 000-00-000000 홍길동 송금 부탁드립니다.");
            }

            if (isFilterChanged == true)
            {
                RefreshSheet();
            }
        }

        /// <summary>
        /// Builds the same statement pages as printing, captures them to files and opens an email
        /// window: one window per message for a single customer, or a multi-send window when
        /// several are selected.
        /// </summary>
        private void btnSendEmail_Click(object sender, RoutedEventArgs e)
        {
            if (dataGrid1.SelectedItems.Count == 0)
            {
                MsgBox.ShowExclamation("거래처를 선택하세요.");
                return;
            }

            // The limit of 99 selected customers is checked before any page is built.
            if (dataGrid1.SelectedItems.Count > 99)
            {
                MsgBox.ShowExclamation("너무 많은 거래처가 선택되었습니다.\n\n한 번에 최대 99개까지 선택 가능합니다.");
                return;
            }

            // Codes are taken in selection order, the same order Print uses, so names, emails and
            // page counts line up by index.
            string[] _arr = new string[dataGrid1.SelectedItems.Count];
            int _i = 0;
            foreach (DataRowView drv in dataGrid1.SelectedItems)
            {
                _arr[_i++] = drv["code"].ToString();
            }

            // Several customers go to the multi-send window with one attachment per customer; a
            // single customer uses the one-recipient window below.
            if (_arr.Length > 1)
            {
                this.Cursor = Cursors.Wait;
                // Names and emails come from the summary row of each selected customer; an empty
                // email cell is passed through as an empty string.
                string[] comp_name = new string[_arr.Length];
                string[] comp_emails = new string[_arr.Length];
                int i = 0;
                foreach (DataRowView drv in dataGrid1.SelectedItems)
                {
                    comp_name[i] = drv["comp_name"].ToString();
                    comp_emails[i++] = drv["email"].ToString();
                }
                PrintPreviewWindow dlg = new PrintPreviewWindow(true);
                dlg.Owner = this.Owner;
                Print(dlg);
                // A fixed render size is given to the canvas before capture, since the preview
                // window is never shown on this path.
                dlg.pageCanvas.RenderSize = new System.Windows.Size(1024, 768);
                string[] attachFileList = new string[_arr.Length];
                // Print has just refilled m_PageCount for these customers, so the counts handed to
                // the capture match the pages in the document.
                attachFileList = dlg.CaptureCanvas(PrintPreviewWindow.PrintType.BillPrint, m_PageCount, comp_name);

                // The cursor is reset before ShowDialog, since the modal window blocks until the
                // user closes it.
                Window wnd = new SendMultiEmailWindow(GVar.ConfigEmail, GVar.LoginUser.OfficeName, comp_name, comp_emails, attachFileList, GVar.CRYPT_KEY);
                wnd.Owner = Window.GetWindow(this);
                this.Cursor = Cursors.Arrow;
                wnd.ShowDialog();
            }
            else
            {
                this.Cursor = Cursors.Wait;
                // With one selected row SelectedItem is that row, so its alias and email address
                // the single message.
                DataRowView selectedRow = dataGrid1.SelectedItem as DataRowView;
                PrintPreviewWindow dlg = new PrintPreviewWindow(true);
                dlg.Owner = this.Owner;
                Print(dlg);
                dlg.pageCanvas.RenderSize = new System.Windows.Size(1024, 768);
                string[] attachFileName = new string[1];
                // No page counts are passed for one customer: every page of the document belongs
                // to that customer.
                attachFileName = dlg.CaptureCanvas(PrintPreviewWindow.PrintType.BillPrint, null, new string[] { selectedRow["comp_name"].ToString() });

                // An empty file name from the capture means conversion failed, and an error is
                // shown instead of an email window.
                if (attachFileName[0] != String.Empty)
                { 
                    Window wnd = new SendEmailWindow(GVar.ConfigEmail, GVar.LoginUser.OfficeName, selectedRow["comp_alias"].ToString(), selectedRow["email"].ToString(), attachFileName[0], GVar.CRYPT_KEY);
                wnd.Owner = Window.GetWindow(this);
                    this.Cursor = Cursors.Arrow;
                wnd.ShowDialog();
                }
                else
                {
                    MsgBox.ShowError("청구서를 PDF파일로 변환하는데에 실패하였습니다.");
                }
            }
        }

        private void CalcPreBalance(DataTable _table)
        {
            Double sPreVal = 0;
            for (int i = 1; i < _table.Rows.Count; i++)
            {
                if (_table.Rows[i]["receive"].ToString() != "0")
                {
                    sPreVal -= Double.Parse(_table.Rows[i]["receive"].ToString()) - Double.Parse(_table.Rows[i]["dc"].ToString());
                }
                else
                {
                    sPreVal += Double.Parse(_table.Rows[i]["sale_amount"].ToString()) - Double.Parse(_table.Rows[i]["dc"].ToString());
                }
                _table.Rows[i]["remain_amount"] = sPreVal;
            }
        }

        /// <summary>
        /// Draws one statement per selected customer into _wnd. Each customer gets m_PageCount
        /// pages, and each page carries the header block, column titles, body rows and a page
        /// footer. The first page starts with a carry-forward row, and the last page gets a total
        /// row at the first empty line. Needs m_dtTable and m_dtTable2 from RefreshSheet and
        /// returns without drawing if the office row cannot be read.
        /// </summary>
        private void Print(PrintPreviewWindow _wnd)
        {
            double top = 0;
            double left = 10;
            string temp = string.Empty;
            string temp3 = string.Empty;
            // The supplier block prints the phone and fax of the logged-in user's office, so that
            // office row must exist.
            temp3 = " SELECT * FROM offices WHERE code = " + GVar.LoginUser.OfficeCode;
            DataRow drOffice;
            try
            {
                drOffice = GVar.Db.GetDataRow(temp3);
            }
            catch (Exception ex)
            {
                GMod.ExceptionCommon(ex);
                return;
            }
            if (drOffice == null)
            {
                MsgBox.ShowError("공급자의 사업장 정보가 올바르지 않습니다.");
                return;
            }

            // Selection order fixes the order of statements in the document and of entries in
            // m_PageCount.
            string[] _arr = new string[dataGrid1.SelectedItems.Count];
            int _i = 0;
            foreach (DataRowView drv in dataGrid1.SelectedItems)
            {
                _arr[_i++] = drv["code"].ToString();
            }

            // fontSize holds the body row pitch: setting 0..4 chooses 4, 5, 6, 7.5 or 10 layout
            // units, and any other value keeps 11.
            double fontSize = compFontSize_2;
            int lineHeight = int.Parse(m_cfgForm.GetValue("청구서_줄높이", "0"));
            switch (lineHeight)
            {
                case 0:
                    fontSize = rowHeight_1;
                    break;
                case 1:
                    fontSize = rowHeight_2;
                    break;
                case 2:
                    fontSize = rowHeight_3;
                    break;
                case 3:
                    fontSize = rowHeight_4;
                    break;
                case 4:
                    fontSize = rowHeight_5;
                    break;
            }
            int _totalpagecount = 0;
            if (m_PageCount != null && m_PageCount.Length > 0) m_PageCount.Initialize();
            // A fresh array is sized to the selection each time Print runs.
            m_PageCount = new int[_arr.Length];
            for (int _j = 0; _j < _arr.Length; _j++)
            {
                DataRow[] _drArr = m_dtTable2.Select("comp_code = " + _arr[_j]);
                // Pages = ceil((detail rows + 2) / (180 / pitch)); the 2 reserves the
                // carry-forward and total rows, and 180 is the body height from 100 to 280. E.g.
                // pitch 4 gives 45 rows per page, so 50 lines need ceil(52 / 45) = 2 pages.
                _totalpagecount += m_PageCount[_j] = (int)Math.Ceiling(((double)_drArr.Length + 2) / (180 / fontSize));
            }
            // The grand total across customers is handed over before InitializeDocument so the
            // document is created with every page needed.
            _wnd.m_PageCount = _totalpagecount;
            _wnd.InitializeDocument();
            int _pagecount = 0;
            // sSum, the running balance, sTotalSum, the column totals, and the detail cursor k2
            // reset for each customer and carry across that customer's pages.
            for (int i1 = 0; i1 < _arr.Length; i1++)
            {
                double sSum = 0;
                double[] sTotalSum = new double[4];
                double sTotalPageNum = 0;
                int k2 = 0;
                // Same filter as the page count above, so the rows drawn match the rows counted.
                DataRow[] _drArr = m_dtTable2.Select("comp_code = " + _arr[i1]);
                for (int k1 = 0; k1 < m_PageCount[i1]; k1++)
                {
                    // The canvas is cleared and the next global page selected before drawing;
                    // _pagecount keeps running across customers while k1 restarts per customer.
                    _wnd.pageCanvas.Children.Clear();
                    _wnd.Document.CurrentPageIndex = _pagecount++;
                    var _page = _wnd.Document.CurrentPage;
                    System.Windows.Media.Color oColor = System.Windows.Media.Colors.Black;
                    // Margins from config shift the whole page; every coordinate below is relative
                    // to dLeft and dTop.
                    double dLeft = left + Double.Parse(m_cfgForm.GetValue("왼쪽여백", "0"));
                    double dTop = top + Double.Parse(m_cfgForm.GetValue("위쪽여백", "0"));
                    temp = "청 구 서";
                    // Title across the full 190-unit width near the top.
                    _wnd.Document.AddBorder(_wnd.Border(dLeft + 1, dTop + compFontSize_6, 190, rowHeight_5 - 1, temp, oColor, 30, System.Windows.TextAlignment.Center, false, false, false, true));

                    // Outer frame of the form: from y 30 to 280 and x 0 to 190 relative to the
                    // margins.
                    _wnd.Document.AddLine(_wnd.Line(dLeft, dTop + 30, dLeft + 190, dTop + 30, oColor, 1));
                    _wnd.Document.AddLine(_wnd.Line(dLeft, dTop + 280, dLeft + 190, dTop + 280, oColor, 1));
                    _wnd.Document.AddLine(_wnd.Line(dLeft, dTop + 30, dLeft, dTop + 280, oColor, 1));
                    _wnd.Document.AddLine(_wnd.Line(dLeft + 190, dTop + 30, dLeft + 190, dTop + 280, oColor, 1));

                    _wnd.Document.AddLine(_wnd.Line(dLeft, dTop + 40, dLeft + 190, dTop + 40, oColor, 1));
                    // Vertical split at x 100 separates the buyer block on the left from the
                    // supplier block on the right, down to y 70.
                    _wnd.Document.AddLine(_wnd.Line(dLeft + 100, dTop + 30, dLeft + 100, dTop + 70, oColor, 1));

                    temp = "공 급 받 는 자";
                    _wnd.Document.AddBorder(_wnd.Border(dLeft, dTop + 30, 95, rowHeight_5, temp, oColor, compFontSize_6, System.Windows.TextAlignment.Center, false, false, false, true));
                    temp = "공 급 자";
                    _wnd.Document.AddBorder(_wnd.Border(dLeft + 100, dTop + 30, 95, rowHeight_5, temp, oColor, compFontSize_6, System.Windows.TextAlignment.Center, false, false, false, true));

                    // Lines at y 50, 60 and 70 form the name, phone and fax rows; the lines at x
                    // 20 and 120 cut off the label cells.
                    _wnd.Document.AddLine(_wnd.Line(dLeft, dTop + 50, dLeft + 190, dTop + 50, oColor, 1));
                    _wnd.Document.AddLine(_wnd.Line(dLeft, dTop + 60, dLeft + 190, dTop + 60, oColor, 1));
                    _wnd.Document.AddLine(_wnd.Line(dLeft, dTop + 70, dLeft + 190, dTop + 70, oColor, 1));
                    _wnd.Document.AddLine(_wnd.Line(dLeft + 20, dTop + 40, dLeft + 20, dTop + 70, oColor, 1));
                    _wnd.Document.AddLine(_wnd.Line(dLeft + 120, dTop + 40, dLeft + 120, dTop + 70, oColor, 1));
                    temp = "상 호";
                    _wnd.Document.AddBorder(_wnd.Border(dLeft, dTop + 40, 20, rowHeight_5, temp, oColor, compFontSize_6, System.Windows.TextAlignment.Center, false, false, false, true));
                    _wnd.Document.AddBorder(_wnd.Border(dLeft + 100, dTop + 40, 20, rowHeight_5, temp, oColor, compFontSize_6, System.Windows.TextAlignment.Center, false, false, false, true));
                    temp = "전 화";
                    _wnd.Document.AddBorder(_wnd.Border(dLeft, dTop + 50, 20, rowHeight_5, temp, oColor, compFontSize_6, System.Windows.TextAlignment.Center, false, false, false, true));
                    _wnd.Document.AddBorder(_wnd.Border(dLeft + 100, dTop + 50, 20, rowHeight_5, temp, oColor, compFontSize_6, System.Windows.TextAlignment.Center, false, false, false, true));
                    temp = "팩 스";
                    _wnd.Document.AddBorder(_wnd.Border(dLeft, dTop + 60, 20, rowHeight_5, temp, oColor, compFontSize_6, System.Windows.TextAlignment.Center, false, false, false, true));
                    _wnd.Document.AddBorder(_wnd.Border(dLeft + 100, dTop + 60, 20, rowHeight_5, temp, oColor, compFontSize_6, System.Windows.TextAlignment.Center, false, false, false, true));

                    // Setting 0..6 maps to 10..16; any other value keeps 10.
                    double fCompSize = 10;
                    int sFondSize = int.Parse(m_cfgForm.GetValue("청구서_상호폰트크기", "0"));
                    switch (sFondSize)
                    {
                        case 0:
                            fCompSize = compFontSize_1;
                            break;
                        case 1:
                            fCompSize = compFontSize_2;
                            break;
                        case 2:
                            fCompSize = compFontSize_3;
                            break;
                        case 3:
                            fCompSize = compFontSize_4;
                            break;
                        case 4:
                            fCompSize = compFontSize_5;
                            break;
                        case 5:
                            fCompSize = compFontSize_6;
                            break;
                        case 6:
                            fCompSize = compFontSize_7;
                            break;
                    }

                    // The customer row comes from the summary table by the same code, giving
                    // alias, phones and balance; the first match is used.
                    DataRow[] _foundRow = m_dtTable.Select("code = " + _arr[i1]);

                    temp = _foundRow[0]["comp_alias"].ToString() + " 귀하";
                    _wnd.Document.AddBorder(_wnd.Border(dLeft + 23, dTop + 40, 65, rowHeight_5, temp, oColor, fCompSize, System.Windows.TextAlignment.Left, true, false, false, true));

                    temp = GVar.LoginUser.OfficeName;
                    _wnd.Document.AddBorder(_wnd.Border(dLeft + 123, dTop + 40, 65, rowHeight_5, temp, oColor, fCompSize, System.Windows.TextAlignment.Left, true, false, false, true));

                    temp = _foundRow[0]["telno"].ToString();
                    _wnd.Document.AddBorder(_wnd.Border(dLeft + 20, dTop + 50, 80, rowHeight_5, temp, oColor, compFontSize_3, System.Windows.TextAlignment.Center, false, false, false, true));

                    temp = drOffice["telno1"].ToString();
                    _wnd.Document.AddBorder(_wnd.Border(dLeft + 120, dTop + 50, 80, rowHeight_5, temp, oColor, compFontSize_3, System.Windows.TextAlignment.Center, false, false, false, true));

                    temp = _foundRow[0]["faxno"].ToString();
                    _wnd.Document.AddBorder(_wnd.Border(dLeft + 20, dTop + 60, 80, rowHeight_5, temp, oColor, compFontSize_3, System.Windows.TextAlignment.Center, false, false, false, true));

                    temp = drOffice["faxno"].ToString();
                    _wnd.Document.AddBorder(_wnd.Border(dLeft + 120, dTop + 60, 80, rowHeight_5, temp, oColor, compFontSize_3, System.Windows.TextAlignment.Center, false, false, false, true));

                    _wnd.Document.AddLine(_wnd.Line(dLeft, dTop + 95, dLeft + 190, dTop + 95, oColor, 1));
                    // The headline amount is the summary balance, formatted with grouping and up
                    // to five decimals.
                    temp = "청구금액 : " + string.Format("{0:#,##0.#####}", _foundRow[0]["balance"]);
                    _wnd.Document.AddBorder(_wnd.Border(dLeft, dTop + 70, 190, compFontSize_6, temp, oColor, 30, System.Windows.TextAlignment.Center, false, false, false, true));
                    temp = this.dtpDate.Text1 + " ~ " + this.dtpDate.Text2 + " , ";
                    // Account mode 0 prints the shared text; otherwise bankname, which exists only
                    // when RefreshSheet ran with CustAccount_cate 1, and the option dialog
                    // re-queries whenever that mode changes.
                    if (CustAccount_cate == 0)
                        temp = temp + AccountText;
                    else
                        temp = temp + _foundRow[0]["bankname"];
                    _wnd.Document.AddBorder(_wnd.Border(dLeft, dTop + 85, 190, rowHeight_5, temp, oColor, compFontSize_6, System.Windows.TextAlignment.Center, false, false, false, true));

                    // Widths are re-read from config on every page because the loop below scales
                    // the array in place; without reloading, each page would shrink them by
                    // another factor of 0.2.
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


                    // temp2sum is the right edge of the current column and temp2sum2 its left
                    // edge.
                    double temp2sum = 0;
                    for (int i = 0; i < 10; i++)
                    {
                        double temp2sum2 = temp2sum;
                        // Config widths are scaled by 0.2 into page units; the defaults become 15,
                        // 34, 11, 11, 11, 20, 14, 13.4, 20.2 and 44.
                        columnWidth[i] *= 0.2;
                        temp2sum += columnWidth[i];
                        // Only the nine inner column edges get vertical lines; the outer frame
                        // already draws the right edge.
                        if (i < 9) _wnd.Document.AddLine(_wnd.Line(dLeft + temp2sum, dTop + 95, dLeft + temp2sum, dTop + 280, oColor, 1));
                        switch (i)
                        {
                            case 0:
                                temp = "일자";
                                break;
                            case 1:
                                temp = "품명";
                                break;
                            case 2:
                                temp = "수량";
                                break;
                            case 3:
                                temp = "단위";
                                break;
                            case 4:
                                temp = "단가";
                                break;
                            case 5:
                                temp = "판매금액";
                                break;
                            case 6:
                                temp = "할인액";
                                break;
                            case 7:
                                temp = "입금액";
                                break;
                            case 8:
                                temp = "잔액";
                                break;
                            case 9:
                                temp = "비고";
                                break;
                            default:
                                temp = "";
                                break;
                        }
                        // The remarks title is clipped to end at x 190: with default widths it
                        // starts at 149.6 and so is 40.4 wide, and a negative width is clamped to
                        // 0.
                        if (i < 9)
                            _wnd.Document.AddBorder(_wnd.Border(dLeft + temp2sum2, dTop + 95, temp2sum - temp2sum2, rowHeight_2, temp, oColor, compFontSize_4, System.Windows.TextAlignment.Center, false, false, false, true));
                        else
                            _wnd.Document.AddBorder(_wnd.Border(dLeft + temp2sum2, dTop + 95, 190 - temp2sum2 < 0 ? 0 : 190 - temp2sum2, rowHeight_2, temp, oColor, compFontSize_4, System.Windows.TextAlignment.Center, false, false, false, true));

                    }
                    // Body rows start at y 100 and stop before 280, stepping by the chosen pitch;
                    // pitch 4 gives rows at 100, 104, ..., 276, which is 45 rows.
                    for (double i = 100; i < 280; i += fontSize)
                    {
                        double tempSum = 0;
                        // Only the top row of a customer's first page is the carry-forward line;
                        // later pages use every row for detail.
                        if (i == 100 && k1 == 0)
                        {
                            temp = "[이월]";
                            _wnd.Document.AddBorder(_wnd.Border(dLeft, dTop + i, columnWidth[0], fontSize, temp, oColor, compFontSize_4, System.Windows.TextAlignment.Center, false, false, false, true));
                            // The running balance starts from the summary pre_bal and then moves
                            // with each detail line.
                            sSum = double.Parse(_foundRow[0]["pre_bal"].ToString());
                            temp = string.Format("{0:#,##0.#####}", sSum);
                            double sTemp = 0;
                            // The carry-forward amount sits in the balance column, whose left edge
                            // is the sum of the first eight widths.
                            for (int j = 0; j < 8; j++)
                            {
                                sTemp += columnWidth[j];
                            }
                            _wnd.Document.AddBorder(_wnd.Border(dLeft + sTemp, dTop + i, columnWidth[8] - 1, fontSize, temp, oColor, compFontSize_4, System.Windows.TextAlignment.Right, false, false, false, true));
                        }
                        else
                        {
                            // k2 walks the customer's detail rows across pages; once exhausted,
                            // the remaining rows stay empty.
                            if (k2 < _drArr.Length)
                            {
                                temp = _drArr[k2]["dealdate"].ToString();
                                _wnd.Document.AddBorder(_wnd.Border(dLeft, dTop + i, columnWidth[0], fontSize, temp, oColor, compFontSize_4, System.Windows.TextAlignment.Center, false, false, false, true));
                                tempSum += columnWidth[0];

                                temp = _drArr[k2]["pname"].ToString();
                                _wnd.Document.AddBorder(_wnd.Border(dLeft + tempSum, dTop + i, columnWidth[1], fontSize, temp, oColor, compFontSize_4, System.Windows.TextAlignment.Center, false, false, false, true));
                                tempSum += columnWidth[1];

                                temp = String.Format("{0:#,##0.#####}", _drArr[k2]["qty"]);
                                _wnd.Document.AddBorder(_wnd.Border(dLeft + tempSum, dTop + i, columnWidth[2] - 1, fontSize, temp, oColor, compFontSize_4, System.Windows.TextAlignment.Right, false, false, false, true));
                                tempSum += columnWidth[2];
                                // Quantity, sale, discount and receipt totals accumulate over all
                                // of the customer's pages for the final total row.
                                sTotalSum[0] += double.Parse(_drArr[k2]["qty"].ToString());

                                temp = _drArr[k2]["unit"].ToString();
                                _wnd.Document.AddBorder(_wnd.Border(dLeft + tempSum, dTop + i, columnWidth[3], fontSize, temp, oColor, compFontSize_4, System.Windows.TextAlignment.Center, false, false, false, true));
                                tempSum += columnWidth[3];

                                temp = String.Format("{0:#,##0.#####}", _drArr[k2]["price"]);
                                _wnd.Document.AddBorder(_wnd.Border(dLeft + tempSum, dTop + i, columnWidth[4] - 1, fontSize, temp, oColor, compFontSize_4, System.Windows.TextAlignment.Right, false, false, false, true));
                                tempSum += columnWidth[4];

                                temp = String.Format("{0:#,##0.#####}", _drArr[k2]["sale_amount"]);
                                _wnd.Document.AddBorder(_wnd.Border(dLeft + tempSum, dTop + i, columnWidth[5] - 1, fontSize, temp, oColor, compFontSize_4, System.Windows.TextAlignment.Right, false, false, false, true));
                                tempSum += columnWidth[5];
                                sTotalSum[1] += double.Parse(_drArr[k2]["sale_amount"].ToString());

                                temp = String.Format("{0:#,##0.#####}", _drArr[k2]["dc"]);
                                _wnd.Document.AddBorder(_wnd.Border(dLeft + tempSum, dTop + i, columnWidth[6] - 1, fontSize, temp, oColor, compFontSize_4, System.Windows.TextAlignment.Right, false, false, false, true));
                                tempSum += columnWidth[6];
                                sTotalSum[2] += double.Parse(_drArr[k2]["dc"].ToString());

                                temp = String.Format("{0:#,##0.#####}", _drArr[k2]["receive"]);
                                _wnd.Document.AddBorder(_wnd.Border(dLeft + tempSum, dTop + i, columnWidth[7] - 1, fontSize, temp, oColor, compFontSize_4, System.Windows.TextAlignment.Right, false, false, false, true));
                                tempSum += columnWidth[7];
                                sTotalSum[3] += double.Parse(_drArr[k2]["receive"].ToString());

                                // A non-"0" receive marks a receipt row. E.g. from 100,000, a sale
                                // of 55,000 with 5,000 discount gives 150,000, then a receipt of
                                // 30,000 with 1,000 discount gives 119,000.
                                if (_drArr[k2]["receive"].ToString() != "0")
                                {
                                    // Receipts lower the balance by the amount and also its
                                    // discount.
                                    sSum -= Double.Parse(_drArr[k2]["receive"].ToString()) + Double.Parse(_drArr[k2]["dc"].ToString());
                                }
                                else
                                {
                                    // Sales raise the balance by the gross amount minus discount,
                                    // which equals the net line total.
                                    sSum += Double.Parse(_drArr[k2]["sale_amount"].ToString()) - Double.Parse(_drArr[k2]["dc"].ToString());
                                }
                                temp = String.Format("{0:#,##0.#####}", sSum);
                                _wnd.Document.AddBorder(_wnd.Border(dLeft + tempSum, dTop + i, columnWidth[8] - 1, fontSize, temp, oColor, compFontSize_4, System.Windows.TextAlignment.Right, false, false, false, true));
                                tempSum += columnWidth[8];

                                temp = _drArr[k2++]["remarks"].ToString();
                                _wnd.Document.AddBorder(_wnd.Border(dLeft + tempSum, dTop + i, columnWidth[9], fontSize, temp, oColor, compFontSize_4, System.Windows.TextAlignment.Center, false, false, false, true));
                            }
                            else
                            {
                                // The y of the first empty row is kept as the place for the total
                                // row; it is set once per customer.
                                if (sTotalPageNum == 0)
                                {
                                    sTotalPageNum = i;
                                }
                            }
                        }
                        // A horizontal rule is drawn at the top of every body row, filled or not.
                        _wnd.Document.AddLine(_wnd.Line(dLeft, dTop + i, dLeft + 190, dTop + i, oColor, 1));
                    }

                    // Totals go only on the customer's last page, at the first empty row found
                    // above; the +2 in the page formula keeps such a row free.
                    if (k1 + 1 == m_PageCount[i1])
                    {
                        temp = "[합계]";
                        _wnd.Document.AddBorder(_wnd.Border(dLeft, dTop + sTotalPageNum, columnWidth[0], fontSize, temp, oColor, compFontSize_4, System.Windows.TextAlignment.Center, false, false, false, true));
                        // The totals skip the date and item columns and start at the quantity
                        // column.
                        double sTemp = columnWidth[0] + columnWidth[1];
                        temp = String.Format("{0:#,##0.#####}", sTotalSum[0]);
                        _wnd.Document.AddBorder(_wnd.Border(dLeft + sTemp, dTop + sTotalPageNum, columnWidth[2] - 1, fontSize, temp, oColor, compFontSize_4, System.Windows.TextAlignment.Right, false, false, false, true));
                        sTemp += columnWidth[2] + columnWidth[3] + columnWidth[4];
                        temp = String.Format("{0:#,##0.#####}", sTotalSum[1]);
                        _wnd.Document.AddBorder(_wnd.Border(dLeft + sTemp, dTop + sTotalPageNum, columnWidth[5] - 1, fontSize, temp, oColor, compFontSize_4, System.Windows.TextAlignment.Right, false, false, false, true));
                        sTemp += columnWidth[5];

                        temp = string.Format("{0:#,##0.#####}", sTotalSum[2]);
                        _wnd.Document.AddBorder(_wnd.Border(dLeft + sTemp, dTop + sTotalPageNum, columnWidth[6] - 1, fontSize, temp, oColor, compFontSize_4, System.Windows.TextAlignment.Right, false, false, false, true));
                        sTemp += columnWidth[6];

                        temp = string.Format("{0:#,##0.#####}", sTotalSum[3]);
                        _wnd.Document.AddBorder(_wnd.Border(dLeft + sTemp, dTop + sTotalPageNum, columnWidth[7] - 1, fontSize, temp, oColor, compFontSize_4, System.Windows.TextAlignment.Right, false, false, false, true));
                        sTemp += columnWidth[7];

                        // The closing running balance appears under the balance column.
                        temp = string.Format("{0:#,##0.#####}", sSum);
                        _wnd.Document.AddBorder(_wnd.Border(dLeft + sTemp, dTop + sTotalPageNum, columnWidth[8] - 1, fontSize, temp, oColor, compFontSize_4, System.Windows.TextAlignment.Right, false, false, false, true));
                    }
                    // Page numbers count within the current customer, not across the whole
                    // document.
                    temp = "Pages : " + (k1 + 1) + " / " + m_PageCount[i1];
                    _wnd.Document.AddBorder(_wnd.Border(dLeft, dTop + 285, 190, rowHeight_2, temp, oColor, compFontSize_4, System.Windows.TextAlignment.Center, false, false, false, true));
                    // Commits what was drawn on this page before the next page clears the canvas.
                    _wnd.DrawPage();
                }
            }
        }
    }
}
