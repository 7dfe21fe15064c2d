/*
 * Shows one customer's sale or purchase slip lines in a grid grouped by slip (midx), for a month
 * or a single day, with a four-row summary grid below it holding slip, day, month and year totals
 * plus the received or paid amount. The constructor uses BizMode to choose the master, detail and
 * payment table names, and those names are put into every query. After Loaded and ContentRendered,
 * changes to the customer, the date or the slip search all go through DoRefreshSheet.
 * DoRefreshSheet reloads m_dtTableMain in RefreshSheet and then calls RefreshSumGridAll.
 * RefreshSumGridAll keeps the last customer, slip, day, month and year in the m_oldSum fields, so
 * it queries again only the summary rows whose key changed. Other tabs set NeedRefreshState, which
 * is read when this tab is activated, and deleting rows sets the same flag on an open SaleSaveUC
 * tab.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Docking.Base;
using MjLib;
using MjWpfForms;
using System.ComponentModel;
using J3Main.Modules;
using J3Main.DbObject;
using J3Main.Properties;
using J3Main.UserControls;
using MjWpfControls;
using DevExpress.Xpf.Editors;

namespace J3Main
{
    [DesignTimeVisible(false)]
    public partial class SaleManageUC : MdiChildCommon
    {
        /// <summary>
        /// 거래구분에 따라 필요한 정보들을 보유한다.
        /// </summary>
        private readonly string MST_TABLE_NAME;

        /// <summary>
        /// Detail table joined to the master on midx in RefreshSheet and RefreshSumGridRow.
        /// </summary>
        private readonly string DET_TABLE_NAME;

        /// <summary>
        /// Payment table whose total column is summed into sum_recv for each summary row.
        /// </summary>
        private readonly string PAY_TABLE_NAME;

        /// <summary>
        /// Master-table helper; in the shown code it is used only after deletions, to drop a master
        /// left without details or to update its modification time.
        /// </summary>
        private J3Main.DbObject.SaleMstTable m_dbMst;

        /// <summary>
        /// Detail-table helper whose KeyField and KeyField2 become the primary key of m_dtTableMain
        /// and identify rows to validate, delete and log in DeleteDetails.
        /// </summary>
        private SaleDetTable m_dbDet;

        /// <summary>
        /// DB의 거래전표 관리 테이블
        /// </summary>

        private DataTable m_dtTableMain = null;
        /// <summary>
        /// DB의 거래처별 합계
        /// </summary>
        private DataTable m_dtTableSum = null;
        /// <summary>
        /// DB의 거래처 정보
        /// </summary>
        private DataRow m_dtRowCust = null;

        /// <summary>
        /// Per-screen settings keyed by type name and mode, read for the date kind, the summary
        /// hiding index, the product filter text and the all-customer summary option.
        /// </summary>
        private IConfigManager m_cfgForm = null;
        /// <summary>
        /// Grid layout settings obtained from the form config's ID and given to both grids in
        /// SetMjStyle.
        /// </summary>
        private IConfigManager m_cfgGrid = null;
        /// <summary>
        /// Replaced in the constructor; every query, caption and table name depends on it.
        /// </summary>
        private BizMode m_bizMode = BizMode.SALE;

        /// <summary>
        /// 다음업체, 건별 거래조회 때 자동계산을 체크하여 불필요한 다시쿼리를 방지한다.
        /// </summary>
        private int m_oldSumCCode = 0;
        /// <summary>
        /// Slip row cache: 0 means row 0 is empty, any other value is the midx whose totals row 0
        /// currently shows.
        /// </summary>
        private int m_oldSumMidx = 0;
        /// <summary>
        /// Day row cache: MinValue means row 1 is empty.
        /// </summary>
        private DateTime m_oldSumDate = DateTime.MinValue;
        /// <summary>
        /// Month row cache; only its Year and Month are compared, and MinValue means row 2 is
        /// empty.
        /// </summary>
        private DateTime m_oldSumMonth = DateTime.MinValue;
        /// <summary>
        /// Year row cache; 0 means row 3 is empty.
        /// </summary>
        private int m_oldSumYear = 0;

        /// <summary>
        /// 최초실행시 1회만 TRUE
        /// </summary>
        private bool m_isFirstActivate = true;

        /// <summary>
        /// 최초조회시 1회만 TRUE
        /// </summary>
        private bool m_isFirstQuery = true;

        /// <summary>
        /// Stays null until Window_Loaded puts in a default Params, so InitControls and
        /// RefreshSheet can read DealYearMonth without a null check.
        /// </summary>
        private Params m_initParm; // 생성자 인수 보관

        /// <summary>
        /// 전표입력에서 변경이력 발생시 1 이상으로 설정되며 전표관리의 Activate에 의해 자동갱신됨.
        /// </summary>
        /// <remarks>한번 갱신되면 0으로 초기화됨</remarks>
        public int NeedRefreshState { get; set; }

        #region 생성자, 화면 Initialize 관련 메소드들

        /// <summary>
        /// 초기전표일자를 오늘로 하고 조회되는 거래처코드와 명은 지정하지 않는다.
        /// </summary>
        /// <param name="_bizMode"></param>
        public SaleManageUC(BizMode _bizMode) : this(_bizMode, -1)
        {
        }

        /// <summary>
        /// 거래구분에 따른 초기화를 수행한다.
        /// </summary>
        /// <param name="_bizMode"></param>
        /// <param name="_masterIndex">조회할 전표번호가 있다면, 아니면 -1 (이 생성자 미사용)</param>
        public SaleManageUC(BizMode _bizMode, int _masterIndex)
            : base()
        {
            // Builds the XAML controls before the title, name and table fields are set.
            InitializeComponent();

            // Set first, because the table names, the db helpers and the config key below all
            // depend on the mode.
            m_bizMode = _bizMode;

            // Only BUY selects the purchase tables; every other mode value falls through to the
            // sale tables, and InitControls later rejects modes other than BUY and SALE.
            if (m_bizMode == BizMode.BUY)
            {
                Title = "매입전표 관리";
                // The control Name is the mode string, for example "BUY", so sale and purchase
                // instances can be told apart.
                this.Name = BizMode.BUY.ToString();
                MST_TABLE_NAME = "buy_m";
                DET_TABLE_NAME = "buy_d";
                PAY_TABLE_NAME = "payment";
            }
            else
            {
                Title = "매출전표 관리";
                this.Name = BizMode.SALE.ToString();
                MST_TABLE_NAME = "sale_m";
                DET_TABLE_NAME = "sale_d";
                PAY_TABLE_NAME = "receive";
            }

            // Both db helpers get the same mode, so they work on the same table pair as the
            // queries built here.
            m_dbMst = new SaleMstTable(GVar.Db, m_bizMode);
            m_dbDet = new SaleDetTable(GVar.Db, m_bizMode);

            // The key joins the type name and the mode, for example "SaleManageUC_BUY", so the
            // sale and purchase screens keep separate saved settings.
            m_cfgForm = GMod.GetUserConfig(this.GetType().Name + "_" + _bizMode, BizConfigLocation.UserConfig);
            // Grid settings are tied to the form config's ID, so each mode also keeps its own grid
            // layout.
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());

            // Both first-time flags start true; Window_MdiTabActivated and RefreshSheet each clear
            // theirs on first use.
            m_isFirstActivate = true;
            m_isFirstQuery = true;
            // 0 means no other tab has asked this screen to reload.
            NeedRefreshState = 0;
        }

        /// <summary>
        /// Chains through the one-argument constructor, so all mode setup runs before the
        /// parameters are stored.
        /// </summary>
        public SaleManageUC(BizMode _bizMode, Params _pa) : this(_bizMode)
        {
            // Read later by InitControls and by the first RefreshSheet to preset the date and the
            // customer.
            m_initParm = _pa;
        }

        /// <summary>
        /// 윈도우 최초화면 표시 루틴 (Load 이벤트 핸들러)
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // A missing Params becomes an empty one: DealYearMonth empty and CustomerCode 0.
            if (m_initParm == null)
            {
                m_initParm = new Params();
            }

            // Common loading with the form config; if it fails, the tab closes before any control
            // is initialised.
            if (!LoadedCommon(m_cfgForm))
            {
                this.Close();
                return;
            }

            // In the shown code InitControls returns false only for a mode other than BUY or SALE.
            if (!InitControls())
            {
                this.Close();
                return;
            }
        }

        /// <summary>
        /// 각종 컨트롤들을 초기화하거나, 이벤트 핸들러를 추가(거래구분에 따른 코드도 작성)
        /// </summary>
        private bool InitControls()
        {
            // The BUY case sets its purchase captions and then jumps into the SALE case with goto,
            // so both modes share the rest of the setup.
            switch (m_bizMode)
            {
                case BizMode.BUY:
                    // 매입전표 관리 윈도우 패널 배경 처리 (매입모드)
                    ControlsUtil.SetDocumentPanelBackground(backPanel, BizMode.BUY, true);
                    // In purchase mode the balance label and the pay caption change, and the deal
                    // statement button is hidden.
                    lblBalanceCaption.Content = "미불금";
                    txtPayCaption.Text = "출금";
                    btnPrintDeal.Visibility = System.Windows.Visibility.Collapsed;
                    goto case BizMode.SALE;
                case BizMode.SALE:
                    {
                        // 집계숨김 설정
                        int x;
                        // With view authority, the saved hiding index is restored; without it,
                        // index 1 (all summary rows hidden) is forced and the combo is disabled.
                        // In RefreshSumGridAll index 0 shows all four rows, 3 shows slip, day and
                        // month, 1 hides all, and any other index such as 2 shows slip and day
                        // only.
                        if (GVar.Auth.GetValue("SaleSaveUC_ShowSum_SALE", m_bizMode.ToString(), AuthorityType.VIEW_OR_USE))
                        {
                            // A saved value that cannot be parsed falls back to index 3.
                            if (!int.TryParse(m_cfgForm.GetValue("집계숨김설정Index", "3"), out x))
                            {
                                x = 3;
                            }
                            cmbHideSumType.SelectedIndex = x;
                        }
                        else
                        {
                            cmbHideSumType.SelectedIndex = 1;
                            cmbHideSumType.IsEnabled = false;
                        }

                        // If parsing fails, TryParse leaves ni at 0, which is month mode.
                        int ni = 0;
                        int.TryParse(m_cfgForm.GetValue("cmbDateKind.SelectedIndex", "0"), out ni);

                        // Three preset cases. Empty means the saved date kind, the current month
                        // and today. Ten characters ("yyyy-MM-dd") means day mode for that date,
                        // with the month label taken from the first seven characters. Anything
                        // else is treated as "yyyy-MM" in month mode, with the picker set to the
                        // first of that month.
                        if (m_initParm.DealYearMonth == string.Empty)
                        {
                            cmbDateKind.SelectedIndex = ni;
                            btnDate.Content = DateTime.Today.ToString("yyyy-MM");
                            dtpDate.ToDay();
                        }
                        else if (m_initParm.DealYearMonth.Length == 10)
                        {
                            cmbDateKind.SelectedIndex = 1;
                            btnDate.Content = m_initParm.DealYearMonth.Substring(0,7);
                            // DateTime.Parse throws FormatException if the preset string is not a
                            // valid date.
                            dtpDate.DateTime = DateTime.Parse(m_initParm.DealYearMonth);
                        }
                        else
                        {
                            cmbDateKind.SelectedIndex = 0;
                            btnDate.Content = m_initParm.DealYearMonth;
                            dtpDate.DateTime = DateTime.Parse(m_initParm.DealYearMonth + "-01");
                        }

                        // Find컨트롤 인수 설정
                        var pa = new CustomersFindWindow.Params(string.Empty) { BizMode = m_bizMode, IsAllowAddNew = true, };
                        // The customer find box searches within this mode and may add a new
                        // customer.
                        fbCustomer.Parms = pa;

                        // CustomerCode 0 means no preset customer, so the find box stays empty and
                        // ContentRendered loads no rows.
                        if (m_initParm.CustomerCode != 0)
                        {
                            fbCustomer.SetTextCode(m_initParm.CustomerCode, m_initParm.CustomerName);
                        }

                        // InitSpread also calls InitSpread2, which creates m_dtTableSum; later
                        // summary code indexes that table, so this must run before any refresh.
                        InitSpread();
                        InitFormConfig();

                        // 적용
                        if (this.m_bizMode == BizMode.BUY && !GVar.Auth.IsShowBuyPrice)
                        {
                            // In purchase mode without permission to see purchase prices, every
                            // price and amount column is hidden. The summary is forced to fully
                            // hidden and locked, and the balance is hidden too.
                            this.dataGrid1.SetColumnHidden("price", true);
                            this.dataGrid1.SetColumnHidden("sup_amt", true);
                            this.dataGrid1.SetColumnHidden("vat", true);
                            this.dataGrid1.SetColumnHidden("dc", true);
                            this.dataGrid1.SetColumnHidden("tot_amt", true);

                            // Only sets the index if it differs; a real change goes through
                            // cmbHideSumType_SelectionChanged, which saves the index and
                            // recomputes the sums.
                            if (cmbHideSumType.SelectedIndex != 1)
                            {
                                cmbHideSumType.SelectedIndex = 1;
                            }
                            cmbHideSumType.IsEnabled = false;
                            this.lblBalanceCaption.Visibility = System.Windows.Visibility.Hidden;
                            this.txtBalance.Visibility = System.Windows.Visibility.Hidden;

                            // Tells the user why the price columns and sums are missing.
                            FloatMsg.Show("[매입가 보기] 권한이 없습니다.", this);
                        }
                    }
                    break;
                default:
                    // Any mode other than BUY or SALE is reported, and returning false makes
                    // Window_Loaded close the tab.
                    MessageBox.Show("거래구분 인수가 잘못되었습니다.(" + m_bizMode.ToString() + ")");
                    return false;
            }

            return true;
        }

        /// <summary>
        /// 조회된 데이터 그리드 초기화
        /// </summary>
        private void InitSpread()
        {
            // Applies the shared grid style and the saved layout to the slip grid.
            dataGrid1.SetMjStyle(m_cfgGrid, this, MjWpfControls.MjDataGrid.MjDataGridStyle.DETAIL);

            // The creator and updater combo columns each get an employee list loaded from the
            // database.
            cmbColDataCreator.ItemsSource = J3Main.DbObject.EmployeesTable.GetGridComboBoxItems(GVar.Db);
            cmbColDataUpdater.ItemsSource = J3Main.DbObject.EmployeesTable.GetGridComboBoxItems(GVar.Db);

            // Lookup lists that turn the stored tax type and input type codes into display text.
            cmbColTaxType.ItemsSource = GMod.GetCodeDictionary(CodeKind.SLIP_TAXTYPE);
            cmbColInputType.ItemsSource = GMod.GetCodeDictionary(CodeKind.SALE_INPUTTYPE);

            // Slip number, cost and receipt columns are hidden in purchase mode.
            if (m_bizMode == BizMode.BUY)
            {
                dataGrid1.SetColumnHidden("dealnum", true);
                dataGrid1.SetColumnHidden("cost_amt", true);
                dataGrid1.SetColumnHidden("receipt_yn", true);
            }

            // Optional columns are shown only when the matching feature is on (project management,
            // box units).
            dataGrid1.SetColumnHidden("const_name", !GVar.ConfigDB.AddonProjectManage);
            dataGrid1.SetColumnHidden("packqty", !GVar.IsBoxUse);
            dataGrid1.SetColumnHidden("box_qty", !GVar.IsBoxUse);
            dataGrid1.SetColumnHidden("pce_qty", !GVar.IsBoxUse);

            // Box and piece counts show no decimals; quantity, price and amount use the decimal
            // places from the database configuration.
            dataGrid1.SetColumnTypeNumber("box_qty", 0, false, false, true);
            dataGrid1.SetColumnTypeNumber("pce_qty", 0, false, false, true);
            dataGrid1.SetColumnTypeNumber("qty", GVar.ConfigDB.OptQtyDecNum, false, false, true);

            dataGrid1.SetColumnTypeNumber("price", GVar.ConfigDB.OptPriceDecNum, false, false, true);
            dataGrid1.SetColumnTypeNumber("sup_amt", GVar.ConfigDB.OptAmtDecNum, false, false, true);
            dataGrid1.SetColumnTypeNumber("vat", GVar.ConfigDB.OptAmtDecNum, false, false, true);
            dataGrid1.SetColumnTypeNumber("dc", GVar.ConfigDB.OptAmtDecNum, false, false, true);
            dataGrid1.SetColumnTypeNumber("tot_amt", GVar.ConfigDB.OptAmtDecNum, false, false, true);
            dataGrid1.SetColumnTypeNumber("cost_amt", GVar.ConfigDB.OptAmtDecNum, false, false, true);

            // Groups rows by slip, so the grid has group row handles; GetFocusedRowView has to map
            // those to data rows.
            this.dataGrid1.GroupBy(col_midx);
            // Builds the summary grid and its backing table after the main grid.
            InitSpread2();
        }

        private void InitFormConfig()
        {

        }

        /// <summary>
        /// 사용자의 조회권한을 확인하고 처리('InitControls'에서 처리할 경우 첫출하화면에서 틴김발생)
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // 사용자의 매출전표 조회 권한 확인
            if (!GVar.Auth.CheckAuth(this.GetType().Name, m_bizMode.ToString(), AuthorityType.VIEW_OR_USE)) 
            {
                // Checked here rather than in InitControls; without view authority the tab closes
                // before any data is loaded.
                this.Close();
                return;
            }

            // SPREAD 하단 집계 조회
            RefreshSumGridAll(false, false);

            // Puts focus in the customer box so the user can start typing a customer.
            DoFirstFocus();

            // 거래처 계좌정보 
            if (fbCustomer.Code != string.Empty)
            {
                // A preset customer takes the same path as a successful search: customer info is
                // shown and rows are loaded with forced sums. m_isFirstQuery is still true here,
                // so a day-level preset date applies.
                fbCustomer_AfterFind(fbCustomer, true);
            }
        }

        /// <summary>
        /// 첫 표시시 포커스 위치결정
        /// </summary>
        private void DoFirstFocus()
        {
            fbCustomer.Focus();
        }

        /// <summary>
        /// 윈도우를 닫을 시에 호출됨 (종료시 설정정보 저장)
        /// </summary>
        private void Window_Closing(object sender, ItemCancelEventArgs e)
        {
            // Saves month or day mode so the next opening restores it.
            m_cfgForm.SetValue("cmbDateKind.SelectedIndex", this.cmbDateKind.SelectedIndex.ToString());

            // The common closing logic gets the form config.
            ClosingCommon(m_cfgForm);

            // Saves the grid layout (column widths, order and similar) for the next session.
            this.dataGrid1.MjSaveLayout();
        }

        /// <summary>
        /// 탭에 의해 프로브램 표시시 발생
        /// </summary>
        private void Window_MdiTabActivated(object sender, DockItemActivatedEventArgs e)
        {
            // 최초 실행시 해당 사항 없음
            if (m_isFirstActivate)
            {
                // The first activation happens when the tab opens, and ContentRendered already
                // loads data then, so it is skipped once.
                m_isFirstActivate = false;
                return;
            }

            // 전표입력 등에서 값 변경 발생하였으면 표시갱신
            if (NeedRefreshState > 0)
            {
                // A value of 1 forces all summary rows to be queried again; larger values reload
                // the rows but recompute only the summary rows whose keys changed. The balance is
                // read again and the flag goes back to 0.
                DoRefreshSheet(NeedRefreshState == 1);
                RefreshBalance();
                NeedRefreshState = 0;
            }
        }

        #endregion

        #region 키보드(단축키)

        /// <summary>
        /// 첫 표시시, 키 이벤트를 PreviewKeyDown에서 처리할 겨우,
        /// 좀더 쉽게 단축기 설정을 할 수 있으나
        /// 최초 화면의 첫 아이템에 이벤트 발생하지 않음
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Each shortcut fires only with no modifier keys held, and it marks the key handled so
            // the focused control does not also act on it.
            switch (e.Key)
            {
                case Key.F2:      // 추가
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        // PerformClick goes through the button, so the same handler runs as for a
                        // mouse click.
                        ControlsUtil.PerformClick(btnNew);
                        e.Handled = true;
                    }
                    break;
                case Key.F3:      // 찾기
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        fbCustomer.Focus();
                        e.Handled = true;
                    }
                    break;
                case Key.F4:      // 삭제
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(btnDel);
                        e.Handled = true;
                    }
                    break;
                case Key.F5:      // 수금/지급
                    if(e.KeyboardDevice.Modifiers == ModifierKeys.None) {
                        ControlsUtil.PerformClick(btnPay);
                        e.Handled = true;
                    }
                    break;
                // WPF reports F10 as Key.System and puts the real key in SystemKey, so both are
                // checked here.
                case Key.System:  // F10
                    if (e.SystemKey == Key.F10 && e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(btnPrintDeal);
                        e.Handled = true;
                    }
                    break;
                case Key.F11 :
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(btnPrintTax);
                        e.Handled = true;
                    }
                    break;
                case Key.Escape:    // ESC
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(btnClose);
                        e.Handled = true;
                    }
                    break;
            }
        }

        #endregion

        #region 상단 조회조건 컨트롤 이벤트 핸들러 및 각종 자작 메소드들

        // 전표조회조건: 일자 참조 컨트롤 전환
        private void cmbDateKind_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index 0 shows the month panel (month label with previous and next buttons); any
            // other index shows the single-date picker panel.
            if (cmbDateKind.SelectedIndex == 0)
            {
                pnlDateKind0.Visibility = System.Windows.Visibility.Visible;
                pnlDateKind1.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                pnlDateKind1.Visibility = System.Windows.Visibility.Visible;
                pnlDateKind0.Visibility = System.Windows.Visibility.Collapsed;
            }

            // When the index is set during initialisation, RemovedItems is empty, so no query
            // runs; only a change made by the user reloads.
            if (e.RemovedItems.Count == 0)
            {
                return;
            }

            DoRefreshSheet(false);
        }

        // 거래조회일자 (월 지정)
        private void dtpDate_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            // Only day mode reacts. The month label follows the picked date, and the reload is
            // skipped until the first query has run, so preset dates set in InitControls do not
            // start a query early.
            if (cmbDateKind.SelectedIndex == 1)
            {
                btnDate.Content = dtpDate.DateTime.ToString("yyyy-MM");
                if (m_isFirstQuery)
                {
                    return;
                }
                DoRefreshSheet(false);
            }
        }

        // 상단 거래조회 월(START) 버튼
        private void btnDate_Click(object sender, RoutedEventArgs e)
        {
            // Compares only year and month, so cancelling or picking another day of the same month
            // changes nothing.
            DateTime dt = GetDate1();
            DateTime? newDt = InputBox.ShowDate(this.Owner, "거래년월을 입력하세요. (일자는 무시됩니다.)", dt, "거래년월");
            if (newDt == null)
            {
                return;
            }
            if (dt.Year == newDt.Value.Year)
            {
                if (dt.Month == newDt.Value.Month)
                {
                    return;
                }
            }
            btnDate.Content = newDt.Value.ToString("yyyy-MM");
            dtpDate.DateTime = newDt.Value;
            DoRefreshSheet(false);
        }

        // 상단 거래조회 월 PREV 버튼
        private void btnMonthPrev_Click(object sender, RoutedEventArgs e)
        {
            // In month mode GetDate1 reads the label, so after the label is moved back one month
            // the second call already returns the first day of the new month. AddMonths also wraps
            // January back to December of the year before.
            btnDate.Content = GetDate1().AddMonths(-1).ToString("yyyy-MM");
            dtpDate.DateTime = GetDate1();
            DoRefreshSheet(false);
        }

        // 상단 거래조회 월 NEXT 버튼
        private void btnMonthNext_Click(object sender, RoutedEventArgs e)
        {
            // Same as the previous-month button, one month forward.
            btnDate.Content = GetDate1().AddMonths(1).ToString("yyyy-MM");
            dtpDate.DateTime = GetDate1();
            DoRefreshSheet(false);
        }

        /// <summary>
        /// 거래모드 거래구분에 따른 매출전표입력(수정). 신규생성,조회 수행
        /// 입력창이 이미 열려있다면 화면에 표시한다.
        /// </summary>
        private void btnNew_Click(object sender, RoutedEventArgs e)
        {
            // 매출전표 입력창 표시
            SaleSaveUC wnd = new SaleSaveUC(m_bizMode);

            // 매출전표 입력창 표시 (이미열려있으면 해당창 설정)
            SaleSaveUC shownUC = ((MainWindow)Application.Current.MainWindow).MdiChildShow(wnd, false, true) as SaleSaveUC;
            // MdiChildShow returns either this new control or an entry tab that is already open;
            // null means nothing was shown.
            if (shownUC == null) { return; }

            DateTime dt = DateTime.Today;
            // A newly created tab gets today's date and the current customer through SetArgs. An
            // existing tab is told to start a new slip with the same values instead.
            if (shownUC == wnd)
            {
                Dictionary<string, object> pa = new Dictionary<string, object>();
                pa.Add("dealdate", dt);
                pa.Add("custcode", fbCustomer.GetCodeToInt());
                pa.Add("custname", fbCustomer.Text);
                shownUC.SetArgs(pa);
            }
            else
            {
                shownUC.DoNewSlip(dt, fbCustomer.GetCodeToInt(), fbCustomer.Text);
            }
        }

        /// <summary>
        /// 상단 전표찾기 버튼
        /// </summary>
        private void btnFind_Click(object sender, RoutedEventArgs e)
        {
            var wnd = new SaleFindWindow(m_bizMode);
            wnd.Owner = this.Owner;

            // Reloads only if the dialog returns true and gives a positive master index; that slip
            // is then loaded by midx alone, with forced sums.
            var res = wnd.ShowDialog();
            if (!res.HasValue || !res.Value)
            {
                return;
            }
            if (wnd.ResultMasterIdx <= 0)
            {
                return;
            }
            DoRefreshSheet(true, wnd.ResultMasterIdx);
        }

        /// <summary>
        /// 거래대금 수금(판매) 혹은 지급(매입) 처리 (현재 전표의 거래처 연동)
        /// </summary>
        private void btnPay_Click(object sender, RoutedEventArgs e)
        {
            // Gives -1 when nothing or a group row is focused, because GetFocusedRowMidx does not
            // map group handles.
            int mi = this.GetFocusedRowMidx();

            RecvPaySaveWindow wnd = new RecvPaySaveWindow(SaveMode.ADDNEW, m_bizMode);
            wnd.Owner = this.Owner;
            wnd.IsShowContinue = false;

            // In sale mode with a focused slip, the payment window gets that midx with m_bSaleYn
            // true. Otherwise, and always in purchase mode, it gets the customer code, or -1 when
            // no customer is chosen.
            if (m_bizMode == BizMode.SALE)
            {
                if (mi == -1)
                {
                    wnd.m_bSaleYn = false;
                    if (fbCustomer.Code != "")
                    {
                        wnd.m_SaleBuyCode = fbCustomer.GetCodeToInt();
                    }
                    else
                    {
                        wnd.m_SaleBuyCode = -1;
                    }
                }
                else
                {
                    wnd.m_bSaleYn = true;
                    wnd.m_SaleBuyCode = mi;
                }
            }
            else
            {
                wnd.m_bSaleYn = false;
                if (fbCustomer.Code != "")
                {
                    wnd.m_SaleBuyCode = fbCustomer.GetCodeToInt();
                }
                else
                {
                    wnd.m_SaleBuyCode = -1;
                }
            }

            var res = wnd.ShowDialog();
            // After a saved payment, every summary row is queried again, but only for the received
            // or paid column (_isRecvOnly true).
            if (res == true)
            {
                RefreshSumGridAll(true, true);
            }
        }

        /// <summary>
        /// 현재 전표에 대하여 거래명세서를 출력한다.
        /// </summary>
        private void btnPrintDeal_Click(object sender, RoutedEventArgs e)
        {
            // Purchase statements need the purchase price permission; the same check guards the
            // tax print.
            if (m_bizMode == BizMode.BUY && !GVar.Auth.IsShowBuyPrice)
            {
                "[매입가 보기] 권한이 없기 때문에 해당 기능을 사용할 수 없습니다.\n\n프로그램 관리자에게 사용권한에 대해 문의바랍니다.".ShowInformation();
                return;
            }
            int midx;
            string dealDate;
            string code;
            string name;
            bool ynReceipted;

            // With no focused row, the statement opens for today with midx -1 and not receipted.
            System.Data.DataRowView dtRow = GetFocusedRowView();
            if (dtRow == null)
            {
                dealDate = DateTime.Today.ToString("yyyy-MM-dd");
                midx = -1;
                ynReceipted = false;
            }
            else
            {
                // The casts expect dealdate, midx and receipt_yn to be filled in the focused row.
                dealDate = ((DateTime)dtRow["dealdate"]).ToString("yyyy-MM-dd");
                midx = (int)dtRow["midx"];
                ynReceipted = (bool)dtRow["receipt_yn"];
            }

            code = fbCustomer.Code;
            name = fbCustomer.Text;

            string tabName;
            MdiChildCommon tab;
            
            // The tag joins "ReceiptManageUC_" and the mode. An open statement tab is closed first
            // so that a new one opens with these arguments; both branches then create and show the
            // same control.
            tabName = "ReceiptManageUC_" + m_bizMode.ToString();
            tab = ((MainWindow)Application.Current.MainWindow).GetPanelByTagName(tabName, true);
            ReceiptManageUC ucRM;
            if (tab != null)
            {
                tab.Close();
                ucRM = new ReceiptManageUC(m_bizMode, dealDate, code, name, midx, ynReceipted, false);
                ((MainWindow)Application.Current.MainWindow).MdiChildShow(ucRM);
            }
            else
            {
                ucRM = new ReceiptManageUC(m_bizMode, dealDate, code, name, midx, ynReceipted, false);
                ((MainWindow)Application.Current.MainWindow).MdiChildShow(ucRM);
            }
        }

        /// <summary>
        /// 현재 전표에 대하여 세금계산서 출력을 한다.
        /// </summary>
        private void btnPrintTax_Click(object sender, RoutedEventArgs e)
        {
            if (m_bizMode == BizMode.BUY && !GVar.Auth.IsShowBuyPrice)
            {
                "[매입가 보기] 권한이 없기 때문에 해당 기능을 사용할 수 없습니다.\n\n프로그램 관리자에게 사용권한에 대해 문의바랍니다.".ShowInformation();
                return;
            }
            // 기록된 (세금)계산서를 바로 출력하되 현재는 1건만 보여주도록...

            int transDealIndex, taxIndex;
            // With no focused row, -1 and 0 keep the tax screen from selecting any record.
            System.Data.DataRowView dtRow = GetFocusedRowView();
            if (dtRow == null)
            {
                transDealIndex = -1;    // 쿼리 오류 발생을 막기 위해
                taxIndex = 0;           // 특정 레코드 조회를 막기 위해
            }
            else
            {
                transDealIndex = (int)dtRow["midx"];
                // A slip without a tax invoice has a DBNull taxno, which becomes 0.
                taxIndex = (dtRow["taxno"] == DBNull.Value) ? 0 : (int)dtRow["taxno"];
            }

            MdiChildCommon tab;
            if (m_bizMode == BizMode.BUY)
            {
                tab = new BuyTaxManageUC();

                var w = ((MainWindow)Application.Current.MainWindow).MdiChildShow(tab) as BuyTaxManageUC;
                if (w == null)
                {
                    return;
                }

                // With a tax number, the tax screen opens on that invoice (true). Otherwise it
                // gets the slip's midx in both positions and false.
                if (taxIndex > 0)
                {
                    w.SetResult(transDealIndex, taxIndex, true);
                }
                else
                {
                    w.SetResult(transDealIndex, transDealIndex, false);
                }
            }
            else
            {
                tab = new SaleTaxManageUC();
                var w = ((MainWindow)Application.Current.MainWindow).MdiChildShow(tab) as SaleTaxManageUC;
                if (w == null)
                {
                    return;
                }

                if (taxIndex > 0)
                {
                    w.SetResult(transDealIndex, taxIndex, true, false);
                }
                else
                {
                    w.SetResult(transDealIndex, transDealIndex, false, false);
                }
            }
        }

        private void btnExcel_Click(object sender, RoutedEventArgs e)
        {
            // Exports the slip grid as it is currently shown.
            GMod.ExportToExcel(this.dataGrid1);
        }

        // 환경설정 버튼클릭
        private void btnOption_Click(object sender, RoutedEventArgs e)
        {
            Window wnd = new SaleManageOptionWindow(m_cfgForm, m_bizMode);
            wnd.Owner = this.Owner;

            var res = wnd.ShowDialog();
            if (res == true)
            {
                // Reapplies the form settings only when the options dialog returns true.
                InitFormConfig();
            }
        }

        // 닫기버튼
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        // 현재 전표 및 누계 다시계산 처리 버튼
        private void btnRefreshSum_Click(object sender, RoutedEventArgs e)
        {
            this.Cursor = Cursors.Wait;
            // Forces every summary row to be queried again, with a wait cursor during the database
            // calls.
            RefreshSumGridAll(true, false);
            this.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// 선택된(체크된) 자재들을 삭제처리한다.
        /// </summary>
        private void btnDel_Click(object sender, RoutedEventArgs e)
        {
            // DeleteDetails returns how many detail rows were actually deleted, which may be fewer
            // than selected if a row fails partway.
            int cnt = DeleteDetails();
            if (cnt > 0)
            {
                FloatMsg.Show(J3Main.Properties.Resources.MSG_DEL_SUCC, this);

                // 전표입력 창이 열려있으면 이력변경
                MainWindow mw = (MainWindow)Application.Current.MainWindow;
                // An open entry tab has the tag "SaleSaveUC_" plus the mode; setting its
                // NeedRefreshState to 1 tells it that data changed here.
                string tag = string.Format("{0}_{1}", typeof(SaleSaveUC).Name, m_bizMode.ToString());
                SaleSaveUC uc = mw.GetPanelByTagName(tag, false) as SaleSaveUC;
                if (uc != null)
                {
                    uc.NeedRefreshState = 1;
                }
            }
            // Puts focus back in the grid after any message boxes.
            dataGrid1.View.Focus();
        }

        /// <summary>
        /// 일치하는 품목만 조회한다.
        /// </summary>
        private void btnProdFilter_Click(object sender, RoutedEventArgs e)
        {
            // Needs a chosen customer and loaded rows, because the filter works only on
            // m_dtTableMain in memory.
            if (fbCustomer.Code == string.Empty || m_dtTableMain.Rows.Count == 0)
            {
                "상품필터 할 내역이 없습니다.\n\n먼저 전표조회 후 사용가능합니다.".ShowInformation();
                return;
            }

            // The last filter text is offered as the default.
            string strFind = InputBox.Show(this.Owner, "내역에서 찾을 상품명을 입력하세요.", m_cfgForm.GetValue("상품필터_TEXT", string.Empty), "상품필터");
            // Non-blank text is saved and applied as a LIKE filter on pname, sorted by seq; an
            // input such as "a%b" becomes "pname LIKE '%a[%]b%'". If no row matches, the view is
            // disposed and the grid is left alone. Blank input puts the unfiltered table back.
            if (!string.IsNullOrWhiteSpace(strFind))
            {
                m_cfgForm.SetValue("상품필터_TEXT", strFind);
                DataView dv = new DataView(m_dtTableMain, "pname LIKE '%" + EscapeLikeValue(strFind) + "%'", "seq", DataViewRowState.CurrentRows);
                if (dv.Count == 0)
                {
                    dv.Dispose();
                    ("전표내역에 입력한 상품이 없습니다.\n\n입력 상품명: " + strFind).ShowInformation();
                    return;
                }

                dataGrid1.ItemsSource = dv;
                dataGrid1.ExpandAllGroups();
            }
            else
            {
                if (dataGrid1.ItemsSource != m_dtTableMain)
                {
                    dataGrid1.ItemsSource = m_dtTableMain;
                    dataGrid1.ExpandAllGroups();
                }
            }
        }

        /// <summary>
        /// 필터식 LIKE 비교값에 사용할 수 있도록 특수문자를 처리한다.
        /// </summary>
        private static string EscapeLikeValue(string _value)
        {
            // Makes user text safe inside a quoted DataColumn LIKE expression. The wildcards * and
            // % and the brackets are each wrapped in brackets, and a single quote is doubled.
            // Example: "it's*" becomes "it''s[*]".
            StringBuilder sb = new StringBuilder(_value.Length);
            foreach (char c in _value)
            {
                if (c == '*' || c == '%' || c == '[' || c == ']')
                {
                    sb.Append('[').Append(c).Append(']');
                }
                else if (c == '\'')
                {
                    sb.Append("''");
                }
                else
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        #endregion

        #region "전표조회" 그리드 및 관련 이벤트처리 핸들러들

        /// <summary>
        /// 전표입력에서 거래자료가 변경되었을 때 표시를 갱신처리한다.
        /// </summary>
        private void DoRefreshSheet(bool _isForceSum, int _midx = -1)
        {
            // 그리드 자료 지우기
            if (m_dtTableMain != null)
            {
                // Rows are cleared first, so the grid empties even when RefreshSheet returns early
                // with no customer and no midx.
                m_dtTableMain.Clear();
            }

            // 거래전표 조회
            this.Cursor = Cursors.Wait;
            // The rows must be loaded first, because RefreshSumGridAll reads the focused row of
            // the new table.
            RefreshSheet(_midx);
            RefreshSumGridAll(_isForceSum, false);
            this.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// 거래전표 자료 갱신처리. 누계 및 상단 계산 필드가 선택된 행의 일자에 달라지기 때문.
        /// </summary>
        private void RefreshSheet(int _midx = -1)
        {
            // Without a customer name or an explicit slip index there is nothing to query.
            if (fbCustomer.Text == string.Empty && _midx == -1)
            {
                return;
            }

            // 쿼리 생성
            StringBuilder strb = new StringBuilder();
            // Columns come from the master and detail tables and from joined lookups. Because
            // every join is an inner join, a detail row with no match in code_dictionary,
            // product_m, employees, storehouses or constrt is left out.
            strb.Append("select m.dealdate, m.dealnum, m.receipt_yn, m.ocode, m.ccode");
            strb.Append(", d.slip_type, c23.name AS slip_typename");
            strb.Append(", d.scode, d.charge_code");
            strb.Append(", d.pcode, d.pname, d.pnorm, d.box_qty, d.pce_qty, d.qty");
            strb.Append(", d.price, d.sup_amt, d.vat, d.dc, d.tot_amt");
            strb.Append(", d.tax_type, d.remarks, d.taxno, d.cost_amt, d.midx, d.seq");
            strb.Append(", d.input_type, d.data_created, d.data_creator, d.data_updated, d.data_updater");
            strb.Append(", p.code1 AS pcode1, p.code2 AS pcode2, p.pce_bcode1, p.packqty, p.unit");
            strb.Append(", e.name AS charge_name");
            strb.Append(", s.name as sname");
            strb.Append(", g.const_name");
            // 테이블
            strb.AppendFormat(" from {0} m", MST_TABLE_NAME);
            strb.AppendFormat(" inner join {0} d on m.midx = d.midx", DET_TABLE_NAME);
            strb.Append(" inner join code_dictionary c23 on (d.slip_type=c23.code and c23.cate_code=23)");
            strb.Append(" inner join product_m p on d.pcode=p.code");
            strb.Append(" inner join employees e on d.charge_code=e.code");
            strb.Append(" inner join storehouses s on d.scode=s.code");
            strb.Append(" inner join constrt g on d.gcode=g.code");

            // 조건
            if (_midx > 0)
            {
                // A positive midx loads that whole slip, whatever the date range and customer.
                strb.AppendFormat(" WHERE m.midx = {0}", _midx);
            }
            else
            {
                // Only on the first query with a ten-character preset date is a single day used;
                // dates are written as #...# literals.
                if (m_isFirstQuery && m_initParm.DealYearMonth.Length == 10)
                {
                    strb.AppendFormat(" WHERE m.dealdate = #{0}#", m_initParm.DealYearMonth);
                }
                else
                {
                    // Month mode runs from the first to the last day of the labelled month; in day
                    // mode both ends are the picked date.
                    strb.AppendFormat(" WHERE m.dealdate BETWEEN #{0}# AND #{1}#", GetDateText1(), GetDateText2());
                }
                // Restricts the rows to the customer selected in the find box.
                strb.AppendFormat(" AND m.ccode = {0}", fbCustomer.GetCodeToInt());
            }

            // Sorted by date, slip and line, so the last row is the most recent line and
            // MoveLastRow below lands on it.
            strb.Append(" ORDER BY m.dealdate, d.midx, d.seq");

            // 쿼리 실행
            string query = strb.ToString();
            // Cleared before the query runs, so the one-day preset applies only once even if the
            // query fails.
            m_isFirstQuery = false;
            // If the query returns null, the method returns early and the grid keeps its previous
            // source.
            m_dtTableMain = GVar.Db.GetDataTable(query, true);
            if (m_dtTableMain == null)
            {
                return;
            }

            // 전표번호 조회시에만 해당되는 사항 처리
            if (_midx > 0)
            {
                // 세금계산서에서 출력시 쿼리하여 - 입력된 (거래처코드, 일자) 없어도 정상출력 됨.
                fbCustomer.FindNameByCode(m_dtTableMain.Rows[0]["ccode"].ToString(), GVar.Db);
                // The find box and the customer info follow the loaded slip's customer; false
                // keeps the rows just loaded from being cleared. The month label and the date
                // picker then move to the slip's date.
                RefreshCustomerInfo(fbCustomer.GetCodeToInt(), false);
                btnDate.Content = ((DateTime)m_dtTableMain.Rows[0]["dealdate"]).ToString("yyyy-MM");

                // 상단표시 전표일자 갱신
                dtpDate.DateTime = (DateTime)m_dtTableMain.Rows[0]["dealdate"];
            }

            // Table의 PrimaryKey 설정 
            GVar.Db.CreateTablePrimaryKey(m_dtTableMain, new string[] { m_dbDet.KeyField, m_dbDet.KeyField2 });

            // 그리드 연결 갱신
            dataGrid1.ItemsSource = m_dtTableMain;

            // SPREAD 처리
            if (m_dtTableMain.Rows.Count == 0)
            {
                // Shows a short message when the query found no rows.
                FloatMsg.Show(J3Main.Properties.Resources.MSG_ROWS_ZERO, this);
            }
            else
            {
                dataGrid1.ExpandAllGroups();   // 그룹닫힘 부분의 레코드수가 1로 표시되는 문제임.
                // Moving to the last row and selecting it makes the summary refresh for the newest
                // slip.
                dataGrid1.View.MoveLastRow();
                dataGrid1.SelectItem(dataGrid1.View.FocusedRowHandle);
                dataGrid1.View.Focus();
            }
        }

        /// <summary>
        /// STATE에따라 시작 일자의 시작일자 텍스트를 반환한다.
        /// </summary>
        private string GetDateText1()
        {
            // Month mode gives the label plus "-01"; day mode gives the picker's date text.
            if (cmbDateKind.SelectedIndex == 0)
            {
                return btnDate.Content.ToString() + "-01";
            }
            return this.dtpDate.DateText;
        }
        private DateTime GetDate1()
        {
            // Same choice as GetDateText1 but as a DateTime; in month mode it always gives the
            // first day of the month.
            if (cmbDateKind.SelectedIndex == 0)
            {
                return DateTime.Parse(btnDate.Content.ToString() + "-01");
            }
            return this.dtpDate.DateTime;
        }

        /// <summary>
        /// STATE에따라 일자 종료 일자의 시작/종료 일자를 반환한다.
        /// </summary>
        private string GetDateText2()
        {
            // Month mode gives the date from DateTimeUtil.LastDayOfMonth for the label's first
            // day, formatted as yyyy-MM-dd; day mode gives the same day as the start.
            if (cmbDateKind.SelectedIndex == 0)
            {
                return DateTimeUtil.LastDayOfMonth(DateTime.Parse(btnDate.Content.ToString() + "-01")).ToString("yyyy-MM-dd");
            }
            return this.dtpDate.DateText;
        }
        private DateTime GetDate2()
        {
            if (cmbDateKind.SelectedIndex == 0)
            {
                return DateTimeUtil.LastDayOfMonth(DateTime.Parse(btnDate.Content.ToString() + "-01"));
            }
            return this.dtpDate.DateTime;
        }

        /// <summary>
        /// 거래처의 변경사항이 발생하면 조회처리 및 사용된 단가를 조회한다.
        /// </summary>
        private void fbCustomer_AfterFind(object sender, bool succ)
        {
            // A failed search clears the customer info, the summary and the rows. A successful one
            // shows the customer and reloads the rows with forced sums.
            if (!succ)
            {
                ClearCustomerInfo(true);
            }
            else
            {
                RefreshCustomerInfo(fbCustomer.GetCodeToInt(), true);
                DoRefreshSheet(true);
            }
        }

        /// <summary>
        /// 입력 컨트롤의 코드의 유효성에 실패했을 때 다시입력인지 새로운 거래처입력인지 확인 절차 수행
        /// </summary>
        void fbCustomer_ReTryEnterKeyDown(object sender, int extra1)
        {
            // A retried entry reloads with forced sums.
            DoRefreshSheet(true);
        }

        #endregion

        #region "거래처 정보" 가져오기

        /// <summary>
        /// 거래처 정보 조회 처리 (상단 연락처, 단가정책 표시)
        /// </summary>
        private void RefreshCustomerInfo(int _customerCode, bool _isClearDetail)
        {
            // 거래처 정보 초기화
            ClearCustomerInfo(_isClearDetail);

            // 거래처 정보 표시
            if (_customerCode <= 0)
            {
                // For codes of 0 or less, only the cleared state is left.
                return;
            }
            
            StringBuilder strb = new StringBuilder();
            // One query reads the contact fields and the mode's pricing fields.
            strb.Append("select c.code, c.comp_alias, c.charge_code, c.charge_code2, c.ceo_name, c.comp_sn, c.telno, c.hpno, c.faxno, c.tradestop_yn, c.vattype, c.limit_amt, limit_amt_off_yn");
            // The mode-specific columns get common aliases (price_no, dcrate, cur_baln), so the
            // display code below is the same for sale and purchase.
            if (m_bizMode == BizMode.BUY)
            {
                strb.Append(", c.buy_price_no AS price_no, c.buy_dcrate AS dcrate, c.cur_arrear AS cur_baln");
            }
            else
            {
                strb.Append(", c.sale_price_no AS price_no, c.sale_dcrate AS dcrate, c.cur_recvbl AS cur_baln");
            }
            strb.Append(", e1.name AS charge_name");
            strb.Append(" from customers c");
            // Inner join: a customer without a matching employee gives no row.
            strb.Append(" inner join employees e1 on c.charge_code = e1.code");
            strb.AppendFormat(" where c.code = {0}", _customerCode);

            string query = strb.ToString();

            DataTable dtTable = GVar.Db.GetDataTable(query, true);
            // If the query gives null, the fields stay blank after the earlier clear.
            if (dtTable == null)
            {
                return;
            }
            // Kept in m_dtRowCust until the next clear.
            m_dtRowCust = dtTable.Rows[0];

            // 표시
            txtCeoName.Text = m_dtRowCust["ceo_name"].ToString();
            txtTelNo1.Text = m_dtRowCust["telno"].ToString();
            txtHpNo.Text = m_dtRowCust["hpno"].ToString();
            txtFaxNo.Text = m_dtRowCust["faxno"].ToString();
            txtCharge.Text = m_dtRowCust["charge_name"].ToString();
            // The price policy number is shown as its name, looked up by mode.
            txtMultiPriceName.Text = MultiPriceNameTable.GetMultiPriceName(GVar.Db, m_bizMode, (int)m_dtRowCust["price_no"]);
            txtDcRate.Text = m_dtRowCust["dcrate"].ToString();
            // The balance has thousands separators and up to five decimals, so 1234567.5 shows as
            // "1,234,567.5" and a whole number has no decimal point.
            this.txtBalance.Content = string.Format("{0:#,##0.#####}", m_dtRowCust["cur_baln"]);
        }

        /// <summary>
        /// 찾기에 실패하여 초기화
        /// </summary>
        private void ClearCustomerInfo(bool _isClearDetail)
        {
            // Empties everything RefreshCustomerInfo fills.
            m_dtRowCust = null;

            txtCeoName.Text = string.Empty;
            txtTelNo1.Text = string.Empty;
            txtHpNo.Text = string.Empty;
            txtFaxNo.Text = string.Empty;
            txtCharge.Text = string.Empty;
            txtMultiPriceName.Text = string.Empty;
            txtDcRate.Text = "0";
            txtBalance.Content = "0";

            // Also resets every summary cache, so the next RefreshSumGridAll queries every row
            // again.
            ClearSumGridAll();

            // Rows are removed only when the caller asks; RefreshSheet passes false to keep rows
            // it just loaded.
            if (_isClearDetail)
            {
                // 그리드 자료 지우기
                if (m_dtTableMain != null)
                {
                    m_dtTableMain.Clear();
                }
            }
        }

        /// <summary>
        /// 거래처 잔액을 갱신한다. (전표입력화면에서 큰 자료변경 발생시)
        /// </summary>
        private void RefreshBalance()
        {
            // With no customer chosen, the balance is not read.
            if (fbCustomer.Code == string.Empty)
            {
                return;
            }

            StringBuilder strb = new StringBuilder();
            strb.Append("SELECT");
            if (m_bizMode == BizMode.BUY)
            {
                strb.Append(" c.cur_arrear AS cur_baln");
            }
            else
            {
                strb.Append(" c.cur_recvbl AS cur_baln");
            }
            strb.Append(" FROM customers c");
            strb.AppendFormat(" WHERE c.code = {0}", fbCustomer.GetCodeToInt());
            string query = strb.ToString();

            // A null or DBNull result leaves the old balance text in place.
            object dtValue = GVar.Db.ExecuteScalarObject(query);
            if (dtValue == null || dtValue == DBNull.Value)
            {
                return;
            }
            txtBalance.Content = string.Format("{0:#,##0.#####}", dtValue);
        }

        #endregion

        #region "누계액 데이터 그리드" 표시 관련 처리

        /// <summary>
        /// 데이터 그리드 초기화
        /// </summary>
        private void InitSpread2()
        {
            // 스프레드 스타일 초기화
            dataGridSum.SetMjStyle(m_cfgGrid, this, MjWpfControls.MjDataGrid.MjDataGridStyle.DETAIL);

            if (m_bizMode == BizMode.BUY)
            {
                // In purchase mode the received column is shown as paid.
                dataGridSum.Columns["sum_recv"].Header = "지불액";
            }

            dataGridSum.SetColumnTypeNumber("sum_sup", GVar.ConfigDB.OptAmtDecNum, false, false, true);
            dataGridSum.SetColumnTypeNumber("sum_vat", GVar.ConfigDB.OptAmtDecNum, false, false, true);
            dataGridSum.SetColumnTypeNumber("sum_dc", GVar.ConfigDB.OptAmtDecNum, false, false, true);
            dataGridSum.SetColumnTypeNumber("sum_tot", GVar.ConfigDB.OptAmtDecNum, false, false, true);
            dataGridSum.SetColumnTypeNumber("sum_recv", GVar.ConfigDB.OptAmtDecNum, false, false, true);
            dataGridSum.SetColumnTypeNumber("sum_qty", GVar.ConfigDB.OptQtyDecNum, false, false, true);

            // In-memory table for the summary grid: a label column and six numeric sums.
            m_dtTableSum = new DataTable();
            m_dtTableSum.Columns.Add("sum_type", typeof(string));
            m_dtTableSum.Columns.Add("sum_sup", typeof(double));
            m_dtTableSum.Columns.Add("sum_vat", typeof(double));
            m_dtTableSum.Columns.Add("sum_dc", typeof(double));
            m_dtTableSum.Columns.Add("sum_tot", typeof(double));
            m_dtTableSum.Columns.Add("sum_recv", typeof(double));
            m_dtTableSum.Columns.Add("sum_qty", typeof(double));

            // Four rows in a fixed order (slip, day, month, year). RefreshSumGridAll and the
            // switches in RefreshSumGridRow use these row indices 0 to 3.
            m_dtTableSum.Rows.Add("건");
            m_dtTableSum.Rows.Add("일");
            m_dtTableSum.Rows.Add("월");
            m_dtTableSum.Rows.Add("년");
            // The grid is bound once; later code only changes cell values.
            dataGridSum.ItemsSource = m_dtTableSum;
        }

        /// <summary>
        /// 건별/일별/월별/년도별 합계 뿌려주기
        /// </summary>
        private void RefreshSumGridAll(bool _isForceSum, bool _isRecvOnly)
        {
            // (1) 거래처 정보, 전표 일자
            int sumCustomerCode = fbCustomer.GetCodeToInt();
            // With no customer (code 0) and the "전체거래처집계생략" option set to "True", the summary is
            // cleared and no query runs.
            if (sumCustomerCode == 0 && m_cfgForm.GetValue("전체거래처집계생략", "False") == "True")
            {
                // 전체 거래처 거래시 집계 생략
                ClearSumGridAll();
                return;
            }
            if (_isForceSum)
            {
                // Forcing resets the slip, day, month and year caches so each row fails its
                // comparison and is queried again; the customer cache is kept.
                m_oldSumMidx = 0;
                m_oldSumDate = DateTime.MinValue;
                m_oldSumMonth = DateTime.MinValue;
                m_oldSumYear = 0;
            }

            DateTime sumDateTime;       // 전표 조회된 데이터가 없다면 MinValue
            // The month and year rows use the start of the viewed period, not the focused row's
            // date.
            DateTime vBeginTime = GetDate1();

            int sumSlipNumber;          // 미입력 상태(전표조회 0건)라면 0
            // With no rows, the day row uses today only if the viewed period is the current month;
            // otherwise MinValue leaves it cleared, and slip 0 clears the slip row.
            if (m_dtTableMain == null || m_dtTableMain.Rows.Count == 0)
            {
                if (vBeginTime.Year == DateTime.Today.Year && vBeginTime.Month == DateTime.Today.Month)
                {
                    sumDateTime = DateTime.Today;
                }
                else
                {
                    sumDateTime = DateTime.MinValue;
                }

                sumSlipNumber = 0;
            }
            else
            {
                // With rows loaded but no usable focused row, the summary is left as it is.
                System.Data.DataRowView dtRow = GetFocusedRowView();
                if (dtRow == null)
                {
                    return;
                }
                sumDateTime = (DateTime)dtRow["dealdate"];
                sumSlipNumber = (int)dtRow["midx"];
            }

            // (2) 건별 합계
            int row = 0;
            // Queries again only when the focused slip changed; it is shown unless hiding index 1
            // is set and midx is positive. Moving focus to another line of the same slip costs no
            // query.
            if (sumSlipNumber != m_oldSumMidx)
            {
                if (cmbHideSumType.SelectedIndex != 1 && sumSlipNumber > 0)
                {
                    RefreshSumGridRow(row, sumCustomerCode, sumDateTime, sumSlipNumber, _isRecvOnly);
                    m_oldSumMidx = sumSlipNumber;
                }
                else
                {
                    ClearSumGridRow(row);
                    m_oldSumMidx = 0;
                }
            }
            else
            {
                // Same slip, but the summary is now hidden: clear it once and reset the cache.
                if (cmbHideSumType.SelectedIndex == 1 && m_oldSumMidx > 0)    // 집계숨김시 건별
                {
                    ClearSumGridRow(row);
                    m_oldSumMidx = 0;
                }
            }

            // (3) 일별 합계
            row = 1;
            // The day row reloads when the customer or the focused date changes; it needs a real
            // date and a hiding index other than 1.
            if (sumCustomerCode != m_oldSumCCode || sumDateTime != m_oldSumDate)
            {
                if ((cmbHideSumType.SelectedIndex != 1) && sumDateTime > DateTime.MinValue)
                {
                    RefreshSumGridRow(row, sumCustomerCode, sumDateTime, sumSlipNumber, _isRecvOnly);
                    m_oldSumDate = sumDateTime;
                }
                else
                {
                    ClearSumGridRow(row);
                    m_oldSumDate = DateTime.MinValue;
                }
            }
            else
            {
                if (cmbHideSumType.SelectedIndex == 1 && m_oldSumDate > DateTime.MinValue)
                {
                    ClearSumGridRow(row);
                    m_oldSumDate = DateTime.MinValue;
                }
            }

            // (4) 월별 합계
            row = 2;
            // The month row compares the period start's year and month; it is shown only for
            // hiding index 0 or 3.
            if (sumCustomerCode != m_oldSumCCode || vBeginTime.Year != m_oldSumMonth.Year || vBeginTime.Month != m_oldSumMonth.Month)
            {
                if (cmbHideSumType.SelectedIndex == 0 || cmbHideSumType.SelectedIndex == 3)
                {
                    RefreshSumGridRow(row, sumCustomerCode, vBeginTime, sumSlipNumber, _isRecvOnly);
                    m_oldSumMonth = vBeginTime;
                }
                else
                {
                    ClearSumGridRow(row);
                    m_oldSumMonth = DateTime.MinValue;
                }
            }
            else
            {
                if (cmbHideSumType.SelectedIndex != 0 && cmbHideSumType.SelectedIndex != 3 && m_oldSumMonth > DateTime.MinValue)
                {
                    ClearSumGridRow(row);
                    m_oldSumMonth = DateTime.MinValue;
                }
            }

            // (5) 년도별 합계
            row = 3;
            // The year row reloads when the customer or the year changes; it is shown only for
            // index 0.
            if (sumCustomerCode != m_oldSumCCode || vBeginTime.Year != m_oldSumYear)
            {
                if (cmbHideSumType.SelectedIndex == 0)
                {
                    RefreshSumGridRow(row, sumCustomerCode, vBeginTime, sumSlipNumber, _isRecvOnly);
                    m_oldSumYear = vBeginTime.Year;
                }
                else
                {
                    ClearSumGridRow(row);
                    m_oldSumYear = 0;
                }
            }
            else
            {
                if (cmbHideSumType.SelectedIndex != 0 && m_oldSumYear > 0)
                {
                    ClearSumGridRow(row);
                    m_oldSumYear = 0;
                }
            }
            // Stored last, because all four row checks compare against the previous customer.
            m_oldSumCCode = sumCustomerCode;
        }

        /// <summary>
        /// 집계 정보들을 초기화한다.
        /// </summary>
        private void ClearSumGridAll()
        {
            // Resetting the caches makes the next RefreshSumGridAll query every visible row again.
            m_oldSumCCode = 0;
            m_oldSumMidx = 0;
            m_oldSumDate = DateTime.MinValue;
            m_oldSumMonth = DateTime.MinValue;
            m_oldSumYear = 0;

            // Walks all four summary rows.
            for (int i = 0; i < m_dtTableSum.Rows.Count; i++)
            {
                ClearSumGridRow(i);
            }
        }

        /// <summary>
        /// 집계표에서 1행 초기화
        /// </summary>
        private void ClearSumGridRow(int _rowidx)
        {
            // Starts at column 1 so the row label stays; DBNull shows as blank.
            for (int i = 1; i < m_dtTableSum.Columns.Count; i++)
            {
                m_dtTableSum.Rows[_rowidx][i] = DBNull.Value;
            }
        }

        /// <summary>
        /// 1행 집계하여 값 채우기
        /// </summary>
        private void RefreshSumGridRow(int _rowidx, int _customerCode, DateTime _date, int _midx, bool _isRecvOnly)
        {
            // Detail sums filled from the first query; sum_recv comes from the second.
            string[] arr = new string[] { "sum_sup", "sum_vat", "sum_dc", "sum_tot", "sum_qty" };

            string key;
            StringBuilder strb = new StringBuilder();

            // 거래건
            if (!_isRecvOnly)
            {
                // Detail sums are skipped when only the received amount is being refreshed.
                strb.Append("SELECT SUM(d.qty) AS sum_qty, SUM(d.sup_amt) AS sum_sup, SUM(d.vat) AS sum_vat, SUM(d.dc) AS sum_dc, SUM(d.tot_amt) AS sum_tot");

                strb.AppendFormat(" FROM {0} AS m", MST_TABLE_NAME);
                strb.AppendFormat(" INNER JOIN {0} AS d ON m.midx = d.midx", DET_TABLE_NAME);
                // A positive customer code filters by customer; otherwise the login user's office
                // code is used.
                if (_customerCode > 0)
                {
                    strb.AppendFormat(" WHERE m.ccode = {0}", _customerCode);
                }
                else
                {
                    strb.AppendFormat(" WHERE m.ocode = {0}", GVar.LoginUser.OfficeCode);
                }
                // The row index picks the period: 0 is a single slip, 1 is the exact date, 2 is
                // _date's month, and 3 runs from Jan 1 to Dec 31 of _date's year.
                switch (_rowidx)
                {
                    case 0:  // 건별 합계
                        strb.AppendFormat(" AND m.midx = {0}", _midx);
                        break;
                    case 1:  // 일별 합계
                        strb.AppendFormat(" AND m.dealdate = #{0}#", DateTimeUtil.GetDate(_date));
                        break;
                    case 2:  // 월별 합계
                        strb.AppendFormat(" AND m.dealdate BETWEEN #{0}# AND #{1}#", DateTimeUtil.FirstDayOfMonthToString(_date), DateTimeUtil.LastDayOfMonthToString(_date));
                        break;
                    case 3:  // 년도 합계
                        strb.AppendFormat(" AND m.dealdate BETWEEN #{0}# AND #{1}#", _date.ToString("yyyy-01-01"), _date.ToString("yyyy-12-31"));
                        break;
                }

                // SUM over no matching rows gives NULL, which is stored as 0.
                var dr = GVar.Db.GetDataRow(strb.ToString());
                for (int i = 0; i < arr.Length; i++)
                {
                    key = arr[i];
                    m_dtTableSum.Rows[_rowidx][key] = (dr[key] == DBNull.Value) ? 0 : dr[key];
                }
            }

            // 입금액
            strb.Clear();
            // The received or paid total comes from the payment table with the same customer or
            // office filter.
            strb.Append("SELECT SUM(m.total) AS sum_recv");
            strb.AppendFormat(" FROM {0} AS m", PAY_TABLE_NAME);

            if (_customerCode > 0)
            {
                strb.AppendFormat(" WHERE m.ccode = {0}", _customerCode);
            }
            else
            {
                strb.AppendFormat(" WHERE m.ocode = {0}", GVar.LoginUser.OfficeCode);
            }

            // Same periods as above, except the slip row links payments through dealidx.
            switch (_rowidx)
            {
                case 0:  // 건별 합계
                    strb.AppendFormat(" AND m.dealidx = {0}", _midx);
                    break;
                case 1:  // 일별 합계
                    strb.AppendFormat(" AND m.dealdate = #{0}#", DateTimeUtil.GetDate(_date));
                    break;
                case 2:  // 월별 합계
                    strb.AppendFormat(" AND m.dealdate BETWEEN #{0}# AND #{1}#", DateTimeUtil.FirstDayOfMonthToString(_date), DateTimeUtil.LastDayOfMonthToString(_date));
                    break;
                case 3:  // 년도 합계
                    strb.AppendFormat(" AND m.dealdate BETWEEN #{0}# AND #{1}#", _date.ToString("yyyy-01-01"), _date.ToString("yyyy-12-31"));
                    break;
            }

            // A NULL sum is again stored as 0.
            var drRecv = GVar.Db.GetDataRow(strb.ToString());
            key = "sum_recv";
            m_dtTableSum.Rows[_rowidx][key] = (drRecv[key] == DBNull.Value) ? 0 : drRecv[key];
        }

        /// <summary>
        /// 합계 숨김 기능 적용
        /// </summary>
        private void cmbHideSumType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // 초기화 완료 전 최초 발생
            if (e.RemovedItems.Count == 0)
            {
                // When the selection is first set during initialisation, RemovedItems is empty, so
                // nothing is saved or queried.
                return;
            }

            // Saves the new index and recomputes without forcing; the cache checks in
            // RefreshSumGridAll clear rows that are now hidden and fill rows that are now shown.
            m_cfgForm.SetValue("집계숨김설정Index", cmbHideSumType.SelectedIndex.ToString());
            RefreshSumGridAll(false,false);
        }

        #endregion

        #region "거래전표" 자료 그리드 기능 처리

        /// <summary>
        /// 마우스 더블 클릭시 편집, 상단 판매(혹은 매출) 갱신
        /// </summary>
        void dataview_RowDoubleClick(object sender, RowDoubleClickEventArgs e)
        {
            // Only a left double-click opens the line for editing.
            if(e.ChangedButton != MouseButton.Left)
            {
                return;
            }
            DataEdit();
        }

        /// <summary>
        /// 데이터 그리드 행의 포커스가 변경될 때마다 상단 집계 값 갱신
        /// </summary>
        private void dataGrid1_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {
            // int.MinValue means no row is focused, which happens while the table is being
            // replaced, so the summary is left alone.
            if (tableView1.FocusedRowHandle == int.MinValue)
            {
                // 일자 변경、새로운업체로 변경 [Calc Sheet에서 예외 발생 방지]
                return;
            }
            // Usually only the slip and day rows change when focus moves, because of the caches.
            RefreshSumGridAll(false, false);
        }

        // 수정 실행단축키(Enter) 처리
        private void dataGrid1_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Enter is consumed here and opens the focused line instead of reaching the grid's own
            // key handling.
            if (e.Key == Key.Return)
            {
                e.Handled = true;
                DataEdit();
            }
        }

        #region 그리드 선택 데이터 수정, 삭제

        /// <summary>
        /// 선택된 그리드 라인의 내용을 수정하기 위하여 입력폼으로 거래구분, 전표번호를 전달하여 줌.
        /// </summary>
        private void DataEdit()
        {
            // Needs a focused data row; a group header is mapped to a data row by
            // GetFocusedRowView.
            System.Data.DataRowView dtRow = GetFocusedRowView();
            if (dtRow == null)
            {
                return;
            }

            // midx identifies the slip and seq the line within it.
            int mi = (int)dtRow["midx"];
            int di = (int)dtRow["seq"];

            // The entry control is created for this slip and line.
            SaleSaveUC wnd = new SaleSaveUC(m_bizMode, mi, di);
            var w = ((MainWindow)Application.Current.MainWindow).MdiChildShow(wnd) as SaleSaveUC;
            if (w == null)
            {
                return;
            }

            // If an entry tab was already open, it is pointed at the chosen slip and line instead.
            if (w != wnd)
            {
                w.RefreshDataTable(mi, di);
            }
        }

        /// <summary>
        /// 화면 전표를 관리할 Detail 인덱스가 쿼리되어 있지 않을 시 의미없는 값. 쿼리되어 있지 않은 자료는 OUTER JOIN 되어 쿼리된 것이 아니기 때문.
        /// </summary>
        /// <returns></returns>
        private int GetFocusedRowMidx()
        {
            // Negative handles (group rows, and no focus at all) give -1; unlike
            // GetFocusedRowView, group rows are not mapped.
            int res = dataGrid1.View.FocusedRowHandle;
            if (res < 0)
            {
                return -1;
            }
            DataRowView rv = dataGrid1.GetRow(res) as DataRowView;
            if (rv == null)
            {
                return -1;
            }
            return (int)rv.Row["midx"];
        }

        /// <summary>
        /// 포커스된 행의 DataRowView설 반환한다. (그룹화되었을 시 해당 행을 판단하지 못하여 데이터뷰행을 가져오지 못함.)
        /// </summary>
        /// <returns></returns>
        private DataRowView GetFocusedRowView()
        {
            // int.MinValue means no row is focused.
            int res = dataGrid1.View.FocusedRowHandle;
            if (res == int.MinValue)
            {
                return null;
            }
            if (dataGrid1.IsGroupRowHandle(res))
            {
                // A group header handle becomes a data row handle inside that group, so actions on
                // a header apply to one of its slip's lines.
                res = dataGrid1.GetDataRowHandleByGroupRowHandle(res);
            }
            // Null if the row is not a DataRowView, for example when the grid has no source.
            return dataGrid1.GetRow(res) as DataRowView;
        }

        private int GetRowMidx(int _rowHandle)
        {
            if (_rowHandle < 0)
			{
				return -1;
			}
			DataRowView rv = dataGrid1.GetRow(_rowHandle) as DataRowView;
			if (rv == null)
			{
				return -1;
			}
			return (int)rv.Row["midx"];
        }

        private DataRowView GetRowView(int _rowHandle)
        {
            if (_rowHandle < 0)
            {
                return null;
            }
            return dataGrid1.GetRow(_rowHandle) as DataRowView;
        }

        private bool IsValidDeleteMst(DataRow _dtRow)
        {
            return true;
        }

        /// <summary>
        /// 선택된 (체크된) 자료들의 삭제하며 표시된 합계정보도 삭제한다.
        /// </summary>
        /// <returns></returns>
        private int DeleteDetails()
        {
            // Works on the selected rows, not only the focused one.
            if (dataGrid1.SelectedItems.Count == 0)
            {
                (J3Main.Properties.Resources.MSG_DEL_SELECT).ShowInformation();
                return 0;
            }

            // Delete authority is checked against the entry screen's name and the mode.
            if (!GVar.Auth.CheckAuth(typeof(SaleSaveUC).Name, m_bizMode.ToString(), AuthorityType.DEL))
            {
                return 0;
            }

            string title = "선택삭제";
            string msg = string.Format("{0}\n\n({1}건 선택됨)", J3Main.Properties.Resources.MSG_DEL_YN, dataGrid1.SelectedItems.Count);
            // Asks for confirmation and shows how many rows are selected.
            if (MsgBox.ShowYesNo(msg, title, false) == MessageBoxResult.No)
            {
                return 0;
            }

            // Every selected row is checked before any is deleted. A row dated on or before the
            // last closing date, or one that has a tax invoice, stops the whole operation with
            // nothing deleted.
            foreach (DataRowView dtRow in dataGrid1.SelectedItems)
            {
                if ((DateTime)dtRow["dealdate"] <= GVar.ConfigDB.LastClosingDate)
                {
                    J3Main.Properties.Resources.MSG_DATA_CLOSED.ShowInformation();
                    return 0;
                }
                if (dtRow["taxno"] != DBNull.Value)
                {
                    "(세금)계산서가 발행된 전표는 삭제를 할 수 없습니다.".ShowInformation();
                    return 0;
                }
            }

            // Two parallel arrays keep each selected row's two key values at the same index.
            string[] keyArr = new string[dataGrid1.SelectedItems.Count];
            string[] keyArr2 = new string[dataGrid1.SelectedItems.Count];

            int i = -1;
            foreach (DataRowView dtRow in dataGrid1.SelectedItems)
            {
                i++;
                keyArr[i] = dtRow[m_dbDet.KeyField].ToString();
                keyArr2[i] = dtRow[m_dbDet.KeyField2].ToString();
            }

            MjWpfForms.ProgressDialog prgDlg = null;
            // A progress dialog is shown only when more than one row is deleted.
            if (keyArr2.Length > 1)
            {
                prgDlg = new ProgressDialog();
                prgDlg.Show(this.Owner, "삭제중...", keyArr2.Length);
            }

            int cnt = 0;

            // Each row is validated and deleted in turn; the first failure returns the count so
            // far, and rows already deleted stay deleted.
            for (int i_ = 0; i_ < keyArr2.Length; i_++)
            {
                if (!m_dbDet.IsValidDelete(keyArr[i_].ToString(), keyArr2[i_]))
                {
                    if (m_dbDet.LastInvalidErrMessage != string.Empty)
                    {
                        MessageBox.Show(m_dbDet.LastInvalidErrMessage);
                    }
                    else
                    {
                        MessageBox.Show("알수 없는 오류 발생!");
                    }
                    return cnt;
                }

                // Returns at once if the detail helper reports that the delete failed.
                if (!m_dbDet.DeleteRow(keyArr[i_].ToString(), keyArr2[i_], true))
                {
                    return cnt;
                }
                cnt++;
                // Rows.Find uses the two-column primary key set in RefreshSheet. The deleted row
                // is logged and then removed from the local table, so the count below sees only
                // the lines that remain.
                System.Data.DataRow dr = m_dtTableMain.Rows.Find(new object[] { keyArr[i_], keyArr2[i_] });
                m_dbDet.WriteDeletedLog(dr, dr);
                m_dtTableMain.Rows.Remove(dr);
                if (prgDlg != null)
                {
                    prgDlg.Increase();
                }
            }

            // Master 전표내역 삭제 (중복처리 피하기 위해 Distinct 수행)
            string[] distinctMidx = keyArr.Distinct().ToArray();
            // Each distinct master is handled once. If none of its lines remain in m_dtTableMain,
            // the empty master is deleted; otherwise its modification time and user are updated.
            for (int j = 0; j < distinctMidx.Length; j++)
            {
                int midx = int.Parse(distinctMidx[j]);
                if ((int)m_dtTableMain.Compute("COUNT(midx)", "midx=" + distinctMidx[j]) == 0)
                {
                    m_dbMst.DeleteEmptyMaster(midx);
                }
                else
                {
                    // 마스터테이블 데이터 작성-수정시간 기록
                    m_dbMst.UpdateDataTimeOnly(midx, GVar.LoginUser.UserCode);
                }
            }

            // Closes the progress dialog on the normal path.
            if (prgDlg != null)
            {
                prgDlg.Close();
            }

            // After any deletion, every summary row is queried again.
            if (cnt > 0)
            {
                // 합계집계 갱신
                RefreshSumGridAll(true, false);
            }

            return cnt;
        }

        #endregion

        #endregion

        /// <summary>
        /// Optional startup values for the screen: a day ("yyyy-MM-dd") or month ("yyyy-MM") date,
        /// and a customer.
        /// </summary>
        public class Params
        {
            /// <summary>
            /// 일단위(2012-10-10), 월단위(2012-10) 1일자로 조회(2012-10-01)
            /// </summary>
            public string DealYearMonth { get; set; }
            /// <summary>
            /// 0 means no preset customer.
            /// </summary>
            public int CustomerCode { get; set; }
            public string CustomerName { get; set; }

            /// <summary>
            /// Defaults are empty rather than null, so InitControls can test DealYearMonth and
            /// CustomerCode directly.
            /// </summary>
            public Params()
            {
                this.DealYearMonth = string.Empty;
                this.CustomerCode = 0;
                this.CustomerName = string.Empty;
            }
        }
    }
}
