/*
 * Runs one MDI tab for entering ad hoc tax invoices in purchase or sales mode, chosen by BizMode.
 * Each invoice has a master row in buy_tax_m or sale_tax_m and detail lines in buy_tax_d or
 * sale_tax_d. Loading goes ClearScreen, LoadMaster, RefreshMaster, RefreshSheet; a new slip stays
 * in memory until a product name is entered on a detail row, when tableView1_CellValueChanged
 * inserts the master first and then the lines. After that, master controls write their field
 * through UpdateMaster as soon as they change, and detail cells go through UpdateDetail, which
 * recomputes supply amount, VAT and total with CalcVat. m_isRefreshMaster silences these handlers
 * while RefreshMaster fills the controls, m_isClosedData and m_isReadOnlyAuth block edits, and the
 * grid keeps one blank row at the end for the next entry.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using MjLib;
using MjWpfForms;
using J3Main.BaseClasses;
using J3Main.DbObject;
using J3Main.Modules;
using J3Main.UserControls;

namespace J3Main
{
    /// <summary>
    /// SaleImmdTaxManageUC.xaml에 대한 상호 작용 논리
    /// </summary>
    [DesignTimeVisible(false)]
    public partial class SaleImmdTaxManageUC : MdiChildCommon
    {
        #region 변수 선언...
        /// <summary>
        /// Set only in the constructor from the BizMode, and spliced into the queries of LoadMaster
        /// and RefreshSheet, so one class serves both the purchase and the sales tables.
        /// </summary>
        readonly string MST_TABLE_NAME;
        readonly string DET_TABLE_NAME;

        /// <summary>
        /// The master and detail helpers are built with the BizMode; m_dbObject is used only by
        /// SetStartSerial for the next serial, book and issue numbers.
        /// </summary>
        DbObject.SaleTaxMstTable m_dbMst;
        DbObject.SaleTaxDetTable m_dbDet;
        DbObject.SaleTaxTable m_dbObject;

        DataTable m_dtTableMst = null;  //세금계산서 + 거래처 마스터 테이블
        DataTable m_dtTableDet = null;  //세금계산서 디테일 테이블
        /// <summary>
        /// Holds every product picked in the last multi-select find from GridColumn_Pname_Validate;
        /// tableView1_CellValueChanged reads it afterwards to fill and insert the second and later
        /// picks as extra lines.
        /// </summary>
        DataTable m_prodFindedTable = null;
        DataRow m_dtRowMst = null;      //세금계산서 마스터 행(전체필드 + 거래처 테이블 필드)
        DataRow m_dtRowCust = null;     //거래처 행(전체 필드 + 거래처 정보)
        /// <summary>
        /// Single product row looked up by CellValueChanged_Norm when a spec change points to
        /// another product.
        /// </summary>
        DataRow m_prodFindedRow = null;

        IConfigManager m_cfgForm;
        IConfigManager m_cfgGrid;
        /// <summary>
        /// True only while RefreshMaster pushes row values into controls; the change and click
        /// handlers test it so that loading a slip does not write those same values back to the
        /// database.
        /// </summary>
        bool m_isRefreshMaster = false;
        /// <summary>
        /// Set by NewMaster and cleared only by LoadMaster for an existing slip, so a slip inserted
        /// in this tab keeps it true and skips the data_updated stamps until it is loaded again.
        /// </summary>
        bool m_isNewMaster = false;
        /// <summary>
        /// Set by RefreshMaster when a sales slip already has an etax_appv_no; every edit path
        /// checks it and ClearScreen resets it together with the locked controls.
        /// </summary>
        bool m_isClosedData = false;
        /// <summary>
        /// Set in Window_ContentRendered when the user lacks INPUT permission; it makes every
        /// insert and update path show a message and stop.
        /// </summary>
        bool m_isReadOnlyAuth = false;
        BizMode m_bizMode;
        /// <summary>
        /// Quantity and price before the current cell edit, captured in tableView1_CellValueChanged
        /// just before UpdateDetail runs and handed on to CalcVat.
        /// </summary>
        double m_dOldQty;
        double m_dOldPrice;

        /// <summary>
        /// -1 while the shown slip has no saved master; after an insert or load it is the midx of
        /// the master row.
        /// </summary>
        public int MasterIndex { get; private set; }
        #endregion

        #region 생성자...
        /// <summary>
        /// Opens an empty slip by passing -1 as the master index.
        /// </summary>
        public SaleImmdTaxManageUC(BizMode _bizMode) : this(_bizMode, -1)
        {
        }

        public SaleImmdTaxManageUC(BizMode _bizMode, int _masterIndex)
        {
            // Must run first, because the mode branch below changes the visibility and brushes of
            // controls created by the markup.
            InitializeComponent();
            this.MasterIndex = _masterIndex;

            //
            // 멤버변수 초기화
            //
            m_isClosedData = false;
            m_isReadOnlyAuth = false;
            m_bizMode = _bizMode;

            //
            // 매입/매출에 따른 설정...
            //
            var colorAlpha = new System.Windows.Media.SolidColorBrush();
            // The mode decides the title, the tab Name, the two table names and which extra fields
            // show: the serial, book and issue boxes only in sales mode, the e-tax checkbox only
            // in purchase mode.
            if (m_bizMode == BizMode.BUY)
            {
                this.Title = "세금계산서 임의발행(매입)";
                this.Name = BizMode.BUY.ToString();
                this.MST_TABLE_NAME = "buy_tax_m";
                this.DET_TABLE_NAME = "buy_tax_d";

                // 관련 컨트롤 Visible 처리...
                dckTaxSn.Visibility = Visibility.Collapsed;
                chkEtax.Visibility = Visibility.Visible;

                // 배경색상 설정...
                ControlsUtil.SetDocumentPanelBackground(backPanel, BizMode.BUY, true);
                colorAlpha.Color = System.Windows.Media.Color.FromArgb(255, 250, 235, 215);   //-> Antique White
            }
            else
            {
                this.Title = "세금계산서 임의발행(매출)";
                this.Name = BizMode.SALE.ToString();
                this.MST_TABLE_NAME = "sale_tax_m";
                this.DET_TABLE_NAME = "sale_tax_d";

                // 관련 컨트롤 Visible 처리...
                dckTaxSn.Visibility = Visibility.Visible;
                chkEtax.Visibility = Visibility.Collapsed;

                // 배경색상 설정...
                ControlsUtil.SetDocumentPanelBackground(backPanel, BizMode.SALE, true);
                colorAlpha.Color = System.Windows.Media.Color.FromArgb(255, 238, 238, 238);
            }
            // One brush object is given to all three panels, so they always show the same mode
            // colour.
            grb_Main.Background = colorAlpha;
            borderSub.Background = colorAlpha;
            wrpSub.Background = colorAlpha;

            //
            // 데이터베이스 처리객체 생성...
            //
            m_dbMst = new DbObject.SaleTaxMstTable(GVar.Db, m_bizMode);
            m_dbDet = new DbObject.SaleTaxDetTable(GVar.Db, m_bizMode);
            m_dbObject = new DbObject.SaleTaxTable(GVar.Db);

            //
            // 폼 기본 에니셜 및 환경설정 로딩
            //
            m_cfgForm = GMod.GetUserConfig(this.GetType().Name, BizConfigLocation.UserConfig);
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());
        }
        #endregion

        #region 윈도우폼 이벤트 처리...
        //
        // Window - Loaded event...
        //
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Matches the remarks box to a 100-character limit before any data is loaded into it.
            txtRemarks.MaxLength = 100;

            //
            // 폼 기본 에니셜라이즈 처리
            //
            if (LoadedCommon(m_cfgForm) == false)
            {
                Close();
				return;
            }

            //
            // 초기 데이터 로딩 처리...
            //
            if (InitControls() == false)
            {
                Close();
                return;
            }

            //
            // 넘어온 Master Index로 데이터 로딩
            //
            if (RefreshDataTable(MasterIndex) == false)
            {
                Close();
                return;
            }


			//
			// Focus 처리...
			//
			fbCustomer.Focus();

            //
            // 일련번호 처리...
            //
            if (m_bizMode == BizMode.SALE && MasterIndex == -1)
            {
                // This runs after RefreshMaster, so only a new invoice gets the next free numbers
                // in the serial, book and issue boxes; a loaded row keeps its stored values.
                SetStartSerial();
            }

        }
        //
        // 초기 데이타 로딩 처리
        //
        private bool InitControls()
        {
            // 사업소 콤보박스 데이터셋...
            FillComboBoxUtil.Fill(cmbOfficeCategory, OfficesTable.GetFillComboBoxData(false),
                                 FillComboBoxUtil.TopItemType.NONE, GVar.LoginUser.OfficeCode);
            if (GVar.LoginUser.IsAdmin == true)
            {
                cmbOfficeCategory.IsEnabled = true;
            }

            // FindBox 설정...
            var pfind = new CustomersFindWindow.Params("");
            pfind.BizMode = m_bizMode;
            fbCustomer.Parms = pfind;

            //
            // 타이틀 그리드 초기화 및 설정...
            //
            InitSpread();
            return true;
        }
        //
        // InitSpDetail - 컨트롤의 스타일 처리및 초기값 처리
        //
        private void InitSpread()
        {
            // 공통 설정...
            dataGrid1.SetMjStyle(m_cfgGrid, this);

            // 콤보박스 데이터셋 설정...
            cmbColDataCreator.ItemsSource = EmployeesTable.GetGridComboBoxItems(GVar.Db);
            cmbColDataUpdater.ItemsSource = EmployeesTable.GetGridComboBoxItems(GVar.Db);

            // 숫자형 타입 리미팅 설정
            dataGrid1.SetColumnTypeNumber("qty"      , GVar.ConfigDB.OptQtyDecNum  , false, false, true);
            dataGrid1.SetColumnTypeNumber("price"    , GVar.ConfigDB.OptPriceDecNum, false, false, true);
            dataGrid1.SetColumnTypeNumber("sup_amt"  , GVar.ConfigDB.OptAmtDecNum  , false, false, true);
            dataGrid1.SetColumnTypeNumber("vat"      , GVar.ConfigDB.OptAmtDecNum  , false, false, true);
            dataGrid1.SetColumnTypeNumber("total"    , GVar.ConfigDB.OptAmtDecNum  , false, false, true);

            txtTotalSup_amt.DecimalPlaces = GVar.ConfigDB.OptPriceDecNum;
            txtTotalVat.DecimalPlaces = GVar.ConfigDB.OptPriceDecNum;
            txtTotal.DecimalPlaces = GVar.ConfigDB.OptPriceDecNum;
        }
        //
        // Window - ContentRendered event...
        //
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            //
            // 권한 체크
            //
            if (GVar.Auth.CheckAuth(this.GetType().Name, m_bizMode.ToString(),
                                      AuthorityType.VIEW_OR_USE, false, true) == false)
            {
                Close();
                return;
            }

            // 수정권한 체크...
            if (GVar.Auth.GetValue(this.GetType().Name, m_bizMode.ToString(),
                                     AuthorityType.INPUT, false, true) == false)
            {
                m_isReadOnlyAuth = true;
                SetInputEnabled(false);
                btnNew.IsEnabled = false;
                btnDel.IsEnabled = false;
                btnDelAll.IsEnabled = false;
            }

        }
        //
        // Window - Closing event...
        //
        private void Window_Closing(object sender, DevExpress.Xpf.Docking.Base.ItemCancelEventArgs e)
        {
            // 마지막 Row를 삭제처리
            if (MasterIndex != -1 && m_dtTableDet != null && m_dtTableDet.Rows.Count <= 1)
            {
                m_dbMst.DeleteEmptyMaster(MasterIndex);
            }

            //
            // Grid/폼의 닫기 처리
            //
            ClosingCommon(m_cfgForm);
            dataGrid1.MjSaveLayout();
        }
        //
        // Window - MdiTabActivated event...
        //
        private void Window_MdiTabActivated(object sender, DevExpress.Xpf.Docking.Base.DockItemActivatedEventArgs ea)
        {
            BugFixGridFocus(dataGrid1, cmbOfficeCategory);
        }
        #endregion

        #region 단축키사용...
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // F2 new, F3 find, F4 delete, F11 print and Escape close; each acts only with no
            // modifier key held, and with a modifier the key passes on unhandled.
            switch (e.Key)
            {
                case Key.F2:
                    if (e.KeyboardDevice.Modifiers != ModifierKeys.None)
                        return;
                    ControlsUtil.PerformClick(btnNew);
                    e.Handled = true;
                    break;
                case Key.F3:
                    if (e.KeyboardDevice.Modifiers != ModifierKeys.None)
                        return;
                    ControlsUtil.PerformClick(btnFind);
                    e.Handled = true;
                    break;
                case Key.F4:
                    if (e.KeyboardDevice.Modifiers != ModifierKeys.None)
                        return;
                    ControlsUtil.PerformClick(btnDel);
                    e.Handled = true;
                    break;
                case Key.F11:
                    if (e.KeyboardDevice.Modifiers != ModifierKeys.None)
                        return;
                    ControlsUtil.PerformClick(btnPrintTax);
                    e.Handled = true;
                    break;
                case Key.Escape:
                    // 그리드 편집모드에서는 ESC로 폼을 닫지 않음...
                    if (dataGrid1.View.ActiveEditor != null)
                        return;

                    // ESC로 오픈 탭창 닫기...
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(btnClose);
                        e.Handled = true;
                    }
                    break;
                default:
                    break;
            }
        }
        #endregion

        #region 공통버튼 이벤트 처리...

        //
        // btnNew - Click
        //
        private void btnNew_Click(object sender, RoutedEventArgs e)
        {
            DoNewSlip();
        }
        //
        // 조회버튼처리..
        //
        private void btnFind_Click(object sender, RoutedEventArgs e)
        {
            // The find window searches within the office selected in the combo; a cancelled dialog
            // or a non-positive result index leaves the current slip untouched.
            var wnd = new SaleImmdTaxFindWindow(m_bizMode);
            wnd.Owner = this.Owner;
            wnd.m_ocode = Int32.Parse(cmbOfficeCategory.SelectedValue.ToString());
			var result = wnd.ShowDialog();
            if (result != true || wnd.ResultMasterIdx <= 0)
            {
                return;
            }
            // The result of the reload is not checked; Total_Sum then recomputes the footer
            // totals, which RefreshDataTable itself does not update.
            RefreshDataTable(wnd.ResultMasterIdx);

            // 합계 업데이트...
            Total_Sum();
        }

        // 삭제버튼 처리...
        private void btnDel_Click(object sender, RoutedEventArgs e)
        {
            // DeleteDetail returns how many saved lines it removed from the database; only a
            // positive count shows the success message and, for a loaded slip, stamps data_updated
            // on the master.
            int count = DeleteDetail(false);
            if (count > 0)
            {
                FloatMsg.Show(Properties.Resources.MSG_DEL_SUCC, this);
                if (!m_isNewMaster)
                {
                    UpdateMaster("data_updated");
                }
            }
            // Totals are recomputed even when nothing was deleted, since DeleteDetail can drop an
            // unsaved row from the table while returning 0.
            Total_Sum();
        }
        //
        // Excel버튼처리..
        //
        private void btnExcel_Click(object sender, RoutedEventArgs e)
        {
            GMod.ExportToExcel(dataGrid1);
        }
        //
        // 닫기버튼처리..
        //
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        /// <summary>
        /// Does nothing until the slip has a master index. It reuses an open manage tab found by
        /// its tag prefix, or creates one by type name and shows it, then calls SetResult with this
        /// index as both bounds so that tab shows only this slip; the sales tab takes one more flag
        /// than the purchase tab.
        /// </summary>
        private void btnPrintTax_Click(object sender, RoutedEventArgs e)
        {
            MdiChildCommon tab = null;
            if (MasterIndex != -1)
            {
                if (m_bizMode == BizMode.SALE)
                {
                    tab = ((MainWindow)Application.Current.MainWindow).GetPanelByTagName("SaleTaxManageUC_", true);
                    if (tab != null)
                    {
                        ((SaleTaxManageUC)tab).SetResult(this.MasterIndex, this.MasterIndex, true, true);
                    }
                    else
                    {
                        var tabType = System.Type.GetType("J3Main.SaleTaxManageUC");
                        tab = Activator.CreateInstance(tabType) as MdiChildCommon;
                        ((MainWindow)Application.Current.MainWindow).MdiChildShow(tab);
                        ((SaleTaxManageUC)tab).SetResult(MasterIndex, MasterIndex, true, true);
                    }
                }
                else
                {
                    tab = ((MainWindow)Application.Current.MainWindow).GetPanelByTagName("BuyTaxManageUC_", true);
                    if (tab != null)
                    {
                        ((BuyTaxManageUC)tab).SetResult(this.MasterIndex, this.MasterIndex, true);
                    }
                    else
                    {
                        var tabType = System.Type.GetType("J3Main.BuyTaxManageUC");
                        tab = Activator.CreateInstance(tabType) as MdiChildCommon;
                        ((MainWindow)Application.Current.MainWindow).MdiChildShow(tab);
                        ((BuyTaxManageUC)tab).SetResult(MasterIndex, MasterIndex, true);
                    }
                }
            }
        }
        /// <summary>
        /// After deleting every saved line, DoNewSlip runs ClearScreen, which finds only the blank
        /// row left and deletes the now empty master before starting a fresh slip.
        /// </summary>
        private void btnDelAll_Click(object sender, RoutedEventArgs e)
        {
            int count = DeleteDetail(true);
            if (count > 0)
            {
                FloatMsg.Show(Properties.Resources.MSG_DEL_SUCC, this);
                DoNewSlip();
            }
        }
        #endregion

        #region 주문품목 테이블 그리드 버튼이벤트 처리...

        // 행삽입 버튼 처리...
        private void btnRowInsert_Click(object sender, RoutedEventArgs e)
        {
            // 행추가 처리 - Case 1
            if (m_isReadOnlyAuth)
            {
                MsgBox.ShowInformation("읽기전용 권한이므로 행삽입을 할 수 없습니다.");
                return;
            }

            if (m_isClosedData)
            {
                MsgBox.ShowInformation(Properties.Resources.MSG_DATA_CLOSED);
                return;
            }

            // 추가 위치 결정...
            int listindex = m_dbDet.GetListIndexValidInsertRow(m_dtTableDet, dataGrid1, tableView1.FocusedRowHandle);

            // Row추가 처리...
            if (listindex >= 0)
            {
                AddNewRow(listindex);
                // The new row is focused and its editor opened at once, so the user can type the
                // product name that triggers the save.
                tableView1.FocusedRowHandle = dataGrid1.GetRowHandleByListIndex(listindex);

                // 편집상태가 아니면 에디터 표시...
                if (tableView1.ActiveEditor == null)
                {
                    tableView1.ShowEditor();
                }
            }
        }
        //
        // 처리 Sub클래스
        //
        private string GetRowKey(int _rowHandle)
        {
            if (_rowHandle < 0)
            {
                return null;
            }
            var drv = dataGrid1.GetRow(_rowHandle) as DataRowView;
            return drv.Row[m_dbDet.KeyField2].ToString();
        }
        #endregion

        #region 조회및 데이터 로딩, 마스터/디스클/헤드 화면 초기화 처리...
        //
        // 신규데이타 화면 처리...
        //
        private bool DoNewSlip()
        {
            ClearScreen();
            NewMaster(0);
            if (!RefreshMaster(false))
            {
                return false;
            }

            //
            // Focus 처리...
            //
            fbCustomer.Focus();

            //
            // 일련번호 처리...
            //
            if (m_bizMode == BizMode.SALE)
            {
                SetStartSerial();
            }

            // Clears the customer box last, after RefreshMaster, so a new slip always starts
            // without a customer.
            fbCustomer.SetTextCode("", "");
            return true;
        }
        //
        // RefreshDataTable - 전체 조회 함수...
        //
        public bool RefreshDataTable(int _masterIndex)
        {
            ClearScreen();

            MasterIndex = _masterIndex;
            if (!LoadMaster())
            {
                return false;
            }
            if (!RefreshMaster(false))
            {
                return false;
            }
            if (!RefreshSheet())
            {
                return false;
            }
            return true;
        }
        //
        // LoadMaster - 마스터 조회...
        //
        private bool LoadMaster()
        {
            // 쿼리
            StringBuilder sbQry = new StringBuilder();
            sbQry.Append("select s.*");
            sbQry.Append(", e1.name AS data_updater_name, e2.name AS data_creator_name");
            sbQry.AppendFormat(" from {0} s", MST_TABLE_NAME);
            sbQry.Append(" inner join employees e1 on s.data_updater=e1.code");
            sbQry.Append(" inner join employees e2 on s.data_creator=e2.code");
            sbQry.AppendFormat(" where s.midx = {0}", MasterIndex);
            string strSql = sbQry.ToString();

            // DataSet에 담기...
            if (m_dtTableMst != null)
            {
                // The old table is disposed and the row reference dropped before the new query
                // replaces them.
                m_dtRowMst = null;
                m_dtTableMst.Dispose();
            }
            m_dtTableMst = GVar.Db.GetDataTable(strSql, true, false);
            if (m_dtTableMst == null)
            {
                return false;
            }
            // For index -1 the query returns no rows but still gives the table its columns, which
            // NewMaster uses to build a blank master row.
            if (MasterIndex == -1)
            {
                NewMaster();
            }
            else
            {
                m_isNewMaster = false;
                if (m_dtTableMst.Rows.Count == 0)
                {
                    System.Windows.MessageBox.Show(String.Format("해당 전표를 찾을 수 없습니다.(전표번호:{0})", MasterIndex));
                    return false;
                }
                m_dtRowMst = m_dtTableMst.Rows[0];
            }
            return true;
        }
        //
        // NewMaster - 신규 Row 추가...
        //
        private void NewMaster(int _ccode = 0)
        {
            m_isNewMaster = true;
            if (MasterIndex != -1)
                MasterIndex = -1;

            // MasterRow 데이타셋의 데이타 및 Row 삭제처리...
            m_dtTableMst.Clear();
            m_dtRowMst = m_dbMst.GetNewRow(m_dtTableMst);

            // 초기필드 데이타 설정...
            m_dtRowMst["writedate"] = DateTime.Today;
            m_dtRowMst["ocode"] = GVar.LoginUser.OfficeCode;
            m_dtRowMst["immd_yn"] = 1;

            // 등록자/수정자         
            m_dtRowMst["data_creator"] = GVar.LoginUser.UserCode;
            m_dtRowMst["data_creator_name"] = GVar.LoginUser.UserName;
            m_dtRowMst["data_updater"] = GVar.LoginUser.UserCode;
            m_dtRowMst["data_updater_name"] = GVar.LoginUser.UserName;
            m_dtRowMst.AcceptChanges();
        }
        //
        // RefreshSheet - 디테일 조회...
        //
        private bool RefreshSheet()
        {
            // 쿼리...
            StringBuilder sbQry = new StringBuilder();
            sbQry.Clear();
            sbQry.Append("select a.*, (a.sup_amt + a.vat) as total ");
            sbQry.AppendFormat(" from {0} a", DET_TABLE_NAME);
            sbQry.AppendFormat(" where a.midx = {0}", MasterIndex);
            sbQry.Append(" order by a.seq");
            string strSql = sbQry.ToString();

            // DataSet에 담기...
            if (m_dtTableDet != null)
            {
                m_dtTableDet.Dispose();
            }
            m_dtTableDet = GVar.Db.GetDataTable(strSql, true, false);
            if (m_dtTableDet == null)
            {
                return false;
            }

            //
            // 키 필드 지정...
            //
            GVar.Db.CreateTablePrimaryKey(m_dtTableDet, new string[] { "seq" });

            // 데이타 결합...
            dataGrid1.ItemsSource = m_dtTableDet;

            // 신규건은 종료..
            if (MasterIndex == -1)
            {
                return true;
            }

            // 마지막행 추가..
            AddNewRow();
            tableView1.MoveLastRow();

            // Focus 처리...
            dataGrid1.CurrentColumn = dataGrid1.Columns["pname"];

            return true;
        }
        //
        // RefreshMaster - 마스터 새로고치기 처리...
        //
        private bool RefreshMaster(bool _isInserted)
        {
            m_isRefreshMaster = true;
            try
            {
                // 공통 Refresh...
                if (_isInserted || MasterIndex > 0)
                {
                    txtMidx.Text = m_dtRowMst["midx"].ToString();
                    txtDataCreated.Text = String.Format("{0:yyyy-MM-dd HH:mm:ss}", m_dtRowMst["data_created"]);
                    txtDataCreatorName.Text = m_dtRowMst["data_creator_name"].ToString();
                    txtDataCreator.Text = String.Format("({0})", m_dtRowMst["data_creator"]);
                    RefreshMaster_DataUpdated();
                    // Insert때는 나머지 항목을 Refresh 안함.
                    if (_isInserted)
                    {
                        return true;
                    }
                }

                dtpWriteDate.DateTime = (DateTime)m_dtRowMst["writedate"];
                int intCcode = (int)m_dtRowMst["ccode"];
                // The customer is reloaded only when the slip's customer code is positive and
                // differs from the one already in the find box.
                if (intCcode > 0 && intCcode != fbCustomer.GetCodeToInt())
                {
                    RefreshCustomerInfo(intCcode);
                    fbCustomer.SetTextCode(m_dtRowCust["code"], m_dtRowCust["comp_alias"]);
                }

                if (m_bizMode == BizMode.SALE)
                {
                    // The stored numbers are shown zero-padded, e.g. taxsn 42 shows as "000042"
                    // and bookno1 7 as "007".
                    txtTaxSn.Text = m_dtRowMst["taxsn"].ToString().PadLeft(6, '0');
                    txtBookNo.Text = m_dtRowMst["bookno1"].ToString().PadLeft(3, '0');
                    txtIsueNo.Text = m_dtRowMst["bookno2"].ToString().PadLeft(3, '0');
                }
                // 세액구분 처리...
                if (m_dtRowMst["tax_type"].ToString() == "0")
                {
                    cmbVattype.SelectedIndex = 0;
                    dcp_tax.IsEnabled = false;
                }
                else if (m_dtRowMst["tax_type"].ToString() == "1")
                {
                    cmbVattype.SelectedIndex = 1;
                    dcp_tax.IsEnabled = true;
                }
                else if (m_dtRowMst["tax_type"].ToString() == "2")
                {
                    cmbVattype.SelectedIndex = 2;
                    dcp_tax.IsEnabled = false;
                }

                // 영수/청구 처리...
                if ((bool)m_dtRowMst["recved_yn"] == false)
                {
                    rdoBill_General.IsChecked = true;
                }
                else if ((bool)m_dtRowMst["recved_yn"] == true)
                {
                    rdoBill_Random.IsChecked = true;
                }
                else
                {
                    rdoBill_General.IsChecked = true;
                }

                // 결재구분 처리...	
                if (m_dtRowMst["card_yn"].ToString() == "0")
                {
                    chkCard.IsChecked = false;
                    chkCash.IsChecked = false;
                }
                else if (m_dtRowMst["card_yn"].ToString() == "1")
                {
                    chkCard.IsChecked = true;
                    chkCash.IsChecked = false;
                }
                else if (m_dtRowMst["card_yn"].ToString() == "2")
                {
                    chkCard.IsChecked = false;
                    chkCash.IsChecked = true;
                }
                if (m_bizMode == BizMode.BUY)
                {
                    // 전자세금 처리...
                    if (m_dtRowMst["etax_appv_no"].ToString() != "")
                        chkEtax.IsChecked = true;
                    else
                        chkEtax.IsChecked = false;
                }

                // 비고...
                txtRemarks.Text = m_dtRowMst["remarks"].ToString();

                // 발행된 전표면 READ_ONLY 처리
                if (m_dtRowMst["etax_appv_no"].ToString() != "" && m_bizMode == BizMode.SALE)
                {
                    m_isClosedData = true;
                    lblClosingCaption.Visibility = Visibility.Visible;
                    stackMaster.IsEnabled = false;
                    tableView1.AllowEditing = false;
                }

                return true;
            }
            catch (Exception ex)
            {
                GMod.ExceptionCommon(ex, true);
                return false;
            }
            finally
            {
                m_isRefreshMaster = false;
            }
        }
        //
        // 화면 입력 가능여부 처리...
        //
        private void SetInputEnabled(bool _isEnabled)
        {
            panelMaster.IsEnabled = _isEnabled;
            tableView1.AllowEditing = _isEnabled;
        }
        //
        // 해당 거래처의 공급정보를 로딩
        //
        private void RefreshCustomerInfo(int _customerCode)
        {
            // 초기화
            ClearCustomerInfo();
            if (_customerCode <= 0)
            {
                return;
            }

            // 쿼리
            StringBuilder sbQry = new StringBuilder();
            sbQry.Append("select c.code, c.comp_alias, c.charge_code, c.charge_code2, c.ceo_name, c.comp_sn, c.telno, c.hpno, c.faxno, c.tradestop_yn, c.vattype, c.limit_amt");
            // Purchase and sales read different customer columns under the same aliases price_no,
            // dcrate and cur_baln, so later code can use one name in both modes.
            if (m_bizMode == BizMode.BUY)
            {
                sbQry.Append(", c.buy_price_no AS price_no, c.buy_dcrate AS dcrate, c.cur_arrear AS cur_baln");
            }
            else
            {
                sbQry.Append(", c.sale_price_no AS price_no, c.sale_dcrate AS dcrate, c.cur_recvbl AS cur_baln");
            }
            sbQry.Append(", e1.name AS charge_name");
            sbQry.Append(" from customers c");
            sbQry.Append(" inner join employees e1 on c.charge_code = e1.code");
            sbQry.AppendFormat(" where c.code = {0}", _customerCode);
            string strSql = sbQry.ToString();

            // DataSet에 담기...
            DataTable dttable = GVar.Db.GetDataTable(strSql, true, false);
            if (dttable == null)
            {
                return;
            }
            m_dtRowCust = dttable.Rows[0];

            // 공급정보 처리...
            if (MasterIndex == -1)
            {
                cmbVattype.SelectedIndex = Convert.ToInt32(m_dtRowCust["vattype"]);

                // 과세형태가 일반과세면 RadioButton 부가세 포함처리활성화..
                if (cmbVattype.SelectedIndex == 1)
                {
                    dcp_tax.IsEnabled = true;
                }
                else
                {
                    dcp_tax.IsEnabled = false;
                }
            }
            EnabledCustomerInfo(true);
        }
        //
        // 거래처 정보 초기화...
        //
        private void ClearCustomerInfo()
        {
            EnabledCustomerInfo(false);
            m_dtRowCust = null;
            cmbVattype.SelectedIndex = -1;
        }
        //
        // 거래처 정보 disabled화...
        //
        private void EnabledCustomerInfo(bool _isEnabled)
        {
            cmbVattype.IsEnabled = _isEnabled;
        }
        //
        // DataUpdated 그룹 Refresh 처리 프로시저
        //
        private void RefreshMaster_DataUpdated()
        {
            txtDataUpdated.Text = String.Format("{0:yyyy-MM-dd HH:mm:ss}", m_dtRowMst["data_updated"]);
            txtDataUpdaterName.Text = m_dtRowMst["data_updater_name"].ToString();
            txtDataUpdater.Text = String.Format("({0})", m_dtRowMst["data_updater"]);
        }
        //
        // 마스터/디테일의 내용 초기화 처리...
        //
        private void ClearScreen()
        {
            if (MasterIndex != -1)
            {
                // 마지막 Row를 삭제처리...
                if (m_dtTableDet != null && m_dtTableDet.Rows.Count <= 1)
                {
                    m_dbMst.DeleteEmptyMaster(MasterIndex);
                }
                MasterIndex = -1;
            }

            // 공통부분 초기화
            txtMidx.Text = string.Empty;
            dtpWriteDate.ToDay();
            fbCustomer.ClearTextAndCode();
            ClearCustomerInfo();

            // 전표합계 초기화
            txtTotalSup_amt.Text = "0";
            txtTotalVat.Text = "0";
            txtTotal.Text = "0";

            // 비고...
            txtRemarks.Text = string.Empty;

            // 등록자 및 마지막수정자 처리
            txtDataCreated.Text = "0000-00-00 00:00:00";
            txtDataCreatorName.Text = "미지정";
            txtDataCreator.Text = "(0)";

            txtDataUpdated.Text = "0000-00-00 00:00:00";
            txtDataUpdaterName.Text = "미지정";
            txtDataUpdater.Text = "(0)";

            // 전표 마감된 건
            if (m_isClosedData)
            {
                m_isClosedData = false;
                lblClosingCaption.Visibility = Visibility.Collapsed;
                stackMaster.IsEnabled = true;
                tableView1.AllowEditing = true;
            }

            // DataSet 초기화...
            if (m_dtTableDet != null)
            {
                m_dtTableDet.Clear();
            }

			//
            // 일련번호 처리...
            //
            if (m_bizMode == BizMode.SALE)
            {
                SetStartSerial();
            }
        }
        //
        // 거래처 조회후 이벤트 처리...
        //
        private void fbCustomer_AfterFind(object sender, bool succ)
        {
            if (succ == false)
            {
                return;
            }

            // 기존전표 상태에서 거래처값 변경시...새로운 신규 창으로 변경처리...
            if (MasterIndex != -1)
            {
                int ncode = fbCustomer.GetCodeToInt();
                string sname = fbCustomer.Text;
                ControlsUtil.PerformClick(btnNew);
                fbCustomer.SetTextCode(ncode, sname);
            }

            // For a new slip the customer code goes into the in-memory master row, the customer's
            // VAT type is applied, and an empty detail table gets its first blank row with focus
            // on the product name.
            if (MasterIndex == -1)
            {
                // 거래처 Refresh...
                TableBase.ChangedAssign(m_dtRowMst, "ccode", fbCustomer.GetCodeToInt());
                RefreshCustomerInfo(fbCustomer.GetCodeToInt());

                // 상품 추가..
                if (m_dtTableDet.Rows.Count == 0)
                {
                    AddNewRow();
                    tableView1.MoveLastRow();

                    // Focus 처리...
                    dataGrid1.CurrentColumn = dataGrid1.Columns["pname"];
                }
            }
        }

        #endregion

        #region 마스터 테이블 처리 이벤트...

        //
        // 마스터 테이블 Insert 프로시저
        //

        private bool InsertMaster()
        {
            if (m_isReadOnlyAuth)
            {
                MsgBox.ShowInformation("읽기전용 권한이므로 입력을 할 수 없습니다.");
                return false;
            }
            if (m_isClosedData)
            {
                MsgBox.ShowInformation(Properties.Resources.MSG_DATA_CLOSED);
                return false;
            }

            // Row Buffer -> Master Row에 자료전송 처리...
            if (AssignMasterData() == false)
                return false;

            // 마스터 Insert 처리...
            if (m_dbMst.InsertRow(m_dtRowMst, false) == false)
            {
                return false;
            }
            // 마스터 정보 새로고침...
            MasterIndex = (int)m_dtRowMst["midx"];
            RefreshMaster(true);

            // 디테일 Row에 마스터 IDX 대입...
            m_dtTableDet.Rows[0]["midx"] = MasterIndex;
            return true;
        }
        //
        // 마스터 객체에 데이터셋에 전송처리..
        //
        private bool AssignMasterData()
        {
            //
            // Row Buffer -> Master Row에 자료전송 처리...
            //
            DateTime now = DateTime.Now;
            TableBase.ChangedAssign(m_dtRowMst, "ocode", cmbOfficeCategory.SelectedValue);
            if (m_bizMode == BizMode.SALE)
            {
                TableBase.ChangedAssign(m_dtRowMst, "taxsn", txtTaxSn.Text);
                TableBase.ChangedAssign(m_dtRowMst, "bookno1", txtBookNo.Text);
                TableBase.ChangedAssign(m_dtRowMst, "bookno2", txtIsueNo.Text);
            }
            TableBase.ChangedAssign(m_dtRowMst, "immd_yn", 1);

            // 세액구분 저장처리.((0)영세, (1)일반, (2)면세)
            if (cmbVattype.SelectedIndex == 0)
            {
                TableBase.ChangedAssign(m_dtRowMst, "tax_type", 0);
            }
            else if (cmbVattype.SelectedIndex == 1)
            {
                TableBase.ChangedAssign(m_dtRowMst, "tax_type", 1);
            }
            else if (cmbVattype.SelectedIndex == 2)
            {
                TableBase.ChangedAssign(m_dtRowMst, "tax_type", 2);
            }

            TableBase.ChangedAssign(m_dtRowMst, "ccode", fbCustomer.Code);
            TableBase.ChangedAssign(m_dtRowMst, "writedate", dtpWriteDate.DateTime);
            if (m_bizMode == BizMode.SALE)
            {
                TableBase.ChangedAssign(m_dtRowMst, "issue_dttime", now);
            }
            TableBase.ChangedAssign(m_dtRowMst, "blank", 0);
            TableBase.ChangedAssign(m_dtRowMst, "remarks", txtRemarks.Text);

            // 영수/청구 저장처리...
            if (rdoBill_General.IsChecked == true)
            {
                TableBase.ChangedAssign(m_dtRowMst, "recved_yn", 0);
            }
            else
            {
                TableBase.ChangedAssign(m_dtRowMst, "recved_yn", 1);
            }

            // 결재구분 저장처리...
            int _nCardCash = 0;
            if (chkCard.IsChecked == true)
            {
                _nCardCash = 1;
            }
            if (chkCash.IsChecked == true)
            {
                _nCardCash = 2;
            }

            TableBase.ChangedAssign(m_dtRowMst, "card_yn", _nCardCash);

            // 전자 저장처리...
            if (m_bizMode == BizMode.BUY)
            {
                if (chkEtax.IsChecked == true)
                {
                    TableBase.ChangedAssign(m_dtRowMst, "etax_appv_no", "0000000000");
                }
            }
            // Clearing the modified flag stops the remarks focus handler from saving the same text
            // again.
            txtRemarks.IsModified = false;
            return true;
        }
        //
        // UpdateMaster - 마스터 테이블 수정 처리...
        //
        private bool UpdateMaster(string _fieldName)
        {
            // 테이터 읽기전용인 경우 수정불가능...
            if (m_isReadOnlyAuth)
            {
                MsgBox.ShowInformation("읽기전용 권한이므로 입력을 할 수 없습니다.");
                return false;
            }
            if (m_isClosedData)
            {
                MsgBox.ShowInformation(Properties.Resources.MSG_DATA_CLOSED);
                return false;
            }

            // 변경 필드  일괄 Update...
            TableBase.ChangedAssign(m_dtRowMst, "data_updater", GVar.LoginUser.UserCode);
            TableBase.ChangedAssign(m_dtRowMst, "data_updater_name", GVar.LoginUser.UserName);
            if (_fieldName == "data_updated")
            {
                // 시간은 1초 단위로 판입됨...
                if (TableBase.ChangedAssign(m_dtRowMst, "data_updated", DateTime.Now) == false)
                {
                    return true;
                }
            }

            // Update 처리..
            if (m_dbMst.UpdateRow(m_dtRowMst, _fieldName) == false)
            {
                return false;
            }

            // 등록자 Refresh...
            RefreshMaster_DataUpdated();
            return true;
        }
        #endregion

        #region 마스터 테이블 이벤트 처리 : 공통...
        //
        // 전표일자 : 체인지 이벤트...
        //
        private void dtpWriteDate_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            // 최초 조회의 경우 발생함...
            if (m_isRefreshMaster == true)
            {
                return;
            }

            if (MasterIndex != -1)
            {
                //
                // 마스터 업데이트...
                //
                if (TableBase.ChangedAssign(m_dtRowMst, "writedate", dtpWriteDate.DateTime) == false)
                    return;

                UpdateMaster("writedate");
            }
        }
        //
        // TaxSn : Leave 체인지 이벤트...
        //
        private void txtTaxSn_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (MasterIndex != -1 && txtTaxSn.IsModified && m_isRefreshMaster == false)
            {
                // 마스터 업데이트...
                if (TableBase.ChangedAssign(m_dtRowMst, "taxsn", txtTaxSn.Text) == false)
                    return;
                
                UpdateMaster("taxsn");
				txtTaxSn.IsModified = false;
            }

            txtTaxSn.Text = txtTaxSn.Text.PadLeft(6, '0');
        }
        //
        // BookNo1 : Leave 체인지 이벤트...
        //
        private void txtBookNo_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (MasterIndex != -1 && txtBookNo.IsModified && m_isRefreshMaster == false)
            {
                // 마스터 업데이트...
                if (TableBase.ChangedAssign(m_dtRowMst, "bookno1", txtBookNo.Text) == false)
                    return;
                UpdateMaster("bookno1");
                txtBookNo.IsModified = false;
            }

            txtBookNo.Text = txtBookNo.Text.PadLeft(3, '0');
        }
        //
        // BookNo2 : Leave 체인지 이벤트...
        //
        private void txtIsueNo_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (MasterIndex != -1 && txtIsueNo.IsModified && m_isRefreshMaster == false)
            {
                // 마스터 업데이트...
                if (TableBase.ChangedAssign(m_dtRowMst, "bookno2", txtIsueNo.Text) == false)
                    return;
                UpdateMaster("bookno2");
                txtIsueNo.Text = m_dtRowMst["bookno2"].ToString().PadLeft(3, '0');
                txtIsueNo.IsModified = false;
            }

            txtIsueNo.Text = txtIsueNo.Text.PadLeft(3, '0');
        }
        //
        // 비고 : Leave 체인지 이벤트...
        //
        private void txtRemarks_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (MasterIndex != -1 && txtRemarks.IsModified && m_isRefreshMaster == false)
            {
                // 마스터 업데이트...
                if (TableBase.ChangedAssign(m_dtRowMst, "remarks", txtRemarks.Text) == false)
                    return;
                UpdateMaster("remarks");
                txtRemarks.IsModified = false;
            }
        }
        #endregion

        #region 주문품목 테이블 - 디테일 테이블 처리 체인지 이벤트...

        //
        // 디테일 테이블의 Row DELETE 프로시저
        //
        private int DeleteDetail(bool _isAllDelete)
        {
            // 권한 체크
            if (GVar.Auth.CheckAuth(this.GetType().Name, m_bizMode.ToString(),
                   AuthorityType.DEL, false, true) == false)
            {
                return 0;
            }

            // 마스터 검사...
            if (MasterIndex == -1)
            {
                return 0;
            }

            // 하나 이상의 Row가 남는지 여부 검사...
            if (m_dtTableDet.Rows.Count <= 1)
            {
                return 0;
            }
            if (m_isClosedData)
            {
                MsgBox.ShowInformation(Properties.Resources.MSG_DATA_CLOSED);
                return 0;
            }

            // 선택항목 없으면 현재 Focus에만 작업처리...
            bool isUnselectAction = false;
            if (_isAllDelete == false)
            {
                if (dataGrid1.SelectedItems.Count == 0)
                {
                    dataGrid1.SelectItem(tableView1.FocusedRowHandle);
                    isUnselectAction = true;
                }
            }
            else
            {
                dataGrid1.SelectAll();
                isUnselectAction = true;
            }

            // 마지막Row는 지우고 다시 생성하여 처리하는 것이 정석이겠지만 마땅한 방법을 못찾아서 삭제안되도록 해놓았음...
            int lastRowHandle = dataGrid1.GetRowHandleByListIndex(m_dtTableDet.Rows.Count - 1);
            DataRowView drv;
            int rowKey;
            if (dataGrid1.SelectedItems.Count == 1)
            {
                if (dataGrid1.GetSelectedRowHandles()[0] == lastRowHandle)
                {
                    MsgBox.ShowInformation(Properties.Resources.MSG_DEL_LAST_ROW);
                    if (isUnselectAction)
                    {
                        dataGrid1.UnselectAll();
                    }
                    return 0;
                }

                // 키값 -1(즉, min key값,신규 row값)이면 신규 Row값인 경우 그냥 데이터셋에서 지우고 종료처리..
                drv = dataGrid1.SelectedItems[0] as DataRowView;
                rowKey = (int)drv[m_dbDet.KeyField2];
                if (rowKey < 0)
                {
                    GVar.Db.DataRowDelete(m_dtTableDet, rowKey);	//기존에 저장된 데이터가 아니니 그냥 데이터셋에서 지우고 종료...
                    return 0;
                }
            }
            // Takes the blank row out of the selection so the confirmation count shows only real
            // lines, e.g. 3 saved lines plus the blank row under delete-all give 3.
            dataGrid1.UnselectItem(lastRowHandle);
            string msgtitle;
            string msg;
            if (_isAllDelete == false)
            {
                msgtitle = "선택삭제";
                msg = String.Format("{0}\n\n({1}건 선택됨)", Properties.Resources.MSG_DEL_YN,
                                       dataGrid1.SelectedItems.Count);
            }
            else
            {
                msgtitle = "전체삭제";
                msg = String.Format("{0}", Properties.Resources.MSG_DEL_ALL_YN);
            }
            if (MsgBox.ShowYesNo(msg, msgtitle) == MessageBoxResult.No)
            {
                if (isUnselectAction)
                {
                    dataGrid1.UnselectAll();
                }
                return 0;
            }

            // Row 지우기 처리...
            var keys = new string[dataGrid1.SelectedItems.Count];
            var i = 0;
            foreach (DataRowView it in dataGrid1.SelectedItems)
            {
                keys[i++] = it[m_dbDet.KeyField2].ToString();
            }

            // 지우기 처리...
            int deleteCount = 0;
            // Each line is deleted in the database and then in the table; on the first database
            // failure the loop stops and returns how many were deleted before it.
            for (var j = 0; j < keys.Length; j++)
            {
                // DB에서 지우기...
                if (m_dbDet.DeleteRow(MasterIndex.ToString(), keys[j]) == false)
                    return deleteCount;
                deleteCount++;

                // DataSet에서 지우기...
                GVar.Db.DataRowDelete(m_dtTableDet, keys[j]);
            }
            return deleteCount;
        }
        //
        // 데이터 추가 처리 함수 (마지막행)
        //
        private DataRow AddNewRow()
        {
            // Row 생성...
            DataRow dr = m_dbDet.GetNewRow(m_dtTableDet);
            dr["midx"] = MasterIndex;
            dr["dealdate"] = dtpWriteDate.DateTime;
            dr["data_creator"] = GVar.LoginUser.UserCode;
            dr["data_updater"] = GVar.LoginUser.UserCode;
            return dr;
        }
        #endregion

        #region 주문품목 그리드 이벤트 처리...
        //
        // 테이블 뷰 - Enter 키 처리...
        //
        private void tableView1_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (dataGrid1.View.ActiveEditor == null) return;

                string[] tabstopFileds = { "pname", "sname", "charge_name" };
                if (tabstopFileds.Contains(dataGrid1.CurrentColumn.FieldName) == true)
                {
                    var str = string.Empty;
                    string tempStr = string.Empty;

                    if (dataGrid1.GetFocusedValue() != null)
                        str = dataGrid1.GetFocusedValue().ToString();

                    if (dataGrid1.View.ActiveEditor != null && dataGrid1.View.ActiveEditor.EditValue != null)
                    {
                        tempStr = dataGrid1.View.ActiveEditor.EditValue.ToString();
                    }

                    // Setting the editor to 1 and back to empty marks the cell as edited even
                    // though it ends empty, so leaving it goes through the column's validate
                    // handler, where the find window opens.
                    if (str == string.Empty && tempStr == string.Empty)
                    {
                        dataGrid1.View.ActiveEditor.EditValue = 1;                  // 인터렉션 발생...
                        dataGrid1.View.ActiveEditor.EditValue = string.Empty;
                    }
                }
            }
        }
        //
        // Sname - 창고 검색값 설정...
        //
        private void GridColumn_Sname_Validate(object sender, GridCellValidationEventArgs e)
        {
            // 파라미터 설정...
            var pfind = new StoreHousesFindWindow.Params(e.Value == null ? String.Empty : e.Value.ToString());

            // 검색폼 인터페이스 생성...
            IFindBox findobj = new StoreHousesTable.DataFind();

            // 검색창 열기...
            DataRow drFinded = TableBase.ShowFindWindow(findobj, pfind, Window.GetWindow(this));
            if (drFinded != null)
            {
                // 속성값 Refresh
                int listindex = dataGrid1.GetListIndexByRowHandle(e.RowHandle);
                DataRow drCurrent = m_dtTableDet.Rows[listindex];
                drCurrent["scode"] = drFinded["code"];
                dataGrid1.View.ActiveEditor.EditValue = drFinded["name"];
            }
            else
            {
                // Cancel 처리...
                dataGrid1.View.HideEditor();
                if (dataGrid1.IsEnterKeyPressed)
                {
                    dataGrid1.StayCurrentCell(e);
                }
            }
        }
        //
        // 영업사원 검색값 설정...
        //
        private void GridColumn_ChargeName_Validate(object sender, GridCellValidationEventArgs e)
        {
            // 파라미터 설정...
            var pfind = new EmployeesFindWindow.Params(e.Value == null ? String.Empty : e.Value.ToString());

            // 검색폼 인터페이스 생성...
            IFindBox findobj = new EmployeesTable.DataFind();

            // 검색창 열기...
            DataRow drFinded = TableBase.ShowFindWindow(findobj, pfind, Window.GetWindow(this));
            if (drFinded != null)
            {
                // 속성값 Refresh...
                int listindex = dataGrid1.GetListIndexByRowHandle(e.RowHandle);
                DataRow drCurrent = m_dtTableDet.Rows[listindex];
                drCurrent["charge_code"] = drFinded["code"];
                dataGrid1.View.ActiveEditor.EditValue = drFinded["name"];
            }
            else
            {
                // Cancel 처리...
                dataGrid1.View.HideEditor();
                if (dataGrid1.IsEnterKeyPressed)
                {
                    dataGrid1.StayCurrentCell(e);
                }
            }
        }

        //
        // pname - 상품명 검색...
        //
        private void GridColumn_Pname_Validate(object sender, GridCellValidationEventArgs e)
        {
            int listindex = dataGrid1.GetListIndexByRowHandle(e.RowHandle);

            // 검색창 호출...
            var pfind = new ProductFindWindow.Params(e.Value == null ? String.Empty : e.Value.ToString());
            pfind.IsAllowProdAddNew = true;
            pfind.Ccode = fbCustomer.GetCodeToInt();
            pfind.BizMode = m_bizMode;
            pfind.Ocode = (int)m_dtRowMst["ocode"];
            pfind.Scode = GVar.LoginUser.StoreHouseCode;

            // 검색폼 인터페이스 생성...
            IFindBox findobj = new ProductTable.DataFind();

            // 검색창 열기...
            m_prodFindedTable = TableBase.ShowMuitiFindWindow(findobj, pfind, Window.GetWindow(this));
            if (m_prodFindedTable != null && m_prodFindedTable.Rows.Count > 0)
            {
                InputProduct(listindex, m_prodFindedTable.Rows[0], true);
            }
            else
            {
                // Cancel 처리...
                dataGrid1.View.HideEditor();
                if (dataGrid1.IsEnterKeyPressed)
                {
                    dataGrid1.StayCurrentCell(e);
                }
            }
        }
        //
        // 테이블 뷰 - 셀 변경 이벤트 처리...
        //
        private void tableView1_CellValueChanged(object sender, CellValueChangedEventArgs e)
        {
            if (e.OldValue == e.Value)
            {
                return;
            }
            if (m_isReadOnlyAuth)
            {
                MsgBox.ShowInformation("읽기전용 권한이므로 입력을 할 수 없습니다.");
                return;
            }
            if (m_isClosedData)
            {
                MsgBox.ShowInformation(Properties.Resources.MSG_DATA_CLOSED);
                return;
            }

            // Row 데이타 구하기
            var listindex = dataGrid1.GetListIndexByRowHandle(e.RowHandle);
            DataRow drCurrRow = m_dtTableDet.Rows[listindex];

            // 추가된 행이면 모두 Insert 처리..
            if (drCurrRow.RowState == DataRowState.Added)
            {
                // 상품명 선택 다중 추가 처리...
                if (e.Column.FieldName != "pname")
                {
                    drCurrRow[e.Column.FieldName] = e.OldValue;
                    return;
                }

                // 마스터 객체 확인...
                if (MasterIndex == -1 && InsertMaster() == false)
                {
                    return;
                }

                // Insert 처리..
                int count = 0;
                var drInsertRow = drCurrRow;
                // Each round saves one line, then prepares the next. E.g. three picks entered on
                // the only row: row 0 is saved and row 1 appended and filled with pick 2; row 1 is
                // saved and row 2 filled with pick 3; row 2 is saved, a fresh blank row is
                // appended and the loop stops. A failed line insert ends the loop at once.
                for (int i = 0; ; i++)
                {
                    // Row값 Insert 처리...
                    if (m_dbDet.InsertRow(drInsertRow, m_dtRowMst, true) == false)
                        break;
                    count++;

                    // 다음 Row 넣기 처리...	
                    if (listindex == (m_dtTableDet.Rows.Count - 1))
                    {
                        AddNewRow();
                    }
                    else
                    {
                        if (i < (m_prodFindedTable.Rows.Count - 1))
                        {
                            AddNewRow(listindex + 1);
                        }
                    }
                    if (i >= (m_prodFindedTable.Rows.Count - 1))
                        break;

                    // 화면출력된 MAX값으로 이동시킴
                    listindex = m_dtTableDet.Rows.Count - 1;
                    drInsertRow = m_dtTableDet.Rows[listindex];

                    // 다음 검색Row에 데이타 대입...
                    var nextRowHandle = dataGrid1.GetRowHandleByListIndex(listindex);
                    InputProduct(listindex, m_prodFindedTable.Rows[i + 1], false);
                }
            }
                // 변경된 건은 각각 UPDATE 처리
            else
            {
                // Records quantity and price as they were before this edit: the edited one comes
                // from e.OldValue and the other from the row.
                m_dOldQty = 0;
                m_dOldPrice = 0;

                if (e.Column.Name == "qty")
                {
                    m_dOldQty = double.Parse(e.OldValue.ToString());
                    m_dOldPrice = (double)drCurrRow["price"];
                }
                else if (e.Column.Name == "price")
                {
                    m_dOldQty = (double)drCurrRow["qty"];
                    m_dOldPrice = double.Parse(e.OldValue.ToString());
                }
                else
                {
                    m_dOldQty = (double)drCurrRow["qty"];
                    m_dOldPrice = (double)drCurrRow["price"];
                }

                // 현재 로우의 EditMode를 강제로 Off처리 시킴
                //  DataRowState.Unchanged 상태에서 Proposed 버전이 있으면 EndEdit 메서드를 실행해 로우를 정상적인 상태로 돌려 놓음
                if (drCurrRow.RowState == DataRowState.Unchanged)
                if (drCurrRow.HasVersion(System.Data.DataRowVersion.Proposed))
                    drCurrRow.EndEdit();

                // 데이타 개별 업데이트...
                if (UpdateDetail(drCurrRow, e.Column.FieldName, listindex) == false)
                {
                    // 실패시 변경 취소...
                    drCurrRow.RejectChanges();
                }
            }

            // Master Last Update 처리...
            if (m_isNewMaster == false)
            {
                UpdateMaster("data_updated");
            }
        }
        //
        // fd_UpdateDetail - 디테일 테이블 Update 함수...
        //
        private bool UpdateDetail(DataRow _dtRow, string _fieldName, int _listindex)
        {
            if (m_isReadOnlyAuth)
            {
                MsgBox.ShowInformation("읽기전용 권한이므로 입력을 할 수 없습니다.");
                return false;
            }
            if (m_isClosedData)
            {
                MsgBox.ShowInformation(Properties.Resources.MSG_DATA_CLOSED);
                return false;
            }

            // 최종수정자 대입...
            _dtRow["data_updater"] = GVar.LoginUser.UserCode;

            // 컬럼에 따른 분리처리..
            string fieldName = _fieldName;
            switch (fieldName)
            {
                case "qty":
                case "price":
                    CellValueChanged_QtyOrPrice(_dtRow, _fieldName);
                    break;
                case "sup_amt":
                case "vat":
                    CellValueChanged_Amount(_dtRow);
                    break;
                case "pnorm":
                        CellValueChanged_Norm(_dtRow, _listindex);
                        break;
				case "total":
					    CellValueChanged_Total(_dtRow);
					    break;
            }

            // Update 처리...
            if (m_dbDet.UpdateRow(_dtRow, m_dtRowMst) == false)
            {
                return false;
            }
            return true;
        }
        //
        // input_product - 상품 담기 처리...
        //
        private bool InputProduct(int _listindex, DataRow _prodFindedRow, bool _isActiveEditor)
        {
            double newSupamt = 0;
            double taxAmt = 0;
            double oldqty = 0;
            double oldprice = 0;
            DataRow drCurrRow = m_dtTableDet.Rows[_listindex];

            // 그리드 셀값 계산...
            oldqty = (double)drCurrRow["qty"];
            oldprice = (double)drCurrRow["price"];
            var isStored = (int)drCurrRow[m_dbDet.KeyField2] > 0;
            var qty = isStored ? (double)drCurrRow["qty"] : 1;

            // 최초 매입/매출 시점에 가격 처리...
            double price = 0;
            if (m_bizMode == BizMode.BUY)
            {
                price = (double)_prodFindedRow["buyprice"];
            }
            else
            {
                price = (double)_prodFindedRow["saleprice"];
            }

            // Inside an open editor the name goes through the editor so the grid commits it; for
            // rows filled in code it is written straight to the row.
            if (_isActiveEditor)
                dataGrid1.View.ActiveEditor.EditValue = _prodFindedRow["name"];
            else
                drCurrRow["pname"] = _prodFindedRow["name"];

            // 각종 필드 설정...
            drCurrRow["pnorm"] = _prodFindedRow["norm"];
            drCurrRow["unit"] = _prodFindedRow["unit"];

            if (isStored == false)
            {
                drCurrRow["qty"] = qty;
            }
            drCurrRow["price"] = price;

            // 부가세 처리...
            CalcVat(oldqty, oldprice, drCurrRow, out newSupamt, out taxAmt);
            drCurrRow["sup_amt"] = newSupamt;
            drCurrRow["vat"] = taxAmt;

            // 합계 처리...
            drCurrRow["total"] = newSupamt + taxAmt;

            // 합계 금액 컨트롤 처리...		
            Total_Sum();
            return true;
        }
        #endregion
        #region --> 계산식 처리...
        //
        //  각종 계산식 수식 처리...
        //
        #region Sheet 열 계산식 처리...
        //
        // Grid Col : qty, price Change - 공급가, 부가세, 합계 처리...
        //
        private bool CellValueChanged_QtyOrPrice(DataRow _dtRow, string _columnName)
        {
            double newSupamt = 0;
            double taxAmt = 0;

            // 공급가, 부가세, 합계 처리...
            CalcVat(m_dOldQty, m_dOldPrice, _dtRow, out newSupamt, out taxAmt);
            _dtRow["sup_amt"] = newSupamt;
            _dtRow["vat"] = taxAmt;
			
			// 합계 처리...
			_dtRow["total"] = newSupamt + taxAmt;

            // 합계 금액 컨트롤 처리...		
            Total_Sum();
            return true;
        }

        //
        // Grid Col : sup_amt, vat Change - 합계 계산...
        //
        private bool CellValueChanged_Amount(DataRow _dtRow)
        {
            double sup_amt = (double)_dtRow["sup_amt"];
            double vat = (double)_dtRow["vat"];

            // 합계 처리...
            _dtRow["total"] = sup_amt + vat;

            // 합계 금액 컨트롤 처리...		
            Total_Sum();
            return true;
        }

        //
        // Grid Col : Total Change - 공급가액, 부가세 역산...
        //
        private bool CellValueChanged_Total(DataRow _dtRow)
        {
            // 반올림 처리 필드...
            var intRoundingType = GVar.ConfigDB.OptTaxRoundType;

            // 세액구분 저장...
            double sup_amt = 0;
            double vat = 0;

            var intVatType = 1;

            // 세액구분 처리.((0)영세, (1)일반, (2)면세)
            if (cmbVattype.SelectedIndex == 0)
            {
                intVatType = 0;
            }
            else if (cmbVattype.SelectedIndex == 1)
            {
                intVatType = 1;
            }
            else if (cmbVattype.SelectedIndex == 2)
            {
                intVatType = 0;
            }

            // 스프레드에 들어오는 수식값이므로 값의 변경처리가 필요없다...
            double value = (double)_dtRow["total"];

            // 공급가액, 부가세 처리...
            if (intVatType == 0)            // 0 : 영세율(영세)...
            {
                sup_amt = value;
                vat = 0;
            }
            else// 1 : 과세(일반)...
            {
                // Rounding the quotient to five places first makes values within 0.000005 of a
                // whole number count as that number. E.g. total 10,005 gives 909.545…: mode 0 VAT
                // 910, mode 1 VAT 910, mode 2 VAT 909, the rest being supply amount; any other
                // mode leaves VAT 0.
                if (intRoundingType == 0) // 절상...
                {
                    vat = System.Math.Ceiling(System.Math.Round(value / 11, 5));
                }
                else if (intRoundingType == 1) // 반올림...
                {
                    vat = System.Math.Round(System.Math.Round(value / 11, 5), System.MidpointRounding.AwayFromZero);
                }
                else if (intRoundingType == 2) // 절사...
                {
                    vat = System.Math.Truncate(System.Math.Round(value / 11, 5));
                }
                sup_amt = value - vat;
            }

            // 결과 대입...
            _dtRow["sup_amt"] = sup_amt;
            _dtRow["vat"] = vat;
            _dtRow.AcceptChanges();

            // 합계 금액 컨트롤 처리...		
            Total_Sum();

            return true;
        }

        //
        // 규격 Column Change - 자동 품목 바인딩...
        //
        private bool CellValueChanged_Norm(DataRow _dtRow, int _listindex)
        {
            if (string.IsNullOrWhiteSpace(_dtRow["pnorm"].ToString()))
            {
                return true;
            }
            int intPcode = ProductTable.GetPCodeByName(_dtRow["pname"].ToString(), _dtRow["pnorm"].ToString(), GVar.Db);
            if (intPcode == 1 || intPcode == (int)_dtRow["pcode"])
            {
                return true;
            }
            // The find window is built only to obtain its product query text, then closed; the
            // query is narrowed to the one product code found.
            var wnd = new ProductFindWindow(new ProductFindWindow.Params(String.Empty)
                                     {Ccode = fbCustomer.GetCodeToInt(), BizMode = m_bizMode,
                                         Ocode = (int) m_dtRowMst["ocode"], Scode = GVar.LoginUser.StoreHouseCode});
            string sql = wnd.GetSqlSelect();
            wnd.Close();

            // 조건절 추가...
            sql = sql + String.Format(" WHERE a.code = '{0}'", intPcode);

            // 바인딩...
            m_prodFindedRow = GVar.Db.GetDataRow(sql);
            // A found product replaces the line's name, spec, unit, price and amounts through
            // InputProduct; no match leaves the row unchanged.
            if (m_prodFindedRow != null)
            {
                InputProduct(_listindex, m_prodFindedRow, false);
            }
            else
            {
                return true;
            }
            return true;
        }
        #endregion

        //
        // Total_Sum - 합계 계산 수식...
        //
        private void Total_Sum()
        {
            double _amt = 0;
            double _vat = 0;

            foreach (DataRow iterator in m_dtTableDet.Rows)
            {
                _amt += (double)iterator["sup_amt"];
                _vat += (double)iterator["vat"];
            }
            txtTotalSup_amt.Text = _amt.ToString();
            txtTotalVat.Text = _vat.ToString();
            txtTotal.Text = (_amt + _vat).ToString();
        }
        #endregion

        #region 일련번호 처리...
        //
        // SetStartSerial - 초기 접속시 시작 번호 로딩...
        //
        private void SetStartSerial()
        {
            string sWhere = " ocode = " + cmbOfficeCategory.SelectedValue;
            sWhere += " and writedate like '" + string.Format("{0:yyyy}", dtpWriteDate.DateTime) + "%'";

            txtTaxSn.Text = m_dbObject.GetNextCode(sWhere, "taxsn", 6).ToString();

            // 
            string s = m_dbObject.GetMaxCode(sWhere, "bookno1", 3).ToString();
            if (int.Parse(s) == 0)
            {
                txtBookNo.Text = "001";
            }
            else
            {
                txtBookNo.Text = s;
            }
            sWhere = sWhere + " and bookno1 = " + int.Parse(txtBookNo.Text);

            s = m_dbObject.GetNextCode(sWhere, "bookno2", 3).ToString();
            // A next issue number longer than three characters, as 999 + 1 = 1000 would be, moves
            // on to the next book and restarts the issue at "001".
            if (s.Length > 3)
            {
                txtBookNo.Text = (int.Parse(txtBookNo.Text) + 1).ToString().PadLeft(3, '0');
                s = "001";
            }

            txtIsueNo.Text = s;
        }
        #endregion

        #region 전표구분, 결재구분, 과세 체크...
        //
        // 영수 체인지 이벤트...
        //
        private void rdoBill_General_Click(object sender, RoutedEventArgs e)
        {
            if (MasterIndex != -1 && m_isRefreshMaster == false)
            {
                int value = 0;
                if (rdoBill_General.IsChecked == true)
                {
                    value = 0;
                }
                else
                {
                    value = 1;
                }
                // 마스터 업데이트...
                if (TableBase.ChangedAssign(m_dtRowMst, "recved_yn", value) == false)
                    return;
                UpdateMaster("recved_yn");
            }
        }
        //
        // 청구 체인지 이벤트...
        //
        private void rdoBill_Random_Click(object sender, RoutedEventArgs e)
        {
            if (MasterIndex != -1 && m_isRefreshMaster == false)
            {
                int value = 0;
                if (rdoBill_General.IsChecked == true)
                {
                    value = 0;
                }
                else
                {
                    value = 1;
                }
                // 마스터 업데이트...
                if (TableBase.ChangedAssign(m_dtRowMst, "recved_yn", value) == false)
                    return;
                UpdateMaster("recved_yn");
            }
        }
        //
        // 카드 체인지 이벤트...
        //
        private void chkCard_Click(object sender, RoutedEventArgs e)
        {
            int value;

            //결재구분 체크...
            if (chkCard.IsChecked == true)
            {
                chkCash.IsChecked = false;
            }

            if (MasterIndex != -1 && m_isRefreshMaster == false)
            {
                value = 0;

                if (chkCard.IsChecked == true)
                {
                    value = 1;
                }
                else
                {
                    value = 0;
                }

                // 마스터 업데이트...
                if (TableBase.ChangedAssign(m_dtRowMst, "card_yn", value) == false)
                    return;
                UpdateMaster("card_yn");
            }
        }
        //
        // 현금 체인지 이벤트...
        //
        private void chkCash_Click(object sender, RoutedEventArgs e)
        {
            int value;

            //결재구분 체크...
            if (chkCash.IsChecked == true)
            {
                chkCard.IsChecked = false;
            }

            if (MasterIndex != -1 && m_isRefreshMaster == false)
            {
                value = 0;

                if (chkCash.IsChecked == true)
                {
                    value = 2;
                }
                else
                {
                    value = 0;
                }

                // 마스터 업데이트...
                if (TableBase.ChangedAssign(m_dtRowMst, "card_yn", value) == false)
                    return;
                UpdateMaster("card_yn");
            }
        }

        //
        // 전자세금계산 체크...
        //
        private void chkEtax_Click(object sender, RoutedEventArgs e)
        {
            if (MasterIndex != -1 && m_isRefreshMaster == false)
            {
                string etaxYn = "";
                if (chkEtax.IsChecked == true)
                {
                    etaxYn = "0000000000";
                }
                else
                {
                    etaxYn = "";
                }

                // 마스터 업데이트...
                if (TableBase.ChangedAssign(m_dtRowMst, "etax_appv_no", etaxYn) == false)
                    return;
                UpdateMaster("etax_appv_no");
            }
        }
        #endregion
        /// <summary>
        /// The base amount is quantity × price, with supply amount used in place of a zero price.
        /// Combo index 0 or 2 means no VAT, index 1 means VAT included when rdoVat_Tax is checked
        /// and excluded otherwise, and no selection falls back to included; a rounding mode outside
        /// 0–2 leaves VAT 0.
        /// </summary>
        private void CalcVat(double _dOldQty, double _dOldPrice, DataRow _nRow, out double _dAmount, out double _dVat)
        {
            // 반올림 처리 필드...
            var intRoundingType = GVar.ConfigDB.OptTaxRoundType;

            // 세액구분 저장...
            double dQty = 0;
            double dPrice = 0;
            double dSupAmt = 0;
            double dVat = 0;

            var intVatType = 1;
            dQty = (double)_nRow["qty"];      // 수량...
            dPrice = (double)_nRow["price"];  // 단가...
            if (dPrice == 0)
            {
                dPrice = (double)_nRow["sup_amt"]; // 기본 단가 (매입 or 매출...)
            }
            dSupAmt = (double)_nRow["sup_amt"];

            // 세액구분 처리.((0)영세, (1)일반, (2)면세)
            if (cmbVattype.SelectedIndex == 0)
            {
                intVatType = 2;             // 영세는 부가세 없음...
            }
            else if (cmbVattype.SelectedIndex == 1)
            {
                if (rdoVat_Tax.IsChecked == true)
                {
                    intVatType = 1;         // 과세(포함)...
                }
                else
                {
                    intVatType = 0;         // 과세(별도)...
                }
            }
            else if (cmbVattype.SelectedIndex == 2)
            {
                intVatType = 2;             // 면세는 부가세 없음...
            }

            // For tax-separate lines VAT is 10% of qty × price. E.g. 2 × 1,234 = 2,468 gives VAT
            // 246.8, which becomes 247 in mode 0 and mode 1 and 246 in mode 2. Mode 1 rounds exact
            // halves away from zero.
            double dTotalSupAmt = dQty * dPrice;
            if (intVatType == 0)            // 0 : 과세(일반 or 별도)...
            {
                dSupAmt = dTotalSupAmt;
                if (intRoundingType == 0)   // 절상...
                {
                    dVat = System.Math.Ceiling(dSupAmt * 0.1);
                }
                else if (intRoundingType == 1) // 반올림...
                {
                    dVat = System.Math.Round(dSupAmt * 0.1, System.MidpointRounding.AwayFromZero);
                }
                else if (intRoundingType == 2) // 절사...
                {
                    dVat = System.Math.Truncate(dSupAmt * 0.1);
                }
            }
            else if (intVatType == 1)       // 1 : 과세(일반 or 포함)...
            {
                // 원단위 처리는 완료후 최종적으로 양식되는 곳에 이루어진다...
                if (intRoundingType == 0)   // 절상...
                {
					dSupAmt = System.Math.Truncate(System.Math.Round(dTotalSupAmt / 1.1, 5));
                }
                else if (intRoundingType == 1) // 반올림...
                {
					dSupAmt = System.Math.Round(System.Math.Round(dTotalSupAmt / 1.1, 5), System.MidpointRounding.AwayFromZero);
                }
                else if (intRoundingType == 2) // 절사...
                {
					dSupAmt = System.Math.Ceiling(System.Math.Round(dTotalSupAmt / 1.1, 5));
                }
                dVat = dTotalSupAmt - dSupAmt;
            }
            else // 2 : 면세...
            {
                dSupAmt = dTotalSupAmt;
                dVat = 0;
            }

            // 결과 대입...
            _dAmount = dSupAmt;
            _dVat = dVat;
        }

        #region 새로 추가된 행 생성...
        //
        // 데이터 추가 처리 함수
        //
        private DataRow AddNewRow(int _insertPos = -1)
        {
            // Row 생성...
            DataRow dr = m_dbDet.GetNewRow(m_dtTableDet, _insertPos);
            dr["midx"] = MasterIndex;

            dr["unit"] = DBNull.Value;
            dr["qty"] = 0;
            dr["price"] = 0;
            dr["sup_amt"] = 0;
            dr["vat"] = 0;
            dr["total"] = 0;

            dr["data_creator"] = GVar.LoginUser.UserCode;
            dr["data_updater"] = GVar.LoginUser.UserCode;
            
            // 거래일자는 전표일자와 같은 날로 초기 입력...처리..
            if (m_dtTableDet.Rows.Count <= 1)
            {
                dr["dealdate"] = dtpWriteDate.DateTime;
            }
            else
            {
                DataRow drSource;
                var rowindex = m_dtTableDet.Rows.IndexOf(dr);
                if (rowindex == (m_dtTableDet.Rows.Count - 1))
                {
                    drSource = m_dtTableDet.Rows[m_dtTableDet.Rows.Count - 2];
                }
                else
                {
                    drSource = m_dtTableDet.Rows[rowindex + 1];
                }
                dr["dealdate"] = drSource["dealdate"];
            }
            return dr;
        }
        #endregion
        //
        // cmbVattype_SelectionChanged  과세 유형 선택 처리...
        //
        private void cmbVattype_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // 변하지 않음...
            if (e.RemovedItems.Count == 0 || e.AddedItems.Count == 0)
            {
                return;
            }

            if (fbCustomer.Code == string.Empty)
            {
                return;
            }

            // 첫번째 상품항목이 없으면 로드하기 전...
            if (m_dtTableDet.Rows.Count <= 1)
            {
                // 최초 매출입시 부가세 선택 가능처리...
                if (cmbVattype.SelectedIndex == 1)
                {
                    dcp_tax.IsEnabled = true;
                }
                else
                {
                    dcp_tax.IsEnabled = false;
                }
                return;
            }

            string msg = string.Format("정말 부가세 구분을 [{0}]로 변경하시겠습니까?\n\n" +
                                         "입력된 자료들의 공급가, 부가세가 다시 계산됩니다.",
                                         ((ComboBoxItem)e.AddedItems[0]).Content);
            // On No the old item is put back with this handler detached, so the restore does not
            // raise the same question again.
            if (MsgBox.ShowYesNo(msg, "세액구분 변경") == MessageBoxResult.No)
            {
                // 이벤트 취소...
                cmbVattype.SelectionChanged -= cmbVattype_SelectionChanged;
                cmbVattype.SelectedItem = e.RemovedItems[0];
                cmbVattype.SelectionChanged += cmbVattype_SelectionChanged;
                return;
            }

            // 부가세 포함/별도 선택 가능처리...
            if (cmbVattype.SelectedIndex == 1)
            {
                dcp_tax.IsEnabled = true;
            }
            else
            {
                dcp_tax.IsEnabled = false;
            }

            // 상품 정보 아직 입력안한 경우...
            if (m_dtTableDet.Rows.Count <= 1)
            {
                return;
            }
            if (m_isClosedData)
            {
                MsgBox.ShowInformation(Properties.Resources.MSG_DATA_CLOSED);
                return;
            }

            // 권한 체크
            if (GVar.Auth.CheckAuth(this.GetType().Name, m_bizMode.ToString(),
                                       AuthorityType.INPUT, false, true) == false)
            {
                return;
            }

            // 세액구분 마스터 저장...
            if (MasterIndex != -1 && m_isRefreshMaster == false)
            {
                int value = 0;  // 0 : 영세율...
                if (cmbVattype.SelectedIndex == 0)
                {
                    value = 0;
                }
                else if (cmbVattype.SelectedIndex == 1)
                {
                    value = 1;
                }
                else if (cmbVattype.SelectedIndex == 2)
                {
                    value = 2;
                }
                if (TableBase.ChangedAssign(m_dtRowMst, "tax_type", value) == true)
                {
                    UpdateMaster("tax_type");
                }
            }

            // 기존 상품이 있는 경우 모두 다시 계산을 해줌...
            this.Cursor = Cursors.Wait;
            DataUpdate();
            this.Cursor = Cursors.Arrow;

            // 그리드에 Focus 처리...
            dataGrid1.View.Focus();
        }

        /// <summary>
        /// The last table row is the blank entry row and is skipped, so the progress total is the
        /// row count minus one.
        /// </summary>
        private void DataUpdate()
        {
            double dSum = m_dtTableDet.Rows.Count - 1;//새로운 행은 제외하고 계산해야 되니까 -1을...
            var pgBar = new ProgressDialog();
            pgBar.Show(this.Owner, "부가세 재계산중...", dSum);
            for (var i = 0; i < m_dtTableDet.Rows.Count - 1; i++)//새로운 행은 제외하고 계산해야 되니까 -1을...
            {
                DataRow tgRow = m_dtTableDet.Rows[i];

                // 단가 컬럼으로 강제 업데이트...
                if (UpdateDetail(tgRow, "price", i) == false)
                {
                    tgRow.RejectChanges();
                }
                pgBar.Increase();
            }
            pgBar.Close();

            // 업데이트..
            if (m_isNewMaster == false)
            {
                UpdateMaster("data_updated");
            }
        }

        //
        // tableView1_ShowingEditor 부가세 강제 캔슬 처리...
        //
        private void tableView1_ShowingEditor(object sender, ShowingEditorEventArgs e)
        {
            if (e.Column == vat)
            {
                bool isCancel = false;
                if (cmbVattype.SelectedIndex == 3 || cmbVattype.SelectedIndex == 0)
                {
                    isCancel = true;
                }

                if (isCancel == true)
                {
                    e.Cancel = true;
                    FloatMsg.Show("[면세]와 [영세]는 부가세 입력불가!");
                }
            }
        }
        //
        // dataGrid1_CurrentColumnChanged - 그리드 컬럼 체인지 이벤트 처리 - 탭스탑이 아닌 컬럼은 건너뜀...
        //
        private void dataGrid1_CurrentColumnChanged(object sender, CurrentColumnChangedEventArgs e)
        {
            if (!this.IsInitialized)
                return;
            if (Keyboard.IsKeyDown(Key.Return) == false && dataGrid1.IsEnterKeyPressed == false)
            {
                return;
            }

            // 탭 스탑이 아닌 경우에만 다음 셀로 이동...
            if (IsTabStopColumn(e.NewColumn.FieldName) == false)
            {
                tableView1.MoveNextCell();
            }
        }

        /// <summary>
        /// A column counts as a tab stop unless it is missing from the grid, has AllowEditing
        /// explicitly False, or is the VAT column while the combo index is 0 or 3.
        /// </summary>
        private bool IsTabStopColumn(string _fieldName)
        {
            bool result = true;
            if (dataGrid1.Columns[_fieldName] == null)
            {
                return false;
            }

            // ReadOnly 컬럼이면 설정 x
            if ((DevExpress.Utils.DefaultBoolean)dataGrid1.Columns[_fieldName].GetValue(DevExpress.Xpf.Grid.ColumnBase.AllowEditingProperty) ==
                DevExpress.Utils.DefaultBoolean.False)
                result = false;

            // 부가세 입력불가 세액구분 처리...
            if (_fieldName == "vat")
            {
                if (cmbVattype.SelectedIndex == 3 || cmbVattype.SelectedIndex == 0)
                {
                    result = false;
                }
            }
            return result;
        }


        /// <summary>
        /// Both VAT buttons lead to the same recalculation path.
        /// </summary>
        private void rdoVat_Tax_Click(object sender, RoutedEventArgs e)
        {
            VatChange();
        }

        private void rdoVat_Free_Click(object sender, RoutedEventArgs e)
        {
            VatChange();
        }

        /// <summary>
        /// Needs a customer and at least one saved line, then asks before recalculating; a closed
        /// slip or missing INPUT permission stops it after the question. The included/excluded
        /// choice itself is not stored on the master here, only used by CalcVat.
        /// </summary>
        private void VatChange()
        {
            string VatStr;
            if (rdoVat_Tax.IsChecked == true)
            {
                VatStr = "포함";
            }
            else
            {
                VatStr = "별도";
            }

            if (fbCustomer.Code == string.Empty)
            {
                return;
            }

            // 첫번째 상품항목이 없으면 로드하기 전...
            if (m_dtTableDet.Rows.Count <= 1)
            {
                return;
            }

            string msg = string.Format("입력된 자료들의 부가세를 [{0}]로 일괄 변경하시겠습니까?", VatStr);
            if (MsgBox.ShowYesNo(msg, "과세구분 변경") == MessageBoxResult.No)
            {
                return;
            }

            // 상품 정보 아직 입력안한 경우...
            if (m_dtTableDet.Rows.Count <= 1)
            {
                return;
            }
            if (m_isClosedData)
            {
                MsgBox.ShowInformation(Properties.Resources.MSG_DATA_CLOSED);
                return;
            }

            // 권한 체크
            if (GVar.Auth.CheckAuth(this.GetType().Name, m_bizMode.ToString(),
                                       AuthorityType.INPUT, false, true) == false)
            {
                return;
            }

            // 기존 상품이 있는 경우 모두 다시 계산을 해줌...
            this.Cursor = Cursors.Wait;
            DataUpdate();
            this.Cursor = Cursors.Arrow;

            // 그리드에 Focus 처리...
            dataGrid1.View.Focus();
        }
    }
}
