/*
 * Edits one sale order or purchase order, chosen by BizMode, as a master row plus a table of item
 * lines, and runs the follow-up actions for a saved order. Two fields hold the loaded order:
 * m_dtRowMst and m_dtTableDet. DoNew and RefreshDataTable replace both and call ShowSlip to push
 * them onto the screen. AssignMaster copies the screen back into the master row before DataSave
 * writes it, or before IsSavedSlip checks that nothing is pending. Delivery, date change and print
 * each need a saved, unmodified order, and each ends by reloading from the database.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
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
    /// 매출주문(수주)/매입주문(발주) 입력 : 한 주문(마스터 + 상세)을 불러와 품목을 추가/수정/삭제하고 저장한다.
    /// 저장된 주문은 품목별 납품내역, 일괄납품(매출/매입전표 생성), 납품예정일 변경을 한다. 탭 이름은 "SaleOrderSaveUC_" + BizMode 이다.
    /// </summary>
    [DesignTimeVisible(false)]
    public partial class SaleOrderSaveUC : MdiChildCommon
    {
        /// <summary>
        /// Fixed at construction; it selects the sale or purchase tables, the price column, the
        /// authority key and the settings key.
        /// </summary>
        private readonly BizMode m_bizMode;
        private readonly SaleOrderMstTable m_dbMst;
        private readonly SaleOrderDetTable m_dbDet;
        /// <summary>
        /// Settings are keyed by class name plus BizMode, so sale and purchase screens keep
        /// separate options; the grid layout settings are keyed by this config's ID.
        /// </summary>
        private IConfigManager m_cfgForm;
        private IConfigManager m_cfgGrid;

        /// <summary>
        /// Master row of the order on screen; a new order's row stays detached from the database
        /// until DataSave inserts it.
        /// </summary>
        private DataRow m_dtRowMst;
        /// <summary>
        /// Item lines bound to dataGrid1; row states (Added, Modified, Unchanged) decide what is
        /// saved, deleted or treated as already stored.
        /// </summary>
        private DataTable m_dtTableDet;

        /// <summary>
        /// 거래처의 부가세 계산방식 (customers.vattype)
        /// </summary>
        private TaxCalculateType m_custVatType;

        /// <summary>
        /// 품목 그리드에서 엔터로 멈추는 칼럼 (설정창의 "MainGrid_TabStop")
        /// </summary>
        private string[] m_tabStopFields;

        /// <summary>
        /// 화면의 주문번호 (저장 전 신규주문은 -1)
        /// </summary>
        public int MasterIndex { get; private set; }

        /// <summary>
        /// Opens on a blank new order; -1 makes Window_Loaded call DoNew instead of loading.
        /// </summary>
        public SaleOrderSaveUC(BizMode _bizMode) : this(_bizMode, -1)
        {
        }

        /// <summary>
        /// A positive _masterIndex is loaded in Window_Loaded, not here, so the grid and settings
        /// are set up first.
        /// </summary>
        public SaleOrderSaveUC(BizMode _bizMode, int _masterIndex)
        {
            InitializeComponent();

            m_bizMode = _bizMode;
            // The element name carries BizMode so sale and purchase instances can be told apart.
            Name = _bizMode.ToString();
            Title = (_bizMode == BizMode.BUY) ? "매입주문(발주) 입력" : "매출주문(수주) 입력";
            MasterIndex = _masterIndex;

            m_dbMst = new SaleOrderMstTable(GVar.Db, _bizMode);
            m_dbDet = new SaleOrderDetTable(GVar.Db, _bizMode);
            m_cfgForm = GMod.GetUserConfig(GetType().Name + "_" + _bizMode, BizConfigLocation.UserConfig);
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());
        }

        /// <summary>
        /// Authority key, e.g. "SaleOrderSaveUC_SALE"; every permission check on this screen uses
        /// it.
        /// </summary>
        private string AuthName
        {
            get { return GetType().Name + "_" + m_bizMode; }
        }

        /// <summary>
        /// Closes itself at once when the user lacks view/use authority or the common load step
        /// fails, before any data is read.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (!GVar.Auth.CheckAuth(AuthName, AuthorityType.VIEW_OR_USE) || !LoadedCommon(m_cfgForm))
            {
                Close();
                return;
            }

            // Decimal places come from company settings: quantity columns use the quantity
            // setting, price its own, and money columns the amount setting.
            dataGrid1.SetMjStyle(m_cfgGrid, this, MjDataGrid.MjDataGridStyle.EditView);
            foreach (string field in new[] { "qty", "delivery_qty", "cancel_qty" })
                dataGrid1.SetColumnTypeNumber(field, GVar.ConfigDB.OptQtyDecNum);
            dataGrid1.SetColumnTypeNumber("price", GVar.ConfigDB.OptPriceDecNum);
            foreach (string field in new[] { "dc", "sup_amt", "vat", "tot_amt" })
                dataGrid1.SetColumnTypeNumber(field, GVar.ConfigDB.OptAmtDecNum);
            // Box and piece quantity columns are shown only when box units are in use.
            dataGrid1.SetColumnHidden("box_qty", !GVar.IsBoxUse);
            dataGrid1.SetColumnHidden("pce_qty", !GVar.IsBoxUse);

            CustomersFindWindow.Params parms = new CustomersFindWindow.Params("");
            parms.BizMode = m_bizMode;
            fbCustomer.Parms = parms;
            // 프로젝트는 프로젝트 관리(AddonProjectManage)를 쓸 때만 보인다.
            lblProject.Visibility = fbProject.Visibility = GVar.ConfigDB.AddonProjectManage ? Visibility.Visible : Visibility.Collapsed;
            // CCode -1 is passed to the project search along with the login office code.
            fbProject.Parms = new ProjectFindWindow.Params(string.Empty) { Ocode = GVar.LoginUser.OfficeCode, CCode = -1 };

            // 발주서 인쇄 설정은 매입주문에만 있다.
            if (m_bizMode == BizMode.SALE)
                btnPrint.Visibility = Visibility.Collapsed;

            // Settings are applied before the first load so tab stops are in place when the order
            // appears.
            ApplySettings();

            if (MasterIndex > 0)
                RefreshDataTable(MasterIndex);
            else
                DoNew();
        }

        /// <summary>
        /// Saves form and grid layout on close; it never cancels the close.
        /// </summary>
        private void Window_Closing(object sender, DevExpress.Xpf.Docking.Base.ItemCancelEventArgs e)
        {
            ClosingCommon(m_cfgForm);
            dataGrid1.MjSaveLayout();
        }

        /// <summary>
        /// 설정창이 저장한 입력 항목의 탭 이동과 품목 칼럼의 멈춤
        /// </summary>
        private void ApplySettings()
        {
            // Maps each input control to its "TabStop_" setting key; both delivery address boxes
            // share one key.
            var tabStops = new Dictionary<Control, string>
            {
                { dtpOrdDate, "TabStop_주문일자" }, { dtpDeliveryDate, "TabStop_납품예정일" }, { fbCharge, "TabStop_담당자" },
                { txtRemarks, "TabStop_주문비고" }, { txtConsigneeName, "TabStop_받는사람" }, { txtTrackingNumber, "TabStop_운송장번호" },
                { txtConsigneeTelno, "TabStop_전화번호" }, { txtConsigneeHpno, "TabStop_휴대전화" }, { txtConsigneeZipcode, "TabStop_우편번호" },
                { txtConsigneeAddrM, "TabStop_배송지주소" }, { txtConsigneeAddrD, "TabStop_배송지주소" }, { txtTransportMsg, "TabStop_배송메모" },
                { fbProject, "TabStop_프로젝트" },
            };
            // A control gets a tab stop only when its setting equals the text "True"; a missing
            // setting defaults to "False".
            foreach (var tabStop in tabStops)
                ControlsUtil.SetTabStop(tabStop.Key, m_cfgForm.GetValue(tabStop.Value, false.ToString()) == true.ToString());

            // Semicolon list of grid columns where Enter stops; for example "pname;qty;price"
            // gives three fields, and empty pieces from ";;" are dropped.
            m_tabStopFields = m_cfgForm.GetValue("MainGrid_TabStop", "pname;qty;price").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// 신규주문 : 오늘 일자, 로그인 사업장/사원, 거래처(코드 0이면 미지정)
        /// </summary>
        public void DoNew(int _custCode = 0, string _custName = "")
        {
            // Resets the index first so later code sees an unsaved order.
            MasterIndex = -1;
            // A fresh row from an empty table of the master table's schema, filled with today's
            // dates and the login office and employee.
            m_dtRowMst = m_dbMst.GetNewRow(GVar.Db.GetEmptyDataTable(m_dbMst.TableName));
            m_dtRowMst["orddate"] = DateTime.Today;
            m_dtRowMst["deliverydate"] = DateTime.Today;
            m_dtRowMst["ccode"] = _custCode;
            m_dtRowMst["ocode"] = GVar.LoginUser.OfficeCode;
            m_dtRowMst["charge_code"] = GVar.LoginUser.UserCode;
            m_dtRowMst["input_type"] = DataInputPath.OFFLINE_BASIC;
            // AcceptChanges marks these defaults as the baseline, so AssignMaster's later
            // assignments show up as changes.
            m_dtRowMst.AcceptChanges();

            // An empty detail table with the detail schema, so AddProducts can add rows to it.
            m_dtTableDet = GVar.Db.GetEmptyDataTable(m_dbDet.TableName);
            ShowSlip(_custName, -1);
        }

        /// <summary>
        /// 주문을 다시 불러온다.
        /// </summary>
        /// <param name="_seq">선택할 상세 순번 (-1 : 없음)</param>
        public void RefreshDataTable(int _masterIndex, int _seq = -1)
        {
            // A missing order shows a message and falls back to a blank new order, so the screen
            // never keeps a stale master with another order's lines.
            DataRow mst = m_dbMst.GetDataRow(_masterIndex.ToString());
            if (mst == null)
            {
                MsgBox.ShowInformation(string.Format("주문을 찾을 수 없습니다.\n주문번호:{0}", _masterIndex));
                DoNew();
                return;
            }

            MasterIndex = _masterIndex;
            m_dtRowMst = mst;
            // Lines are read in seq order; the third argument false is passed to GetDataTable as
            // given.
            m_dtTableDet = GVar.Db.GetDataTable("SELECT * FROM " + m_dbDet.TableName + " WHERE midx = @midx ORDER BY seq", new[] { GVar.Db.CreateDbParameter("@midx", _masterIndex) }, false);
            // The customer name is looked up again because the master row holds only the code.
            ShowSlip(CustomersTable.GetName(m_dtRowMst["ccode"].ToString(), GVar.Db), _seq);
        }

        /// <summary>
        /// Fills every input from m_dtRowMst, binds the grid, refocuses a line and refreshes the
        /// total.
        /// </summary>
        private void ShowSlip(string _custName, int _seq)
        {
            txtOrderNum.Text = MasterIndex > 0 ? MasterIndex.ToString() : string.Empty;
            dtpOrdDate.SelectedDate = (DateTime)m_dtRowMst["orddate"];
            dtpDeliveryDate.SelectedDate = (DateTime)m_dtRowMst["deliverydate"];
            // A customer code of 0 or less shows as an empty finder, as for a new order with no
            // customer.
            fbCustomer.SetTextCode(Convert.ToInt32(m_dtRowMst["ccode"]) > 0 ? m_dtRowMst["ccode"].ToString() : string.Empty, _custName);
            // The customer's VAT method is reloaded on every display, because CalcAmount depends
            // on it.
            SetCustVatType(Convert.ToInt32(m_dtRowMst["ccode"]));
            fbCharge.SetTextCode(m_dtRowMst["charge_code"].ToString(), EmployeesTable.GetName(m_dtRowMst["charge_code"].ToString(), GVar.Db));
            txtRemarks.Text = m_dtRowMst["remarks"].ToString();
            txtConsigneeName.Text = m_dtRowMst["consignee_name"].ToString();
            txtTrackingNumber.Text = m_dtRowMst["tracking_number"].ToString();
            txtConsigneeTelno.Text = m_dtRowMst["consignee_telno"].ToString();
            txtConsigneeHpno.Text = m_dtRowMst["consignee_hpno"].ToString();
            txtConsigneeZipcode.Text = m_dtRowMst["consignee_zipcode"].ToString();
            txtConsigneeAddrM.Text = m_dtRowMst["consignee_addr_m"].ToString();
            txtConsigneeAddrD.Text = m_dtRowMst["consignee_addr_d"].ToString();
            txtTransportMsg.Text = m_dtRowMst["transport_msg"].ToString();
            // The project finder stays empty when gcode is 0 or less.
            fbProject.SetTextCode(Convert.ToInt32(m_dtRowMst["gcode"]) > 0 ? m_dtRowMst["gcode"].ToString() : string.Empty, ProjectTable.GetName(m_dtRowMst["gcode"].ToString(), GVar.Db));

            dataGrid1.ItemsSource = m_dtTableDet;
            // Focuses the line whose seq equals _seq; callers pass -1 when no line should be
            // chosen.
            for (int i = 0; i < m_dtTableDet.Rows.Count; i++)
            {
                if ((int)m_dtTableDet.Rows[i]["seq"] == _seq)
                    dataGrid1.View.FocusedRowHandle = dataGrid1.GetRowHandleByListIndex(i);
            }
            ShowTotal();
        }

        private void ShowTotal()
        {
            // Sums tot_amt over all lines currently in the table, including unsaved ones.
            txtTotal.Text = ControlsUtil.GetNumComma(m_dtTableDet.Compute("SUM(tot_amt)", ""));
        }

        /// <summary>
        /// No customer (code 0 or less) or a code with no customers row falls back to NO_TAX;
        /// otherwise the vattype column is cast to TaxCalculateType.
        /// </summary>
        private void SetCustVatType(int _custCode)
        {
            DataRow cust = _custCode > 0 ? GVar.Db.GetDataRow("customers", "code", _custCode.ToString(), true) : null;
            m_custVatType = cust == null ? TaxCalculateType.NO_TAX : (TaxCalculateType)Convert.ToInt32(cust["vattype"]);
        }

        /// <summary>
        /// 저장된 주문의 거래처를 바꾸면 설정("거래처변경시_새전표")에 따라 그 거래처의 새 주문으로
        /// (저장 전 품목은 품목을 넣을 때처럼 그 거래처의 부가세 방식으로 다시 계산한다)
        /// </summary>
        private void fbCustomer_AfterFind(object sender, bool succ)
        {
            // Does nothing on a failed search or when no positive code was chosen.
            int code = fbCustomer.GetCodeToInt(0);
            if (!succ || code <= 0)
                return;

            // Only for a saved order whose customer really changed, and when "거래처변경시_새전표" is
            // "True" (default): the screen switches to a blank new order for that customer, and
            // the old order stays as saved.
            if (MasterIndex > 0 && !code.ToString().Equals(Convert.ToString(m_dtRowMst["ccode"])) && m_cfgForm.GetValue("거래처변경시_새전표", true.ToString()) == true.ToString())
                DoNew(code, fbCustomer.Text);
            SetCustVatType(code);
            // Only Added rows are recalculated; lines already stored keep their saved amounts.
            // After the DoNew above the table is empty, so nothing is recalculated.
            foreach (DataRow row in m_dtTableDet.Select("", "", DataViewRowState.Added))
                CalcAmount(row);
            ShowTotal();
        }

        /// <summary>
        /// 상품검색창에서 고른 상품들을 품목으로 추가 (설정 "기본창고_재고보기"이면 검색창이 로그인 창고의 재고를 보인다)
        /// </summary>
        private void AddProducts()
        {
            // The multi-select product search receives the order's office, the current customer
            // and, optionally, the login storehouse for stock.
            ProductFindWindow.Params parms = new ProductFindWindow.Params("");
            parms.IsAllowMultiSelect = true;
            parms.BizMode = m_bizMode;
            parms.Ocode = (int)m_dtRowMst["ocode"];
            parms.Ccode = fbCustomer.GetCodeToInt(0);
            // Storehouse 0 is sent when "기본창고_재고보기" is off.
            parms.Scode = m_cfgForm.GetValue("기본창고_재고보기", false.ToString()) == true.ToString() ? GVar.LoginUser.StoreHouseCode : 0;

            DataTable products = TableBase.ShowMuitiFindWindow(new ProductTable.DataFind(), parms, Window.GetWindow(this));
            // A null result means the search was cancelled; nothing is added.
            if (products == null)
                return;

            foreach (DataRow product in products.Rows)
            {
                // GetNewRow takes the detail table, and each row is then filled and priced with
                // CalcAmount.
                DataRow row = m_dbDet.GetNewRow(m_dtTableDet);
                // midx is -1 for an unsaved order; DataSave passes the index it gets back by ref.
                row["midx"] = MasterIndex;
                row["input_type"] = DataInputPath.OFFLINE_BASIC;
                row["pcode"] = product["code"];
                row["pname"] = product["name"];
                row["pnorm"] = product["norm"];
                row["tax_type"] = product["tax_yn"];
                // A product quantity of 0 becomes 1, so a new line never starts at zero quantity.
                row["qty"] = Convert.ToDouble(product["qty"]) == 0 ? 1d : Convert.ToDouble(product["qty"]);
                // Purchase orders take the product's buy price, sale orders its sale price.
                row["price"] = product[m_bizMode == BizMode.BUY ? "buyprice" : "saleprice"];
                CalcAmount(row);
            }
            ShowTotal();
        }

        /// <summary>
        /// 수량 × 단가로 공급가, 부가세, 합계 계산 (상품 과세구분과 거래처 부가세 방식, 할인)
        /// </summary>
        private void CalcAmount(DataRow _row)
        {
            // Gross is qty × price, e.g. 3 × 1000 = 3000. FnPrice splits it by the line's tax_type
            // and the customer VAT method and applies dc, writing supply, VAT and total back into
            // the row.
            double supl, vat, tot;
            FnPrice.GetAmtVatTot(Convert.ToDouble(_row["qty"]) * Convert.ToDouble(_row["price"]), (TaxType)Convert.ToInt32(_row["tax_type"]),
                m_custVatType, out supl, out vat, out tot, Convert.ToDouble(_row["dc"]));
            _row["sup_amt"] = supl;
            _row["vat"] = vat;
            _row["tot_amt"] = tot;
        }

        /// <summary>
        /// Only quantity, price and discount edits change the amounts; other columns leave the
        /// line's totals as they are.
        /// </summary>
        private void dataview_CellValueChanged(object sender, CellValueChangedEventArgs e)
        {
            if (e.Column.FieldName == "qty" || e.Column.FieldName == "price" || e.Column.FieldName == "dc")
            {
                // The grid row handle is mapped to the list index, because with sorting or
                // grouping the two differ.
                CalcAmount(m_dtTableDet.Rows[dataGrid1.GetListIndexByRowHandle(e.RowHandle)]);
                ShowTotal();
            }
        }

        /// <summary>
        /// 엔터로 옮겨간 칼럼이 멈춤 칼럼이 아니면 다음 칼럼으로
        /// </summary>
        private void dataGrid1_CurrentColumnChanged(object sender, CurrentColumnChangedEventArgs e)
        {
            // When Enter moves the focus to a column not in m_tabStopFields, the view skips on at
            // once. Example: Enter from "pname" lands on "pnorm", which is not listed, so it moves
            // again. Mouse or Tab moves are not affected.
            if (e.NewColumn != null && m_tabStopFields.Length > 0 && dataGrid1.IsEnterKeyPressed && !m_tabStopFields.Contains(e.NewColumn.FieldName))
                dataview.MoveNextCell();
        }

        /// <summary>
        /// 화면의 값을 마스터 행에 옮긴다. (거래처가 없으면 비워 두어 테이블이 필수 입력을 알린다)
        /// </summary>
        private void AssignMaster()
        {
            // A customer code of 0 or less is written as DBNull, not 0, while charge_code and
            // gcode are written as 0 when empty.
            int ccode = fbCustomer.GetCodeToInt(0);
            // An empty date picker is stored as DBNull.
            TableBase.ChangedAssign(m_dtRowMst, "orddate", dtpOrdDate.SelectedDate ?? (object)DBNull.Value);
            TableBase.ChangedAssign(m_dtRowMst, "deliverydate", dtpDeliveryDate.SelectedDate ?? (object)DBNull.Value);
            TableBase.ChangedAssign(m_dtRowMst, "ccode", ccode > 0 ? ccode : (object)DBNull.Value);
            TableBase.ChangedAssign(m_dtRowMst, "charge_code", fbCharge.GetCodeToInt(0));
            TableBase.ChangedAssign(m_dtRowMst, "remarks", txtRemarks.Text);
            TableBase.ChangedAssign(m_dtRowMst, "consignee_name", txtConsigneeName.Text);
            TableBase.ChangedAssign(m_dtRowMst, "tracking_number", txtTrackingNumber.Text);
            TableBase.ChangedAssign(m_dtRowMst, "consignee_telno", txtConsigneeTelno.Text);
            TableBase.ChangedAssign(m_dtRowMst, "consignee_hpno", txtConsigneeHpno.Text);
            TableBase.ChangedAssign(m_dtRowMst, "consignee_zipcode", txtConsigneeZipcode.Text);
            TableBase.ChangedAssign(m_dtRowMst, "consignee_addr_m", txtConsigneeAddrM.Text);
            TableBase.ChangedAssign(m_dtRowMst, "consignee_addr_d", txtConsigneeAddrD.Text);
            TableBase.ChangedAssign(m_dtRowMst, "transport_msg", txtTransportMsg.Text);
            TableBase.ChangedAssign(m_dtRowMst, "gcode", fbProject.GetCodeToInt(0));
        }

        /// <summary>
        /// 저장 : 품목이 있으면 마스터를 입력(신규)하거나 바뀐 항목을 수정한 뒤, 추가된 품목은 입력하고 바뀐 품목은 수정한다.
        /// </summary>
        private bool DataSave()
        {
            // Screen values must be in the master row before SaveSlip runs.
            AssignMaster();
            // midx is passed by ref, so a new order comes back with the index assigned on insert
            // and MasterIndex is updated from it.
            int midx = MasterIndex;
            // The lambda is the update path for an existing master: UpdateChangedFields calls
            // UpdateField for each field it selects, with true as the third argument.
            bool saved = SaveWindowHelper.SaveSlip(SaveWindowHelper.Validator(Owner), m_dbMst, m_dtRowMst, ref midx,
                () => SaveWindowHelper.UpdateChangedFields(m_dbMst, m_dtRowMst, field => m_dbMst.UpdateField(m_dtRowMst, field, true)), m_dbDet, m_dtTableDet);
            MasterIndex = midx;
            return saved;
        }

        /// <summary>
        /// 납품/일자변경/인쇄는 저장된 주문으로 한다.
        /// </summary>
        private bool IsSavedSlip()
        {
            // Moves screen values into the master row before its row state is read.
            AssignMaster();
            // Needs all four: a stored index, an Unchanged master row, no pending line changes and
            // at least one line.
            if (MasterIndex > 0 && m_dtRowMst.RowState == DataRowState.Unchanged && m_dtTableDet.GetChanges() == null && m_dtTableDet.Rows.Count > 0)
                return true;

            MsgBox.ShowInformation("주문을 저장한 뒤에 처리하세요.");
            return false;
        }

        /// <summary>
        /// 선택한 품목 삭제 (저장된 품목은 DB에서 지우고, 품목이 모두 지워지면 마스터도 지운다)
        /// </summary>
        private void DeleteDetail()
        {
            // Row handles below 0 mean no data row is focused.
            int handle = dataGrid1.View.FocusedRowHandle;
            if (handle < 0)
            {
                MessageBox.Show(Properties.Resources.MSG_DEL_SELECT);
                return;
            }

            DataRow row = m_dtTableDet.Rows[dataGrid1.GetListIndexByRowHandle(handle)];
            // An Added row exists only in memory and is just removed from the table; a stored row
            // must pass the DEL authority check, IsValidDelete, a Yes confirmation and a database
            // delete first, and any failure keeps the row on screen.
            if (row.RowState != DataRowState.Added)
            {
                // The Original version of seq is the key as stored, even if the cell was edited
                // since the load.
                string seq = row["seq", DataRowVersion.Original].ToString();
                if (!GVar.Auth.CheckAuth(AuthName, AuthorityType.DEL))
                    return;
                if (!m_dbDet.IsValidDelete(MasterIndex.ToString(), seq))
                {
                    MessageBox.Show(m_dbDet.LastInvalidErrMessage);
                    return;
                }
                if (MsgBox.ShowYesNo(Properties.Resources.MSG_DEL_YN, "삭제") != MessageBoxResult.Yes || !m_dbDet.DeleteRow(MasterIndex.ToString(), seq, true))
                    return;
            }
            m_dtTableDet.Rows.Remove(row);

            // When the last line of a saved order is removed, the master is removed as well and
            // the screen returns to a blank new order.
            if (m_dtTableDet.Rows.Count == 0 && MasterIndex > 0)
            {
                m_dbMst.DeleteEmptyMaster(MasterIndex);
                DoNew();
                return;
            }
            ShowTotal();
        }

        /// <summary>
        /// 주문(_midx)의 저장된 품목(_rows)을 한 트랜잭션으로 지우고, 품목이 남지 않은 마스터도 지운다. (납품/종결 처리된 품목이 있으면 지우지 않음)
        /// </summary>
        private bool DeleteSlipRows(int _midx, DataRow[] _rows)
        {
            // All rows are checked before the transaction starts, so a refusal on any row leaves
            // every row in place and shows that row's message.
            foreach (DataRow row in _rows)
            {
                if (!m_dbDet.IsValidDelete(_midx.ToString(), row["seq", DataRowVersion.Original].ToString()))
                {
                    MessageBox.Show(m_dbDet.LastInvalidErrMessage);
                    return false;
                }
            }
            // The lambda returns false on the first failed delete, since Any stops there, and
            // RunInTransaction's result is the method's result.
            return GVar.Db.RunInTransaction(() =>
            {
                if (_rows.Any(row => !m_dbDet.DeleteRow(_midx.ToString(), row["seq", DataRowVersion.Original].ToString(), true)))
                    return false;
                // DeleteEmptyMaster runs inside the same transaction after the line deletes.
                m_dbMst.DeleteEmptyMaster(_midx);
                return true;
            });
        }

        /// <summary>
        /// 화면의 품목 중 저장된 것
        /// </summary>
        private DataRow[] SavedRows()
        {
            // Lines loaded from the database, whether edited or not; Added rows are left out
            // because they have no stored seq.
            return m_dtTableDet.Select("", "", DataViewRowState.Unchanged | DataViewRowState.ModifiedCurrent);
        }

        /// <summary>
        /// An unsaved order (index below 0) returns without a message.
        /// </summary>
        private void DeleteSlip()
        {
            // Order of checks: saved order, DEL authority, Yes confirmation, then the delete
            // itself; a failure at any step leaves the screen as is.
            if (MasterIndex < 0 || !GVar.Auth.CheckAuth(AuthName, AuthorityType.DEL)
                || MsgBox.ShowYesNo(Properties.Resources.MSG_DEL_YN, "주문 삭제") != MessageBoxResult.Yes || !DeleteSlipRows(MasterIndex, SavedRows()))
                return;

            // Shown only after the delete succeeded, before the screen switches to a blank order.
            FloatMsg.Show(Properties.Resources.MSG_DEL_SUCC, Window.GetWindow(this));
            DoNew();
        }

        /// <summary>
        /// 선택한 품목의 납품/종결 처리내역
        /// </summary>
        private void ShowSubDetail()
        {
            // Row handles below 0 mean no data row is focused.
            int handle = dataGrid1.View.FocusedRowHandle;
            if (handle < 0)
            {
                MessageBox.Show(Properties.Resources.MSG_NOT_SELECT);
                return;
            }

            DataRow row = m_dtTableDet.Rows[dataGrid1.GetListIndexByRowHandle(handle)];
            // A new order or a line added since the load has no stored seq to look up.
            if (MasterIndex < 0 || row.RowState == DataRowState.Added)
            {
                MsgBox.ShowInformation("주문을 저장한 뒤에 처리하세요.");
                return;
            }

            int seq = (int)row["seq", DataRowVersion.Original];
            // When the window returns true, the order is reloaded and the same line is focused
            // again.
            if (new SaleOrderSubDetailWindow(m_bizMode, MasterIndex, seq) { Owner = Owner }.ShowDialog() == true)
                RefreshDataTable(MasterIndex, seq);
        }

        /// <summary>
        /// 일괄납품 : 품목마다 남은 수량을 납품 처리하고, 대화상자에서 고르면 그 수량으로 매출(매입)전표 하나를 만든다.
        /// 한 트랜잭션으로 처리하여, 어느 품목이라도 실패하면 전표도 납품도 남기지 않는다.
        /// </summary>
        private void DeliveryAll()
        {
            // Only lines with a remaining quantity are delivered, e.g. qty 10 and out_tot_qty 4
            // leave 6; a line with 10 of 10 is skipped.
            DataRow[] rows = m_dtTableDet.Rows.Cast<DataRow>().Where(row => Convert.ToDouble(row["qty"]) > Convert.ToDouble(row["out_tot_qty"])).ToArray();
            if (rows.Length == 0)
            {
                MsgBox.ShowInformation("납품할 잔량이 없습니다.");
                return;
            }

            SaleOrderSaveDeliveryAllDialog dlg = new SaleOrderSaveDeliveryAllDialog(m_bizMode, m_dtRowMst) { Owner = Owner };
            if (dlg.ShowDialog() != true)
                return;

            // A credit-limit check is made only for sale orders that will create a slip; it uses
            // the sum of the remaining amounts, and an over-limit result stops everything before
            // the transaction.
            if (dlg.ResultIsExportSale && m_bizMode == BizMode.SALE && CustomersTable.IsOverCreditLimit(GVar.Db, (int)m_dtRowMst["ccode"], rows.Sum(row => RemainAmount(row)), false))
                return;

            // The slip tables are built for the same BizMode, so a purchase order creates a
            // purchase slip.
            SaleMstTable dbSaleMst = new SaleMstTable(GVar.Db, m_bizMode);
            SaleDetTable dbSaleDet = new SaleDetTable(GVar.Db, m_bizMode);
            // Set inside the transaction; afterwards, when isDone is true, a non-null value means
            // a slip was created.
            DataRow saleMst = null;
            DataTable saleDetTable = GVar.Db.GetEmptyDataTable(dbSaleDet.TableName);
            bool isDone = GVar.Db.RunInTransaction(() =>
            {
                if (dlg.ResultIsExportSale)
                {
                    // The slip master takes the dialog's date and the order's customer and office,
                    // and is inserted before its lines so their midx can point to it.
                    saleMst = dbSaleMst.GetNewRow(GVar.Db.GetEmptyDataTable(dbSaleMst.TableName));
                    saleMst["dealdate"] = dlg.ResultDate;
                    saleMst["ccode"] = m_dtRowMst["ccode"];
                    saleMst["ocode"] = m_dtRowMst["ocode"];
                    saleMst["input_type"] = DataInputPath.ORDER_DETAIL_TO_SALE;
                    saleMst["data_creator"] = saleMst["data_updater"] = GVar.LoginUser.UserCode;
                    if (!SaveWindowHelper.IsValid(Owner, dbSaleMst, SaveMode.ADDNEW, saleMst) || !dbSaleMst.InsertRow(saleMst, true))
                        return false;
                }

                foreach (DataRow row in rows)
                {
                    double remain = Convert.ToDouble(row["qty"]) - Convert.ToDouble(row["out_tot_qty"]);
                    int saleMidx = 0, saleSeq = 0;
                    // With no slip requested, only the delivery record is written, with slip index
                    // and seq left at 0.
                    if (saleMst != null)
                    {
                        DataRow saleRow = dbSaleDet.GetNewRow(saleDetTable);
                        SetDeliveryLine(saleRow, row, remain);
                        // Links each slip line to the master inserted above, using the dialog's
                        // storehouse.
                        saleRow["midx"] = saleMst["midx"];
                        saleRow["scode"] = dlg.ResultStorehouseCode;
                        saleRow["charge_code"] = m_dtRowMst["charge_code"];
                        saleRow["input_type"] = DataInputPath.ORDER_DETAIL_TO_SALE;
                        saleRow["data_creator"] = saleRow["data_updater"] = GVar.LoginUser.UserCode;
                        if (!SaveWindowHelper.IsValid(Owner, dbSaleDet, SaveMode.ADDNEW, saleRow) || !dbSaleDet.InsertRow(saleRow, saleMst, true))
                            return false;
                        // Slip index and seq are read after the insert and passed to
                        // OrderDelivery, which records which slip line the delivery belongs to.
                        saleMidx = (int)saleMst["midx"];
                        saleSeq = (int)saleRow["seq"];
                    }

                    // A result of 0 or less counts as failure and ends the transaction with false.
                    if (m_dbDet.OrderDelivery(row, remain, OrderProceedType.DELIVERY, dlg.ResultDate, string.Empty, saleMidx, saleSeq) <= 0)
                        return false;
                }
                return true;
            });

            // Reloaded whether it succeeded or not, so delivered quantities on screen match the
            // database.
            RefreshDataTable(MasterIndex);
            if (!isDone)
                MessageBox.Show(Properties.Resources.MSG_SAVE_FAIL);
            else if (saleMst != null)
                MsgBox.ShowInformation(string.Format("{0}전표를 만들었습니다.\n거래번호:{1}", m_bizMode == BizMode.BUY ? "매입" : "매출", saleMst["dealnum"]));
            else
                FloatMsg.Show("처리가 완료되었습니다.", Window.GetWindow(this));
        }

        /// <summary>
        /// The remaining part of the line total in proportion to the remaining quantity, e.g.
        /// tot_amt 11000, qty 10, out_tot_qty 4 gives 1100 × 6 = 6600, rounded.
        /// </summary>
        private double RemainAmount(DataRow _row)
        {
            return Math.Round(Convert.ToDouble(_row["tot_amt"]) / Convert.ToDouble(_row["qty"]) * (Convert.ToDouble(_row["qty"]) - Convert.ToDouble(_row["out_tot_qty"])));
        }

        /// <summary>
        /// 주문 품목의 남은 수량을 전표 품목으로 : 전량이면 주문 금액 그대로, 일부이면 할인/박스/낱개를 수량 비율로 나누고 금액을 다시 계산한다.
        /// </summary>
        private void SetDeliveryLine(DataRow _saleRow, DataRow _orderRow, double _qty)
        {
            // Copies the order line as is first; for a full delivery nothing more changes.
            foreach (string field in new[] { "pcode", "pname", "pnorm", "price", "tax_type", "remarks", "sup_amt", "vat", "dc", "tot_amt", "box_qty", "pce_qty" })
                _saleRow[field] = _orderRow[field];
            _saleRow["qty"] = _qty;

            double orderQty = Convert.ToDouble(_orderRow["qty"]);
            // Exact equality of quantities decides whether it is a full delivery.
            if (orderQty == _qty)
                return;

            // Partial delivery splits values in proportion, e.g. qty 10, _qty 6, dc 500 gives 300;
            // box_qty 5 gives 3; CalcAmount then recomputes the amounts from the new quantity.
            _saleRow["dc"] = Math.Round(Convert.ToDouble(_orderRow["dc"]) / orderQty * _qty);
            _saleRow["box_qty"] = Math.Round(Convert.ToDouble(_orderRow["box_qty"]) / orderQty * _qty);
            _saleRow["pce_qty"] = Math.Round(Convert.ToDouble(_orderRow["pce_qty"]) / orderQty * _qty);
            CalcAmount(_saleRow);
        }

        /// <summary>
        /// 일자변경 : 대화상자가 새 납품예정일의 주문으로 품목을 옮겨 적으면 이 주문은 지우고 새 주문을 불러온다.
        /// 이 주문을 지우지 못하면 옮겨 적은 품목(새 주문의 끝 품목들)을 다시 지워, 품목이 두 주문에 남지 않게 한다.
        /// </summary>
        private void MoveOrder()
        {
            // The date can be changed only when no line has any delivered or closed quantity.
            if (m_dtTableDet.Rows.Cast<DataRow>().Any(row => Convert.ToDouble(row["out_tot_qty"]) > 0))
            {
                MsgBox.ShowInformation("납품 또는 종결 처리된 주문은 일자를 변경할 수 없습니다.");
                return;
            }

            // The dialog writes the lines into an order with the new delivery date and reports
            // that order's index.
            SaleOrderMoveDialog dlg = new SaleOrderMoveDialog(m_bizMode, m_dtRowMst, m_dtTableDet) { Owner = Owner };
            if (dlg.ShowDialog() != true)
                return;

            // When this order's stored lines and its empty master are removed, the screen loads
            // the target order.
            if (DeleteSlipRows(MasterIndex, SavedRows()))
            {
                RefreshDataTable(dlg.NewMasterIndex);
                return;
            }
            // Otherwise the target order's seqs are read newest first, and the most recent ones,
            // one per line on this screen, are removed. Example: target had 1,2 and got 3,4,5 →
            // descending 5,4,3,2,1 → 5,4,3 are deleted.
            DataTable moved = GVar.Db.GetDataTable("SELECT seq FROM " + m_dbDet.TableName + " WHERE midx = @midx ORDER BY seq DESC",
                new[] { GVar.Db.CreateDbParameter("@midx", dlg.NewMasterIndex) }, false);
            if (moved != null)
                DeleteSlipRows(dlg.NewMasterIndex, moved.Select().Take(m_dtTableDet.Rows.Count).ToArray());
            // The original order is reloaded, since it was not deleted.
            RefreshDataTable(MasterIndex);
        }

        /// <summary>
        /// 설정창의 인쇄 설정으로 발주서를 그린다.
        /// </summary>
        private void Print()
        {
            PrintPreviewWindow win = new PrintPreviewWindow(true) { Owner = Owner };
            var infos = new List<KeyValuePair<string, string>>();
            // Optional reference text, printed only when "발주서인쇄_참조인쇄" is "True".
            if (m_cfgForm.GetValue("발주서인쇄_참조인쇄", false.ToString()) == true.ToString())
                infos.Add(new KeyValuePair<string, string>("참조", m_cfgForm.GetValue("발주서인쇄_참조텍스트", string.Empty)));
            if (m_cfgForm.GetValue("발주서인쇄_배송정보인쇄", false.ToString()) == true.ToString())
            {
                infos.Add(new KeyValuePair<string, string>("받는사람", txtConsigneeName.Text));
                infos.Add(new KeyValuePair<string, string>("전화번호", txtConsigneeTelno.Text));
                infos.Add(new KeyValuePair<string, string>("휴대전화", txtConsigneeHpno.Text));
                // Trim removes only the outer spaces, e.g. empty zip and detail give "Main St"
                // rather than " Main St ".
                infos.Add(new KeyValuePair<string, string>("배송지", (txtConsigneeZipcode.Text + " " + txtConsigneeAddrM.Text + " " + txtConsigneeAddrD.Text).Trim()));
            }
            var footers = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("비고", txtRemarks.Text),
                new KeyValuePair<string, string>("배송메모", txtTransportMsg.Text),
            };
            // Uses the order dates from the master row, not the date pickers; IsSavedSlip has
            // already made sure they match.
            new EstimatePrint(m_cfgForm, "발주서").Print(win, fbCustomer.Text, (DateTime)m_dtRowMst["orddate"], MasterIndex.ToString(),
                (DateTime)m_dtRowMst["deliverydate"], infos, m_dtTableDet, footers);
            win.ShowDialog();
        }

        private void btnNew_Click(object sender, RoutedEventArgs e)
        {
            DoNew();
        }

        /// <summary>
        /// 찾기 : 기간/거래처로 저장된 주문을 찾아 불러온다. (AcntBookSaveUC 의 찾기와 같다)
        /// </summary>
        private void btnFind_Click(object sender, RoutedEventArgs e)
        {
            // Searches the order tables by "orddate"; only a positive result index is loaded.
            SaleFindWindow wnd = new SaleFindWindow(m_bizMode, "주문", m_dbMst.TableName, m_dbDet.TableName, "orddate", false) { Owner = Owner };
            if (wnd.ShowDialog() == true && wnd.ResultMasterIdx > 0)
                RefreshDataTable(wnd.ResultMasterIdx);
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
            // A new order needs INPUT authority, a stored one EDIT.
            if (!GVar.Auth.CheckAuth(AuthName, MasterIndex < 0 ? AuthorityType.INPUT : AuthorityType.EDIT))
                return;

            if (!DataSave())
            {
                // A failed save with no lines shows the "no rows" message rather than the general
                // failure.
                MessageBox.Show(m_dtTableDet.Rows.Count == 0 ? Properties.Resources.MSG_ROWS_ZERO : Properties.Resources.MSG_SAVE_FAIL);
                return;
            }

            FloatMsg.Show(Properties.Resources.MSG_SAVE_SUCC, Window.GetWindow(this));
            // Reloading after a save turns new rows into stored rows with their seqs and clears
            // the change states that IsSavedSlip checks.
            RefreshDataTable(MasterIndex);
        }

        private void btnDelSlip_Click(object sender, RoutedEventArgs e)
        {
            DeleteSlip();
        }

        private void btnSubDetail_Click(object sender, RoutedEventArgs e)
        {
            ShowSubDetail();
        }

        private void dataview_RowDoubleClick(object sender, RowDoubleClickEventArgs e)
        {
            ShowSubDetail();
        }

        private void btnDeliveryAll_Click(object sender, RoutedEventArgs e)
        {
            // Needs a saved, unchanged order first, then EDIT authority.
            if (IsSavedSlip() && GVar.Auth.CheckAuth(AuthName, AuthorityType.EDIT))
                DeliveryAll();
        }

        private void btnMove_Click(object sender, RoutedEventArgs e)
        {
            if (IsSavedSlip() && GVar.Auth.CheckAuth(AuthName, AuthorityType.EDIT))
                MoveOrder();
        }

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            // Printing is for purchase orders only; the button is also hidden for sale orders.
            if (m_bizMode == BizMode.BUY && IsSavedSlip())
                Print();
        }

        private void btnOption_Click(object sender, RoutedEventArgs e)
        {
            // Settings are applied again only when the options window returns true.
            if (new SaleOrderSaveOptionWindow(m_cfgForm, m_bizMode, m_dtTableDet) { Owner = Owner }.ShowDialog() == true)
                ApplySettings();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Shortcuts work only without Ctrl, Alt or Shift, so e.g. Ctrl+F2 passes through to
            // the focused control.
            if (e.KeyboardDevice.Modifiers != ModifierKeys.None)
                return;

            switch (e.Key)
            {
                case Key.F2: ControlsUtil.PerformClick(btnNew); break;
                case Key.F3: ControlsUtil.PerformClick(btnAddProduct); break;
                case Key.F4: ControlsUtil.PerformClick(btnDelete); break;
                case Key.F5: ControlsUtil.PerformClick(btnSubDetail); break;
                case Key.F6: ControlsUtil.PerformClick(btnFind); break;
                case Key.F7: ControlsUtil.PerformClick(btnPrint); break;
                case Key.F9: ControlsUtil.PerformClick(btnSave); break;
                case Key.Escape: ControlsUtil.PerformClick(btnClose); break;
                default: return;
            }
            // Marked handled only for the mapped keys; other keys reach the default case and
            // return before this.
            e.Handled = true;
        }
    }
}
