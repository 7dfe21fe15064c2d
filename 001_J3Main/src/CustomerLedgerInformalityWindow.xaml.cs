/*
 * A modeless window that shows a short purchase or sales ledger for one partner over a date range,
 * with a running balance on each line. The BizMode given to the constructor picks the header,
 * detail and payment tables and the balance columns, and every query below is built from them.
 * Choosing a partner, the query button or F5 calls RefreshSheet. It loads deal and payment rows
 * through Refresh_Sheet1, which uses Refresh_Sheet3 and Refresh_Sheet4, and the brought-forward
 * sum through Refresh_Sheet2. AddPreBalanceRow then inserts the carried row and the running
 * totals. Refresh_CustInfo fills the partner's address, phone and memo afterwards.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using J3Main.DbObject;
using J3Main.Modules;
using MjLib;
using MjLib.DB;
using MjWpfForms;
using MjWpfControls;

namespace J3Main {
    /// <summary>
    /// CustomerLedgerInformalityWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    [System.ComponentModel.DesignTimeVisible(false)]
    public partial class CustomerLedgerInformalityWindow : Window {

        IConfigManager m_cfgForm;           // Form 설정 정보
        IConfigManager m_cfgGrid;           // Grid 설정 정보

        /// <summary>
        /// Grid rows: deal lines and payment rows in one table, later led by the carried row and
        /// filled with running balances.
        /// </summary>
        DataTable m_dtTable;
        /// <summary>
        /// Brought-forward sum per partner from Refresh_Sheet2; AddPreBalanceRow reads only its
        /// first row.
        /// </summary>
        DataTable m_dtTable2;
        DataTable m_CustITable;

        /// <summary>
        /// Table and column names are chosen once by mode in the constructor and spliced into every
        /// SQL string.
        /// </summary>
        string m_TableName_M;
        string m_TableName_D;
        string m_TableName2;
        string m_sFieldName1;
        string m_sFieldName2;
        /// <summary>
        /// Sum of deal amounts only, added up in AddPreBalanceRow; InitControlsContent resets it to
        /// 0 at the start of each refresh.
        /// </summary>
        double m_fSaleTotal;

        private BizMode m_BizMode;  

        CustomersFindWindow.Params m_parm_cust;           // 파라메터

        public CustomerLedgerInformalityWindow(BizMode _bizmode, Window _parent) {
            InitializeComponent();

            this.m_BizMode = _bizmode;

            this.Name = m_BizMode.ToString();

            // Every mode other than BUY falls to the sales tables, the receive table and the
            // receivable columns.
            switch (m_BizMode = _bizmode) {
                case BizMode.BUY:
                    m_TableName_M = "buy_m";
                    m_TableName_D = "buy_d";
                    m_TableName2 = "payment";
                    m_sFieldName1 = "cur_arrear";
                    m_sFieldName2 = "begin_arrear";

                    this.Title = "매입장 (약식)";
                    break;
                default:
                    m_TableName_M = "sale_m";
                    m_TableName_D = "sale_d";
                    m_TableName2 = "receive";
                    m_sFieldName1 = "cur_recvbl";
                    m_sFieldName2 = "begin_recvbl";

                    this.Title = "매출장 (약식)";
                    break;
            }

            // 설정 정보 얻기
            m_cfgForm = GMod.GetUserConfig(GetType().Name);
            // The form config is keyed by the class name, so purchase and sales windows share one
            // config, including the saved window position.
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());

            // The finder's search is limited to the login user's office and the current mode.
            m_parm_cust = new CustomersFindWindow.Params("");
            m_parm_cust.Ocode = GVar.LoginUser.OfficeCode;
            m_parm_cust.BizMode = _bizmode;

            this.fbCustomersBuy.Parms = m_parm_cust;

            // This modeless window closes with the window that opened it.
            _parent.Closed += close_Event;
        }

        #region ====== 초기화 =========================================================================================

        // 컨트롤들 초기화
        private bool InitControls() {
            // Always returns true, so Window_Loaded goes on to restore the window position.
            InitSpread();

            return true;
        }

        /// <summary>
        /// 스프레드 초기 설정
        /// </summary>
        private void InitSpread() {
            dataGrid1.SetMjStyle(m_cfgGrid, this, MjDataGrid.MjDataGridStyle.ReadOnlyForm);
            // Each numeric column takes its decimal places from the database options for quantity,
            // price or amount.
            dataGrid1.SetColumnTypeNumber("qty", GVar.ConfigDB.OptQtyDecNum, false, false, true);
            dataGrid1.SetColumnTypeNumber("price", GVar.ConfigDB.OptPriceDecNum, false, false, true);
            dataGrid1.SetColumnTypeNumber("tot_amt", GVar.ConfigDB.OptAmtDecNum, false, false, true);
            dataGrid1.SetColumnTypeNumber("remainAmount", GVar.ConfigDB.OptAmtDecNum, false, false, true);
            label_balance.ContentStringFormat = "{0:d}";

            // All five panels get their background from the mode.
            ControlsUtil.SetDocumentPanelBackground(backPanel, m_BizMode, true);
            ControlsUtil.SetDocumentPanelBackground(backPanel2, m_BizMode, true);
            ControlsUtil.SetDocumentPanelBackground(backPanel3, m_BizMode, true);
            ControlsUtil.SetDocumentPanelBackground(backPanel4, m_BizMode, true);
            ControlsUtil.SetDocumentPanelBackground(backPanel5, m_BizMode, true);
        }

        #endregion 

        #region ====== 이벤트 ==========================================================================================

        // 화면로딩이 완료됐을 때
        private void Window_Loaded(object sender, RoutedEventArgs e) {
            // 컨트롤들 초기화
            if (!InitControls()) {
                this.Close();
                return;
            }

            // Reads the value that location_click saves, default 0. Values other than 0 or 1 leave
            // the radio buttons and Topmost unchanged, and non-numeric text makes int.Parse throw.
            int i = int.Parse(m_cfgForm.GetValue("매입매출장_위치", "0"));

            switch (i) {
                case 0:
                    this.location_normal.IsChecked = true;
                    this.Topmost = false;
                    break;
                case 1:
                    this.location_topmost.IsChecked = true;
                    this.Topmost = true;
                    break;
            }
        }

        // 화면이 닫힐 때
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            // Saves the grid's column layout when the window closes.
            dataGrid1.MjSaveLayout();
        }


        // 닫기 버튼을 눌렀을 때
        private void btnClose_Click(object sender, RoutedEventArgs e) {
            this.Close();
        }

        // 키 처리
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e) {
            // Only F5 with no modifier runs a query. F5 with a modifier does nothing, and the
            // event is never marked handled.
            if (e.Key == Key.F5) {
                if (e.KeyboardDevice.Modifiers == ModifierKeys.None) {
                    ControlsUtil.PerformClick(btnQuery);
                }
                return;
            }
        }

        /// <summary>
        /// Opens the partner editor for the finder's partner. It returns quietly when the code is
        /// empty and shows a message when it is null.
        /// </summary>
        private void btnEdit_Click(object sender, RoutedEventArgs e) {
            // 선택한 행 인덱스
            if (fbCustomersBuy.Code == string.Empty)
                return;

            string sCode = fbCustomersBuy.Code;

            if (sCode == null) {
                MessageBox.Show(this, Properties.Resources.MSG_EDIT_SELECT);
                return;
            }

            CustomersSaveWindow w = new CustomersSaveWindow(SaveMode.EDIT);
            w.Code = sCode;
            // The dialog's owner is this window's own owner, not this window.
            w.Owner = this.Owner;
            w.BizType = m_BizMode;
            w.ShowDialog();
            // Only focus is restored afterwards; the grid and labels keep what they showed before
            // the edit.
            fbCustomersBuy.Focus();
        }

        // 상단 메뉴 중 조회
        private void btnQuery_Click(object sender, RoutedEventArgs e) {
            // A partner is required. Its code must parse as an int, since both calls below go
            // through int.Parse.
            if (fbCustomersBuy.Code == string.Empty) {
                MsgBox.ShowExclamation(this, "거래처를 입력하세요.", "");
                fbCustomersBuy.Focus();
                return;
            }

            // RefreshSheet clears the detail labels first, so Refresh_CustInfo must run after it
            // to refill address, phone and memo.
            this.RefreshSheet();
            Refresh_CustInfo(int.Parse(fbCustomersBuy.Code));
        }

        // 창 위치 변경 (일반, 맨앞, 맨뒤)
        private void location_click(object sender, RoutedEventArgs e) {
            // The radio button's Tag holds 0 for normal or 1 for topmost. It is saved under the
            // key Window_Loaded reads, so the choice is restored on the next open.
            int i = int.Parse(((RadioButton) sender).Tag.ToString());
            m_cfgForm.SetValue("매입매출장_위치", i.ToString());

            switch (i) {
                case 0:
                    this.Topmost = false;
                    break;
                case 1:
                    this.Topmost = true;
                    break;
            }
        }
        #endregion

        #region ====== 사용자 정의 함수 ===================================================================================
        
        /// <summary>
        /// Loads one partner's phone, memo and address, the address being zip code and both address
        /// parts joined by spaces and trimmed. If no row matches, the labels keep their earlier
        /// text; query errors go to GMod.ExceptionCommon.
        /// </summary>
        void Refresh_CustInfo(int _code) {
            string sSQL = string.Empty;

            sSQL = " SELECT code, " + m_sFieldName1 + " as cur_balance, telno, TRIM(CONCAT(zipcode , ' ', addr_m , ' ', addr_d)) as address, memo";
            sSQL += " FROM customers";
            sSQL += " WHERE code = " + _code;

            try {
                m_CustITable = GVar.Db.GetDataTable(sSQL);
                if (m_CustITable.Rows.Count > 0) {
                    label_address.Content = m_CustITable.Rows[0]["address"].ToString();
                    label_telno.Content = m_CustITable.Rows[0]["telno"].ToString();
                    txtMemo.Text = m_CustITable.Rows[0]["memo"].ToString();
                }
            } catch (Exception e) {
                GMod.ExceptionCommon(e, true);
            }

        }

        /// <summary>
        /// After a search, a found code loads the ledger and partner info as the query button does.
        /// An empty code clears the labels and unbinds the grid.
        /// </summary>
        private void fbCustomersBuy_AfterFind(object sender, bool succ) {
            if (fbCustomersBuy.Code != string.Empty) {
                this.RefreshSheet();
                Refresh_CustInfo(int.Parse(fbCustomersBuy.Code));

                return;
            } else {
                InitControlsContent();
                if (dataGrid1.ItemsSource != null) {
                    dataGrid1.ItemsSource = null;
                }
            }
        }

        // 상세 내역 초기화
        private void InitControlsContent() {
            label_address.Content = string.Empty;
            label_telno.Content = string.Empty;
            txtMemo.Text = string.Empty;
            label_count.Content = string.Empty;
            label_total.Content = string.Empty;
            // Without this reset, AddPreBalanceRow would add onto the previous query's total.
            m_fSaleTotal = 0;
            label_balance.Content = string.Empty;
        }

        /// <summary>
        /// 화면 데이터 갱신
        /// </summary>
        private void RefreshSheet(bool isSkipMsgBox = false) {
            this.InitControlsContent();

            dataGrid1.ItemsSource = null;

            this.Cursor = Cursors.Wait;

            string sWHERE = string.Empty;
            // The brought-forward window starts on the first day of the month GetLastBeginMonth
            // returns for the range start.
            string sDateFrom = DbObject.Options.GetLastBeginMonth(GVar.Db, dtpDate.SelectedDate1) + "-01";
            string sDATA;

            // A zero month becomes January so the date literal has a valid month.
            if(sDateFrom == "0000-00-01") {
                sDateFrom = "0000-01-01";
            }
            // The brought-forward window ends the day before the range starts, so no deal is
            // counted both as carried and as a grid line.
            sDATA = dtpDate.SelectedDate1.AddDays(-1).ToString("yyyy-MM-dd");

            if(fbCustomersBuy.Code != string.Empty) {
                // The same partner filter goes to both loaders; int.Parse throws on a non-numeric
                // code.
                sWHERE = " AND c.code = " + int.Parse(fbCustomersBuy.Code);
            }

            // Both tables must be loaded before the carried row is built, since it reads
            // m_dtTable2 and writes into m_dtTable.
            this.Refresh_Sheet1(sWHERE, sDateFrom);
            this.Refresh_Sheet2(sWHERE, sDATA, sDateFrom);

            this.Cursor = Cursors.Arrow;

            // If only the brought-forward sum exists, the grid shows just the carried row. The
            // balance label shows that row, and the count, total and success message are skipped.
            if (m_dtTable.Rows.Count == 0 && m_dtTable2.Rows.Count == 0) {
                FloatMsg.Show(Properties.Resources.MSG_ROWS_ZERO);
                return;
            } else {
                dataGrid1.ItemsSource = m_dtTable;

                AddPreBalanceRow(m_dtTable);

                // The last row's running balance is the closing balance. For example, carried
                // 1,180 plus a deal of 200 minus a payment of 100 ends at 1,280.
                label_balance.Content = string.Format("{0:##,##0}", double.Parse(m_dtTable.Rows[m_dtTable.Rows.Count - 1]["remainAmount"].ToString()));

                if (m_dtTable.Rows.Count > 1) {
                    // The count leaves out the inserted carried row.
                    label_count.Content = m_dtTable.Rows.Count - 1;
                    label_total.Content = string.Format("{0:##,##0}", m_fSaleTotal);

                    FloatMsg.Show(Properties.Resources.MSG_VIEW_SUCC);
                }
            }
        }

        /// <summary>
        /// Joins each partner and its begin balance row to the detail lines from Refresh_Sheet3. It
        /// appends payment rows from Refresh_Sheet4 with UNION ALL and stores the result in
        /// m_dtTable.
        /// </summary>
        private void Refresh_Sheet1(string _sWHERE, string _sDateFrom) {
            string sSQL = string.Empty;
            string sWHERE = string.Empty;
            string sDateFrom = string.Empty;

            sDateFrom = DbObject.Options.GetLastBeginMonth(GVar.Db , dtpDate.SelectedDate1);

            // Deal rows carry the partner's current balance in cur_balance; payment rows carry
            // NULL there, which is how AddPreBalanceRow tells them apart. remainAmount starts at 0
            // and is filled in later.
            sSQL = " SELECT c.code, c." + m_sFieldName1 + " AS cur_balance, b." + m_sFieldName2 + " AS base_balance, c.remarks AS cust_remarks, j1.dealdate";
            sSQL += ", j1.pname, j1.qty, j1.price, j1.tot_amt, j1.remarks, 0.0 AS remainAmount ";
            sSQL += " FROM (customers as c";
            sSQL += " INNER JOIN customer_begin_balance as b on (c.code = b.ccode))";
            sSQL += " INNER JOIN (";
            sSQL += Refresh_Sheet3(_sWHERE);
            sSQL += ") as j1 on (c.code = j1.ccode)";

            if (fbCustomersBuy.Code != string.Empty) {
                sWHERE = " AND c.code = " + int.Parse(fbCustomersBuy.Code);
            }

            // Dashes are dropped and six characters kept to form the yyyymm key. This clause is
            // always appended, so the WHERE is always emitted. Cutting after the first AND removes
            // the leading one: " AND c.code = 5 AND b.yyyymm = …" becomes " c.code = 5 AND
            // b.yyyymm = …".
            sWHERE += " AND b.yyyymm = " + sDateFrom.Replace("-", "").Substring(0, 6);

            if (sWHERE != string.Empty) {
                sSQL = sSQL + "WHERE " + sWHERE.Substring(sWHERE.IndexOf("AND") + 3);
            }

            sSQL += " UNION ALL";                // 신버전 현황.매입현황 또는 매출현황용 입출금(receive, payment) 정보 표시 위해서.

            // The ORDER BY that ends Refresh_Sheet4 comes last in the statement, so it sorts the
            // whole union by date text, then partner. AddPreBalanceRow relies on that order for
            // its running balance.
            sSQL += Refresh_Sheet4(_sWHERE);
            try {
                m_dtTable = GVar.Db.GetDataTable(sSQL);
            } catch (Exception e) {
                GMod.ExceptionCommon(e, true);
            }
        }

        /// <summary>
        /// Builds the brought-forward balance per partner. It is the last begin month's begin
        /// balance, plus deals from that month's first day to the day before the range, minus
        /// payments in the same window. The result is stored in m_dtTable2.
        /// </summary>
        private void Refresh_Sheet2(string _sWHERE, string _sDateTo, string _sDateFrom) {
            string sSQL = string.Empty;

            sSQL = " SELECT a.code, SUM(a.sumtot) as sumtot FROM (";
            
            // The begin balance of the last closed month, from whose first day the sums below run.
            sSQL += " SELECT b.ccode as code, b." + m_sFieldName2 + " as sumtot";
            sSQL += " FROM customer_begin_balance as b";
            sSQL += " INNER JOIN customers as c on (b.ccode = c.code)";
            sSQL += " WHERE b.yyyymm = " + DbObject.Options.GetLastBeginMonth(GVar.Db, dtpDate.SelectedDate1).Replace("-", "");
            sSQL += _sWHERE;
            sSQL += " UNION ALL";
            sSQL += " SELECT a.ccode as code, SUM(b.tot_amt) as sumtot";
            sSQL += " FROM (" + m_TableName_M + " as a";
            sSQL += " INNER JOIN " + m_TableName_D + " as b on (a.midx = b.midx))";
            sSQL += " INNER JOIN customers as c on (a.ccode = c.code)";
            // The dates are already yyyy-MM-dd strings; a format specifier on a string argument is
            // ignored, so the text goes in unchanged.
            sSQL += string.Format(" WHERE a.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#", _sDateFrom, _sDateTo);
            sSQL += _sWHERE;
            sSQL += " GROUP BY a.ccode";

            // 신버전 현황.매입현황 또는 매출현황용 입출금(receive, payment) 정보 표시 위해서.
            sSQL += " UNION ALL";
            // Payment amounts, discounts and used points are negated, so the outer sum gives the
            // begin balance plus deals minus payments for the brought-forward window.
            sSQL += " SELECT a.ccode as code, SUM(a.amount + a.dc + a.usepoint) * -1 as sumtot";
            sSQL += " FROM " + m_TableName2 + " as a";
            sSQL += " INNER JOIN customers as c on (a.ccode = c.code)";
            sSQL += string.Format(" WHERE a.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#", _sDateFrom, _sDateTo);
            sSQL += _sWHERE;
            sSQL += " GROUP BY a.ccode";
            sSQL += ") AS a";
            // Adds the begin balance, the deal part and the payment part into one row per partner.
            sSQL += " GROUP BY a.code";

            try {
                // GROUP BY a.code leaves one row per partner. For example, begin 1,000, deals 500,
                // payments 300 with a discount of 20 give 1,000 + 500 − 320 = 1,180.
                m_dtTable2 = GVar.Db.GetDataTable(sSQL);
            } catch (Exception e) {
                GMod.ExceptionCommon(e, true);
            }
        }

        /// <summary>
        /// Returns the inner query of deal detail lines for the range dtpDate.Text1 to Text2. The
        /// date is yyyy-mm-dd text, and pnorm is added in parentheses to the name when it is not
        /// empty. The partner filter is applied by the outer query in Refresh_Sheet1.
        /// </summary>
        private string Refresh_Sheet3(string _sWHERE) {
            string sSQL = string.Empty;

            sSQL = " SELECT a.ccode, FORMAT(a.dealdate, 'yyyy-mm-dd') as dealdate";
            sSQL += ", a.midx, IIF(b.pnorm = '', b.pname, CONCAT(b.pname, ' (', b.pnorm, ')')) AS pname";
            sSQL += ", b.qty, b.price, b.tot_amt, b.remarks";
            sSQL += " FROM " + m_TableName_M + " as a";
            sSQL += " INNER JOIN " + m_TableName_D + " as b on (a.midx = b.midx)";
            sSQL += string.Format(" WHERE a.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#", dtpDate.Text1, dtpDate.Text2);
            sSQL += " ORDER BY a.dealdate, a.midx, b.pcode";
            return sSQL;
        }

        /// <summary>
        /// Returns payment rows for the range. Each name is the mode's deposit or withdrawal label
        /// plus the payment type's dictionary name in parentheses. The amount goes in tot_amt and
        /// cur_balance is NULL.
        /// </summary>
        private string Refresh_Sheet4(string _sWHERE) {      // 신버전 현황.매입현황 또는 매출현황용 입출금(receive, payment) 정보 표시 위해서.
            string sSQL = string.Empty;
            string sPayment;

            if (m_BizMode == BizMode.SALE) {
                sPayment = "입금";
            } else {
                sPayment = "출금";
            }

            sSQL = " SELECT a.ccode AS code, NULL AS cur_balance, 0.0 AS base_balance, a.remarks";
            sSQL += ", FORMAT(a.dealdate, 'yyyy-mm-dd') as dealdate";
            sSQL += ", '" + sPayment + "' & '(' & b.name & ')' AS pname";
            sSQL += ", 0 AS qty, 0 AS price, a.amount AS tot_amt, '' AS cust_remarks, 0 AS remainAmount ";
            sSQL += " FROM (" + m_TableName2 + " as a";
            sSQL += " INNER JOIN code_dictionary as b on (a.dealtype = b.code AND b.cate_code = 6))";
            sSQL += " INNER JOIN customers as c on (a.ccode = c.code)";
            sSQL += string.Format(" WHERE a.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#", dtpDate.Text1, dtpDate.Text2);
            sSQL += _sWHERE;
            // Grouping also on a.nidx keeps separate payment records from merging into one row.
            sSQL += " GROUP BY FORMAT(a.dealdate, 'yyyy-mm-dd'), a.ccode";
            sSQL += ", a.remarks, '" + sPayment + "' & '(' & b.name & ')', a.amount, a.dealdate, a.nidx";
            sSQL += " ORDER BY dealdate, code";
            return sSQL;
        }

        /// <summary>
        /// Inserts the carried row at index 0, then writes a running remainAmount down the rows.
        /// Deal amounts are added and payment amounts subtracted, and deal amounts also go into
        /// m_fSaleTotal.
        /// </summary>
        private void AddPreBalanceRow(DataTable _table) {
            // Row count before the insert; after InsertAt these rows sit at indexes 1 to i.
            int i = _table.Rows.Count;
            int j = 0;
            double dPreBalance = 0;

            // The table is already bound to the grid, so the insert and updates run between the
            // grid's BeginDataUpdate and EndDataUpdate calls.
            dataGrid1.BeginDataUpdate();

            DataRow r = _table.NewRow();
            r["pname"] = "[이월]";
            
            // The carried value is the first sumtot, or 0 when m_dtTable2 is null, empty or holds
            // an empty sum.
            if(m_dtTable2 != null && m_dtTable2.Rows.Count > 0 && m_dtTable2.Rows[j]["sumtot"].ToString() != string.Empty) {
                r["remainAmount"] = double.Parse(m_dtTable2.Rows[j]["sumtot"].ToString());
                dPreBalance = double.Parse(m_dtTable2.Rows[j++]["sumtot"].ToString());
            } else {
                r["remainAmount"] = 0;
                dPreBalance = 0;
            }

            _table.Rows.InsertAt(r, 0);
            
            for (int k = 1; k <= i; k++) {
                // An empty cur_balance marks a payment row. For example, carried 1,180 and a deal
                // of 200 give 1,380 with a total of 200; a later payment of 100 gives 1,280.
                if (_table.Rows[k]["cur_balance"].ToString() != string.Empty) {
                    dPreBalance += double.Parse(_table.Rows[k]["tot_amt"].ToString());
                    m_fSaleTotal += double.Parse(_table.Rows[k]["tot_amt"].ToString());
                } else {
                    dPreBalance -= double.Parse(_table.Rows[k]["tot_amt"].ToString());
                }

                _table.Rows[k]["remainAmount"] = dPreBalance;
            }

            dataGrid1.EndDataUpdate();
        }


        #endregion
        
        /// <summary>
        /// Handler attached to the parent's Closed event in the constructor.
        /// </summary>
        public void close_Event(object sender, EventArgs e) {
            Close();
        }

        private void Window_ContentRendered(object sender, EventArgs e) {
            // Moves focus to the partner finder once the window has been drawn.
            this.fbCustomersBuy.Focus();
        }
    }
}
