/*
 * Declares the controls of a report screen derived from MdiChildCommon and builds them in code.
 * InitializeComponent constructs each control, subscribes its handler methods and, for each of the
 * nine MjDataGrid objects, creates that grid's GridColumn fields and passes them with a TableView
 * to AddColumns. Fields are grouped by a numeric suffix matching the grid they are created beside:
 * for example, col_qty_3 and cmbSumType3 sit in the dataGrid3 block. The method assigns objects
 * and subscribes events only; it sets no text, layout or bindings.
 */
namespace J3Main
{
    using System.Windows;
    using MjLib;
    using Newtonsoft.Json.Linq;
    using MjLib.MsManager;
    using DevExpress.Xpf.Grid;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using MjWpfControls;
    using J3Main.UserControls;

    public partial class BuySaleTypeReportUC : MdiChildCommon
    {
        /// <summary>
        /// The command buttons and the first filter controls; each button gets its own Click
        /// handler.
        /// </summary>
        internal DockPanel backPanel;
        internal Button btnQuery;
        internal Button btnClose;
        internal Button btnExcel;
        internal Button btnPrint;
        internal Button btnNewPage;
        /// <summary>
        /// Where an MjComboBox handler is subscribed, it goes through a (Selector) cast, which
        /// binds to the WPF Selector.SelectionChanged event regardless of any same-named member
        /// MjComboBox declares.
        /// </summary>
        internal MjComboBox cmbOffice;
        internal MjComboBox cmbStoreHouses;
        internal MjDateTerm dtpDate;
        internal FindBox fbCustomersBuy;
        internal DockPanel pnlFbProject;
        internal FindBox fbProject;
        internal MjComboBox cmbProductCategory;
        internal Button btnProduct;
        internal FindBox fbProduct;
        /// <summary>
        /// expander1 reports Collapsed and Expanded through separate handlers; the combos after it
        /// each get their own SelectionChanged handler, while fbEmployees, searchManageBox and the
        /// four check boxes get none here.
        /// </summary>
        internal Expander expander1;
        internal MjComboBox CmbUserType;
        internal FindBox fbEmployees;
        internal MjComboBox cmbCustomerCategory;
        internal MjComboBox cmbCustomerCategory2;
        internal MjComboBox cmbCustomerCategory3;
        internal MjComboBox cmbLoadPlace;
        internal MjComboBox cmbProductGroup1;
        internal MjComboBox cmbProductGroup2;
        internal MjComboBox cmbProductMaker;
        internal SearchManageBox searchManageBox;
        internal MjComboBox cmbReturn;
        internal MjComboBox cmbRecvPrn1;
        internal MjComboBox cmbRecvPrn2;
        internal MjComboBox cmbProdVat;
        internal CheckBox chkCustHidden;
        internal CheckBox chkViewMe;
        internal CheckBox chkViewAdmin;
        internal CheckBox chkBoxQtyView;
        /// <summary>
        /// myTabCtrl's SelectionChanged is hooked directly on TabControl, without the Selector cast
        /// the combo boxes use.
        /// </summary>
        internal TabControl myTabCtrl;

        /// <summary>
        /// Options and columns for dataGrid1; it is the only grid given a MouseDoubleClick handler,
        /// subscribed through a Control cast.
        /// </summary>
        internal MjComboBox cmbSumType1;
        internal DockPanel OrderByDockPanel;
        internal MjComboBox cmbOrderBy1;
        internal CheckBox chkShowZero;
        internal CheckBox chkSubTotalHide;
        internal CheckBox chkShowTel;
        internal MjTextBox txtRemarks;
        internal MjDataGrid dataGrid1;
        internal GridColumn col_dealdate_1;
        internal GridColumn col_comp_sn_1;
        internal GridColumn col_cust_alias_1;
        internal GridColumn col_cust_name_1;
        internal GridColumn col_store_name_1;
        internal GridColumn col_pcode_1;
        internal GridColumn col_pcode2_1;
        internal GridColumn col_pce_bcode1_1;
        internal GridColumn col_prod_name_1;
        internal GridColumn col_norm_1;
        internal GridColumn col_unit_1;
        internal GridColumn col_box_1;
        internal GridColumn col_piece_1;
        internal GridColumn col_qty_1;
        internal GridColumn col_price_1;
        internal GridColumn col_sup_amt_1;
        internal GridColumn col_vat_1;
        internal GridColumn col_dc_1;
        internal GridColumn col_tot_amt_1;
        internal GridColumn col_remarks_1;
        internal GridColumn col_dealtime_1;
        internal GridColumn col_addr_1;
        internal GridColumn col_hpno_1;
        internal GridColumn col_telno_1;
        /// <summary>
        /// col_code and col_midx have no _1 suffix, but they are passed to AddColumns for dataGrid1
        /// as its last two columns.
        /// </summary>
        internal GridColumn col_code;
        internal GridColumn col_midx;
        /// <summary>
        /// dataview, without a suffix, is the TableView assigned to dataGrid1.
        /// </summary>
        internal TableView dataview;

        /// <summary>
        /// Three RowDefinition objects are created with no heights and are not added to any Grid in
        /// this method.
        /// </summary>
        internal RowDefinition cdf_Splitter1;
        internal RowDefinition cdf_image;
        internal RowDefinition cdf_Splitter2;
        internal MjComboBox cmbSumType2;
        internal MjComboBox cmbOrderBy2;
        internal CheckBox chkDealAmt;
        internal MjNumericBox txtDealQty;
        internal MjComboBox cmbAmount;
        internal CheckBox chkShowLoadplace;
        internal CheckBox chkShowImage;
        /// <summary>
        /// dataGrid2 is the only grid subscribed to CurrentItemChanged, a DevExpress
        /// DataControlBase event reached through that cast.
        /// </summary>
        internal MjDataGrid dataGrid2;
        internal GridColumn col_pcode_2;
        internal GridColumn col_pcode2_2;
        /// <summary>
        /// pce_bcode1_2 lacks the col_ prefix, yet it is the third column passed for dataGrid2.
        /// </summary>
        internal GridColumn pce_bcode1_2;
        internal GridColumn col_prod_name_2;
        internal GridColumn col_norm_2;
        internal GridColumn col_cust_alias_2;
        internal GridColumn col_cust_name_2;
        internal GridColumn col_price_2;
        internal GridColumn col_dealdate_2;
        internal GridColumn col_box_2;
        internal GridColumn col_piece_2;
        internal GridColumn col_qty_2;
        internal GridColumn col_unit_2;
        internal GridColumn col_sup_amt_2;
        internal GridColumn col_vat_2;
        internal GridColumn col_dc_2;
        internal GridColumn col_tot_amt_2;
        internal GridColumn col_loadplace_2;
        internal GridColumn col_code_2;
        internal TableView dataview2;
        /// <summary>
        /// Each of the six images has its own PreviewMouseLeftButtonDown handler; being a
        /// tunnelling event, it runs before any bubbling MouseLeftButtonDown handler on the same
        /// path.
        /// </summary>
        internal Image img1;
        internal Image img2;
        internal Image img3;
        internal Image img4;
        internal Image img5;
        internal Image img6;
        internal GridSplitter GridSplitter2;

        internal MjComboBox cmbSumType3;
        internal MjComboBox cmbOrderBy3;
        internal MjDataGrid dataGrid3;
        internal GridColumn col_ccode_3;
        internal GridColumn col_cust_name_3;
        internal GridColumn col_comp_sn_3;
        internal GridColumn col_dealdate_3;
        internal GridColumn col_prod_name_3;
        internal GridColumn col_norm_3;
        internal GridColumn col_unit_3;
        internal GridColumn col_box_3;
        internal GridColumn col_piece_3;
        internal GridColumn col_qty_3;
        internal GridColumn col_sup_amt_3;
        internal GridColumn col_vat_3;
        internal GridColumn col_dc_3;
        internal GridColumn col_tot_amt_3;
        internal GridColumn col_code_3;
        internal TableView dataview3;

        internal MjComboBox cmbSumType4;
        internal CheckBox chkTradeStop;
        internal MjDataGrid dataGrid4;
        internal GridColumn col_charge_code_4;
        internal GridColumn col_charge_4;
        internal GridColumn col_cust_alias_4;
        internal GridColumn col_cust_name_4;
        internal GridColumn col_dealdate_4;
        internal GridColumn col_prod_name_4;
        internal GridColumn col_norm_4;
        internal GridColumn col_unit_4;
        internal GridColumn col_qty_4;
        internal GridColumn col_sup_amt_4;
        internal GridColumn col_vat_4;
        internal GridColumn col_dc_4;
        internal GridColumn col_tot_amt_4;
        internal GridColumn col_code_4;
        internal TableView dataview4;

        internal MjComboBox cmbSumType5;
        internal MjComboBox cmbOrderBy5;
        /// <summary>
        /// radioPrice and radioQty are both wired to radioPrice_Click, so that one handler runs
        /// whichever of the two is clicked.
        /// </summary>
        internal RadioButton radioPrice;
        internal RadioButton radioQty;
        internal CheckBox chkIncVat;
        internal MjDataGrid dataGrid5;
        internal GridColumn col_pcode_5;
        internal GridColumn col_cate_5;
        internal GridColumn col_charge_name_5;
        internal GridColumn col_comp_name_5;
        internal GridColumn col_prod_name_5;
        internal GridColumn col_norm_5;
        internal GridColumn col_tot_amt_5;
        internal TableView dataview5;

        internal CheckBox chkGroup;
        internal MjComboBox cmbOrderBy6;
        internal MjDataGrid dataGrid6;
        internal GridColumn col_prod_cate_code_6;
        internal GridColumn col_pcode1_6;
        internal GridColumn col_pcode2_6;
        internal GridColumn col_pce_bcode1_6;
        internal GridColumn col_prod_cate_name_6;
        internal GridColumn col_prod_name_6;
        internal GridColumn col_norm_6;
        internal GridColumn col_qty_6;
        internal GridColumn col_unit_6;
        internal GridColumn col_sup_amt_6;
        internal GridColumn col_vat_6;
        internal GridColumn col_dc_6;
        internal GridColumn col_tot_amt_6;
        internal GridColumn col_loadplace_6;
        internal TableView dataview6;

        internal MjComboBox cmbOrderBy7;
        internal MjDataGrid dataGrid7;
        internal GridColumn col_prod_cate_code_7;
        internal GridColumn col_pcode1_7;
        internal GridColumn col_pcode2_7;
        internal GridColumn col_pce_bcode1_7;
        internal GridColumn col_prod_cate_name_7;
        internal GridColumn col_prod_name_7;
        internal GridColumn col_norm_7;
        internal GridColumn col_cust_name_7;
        internal GridColumn col_qty_7;
        internal GridColumn col_unit_7;
        internal GridColumn col_sup_amt_7;
        internal GridColumn col_vat_7;
        internal GridColumn col_dc_7;
        internal GridColumn col_tot_amt_7;
        internal TableView dataview7;

        /// <summary>
        /// tab8 is the only TabItem kept as a field; gdGroup is named by its full type so it is
        /// plainly the WPF layout Grid, not a DevExpress type.
        /// </summary>
        internal TabItem tab8;
        internal MjComboBox cmbOrderBy8;
        internal MjComboBox cmbGroupDetail;
        internal CheckBox chkIncludeZero;
        internal System.Windows.Controls.Grid gdGroup;
        internal MjDataGrid dataGrid8;
        internal GridColumn col_group_name1_8;
        internal GridColumn col_group_name2_8;
        internal GridColumn col_group_name3_8;
        internal GridColumn col_qty_8;
        internal GridColumn col_sup_amt_8;
        internal GridColumn col_vat_8;
        internal GridColumn col_dc_8;
        internal GridColumn col_tot_amt_8;
        internal TableView dataview8;

        /// <summary>
        /// dataGrid9's columns carry no numeric suffix; col_cust_name here is a separate object
        /// from the suffixed customer-name columns of the other grids.
        /// </summary>
        internal MjDataGrid dataGrid9;
        internal GridColumn col_group_code;
        internal GridColumn col_group_name;
        internal GridColumn col_cust_name;
        internal GridColumn col_prev_price;
        internal GridColumn col_sale_price;
        internal GridColumn col_recv_price;
        internal GridColumn col_dc_price;
        internal GridColumn col_bal_price;
        internal GridColumn col_daysale_price;
        internal GridColumn col_dayrecv_price;
        internal GridColumn col_daydc_price;
        internal TableView dataview9;

        /// <summary>
        /// Assigns the fields declared above and subscribes their handlers. Within each grid block
        /// the GridColumn fields are created before AddColumns runs, because the params array
        /// copies the field values at the call and would otherwise hold nulls.
        /// </summary>
        private void InitializeComponent()
        {
            backPanel = new DockPanel();

            btnQuery = new Button();
            btnQuery.Click += btnQuery_Click;
            btnClose = new Button();
            btnClose.Click += btnClose_Click;
            btnExcel = new Button();
            btnExcel.Click += btnExcel_Click;
            btnPrint = new Button();
            btnPrint.Click += btnPrint_Click;
            btnNewPage = new Button();
            btnNewPage.Click += btnNewPage_Click;

            cmbOffice = new MjComboBox();
            ((Selector)cmbOffice).SelectionChanged += cmbOffice_SelectionChanged;
            cmbStoreHouses = new MjComboBox();
            ((Selector)cmbStoreHouses).SelectionChanged += cmbStoreHouses_SelectionChanged;
            dtpDate = new MjDateTerm();
            fbCustomersBuy = new FindBox();
            pnlFbProject = new DockPanel();
            fbProject = new FindBox();
            cmbProductCategory = new MjComboBox();
            ((Selector)cmbProductCategory).SelectionChanged += cmbProductCategory_SelectionChanged;
            btnProduct = new Button();
            btnProduct.Click += btnProduct_Click;
            fbProduct = new FindBox();

            expander1 = new Expander();
            expander1.Collapsed += expander1_Collapsed;
            expander1.Expanded += expander1_Expanded;
            CmbUserType = new MjComboBox();
            ((Selector)CmbUserType).SelectionChanged += CmbUserType_SelectionChanged;
            fbEmployees = new FindBox();
            cmbCustomerCategory = new MjComboBox();
            ((Selector)cmbCustomerCategory).SelectionChanged += cmbCustomerCategory_SelectionChanged;
            cmbCustomerCategory2 = new MjComboBox();
            ((Selector)cmbCustomerCategory2).SelectionChanged += cmbCustomerCategory2_SelectionChanged;
            cmbCustomerCategory3 = new MjComboBox();
            ((Selector)cmbCustomerCategory3).SelectionChanged += cmbCustomerCategory3_SelectionChanged;
            cmbLoadPlace = new MjComboBox();
            ((Selector)cmbLoadPlace).SelectionChanged += cmbLoadPlace_SelectionChanged;
            cmbProductGroup1 = new MjComboBox();
            ((Selector)cmbProductGroup1).SelectionChanged += cmbProductGroup1_SelectionChanged;
            cmbProductGroup2 = new MjComboBox();
            ((Selector)cmbProductGroup2).SelectionChanged += cmbProductGroup2_SelectionChanged;
            cmbProductMaker = new MjComboBox();
            ((Selector)cmbProductMaker).SelectionChanged += cmbProductMaker_SelectionChanged;
            searchManageBox = new SearchManageBox();
            cmbReturn = new MjComboBox();
            ((Selector)cmbReturn).SelectionChanged += cmbReturn_SelectionChanged;
            cmbRecvPrn1 = new MjComboBox();
            ((Selector)cmbRecvPrn1).SelectionChanged += cmbRecvPrn1_SelectionChanged;
            cmbRecvPrn2 = new MjComboBox();
            ((Selector)cmbRecvPrn2).SelectionChanged += cmbRecvPrn2_SelectionChanged;
            cmbProdVat = new MjComboBox();
            ((Selector)cmbProdVat).SelectionChanged += cmbProdVat_SelectionChanged;
            chkCustHidden = new CheckBox();
            chkViewMe = new CheckBox();
            chkViewAdmin = new CheckBox();
            chkBoxQtyView = new CheckBox();

            myTabCtrl = new TabControl();
            myTabCtrl.SelectionChanged += myTabCtrl_SelectionChanged;

            cmbSumType1 = new MjComboBox();
            ((Selector)cmbSumType1).SelectionChanged += cmbSumType1_SelectionChanged;
            OrderByDockPanel = new DockPanel();
            cmbOrderBy1 = new MjComboBox();
            ((Selector)cmbOrderBy1).SelectionChanged += cmbOrderBy1_SelectionChanged;
            chkShowZero = new CheckBox();
            chkShowZero.Click += chkShowZero_Click;
            chkSubTotalHide = new CheckBox();
            chkSubTotalHide.Click += chkSubTotalHide_Click;
            chkShowTel = new CheckBox();
            chkShowTel.Click += chkShowTel_Click;
            txtRemarks = new MjTextBox();
            dataGrid1 = new MjDataGrid();
            ((Control)dataGrid1).MouseDoubleClick += dataGrid1_MouseDoubleClick;
            col_dealdate_1 = new GridColumn();
            col_comp_sn_1 = new GridColumn();
            col_cust_alias_1 = new GridColumn();
            col_cust_name_1 = new GridColumn();
            col_store_name_1 = new GridColumn();
            col_pcode_1 = new GridColumn();
            col_pcode2_1 = new GridColumn();
            col_pce_bcode1_1 = new GridColumn();
            col_prod_name_1 = new GridColumn();
            col_norm_1 = new GridColumn();
            col_unit_1 = new GridColumn();
            col_box_1 = new GridColumn();
            col_piece_1 = new GridColumn();
            col_qty_1 = new GridColumn();
            col_price_1 = new GridColumn();
            col_sup_amt_1 = new GridColumn();
            col_vat_1 = new GridColumn();
            col_dc_1 = new GridColumn();
            col_tot_amt_1 = new GridColumn();
            col_remarks_1 = new GridColumn();
            col_dealtime_1 = new GridColumn();
            col_addr_1 = new GridColumn();
            col_hpno_1 = new GridColumn();
            col_telno_1 = new GridColumn();
            col_code = new GridColumn();
            col_midx = new GridColumn();
            dataview = new TableView();
            AddColumns(dataGrid1, dataview, col_dealdate_1, col_comp_sn_1, col_cust_alias_1, col_cust_name_1, col_store_name_1,
                col_pcode_1, col_pcode2_1, col_pce_bcode1_1, col_prod_name_1, col_norm_1, col_unit_1, col_box_1, col_piece_1,
                col_qty_1, col_price_1, col_sup_amt_1, col_vat_1, col_dc_1, col_tot_amt_1, col_remarks_1, col_dealtime_1,
                col_addr_1, col_hpno_1, col_telno_1, col_code, col_midx);

            cdf_Splitter1 = new RowDefinition();
            cdf_image = new RowDefinition();
            cdf_Splitter2 = new RowDefinition();
            cmbSumType2 = new MjComboBox();
            ((Selector)cmbSumType2).SelectionChanged += cmbSumType2_SelectionChanged;
            cmbOrderBy2 = new MjComboBox();
            ((Selector)cmbOrderBy2).SelectionChanged += cmbOrderBy2_SelectionChanged;
            chkDealAmt = new CheckBox();
            txtDealQty = new MjNumericBox();
            cmbAmount = new MjComboBox();
            chkShowLoadplace = new CheckBox();
            chkShowLoadplace.Click += chkShowLoadplace_Click;
            chkShowImage = new CheckBox();
            chkShowImage.Click += chkShowImage_Click;
            dataGrid2 = new MjDataGrid();
            ((DataControlBase)dataGrid2).CurrentItemChanged += dataGrid2_CurrentItemChanged;
            col_pcode_2 = new GridColumn();
            col_pcode2_2 = new GridColumn();
            pce_bcode1_2 = new GridColumn();
            col_prod_name_2 = new GridColumn();
            col_norm_2 = new GridColumn();
            col_cust_alias_2 = new GridColumn();
            col_cust_name_2 = new GridColumn();
            col_price_2 = new GridColumn();
            col_dealdate_2 = new GridColumn();
            col_box_2 = new GridColumn();
            col_piece_2 = new GridColumn();
            col_qty_2 = new GridColumn();
            col_unit_2 = new GridColumn();
            col_sup_amt_2 = new GridColumn();
            col_vat_2 = new GridColumn();
            col_dc_2 = new GridColumn();
            col_tot_amt_2 = new GridColumn();
            col_loadplace_2 = new GridColumn();
            col_code_2 = new GridColumn();
            dataview2 = new TableView();
            AddColumns(dataGrid2, dataview2, col_pcode_2, col_pcode2_2, pce_bcode1_2, col_prod_name_2, col_norm_2,
                col_cust_alias_2, col_cust_name_2, col_price_2, col_dealdate_2, col_box_2, col_piece_2, col_qty_2,
                col_unit_2, col_sup_amt_2, col_vat_2, col_dc_2, col_tot_amt_2, col_loadplace_2, col_code_2);
            img1 = new Image();
            img1.PreviewMouseLeftButtonDown += img1_PreviewMouseLeftButtonDown;
            img2 = new Image();
            img2.PreviewMouseLeftButtonDown += img2_PreviewMouseLeftButtonDown;
            img3 = new Image();
            img3.PreviewMouseLeftButtonDown += img3_PreviewMouseLeftButtonDown;
            img4 = new Image();
            img4.PreviewMouseLeftButtonDown += img4_PreviewMouseLeftButtonDown;
            img5 = new Image();
            img5.PreviewMouseLeftButtonDown += img5_PreviewMouseLeftButtonDown;
            img6 = new Image();
            img6.PreviewMouseLeftButtonDown += img6_PreviewMouseLeftButtonDown;
            GridSplitter2 = new GridSplitter();

            cmbSumType3 = new MjComboBox();
            ((Selector)cmbSumType3).SelectionChanged += cmbSumType3_SelectionChanged;
            cmbOrderBy3 = new MjComboBox();
            ((Selector)cmbOrderBy3).SelectionChanged += cmbOrderBy3_SelectionChanged;
            dataGrid3 = new MjDataGrid();
            col_ccode_3 = new GridColumn();
            col_cust_name_3 = new GridColumn();
            col_comp_sn_3 = new GridColumn();
            col_dealdate_3 = new GridColumn();
            col_prod_name_3 = new GridColumn();
            col_norm_3 = new GridColumn();
            col_unit_3 = new GridColumn();
            col_box_3 = new GridColumn();
            col_piece_3 = new GridColumn();
            col_qty_3 = new GridColumn();
            col_sup_amt_3 = new GridColumn();
            col_vat_3 = new GridColumn();
            col_dc_3 = new GridColumn();
            col_tot_amt_3 = new GridColumn();
            col_code_3 = new GridColumn();
            dataview3 = new TableView();
            AddColumns(dataGrid3, dataview3, col_ccode_3, col_cust_name_3, col_comp_sn_3, col_dealdate_3, col_prod_name_3,
                col_norm_3, col_unit_3, col_box_3, col_piece_3, col_qty_3, col_sup_amt_3, col_vat_3, col_dc_3,
                col_tot_amt_3, col_code_3);

            cmbSumType4 = new MjComboBox();
            ((Selector)cmbSumType4).SelectionChanged += cmbSumType4_SelectionChanged;
            chkTradeStop = new CheckBox();
            chkTradeStop.Click += chkTradeStop_Click;
            dataGrid4 = new MjDataGrid();
            col_charge_code_4 = new GridColumn();
            col_charge_4 = new GridColumn();
            col_cust_alias_4 = new GridColumn();
            col_cust_name_4 = new GridColumn();
            col_dealdate_4 = new GridColumn();
            col_prod_name_4 = new GridColumn();
            col_norm_4 = new GridColumn();
            col_unit_4 = new GridColumn();
            col_qty_4 = new GridColumn();
            col_sup_amt_4 = new GridColumn();
            col_vat_4 = new GridColumn();
            col_dc_4 = new GridColumn();
            col_tot_amt_4 = new GridColumn();
            col_code_4 = new GridColumn();
            dataview4 = new TableView();
            AddColumns(dataGrid4, dataview4, col_charge_code_4, col_charge_4, col_cust_alias_4, col_cust_name_4,
                col_dealdate_4, col_prod_name_4, col_norm_4, col_unit_4, col_qty_4, col_sup_amt_4, col_vat_4, col_dc_4,
                col_tot_amt_4, col_code_4);

            cmbSumType5 = new MjComboBox();
            ((Selector)cmbSumType5).SelectionChanged += cmbSumType5_SelectionChanged;
            cmbOrderBy5 = new MjComboBox();
            ((Selector)cmbOrderBy5).SelectionChanged += cmbOrderBy5_SelectionChanged;
            radioPrice = new RadioButton();
            radioPrice.Click += radioPrice_Click;
            radioQty = new RadioButton();
            radioQty.Click += radioPrice_Click;
            chkIncVat = new CheckBox();
            chkIncVat.Click += chkIncVat_Click;
            dataGrid5 = new MjDataGrid();
            col_pcode_5 = new GridColumn();
            col_cate_5 = new GridColumn();
            col_charge_name_5 = new GridColumn();
            col_comp_name_5 = new GridColumn();
            col_prod_name_5 = new GridColumn();
            col_norm_5 = new GridColumn();
            col_tot_amt_5 = new GridColumn();
            dataview5 = new TableView();
            AddColumns(dataGrid5, dataview5, col_pcode_5, col_cate_5, col_charge_name_5, col_comp_name_5,
                col_prod_name_5, col_norm_5, col_tot_amt_5);

            chkGroup = new CheckBox();
            chkGroup.Click += chkGroup_Click;
            cmbOrderBy6 = new MjComboBox();
            ((Selector)cmbOrderBy6).SelectionChanged += cmbOrderBy6_SelectionChanged;
            dataGrid6 = new MjDataGrid();
            col_prod_cate_code_6 = new GridColumn();
            col_pcode1_6 = new GridColumn();
            col_pcode2_6 = new GridColumn();
            col_pce_bcode1_6 = new GridColumn();
            col_prod_cate_name_6 = new GridColumn();
            col_prod_name_6 = new GridColumn();
            col_norm_6 = new GridColumn();
            col_qty_6 = new GridColumn();
            col_unit_6 = new GridColumn();
            col_sup_amt_6 = new GridColumn();
            col_vat_6 = new GridColumn();
            col_dc_6 = new GridColumn();
            col_tot_amt_6 = new GridColumn();
            col_loadplace_6 = new GridColumn();
            dataview6 = new TableView();
            AddColumns(dataGrid6, dataview6, col_prod_cate_code_6, col_pcode1_6, col_pcode2_6, col_pce_bcode1_6,
                col_prod_cate_name_6, col_prod_name_6, col_norm_6, col_qty_6, col_unit_6, col_sup_amt_6, col_vat_6,
                col_dc_6, col_tot_amt_6, col_loadplace_6);

            cmbOrderBy7 = new MjComboBox();
            ((Selector)cmbOrderBy7).SelectionChanged += cmbOrderBy7_SelectionChanged;
            dataGrid7 = new MjDataGrid();
            col_prod_cate_code_7 = new GridColumn();
            col_pcode1_7 = new GridColumn();
            col_pcode2_7 = new GridColumn();
            col_pce_bcode1_7 = new GridColumn();
            col_prod_cate_name_7 = new GridColumn();
            col_prod_name_7 = new GridColumn();
            col_norm_7 = new GridColumn();
            col_cust_name_7 = new GridColumn();
            col_qty_7 = new GridColumn();
            col_unit_7 = new GridColumn();
            col_sup_amt_7 = new GridColumn();
            col_vat_7 = new GridColumn();
            col_dc_7 = new GridColumn();
            col_tot_amt_7 = new GridColumn();
            dataview7 = new TableView();
            AddColumns(dataGrid7, dataview7, col_prod_cate_code_7, col_pcode1_7, col_pcode2_7, col_pce_bcode1_7,
                col_prod_cate_name_7, col_prod_name_7, col_norm_7, col_cust_name_7, col_qty_7, col_unit_7,
                col_sup_amt_7, col_vat_7, col_dc_7, col_tot_amt_7);

            tab8 = new TabItem();
            cmbOrderBy8 = new MjComboBox();
            ((Selector)cmbOrderBy8).SelectionChanged += cmbOrderBy8_SelectionChanged;
            cmbGroupDetail = new MjComboBox();
            ((Selector)cmbGroupDetail).SelectionChanged += cmbGroupDetail_SelectionChanged;
            chkIncludeZero = new CheckBox();
            chkIncludeZero.Click += chkIncludeZero_Click;
            gdGroup = new System.Windows.Controls.Grid();
            dataGrid8 = new MjDataGrid();
            col_group_name1_8 = new GridColumn();
            col_group_name2_8 = new GridColumn();
            col_group_name3_8 = new GridColumn();
            col_qty_8 = new GridColumn();
            col_sup_amt_8 = new GridColumn();
            col_vat_8 = new GridColumn();
            col_dc_8 = new GridColumn();
            col_tot_amt_8 = new GridColumn();
            dataview8 = new TableView();
            AddColumns(dataGrid8, dataview8, col_group_name1_8, col_group_name2_8, col_group_name3_8, col_qty_8,
                col_sup_amt_8, col_vat_8, col_dc_8, col_tot_amt_8);

            dataGrid9 = new MjDataGrid();
            col_group_code = new GridColumn();
            col_group_name = new GridColumn();
            col_cust_name = new GridColumn();
            col_prev_price = new GridColumn();
            col_sale_price = new GridColumn();
            col_recv_price = new GridColumn();
            col_dc_price = new GridColumn();
            col_bal_price = new GridColumn();
            col_daysale_price = new GridColumn();
            col_dayrecv_price = new GridColumn();
            col_daydc_price = new GridColumn();
            dataview9 = new TableView();
            AddColumns(dataGrid9, dataview9, col_group_code, col_group_name, col_cust_name, col_prev_price,
                col_sale_price, col_recv_price, col_dc_price, col_bal_price, col_daysale_price, col_dayrecv_price,
                col_daydc_price);
        }

        /// <summary>
        /// Appends the given columns to grid.Columns in argument order, then assigns the view. For
        /// example, the call for dataGrid5 adds seven columns, col_pcode_5 first and col_tot_amt_5
        /// last, then sets dataview5. An empty column list still sets the view.
        /// </summary>
        private static void AddColumns(MjDataGrid grid, TableView view, params GridColumn[] columns)
        {
            foreach (GridColumn column in columns)
            {
                grid.Columns.Add(column);
            }
            // The view is assigned once, after all columns are added, and replaces whatever View
            // the grid held before.
            grid.View = view;
        }
    }
}
