/*
 * Edits one purchase or sale slip: a master row in m_dtRowMst and its detail lines in
 * m_dtTableDet, which is the grid's data source. DoNewSlip or RefreshDataTable fills both and
 * passes them to ShowSlip. Products, returns and grid edits then change only the in-memory lines,
 * with CalcDiscount, CalcAmount and ShowTotal recomputing amounts as they go. DataSave writes the
 * master and changed lines after the authority checks and IsEditable, then flags the management
 * tab to reload. Deleting a saved line, moving the customer or editing several lines goes to the
 * database at once, so the slip is saved first and reloaded afterwards.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using DevExpress.Xpf.Grid;
using MjLib;
using MjWpfControls;
using MjWpfForms;
using J3Main.BaseClasses;
using J3Main.DbObject;
using J3Main.Modules;

namespace J3Main
{
    /// <summary>
    /// 매입/매출 전표입력 : 한 전표(마스터 + 상세)를 불러와 상품을 추가/수정/삭제하고 저장한다.
    /// 탭 이름은 "SaleSaveUC_" + BizMode 이다.
    /// </summary>
    [DesignTimeVisible(false)]
    public partial class SaleSaveUC : MdiChildCommon
    {
        /// <summary>
        /// Set once in the constructor. It picks the buy or sale tables, the buy_ or sale_ customer
        /// columns, the price field, and the config and tab names.
        /// </summary>
        private readonly BizMode m_bizMode;
        /// <summary>
        /// Table helpers for the master and detail tables of the chosen mode, both built on the
        /// shared GVar.Db connection.
        /// </summary>
        private readonly SaleMstTable m_dbMst;
        private readonly SaleDetTable m_dbDet;
        /// <summary>
        /// Form options are keyed by the class name plus the mode, so buying and selling keep
        /// separate settings.
        /// </summary>
        private IConfigManager m_cfgForm;
        private IConfigManager m_cfgGrid;

        /// <summary>
        /// The one master row on screen. DoNewSlip accepts its changes at once, so its RowState in
        /// DataSave reflects only edits made after loading.
        /// </summary>
        private DataRow m_dtRowMst;
        /// <summary>
        /// Detail lines plus an extra stock_qty column for display. Lines still in Added state are
        /// the unsaved ones, and the credit check and customer repricing select them by that state.
        /// </summary>
        private DataTable m_dtTableDet;

        /// <summary>
        /// Detail seq to focus on the first load only; -1 focuses nothing.
        /// </summary>
        private int m_initSeq;
        /// <summary>
        /// When set before loading, this takes precedence over MasterIndex. It must hold dealdate
        /// as DateTime, custcode as int and custname as string, because Window_Loaded casts them
        /// directly.
        /// </summary>
        private Dictionary<string, object> m_args;
        /// <summary>
        /// Grid columns that Enter may stop on, split from the semicolon list in the options.
        /// </summary>
        private string[] m_tabStopFields;
        /// <summary>
        /// At most one modeless memo window. It is null when none is open, and its Closed handler
        /// resets it.
        /// </summary>
        private CustomerMemoWindow m_memoWindow;

        /// <summary>
        /// 화면의 전표번호 (저장 전 신규전표는 -1)
        /// </summary>
        public int MasterIndex { get; private set; }

        /// <summary>
        /// 다른 화면에서 전표가 바뀌면 1 이상으로 설정되며, 이 탭이 활성화될 때 다시 불러온다.
        /// </summary>
        public int NeedRefreshState { get; set; }

        /// <summary>
        /// Index -1 makes Window_Loaded start an empty new slip.
        /// </summary>
        public SaleSaveUC(BizMode _bizMode) : this(_bizMode, -1, -1)
        {
        }

        /// <summary>
        /// Opens a saved slip without focusing any line.
        /// </summary>
        public SaleSaveUC(BizMode _bizMode, int _masterIndex) : this(_bizMode, _masterIndex, -1)
        {
        }

        /// <param name="_seq">처음 선택할 상세 순번 (-1 : 없음)</param>
        public SaleSaveUC(BizMode _bizMode, int _masterIndex, int _seq)
        {
            InitializeComponent();

            m_bizMode = _bizMode;
            Name = _bizMode.ToString();
            Title = (_bizMode == BizMode.BUY) ? "매입전표 입력" : "매출전표 입력";
            MasterIndex = _masterIndex;
            m_initSeq = _seq;

            m_dbMst = new SaleMstTable(GVar.Db, _bizMode);
            m_dbDet = new SaleDetTable(GVar.Db, _bizMode);
            // The grid config is looked up by this form config's ID, so the form config has to
            // exist first.
            m_cfgForm = GMod.GetUserConfig(GetType().Name + "_" + _bizMode, BizConfigLocation.UserConfig);
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());
        }

        /// <summary>
        /// 새 탭으로 열릴때 신규전표의 일자(dealdate), 거래처(custcode, custname)를 넘긴다.
        /// </summary>
        public void SetArgs(Dictionary<string, object> _args)
        {
            m_args = _args;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The authority check runs first, so LoadedCommon is skipped for a user without view
            // rights. Either failure closes the tab before any data is loaded.
            if (!GVar.Auth.CheckAuth(GetType().Name, m_bizMode.ToString(), AuthorityType.VIEW_OR_USE) || !LoadedCommon(m_cfgForm))
            {
                Close();
                return;
            }

            // Grid style and options are applied before data is shown, because ApplyOptions hides
            // or shows the stock column.
            dataGrid1.SetMjStyle(m_cfgGrid, this, MjDataGrid.MjDataGridStyle.EditView);
            fbCustomer.Parms = new CustomersFindWindow.Params(string.Empty) { BizMode = m_bizMode, IsAllowAddNew = true };
            ApplyOptions();

            // Arguments take precedence. Otherwise only a positive index loads from the database,
            // and both 0 and -1 start an empty slip dated today.
            if (m_args != null)
                DoNewSlip((DateTime)m_args["dealdate"], (int)m_args["custcode"], (string)m_args["custname"]);
            else if (MasterIndex > 0)
                RefreshDataTable(MasterIndex, m_initSeq);
            else
                DoNewSlip(DateTime.Today, 0, string.Empty);
        }

        private void Window_MdiTabActivated(object sender, DevExpress.Xpf.Docking.Base.DockItemActivatedEventArgs e)
        {
            // Only a saved slip is reloaded. The flag is cleared either way, so a flag raised
            // while a new slip is open is dropped.
            if (NeedRefreshState > 0 && MasterIndex > 0)
                RefreshDataTable(MasterIndex);
            NeedRefreshState = 0;
        }

        private void Window_Closing(object sender, DevExpress.Xpf.Docking.Base.ItemCancelEventArgs e)
        {
            // Stores the form settings and grid layout, and closes an open memo window together
            // with the tab.
            ClosingCommon(m_cfgForm);
            dataGrid1.MjSaveLayout();
            m_memoWindow?.Close();
        }

        /// <summary>
        /// 환경설정(SaleSaveOptionWindow)의 Tab 이동(거래일자, 전표비고, 그리드 컬럼), 재고표시, 전표이익률표시(매출)를 화면에 적용
        /// </summary>
        private void ApplyOptions()
        {
            // Options are stored as text and compared with true.ToString(), so only the text True
            // counts. A missing key falls back to False.
            ControlsUtil.SetTabStop(dtpDealDate, m_cfgForm.GetValue("TabStop_거래일자", false.ToString()) == true.ToString());
            ControlsUtil.SetTabStop(txtRemarks, m_cfgForm.GetValue("TabStop_전표비고", false.ToString()) == true.ToString());
            // The default stop columns are pname, qty and price.
            m_tabStopFields = m_cfgForm.GetValue("MainGrid_TabStop", "pname;qty;price").Split(';');
            dataGrid1.SetColumnHidden("stock_qty", !IsShowStock());
            // The profit rate is shown only when selling and its option is set.
            txtProfit.Visibility = m_bizMode == BizMode.SALE && m_cfgForm.GetValue("전표이익률표시", false.ToString()) == true.ToString() ? Visibility.Visible : Visibility.Collapsed;
        }

        private bool IsShowStock()
        {
            // Unlike the other options, stock display defaults to True when it has never been set.
            return m_cfgForm.GetValue("재고표시", true.ToString()) == true.ToString();
        }

        /// <summary>
        /// 신규전표 : 일자와 거래처(코드 0이면 미지정)만 정해진 빈 전표
        /// </summary>
        public void DoNewSlip(DateTime _dealDate, int _custCode, string _custName)
        {
            // -1 marks the slip as unsaved. DataSave then asks for INPUT rather than EDIT rights,
            // and IsEditable checks only the date on screen.
            MasterIndex = -1;
            m_dtRowMst = m_dbMst.GetNewRow(GVar.Db.GetEmptyDataTable(m_dbMst.TableName));
            m_dtRowMst["dealdate"] = _dealDate;
            m_dtRowMst["ccode"] = _custCode;
            m_dtRowMst["ocode"] = GVar.LoginUser.OfficeCode;
            // Accepting here turns the defaults into the row's original values, so only later
            // edits count as changes.
            m_dtRowMst.AcceptChanges();

            m_dtTableDet = GVar.Db.GetEmptyDataTable(m_dbDet.TableName);
            // stock_qty is added so the empty table has the same columns as the table
            // RefreshDataTable's join returns. The grid then binds new and saved slips the same
            // way.
            m_dtTableDet.Columns.Add("stock_qty", typeof(double));
            // A customer code of 0 means no customer, so no name is shown.
            ShowSlip(_custCode > 0 ? _custName : string.Empty, -1);
        }

        /// <summary>
        /// 전표를 다시 불러온다.
        /// </summary>
        /// <param name="_seq">선택할 상세 순번 (-1 : 없음)</param>
        public void RefreshDataTable(int _masterIndex, int _seq = -1)
        {
            // The master is looked up by the index as text. A null result or no rows falls back to
            // an empty slip dated today.
            DataTable mst = m_dbMst.GetDataTable(_masterIndex.ToString());
            if (mst == null || mst.Rows.Count == 0)
            {
                MsgBox.ShowInformation(string.Format("전표를 찾을 수 없습니다.\n전표번호:{0}", _masterIndex));
                DoNewSlip(DateTime.Today, 0, string.Empty);
                return;
            }

            MasterIndex = _masterIndex;
            // The LEFT JOIN on product, storehouse and the master's office keeps lines that have
            // no stock record; their stock_qty is DBNull. Lines come back ordered by seq.
            m_dtRowMst = mst.Rows[0];
            // 재고(stock_qty) : 상세행 창고의 현재고
            m_dtTableDet = GVar.Db.GetDataTable(string.Format("SELECT d.*, s.qty AS stock_qty FROM ({0} AS d INNER JOIN {1} AS m ON d.midx = m.midx)"
                + " LEFT JOIN stock_current AS s ON (d.pcode = s.pcode AND d.scode = s.scode AND m.ocode = s.ocode) WHERE d.midx = @midx ORDER BY d.seq", m_dbDet.TableName, m_dbMst.TableName),
                new[] { GVar.Db.CreateDbParameter("@midx", _masterIndex) }, false);

            // The name is read fresh from the customers table by the stored ccode.
            ShowSlip(CustomersTable.GetName(m_dtRowMst["ccode"].ToString(), GVar.Db), _seq);
        }

        private void ShowSlip(string _custName, int _seq)
        {
            txtDealNum.Text = m_dtRowMst["dealnum"].ToString();
            dtpDealDate.SelectedDate = (DateTime)m_dtRowMst["dealdate"];
            // A code of 0 shows as an empty box. A DBNull ccode, from a slip saved without a
            // customer, gives empty text as well.
            fbCustomer.SetTextCode(m_dtRowMst["ccode"].ToString() == "0" ? string.Empty : m_dtRowMst["ccode"].ToString(), _custName);
            txtRemarks.Text = m_dtRowMst["remarks"].ToString();
            // An open memo window switches to this slip's customer.
            m_memoWindow?.ChangeCustomer(fbCustomer.GetCodeToInt(0), fbCustomer.Text);

            // Rebinding is required, because DoNewSlip and RefreshDataTable each create a new
            // DataTable.
            dataGrid1.ItemsSource = m_dtTableDet;
            // Every line is scanned, and the one whose seq matches is focused. With -1 or no
            // match, the focus is left as the grid sets it.
            for (int i = 0; i < m_dtTableDet.Rows.Count; i++)
            {
                if ((int)m_dtTableDet.Rows[i]["seq"] == _seq)
                    dataGrid1.View.FocusedRowHandle = dataGrid1.GetRowHandleByListIndex(i);
            }
            ShowTotal();
        }

        private void ShowTotal()
        {
            // The grand total is the sum of tot_amt over the current lines.
            txtTotal.Text = ControlsUtil.GetNumComma(m_dtTableDet.Compute("SUM(tot_amt)", ""));

            // 전표이익률 (이익률계산방식 : 매출가는 공급가액, 매입가는 원가 × 수량)
            double sale = m_dtTableDet.Select().Sum(r => Convert.ToDouble(r["sup_amt"]));
            // Cost counts only lines whose cost_amt is 0 or more. Lines with a negative or null
            // cost are left out of cost, but their sup_amt still counts as sales.
            double cost = m_dtTableDet.Select("cost_amt >= 0").Sum(r => Convert.ToDouble(r["cost_amt"]) * Convert.ToDouble(r["qty"]));
            // The four formulas are margin on sales, markup on cost, sales over cost and cost over
            // sales, each with a zero divisor replaced by 1. Example: sale 10,000 and cost 8,000
            // give 0.2, 0.25, 1.25 and 0.8.
            double[] rates = { (sale - cost) / (sale == 0 ? 1 : sale), (sale - cost) / (cost == 0 ? 1 : cost), sale / (cost == 0 ? 1 : cost), cost / (sale == 0 ? 1 : sale) };
            // OptProfitFormulaType indexes the array, so it must be 0 to 3. With the example
            // above, type 1 shows 25%.
            txtProfit.Text = string.Format("이익률 : {0:#,##0.##}%", rates[GVar.ConfigDB.OptProfitFormulaType] * 100);
        }

        /// <summary>
        /// 상품검색창에서 고른 상품들을 상세행으로 추가 : POS 와 같이 거래중지 거래처는 막고, 거래처 단가와 할인(FnPrice)을 적용하며, 매출은 외상한도를 넘으면 넣지 않는다.
        /// </summary>
        private void AddProducts()
        {
            // 0 means no customer, so the sale-stop check runs only for a real customer.
            int ccode = fbCustomer.GetCodeToInt(0);
            if (ccode > 0 && CustomersTable.IsSaleStopYn(GVar.Db, ccode))
                return;

            ProductFindWindow.Params parms = new ProductFindWindow.Params("");
            parms.IsAllowMultiSelect = true;
            parms.BizMode = m_bizMode;
            parms.Ocode = (int)m_dtRowMst["ocode"];
            parms.Ccode = ccode;
            // Stock is looked up in the user's storehouse only when the stock column is shown;
            // otherwise 0 is passed.
            parms.Scode = IsShowStock() ? GVar.LoginUser.StoreHouseCode : 0;

            // A null result means the search was cancelled and nothing changes.
            DataTable products = TableBase.ShowMuitiFindWindow(new ProductTable.DataFind(), parms, Window.GetWindow(this));
            if (products == null)
                return;

            // New lines are built in a clone, so nothing reaches the grid until the credit check
            // below passes.
            DataTable added = m_dtTableDet.Clone();
            foreach (DataRow product in products.Rows)
            {
                DataRow row = m_dbDet.GetNewRow(added);
                // On an unsaved slip this is -1.
                row["midx"] = MasterIndex;
                row["pcode"] = product["code"];
                row["pname"] = product["name"];
                row["pnorm"] = product["norm"];
                row["tax_type"] = product["tax_yn"];
                row["scode"] = GVar.LoginUser.StoreHouseCode;
                row["charge_code"] = GVar.LoginUser.UserCode;
                // A product picked with no quantity gets 1.
                row["qty"] = Convert.ToDouble(product["qty"]) == 0 ? 1d : Convert.ToDouble(product["qty"]);
                // The unit price is buyprice when buying and saleprice when selling. cost_amt
                // always takes buyprice, which ShowTotal multiplies by qty as cost.
                row["price"] = product[m_bizMode == BizMode.BUY ? "buyprice" : "saleprice"];
                row["cost_amt"] = product["buyprice"];
                row["stock_qty"] = product["jqty"];
                // Amounts are first computed from the list price. SaleReCalcPrice below may then
                // apply the customer's price and discount to the clone.
                CalcAmount(row);
            }

            DataRow cust = GetCustomerRow();
            if (cust != null)
                FnPrice.SaleReCalcPrice(GVar.Db, added, cust, FnPrice.PriceReCalcKind.CUSTOMER, 100, m_bizMode, parms.Ocode, dtpDealDate.SelectedDate ?? DateTime.Today);

            // The credit check counts the new lines plus lines still in Added state on screen.
            // Saved lines are not counted here. Example: 30,000 already unsaved plus 20,000 picked
            // now tests 50,000.
            double unsaved = added.Select().Concat(m_dtTableDet.Select("", "", DataViewRowState.Added)).Sum(r => Convert.ToDouble(r["tot_amt"]));
            // Only sales to a real customer are limited. When the limit is exceeded, all picked
            // lines are dropped together.
            if (m_bizMode == BizMode.SALE && ccode > 0 && CustomersTable.IsOverCreditLimit(GVar.Db, ccode, unsaved, false))
                return;

            // ImportRow keeps each row's RowState, so these lines stay Added and count as unsaved
            // for later checks and repricing.
            foreach (DataRow row in added.Rows)
                m_dtTableDet.ImportRow(row);
            ShowTotal();
        }

        /// <summary>
        /// 전표 거래처의 단가/할인 정보 (code, vattype, price_no, dcrate : 매입/매출), 거래처가 없으면 null
        /// </summary>
        private DataRow GetCustomerRow()
        {
            // The buy_ or sale_ price_no and dcrate columns are aliased to common names, so
            // callers need not know the mode. The result is null with no customer or no matching
            // row.
            DataTable cust = fbCustomer.GetCodeToInt(0) <= 0 ? null : GVar.Db.GetDataTable(string.Format("SELECT code, vattype, {0}_price_no AS price_no, {0}_dcrate AS dcrate FROM customers WHERE code = @code",
                m_bizMode == BizMode.BUY ? "buy" : "sale"), new[] { GVar.Db.CreateDbParameter("@code", fbCustomer.GetCodeToInt(0)) });
            return cust != null && cust.Rows.Count > 0 ? cust.Rows[0] : null;
        }

        /// <summary>
        /// 수량이나 단가가 바뀐 상세의 할인을 다시 구한다 (특별할인, 거래처/상품분류 할인율 : PosWindow 의 CellValueChanged_QtyOrPrice 와 같다).
        /// 할인을 단가에 넣는 설정이면 상품을 넣을 때 단가에 들어갔으므로 할인은 0 이다.
        /// </summary>
        private void CalcDiscount(DataRow _row)
        {
            DataRow cust = GetCustomerRow();
            int ccode = fbCustomer.GetCodeToInt(0);
            int pcode = (int)_row["pcode"];
            double qty = Convert.ToDouble(_row["qty"]);
            double price = Convert.ToDouble(_row["price"]);
            DateTime dealdate = dtpDealDate.SelectedDate ?? DateTime.Today;

            double supl, vat, tot;
            // GetAllDiscount needs the line total with VAT. Without a customer, VAT method 0 is
            // used.
            FnPrice.GetAmtVatTot(qty * price, (TaxType)Convert.ToInt32(_row["tax_type"]), (TaxCalculateType)(cust == null ? 0 : Convert.ToInt32(cust["vattype"])), out supl, out vat, out tot);
            // A line counts as special only when its price equals the special price for this
            // product, customer and date. A price edited to any other value loses that status.
            bool isSpecial = price == FnPrice.GetSpecialPrice(GVar.Db, pcode, ccode, m_bizMode, dealdate, true);
            bool isApplyDcToPrice;
            double dc = FnPrice.GetAllDiscount(GVar.Db, m_bizMode, dealdate, ccode, pcode, cust == null ? 0 : Convert.ToDouble(cust["dcrate"]), qty, price, isSpecial, tot, out isApplyDcToPrice);
            // When the discount is built into the price, dc is 0 so the discount is not taken
            // twice.
            _row["dc"] = isApplyDcToPrice ? 0 : dc;
        }

        /// <summary>
        /// 수량 × 단가로 공급가, 부가세, 합계 계산 (상품 과세구분과 거래처 부가세 방식)
        /// </summary>
        private void CalcAmount(DataRow _row)
        {
            // The VAT method is read by customer code on every call. A null result, meaning no
            // matching customer, falls back to method 0.
            object vattype = GVar.Db.ExecuteScalarObject(string.Format("SELECT vattype FROM customers WHERE code = {0}", fbCustomer.GetCodeToInt(0)));
            double supl, vat, tot;
            FnPrice.GetAmtVatTot(Convert.ToDouble(_row["qty"]) * Convert.ToDouble(_row["price"]), (TaxType)Convert.ToInt32(_row["tax_type"]),
                (TaxCalculateType)(vattype == null ? 0 : Convert.ToInt32(vattype)), out supl, out vat, out tot, Convert.ToDouble(_row["dc"]));
            _row["sup_amt"] = supl;
            _row["vat"] = vat;
            _row["tot_amt"] = tot;
        }

        private void dataview_CellValueChanged(object sender, CellValueChangedEventArgs e)
        {
            // Only qty, price and dc affect the amounts.
            if (e.Column.FieldName == "qty" || e.Column.FieldName == "price" || e.Column.FieldName == "dc")
            {
                // The row handle is converted to a list index to find the bound DataRow.
                DataRow row = m_dtTableDet.Rows[dataGrid1.GetListIndexByRowHandle(e.RowHandle)];
                // A manual dc edit skips CalcDiscount so the typed discount is kept. A qty or
                // price edit recomputes dc first, because CalcAmount reads it.
                if (e.Column.FieldName != "dc")
                    CalcDiscount(row);
                CalcAmount(row);
                ShowTotal();
            }
        }

        /// <summary>
        /// 저장 : 상세가 있으면 마스터를 입력(신규)하거나 바뀐 항목을 수정한 뒤, 추가된 상세는 입력하고 바뀐 상세는 수정한다.
        /// 입력(신규)/수정 권한, 마감일과 (세금)계산서 발행(마스터가 바뀌면 모든 상세, 아니면 바뀐 상세)을 확인하고, 거래처가 없으면 저장하지 않는다.
        /// </summary>
        private bool DataSave()
        {
            // An empty slip is never saved.
            if (m_dtTableDet.Rows.Count == 0)
            {
                MessageBox.Show(Properties.Resources.MSG_ROWS_ZERO);
                return false;
            }

            int ccode = fbCustomer.GetCodeToInt(0);
            // Screen values are copied into the master here. A missing date becomes today, and
            // customer 0 becomes DBNull.
            TableBase.ChangedAssign(m_dtRowMst, "dealdate", dtpDealDate.SelectedDate ?? DateTime.Today);
            TableBase.ChangedAssign(m_dtRowMst, "ccode", ccode > 0 ? ccode : (object)DBNull.Value);
            TableBase.ChangedAssign(m_dtRowMst, "remarks", txtRemarks.Text);
            // CurrentRows includes Added lines. ModifiedCurrent holds only edited stored lines, so
            // with an unchanged master, new lines are not passed to IsEditable.
            DataRow[] rows = m_dtTableDet.Select("", "", m_dtRowMst.RowState == DataRowState.Modified ? DataViewRowState.CurrentRows : DataViewRowState.ModifiedCurrent);
            // Slips with an index below 0 need INPUT rights; saved slips need EDIT rights.
            if (!GVar.Auth.CheckAuth(GetType().Name, m_bizMode.ToString(), MasterIndex < 0 ? AuthorityType.INPUT : AuthorityType.EDIT) || !IsEditable(rows, "수정을"))
                return false;

            // SaveSlip returns the index through ref. It is copied back to MasterIndex even when
            // saving fails.
            int midx = MasterIndex;
            bool saved = SaveWindowHelper.SaveSlip(SaveWindowHelper.Validator(Owner), m_dbMst, m_dtRowMst, ref midx,
                () => SaveWindowHelper.UpdateChangedFields(m_dbMst, m_dtRowMst, field => m_dbMst.UpdateField(m_dtRowMst, field, true)), m_dbDet, m_dtTableDet);
            MasterIndex = midx;
            if (!saved)
            {
                MessageBox.Show(Properties.Resources.MSG_SAVE_FAIL);
                return false;
            }

            // Other tabs are flagged only after a successful save.
            SendDataChangedMsg();
            return true;
        }

        /// <summary>
        /// 마감일(LastClosingDate) 이전 전표와 (세금)계산서가 발행된 상세는 고치거나 지울 수 없다. (SaleManageUC 의 삭제, PosWindow 의 마감 전표와 같다)
        /// </summary>
        /// <param name="_rows">고치거나 지울 상세</param>
        /// <param name="_action">안내할 작업 ("수정을", "삭제를")</param>
        private bool IsEditable(IEnumerable<DataRow> _rows, string _action)
        {
            // For a saved slip, the earlier of the stored date and the new date is checked, so a
            // slip can be moved neither out of nor into a closed period. Example: stored 10 days
            // before the closing date and moved 5 days after it: the stored date is checked and
            // the edit is refused.
            DateTime dealdate = dtpDealDate.SelectedDate ?? DateTime.Today;
            if (MasterIndex > 0 && (DateTime)m_dtRowMst["dealdate", DataRowVersion.Original] < dealdate)
                dealdate = (DateTime)m_dtRowMst["dealdate", DataRowVersion.Original];
            // A slip dated on the closing date itself is also closed.
            if (dealdate <= GVar.ConfigDB.LastClosingDate)
            {
                MsgBox.ShowInformation(Properties.Resources.MSG_DATA_CLOSED);
                return false;
            }

            // A single line with an invoice number (taxno not DBNull) blocks the whole action.
            if (_rows.Any(row => row["taxno"] != DBNull.Value))
            {
                MsgBox.ShowInformation(string.Format("(세금)계산서가 발행된 전표는 {0} 할 수 없습니다.", _action));
                return false;
            }
            return true;
        }

        /// <summary>
        /// 매입/매출 관리 화면이 열려 있으면 탭이 활성화될 때 다시 조회하게 한다. (ReceiptManageUC 와 같다)
        /// </summary>
        private void SendDataChangedMsg()
        {
            // The tab is found by the name SaleManageUC_ plus the mode. When it is not open,
            // nothing happens.
            SaleManageUC uc = ((MainWindow)Application.Current.MainWindow).GetPanelByTagName(typeof(SaleManageUC).Name + "_" + m_bizMode, false) as SaleManageUC;
            if (uc != null)
                uc.NeedRefreshState = 1;
        }

        /// <summary>
        /// 선택한 상세행 삭제 : 저장된 행은 삭제 권한, 마감일과 (세금)계산서 발행, 테이블의 삭제 검증(반품된 매출 등)을 묻기 전에 확인하고 DB에서 지운 뒤 삭제 로그를 남기고 마스터의 수정시각을 갱신한다.
        /// (SaleManageUC 의 삭제와 같다) 상세가 모두 지워지면 마스터도 지운다.
        /// </summary>
        private void DeleteDetail()
        {
            // A negative handle means no data row is focused.
            int handle = dataGrid1.View.FocusedRowHandle;
            if (handle < 0)
            {
                MessageBox.Show(Properties.Resources.MSG_DEL_SELECT);
                return;
            }

            DataRow row = m_dtTableDet.Rows[dataGrid1.GetListIndexByRowHandle(handle)];
            // Added lines exist only in memory, so they skip every check and all database work.
            bool isSaved = row.RowState != DataRowState.Added;
            if (isSaved)
            {
                // The Original version gives the seq stored in the database.
                string seq = row["seq", DataRowVersion.Original].ToString();
                // Checks run in this order: delete rights, closing date and invoice, the table's
                // own delete validation, then confirmation. If the database delete fails, the line
                // stays on screen.
                if (!GVar.Auth.CheckAuth(GetType().Name, m_bizMode.ToString(), AuthorityType.DEL) || !IsEditable(new[] { row }, "삭제를"))
                    return;
                if (!m_dbDet.IsValidDelete(MasterIndex.ToString(), seq))
                {
                    MessageBox.Show(m_dbDet.LastInvalidErrMessage);
                    return;
                }
                if (MsgBox.ShowYesNo(Properties.Resources.MSG_DEL_YN, "삭제") != MessageBoxResult.Yes || !m_dbDet.DeleteRow(MasterIndex.ToString(), seq, true))
                    return;
                // 로그에는 저장되어 있던 값을 남긴다. (화면의 마스터 값은 저장할 때 다시 옮긴다)
                row.RejectChanges();
                m_dtRowMst.RejectChanges();
                m_dbDet.WriteDeletedLog(m_dtRowMst, row);
                SendDataChangedMsg();
            }
            // Remove, unlike Delete, takes the row out of the table entirely, so a later save
            // never sees it.
            m_dtTableDet.Rows.Remove(row);

            // When the last line of a saved slip goes, the empty master is deleted too. An empty
            // slip with the same date takes its place.
            if (m_dtTableDet.Rows.Count == 0 && MasterIndex > 0)
            {
                m_dbMst.DeleteEmptyMaster(MasterIndex);
                DoNewSlip((DateTime)m_dtRowMst["dealdate"], 0, string.Empty);
                return;
            }
            // Only a database delete updates the master's modified time.
            if (isSaved)
                m_dbMst.UpdateDataTimeOnly(MasterIndex, GVar.LoginUser.UserCode);
            ShowTotal();
        }

        private void btnNew_Click(object sender, RoutedEventArgs e)
        {
            DoNewSlip(DateTime.Today, 0, string.Empty);
        }

        private void btnAddProduct_Click(object sender, RoutedEventArgs e)
        {
            AddProducts();
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            DeleteDetail();
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            if (!DataSave())
                return;

            FloatMsg.Show(Properties.Resources.MSG_SAVE_SUCC, Window.GetWindow(this));
            // Reloading replaces the in-memory rows with the stored ones, so seq values and row
            // states match the database again.
            RefreshDataTable(MasterIndex);
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnOption_Click(object sender, RoutedEventArgs e)
        {
            // Options are reapplied only when the dialog is confirmed.
            if (new SaleSaveOptionWindow(m_cfgForm, m_bizMode) { Owner = Owner }.ShowDialog() == true)
                ApplyOptions();
        }

        /// <summary>
        /// 전표 전체를 다른 거래처로 옮기고, 옮겨진 전표를 다시 불러온다. (창은 저장된 상세를 고치므로 화면에서 바뀐 내용을 먼저 저장한다)
        /// </summary>
        private void btnCustChange_Click(object sender, RoutedEventArgs e)
        {
            // The screen is saved first, and then every line is checked, because the move affects
            // the whole slip. A failed save stops here.
            if (!DataSave() || !IsEditable(m_dtTableDet.Select(), "수정을"))
                return;

            SaleCustChangeDialog dialog = new SaleCustChangeDialog(m_bizMode, m_dtRowMst, m_dtTableDet, true) { Owner = Owner };
            bool isMoved = dialog.ShowDialog() == true;
            if (isMoved)
                SendDataChangedMsg();
            // After a move the new slip is loaded. After a cancel the current slip is reloaded,
            // which also picks up the save just made.
            RefreshDataTable(isMoved ? dialog.NewMasterIndex : MasterIndex);
        }

        /// <summary>
        /// 선택한 상세행들의 창고, 담당자, 비고를 한꺼번에 수정 (창은 저장된 상세를 고치므로 화면에서 바뀐 내용을 먼저 저장한다)
        /// </summary>
        private void btnMultiEdit_Click(object sender, RoutedEventArgs e)
        {
            int[] handles = dataGrid1.GetSelectedRowHandles();
            if (handles.Length == 0)
            {
                MessageBox.Show(Properties.Resources.MSG_EDIT_SELECT);
                return;
            }
            // The rows are taken before saving. DataSave does not reload, so these stay the bound
            // DataRow objects.
            DataRow[] rows = handles.Select(h => m_dtTableDet.Rows[dataGrid1.GetListIndexByRowHandle(h)]).ToArray();
            if (!DataSave() || !IsEditable(rows, "수정을"))
                return;

            // The dialog gets copies in a clone, not the bound rows.
            DataTable selected = m_dtTableDet.Clone();
            foreach (DataRow row in rows)
                selected.ImportRow(row);
            if (new SaleDetMutilSaveWindow(m_bizMode, m_dtRowMst, selected) { Owner = Owner }.ShowDialog() != true)
                return;
            SendDataChangedMsg();
            RefreshDataTable(MasterIndex);
        }

        /// <summary>
        /// 반품 : 이 거래처의 이전 거래에서 고른 상세행을 원거래(origin_midx, origin_seq)와 연결한 음수 행으로 추가
        /// </summary>
        private void btnReturn_Click(object sender, RoutedEventArgs e)
        {
            // Date and customer are written into the master before the search, so SaleFind2Window
            // sees the values on screen. This happens even when the customer check below then
            // stops.
            TableBase.ChangedAssign(m_dtRowMst, "dealdate", dtpDealDate.SelectedDate ?? DateTime.Today);
            TableBase.ChangedAssign(m_dtRowMst, "ccode", fbCustomer.GetCodeToInt(0));
            if (fbCustomer.GetCodeToInt(0) <= 0)
            {
                MessageBox.Show("거래처를 먼저 입력하세요.");
                return;
            }

            SaleFind2Window find = new SaleFind2Window(m_bizMode, m_dtRowMst, fbCustomer.Text, string.Empty) { Owner = Owner };
            if (find.ShowDialog() != true)
                return;

            DataRow origin = find.ResultDataRow;
            DataRow row = m_dbDet.GetNewRow(m_dtTableDet);
            // Product, price, tax type, storehouse and person in charge are copied from the
            // original line.
            foreach (string field in new[] { "pcode", "pname", "pnorm", "price", "tax_type", "scode", "charge_code" })
                row[field] = origin[field];
            row["midx"] = MasterIndex;
            row["slip_type"] = SaleType.Return;
            // input_qty is the amount chosen to return, entered as a negative line.
            row["qty"] = (double)origin["input_qty"] * -1;
            // The original discount is split by the returned share and negated. Example: original
            // qty 10 with dc 500, returning 4, gives qty -4 and dc -200.
            row["dc"] = (double)origin["dc"] * (double)origin["input_qty"] / (double)origin["qty"] * -1;
            row["cost_amt"] = origin["buyprice"];
            row["origin_midx"] = find.ResultMasterIdx;
            row["origin_seq"] = find.ResultDetailSeq;
            // The return line goes straight into the bound table, without the credit check that
            // AddProducts uses.
            CalcAmount(row);
            ShowTotal();
        }

        /// <summary>
        /// 전표 거래처의 메모 (모달리스 : 거래처가 바뀌면 따라간다)
        /// </summary>
        private void btnMemo_Click(object sender, RoutedEventArgs e)
        {
            if (m_memoWindow == null)
            {
                m_memoWindow = new CustomerMemoWindow(fbCustomer.GetCodeToInt(0), fbCustomer.Text) { Owner = Owner };
                // Clearing the field on Closed lets the next click build a new window.
                m_memoWindow.Closed += (s, a) => m_memoWindow = null;
            }
            m_memoWindow.Show();
            m_memoWindow.Activate();
        }

        /// <summary>
        /// 거래처가 바뀌면 메모 창이 따라가고, 저장 전 상세는 상품을 넣을 때처럼 그 거래처의 단가, 할인, 부가세로 다시 계산한다.
        /// </summary>
        private void fbCustomer_AfterFind(object sender, bool succ)
        {
            if (succ)
                m_memoWindow?.ChangeCustomer(fbCustomer.GetCodeToInt(0), fbCustomer.Text);
            // No customer, or a failed find, leaves the lines as they are.
            DataRow cust = succ ? GetCustomerRow() : null;
            if (cust == null)
                return;

            // Only unsaved (Added) lines are repriced; saved lines keep their stored prices.
            DataRow[] rows = m_dtTableDet.Select("", "", DataViewRowState.Added);
            // Lines are recalculated in a clone and copied back by position, so SaleReCalcPrice
            // must keep the row count and order.
            DataTable added = m_dtTableDet.Clone();
            foreach (DataRow row in rows)
                added.ImportRow(row);
            FnPrice.SaleReCalcPrice(GVar.Db, added, cust, FnPrice.PriceReCalcKind.CUSTOMER, 100, m_bizMode, (int)m_dtRowMst["ocode"], dtpDealDate.SelectedDate ?? DateTime.Today);
            for (int i = 0; i < rows.Length; i++)
                rows[i].ItemArray = added.Rows[i].ItemArray;
            ShowTotal();
        }

        /// <summary>
        /// Enter 로 옮길 때 설정(MainGrid_TabStop)에 없는 컬럼은 건너뛴다.
        /// </summary>
        private void dataGrid1_CurrentColumnChanged(object sender, CurrentColumnChangedEventArgs e)
        {
            // A column is skipped only when the move came from Enter, either the key state or the
            // grid's own flag. Tab and mouse moves are left alone.
            if (m_tabStopFields != null && e.NewColumn != null && (Keyboard.IsKeyDown(Key.Return) || dataGrid1.IsEnterKeyPressed) && !m_tabStopFields.Contains(e.NewColumn.FieldName))
                dataview.MoveNextCell();
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Shortcuts act only when no Ctrl, Alt or Shift is held.
            if (e.KeyboardDevice.Modifiers != ModifierKeys.None)
                return;

            switch (e.Key)
            {
                case Key.F2: ControlsUtil.PerformClick(btnNew); break;
                case Key.F3: ControlsUtil.PerformClick(btnAddProduct); break;
                case Key.F4: ControlsUtil.PerformClick(btnDelete); break;
                case Key.F9: ControlsUtil.PerformClick(btnSave); break;
                case Key.Escape: ControlsUtil.PerformClick(btnClose); break;
                // Other keys return early and stay unhandled, so they reach the focused control.
                default: return;
            }
            e.Handled = true;
        }
    }
}
