/*
 * Edits one sales estimate, made of a master DataRow and a detail DataTable that is bound directly
 * to dataGrid1. Window_Loaded checks authority, sets up the grid and the find boxes, and applies
 * the saved settings. It then either loads an estimate (RefreshDataTable) or starts a blank one
 * (DoNew); both paths end in ShowSlip, which copies the master row into the controls. Edits to
 * quantity, price or VAT type recompute line amounts through CalcAmount, and ShowTotal refreshes
 * the total. Saving, copying, exporting to an order or sale, printing and mailing all first copy
 * the controls back into the master row with AssignMaster; every action except saving also
 * requires IsSavedSlip to pass.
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
using MjWpfForms.Email;
using J3Main.BaseClasses;
using J3Main.DbObject;
using J3Main.Modules;

namespace J3Main
{
    /// <summary>
    /// 견적서 입력 : 한 견적(마스터 + 상세)을 불러와 품목을 추가/수정/삭제하고 저장한다.
    /// 저장된 견적은 복사, 주문(수주)/매출전표로 전환, 인쇄/메일 발송할 수 있다.
    /// </summary>
    [DesignTimeVisible(false)]
    public partial class EstimateSaveUC : MdiChildCommon
    {
        /// <summary>
        /// Table objects for the estimate master and detail tables; their TableName values feed the
        /// empty-table, select and find calls below.
        /// </summary>
        private readonly EstimateMstTable m_dbMst;
        private readonly EstimateDetTable m_dbDet;
        /// <summary>
        /// User settings keyed by this class name: tab stops, grid stop columns, default remarks
        /// and option flags. The grid layout settings are keyed by this config's ID.
        /// </summary>
        private IConfigManager m_cfgForm;
        private IConfigManager m_cfgGrid;

        /// <summary>
        /// Current master row, replaced wholesale by DoNew and RefreshDataTable. Screen edits reach
        /// it only when AssignMaster runs, so it can lag the controls until then.
        /// </summary>
        private DataRow m_dtRowMst;
        /// <summary>
        /// Detail rows, used as the grid's ItemsSource. Their RowState (Added, Modified, Unchanged)
        /// decides what DeleteDetail, DeleteSlip and IsSavedSlip do with each row.
        /// </summary>
        private DataTable m_dtTableDet;

        /// <summary>
        /// 품목 그리드에서 엔터로 멈추는 칼럼 (설정창의 "MainGrid_TabStop")
        /// </summary>
        private string[] m_tabStopFields;

        /// <summary>
        /// 불러온 견적을 화면에 옮기는 중 (세액구분이 바뀌어도 금액을 다시 계산하지 않음)
        /// </summary>
        private bool m_isShowing;

        /// <summary>
        /// 화면의 견적번호 (저장 전 신규견적은 -1)
        /// </summary>
        public int MasterIndex { get; private set; }

        /// <summary>
        /// Chains with -1, so Window_Loaded treats the screen as a new estimate.
        /// </summary>
        public EstimateSaveUC() : this(-1)
        {
        }

        /// <summary>
        /// Nothing is read from the database here; Window_Loaded later chooses between
        /// RefreshDataTable and DoNew from MasterIndex.
        /// </summary>
        public EstimateSaveUC(int _masterIndex)
        {
            InitializeComponent();

            Title = "견적서 입력";
            MasterIndex = _masterIndex;

            m_dbMst = new EstimateMstTable(GVar.Db);
            m_dbDet = new EstimateDetTable(GVar.Db);
            // The form config must exist before the next line, because the grid config is looked
            // up by its ID.
            m_cfgForm = GMod.GetUserConfig(GetType().Name, BizConfigLocation.UserConfig);
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Without view authority, or if LoadedCommon fails, the window closes before any grid
            // setup or data load.
            if (!GVar.Auth.CheckAuth(GetType().Name, AuthorityType.VIEW_OR_USE) || !LoadedCommon(m_cfgForm))
            {
                Close();
                return;
            }

            dataGrid1.SetMjStyle(m_cfgGrid, this, MjDataGrid.MjDataGridStyle.EditView);
            // Decimal places for quantity, price and the three amount columns come from the
            // database options.
            dataGrid1.SetColumnTypeNumber("qty", GVar.ConfigDB.OptQtyDecNum);
            dataGrid1.SetColumnTypeNumber("price", GVar.ConfigDB.OptPriceDecNum);
            foreach (string field in new[] { "sup_amt", "vat", "tot_amt" })
                dataGrid1.SetColumnTypeNumber(field, GVar.ConfigDB.OptAmtDecNum);
            // The box and piece quantity columns are shown only when box units are in use.
            dataGrid1.SetColumnHidden("box_qty", !GVar.IsBoxUse);
            dataGrid1.SetColumnHidden("pce_qty", !GVar.IsBoxUse);

            // The customer finder is limited to sales customers and lets the user register a new
            // customer from the finder.
            CustomersFindWindow.Params parms = new CustomersFindWindow.Params("");
            parms.BizMode = BizMode.SALE;
            parms.IsAllowAddNew = true;
            fbCustomer.Parms = parms;
            // 프로젝트는 프로젝트 관리(AddonProjectManage)를 쓸 때만 보인다.
            lblProject.Visibility = fbProject.Visibility = GVar.ConfigDB.AddonProjectManage ? Visibility.Visible : Visibility.Collapsed;
            fbProject.Parms = new ProjectFindWindow.Params(string.Empty) { Ocode = GVar.LoginUser.OfficeCode, CCode = -1 };

            // ApplySettings must run before any data is shown, so that m_tabStopFields is filled
            // before dataGrid1_CurrentColumnChanged reads its Length.
            ApplySettings();

            // Only a positive number loads an estimate; 0 and -1 both start a new one.
            if (MasterIndex > 0)
                RefreshDataTable(MasterIndex);
            else
                DoNew();
        }

        private void Window_Closing(object sender, DevExpress.Xpf.Docking.Base.ItemCancelEventArgs e)
        {
            // Stores the form settings and then the grid layout as the window closes.
            ClosingCommon(m_cfgForm);
            dataGrid1.MjSaveLayout();
        }

        /// <summary>
        /// 설정창이 저장한 입력 항목의 탭 이동과 품목 칼럼의 멈춤
        /// </summary>
        private void ApplySettings()
        {
            // Each tuple holds a control, its config key, and the TabStop value used when the key
            // is missing. For example, txtRefer defaults to stopping and dtpEstiDate defaults to
            // being skipped.
            var tabStops = new List<Tuple<Control, string, bool>>
            {
                Tuple.Create<Control, string, bool>(dtpEstiDate, "TabStop_견적일자", false),
                Tuple.Create<Control, string, bool>(dtpDeliveryDate, "TabStop_납품예정일", false),
                Tuple.Create<Control, string, bool>(fbCharge, "TabStop_담당자", false),
                Tuple.Create<Control, string, bool>(cmbVatType, "TabStop_세액구분", false),
                Tuple.Create<Control, string, bool>(txtRefer, "TabStop_참조", true),
                Tuple.Create<Control, string, bool>(txtValidate, "TabStop_유효기간", true),
                Tuple.Create<Control, string, bool>(txtTitle, "TabStop_견적내용", true),
                Tuple.Create<Control, string, bool>(txtPaytype, "TabStop_결제조건", true),
                Tuple.Create<Control, string, bool>(txtRemarks, "TabStop_견적비고", false),
                Tuple.Create<Control, string, bool>(txtExtra1, "TabStop_기타사항1", false),
                Tuple.Create<Control, string, bool>(txtExtra2, "TabStop_기타사항2", false),
                Tuple.Create<Control, string, bool>(txtTelNo, "TabStop_전화번호", false),
                Tuple.Create<Control, string, bool>(txtFaxNo, "TabStop_팩스번호", false),
                Tuple.Create<Control, string, bool>(txtEmail, "TabStop_이메일", false),
                Tuple.Create<Control, string, bool>(fbProject, "TabStop_프로젝트", false),
            };
            foreach (var tabStop in tabStops)
                ControlsUtil.SetTabStop(tabStop.Item1, m_cfgForm.GetValue(tabStop.Item2, tabStop.Item3.ToString()) == true.ToString());

            // The default is "pname;qty;price". RemoveEmptyEntries turns "pname;;qty;" into two
            // names. An empty stored value gives an empty array, which switches off the column
            // skipping in dataGrid1_CurrentColumnChanged.
            m_tabStopFields = m_cfgForm.GetValue("MainGrid_TabStop", "pname;qty;price").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// 신규견적 : 오늘 일자, 로그인 사업장/사원, 설정창의 기본비고
        /// </summary>
        public void DoNew()
        {
            // MasterIndex goes back to -1 first, so ShowSlip leaves the number box blank and
            // btnSave_Click checks INPUT rather than EDIT authority.
            MasterIndex = -1;
            m_dtRowMst = m_dbMst.GetNewRow(GVar.Db.GetEmptyDataTable(m_dbMst.TableName));
            m_dtRowMst["estidate"] = DateTime.Today;
            m_dtRowMst["deliverydate"] = DateTime.Today;
            m_dtRowMst["ccode"] = DBNull.Value;
            m_dtRowMst["ocode"] = GVar.LoginUser.OfficeCode;
            m_dtRowMst["charge_code"] = GVar.LoginUser.UserCode;
            // Defaults to VAT-added (2), which ShowSlip uses as combo index 2.
            m_dtRowMst["vattype"] = (int)TaxCalculateType.TAX_ADD;
            m_dtRowMst["input_type"] = DataInputPath.OFFLINE_BASIC;
            // The default remark is stored per office, under "기본비고_" followed by the office code
            // string.
            m_dtRowMst["remarks"] = m_cfgForm.GetValue("기본비고_" + GVar.LoginUser.OfficeCodeStr, string.Empty);
            // Makes the defaults the row's original values, so only later screen changes count as
            // edits.
            m_dtRowMst.AcceptChanges();

            // An empty detail table that has the database schema, ready for AddProducts.
            m_dtTableDet = GVar.Db.GetEmptyDataTable(m_dbDet.TableName);
            ShowSlip();
        }

        /// <summary>
        /// 견적을 다시 불러온다.
        /// </summary>
        public void RefreshDataTable(int _masterIndex)
        {
            // If the number no longer exists, the user is told and a blank estimate replaces the
            // screen, so stale data never stays under that number.
            DataRow mst = m_dbMst.GetDataRow(_masterIndex.ToString());
            if (mst == null)
            {
                MsgBox.ShowInformation(string.Format("견적을 찾을 수 없습니다.\n견적번호:{0}", _masterIndex));
                DoNew();
                return;
            }

            MasterIndex = _masterIndex;
            m_dtRowMst = mst;
            // Details are read with a parameterized midx and ordered by seq, so the grid shows
            // them in stored order.
            m_dtTableDet = GVar.Db.GetDataTable("SELECT * FROM " + m_dbDet.TableName + " WHERE midx = @midx ORDER BY seq", new[] { GVar.Db.CreateDbParameter("@midx", _masterIndex) }, false);
            ShowSlip();
        }

        private void ShowSlip()
        {
            // Setting cmbVatType.SelectedIndex below fires cmbVatType_SelectionChanged.
            // m_dtTableDet already holds the new rows by this point, so without this flag every
            // loaded amount would be recomputed and the rows would show as modified.
            m_isShowing = true;
            txtEstiNum.Text = MasterIndex > 0 ? MasterIndex.ToString() : string.Empty;
            dtpEstiDate.SelectedDate = (DateTime)m_dtRowMst["estidate"];
            dtpDeliveryDate.SelectedDate = (DateTime)m_dtRowMst["deliverydate"];
            // A null ccode means the customer was typed in freely, so only the stored comp_name
            // text is shown.
            if (m_dtRowMst["ccode"] == DBNull.Value)
                fbCustomer.Text = m_dtRowMst["comp_name"].ToString();
            else
                fbCustomer.SetTextCode(m_dtRowMst["ccode"], m_dtRowMst["comp_name"]);
            fbCharge.SetTextCode(m_dtRowMst["charge_code"].ToString(), EmployeesTable.GetName(m_dtRowMst["charge_code"].ToString(), GVar.Db));
            // vattype is used directly as the combo index, so the combo items must stay in
            // TaxCalculateType order.
            cmbVatType.SelectedIndex = Convert.ToInt32(m_dtRowMst["vattype"]);
            txtTelNo.Text = m_dtRowMst["telno"].ToString();
            txtFaxNo.Text = m_dtRowMst["faxno"].ToString();
            txtEmail.Text = m_dtRowMst["email"].ToString();
            txtRefer.Text = m_dtRowMst["refer"].ToString();
            txtTitle.Text = m_dtRowMst["title"].ToString();
            txtValidate.Text = m_dtRowMst["validate"].ToString();
            txtPaytype.Text = m_dtRowMst["paytype"].ToString();
            txtRemarks.Text = m_dtRowMst["remarks"].ToString();
            txtExtra1.Text = m_dtRowMst["extra1"].ToString();
            txtExtra2.Text = m_dtRowMst["extra2"].ToString();
            // The project code is shown only when gcode is positive; the name lookup runs either
            // way.
            fbProject.SetTextCode(Convert.ToInt32(m_dtRowMst["gcode"]) > 0 ? m_dtRowMst["gcode"].ToString() : string.Empty, ProjectTable.GetName(m_dtRowMst["gcode"].ToString(), GVar.Db));
            m_isShowing = false;

            // The grid is bound after the flag is cleared; ShowTotal then sums the freshly loaded
            // rows.
            dataGrid1.ItemsSource = m_dtTableDet;
            ShowTotal();
        }

        private void ShowTotal()
        {
            // Sums tot_amt over every detail row, for example 3,300 + 1,100 shows 4,400.
            txtTotal.Text = ControlsUtil.GetNumComma(m_dtTableDet.Compute("SUM(tot_amt)", ""));
        }

        /// <summary>
        /// 거래처를 고르면 그 연락처, 담당자, 세액구분을 가져온다. (설정 "거래처변경시_새전표"이면 새 견적으로)
        /// </summary>
        private void fbCustomer_AfterFind(object sender, bool succ)
        {
            // GetCodeToInt(0) gives 0 for a typed-in name, so failed or code-less finds change
            // nothing.
            int code = fbCustomer.GetCodeToInt(0);
            if (!succ || code <= 0)
                return;

            // Applies only to a saved estimate with the option on and a customer different from
            // the stored one. For example, saved ccode 120 and picked 305 starts a new estimate.
            // The name is kept before DoNew because ShowSlip clears the customer box.
            if (MasterIndex > 0 && m_cfgForm.GetValue("거래처변경시_새전표", false.ToString()) == true.ToString()
                && !Convert.ToString(m_dtRowMst["ccode"]).Equals(code.ToString()))
            {
                string name = fbCustomer.Text;
                DoNew();
                fbCustomer.SetTextCode(code.ToString(), name);
            }

            // Contact details, sales rep and VAT type are read from the customer's row.
            DataRow cust = GVar.Db.GetDataRow("customers", "code", code.ToString(), true);
            if (cust == null)
                return;

            txtTelNo.Text = cust["telno"].ToString();
            txtFaxNo.Text = cust["faxno"].ToString();
            txtEmail.Text = cust["email"].ToString();
            // The current rep is replaced only when the customer has one set (code > 0).
            if (Convert.ToInt32(cust["charge_code"]) > 0)
                fbCharge.SetTextCode(cust["charge_code"].ToString(), EmployeesTable.GetName(cust["charge_code"].ToString(), GVar.Db));
            // This fires cmbVatType_SelectionChanged, which recomputes every line for the
            // customer's VAT type.
            cmbVatType.SelectedIndex = Convert.ToInt32(cust["vattype"]);
        }

        private void cmbVatType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Skipped while ShowSlip fills the controls, and before any detail table exists.
            if (m_isShowing || m_dtTableDet == null)
                return;

            foreach (DataRow row in m_dtTableDet.Rows)
                CalcAmount(row);
            ShowTotal();
        }

        /// <summary>
        /// 상품검색창에서 고른 상품들을 품목으로 추가 (설정 "기본창고_재고보기"이면 검색창이 로그인 창고의 재고를 보인다)
        /// </summary>
        private void AddProducts()
        {
            // The product finder allows several picks, in sales mode, for the estimate's office
            // and the chosen customer (0 when none).
            ProductFindWindow.Params parms = new ProductFindWindow.Params("");
            parms.IsAllowMultiSelect = true;
            parms.BizMode = BizMode.SALE;
            parms.Ocode = (int)m_dtRowMst["ocode"];
            parms.Ccode = fbCustomer.GetCodeToInt(0);
            // With the option on, the finder shows stock for the login storehouse; 0 otherwise.
            parms.Scode = m_cfgForm.GetValue("기본창고_재고보기", false.ToString()) == true.ToString() ? GVar.LoginUser.StoreHouseCode : 0;

            // Null when the finder is cancelled, and nothing is added.
            DataTable products = TableBase.ShowMuitiFindWindow(new ProductTable.DataFind(), parms, Window.GetWindow(this));
            if (products == null)
                return;

            foreach (DataRow product in products.Rows)
            {
                DataRow row = m_dbDet.GetNewRow(m_dtTableDet);
                // midx stays -1 while the estimate is new.
                row["midx"] = MasterIndex;
                row["input_type"] = DataInputPath.OFFLINE_BASIC;
                row["pcode"] = product["code"];
                row["pname"] = product["name"];
                row["pnorm"] = product["norm"];
                row["unit"] = product["unit"];
                row["tax_type"] = product["tax_yn"];
                // A product quantity of 0 becomes 1, and any other value is kept (3 stays 3).
                row["qty"] = Convert.ToDouble(product["qty"]) == 0 ? 1d : Convert.ToDouble(product["qty"]);
                row["price"] = product["saleprice"];
                CalcAmount(row);
            }
            ShowTotal();
        }

        /// <summary>
        /// 수량 × 단가로 공급가액, 세액, 합계 (상품 과세구분과 견적의 세액구분)
        /// </summary>
        private void CalcAmount(DataRow _row)
        {
            double supl, vat, tot;
            // The base is qty × price, for example 3 × 1,000 = 3,000, which is split using the
            // line's tax type and the combo's VAT type. A combo with no selection (-1) is treated
            // as index 0, NO_TAX.
            FnPrice.GetAmtVatTot(Convert.ToDouble(_row["qty"]) * Convert.ToDouble(_row["price"]), (TaxType)Convert.ToInt32(_row["tax_type"]),
                (TaxCalculateType)Math.Max(0, cmbVatType.SelectedIndex), out supl, out vat, out tot);
            _row["sup_amt"] = supl;
            _row["vat"] = vat;
            _row["tot_amt"] = tot;
        }

        private void dataview_CellValueChanged(object sender, CellValueChangedEventArgs e)
        {
            // Only quantity and price edits recompute a line. Edits to other columns leave the
            // amounts and the total as they are.
            if (e.Column.FieldName == "qty" || e.Column.FieldName == "price")
            {
                // The grid row handle is turned into a list index to find the matching DataTable
                // row.
                CalcAmount(m_dtTableDet.Rows[dataGrid1.GetListIndexByRowHandle(e.RowHandle)]);
                ShowTotal();
            }
        }

        /// <summary>
        /// 엔터로 옮겨간 칼럼이 멈춤 칼럼이 아니면 다음 칼럼으로
        /// </summary>
        private void dataGrid1_CurrentColumnChanged(object sender, CurrentColumnChangedEventArgs e)
        {
            // Runs only on Enter moves and skips any column not in the stop list. With
            // "pname;qty;price", Enter from qty lands on the next column; if that column is not
            // listed, MoveNextCell fires this handler again until a listed column is reached.
            if (e.NewColumn != null && m_tabStopFields.Length > 0 && dataGrid1.IsEnterKeyPressed && !m_tabStopFields.Contains(e.NewColumn.FieldName))
                dataview.MoveNextCell();
        }

        /// <summary>
        /// 화면의 값을 마스터 행에 옮긴다. (직접 입력한 거래처는 코드 없이 상호만)
        /// </summary>
        private void AssignMaster()
        {
            // 0 when the customer was typed in rather than found.
            int ccode = fbCustomer.GetCodeToInt(0);
            // An empty date picker stores DBNull.
            TableBase.ChangedAssign(m_dtRowMst, "estidate", dtpEstiDate.SelectedDate ?? (object)DBNull.Value);
            TableBase.ChangedAssign(m_dtRowMst, "deliverydate", dtpDeliveryDate.SelectedDate ?? (object)DBNull.Value);
            // Typed-in customers keep ccode null, and their name lives only in comp_name.
            TableBase.ChangedAssign(m_dtRowMst, "ccode", ccode > 0 ? ccode : (object)DBNull.Value);
            TableBase.ChangedAssign(m_dtRowMst, "comp_name", fbCustomer.Text);
            TableBase.ChangedAssign(m_dtRowMst, "charge_code", fbCharge.GetCodeToInt(0));
            // No combo selection (-1) is stored as 0.
            TableBase.ChangedAssign(m_dtRowMst, "vattype", Math.Max(0, cmbVatType.SelectedIndex));
            TableBase.ChangedAssign(m_dtRowMst, "telno", txtTelNo.Text);
            TableBase.ChangedAssign(m_dtRowMst, "faxno", txtFaxNo.Text);
            TableBase.ChangedAssign(m_dtRowMst, "email", txtEmail.Text);
            TableBase.ChangedAssign(m_dtRowMst, "refer", txtRefer.Text);
            TableBase.ChangedAssign(m_dtRowMst, "title", txtTitle.Text);
            TableBase.ChangedAssign(m_dtRowMst, "validate", txtValidate.Text);
            TableBase.ChangedAssign(m_dtRowMst, "paytype", txtPaytype.Text);
            TableBase.ChangedAssign(m_dtRowMst, "remarks", txtRemarks.Text);
            TableBase.ChangedAssign(m_dtRowMst, "extra1", txtExtra1.Text);
            TableBase.ChangedAssign(m_dtRowMst, "extra2", txtExtra2.Text);
            TableBase.ChangedAssign(m_dtRowMst, "gcode", fbProject.GetCodeToInt(0));
            // The master amount is the sum of the line totals, for example 3,300 + 1,100 = 4,400.
            // ExportToSale uses it for the credit check.
            TableBase.ChangedAssign(m_dtRowMst, "amount", m_dtTableDet.Rows.Cast<DataRow>().Sum(row => Convert.ToDouble(row["tot_amt"])));
        }

        /// <summary>
        /// 저장 : 품목이 있으면 마스터를 입력(신규) 또는 수정한 뒤, 추가된 품목은 입력하고 바뀐 품목은 수정한다.
        /// </summary>
        private bool DataSave()
        {
            // The master row must carry the screen values before it is handed to the save helper.
            AssignMaster();
            int midx = MasterIndex;
            // midx is passed by ref so the helper can return the number it assigns. The lambda
            // updates the master row.
            bool saved = SaveWindowHelper.SaveSlip(SaveWindowHelper.Validator(Owner), m_dbMst, m_dtRowMst, ref midx, () => m_dbMst.UpdateRow(m_dtRowMst, true), m_dbDet, m_dtTableDet);
            // MasterIndex takes whatever midx holds after the call, whether or not the save
            // succeeded.
            MasterIndex = midx;
            return saved;
        }

        /// <summary>
        /// 복사/전환/인쇄는 저장된 견적으로 한다.
        /// </summary>
        private bool IsSavedSlip()
        {
            AssignMaster();
            // After AssignMaster, the estimate counts as saved only if it has a number, its master
            // RowState is still Unchanged, no detail row has changes, and at least one line
            // exists. Any unsaved edit blocks the action.
            if (MasterIndex > 0 && m_dtRowMst.RowState == DataRowState.Unchanged && m_dtTableDet.GetChanges() == null && m_dtTableDet.Rows.Count > 0)
                return true;

            MsgBox.ShowInformation("견적을 저장한 뒤에 처리하세요.");
            return false;
        }

        /// <summary>
        /// 선택한 품목 삭제 (저장된 품목은 DB에서 지우고, 품목이 모두 지워지면 마스터도 지운다)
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
            // Added rows exist only in memory and are dropped without an authority check or
            // prompt. Stored rows need DEL authority and a confirmation.
            if (row.RowState != DataRowState.Added)
            {
                if (!GVar.Auth.CheckAuth(GetType().Name, AuthorityType.DEL) || MsgBox.ShowYesNo(Properties.Resources.MSG_DEL_YN, "삭제") != MessageBoxResult.Yes)
                    return;
                // The row is found by its Original seq, so an edited seq still matches the
                // database. If the delete fails, the row stays on screen.
                if (!m_dbDet.DeleteRow(MasterIndex.ToString(), row["seq", DataRowVersion.Original].ToString()))
                    return;
            }
            // Remove, not Delete, leaves no Deleted row behind, so GetChanges does not see it
            // again.
            m_dtTableDet.Rows.Remove(row);

            // When the last line of a saved estimate is removed, the master is removed too and the
            // screen starts anew.
            if (m_dtTableDet.Rows.Count == 0 && MasterIndex > 0)
            {
                m_dbMst.DeleteEmptyMaster(MasterIndex);
                DoNew();
                return;
            }
            ShowTotal();
        }

        /// <summary>
        /// 견적 삭제 : 품목을 모두 지운 뒤 마스터를 지운다.
        /// </summary>
        private void DeleteSlip()
        {
            // A new estimate (-1) has nothing stored to delete.
            if (MasterIndex < 0 || !GVar.Auth.CheckAuth(GetType().Name, AuthorityType.DEL)
                || MsgBox.ShowYesNo(Properties.Resources.MSG_DEL_YN, "견적 삭제") != MessageBoxResult.Yes)
                return;

            // Unchanged and ModifiedCurrent rows are the ones already stored; Added rows are
            // skipped. The loop stops at the first failure and leaves the master in place.
            foreach (DataRow row in m_dtTableDet.Select("", "", DataViewRowState.Unchanged | DataViewRowState.ModifiedCurrent))
            {
                if (!m_dbDet.DeleteRow(MasterIndex.ToString(), row["seq", DataRowVersion.Original].ToString()))
                    return;
            }
            m_dbMst.DeleteEmptyMaster(MasterIndex);
            FloatMsg.Show(Properties.Resources.MSG_DEL_SUCC, Window.GetWindow(this));
            DoNew();
        }

        /// <summary>
        /// 견적 품목을 새 주문(수주) 또는 매출전표의 품목으로 한 트랜잭션에 옮겨 적는다. (하나라도 실패하면 아무것도 남기지 않는다)
        /// </summary>
        /// <returns>만든 마스터 번호, 실패시 -1</returns>
        private int ExportLines(TableBase _dbMst, DataRow _mstRow, TableBase _dbDet, Action<DataRow> _setLine)
        {
            // The target master gets the estimate's customer, office and remarks. The caller has
            // already filled the fields specific to the target.
            _mstRow["ccode"] = m_dtRowMst["ccode"];
            _mstRow["ocode"] = m_dtRowMst["ocode"];
            _mstRow["remarks"] = m_dtRowMst["remarks"];
            // Each estimate line gives the columns listed here to a new target line, and _setLine
            // then adds the target-only columns.
            return SaveWindowHelper.ExportSlip(SaveWindowHelper.Validator(Owner), _dbMst, _mstRow, _dbDet, m_dtTableDet,
                new[] { "pcode", "pname", "pnorm", "qty", "price", "sup_amt", "vat", "tot_amt", "tax_type", "box_qty", "pce_qty", "remarks" }, _setLine);
        }

        private void ExportToOrder()
        {
            EstimateExportToOrderDialog dlg = new EstimateExportToOrderDialog(m_dtRowMst) { Owner = Owner };
            if (dlg.ShowDialog() != true)
                return;

            SaleOrderMstTable dbMst = new SaleOrderMstTable(GVar.Db, BizMode.SALE);
            DataRow mstRow = dbMst.GetNewRow(GVar.Db.GetEmptyDataTable(dbMst.TableName));
            mstRow["orddate"] = dlg.OrderDate;
            // The delivery date is never earlier than the order date. For example, estimate
            // delivery on the 3rd with an order date of the 10th gives the 10th.
            mstRow["deliverydate"] = (DateTime)m_dtRowMst["deliverydate"] < dlg.OrderDate ? dlg.OrderDate : m_dtRowMst["deliverydate"];
            mstRow["charge_code"] = m_dtRowMst["charge_code"];
            mstRow["gcode"] = m_dtRowMst["gcode"];

            // Order lines need no extra fields.
            int midx = ExportLines(dbMst, mstRow, new SaleOrderDetTable(GVar.Db, BizMode.SALE), row => { });
            if (midx > 0)
                MsgBox.ShowInformation(string.Format("매출주문(수주)으로 전환하였습니다.\n주문번호:{0}", midx));
        }

        private void ExportToSale()
        {
            EstimateExportToSaleDialog dlg = new EstimateExportToSaleDialog(m_dtRowMst) { Owner = Owner };
            if (dlg.ShowDialog() != true)
                return;

            // The credit limit is checked only for a registered customer, against the estimate's
            // total amount. If the limit is exceeded, nothing is exported.
            if (m_dtRowMst["ccode"] != DBNull.Value && CustomersTable.IsOverCreditLimit(GVar.Db, (int)m_dtRowMst["ccode"], Convert.ToDouble(m_dtRowMst["amount"]), false))
                return;

            SaleMstTable dbMst = new SaleMstTable(GVar.Db, BizMode.SALE);
            DataRow mstRow = dbMst.GetNewRow(GVar.Db.GetEmptyDataTable(dbMst.TableName));
            mstRow["dealdate"] = dlg.SaleDate;

            // Each sale line gets the storehouse chosen in the dialog, plus the estimate's sales
            // rep and project.
            int midx = ExportLines(dbMst, mstRow, new SaleDetTable(GVar.Db, BizMode.SALE), row =>
            {
                row["scode"] = dlg.StorehouseCode;
                row["charge_code"] = m_dtRowMst["charge_code"];
                row["gcode"] = m_dtRowMst["gcode"];
            });
            if (midx > 0)
                MsgBox.ShowInformation(string.Format("매출전표로 전환하였습니다.\n거래번호:{0}", mstRow["dealnum"]));
        }

        /// <summary>
        /// 설정창의 인쇄 설정으로 견적서를 그린다.
        /// </summary>
        private PrintPreviewWindow PrintPreview()
        {
            PrintPreviewWindow win = new PrintPreviewWindow(true) { Owner = Owner };
            // Header fields in print order. The footer lists two separate entries that share the
            // label "기타사항".
            var infos = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("참조", txtRefer.Text),
                new KeyValuePair<string, string>("견적내용", txtTitle.Text),
                new KeyValuePair<string, string>("유효기간", txtValidate.Text),
                new KeyValuePair<string, string>("결제조건", txtPaytype.Text),
                new KeyValuePair<string, string>("전화번호", txtTelNo.Text),
                new KeyValuePair<string, string>("팩스번호", txtFaxNo.Text),
            };
            var footers = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("비고", txtRemarks.Text),
                new KeyValuePair<string, string>("기타사항", txtExtra1.Text),
                new KeyValuePair<string, string>("기타사항", txtExtra2.Text),
            };
            // The dates come from the master row; because IsSavedSlip runs first, they match the
            // pickers.
            new EstimatePrint(m_cfgForm, "견적서").Print(win, fbCustomer.Text, (DateTime)m_dtRowMst["estidate"], MasterIndex.ToString(),
                (DateTime)m_dtRowMst["deliverydate"], infos, m_dtTableDet, footers);
            return win;
        }

        /// <summary>
        /// 견적서를 PDF로 만들어 견적의 이메일로 보낸다.
        /// </summary>
        private void SendEmail()
        {
            PrintPreviewWindow win = PrintPreview();
            // The flag is set before ShowDialog so the preview opens in mail mode.
            win.m_sendMail = true;
            if (win.ShowDialog() != true)
                return;

            // One page count and one customer name give one file. An empty path[0] means the PDF
            // conversion failed.
            string[] path = win.CaptureCanvas(PrintPreviewWindow.PrintType.Estimate, new int[] { win.m_PageCount }, new string[] { fbCustomer.Text });
            if (path[0] == string.Empty)
            {
                MsgBox.ShowError("견적서 PDF파일 변환에 실패하였습니다.");
                return;
            }

            // Sends to the address typed in txtEmail, which may differ from the customer's stored
            // email.
            new SendEmailWindow(GVar.ConfigEmail, GVar.LoginUser.OfficeName, fbCustomer.Text, txtEmail.Text, path[0], GVar.CRYPT_KEY) { Owner = Owner }.ShowDialog();
        }

        private void btnNew_Click(object sender, RoutedEventArgs e)
        {
            DoNew();
        }

        /// <summary>
        /// 찾기 : 기간/거래처로 저장된 견적을 찾아 불러온다. (AcntBookSaveUC 의 찾기와 같다)
        /// </summary>
        private void btnFind_Click(object sender, RoutedEventArgs e)
        {
            // Reuses the sales find window with the estimate tables, and estidate as the date
            // column.
            SaleFindWindow wnd = new SaleFindWindow(BizMode.SALE, "견적", m_dbMst.TableName, m_dbDet.TableName, "estidate", true) { Owner = Owner };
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
            // A new estimate needs INPUT authority; a saved one needs EDIT.
            if (!GVar.Auth.CheckAuth(GetType().Name, MasterIndex < 0 ? AuthorityType.INPUT : AuthorityType.EDIT))
                return;

            if (!DataSave())
            {
                // Zero lines gets its own message; any other failure gets the generic save-failed
                // message.
                MessageBox.Show(m_dtTableDet.Rows.Count == 0 ? Properties.Resources.MSG_ROWS_ZERO : Properties.Resources.MSG_SAVE_FAIL);
                return;
            }

            FloatMsg.Show(Properties.Resources.MSG_SAVE_SUCC, Window.GetWindow(this));
            // Reloading from the database resets the row states, so IsSavedSlip passes straight
            // after a save.
            RefreshDataTable(MasterIndex);
        }

        private void btnDelSlip_Click(object sender, RoutedEventArgs e)
        {
            DeleteSlip();
        }

        private void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            if (!IsSavedSlip() || !GVar.Auth.CheckAuth(GetType().Name, AuthorityType.INPUT))
                return;

            EstimateCopyDialog dlg = new EstimateCopyDialog(m_dtRowMst, m_dtTableDet) { Owner = Owner };
            // Opens the new copy in place of the original.
            if (dlg.ShowDialog() == true)
                RefreshDataTable(dlg.NewMasterIndex);
        }

        private void btnToOrder_Click(object sender, RoutedEventArgs e)
        {
            // Authority is checked on the target screen's key, "SaleOrderSaveUC_SALE", built from
            // BizMode's name.
            if (IsSavedSlip() && GVar.Auth.CheckAuth("SaleOrderSaveUC_" + BizMode.SALE, AuthorityType.INPUT))
                ExportToOrder();
        }

        private void btnToSale_Click(object sender, RoutedEventArgs e)
        {
            if (IsSavedSlip() && GVar.Auth.CheckAuth("SaleSaveUC_" + BizMode.SALE, AuthorityType.INPUT))
                ExportToSale();
        }

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            if (IsSavedSlip())
                PrintPreview().ShowDialog();
        }

        private void btnEmail_Click(object sender, RoutedEventArgs e)
        {
            if (IsSavedSlip())
                SendEmail();
        }

        private void btnOption_Click(object sender, RoutedEventArgs e)
        {
            // The option window gets the config and the detail table. Tab stops are reapplied only
            // when it returns true.
            if (new EstimateSaveOptionWindow(m_cfgForm, m_dtTableDet) { Owner = Owner }.ShowDialog() == true)
                ApplySettings();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Only unmodified keys act as shortcuts; Ctrl or Shift combinations pass through.
            if (e.KeyboardDevice.Modifiers != ModifierKeys.None)
                return;

            switch (e.Key)
            {
                // PerformClick sends shortcuts through the same handlers as the buttons, authority
                // checks included.
                case Key.F2: ControlsUtil.PerformClick(btnNew); break;
                case Key.F3: ControlsUtil.PerformClick(btnAddProduct); break;
                case Key.F4: ControlsUtil.PerformClick(btnDelete); break;
                case Key.F6: ControlsUtil.PerformClick(btnFind); break;
                case Key.F7: ControlsUtil.PerformClick(btnPrint); break;
                case Key.F9: ControlsUtil.PerformClick(btnSave); break;
                case Key.Escape: ControlsUtil.PerformClick(btnClose); break;
                // Other keys are left unhandled so the grid and editors still receive them.
                default: return;
            }
            e.Handled = true;
        }
    }
}
