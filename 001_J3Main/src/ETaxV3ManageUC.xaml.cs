using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using MjLib;
using MjLib.DB;
using J3Main.BaseClasses;
using J3Main.DbObject;
using J3Main.Properties;
using MjWpfForms;
using MjWpfForms.PhpBridge;
using MjWpfControls;
using System.Windows.Markup;
using System.Printing;
using System.Windows.Threading;
using System.Diagnostics;

using J3Main.Modules;
using System.ComponentModel;
using System.Text;
using System.Windows.Shapes;
using System.Globalization;

namespace J3Main
{
    /// <summary>
    /// ETaxV3ManageUC.xaml에 대한 상호 작용 논리
    /// </summary>
    [DesignTimeVisible(false)]
    public partial class ETaxV3ManageUC : MdiChildCommon
    {
        /// <summary>
        /// Connection to the e-invoice database, kept apart from the program database GVar.Db.
        /// RefreshSheet, btnDel_Click and btnNtsSend_Click open it with the ModETax_OpenNet host
        /// settings just before a query and close it right after.
        /// </summary>
        Database EtaxDb = new DbMySQL();
        /// <summary>
        /// Result of the last query and the grid's ItemsSource. It stays null until the first
        /// RefreshSheet, and each later query disposes it and replaces it. GetPairRow and
        /// btnDupCheck_Click index into this table, so the row numbers shown in messages are
        /// positions in it, not in the sorted grid.
        /// </summary>
        DataTable m_dtTable;
        IConfigManager m_cfgForm;
        IConfigManager m_cfgGrid;
        /// <summary>
        /// Search-setup window built in the constructor from its own "_FindSetup" user config and
        /// closed in Window_Closing.
        /// </summary>
        FindSetupWindow m_FindSetupWindow;
        /// <summary>
        /// Internal id of the supplier business number, set by Refresh_BasicDate. RefreshSheet
        /// always adds it as the first WHERE condition, so it must be set before the first query;
        /// ContentRendered takes care of that order.
        /// </summary>
        long m_nBIZNO_ID;

        //v3
        SaleTaxTable m_dbObject;
        /// <summary>
        /// Master index (sale_tax_m.midx) of the original invoice in the program database.
        /// CheckAutoMinusTax clears it first and sets it only on success. GetEtaxChangeSendTable
        /// and GetEtaxChangeTable stamp it into every row's midx column, and SaveAutoNewTax and
        /// SaveAutoMinusTax read that column back as the source master row.
        /// </summary>
        string m_midx_change = "";         //계산서 마스터 인덱스
        /// <summary>
        /// Amendment reason code, original approval number and original write date (yyyyMMdd). They
        /// are set from the chosen row by ETax2_Change or dataview_RowDoubleClick and are
        /// overwritten again before each print. GetEtaxChangeSendTable and
        /// GetEtaxChangeDisPlayTable copy them into the changereason, changebillappv and
        /// changebilldate columns of every row they build.
        /// </summary>
        string m_sTaxCngReason = "";
        string m_sTaxCngAPPV = "";
        string m_sTaxCngDate = "";
        /// <summary>
        /// GetETaxStartSerial fills these three numbers, and SaveAutoNewTax and SaveAutoMinusTax
        /// int.Parse them into the new sale_tax_m row. That means they must hold digits when an
        /// insert runs.
        /// </summary>
        string m_sTaxSn = "";            // 관리번호
        string m_sBookNo = "";           // 책번호
        string m_sIsueNo = "";           // 일련번호

        /// <summary>
        /// The print options below are read again from GVar.ConfigPC by SetPrnSetting at the start
        /// of each PaperPrint or PaperPrint_Double call. The initial values matter only to code
        /// that runs before the first print.
        /// </summary>
        bool m_bchkSMS = false;             // SMS발송  
        bool m_bchkSeal = false;            // 도장인쇄여부
        /// <summary>
        /// With 0, the seal image path comes from the configured office through
        /// OfficesTable.GetSealFilePath; with any other value it comes from the PC setting for the
        /// seal image.
        /// </summary>
        int m_iSealKInd = 0;                // 도장종류(항목명도장:0, 이미지:1)
        bool m_bchkFreeTaxForm = false;     // 면세양식
        bool m_bchkSkipPreview = false;     // 미리보기생략
        bool m_bchkPrnSerial = false;       // 일련번호인쇄
        bool m_bchkPrnBookNo = false;       // 책번호인쇄
        bool m_bchkZeroTaxForm = false;     // 영세발행
        bool m_bchkCPPrn = false;           // 공급자정보(공급자인 경우)
        bool m_bchkDamDang = false;         // 담당자인쇄
        bool m_bchk_Phone = false;          // 전화(공급자,공급받는자둘다)
        bool m_bchkTaxZero = false;         // 부가세0표시(과세인경우 부가세 0이면 표시)
        bool m_bchkPrintBigo = false;       // 비고표기(수정사유 표기)
        bool m_bchkEtaxType = false;        // 년월일 글자로 표시 : True, 년월일 0으로 표기 : False
        /// <summary>
        /// SetPrnSetting sets this to 0 and nothing else in this class changes it. The drawing
        /// branches that need style 1 together with the tax-free form flag are therefore never
        /// taken, and the taxable layout with a VAT column is drawn.
        /// </summary>
        int m_iPaperStyle = 0;              // 종이양식(ORG양식:0, ITSELF양식:1)
        /// <summary>
        /// Font size for the item-name cell in Print_Product_Data. The other cells use fixed sizes.
        /// </summary>
        double m_dFontSize = 0;             // 폰트사이즈
        /// <summary>
        /// Both margins are added, in millimetres, to the fixed form origin of 25 mm left and 8 mm
        /// top in every drawing method. That way the whole form and its data move together.
        /// </summary>
        double m_dUpMargin = 0;             // 위쪽 여백
        double m_dLeftMargin = 0;           // 왼쪽 여백
        /// <summary>
        /// Print_Header_Data prints year, month and day for 1 and year and month only for 2. For 0
        /// it prints no date.
        /// </summary>
        int m_iPrintDateType = 1;           // 작성일자인쇄타입(공란:0, 그대로인쇄:1, 년월일인쇄:2)
        /// <summary>
        /// Print_Product_Data prints MM/dd for 1 and "MM월" for 2. For 0 the date cell is empty.
        /// </summary>
        int m_iDealDateType = 1;            // 거래일자인쇄타입(공란:0, 그대로인쇄:1, 월인쇄:2)

        /// <summary>
        /// The SaleTaxTable helper works on the program database and supplies the serial numbers
        /// and last insert id for the internal invoice copies.
        /// </summary>
        public ETaxV3ManageUC()
        {
            InitializeComponent();

            m_dbObject = new SaleTaxTable(GVar.Db);
            
            // The form config is keyed by the class name and the grid config by the form config's
            // id, so each screen keeps its own layout.
            m_cfgForm = GMod.GetUserConfig(GetType().Name);
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());
            m_FindSetupWindow = new FindSetupWindow(GVar.Db.DataBaseKind,
                GMod.GetUserConfig(m_cfgForm.GetID() + "_FindSetup"));
        }

        #region ▶ MDI ROUTINE
        /// <summary>
        /// If the shared load routine refuses the config, the window closes before any control is
        /// set up.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (!LoadedCommon(m_cfgForm))
            {
                Close();
                return;
            }

            //등록일자 첫째날.
            dtpDate.SelectedDate1 = dtpDate.SelectedDate1.AddDays(1 - dtpDate.SelectedDate1.Day);
            // Moves the end date to the last day of its month by adding a month and then
            // subtracting the new date's day number. Take the 31st of a month followed by a 30-day
            // month: AddMonths clamps to the 30th, and subtracting 30 days lands on the 31st of
            // the original month. The line above moves the start date to the 1st with AddDays(1 -
            // Day); for the 15th that is AddDays(-14).
            dtpDate.SelectedDate2 = dtpDate.SelectedDate2.AddMonths(1).AddDays(-(dtpDate.SelectedDate2.AddMonths(1).Day));
            

            // Column formats are applied after the dates are set and before ContentRendered runs
            // the first query.
            InitSpread();
        }

        /// <summary>
        /// Refreshes the point balance, certificate date and supplier number shown at the top. It
        /// also sets m_nBIZNO_ID, which every later query depends on.
        /// </summary>
        private void Refresh_BasicDate()
        {
            Int64 money = 0;

            // If the balance cannot be read, the user is told and 0 is shown. Loading continues
            // either way.
            if (!PhpBridgeDialog.GetCurTotalPoint(Owner, ModETax_OpenNet.OPNET_GetUserID(), out money, false))
            {
                MessageBox.Show("잔여포인트를 가져오지 못하였습니다.", "확인");
                money = 0;
            }
            txtPoint.Text = money.ToString("#.##0");

            //보유기갂.
            txtCeriDate.Text = ModETax_OpenNet.OPNET_GetCertifiDate();

            //공급자 사업자번호.
            txtOCompSn.Text = ModETax_OpenNet.OPNET_FormatNumb(ModETax_OpenNet.OPNET_GetSaUpNum());

            // The supplier number is turned into the database id that RefreshSheet compares with
            // a.SUPLER_BUSNID_ID.
            m_nBIZNO_ID = ModETax_OpenNet.Get_Bizno_Id(ModETax_OpenNet.OPNET_GetSaUpNum());
        }

        /// <summary>
        /// Applies the user's grid style and then formats the three amount columns with the
        /// configured number of price decimals.
        /// </summary>
        private void InitSpread()
        {
            dataGrid1.SetMjStyle(m_cfgGrid, this);

            dataGrid1.SetColumnTypeNumber("sup_amt_sm", GVar.ConfigDB.OptPriceDecNum, true, false, true);
            dataGrid1.SetColumnTypeNumber("tx_sm", GVar.ConfigDB.OptPriceDecNum, true, false, true);
            dataGrid1.SetColumnTypeNumber("tot_amt", GVar.ConfigDB.OptPriceDecNum, true, false, true);
        }

        /// <summary>
        /// The order here matters. The view right is checked first, the e-invoice login second
        /// (either failure closes the window), then Refresh_BasicDate sets m_nBIZNO_ID, and only
        /// after that is the first query started.
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            if (!GVar.Auth.CheckAuth(this.GetType().Name, AuthorityType.VIEW_OR_USE))
            {
                Close();
                return;
            }

            // Without a login the ModETax_OpenNet calls used below cannot work, so the window
            // closes.
            if (!ModETax_OpenNet.OPNET_LogIn(Owner))
            {
                Close();
                return;
            }



            Refresh_BasicDate();

            dtpDate.Focus();
            // Raising the click event runs the same path as a user click, so the first query uses
            // the default date range and filters.
            btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        /// <summary>
        /// Saves the form config and the grid layout so the next open restores them.
        /// </summary>
        private void Window_Closing(object sender, DevExpress.Xpf.Docking.Base.ItemCancelEventArgs e)
        {
            m_FindSetupWindow.Close();

            ClosingCommon(m_cfgForm);
            dataGrid1.MjSaveLayout();
        }
        #endregion
        #region ▶ KEY ROUTINE
        /// <summary>
        /// Function-key shortcuts for the toolbar buttons: F4 transmission cancel, F5 query, F7
        /// grid print, F8 Excel, Esc close. Each one works only without modifier keys, and Handled
        /// stops the key from reaching the focused control.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.F4:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        btnDel.PerformClick();
                        e.Handled = true;
                    }
                    break;

                case Key.F5:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        btnQuery.PerformClick();
                        e.Handled = true;
                    }
                    break;

                case Key.F7:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        btnPrint.PerformClick();
                        e.Handled = true;
                    }
                    break;

                case Key.F8:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        btnExcel.PerformClick();
                        e.Handled = true;
                    }
                    break;
                case Key.Escape:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        btnClose.PerformClick();
                        e.Handled = true;
                    }
                    break;
            }
        }
        #endregion
        #region ▶ 출력 및 엑셀 ROUTINE
        /// <summary>
        /// Prints the grid contents in landscape, with the window title and the office name in the
        /// header.
        /// </summary>
        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            MjDataGridPrintContent content = new MjDataGridPrintContent();

            content.Header.Title = Title;
            content.Header.LeftText = GVar.LoginUser.OfficeName;
            content.IsLandscape = true;

            dataGrid1.PrintDialog(content);
        }

        /// <summary>
        /// Exports the grid as it is shown through the shared Excel helper.
        /// </summary>
        private void btnExcel_Click(object sender, RoutedEventArgs e)
        {
            GMod.ExportToExcel(dataGrid1);
        }


        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }


        #endregion
        #region ▶ 조회쿼리문
        /// <summary>
        /// Builds and runs the list query. It clears the selection, formats the date range, and
        /// collects the conditions in sWhere, each starting with " and". It then strips the first "
        /// and", adds an optional row limit, and loads the result from the e-invoice database into
        /// m_dtTable. It is called after every action that changes invoice state and on Enter in
        /// the two search boxes.
        /// </summary>
        private void RefreshSheet()
        {
            // Clears the selection so that the action handlers, which loop over SelectedItems,
            // cannot act on rows of the table that is about to be replaced.
            dataGrid1.SelectedItems.Clear();

            string sStartDate, sEndDate;
            // The range is kept as yyyyMMdd text because the write and send date columns are
            // compared as strings.
            sStartDate = Convert.ToDateTime(dtpDate.Text1.ToString()).ToString("yyyyMMdd");
            sEndDate = Convert.ToDateTime(dtpDate.Text2.ToString()).ToString("yyyyMMdd");

            string sSql;

            sSql = GetSqlSelect();

            string sWhere = string.Empty;

            // The supplier condition is always present, so sWhere is never empty below and the
            // WHERE clause always exists.
            sWhere += string.Format(" and a.SUPLER_BUSNID_ID = {0}", m_nBIZNO_ID);
            
            // An entered number overrides all the other filters. Only the supplier and number
            // conditions apply, and the date range is ignored.
            if (txtAppvNo.Text != "")
            {
                // Backslashes are doubled before EscapeSql doubles the quotes, which matches MySQL
                // string-literal escaping.
                string sAppvNo = EscapeSql(txtAppvNo.Text.Replace("\\", "\\\\"));

                // Index 0 searches the approval number column; any other index searches the
                // service management number.
                if (cmbTaxNoType.SelectedIndex == 0)
                {
                    sWhere += string.Format(" and a.etaxbil_appv_no = '{0}'", sAppvNo);
                }
                else
                {
                    sWhere += string.Format(" and a.srvc_busn_mgmt_no = '{0}'", sAppvNo);
                }
            }
            else
            {

                // Index 0 filters by write date, 1 by issue date and 2 by send date. Any other
                // index adds no date condition.
                if (cmbDate.SelectedIndex == 0)
                {
                    sWhere += string.Format(" and a.write_dt between '{0}' and '{1}'", sStartDate, sEndDate);
                }
                else if (cmbDate.SelectedIndex == 1)
                {
                    // The issue date column holds date and time as 14 digits. The range runs from
                    // 000000 on the first day to 235959 on the last, so the whole end day is
                    // included.
                    sWhere += string.Format(" and a.isu_date between '{0}' and '{1}'", sStartDate + "000000", sEndDate + "235959");
                }
                else if (cmbDate.SelectedIndex == 2)
                {
                    sWhere += string.Format(" and a.snd_dt between '{0}' and '{1}'", sStartDate, sEndDate);
                }


                // Index 0 (and any index without a case) adds no type filter. Each other case
                // narrows by class code, and some also by kind code, following the pairs written
                // in the case labels.
                switch (cmbVatType.SelectedIndex)
                {    // '0101'영수, '0102'청구, '0201'영즁영수, '0202'영세청구, '0301'무세영수, '0302'무세청구, '0401'위수탁영수, '0402'위수탁청구

                    case 1:     //과세영수
                        sWhere += " and a.etaxbil_cl_cd = '01'";
                        sWhere += " and a.etaxbil_knd_cd = '01'";
                        break;

                    case 2:     //과세청구
                        sWhere += " and a.etaxbil_cl_cd = '03'";
                        break;

                    case 3:     //영세영수
                        sWhere += " and a.etaxbil_cl_cd = '01'";
                        sWhere += " and a.etaxbil_knd_cd = '02'";
                        break;

                    case 4:     //영세청구
                        sWhere += " and a.etaxbil_cl_cd = '02'";
                        sWhere += " and a.etaxbil_knd_cd = '01'";
                        break;

                    case 5:     //무세영수
                        sWhere += " and a.etaxbil_cl_cd = '04'";
                        break;

                    case 6:     //무세청구
                        sWhere += " and a.etaxbil_cl_cd = '02'";
                        sWhere += " and a.etaxbil_knd_cd = '02'";
                        break;
                }


                // The send status codes are I (unsent), S (requested), E (handed over, with the
                // outcome in c.result_cd) and D (cancelled). Index 0 shows everything; it hides
                // cancelled rows only while chkSendCancel is checked.
                switch (cmbNts.SelectedIndex)
                {     // '0-전체', '1-미전송', '2-전송요청', '3-접수중', '4-전송성공', '5-전송실패'
                    case 0:
                        if (chkSendCancel.IsChecked == true)
                        {
                            sWhere += " and a.snd_status_cd <> 'D'";
                        }
                        break;

                    case 1:
                        sWhere += " and a.snd_status_cd = 'I'";
                        break;

                    case 2:
                        sWhere += " and a.snd_status_cd = 'S'";
                        break;

                    // "Receiving" means status E with no result row yet from the left join on
                    // tn_baab.
                    case 3:
                        sWhere += " and a.snd_status_cd = 'E'";
                        sWhere += " and c.result_cd is null";
                        break;

                    case 4:
                        sWhere += " and a.snd_status_cd = 'E'";
                        sWhere += " and c.result_cd = 'SUC001'";
                        break;

                    // SQL comparison with NULL is never true, so rows still waiting for a result
                    // are excluded here and appear only under index 3.
                    case 5:
                        sWhere += " and a.snd_status_cd = 'E'";
                        sWhere += " and c.result_cd <> 'SUC001'";
                        break;
                    case 6:
                        sWhere += " and a.snd_status_cd = 'D'";
                        break;
                }

                // Index 1 keeps invoices whose mail is unconfirmed (email_check '0'). Index 2
                // keeps every other value.
                if (cmbStatus.SelectedIndex > 0)
                {     // 일정기간 내 미수신' , '1-일정기간 내 수신' 

                    switch (cmbStatus.SelectedIndex)
                    {
                        case 1:
                            sWhere += " and a.email_check='0'";
                            break;

                        case 2:
                            sWhere += " and a.email_check<>'0'";
                            break;
                    }
                }

                // Hyphens are removed before the number is turned into the same internal id form
                // that is used for the supplier.
                if (txtCCompSn.Text != "")
                {
                    sWhere += string.Format(" and a.dmder_busnid_id = {0}", ModETax_OpenNet.Get_Bizno_Id(txtCCompSn.Text.Replace("-", "")));
                }


            }
            // The first " and" is cut off. For example, " and a.SUPLER_BUSNID_ID = 7" loses its
            // first four characters, giving " WHERE a.SUPLER_BUSNID_ID = 7".
            if (sWhere != string.Empty)
            {
                sSql = sSql + " WHERE" + sWhere.Substring(4);
            }
            
            // The row limit is added by the database helper only while the limit box is checked.
            if(searchLimitBox.IsChecked==true)
            {
               sSql = EtaxDb.MakeSqlLimit(sSql, searchLimitBox.GetIntValue());
            }

            // The previous result is disposed before a new one is loaded. The grid keeps it as
            // ItemsSource until the assignment below.
            if (m_dtTable != null) m_dtTable.Dispose();
          
            // The extra connection option enables MySQL user variables. If the open fails, the
            // method returns without loading or rebinding.
            if (EtaxDb.OpenDB(ModETax_OpenNet.EBILL_DB_HOST, ModETax_OpenNet.EBILL_DB_NAME, ModETax_OpenNet.EBILL_DB_USER, ModETax_OpenNet.EBILL_DB_PWD, ";allow user variables=true;") == false)
            {
                EtaxDb.CloseDB(true);
                return;
            }
            m_dtTable = EtaxDb.GetDataTable(sSql, false);
            dataGrid1.ItemsSource = m_dtTable;

            // An empty result only shows a floating message. The empty table stays bound, which
            // btnDupCheck_Click checks for.
            if (m_dtTable.Rows.Count == 0)
            {
                FloatMsg.Show(Properties.Resources.MSG_ROWS_ZERO, this);
            }

            // The connection is closed after every query because each handler opens its own.
            EtaxDb.CloseDB(true);
        }

        /// <summary>
        /// Runs the query with the current filter controls.
        /// </summary>
        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            RefreshSheet();
        }



        /// <summary>
        /// Returns the SELECT without WHERE, because RefreshSheet appends " WHERE" and the
        /// conditions directly. The aliases a (tn_eaaa), b (tn_eaab limited to busn_knd_cd '02'), p
        /// (first item, thng_seqno 1) and c (result rows matched by approval number and submit_id)
        /// must stay, because the filters and several handlers use them and the column names
        /// produced here.
        /// </summary>
        private string GetSqlSelect()
        {
            // Several encoded amount and name columns go through MySQL decode() with a key literal
            // and are converted to integers or text. The CASE columns build readable labels: txknd
            // from the class and kind codes joined together, the amendment reason, the mail state,
            // and nts_tx, which turns a failed result into "전송실패(code)". btnDel_Click matches
            // those nts_tx strings exactly. dupcheck starts at '0' on each query, which resets
            // earlier duplicate marks.
            string sSqlselect = " select    a.srvc_busn_mgmt_no,  " +
                                " convert(a.write_dt,date) as write_dt,  " +
                                " convert(a.isu_date,datetime) as isu_date, convert(a.snd_dt,date) as snd_dt,  " +
                                "convert(decode(a.dmder_busnid,'DECODE_KEY_PLACEHOLDER'), char(20)) as dmder_busnid,  a.dmder_sub_bd_no,  " +
                                "a.etaxbil_appv_no,  a.etaxbil_note,  " +
                                "convert(decode(a.sup_amt_sm,'DECODE_KEY_PLACEHOLDER'), SIGNED) as sup_amt_sm,  " +
                                "convert(decode(a.tx_sm,'DECODE_KEY_PLACEHOLDER'), SIGNED) as tx_sm,  " +
                                "convert(decode(a.tot_amt,'DECODE_KEY_PLACEHOLDER'), SIGNED) as tot_amt,  " +
                                "convert(decode(b.trade_nm,'DECODE_KEY_PLACEHOLDER'), char(50)) as trade_nm,  " +
                                "convert(decode(b.chief_nm,'DECODE_KEY_PLACEHOLDER'), char(50)) as chief_nm,  " +
                            		"a.snd_status_cd,  a.email_check,  " +
		                        "b.main_tx_offcr_email_addr,  c.result_cd,  " +
		                        "a.etaxbil_cl_cd,  a.etaxbil_knd_cd,  " +
		                        "a.etaxbil_rvs_cs_cd, p.thng_nm, " +
		                        "case " +
		                            "when concat(a.etaxbil_cl_cd,a.etaxbil_knd_cd) = '0101' then " +
		                                "CONVERT('일반세금계산서',CHAR(50)) " +
		                            "when concat(a.etaxbil_cl_cd,a.etaxbil_knd_cd) = '0102' then " +
		                                "CONVERT('영세율',CHAR(50)) " +
                                    "when concat(a.etaxbil_cl_cd,a.etaxbil_knd_cd) = '0103' then " +
		                                "CONVERT('위수탁',CHAR(50)) " +
		                            "when concat(a.etaxbil_cl_cd,a.etaxbil_knd_cd) = '0104' then " +
		                                "CONVERT('수입',CHAR(50)) " +
		                            "when concat(a.etaxbil_cl_cd,a.etaxbil_knd_cd) = '0105' then " +
		                                "CONVERT('영세율 위수탁',CHAR(50)) " +
		                            "when concat(a.etaxbil_cl_cd,a.etaxbil_knd_cd) = '0201' then " +
		                                "CONVERT('수정 세금계산서',CHAR(50)) " +
		                            "when concat(a.etaxbil_cl_cd,a.etaxbil_knd_cd) = '0202' then " +
		                                "CONVERT('수정 영세율',CHAR(50)) " +
		                            "when concat(a.etaxbil_cl_cd,a.etaxbil_knd_cd) = '0203' then " +
		                                "CONVERT('수정 위수탁',CHAR(50)) " +
		                            "when concat(a.etaxbil_cl_cd,a.etaxbil_knd_cd) = '0204' then " +
		                                "CONVERT('수정 수입',CHAR(50)) " +
		                            "when concat(a.etaxbil_cl_cd,a.etaxbil_knd_cd) = '0205' then " +
		                                "CONVERT('수정 영세율 위수탁',CHAR(50)) " +
		                            "when concat(a.etaxbil_cl_cd,a.etaxbil_knd_cd) = '0301' then " +
		                                "CONVERT('면세',CHAR(50)) " +
		                            "when concat(a.etaxbil_cl_cd,a.etaxbil_knd_cd) = '0303' then " +
		                                "CONVERT('위수탁(면세)',CHAR(50)) " +
		                            "when concat(a.etaxbil_cl_cd,a.etaxbil_knd_cd) = '0304' then " +
		                                "CONVERT('수입(면세)',CHAR(50)) " +
		                            "when concat(a.etaxbil_cl_cd,a.etaxbil_knd_cd) = '0401' then " +
		                                "CONVERT('수정 면세' ,CHAR(50)) " +
		                            "when concat(a.etaxbil_cl_cd,a.etaxbil_knd_cd) = '0403' then " +
		                                "CONVERT('수정 위수탁 면세',CHAR(50)) " +
		                            "when concat(a.etaxbil_cl_cd,a.etaxbil_knd_cd) = '0404' then " +
		                                "CONVERT('수정 수입 면세',CHAR(50)) " +
		                            "else " +
		                                "CONVERT('',CHAR(50)) " +
		                        "end as txknd,  " +
		                        "case " +
		                        	"when a.etaxbil_rvs_cs_cd = '01' then " +
		                        	    "CONVERT('기재사항 착오',CHAR(20)) " +
		                        	"when a.etaxbil_rvs_cs_cd = '02' then " +
		                        	    "CONVERT('공급가액 변동',CHAR(20)) " +
		                        	"when a.etaxbil_rvs_cs_cd = '03' then " +
		                        	    "CONVERT('재화환입',CHAR(20)) " +
		                        	"when a.etaxbil_rvs_cs_cd = '04' then " +
		                        	    "CONVERT('계약의 해제',CHAR(20)) " +
		                        	"when a.etaxbil_rvs_cs_cd = '05' then " +
		                        	    "CONVERT('내국신용장 개설',CHAR(20)) " +
		                        	"when a.etaxbil_rvs_cs_cd = '06' then " +
		                        	    "CONVERT('이중발행 정정',CHAR(20)) " +
		                        	"else " +
		                        	    "CONVERT('',CHAR(20)) " +
		                        "end as etaxbil_rvs_cs_nm,  " +
		                        "case " +
		                        	"when a.email_check = '0' then " +
		                        	    "CONVERT('미확인',CHAR(20)) " +
		                        	"else " +
		                        	    "CONVERT('수신확인',CHAR(20)) " +
		                        "end as email_stat,  " +
		                        "case " +
			                        "when a.snd_status_cd = 'E' then " +
				                        "case " +
					                        "when c.result_cd is null or c.result_cd = '' then " +
					                            "CONVERT('접수중',CHAR(20)) " +
					                        "when c.result_cd = 'SUC001' then " +
					                            "CONVERT('전송성공',CHAR(20)) " +
					                        "else " +
					                            "CONVERT(concat('전송실패(',c.result_cd,')') ,CHAR(20)) " +
					                    "end " +
			                        "when  a.snd_status_cd = 'S' then " +
				                        "CONVERT('전송요청',CHAR(20)) " +
				                    "when  a.snd_status_cd = 'I' then " +
				                        "CONVERT('미전송',CHAR(20)) " +
				                    "when  a.snd_status_cd = 'D' then " +
			                        	"case " +
					                        "when c.result_cd is null or c.result_cd = '' then " +
					                            "CONVERT('전송취소',CHAR(20)) " +
					                        "else " +
					                            "CONVERT(concat('전송취소(',c.result_cd,')') ,CHAR(20)) " +
					                    "end " +
		                        	"else " +
		                        	    "''" +
		                        "end as nts_tx, " +
                                "'0' as dupcheck " +
                        " from tn_eaaa as a " +
                        "inner join tn_eaab as b on a.etaxbil_appv_no = b.etaxbil_appv_no and b.busn_knd_cd = '02' " +
                        "left join tn_eaac as p on a.etaxbil_appv_no = p.etaxbil_appv_no and p.thng_seqno = 1 " +
                        "left join tn_baab as c on a.etaxbil_appv_no = c.etaxbil_appv_no and a.submit_id = c.submit_id ";

            return sSqlselect;
        }
        # endregion ▶ 조회쿼리문



        /// <summary>
        /// Transmission cancel. After the delete right, current-DB and login checks, it collects
        /// the selected rows that are unsent or show one of the listed failure codes. It sends them
        /// to the e-invoice service with command "04" and then updates the program database for
        /// each cancelled number, either directly on success or by reading back which numbers
        /// reached status D.
        /// </summary>
        private void btnDel_Click(object sender, RoutedEventArgs e)
        {
            if (!GVar.Auth.CheckAuth(this.GetType().Name, AuthorityType.DEL))      //삭제 권한 체크        
                return;

            // Index 1 of cmbDBtype means the past database, which this action does not support.
            if (cmbDBtype.SelectedIndex == 1)
            {
                MessageBox.Show("과거DB는 지원하지 않는 기능입니다.");
                return;
            }

            // The login is renewed before sending, because the command runs under the e-invoice
            // session.
            if (ModETax_OpenNet.OPNET_LogIn(Owner) == false) return;


            string sPnum = string.Empty;
            string sSrvcList = string.Empty;
            int iSelCount = 0;
            bool bChk = false;
            int iRow;
            DataRow rowV;

            // Rows that match neither the unsent status nor a listed failure text are skipped
            // without a message. Only when none qualify does the message below appear.
            foreach (DataRowView row in dataGrid1.SelectedItems)
            {
                if (row.Row["snd_status_cd"].ToString() == "I" ||
                    row.Row["nts_tx"].ToString() == "전송실패(SYN002)" ||
                    row.Row["nts_tx"].ToString() == "전송실패(SYN004)" ||
                    row.Row["nts_tx"].ToString() == "전송실패(ERR002)" ||
                    row.Row["nts_tx"].ToString() == "전송실패(ERR005)" ||
                    row.Row["nts_tx"].ToString() == "전송실패(ERR006)" ||
                    row.Row["nts_tx"].ToString() == "전송실패(ERR007)" ||
                    row.Row["nts_tx"].ToString() == "전송실패(ERR009)" ||
                    row.Row["nts_tx"].ToString() == "전송실패(SYN002)")
                {
                    // An unsent entry-error amendment (reason '01') belongs to a pair issued
                    // together. If its partner row is in the table but not selected, the whole
                    // action stops and names the partner's 1-based position in m_dtTable.
                    if (row.Row["snd_status_cd"].ToString() == "I" && row.Row["etaxbil_rvs_cs_cd"].ToString() == "01")
                    {
                        bChk = false;
                        // GetPairRow returns -1 when no partner is loaded; in that case the row is
                        // accepted alone.
                        iRow = GetPairRow(row);
                        if (iRow != -1)
                        {
                            rowV = m_dtTable.Rows[iRow];
                            // The partner counts as selected when any selected row has the same
                            // service management number.
                            foreach (DataRowView rowV2 in dataGrid1.SelectedItems)
                            {
                                if (rowV["srvc_busn_mgmt_no"].ToString() == rowV2.Row["srvc_busn_mgmt_no"].ToString())
                                {
                                    bChk = true;
                                    break;
                                }
                            }

                            if (bChk == false)
                            {
                                MessageBox.Show("수정계산서 [기재사항 착오 정정]은 2장 모두 한번에 전송취소를 해야 합니다.\n\n1장만 전송취소는 불가합니다.\n\n줄번호:" + Convert.ToString(iRow + 1), "확인");
                                return;
                            }
                        }

                    }
                    // sPnum collects the numbers as "no1|no2|" for the command, and sSrvcList
                    // collects ", 'no1', 'no2'" for the SQL IN list. Both are trimmed after the
                    // loop.
                    sPnum = sPnum + row.Row["srvc_busn_mgmt_no"].ToString() + "|";
                    // The number is escaped like the search text in RefreshSheet because it goes
                    // into a MySQL literal.
                    sSrvcList = sSrvcList + ", '" + EscapeSql(row.Row["srvc_busn_mgmt_no"].ToString().Replace("\\", "\\\\")) + "'";
                    iSelCount++;
                }
            }

            // Nothing qualified, so the method stops before asking for confirmation.
            if (iSelCount == 0)
            {
                MessageBox.Show("국세청 전송상태가 [미전송] 또는 [전송실패(SYN002,SYN004,ERR002, ERR005, ERR006, ERR007, ERR009, ERR999)]인 자료만 [전송취소]가 가능합니다.");
                return;
            }

            // A No answer returns before anything is sent.
            if (MessageBox.Show("[전송취소]는 국세청 전송을 취소하는 기능입니다.(이미 전송된 자료는 취소가 불가능합니다.)\n\n" +
                               "※ [전송취소]시 계산서 자료를 수정 후 재발행이 가능합니다.\n\n정말 처리하시겠습니까?", "확인", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No) return;


            // The trailing '|' is removed: "no1|no2|" becomes "no1|no2".
            sPnum = sPnum.Substring(0, sPnum.Length - 1);
            // The leading comma is removed: ", 'no1', 'no2'" becomes " 'no1', 'no2'", which is
            // valid inside IN ( ).
            sSrvcList = sSrvcList.Substring(1, sSrvcList.Length - 1);

            string[] sList = sPnum.Split('|');
            // The de-duplicated numbers drive only the per-number update loop. The command itself
            // receives the whole sPnum text.
            string[] uniqueNames = sList.Distinct().ToArray();   //▶▶▶▶▶ ★중복제거

            string sRst;
            // Command code "04" asks the service to cancel the listed numbers. Success is
            // recognised only by the exact reply text "정상처리".
            sRst = ModETax_OpenNet.OPNET_Command(sPnum, "04");

            // On success every number is handled; otherwise only the numbers that the e-invoice
            // database already shows as cancelled (D) are handled.
            if (sRst == "정상처리")
            {


                //개별로 오픈넷에 있는지 확인해야 하므로 우선 sSrvNO기준으로 모두삭제시.
                for (int iloop = 0; iloop < uniqueNames.Length; iloop++)
                {
                    // Each call may ask the user a question, so cancelling several invoices asks
                    // once per number.
                    EtaxRemoveDBUpdate(uniqueNames[iloop]);
                }
            }
            else
            {
                // Reads back which of the selected numbers now have status D, so a partly
                // successful cancel still updates the program database for those.
                string sSql = "";
                sSql += "select srvc_busn_mgmt_no";
                sSql += " from tn_eaaa as a";
                sSql += " where snd_status_cd = 'D'";
                sSql = sSql + " and srvc_busn_mgmt_no in (" + sSrvcList + ")";


                if (EtaxDb.OpenDB(ModETax_OpenNet.EBILL_DB_HOST, ModETax_OpenNet.EBILL_DB_NAME, ModETax_OpenNet.EBILL_DB_USER, ModETax_OpenNet.EBILL_DB_PWD, ";allow user variables=true;") == false)
                {
                    EtaxDb.CloseDB(true);
                    return;
                }
                // The connection is closed right after this read. EtaxRemoveDBUpdate works only on
                // the program database.
                DataTable D_tTable = EtaxDb.GetDataTable(sSql, true);
                EtaxDb.CloseDB(true);


                // No row in D means nothing was cancelled, so an error is shown and the list is
                // not refreshed.
                if (D_tTable.Rows.Count == 0)
                {
                    MessageBox.Show("[전송취소]처리도중 오류가 발생하였습니다. 다시 시도바랍니다.");
                    return;
                }

                for (int iloop = 0; iloop < D_tTable.Rows.Count; iloop++)
                {
                    DataRow rowO = D_tTable.Rows[iloop];

                    EtaxRemoveDBUpdate(rowO["srvc_busn_mgmt_no"].ToString());
                }
            }

            // Query again so the new statuses appear.
            RefreshSheet();
        }

        /// <summary>
        /// Brings the program database in line with a cancelled e-invoice whose number is stored in
        /// sale_tax_m.etax_appv_no. If the user agrees, the invoice master is deleted, the sale or
        /// receipt rows pointing to it are unlinked, and its account-book entry is deleted. If the
        /// user declines, only the e-invoice numbers and reason are blanked, so the program invoice
        /// stays but is no longer linked.
        /// </summary>
        private void EtaxRemoveDBUpdate(string _sSrvcNo)
        {
            bool bChk = false;

            string sSql;

            // An empty number would match every unlinked invoice, so it is refused before any SQL
            // runs.
            if (_sSrvcNo == "")
            {
                MessageBox.Show("전자계산서 관리번호가 공란입니다.");
                return;
            }

            // The answer decides between deleting the program invoice and only unlinking it.
            if (MessageBox.Show("프로그램DB에서 전송취소건에 해당하는 세금계산서를 삭제하시겠습니까?", "확인",
               MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                bChk = true;
            }
            else
            {
                bChk = false;
            }


            if (bChk)
            {

                // Only the first row found is handled, even if several masters carry the same
                // number.
                sSql = " select midx, accountbook_code from sale_tax_m where etax_appv_no = '" + EscapeSql(_sSrvcNo) + "'";
                DataTable dtTmpTable = GVar.Db.GetDataTable(sSql, true);

                // When no master carries the number, a message names it and nothing changes.
                if (dtTmpTable.Rows.Count > 0)
                {
                    bool isIMMD = false;
                    DataRow rowT = dtTmpTable.Rows[0];

                    // midx must be an integer; it is parsed and placed directly into the later
                    // statements.
                    int iMidx = int.Parse(rowT["midx"].ToString());
                    sSql = "select immd_yn from sale_tax_m where midx = " + iMidx;

                    // immd_yn "2" marks an invoice linked to receipts instead of sales lines; that
                    // decides which table's taxno is cleared below.
                    if (GVar.Db.ExecuteScalar(sSql) == "2")
                    {
                        isIMMD = true;
                    }

                    string _AccountbookCode = rowT["accountbook_code"].ToString();

                    sSql = string.Empty;
                    // The master is deleted first. A negative return from ExecuteNonQuery is the
                    // only case treated as failure, so a delete that removes zero rows continues.
                    sSql = " delete from sale_tax_m ";
                    sSql = sSql + " where midx = " + iMidx;

                    if (GVar.Db.ExecuteNonQuery(sSql) < 0)
                    {
                        MessageBox.Show("프로그램DB의 세금계산서 삭제중 오류가 발생했습니다.");
                        return;
                    }

                    // Receipts or sales lines that pointed at the deleted master through taxno are
                    // set back to null, so they can be invoiced again.
                    if (isIMMD)
                    {
                        sSql = string.Empty;
                        sSql = " update receive set taxno = null ";
                        sSql = sSql + " where taxno = " + iMidx;
                    }
                    else
                    {
                        sSql = string.Empty;
                        sSql = " update sale_d set taxno = null ";
                        sSql = sSql + " where taxno = " + iMidx;
                    }

                    // A negative return stops the method before the account-book deletion. The
                    // message says which table was being updated.
                    if (GVar.Db.ExecuteNonQuery(sSql) < 0)
                    {
                        if (isIMMD)
                        {
                            MessageBox.Show("입금데이터 업데이트중 오류가 발생했습니다.");
                        }
                        else
                        {
                            MessageBox.Show("매출데이터 업데이트중 오류가 발생했습니다.");
                        }

                        return;
                    }

                    // The account-book code is int.Parse'd only when it is not empty.
                    // DeleteAccountbook's result is not checked.
                    if (_AccountbookCode != string.Empty)
                        DeleteAccountbook(int.Parse(_AccountbookCode));
                }
                else
                {
                    // The numbers come from the e-invoice service, so a missing program record is
                    // reported but does not stop the other numbers.
                    MessageBox.Show("프로그램DB에서 전자계산서 관리번호에 해당하는 자료를 찾을 수 없습니다.관리번호:" + _sSrvcNo, "확인");
                }



            }
            else
            {
                // Blanking the approval number, service number and reason detaches the program
                // invoice from the cancelled e-invoice while keeping its data.
                sSql = string.Empty;
                sSql = " update sale_tax_m set";
                sSql += " etax_appv_no = '',";
                sSql += " etax_srvc_no = '',";
                sSql += " cng_reason =''";
                sSql += " where ";
                sSql = sSql + " etax_appv_no = '" + EscapeSql(_sSrvcNo) + "'";

                if (GVar.Db.ExecuteNonQuery(sSql) < 0)
                {
                    MessageBox.Show("예기치않은 오류가 발생하였습니다!", "확인");
                }
            }
        }

        #region ▶ KEY SEARCH

        /// <summary>
        /// Enter in the number box runs the query; that number then overrides the other filters.
        /// </summary>
        private void txtAppvNo_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                RefreshSheet();
            }
        }

        private void txtCCompSn_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                RefreshSheet();
            }
        }
        #endregion
        #region ▶ 그리드관련

        //v3
        #region 수정계산서 
        private int GetPairRow(DataRowView _rowv)
        {
            // Finds the partner of an entry-error amendment: another row in m_dtTable with a
            // different service number, the same note, status I, reason '01' and the same issue
            // date-time. It returns that row's index in m_dtTable, or -1 if there is none.
            int iRst = -1;
            string sRemark = string.Empty;
            string sSrvcNo = string.Empty;
            string szstatus = string.Empty;
            string srvevctype = string.Empty;

            sSrvcNo = _rowv.Row["srvc_busn_mgmt_no"].ToString();
            sRemark = _rowv.Row["etaxbil_note"].ToString();
            // Issue date-times are compared as DateTime values; both sides are parsed from their
            // text with Convert.ToDateTime.
            DateTime _tmpR = Convert.ToDateTime(_rowv.Row["isu_date"].ToString());
            for (int iloop = 0; iloop < m_dtTable.Rows.Count; iloop++)
            {
                DataRow rowO = m_dtTable.Rows[iloop];

                // Skipping the same service number keeps the row from matching itself.
                if (sSrvcNo != rowO["srvc_busn_mgmt_no"].ToString())
                {
                    szstatus = rowO["snd_status_cd"].ToString();
                    srvevctype = rowO["etaxbil_rvs_cs_cd"].ToString();
                    if (sRemark == rowO["etaxbil_note"].ToString() &&
                        szstatus == "I" && srvevctype == "01" && _tmpR == Convert.ToDateTime(rowO["isu_date"].ToString()))
                    {
                        // The loop does not stop at a match, so with several candidates the last
                        // one in the table wins.
                        iRst = iloop;
                    }
                }
            }

            return iRst;
        }
        #endregion


        private void btnSendErrHelp_Click(object sender, RoutedEventArgs e)
        {
            // Static help text listing frequent transmission failure codes; nothing here affects
            // state.
            MjLib.MsgBox.ShowInformation("※ 자주 발생하는 전송실패 사유 안내" +
                "\n\nSYN002: 전자서명 오류이며, 주로 공인인증서 갱신후 전송시 발생" +
                "\n\nSYN004: 전자계산서 스키마(형식)오류" +
                "\n\nERR002: 공급받는자 사업자번호가 국세청 미등록 번호인 경우 발생" +
                "\n\nERR005: 발행일자 오류이며, 주로 미래일자로 발행된 경우 발생합니다." +
                "\n\nERR006: 작성일자 오류이며, 주로 과세이 지난 경우 발생(년도 확인요망)" +
                "\n\nERR007: 공급가,세액 오류이며, 부호가 서로 다르거나 영세율에 부가세가 0이 아닌 경우 발생" +
                "\n\nERR009: 폐업자 발급오류(공급자 폐업 후 발급)" +
                "\n\nERR011: 당초승인번호 오류이며, 과세(영세)<->면세간 수정계산서 발급시 주로 발생" +
                "\n\nERR011: 면세를 전송한 경우 발생", "전송실패사유");
        }


        /// <summary>
        /// Flags possible duplicates among the loaded rows by setting dupcheck to 1 on both rows of
        /// each match. Only rows with a positive supply amount and a class other than 02 take part.
        /// A row already flagged is not used as a partner again. All six listed columns must be
        /// equal as text. Flags stay until the next query resets them to
        /// '0'. The pairwise scan grows with the square of the row count.
        /// </summary>
        private void btnDupCheck_Click(object sender, RoutedEventArgs e)
        {
            // A query that returned no rows leaves an empty table, and the user is told to query
            // first.
            if (m_dtTable.Rows.Count == 0)
            {
                MessageBox.Show("자료 조회후 [중복검사]를 하셔야 합니다.");
                return;
            }

            if (MessageBox.Show("화면내의 조회결과를 대상으로 중복자료를 검색하는 기능입니다." +
                                "\n\n단순히 작성일자, 거래처, 공급가액, 부가세가 동일한 건을 찾아주기 때문에" +
                                "\n\n실제 중복여부는 직접판단하셔야 합니다." +
                                "\n\n정말, 중복검사를 하시겠습니까?", "확인", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                return;

            // The values compared, as text: customer number, write date, invoice kind label,
            // supply sum, tax sum and first item name.
            string[] dColumns = new string[] { "dmder_busnid", "write_dt", "txknd", "sup_amt_sm", "tx_sm", "thng_nm" };
            bool bChk;

            // Example: rows 0, 1 and 2 are identical and qualify. While row 0 is the outer row,
            // the inner loop flags it with row 1 and then also with row 2, because the inner loop
            // does not stop after a match. All three end up marked.
            for (int iloop = 0; iloop < m_dtTable.Rows.Count; iloop++)
            {
                DataRow rowO = m_dtTable.Rows[iloop];

                // sup_amt_sm is read as text and parsed as a double, so negative or zero amounts
                // (for example minus amendments) never take part.
                if ((double.Parse(rowO["sup_amt_sm"].ToString()) > 0) && (rowO["etaxbil_cl_cd"].ToString() != "02") && (rowO["dupcheck"].ToString() != "1"))
                {
                    for (int irowloop = 0; irowloop < m_dtTable.Rows.Count; irowloop++)
                    {
                        DataRow roww = m_dtTable.Rows[irowloop];
                        // The same filters apply to the partner, and iloop != irowloop keeps a row
                        // from matching itself.
                        if ((double.Parse(roww["sup_amt_sm"].ToString()) > 0) && (roww["etaxbil_cl_cd"].ToString() != "02") && (iloop != irowloop) && (roww["dupcheck"].ToString() != "1"))
                        {
                            bChk = true;

                            // The first differing column ends the comparison for this pair.
                            for (int icol = 0; icol < dColumns.Length; icol++)
                            {
                                if (rowO[dColumns[icol]].ToString() != roww[dColumns[icol]].ToString())
                                {
                                    bChk = false;
                                    break;
                                }
                            }

                            if (bChk)
                            {

                                // AcceptChanges right after the edit keeps the flagged rows in the
                                // Unchanged state, so the mark is only for display.
                                rowO["dupcheck"] = "1";
                                rowO.AcceptChanges();

                                roww["dupcheck"] = "1";
                                roww.AcceptChanges();
                            }
                        }
                    }
                }
            }
        }
        #endregion


        /// <summary>
        /// Builds the table that is sent to the e-invoice service for an amended bill from a
        /// display-form table. It uses the column set returned by ModETax_OpenNet.Get_EtaxSql on
        /// the program database. Dates go back to yyyyMMdd text and amounts to text, and every row
        /// gets m_midx_change and the m_sTaxCng* amendment fields.
        /// </summary>
        private DataTable GetEtaxChangeSendTable(DataTable _mDtTable)
        {
            DataTable _dTable = null;
            string sSql = string.Empty;

            // The SQL only supplies the schema; its rows are not used.
            sSql = ModETax_OpenNet.Get_EtaxSql();

            _dTable = GVar.Db.GetDataTable(sSql, true);
            // The query is expected to return at least one row, and the first is removed so the
            // table starts empty. An empty result would make RemoveAt throw.
            _dTable.Rows.RemoveAt(0);


            // One output row per input row, in the same order, so item sequence and totals carry
            // over.
            for (int iLoopCount = 0; iLoopCount < _mDtTable.Rows.Count; iLoopCount++)
            {
                DataRow rowO = _mDtTable.Rows[iLoopCount];


                DataRow rowT = _dTable.NewRow();

                // midx is replaced with the original master index, not taken from the input, so
                // SaveAutoNewTax later copies header fields from the original invoice.
                rowT["midx"] = m_midx_change;
                rowT["pubcode"] = rowO["pubcode"].ToString();
                // The display table holds a DateTime here; ToString followed by Convert.ToDateTime
                // returns it to yyyyMMdd text.
                rowT["writedate"] = Convert.ToDateTime(rowO["writedate"].ToString()).ToString("yyyyMMdd");
                rowT["changereason"] = m_sTaxCngReason;                  //수정사유 (수정세금계산서)
                rowT["changebillappv"] = m_sTaxCngAPPV;                  //수정당초승인번호
                rowT["changebilldate"] = m_sTaxCngDate;                  //수정당초승인일자

                rowT["tax_type"] = rowO["tax_type"].ToString();
                rowT["tax_type_real"] = rowO["tax_type_real"].ToString();
                rowT["recved_yn"] = rowO["recved_yn"].ToString();
                rowT["remarks_m"] = rowO["remarks_m"].ToString();
                rowT["sup_amt_sum"] = rowO["sup_amt_sum"].ToString();
                rowT["vat_sum"] = rowO["vat_sum"].ToString();

                // apptaxcode is copied as an object, not converted to text like the other columns.
                rowT["apptaxcode"] = rowO["apptaxcode"];
                // This second assignment takes changereason from the input row, so it replaces the
                // m_sTaxCngReason value written above.
                rowT["changereason"] = rowO["changereason"].ToString();
                rowT["o_comp_sn"] = rowO["o_comp_sn"].ToString();
                rowT["o_sub_comp_sn"] = rowO["o_sub_comp_sn"].ToString();
                rowT["o_ceo_name"] = rowO["o_ceo_name"].ToString();
                rowT["o_comp_name"] = rowO["o_comp_name"].ToString();
                rowT["o_biz_status"] = rowO["o_biz_status"].ToString();
                rowT["o_biz_item"] = rowO["o_biz_item"].ToString();
                rowT["o_addr"] = rowO["o_addr"].ToString();
                rowT["o_tax_charge_name"] = rowO["o_tax_charge_name"].ToString();
                rowT["o_tax_charge_hpno"] = rowO["o_tax_charge_hpno"].ToString();
                rowT["o_tax_charge_email"] = rowO["o_tax_charge_email"].ToString();

                rowT["c_comp_sn"] = rowO["c_comp_sn"].ToString();
                rowT["c_sub_comp"] = rowO["c_sub_comp"].ToString();
                rowT["c_ceo_name"] = rowO["c_ceo_name"].ToString();
                rowT["c_comp_name"] = rowO["c_comp_name"].ToString();
                rowT["c_biz_status"] = rowO["c_biz_status"].ToString();
                rowT["c_biz_item"] = rowO["c_biz_item"].ToString();
                rowT["c_addr"] = rowO["c_addr"].ToString();
                rowT["c_tax_charge_name"] = rowO["c_tax_charge_name"].ToString();
                rowT["c_tax_charge_hpno"] = rowO["c_tax_charge_hpno"].ToString();
                rowT["c_tax_charge_email"] = rowO["c_tax_charge_email"].ToString();
                rowT["c_tax_charge_name2"] = rowO["c_tax_charge_name2"].ToString();
                rowT["c_tax_charge_hpno2"] = rowO["c_tax_charge_hpno2"].ToString();
                rowT["c_tax_charge_email2"] = rowO["c_tax_charge_email2"].ToString();

                rowT["seq"] = rowO["seq"].ToString();
                rowT["dealdate"] = Convert.ToDateTime(rowO["dealdate"].ToString()).ToString("yyyyMMdd");
                rowT["pname"] = rowO["pname"].ToString();
                rowT["pnorm"] = rowO["pnorm"].ToString();
                rowT["unit"] = rowO["unit"].ToString();
                rowT["qty"] = rowO["qty"].ToString();
                rowT["price"] = rowO["price"].ToString();

                rowT["sup_amt"] = rowO["sup_amt"].ToString();
                rowT["vat"] = rowO["vat"].ToString();
                rowT["remarks_d"] = rowO["remarks_d"].ToString();

                _dTable.Rows.Add(rowT);
            }

            return _dTable;
        }

        /// <summary>
        /// Builds the display table used by the preview and edit dialogs and by printing, with the
        /// column set from Get_EtaxDisPlaySql. The input must carry dates as exact yyyyMMdd text,
        /// because they become DateTime values here, and amounts and quantities are parsed into
        /// doubles. The amendment columns come from the m_sTaxCng* fields, so callers set those
        /// first.
        /// </summary>
        private DataTable GetEtaxChangeDisPlayTable(DataTable _mDtTable)
        {
            DataTable _dTable = null;
            string sSql = string.Empty;

            // As in GetEtaxChangeSendTable, the query supplies only the column layout.
            sSql = ModETax_OpenNet.Get_EtaxDisPlaySql();

            _dTable = GVar.Db.GetDataTable(sSql, true);
            // The first row is dropped, so the query must return at least one row.
            _dTable.Rows.RemoveAt(0);


            for (int iLoopCount = 0; iLoopCount < _mDtTable.Rows.Count; iLoopCount++)
            {
                DataRow rowO = _mDtTable.Rows[iLoopCount];


                DataRow rowT = _dTable.NewRow();

                // Unlike the send table, midx keeps the input row's own value.
                rowT["midx"] = rowO["midx"].ToString();
                rowT["pubcode"] = rowO["pubcode"].ToString();
                // ParseExact with the invariant culture accepts only eight digits such as
                // yyyyMMdd, so input in another format throws here.
                rowT["writedate"] = System.DateTime.ParseExact(rowO["writedate"].ToString(), "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture);
                rowT["changereason"] = m_sTaxCngReason;                  //수정사유 (수정세금계산서)
                rowT["changebillappv"] = m_sTaxCngAPPV;                  //수정당초승인번호
                rowT["changebilldate"] = m_sTaxCngDate;                  //수정당초승인일자

                rowT["tax_type"] = rowO["tax_type"].ToString();
                rowT["tax_type_real"] = rowO["tax_type_real"].ToString();
                rowT["recved_yn"] = rowO["recved_yn"].ToString();
                rowT["remarks_m"] = rowO["remarks_m"].ToString();
                // The sums are parsed from text with the current culture into doubles, so the
                // dialogs and print code get numbers.
                rowT["sup_amt_sum"] = double.Parse(rowO["sup_amt_sum"].ToString());
                rowT["vat_sum"] = double.Parse(rowO["vat_sum"].ToString());

                rowT["apptaxcode"] = rowO["apptaxcode"];
                rowT["o_comp_sn"] = rowO["o_comp_sn"].ToString();
                rowT["o_sub_comp_sn"] = rowO["o_sub_comp_sn"].ToString();
                rowT["o_ceo_name"] = rowO["o_ceo_name"].ToString();
                rowT["o_comp_name"] = rowO["o_comp_name"].ToString();
                rowT["o_biz_status"] = rowO["o_biz_status"].ToString();
                rowT["o_biz_item"] = rowO["o_biz_item"].ToString();
                rowT["o_addr"] = rowO["o_addr"].ToString();
                rowT["o_tax_charge_name"] = rowO["o_tax_charge_name"].ToString();
                rowT["o_tax_charge_hpno"] = rowO["o_tax_charge_hpno"].ToString();
                rowT["o_tax_charge_email"] = rowO["o_tax_charge_email"].ToString();

                rowT["c_comp_sn"] = rowO["c_comp_sn"].ToString();
                rowT["c_sub_comp"] = rowO["c_sub_comp"].ToString();
                rowT["c_ceo_name"] = rowO["c_ceo_name"].ToString();
                rowT["c_comp_name"] = rowO["c_comp_name"].ToString();
                rowT["c_biz_status"] = rowO["c_biz_status"].ToString();
                rowT["c_biz_item"] = rowO["c_biz_item"].ToString();
                rowT["c_addr"] = rowO["c_addr"].ToString();
                rowT["c_tax_charge_name"] = rowO["c_tax_charge_name"].ToString();
                rowT["c_tax_charge_hpno"] = rowO["c_tax_charge_hpno"].ToString();
                rowT["c_tax_charge_email"] = rowO["c_tax_charge_email"].ToString();
                rowT["c_tax_charge_name2"] = rowO["c_tax_charge_name2"].ToString();
                rowT["c_tax_charge_hpno2"] = rowO["c_tax_charge_hpno2"].ToString();
                rowT["c_tax_charge_email2"] = rowO["c_tax_charge_email2"].ToString();

                rowT["seq"] = rowO["seq"].ToString();
                // Deal dates follow the same exact yyyyMMdd rule as the write date.
                rowT["dealdate"] = System.DateTime.ParseExact(rowO["dealdate"].ToString(), "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture);
                rowT["pname"] = rowO["pname"].ToString();
                rowT["pnorm"] = rowO["pnorm"].ToString();
                rowT["unit"] = rowO["unit"].ToString();
                // Quantity, price, supply and tax per item are parsed to doubles as well; a blank
                // value would throw.
                rowT["qty"] = double.Parse(rowO["qty"].ToString());
                rowT["price"] = double.Parse(rowO["price"].ToString());

                rowT["sup_amt"] = double.Parse(rowO["sup_amt"].ToString());
                rowT["vat"] = double.Parse(rowO["vat"].ToString());
                rowT["remarks_d"] = rowO["remarks_d"].ToString();

                _dTable.Rows.Add(rowT);
            }

            return _dTable;
        }


        #region ▶ 계산서 AutoSave Routine
        /// <summary>
        /// Saves an internal copy of an issued amended bill. It inserts one sale_tax_m row that
        /// takes ocode, ccode and card_yn from the original master (row 0's midx, set to
        /// m_midx_change by the send-table builder) and the other fields from the table. It then
        /// inserts one sale_tax_d row per table row under the new master id and creates its
        /// account-book entry. Returns false when an insert affects no rows.
        /// </summary>
        private bool SaveAutoNewTax(DataTable _dTable)
        {
            // All master-level values come from the first row only.
            DataRow rowm = _dTable.Rows[0];
            string sSql = string.Empty;
            string _midx = rowm["midx"].ToString();
            string _pubcode = rowm["pubcode"].ToString();
            string _sappvno = rowm["sappvno"].ToString();
            string _reason = rowm["changereason"].ToString();

            // Must run before the SQL is built, because it sets m_sTaxSn, m_sBookNo and m_sIsueNo
            // for the year and office of the original invoice.
            GetETaxStartSerial(_midx);


            //계산서 마스터
            DataRow rowt = _dTable.Rows[0];
            // INSERT ... SELECT against the original master copies its office, customer and card
            // flag without reading them into code first.
            sSql = " INSERT INTO sale_tax_m ( ";
            sSql += " ocode, taxsn, bookno1, bookno2, immd_yn, tax_type, ccode, writedate,";
            sSql += " issue_dttime, blank, remarks, recved_yn, card_yn, etax_appv_no, etax_srvc_no, cng_reason,";
            sSql += " data_created, data_creator, data_updater)";

            // Serial, book and issue numbers are int.Parse'd from the fields set by
            // GetETaxStartSerial.
            sSql += " SELECT a.ocode ";
            sSql += " , " + int.Parse(m_sTaxSn);
            sSql += " , " + int.Parse(m_sBookNo);
            sSql += " , " + int.Parse(m_sIsueNo);
            // immd_yn is fixed at 1 for these internal copies.
            sSql += " , 1 ";
            // tax_type takes the local type (00 tax-exempt, 01 taxable, 02 zero-rated) that the
            // edit window leaves in tax_type_real; tax_type holds the service's kind code.
            sSql += ", " + int.Parse(rowt["tax_type_real"].ToString());
            sSql += ", a.ccode";
            // The yyyyMMdd write date becomes yyyy-MM-dd text for the date column.
            sSql += ", " + "'" + DateTime.ParseExact(rowt["writedate"].ToString(), "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture).ToString("yyyy-MM-dd") + "'";
            sSql += ", NOW()";
            // The blank count column is stored as 0.
            sSql += ", " + 0;
            sSql += ", " + "'" + EscapeSql(rowt["remarks_m"].ToString()) + "'";
            sSql += ", " + int.Parse(rowt["recved_yn"].ToString());
            sSql += ", a.card_yn ";
            // pubcode is stored in etax_appv_no. CheckAutoMinusTax and EtaxRemoveDBUpdate later
            // find invoices by that column.
            sSql += ", " + "'" + EscapeSql(_pubcode) + "'";
            // sappvno goes into etax_srvc_no and the amendment reason into cng_reason.
            sSql += ", " + "'" + EscapeSql(_sappvno) + "'";
            sSql += ", " + "'" + EscapeSql(_reason) + "'";
            sSql += ", NOW()";
            // The logged-in user code is written as both creator and updater.
            sSql += ", " + GVar.LoginUser.UserCode;
            sSql += ", " + GVar.LoginUser.UserCode;

            // If no master has this midx, the SELECT yields no row, nothing is inserted and the
            // method returns false.
            sSql += " from sale_tax_m as a where a.midx = " + _midx;

            if (GVar.Db.ExecuteNonQuery(sSql) <= 0)
            {
                MessageBox.Show("계산서 공통정보 저장중 오류가 발생했습니다.", "확인");
                return false;
            }

            //일자별 품목정보
            int iLastID = m_dbObject.GetLastID();

            // The new master's id from GetLastID is used as midx for every detail row and for the
            // account book.
            sSql = string.Empty;

            int iLoop;
            DataRow rowi;
            // Item sequence numbers start at 1 and follow table order.
            for (iLoop = 0; iLoop < _dTable.Rows.Count; iLoop++)
            {
                rowi = _dTable.Rows[iLoop];

                sSql = " INSERT INTO sale_tax_d ( midx, seq, dealdate, pname, pnorm, unit, ";
                sSql += " qty, price, sup_amt, vat, remarks, ";
                sSql += " data_created, data_creator, data_updater) VALUES (";

                sSql += " " + iLastID;
                // seq is iLoop + 1, so the first table row gets 1.
                sSql += ", " + (iLoop + 1);
                sSql += ", " + "'" + DateTime.ParseExact(rowi["dealdate"].ToString(), "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture).ToString("yyyy-MM-dd") + "'";
                sSql += ", " + "'" + EscapeSql(rowi["pname"].ToString()) + "'";
                sSql += ", " + "'" + EscapeSql(rowi["pnorm"].ToString()) + "'";
                sSql += ", " + "'" + EscapeSql(rowi["unit"].ToString()) + "'";
                sSql += ", " + double.Parse(rowi["qty"].ToString());
                sSql += ", " + double.Parse(rowi["price"].ToString());
                sSql += ", " + double.Parse(rowi["sup_amt"].ToString());
                sSql += ", " + double.Parse(rowi["vat"].ToString());
                sSql += ", " + "'" + EscapeSql(rowi["remarks_d"].ToString()) + "'";

                sSql += " , NOW()";
                sSql += " , " + GVar.LoginUser.UserCode;
                sSql += " , " + GVar.LoginUser.UserCode;
                sSql += " )";

                if (GVar.Db.ExecuteNonQuery(sSql) <= 0)
                {
                    MessageBox.Show("계산서 공통정보 저장중 오류가 발생했습니다.", "확인");
                    return false;
                }
            }

            // The account book is created after all details exist, because its query sums the
            // detail rows.
            InsertAccountbook(iLastID);

            return true;
        }

        /// <summary>
        /// Saves an internal minus copy of the original invoice. Both the master and the details
        /// are copied inside the database from the master given by row 0's midx, and each detail
        /// keeps its price while its quantity, supply amount and tax are negated. For example, qty
        /// 3, price 1000, supply 3000, tax 300 becomes -3, 1000, -3000, -300.
        /// </summary>
        private bool SaveAutoMinusTax(DataTable _dTable)
        {

            // Only the first row is read. The item values come from the database copy, not from
            // this table.
            DataRow rowm = _dTable.Rows[0];
            string sSql = string.Empty;
            string _midx = rowm["midx"].ToString();
            string _pubcode = rowm["pubcode"].ToString();
            string _sappvno = rowm["sappvno"].ToString();
            string _reason = rowm["changereason"].ToString();

            // Serial numbers are prepared for the original invoice's office and year before the
            // insert uses them.
            GetETaxStartSerial(_midx);

            //계산서 마스터

            sSql = " INSERT INTO sale_tax_m ( ";
            sSql += " ocode, taxsn, bookno1, bookno2, immd_yn, tax_type, ccode, writedate,";
            sSql += " issue_dttime, blank, remarks, recved_yn, card_yn, etax_appv_no, etax_srvc_no, cng_reason,";
            sSql += " data_created, data_creator, data_updater)";

            sSql += " SELECT a.ocode ";
            // The header fields other than the serials, flags and e-invoice numbers are copied
            // unchanged from the original master.
            sSql += " , " + int.Parse(m_sTaxSn);
            sSql += " , " + int.Parse(m_sBookNo);
            sSql += " , " + int.Parse(m_sIsueNo);
            // immd_yn is 1 here too; tax type, customer, write date, issue time, blank count,
            // remarks, received flag and card flag are copied as stored.
            sSql += " , 1, a.tax_type, a.ccode, a.writedate,";
            sSql += " a.issue_dttime, a.blank, a.remarks, a.recved_yn, a.card_yn ";
            sSql += ", " + "'" + EscapeSql(_pubcode) + "'";
            sSql += ", " + "'" + EscapeSql(_sappvno) + "'";
            sSql += ", " + "'" + EscapeSql(_reason) + "'";
            sSql += ", NOW()";
            sSql += ", " + GVar.LoginUser.UserCode;
            sSql += ", " + GVar.LoginUser.UserCode;

            // The new master is selected from the original master by midx, so that row must still
            // exist.
            sSql += " from sale_tax_m as a where a.midx = " + _midx;

            if (GVar.Db.ExecuteNonQuery(sSql) <= 0)
            {
                MessageBox.Show("계산서 공통정보 저장중 오류가 발생했습니다.", "확인");
                return false;
            }

            //일자별 품목정보
            int iLastID = m_dbObject.GetLastID();

            sSql = string.Empty;

            // One INSERT ... SELECT copies every detail line of the original under the new master
            // id.
            sSql = " INSERT INTO sale_tax_d ( midx, seq, dealdate, pname, pnorm, unit, ";
            sSql += " qty, price, sup_amt, vat, remarks, ";
            sSql += " data_created, data_creator, data_updater) ";

            sSql += " SELECT ";
            sSql += iLastID;
            sSql += " , seq, dealdate, pname, pnorm, unit ";
            // Price stays positive while quantity, supply and tax change sign, so quantity times
            // price still equals the supply amount.
            sSql += " , -qty, price, -sup_amt, -vat, remarks ";
            sSql += " , NOW()";
            sSql += " , " + GVar.LoginUser.UserCode;
            sSql += " , " + GVar.LoginUser.UserCode;

            sSql += " from sale_tax_d as a where a.midx = " + _midx;


            // An original without detail rows inserts nothing and fails here. CheckAutoMinusTax
            // rejects that case before any bill is issued.
            if (GVar.Db.ExecuteNonQuery(sSql) <= 0)
            {
                MessageBox.Show("계산서 공통정보 저장중 오류가 발생했습니다.", "확인");
                return false;
            }

            // The account-book entry is built from the negated lines, so its debit and credits
            // come out negative.
            InsertAccountbook(iLastID);

            return true;
        }

        /// <summary>
        /// Finds the program-database master that holds the given number in etax_appv_no and checks
        /// that it has at least one detail row. Only then is its midx stored in m_midx_change for
        /// the later table builders and internal saves.
        /// </summary>
        private bool CheckAutoMinusTax(string _sPubcode)
        {

            // Cleared first so that any failure leaves no index from an earlier amendment.
            m_midx_change = "";
            // A missing number stops the amendment before any lookup.
            if (_sPubcode == "" || _sPubcode == null)
            {
                MessageBox.Show("당초 계산서의 관리번호를 구할수 없습니다.");
                return false;
            }
            string sSql = string.Empty;

            //계산서 마스터
            sSql = "";
            // The first matching master is used if several carry the number.
            sSql += "select midx from sale_tax_m";
            sSql = sSql + " where etax_appv_no = '" + EscapeSql(_sPubcode) + "'";

            DataTable dtTmpTable = GVar.Db.GetDataTable(sSql, true);

            // The same message covers a missing master and, further down, a master without
            // details.
            if (dtTmpTable.Rows.Count == 0)
            {
                MessageBox.Show("당초 계산서의 관리번호를 구할수 없습니다.");
                return false;
            }

            //일자별 품목정보
            DataTable dtDetailTable;
            DataRow rowt = dtTmpTable.Rows[0];
            sSql = "";
            // midx is written quoted; only the existence of a row is checked.
            sSql += "select seq from sale_tax_d";
            sSql = sSql + " where midx = '" + rowt["midx"].ToString() + "'";

            dtDetailTable = GVar.Db.GetDataTable(sSql, true);


            if (dtDetailTable.Rows.Count == 0)
            {
                MessageBox.Show("당초 계산서의 관리번호를 구할수 없습니다.");
                return false;
            }

            // Set only after both checks pass.
            m_midx_change = rowt["midx"].ToString();
            return true;
        }

        /// <summary>
        /// Turns a bill table into its minus amendment in place. It writes m_midx_change and the
        /// amendment fields into every row, changes the class part of tax_type and negates every
        /// sum, quantity, price, supply amount and tax. The table passed in is the same object that
        /// is returned, so the caller's table is changed too.
        /// </summary>
        private DataTable GetEtaxChangeTable(DataTable _mDtTable)
        {
            // No copy is made. ETax2_Change passes dtOriginal here, so from this point dtOriginal
            // itself holds the minus bill that is later published and saved.
            DataTable _dTable = _mDtTable;

            for (int iLoopCount = 0; iLoopCount < _mDtTable.Rows.Count; iLoopCount++)
            {
                DataRow rowO = _mDtTable.Rows[iLoopCount];

                // The input and output rows are the same row, read through two names.
                DataRow rowt = _dTable.Rows[iLoopCount];
                // midx points at the original program master so the internal saves can copy from
                // it.
                rowt["midx"] = m_midx_change;                            //계산서 마스터 사용

                rowt["changereason"] = m_sTaxCngReason;                  //수정사유 (수정세금계산서)
                rowt["changebillappv"] = m_sTaxCngAPPV;                  //수정당초승인번호
                rowt["changebilldate"] = m_sTaxCngDate;                  //수정당초승인일자

                // tax_type must have at least four characters. Class 01 or 02 becomes 02 and class
                // 03 or 04 becomes 04, keeping the last two characters: "0101" becomes "0201" and
                // "0301" becomes "0401".
                if (rowO["tax_type"].ToString().Substring(0, 2) == "01" || rowO["tax_type"].ToString().Substring(0, 2) == "02")
                {
                    rowt["tax_type"] = "02" + rowO["tax_type"].ToString().Substring(2, 2);  //세금계산서종류            
                }
                else if (rowO["tax_type"].ToString().Substring(0, 2) == "03" || rowO["tax_type"].ToString().Substring(0, 2) == "04")
                {
                    // A value that already starts with 04 stays in class 04.
                    rowt["tax_type"] = "04" + rowO["tax_type"].ToString().Substring(2, 2);
                }
                else
                {
                    // Any other class code stops the conversion and returns null to the caller.
                    MessageBox.Show("예기치 않은 코드가 발견되었습니다.\n\ntax_type = " + rowO["tax_type"].ToString().Substring(0, 2), "확인");
                    return null;
                }

                // Each amount is parsed and negated, then stored back as text: "50000" becomes
                // "-50000".
                rowt["sup_amt_sum"] = (-double.Parse(rowt["sup_amt_sum"].ToString())).ToString();         //계산서 전체 공급가액
                rowt["vat_sum"] = (-double.Parse(rowt["vat_sum"].ToString())).ToString();                   //계산서 전체 부가세

                //품목
                rowt["qty"] = (-double.Parse(rowt["qty"].ToString())).ToString();
                // Unlike SaveAutoMinusTax, which keeps the price, this also negates the unit
                // price.
                rowt["price"] = (-double.Parse(rowt["price"].ToString())).ToString();
                rowt["sup_amt"] = (-double.Parse(rowt["sup_amt"].ToString())).ToString();
                rowt["vat"] = (-double.Parse(rowt["vat"].ToString())).ToString();
            }

            return _dTable;
        }

        /// <summary>
        /// Works out the next serial, book and issue numbers for a new internal invoice in the same
        /// office and write year as the master given by midx. The results go into m_sTaxSn,
        /// m_sBookNo and m_sIsueNo.
        /// </summary>
        private void GetETaxStartSerial(string _sMidx)
        {
            //현재계산서의 사업장코드, 작성년도를 구한다
            string sSql;
            // The year is read as text and used as the prefix of a LIKE match on writedate below.
            sSql = "select ocode, FORMAT(writedate,'yyyy') as writedate from sale_tax_m where midx = " + int.Parse(_sMidx);

            int iOcode;
            string sYear;
            DataTable dtTable = GVar.Db.GetDataTable(sSql, true);

            // If the master is not found, the login office and the current year are used.
            if (dtTable.Rows.Count == 0)
            {
                iOcode = GVar.LoginUser.OfficeCode;
                sYear = DateTime.Now.ToString("yyyy");
            }
            else
            {
                DataRow rowt = dtTable.Rows[0];
                iOcode = int.Parse(rowt["ocode"].ToString());
                sYear = rowt["writedate"].ToString();
            }

            m_sTaxSn = string.Empty;
            m_sBookNo = string.Empty;
            m_sIsueNo = string.Empty;

            // The filter limits the numbering to one office and one year, for example writedate
            // like 'Y%' for a year text Y.
            sSql = " ocode = " + iOcode;
            sSql = sSql + " and writedate like '" + sYear + "%'";

            // The next tax serial number comes from SaleTaxTable within that office and year.
            m_sTaxSn = m_dbObject.GetNextCode(sSql, "taxsn", 6).ToString();

            // Current highest book number in the filtered set. When it is 0 (no invoices yet),
            // book "001" is used.
            string sTmpno = m_dbObject.GetMaxCode(sSql, "bookno1", 3).ToString();
            if (int.Parse(sTmpno) == 0)
            {
                m_sBookNo = "001";
            }
            else
            {
                m_sBookNo = sTmpno;
            }

            // The issue number continues within the chosen book only.
            sSql = sSql + " and bookno1 = " + int.Parse(m_sBookNo);
            sTmpno = m_dbObject.GetNextCode(sSql, "bookno2", 3).ToString();

            // A result longer than three characters means the book is full. The book number goes
            // up by one with zero padding and the issue number restarts at "001": book "5" with a
            // four-character next issue gives book "006", issue "001".
            if (sTmpno.Length > 3)
            {
                m_sBookNo = (int.Parse(m_sBookNo) + 1).ToString().PadLeft(3, '0');
                sTmpno = "001";
            }
            // The issue number is stored as it came back when the book is not full.
            m_sIsueNo = sTmpno;
        }
        #endregion

        //btnNtsSend_Click : 기존홈텍스연동
        private void btnNtsSend_Click(object sender, RoutedEventArgs e)
        {
            // Sending to the tax authority needs the input right.
            if (GVar.Auth.CheckAuth(this.GetType().Name, AuthorityType.INPUT) == false)     //입력 권한 체크
                return;

            // The past database is not supported.
            if (cmbDBtype.SelectedIndex == 1)
            {
                MessageBox.Show("과거DB는 지원하지 않는 기능입니다.");
                return;
            }


            // The session is renewed before the live status checks and the send.
            if (ModETax_OpenNet.OPNET_LogIn(Owner) == false) return;



            string sPnum = string.Empty; ;
            string sSrvcList = string.Empty;
            int iSelCount = 0;
            bool bChk = false;
            int iRow;
            DataRow rowV;

            // For each selected unsent row: check the amendment-pair rule and the tax-free date
            // cut-off, then read its current status from the e-invoice database. Only rows still
            // unsent on the server are collected for the send.
            foreach (DataRowView row in dataGrid1.SelectedItems)
            {
                // Rows in any other status are skipped without a message.
                if (row.Row["snd_status_cd"].ToString() == "I") //미전송만
                {
                    // Entry-error amendments must be sent together with their partner, as in
                    // btnDel_Click; a missing partner stops the whole send.
                    if (row.Row["snd_status_cd"].ToString() == "I" && row.Row["etaxbil_rvs_cs_cd"].ToString() == "01")
                    {
                        bChk = false;
                        iRow = GetPairRow(row);
                        if (iRow != -1)
                        {
                            rowV = m_dtTable.Rows[iRow];
                            foreach (DataRowView rowV2 in dataGrid1.SelectedItems)
                            {
                                if (rowV["srvc_busn_mgmt_no"].ToString() == rowV2.Row["srvc_busn_mgmt_no"].ToString())
                                {
                                    bChk = true;
                                    break;
                                }
                            }

                            if (bChk == false)
                            {
                                MessageBox.Show("수정계산서 [기재사항 착오 정정]은 2장 모두 한번에 전송을 해야 합니다.\n\n1장만 전송은 불가합니다.\n\n줄번호:" + Convert.ToString(iRow + 1), "확인");
                                return;
                            }
                        }
                    }



                    // Tax-free classes 03 and 04 issued before the cut-off date in the message
                    // stop the whole send at the first such row.
                    if (row.Row["etaxbil_cl_cd"].ToString() == "03" || row.Row["etaxbil_cl_cd"].ToString() == "04")      //면세이면
                    {
                        if (Convert.ToDateTime(row.Row["isu_date"].ToString()) < Convert.ToDateTime("2013-04-01"))
                        {
                            MessageBox.Show("소득세법에 의거해 2013-04-01일 거래분부터 면세계산서 전송이 가능합니다.");
                            return;
                        }
                    }

                    string sSql = string.Empty;

                    // The grid may be out of date, so the current status of each row is read again
                    // before it is sent.
                    sSql = "select snd_status_cd";
                    sSql += " from tn_eaaa";
                    sSql = sSql + " where srvc_busn_mgmt_no = '" + EscapeSql(row.Row["srvc_busn_mgmt_no"].ToString().Replace("\\", "\\\\")) + "'";


                    // The connection is opened and closed for each row. A failed open stops the
                    // whole action.
                    if (EtaxDb.OpenDB(ModETax_OpenNet.EBILL_DB_HOST, ModETax_OpenNet.EBILL_DB_NAME, ModETax_OpenNet.EBILL_DB_USER, ModETax_OpenNet.EBILL_DB_PWD, ";allow user variables=true;") == false)
                    {
                        EtaxDb.CloseDB(true);
                        MessageBox.Show("전자세금계산서 서버접속중 오류가 발생하였습니다.\n\n잠시후 다시 시도하여 주십시오,", "확인");
                        return;
                    }

                    // The read is closed right away; no row found is reported like a connection
                    // error.
                    DataTable dtTmpDt = EtaxDb.GetDataTable(sSql, true);
                    EtaxDb.CloseDB(true);

                    if (dtTmpDt.Rows.Count == 0)
                    {
                        MessageBox.Show("전자세금계산서 서버접속중 오류가 발생하였습니다.\n\n잠시후 다시 시도하여 주십시오,", "확인");
                        return;
                    }


                    DataRow rowTmpDt = dtTmpDt.Rows[0];
                    string sCurStatus = rowTmpDt["snd_status_cd"].ToString();

                    // Still unsent on the server, so the row is added to the send lists in the
                    // same form as in btnDel_Click.
                    if (sCurStatus == "I")
                    {
                        sPnum = sPnum + row.Row["srvc_busn_mgmt_no"].ToString() + "|";
                        sSrvcList = sSrvcList + ", '" + EscapeSql(row.Row["srvc_busn_mgmt_no"].ToString().Replace("\\", "\\\\")) + "'";
                        iSelCount++;
                    }
                    else
                    {
                        // The status changed elsewhere, so the grid row is updated to the server's
                        // status and the row is left out of the send.
                        string sSendSatus = "";

                        switch (sCurStatus)
                        {
                            case "E":
                                sSendSatus = "접수중";
                                break;
                            case "S":
                                sSendSatus = "전송요청";
                                break;
                            case "I":
                                sSendSatus = "미전송";
                                break;
                            case "D":
                                sSendSatus = "전송취소";
                                break;
                        }

                        // Status codes outside the four cases leave nts_tx empty.
                        row.Row["nts_tx"] = sSendSatus;
                        row.Row["snd_status_cd"] = sCurStatus;
                    }
                }
            }

            // When nothing is left to send, the method returns without a query, so the status
            // updates made above stay visible.
            if (iSelCount == 0)
            {
                MessageBox.Show("국세청 전송 가능한 내역이 없습니다. 전송할 자료를 선택해주십시요.\n\n" +
                                "국세청 전송상태가 [미전송]인 자료만 [국세청전송]이 가능합니다.", "확인");
                return;
            }

            if (MessageBox.Show("선택된 계산서를 국세청 서버로 전송하시겠습니까?", "확인",
               MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No) return;


            // Trimming as in btnDel_Click: the last '|' and the first comma are removed.
            sPnum = sPnum.Substring(0, sPnum.Length - 1);
            sSrvcList = sSrvcList.Substring(1, sSrvcList.Length - 1);

            string[] sList = sPnum.Split('|');
            // The de-duplicated array is not used further in this method.
            string[] uniqueNames = sList.Distinct().ToArray();   //▶▶▶▶▶ ★중복제거

                       string sRst;
            // Command code "02" asks the service to send the listed numbers.
            sRst = ModETax_OpenNet.OPNET_Command(sPnum, "02");

            // Anything other than the success text counts as failure. The list is queried again in
            // both cases.
            if (sRst != "정상처리")
            {
                MessageBox.Show("전송중 오류가 발생하였습니다", "확인");
            }

            RefreshSheet();
        }

        private void btnEMailSend_Click(object sender, RoutedEventArgs e)
        {
            ReEamilSend();
        }

        /// <summary>
        /// Resends the invoice mail for the focused grid row. The user may enter a new address; if
        /// the input is empty or cancelled, the stored address is used. The command succeeds only
        /// on the success reply, and then the grid cell shows the address used.
        /// </summary>
        private void ReEamilSend()
        {
            string email = string.Empty;
            string sSrvcNo = string.Empty;
            string sMsg = string.Empty;
            string sNewMail = string.Empty;

            if (cmbDBtype.SelectedIndex == 1)
            {
                MessageBox.Show("과거DB는 지원하지 않는 기능입니다.");
                return;
            }
            // Works on the focused row, not the selection, so exactly one invoice is mailed.
            if (dataGrid1.View.FocusedRowHandle < 0)
            {
                MessageBox.Show("먼저 전송할 자료를 선택하세요", "확인");
                return;
            }


            // The address and the company name for the prompt come from the row that the query
            // loaded.
            DataRowView row = dataGrid1.GetRow(dataGrid1.View.FocusedRowHandle) as DataRowView;
            email = row.Row["main_tx_offcr_email_addr"].ToString();
            sMsg = "[" + row.Row["trade_nm"].ToString() + "] 업체의 메일주소를 입력하세요";

            // InputBox may return null on cancel; null and empty both keep the stored address.
            sNewMail = InputBox.Show(Owner, sMsg, string.Empty, "메일 재발송");

            if (sNewMail != null && sNewMail != "")
            {
                email = sNewMail;
            }

            // With no stored address and no input there is nothing to send.
            if (email == "") return;

            sSrvcNo = row.Row["srvc_busn_mgmt_no"].ToString();

            // The command takes "number|address" as one parameter.
            sSrvcNo = sSrvcNo + "|" + email;

            string sRst;
            // Command code "03" asks the service to resend the mail.
            sRst = ModETax_OpenNet.OPNET_Command(sSrvcNo, "03");

            if (sRst == "정상처리")
            {
                // Only the grid cell changes; the list is not queried again.
                row.Row["main_tx_offcr_email_addr"] = email;
            }
        }

        #region ▶ IssueWindow Routine
        /// <summary>
        /// Forces a new login (second argument true), then reloads the header data and the list. A
        /// failed login changes nothing.
        /// </summary>
        private void btnReLogin_Click(object sender, RoutedEventArgs e)
        {
            // The forced flag makes ModETax_OpenNet log in again even if a session exists.
            if (ModETax_OpenNet.OPNET_LogIn(Owner, true) == false) return;

            Refresh_BasicDate();
            RefreshSheet();
        }
        #endregion




        /// <summary>
        /// Downloads the XML of the focused invoice after confirmation.
        /// </summary>
        private void btnXmlDownload_Click(object sender, RoutedEventArgs e)
        {
            // Without a focused row, DownLoadXml would have no row to read.
            if (dataGrid1.View.FocusedRowHandle < 0)
            {
                MessageBox.Show("먼저 자료를 선택하세요", "확인");
                return;
            }


            if (MessageBox.Show("정말 XML파일을 다운로드 받으시겠습니까?", "XML파일 다운로드", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No) return;

            // The download opens in the shell's default handler.
            DownLoadXml();
        }

        private void btnPointList_Click(object sender, RoutedEventArgs e)
        {
            // Opens the point history web page in the default browser after confirmation.
            if (MessageBox.Show("포인트 조회를 위한 웹페이지로 이동하시겠습니까?", "확인", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No) return;


            Process.Start("http://points.example/html/millennium/pointoutlogin.php");
        }

        /// <summary>
        /// Shows the focused invoice in the preview dialog and prints it on paper if confirmed. The
        /// m_sTaxCng* fields are set from the row first, so the display table carries this row's
        /// approval number, reason and write date into its amendment columns and the header prints
        /// that approval number.
        /// </summary>
        private void dataview_RowDoubleClick(object sender, DevExpress.Xpf.Grid.RowDoubleClickEventArgs e)
        {
            // Only the left button opens the preview.
            if (e.ChangedButton != MouseButton.Left) return;

            DataTable dtView = null;
            // The focused row is read, which is the row just double-clicked.
            DataRow row = (dataGrid1.GetRow(dataGrid1.View.FocusedRowHandle) as DataRowView).Row;

            // These fields are shared with ETax2_Change, so opening a preview overwrites any
            // values left from an earlier amendment.
            m_sTaxCngReason = row["etaxbil_rvs_cs_cd"].ToString();
            m_sTaxCngAPPV = row["etaxbil_appv_no"].ToString();
            m_sTaxCngDate = Convert.ToDateTime(row["write_dt"].ToString()).ToString("yyyyMMdd");

            // Bill data is fetched from the service by approval number; its dates arrive as
            // yyyyMMdd text, as GetEtaxChangeDisPlayTable requires.
            dtView = ModETax_OpenNet.OPNET_GetBillData(row["etaxbil_appv_no"].ToString());

            // The copy gives the dialog and the printer a table that can take the extra print
            // columns.
            dtView = GetEtaxChangeDisPlayTable(dtView).Copy();

            // The labels hidden below and the title label are controls of the preview dialog.
            ETaxV3IssueDiag4Window wnd = new ETaxV3IssueDiag4Window(dtView);
            wnd.Owner = this.Owner;
            wnd.lab1.Visibility = Visibility.Collapsed;
            wnd.lab2.Visibility = Visibility.Collapsed;

            // The form label is chosen by the exact kind text that GetSqlSelect put in txknd;
            // other kinds get the plain label.
            if (row["txknd"].ToString() == "면세")
            {
                wnd.LabBType.Content = "전자계산서";
            }
            else if (row["txknd"].ToString() == "일반세금계산서")
            {
                wnd.LabBType.Content = "전자 세금계산서";
            }
            else if (row["txknd"].ToString() == "수정 세금계산서")
            {
                wnd.LabBType.Content = "수정전자 세금계산서";
            }
            else if (row["txknd"].ToString() == "수정 면세")
            {
                wnd.LabBType.Content = "수정 전자계산서";
            }
            else
            {
                wnd.LabBType.Content = "세금계산서";
            }


            // The dialog's save button is relabelled as print because here it only confirms
            // printing.
            wnd.lab_save.Content = "인쇄(_O)";
            wnd.Title = "세금계산서 미리보기";
            bool? bY = wnd.ShowDialog();

            // Only an explicit false stops; a null result also goes on to print.
            if (bY == false) return;

            // Adds the split date columns that the print methods read, then prints one page.
            SetEtaxPrintTable(dtView);

            PaperPrint(dtView);
        }

        /// <summary>
        /// Adds the columns the print methods read: write year, month and day, deal date as MM/dd,
        /// and deal month. It fills them for every row. It can be called only once per table,
        /// because adding an existing column name throws.
        /// </summary>
        private void SetEtaxPrintTable(DataTable _mDtTable)
        {
            // The five new columns are strings and are filled from the DateTime values that
            // GetEtaxChangeDisPlayTable placed in writedate and dealdate.
            _mDtTable.Columns.Add("writeyear", typeof(string));
            _mDtTable.Columns.Add("writemonth", typeof(string));
            _mDtTable.Columns.Add("writeyday", typeof(string));
            _mDtTable.Columns.Add("dealdate2", typeof(string));
            _mDtTable.Columns.Add("dealmonth", typeof(string));

            DateTime dtConvert;
            int iLoopcount;
            for (iLoopcount = 0; iLoopcount < _mDtTable.Rows.Count; iLoopcount++)
            {
                DataRow rowO = _mDtTable.Rows[iLoopcount];

                // The DateTime is turned into text and parsed back with the same culture; the
                // result splits into "yyyy", "MM" and "dd".
                dtConvert = DateTime.Parse(rowO["writedate"].ToString());
                rowO["writeyear"] = dtConvert.ToString("yyyy");
                rowO["writemonth"] = dtConvert.ToString("MM");
                rowO["writeyday"] = dtConvert.ToString("dd");



                // A deal date in month MM, day DD becomes "MM/DD" in dealdate2 and "MM" in
                // dealmonth.
                dtConvert = DateTime.Parse(rowO["dealdate"].ToString());
                rowO["dealdate2"] = dtConvert.ToString("MM") + "/" + dtConvert.ToString("dd");
                rowO["dealmonth"] = dtConvert.ToString("MM");
            }
        }

        /// <summary>
        /// Loads the paper-print options from the PC config, with defaults when a key is missing.
        /// bool.Parse means a stored flag must read True or False, in any letter case.
        /// </summary>
        private void SetPrnSetting()
        {
            // Defaults are false for the flags, "0" for seal kind and margins, and "7" for the
            // item font size.
            m_bchkSMS = bool.Parse(GVar.ConfigPC.GetValue("세금계산서인쇄_SMS발송", false.ToString())); // SMS발송                
            m_bchkSeal = bool.Parse(GVar.ConfigPC.GetValue("세금계산서인쇄_도장인쇄여부", false.ToString())); // 도장인쇄여부
            // A non-numeric stored seal kind makes int.Parse throw.
            m_iSealKInd = int.Parse(GVar.ConfigPC.GetValue("세금계산서인쇄_도장종류", "0")); // 도장종류(항목명도장:0, 이미지:1)
            m_bchkFreeTaxForm = bool.Parse(GVar.ConfigPC.GetValue("세금계산서인쇄_면세양식", false.ToString())); // 면세양식
            m_bchkSkipPreview = bool.Parse(GVar.ConfigPC.GetValue("세금계산서인쇄_미리보기생략", false.ToString())); // 미리보기생략
            m_bchkPrnSerial = bool.Parse(GVar.ConfigPC.GetValue("세금계산서인쇄_일련번호인쇄", false.ToString())); // 일련번호인쇄
            m_bchkPrnBookNo = bool.Parse(GVar.ConfigPC.GetValue("세금계산서인쇄_책번호인쇄", false.ToString())); // 책번호인쇄
            m_bchkZeroTaxForm = bool.Parse(GVar.ConfigPC.GetValue("세금계산서인쇄_영세발행", false.ToString())); // 영세발행
            m_bchkCPPrn = bool.Parse(GVar.ConfigPC.GetValue("세금계산서인쇄_공급자정보인쇄", false.ToString())); // 공급자정보(공급자인 경우)
            m_bchkDamDang = bool.Parse(GVar.ConfigPC.GetValue("세금계산서인쇄_담당자인쇄", false.ToString())); // 담당자인쇄
            m_bchk_Phone = bool.Parse(GVar.ConfigPC.GetValue("세금계산서인쇄_공급자", false.ToString())); // 전화(공급자,공급받는자둘다)
            m_bchkTaxZero = bool.Parse(GVar.ConfigPC.GetValue("세금계산서인쇄_부가세0표시", false.ToString())); // 부가세0표시(과세인경우 부가세 0이면 표시)
            m_bchkPrintBigo = bool.Parse(GVar.ConfigPC.GetValue("세금계산서인쇄_비고표기", false.ToString())); // 비고표기(수정사유 표기)
            m_bchkEtaxType = bool.Parse(GVar.ConfigPC.GetValue("세금계산서인쇄_외 몇건으로 표기", false.ToString())); // 년월일 글자로 표시 : True, 년월일 0으로 표기 : False
            // Paper style is always reset to 0 here, whatever was stored.
            m_iPaperStyle = 0; // 종이양식(ORG양식:0, ITSELF양식:1)
            // Margins and font size are parsed as doubles with the current culture.
            m_dFontSize = double.Parse(GVar.ConfigPC.GetValue("세금계산서인쇄_상품명폰트", "7")); // 폰트사이즈
            m_dUpMargin = double.Parse(GVar.ConfigPC.GetValue("세금계산서인쇄_위쪽여백", "0")); // 위쪽 여백
            m_dLeftMargin = double.Parse(GVar.ConfigPC.GetValue("세금계산서인쇄_왼쪽여백", "0")); // 왼쪽 여백
            m_iPrintDateType = 1;

            // The three date flags are checked in order and the first true one wins. When none is
            // true the type stays 1, so the date prints as it is.
            if (GVar.ConfigPC.GetValue("세금계산서인쇄_작성일자공란", false.ToString()) == true.ToString()) m_iPrintDateType = 0; //작성일자인쇄타입(공란:0, 그대로인쇄:1, 년월일인쇄:2)            
            else if (GVar.ConfigPC.GetValue("세금계산서인쇄_작성일자그대로인쇄", false.ToString()) == true.ToString()) m_iPrintDateType = 1; //작성일자인쇄타입(공란:0, 그대로인쇄:1, 년월일인쇄:2)
            else if (GVar.ConfigPC.GetValue("세금계산서인쇄_작성일자년월만인쇄", false.ToString()) == true.ToString()) m_iPrintDateType = 2; //작성일자인쇄타입(공란:0, 그대로인쇄:1, 년월일인쇄:2)

            m_iDealDateType = 1;
            // The deal-date type follows the same order and default.
            if (GVar.ConfigPC.GetValue("세금계산서인쇄_거래일자공란", false.ToString()) == true.ToString()) m_iDealDateType = 0;
            else if (GVar.ConfigPC.GetValue("세금계산서인쇄_거래일자그대로인쇄", false.ToString()) == true.ToString()) m_iDealDateType = 1;
            else if (GVar.ConfigPC.GetValue("세금계산서인쇄_거래일자월만인쇄", false.ToString()) == true.ToString()) m_iDealDateType = 2;
        }


        /// <summary>
        /// Prints two bills as two pages of one preview, first table on page 0 and second on page
        /// 1. It is used after an entry-error amendment, where a minus bill and a corrected bill
        /// are issued together.
        /// </summary>
        private void PaperPrint_Double(DataTable _dtPrint1, DataTable _dtPrint2)
        {
            #region ▶ 프린트 기본 설정
            PrintPreviewWindow previewWindow = new PrintPreviewWindow(true);
            previewWindow.Owner = this.Owner;
            // The default queue of the local print server is used when no tax-invoice printer is
            // stored in the settings.
            PrintQueue printQueue = new LocalPrintServer().DefaultPrintQueue;
            string sPrnName = printQueue.FullName;

            // An empty setting means no printer was chosen for tax invoices.
            if (Settings.Default.Printer_ETax == "")
            {
                previewWindow.m_PrintName = sPrnName;
            }
            else
            {
                previewWindow.m_PrintName = Settings.Default.Printer_ETax;
            }
            #endregion

            // Print options are loaded before any drawing because every draw method reads them.
            SetPrnSetting();

            // The page count must be set before InitializeDocument creates the pages.
            previewWindow.m_PageCount = 2;

            previewWindow.InitializeDocument();
            previewWindow.m_bPrintBack = true;

            // For each page: clear the canvas, select the page, draw the red form, then the header
            // and items in black, then commit the page with DrawPage.
            for (int i = 0; i < previewWindow.m_PageCount; i++)
            {
                // Clearing first keeps drawings from the previous page off this one.
                previewWindow.pageCanvas.Children.Clear();

                previewWindow.Document.CurrentPageIndex = i;

                BaseClasses.Page page = previewWindow.Document.CurrentPage;
                Print_Background(previewWindow);
                // Page 0 always takes the first table.
                if (i == 0)
                {
                    Print_Header_Data(previewWindow, _dtPrint1);
                    Print_Product_Data(previewWindow, _dtPrint1);
                }
                else
                {
                    Print_Header_Data(previewWindow, _dtPrint2);
                    Print_Product_Data(previewWindow, _dtPrint2);
                }

                previewWindow.DrawPage();
            }

            // The preview is modal and handles the actual printing.
            previewWindow.ShowDialog();
        }

        /// <summary>
        /// Same as PaperPrint_Double but with a single page for one bill.
        /// </summary>
        private void PaperPrint(DataTable _dtPrint)
        {
            #region ▶ 프린트 기본 설정
            PrintPreviewWindow previewWindow = new PrintPreviewWindow(true);
            previewWindow.Owner = this.Owner;
            PrintQueue printQueue = new LocalPrintServer().DefaultPrintQueue;
            string sPrnName = printQueue.FullName;

            if (Settings.Default.Printer_ETax == "")
            {
                previewWindow.m_PrintName = sPrnName;
            }
            else
            {
                previewWindow.m_PrintName = Settings.Default.Printer_ETax;
            }
            #endregion

            SetPrnSetting();

            // One page, so the loop below runs once.
            previewWindow.m_PageCount = 1;

            previewWindow.InitializeDocument();
            previewWindow.m_bPrintBack = true;


            // The same clear, background, header, items and commit order as the two-page version.
            for (int i = 0; i < previewWindow.m_PageCount; i++)
            {
                previewWindow.pageCanvas.Children.Clear();

                previewWindow.Document.CurrentPageIndex = i;

                BaseClasses.Page page = previewWindow.Document.CurrentPage;

                Print_Background(previewWindow);
                Print_Header_Data(previewWindow, _dtPrint);
                Print_Product_Data(previewWindow, _dtPrint);
                previewWindow.DrawPage();
            }

            previewWindow.ShowDialog();
        }

        /// <summary>
        /// Draws the empty red tax-invoice form: frame, title, book and serial boxes, supplier and
        /// buyer blocks, totals header with digit columns, item grid and payment row. All positions
        /// are millimetres from the origin (25 mm left, 8 mm top, plus the configured margins), and
        /// the window's Line and Text helpers take these millimetre values.
        /// </summary>
        private void Print_Background(PrintPreviewWindow _wnd)
        {
            System.Windows.Media.Color color = Colors.Red;
            double dLeftStart = 25;
            double dUpStart = 8;
            double dPlusStart2 = 148;

            // The margins move the whole form, and the data drawn later uses the same offsets, so
            // both stay aligned.
            dLeftStart = dLeftStart + m_dLeftMargin;
            dUpStart = dUpStart + m_dUpMargin;

            //그리드선
            double x;
            for (x = 100; x < _wnd.pageCanvas.Width; x = x + 100)
            {
                var xline = new Line();
                xline.X1 = PrintPreviewWindow.Mm2Pixel(0);
                xline.Y1 = PrintPreviewWindow.Mm2Pixel((dUpStart + 140));
                xline.X2 = PrintPreviewWindow.Mm2Pixel((dLeftStart + 185));
                xline.Y2 = PrintPreviewWindow.Mm2Pixel((dUpStart + 140));

                xline.Stroke = Brushes.Black;

                xline.StrokeDashArray = DoubleCollection.Parse("4, 3");

                _wnd.Document.AddLine(xline);
            }


            // Page number in small red text 5 mm above the form.
            _wnd.Document.AddText(_wnd.Text(dLeftStart, dUpStart - 5, "페이지넘버 : " + (_wnd.Document.CurrentPageIndex + 1).ToString(), color, 10, false));

            // The loop runs once with iloop 0, so only the supplier-copy form in red is drawn. The
            // branches for iloop 1 (a second copy 148 mm lower, in blue) are not reached.
            for (int iloop = 0; iloop < 1; iloop++) //2
            {
                if (iloop == 1)
                {
                    dUpStart = dUpStart + dPlusStart2;
                    color = Colors.Blue;
                }
                //라인
                _wnd.Document.AddLine(_wnd.Line(dLeftStart, dUpStart, dLeftStart + 172.5, dUpStart, color, 2));

                // The outer frame is 172.5 mm wide and 122 mm tall, drawn as four 2-point sides.
                _wnd.Document.AddLine(_wnd.Line(dLeftStart, dUpStart + 122, dLeftStart + 172.5, dUpStart + 122, color, 2));

                _wnd.Document.AddLine(_wnd.Line(dLeftStart, dUpStart, dLeftStart, dUpStart + 122, color, 2));

                _wnd.Document.AddLine(_wnd.Line(dLeftStart + 172.5, dUpStart, dLeftStart + 172.5, dUpStart + 122, color, 2));

                // Small grid at the top right, 147 to 172.5 mm wide and 13 mm tall, for the book
                // number row and the serial digits row below it.
                _wnd.Document.AddLine(_wnd.Line(dLeftStart + 147, dUpStart, dLeftStart + 147, dUpStart + 13, color, 1));

                _wnd.Document.AddLine(_wnd.Line(dLeftStart + 160, dUpStart, dLeftStart + 160, dUpStart + 13, color, 1));

                _wnd.Document.AddLine(_wnd.Line(dLeftStart + 147, dUpStart + 6.5, dLeftStart + 172.5, dUpStart + 6.5, color, 1));

                _wnd.Document.AddLine(_wnd.Line(dLeftStart + 151.5, dUpStart + 6.5, dLeftStart + 151.5, dUpStart + 13, color, 1));

                _wnd.Document.AddLine(_wnd.Line(dLeftStart + 155.5, dUpStart + 6.5, dLeftStart + 155.5, dUpStart + 13, color, 1));

                _wnd.Document.AddLine(_wnd.Line(dLeftStart + 164, dUpStart + 6.5, dLeftStart + 164, dUpStart + 13, color, 1));

                _wnd.Document.AddLine(_wnd.Line(dLeftStart + 168, dUpStart + 6.5, dLeftStart + 168, dUpStart + 13, color, 1));

                _wnd.Document.AddLine(_wnd.Line(dLeftStart, dUpStart + 13, dLeftStart + 172.5, dUpStart + 13, color, 1));
                //제목부터
                _wnd.Document.AddText(_wnd.Text(dLeftStart + 1, dUpStart + 8.5, "(별지 제11호 서식)", color, 10, false));

                // With paper style 1 and the tax-free form flag the title reads as a plain
                // invoice; otherwise the tax-invoice title is drawn.
                if (m_iPaperStyle == 1 && m_bchkFreeTaxForm)
                {
                    _wnd.Document.AddText(_wnd.Text(dLeftStart + 36, dUpStart + 3, "계       산       서", color, 21, true));
                }
                else
                {
                    _wnd.Document.AddText(_wnd.Text(dLeftStart + 36, dUpStart + 3, "세  금  계  산  서", color, 21, true));
                }

                _wnd.Document.AddText(_wnd.Text(dLeftStart + 83.5, dUpStart + 3, "(", color, 21, true));

                // iloop 0 labels the sheet as the supplier's copy; the other label is for the
                // buyer's copy.
                if (iloop == 0)
                {
                    _wnd.Document.AddText(_wnd.Text(dLeftStart + 86, dUpStart + 2, "공  급  자", color, 15, false));
                    _wnd.Document.AddText(_wnd.Text(dLeftStart + 86, dUpStart + 6.5, "보  관  용", color, 15, false));
                    _wnd.Document.AddText(_wnd.Text(dLeftStart + 104.5, dUpStart + 3, ")", color, 21, true));
                }
                else
                {
                    _wnd.Document.AddText(_wnd.Text(dLeftStart + 86, dUpStart + 2, "공급받는자", color, 15, false));
                    _wnd.Document.AddText(_wnd.Text(dLeftStart + 85.8, dUpStart + 6.5, "보   관   용", color, 15, false));
                    _wnd.Document.AddText(_wnd.Text(dLeftStart + 106.5, dUpStart + 3, ")", color, 21, true));
                }


                // Labels for the book and serial boxes next to the grid drawn above.
                _wnd.Document.AddText(_wnd.Text(dLeftStart + 131.5, dUpStart + 0.5, "책 번 호", color, 14, false));
                _wnd.Document.AddText(_wnd.Text(dLeftStart + 131.5, dUpStart + 7, "일련번호", color, 13.1, false));
                _wnd.Document.AddText(_wnd.Text(dLeftStart + 156, dUpStart + 0.5, "권", color, 14, false));
                _wnd.Document.AddText(_wnd.Text(dLeftStart + 168.5, dUpStart + 0.5, "호", color, 14, false));


                //사업자부분
                //공급자
                double xd = 8.5;
                // The supplier block spans 5.5 to 84.5 mm. Thick lines at 13 and 30 mm enclose the
                // registration number and name rows.
                _wnd.Document.AddLine(_wnd.Line(dLeftStart + 5.5, dUpStart + 13, dLeftStart + 84.5, dUpStart + 13, color, 2));
                _wnd.Document.AddLine(_wnd.Line(dLeftStart + 5.5, dUpStart + 30, dLeftStart + 84.5, dUpStart + 30, color, 2));

                int iLoop;
                for (iLoop = 0; iLoop < 4; iLoop++)
                {
                    _wnd.Document.AddLine(_wnd.Line(dLeftStart + 5.5, dUpStart + 13 + (xd * iLoop), dLeftStart + 84.5, dUpStart + 13 + (xd * iLoop), color, 1));
                }

                //공급받는자
                _wnd.Document.AddLine(_wnd.Line(dLeftStart + 90, dUpStart + 13, dLeftStart + 172.5, dUpStart + 13, color, 2));
                _wnd.Document.AddLine(_wnd.Line(dLeftStart + 90, dUpStart + 30, dLeftStart + 172.5, dUpStart + 30, color, 2));

                for (iLoop = 0; iLoop < 4; iLoop++)
                {
                    _wnd.Document.AddLine(_wnd.Line(dLeftStart + 90, dUpStart + 13 + (xd * iLoop), dLeftStart + 172.5, dUpStart + 13 + (xd * iLoop), color, 1));
                }


                //작성
                _wnd.Document.AddLine(_wnd.Line(dLeftStart, dUpStart + 46.5, dLeftStart + 172.5, dUpStart + 46.5, color, 1));

                //공급자 세로선
                _wnd.Document.AddLine(_wnd.Line(dLeftStart + 5.5, dUpStart + 13, dLeftStart + 5.5, dUpStart + 30, color, 2));
                // Vertical lines split the supplier block into label, value,
                // name-of-representative and item sub-columns.
                _wnd.Document.AddLine(_wnd.Line(dLeftStart + 84.5, dUpStart + 13, dLeftStart + 84.5, dUpStart + 30, color, 2));
                _wnd.Document.AddLine(_wnd.Line(dLeftStart + 5.5, dUpStart + 13, dLeftStart + 5.5, dUpStart + 46.5, color, 1));
                _wnd.Document.AddLine(_wnd.Line(dLeftStart + 21, dUpStart + 13, dLeftStart + 21, dUpStart + 46.5, color, 1));
                _wnd.Document.AddLine(_wnd.Line(dLeftStart + 48.5, dUpStart + 38.3, dLeftStart + 48.5, dUpStart + 46.5, color, 1));
                _wnd.Document.AddLine(_wnd.Line(dLeftStart + 53, dUpStart + 38.3, dLeftStart + 53, dUpStart + 46.5, color, 1));
                _wnd.Document.AddLine(_wnd.Line(dLeftStart + 59, dUpStart + 21.5, dLeftStart + 59, dUpStart + 30, color, 1));
                _wnd.Document.AddLine(_wnd.Line(dLeftStart + 63.5, dUpStart + 21.5, dLeftStart + 63.5, dUpStart + 30, color, 1));
                _wnd.Document.AddLine(_wnd.Line(dLeftStart + 84.5, dUpStart + 13, dLeftStart + 84.5, dUpStart + 46.5, color, 1));

                //공급받는자 세로선
                _wnd.Document.AddLine(_wnd.Line(dLeftStart + 90, dUpStart + 13, dLeftStart + 90, dUpStart + 30, color, 2));
                _wnd.Document.AddLine(_wnd.Line(dLeftStart + 90, dUpStart + 13, dLeftStart + 90, dUpStart + 46.5, color, 1));
                _wnd.Document.AddLine(_wnd.Line(dLeftStart + 106, dUpStart + 13, dLeftStart + 106, dUpStart + 46.5, color, 1));
                _wnd.Document.AddLine(_wnd.Line(dLeftStart + 133, dUpStart + 38.3, dLeftStart + 133, dUpStart + 46.5, color, 1));
                _wnd.Document.AddLine(_wnd.Line(dLeftStart + 137.5, dUpStart + 38.3, dLeftStart + 137.5, dUpStart + 46.5, color, 1));
                _wnd.Document.AddLine(_wnd.Line(dLeftStart + 144, dUpStart + 21.5, dLeftStart + 144, dUpStart + 30, color, 1));
                _wnd.Document.AddLine(_wnd.Line(dLeftStart + 148.5, dUpStart + 21.5, dLeftStart + 148.5, dUpStart + 30, color, 1));
                _wnd.Document.AddLine(_wnd.Line(dLeftStart + 172.5, dUpStart + 13, dLeftStart + 172.5, dUpStart + 46.5, color, 1));

                //공급자 항목명
                _wnd.Document.AddText(_wnd.Text(dLeftStart + 1, dUpStart + 17, "공", color, 14, false));
                _wnd.Document.AddText(_wnd.Text(dLeftStart + 1, dUpStart + 27, "급", color, 14, false));
                _wnd.Document.AddText(_wnd.Text(dLeftStart + 1, dUpStart + 37, "자", color, 14, false));
                _wnd.Document.AddText(_wnd.Text(dLeftStart + 6, dUpStart + 14.5, "등록번호", color, 14, false));
                _wnd.Document.AddText(_wnd.Text(dLeftStart + 6.3, dUpStart + 21, "상     호", color, 14, false));
                _wnd.Document.AddText(_wnd.Text(dLeftStart + 6.7, dUpStart + 25, "(법인명)", color, 14, false));
                _wnd.Document.AddText(_wnd.Text(dLeftStart + 6.3, dUpStart + 29.8, "사 업 장", color, 14, false));
                _wnd.Document.AddText(_wnd.Text(dLeftStart + 6.7, dUpStart + 33.8, "주    소", color, 14, false));
                _wnd.Document.AddText(_wnd.Text(dLeftStart + 6.3, dUpStart + 39.8, "업     태", color, 14, false));
                _wnd.Document.AddText(_wnd.Text(dLeftStart + 59.3, dUpStart + 21, "성", color, 14, false));
                _wnd.Document.AddText(_wnd.Text(dLeftStart + 59.3, dUpStart + 25, "명", color, 14, false));
                _wnd.Document.AddText(_wnd.Text(dLeftStart + 79.5, dUpStart + 23.5, "(인)", color, 10, false));
                _wnd.Document.AddText(_wnd.Text(dLeftStart + 49, dUpStart + 37.9, "종", color, 14, false));
                _wnd.Document.AddText(_wnd.Text(dLeftStart + 49, dUpStart + 41.9, "목", color, 14, false));

                //공급받는자 항목명
                _wnd.Document.AddText(_wnd.Text(dLeftStart + 85.5, dUpStart + 17, "공", color, 14, false));
                _wnd.Document.AddText(_wnd.Text(dLeftStart + 85.5, dUpStart + 22, "급", color, 14, false));
                _wnd.Document.AddText(_wnd.Text(dLeftStart + 85.5, dUpStart + 27, "받", color, 14, false));
                _wnd.Document.AddText(_wnd.Text(dLeftStart + 85.5, dUpStart + 32, "는", color, 14, false));
                _wnd.Document.AddText(_wnd.Text(dLeftStart + 85.5, dUpStart + 37, "자", color, 14, false));
                _wnd.Document.AddText(_wnd.Text(dLeftStart + 90.7, dUpStart + 14.5, "등록번호", color, 14, false));
                _wnd.Document.AddText(_wnd.Text(dLeftStart + 91, dUpStart + 21, "상     호", color, 14, false));
                _wnd.Document.AddText(_wnd.Text(dLeftStart + 91.4, dUpStart + 25, "(법인명)", color, 14, false));
                _wnd.Document.AddText(_wnd.Text(dLeftStart + 91, dUpStart + 29.8, "사 업 장", color, 14, false));
                _wnd.Document.AddText(_wnd.Text(dLeftStart + 91.4, dUpStart + 33.8, "주    소", color, 14, false));
                _wnd.Document.AddText(_wnd.Text(dLeftStart + 91, dUpStart + 39.8, "업     태", color, 14, false));
                _wnd.Document.AddText(_wnd.Text(dLeftStart + 144.2, dUpStart + 21, "성", color, 14, false));
                _wnd.Document.AddText(_wnd.Text(dLeftStart + 144.2, dUpStart + 25, "명", color, 14, false));
                _wnd.Document.AddText(_wnd.Text(dLeftStart + 167, dUpStart + 23.5, "(인)", color, 10, false));
                _wnd.Document.AddText(_wnd.Text(dLeftStart + 133.5, dUpStart + 37.9, "종", color, 14, false));
                _wnd.Document.AddText(_wnd.Text(dLeftStart + 133.5, dUpStart + 41.9, "목", color, 14, false));

                // The tax-free layout stops the thick totals lines at 85.5 mm, because it has no
                // tax column; the taxable layout runs them to 127.6 mm.
                if (m_iPaperStyle == 1 && m_bchkFreeTaxForm)
                {
                    _wnd.Document.AddLine(_wnd.Line(dLeftStart, dUpStart + 46.5, dLeftStart + 85.5, dUpStart + 46.5, color, 2));
                    _wnd.Document.AddLine(_wnd.Line(dLeftStart, dUpStart + 64, dLeftStart + 85.5, dUpStart + 64, color, 2));
                }
                else
                {
                    _wnd.Document.AddLine(_wnd.Line(dLeftStart, dUpStart + 46.5, dLeftStart + 127.6, dUpStart + 46.5, color, 2));
                    _wnd.Document.AddLine(_wnd.Line(dLeftStart, dUpStart + 64, dLeftStart + 127.6, dUpStart + 64, color, 2));
                }

                _wnd.Document.AddLine(_wnd.Line(dLeftStart, dUpStart + 51, dLeftStart + 172.5, dUpStart + 51, color, 1));

                if (m_iPaperStyle == 1 && m_bchkFreeTaxForm)
                {
                    _wnd.Document.AddLine(_wnd.Line(dLeftStart, dUpStart + 55, dLeftStart + 85.5, dUpStart + 55, color, 1));
                }
                else
                {
                    _wnd.Document.AddLine(_wnd.Line(dLeftStart, dUpStart + 55, dLeftStart + 127.6, dUpStart + 55, color, 1));
                }

                _wnd.Document.AddLine(_wnd.Line(dLeftStart, dUpStart + 64, dLeftStart + 172.5, dUpStart + 64, color, 1));

                _wnd.Document.AddLine(_wnd.Line(dLeftStart + 9.5, dUpStart + 51, dLeftStart + 9.5, dUpStart + 64, color, 1));

                _wnd.Document.AddLine(_wnd.Line(dLeftStart + 18, dUpStart + 51, dLeftStart + 18, dUpStart + 64, color, 1));

                _wnd.Document.AddLine(_wnd.Line(dLeftStart + 26.5, dUpStart + 46.5, dLeftStart + 26.5, dUpStart + 64, color, 1));

                _wnd.Document.AddLine(_wnd.Line(dLeftStart + 39, dUpStart + 51, dLeftStart + 39, dUpStart + 64, color, 1));

                // Digit columns are 4.2 mm apart from 43.5 mm. Column 10 falls at 43.5 + 42 = 85.5
                // and column 20 at 43.5 + 84 = 127.5, and these boundaries are drawn full height
                // to separate supply amount, tax and remarks.
                xd = 4.2;
                if (m_iPaperStyle == 1 && m_bchkFreeTaxForm)
                {
                    for (iLoop = 0; iLoop < 11; iLoop++)
                    {
                        if (iLoop == 10)
                        {
                            _wnd.Document.AddLine(_wnd.Line(dLeftStart + 43.5 + (xd * iLoop), dUpStart + 46.5, dLeftStart + 43.5 + (xd * iLoop), dUpStart + 64, color, 1));
                        }
                        else
                        {
                            _wnd.Document.AddLine(_wnd.Line(dLeftStart + 43.5 + (xd * iLoop), dUpStart + 51, dLeftStart + 43.5 + (xd * iLoop), dUpStart + 64, color, 1));
                        }
                    }
                    _wnd.Document.AddLine(_wnd.Line(dLeftStart + 85.5, dUpStart + 46.5, dLeftStart + 85.5, dUpStart + 64, color, 2));
                }
                else
                {
                    // The taxable layout draws 21 lines, covering 10 supply digits and 10 tax
                    // digits.
                    for (iLoop = 0; iLoop < 21; iLoop++)
                    {
                        // Only the boundary lines reach up into the header row at 46.5 mm; the
                        // others start at 51 mm below the labels.
                        if (iLoop == 10 || iLoop == 20)
                        {
                            _wnd.Document.AddLine(_wnd.Line(dLeftStart + 43.5 + (xd * iLoop), dUpStart + 46.5, dLeftStart + 43.5 + (xd * iLoop), dUpStart + 64, color, 1));
                        }
                        else
                        {
                            _wnd.Document.AddLine(_wnd.Line(dLeftStart + 43.5 + (xd * iLoop), dUpStart + 51, dLeftStart + 43.5 + (xd * iLoop), dUpStart + 64, color, 1));
                        }
                    }
                    // Thick right edge of the tax digit area, just past the last digit column.
                    _wnd.Document.AddLine(_wnd.Line(dLeftStart + 127.6, dUpStart + 46.5, dLeftStart + 127.6, dUpStart + 64, color, 2));
                }

                // Labels for the write-date and supply-amount header cells, with one digit-unit
                // label per column.
                _wnd.Document.AddText(_wnd.Text(dLeftStart + 6.3, dUpStart + 46.2, "작     성", color, 14, false));
                _wnd.Document.AddText(_wnd.Text(dLeftStart + 2.8, dUpStart + 50.4, "년", color, 14, false));
                _wnd.Document.AddText(_wnd.Text(dLeftStart + 11.7, dUpStart + 50.4, "월", color, 14, false));
                _wnd.Document.AddText(_wnd.Text(dLeftStart + 20, dUpStart + 50.4, "일", color, 14, false));

                // The blank-count cell at 27.5 mm is where Print_Header_Data writes how many
                // leading digit cells are empty.
                _wnd.Document.AddText(_wnd.Text(dLeftStart + 40, dUpStart + 46.2, "공     급     가     액", color, 14, false));
                _wnd.Document.AddText(_wnd.Text(dLeftStart + 27.5, dUpStart + 50.4, "공란수", color, 14, false));
                _wnd.Document.AddText(_wnd.Text(dLeftStart + 39.4, dUpStart + 50.4, "백", color, 14, false));
                _wnd.Document.AddText(_wnd.Text(dLeftStart + 43.8, dUpStart + 50.4, "십", color, 14, false));
                _wnd.Document.AddText(_wnd.Text(dLeftStart + 48, dUpStart + 50.4, "억", color, 14, false));
                _wnd.Document.AddText(_wnd.Text(dLeftStart + 52.2, dUpStart + 50.4, "천", color, 14, false));
                _wnd.Document.AddText(_wnd.Text(dLeftStart + 56.4, dUpStart + 50.4, "백", color, 14, false));
                _wnd.Document.AddText(_wnd.Text(dLeftStart + 60.6, dUpStart + 50.4, "십", color, 14, false));
                _wnd.Document.AddText(_wnd.Text(dLeftStart + 65, dUpStart + 50.4, "만", color, 14, false));
                _wnd.Document.AddText(_wnd.Text(dLeftStart + 69.2, dUpStart + 50.4, "천", color, 14, false));
                _wnd.Document.AddText(_wnd.Text(dLeftStart + 73.3, dUpStart + 50.4, "백", color, 14, false));
                _wnd.Document.AddText(_wnd.Text(dLeftStart + 77.4, dUpStart + 50.4, "십", color, 14, false));
                _wnd.Document.AddText(_wnd.Text(dLeftStart + 81.4, dUpStart + 50.4, "일", color, 14, false));

                // The tax-free layout has no tax digits and places the remarks title over the
                // wider area.
                if (m_iPaperStyle == 1 && m_bchkFreeTaxForm)
                {
                    _wnd.Document.AddText(_wnd.Text(dLeftStart + 110, dUpStart + 46.2, "비                        고", color, 14, false));
                }
                else
                {
                    _wnd.Document.AddText(_wnd.Text(dLeftStart + 85.8, dUpStart + 50.4, "십", color, 14, false));
                    _wnd.Document.AddText(_wnd.Text(dLeftStart + 90, dUpStart + 50.4, "억", color, 14, false));
                    _wnd.Document.AddText(_wnd.Text(dLeftStart + 94.2, dUpStart + 50.4, "천", color, 14, false));
                    _wnd.Document.AddText(_wnd.Text(dLeftStart + 98.5, dUpStart + 50.4, "백", color, 14, false));
                    _wnd.Document.AddText(_wnd.Text(dLeftStart + 102.5, dUpStart + 50.4, "십", color, 14, false));
                    _wnd.Document.AddText(_wnd.Text(dLeftStart + 106.8, dUpStart + 50.4, "만", color, 14, false));
                    _wnd.Document.AddText(_wnd.Text(dLeftStart + 111, dUpStart + 50.4, "천", color, 14, false));
                    _wnd.Document.AddText(_wnd.Text(dLeftStart + 115.2, dUpStart + 50.4, "백", color, 14, false));
                    _wnd.Document.AddText(_wnd.Text(dLeftStart + 119.3, dUpStart + 50.4, "십", color, 14, false));
                    _wnd.Document.AddText(_wnd.Text(dLeftStart + 123.3, dUpStart + 50.4, "일", color, 14, false));

                    _wnd.Document.AddText(_wnd.Text(dLeftStart + 96.5, dUpStart + 46.2, "세          액", color, 14, false));
                    _wnd.Document.AddText(_wnd.Text(dLeftStart + 140, dUpStart + 46.2, "비          고", color, 14, false));
                }

                // Item rows start at 68 mm and are 8.5 mm apart, giving four item lines before the
                // totals row at 110.5 mm.
                _wnd.Document.AddLine(_wnd.Line(dLeftStart, dUpStart + 68, dLeftStart + 172.5, dUpStart + 68, color, 1));
                _wnd.Document.AddLine(_wnd.Line(dLeftStart, dUpStart + 76.5, dLeftStart + 172.5, dUpStart + 76.5, color, 1));
                _wnd.Document.AddLine(_wnd.Line(dLeftStart, dUpStart + 85, dLeftStart + 172.5, dUpStart + 85, color, 1));
                _wnd.Document.AddLine(_wnd.Line(dLeftStart, dUpStart + 93.5, dLeftStart + 172.5, dUpStart + 93.5, color, 1));
                _wnd.Document.AddLine(_wnd.Line(dLeftStart, dUpStart + 102, dLeftStart + 172.5, dUpStart + 102, color, 1));
                _wnd.Document.AddLine(_wnd.Line(dLeftStart, dUpStart + 110.5, dLeftStart + 172.5, dUpStart + 110.5, color, 1));
                // The short line at 114.5 mm stops at 133.5 mm, splitting the payment labels from
                // their value cells.
                _wnd.Document.AddLine(_wnd.Line(dLeftStart, dUpStart + 114.5, dLeftStart + 133.5, dUpStart + 114.5, color, 1));

                // Vertical item columns: date, item/spec, unit, quantity, price, supply amount,
                // tax or remarks.
                _wnd.Document.AddLine(_wnd.Line(dLeftStart + 10.9, dUpStart + 64, dLeftStart + 10.9, dUpStart + 110.5, color, 1));

                _wnd.Document.AddLine(_wnd.Line(dLeftStart + 63.5, dUpStart + 64, dLeftStart + 63.5, dUpStart + 110.5, color, 1));

                _wnd.Document.AddLine(_wnd.Line(dLeftStart + 72, dUpStart + 64, dLeftStart + 72, dUpStart + 110.5, color, 1));

                _wnd.Document.AddLine(_wnd.Line(dLeftStart + 89.7, dUpStart + 64, dLeftStart + 89.7, dUpStart + 110.5, color, 1));

                _wnd.Document.AddLine(_wnd.Line(dLeftStart + 115, dUpStart + 64, dLeftStart + 115, dUpStart + 110.5, color, 1));

                _wnd.Document.AddLine(_wnd.Line(dLeftStart + 143, dUpStart + 64, dLeftStart + 143, dUpStart + 110.5, color, 1));

                // The payment row below the items is split into five equal 26.5 mm cells plus the
                // receipt/claim area.
                _wnd.Document.AddLine(_wnd.Line(dLeftStart + 26.5, dUpStart + 110.5, dLeftStart + 26.5, dUpStart + 122, color, 1));

                _wnd.Document.AddLine(_wnd.Line(dLeftStart + 53, dUpStart + 110.5, dLeftStart + 53, dUpStart + 122, color, 1));

                _wnd.Document.AddLine(_wnd.Line(dLeftStart + 79.5, dUpStart + 110.5, dLeftStart + 79.5, dUpStart + 122, color, 1));

                _wnd.Document.AddLine(_wnd.Line(dLeftStart + 106, dUpStart + 110.5, dLeftStart + 106, dUpStart + 122, color, 1));

                _wnd.Document.AddLine(_wnd.Line(dLeftStart + 133.5, dUpStart + 110.5, dLeftStart + 133.5, dUpStart + 122, color, 1));

                // Item column titles are placed just above the first item line.
                _wnd.Document.AddText(_wnd.Text(dLeftStart + 2, dUpStart + 63.7, "월일", color, 13, false));
                _wnd.Document.AddText(_wnd.Text(dLeftStart + 23.6, dUpStart + 63.7, "품   목   /   규   격", color, 13, false));
                _wnd.Document.AddText(_wnd.Text(dLeftStart + 64.4, dUpStart + 63.7, "단위", color, 13, false));
                _wnd.Document.AddText(_wnd.Text(dLeftStart + 76.2, dUpStart + 63.7, "수  량", color, 13, false));
                _wnd.Document.AddText(_wnd.Text(dLeftStart + 96, dUpStart + 63.7, "단     가", color, 13, false));
                _wnd.Document.AddText(_wnd.Text(dLeftStart + 120.3, dUpStart + 63.7, "공 급 가 액", color, 13, false));

                if (m_iPaperStyle == 1 && m_bchkFreeTaxForm)
                {
                    _wnd.Document.AddText(_wnd.Text(dLeftStart + 150.3, dUpStart + 63.7, "비       고", color, 13, false));
                }
                else
                {
                    _wnd.Document.AddText(_wnd.Text(dLeftStart + 150.3, dUpStart + 63.7, "세       액", color, 13, false));
                }


                // Payment labels: total, cash, cheque, bill, and credit.
                _wnd.Document.AddText(_wnd.Text(dLeftStart + 4.5, dUpStart + 110.1, "합 계 금 액", color, 13, false));
                _wnd.Document.AddText(_wnd.Text(dLeftStart + 32.3, dUpStart + 110.1, "현       금", color, 13, false));
                _wnd.Document.AddText(_wnd.Text(dLeftStart + 58.8, dUpStart + 110.1, "수       표", color, 13, false));
                _wnd.Document.AddText(_wnd.Text(dLeftStart + 85.2, dUpStart + 110.1, "어       음", color, 13, false));
                _wnd.Document.AddText(_wnd.Text(dLeftStart + 109.1, dUpStart + 110.1, "외 상 미 수 금", color, 13, false));
                // The closing phrase leaves a gap where Print_Header_Data writes 영수 or 청구.
                _wnd.Document.AddText(_wnd.Text(dLeftStart + 136, dUpStart + 113.5, "이 금액을           함.", color, 14, false));

                // Footer text printed under the frame at 122 mm.
                _wnd.Document.AddText(_wnd.Text(dLeftStart + 2, dUpStart + 122, "예시소프트 http://www.software.example", color, 14, false));
                _wnd.Document.AddText(_wnd.Text(dLeftStart + 124.8, dUpStart + 122, "프로그램 및 용지 문의 : 0000-0000", color, 11, false));
            }
        }

        /// <summary>
        /// Writes the bill header data in black over the red form, from row 0 only. It prints the
        /// title again, the original approval number, the seal, the supplier fields when enabled,
        /// the buyer fields, the write date, the blank count, the supply and tax digits, the
        /// remarks, the total and 영수 or 청구.
        /// </summary>
        private void Print_Header_Data(PrintPreviewWindow _wnd, DataTable _dtTable)
        {
            System.Windows.Media.Color color = Colors.Black;
            double dLeftStart = 25;
            double dUpStart = 8;
            double dPlusStart2 = 148;

            dLeftStart = dLeftStart + m_dLeftMargin;
            dUpStart = dUpStart + m_dUpMargin;

            // Header values exist once per bill, so only the first row is read.
            DataRow row = _dtTable.Rows[0];

            // Runs once, as in Print_Background; the 148 mm offset for a second copy is not used.
            for (int iloop = 0; iloop < 1; iloop++) //2
            {
                if (iloop == 1)
                {
                    dUpStart = dUpStart + dPlusStart2;
                }


                //제목부터
                _wnd.Document.AddText(_wnd.Text(dLeftStart + 36, dUpStart + 3, "세  금  계  산  서", Colors.Red, 21, true));

                string _sCngAppvNo = string.Empty;
                // changebillappv holds whatever m_sTaxCng* value GetEtaxChangeDisPlayTable copied
                // in before printing.
                _sCngAppvNo = row["changebillappv"].ToString();

                // A 24-character number is split into three groups of eight with a label, for
                // example AAAAAAAABBBBBBBBCCCCCCCC becomes "승인번호: AAAAAAAA-BBBBBBBB-CCCCCCCC". Any
                // other length is printed raw without the label.
                if (_sCngAppvNo != "" && _sCngAppvNo.Length == 24)
                {
                    _sCngAppvNo = "승인번호: " + _sCngAppvNo.Substring(0, 8) + "-" + _sCngAppvNo.Substring(8, 8) + "-" + _sCngAppvNo.Substring(16, 8);
                }

                // A 60 by 4 mm box under the title holds the number.
                _wnd.Document.AddBorder(_wnd.Border(dLeftStart + 36, dUpStart + 9.2, 60, 4, _sCngAppvNo, color, 10));

                //도장
                if (m_bchkSeal)
                {
                    // Seal kind 0 loads the seal file of the configured print office, falling back
                    // to the login office; other kinds use the image path stored in the PC config.
                    if (m_iSealKInd == 0) //항목명도장
                    {
                        _wnd.Document.AddBorder(_wnd.Border(dLeftStart + 74.5, dUpStart + 18, 15, 15,
                                OfficesTable.GetSealFilePath(GVar.Db, int.Parse(GVar.ConfigPC.GetValue("세금계산서인쇄_사업장설정", GVar.LoginUser.OfficeCode.ToString()))),
                                                            color, 14, TextAlignment.Center, false, true));
                    }
                    else //세금계산서이미지, 사업장도장
                    {
                        // Both seal variants are placed in the same 15 mm square beside the
                        // supplier name.
                        _wnd.Document.AddBorder(_wnd.Border(dLeftStart + 74.5, dUpStart + 18, 15, 15, GVar.ConfigPC.GetValue("세금계산서인쇄_도장", ""), color, 14, TextAlignment.Center, false, true));
                    }
                }

                //공급자부분
                double xd = 4.2;

                // Supplier fields print only when the supplier-info option is on; otherwise that
                // block stays empty.
                if (m_bchkCPPrn == true)
                {
                    string sSrvcNo = string.Empty;
                    sSrvcNo = row["o_comp_sn"].ToString();
                    if (sSrvcNo != "")
                    {
                        // Ten digits are formatted 3-2-5 ("1234567890" becomes "123-45-67890"),
                        // thirteen digits 6-7, and other lengths are printed as stored.
                        if (sSrvcNo.Length == 10)
                        {
                            sSrvcNo = sSrvcNo.Substring(0, 3) + "-" + sSrvcNo.Substring(3, 2) + "-" + sSrvcNo.Substring(5, 5);
                        }
                        else if (sSrvcNo.Length == 13)
                        {
                            sSrvcNo = sSrvcNo.Substring(0, 6) + "-" + sSrvcNo.Substring(6, 7);
                        }
                    }

                    // The registration number is printed larger and centred in its row.
                    _wnd.Document.AddBorder(_wnd.Border(dLeftStart + 21.5, dUpStart + 13, 62.5, 9, sSrvcNo, color, 16, TextAlignment.Center, true));
                    // KorPad fixes each field to a byte width so long names are cut without
                    // splitting a double-byte character.
                    _wnd.Document.AddBorder(_wnd.Border(dLeftStart + 21.5, dUpStart + 20.8, 38, 9, KorPad(row["o_comp_name"].ToString(), 43, false), color, 12));
                    _wnd.Document.AddBorder(_wnd.Border(dLeftStart + 63.8, dUpStart + 20.8, 16, 9, KorPad(row["o_ceo_name"].ToString(), 20, false), color, 12, TextAlignment.Center));
                    _wnd.Document.AddBorder(_wnd.Border(dLeftStart + 21.5, dUpStart + 29.5, 62.5, 9, KorPad(row["o_addr"].ToString(), 78, false), color, 12));
                    _wnd.Document.AddBorder(_wnd.Border(dLeftStart + 21.5, dUpStart + 37.62, 27, 9, KorPad(row["o_biz_status"].ToString(), 32, false), color, 12));
                    _wnd.Document.AddBorder(_wnd.Border(dLeftStart + 53.5, dUpStart + 37.62, 31, 9, KorPad(row["o_biz_item"].ToString(), 37, false), color, 12));
                }

                //공급받는자
                string sTmpno = string.Empty;
                // The buyer number is formatted the same way as the supplier's.
                sTmpno = row["c_comp_sn"].ToString();
                if (sTmpno != "")
                {
                    if (sTmpno.Length == 10)
                    {
                        sTmpno = sTmpno.Substring(0, 3) + "-" + sTmpno.Substring(3, 2) + "-" + sTmpno.Substring(5, 5);
                    }
                    else if (sTmpno.Length == 13)
                    {
                        sTmpno = sTmpno.Substring(0, 6) + "-" + sTmpno.Substring(6, 7);
                    }
                }
                

                // Buyer fields always print and use slightly wider byte limits than the
                // supplier's.
                _wnd.Document.AddBorder(_wnd.Border(dLeftStart + 106.5, dUpStart + 13, 66, 9, sTmpno, color, 16, TextAlignment.Center, true));
                _wnd.Document.AddBorder(_wnd.Border(dLeftStart + 106.5, dUpStart + 20.8, 38, 9, KorPad(row["c_comp_name"].ToString(), 45, false), color, 12));
                _wnd.Document.AddBorder(_wnd.Border(dLeftStart + 149, dUpStart + 20.8, 18, 9, KorPad(row["c_ceo_name"].ToString(), 20, false), color, 12, TextAlignment.Center));
                _wnd.Document.AddBorder(_wnd.Border(dLeftStart + 106.5, dUpStart + 29.5, 66, 9, KorPad(row["c_addr"].ToString(), 82, false), color, 12));
                _wnd.Document.AddBorder(_wnd.Border(dLeftStart + 106.5, dUpStart + 37.62, 27, 9, KorPad(row["c_biz_status"].ToString(), 32, false), color, 12));
                _wnd.Document.AddBorder(_wnd.Border(dLeftStart + 138, dUpStart + 37.62, 34.5, 9, KorPad(row["c_biz_item"].ToString(), 32, false), color, 12));


                //작성내역 11.3
                if (m_iPrintDateType == 1)
                {
                    // Type 1 fills year, month and day cells from the columns added by
                    // SetEtaxPrintTable.
                    _wnd.Document.AddBorder(_wnd.Border(dLeftStart, dUpStart + 55, 9.3, 8.5, row["writeyear"].ToString(), color, 14, TextAlignment.Center));
                    _wnd.Document.AddBorder(_wnd.Border(dLeftStart + 9.8, dUpStart + 55, 7.9, 8.5, row["writemonth"].ToString(), color, 14, TextAlignment.Center));
                    _wnd.Document.AddBorder(_wnd.Border(dLeftStart + 18.2, dUpStart + 55, 8, 8.5, row["writeyday"].ToString(), color, 14, TextAlignment.Center));
                }
                else if (m_iPrintDateType == 2)
                {
                    // Type 2 leaves the day cell empty.
                    _wnd.Document.AddBorder(_wnd.Border(dLeftStart, dUpStart + 55, 9.3, 8.5, row["writeyear"].ToString(), color, 14, TextAlignment.Center));
                    _wnd.Document.AddBorder(_wnd.Border(dLeftStart + 9.8, dUpStart + 55, 7.9, 8.5, row["writemonth"].ToString(), color, 14, TextAlignment.Center));
                }



                int iYPtr = 0;
                // The blank count is 11 minus the number of characters of the supply sum as an
                // integer. For 1500000 (7 digits) it is 4; for -50000 the minus sign counts,
                // giving 5. The sum must be integral and within int range for int.Parse.
                iYPtr = 11 - int.Parse(row["sup_amt_sum"].ToString()).ToString().Length;
                _wnd.Document.AddBorder(_wnd.Border(dLeftStart + 27, dUpStart + 55, 11.5, 8.5, iYPtr.ToString(), color, 14, TextAlignment.Center));

                // Data digit cells are 4.25 mm apart from 39 mm.
                xd = 4.25;
                int iLoop;
                for (iLoop = 0; iLoop < 11; iLoop++)
                {
                    // The sum is padded on the left to 11 characters and each character goes into
                    // its own cell, so "1500000" fills the last 7 cells and leaves 4 blank. A
                    // longer text shows only its first 11 characters.
                    _wnd.Document.AddBorder(_wnd.Border(dLeftStart + 39.0 + (xd * iLoop), dUpStart + 55, 4, 8.5, row["sup_amt_sum"].ToString().PadLeft(11, ' ').Substring(iLoop, 1), color, 14, TextAlignment.Center));
                }

                //2014공급가액변화대비
                if (m_iPaperStyle != 1 || m_bchkFreeTaxForm != true)
                {
                    // Tax digits are right-aligned into 10 cells. They print when the show-zero
                    // option is on or the tax sum is not 0.
                    if (m_bchkTaxZero == true)//부가세가 0이여도 표시
                    {
                        for (iLoop = 0; iLoop < 10; iLoop++)
                        {
                            // The same padding scheme with width 10.
                            _wnd.Document.AddBorder(_wnd.Border(dLeftStart + 85.5 + (xd * iLoop), dUpStart + 55, 4, 8.5, row["vat_sum"].ToString().PadLeft(10, ' ').Substring(iLoop, 1), color, 14, TextAlignment.Center));
                        }
                    }
                    else if (row["vat_sum"] != null && double.Parse(row["vat_sum"].ToString()) != 0)
                    {//부가세가 0이 아니거나 비과세가 아니면 출력
                        // Without the option a zero tax sum leaves the cells empty.
                        for (iLoop = 0; iLoop < 10; iLoop++)
                        {
                            _wnd.Document.AddBorder(_wnd.Border(dLeftStart + 85.5 + (xd * iLoop), dUpStart + 55, 4, 8.5, row["vat_sum"].ToString().PadLeft(10, ' ').Substring(iLoop, 1), color, 14, TextAlignment.Center));
                        }
                    }
                }

                //비고
                string sSendSatus = string.Empty;
                // The remarks text starts empty and the general remarks are used only when the
                // remarks option is on.
                sSendSatus = string.Empty;

                // General remarks are taken from remarks_m.
                if (m_bchkPrintBigo)
                {
                    sSendSatus = row["remarks_m"].ToString();
                }

                // A known amendment reason 01 to 06 replaces the remarks text with the reason
                // label; other codes keep it.
                switch (row["changereason"].ToString())
                {
                    case "01":
                        sSendSatus = "수정사유 : 기재사항 착오";
                        break;
                    case "02":
                        sSendSatus = "수정사유 : 공급가액 변동";
                        break;
                    case "03":
                        sSendSatus = "수정사유 : 재화환입";
                        break;
                    case "04":
                        sSendSatus = "수정사유 : 계약의 해제";
                        break;
                    case "05":
                        sSendSatus = "수정사유 : 내국신용장 개설";
                        break;
                    case "06":
                        sSendSatus = "수정사유 : 이중발행 정정";
                        break;
                }
                // The remarks box allows 84 bytes, left aligned.
                _wnd.Document.AddBorder(_wnd.Border(dLeftStart + 127.8, dUpStart + 51, 44.5, 12.7, KorPad(sSendSatus, 84, false), color, 12, TextAlignment.Left));

                //합계
                //합계금액
                _wnd.Document.AddBorder(_wnd.Border(dLeftStart + 1, dUpStart + 114.5, 25, 7, "￦" + _wnd.SetComma(row["sup_amt_sum"].ToString()), color, 12, TextAlignment.Right));
                //현금
                _wnd.Document.AddBorder(_wnd.Border(dLeftStart + 27, dUpStart + 114.5, 25.5, 7, "", color, 12, TextAlignment.Right));
                //수표
                _wnd.Document.AddBorder(_wnd.Border(dLeftStart + 53.8, dUpStart + 114.5, 25.5, 7, "", color, 12, TextAlignment.Right));
                //어음
                _wnd.Document.AddBorder(_wnd.Border(dLeftStart + 80, dUpStart + 114.5, 25.5, 7, "", color, 12, TextAlignment.Right));
                //외상잔금
                _wnd.Document.AddBorder(_wnd.Border(dLeftStart + 107, dUpStart + 114.5, 26, 7, "", color, 12, TextAlignment.Right));
                //이금액을 
                string sRec = string.Empty;
                // recved_yn "0" prints 영수; any other value prints 청구.
                if (row["recved_yn"].ToString() == "0")
                {
                    sRec = "영수";
                }
                else
                {
                    sRec = "청구";
                }
                // The word fills the gap left in the closing phrase of the form.
                _wnd.Document.AddBorder(_wnd.Border(dLeftStart + 152, dUpStart + 112.5, 14.5, 7, sRec, color, 14, TextAlignment.Center));
            }
        }

        /// <summary>
        /// Writes the item lines into the four item rows. Rows 0 to 2 are printed one per line.
        /// From row 3 on, all remaining rows are merged into the fourth line: first item name plus
        /// "외 N건", summed quantity, supply and tax, empty unit and price, and the last row's deal
        /// date. A "이하여백" marker follows the last used line.
        /// </summary>
        private void Print_Product_Data(PrintPreviewWindow _wnd, DataTable _dtTable)
        {
            System.Windows.Media.Color color = Colors.Black;
            double dLeftStart = 25;
            double dUpStart = 8;
            double dPlusStart2 = 148;

            dLeftStart = dLeftStart + m_dLeftMargin;
            dUpStart = dUpStart + m_dUpMargin;

            // irow holds the number of item rows to print.
            int irow = 0;
            irow = _dtTable.Rows.Count;
            double fQty = 0;
            double fPrice = 0;
            double fSupAmt = 0;
            double fVat = 0;
            string sPname = string.Empty;
            string sTaxType = string.Empty;
            string sDealDate = string.Empty;

            for (int iloop = 0; iloop < 1; iloop++) //2
            {
                if (iloop == 1)
                {
                    dUpStart = dUpStart + dPlusStart2;
                }

                // Item lines are 8.5 mm apart from 67.5 mm.
                double xd = 8.5;

                // Example: six rows print rows 0 to 2 on lines one to three, and line four shows
                // row 3's name with "외 2건" and the sums of rows 3 to 5.
                for (int loopc = 0; loopc < irow; loopc++)
                {
                    DataRow row = _dtTable.Rows[loopc];

                    // The date text follows the deal-date type: empty, MM/dd, or month with "월".
                    if (m_iDealDateType == 0) sDealDate = string.Empty;
                    else if (m_iDealDateType == 1) sDealDate = row["dealdate2"].ToString();
                    else if (m_iDealDateType == 2) sDealDate = row["dealmonth"].ToString() + "월";

                    // The first three rows each get their own line at 67.5 + 8.5 × index mm.
                    if (loopc < 3)
                    {
                        //월일
                        _wnd.Document.AddBorder(_wnd.Border(dLeftStart + 0.8, dUpStart + 67.5 + xd * loopc, 9.5, 9,
                                                            sDealDate, color, 12, TextAlignment.Center));

                        //품목/규격
                        _wnd.Document.AddBorder(_wnd.Border(dLeftStart + 11.5, dUpStart + 67.5 + xd * loopc, 52, 9,
                                                            row["pname"].ToString(), color, m_dFontSize));

                        //단위
                        _wnd.Document.AddBorder(_wnd.Border(dLeftStart + 63.5, dUpStart + 67.5 + xd * loopc, 8, 9,
                                                            row["unit"].ToString(), color, 12, TextAlignment.Center));
                        //수량
                        _wnd.Document.AddBorder(_wnd.Border(dLeftStart + 72.5, dUpStart + 67.5 + xd * loopc, 16.5, 9,
                                                            _wnd.SetComma(row["qty"].ToString()), color, 12, TextAlignment.Right));
                        //단가
                        _wnd.Document.AddBorder(_wnd.Border(dLeftStart + 90, dUpStart + 67.5 + xd * loopc, 24.5, 9,
                                                            _wnd.SetComma(row["price"].ToString()), color, 12, TextAlignment.Right));
                        //공급가액
                        _wnd.Document.AddBorder(_wnd.Border(dLeftStart + 115.5, dUpStart + 67.5 + xd * loopc, 27, 9,
                                                            _wnd.SetComma(row["sup_amt"].ToString()), color, 12, TextAlignment.Right));

                        //2014공급가액변화대비
                        if (m_iPaperStyle != 1 || m_bchkFreeTaxForm != true)
                        {
                            // Item tax prints when the show-zero option is on; otherwise only when
                            // non-zero.
                            if (m_bchkTaxZero == true)//부가세가 0이여도 표시
                            {
                                _wnd.Document.AddBorder(_wnd.Border(dLeftStart + 143.5, dUpStart + 67.5 + xd * loopc, 28.5, 9,
                                                            _wnd.SetComma(row["vat"].ToString()), color, 12, TextAlignment.Right));
                            }
                            else
                            {
                                // The tax is read as text and parsed to decide whether it is zero.
                                if (row["vat"] != null && double.Parse(row["vat"].ToString()) != 0)
                                {
                                    _wnd.Document.AddBorder(_wnd.Border(dLeftStart + 143.5, dUpStart + 67.5 + xd * loopc, 28.5, 9,
                                                                _wnd.SetComma(row["vat"].ToString()), color, 12, TextAlignment.Right));
                                }
                            }
                        }
                    }
                    else if (irow < 4)
                    {
                        //월일
                        _wnd.Document.AddBorder(_wnd.Border(dLeftStart + 0.8, dUpStart + 67.5 + xd * loopc, 9.5, 9, sDealDate, color, 12, TextAlignment.Center));

                        //품목/규격
                        _wnd.Document.AddBorder(_wnd.Border(dLeftStart + 11.5, dUpStart + 67.5 + xd * loopc, 52, 9, row["pname"].ToString(), color, m_dFontSize));
                        //단위
                        _wnd.Document.AddBorder(_wnd.Border(dLeftStart + 63.5, dUpStart + 67.5 + xd * loopc, 8, 9, row["unit"].ToString(), color, 12, TextAlignment.Center));
                        //수량
                        _wnd.Document.AddBorder(_wnd.Border(dLeftStart + 72.5, dUpStart + 67.5 + xd * loopc, 16.5, 9, _wnd.SetComma(row["qty"].ToString()), color, 12, TextAlignment.Right));
                        //단가
                        _wnd.Document.AddBorder(_wnd.Border(dLeftStart + 90, dUpStart + 67.5 + xd * loopc, 24.5, 9, _wnd.SetComma(row["price"].ToString()), color, 12, TextAlignment.Right));
                        //공급가액
                        _wnd.Document.AddBorder(_wnd.Border(dLeftStart + 115.5, dUpStart + 67.5 + xd * loopc, 27, 9, _wnd.SetComma(row["sup_amt"].ToString()), color, 12, TextAlignment.Right));

                        //2014공급가액변화대비
                        if (m_iPaperStyle != 1 || m_bchkFreeTaxForm != true)
                        {
                            if (m_bchkTaxZero == true)//부가세가 0이여도 표시
                            {
                                _wnd.Document.AddBorder(_wnd.Border(dLeftStart + 143.5, dUpStart + 67.5 + xd * loopc, 28.5, 9, _wnd.SetComma(row["vat"].ToString()), color, 12, TextAlignment.Right));
                            }
                            else
                            {
                                if (row["vat"] != null && double.Parse(row["vat"].ToString()) != 0)
                                {
                                    _wnd.Document.AddBorder(_wnd.Border(dLeftStart + 143.5, dUpStart + 67.5 + xd * loopc, 28.5, 9, _wnd.SetComma(row["vat"].ToString()), color, 12, TextAlignment.Right));
                                }
                            }
                        }
                    }
                    else
                    {//첫번째 행인 경우 변수에 값 지정
                        // The fourth row starts the merged line: its name becomes the label and
                        // its amounts start the sums.
                        if (loopc == 3)
                        {

                            if (m_iDealDateType == 0) sDealDate = string.Empty;
                            else if (m_iDealDateType == 1) sDealDate = row["dealdate2"].ToString();
                            else if (m_iDealDateType == 2) sDealDate = row["dealmonth"].ToString() + "월";

                            // The name is taken only from row 3; the rows after it add only their
                            // amounts.
                            sPname = row["pname"].ToString();
                            fQty = double.Parse(row["qty"].ToString());
                            fPrice = double.Parse(row["price"].ToString());
                            fSupAmt = double.Parse(row["sup_amt"].ToString());
                            fVat = double.Parse(row["vat"].ToString());
                        }
                        else //두번째 이후에 변수에 값 지정
                        {
                            // Each later row overwrites the date, so the merged line shows the
                            // last row's date.
                            if (m_iDealDateType == 0) sDealDate = string.Empty;
                            else if (m_iDealDateType == 1) sDealDate = row["dealdate2"].ToString();
                            else if (m_iDealDateType == 2) sDealDate = row["dealmonth"].ToString() + "월";

                            // Price is summed too but not printed; the merged line leaves price
                            // empty.
                            fQty = fQty + double.Parse(row["qty"].ToString());
                            fPrice = fPrice + double.Parse(row["price"].ToString());
                            fSupAmt = fSupAmt + double.Parse(row["sup_amt"].ToString());
                            fVat = fVat + double.Parse(row["vat"].ToString());
                        }

                        // The merged line is drawn only once, after the last row has been added.
                        if (loopc == irow - 1)
                        {
                            // With exactly four rows N would be 0, so the name is printed without
                            // the suffix.
                            if (irow - 4 != 0)
                            {
                                sPname = sPname + "외 " + Convert.ToString(irow - 4) + "건";
                            }

                            //월일
                            _wnd.Document.AddBorder(_wnd.Border(dLeftStart + 0.8, dUpStart + 67.5 + xd * 3, 9.5, 9, sDealDate, color, 12, TextAlignment.Center));
                            //품목/규격
                            _wnd.Document.AddBorder(_wnd.Border(dLeftStart + 11.5, dUpStart + 67.5 + xd * 3, 52, 9, sPname, color, m_dFontSize));
                            //단위
                            _wnd.Document.AddBorder(_wnd.Border(dLeftStart + 63.5, dUpStart + 67.5 + xd * 3, 8, 9, "", color, 12, TextAlignment.Center));
                            //수량
                            _wnd.Document.AddBorder(_wnd.Border(dLeftStart + 72.5, dUpStart + 67.5 + xd * 3, 16.5, 9, _wnd.SetComma(fQty.ToString()), color, 12, TextAlignment.Right));
                            //단가
                            _wnd.Document.AddBorder(_wnd.Border(dLeftStart + 90f, dUpStart + 67.5 + xd * 3, 24.5, 9, "", color, 12, TextAlignment.Right));
                            //공급가액
                            _wnd.Document.AddBorder(_wnd.Border(dLeftStart + 115.5, dUpStart + 67.5 + xd * 3, 27, 9, _wnd.SetComma(fSupAmt.ToString()), color, 12, TextAlignment.Right));

                            if (m_iPaperStyle != 1 || m_bchkFreeTaxForm != true)
                            {
                                //2014공급가액변화대비
                                if (m_bchkTaxZero == true)//부가세가 0이여도 표시
                                {
                                    _wnd.Document.AddBorder(_wnd.Border(dLeftStart + 143.5, dUpStart + 67.5 + xd * 3, 28.5, 9, _wnd.SetComma(fVat.ToString()), color, 12, TextAlignment.Right));
                                }
                                else
                                {
                                    if (fVat != 0)
                                    {
                                        _wnd.Document.AddBorder(_wnd.Border(dLeftStart + 143.5, dUpStart + 67.5 + xd * 3, 28.5, 9, _wnd.SetComma(fVat.ToString()), color, 12, TextAlignment.Right));
                                    }
                                }
                            }
                        }
                    }
                }

                // With fewer than four rows the marker goes on the first empty line; with two rows
                // it sits at 67.5 + 17 mm.
                if (irow < 4)
                {
                    //이하여백
                    _wnd.Document.AddBorder(_wnd.Border(dLeftStart + 11, dUpStart + 67.5 + xd * irow, 52, 9, "====이하여백====", color, 14, TextAlignment.Center));
                }
                else
                {
                    // With four or more rows all lines are used, and the marker is placed at the
                    // 8.5 × 4 offset.
                    _wnd.Document.AddBorder(_wnd.Border(dLeftStart + 11, dUpStart + 67.5 + xd * 4, 52, 9, "====이하여백====", color, 14, TextAlignment.Center));
                }
            }
        }

        /// <summary>
        /// 정산내역 저장
        /// </summary>
        /// <param name="_iNidx">계산서 마스터 인덱스</param>
        private void InsertAccountbook(int _iNidx)
        {
            // Joins the master, its details, a per-master subquery giving the supply and tax sums,
            // and the customer table matched on ccode. Each detail row arrives with the same sums
            // and the customer code, ordered by seq.
            string sSql = string.Empty;
            sSql = " select m.midx, d.seq, m.ccode, c.code, d.pname, d.sup_amt, t.sumamt, t.sumvat from ((sale_tax_m as m";
            sSql += " inner join sale_tax_d as d on m.midx = d.midx)";
            sSql += " inner join ";
            sSql += " (select m.midx, sum(sup_amt) as sumamt, sum(vat) as sumvat from sale_tax_m as m";
            sSql += " inner join sale_tax_d as d on m.midx = d.midx";
            sSql += " where m.midx = " + _iNidx;
            sSql += " group by m.midx) as t on m.midx = t.midx)";
            sSql += " inner join account_cust as c on c.ccode = m.ccode ";
            sSql += " where";
            sSql += " m.midx = " + _iNidx;
            sSql += " order by d.seq";
            // No row comes back when the master has no details or its customer has no account_cust
            // entry; then no book is written.
            DataTable dt = GVar.Db.GetDataTable(sSql, true);
            // Returning here leaves accountbook_code unset on the invoice.
            if (dt.Rows.Count == 0)
            {
                return;
            }
            AccountBookCreate _createAbook = new AccountBookCreate(GVar.Db);
            // The book master is dated today for the login office, not for the invoice date or
            // office.
            int iAcbkNidx = _createAbook.CreateMaster(DateTime.Today, GVar.LoginUser.OfficeCode);

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DataRow r = dt.Rows[i];
                // Double-entry lines: one debit on 10800 for supply plus tax (first row only), one
                // credit on 40100 per item with its name, and one credit on 25500 for the tax
                // (last row only). Items of 1000 and 2000 with 300 tax give a 3300 debit against
                // credits of 1000, 2000 and 300.
                if (i == 0)
                {
                    // The casts to double expect the database to return these sums as double
                    // values.
                    _createAbook.AddDetail(AccountBookType.Debit, "10800", (double)r["sumamt"] + (double)r["sumvat"], 0, string.Empty, r["code"].ToString());
                }

                // Each item line is credited with its own supply amount and the item name as text.
                _createAbook.AddDetail(AccountBookType.Credit, "40100", (double)r["sup_amt"], 0, r["pname"].ToString(), r["code"].ToString());
                if (i == dt.Rows.Count - 1)
                {
                    // With a single item row the first and last conditions both hold, so that row
                    // writes all three lines.
                    _createAbook.AddDetail(AccountBookType.Credit, "25500", (double)r["sumvat"], 0, string.Empty, r["code"].ToString());
                }
            }

            // The book id is stored on the invoice so EtaxRemoveDBUpdate can delete the book
            // later.
            sSql = "update sale_tax_m set";
            sSql = sSql + " accountbook_code = " + iAcbkNidx;
            sSql = sSql + " where";
            sSql = sSql + " midx = " + _iNidx;

            // The update's result is not checked.
            GVar.Db.ExecuteNonQuery(sSql);
        }

        /// <summary>
        /// 정산내역 삭제
        /// </summary>
        /// <param name="_iMstIdx">정산내역 마스터 인덱스</param>
        private bool DeleteAccountbook(int _iMstIdx)
        {
            // Deletes the book master through AccountBookCreate and returns whether that
            // succeeded.
            AccountBookCreate _createAbook = new AccountBookCreate(GVar.Db);
            if (_createAbook.DeleteMaster(_iMstIdx) == true)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Opens the XML download for the focused invoice by building a query string from its
        /// approval number, service number, issue date (yyyyMMdd) and the supplier number without
        /// hyphens. The URL is handed to the shell, which opens it in the default browser.
        /// </summary>
        private void DownLoadXml()
        {
            string sParam = string.Empty;
            string sURL = string.Empty;
            string sAppvNo = string.Empty;
            string sSrvNo = string.Empty;

            string sIsudate = string.Empty;
            string _sSaCompSn = string.Empty;

            DataRowView row = dataGrid1.GetRow(dataGrid1.View.FocusedRowHandle) as DataRowView;
            sAppvNo = row.Row["etaxbil_appv_no"].ToString();
            sSrvNo = row.Row["srvc_busn_mgmt_no"].ToString();
            // The direct cast works because GetSqlSelect converts isu_date to a datetime column.
            DateTime _tmpsIsudate = (DateTime)row.Row["isu_date"];
            sIsudate = _tmpsIsudate.ToString("yyyyMMdd");

            // The supplier number is read from the header text box that Refresh_BasicDate filled.
            _sSaCompSn = txtOCompSn.Text.Replace("-", "");
            // The four values are joined as name=value pairs with '&'.
            sParam = string.Format("appvNo={0}&srvCode={1}&isuDate={2}&CompanyNum={3}", sAppvNo, sSrvNo, sIsudate, _sSaCompSn);


            sURL = "http://203.0.113.10:7000/downloadXML.jsp"; //운영 


            sURL = sURL + "?" + sParam;

            // UseShellExecute lets the system open the URL with its registered handler instead of
            // running it as a program.
            Process xmlDown = new Process();
            xmlDown.StartInfo.FileName = sURL;
            xmlDown.StartInfo.CreateNoWindow = false;
            xmlDown.StartInfo.UseShellExecute = true;
            xmlDown.Start();
        }

        /// <summary>
        /// SQL 문자열 값의 따옴표 처리
        /// </summary>
        /// <param name="_sValue"></param>
        /// <returns></returns>
        private string EscapeSql(string _sValue)
        {
            // Null becomes an empty string so callers can always build the literal.
            if (_sValue == null) return string.Empty;

            // Each single quote is doubled so the value stays inside its quoted SQL literal: it's
            // becomes it''s. Callers that target MySQL double backslashes before calling this.
            return _sValue.Replace("'", "''");
        }

        /// <summary>
        /// 한글 Pad
        /// </summary>
        /// <param name="text"></param>
        /// <param name="length"></param>
        /// <param name="isLeftPad"></param>
        /// <returns></returns>
        private String KorPad(String text, int length, bool isLeftPad)
        {
            // Returns text that takes exactly length bytes in Encoding.Default, padded with spaces
            // or cut short. When cutting, it does not leave half of a two-byte character. A zero
            // length gives an empty string.
            if (length == 0) return "";

            byte[] srcBytes;
            // The output buffer starts filled with the space byte, so unused bytes print as
            // spaces.
            byte[] destBytes = new byte[length];

            int i;
            // The space byte is taken from the encoding itself.
            for (i = 0; i < destBytes.Length; i++)
            {
                destBytes[i] = System.Text.Encoding.Default.GetBytes(" ")[0]; // 영문, 한글 공백
            }

            // 원본 value의 값이 null인 경우
            if (text == null)
            {
                // Null text gives length spaces.
                return System.Text.Encoding.Default.GetString(destBytes, 0, destBytes.Length);
            }

            try
            {
                // 원본 value의 값이 null아닌 경우 byte[]로 변환
                srcBytes = System.Text.Encoding.Default.GetBytes(text);
            }
            catch (Exception)
            {
                return "";
            }

            // 원본 value의 길이(바이트)
            int srcByteLength = srcBytes.Length;

            int m_count, n;

            // 원본 value의 길이(바이트)가 length(바이트보다 크지않은 경우
            if (srcByteLength <= length)
            {
                // When the text fits, it is copied to the right end for a left pad or to the start
                // otherwise; all callers here pass false and get left-aligned text.
                if (isLeftPad)
                {
                    // For a left pad the text starts at length minus its byte count.
                    System.Array.Copy(srcBytes, 0, destBytes, length - srcBytes.Length, srcBytes.Length);
                }
                else
                {
                    System.Array.Copy(srcBytes, 0, destBytes, 0, srcBytes.Length);
                }
                // 원본 value의 길이(바이트)가 length(바이트보다 큰 경우
            }
            else
            {
                // When the text is too long, the loop counts the bytes with the high bit set,
                // going backwards from the last byte that will be kept.
                m_count = 0;

                // The count stops at the first single-byte character, because a two-byte
                // character's bytes come in pairs after it.
                for (n = length - 1; n >= 0; n--)
                {
                    // english check
                    if ((srcBytes[n] & 0x80) == 0) break;

                    m_count++;
                }
                // 마지막 바이트가 한글 첫번째 바이트일 경우
                if (m_count % 2 == 1)
                {
                    // An odd count means the last kept byte is the first half of a two-byte
                    // character, so it becomes a space. With length 5, "ab" followed by two such
                    // characters keeps a, b, the first character, and a space.
                    srcBytes[length - 1] = System.Text.Encoding.Default.GetBytes(" ")[0];

                }

                // Only the first length bytes are kept.
                System.Array.Copy(srcBytes, 0, destBytes, 0, length);

            }
            try
            {
                // Decoding failures give an empty string instead of an exception.
                return System.Text.Encoding.Default.GetString(destBytes, 0, destBytes.Length);
            }
            catch (Exception)
            {
                return "";
            }
        }

        #region ▶ 영세세금계산서 변경
        /// <summary>
        /// Starts an amended invoice for the one selected row. After the input-right check and
        /// validation, a dialog returns the reason code, and ETax2_Change runs only if the dialog
        /// was confirmed and the code is not empty.
        /// </summary>
        private void btnChangeETax2_Click(object sender, RoutedEventArgs e)
        {
            string sETaxType = string.Empty;
            // Issuing an amendment needs the input right.
            if (GVar.Auth.CheckAuth(this.GetType().Name, AuthorityType.INPUT) == false)     //입력 권한 체크
                return;

            // Validation requires the current database and exactly one selected row.
            if (ChangeETax_Validation() == false)
                return;

            // The option dialog supplies the reason code in m_sOptionCode.
            ETaxV3IssueDiag3Window _wnd = new ETaxV3IssueDiag3Window();
            _wnd.Owner = this.Owner;
            bool? bY2 = _wnd.ShowDialog();
            if (bY2 == true)
            {
                // Codes "01" to "06" are handled by ETax2_Change; any other code ends there
                // without action.
                sETaxType = _wnd.m_sOptionCode;
                if (sETaxType != "")
                {
                    ETax2_Change(sETaxType);
                }
            }
        }

        /// <summary>
        /// Returns false with a message for the past database, for no selection or for more than
        /// one selected row.
        /// </summary>
        private bool ChangeETax_Validation()
        {
            if (cmbDBtype.SelectedIndex == 1)
            {
                MessageBox.Show("과거DB는 지원하지 않는 기능입니다.");
                return false;
            }

            // An amendment works from one original invoice, so zero rows is refused.
            if (dataGrid1.SelectedItems.Count == 0)
            {
                MessageBox.Show("먼저 수정계산서를 발행할 대상 자료를 선택하세요\n\n수정계산서는 한번에 한건씩 처리가능합니다", "확인");
                return false;
            }

            // More than one row is refused as well; the loop in ETax2_Change therefore runs once.
            if (dataGrid1.SelectedItems.Count > 1)
            {
                MessageBox.Show("수정계산서는 한번에 한건씩 처리가능합니다.\n\n선택칸의 체크를 모두 해제해 주십시오", "확인");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Issues a tax amendment for the selected sent invoice. Depending on the reason it
        /// publishes a minus copy of the original, an edited new bill, or both. It can then print a
        /// paper copy and save matching internal invoices in the program database, and at the end
        /// it refreshes the point balance and the list.
        /// </summary>
        private void ETax2_Change(string sETaxType)
        {

            DataTable dtOriginal = null;
            DataTable dtChangeSend = null;
            DataTable dtChangeDis = null;
            DataTable dtChangeDis2 = null;

            #region ▶ 경고 메세지

            // bRst records the user's confirmation; bREtSt records that at least one bill was
            // published, which triggers the final message and point refresh.
            bool bRst = false;
            bool bREtSt = false;
            // Reasons 01, 02, 03, 04 and 06 each ask their own question. Any other code, including
            // 05, leaves bRst false and returns below.
            switch (sETaxType)
            {
                case "01":
                    if (MessageBox.Show("선택건에 대하여 정말 [수정세금계산서-기재사항 착오정정]발행을\n하시겠습니까?" +
                                        "\n\n처리시 당초 취소분(마이너스) 1장(자동발급)과 수정분(직접입력) 1장해서 총 2장이 발행됩니다." +
                                        "\n\n공급받는자 정보등의 일부만 수정가능하며, 거래내역등의 수정은 매출전표를 통해서 수정발행 가능합니다.", "확인", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) { }
                    else
                    {
                        bRst = true;
                    }
                    break;
                case "02":
                    if (MessageBox.Show("선택건에 대하여 정말 [수정세금계산서-공급가액변동]발행을\n하시겠습니까?" +
                                       "\n\n증감시킬 금액에 대해 정(+) 또는 부(-)의 수정분(직접입력)이\n발행됩니다.", "확인", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) { }
                    else
                    {
                        bRst = true;
                    }
                    break;
                case "03":
                    if (MessageBox.Show("선택건에 대하여 정말 [수정세금계산서-환입]발행을\n하시겠습니까?" +
                                        "\n\n반품된 금액만큼만 부(-)의 수정분(직접입력)이 발행됩니다.", "확인", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) { }
                    else
                    {
                        bRst = true;
                    }
                    break;
                case "04":
                    if (MessageBox.Show("선택건에 대하여 정말 [수정세금계산서-계약의 해제]발행을\n하시겠습니까?" +
                                        "\n\n처리시 해당건에 대한 마이너스 수정계산서가 발행됩니다.", "확인", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) { }
                    else
                    {
                        bRst = true;
                    }
                    break;
                case "06":
                    if (MessageBox.Show("선택건에 대하여 정말 [수정세금계산서-이중발행 정정]발행을\n하시겠습니까?" +
                                        "\n\n처리시 해당건에 대한 마이너스 수정계산서가 발행됩니다.", "확인", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) { }
                    else
                    {
                        bRst = true;
                    }
                    break;
            }
            #endregion



            // Without confirmation nothing is fetched or sent.
            if (bRst == false) return;

            // The shared expiry and point fields in ModETax_OpenNet are cleared and loaded again
            // before issuing.
            ModETax_OpenNet.m_sExprieDate = "";                  //통합사용기간
            ModETax_OpenNet.m_lCurTotalPoint = 0;                      //통합 잔여 포인트

            // If the expiry or point lookup fails, issuing stops with a message.
            if (PhpBridgeDialog.GetExpireDate(Owner, ModETax_OpenNet.OPNET_GetUserID(), out ModETax_OpenNet.m_sExprieDate, false) == false)
            {
                MessageBox.Show("통합포인트 만기일자 조회중에 오류가 발생하여, 전자계산서를 발행 할 수 없습니다.\n\n확인후 다시 시도하여 주십시오", "확인");
                return;
            }

            if (PhpBridgeDialog.GetCurTotalPoint(Owner, ModETax_OpenNet.OPNET_GetUserID(), out ModETax_OpenNet.m_lCurTotalPoint, false) == false)
            {
                MessageBox.Show("잔여 포인트 조회중에 오류가 발생하여, 전자계산서를 발행 할 수 없습니다.\n\n확인후 다시 시도하여 주십시오", "확인");
                return;
            }

            // Validation allowed one selected row, so this body runs once.
            foreach (DataRowView row in dataGrid1.SelectedItems)
            {
                // Only invoices whose transmission status reads exactly 전송성공 can be amended.
                if (row.Row["nts_tx"].ToString() != "전송성공")
                {
                    MessageBox.Show("[전송성공]건에 대해서만 [수정계산서발행]이 가능합니다.", "확인");
                    return;
                }

                // Goods return (03) and contract cancel (04) are allowed only for originals with a
                // non-negative total.
                if (sETaxType == "03" || sETaxType == "04")
                {
                    if (double.Parse(row.Row["tot_amt"].ToString()) < 0)
                    {
                        MessageBox.Show("수정사유가 [재화환입], [계약의해제]인 경우 플러스(+) 금액만 가능합니다.", "확인");
                        return;
                    }
                }

                //▶▶▶▶▶▶▶ 처음 전자계산서 데이터를 가져온다                
                if (m_sTaxCngReason != "")
                {
                    m_sTaxCngReason = "";
                }

                if (m_sTaxCngAPPV != "")
                {
                    m_sTaxCngAPPV = "";
                }
                if (m_sTaxCngDate != "")
                {
                    m_sTaxCngDate = "";
                }

                // The reason, original approval number and write date are set here for the table
                // builders below.
                m_sTaxCngReason = sETaxType;            //수정사유 (수정세금계산서)
                // The approval number also selects which bill the service returns next.
                m_sTaxCngAPPV = row.Row["etaxbil_appv_no"].ToString();  //수정당초승인번호
                // The grid's write date comes back in yyyyMMdd form, as the change-date column
                // expects.
                m_sTaxCngDate = Convert.ToDateTime(row.Row["write_dt"].ToString()).ToString("yyyyMMdd");  //수정당초승인일자


                //▶▶▶▶▶▶▶ 현재 계산서 DB와 오픈넷 Mdi의 동기화를 위해 계산서 DB의 마스터 인덱스를 찾아서 준비한다.
                //▶▶▶▶▶▶▶ 처음 전자계산서 데이터를 가져온다    
                dtOriginal = ModETax_OpenNet.OPNET_GetBillData(m_sTaxCngAPPV);

                // A null result means the service did not return the original bill.
                if (dtOriginal == null)
                {
                    MessageBox.Show("당초 전자세금계산서 자료를 가져오지 못했습니다!", "확인");
                    return;
                }

                // Row 0 holds the bill-level values, including pubcode.
                DataRow rowv = dtOriginal.Rows[0];

                // CheckAutoMinusTax must succeed so that m_midx_change points at the program copy
                // of the original. The next three lines then build dtChangeDis from the original,
                // turn dtOriginal itself into the minus bill with GetEtaxChangeTable (copied into
                // dtChangeSend), and build dtChangeDis2 from that minus bill.
                if (CheckAutoMinusTax(rowv["pubcode"].ToString()) == false) return;  //계산서 DB에서 관리번호로 마스터인덱스를 구한후 사용

                //Dis 전송을 위해서 New Table생성,Insert
                dtChangeDis = GetEtaxChangeDisPlayTable(dtOriginal).Copy();

                //Send용 테이블 생성
                dtChangeSend = GetEtaxChangeTable(dtOriginal).Copy();

                //뷰용 테이블 생성
                dtChangeDis2 = GetEtaxChangeDisPlayTable(dtChangeSend).Copy();



                // Entry error (01): preview the minus bill, let the user edit a copy of the
                // original, then publish the minus bill (dtOriginal after negation) and the
                // corrected bill together.
                if (sETaxType == "01")  //기재사항 착오
                {

                    // The preview shows dtChangeDis2, the negated copy.
                    ETaxV3IssueDiag4Window _wnd4 = new ETaxV3IssueDiag4Window(dtChangeDis2);
                    _wnd4.Owner = this.Owner;
                    bool? bY4 = _wnd4.ShowDialog();
                    // Only an explicit false stops; a null dialog result continues.
                    if (bY4 == false) return;

                    // The edit dialog works on dtChangeDis, the original as it was before
                    // negation, with a backup copy for restoring.
                    ETaxV3IssueDiag5Window _wnd = new ETaxV3IssueDiag5Window(dtChangeDis, sETaxType);
                    _wnd.Owner = this.Owner;
                    // m_dtTable_Back is the edit dialog's own backup table.
                    _wnd.m_dtTable_Back = dtChangeDis.Copy();   //폼의 Table을 백업처리
                    bool? bY = _wnd.ShowDialog();
                    if (bY == false) return;

                    // The edited display table becomes the send table for the corrected bill.
                    dtChangeSend = GetEtaxChangeSendTable(dtChangeDis).Copy();


                    // dtOriginal was negated in place by GetEtaxChangeTable, so this publishes the
                    // minus bill.
                    if (ModETax_OpenNet.OPNET_PubLargeEbill_Case(dtOriginal, Owner) == false)
                    {
                        MessageBox.Show("기재사항 착오 (-)세금계산서 발급시 오류가 발행 하였습니다!", "확인");
                        return;
                    }
                    else
                    {
                        bREtSt = true;
                    }

                    // The corrected bill is published only after the minus bill succeeded.
                    if (bREtSt)
                    {
                        //전송
                        if (ModETax_OpenNet.OPNET_PubLargeEbill_Case(dtChangeSend, Owner) == false)
                        {
                            MessageBox.Show("기재사항 착오 수정분 세금계산서 발급시 오류가 발행 하였습니다!", "확인");
                            // If the corrected bill fails, bREtSt is cleared and the closing
                            // message is skipped.
                            bREtSt = false;
                        }
                        else
                        {
                            // The paper print covers both bills, each fetched back from the
                            // service by its own number.
                            if (MessageBox.Show("수정세금계산서 접수를 완료하였습니다.\n\n발행내역은 재조회시 나타납니다." +
                                                "\n\n※ 공급자 보관용 종이 세금계산서를 출력하시겠습니까?", "확인", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                            {

                                DataTable hometxDt = null;
                                DataRow rowt = dtOriginal.Rows[0];
                                // m_sTaxCng* is set to this bill's own number and date so that the
                                // display table built next prints them in its header.
                                m_sTaxCngAPPV = rowt["sappvno"].ToString();
                                m_sTaxCngDate = rowt["writedate"].ToString();
                                hometxDt = ModETax_OpenNet.OPNET_GetBillData(rowt["sappvno"].ToString());
                                hometxDt = GetEtaxChangeDisPlayTable(hometxDt).Copy();
                                SetEtaxPrintTable(hometxDt);

                                DataTable hometxDt2 = null;
                                // The same is done for the corrected bill before its table is
                                // built.
                                DataRow rowt2 = dtChangeSend.Rows[0];
                                m_sTaxCngAPPV = rowt2["sappvno"].ToString();
                                m_sTaxCngDate = rowt2["writedate"].ToString();
                                hometxDt2 = ModETax_OpenNet.OPNET_GetBillData(rowt2["sappvno"].ToString());
                                hometxDt2 = GetEtaxChangeDisPlayTable(hometxDt2).Copy();
                                SetEtaxPrintTable(hometxDt2);

                                // The minus bill goes on page one and the corrected bill on page
                                // two.
                                PaperPrint_Double(hometxDt, hometxDt2);
                            }

                            //기재사항의 경우에는 국세청 용 2장말고 프로그램상에 저장할 2장이 더필요함.
                            if (MessageBox.Show("프로그램 내부용 세금계산서를 생성하시겠습니까?" +
                                                "\n\n※ 세금계산서 합계표에 취합하기 위해선 국세청용 외에 내부용 계산서도 필요합니다.", "확인", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                            {
                                // Both internal copies are saved: a minus copy of the original
                                // master and a new invoice from the corrected send table. A
                                // failure of one does not stop the other.
                                if (SaveAutoMinusTax(dtOriginal) == false)
                                {
                                    MessageBox.Show("(-)세금계산서 임의등록시 오류가 발생하였습니다!", "확인");
                                }

                                // The new copy takes its header link from m_midx_change, stamped
                                // into dtChangeSend.
                                if (SaveAutoNewTax(dtChangeSend) == false)
                                {
                                    MessageBox.Show("기재사항 착오 수정분 세금계산서 임의등록시 오류가 발생하였습니다!", "확인");
                                }
                            }

                            // Marked as published so the closing message and point refresh run.
                            bREtSt = true;
                        }
                    }

                }
                else if (sETaxType == "02") //공급가액변동
                {
                    // Supply change (02): only an edited bill is sent, built from the original
                    // display table, with no minus bill.
                    ETaxV3IssueDiag5Window _wnd = new ETaxV3IssueDiag5Window(dtChangeDis, sETaxType);

                    _wnd.Owner = this.Owner;
                    _wnd.m_dtTable_Back = dtChangeDis.Copy();   //폼의 Table을 백업처리
                    bool? bY = _wnd.ShowDialog();
                    if (bY == false) return;

                    /////////////////분기됨에 따라 달라진 로직사항.
                    dtChangeSend = GetEtaxChangeSendTable(dtChangeDis).Copy();


                    //전송
                    if (ModETax_OpenNet.OPNET_PubLargeEbill_Case(dtChangeSend, Owner) == false)
                    {
                        // Publish failure returns without the closing message or a query.
                        MessageBox.Show("공급가액변동 수정분 세금계산서 발급시 오류가 발행 하였습니다!", "확인");
                        return;
                    }
                    else
                    {
                        bREtSt = true;
                    }


                    // The paper copy is the newly issued bill, fetched back by its number.
                    if (MessageBox.Show("수정세금계산서 접수를 완료하였습니다.\n\n발행내역은 재조회시 나타납니다." +
                                        "\n\n※ 공급자 보관용 종이 세금계산서를 출력하시겠습니까?", "확인", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {

                        DataTable hometxDt = null;

                        DataRow rowt = dtChangeSend.Rows[0];
                        // As in the 01 branch, the issued bill's number and date are put into
                        // m_sTaxCng* before the display table is built for printing.
                        m_sTaxCngAPPV = rowt["sappvno"].ToString();
                        m_sTaxCngDate = rowt["writedate"].ToString();

                        hometxDt = ModETax_OpenNet.OPNET_GetBillData(rowt["sappvno"].ToString());

                        hometxDt = GetEtaxChangeDisPlayTable(hometxDt).Copy();

                        SetEtaxPrintTable(hometxDt);

                        PaperPrint(hometxDt);
                    }


                    if (MessageBox.Show("프로그램 내부용 세금계산서를 생성하시겠습니까?" +
                                        "\n\n※ 세금계산서 합계표에 취합하기 위해선 국세청용 외에 내부용 계산서도 필요합니다.", "확인", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        // Only a new internal invoice is saved for this reason.
                        if (SaveAutoNewTax(dtChangeSend) == false)
                        {
                            MessageBox.Show("수정임의세금계산서 임의등록시 오류가 발생하였습니다!", "확인");
                        }
                    }


                }
                else if (sETaxType == "03") //환입금액
                {

                    // Goods return (03): the edit dialog starts from the negated display table, so
                    // the user edits a minus bill for the returned goods.
                    ETaxV3IssueDiag5Window _wnd = new ETaxV3IssueDiag5Window(dtChangeDis2, sETaxType);

                    _wnd.Owner = this.Owner;
                    _wnd.m_dtTable_Back = dtChangeDis2.Copy();   //폼의 Table을 백업처리
                    bool? bY = _wnd.ShowDialog();
                    if (bY == false) return;

                    // The edited minus bill is converted into the send form.
                    dtChangeSend = GetEtaxChangeSendTable(dtChangeDis2).Copy();

                    //전송
                    if (ModETax_OpenNet.OPNET_PubLargeEbill_Case(dtChangeSend, Owner) == false)
                    {
                        MessageBox.Show("재화환입 수정분 세금계산서 발급시 오류가 발행 하였습니다!", "확인");
                        return;
                    }
                    else
                    {
                        bREtSt = true;

                    }

                    if (MessageBox.Show("수정세금계산서 접수를 완료하였습니다.\n\n발행내역은 재조회시 나타납니다." +
                                        "\n\n※ 공급자 보관용 종이 세금계산서를 출력하시겠습니까?", "확인", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {

                        DataTable hometxDt = null;

                        DataRow rowt = dtChangeSend.Rows[0];
                        m_sTaxCngAPPV = rowt["sappvno"].ToString();
                        m_sTaxCngDate = rowt["writedate"].ToString();
                        hometxDt = ModETax_OpenNet.OPNET_GetBillData(rowt["sappvno"].ToString());

                        hometxDt = GetEtaxChangeDisPlayTable(hometxDt).Copy();

                        SetEtaxPrintTable(hometxDt);

                        PaperPrint(hometxDt);
                    }


                    if (MessageBox.Show("프로그램 내부용 세금계산서를 생성하시겠습니까?" +
                                        "\n\n※ 세금계산서 합계표에 취합하기 위해선 국세청용 외에 내부용 계산서도 필요합니다.", "확인", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        if (SaveAutoNewTax(dtChangeSend) == false)
                        {
                            MessageBox.Show("수정임의세금계산서 임의등록시 오류가 발생하였습니다!", "확인");
                        }
                    }

                }
                else if (sETaxType == "04") //계약의해제
                {

                    // Contract cancel (04): after a preview of the negated bill, the minus bill is
                    // published on its own.
                    ETaxV3IssueDiag4Window _wnd = new ETaxV3IssueDiag4Window(dtChangeDis2);
                    _wnd.Owner = this.Owner;
                    _wnd.lab1.Visibility = Visibility.Collapsed;
                    _wnd.lab2.Visibility = Visibility.Collapsed;
                    _wnd.Title = "계약의 해제 수정분 확인(수정전자세금계산서)";
                    bool? bY = _wnd.ShowDialog();
                    if (bY == false) return;

                    // dtOriginal holds the negated data at this point, so this publishes the full
                    // minus bill.
                    if (ModETax_OpenNet.OPNET_PubLargeEbill_Case(dtOriginal, Owner) == false)
                    {
                        MessageBox.Show("계약의 해제시 오류가 발생하였습니다!", "확인");
                        return;
                    }
                    else
                    {
                        bREtSt = true;
                    }

                    if (MessageBox.Show("수정세금계산서 접수를 완료하였습니다.\n\n발행내역은 재조회시 나타납니다." +
                                        "\n\n※ 공급자 보관용 종이 세금계산서를 출력하시겠습니까?", "확인", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {

                        DataTable hometxDt = null;

                        // The paper copy is fetched from the service by the sappvno of the
                        // published minus bill.
                        DataRow rowt = dtOriginal.Rows[0];
                        m_sTaxCngAPPV = rowt["sappvno"].ToString();
                        m_sTaxCngDate = rowt["writedate"].ToString();
                        hometxDt = ModETax_OpenNet.OPNET_GetBillData(rowt["sappvno"].ToString());

                        hometxDt = GetEtaxChangeDisPlayTable(hometxDt).Copy();

                        SetEtaxPrintTable(hometxDt);

                        PaperPrint(hometxDt);
                    }


                    if (MessageBox.Show("프로그램 내부용 세금계산서를 생성하시겠습니까?" +
                                        "\n\n※ 세금계산서 합계표에 취합하기 위해선 국세청용 외에 내부용 계산서도 필요합니다.", "확인", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        // Only the internal minus copy of the original is saved.
                        if (SaveAutoMinusTax(dtOriginal) == false)
                        {
                            MessageBox.Show("(-)세금계산서 임의등록시 오류가 발생하였습니다!", "확인");
                        }
                    }
                }
                else if (sETaxType == "06")     //이중발행 후 발행하지 않은 계약 해제의 경우 + 계산서도 해제해야 하므로 마이너스처리
                {
                    //전파된 자료에 이중발행건이 존재하는지 확인
                    string sLst = string.Empty;
                    // Double-issue correction (06): first asks the service how many bills exist
                    // with this customer number, write date and the first item's supply amount and
                    // tax.
                    string sRdt = string.Empty;
                    double iLst = 0;
                    double iLtx = 0;
                    int iCount = 0;
                    // These values come from dtChangeDis, the original before negation.
                    DataRow rowtt = dtChangeDis.Rows[0];
                    sLst = rowtt["c_comp_sn"].ToString();


                    // The display table holds the write date as a DateTime; it is formatted as
                    // yyyyMMdd for the query.
                    DateTime _tmpdt = Convert.ToDateTime(rowtt["writedate"].ToString());
                    sRdt = _tmpdt.ToString("yyyyMMdd");
                    // Item-level supply and tax of row 0 are used, not the bill sums.
                    iLst = double.Parse(rowtt["sup_amt"].ToString());
                    iLtx = double.Parse(rowtt["vat"].ToString());
                    iCount = 0;

                    // iCount is the number of matching bills the service reports.
                    if (ModETax_OpenNet.OPNET_GetIsDupBill(sLst, sRdt, iLst, iLtx, out iCount))
                    {
                        // One or fewer matches means there is no duplicate, and the user must
                        // confirm to go on.
                        if (iCount <= 1)
                        {
                            if (MessageBox.Show("선택된 자료는 이중발행건이 아닙니다.\n\n그래도, [이중발행 정정]으로 처리하시겠습니까?", "확인", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                                return;
                        }
                    }
                    else
                    {
                        // A failed lookup ends the amendment without a message from this method.
                        return;
                    }

                    // The rest follows the contract-cancel path: preview, publish the minus bill,
                    // optional print, optional internal minus copy.
                    ETaxV3IssueDiag4Window _wnd = new ETaxV3IssueDiag4Window(dtChangeDis2);
                    _wnd.Owner = this.Owner;
                    _wnd.lab1.Visibility = Visibility.Collapsed;
                    _wnd.lab2.Visibility = Visibility.Collapsed;
                    _wnd.Title = "이중발행 수정분 확인(수정전자세금계산서)";
                    bool? bY = _wnd.ShowDialog();
                    if (bY == false) return;


                    // Publishes the negated original as the correcting bill.
                    if (ModETax_OpenNet.OPNET_PubLargeEbill_Case(dtOriginal, Owner) == false)
                    {
                        MessageBox.Show("이중발행 정정시 오류가 발생하였습니다!", "확인");
                        return;
                    }
                    else
                    {
                        bREtSt = true;
                    }

                    if (MessageBox.Show("수정세금계산서 접수를 완료하였습니다.\n\n발행내역은 재조회시 나타납니다." +
                                        "\n\n※ 공급자 보관용 종이 세금계산서를 출력하시겠습니까?", "확인", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {

                        DataTable hometxDt = null;

                        DataRow rowt = dtOriginal.Rows[0];
                        m_sTaxCngAPPV = rowt["sappvno"].ToString();
                        m_sTaxCngDate = rowt["writedate"].ToString();
                        hometxDt = ModETax_OpenNet.OPNET_GetBillData(rowt["sappvno"].ToString());

                        hometxDt = GetEtaxChangeDisPlayTable(hometxDt).Copy();

                        SetEtaxPrintTable(hometxDt);

                        PaperPrint(hometxDt);
                    }


                    if (MessageBox.Show("프로그램 내부용 세금계산서를 생성하시겠습니까?" +
                                        "\n\n※ 세금계산서 합계표에 취합하기 위해선 국세청용 외에 내부용 계산서도 필요합니다.", "확인", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        // Only the minus internal copy is saved, as for contract cancel.
                        if (SaveAutoMinusTax(dtOriginal) == false)
                        {
                            MessageBox.Show("(-)세금계산서 임의등록시 오류가 발생하였습니다!", "확인");
                        }
                    }
                }
                
            }


            // The closing message and point refresh run only when a bill was published.
            if (bREtSt)
            {
                MessageBox.Show("수정세금계산서 접수를 완료하였습니다.", "확인");

                #region ▶▶▶▶▶ 91번째 교훈 - 무조건조회

                // A failed balance read shows 0 without a message.
                Int64 money = 0;

                if (!PhpBridgeDialog.GetCurTotalPoint(Owner, ModETax_OpenNet.OPNET_GetUserID(), out money, false))
                {
                    money = 0;
                }
                // The new balance is written to the same header box that Refresh_BasicDate fills.
                txtPoint.Text = money.ToString("#.##0");

                #endregion
            }

            // The list is queried again so the new amendment rows appear. Early returns above skip
            // this.
            RefreshSheet();
        }
        #endregion
    }
}
