/*
 * Runs a point-of-sale sales window that builds a sale slip from scanned, searched or hot-key
 * products, prices and discounts each line, and records it in the sale_m master and sale_d detail
 * tables. Most methods branch on MasterIndex: while it is -1 the slip lives only in m_dtTableDet
 * and edits are recalculated in memory, and once a master is inserted each edit is written at once
 * through InsertDetail, UpdateDetail and the delete helpers. RefreshDataTable loads a slip in a
 * fixed order, and the receive-table flags m_bRecved, m_iRecvState and m_bCredit decide which
 * controls stay usable.
 */
using System;
using System.IO;
using System.Data;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using DevExpress.Xpf.Grid;
using MjLib;
using J3Main.BaseClasses;
using J3Main.DbObject;
using J3Main.Modules;
using J3Main.UserControls;
using MjWpfControls;
using MjWpfForms;
using DevExpress.Xpf.Editors.Settings;

namespace J3Main
{
    /// <summary>
    /// PosWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class PosWindow : Window
    {
        //mst, det 에 해당하는 테이블명
        private readonly string MST_TABLE_NAME;
        /// <summary>
        /// Detail table read by RefreshSheet; the master table name above is read by LoadMaster.
        /// Both are fixed to the sales tables in the constructor.
        /// </summary>
        private readonly string DET_TABLE_NAME;

        //DB
        private SaleMstTable m_dbMst;
        /// <summary>
        /// Detail-table object, used for validation, insert, update, delete and the delete log of
        /// lines; its KeyField2 names the column whose value locates a line when it is deleted.
        /// </summary>
        private SaleDetTable m_dbDet;
        /// <summary>
        /// Holds the master row of the slip on screen. LoadMaster replaces it on every load, and
        /// NewMaster empties it and adds a fresh default row for a new slip.
        /// </summary>
        private DataTable m_dtTableMst;
        /// <summary>
        /// The grid's ItemsSource and the in-memory copy of every line of the slip. RefreshSheet
        /// swaps in a new table keyed on seq, so DataRow references taken before a refresh point
        /// into the disposed table.
        /// </summary>
        private DataTable m_dtTableDet;
        /// <summary>
        /// The master row being edited; InsertMaster reads the new midx back from it, UpdateMaster
        /// writes single fields from it, and detail inserts and updates pass it along with each
        /// line.
        /// </summary>
        private DataRow m_dtRowMst;
        /// <summary>
        /// Customer row loaded by RefreshCustomerInfo with price_no, dcrate, charge_code,
        /// charge_name and vattype. ClearCustomerInfo sets it to null, and AddNewRow and
        /// InputProduct read it directly, so a customer must be loaded before lines are added.
        /// </summary>
        private DataRow m_dtRowCust;
        /// <summary>
        /// Form-level user configuration handed to the shared window load and close routines; its
        /// ID keys the grid layout configuration below.
        /// </summary>
        private IConfigManager m_cfgForm;
        private IConfigManager m_cfgGrid;
        /// <summary>
        /// True after NewMaster builds a blank slip and false once LoadMaster opens a saved one;
        /// the delete and VAT handlers only stamp data_updated on the master while it is false.
        /// </summary>
        private bool m_isNewMaster;
        /// <summary>
        /// True only while RefreshMaster runs (its finally block resets it), so
        /// UpdateMasterCommonTextBox does not write remarks back while they are being filled from
        /// the database.
        /// </summary>
        private bool m_isRefreshMaster;
        /// <summary>
        /// Text copy of the master's midx, taken in RefreshMaster whenever a saved or just-inserted
        /// master is shown.
        /// </summary>
        private string m_sMidx;

        // Declare the scale values to be used in calculations.
        private double orginalWidth;
        /// <summary>
        /// Design height captured in the constructor before any resize; ChangeSize divides the
        /// current size by this and the width above to get the scale factors.
        /// </summary>
        private double originalHeight;

        // Declare the ScaleTransform that will be applied to transform.
        private ScaleTransform m_scale = new ScaleTransform();

        /// <summary>
        /// Rows returned by the product find window or by InputProd_Pos's query; InputProduct reads
        /// code, qty, packqty, the three prices and tax_yn from each row.
        /// </summary>
        private DataTable m_prodFindedTable;

        //입금(수금) 데이터 구분
        private int m_iReceiveType;

        //마감여부
        private bool m_isClosedData;

        //미수금 입금인지?
        private bool m_bRecved;

        //미수금 입금 상태(미수금입금가능건, 작업중, 입금취소가능건)
        private int m_iRecvState;

        //단가를 변경하기 위해 수량으로 나눌 것인지?
        private bool m_bSplitPrice;

        //포인트 사용 여부 - 환경값에서 사용 체크되고 포인트 정보에 적립정보가 등록되어 있을 경우 true
        private bool m_bPointUseYn;

        //고객포인트적립구분코드
        private int m_iPointIndex;

        //POS 기본고객
        private string m_sBaseCcode;

        //현재 고객
        private string m_sCurrentCcode;

        //창고검생창 저장여부
        private bool m_bStoreHousesSaveYn;

        //POS종료시처리
        private int m_iPosCloseType;

        //세금계산서 발행유무
        private int m_itaxIssuedType;

        //근무교대 키 (InitWorkShift : 로그인 사용자/사업장의 최근 근무)
        private int m_iWorkKey;

        //할인 필드 사용 여부
        private bool m_DcFieldUse;

        //POS 고객화면
        private PosViewWindow m_WinView;

        //POS 핫키관련
        private string[] m_sHotKey;
        /// <summary>
        /// Set by sHotKeyDown after a hot key fills the input and starts a search;
        /// txtInput_TextChanged consumes it to clear the letter the same key press then types into
        /// the box.
        /// </summary>
        private bool m_bHotKeyYn;

        //외상처리?
        private bool m_bCredit;

        #region 프로퍼티, 멤버 변수
        // 전표 인덱스 (애플리케이션스 인덱스가 -1이면 신규 등록 중임. 1 이상이면 등록된 전표를 보여주고 있는 상황)
        public int MasterIndex { get; private set; }

        //합계
        private double[] m_total = new double[6];
        #endregion

        // ctor
        public PosWindow(int _masterIndex)
        {
            // Runs first so the named controls exist before any field below touches them.
            InitializeComponent();

            // Holds the slip requested by the caller until Window_Loaded hands it to
            // RefreshDataTable; -1 opens an empty new slip.
            this.MasterIndex = _masterIndex;
            m_isClosedData = false;
            m_itaxIssuedType = 0;
            // Receive type 0 means MasterIndex is a sale midx; 1 means it is a receive nidx for an
            // unpaid-balance receipt (see RefreshDataTable and SetPrintRcpt).
            m_iReceiveType = 0;

            this.MST_TABLE_NAME = "sale_m";
            this.DET_TABLE_NAME = "sale_d";
            // Both table objects work on the shared GVar.Db in sales mode, matching the sale_m and
            // sale_d names set just above.
            this.m_dbMst = new SaleMstTable(GVar.Db, BizMode.SALE);
            this.m_dbDet = new SaleDetTable(GVar.Db, BizMode.SALE);

            // User configuration is keyed by the class name, and the grid configuration by that
            // configuration's ID, so grid layout is stored per form.
            this.m_cfgForm = GMod.GetUserConfig(this.GetType().Name, BizConfigLocation.UserConfig);
            this.m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());

            // Empty string means no POS base customer; InitBaseCustomer fills it during load and
            // NewMaster tests it against "".
            m_sBaseCcode = "";

            // Width and Height here are the XAML values before the window is shown or maximized,
            // and serve as the 1.0 reference for scaling.
            orginalWidth = this.Width;
            originalHeight = this.Height;

            // Twenty-seven slots so letters A to Z map straight to indexes 1 to 26; slot 0 is left
            // unused by both LoadHotKey and sHotKeyDown.
            m_sHotKey = new string[27];
            m_bHotKeyYn = false;
        }

        /// <summary>
        /// Builds the screen in a fixed order: shared load checks, customer display, storehouse
        /// combo, scaling, controls, slip data, work shift and hot keys. Each step that reports
        /// failure closes the window and stops the rest.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // When the shared load routine refuses the window (its result decides), nothing else
            // is set up.
            if (!GMod.WindowLoadedCommon(this, this.m_cfgForm))
            {
                Close();
                return;
            }

            //고객화면띄우기 처리
            if (GMod.GetUserConfig("PosSetUpWindow", BizConfigLocation.UserConfig).GetValue("POS_고객표시화면띄우기", false.ToString()) == true.ToString())
            {
                // The customer display is opened before any data loads, so later PosViewSync calls
                // find the window and mirror the grid and totals into it.
                PosViewDisPlay();
            }

            // Storehouse changes stay unsaved until the grid's current-row handler turns this flag
            // on, so filling the combo below cannot trigger a bulk storehouse update.
            m_bStoreHousesSaveYn = false;
            txtStock.Text = "0";
            // Each figure has a masked twin set through Password; both are zeroed so whichever one
            // InitFormConfig shows starts at 0.
            txtStockBack.Password = "0";
            txtPoint.Text = "0";
            txtPointBack.Password = "0";

            //포인트 사용여부 - 환경값에서 사용 체크되고 포인트 정보에 적립정보가 등록되어 있을 경우 true
            m_bPointUseYn = GVar.ConfigDB.AddonPointManage;

            //창고 셋팅
            FillComboBoxUtil.Fill(this.cmbStoreHouses
                    , StoreHousesTable.GetFillComboBoxData(GVar.LoginUser.OfficeCode, "")
                    , FillComboBoxUtil.TopItemType.NONE, GVar.LoginUser.StoreHouseCode
                    );

            // With OptFixUserStore set the combo stays locked on the login user's storehouse;
            // ButtonsEnabled reapplies the same lock each time it runs.
            if (GVar.ConfigDB.OptFixUserStore)
            {
                this.cmbStoreHouses.IsEnabled = false;
            }
            else
            {
                this.cmbStoreHouses.IsEnabled = true;
            }

            //트레이에서 열었을 경우
            if (this.WindowState == WindowState.Maximized)
            {
                // The SizeChanged handler is attached only below, so a window that is already
                // maximized gets its scale applied here directly from its actual size.
                ChangeSize(this.ActualWidth, this.ActualHeight);
            }

            // Attached after the first scale so every later resize rescales the content.
            this.SizeChanged += new SizeChangedEventHandler(Window_SizeChanged);

            //Form 컨트롤 초기화
            if (!this.InitControls())
            {
                this.Close();
                return;
            }

            //데이터 가져오기
            var tempMasterIndex = MasterIndex;
            // MasterIndex is set to -1 first because ClearScreen, the first step of
            // RefreshDataTable, reads m_dtTableDet.Rows when MasterIndex is not -1, and that table
            // is still null here; it also keeps the slip being opened from being treated as an
            // empty one to discard.
            MasterIndex = -1;
            if (!RefreshDataTable(tempMasterIndex))
            {
                this.Close();
                return;
            }

            //초기_작업마감 Null(오늘작업시작)일 경우 처리
            InitWorkShift();

            // The input box takes focus so scanning or typing can start at once.
            txtInput.Focus();

            //변경 단축키 LOAD
            LoadHotKey();
        }

        /// <summary>
        /// Prepares the customer search, the grid and the configuration-driven layout, in that
        /// order, and returns true to Window_Loaded.
        /// </summary>
        private bool InitControls()
        {
            //고객 검색창 초기화
            var p = new CustomersFindWindow.Params("");
            // The customer search may register new customers and searches in sales mode.
            p.IsAllowAddNew = true;
            p.BizMode = BizMode.SALE;
            this.fbCustomer.Parms = p;

            //그리드 초기화
            InitSpread();

            //POS 기본고객 셋팅
            InitBaseCustomer();

            //폼 환경 초기화
            InitFormConfig();

            return true;
        }

        /// <summary>
        /// Reads the POS base customer code and makes it both the base and the current customer; ""
        /// means none is configured, which InitBaseCustomer_View handles after the window is drawn.
        /// </summary>
        private void InitBaseCustomer()
        {
            string sBaseCcode = "";

            //기본고객코드 가져오기
            sBaseCcode = CustomersTable.GetPosBaseCCode();
            m_sBaseCcode = sBaseCcode;
            m_sCurrentCcode = sBaseCcode;
        }

        /// <summary>
        /// Acts only when no base customer is configured: it offers the customer search and, if a
        /// customer is picked, stores it and shows it in the customer box.
        /// </summary>
        private void InitBaseCustomer_View()
        {
            string sBaseCcode = "";

            if (m_sBaseCcode == "")
            {
                if (MsgBox.ShowYesNo("POS로 매출발생시 기본으로 사용 될 고객명이\n\n" +
                                    "지정되어 있지 않습니다.\n\n고객검색창을 호출하여 신규로 등록 또는 " +
                                    "선택 할 수 있습니다.\n\n고객검색창을 호출하시겠습니까?", "POS 기본고객 지정") == MessageBoxResult.Yes)
                {
                    // The search returns "" when nothing is chosen, which leaves the configuration
                    // and the customer box untouched below.
                    sBaseCcode = BaseCustSearch();
                    //환경설정에 저장
                    if (sBaseCcode != "")
                    {
                        // Stored under "POS_CCODE_" plus the office code in both the user
                        // configuration and GVar.ConfigDB, so each office keeps its own base
                        // customer; office 3 uses the key POS_CCODE_3.
                        GMod.GetUserConfig("PosSetUpWindow", BizConfigLocation.UserConfig).SetValue("POS_CCODE_" + GVar.LoginUser.OfficeCode.ToString(), sBaseCcode);
                        GVar.ConfigDB.SetValue("POS_CCODE_" + GVar.LoginUser.OfficeCode.ToString(), sBaseCcode);
                    }
                }

                //POS 기본고객 셋팅
                m_sBaseCcode = sBaseCcode;
                m_sCurrentCcode = sBaseCcode;
                // The customer box and customer row are only filled when a code was actually
                // chosen or already present.
                if (m_sBaseCcode != "")
                {
                    // comp_alias is looked up for the display text; int.Parse keeps the code in
                    // the query strictly numeric.
                    this.fbCustomer.SetTextCode(m_sBaseCcode, GVar.Db.ExecuteScalar("SELECT comp_alias FROM customers WHERE code = " + int.Parse(m_sBaseCcode), false));
                    // Loads price number, discount rate, VAT type and balances, which pricing
                    // needs before any product is added.
                    RefreshCustomerInfo(this.fbCustomer.GetCodeToInt(0));
                }
            }
        }
        /// <summary>
        /// Opens the customer find window limited to the login office and returns the chosen row's
        /// code as text, or "" when the window returns no row.
        /// </summary>
        private string BaseCustSearch()
        {
            string ReturnValue = "";

            CustomersFindWindow.Params p = new CustomersFindWindow.Params(string.Empty);
            p.IsAllowAddNew = true;
            p.Ocode = GVar.LoginUser.OfficeCode;
            p.BizMode = BizMode.SALE;
            p.IsAllowAddNew = true;

            var po = new CustomersTable.DataFind();
            DataRow dtRow = TableBase.ShowFindWindow(po, p, Window.GetWindow(this));
            if (dtRow != null)
            {
                ReturnValue = dtRow["code"].ToString();
            }
            return ReturnValue;
        }

        //폼 환경 초기화
        private void InitFormConfig()
        {
            //폼 배경색 설정
            DevExpress.Xpf.Core.ThemeManager.SetThemeName(this.fbCustomer, "Default");

            // Reset to false here; Proc_PriceEdit only divides an entered amount by the line
            // quantity when this flag is true.
            m_bSplitPrice = false;

            //재고
            if (GMod.GetUserConfig("PosSetUpWindow", BizConfigLocation.UserConfig).GetValue("POS_재고보기", false.ToString()) == false.ToString())
            {
                // Option values are compared as the strings "True"/"False", so a missing key
                // counts as "False". Hiding swaps in the masked twin rather than blanking the
                // figure, and the twin keeps receiving the same value.
                this.txtStock.Visibility = Visibility.Hidden;
                this.txtStockBack.Visibility = Visibility.Visible;
            }
            else
            {
                this.txtStock.Visibility = Visibility.Visible;
                this.txtStockBack.Visibility = Visibility.Hidden;
            }

            //합계
            if (GMod.GetUserConfig("PosSetUpWindow", BizConfigLocation.UserConfig).GetValue("POS_합계보기", false.ToString()) == false.ToString())
            {
                // Controls whether the grid's footer row with the summaries from InitSpread is
                // shown.
                this.dataview.ShowTotalSummary = false;
            }
            else
            {
                this.dataview.ShowTotalSummary = true;
            }

            //미수금
            if (GMod.GetUserConfig("PosSetUpWindow", BizConfigLocation.UserConfig).GetValue("POS_미수금숨김", false.ToString()) == false.ToString())
            {
                // The unpaid balance shows unless POS_미수금숨김 is "True", in which case both balance
                // boxes switch to their masked twins.
                this.txtBalance.Visibility = Visibility.Visible;
                this.txtBalnLast.Visibility = Visibility.Visible;
                this.txtBalanceBack.Visibility = Visibility.Hidden;
                this.txtBalnLastBack.Visibility = Visibility.Hidden;
            }
            else
            {
                this.txtBalance.Visibility = Visibility.Hidden;
                this.txtBalnLast.Visibility = Visibility.Hidden;
                this.txtBalanceBack.Visibility = Visibility.Visible;
                this.txtBalnLastBack.Visibility = Visibility.Visible;
            }

            //포인트
            if (this.m_bPointUseYn)
            {
                // m_bPointUseYn is set in Window_Loaded before InitControls calls this method, so
                // that order decides which point field is visible.
                this.txtPoint.Visibility = Visibility.Visible;
                this.txtPointBack.Visibility = Visibility.Hidden;
            }
            else
            {
                this.txtPoint.Visibility = Visibility.Hidden;
                this.txtPointBack.Visibility = Visibility.Visible;
            }

            //할인필드 사용 유무
            if (GMod.GetUserConfig("PosSetUpWindow", BizConfigLocation.UserConfig).GetValue("POS_할인필드사용", false.ToString()) == false.ToString())
            {
                // m_DcFieldUse decides across the window whether discounts go into the dc column
                // or are folded into the unit price (InputProduct, Input_Enter, the discount
                // buttons, Proc_PriceDCAll).
                m_DcFieldUse = false;
                this.dataGrid.Columns.GetColumnByFieldName("dc").Visible = false;
                this.dataGrid.Columns.GetColumnByFieldName("dc").ShowInColumnChooser = false;
            }
            else
            {
                m_DcFieldUse = true;
                this.dataGrid.Columns.GetColumnByFieldName("dc").Visible = true;
                this.dataGrid.Columns.GetColumnByFieldName("dc").ShowInColumnChooser = true;
            }

            //POS종료시처리
            m_iPosCloseType = int.Parse(GMod.GetUserConfig("PosSetUpWindow", BizConfigLocation.UserConfig).GetValue("POS_종료시처리", "1").ToString());

            //세액재계산
            if (GMod.GetUserConfig("PosSetUpWindow", BizConfigLocation.UserConfig).GetValue("POS_세액재계산", false.ToString()) == false.ToString())
            {
                // With VAT recalculation off, the VAT type selector and the supply and VAT columns
                // are hidden; amounts are still split by the customer's VAT type.
                this.labVatType.Visibility = Visibility.Hidden;
                this.cmbVattype.Visibility = Visibility.Hidden;
                this.dataGrid.Columns.GetColumnByFieldName("sup_amt").Visible = false;
                this.dataGrid.Columns.GetColumnByFieldName("vat").Visible = false;
            }
            else
            {
                this.labVatType.Visibility = Visibility.Visible;
                this.cmbVattype.Visibility = Visibility.Visible;
                this.dataGrid.Columns.GetColumnByFieldName("sup_amt").Visible = true;
                this.dataGrid.Columns.GetColumnByFieldName("vat").Visible = true;
            }

            //>>할인기능숨김==============
            if (GMod.GetUserConfig("PosSetUpWindow", BizConfigLocation.UserConfig).GetValue("POS_할인기능숨김", false.ToString()) == true.ToString())
            {
                // The hide option always wins; otherwise the discount buttons follow m_bRecved,
                // and ButtonsEnabled applies the same rule again later.
                btnDCPct_M_Piece.IsEnabled = false;
                btnDCPct_P_Piece.IsEnabled = false;
                btnDCPct_P_Total.IsEnabled = false;
            }
            else
            {
                if (m_bRecved)
                {
                    btnDCPct_M_Piece.IsEnabled = false;
                    btnDCPct_P_Piece.IsEnabled = false;
                    btnDCPct_P_Total.IsEnabled = false;
                }
                else
                {
                    btnDCPct_M_Piece.IsEnabled = true;
                    btnDCPct_P_Piece.IsEnabled = true;
                    btnDCPct_P_Total.IsEnabled = true;
                }
            }


            // Asks the customer display, when open, to reapply its own layout settings.
            PosViewSync(5);
        }

        /// <summary>
        /// Applies the grid style with 30-pixel rows and size-18 font, then gives each numeric
        /// column and total box the decimal count configured for quantities, prices or amounts.
        /// </summary>
        private void InitSpread()
        {
            MjDataGridStyleBuilder ms = new MjDataGridStyleBuilder();
            ms.DefaultRowHeight = 30;
            ms.DefaultFontSzie = 18;
            this.dataGrid.SetMjStyle(this.m_cfgGrid, this, MjDataGrid.MjDataGridStyle.GRID_DEFAULT, ms);
            this.dataGrid.SetColumnTypeNumber("qty", GVar.ConfigDB.OptQtyDecNum, true, false, true);
            this.dataGrid.SetColumnTypeNumber("price", GVar.ConfigDB.OptPriceDecNum, true, false, true);
            this.dataGrid.SetColumnTypeNumber("sup_amt", GVar.ConfigDB.OptAmtDecNum, true, false, true);
            this.dataGrid.SetColumnTypeNumber("vat", GVar.ConfigDB.OptAmtDecNum, true, false, true);
            this.dataGrid.SetColumnTypeNumber("dc", GVar.ConfigDB.OptAmtDecNum, true, false, true);
            this.dataGrid.SetColumnTypeNumber("tot_amt", GVar.ConfigDB.OptAmtDecNum, true, false, true);
            // Footer sums for quantity and the amount columns, each rounded to its configured
            // decimals.
            this.dataGrid.AddTotalSummary("qty", GVar.ConfigDB.OptQtyDecNum);
            this.dataGrid.AddTotalSummary("sup_amt", GVar.ConfigDB.OptAmtDecNum);
            this.dataGrid.AddTotalSummary("vat", GVar.ConfigDB.OptAmtDecNum);
            this.dataGrid.AddTotalSummary("dc", GVar.ConfigDB.OptAmtDecNum);
            this.dataGrid.AddTotalSummary("tot_amt", GVar.ConfigDB.OptAmtDecNum);

            //텍스트박스 자릿수 제어
            this.txtTot.DecimalPlaces = GVar.ConfigDB.OptAmtDecNum;
            // The total and balance boxes use the amount decimal count; the stock and quantity
            // boxes below use the quantity decimal count.
            this.txtReturnTotal.DecimalPlaces = GVar.ConfigDB.OptAmtDecNum;
            this.txtTotAmt.DecimalPlaces = GVar.ConfigDB.OptAmtDecNum;
            this.txtTotDc.DecimalPlaces = GVar.ConfigDB.OptAmtDecNum;
            this.txtPayment.DecimalPlaces = GVar.ConfigDB.OptAmtDecNum;
            this.txtBalance.DecimalPlaces = GVar.ConfigDB.OptAmtDecNum;
            this.txtBalnLast.DecimalPlaces = GVar.ConfigDB.OptAmtDecNum;
            this.txtReturnTotal.DecimalPlaces = GVar.ConfigDB.OptAmtDecNum;
            this.txtStock.DecimalPlaces = GVar.ConfigDB.OptQtyDecNum;
            this.txtTotQty.DecimalPlaces = GVar.ConfigDB.OptQtyDecNum;
        }

        /// <summary>
        /// The view permission is checked only after the window is drawn, and failing it closes the
        /// window before the base customer prompt.
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            //담당자별 타업무 보기 권한 체크
            if (!GVar.Auth.CheckAuth(this.GetType().Name, AuthorityType.VIEW_OR_USE, false, true, true))
            {
                this.Close(); return;
            }

            // Runs after rendering so its prompt appears over the visible POS screen.
            InitBaseCustomer_View();
        }

        /// <summary>
        /// Closing order: CloseTrans may save or hold an unsaved slip first, so MasterIndex can
        /// change from -1 before the empty-slip check below.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            //화면 종료처리
            CloseTrans();

            if (MasterIndex != -1)
            {
                // A saved slip with at most one detail line is handed to DeleteEmptyMaster, the
                // same rule ClearScreen applies when leaving a slip.
                if (m_dtTableDet.Rows.Count <= 1)
                {
                    m_dbMst.DeleteEmptyMaster(MasterIndex);
                }
            }

            GMod.WindowClosingCommon(this, m_cfgForm);
            // The grid layout and window state are saved before the customer display is closed.
            dataGrid.MjSaveLayout();

            // Closes any open customer display window, found by type.
            PosViewClose();

            ((MainWindow)Application.Current.MainWindow).WindowState = WindowState.Maximized;
        }

        /// <summary>
        /// Maps function keys to toolbar buttons: F2 new sale, F3 find slip, F4 delete line
        /// (Shift+F4 all lines), F5 cash, F6 card, F7 quantity, F8 hold, F9 hold search, F11 price,
        /// F12 complex payment, Esc close.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.F2:
                    // Any modifier makes the key fall through unhandled, so Ctrl or Alt
                    // combinations reach the focused control.
                    if (e.KeyboardDevice.Modifiers != ModifierKeys.None) break;
                    ControlsUtil.PerformClick(this.btnNewSale);
                    e.Handled = true;
                    break;
                case Key.F3:
                    if (e.KeyboardDevice.Modifiers != ModifierKeys.None) break;
                    ControlsUtil.PerformClick(this.btnFindSlip);
                    e.Handled = true;
                    break;
                case Key.F4:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(this.btnDelRow);
                        e.Handled = true;
                    }
                    else if (e.KeyboardDevice.Modifiers == ModifierKeys.Shift)
                    {
                        // Shift+F4 is the only modified key that is mapped; it deletes all lines
                        // instead of the focused one.
                        ControlsUtil.PerformClick(this.btnDelAll);
                        e.Handled = true;
                    }
                    break;
                case Key.F5:
                    if (e.KeyboardDevice.Modifiers != ModifierKeys.None) break;
                    ControlsUtil.PerformClick(this.btnPay_P);
                    e.Handled = true;
                    break;
                case Key.F6:
                    if (e.KeyboardDevice.Modifiers != ModifierKeys.None) break;
                    ControlsUtil.PerformClick(this.btnPay_C);
                    e.Handled = true;
                    break;
                case Key.F7:
                    if (e.KeyboardDevice.Modifiers != ModifierKeys.None) break;
                    ControlsUtil.PerformClick(this.btnQntCng);
                    e.Handled = true;
                    break;
                case Key.F8:
                    if (e.KeyboardDevice.Modifiers != ModifierKeys.None) break;
                    ControlsUtil.PerformClick(this.btnSaleHold);
                    e.Handled = true;
                    break;
                case Key.F9:
                    if (e.KeyboardDevice.Modifiers != ModifierKeys.None) break;
                    ControlsUtil.PerformClick(this.btnSaleHoldSearch);
                    e.Handled = true;
                    break;
                case Key.F11:
                    if (e.KeyboardDevice.Modifiers != ModifierKeys.None) break;
                    ControlsUtil.PerformClick(this.btnPriceCng);
                    e.Handled = true;
                    break;
                case Key.F12:
                    if (e.KeyboardDevice.Modifiers != ModifierKeys.None) break;
                    ControlsUtil.PerformClick(this.btnPay_Complex);
                    e.Handled = true;
                    break;
                case Key.Escape:
                    if (e.KeyboardDevice.Modifiers != ModifierKeys.None) break;
                    ControlsUtil.PerformClick(this.btnClose);
                    e.Handled = true;
                    break;
                default:
                    break;
            }
        }
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// 전표 인덱스에 해당한 전표 데이터 리프레시
        /// </summary>
        /// <param name="_masterIndex"></param>
        /// <returns></returns>
        public bool RefreshDataTable(int _masterIndex)
        {
            // ClearScreen runs while MasterIndex still names the previous slip, so that slip can
            // be discarded if it has at most one line.
            ClearScreen();

            //index -1 : 신규등록, 1~ 현재 보유중인 장부 index
            if (m_iReceiveType == 0)
            {
                // Receive type 0 loads the sale whose midx was passed in.
                this.MasterIndex = _masterIndex;
            }
            else
            {
                // For an unpaid-balance receipt the passed index is a receive nidx, not a sale
                // midx, so the master and detail are loaded as a blank new slip (-1) first.
                this.MasterIndex = -1;
            }

            //전표 Master Table 에서 전표Index에 해당하는 마스터 정보 읽어서 아래 Refrsh함수에 지정
            if (!LoadMaster())
            {
                return false;
            }

            // 마스터 정보 화면에 보여주기
            if (!RefreshMaster(false))
            {
                return false;
            }

            // 디테일 정보 화면에 보여주기
            if (!RefreshSheet())
            {
                return false;
            }

            if (m_iReceiveType == 1)
            {
                // After the blank load, MasterIndex takes the receive nidx, RefreshSheetMisu reads
                // that receipt into a single display line, and the customer box is locked.
                this.MasterIndex = _masterIndex;
                RefreshSheetMisu();
                this.fbCustomer.IsEnabled = false;
            }
            return true;
        }

        /// <summary>
        /// 마스터 전표 테이블에서 마스터 전표 인덱스에 맞는 데이터 읽어오기
        /// </summary>
        /// <returns></returns>
        private bool LoadMaster()
        {
            //mst
            StringBuilder sb = new StringBuilder();
            // Creator and updater names come from two inner joins on employees, so a master whose
            // creator or updater code has no employee row returns no rows and is reported as not
            // found.
            sb.Append("select s.*");
            sb.Append(", e1.name AS data_updater_name, e2.name AS data_creator_name");
            sb.AppendFormat(" from {0} as s", MST_TABLE_NAME);
            sb.Append(" inner join employees as e1 on s.data_updater=e1.code");
            sb.Append(" inner join employees as e2 on s.data_creator=e2.code");
            // With MasterIndex -1 the query returns no rows but still gives the column schema that
            // NewMaster fills in.
            sb.AppendFormat(" where s.midx = {0}", MasterIndex);
            string sql = sb.ToString();
            // The previous table is disposed and the row reference dropped before the new query
            // replaces them.
            if (m_dtTableMst != null)
            {
                m_dtRowMst = null;
                m_dtTableMst.Dispose();
            }
            m_dtTableMst = GVar.Db.GetDataTable(sql);
            // Pushes the customer name to the customer display.
            PosViewSync(1);
            if (m_dtTableMst == null)
            {
                return false;
            }

            if (this.MasterIndex == -1)
            {
                //신규등록
                NewMaster();
            }
            else
            {
                m_isNewMaster = false;
                if (m_dtTableMst.Rows.Count == 0)
                {
                    // A saved index with no matching master row stops the load, and
                    // RefreshDataTable returns false.
                    MessageBox.Show(string.Format("해당 전표를 찾을 수 없습니다.(전표번호:{0})", MasterIndex));
                    return false;
                }

                m_dtRowMst = m_dtTableMst.Rows[0];
                // Only a saved slip is checked against the receive table; a new slip keeps the
                // flags ClearScreen reset.
                ReceiveCheck();
            }

            return true;
        }

        /// <summary>
        /// 입금내역 확인
        /// </summary>
        private void ReceiveCheck()
        {
            string sSql = string.Empty;

            // Reset first so a sale without receipts ends at state 0.
            m_iRecvState = 0;

            //매출내역에 입금내역 존재유무
            sSql = "select count(*) as cnt from receive where dealidx = " + MasterIndex;
            // Any receive row whose dealidx is this sale marks it as received, which locks editing
            // in ButtonsEnabled.
            if (double.Parse(GVar.Db.ExecuteScalar(sSql, false).ToString()) > 0)
            {
                m_bRecved = true;
                //입금내역이 존재하면 해당 매출내역의 마감구분을 확인
                //마감구분 0 이면 'n'이고, receive테이블에서 해당매출구분으로 레코드셋을 가져왔을 때 비고란이 null 이면 'n'
                sSql = " select cancel_flag, total from receive ";
                sSql = sSql + " where dealidx = " + MasterIndex;
                sSql = sSql + " group by cancel_flag, total";
                sSql = sSql + " order by cancel_flag ";

                // Rows are grouped and sorted by cancel_flag, so the first row has the lowest
                // flag: 0 gives state 1 and anything else gives state 2. With flags 0 and 1 both
                // present, the first row is 0 and the state is 1.
                var dtTable = GVar.Db.GetDataTable(sSql);
                if (dtTable != null && dtTable.Rows.Count > 0)
                {
                    if (int.Parse(dtTable.Rows[0]["cancel_flag"].ToString()) == 0)
                    {
                        m_iRecvState = 1;
                    }
                    else
                    {
                        m_iRecvState = 2;
                    }

                    // A zero total on that first row marks a credit sale, and m_bCredit later
                    // re-enables the payment and receipt buttons.
                    if ((double)dtTable.Rows[0]["total"] == 0)
                    {
                        m_bCredit = true;
                    }
                    else
                    {
                        m_bCredit = false;
                    }
                }


                dtTable = null;

                //거스름돈
                sSql = " select IIF(ISNULL(sum(a.changemoney)), 0, sum(a.changemoney)) as `money` from receive as a ";
                // Change money is summed over every receipt of the sale, with IIF/ISNULL turning
                // an empty sum into 0; 1500 shows as "1,500".
                sSql = sSql + " where a.dealidx = " + MasterIndex;

                dtTable = GVar.Db.GetDataTable(sSql);

                if (dtTable != null && dtTable.Rows.Count > 0)
                {
                    txtReturnTotal.Text = string.Format("{0:#,##0.#####}", double.Parse(dtTable.Rows[0]["money"].ToString()));
                }
                else
                {
                    txtReturnTotal.Text = "0";
                }
            }
            else
            {
                m_bRecved = false;
                m_iRecvState = 0;
                this.txtReturnTotal.Text = "0";
            }

            // Applies the flags just set to the buttons and inputs.
            ButtonsEnabled();

        }

        /// <summary>
        /// Later assignments override earlier ones: the base state follows m_bRecved, state 2 then
        /// re-enables payment and disables receipt printing, and m_bCredit finally re-enables
        /// payment and receipt printing. SetDateIsEnable runs last.
        /// </summary>
        private void ButtonsEnabled()
        {
            this.btnPay_C.IsEnabled = !m_bRecved;
            this.btnPay_P.IsEnabled = !m_bRecved;
            this.btnPay_Complex.IsEnabled = !m_bRecved;
            this.btnPrnRcpt.IsEnabled = m_bRecved;
            this.btnSaleHold.IsEnabled = !m_bRecved;
            this.btnSaleHoldSearch.IsEnabled = !m_bRecved;

            // State 2 means the first receipt row carries a non-zero cancel flag, so payment is
            // allowed again and receipt printing is not.
            if (m_iRecvState == 2)
            {
                this.btnPay_C.IsEnabled = true;
                this.btnPay_P.IsEnabled = true;
                this.btnPay_Complex.IsEnabled = true;
                this.btnPrnRcpt.IsEnabled = false;
            }

            this.btnPlus.IsEnabled = !m_bRecved;
            this.btnMinus.IsEnabled = !m_bRecved;
            this.btnDelRow.IsEnabled = !m_bRecved;
            this.btnDelAll.IsEnabled = !m_bRecved;
            this.txtInput.IsEnabled = !m_bRecved;
            if (m_bRecved == true)
            {
                // A received slip shows a fixed message in the input box; otherwise the box is
                // emptied, so calling this method also wipes any typed input.
                this.txtInput.Text = "입 력 불 가";
            }
            else
            {
                this.txtInput.Text = "";
            }

            this.btnNumPadEnter.IsEnabled = !m_bRecved;
            this.btnNumPadBack.IsEnabled = !m_bRecved;
            this.btnNumPad0.IsEnabled = !m_bRecved;
            this.btnNumPad1.IsEnabled = !m_bRecved;
            this.btnNumPad2.IsEnabled = !m_bRecved;
            this.btnNumPad3.IsEnabled = !m_bRecved;
            this.btnNumPad4.IsEnabled = !m_bRecved;
            this.btnNumPad5.IsEnabled = !m_bRecved;
            this.btnNumPad6.IsEnabled = !m_bRecved;
            this.btnNumPad7.IsEnabled = !m_bRecved;
            this.btnNumPad8.IsEnabled = !m_bRecved;
            this.btnNumPad9.IsEnabled = !m_bRecved;
            this.btnNumPadt.IsEnabled = !m_bRecved;
            this.btnNumPadtt2.IsEnabled = !m_bRecved;

            this.dtpTradeDate.IsEnabled = !m_bRecved;
            this.cmbStoreHouses.IsEnabled = !m_bRecved;
            // The fixed-storehouse option overrides the received state and keeps the combo locked.
            if (GVar.ConfigDB.OptFixUserStore)
            {
                this.cmbStoreHouses.IsEnabled = false;
            }
            this.cmbVattype.IsEnabled = !m_bRecved;
            this.txtRemarks.IsEnabled = !m_bRecved;

            // The discount-hide option overrides the received state, as in InitFormConfig.
            if (GMod.GetUserConfig("PosSetUpWindow", BizConfigLocation.UserConfig).GetValue("POS_할인기능숨김", false.ToString()) == true.ToString())
            {
                this.btnDCPct_M_Piece.IsEnabled = false;
                this.btnDCPct_P_Piece.IsEnabled = false;
                this.btnDCPct_P_Total.IsEnabled = false;
            }
            else
            {
                this.btnDCPct_M_Piece.IsEnabled = !m_bRecved;
                this.btnDCPct_P_Piece.IsEnabled = !m_bRecved;
                this.btnDCPct_P_Total.IsEnabled = !m_bRecved;
            }

            this.btnPriceCng.IsEnabled = !m_bRecved;
            this.btnQntCng.IsEnabled = !m_bRecved;
            this.btnProdHotKey.IsEnabled = !m_bRecved;
            this.btnProd.IsEnabled = !m_bRecved;

            // A credit sale keeps payment and receipt printing available even though it is marked
            // received.
            if (m_bCredit)
            {
                this.btnPay_C.IsEnabled = true;
                this.btnPay_P.IsEnabled = true;
                this.btnPay_Complex.IsEnabled = true;
                this.btnPrnRcpt.IsEnabled = true;
            }


            // The date picker's state depends on m_bRecved and the date check box, so it is set
            // after the flags are settled.
            SetDateIsEnable();
        }

        /// <summary>
        /// 신규등록 처리 - 디테일 그리드는 비우지 않음.
        /// </summary>
        private void NewMaster(int _ccode = 0)
        {
            // Marks the slip as new before the customer box and master row are rebuilt.
            m_isNewMaster = true;

            // With a base customer configured, the customer box shows either the base customer or,
            // under POS_고객유지, the customer of the previous slip.
            if (m_sBaseCcode != "")
            {
                //그전 고객이 POSBASE고객일 경우 기본고객, baseCustomer, currentCustomer 정보명 동일
                if (m_sBaseCcode == m_sCurrentCcode)
                {
                    // The previous slip used the base customer, so the base customer is shown
                    // again.
                    this.fbCustomer.SetTextCode(m_sBaseCcode, GVar.Db.ExecuteScalar("SELECT comp_alias FROM customers WHERE code = " + int.Parse(m_sBaseCcode), false));
                }
                else
                {
                    //그전고객이 POSBASE고객이 아닐경우 고객유지 옵션확인 후 처리
                    if (GMod.GetUserConfig("PosSetUpWindow", BizConfigLocation.UserConfig).GetValue("POS_고객유지", false.ToString()) == true.ToString())    //고객유지
                    {
                        // Keep-customer option: the previous customer stays in the box and
                        // m_sCurrentCcode is left unchanged.
                        this.fbCustomer.SetTextCode(m_sCurrentCcode, GVar.Db.ExecuteScalar("SELECT comp_alias FROM customers WHERE code = " + int.Parse(m_sCurrentCcode), false));
                    }
                    else
                    { //기본고객명 출력
                        // Without the option the box falls back to the base customer and the
                        // current customer is reset to match.
                        this.fbCustomer.SetTextCode(m_sBaseCcode, GVar.Db.ExecuteScalar("SELECT comp_alias FROM customers WHERE code = " + int.Parse(m_sBaseCcode), false));
                        m_sCurrentCcode = m_sBaseCcode;
                    }
                }
            }

            // Forces the new-slip state even when NewMaster is called with a saved slip still
            // indexed.
            if (MasterIndex != -1)
            {
                MasterIndex = -1;
            }

            //table
            this.m_dtTableMst.Clear();
            // A new row is made on the emptied table and filled with date, customer, office, input
            // path and creator/updater; AcceptChanges then makes these defaults the row's accepted
            // values.
            m_dtRowMst = m_dbMst.GetNewRow(m_dtTableMst);
            m_dtRowMst["dealdate"] = dtpTradeDate.DateTime;
            // ccode is only set when the customer box holds a code, so a slip opened without a
            // customer keeps the row's default.
            if (this.fbCustomer.Code.ToString() != "")
            {
                m_dtRowMst["ccode"] = this.fbCustomer.Code;
            }
            // Office, input path and creator/updater come from the login user; the names are kept
            // for display only.
            m_dtRowMst["ocode"] = GVar.LoginUser.OfficeCode;
            m_dtRowMst["input_type"] = DataInputPath.OFFLINE_POS;
            m_dtRowMst["data_creator"] = GVar.LoginUser.UserCode;
            m_dtRowMst["data_creator_name"] = GVar.LoginUser.UserName;
            m_dtRowMst["data_updater"] = GVar.LoginUser.UserCode;
            m_dtRowMst["data_updater_name"] = GVar.LoginUser.UserName;
            m_dtRowMst.AcceptChanges();

            //고객화면 Sync
            PosViewSync(1);
        }

        /// <summary>
        /// 그리드 모든 데이터 삭제 및 마스터 정보 삭제
        /// </summary>
        private void ClearScreen()
        {
            // Clearing re-enables the customer box, which RefreshDataTable locks for
            // unpaid-balance receipts.
            fbCustomer.IsEnabled = true;
            this.m_bStoreHousesSaveYn = false;
            this.lblSaleNo.Content = "신규등록중";

            // A saved slip with at most one detail line is handed to DeleteEmptyMaster before the
            // index is dropped; this branch reads m_dtTableDet, which must already exist.
            if (this.MasterIndex != -1)
            {
                if (this.m_dtTableDet.Rows.Count <= 1)
                {
                    this.m_dbMst.DeleteEmptyMaster(this.MasterIndex);
                }

                this.MasterIndex = -1;
            }

            // The trade date goes back to today and the tax-issued state to none.
            this.dtpTradeDate.ToDay();
            this.txtRemarks.Text = string.Empty;
            this.m_itaxIssuedType = 0;

            // The table is cleared rather than replaced, so the grid keeps the same ItemsSource
            // and row indexes restart at 0.
            if (m_dtTableDet != null)
            {
                m_dtTableDet.Clear();
            }

            // All receipt flags are reset and ButtonsEnabled reapplied, which also empties the
            // input box.
            m_bRecved = false;
            m_bCredit = false;
            m_iRecvState = 0;
            ButtonsEnabled();
        }

        /// <summary>
        /// 디테일 그리드 Refresh
        /// </summary>
        private bool RefreshSheet()
        {
            StringBuilder sb = new StringBuilder();

            sb.Clear();
            // Lines are joined to product, employee and storehouse rows; the inner joins drop a
            // line with no match in any of them, and seq orders the grid.
            sb.Append("select a.*");
            sb.Append(", p.code1 AS pcode1, p.packqty");
            sb.Append(", e.name AS charge_name");
            sb.Append(", s.name AS sname");
            sb.Append(", p.pce_bcode1");
            sb.AppendFormat(" from {0} as a", DET_TABLE_NAME);
            sb.Append(" inner join product_m as p on a.pcode=p.code");
            sb.Append(" inner join employees as e on a.charge_code=e.code");
            sb.Append(" inner join storehouses as s on a.scode=s.code");
            sb.AppendFormat(" where a.midx = {0}", this.MasterIndex);
            sb.Append(" order by a.seq");
            string sql = sb.ToString();

            // The previous table is disposed before the new one is read.
            if (m_dtTableDet != null)
            {
                m_dtTableDet.Dispose();
            }
            m_dtTableDet = GVar.Db.GetDataTable(sql);
            // Sends the new table to the customer display before the null check.
            PosViewSync(0);

            if (m_dtTableDet == null)
            {
                return false;
            }

            // seq becomes the primary key, which DataRowCollection.Find needs when the delete
            // helpers look up a line for the delete log.
            GVar.Db.CreateTablePrimaryKey(this.m_dtTableDet, new string[] { "seq" });
            this.dataGrid.ItemsSource = this.m_dtTableDet;
            // A new slip returns before the tax check and keeps the tax state ClearScreen set to
            // 0.
            if (this.MasterIndex == -1)
            {
                return true;
            }

            // COUNT(taxno) counts lines whose taxno is not null: every line gives 2, some give 1,
            // none give 0. With 4 lines and 1 taxno the result is 1; with no lines at all, 0
            // equals 0 and the result is 2.
            int iQnt = (int)(m_dtTableDet.Compute("COUNT(taxno)", string.Empty));

            if (iQnt == m_dtTableDet.Rows.Count)
            {
                this.m_itaxIssuedType = 2;
            }
            else if (iQnt > 0)
            {
                this.m_itaxIssuedType = 1;
            }
            else
            {
                this.m_itaxIssuedType = 0;
            }

            return true;
        }

        /// <summary>
        /// 마스터 전표 정보 Refresh
        /// </summary>
        private bool RefreshMaster(bool _isInserted)
        {
            // Set before the try so the finally block clears it on every exit path.
            m_isRefreshMaster = true;

            try
            {
                // The slip-number label is shown for a just-inserted master or any saved master.
                if (_isInserted || this.MasterIndex > 0)
                {
                    m_sMidx = m_dtRowMst["midx"].ToString();
                    string sSaleMidx = m_dtRowMst["dealnum"].ToString();
                    // A 12-character dealnum gets two dashes: "123456789012" becomes
                    // "123456-7890-12". Inserting at 10 first keeps position 6 unchanged for the
                    // second insert.
                    if (sSaleMidx.Length == 12)
                    {
                        this.lblSaleNo.Content = "거래번호 : " + sSaleMidx.Insert(10, "-").Insert(6, "-");
                    }
                    else
                    {
                        this.lblSaleNo.Content = "거래번호 : " + sSaleMidx;
                    }

                    // After an insert only the label changes; date, customer and remarks are
                    // already on screen.
                    if (_isInserted)
                    {
                        return true;
                    }
                }

                // The date picker takes the master's trade date before the closing check below
                // compares it.
                this.dtpTradeDate.DateTime = (DateTime)m_dtRowMst["dealdate"];

                //거래처
                int ccode = (int)m_dtRowMst["ccode"];

                //ccode = 0, 기본거래처
                RefreshCustomerInfo(ccode);
                // The box and current customer change only when a customer row was found;
                // RefreshCustomerInfo returns without one for a code of 0 or less.
                if (m_dtRowCust != null)
                {
                    this.fbCustomer.SetTextCode(m_dtRowCust["code"], m_dtRowCust["comp_alias"]);
                    this.m_sCurrentCcode = ccode.ToString();
                }

                // Remarks are filled while m_isRefreshMaster is true, so the lost-focus handler
                // does not write them straight back.
                this.txtRemarks.Text = m_dtRowMst["remarks"].ToString();

                // A slip dated on or before LastClosingDate is closed; m_isClosedData then makes
                // saves, edits and deletes show the closed-data message.
                if (DateTime.Compare(this.dtpTradeDate.DateTime, GVar.ConfigDB.LastClosingDate) <= 0)
                {
                    this.m_isClosedData = true;
                }
                return true;
            }
            catch (Exception e)
            {
                // Any exception, for example a failed cast of dealdate or ccode, is reported and
                // the load reports failure.
                GMod.ExceptionCommon(e, true, "");
                return false;
            }
            finally
            {
                m_isRefreshMaster = false;
            }
        }

        /// <summary>
        /// 미수금 입금 불러오기
        /// </summary>
        private void RefreshSheetMisu()
        {
            string sSql = string.Empty;
            DataTable dtTable = null;

            double dTot = 0;
            double iChgTotal = 0;
            int iCcode = -1;

            // The receipt is found by its nidx, which RefreshDataTable has just placed in
            // MasterIndex.
            sSql = "select a.* from receive as a where a.nidx = " + MasterIndex;

            dtTable = GVar.Db.GetDataTable(sSql);

            // No receipt row shows an error and starts a fresh sale instead.
            if (dtTable.Rows.Count == 0)
            {
                MessageBox.Show("미수금 입금자료를 가져오는데\n\n오류가 발생하였습니다.", "확인");
                NewSale();
                return;
            }

            DataRow drow = dtTable.Rows[0];
            // Total, customer and change money come from the first receipt row.
            dTot = (double)drow["total"];
            iCcode = (int)drow["ccode"];
            iChgTotal = (double)drow["changemoney"];

            this.dtpTradeDate.DateTime = (DateTime)drow["dealdate"];

            // Loads the receipt's customer so the box, VAT type and balances match it.
            RefreshCustomerInfo(iCcode);

            //ccode = 0, 기본거래처
            RefreshCustomerInfo(iCcode);
            if (m_dtRowCust != null)
            {
                this.fbCustomer.SetTextCode(m_dtRowCust["code"], m_dtRowCust["comp_alias"]);
            }
            // The label shows the receipt title instead of a deal number.
            this.lblSaleNo.Content = "미수금입금내역";

            // The receipt view is read-only: received, not credit, state 1, which ButtonsEnabled
            // turns into locked editing.
            this.m_bRecved = true;
            this.m_bCredit = false;
            this.m_iRecvState = 1;
            ButtonsEnabled();

            // One display line is added for the receipt; its midx is the receipt nidx held in
            // MasterIndex.
            AddNewRow();

            this.dataview.MoveLastRow();
            this.dataGrid.SelectedItem = this.dataGrid.GetRowByListIndex(m_dtTableDet.Rows.Count - 1);

            // The new line is reached through the focused row handle after moving focus to the
            // last row.
            DataRow dtRow = m_dtTableDet.Rows[this.dataGrid.GetListIndexByRowHandle(this.dataGrid.View.FocusedRowHandle)];
            // The line shows quantity 0 and the received total as both supply and total amount; a
            // 30000 receipt shows 30,000 on the line and in txtTot.
            dtRow["pname"] = "미수금 입금";
            dtRow["packqty"] = 0;
            dtRow["box_qty"] = 0;
            dtRow["pce_qty"] = 0;
            dtRow["qty"] = 0;
            dtRow["sup_amt"] = dTot;
            dtRow["tot_amt"] = dTot;
            // Accepted so the display line carries no pending changes.
            dtRow.AcceptChanges();

            // Change money from the receipt is shown as given.
            this.txtReturnTotal.Text = string.Format("{0:#,##0.#####}", iChgTotal);

            // Recomputes the totals from the single display line.
            this.AddSumGridSale();
        }

        #region 윈도우폼 이벤트 함수 - 폼 크기
        /// <summary>
        /// Every resize is forwarded to ChangeSize with the new size.
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ChangeSize(e.NewSize.Width, e.NewSize.Height);
        }

        /// <summary>
        /// The scale is the current size over the design size: a window designed 1024 wide and now
        /// 1536 wide gets ScaleX 1.5.
        /// </summary>
        private void ChangeSize(double width, double height)
        {
            // Set the scale values to be used to transform the object.
            m_scale.ScaleX = width / orginalWidth;
            m_scale.ScaleY = height / originalHeight;
            // The transform goes on the window content as a LayoutTransform, so the whole content
            // scales and lays out again at the new size.
            FrameworkElement window = this.Content as FrameworkElement;
            window.LayoutTransform = m_scale;
        }
        #endregion

        #region 단품 - 입력

        /// <summary>
        /// 입력창 이벤트
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtInput_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                // Only Enter is handled here; it runs the same logic as the keypad Enter button.
                case Key.Return:
                    Input_Enter();
                    e.Handled = true;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The preview handler runs before the text box sees the key: arrows move the grid focus
        /// and are marked handled, and every other key is first offered to the hot-key lookup.
        /// </summary>
        private void txtInput_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Up:
                    MoveRowFocuse(true);
                    e.Handled = true;
                    break;
                case Key.Down:
                    MoveRowFocuse(false);
                    e.Handled = true;
                    break;
                default:
                    // The WPF key is converted to its Win32 virtual-key code, where letters A to Z
                    // are 65 to 90.
                    sHotKeyDown(KeyInterop.VirtualKeyFromKey(e.Key));
                    break;
            }
        }

        /// <summary>
        /// After a hot key has filled the box and run a search, the letter typed by the same key
        /// press arrives here and the box is cleared once.
        /// </summary>
        private void txtInput_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (m_bHotKeyYn == true)
            {
                m_bHotKeyYn = false;
                txtInput.Text = "";
            }
        }

        /// <summary>
        /// 상하화살표키로 그리드 이동
        /// </summary>
        /// <param name="_bUp"></param>
        private void MoveRowFocuse(bool _bUp)
        {
            // With no lines there is nothing to move through, so focus just returns to the input
            // box.
            if (m_dtTableDet == null || m_dtTableDet.Rows.Count == 0)
            {
                txtInput.Focus();
                return;
            }

            // The focused handle is used as the position; up stops at 0 and down stops at the last
            // line, so with 5 lines focus on 4 stays on 4.
            int iCnt = this.dataGrid.View.FocusedRowHandle;

            if (_bUp)
            {
                if (iCnt > 0)
                {
                    iCnt = iCnt - 1;
                }
            }
            else
            {
                if (iCnt != m_dtTableDet.Rows.Count - 1)
                {
                    iCnt = iCnt + 1;
                }
            }
            this.dataGrid.View.FocusedRowHandle = iCnt;
            this.dataGrid.SelectedItem = this.dataGrid.GetRow(iCnt);
            return;
        }


        /// <summary>
        /// Enter키 입력시 처리해야 할 함수
        /// (1) 입력한 값이 없을 경우 -> 검색창 호출
        /// (2) + 또는 - 수량에 대한 계산 처리
        /// (3) N% 에 대한 할인율 처리
        /// (4) 숫자일 경우 N 자리 이하는 수량으로 자리가 넘어가는건 검색창으로 검색
        /// </summary>
        private void Input_Enter()
        {
            string sTxt = string.Empty;

            sTxt = this.txtInput.Text;
            // An empty input opens the product search with no filter.
            if (sTxt == "")
            {
                InputProd();
                return;
            }


            // A leading minus removes every '-' before the number test; a short number becomes a
            // negative quantity, so "-3" sets the focused line to -3.
            if (sTxt.Substring(0, 1) == "-")
            {
                sTxt = sTxt.Replace("-", "");
                if (GMod.IsValidateNumber(sTxt))
                {
                    // Up to three characters count as a quantity and four or more as a product
                    // code or barcode: "12" sets quantity 12, "1.5" sets 1.5, "8801" opens the
                    // search.
                    if (sTxt.Length < 4)
                    {
                        SetQty(double.Parse(sTxt) * -1);
                        return;
                    }

                    // The search reads the input box, which still holds the text with its minus
                    // sign.
                    InputProd();
                    return;
                }
                else
                {
                    InputProd();
                    return;
                }
            }
            else
            {
                if (GMod.IsValidateNumber(sTxt))
                {
                    if (sTxt.Length < 4)
                    {
                        SetQty(double.Parse(sTxt));
                        return;
                    }

                    InputProd();
                    return;
                }
                else
                {
                    // A trailing '%' marks a rate: "10%" becomes "10" and is written back into the
                    // box, because Proc_DcEdit and Proc_PriceEdit read the box rather than a
                    // parameter.
                    if (sTxt.Substring(sTxt.Length - 1, 1) == "%")
                    {
                        this.txtInput.Text = sTxt.Replace("%", "");

                        //mode=DC
                        if (m_DcFieldUse == true)
                        {
                            // Mode 1 is a rate in both procedures, applied to the focused line.
                            Proc_DcEdit(1);
                        }
                        else
                        {
                            Proc_PriceEdit(1);
                        }
                    }
                    else
                    {
                        InputProd();
                    }
                }
            }
        }

        /// <summary>
        /// 상품 데이터 화면에 입력 가능하도록 설정
        /// </summary>
        private void InputProd()
        {
            int iInx = -1;

            //고객명을 입력하지 않았을 경우 처리
            if (this.fbCustomer.Code == "")
            {
                // Pricing and line defaults need a customer, so no product is added without one.
                MessageBox.Show("고객명을 먼저 입력하세요.", "확인");
                this.fbCustomer.Focus();
                return;
            }

            // The PC configuration picks between the full and the short product find window; both
            // get the same parameters and return a table of selected rows.
            if (bool.Parse(GVar.ConfigPC.GetValue("상품검색창약식호출", "False")) != true)
            {
                // Multi-select, new products, customer pricing and barcode lookup are allowed; the
                // input box is cleared before the window opens so its text is only used as the
                // search term.
                ProductFindWindow.Params p = new ProductFindWindow.Params(this.txtInput.Text);
                p.Ocode = GVar.LoginUser.OfficeCode;
                p.IsAllowMultiSelect = true;
                p.IsAllowProdAddNew = true;
                p.Ccode = this.fbCustomer.GetCodeToInt(0);
                p.BizMode = BizMode.SALE;
                p.FindText = this.txtInput.Text;
                p.IsGetByBarCode = true;
                this.txtInput.Text = "";
                var po = new ProductTable.DataFind();
                this.m_prodFindedTable = TableBase.ShowMuitiFindWindow(po, p, Window.GetWindow(this));
            }
            else
            {
                var p = new ProductInformalFindWindow.Params(this.txtInput.Text);
                p.Ocode = GVar.LoginUser.OfficeCode;
                p.IsAllowMultiSelect = true;
                p.IsAllowProdAddNew = true;
                p.Ccode = this.fbCustomer.GetCodeToInt(0);
                p.BizMode = BizMode.SALE;
                p.FindText = this.txtInput.Text;
                p.IsGetByBarCode = true;
                this.txtInput.Text = "";
                var po = new ProductTable.DataFind();
                this.m_prodFindedTable = TableBase.ShowMuitiFindWindow(po, p, Window.GetWindow(this));
            }

            // Each selected row either merges into an existing line or becomes a new line; the
            // progress dialog is shown only when more than one row is added.
            if (m_prodFindedTable != null && m_prodFindedTable.Rows.Count > 0)
            {
                bool bProgDsp;
                if (m_prodFindedTable.Rows.Count > 1)
                {
                    bProgDsp = true;
                }
                else
                {
                    bProgDsp = false;
                }

                ProgressDialog pd = new ProgressDialog();

                if (bProgDsp)
                {
                    pd.Show(this.Owner, "상품추가중...", m_prodFindedTable.Rows.Count);
                }

                for (int i = 0; i < m_prodFindedTable.Rows.Count; i++)
                {
                    iInx = -1;
                    double dQnt = 1;

                    //POS동일상품한건처리
                    if (GMod.GetUserConfig("PosSetUpWindow", BizConfigLocation.UserConfig).GetValue("POS_동일상품한건처리", false.ToString()) == true.ToString())
                    {
                        if (m_dtTableDet.Rows.Count > 0)
                        {
                            // With POS_동일상품한건처리 set, the first existing line with the same product
                            // code receives the row instead of a new line.
                            iInx = ProdFindRow(m_prodFindedTable.Rows[i]);
                        }
                    }

                    if (iInx != -1)
                    {
                        // The matching line is focused and the selected row's qty is added to it:
                        // a line at 2 and a selected qty of 3 becomes 5.
                        this.dataview.MoveFocusedRow(this.dataGrid.GetRowHandleByListIndex(iInx));
                        dQnt = Convert.ToDouble(m_prodFindedTable.Rows[i]["qty"]);
                        AddQty(dQnt);
                    }
                    else
                    {
                        // A new line is appended and focused last, so InputProduct gets its list
                        // index from the focused handle; totals are recomputed after each row.
                        AddNewRow(); //행 추가 처리
                        this.dataview.MoveLastRow();
                        this.dataGrid.SelectedItem = this.dataGrid.GetRowByListIndex(m_dtTableDet.Rows.Count - 1);
                        InputProduct(this.dataGrid.GetListIndexByRowHandle(this.dataGrid.View.FocusedRowHandle), m_prodFindedTable.Rows[i]);
                        this.AddSumGridSale();
                    }
                    if (bProgDsp)
                    {
                        pd.Increase();
                    }
                }

                if (bProgDsp)
                {
                    pd.Close();
                }
                pd = null;
            }
            // The box is cleared and refocused whether or not anything was chosen.
            this.txtInput.Text = "";
            txtInput.Focus();
        }

        /// <summary>
        /// 그리드 화면에 선택한 상품정보를 입력 처리
        /// </summary>
        /// <param name="_listindex">상품을 출력할 Row index</param>
        /// <param name="_prodFindedRow">상품 출력을 위해 상품의 내용이 들어 있는 Row</param>
        private bool InputProduct(int _listindex, DataRow _prodFindedRow, bool _isActiveEditor = true)
        {
            // The target line is addressed by list index in the detail table, which must match the
            // focused grid row.
            DataRow drSaleDet = m_dtTableDet.Rows[_listindex];
            int iOcode = (int)this.m_dtRowMst["ocode"];
            int iCcode = this.fbCustomer.GetCodeToInt(0);
            // The customer's price number and discount rate, and the master's office, select the
            // customer price below.
            int iPriceNo = (int)m_dtRowCust["price_no"];
            int iPcode = (int)_prodFindedRow["code"];
            double dQnt = Convert.ToDouble(_prodFindedRow["qty"]);
            // A found row with quantity 0 (InputProd_Pos always supplies 0) is entered as 1.
            if (dQnt == 0)
            {
                dQnt = 1;
            }
            int iPercount = (int)_prodFindedRow["packqty"];
            double dBoxQty;
            double dPceQty;
            // The quantity is split into boxes and pieces by the product's packqty and stored in
            // box_qty and pce_qty.
            GMod.CalculateQtyToBox(dQnt, iPercount, out dBoxQty, out dPceQty);
            // Customer price from FnPrice; LastPriceKind is read straight after, so no other
            // FnPrice pricing call may run in between.
            double dprice = FnPrice.GetCustPrice(GVar.Db, iPcode, iCcode, BizMode.SALE, iOcode, this.dtpTradeDate.DateTime, iPriceNo, (double)_prodFindedRow["buyprice"], (double)_prodFindedRow["saleprice"], (double)_prodFindedRow["baseprice"], false);
            bool isSpecial = FnPrice.LastPriceKind == FnPrice.PriceKind.SPECIAL;

            // Tax type comes from the product, and the calculation type from the VAT type selector
            // set by the customer.
            TaxType TaxYn = (TaxType)Convert.ToSByte(_prodFindedRow["tax_yn"]);
            TaxCalculateType TaxCal = (TaxCalculateType)this.cmbVattype.SelectedIndex;

            double dSupAmt, dVat, dTotAmt;
            // Amount is quantity times price, rounded away from zero to the amount decimals: 2.5 ×
            // 101 = 252.5 becomes 253 with 0 decimals.
            double dAmt = Math.Round(dQnt * dprice, GVar.ConfigDB.OptAmtDecNum, MidpointRounding.AwayFromZero);
            // Splits the amount into supply, VAT and total by tax type and calculation type.
            FnPrice.GetAmtVatTot(dAmt, TaxYn, TaxCal, out dSupAmt, out dVat, out dTotAmt);

            //DC MODE의 경우 - SalePrice를 그대로 사용
            double dDcAmt = 0;
            bool bDcChk;
            // The last argument tells GetAllDiscount whether discounts fold into the price (dc
            // column off). bDcChk true means the result is a new unit price and the amounts are
            // redone; otherwise it is a dc amount passed to the split.
            double dDcT = FnPrice.GetAllDiscount(GVar.Db, BizMode.SALE, this.dtpTradeDate.DateTime, iCcode, iPcode, Convert.ToDouble(m_dtRowCust["dcrate"].ToString()), dQnt, dprice, isSpecial, dTotAmt
                                                , !m_DcFieldUse, out bDcChk);

            if (bDcChk == true)
            {
                dprice = dDcT;
                dAmt = Math.Round(dQnt * dprice, GVar.ConfigDB.OptAmtDecNum, MidpointRounding.AwayFromZero);
                FnPrice.GetAmtVatTot(dAmt, TaxYn, TaxCal, out dSupAmt, out dVat, out dTotAmt);
            }
            else
            {
                dDcAmt = dDcT;
                if (dDcAmt != 0)
                {
                    dAmt = Math.Round(dQnt * dprice, GVar.ConfigDB.OptAmtDecNum, MidpointRounding.AwayFromZero);
                    FnPrice.GetAmtVatTot(dAmt, TaxYn, TaxCal, out dSupAmt, out dVat, out dTotAmt, dDcAmt);
                }
            }

            // The product's code, name, standard and tax type are copied onto the line along with
            // the computed quantities and amounts.
            drSaleDet["pce_bcode1"] = _prodFindedRow["pce_bcode1"];
            drSaleDet["pcode"] = iPcode;
            drSaleDet["pcode1"] = _prodFindedRow["code1"];
            drSaleDet["pname"] = _prodFindedRow["name"];
            drSaleDet["pnorm"] = _prodFindedRow["norm"];
            drSaleDet["tax_type"] = _prodFindedRow["tax_yn"];
            drSaleDet["packqty"] = iPercount;
            drSaleDet["box_qty"] = dBoxQty;
            drSaleDet["pce_qty"] = dPceQty;
            drSaleDet["qty"] = dQnt;
            drSaleDet["price"] = dprice;
            drSaleDet["sup_amt"] = dSupAmt;
            drSaleDet["vat"] = dVat;
            drSaleDet["dc"] = dDcAmt;
            drSaleDet["tot_amt"] = dTotAmt;

            //바로저장사용
            if (GMod.GetUserConfig("PosSetUpWindow", BizConfigLocation.UserConfig).GetValue("POS_바로저장사용", false.ToString()) == false.ToString())
            {
                // Without immediate saving, a line is written only when the slip already exists; a
                // new slip stays in memory until SaleDataSave.
                if (MasterIndex != -1)
                {
                    InsertDetail(drSaleDet);
                }
            }
            else
            {
                // With immediate saving, a saved slip gets the line inserted, and a new slip is
                // saved whole by SaleDataSave, which inserts the master and every line, this one
                // included.
                if (MasterIndex != -1)
                {
                    InsertDetail(drSaleDet);
                }
                else
                {
                    SaleDataSave();
                }
            }

            //재고 Refresh
            SetStockQnt(int.Parse(drSaleDet["pcode"].ToString()), int.Parse(drSaleDet["scode"].ToString()));

            // The stock refresh above uses the line's product and storehouse.
            return true;
        }

        private DataRow AddNewRow()
        {
            // The new line's defaults come from the detail table object.
            DataRow dtRow = m_dbDet.GetNewRow(m_dtTableDet);

            // midx follows MasterIndex, which is -1 on a new slip; InsertMaster later rewrites
            // every line's midx.
            dtRow["midx"] = this.MasterIndex;

            DataRow[] drData;
            drData = m_dtTableDet.Select("", "seq desc");
            dtRow["qty"] = 1;
            dtRow["seq"] = (int)drData[0]["seq"] + 1;
            // The person in charge comes from the loaded customer row, so m_dtRowCust must not be
            // null here.
            dtRow["charge_code"] = this.m_dtRowCust["charge_code"];
            dtRow["charge_name"] = this.m_dtRowCust["charge_name"];
            dtRow["input_type"] = DataInputPath.OFFLINE_POS;
            dtRow["data_creator"] = GVar.LoginUser.UserCode;
            dtRow["data_updater"] = GVar.LoginUser.UserCode;
            // Storehouse code comes from the combo and its name from a lookup, so the grid shows
            // the name at once.
            dtRow["scode"] = this.cmbStoreHouses.SelectedValue;
            dtRow["sname"] = GVar.Db.ExecuteScalar("SELECT name FROM storehouses WHERE code = " + this.cmbStoreHouses.SelectedValue, false);


            return dtRow;
        }
        #endregion

        #region 고객

        /// <summary>
        /// 고객 정보 갱신
        /// </summary>
        /// <param name="_customerCode"></param>
        private void RefreshCustomerInfo(int _customerCode)
        {
            // Old customer data is cleared first, so a missing or zero code leaves no customer
            // loaded and the balances at 0.
            this.ClearCustomerInfo();
            if (_customerCode <= 0)
            {
                return;
            }

            StringBuilder sb = new StringBuilder();
            // Price number, discount rate and receivable are selected under the names the pricing
            // code reads; the inner join on employees needs a matching person in charge.
            sb.Append("select c.code, c.comp_alias, c.charge_code, c.charge_code2, c.ceo_name, c.comp_sn, c.telno, c.hpno, c.faxno, c.tradestop_yn, c.vattype, c.limit_amt");
            sb.Append(", c.sale_price_no AS price_no, c.sale_dcrate AS dcrate, c.cur_recvbl AS cur_baln");
            sb.Append(", e1.name AS charge_name, c.cur_pt");
            sb.Append(" from customers as c");
            sb.Append(" inner join employees as e1 on c.charge_code = e1.code");
            sb.AppendFormat(" where c.code = {0}", _customerCode);
            string sql = sb.ToString();

            DataTable dt = GVar.Db.GetDataTable(sql);
            // Only a null table stops here; the first returned row becomes the current customer.
            if (dt == null)
            {
                return;
            }
            m_dtRowCust = dt.Rows[0];

            //부가세구분
            this.cmbVattype.SelectedIndex = Convert.ToInt32(m_dtRowCust["vattype"]);

            //미수금
            this.txtBalance.Text = string.Format("{0:#,##0.#####}", m_dtRowCust["cur_baln"]);
            // Each figure goes to both the visible box and its masked twin; 125000 shows as
            // "125,000".
            this.txtBalanceBack.Password = string.Format("{0:#,##0.#####}", m_dtRowCust["cur_baln"]);
            this.txtBalnLast.Text = string.Format("{0:#,##0.#####}", m_dtRowCust["cur_baln"]);
            this.txtBalnLastBack.Password = string.Format("{0:#,##0.#####}", m_dtRowCust["cur_baln"]);

            //포인트
            this.txtPoint.Text = string.Format("{0:#,##0.#####}", m_dtRowCust["cur_pt"]);
            this.txtPointBack.Password = string.Format("{0:#,##0.#####}", m_dtRowCust["cur_pt"]);

            // The point type is looked up only when point management is enabled; otherwise it is
            // 0.
            if (this.m_bPointUseYn)
            {
                m_iPointIndex = PointEditTable.GetPointType(GVar.Db, int.Parse(m_dtRowCust["code"].ToString()));
            }
            else
            {
                m_iPointIndex = 0;
            }
        }

        /// <summary>
        /// 고객 정보 초기화
        /// </summary>
        private void ClearCustomerInfo()
        {
            m_dtRowCust = null;
            // Setting -1 removes the selection without adding one, so cmbVattype_SelectionChanged
            // returns without recalculating.
            this.cmbVattype.SelectedIndex = -1;
            this.txtBalance.Text = "0";
            this.txtBalanceBack.Password = "0";
            this.txtBalnLast.Text = "0";
            this.txtBalnLastBack.Password = "0";
            // The stored totals are zeroed along with the customer.
            Array.Clear(m_total, 0, m_total.Length);
        }
        #endregion

        #region 기본 메뉴 함수
        /// <summary>
        /// A new slip with lines is saved before the next slip starts, after an optional
        /// confirmation; a saved slip already has its lines in the database and goes straight to
        /// NewSale.
        /// </summary>
        private void btnNewSale_Click(object sender, RoutedEventArgs e)
        {
            if (MasterIndex == -1)
            {
                if (m_dtTableDet != null && this.m_dtTableDet.Rows.Count > 0)
                {
                    if (GMod.GetUserConfig("PosSetUpWindow", BizConfigLocation.UserConfig).GetValue("POS_신규등록시묻지않기", false.ToString()) == false.ToString())
                    {
                        // Answering No cancels the whole action and keeps the current lines on
                        // screen.
                        if (MsgBox.ShowYesNo("정말 신규등록을 하시겠습니까?\n\n신규등록이란 현재 입력된 내용을 저장 후\n\n새 매출을 입력할 수 있도록 하는 기능입니다.", "전표 삭제") == MessageBoxResult.No)
                        {
                            return;
                        }
                    }

                    SaleDataSave();
                }
            }

            NewSale();
        }

        /// <summary>
        /// Clears the screen, builds a blank master and shows it, then zeros every total box.
        /// </summary>
        private void NewSale()
        {
            ClearScreen();
            NewMaster();
            // A failed refresh leaves the totals as they were.
            if (!RefreshMaster(false))
            {
                return;
            }

            this.txtReturnTotal.Text = string.Format("{0:#,##0.#####}", 0);
            this.txtPayment.Text = string.Format("{0:#,##0.#####}", 0);
            this.txtTotDc.Text = string.Format("{0:#,##0.#####}", 0);
            this.txtTotAmt.Text = string.Format("{0:#,##0.#####}", 0);
            this.txtTotQty.Text = string.Format("{0:#,##0.#####}", 0);
            this.txtTot.Text = string.Format("{0:#,##0.#####}", 0);
            // Runs last because it parses txtTot, which has just been set to 0.
            CalTotalMisu();
        }

        /// <summary>
        /// 고객검색창 리턴처리
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="succ"></param>
        private void fbCustomer_AfterFind(object sender, bool succ)
        {
            // A cancelled search leaves the customer unchanged.
            if (succ == false)
            {
                return;
            }
            // Validates and applies the customer just picked in the box.
            CustChange();
            txtInput.Focus();
        }

        /// <summary>
        /// Runs checks in order and then CustChangeSave; each refusal puts the current customer
        /// back into the box so box and slip stay in step.
        /// </summary>
        private void CustChange()
        {
            string sSql = string.Empty;

            //변경된 고객명이 기존 고객명과 같을 경우
            if (this.m_sCurrentCcode != "")
            {
                // Picking the customer already on the slip does nothing.
                if (int.Parse(this.m_sCurrentCcode) == int.Parse(this.fbCustomer.Code.ToString()))
                {
                    return;
                }
            }

            //신규처리가 아닐 경우 - 세금계산서 발행 여부 확인
            if (this.MasterIndex != -1)
            {
                // A saved slip with any tax invoice keeps its customer.
                if (m_itaxIssuedType != 0)
                {
                    MsgBox.ShowInformation("(세금)계산서가 발행된 자료는 거래처 수정이 불가합니다.\n\n※(계산서 삭제후 처리가능)", "");
                    if (this.m_sCurrentCcode != "")
                    {
                        this.fbCustomer.SetTextCode(int.Parse(this.m_sCurrentCcode), GVar.Db.ExecuteScalar("SELECT comp_alias FROM customers WHERE code = " + int.Parse(this.m_sCurrentCcode), false));
                    }
                    return;
                }
            }

            //거래중지 고객 처리
            if (CustomersTable.IsSaleStopYn(GVar.Db, int.Parse(this.fbCustomer.Code.ToString())))
            {
                // A customer with sales stopped is refused silently and the previous one restored.
                if (this.m_sCurrentCcode != "")
                {
                    this.fbCustomer.SetTextCode(int.Parse(this.m_sCurrentCcode), GVar.Db.ExecuteScalar("SELECT comp_alias FROM customers WHERE code = " + int.Parse(this.m_sCurrentCcode), false));
                }
                return;
            }

            // The remaining checks and the warning only apply when lines exist.
            if (m_dtTableDet != null && m_dtTableDet.Rows.Count > 0)
            {
                //POS고객변경시단가재계산
                if (GMod.GetUserConfig("PosSetUpWindow", BizConfigLocation.UserConfig).GetValue("POS_고객변경시단가재계산", false.ToString()) == true.ToString() && m_bRecved)
                {
                    // A received slip cannot be repriced, so with repricing on the change is
                    // refused.
                    MsgBox.ShowInformation("고객변경시 단가재계산이 적용되어 있습니다.\n\n해당자료는 입금이 완료된 자료이기 때문에\n\n고객이 변경되지 않습니다.\n\n고객을 변경하실려면 환경설정에서 고객변경시 단가재계산\n\n체크를 해제하신 후 다시 시도하여 주십시오.", "확인");
                    if (this.m_sCurrentCcode != "")
                    {
                        this.fbCustomer.SetTextCode(int.Parse(this.m_sCurrentCcode), GVar.Db.ExecuteScalar("SELECT comp_alias FROM customers WHERE code = " + int.Parse(this.m_sCurrentCcode), false));
                    }

                    return;
                }

                //여신초과 고객 처리
                double dUsed = CustomersTable.GetCurnBalance(this.fbCustomer.GetCodeToInt(0), BizMode.SALE);
                // The customer's limit and its enforcement flag are read directly from the
                // customers table.
                double dLimitAmt = 0;
                bool bLimitAmtOffYn;

                DataTable dtTable = null;
                sSql = "select a.limit_amt, a.limit_amt_off_yn from customers as a where a.code = " + this.fbCustomer.GetCodeToInt(0);

                dtTable = GVar.Db.GetDataTable(sSql);

                if (dtTable != null && dtTable.Rows.Count > 0)
                {
                    dLimitAmt = (double)dtTable.Rows[0]["limit_amt"];
                    bLimitAmtOffYn = (bool)dtTable.Rows[0]["limit_amt_off_yn"];


                    // Refused only when enforcement is on, the limit is above 0 and the balance
                    // exceeds it: limit 1,000,000 and balance 1,200,000 is refused; a limit of 0
                    // never refuses.
                    if (bLimitAmtOffYn && dLimitAmt < dUsed && dLimitAmt > 0)
                    {
                        MsgBox.ShowInformation("[" + this.fbCustomer.Text + "]의 [한도(" + String.Format("{0:#,##0.#####}", dLimitAmt) + ")]가 초가되어 거래처를 변경 할 수 없습니다.", "확인");
                        if (this.m_sCurrentCcode != "")
                        {
                            this.fbCustomer.SetTextCode(int.Parse(this.m_sCurrentCcode), GVar.Db.ExecuteScalar("SELECT comp_alias FROM customers WHERE code = " + int.Parse(this.m_sCurrentCcode), false));
                        }
                        return;
                    }

                }

                // The warning that all lines move to the new customer can be switched off by
                // option.
                if (GMod.GetUserConfig("PosSetUpWindow", BizConfigLocation.UserConfig).GetValue("POS_고객변경시경고메시지생략", false.ToString()) == false.ToString())
                {
                    if (MsgBox.ShowYesNo("거래처를 변경하시면 현재 그리드의\n\n거래내역 모두 해당거래처로 이동됩니다.\n\n그래도 변경 하시겠습니까?", "거래처변경") == MessageBoxResult.No)
                    {
                        if (this.m_sCurrentCcode != "")
                        {
                            this.fbCustomer.SetTextCode(int.Parse(this.m_sCurrentCcode), GVar.Db.ExecuteScalar("SELECT comp_alias FROM customers WHERE code = " + int.Parse(this.m_sCurrentCcode), false));
                        }
                        return;
                    }
                }
            }

            // The database work happens here; on failure the box goes back to the current
            // customer.
            if (!CustChangeSave())
            {
                if (this.m_sCurrentCcode != "")
                {
                    this.fbCustomer.SetTextCode(int.Parse(this.m_sCurrentCcode), GVar.Db.ExecuteScalar("SELECT comp_alias FROM customers WHERE code = " + int.Parse(this.m_sCurrentCcode), false));
                }
                return;
            }

            // The in-memory master takes the new customer and is accepted, so later hold and save
            // code reads the new ccode.
            this.m_dtTableMst.Rows[0]["ccode"] = this.fbCustomer.Code;
            this.m_dtTableMst.Rows[0].AcceptChanges();

            FloatMsg.Show("거래처가 변경되었습니다.");

            // Sends the new customer name to the customer display.
            PosViewSync(1);

        }

        /// <summary>
        /// Two branches by the POS_고객변경시단가재계산 option: off keeps line prices and moves amounts, on
        /// reprices every line for the new customer. A new slip is only updated in memory; a saved
        /// slip is updated in the database along with balances and points.
        /// </summary>
        private bool CustChangeSave()
        {
            string sSql = string.Empty;
            DataTable dtTable = null;
            double dTotal = 0;
            double dPoint = 0;

            // For a saved slip, the line total and saved points are summed before anything
            // changes, so the old customer's balance and points can be reversed by exactly those
            // sums.
            if (this.MasterIndex != -1)
            {
                sSql = "";
                sSql += " select a.ccode, sum(b.tot_amt) as sum_total, sum(b.`savepoint`) as sum_point ";
                sSql += " from sale_m as a ";
                sSql += " inner join sale_d as b on a.midx = b.midx ";
                sSql += " where ";
                sSql += " a.midx = " + this.MasterIndex;

                dtTable = GVar.Db.GetDataTable(sSql);

                if (dtTable == null)
                {
                    System.Windows.MessageBox.Show("거래처 변경이 실패하였습니다.", "확인");
                    return false;
                }
                // These sums are the amounts removed from the old customer below.
                dTotal = double.Parse(dtTable.Rows[0]["sum_total"].ToString());
                dPoint = double.Parse(dtTable.Rows[0]["sum_point"].ToString());
                dtTable = null;
            }

            //POS고객변경시단가재계산 - 해제
            if (GMod.GetUserConfig("PosSetUpWindow", BizConfigLocation.UserConfig).GetValue("POS_고객변경시단가재계산", false.ToString()) == false.ToString())
            {
                //처음 시작하는 고객 일경우
                if (this.MasterIndex != -1)
                {
                    //마감여부 체크
                    if (m_isClosedData)
                    {
                        // Closed slips are refused before any update runs.
                        MsgBox.ShowInformation(Properties.Resources.MSG_DATA_CLOSED, "");
                        return false;
                    }

                    //Mst
                    sSql = "";
                    // The master switches customer and records the updater.
                    sSql += " update sale_m set ";
                    sSql = sSql + " ccode = " + this.fbCustomer.GetCodeToInt(0);
                    sSql += " , data_updater = " + GVar.LoginUser.UserCode;
                    sSql += " where  ";
                    sSql = sSql + " midx = " + this.MasterIndex;

                    GVar.Db.ExecuteNonQuery(sSql);

                    //Mst - detail
                    sSql = "";
                    // Saved points are cleared on every line, since they belonged to the old
                    // customer.
                    sSql += " update sale_d set  ";
                    sSql += " `savepoint` = 0  ";
                    sSql += " where  ";
                    sSql = sSql + " midx = " + this.MasterIndex;

                    GVar.Db.ExecuteNonQuery(sSql);

                    //old custmer currentBalance
                    CustomersTable.UpdateCurrentBalance(GVar.Db, int.Parse(this.m_sCurrentCcode), dTotal * -1, BizMode.SALE);

                    //old customer 적립금 0
                    if (dPoint != 0)
                    {
                        // The old customer loses the points summed above.
                        CustomersTable.UpdateCurnPoint(GVar.Db, int.Parse(this.m_sCurrentCcode), dPoint * -1);
                    }

                    //new customer
                    RefreshCustomerInfo(this.fbCustomer.GetCodeToInt(0));
                    // The in-memory master takes the new customer before the lines are rewritten
                    // with it.
                    this.m_dtRowMst["ccode"] = this.fbCustomer.Code;
                    this.m_dtRowMst.AcceptChanges();

                    // Lines are rewritten through UpdateRow and their totals re-summed; the old
                    // customer loses and the new customer gains that amount, so a 45000 slip moves
                    // 45000 from one balance to the other.
                    dTotal = 0;
                    for (int i = 0; i < m_dtTableDet.Rows.Count; i++)
                    {
                        dTotal = dTotal + (double)m_dtTableDet.Rows[i]["tot_amt"];
                        if (!m_dbDet.UpdateRow(this.m_dtTableDet.Rows[i], this.m_dtRowMst, true))
                        {
                            return false;
                        }
                    }

                    // The new customer's balance grows by the re-summed total.
                    CustomersTable.UpdateCurrentBalance(GVar.Db, int.Parse(this.fbCustomer.Code.ToString()), dTotal, BizMode.SALE);

                    //해당 매출내역이 입금이 되어있는경우
                    if (this.m_bRecved)
                    {
                        string sccode = string.Empty;
                        DataRow dRow = null;

                        // The new customer's account code is fetched for the account book rows
                        // updated below.
                        sSql = "select code from account_cust where ccode = " + int.Parse(this.fbCustomer.Code.ToString());
                        sccode = GVar.Db.ExecuteScalar(sSql, false);

                        sSql = "";
                        // Each receipt counts as amount + dc + usepoint, the sum by which it
                        // lowered the balance.
                        sSql += " select a.nidx, a.amount + a.dc + a.usepoint as total, a.savepoint, ";
                        sSql += " a.accountbook_code from receive as a ";
                        sSql += " where ";
                        sSql = sSql + " a.dealidx = " + this.MasterIndex;

                        dtTable = GVar.Db.GetDataTable(sSql);

                        if (dtTable != null && dtTable.Rows.Count > 0)
                        {
                            for (int i = 0; i < dtTable.Rows.Count; i++)
                            {
                                dRow = dtTable.Rows[i];

                                //new customer
                                sSql = "";
                                // Each receipt moves to the new customer with its saved points
                                // cleared.
                                sSql += " update receive set ";
                                sSql = sSql + " ccode = " + this.fbCustomer.GetCodeToInt(0);
                                sSql += " ,`savepoint` = 0  ";
                                sSql += " , data_updater = " + GVar.LoginUser.UserCode;
                                sSql += " where  ";
                                sSql = sSql + " nidx = " + int.Parse(dRow["nidx"].ToString());

                                GVar.Db.ExecuteNonQuery(sSql);

                                //old custmer currentBalance
                                CustomersTable.UpdateCurrentBalance(GVar.Db, int.Parse(this.m_sCurrentCcode), double.Parse(dRow["total"].ToString()), BizMode.SALE);

                                //new custmer currentBalance
                                CustomersTable.UpdateCurrentBalance(GVar.Db, int.Parse(this.fbCustomer.Code.ToString()), double.Parse(dRow["total"].ToString()) * -1, BizMode.SALE);

                                //old customer 적립금 0
                                if (double.Parse(dRow["savepoint"].ToString()) != 0)
                                {
                                    CustomersTable.UpdateCurnPoint(GVar.Db, int.Parse(this.m_sCurrentCcode), double.Parse(dRow["savepoint"].ToString()) * -1);
                                }

                                sSql = "";
                                sSql += " update accountbook_d set ";
                                // The account book row linked to the receipt takes the new
                                // customer's account code; a null lookup becomes "" and quotes are
                                // doubled.
                                sSql = sSql + " ac_ccode = '" + (sccode ?? string.Empty).Replace("'", "''") + "'";
                                sSql += " , data_updater = " + GVar.LoginUser.UserCode;
                                sSql += " where  ";
                                sSql = sSql + " midx = " + int.Parse(dRow["accountbook_code"].ToString());

                                GVar.Db.ExecuteNonQuery(sSql);
                            }
                        }
                    }
                    // From here the new customer is the one restored by later refusals.
                    this.m_sCurrentCcode = this.fbCustomer.Code.ToString();
                }
                else
                {
                    // A new slip has nothing saved yet, so only the customer data changes.
                    RefreshCustomerInfo(this.fbCustomer.GetCodeToInt(0));
                    this.m_sCurrentCcode = this.fbCustomer.Code.ToString();
                }
                return true;
            }
            //디테일에 해당하는 거래내역을 다시 로딩
            else
            {

                // A new slip is repriced line by line in memory and totals redrawn.
                if (this.MasterIndex == -1)
                {
                    RefreshCustomerInfo(this.fbCustomer.GetCodeToInt(0));
                    for (int i = 0; i < m_dtTableDet.Rows.Count; i++)
                    {
                        CustChangePrice(m_dtTableDet.Rows[i]);
                    }
                    this.m_dtTableDet.AcceptChanges();
                    this.m_sCurrentCcode = this.fbCustomer.Code.ToString();

                    AddSumGridSale();
                    return true;
                }


                //마감여부 체크
                if (m_isClosedData)
                {
                    // Closed slips are refused before any update runs.
                    MsgBox.ShowInformation(Properties.Resources.MSG_DATA_CLOSED, "");
                    return false;
                }

                //Mst
                sSql = "";
                // Same master, line and balance updates as the other branch, except that lines are
                // repriced before being written.
                sSql += " update sale_m set ";
                sSql = sSql + " ccode = " + this.fbCustomer.GetCodeToInt(0);
                sSql += " , data_updater = " + GVar.LoginUser.UserCode;
                sSql += " where  ";
                sSql = sSql + " midx = " + this.MasterIndex;

                GVar.Db.ExecuteNonQuery(sSql);

                //Mst - detail
                sSql = "";
                sSql += " update sale_d set  ";
                sSql += " `savepoint` = 0  ";
                sSql += " where  ";
                sSql = sSql + " midx = " + this.MasterIndex;

                GVar.Db.ExecuteNonQuery(sSql);

                //old custmer currentBalance
                CustomersTable.UpdateCurrentBalance(GVar.Db, int.Parse(this.m_sCurrentCcode), dTotal * -1, BizMode.SALE);

                //old customer 적립금 0
                if (dPoint != 0)
                {
                    CustomersTable.UpdateCurnPoint(GVar.Db, int.Parse(this.m_sCurrentCcode), dPoint * -1);
                }

                //new custmer
                RefreshCustomerInfo(this.fbCustomer.GetCodeToInt(0));
                this.m_dtRowMst["ccode"] = this.fbCustomer.Code;
                this.m_dtRowMst.AcceptChanges();

                dTotal = 0;
                for (int i = 0; i < m_dtTableDet.Rows.Count; i++)
                {
                    // Each line is repriced for the new customer and accepted before UpdateRow
                    // writes it.
                    CustChangePrice(m_dtTableDet.Rows[i]);
                    m_dtTableDet.Rows[i].AcceptChanges();
                    dTotal = dTotal + (double)m_dtTableDet.Rows[i]["tot_amt"];
                    if (!m_dbDet.UpdateRow(this.m_dtTableDet.Rows[i], this.m_dtRowMst, true))
                    {
                        return false;
                    }
                }

                // The new customer's balance grows by the repriced total, which may differ from
                // the amount taken off the old customer.
                CustomersTable.UpdateCurrentBalance(GVar.Db, int.Parse(this.fbCustomer.Code.ToString()), dTotal, BizMode.SALE);


                this.m_sCurrentCcode = this.fbCustomer.Code.ToString();


                // Totals are redrawn after repricing.
                AddSumGridSale();
                return true;
            }

        }

        /// <summary>
        /// 거래처 변경시 단가변경
        /// </summary>
        /// <param name="_dtRow"></param>
        private void CustChangePrice(DataRow _dtRow)
        {
            //기준단가 보기
            DataTable dtTable = null;
            string sSql = string.Empty;
            double Buyprice = 0;
            double Saleprice = 0;
            double Baseprice = 0;

            // Prices are taken for the master's office, the newly selected customer and its price
            // number.
            int iOcode = (int)this.m_dtRowMst["ocode"];
            int iCcode = this.fbCustomer.GetCodeToInt(0);
            int iPriceNo = (int)m_dtRowCust["price_no"];
            int iPcode = (int)_dtRow["pcode"];
            double dQnt = (double)_dtRow["qty"];

            sSql = "";
            sSql += " select b.buyprice, b.saleprice, b.baseprice ";
            sSql += " from product_m as a  ";
            // Buy, sale and base prices come from the product's row for this office; unless
            // exactly one row is found they stay 0.
            sSql += " inner join product_d as b on (a.code = b.pcode and b.ocode = " + iOcode + ")";
            sSql += " where a.code = " + iPcode;

            dtTable = GVar.Db.GetDataTable(sSql);

            if (dtTable != null && dtTable.Rows.Count == 1)
            {
                Buyprice = (double)dtTable.Rows[0]["buyprice"];
                Saleprice = (double)dtTable.Rows[0]["saleprice"];
                Baseprice = (double)dtTable.Rows[0]["baseprice"];
            }

            // The customer price is computed as in InputProduct, with LastPriceKind read at once.
            double dprice = FnPrice.GetCustPrice(GVar.Db, iPcode, iCcode, BizMode.SALE, iOcode, this.dtpTradeDate.DateTime, iPriceNo, Buyprice, Saleprice, Baseprice, false);
            bool isSpecial = FnPrice.LastPriceKind == FnPrice.PriceKind.SPECIAL;

            double dSupAmt = 0, dVat = 0, dTotAmt = 0;
            double dDcAmt = 0;
            // A zero price writes 0 to supply, VAT, dc and total, while qty is kept.
            if (dprice != 0)
            {
                TaxType TaxYn = (TaxType)Convert.ToSByte(_dtRow["tax_type"]);
                TaxCalculateType TaxCal = (TaxCalculateType)this.cmbVattype.SelectedIndex;

                // Amount, VAT split and discount follow the same steps as InputProduct.
                double dAmt = Math.Round(dQnt * dprice, GVar.ConfigDB.OptAmtDecNum, MidpointRounding.AwayFromZero);
                FnPrice.GetAmtVatTot(dAmt, TaxYn, TaxCal, out dSupAmt, out dVat, out dTotAmt);

                //DC MODE의 경우 - SalePrice를 그대로 사용
                bool bDcChk;
                double dDcT = FnPrice.GetAllDiscount(GVar.Db, BizMode.SALE, this.dtpTradeDate.DateTime, iCcode, iPcode, Convert.ToDouble(m_dtRowCust["dcrate"].ToString()), dQnt, dprice, isSpecial, dTotAmt
                                                    , !m_DcFieldUse, out bDcChk);

                if (bDcChk == true)
                {
                    dprice = dDcT;
                    dAmt = Math.Round(dQnt * dprice, GVar.ConfigDB.OptAmtDecNum, MidpointRounding.AwayFromZero);
                    FnPrice.GetAmtVatTot(dAmt, TaxYn, TaxCal, out dSupAmt, out dVat, out dTotAmt);
                }
                else
                {
                    dDcAmt = dDcT;
                    if (dDcAmt != 0)
                    {
                        dAmt = Math.Round(dQnt * dprice, GVar.ConfigDB.OptAmtDecNum, MidpointRounding.AwayFromZero);
                        FnPrice.GetAmtVatTot(dAmt, TaxYn, TaxCal, out dSupAmt, out dVat, out dTotAmt, dDcAmt);
                    }
                }
            }

            // Quantity is written back unchanged along with the new price and amounts.
            _dtRow["qty"] = dQnt;
            _dtRow["price"] = dprice;
            _dtRow["sup_amt"] = dSupAmt;
            _dtRow["vat"] = dVat;
            _dtRow["dc"] = dDcAmt;
            _dtRow["tot_amt"] = dTotAmt;
        }

        /// <summary>
        /// 데이터를 입력(수정)한다
        /// </summary>
        private void SaleDataSave()
        {
            //마감여부 체크
            if (m_isClosedData)
            {
                // Closed slips are never saved.
                MsgBox.ShowInformation(Properties.Resources.MSG_DATA_CLOSED, "");
                return;
            }

            // An empty slip is not saved, so no master is created for it.
            if (m_dtTableDet == null || m_dtTableDet.Rows.Count == 0)
            {
                return;
            }

            // Only a new slip is saved here: the master first, then each line. A saved slip has
            // its lines written as they are edited.
            if (MasterIndex == -1)
            {
                if (!InsertMaster())
                {
                    return;
                }

                ProgressDialog pd = new ProgressDialog();
                // Progress runs per line, and saving stops at the first line that fails, leaving
                // the earlier lines inserted.
                pd.Show(this, "거래내역저장중..", m_dtTableDet.Rows.Count);

                for (int i = 0; i < m_dtTableDet.Rows.Count; i++)
                {
                    DataRow dRow = m_dtTableDet.Rows[i];

                    if (InsertDetail(dRow))
                    {
                        pd.Increase();
                    }
                    else
                    {
                        pd.Close();
                        return;
                    }
                }
                pd.Close();
            }
        }

        /// <summary>
        /// 마스터 전표 추가하는 함수
        /// </summary>
        /// <returns></returns>
        private bool InsertMaster()
        {
            //마감여부 체크
            if (m_isClosedData)
            {
                MsgBox.ShowInformation(Properties.Resources.MSG_DATA_CLOSED, "");
                return false;
            }
            // Copies date, customer and remarks from the screen onto the master row.
            if (!AssignMasterData())
            {
                return false;
            }

            // Validation messages come from the master table object; an empty message shows a
            // generic error.
            if (!m_dbMst.IsValidInput(SaveMode.ADDNEW, m_dtRowMst))
            {
                if (m_dbMst.LastInvalidErrMessage != string.Empty)
                {
                    MessageBox.Show(m_dbMst.LastInvalidErrMessage);
                }
                else
                {
                    MessageBox.Show("알 수 없는 오류 발생!");
                }
                return false;
            }

            // After insert the row holds the new midx, which becomes MasterIndex.
            if (!this.m_dbMst.InsertRow(m_dtRowMst, true))
            {
                return false;
            }

            this.MasterIndex = (int)m_dtRowMst["midx"];

            // PosCloseKeyUpdate is given the new master's index.
            m_dbMst.PosCloseKeyUpdate(MasterIndex);

            // Refreshes only the slip-number label for the inserted master.
            RefreshMaster(true);

            // Every in-memory line takes the new midx before InsertDetail writes it.
            for (int i = 0; i < m_dtTableDet.Rows.Count; i++)
            {
                m_dtTableDet.Rows[i]["midx"] = MasterIndex;
            }
            return true;
        }

        /// <summary>
        /// 마스터 전표 수정함수 - 한 항목만 수정됨
        /// </summary>
        /// <returns></returns>
        private bool UpdateMaster(string _fieldName)
        {
            //마감여부 체크
            if (m_isClosedData)
            {
                // Closed slips and slips with tax invoices are never updated.
                MsgBox.ShowInformation(Properties.Resources.MSG_DATA_CLOSED, "");
                return false;
            }

            if (this.m_itaxIssuedType != 0)
            {
                MsgBox.ShowInformation("(세금)계산서가 발행된 전표는 수정을 할 수 없습니다.", "");
                return false;
            }

            // The updater is stamped whenever an update is attempted.
            TableBase.ChangedAssign(this.m_dtRowMst, "data_updater", GVar.LoginUser.UserCode);
            TableBase.ChangedAssign(this.m_dtRowMst, "data_updater_name", GVar.LoginUser.UserName);
            // For the data_updated stamp, ChangedAssign's result decides: when it reports no
            // change the method returns true without writing.
            if (_fieldName == "data_updated" && (!TableBase.ChangedAssign(this.m_dtRowMst, "data_updated", DateTime.Now)))
            {
                //데이터 갱신시각이 갱신되지 않았을 경우 수정없음 처리
                return true;
            }

            // Validation messages come from the master table object.
            if (!this.m_dbMst.IsValidInput(SaveMode.EDIT, m_dtRowMst))
            {
                if (this.m_dbMst.LastInvalidErrMessage != string.Empty)
                {
                    MessageBox.Show(this.m_dbMst.LastInvalidErrMessage);
                }
                else
                {
                    MessageBox.Show("알 수 없는 오류 발생!");
                }

                return false;
            }

            // Writes only the named field of the master row.
            if (!m_dbMst.UpdateField(m_dtRowMst, _fieldName, true))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 바뀐 데이터를 Dataset에 입력하는 함수
        /// </summary>
        /// <returns></returns>
        private bool AssignMasterData()
        {
            //dealdate, ccode, remarks,	input_type 만 있으면 되므로 나머지 항목은 default값 처리
            TableBase.ChangedAssign(m_dtRowMst, "dealdate", this.dtpTradeDate.DateTime);
            // Only date, customer and remarks are taken from the screen; the other master columns
            // keep NewMaster's defaults.
            TableBase.ChangedAssign(m_dtRowMst, "ccode", this.fbCustomer.GetCodeToInt(0));
            TableBase.ChangedAssign(m_dtRowMst, "remarks", this.txtRemarks.Text);

            // Marks the remarks as saved so the lost-focus handler does not write them again.
            this.txtRemarks.IsModified = false;

            return true;
        }

        /// <summary>
        /// 디테일 data Insert 처리
        /// </summary>
        /// <param name="_dRow"></param>
        /// <returns></returns>
        private bool InsertDetail(DataRow _dRow)
        {
            // Validation failure shows the table object's message, or a generic one when it is
            // empty.
            if (!m_dbDet.IsValidInput(SaveMode.ADDNEW, _dRow))
            {
                if (m_dbDet.LastInvalidErrMessage != string.Empty)
                {
                    MessageBox.Show(m_dbDet.LastInvalidErrMessage);
                    return false;
                }
                else
                {
                    MessageBox.Show("알 수 없는 오류 발생!");
                    return false;
                }
            }
            // The line is inserted together with the master row.
            if (!this.m_dbDet.InsertRow(_dRow, m_dtRowMst, true))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 디테일 data Update 처리
        /// </summary>
        /// <param name="_dtRow"></param>
        /// <returns></returns>
        private bool UpdateDetail(DataRow _dtRow, string _fieldName)
        {
            //마감여부 체크
            if (m_isClosedData)
            {
                // Closed data and lines with a tax invoice number are refused before any value is
                // touched.
                MsgBox.ShowInformation(Properties.Resources.MSG_DATA_CLOSED, "");
                return false;
            }

            if (_dtRow["taxno"] != System.DBNull.Value)
            {
                MsgBox.ShowInformation("(세금)계산서가 발행된 건은 수정을 할 수 없습니다.", "");
                return false;
            }

            double dDifference;

            //수정전 TotAmt값
            double dOldTotAmt = (double)_dtRow["tot_amt", DataRowVersion.Original];
            //Old qty
            double dOldQty = (double)_dtRow["qty", DataRowVersion.Original];

            // Pack size and box/piece quantities are read for converting between quantity and
            // boxes.
            int iPacount = (int)_dtRow["packqty"];
            double dBoxQty = (double)_dtRow["box_qty"];
            double dPceQty = (double)_dtRow["pce_qty"];
            // The updater is stamped on the line before recalculation.
            _dtRow["data_updater"] = GVar.LoginUser.UserCode;

            switch (_fieldName)
            {
                // Editing boxes or pieces recomputes the quantity, and the line is repriced only
                // when the quantity actually changed.
                case "box_qty":
                case "pce_qty":
                    double dqty;
                    GMod.CalculateBoxToQty(iPacount, dBoxQty, dPceQty, out dqty);
                    if (dqty != dOldQty)
                    {
                        _dtRow["qty"] = dqty;
                        CellValueChanged_QtyOrPrice(_dtRow, "qty");
                    }
                    break;
                // Editing quantity recomputes boxes and pieces, then reprices the line.
                case "qty":
                    double dBox;
                    double dPce;
                    GMod.CalculateQtyToBox((double)_dtRow["qty"], iPacount, out dBox, out dPce);
                    if (dBox != dBoxQty)
                    {
                        _dtRow["box_qty"] = dBox;
                    }
                    if (dPce != dPceQty)
                    {
                        _dtRow["pce_qty"] = dPce;
                    }
                    CellValueChanged_QtyOrPrice(_dtRow, _fieldName);
                    break;
                // "c.vattype" is the name cmbVattype_SelectionChanged passes so lines are repriced
                // under the new VAT type.
                case "price":
                case "c.vattype":
                    CellValueChanged_QtyOrPrice(_dtRow, _fieldName);
                    break;
                // Editing supply or VAT directly makes the total their sum: 10000 and 1000 give
                // 11000.
                case "sup_amt":
                case "vat":
                    CellValueChanged_Amount(_dtRow);
                    break;
                case "dc":
                    CellValueChanged_DC(_dtRow);
                    break;
                // Other field names, including "", skip recalculation and only validate and save.
                default:
                    break;
            }

            // On invalid input the edited field goes back to its Original row value; "" is not a
            // column, so nothing is restored for it.
            if (!m_dbDet.IsValidInput(SaveMode.EDIT, _dtRow))
            {
                if (m_dbDet.LastInvalidErrMessage != string.Empty)
                {
                    MessageBox.Show(m_dbDet.LastInvalidErrMessage);
                }
                else
                {
                    MessageBox.Show("알 수 없는 오류 발생!");
                }

                if (_dtRow.Table.Columns.Contains(_fieldName))
                {
                    _dtRow[_fieldName] = _dtRow[_fieldName, DataRowVersion.Original];
                }
                return false;
            }
            // Writes the whole line together with the master row.
            if (!m_dbDet.UpdateRow(_dtRow, this.m_dtRowMst, true))
            {
                return false;
            }

            // Totals are redrawn only when the line total changed from its Original value.
            dDifference = (double)_dtRow["tot_amt"] - dOldTotAmt;
            if (dDifference != 0)
            {
                AddSumGridSale();
            }

            return true;
        }

        /// <summary>
        /// The total is supply plus VAT, with no rounding or discount applied.
        /// </summary>
        private bool CellValueChanged_Amount(DataRow _dtRow)
        {
            double dTaxNoneAmt = (double)_dtRow["sup_amt"];
            double dTaxAmt = (double)_dtRow["vat"];

            double dTotalAmt = dTaxNoneAmt + dTaxAmt;
            _dtRow["tot_amt"] = dTotalAmt;

            return true;
        }

        /// <summary>
        /// Reprices a line from its quantity, price and dc, with dc taken off by GetAmtVatTot: 2 ×
        /// 4500 = 9000 with dc 900.
        /// </summary>
        private bool CellValueChanged_DC(DataRow _dtRow)
        {

            TaxType TaxYn = (TaxType)Convert.ToSByte(_dtRow["tax_type"]);
            TaxCalculateType TaxCal = (TaxCalculateType)this.cmbVattype.SelectedIndex;

            double dQty = (double)_dtRow["qty"];
            double dPrice = (double)_dtRow["price"];
            // 전체 DC필드값으로 최종값 및 하위 총계값 연산 처리함
            double dDiscount = (double)_dtRow["dc"];

            double dSupAmt;
            double dVat;
            double dTotAmt;
            double dAmt = Math.Round(dQty * dPrice, GVar.ConfigDB.OptAmtDecNum, MidpointRounding.AwayFromZero);
            FnPrice.GetAmtVatTot(dAmt, TaxYn, TaxCal, out dSupAmt, out dVat, out dTotAmt, dDiscount);

            _dtRow["sup_amt"] = dSupAmt;
            _dtRow["vat"] = dVat;
            _dtRow["tot_amt"] = dTotAmt;
            return true;
        }
        #endregion


        #region 결제 - 현금, 카드, 복합
        /// <summary>
        /// Card payment: the slip is saved first; with no lines it can become an unpaid-balance
        /// receipt, and a successful payment starts a new sale.
        /// </summary>
        private void btnPay_C_Click(object sender, RoutedEventArgs e)
        {
            bool bMisuSave = false;

            //먼저 매출자료를 저장
            SaleDataSave();

            // MasterIndex still -1 after saving means no lines were saved, so the window offers a
            // receipt against the customer's unpaid balance.
            if (this.MasterIndex == -1)
            {
                if (MessageBox.Show("입력된 거래자료가 없습니다. 미수금 입금처리를 하시겠습니까?", "미수금 입금처리", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                {
                    return;
                }
                bMisuSave = true;
            }

            // Card mode of the shared payment window, given the customer, the receipt flag and the
            // credit flag.
            PosCashPayWindow win = new PosCashPayWindow(PosCashPayWindow.CashPayType.CARD);
            win.Owner = this;
            win.m_iCcode = this.fbCustomer.GetCodeToInt(0);
            win.m_bMisuSave = bMisuSave;
            win.m_bCredit = m_bCredit;

            // Receive type 1 marks the next slip search and receipt print as working on a receipt
            // nidx.
            if (bMisuSave)
            {
                m_iReceiveType = 1;
            }
            else
            {
                m_iReceiveType = 0;
            }

            // -1 is passed for an unpaid-balance receipt, since no sale exists.
            win.ResultMasterIdx = this.MasterIndex;
            var result = win.ShowDialog();
            // Only a confirmed payment clears the screen for the next sale.
            if (result == true) //수금 처리가 정상적으로 되었을 경우
            {
                NewSale();
                txtInput.Focus();
            }
        }

        /// <summary>
        /// Cash payment, otherwise the same as the card handler.
        /// </summary>
        private void btnPay_P_Click(object sender, RoutedEventArgs e)
        {
            bool bMisuSave = false;

            //먼저 매출자료를 저장
            SaleDataSave();

            if (this.MasterIndex == -1)
            {
                if (MessageBox.Show("입력된 거래자료가 없습니다. 미수금 입금처리를 하시겠습니까?", "미수금 입금처리", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                {
                    return;
                }
                bMisuSave = true;
            }

            // Cash mode of the same payment window.
            PosCashPayWindow win = new PosCashPayWindow(PosCashPayWindow.CashPayType.CASH);

            win.Owner = this;
            win.m_iCcode = this.fbCustomer.GetCodeToInt(0);
            win.m_bMisuSave = bMisuSave;
            win.m_bCredit = m_bCredit;
            win.ResultMasterIdx = this.MasterIndex;

            if (bMisuSave)
            {
                m_iReceiveType = 1;
            }
            else
            {
                m_iReceiveType = 0;
            }

            var result = win.ShowDialog();
            if (result == true) //수금 처리가 정상적으로 되었을 경우
            {
                NewSale();
                txtInput.Focus();
            }
        }

        /// <summary>
        /// Complex payment needs a saved slip; unpaid-balance receipts are not offered here.
        /// </summary>
        private void btnPay_Complex_Click(object sender, RoutedEventArgs e)
        {
            bool bMisuSave = false;

            //먼저 매출자료를 저장
            SaleDataSave();

            if (this.MasterIndex == -1)
            {
                MessageBox.Show("입력된 거래자료가 없습니다.\n\n미수금 입금은 복합결제를 지원하지 않습니다.", "확인");
                return;
            }

            // The complex payment window gets the saved slip and the customer; receive type is set
            // to a sale.
            PosCashPayComPlexWindow win = new PosCashPayComPlexWindow();
            win.Owner = this;
            win.m_bMisuSave = bMisuSave;
            win.ResultMasterIdx = this.MasterIndex;
            win.m_iCcode = this.fbCustomer.GetCodeToInt(0);
            win.m_bCredit = m_bCredit;
            m_iReceiveType = 0;

            var result = win.ShowDialog();
            if (result == true) //수금 처리가 정상적으로 되었을 경우
            {
                NewSale();
                txtInput.Focus();
            }
        }
        #endregion

        #region 버튼- 수량변경, 금액계산, 행삭제, 상품등록

        /// <summary>
        /// 그리드 수량,금액 계산함수
        /// </summary>
        /// <param name="_dtRow"></param>
        /// <param name="_columnName"></param>
        /// <returns></returns>
        private bool CellValueChanged_QtyOrPrice(DataRow _dtRow, string _columnName)
        {
            // The current customer and trade date drive the special price and discount lookups.
            int iCcode = this.fbCustomer.GetCodeToInt(0);
            int iPcode = (int)_dtRow["pcode"];
            double dQty = (double)_dtRow["qty"];
            double dPrice = (double)_dtRow["price"];
            // The amount here is not rounded; only the recalculation branches below round it.
            double dAmt = (dQty * dPrice);
            TaxType TaxYn = (TaxType)Convert.ToSByte(_dtRow["tax_type"]);
            TaxCalculateType TaxCal = (TaxCalculateType)this.cmbVattype.SelectedIndex;

            double dSup, dVat, dTot;
            FnPrice.GetAmtVatTot(dAmt, TaxYn, TaxCal, out dSup, out dVat, out dTot);

            //특별할인 구하기
            double dDiscount = FnPrice.GetSpecialPrice(GVar.Db, iPcode, iCcode, BizMode.SALE, this.dtpTradeDate.DateTime);

            // The line counts as specially priced when its current price equals the special price
            // returned for this product and customer.
            bool isSpecial = dPrice == dDiscount;

            // DC MODE의 경우 - SalePrice를 그대로 사용
            double dDis = 0;

            bool bDcChk;
            // Same discount rules as InputProduct: bDcChk true replaces the working price,
            // otherwise the result is a dc amount.
            double dDcT = FnPrice.GetAllDiscount(GVar.Db, BizMode.SALE, this.dtpTradeDate.DateTime, iCcode, iPcode
                                                , Convert.ToDouble(m_dtRowCust["dcrate"].ToString()), dQty, dPrice, isSpecial, dTot
                                                , !m_DcFieldUse, out bDcChk);
            if (bDcChk == true)
            {
                dPrice = dDcT;
                dAmt = Math.Round(dQty * dPrice, GVar.ConfigDB.OptAmtDecNum, MidpointRounding.AwayFromZero);
                FnPrice.GetAmtVatTot(dAmt, TaxYn, TaxCal, out dSup, out dVat, out dTot);
            }
            else
            {
                dDis = dDcT;
                if (dDis != 0)
                {
                    dAmt = Math.Round(dQty * dPrice, GVar.ConfigDB.OptAmtDecNum, MidpointRounding.AwayFromZero);
                    FnPrice.GetAmtVatTot(dAmt, TaxYn, TaxCal, out dSup, out dVat, out dTot, dDis);
                }
            }

            // Only supply, VAT, dc and total are written back; the price column keeps its value.
            _dtRow["sup_amt"] = dSup;
            _dtRow["vat"] = dVat;
            _dtRow["dc"] = dDis;
            _dtRow["tot_amt"] = dTot;

            return true;
        }

        /// <summary>
        /// 그리드 합계 처리
        /// </summary>
        private void AddSumGridSale()
        {
            // Five sums, in this order, from the detail table.
            string[] colnames = new string[] { "sum_sup", "sum_vat", "sum_dc", "sum_tot", "sum_qty" };
            double[] total = new double[colnames.Length];
            // Compute is skipped on an empty table, so every sum stays 0.
            if (this.m_dtTableDet.Rows.Count > 0)
            {
                total[0] = (double)m_dtTableDet.Compute("SUM(sup_amt)", string.Empty);
                total[1] = (double)m_dtTableDet.Compute("SUM(vat)", string.Empty);
                total[2] = (double)m_dtTableDet.Compute("SUM(dc)", string.Empty);
                total[3] = (double)m_dtTableDet.Compute("SUM(tot_amt)", string.Empty);
                total[4] = (double)m_dtTableDet.Compute("SUM(qty)", string.Empty);
            }

            double[] adder = new double[colnames.Length];

            bool diffExists = false;
            for (int i = 0; i < colnames.Length; i++)
            {
                // Each sum is compared with m_total; when none differ, the boxes keep their text,
                // except that an empty grid resets them to 0.
                adder[i] = total[i] - m_total[i];
                if (adder[i] != 0)
                {
                    diffExists = true;
                }
            }


            if (!diffExists)
            {
                if (m_dtTableDet.Rows.Count == 0)
                {
                    //합계가 없는경우 - 합계필드 표시값 초기화
                    this.txtTotDc.Text = string.Format("{0:#,##0.#####}", 0);
                    this.txtTotAmt.Text = string.Format("{0:#,##0.#####}", 0);
                    this.txtTotQty.Text = string.Format("{0:#,##0.#####}", 0);
                    this.txtTot.Text = string.Format("{0:#,##0.#####}", 0);
                    CalTotalMisu();

                }
                return;
            }

            // Both txtTot and txtTotAmt show the summed line totals: lines of 3000 and 2000 show
            // 5,000. txtTot's change event also updates the customer display.
            this.txtTotDc.Text = string.Format("{0:#,##0.#####}", total[2]);
            this.txtTotAmt.Text = string.Format("{0:#,##0.#####}", total[3]);
            this.txtTotQty.Text = string.Format("{0:#,##0.#####}", total[4]);
            this.txtTot.Text = string.Format("{0:#,##0.#####}", total[3]);
            // Recomputes the unpaid balance from the new total.
            CalTotalMisu();
        }

        private void btnPlus_Click(object sender, RoutedEventArgs e)
        {
            // Adds one to the focused line.
            AddQty(1);
        }

        private void btnMinus_Click(object sender, RoutedEventArgs e)
        {
            // Takes one from the focused line; quantities may go to zero or below.
            AddQty(-1);
        }

        /// <summary>
        /// Adds a delta to the focused line's quantity: 2 with -1 becomes 1.
        /// </summary>
        private void AddQty(double _qty)
        {
            if (m_dtTableDet == null || m_dtTableDet.Rows.Count == 0)
            {
                System.Windows.MessageBox.Show("수량을 수정할 행이 없습니다.\n\n먼저, 수량을 수정할 줄을 선택하세요.");
                this.txtInput.Text = "";
                txtInput.Focus();
                return;
            }

            DataRow dtRow = m_dtTableDet.Rows[this.dataGrid.GetListIndexByRowHandle(this.dataGrid.View.FocusedRowHandle)];
            dtRow["qty"] = (double)dtRow["qty"] + _qty;

            // A saved slip is repriced and written through UpdateDetail, and the line is rejected
            // back to its last accepted values if that fails.
            if (MasterIndex != -1)
            {
                if (!UpdateDetail(dtRow, "qty"))
                {
                    dtRow.RejectChanges();
                    return;
                }
            }
            else
            {
                // A new slip is repriced in memory and accepted, so the next edit starts from
                // these values.
                CellValueChanged_QtyOrPrice(dtRow, "qty");
                m_dtTableDet.AcceptChanges();
                AddSumGridSale();
            }
            this.txtInput.Text = "";
            txtInput.Focus();
        }

        /// <summary>
        /// Sets the focused line to an absolute quantity, with the same saved/new split as AddQty.
        /// </summary>
        private void SetQty(double _qty)
        {
            if (m_dtTableDet == null || m_dtTableDet.Rows.Count == 0)
            {
                System.Windows.MessageBox.Show("수량을 수정할 행이 없습니다.\n\n먼저, 수량을 수정할 줄을 선택하세요.");
                this.txtInput.Text = "";
                txtInput.Focus();
                return;
            }

            DataRow dtRow = m_dtTableDet.Rows[this.dataGrid.GetListIndexByRowHandle(this.dataGrid.View.FocusedRowHandle)];
            dtRow["qty"] = _qty;

            if (MasterIndex != -1)
            {
                if (!UpdateDetail(dtRow, "qty"))
                {
                    dtRow.RejectChanges();
                    return;
                }
                // Stock is refreshed only on the saved path.
                SetStockQnt((int)dtRow["pcode"], (int)dtRow["scode"]);
            }
            else
            {
                CellValueChanged_QtyOrPrice(dtRow, "qty");
                m_dtTableDet.AcceptChanges();
                AddSumGridSale();
            }

            this.txtInput.Text = "";
            txtInput.Focus();
        }

        private void txtRemarks_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Remarks are saved when the box loses focus.
            UpdateMasterCommonTextBox(this.txtRemarks, "remarks");
        }

        /// <summary>
        /// 마스터 - 공용 텍스트박스 처리
        /// </summary>
        /// <param name="_txtBox"></param>
        /// <param name="_field"></param>
        /// <returns></returns>
        private bool UpdateMasterCommonTextBox(MjTextBox _txtBox, string _field)
        {
            // Only a saved slip is updated here; a new slip picks up remarks in AssignMasterData
            // when it is saved.
            if (MasterIndex != -1)
            {
                if (_txtBox.IsModified && !m_isRefreshMaster)
                {
                    // ChangedAssign reporting no change ends without a database write.
                    if (!TableBase.ChangedAssign(this.m_dtRowMst, _field, _txtBox.Text))
                    {
                        return true;
                    }

                    if (!UpdateMaster(_field))
                    {
                        // A failed update puts the Original value back in the box.
                        _txtBox.Text = this.m_dtRowMst[_field, DataRowVersion.Original].ToString();
                        return false;
                    }
                    // Cleared so the next lost focus does not write again.
                    _txtBox.IsModified = false;
                }
            }
            return true;
        }

        /// <summary>
        /// 한줄 지우기
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnDelRow_Click(object sender, RoutedEventArgs e)
        {
            // Nothing to delete on an empty grid.
            if (m_dtTableDet == null || m_dtTableDet.Rows.Count == 0)
            {
                return;
            }

            // The confirmation can be switched off by option.
            if (GMod.GetUserConfig("PosSetUpWindow", BizConfigLocation.UserConfig).GetValue("POS_삭제시묻지않기", false.ToString()) == false.ToString())
            {
                if (MsgBox.ShowYesNo("선택된 자료를 정말로 삭제 하시겠습니까?\n\n※[POS설정]에서 이 메시지를 생략할 수 있습니다.", "전표 삭제") == MessageBoxResult.No)
                {
                    txtInput.Focus();
                    return;
                }
            }

            int i;
            // A saved slip deletes the line in the database and stamps the master when the slip
            // was loaded rather than newly built.
            if (MasterIndex != -1)
            {
                i = DeleteDetailPer();
                if (i > 0)
                {
                    MjWpfForms.FloatMsg.Show(Properties.Resources.MSG_DEL_SUCC
                        , this);
                    if (!m_isNewMaster)
                    {
                        UpdateMaster("data_updated");
                    }
                }
            }
            else
            {
                // A new slip only removes the line from memory.
                DeleteDetailPerView();
            }
            txtInput.Focus();
        }

        /// <summary>
        /// 전체 지우기
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnDelAll_Click(object sender, RoutedEventArgs e)
        {
            // Nothing to delete on an empty grid.
            if (m_dtTableDet == null || m_dtTableDet.Rows.Count == 0)
            {
                return;
            }

            if (GMod.GetUserConfig("PosSetUpWindow", BizConfigLocation.UserConfig).GetValue("POS_삭제시묻지않기", false.ToString()) == false.ToString())
            {
                if (MsgBox.ShowYesNo("전체자료를 정말로 삭제 하시겠습니까?\n\n※[POS설정]에서 이 메시지를 생략할 수 있습니다.", "전표 삭제") == MessageBoxResult.No)
                {
                    txtInput.Focus();
                    return;
                }
            }

            int i;
            if (MasterIndex != -1)
            {
                // false because this handler has already asked for confirmation.
                i = DeleteDetailTotal(false);
                if (i > 0)
                {
                    MjWpfForms.FloatMsg.Show(Properties.Resources.MSG_DEL_SUCC
                        , this);
                    if (!m_isNewMaster)
                    {
                        UpdateMaster("data_updated");
                    }
                }
            }
            else
            {
                // A new slip only removes its lines from memory.
                DeleteDetailTotalView();
            }
            txtInput.Focus();
        }
        /// <summary>
        /// 해당행만 삭제 - 신규등록처리
        /// </summary>
        private void DeleteDetailPerView()
        {
            // The focused line's key value locates it for DataRowDelete.
            System.Data.DataRowView drv = this.dataGrid.GetRow(this.dataGrid.View.FocusedRowHandle) as System.Data.DataRowView;

            GVar.Db.DataRowDelete(m_dtTableDet, drv[this.m_dbDet.KeyField2].ToString());
            // Totals are redrawn after the removal.
            AddSumGridSale();
        }
        /// <summary>
        /// 전체 삭제 - 신규등록처리
        /// </summary>
        private void DeleteDetailTotalView()
        {
            // Keys are gathered first and deleted afterwards, because removing rows while walking
            // them by index would shift later positions.
            string[] keyValue = new string[m_dtTableDet.Rows.Count];
            int y = 0;
            for (int i = 0; i < m_dtTableDet.Rows.Count; i++)
            {
                System.Data.DataRowView drv = this.dataGrid.GetRowByListIndex(i) as System.Data.DataRowView;

                keyValue[y++] = (drv[this.m_dbDet.KeyField2].ToString());
            }

            for (int x = 0; x < keyValue.Length; x++)
            {
                GVar.Db.DataRowDelete(m_dtTableDet, keyValue[x]);
            }
            // Totals are redrawn after all removals.
            AddSumGridSale();

        }


        /// <summary>
        /// 해당행만 삭제 - 원전표수정
        /// </summary>
        private int DeleteDetailPer()
        {
            // Returns the number of lines deleted: 0 or 1.
            if (MasterIndex == -1 || m_dtTableDet.Rows.Count == 0)
            {
                return 0;
            }

            //마감여부 체크
            if (m_isClosedData)
            {
                // Closed slips and slips with tax invoices are never changed.
                MsgBox.ShowInformation(Properties.Resources.MSG_DATA_CLOSED, "");
                return 0;
            }

            if (m_itaxIssuedType != 0)
            {
                MsgBox.ShowInformation("(세금)계산서가 발행된 전표는 삭제를 할 수 없습니다.", "");
                return 0;
            }

            // The focused grid row supplies the key of the line to delete.
            System.Data.DataRowView drv = this.dataGrid.GetRow(this.dataGrid.View.FocusedRowHandle) as System.Data.DataRowView;

            int iCnt = 0;
            // The detail table object must allow the delete before anything is removed.
            if (!this.m_dbDet.IsValidDelete(this.MasterIndex.ToString(), drv[this.m_dbDet.KeyField2].ToString()))
            {
                if (this.m_dbDet.LastInvalidErrMessage != string.Empty)
                {
                    System.Windows.MessageBox.Show(this.m_dbDet.LastInvalidErrMessage);
                }
                else
                {
                    System.Windows.MessageBox.Show("알수 없는 오류 발생!");
                }
                return iCnt;
            }
            // A failed delete returns 0.
            if (!this.m_dbDet.DeleteRow(this.MasterIndex.ToString(), drv[this.m_dbDet.KeyField2].ToString(), true))
            {
                return iCnt;
            }
            iCnt++;
            // The delete log is written before the in-memory line is removed, because Rows.Find
            // needs the line to still be in the table.
            this.m_dbDet.WriteDeletedLog(this.m_dtRowMst, m_dtTableDet.Rows.Find(drv[this.m_dbDet.KeyField2].ToString()));

            // Removes the in-memory line only after the database delete.
            GVar.Db.DataRowDelete(m_dtTableDet, drv[this.m_dbDet.KeyField2].ToString());

            // Totals are redrawn after a successful delete.
            if (iCnt > 0)
            {
                this.AddSumGridSale();
            }

            return iCnt;
        }
        /// <summary>
        /// 전체 삭제 - 원전표수정
        /// </summary>
        private int DeleteDetailTotal(bool _bMsgYn = true)
        {
            // Returns how many lines were deleted before stopping.
            if (MasterIndex == -1 || m_dtTableDet.Rows.Count == 0)
            {
                return 0;
            }

            //마감여부 체크
            if (m_isClosedData)
            {
                // Closed slips and slips with tax invoices are never changed.
                MsgBox.ShowInformation(Properties.Resources.MSG_DATA_CLOSED, "");
                return 0;
            }
            if (m_itaxIssuedType != 0)
            {
                MsgBox.ShowInformation("(세금)계산서가 발행된 전표는 삭제를 할 수 없습니다.", "");
                return 0;
            }


            // Asks once for the whole slip, showing the line count.
            if (_bMsgYn == true)
            {
                string sTitle = "삭제";
                string sMsg = string.Format("{0}\n\n({1}건 선택됨)"
                                , Properties.Resources.MSG_DEL_YN, m_dtTableDet.Rows.Count);
                if (MsgBox.ShowYesNo(sMsg, sTitle) == MessageBoxResult.No)
                {
                    return 0;
                }
            }


            // Keys are collected from the grid first so the deletes below do not shift positions.
            string[] keyValue = new string[m_dtTableDet.Rows.Count];
            int y = 0;
            for (int i = 0; i < m_dtTableDet.Rows.Count; i++)
            {
                System.Data.DataRowView drv = this.dataGrid.GetRowByListIndex(i) as System.Data.DataRowView;

                keyValue[y++] = (drv[this.m_dbDet.KeyField2].ToString());
            }

            int iCnt = 0;
            // Stops at the first refused or failed line: with 5 lines and the third failing, it
            // returns 2 and the first two are gone.
            for (int x = 0; x < keyValue.Length; x++)
            {
                if (!this.m_dbDet.IsValidDelete(this.MasterIndex.ToString(), keyValue[x]))
                {
                    if (this.m_dbDet.LastInvalidErrMessage != string.Empty)
                    {
                        System.Windows.MessageBox.Show(this.m_dbDet.LastInvalidErrMessage);
                    }
                    else
                    {
                        System.Windows.MessageBox.Show("알수 없는 오류 발생!");
                    }

                    return iCnt;
                }
                if (!this.m_dbDet.DeleteRow(this.MasterIndex.ToString(), keyValue[x], true))
                {
                    return iCnt;
                }
                iCnt++;
                this.m_dbDet.WriteDeletedLog(this.m_dtRowMst, m_dtTableDet.Rows.Find(keyValue[x]));

                GVar.Db.DataRowDelete(m_dtTableDet, keyValue[x]);

            }
            if (iCnt > 0)
            {
                // Totals are redrawn when at least one line went.
                this.AddSumGridSale();
            }
            return iCnt;
        }

        /// <summary>
        /// 수량변경
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnQntCng_Click(object sender, RoutedEventArgs e)
        {
            string sTxt = string.Empty;

            sTxt = this.txtInput.Text;
            // The quantity comes from the input box.
            if (sTxt == "")
            {
                MessageBox.Show("변경할 수량을 입력하여 주십시요!", "확인");
                this.txtInput.Focus();
                return;
            }

            // Unlike Enter in the input box, no length limit applies here.
            if (!GMod.IsValidateNumber(sTxt))
            {
                MessageBox.Show("입력한 값이 숫자가 아닙니다!", "확인");
                this.txtInput.Focus();
                return;
            }

            // Sets the focused line to the entered quantity.
            SetQty(double.Parse(sTxt));
        }
        #endregion

        #region 매출편집 관련 - 기존 매출자료 불러오기
        /// <summary>
        /// 전표검색 처리
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnFindSlip_Click(object sender, RoutedEventArgs e)
        {
            // The slip search opens with the current customer preset.
            var win = new PosSaleFindWindow();
            win.Owner = this;
            win.M_Ccode = this.fbCustomer.GetCodeToInt(0);
            win.M_Cname = this.fbCustomer.Text;

            if (win.ShowDialog() == true)
            {
                int iRtn;

                // A positive index loads that slip with the receive type the search reports.
                if (win.ResultMasterIdx > 0)
                {
                    m_iReceiveType = win.M_iReceiveType;
                    RefreshDataTable(win.ResultMasterIdx);
                    this.AddSumGridSale();
                    txtInput.Focus();
                    PosViewSync(1);

                    // The receipt form option defaults to 1.
                    iRtn = int.Parse(GMod.GetUserConfig("PosSetUpWindow", BizConfigLocation.UserConfig).GetValue("POS_영수증양식", "1"));

                    switch (win.returnType)
                    {
                        // A full return prints the slip now loaded; a resale prints the return
                        // slip the search reports.
                        case PosFindSlipReturnType.MINUS_ALL: //전량반품
                            PosReceiptPrint.PrintRcpt(MasterIndex, m_iReceiveType, this, SetPrintRcpt(), true, iRtn);
                            break;
                        case PosFindSlipReturnType.RESALE:  //재판매
                            PosReceiptPrint.PrintRcpt(win.ResultMinusMasterIdx, m_iReceiveType, this, SetPrintRcpt(), true, iRtn);
                            break;
                    }
                }
            }
        }
        #endregion

        #region 키패드 함수
        private void btnNumPadEnter_Click(object sender, RoutedEventArgs e)
        {
            // Same as pressing Enter in the input box.
            Input_Enter();
        }

        private void btnNumPadBack_Click(object sender, RoutedEventArgs e)
        {
            // Deletes the character before the caret: "123" with the caret at 2 becomes "13" with
            // the caret at 1.
            int iPnt = txtInput.CaretIndex;

            if (txtInput.Text.Length > 0 && iPnt > 0)
            {
                txtInput.Focus();
                txtInput.Text = txtInput.Text.Remove(iPnt - 1, 1);
                txtInput.CaretIndex = iPnt - 1;
            }
            else
            {
                txtInput.Focus();
            }
        }

        private void btnNumPad0_Click(object sender, RoutedEventArgs e)
        {
            // Each digit key appends its digit through SetNumPad.
            SetNumPad("0");
        }

        private void btnNumPad1_Click(object sender, RoutedEventArgs e)
        {
            SetNumPad("1");
        }

        private void btnNumPad2_Click(object sender, RoutedEventArgs e)
        {
            SetNumPad("2");
        }

        private void btnNumPad3_Click(object sender, RoutedEventArgs e)
        {
            SetNumPad("3");
        }

        private void btnNumPad4_Click(object sender, RoutedEventArgs e)
        {
            SetNumPad("4");
        }

        private void btnNumPad5_Click(object sender, RoutedEventArgs e)
        {
            SetNumPad("5");
        }

        private void btnNumPad6_Click(object sender, RoutedEventArgs e)
        {
            SetNumPad("6");
        }

        private void btnNumPad7_Click(object sender, RoutedEventArgs e)
        {
            SetNumPad("7");
        }

        private void btnNumPad8_Click(object sender, RoutedEventArgs e)
        {
            SetNumPad("8");
        }

        private void btnNumPad9_Click(object sender, RoutedEventArgs e)
        {
            SetNumPad("9");
        }

        private void btnNumPadt_Click(object sender, RoutedEventArgs e)
        {
            // Appends two zeros.
            SetNumPad("00");
        }

        private void btnNumPadtt2_Click(object sender, RoutedEventArgs e)
        {
            // Appends three zeros.
            SetNumPad("000");
        }

        /// <summary>
        /// Keypad text always goes to the end of the box, whatever the caret position, and the
        /// caret follows it.
        /// </summary>
        private void SetNumPad(string _sNum)
        {
            string sTmp = string.Empty;

            this.txtInput.Focus();

            sTmp = this.txtInput.Text;
            sTmp = sTmp + _sNum;

            this.txtInput.Text = sTmp;
            this.txtInput.CaretIndex = this.txtInput.Text.Length;
        }
        #endregion

        #region 설정, 영수증, 포스머니, 현금서랍
        private void btnSetUp_Click(object sender, RoutedEventArgs e)
        {
            // This window shows a message instead of opening setup.
            MessageBox.Show(this, "오프라인 모드에서는 사용할 수 없는 기능입니다.", MjLib.ApplicationDetails.ProductName);
        }

        /// <summary>
        /// The popup picks the output: 0 prints the deal statement, other values print the receipt
        /// in that form.
        /// </summary>
        private void btnPrnRcpt_Click(object sender, RoutedEventArgs e)
        {
            int iRtn = 1;

            PosReceiptPopUpWindow win = new PosReceiptPopUpWindow();
            var result = win.ShowDialog();

            if (result == true)
            {
                iRtn = win.Result_iReceive;
            }
            else
            {
                // Cancelling the popup prints nothing.
                return;
            }

            if (iRtn == 0)
            {
                PrintDeal();
                return;
            }

            PosReceiptPrint.PrintRcpt(MasterIndex, m_iReceiveType, this, SetPrintRcpt(), true, iRtn);
        }

        /// <summary>
        /// Returns 2 when every receipt of the slip has dealtype 0, and 1 when they are of another
        /// type, mixed or absent.
        /// </summary>
        private int SetPrintRcpt()
        {
            string sSql = string.Empty;
            int iRtn = 1;
            DataTable dtTable = null;

            sSql = "select a.dealtype from receive as a";
            sSql += " where ";
            // A sale is matched by dealidx and an unpaid-balance receipt by nidx.
            if (m_iReceiveType == 0)
            {
                sSql = sSql + " a.dealidx = " + MasterIndex;
            }
            else
            {
                sSql = sSql + " a.nidx = " + MasterIndex;
            }

            sSql = sSql + " group by a.dealtype ";

            dtTable = GVar.Db.GetDataTable(sSql);

            // Exactly one distinct dealtype is needed to pick a form; otherwise the default 1
            // stays.
            if (dtTable != null && dtTable.Rows.Count > 0 && dtTable.Rows.Count == 1)
            {
                if (dtTable.Rows[0]["dealtype"].ToString() == "0")
                {
                    iRtn = 2;
                }
                else
                {
                    iRtn = 1;
                }
            }
            return iRtn;
        }

        private void btnPosMoney_Click(object sender, RoutedEventArgs e)
        {
            // This window shows a message instead of opening the cash function.
            MessageBox.Show(this, "오프라인 모드에서는 사용할 수 없는 기능입니다.", MjLib.ApplicationDetails.ProductName);
        }
        #endregion

        #region 메뉴 - 초기처리, 승인

        private void InitWorkShift()
        {
            //초기_작업마감 Null(오늘작업시작)일 경우 처리
            string sSql = string.Empty;

            sSql = "";
            // The latest shift code for this user and office, with IIF/ISNULL giving 0 when none
            // exists.
            sSql = "select IIF(ISNULL(max(code)), 0, max(code))  as closekey from workshift";
            sSql += " where ";
            sSql = sSql + " regucode = " + GVar.LoginUser.UserCode;
            sSql = sSql + " and ocode = " + GVar.LoginUser.OfficeCode;
            // The work key is stored for the cashier-change window.
            m_iWorkKey = int.Parse(GVar.Db.ExecuteScalar(sSql, false).ToString());

            // With no workshift row for this user and office, a new one is inserted and becomes
            // the key.
            if (m_iWorkKey == 0)
            {
                InitSaveWorkShift();
                // The same query is run again to pick up the row just inserted.
                m_iWorkKey = int.Parse(GVar.Db.ExecuteScalar(sSql, false).ToString());
            }
        }

        /// <summary>
        /// 캐셔교대 : 교대를 저장하면 새 근무의 키로 바꾼다.
        /// </summary>
        private void btnChgCashier_Click(object sender, RoutedEventArgs e)
        {
            // After a saved cashier change the work key is re-read as the highest shift code for
            // this user and office.
            if (new PosChgCashierWindow(m_iWorkKey) { Owner = this }.ShowDialog() == true)
                InitWorkShift();
        }

        /// <summary>
        /// 근무(교대)별 정산서 재출력
        /// </summary>
        private void btnChgCashierSelect_Click(object sender, RoutedEventArgs e)
        {
            // Reprints shift reports, modal over this window.
            new PosChgCashierSelect() { Owner = this }.ShowDialog();
        }

        private void InitSaveWorkShift()
        {
            //초기_작업마감 Null(오늘작업시작)일 경우 처리
            string sSql = string.Empty;
            WorkShitfTable dbField = new WorkShitfTable(GVar.Db);
            DataTable dtNew = null;

            // A query that returns no rows gives the workshift schema.
            sSql = "select * from workshift where code = -1";

            dtNew = GVar.Db.GetDataTable(sSql);
            if (dtNew == null)
            {
                return;
            }
            // insert 전 기존 행 삭제하여 행 갯수가 1개가 되도록 만든다.
            dtNew.Clear();

            // The new row is the only row of the emptied table, and only user and office are
            // filled in.
            dbField.GetNewRow(dtNew);
            DataRow drNew = dtNew.Rows[0];
            TableBase.ChangedAssign(drNew, "regucode", GVar.LoginUser.UserCode);
            TableBase.ChangedAssign(drNew, "ocode", GVar.LoginUser.OfficeCode);
            // Accepted before insert, as with the other new rows in this window.
            drNew.AcceptChanges();
            dbField.InsertRow(dtNew.Rows[0], true);
        }
        #endregion

        #region 현금서랍, 상품선택
        /// <summary>
        /// 현금서랍 열기
        /// </summary>
        private void btnOpenCD_Click(object sender, RoutedEventArgs e)
        {
            // Opens the cash drawer through the receipt printer helper.
            PosReceiptPrint.OpenCashDrawer(true);
        }

        /// <summary>
        /// 상품선택창에서 선택한 상품을 그리드에 입력
        /// </summary>
        /// <param name="sCode">상품코드</param>
        private void InputProd_Pos(string sCode)
        {
            int iInx = -1;
            string sSql = string.Empty;
            int iProdCode;
            // A non-numeric code becomes 0.
            int.TryParse(sCode, out iProdCode);

            // Selects the same columns the product search returns, with 0 as qty, so InputProduct
            // can read the row and turns that 0 into 1.
            sSql = " SELECT ";
            sSql += " a.*, b.pcode, b.ocode, b.buyprice, b.saleprice, b.baseprice, ";
            sSql += " b.sale_charge_code, b.pointrate, b.data_updated, b.data_updater, c.lv,";
            sSql += " d.comp_name as cust_buy_name, 0 as qty, 0 as jqty, h.name as tax_name FROM product_m as a ";
            sSql += " INNER JOIN product_d b ON a.code = b.pcode ";
            sSql += " INNER JOIN product_category c on a.prod_cate_code = c.code ";
            sSql += " INNER JOIN code_dictionary h on (a.tax_yn = h.code and h.cate_code = 4) ";
            sSql += " LEFT JOIN customers d on b.cust_buy_code_d = d.code ";
            sSql += " WHERE ";
            sSql = sSql + " b.ocode = " + GVar.LoginUser.OfficeCode;
            sSql = sSql + " and a.code = " + iProdCode;

            this.m_prodFindedTable = GVar.Db.GetDataTable(sSql);

            // No product for this office adds nothing.
            if (m_prodFindedTable == null || m_prodFindedTable.Rows.Count == 0)
            {
                return;
            }

            //POS동일상품한건처리
            if (GMod.GetUserConfig("PosSetUpWindow", BizConfigLocation.UserConfig).GetValue("POS_동일상품한건처리", false.ToString()) == true.ToString())
            {
                if (m_dtTableDet.Rows.Count > 0)
                {
                    // Same merge option as the search path.
                    iInx = ProdFindRow(m_prodFindedTable.Rows[0]);
                }
            }

            if (iInx != -1)
            {
                this.dataview.MoveFocusedRow(this.dataGrid.GetRowHandleByListIndex(iInx));
                // A merge adds 1 to the matching line, since the selected product carries no
                // quantity.
                AddQty(1);
                return;
            }

            // A new line is added and priced as in InputProd.
            AddNewRow(); //행 추가 처리
            this.dataview.MoveLastRow();
            this.dataGrid.SelectedItem = this.dataGrid.GetRowByListIndex(m_dtTableDet.Rows.Count - 1);
            InputProduct(this.dataGrid.GetListIndexByRowHandle(this.dataGrid.View.FocusedRowHandle), m_prodFindedTable.Rows[0]);
            this.AddSumGridSale();
        }

        /// <summary>
        /// 그리드에 같은 상품이 있는지 찾기
        /// </summary>
        /// <returns>찾은 행 번호, 없으면 -1</returns>
        private int ProdFindRow(DataRow _ProdFindRowT)
        {
            int iRow = -1;

            // Returns the list index of the first line whose product code matches, comparing the
            // text forms of both codes.
            for (int i = 0; i < m_dtTableDet.Rows.Count; i++)
            {
                DataRow dtRow = m_dtTableDet.Rows[i];
                if (_ProdFindRowT["code"].ToString() == dtRow["pcode"].ToString())
                {
                    iRow = i;
                    break;
                }
            }
            return iRow;
        }

        private void btnProd_Click(object sender, RoutedEventArgs e)
        {
            //고객명을 입력하지 않았을 경우 처리
            if (this.fbCustomer.Code == "")
            {
                // A customer is needed before a product can be priced.
                MessageBox.Show("고객명을 먼저 입력하세요.", "확인");
                this.fbCustomer.Focus();
                return;
            }

            PosProductSelect win = new PosProductSelect();
            win.Owner = this;

            // Only a confirmed selection adds the product.
            if (win.ShowDialog() == true)
            {
                InputProd_Pos(win.m_Code);
                this.btnProd.Focus();
            }
        }
        #endregion

        #region 할인, 단가변경
        private void btnDCPct_M_Piece_Click(object sender, RoutedEventArgs e)
        {
            // With the dc column in use, the amount button writes a discount amount; otherwise it
            // lowers the unit price. Mode 2 is an amount.
            if (m_DcFieldUse == true)
            {
                Proc_DcEdit(2);
            }
            else
            {
                Proc_PriceEdit(2);
            }
        }

        private void btnDCPct_P_Piece_Click(object sender, RoutedEventArgs e)
        {
            // Mode 1 is a rate, in either the dc column or the price.
            if (m_DcFieldUse == true)
            {
                Proc_DcEdit(1);
            }
            else
            {
                Proc_PriceEdit(1);
            }
        }

        private void btnDCPct_P_Total_Click(object sender, RoutedEventArgs e)
        {
            // Discounts every line at once.
            Proc_PriceDCAll();
        }

        private void btnPriceCng_Click(object sender, RoutedEventArgs e)
        {
            // Mode 0 sets the typed price directly and skips the automatic discount recalculation.
            Proc_PriceEdit(0, true);
        }

        /// <summary>
        /// 할인필드 할인 처리
        /// </summary>
        /// <param name="_iMode">1 할인율, 2 할인액</param>
        private void Proc_DcEdit(int _iMode)
        {
            // Mode 0 has no meaning for the dc column.
            if (_iMode == 0)
            {
                return;
            }

            string sTxt = string.Empty;
            double dAmt = 0;
            double dDc = 0;

            sTxt = this.txtInput.Text;

            //마감여부 체크
            if (m_isClosedData)
            {
                // Closed slips are never changed.
                MsgBox.ShowInformation(Properties.Resources.MSG_DATA_CLOSED, "");
                return;
            }

            if (sTxt == "")
            {
                MessageBox.Show("먼저 할인액 또는 할인율을 입력하세요", "확인");
                this.txtInput.Focus();
                return;
            }

            if (!GMod.IsValidateNumber(sTxt))
            {
                MessageBox.Show("입력한 값이 숫자가 아닙니다!", "확인");
                this.txtInput.Focus();
                return;
            }

            if (m_dtTableDet == null || m_dtTableDet.Rows.Count == 0)
            {
                System.Windows.MessageBox.Show("할인을 적용할 행이 없습니다.\n\n먼저, 할인을 적용할 줄을 선택하세요.");
                this.txtInput.Text = "";
                txtInput.Focus();
                return;
            }

            // The typed value is an amount, or a rate in mode 1.
            dDc = double.Parse(this.txtInput.Text.ToString());

            DataRow dtRow = m_dtTableDet.Rows[this.dataGrid.GetListIndexByRowHandle(this.dataGrid.View.FocusedRowHandle)];
            // The base is the unrounded quantity times price.
            dAmt = (double)dtRow["qty"] * (double)dtRow["price"];

            //할인율일 경우 금액으로 환산
            if (_iMode == 1)
            {
                // A rate becomes a whole-number amount: 2 × 4500 = 9000 at 10 gives 900.
                dDc = Math.Round(dAmt * (dDc / 100));
            }

            // Writes the discount and reprices the line.
            CngDC(dtRow, dDc);

            // The box is cleared after a confirmation message.
            FloatMsg.Show("할인이 적용되었습니다.", this);
            this.txtInput.Text = "";
        }

        /// <summary>
        /// 할인금액 변경
        /// </summary>
        private void CngDC(DataRow _dRow, double _dDc)
        {
            // dc is set and accepted before repricing, so UpdateDetail later sees the old total as
            // the Original value and notices the change.
            _dRow["dc"] = _dDc;
            _dRow.AcceptChanges();

            // Recomputes supply, VAT and total from the new dc.
            CellValueChanged_DC(_dRow);

            if (MasterIndex != -1)
            {
                // A saved slip validates and writes the line; "" skips the field recalculation in
                // UpdateDetail.
                if (!UpdateDetail(_dRow, ""))
                {
                    _dRow.RejectChanges();
                    return;
                }
            }
            else
            {
                // A new slip accepts the change in memory and redraws totals.
                m_dtTableDet.AcceptChanges();
                AddSumGridSale();
            }
        }

        /// <summary>
        /// 단가 변경 처리
        /// </summary>
        /// <param name="_iMode">0 단가입력, 1 할인율, 2 할인액</param>
        /// <param name="_bSkipAutoDC">자동할인 재계산 생략</param>
        private void Proc_PriceEdit(int _iMode, bool _bSkipAutoDC = false)
        {
            string sTxt = string.Empty;
            string sPrice = string.Empty;
            double dQty = 0;
            double dOldPrice = 0;
            double dNewPrice = 0;
            double dRate = 0;

            sTxt = this.txtInput.Text;

            //마감여부 체크
            if (m_isClosedData)
            {
                // Closed slips are never changed.
                MsgBox.ShowInformation(Properties.Resources.MSG_DATA_CLOSED, "");
                return;
            }

            if (sTxt == "")
            {
                MessageBox.Show("먼저 단가 또는 할인율을 입력하세요", "확인");
                this.txtInput.Focus();
                return;
            }

            // Non-numeric text is refused before any line is touched.
            if (!GMod.IsValidateNumber(sTxt))
            {
                MessageBox.Show("입력한 값이 숫자가 아닙니다!", "확인");
                this.txtInput.Focus();
                return;
            }

            if (m_dtTableDet == null || m_dtTableDet.Rows.Count == 0)
            {
                System.Windows.MessageBox.Show("단가를 수정할 행이 없습니다.\n\n먼저, 단가를 수정할 줄을 선택하세요.");
                this.txtInput.Text = "";
                txtInput.Focus();
                return;
            }

            DataRow dtRow = m_dtTableDet.Rows[this.dataGrid.GetListIndexByRowHandle(this.dataGrid.View.FocusedRowHandle)];
            // Price changes are passed on as a difference from this price.
            dOldPrice = (double)dtRow["price"];

            // Rate mode takes a rounded percentage off the price: 10000 at 15 becomes 8500. A 0
            // rate is refused.
            if (_iMode == 1)
            {
                //할인율
                dRate = double.Parse(sTxt);
                if (dRate == 0)
                {
                    System.Windows.MessageBox.Show("0% 할인은 처리할 수 없습니다. 할인율을 입력하세요");
                    txtInput.Focus();
                    return;
                }
                sPrice = (dOldPrice - Math.Round(dOldPrice * (dRate / 100))).ToString();
            }
            else if (_iMode == 2)
            {
                //할인액
                dRate = double.Parse(sTxt);
                // Amount mode subtracts the typed amount: 10000 minus 500 becomes 9500. A 0 amount
                // is refused.
                if (dRate == 0)
                {
                    System.Windows.MessageBox.Show("0원 할인은 처리할 수 없습니다. 할인액을 입력하세요");
                    txtInput.Focus();
                    return;
                }
                sPrice = (dOldPrice - dRate).ToString();
            }
            else if (m_bSplitPrice)
            {
                //입력금액을 수량으로 나누어 단가로 처리
                dQty = Math.Abs((double)dtRow["qty"]);
                if (dQty != 0)
                {
                    sPrice = (double.Parse(sTxt) / dQty).ToString();
                    this.txtInput.Text = sPrice;
                }
            }
            else
            {
                // Plain mode takes the typed value as the new price.
                sPrice = sTxt;
            }

            dNewPrice = double.Parse(sPrice);

            // CngPrice applies the difference to the line and saves or recalculates it.
            CngPrice(dtRow, dNewPrice - dOldPrice, _bSkipAutoDC);

            FloatMsg.Show("단가가 수정되었습니다.", this);
            this.txtInput.Text = "";

            //기본단가 변경
            if (GVar.ConfigDB.OptCngBasicUnit_Sale)
            {
                // The new price becomes the product's base sale price when that option is on.
                ProductTable.SaveBasePrice(GVar.Db, dNewPrice, int.Parse(dtRow["pcode"].ToString()), BizMode.SALE);
            }

            //특별단가 저장
            if (GVar.ConfigDB.OptUseSpecialPrice)
            {
                // With special prices in use, the user may store the price for this customer and
                // product unless the question is switched off.
                if (GMod.GetUserConfig("PosSetUpWindow", BizConfigLocation.UserConfig).GetValue("POS_특별단가저장묻지않기", false.ToString()) == false.ToString())
                {
                    string sMsg = "입력하신 단가를 특별단가로 관리하겠습니까?\n\n특별단가로 관리할 경우, 앞으로 해당 거래처와 상품에 대해\n입력된 단가가 자동으로 입력됩니다.";
                    // Yes saves the new price as the special price for this customer and product.
                    if (MsgBox.ShowYesNo(sMsg, "특별단가", true) == MessageBoxResult.Yes)
                    {
                        SpecialpriceTable.SaveSpecialPrice(GVar.Db, dNewPrice, int.Parse(dtRow["pcode"].ToString()), int.Parse(this.fbCustomer.Code.ToString()), BizMode.SALE);
                    }
                }
            }

            txtInput.Focus();
        }

        /// <summary>
        /// 단가 변경
        /// </summary>
        /// <param name="_dRow"></param>
        /// <param name="_dAddPri">더할 단가</param>
        /// <param name="_bSkipAutoDC">자동할인 재계산 생략</param>
        private void CngPrice(DataRow _dRow, double _dAddPri, bool _bSkipAutoDC = false)
        {
            // The difference is added to the current price.
            double dPrice = (double)_dRow["price"];

            _dRow["price"] = dPrice + _dAddPri;
            // Accepted before repricing so UpdateDetail compares the new total against the old
            // one.
            _dRow.AcceptChanges();

            CellValueChanged_QtyOrPrice(_dRow, "price");

            // The special discount is recalculated unless the caller skips it (manual price entry
            // and whole-slip discounts do).
            if (!_bSkipAutoDC)
            {
                ReCalcDiscount(_dRow, (double)_dRow["qty"]);
            }

            // A saved slip writes the line; a new slip accepts it in memory and redraws totals.
            if (MasterIndex != -1)
            {
                if (!UpdateDetail(_dRow, ""))
                {
                    _dRow.RejectChanges();
                    return;
                }
            }
            else
            {
                m_dtTableDet.AcceptChanges();
                AddSumGridSale();
            }
        }

        /// <summary>
        /// 전체 할인 처리 (/1.1 또는 N%)
        /// </summary>
        private void Proc_PriceDCAll()
        {
            string sTxt = string.Empty;
            double dOld = 0;
            double dNew = 0;
            double dRate = 0;

            sTxt = this.txtInput.Text;

            //마감여부 체크
            if (m_isClosedData)
            {
                // Closed slips are never changed.
                MsgBox.ShowInformation(Properties.Resources.MSG_DATA_CLOSED, "");
                return;
            }

            if (sTxt == "")
            {
                MessageBox.Show("먼저 단가 또는 할인율을 입력하세요", "확인");
                this.txtInput.Focus();
                return;
            }

            if (m_dtTableDet == null || m_dtTableDet.Rows.Count == 0)
            {
                MessageBox.Show("입력된 거래자료가 없습니다.", "확인");
                this.txtInput.Text = "";
                txtInput.Focus();
                return;
            }

            // "/1.1" divides every line by 1.1; any other text must be a number and is used as a
            // percentage.
            if (sTxt == "/1.1")
            {
                if (MsgBox.ShowYesNo("정말 전체 상품에 대해 1.1로 나누기 할인을 적용하시겠습니까?", "전체할인") == MessageBoxResult.No)
                {
                    return;
                }

                if (m_DcFieldUse == false)
                {
                    for (int i = 0; i < m_dtTableDet.Rows.Count; i++)
                    {
                        DataRow dtRow = m_dtTableDet.Rows[i];
                        dOld = (double)dtRow["price"];
                        // Price mode divides the price, rounded to 5 places and then to the price
                        // decimals: 11000 becomes 10000, a difference of -1000.
                        dNew = Math.Round(Math.Round(dOld / 1.1, 5), GVar.ConfigDB.OptPriceDecNum);
                        CngPrice(dtRow, dNew - dOld, true);
                    }
                }
                else
                {
                    for (int i = 0; i < m_dtTableDet.Rows.Count; i++)
                    {
                        DataRow dtRow = m_dtTableDet.Rows[i];
                        // dc mode divides the line's supply plus VAT and writes the difference as
                        // dc: 11000 becomes 10000, so dc is 1000.
                        dOld = (double)dtRow["sup_amt"] + (double)dtRow["vat"];
                        dNew = Math.Round(Math.Round(dOld / 1.1, 5), GVar.ConfigDB.OptAmtDecNum);
                        CngDC(dtRow, dOld - dNew);
                    }
                }

                FloatMsg.Show("전체 1.1나누기할인 완료되었습니다.", this);
            }
            else
            {
                if (!GMod.IsValidateNumber(sTxt))
                {
                    MessageBox.Show("입력한 값이 숫자가 아닙니다!", "확인");
                    this.txtInput.Focus();
                    return;
                }

                if (MsgBox.ShowYesNo("정말 전체 상품에 대해 " + sTxt + "%할인을 적용하시겠습니까?", "전체할인") == MessageBoxResult.No)
                {
                    return;
                }

                if (m_DcFieldUse == false)
                {
                    // Price mode multiplies by the remaining share: 20 gives 0.8, so 5000 becomes
                    // 4000.
                    dRate = (100 - double.Parse(sTxt)) / 100;
                    for (int i = 0; i < m_dtTableDet.Rows.Count; i++)
                    {
                        DataRow dtRow = m_dtTableDet.Rows[i];
                        dOld = (double)dtRow["price"];
                        dNew = Math.Round(dOld * dRate, GVar.ConfigDB.OptPriceDecNum);
                        CngPrice(dtRow, dNew - dOld, true);
                    }
                }
                else
                {
                    dRate = double.Parse(sTxt);
                    for (int i = 0; i < m_dtTableDet.Rows.Count; i++)
                    {
                        DataRow dtRow = m_dtTableDet.Rows[i];
                        dOld = (double)dtRow["sup_amt"] + (double)dtRow["vat"];
                        // dc mode writes the percentage of supply plus VAT as dc: 20 on 11000
                        // gives 2200.
                        dNew = Math.Round(dOld * (dRate / 100), GVar.ConfigDB.OptAmtDecNum);
                        CngDC(dtRow, dNew);
                    }
                }

                FloatMsg.Show("전체%할인이 완료되었습니다.", this);
            }

            this.txtInput.Text = "";
            txtInput.Focus();
        }

        /// <summary>
        /// 단가 변경시 특별할인 재계산
        /// </summary>
        private void ReCalcDiscount(DataRow _dRow, double _dQnt)
        {
            double dAmt = 0;
            double dDc = 0;

            // Only the dc column carries the automatic discount.
            if (!m_DcFieldUse)
            {
                return;
            }

            // A line with a non-zero amount and no dc keeps dc at 0.
            dAmt = (double)_dRow["qty"] * (double)_dRow["price"];
            if (dAmt != 0 && (double)_dRow["dc"] == 0)
            {
                return;
            }

            string sPcode = _dRow["pcode"].ToString();
            // Without special discounts, dc is cleared.
            if (!GVar.ConfigDB.OptUseSpecialDc)
            {
                dDc = 0;
            }
            else
            {
                dDc = FnPrice.GetSpecialDcAmount(GVar.Db, int.Parse(sPcode), this.fbCustomer.GetCodeToInt(0), BizMode.SALE, this.dtpTradeDate.DateTime, _dQnt, dAmt);
            }

            // Accepted so the following UpdateDetail sees no pending dc change.
            _dRow["dc"] = dDc;
            _dRow.AcceptChanges();
        }
        #endregion

        #region 재고, 미수금, 날짜, 창고
        private void dataGrid_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {
            // Events without a routed event are ignored.
            if (e.RoutedEvent == null)
            {
                return;
            }

            System.Data.DataRowView drv = e.NewItem as System.Data.DataRowView;
            // A line with a product shows its stock and storehouse; the flag is off while the
            // combo is set, so the change is not treated as a bulk storehouse edit.
            if (drv != null && drv.Row["pcode"].ToString() != "" && drv.Row["pcode"].ToString() != "0")
            {
                int iPcode = int.Parse(drv.Row["pcode"].ToString());
                int iScode = int.Parse(drv.Row["scode"].ToString());

                //재고 Refresh
                SetStockQnt(iPcode, iScode);

                //창고 표시 (변경 이벤트 처리 안함)
                m_bStoreHousesSaveYn = false;
                this.cmbStoreHouses.SelectedValue = iScode;
                m_bStoreHousesSaveYn = true;
                return;
            }

            // Without a product, stock shows 0 and storehouse edits are re-armed.
            this.txtStock.Text = "0";
            this.txtStockBack.Password = "0";
            m_bStoreHousesSaveYn = true;
        }

        /// <summary>
        /// 현재고 표시
        /// </summary>
        private void SetStockQnt(int _iPcode, int _iScode)
        {
            double dQty = 0;

            // Current stock for this product, login office and storehouse, shown in both fields.
            dQty = StockCurrentTable.GetQty(GVar.Db, _iPcode, GVar.LoginUser.OfficeCode, _iScode);
            this.txtStock.Text = string.Format("{0:#,##0.#####}", dQty);
            this.txtStockBack.Password = string.Format("{0:#,##0.#####}", dQty);
        }

        /// <summary>
        /// 미수금 합계 계산
        /// </summary>
        private void CalTotalMisu()
        {
            string sSql = string.Empty;
            DataTable dtTable = null;
            double dTot = 0;
            double dBaln = 0;
            double dBalnLast = 0;

            // The balance comes straight from the customer record, not from the loaded row.
            sSql = "select cur_recvbl from customers where code = " + this.fbCustomer.GetCodeToInt(0);
            dtTable = GVar.Db.GetDataTable(sSql);

            if (dtTable != null && dtTable.Rows.Count == 1)
            {
                dBaln = (double)dtTable.Rows[0]["cur_recvbl"];
            }

            // txtTot holds formatted text such as "12,000", which double.Parse reads with its
            // thousands separator.
            dTot = double.Parse(this.txtTot.Text.ToString());

            // A received slip has already been applied, so the balance stays as stored; otherwise
            // this sale's total is taken off.
            if (m_bRecved)
            {
                dBalnLast = dBaln;
            }
            else
            {
                dBalnLast = dBaln - dTot;
            }

            // Only a saved slip updates the boxes: a balance of 50000 and a total of 12000 show
            // 50,000 as the old balance and 38,000 as the new.
            if (MasterIndex != -1)
            {
                this.txtBalnLast.Text = string.Format("{0:#,##0.#####}", dBaln);
                this.txtBalnLastBack.Password = string.Format("{0:#,##0.#####}", dBaln);
                this.txtBalance.Text = string.Format("{0:#,##0.#####}", dBalnLast);
            }
        }

        private void chkDate_Click(object sender, RoutedEventArgs e)
        {
            // Re-applies the date lock when the date check box changes.
            SetDateIsEnable();
        }

        /// <summary>
        /// 날짜 수정 가능여부 처리
        /// </summary>
        private void SetDateIsEnable()
        {
            // A received slip keeps its date locked regardless of the check box.
            if (m_bRecved)
            {
                this.dtpTradeDate.IsEnabled = false;
                return;
            }

            if (this.chkDate.IsChecked == true)
            {
                this.dtpTradeDate.IsEnabled = true;
            }
            else
            {
                this.dtpTradeDate.IsEnabled = false;
            }
        }

        private void cmbStoreHouses_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Changes with nothing removed, such as the first fill, are ignored.
            if (e.RemovedItems.Count == 0)
            {
                return;
            }

            // Programmatic changes from the grid's current-row handler are not saved.
            if (!m_bStoreHousesSaveYn)
            {
                return;
            }

            if (m_dtTableDet == null || m_dtTableDet.Rows.Count == 0)
            {
                return;
            }

            // No restores the previous storehouse with the handler detached, so the restore does
            // not ask again.
            if (MsgBox.ShowYesNo("모든 자료의 거래창고를 변경하시겠습니까?", "창고변경") == MessageBoxResult.No)
            {
                this.cmbStoreHouses.SelectionChanged -= new SelectionChangedEventHandler(cmbStoreHouses_SelectionChanged);
                this.cmbStoreHouses.SelectedItem = e.RemovedItems[0];
                this.cmbStoreHouses.SelectionChanged += new SelectionChangedEventHandler(cmbStoreHouses_SelectionChanged);
                return;
            }

            this.Cursor = Cursors.Wait;
            // The wait cursor covers the bulk update.
            bool bSucc = ChangeStoreHouses();
            this.Cursor = Cursors.Arrow;

            if (bSucc)
            {
                FloatMsg.Show("창고가 변경되었습니다.", this);
            }
            else
            {
                // On failure the previous storehouse is restored the same way.
                this.cmbStoreHouses.SelectionChanged -= new SelectionChangedEventHandler(cmbStoreHouses_SelectionChanged);
                this.cmbStoreHouses.SelectedItem = e.RemovedItems[0];
                this.cmbStoreHouses.SelectionChanged += new SelectionChangedEventHandler(cmbStoreHouses_SelectionChanged);
            }

            //재고 Refresh
            DataRow dtRow = m_dtTableDet.Rows[this.dataGrid.GetListIndexByRowHandle(this.dataGrid.View.FocusedRowHandle)];
            // Stock is re-read for the focused line's product and storehouse.
            SetStockQnt((int)dtRow["pcode"], (int)dtRow["scode"]);

            AddSumGridSale();
            this.txtInput.Text = "";
            txtInput.Focus();
        }

        /// <summary>
        /// 모든 자료의 창고 일괄 변경
        /// </summary>
        private bool ChangeStoreHouses()
        {
            bool bRtn = true;
            int iScode;

            ProgressDialog pd = new ProgressDialog();
            pd.Show(this, "창고일괄변경중...", m_dtTableDet.Rows.Count);

            for (int i = 0; i < m_dtTableDet.Rows.Count; i++)
            {
                DataRow dtRow = m_dtTableDet.Rows[i];
                iScode = (int)dtRow["scode"];
                pd.Increase();

                // Only lines on a different storehouse are changed, each getting the new code and
                // name.
                if (iScode != int.Parse(this.cmbStoreHouses.SelectedValue.ToString()))
                {
                    dtRow["scode"] = this.cmbStoreHouses.SelectedValue;
                    dtRow["sname"] = GVar.Db.ExecuteScalar("SELECT name FROM storehouses WHERE code = " + this.cmbStoreHouses.SelectedValue, false);

                    // A saved slip writes each changed line through UpdateDetail; the first
                    // failure rejects that line and stops the loop.
                    if (MasterIndex != -1)
                    {
                        if (!UpdateDetail(dtRow, ""))
                        {
                            dtRow.RejectChanges();
                            MessageBox.Show("일괄창고변경시 오류가 발행하였습니다!", "확인");
                            break;
                        }
                        dtRow.AcceptChanges();
                    }
                    else
                    {
                        dtRow.AcceptChanges();
                    }
                }
            }

            pd.Close();
            return bRtn;
        }
        #endregion

        #region 미결거래처리 함수 - 저장, 불러오기
        private void btnSaleHold_Click(object sender, RoutedEventArgs e)
        {
            // Held with a confirmation question.
            SaleHold(true);
        }
        private void SaleHold(bool bDisPlayYn = true)
        {
            int iHoldType = 0;
            // An empty slip is not held.
            if (m_dtTableDet == null || m_dtTableDet.Rows.Count == 0)
            {
                return;
            }

            // Hold type 0 is a new slip, 1 a saved unpaid slip, 2 a saved paid slip.
            if (MasterIndex == -1)
            {
                iHoldType = 0; //단순보류
            }
            else
            {
                if (!m_bRecved)
                {
                    iHoldType = 1; //기존전표수정 -> 보류
                }
                else
                {
                    iHoldType = 2; //기존입금완료 -> 보류
                }
            }

            // A paid slip (hold type 2) cannot be held.
            if (iHoldType > 1)
            {
                return;
            }

            // The question is skipped when called from closing or the hold search.
            if (bDisPlayYn)
            {
                if (MsgBox.ShowYesNo("해당자료를 보류 처리 하시겠습니까?", "보류처리") == MessageBoxResult.No)
                {
                    return;
                }
            }

            //보류처리
            if (!Proc_SaveSaleHold())
            {
                // A failed hold leaves the slip on screen.
                MessageBox.Show("보류처리시 오류가 발생하였습니다.", "확인");
                return;
            }

            FloatMsg.Show("보류 처리 되었습니다.", this);

            // A saved unpaid slip's lines are deleted from the database after they are copied to
            // the hold table.
            if (iHoldType == 1)
            {
                int i;
                i = DeleteDetailTotal(false);
                if (i > 0)
                {
                    MjWpfForms.FloatMsg.Show(Properties.Resources.MSG_DEL_SUCC
                        , this);
                }
            }

            // The screen always moves to a new sale after a successful hold.
            NewSale();
        }
        private bool Proc_SaveSaleHold()
        {
            string sSql = string.Empty;
            string sKey = string.Empty;
            string sTime = string.Empty;
            DateTime dtNow;
            int iCnt = 0;
            SaleHoldTable m_dbHold = new SaleHoldTable(GVar.Db);

            // A query that returns no rows gives the salehold schema.
            sSql = "SELECT * FROM salehold WHERE holdno = '-1'";
            DataTable dtNew = GVar.Db.GetDataTable(sSql);

            //보류번호 가져오기
            dtNow = DateTime.Now;
            // The hold key starts with the current hour and minute in HHmm form.
            sTime = dtNow.ToString("HHmm");
            sKey = GetSaleHoldKey(sTime);

            // An empty key stops the hold before anything is written.
            if (sKey == "")
            {
                return false;
            }

            iCnt = 0;
            // Each line becomes one hold row under the same key and time.
            for (; iCnt < m_dtTableDet.Rows.Count; iCnt++)
            {
                DataRow dRow = m_dtTableDet.Rows[iCnt];

                DataRow dtRowNew = m_dbHold.GetNewRow(dtNew);

                TableBase.ChangedAssign(dtRowNew, "holdno", sKey);
                TableBase.ChangedAssign(dtRowNew, "seq", dRow["seq"]);
                TableBase.ChangedAssign(dtRowNew, "holddatetime", dtNow);
                // The master's customer is used when set; otherwise the customer box supplies it.
                if (int.Parse(m_dtTableMst.Rows[0]["ccode"].ToString()) != 0)
                {
                    TableBase.ChangedAssign(dtRowNew, "ccode", m_dtTableMst.Rows[0]["ccode"]);
                }
                else
                {
                    TableBase.ChangedAssign(dtRowNew, "ccode", this.fbCustomer.Code);
                }

                TableBase.ChangedAssign(dtRowNew, "ocode", m_dtTableMst.Rows[0]["ocode"]);
                TableBase.ChangedAssign(dtRowNew, "pcode", dRow["pcode"]);
                TableBase.ChangedAssign(dtRowNew, "scode", dRow["scode"]);
                TableBase.ChangedAssign(dtRowNew, "qty", dRow["qty"]);
                TableBase.ChangedAssign(dtRowNew, "price", dRow["price"]);
                TableBase.ChangedAssign(dtRowNew, "sup_amt", dRow["sup_amt"]);
                TableBase.ChangedAssign(dtRowNew, "vat", dRow["vat"]);
                TableBase.ChangedAssign(dtRowNew, "dc", dRow["dc"]);
                TableBase.ChangedAssign(dtRowNew, "tot_amt", dRow["tot_amt"]);
                TableBase.ChangedAssign(dtRowNew, "tax_type", dRow["tax_type"]);
                TableBase.ChangedAssign(dtRowNew, "data_creator", GVar.LoginUser.UserCode);
                TableBase.ChangedAssign(dtRowNew, "data_updater", GVar.LoginUser.UserCode);
                dtRowNew.AcceptChanges();

                // Stops at the first failed insert, leaving earlier hold rows written.
                if (!m_dbHold.InsertRow(dtRowNew, true))
                {
                    return false;

                }
            }
            return true;
        }

        private string GetSaleHoldKey(string _sHoldTime)
        {
            string sKey = "";
            string sSql = string.Empty;

            // The next sequence among keys that start with the same HHmm, from 1 when none exist.
            sSql = "SELECT IIF(ISNULL(max(mid(holdno,5,4))), 0, max(mid(holdno,5,4))) + 1 as holdseq FROM salehold where left(holdno,4) = '" + _sHoldTime.PadLeft(4, '0') + "'";
            sKey = GVar.Db.ExecuteScalar(sSql, false);

            // Time, sequence and user code, padded to 4, 4 and 2: "1432", sequence 7 and user 5
            // give "1432000705".
            sKey = _sHoldTime.PadLeft(4, '0') + sKey.PadLeft(4, '0') + GVar.LoginUser.UserCode.ToString().PadLeft(2, '0');

            return sKey;
        }

        private void btnSaleHoldSearch_Click(object sender, RoutedEventArgs e)
        {
            var win = new PosSaleHoldFindWindow();
            win.Owner = this;

            if (win.ShowDialog() == true)
            {
                // A blank hold number does nothing.
                if (win.m_HoldNo == "" || win.m_HoldNo == null)
                {
                    return;
                }
                // Unsaved lines on a new slip can be held first; declining drops them, since
                // SaleHoldFind starts a new sale.
                if (MasterIndex == -1)
                {
                    if (m_dtTableDet != null && m_dtTableDet.Rows.Count > 0)
                    {
                        if (MsgBox.ShowYesNo("현재 저장되지 않은 매출 자료는\n\n보류처리 하시겠습니까?", "보류처리") == MessageBoxResult.Yes)
                        {
                            SaleHold(false);
                        }
                    }
                }

                // Loads the chosen hold onto a fresh slip.
                SaleHoldFind(win.m_HoldNo);
            }
        }

        private void SaleHoldFind(string _sKey)
        {
            string sSql = string.Empty;
            DataTable dtTable = null;
            DataTable dtTable2 = null;
            string sSCode;
            int iQnt = 0;
            double dBox = 0;
            double dPce = 0;

            //조회 하는동안 속도향샹을 위해서 Wait커서
            this.Cursor = Cursors.Wait;


            // Quotes in the key are doubled; rows come back in seq order.
            sSql = "select * from salehold where holdno = '" + _sKey.Replace("'", "''") + "' order by seq";
            dtTable = GVar.Db.GetDataTable(sSql);
            // The storehouse comes from the first hold row and is set before NewSale.
            sSCode = dtTable.Rows[0]["scode"].ToString();

            //창고 셋팅
            this.cmbStoreHouses.SelectedValue = int.Parse(sSCode);
            // NewSale clears the detail table, so each new line's index equals the loop counter
            // used below.
            NewSale();

            // The master takes the hold's customer and office and is accepted.
            m_dtTableMst.Rows[0]["ccode"] = dtTable.Rows[0]["ccode"];
            m_dtTableMst.Rows[0]["ocode"] = dtTable.Rows[0]["ocode"];
            m_dtTableMst.Rows[0].AcceptChanges();

            // The customer box and current customer are set from the hold.
            this.fbCustomer.SetTextCode((int)dtTable.Rows[0]["ccode"], GVar.Db.ExecuteScalar("SELECT comp_alias FROM customers WHERE code = " + (int)dtTable.Rows[0]["ccode"], false));
            m_sCurrentCcode = this.fbCustomer.Code.ToString();


            ProgressDialog pd = new ProgressDialog();
            pd.Show(this, "보류자료가져오는중..", dtTable.Rows.Count - 1);

            for (int iCnt = 0; iCnt < dtTable.Rows.Count; iCnt++)
            {
                dtTable2 = null;
                iQnt = 0;
                dBox = 0; dPce = 0;

                DataRow dRow = dtTable.Rows[iCnt];
                // Product code, name, standard and pack size are looked up for each held line.
                sSql = "select a.pce_bcode1, a.code1 as  pcode1, a.name as pname, a.norm as norm, a.packqty from product_m as a where a.code = " + (int)dRow["pcode"];
                dtTable2 = GVar.Db.GetDataTable(sSql);
                iQnt = (int)dtTable2.Rows[0]["packqty"];

                // Boxes and pieces are recomputed from the held quantity.
                GMod.CalculateQtyToBox((double)dRow["qty"], iQnt, out dBox, out dPce);
                AddNewRow();
                this.dataview.MoveLastRow();
                // The line just added sits at the loop counter's position.
                DataRow dRow2 = m_dtTableDet.Rows[iCnt];

                dRow2["pce_bcode1"] = dtTable2.Rows[0]["pce_bcode1"];
                dRow2["pcode"] = dRow["pcode"];
                dRow2["pcode1"] = dtTable2.Rows[0]["pcode1"];
                dRow2["pname"] = dtTable2.Rows[0]["pname"];
                dRow2["pnorm"] = dtTable2.Rows[0]["norm"];
                dRow2["tax_type"] = dRow["tax_type"];
                dRow2["packqty"] = iQnt;
                dRow2["box_qty"] = dBox;
                dRow2["pce_qty"] = dPce;
                // Quantity and amounts are copied as held, not repriced.
                dRow2["qty"] = dRow["qty"];
                dRow2["price"] = dRow["price"];
                dRow2["sup_amt"] = dRow["sup_amt"];
                dRow2["vat"] = dRow["vat"];
                dRow2["dc"] = dRow["dc"];
                dRow2["tot_amt"] = dRow["tot_amt"];

                // Progress advances once per held line.
                pd.Increase();
            }
            pd.Close();

            //재고 Refresh
            SetStockQnt((int)dtTable.Rows[dtTable.Rows.Count - 1]["pcode"], (int)dtTable.Rows[dtTable.Rows.Count - 1]["scode"]);

            //보류삭제
            SaleHoldTable.DeleteHold(GVar.Db, _sKey);

            // Totals come from the restored lines; the hold rows have already been deleted and the
            // lines are not yet saved.
            this.AddSumGridSale();
            txtInput.Focus();

            this.Cursor = Cursors.Arrow;
        }
        #endregion

        #region 종료처리

        private void CloseTrans()
        {
            // Only a new slip with lines needs handling on close.
            if (MasterIndex == -1)
            {
                // POS_종료시처리 picks save, hold or ask; declining the question closes without keeping
                // the lines.
                if (m_dtTableDet != null && m_dtTableDet.Rows.Count > 0)
                {
                    if (m_iPosCloseType == 0) //매출처리
                    {
                        if (MsgBox.ShowYesNo("자료가 저장되지 않았습니다.\n\n지금 저장하시겠습니까?\n\n※저장하지 않을 경우 입력한 자료는 사라집니다.", "매출저장처리") == MessageBoxResult.No)
                        {
                            return;
                        }
                        SaleDataSave();
                    }
                    else if (m_iPosCloseType == 1) //보류처리
                    {
                        if (MsgBox.ShowYesNo("자료가 보류되지 않았습니다.\n\n지금 계산보류하시겠습니까?\n\n※계산보류 하지 않은 경우 입력한 자료는 사라집니다.", "보류처리") == MessageBoxResult.No)
                        {
                            return;
                        }
                        SaleHold(false);
                    }
                    else if (m_iPosCloseType == 2) //묻기
                    {
                        MessageBoxResult dr = MsgBox.ShowYesNoCancel("자료가 저장 또는 보류되지 않았습니다.\n\n매출로 저장하실려면 [예]\n\n보류로 저장하실려면 [아니요]\n\n아무처리를 하지 않을 경우 [취소]\n\n를 선택 하세요.", "종료처리", 3);
                        if (dr == MessageBoxResult.Yes)
                        {
                            SaleDataSave();
                        }
                        else if (dr == MessageBoxResult.No)
                        {
                            SaleHold(false);
                        }
                    }
                }
            }
        }

        #endregion

        #region 공통 함수
        /// <summary>
        /// 세액구분 콤보박스 변경시 처리
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmbVattype_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Programmatic changes that add or remove nothing, such as ClearCustomerInfo setting
            // -1, are ignored.
            if ((e.RemovedItems.Count == 0) || (e.AddedItems.Count == 0))
            {
                return;
            }

            // No customer means no repricing.
            if (this.fbCustomer.Code == string.Empty)
            {
                return;
            }

            // The question names the newly chosen VAT type and states that only this slip's
            // amounts are recalculated.
            string sTmp = string.Format("출력된 자료들의 부가세를 [{0}]로 변경하시겠습니까?" +
                                "\n\n현재 판매화면의 금액만 재계산 되며\n거래처 정보의 부가세 구분은 변경되지 않습니다."
                                , ((ComboBoxItem)e.AddedItems[0]).Content.ToString());
            if (MsgBox.ShowYesNo(sTmp, "세액구분 변경") == MessageBoxResult.No)
            {
                // No restores the previous selection with the handler detached.
                this.cmbVattype.SelectionChanged -= new SelectionChangedEventHandler(cmbVattype_SelectionChanged);
                this.cmbVattype.SelectedItem = e.RemovedItems[0];
                this.cmbVattype.SelectionChanged += new SelectionChangedEventHandler(cmbVattype_SelectionChanged);
                return;
            }

            // A saved slip with tax invoices is refused.
            if (MasterIndex != -1)
            {
                if (m_itaxIssuedType != 0)
                {
                    MsgBox.ShowInformation("(세금)계산서가 발행된 전표는 수정을 할 수 없습니다.", "");
                    return;
                }

                // Each line is repriced and written through UpdateDetail with "c.vattype",
                // stopping at the first failure.
                for (int i = 0; i < m_dtTableDet.Rows.Count; i++)
                {
                    if (!UpdateDetail(m_dtTableDet.Rows[i], "c.vattype")) //수정전 값으로 변경한다.
                    {
                        m_dtTableDet.Rows[i].RejectChanges();
                        return;
                    }
                }

                // The master is stamped only for a loaded slip.
                if (!m_isNewMaster)
                {
                    this.UpdateMaster("data_updated");
                }
            }
            else
            {
                // A new slip reprices every line in memory.
                for (int i = 0; i < m_dtTableDet.Rows.Count; i++)
                {
                    CellValueChanged_QtyOrPrice(m_dtTableDet.Rows[i], "qty");
                }
                this.m_dtTableDet.AcceptChanges();
                AddSumGridSale();
            }

            MjLib.MsgBox.ShowInformation("부가세 재계산을 완료하였습니다.", "");
        }

        /// <summary>
        /// 거래명세서 출력하기
        /// </summary>
        private void PrintDeal()
        {
            //거래명세서 출력하기
            string sSql = string.Empty;
            DataTable dtTable = null;

            // Unpaid-balance receipts have no deal statement.
            if (m_iReceiveType == 1)
            {
                return;
            }
            // Customer, date and receipt flag of the slip.
            sSql = "select b.code, b.comp_alias, a.dealdate, a.receipt_yn from sale_m as a ";
            sSql += " inner join customers as b on a.ccode = b.code ";
            sSql += " where ";
            sSql = sSql + " a.midx = " + this.MasterIndex;

            dtTable = GVar.Db.GetDataTable(sSql);

            if (dtTable == null)
            {
                return;
            }

            // Anything other than exactly one row prints nothing.
            if (dtTable.Rows.Count != 1)
            {
                return;
            }

            string sDate = ((DateTime)dtTable.Rows[0]["dealdate"]).ToString("yyyy-MM-dd");
            string sCode = dtTable.Rows[0]["code"].ToString();
            string sCompAlias = dtTable.Rows[0]["comp_alias"].ToString();
            bool bReceiptYn = (bool)dtTable.Rows[0]["receipt_yn"];

            // The panel key combines the receipt manager name with the sales mode.
            var panelKey = "ReceiptManageUC" + "_" + BizMode.SALE.ToString();
            ((MainWindow)Application.Current.MainWindow).WindowState = WindowState.Maximized;
            var window = ((MainWindow)Application.Current.MainWindow).GetPanelByTagName(panelKey, true);
            // An open panel is closed and reopened for this slip, so it shows this slip's data.
            if (window != null)
            {
                window.Close();
                var form = new ReceiptManageUC(BizMode.SALE, sDate, sCode, sCompAlias, MasterIndex, bReceiptYn, true);
                ((MainWindow)Application.Current.MainWindow).MdiChildShow(form);
            }
            else
            {
                var form = new ReceiptManageUC(BizMode.SALE, sDate, sCode, sCompAlias, MasterIndex, bReceiptYn, true);
                ((MainWindow)Application.Current.MainWindow).MdiChildShow(form);
            }
        }
        #endregion

        #region 고객화면 보이기,숨기기 처리
        /// <summary>
        /// POS 고객화면 보이기
        /// </summary>
        private void PosViewDisPlay()
        {
            // The display window shares this window's owner and is kept in m_WinView for syncing.
            this.m_WinView = new PosViewWindow();
            this.m_WinView.Owner = this.Owner;
            this.m_WinView.Show();
        }

        /// <summary>
        /// POS 고객화면 닫기
        /// </summary>
        private void PosViewClose()
        {
            // Any open customer display window, found by type, is closed.
            Window win = J3Main.Modules.ControlsUtil.GetExistWindow(typeof(PosViewWindow));
            if (win != null)
            {
                win.Close();
            }
        }

        /// <summary>
        /// POS 고객화면 Sync처리
        /// </summary>
        /// <param name="_iType">0 그리드, 1 고객명, 2 합계, 3 이번미수합계, 4 기존미수합계, 5 화면설정</param>
        private void PosViewSync(int _iType, string _sText = "0")
        {
            // Nothing is synced when no customer display is open.
            Window win = J3Main.Modules.ControlsUtil.GetExistWindow(typeof(PosViewWindow));
            if (win != null)
            {
                if (_iType == 0) //그리드
                {
                    // Passes the detail table reference, or null when RefreshSheet got no table.
                    m_WinView.TableSync(this.m_dtTableDet);
                }
                else if (_iType == 1) //고객명
                {
                    m_WinView.CustNameSync(this.fbCustomer.Text);
                }
                else if (_iType == 2) //합계
                {
                    m_WinView.TextSync(0, _sText);
                }
                else if (_iType == 3) //이번미수합계
                {
                    m_WinView.TextSync(1, _sText);
                }
                else if (_iType == 4) //기존미수합계
                {
                    m_WinView.TextSync(2, _sText);
                }
                else if (_iType == 5) //재고 텍스트 숨김/보기
                {
                    m_WinView.InitFormConfig();
                }
            }
        }

        /// <summary>
        /// 고객화면 합계 표시
        /// </summary>
        private void txtTot_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The handler can run while the XAML is still loading, before the field is assigned.
            if (this.txtTot != null)
            {
                PosViewSync(2, this.txtTot.Text);
            }
        }

        /// <summary>
        /// 고객화면 이번미수금
        /// </summary>
        private void txtBalance_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Same guard for the current balance.
            if (this.txtBalance != null)
            {
                PosViewSync(3, this.txtBalance.Text);
            }
        }

        /// <summary>
        /// 고객화면 기존미수금
        /// </summary>
        private void txtBalnLast_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Same guard for the old balance.
            if (this.txtBalnLast != null)
            {
                PosViewSync(4, this.txtBalnLast.Text);
            }
        }
        #endregion

        #region HOT KEY처리
        /// <summary>
        /// Hot keys work only when enabled, only on an empty input box and only for letters; a
        /// stored text fills the box and runs the product search.
        /// </summary>
        private void sHotKeyDown(int _iHotKey)
        {
            //단축키 숨김
            if (GMod.GetUserConfig("PosHotKeyWindow", BizConfigLocation.UserConfig).GetValue("POS_단축키사용여부", false.ToString()) == false.ToString())
            {
                return;
            }

            if (this.txtInput.Text.Length >= 1)
            {
                return;
            }

            int iKeyNum;

            // Virtual-key codes 65 to 90 are letters A to Z.
            if (_iHotKey >= 65 && _iHotKey <= 90) //A == 65, Z == 90
            {
                iKeyNum = _iHotKey;
            }
            else
            {
                return;
            }

            // 'C' (67) becomes slot 3.
            iKeyNum = iKeyNum - 64;

            if (iKeyNum > 26 || iKeyNum < 1)
            {
                return;
            }

            // An unassigned letter is typed normally.
            if (m_sHotKey[iKeyNum] == "" || m_sHotKey[iKeyNum] == null)
            {
                return;
            }

            // The stored text becomes the search term, InputProd runs, and the flag makes
            // TextChanged clear the letter this key press types.
            this.txtInput.Text = m_sHotKey[iKeyNum];
            InputProd();
            this.m_bHotKeyYn = true;
        }

        private void LoadHotKey()
        {
            //단축키 숨김
            if (GMod.GetUserConfig("PosHotKeyWindow", BizConfigLocation.UserConfig).GetValue("POS_단축키사용여부", false.ToString()) == false.ToString())
            {
                return;
            }

            int iCnt = 0;
            int iKeyNum;
            // Hot keys are read from PosHotKey.dat in the DBS folder under the application
            // directory.
            string sDataPath = AppDomain.CurrentDomain.BaseDirectory + @"DBS\PosHotKey.dat";
            FileInfo fi = new FileInfo(sDataPath);

            // Every slot is cleared first, so letters missing from the file lose their old text.
            for (iCnt = 0; iCnt < m_sHotKey.Length; iCnt++)
            {
                m_sHotKey[iCnt] = "";
            }

            if (fi.Exists)
            {
                string[] strAllLine = File.ReadAllLines(sDataPath);

                if (strAllLine.Length > 0)
                {
                    for (iCnt = 0; iCnt < strAllLine.Length; iCnt++)
                    {
                        if (strAllLine[iCnt].Length > 0)
                        {
                            // Each line is a letter followed by the text; lowercase is shifted to
                            // uppercase: "bmilk" gives 98 - 32 - 64 = 2, so slot 2 holds "milk".
                            int asciiCode = char.Parse(strAllLine[iCnt].Substring(0, 1));

                            if (asciiCode >= 97 && asciiCode <= 122)
                            {
                                iKeyNum = asciiCode - 32;
                                iKeyNum = iKeyNum - 64;
                            }
                            else if (asciiCode >= 65 && asciiCode <= 90)
                            {
                                iKeyNum = asciiCode;
                                iKeyNum = iKeyNum - 64;
                            }
                            else
                            {
                                // Lines starting with anything but a letter are ignored.
                                iKeyNum = -1;
                            }

                            if (iKeyNum != -1)
                            {
                                m_sHotKey[iKeyNum] = strAllLine[iCnt].Substring(1, strAllLine[iCnt].Length - 1);
                            }
                        }
                    }
                }
            }
        }

        private void btnProdHotKey_Click(object sender, RoutedEventArgs e)
        {
            // The hot-key editor opens modeless, so Show returns at once and the reload below
            // reads the file as it stands when the editor opens.
            PosHotKeyWindow win = new PosHotKeyWindow();

            win.Owner = this;
            win.Show();

            LoadHotKey(); //다시 로드처리
        }
        #endregion
    }
}
