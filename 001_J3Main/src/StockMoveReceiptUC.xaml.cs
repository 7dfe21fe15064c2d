/*
 * Lists stock-move rows from the table named in m_table1M, joined to storehouses, offices,
 * products, categories and the creating employee, and lets the user give them deal numbers, cancel
 * those numbers, print them as receipts or mail them as a PDF. The two radio buttons split the
 * view: rdoPrnStand shows rows whose dealnum is empty, and rdoPrnTake shows rows that already have
 * one. DataQuery builds the SQL through GetSelectSql, keeps the result in m_dtTable and binds it
 * to dataGrid1. The publish, print-settings and email buttons open a ReceiptOptionWindow, and
 * ReceiptOptionResult routes its result to ReceiptPrint, ReceiptPublish, sendEmail or
 * ReceiptPublishCancel. Those work on the selected grid rows, grouped by deal number, date and the
 * four office and storehouse codes; publishing and cancelling write dealnum back by nidx, flag an
 * open StockMoveManageUC and query again.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using DevExpress.Data;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Printing;
using J3Main.BaseClasses;
using J3Main.DbObject;
using J3Main.Modules;
using MjLib;
using MjWpfForms;
using MjWpfForms.Email;
using MjWpfControls;

namespace J3Main
{
    /// <summary>
    /// StockMoveReceiptUC.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class StockMoveReceiptUC : MdiChildCommon
    {
        #region ********** 클래스 멤버변수
        /// <summary>
        /// Result of the last DataQuery, or null before the first one. Publish, cancel and email
        /// test it for null to tell whether a query has run. DataQuery disposes the old table
        /// before it replaces this one.
        /// </summary>
        private DataTable m_dtTable = null;
        /// <summary>
        /// Form and grid settings loaded in the constructor; the form settings are handed to
        /// LoadedCommon on load and to ClosingCommon on close.
        /// </summary>
        private IConfigManager m_cfgForm, m_cfgGrid;

        /// <summary>
        /// Values preset by the caller. A non-empty m_tradeDate is parsed with DateTime.Parse into
        /// both ends of the date range, so it must be in a format that DateTime.Parse accepts.
        /// </summary>
        private string m_tradeDate = "", m_dealnum = "";
        /// <summary>
        /// m_isPrint picks the starting radio button (true opens the issued view). When m_isCreated
        /// is false, the first query that returns rows selects every row and starts Publish on its
        /// own; after that it is set back to true.
        /// </summary>
        private bool m_isPrint = false, m_isCreated = true;

        /// <summary>
        /// Table name placed into the SELECT in GetSelectSql, the UPDATE statements, and the
        /// max-number lookup in AssignDealNum, so all three work on the same table.
        /// </summary>
        private string m_table1M = "";
        /// <summary>
        /// Preset out/in office and out/in storehouse codes. ContentRendered applies them to the
        /// filter combos only when the outgoing office code is non-empty; DataQuery clears them
        /// after the automatic publish.
        /// </summary>
        private string m_iOCODE_o = "", m_iOCODE_i = "", m_iSCODE_o = "", m_iSCODE_i = "";
        /// <summary>
        /// Option source for printing and email. It is replaced with a new instance at the start of
        /// ReceiptPrint and sendEmail, and GetPrintData, GetProductInfo and CalPrintProductCount
        /// read it, so those three must run only after one of those two has set it.
        /// </summary>
        private ReceiptOptionWindow m_receiptOptions;
        #endregion ********** 클래스 멤버변수 End
        #region ********** 프로젝트 세팅 **********
        /// <summary>
        /// Every parameter is optional, so the screen can be opened empty or preset by another
        /// screen with a date, a route, the issued view or an automatic publish.
        /// </summary>
        public StockMoveReceiptUC(string _tradeDate = "", string _iOCODE_o = "", string _iOCODE_i = "", string _iSCODE_o = "", string _iSCODE_i = "", string _dealnum = ""
            , bool _isPrint = false, bool _isCreated = true)
        {
            InitializeComponent();
            this.Title = "출고명세표";

            // Settings are keyed by the runtime type name, and the grid settings hang off the form
            // settings' ID, so the form settings must load first.
            m_cfgForm = GMod.GetUserConfig(this.GetType().Name);
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());

            m_table1M = "stock_move";

            m_iOCODE_o = _iOCODE_o;
            m_iOCODE_i = _iOCODE_i;
            m_iSCODE_o = _iSCODE_o;
            m_iSCODE_i = _iSCODE_i;

            m_tradeDate = _tradeDate;
            m_dealnum = _dealnum;
            m_isPrint = _isPrint;
            m_isCreated = _isCreated;
        }
        #endregion ********** 프로젝트 세팅 End **********
        #region ********** 폼 이벤트 **********
        /// <summary>
        /// Runs InitControls; if the common load step fails, the screen closes before any combo is
        /// filled.
        /// </summary>
        private void MdiChildCommon_Loaded(object sender, RoutedEventArgs e)
        {
            if (!InitControls())
                this.Close();
        }
        /// <summary>
        /// Checks the view/use right only after rendering. Without it the screen closes before the
        /// preset filters are applied or any query runs.
        /// </summary>
        private void MdiChildCommon_ContentRendered(object sender, EventArgs e)
        {
            if (GVar.Auth.CheckAuth(this.GetType().Name, J3Main.DbObject.AuthorityType.VIEW_OR_USE, false, true) == false)
            {
                Close();
                return;
            }

            // Presets apply only when the outgoing office was passed in; the other three codes are
            // set even if they are empty.
            if (m_iOCODE_o != null && !m_iOCODE_o.Equals(string.Empty))
            {
                // Each office is set before its storehouse. The office SelectionChanged handler
                // refills that side's storehouse combo, so the storehouse value then lands in the
                // list for the chosen office.
                cmbOffice_out.SelectedValue = m_iOCODE_o;
                cmbOffice_in.SelectedValue = m_iOCODE_i;
                cmbStoreHouses_out.SelectedValue = m_iSCODE_o;
                cmbStoreHouses_in.SelectedValue = m_iSCODE_i;

                // PerformClick goes through btnQuery_Click, so a preset opening queries at once
                // and, if m_isCreated is false, goes on to auto-publish.
                ControlsUtil.PerformClick(btnQuery);
            }
            dtpDate.Focus();
        }
        private void MdiChildCommon_Closing(object sender, DevExpress.Xpf.Docking.Base.ItemCancelEventArgs e)
        {
            ClosingCommon(m_cfgForm);
            dataGrid1.MjSaveLayout();
        }
        /// <summary>
        /// Shortcut keys act only with no modifier held: F7 publish, F4 cancel publish, F8 Excel,
        /// F9 print settings, F5 query, Esc close. Each shortcut goes through its button's click
        /// handler, so that handler's checks still apply, and Handled stops the key from reaching
        /// other controls.
        /// </summary>
        private void MdiChildCommon_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Key.F7 == e.Key && e.KeyboardDevice.Modifiers == ModifierKeys.None)
            {
                ControlsUtil.PerformClick(btnPublish);
                e.Handled = true;
            }
            if (Key.F4 == e.Key && e.KeyboardDevice.Modifiers == ModifierKeys.None)
            {
                ControlsUtil.PerformClick(btnCancelPublish);
                e.Handled = true;
            }
            if (Key.F8 == e.Key && e.KeyboardDevice.Modifiers == ModifierKeys.None)
            {
                ControlsUtil.PerformClick(btnExcel);
                e.Handled = true;
            }
            if (Key.F9 == e.Key && e.KeyboardDevice.Modifiers == ModifierKeys.None)
            {
                ControlsUtil.PerformClick(btnPrintSettings);
                e.Handled = true;
            }
            if (Key.F5 == e.Key && e.KeyboardDevice.Modifiers == ModifierKeys.None)
            {
                ControlsUtil.PerformClick(btnQuery);
                e.Handled = true;
            }
            if (Key.Escape == e.Key && e.KeyboardDevice.Modifiers == ModifierKeys.None)
            {
                ControlsUtil.PerformClick(btnClose);
                e.Handled = true;
            }
        }
        #endregion ********** 폼 이벤트 End **********
        #region ********** 버튼 이벤트 **********
        /// <summary>
        /// 발행 버튼 이벤트
        /// </summary>
        private void Publish()
        {
            // Label used in the messages: the pending wording in the pending view, the issued
            // wording otherwise.
            string title = rdoPrnStand.IsChecked == true ? "발행대기건" : "발행내역건";

            // A null table means no query has run yet. A query that returned zero rows passes this
            // test but leaves nothing to select, so the next check stops it instead.
            if (m_dtTable == null)
            {
                MsgBox.ShowInformation(string.Format("{0}이 조회되지 않았습니다!", title));
                return;
            }
            if (dataGrid1.SelectedItems.Count == 0)
            {
                MsgBox.ShowInformation(string.Format("{0}이 선택되지 않았습니다.", title));
                return;
            }

            //프린터 확인
            Int32 countPrinter = new System.Printing.PrintServer().GetPrintQueues().Count();
            // Counts the print queues on the local print server, and stops here when none is
            // installed, before any dialog opens.
            if (countPrinter == 0)
            {
                MsgBox.ShowInformation("내 컴퓨터에 설치된 프린터를 찾을 수 없습니다.");
                return;
            }

            // The dialog is told which view is active; in the issued view isPrint is true.
            bool isPrint = rdoPrnTake.IsChecked == true;
            // After OK, the dialog's m_Result decides the action. PUBLISH_PRINT prints first and,
            // in the pending view, publishes once the preview is accepted.
            ReceiptOptionWindow dlg = new ReceiptOptionWindow(ReceiptManageUC.Mode.PUBLISH, isPrint);
            dlg.Owner = this.Owner;
            if (dlg.ShowDialog() == true)
                ReceiptOptionResult(dlg.m_Result);
        }
        private void btnPublish_Click(object sender, RoutedEventArgs e)
        {
            Publish();
        }
        /// <summary>
        /// 발행취소 버튼 이벤트
        /// </summary>
        private void btnCancelPublish_Click(object sender, RoutedEventArgs e)
        {
            // Cancelling needs the delete right, which is checked before any selection test.
            if (GVar.Auth.CheckAuth(this.GetType().Name, J3Main.DbObject.AuthorityType.DEL, false, true) == false)
                return;

            if (m_dtTable == null)
            {
                MsgBox.ShowInformation("발행취소 내역이 선택되지 않았습니다.");
                return;
            }
            if (dataGrid1.SelectedItems.Count == 0)
            {
                MsgBox.ShowInformation("발행취소할 자료를 선택하여 주십시오!");
            }
            else
            {
                // ReceiptPublishCancel still asks for confirmation before it writes anything.
                ReceiptPublishCancel();
            }
        }
        /// <summary>
        /// 메일 전송 버튼 이벤트
        /// </summary>
        private void btnSendEmail_Click(object sender, RoutedEventArgs e)
        {
            // Stops with a message when no query has run or nothing is selected.
            if (!IsValidSendEmail())
                return;

            // 프린트옵션필터 화면 실행시 프린트 종류 설정
            bool isPrint = rdoPrnTake.IsChecked == true;

            // Opens the option dialog in email mode; an EMAIL_SEND result runs sendEmail, which
            // checks the selection again.
            ReceiptOptionWindow dlg = new ReceiptOptionWindow(ReceiptManageUC.Mode.SEND_EMAIL, isPrint);
            dlg.Owner = this.Owner;

            if (dlg.ShowDialog() == true)
                ReceiptOptionResult(dlg.m_Result);
        }
        /// <summary>
        /// 엑셀 버튼 이벤트
        /// </summary>
        private void btnExcel_Click(object sender, RoutedEventArgs e)
        {
            GMod.ExportToExcel(dataGrid1);
        }
        /// <summary>
        /// 인쇄환경설정 버튼 이벤트
        /// </summary>
        private void btnPrintSettings_Click(object sender, RoutedEventArgs e)
        {
            // Print settings open the same option dialog. Its result is routed like the others, so
            // choosing an action here runs it on the current selection.
            bool isPrint = rdoPrnTake.IsChecked == true;

            ReceiptOptionWindow dlg = new ReceiptOptionWindow(ReceiptManageUC.Mode.PRINT_SETTINGS, isPrint);
            dlg.Owner = this.Owner;

            if (dlg.ShowDialog() == true)
                ReceiptOptionResult(dlg.m_Result);
        }
        /// <summary>
        /// 조회 버튼 이벤트
        /// </summary>
        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            DataQuery();
        }
        /// <summary>
        /// 닫기 버튼 이벤트
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        #endregion ********** 버튼 이벤트 ***********
        #region ********** 라디오 버튼 이벤트 **********
        /// <summary>
        /// Pending view: hides and disables cancel publish, because pending rows have no deal
        /// number to cancel. Then sets the panel colour and queries again.
        /// </summary>
        private void rdoPrnStand_Click(object sender, RoutedEventArgs e)
        {
            // 발행취소 버튼 비활성화
            btnCancelPublish.IsEnabled = false;
            btnCancelPublish.Visibility = System.Windows.Visibility.Collapsed;

            // 배경색
            ControlsUtil.SetDocumentPanelBackground(backPanel, BizMode.SALE);

            // Switching views queries again at once, because the WHERE clause differs between the
            // two views.
            ControlsUtil.PerformClick(btnQuery);
        }
        /// <summary>
        /// Issued view: shows cancel publish, sets the other panel colour and queries again.
        /// </summary>
        private void rdoPrnTake_Click(object sender, RoutedEventArgs e)
        {
            // 발행취소 버튼 활성화
            btnCancelPublish.IsEnabled = true;
            btnCancelPublish.Visibility = System.Windows.Visibility.Visible;

            // 배경색
            ControlsUtil.SetDocumentPanelBackground(backPanel, BizMode.BUY);

            ControlsUtil.PerformClick(btnQuery);
        }
        #endregion ********** 라디오 버튼 이벤트 End **********
        #region ********** 체크박스 이벤트 **********
        private void chkContainReturns_Click(object sender, RoutedEventArgs e)
        {
            // A RoutedEventArgs built without a routed event carries a null RoutedEvent; such
            // calls are ignored, and only real clicks query again.
            if (e.RoutedEvent == null) return;
            ControlsUtil.PerformClick(btnQuery);
        }
        private void chkCustomerSearch_Click(object sender, RoutedEventArgs e)
        {
            if (e.RoutedEvent == null) return;
            ControlsUtil.PerformClick(btnQuery);
        }
        #endregion ********** 체크박스 이벤트 End **********
        #region ********** 사용자 정의 함수 **********
        /// <summary>
        /// 초기 컨트롤 정보 설정
        /// </summary>
        /// <returns></returns>
        private bool InitControls()
        {
            // LoadedCommon must succeed first; on false the caller closes the screen.
            if (!this.LoadedCommon(m_cfgForm))
                return false;

            // 상품분류
            FillComboBoxUtil.Fill(this.cmbProductCategory, ProductCategoryTable.GetFillComboBoxData(true), FillComboBoxUtil.TopItemType.ALL);

            // 입고사무소
            FillComboBoxUtil.Fill(cmbOffice_in, OfficesTable.GetFillComboBoxData(false), FillComboBoxUtil.TopItemType.ALL);

            // 출고사무소
            FillComboBoxUtil.Fill(cmbOffice_out, OfficesTable.GetFillComboBoxData(false), FillComboBoxUtil.TopItemType.ALL, GVar.LoginUser.OfficeCode);

            // 입고창고
            FillComboBoxUtil.Fill(this.cmbStoreHouses_in, StoreHousesTable.GetFillComboBoxData(int.Parse(cmbOffice_in.SelectedValue.ToString())), FillComboBoxUtil.TopItemType.ALL);

            // 출고창고
            FillComboBoxUtil.Fill(this.cmbStoreHouses_out, StoreHousesTable.GetFillComboBoxData(GVar.LoginUser.OfficeCode), FillComboBoxUtil.TopItemType.ALL);

            // Box and piece quantity columns are shown only when box units are in use; InitSpread
            // adds their summaries under the same flag.
            if (GVar.IsBoxUse)
            {
                dataGrid1.SetColumnHidden("qty_box", false);
                dataGrid1.SetColumnHidden("qty_ea", false);
            }
            else
            {
                dataGrid1.SetColumnHidden("qty_box", true);
                dataGrid1.SetColumnHidden("qty_ea", true);
            }

            // Grid setup runs after the combos are filled. InitControlsDetail then applies the
            // preset date and view without raising Click, so no query runs from here.
            InitSpread();
            InitControlsDetail();

            return true;
        }
        /// <summary>
        /// 그리드 컬럼셋팅
        /// </summary>
        private void InitSpread()
        {
            // Applies the shared grid style with group row counts shown, then the quantity format
            // and sums, using the configured number of decimal places.
            this.dataGrid1.SetMjStyle(this.m_cfgGrid, this, MjDataGrid.MjDataGridStyle.DEFAULT | MjDataGrid.MjDataGridStyle.GROUP_CNT_VISIBLE);

            this.dataGrid1.SetColumnTypeNumber("qty", GVar.ConfigDB.OptQtyDecNum);
            this.dataGrid1.AddGroupSummary("qty", GVar.ConfigDB.OptQtyDecNum);
            this.dataGrid1.AddTotalSummary("qty", GVar.ConfigDB.OptQtyDecNum);

            if (GVar.IsBoxUse)
            {
                this.dataGrid1.AddGroupSummary("qty_box", GVar.ConfigDB.OptQtyDecNum);
                this.dataGrid1.AddGroupSummary("qty_ea", GVar.ConfigDB.OptQtyDecNum);
                this.dataGrid1.AddTotalSummary("qty_box", GVar.ConfigDB.OptQtyDecNum);
                this.dataGrid1.AddTotalSummary("qty_ea", GVar.ConfigDB.OptQtyDecNum);
            }
        }
        /// <summary>
        /// 초기 컨트롤 세팅
        /// </summary>
        private void InitControlsDetail()
        {
            // The preset date fills both ends of the range, so the query covers that single day.
            if (!m_tradeDate.Equals(string.Empty))
            {
                dtpDate.SelectedDate1 = DateTime.Parse(m_tradeDate);
                dtpDate.SelectedDate2 = DateTime.Parse(m_tradeDate);
            }

            // Sets IsChecked directly, which raises no Click. The cancel button and panel colour
            // are therefore set here by hand, matching the radio click handlers.
            if (m_isPrint)
            {
                rdoPrnStand.IsChecked = false;
                rdoPrnTake.IsChecked = true;

                btnCancelPublish.IsEnabled = true;
                btnCancelPublish.Visibility = Visibility.Visible;

                // 배경색
                ControlsUtil.SetDocumentPanelBackground(backPanel, BizMode.BUY);
            }
            else
            {
                rdoPrnStand.IsChecked = true;
                rdoPrnTake.IsChecked = false;

                btnCancelPublish.IsEnabled = false;
                btnCancelPublish.Visibility = Visibility.Collapsed;

                // 배경색
                ControlsUtil.SetDocumentPanelBackground(backPanel, BizMode.SALE);
            }
        }
        /// <summary>
        /// 자료조회
        /// </summary>
        private void DataQuery()
        {
            // Clears the selection before rebinding, so rows selected in the previous result are
            // not carried over.
            this.dataGrid1.SelectedItems.Clear();

            string sql = string.Empty;
            sql = GetSelectSql();
            // Sorting by dealnum first puts rows with the same deal number together; nidx comes
            // last, which keeps each route's rows in row order.
            sql += " ORDER BY a.dealnum, a.dealdate, a.oname_o, a.sname_o, a.oname_i, a.sname_i, a.nidx";
            // The previous table is disposed before it is replaced; dataGrid1 is rebound to the
            // new one just below.
            if (m_dtTable != null) m_dtTable.Dispose();
            m_dtTable = GVar.Db.GetDataTable(sql);
            GVar.Db.CreateTablePrimaryKey(m_dtTable, new string[] { "mkey" });

            // 그리드
            dataGrid1.ItemsSource = m_dtTable;
            // Grouping from the previous view is cleared first, since the two views group on
            // different columns.
            dataGrid1.ClearGrouping();

            // With no rows, the message shows and the method returns before any grouping and
            // before the automatic publish, so m_isCreated stays false until a query returns rows.
            if (m_dtTable.Rows.Count == 0)
            {
                FloatMsg.Show(Properties.Resources.MSG_ROWS_ZERO, this);
                return;
            }

            // 그룹
            if (rdoPrnStand.IsChecked == true)
            {
                // Pending rows are grouped by date, then by the route text ocode_scode built in
                // the SQL, so each group matches one future receipt.
                this.dataGrid1.Columns["dealdate"].GroupIndex = 0;
                this.dataGrid1.Columns["ocode_scode"].GroupIndex = 1;
            }
            else
            {
                // Issued rows are grouped by deal number, one group per issued receipt.
                this.dataGrid1.Columns["dealnum"].GroupIndex = 0;
            }

            this.dataGrid1.ExpandAllGroups();
            this.dataGrid1.View.Focus();

            // Automatic publish requested by the caller: select every row, reset the preset state,
            // then run the normal Publish path with its dialog.
            if (!m_isCreated)
            {
                // Selection is batched between BeginSelection and EndSelection so it is applied in
                // one step.
                this.dataGrid1.BeginSelection();
                this.dataGrid1.SelectAll();
                this.dataGrid1.EndSelection();

                // 2번 발행 방지
                m_isCreated = true;
                m_dealnum = "";

                m_iOCODE_o = "";
                m_iOCODE_i = "";
                m_iSCODE_o = "";
                m_iSCODE_i = "";

                // Publish still checks for a printer and waits for the option dialog, so the user
                // can stop it there.
                Publish();
            }
        }
        /// <summary>
        /// 쿼리문 생성
        /// </summary>
        private string GetSelectSql()
        {
            string _sql = string.Empty;

            // The outer SELECT wraps the whole filtered query and adds the mkey column, with the
            // value 0 in every row.
            _sql = "SELECT 0 AS mkey, a.* FROM (";

            // Each side of the move has its own office and storehouse aliases: _o for outgoing and
            // _i for incoming.
            _sql += "SELECT a.dealdate, a.ocode_i, a.scode_i, d_i.name AS sname_i, e_i.comp_name AS oname_i";
            _sql += " ,a.ocode_o, a.scode_o, d_o.name AS sname_o, e_o.comp_name AS oname_o, a.dealnum";
            _sql += " ,a.qty, a.nidx, a.remarks, g.name AS uname";
            _sql += ",b.name AS pname, b.norm AS pnorm, b.code AS prod_code, b.code1 AS prod_code1, b.code2 AS prod_code2, b.pce_bcode1 AS prod_bcode";
            _sql += ", b.unit AS prod_unit, b.remarks AS prod_remarks";
            _sql += ", a.qty_box, a.qty_ea";
            // Route text used for grouping in the pending view, in the form "[office] name[store]
            // name -> [office] name[store] name".
            _sql += ", CONCAT('[', a.ocode_o, '] ', e_o.comp_name, '[', a.scode_o, '] ', d_o.name, ' -> '";
            _sql += ", '[', a.ocode_i, '] ', e_i.comp_name, '[', a.scode_i, '] ', d_i.name) AS ocode_scode ";

            // All joins are inner joins, so a move appears only if both storehouses, both offices,
            // the product, a product_d row for that product at the outgoing office, the category
            // and the creating employee all exist.
            _sql += " FROM "
                + "((((((((" + m_table1M + " AS a"
                + " INNER JOIN storehouses AS d_o ON a.scode_o = d_o.code)"
                + " INNER JOIN storehouses AS d_i ON a.scode_i = d_i.code)"
                + " INNER JOIN offices AS e_o ON a.ocode_o = e_o.code)"
                + " INNER JOIN offices AS e_i ON a.ocode_i = e_i.code)"
                + " INNER JOIN product_m AS b ON a.pcode = b.code)"
                + " INNER JOIN product_d AS c ON b.code = c.pcode AND e_o.code = c.ocode)"
                + " INNER JOIN product_category AS f ON b.prod_cate_code = f.code)"
                + " INNER JOIN employees AS g ON g.code = a.data_creator)";

            string _where = string.Empty;
            // Every condition starts with " AND", which is removed later. Both branches add a date
            // condition, so _where is never empty by the time it is used.
            if (rdoPrnStand.IsChecked == true)
            {
                // Pending view: rows with a deal date in the chosen range and an empty dealnum.
                _where += string.Format(" AND a.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#", dtpDate.Text1, dtpDate.Text2);
                _where += " AND a.dealnum = ''";
            }
            else
            {
                // Issued view: dealnum begins with its date as yyMMdd. A range text like
                // yyyy-MM-dd loses its dashes (yyyyMMdd), and characters 2–7 give yyMMdd. This
                // needs at least eight characters after the dashes are removed.
                string fromDate = dtpDate.Text1.Replace("-", "");
                string toDate = dtpDate.Text2.Replace("-", "");
                fromDate = fromDate.Substring(2, 6);
                toDate = toDate.Substring(2, 6);

                // Both sides are fixed-width digit strings, so comparing the first six characters
                // of dealnum with BETWEEN orders them by date within one century.
                _where += string.Format(" AND ( LEFT(a.dealnum,6) BETWEEN '{0}' AND '{1}' )", fromDate, toDate);
            }

            // When the outgoing office combo is disabled and the incoming one is on its top "all"
            // item, rows are limited to moves in which the login office is either the sender or
            // the receiver.
            if (cmbOffice_out.IsEnabled == false && cmbOffice_in.SelectedIndex == 0)
            {
                _where += " AND ( a.ocode_o = " + GVar.LoginUser.OfficeCode.ToString() + " OR a.ocode_i = " + GVar.LoginUser.OfficeCode.ToString() + ")";
            }
            else
            {
                // Index 0 is the "all" item added by FillComboBoxUtil, so only a real choice adds
                // a filter.
                if (cmbOffice_out.SelectedIndex > 0)
                {
                    _where += " AND a.ocode_o = " + cmbOffice_out.SelectedValue;
                }
                if (cmbOffice_in.SelectedIndex > 0)
                {
                    _where += " AND a.ocode_i = " + cmbOffice_in.SelectedValue;
                }
            }
            // Storehouse filters apply in both cases above, including the login-office case.
            if (cmbStoreHouses_out.SelectedIndex > 0)
            {
                _where += " AND a.scode_o = " + cmbStoreHouses_out.SelectedValue;
            }
            if (cmbStoreHouses_in.SelectedIndex > 0)
            {
                _where += " AND a.scode_i = " + cmbStoreHouses_in.SelectedValue;
            }

            // A found product code overrides both the name and the category filter, so those two
            // apply only when no product was picked.
            if (GMod.ConvertToInt(fbProduct.Code) > 0)
            {
                _where += " AND a.pcode = " + fbProduct.Code;
            }
            else
            {
                if (fbProduct.Text != string.Empty)
                {
                    // Single quotes in the typed name are doubled. No wildcard is added, so the
                    // name must match the whole pattern unless the user types wildcards.
                    _where += " AND b.name LIKE '" + fbProduct.Text.Replace("'", "''") + "'";
                }
                if (cmbProductCategory.SelectedIndex > 0)
                {
                    // Category is a prefix match on code2, so choosing a parent category also
                    // takes in its subcategories.
                    _where += " AND f.code2 LIKE '" + cmbProductCategory.SelectedValue + "%'";
                }
            }

            if (_where != string.Empty)
            {
                // Substring(4) removes the leading " AND" (space plus three letters), leaving the
                // first condition right after WHERE.
                _sql += " WHERE " + _where.Substring(4);
            }

            // Closes the derived table that the outer SELECT reads from.
            _sql += " ) AS a";

            return _sql;
        }
        /// <summary>
        /// 출력옵션에 따른 분기처리
        /// </summary>
        private void ReceiptOptionResult(ReceiptOptionWindow.Result _result)
        {
            // Maps the option dialog's result to an action; every other result, including a
            // cancelled choice, does nothing.
            switch (_result)
            {
                case ReceiptOptionWindow.Result.PUBLISH_PRINT:
                    ReceiptPrint();
                    break;
                case ReceiptOptionWindow.Result.PUBLISH:
                    ReceiptPublish();
                    break;
                case ReceiptOptionWindow.Result.EMAIL_SEND:
                    sendEmail();
                    break;
                case ReceiptOptionWindow.Result.PUBLISH_CANCEL:
                    ReceiptPublishCancel();
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// 발행
        /// </summary>
        private void ReceiptPublish()
        {
            // The wait cursor is reset on every exit path below.
            this.Cursor = Cursors.Wait;

            // Grouping key: rows that match on all six columns get the same deal number. Here
            // dealnum is always empty (see the check below), so in practice rows group by date and
            // route.
            string[] keyField = new string[] { "dealnum", "dealdate", "ocode_o", "ocode_i", "scode_o", "scode_i" };
            List<KeyList> keyList = new List<KeyList>();
            string dealnum = string.Empty;
            string prevDealNum = string.Empty;

            // First pass: refuses the whole batch, with no message and no update, if any selected
            // row already has a deal number; otherwise it collects the distinct keys.
            foreach (DataRowView drView in dataGrid1.SelectedItems)
            {
                if (drView["dealnum"].ToString() != "")
                {
                    this.Cursor = Cursors.Arrow;
                    return;
                }

                // The date is compared as its string form, so rows group only when their ToString
                // output matches exactly.
                var sRowValue1 = drView.Row[keyField[0]].ToString();
                var sRowValue2 = drView.Row[keyField[1]].ToString();
                var iRowValue1 = Convert.ToInt32(drView.Row[keyField[2]].ToString());
                var iRowValue2 = Convert.ToInt32(drView.Row[keyField[3]].ToString());
                var iRowValue3 = Convert.ToInt32(drView.Row[keyField[4]].ToString());
                var iRowValue4 = Convert.ToInt32(drView.Row[keyField[5]].ToString());

                // Linear search keeps each key once. keyList keeps the order of the selected
                // items.
                if (!keyList.Exists(x => x.sKeyList1 == sRowValue1 && x.sKeyList2 == sRowValue2 && (x.iKeyList1 == iRowValue1 && x.iKeyList2 == iRowValue2 && x.iKeyList3 == iRowValue3 && x.iKeyList4 == iRowValue4)))
                {
                    keyList.Add(new KeyList { sKeyList1 = sRowValue1, sKeyList2 = sRowValue2, iKeyList1 = iRowValue1, iKeyList2 = iRowValue2, iKeyList3 = iRowValue3, iKeyList4 = iRowValue4});
                }
            }

            // Second pass: for each key, every selected row matching it is updated.
            for (int i = 0; i < keyList.Count; i++)
            {
                string workSheetCode = keyList[i].sKeyList1;
                string excuteDate = keyList[i].sKeyList2;
                int ocodeSMove = keyList[i].iKeyList1;
                int ocodeRMove = keyList[i].iKeyList2;
                int scodeSMove = keyList[i].iKeyList3;
                int scodeRMove = keyList[i].iKeyList4;

                foreach (DataRowView drView in dataGrid1.SelectedItems)
                {
                    DataRow dataRow = drView.Row;
                    string selectWorkSheetCode = dataRow[keyField[0]].ToString();
                    string selectExcuteDate = dataRow[keyField[1]].ToString();
                    int selectOcodeSMove = Convert.ToInt32(dataRow[keyField[2]]);
                    int selectOcodeRMove = Convert.ToInt32(dataRow[keyField[3]]);
                    int selectScodeSMove = Convert.ToInt32(dataRow[keyField[4]]);
                    int selectScodeRMove = Convert.ToInt32(dataRow[keyField[5]]);

                    if (workSheetCode == selectWorkSheetCode && excuteDate == selectExcuteDate
                        && ocodeSMove == selectOcodeSMove && ocodeRMove == selectOcodeRMove
                        && scodeSMove == selectScodeSMove && scodeRMove == selectScodeRMove)
                    {
                        // A new number is drawn only for the first matching row of each key. For
                        // keys K1 and K2: at K1, "" equals "" and N1 is assigned, and the other K1
                        // rows reuse N1. After the loop prevDealNum is N1, so the first K2 row
                        // finds dealnum equal to prevDealNum and draws N2.
                        if (dealnum == prevDealNum)
                        {
                            // 전표 번호를 부여한다.
                            dealnum = AssignDealNum(dataRow);
                        }

                        // DB Update
                        string _sql = string.Format(
                            "UPDATE {0} SET dealnum = {1}  WHERE nidx = {2}",
                            m_table1M,
                            dealnum,
                            dataRow["nidx"]);

                        // Each row is updated on its own and checked. On failure the method stops;
                        // rows already updated in this call keep their new number, since nothing
                        // here undoes them.
                        if (GVar.Db.ExecuteNonQuery(_sql) <= 0)
                        {
                            this.Cursor = Cursors.Arrow;
                            MsgBox.ShowError("발행 중 오류가 발생하였습니다.");
                            return;
                        }
                    }
                }

                // Records the number used by this key so that the next key's first row draws a
                // fresh one. AssignDealNum reads the maximum from the table, so N1's rows, already
                // written, make the next number on the same date N1's serial plus one.
                prevDealNum = dealnum;
            }

            this.Cursor = Cursors.Arrow;

            // Lets an open StockMoveManageUC know the data changed, before the view switches.
            SendDataChangedMsg();

            // Setting IsChecked raises no Click, so the event is raised by hand to run
            // rdoPrnTake_Click: the cancel button is shown, the colour is set and the issued view
            // is queried.
            rdoPrnTake.IsChecked = true;
            rdoPrnTake.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
        }
        /// <summary>
        /// 전표 번호를 부여한다.
        /// </summary>
        /// <param name="_dtRow"></param>
        /// <returns></returns>
        private string AssignDealNum(DataRow _dtRow)
        {
            // Deal number format: yyMMdd of the row's date, a four-digit daily serial, then the
            // login user's code as at least two digits.
            string _dealnum = string.Empty;
            string _data = string.Empty;

            // dealdate must hold a DateTime; the cast throws on DBNull or on any other type.
            DateTime _date = ((DateTime)_dtRow["dealdate"]);

            // Takes the largest existing dealnum with the same six-digit date prefix in the table,
            // whatever its user suffix, so the serial runs across all users for that date.
            _dealnum = GVar.Db.GetMaxData(m_table1M, "dealnum", " LEFT(dealnum,6) = " + _date.ToString("yyMMdd"));

            if (_dealnum == null || _dealnum == "")
            {
                // First number of the day: serial 0001, followed by the user code.
                _dealnum = _date.ToString("yyMMdd");

                //# 일별첫출고 #
                _dealnum += "0001";

                //# 담당자 #
                _dealnum += GVar.LoginUser.UserCode.ToString("D2");
            }
            else
            {
                // Characters 6–9 of the largest number are its serial. With YYMMDD0007 plus two
                // user digits as the maximum, the next is YYMMDD0008 plus the current user's
                // digits.
                _data = _dealnum.Substring(6, 4);
                int nextDailyNo = int.Parse(_data) + 1;


                // D4 pads to four digits; serial 9999 plus one gives "10000", five digits, and the
                // number gets one character longer.
                _data = nextDailyNo.ToString("D4");

                _dealnum = _date.ToString("yyMMdd");

                _dealnum += _data;

                //# 담당자 #
                _dealnum += GVar.LoginUser.UserCode.ToString("D2");
            }

            // The user code uses D2, so code 5 becomes "05", while a code of 100 or more adds a
            // third digit.
            return _dealnum;
        }
        /// <summary>
        /// 발행 취소
        /// </summary>
        private void ReceiptPublishCancel()
        {
            // Nothing is written unless the user answers Yes.
            if (MessageBox.Show("선택된 발행내역을 발행취소 하시겠습니까?", "확인", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) return;

            this.Cursor = Cursors.Wait;

            /// DB에 저장
            List<string> selectedList = new List<string>();
            // Distinct nidx values of the selected rows, each cleared once.
            foreach (DataRowView drView in dataGrid1.SelectedItems)
            {
                string sIdx = drView.Row["nidx"].ToString();
                if (!selectedList.Contains(sIdx))
                    selectedList.Add(sIdx);
            }

            // 발행취소
            for (int i = 0; i < selectedList.Count; i++)
            {
                // 발행취소 DB UPDATE
                string _sql = string.Format(
                    "UPDATE {0} SET dealnum = '' WHERE nidx = {1}",
                    m_table1M,
                    selectedList[i].ToString());

                // Each row's dealnum goes back to empty, which returns it to the pending view. On
                // failure the loop stops, and rows already cleared stay cleared.
                if (GVar.Db.ExecuteNonQuery(_sql) <= 0)
                {
                    this.Cursor = Cursors.Arrow;
                    MsgBox.ShowError("발행취소 중 오류가 발생하였습니다.");
                    return;
                }
            }

            this.Cursor = Cursors.Arrow;

            // Same notice to StockMoveManageUC as after publishing.
            SendDataChangedMsg();

            // Switches to the pending view and raises Click by hand so its handler hides the
            // cancel button and queries again.
            rdoPrnStand.IsChecked = true;
            rdoPrnStand.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
        }
        /// <summary>
        /// StockMoveManageUC에 데이터 변경 메세지를 보낸다
        /// </summary>
        private void SendDataChangedMsg()
        {
            // Tag used to find the panel: the type name followed by an underscore, with an empty
            // name part.
            string tagName = string.Format("{0}_", "StockMoveManageUC"); // MdiChildShow 의 탭 이름 : 형식명_Name
            // The false argument is passed to GetPanelByTagName; the result is null when no
            // StockMoveManageUC panel is found.
            StockMoveManageUC manageUC = ((MainWindow)Application.Current.MainWindow).GetPanelByTagName(tagName, false) as StockMoveManageUC;
            if (manageUC == null)   // 생성된 상태가 아니면 return
                return;

            // Only the state 0 is raised to 2; any other state is left alone, so a pending refresh
            // is not overwritten.
            if (manageUC.NeedRefreshState == 0)  // 새로고침이 필요 없는 상태면 발행/발행취소를 안내한다
                manageUC.NeedRefreshState = 2;
        }
        /// <summary>
        /// 메일 전송 가능 여부 체크
        /// </summary>
        private bool IsValidSendEmail()
        {
            // Shared by the email button and sendEmail, which checks again after the option dialog
            // closes.
            if (m_dtTable == null)
            {
                MsgBox.ShowInformation("발행내역이 조회되지 않았습니다!");
                return false;
            }
            if (dataGrid1.SelectedItems.Count == 0)
            {
                MsgBox.ShowInformation("메일 전송할 내역이 선택되지 않았습니다.");
                return false;
            }

            return true;
        }
        /// <summary>
        /// 이메일 전송
        /// </summary>
        private void sendEmail()
        {
            if (!IsValidSendEmail())
                return;

            // A fresh ReceiptOptionWindow supplies the option values; it is not shown here.
            m_receiptOptions = new ReceiptOptionWindow();

            // PDF이미지 구하기
            PrintPreviewWindow printPreviewDialog = new PrintPreviewWindow(true);
            printPreviewDialog.Owner = this.Owner;
            // The preview gets the printer name and is marked for mail, so it is used to render
            // pages for capture.
            printPreviewDialog.m_PrintName = m_receiptOptions.PrinterName;
            printPreviewDialog.m_sendMail = true;

            // Email always lays out 42 product lines per page, whatever paper type is set.
            List<ReceiptPrint.PrintData> printData = new List<ReceiptPrint.PrintData>();
            int count = 0;
            // Print 내용
            count = GetPrintData(printData, 42);

            //출력옵션에 따른 거래명세표 출력에서 요인 제거(금융정보 및 일반적 정보는 출력하지 않는다.)
            bool isUseNotice = m_receiptOptions.IsUseNotice;
            // The current option values are saved so they can be put back after rendering.
            bool isPrintBankbook = m_receiptOptions.IsPrintBankbook;
            bool isPrintPrice = m_receiptOptions.IsPrintPrice;
            bool isPrintAmount = m_receiptOptions.IsPrintAmount;
            bool isPrintSupplyPriceVat = m_receiptOptions.IsPrintSupplyPriceVat;

            // These five options are switched off while the receipt is rendered. GetPrintData has
            // already run by this point, so its page counts reflect the options as they were
            // before.
            m_receiptOptions.IsUseNotice = false;
            m_receiptOptions.IsPrintBankbook = false;
            m_receiptOptions.IsPrintPrice = false;
            m_receiptOptions.IsPrintAmount = false;
            m_receiptOptions.IsPrintSupplyPriceVat = false;


            // The page total and the per-group print data from GetPrintData go into the renderer.
            ReceiptPrint receiptPrint = new ReceiptPrint(m_receiptOptions, count, printData);
            // The renderer draws into the preview window's canvas; the second argument is passed
            // as given.
            receiptPrint.PrintRcpt(printPreviewDialog, 3);

            //출력옵션에 따른 거래명세표 출력으로 복귀
            m_receiptOptions.IsUseNotice = isUseNotice;
            // Restores the saved values so the shared option object keeps what it held before.
            m_receiptOptions.IsPrintBankbook = isPrintBankbook;
            m_receiptOptions.IsPrintPrice = isPrintPrice;
            m_receiptOptions.IsPrintAmount = isPrintAmount;
            m_receiptOptions.IsPrintSupplyPriceVat = isPrintSupplyPriceVat;

            // The canvas size is set before the preview opens for capture.
            printPreviewDialog.pageCanvas.RenderSize = new Size(1024, 768);

            // Capture runs only if the preview is confirmed.
            if (printPreviewDialog.ShowDialog() == true)
            {
                // Captures the pages as a PDF named after the first group's outgoing office name.
                // IsValidSendEmail ensured a selection, so printData holds at least one entry.
                string[] fileFullName = printPreviewDialog.CaptureCanvas(PrintPreviewWindow.PrintType.PDF, new int[] { printPreviewDialog.m_PageCount }, new string[] { printData[0].From.CompSn.ToString() });

                // An empty path means the conversion failed, and an error is shown.
                if (fileFullName[0] != string.Empty)
                {
                    // Opens the mail window with the PDF attached, using the app's mail settings
                    // and the login office name.
                    Window window = new SendEmailWindow(GVar.ConfigEmail, GVar.LoginUser.OfficeName, "", "", fileFullName[0], GVar.CRYPT_KEY);
                    window.Owner = Window.GetWindow(this);

                    this.Cursor = Cursors.Arrow;

                    if (window.ShowDialog() == true)
                    {
                        // After a sent mail, pending rows are published; rows in the issued view
                        // already have numbers.
                        if (rdoPrnStand.IsChecked == true)
                        {
                            ReceiptPublish();
                        }
                    }
                }
                else
                {
                    MsgBox.ShowError("거래명세표 PDF파일 변환에 실패하였습니다.");
                }
            }
        }
        /// <summary>
        /// 거래명세표 출력
        /// </summary>
        private void ReceiptPrint()
        {
            // Same fresh option source as in sendEmail, read for printer, preview, copies and
            // paper settings.
            m_receiptOptions = new ReceiptOptionWindow();

            PrintPreviewWindow printPreviewDialog = new PrintPreviewWindow(true);
            printPreviewDialog.Owner = this.Owner;
            printPreviewDialog.m_PrintName = m_receiptOptions.PrinterName;
            // These flags control whether the preview is skipped and whether two copies print.
            if(m_receiptOptions.IsSkipPreview)
            {
                printPreviewDialog.m_bPreviewSkip = true;
            }
            if (m_receiptOptions.IsPrintTwoSheet)
            {
                printPreviewDialog.m_bTwoCopy = true;
            }
            List<ReceiptPrint.PrintData> printData = new List<ReceiptPrint.PrintData>();
            int count = 0;
            // Print 내용
            switch (m_receiptOptions.PrintPapaerType)
            {
                // Paper types 0–3 use 15 product lines per page, 4–5 use 42 and 6–7 use 21. Any
                // other value leaves printData empty and count at 0.
                case 0:
                    count = GetPrintData(printData, 15);
                    break;
                case 1:
                    count = GetPrintData(printData, 15);
                    break;
                case 2:
                    count = GetPrintData(printData, 15);
                    break;
                case 3:
                    count = GetPrintData(printData, 15);
                    break;
                case 4:
                    count = GetPrintData(printData, 42);
                    break;
                case 5:
                    count = GetPrintData(printData, 42);
                    break;
                case 6:
                    count = GetPrintData(printData, 21);
                    break;
                case 7:
                    count = GetPrintData(printData, 21);
                    break;
            }

            //출력옵션에 따른 거래명세표 출력에서 요인 제거(금융정보 및 일반적 정보는 출력하지 않는다.)
            bool isUseNotice = m_receiptOptions.IsUseNotice;
            bool isPrintBankbook = m_receiptOptions.IsPrintBankbook;
            bool isPrintPrice = m_receiptOptions.IsPrintPrice;
            bool isPrintAmount = m_receiptOptions.IsPrintAmount;
            bool isPrintSupplyPriceVat = m_receiptOptions.IsPrintSupplyPriceVat;

            // Same temporary switch-off of notice, bank, price, amount and VAT lines as in
            // sendEmail, put back right after rendering.
            m_receiptOptions.IsUseNotice = false;
            m_receiptOptions.IsPrintBankbook = false;
            m_receiptOptions.IsPrintPrice = false;
            m_receiptOptions.IsPrintAmount = false;
            m_receiptOptions.IsPrintSupplyPriceVat = false;

            ReceiptPrint receiptPrint = new ReceiptPrint(m_receiptOptions, count, printData);
            // Renders with -1 as the second argument, where email passes 3.
            receiptPrint.PrintRcpt(printPreviewDialog, -1);

            //출력옵션에 따른 거래명세표 출력으로 복귀
            m_receiptOptions.IsUseNotice = isUseNotice;
            m_receiptOptions.IsPrintBankbook = isPrintBankbook;
            m_receiptOptions.IsPrintPrice = isPrintPrice;
            m_receiptOptions.IsPrintAmount = isPrintAmount;
            m_receiptOptions.IsPrintSupplyPriceVat = isPrintSupplyPriceVat;

            // PrintPreviewDialog 출력
            if (printPreviewDialog.ShowDialog() == true)
            {
                // In the pending view, an accepted print also publishes the printed rows, giving
                // them deal numbers.
                if (rdoPrnStand.IsChecked == true)
                {
                    ReceiptPublish();
                }
            }
        }
        /// <summary>
        /// 거래명세표 출력 정보 입력
        /// </summary>
        /// <param name="_row"></param>
        /// <returns></returns>
        private ReceiptPrint.ToInfo SetToInfo(DataRow _row, ReceiptPrint.ToInfo _Toinfo)
        {

            // The receiving side prints the incoming office name as CompSn and the incoming
            // storehouse name as CompName.
            _Toinfo.CompSn = _row["oname_i"].ToString();          // 사업장명
            _Toinfo.CompName = _row["sname_i"].ToString();             // 창고명

            return _Toinfo;
        }
        /// <summary>
        /// 거래명세표 출력 정보 입력
        /// </summary>
        /// <param name="row"></param>
        /// <returns></returns>
        private ReceiptPrint.FromInfo SetFromInfo(DataRow row, ReceiptPrint.FromInfo _FromInfo)
        {
            // The sending side uses the outgoing office and storehouse names in the same two
            // fields.
            _FromInfo.CompSn = row["oname_o"].ToString();       // 사업장명
            _FromInfo.CompName = row["sname_o"].ToString();
            return _FromInfo;
        }
        /// <summary>
        /// 영수증 출력 정보
        /// </summary>
        /// <returns></returns>
        private int GetPrintData(List<ReceiptPrint.PrintData> _printDataList, int _productLineNumber)
        {
            // Returns the total page count for all groups and adds one PrintData per group to
            // _printDataList.
            int totalPrintCount = 0;

            // Same six-column key as ReceiptPublish, but rows that already have numbers are
            // accepted here, so in the issued view each deal number prints as its own receipt.
            string[] keyField = new string[] { "dealnum", "dealdate", "ocode_o", "ocode_i", "scode_o", "scode_i" };

            List<KeyList> keyList = new List<KeyList>();

            // Collects distinct keys in selection order. Codes go through ToString and
            // Convert.ToInt32, so null codes would fail here.
            foreach (DataRowView drView in dataGrid1.SelectedItems)
            {
                var sRowValue1 = drView.Row[keyField[0]].ToString();
                var sRowValue2 = drView.Row[keyField[1]].ToString();
                var iRowValue1 = Convert.ToInt32(drView.Row[keyField[2]].ToString());
                var iRowValue2 = Convert.ToInt32(drView.Row[keyField[3]].ToString());
                var iRowValue3 = Convert.ToInt32(drView.Row[keyField[4]].ToString());
                var iRowValue4 = Convert.ToInt32(drView.Row[keyField[5]].ToString());

                if (!keyList.Exists(x => x.sKeyList1 == sRowValue1 && x.sKeyList2 == sRowValue2 && (x.iKeyList1 == iRowValue1 && x.iKeyList2 == iRowValue2 && x.iKeyList3 == iRowValue3 && x.iKeyList4 == iRowValue4)))
                {
                    keyList.Add(new KeyList { sKeyList1 = sRowValue1, sKeyList2 = sRowValue2, iKeyList1 = iRowValue1, iKeyList2 = iRowValue2, iKeyList3 = iRowValue3, iKeyList4 = iRowValue4 });
                }
            }

            for (int i = 0; i < keyList.Count; i++)
            {
                string workSheetCode = keyList[i].sKeyList1;
                string excuteDate = keyList[i].sKeyList2;
                int ocodeSMove = keyList[i].iKeyList1;
                int ocodeRMove = keyList[i].iKeyList2;
                int scodeSMove = keyList[i].iKeyList3;
                int scodeRMove = keyList[i].iKeyList4;

                // The header parts start null and are filled from the first matching row only.
                ReceiptPrint.FromInfo _FromInfo = null;
                ReceiptPrint.ToInfo _ToInfo = null;
                List<ReceiptPrint.ProductInfo> productList = new List<ReceiptPrint.ProductInfo>();
                ReceiptPrint.TotalInfo totalInfo = new ReceiptPrint.TotalInfo();
                string firstDate = string.Empty;
                string addDate = string.Empty;
                string firstDealNum = string.Empty;
                string addDealNum = string.Empty;
                string etcRemarks = string.Empty;

                // Scans the whole selection for each key, so the rows of one group can be spread
                // anywhere in the selection.
                foreach (DataRowView drView in dataGrid1.SelectedItems)
                {
                    DataRow dataRow = drView.Row;
                    string selectWorkSheetCode = dataRow[keyField[0]].ToString();
                    string selectExcuteDate = dataRow[keyField[1]].ToString();
                    int selectOcodeSMove = Convert.ToInt32(dataRow[keyField[2]].ToString());
                    int selectOcodeRMove = Convert.ToInt32(dataRow[keyField[3]].ToString());
                    int selectScodeSMove = Convert.ToInt32(dataRow[keyField[4]].ToString());
                    int selectScodeRMove = Convert.ToInt32(dataRow[keyField[5]].ToString());

                    if (workSheetCode == selectWorkSheetCode
                        && excuteDate == selectExcuteDate
                        && ocodeSMove == selectOcodeSMove
                        && ocodeRMove == selectOcodeRMove
                        && scodeSMove == selectScodeSMove
                        && scodeRMove == selectScodeRMove)
                    {

                        // Sender and receiver come from the first row of the group; the key makes
                        // every row in the group share the same codes.
                        if (_FromInfo == null)
                        {
                            _FromInfo = new ReceiptPrint.FromInfo();
                            _FromInfo = SetFromInfo(dataRow, _FromInfo);
                        }
                        // The first date and first deal number are taken together with the
                        // receiver, from the same first row.
                        if (_ToInfo == null)
                        {
                            _ToInfo = new ReceiptPrint.ToInfo();
                            _ToInfo = SetToInfo(dataRow, _ToInfo);
                            firstDate = Convert.ToString(dataRow["dealdate"]);
                            firstDealNum = Convert.ToString(dataRow["dealnum"]);
                        }

                        // addDate and addDealNum end up with the last matching row's values, so a
                        // receipt carries its first and last date and number.
                        addDate = Convert.ToString(dataRow["dealdate"]);

                        // 영수증 출력 항목 리스트 및 정보 설정
                        addDealNum = Convert.ToString(dataRow["dealnum"]);

                        // Totals add every product line before any merging, so merging does not
                        // change them.
                        ReceiptPrint.ProductInfo productInfo = GetProductInfo(dataRow);
                        totalInfo.Dc += productInfo.Dc;
                        totalInfo.Qty += productInfo.Qty;
                        totalInfo.Amount += productInfo.Amount;
                        totalInfo.Vat += productInfo.Vat;
                        totalInfo.BoxQty += productInfo.BoxQty;
                        totalInfo.PceQty += productInfo.PceQty;

                        productList.Add(productInfo);
                    }
                }

                // 영수증 출력 합치기
                if (m_receiptOptions.IsPrintSameNorm)
                {
                    // Optional merge of lines with the same name, unit and price; it lowers the
                    // line count used for paging.
                    productList = GetMergeProductList(productList);
                }

                // 출력되는 상품수를 구한다.
                int iCalPrintProductCount = CalPrintProductCount(productList.Count, _productLineNumber, totalInfo);

                // Pages are the line count divided by lines per page, rounded up. For 20 products
                // at 15 per page plus one quantity-sum line: 21 lines, 21 / 15 = 1 with 6 left, so
                // 2 pages.
                int iProductPageCount = iCalPrintProductCount / _productLineNumber;

                if (iCalPrintProductCount % _productLineNumber != 0)
                {
                    iProductPageCount++;
                }

                // 출력정보 설정
                ReceiptPrint.PrintData printData = new ReceiptPrint.PrintData(m_receiptOptions, ocodeSMove.ToString(), iProductPageCount, _FromInfo, _ToInfo, productList, totalInfo, firstDate, addDate, firstDealNum, addDealNum, etcRemarks);
                // etcRemarks stays empty; the outgoing office code is passed as text.
                _printDataList.Add(printData);

                // The sum over all groups is the page total that the renderer receives.
                totalPrintCount += iProductPageCount;
            }

            return totalPrintCount;
        }
        /// <summary>
        /// 인쇄 정보 입력
        /// </summary>
        /// <param name="_row"></param>
        /// <returns></returns>
        private ReceiptPrint.ProductInfo GetProductInfo(DataRow _row)
        {
            int productCode = Convert.ToInt32(_row["prod_code"]);
            string productDate = Convert.ToString(_row["dealdate"]); // 날짜
            string productName = Convert.ToString(_row["pname"]);	// 제품명
            string productNorm = Convert.ToString(_row["pnorm"]);	// 규격
            string productUnit = Convert.ToString(_row["prod_unit"]);	// 단위
            double productQty = Convert.ToDouble(_row["qty"]);	// 수량
            double productBoxQty = Convert.ToDouble(_row["qty_box"]);	// 수량box
            double productPceQty = Convert.ToDouble(_row["qty_ea"]);	// 수량ea
            string productCode2 = string.Empty;

            // With barcode printing on, a code is appended after a space: type 0 uses the barcode
            // column, 1 uses code2 and 2 uses code1. Any other type adds nothing.
            if (m_receiptOptions.IsPrintBarcode)
            {
                // 바코드 percode
                switch (m_receiptOptions.PrintBarcodeType)
                {
                    case 0:
                        productCode2 += string.Format(" {0}", Convert.ToString(_row["prod_bcode"]));
                        break;
                    case 1:
                        productCode2 += string.Format(" {0}", Convert.ToString(_row["prod_code2"]));
                        break;
                    case 2:
                        productCode2 += string.Format(" {0}", Convert.ToString(_row["prod_code1"]));
                        break;

                }
            }

            // 규격 두번째줄
            int norm2Len = m_receiptOptions.NormLen2;
            // Cuts the norm to NormLen2 characters. For a length of 10, "ABCDEFGHIJKL" becomes
            // "ABCDEFGHIJ"; shorter norms are kept whole.
            if (norm2Len < productNorm.Length)
            {
                productNorm = productNorm.Substring(0, norm2Len);
            }

            // Price, amount and VAT are not passed in; they come from whatever the ProductInfo
            // constructor sets.
            ReceiptPrint.ProductInfo newProductInfo = new ReceiptPrint.ProductInfo(productCode, productDate, productCode2, productName, productNorm, productUnit, productQty, productBoxQty, productPceQty);

            return newProductInfo;
        }
        /// <summary>
        /// ProductInfoList 합치기
        /// 같은 품명, 같은 단위, 같은 단가일 경우 규격 합치고
        /// 수량, 금액 합친다.
        /// </summary>
        /// <param name="_productList"></param>
        /// <returns></returns>
        private List<ReceiptPrint.ProductInfo> GetMergeProductList(List<ReceiptPrint.ProductInfo> _productList)
        {
            // Builds the merged list in first-seen order.
            List<ReceiptPrint.ProductInfo> newProductList = new List<ReceiptPrint.ProductInfo>();

            // Each incoming line is compared with every line already kept. A line is kept only
            // when nothing matched, so the kept lines never share a name, unit and price, and at
            // most one merge happens per incoming line.
            for (int i = 0; i < _productList.Count; i++)
            {
                ReceiptPrint.ProductInfo newProductInfo = _productList[i];
                bool add = false;

                for (int idx = 0; idx < newProductList.Count; idx++)
                {
                    ReceiptPrint.ProductInfo returnProductInfo = newProductList[idx];

                    // Match rule: same name, same unit and equal price; code and norm may differ.
                    if (returnProductInfo.Name.Equals(newProductInfo.Name)
                        && returnProductInfo.Unit.Equals(newProductInfo.Unit)
                        && returnProductInfo.Price == newProductInfo.Price)
                    {
                        // A different product code adds its norm. Codes 1 with "S" and 2 with "M"
                        // give "S, M", while repeats of the same code only add quantity.
                        if (returnProductInfo.Code != newProductInfo.Code)
                            returnProductInfo.Norm += string.Format(", {0}", newProductInfo.Norm);   // 규격
                        returnProductInfo.Qty += newProductInfo.Qty;                            // 수량
                        returnProductInfo.Amount += newProductInfo.Amount;                      // 금액
                        returnProductInfo.Vat += newProductInfo.Vat;                            // 부가세

                        add = true;
                    }
                }

                // With no match, the line is kept as a new entry.
                if (!add)
                {
                    newProductList.Add(newProductInfo);
                }
            }

            return newProductList;
        }
        /// <summary>
        /// 출력되는 상품 수를 계산
        /// </summary>
        /// <returns></returns>
        private int CalPrintProductCount(int _productCount, int _productLineNumber, ReceiptPrint.TotalInfo _totalInfo)
        {
            // 페이지 출력 라인 설정
            int iProductCount = _productCount;

            // Counts extra lines beside the products on a page. Notice lines are added only when
            // the notice is on and non-empty: 3 on 15-line paper, 4 on 42-line and 2 on 21-line;
            // other line counts add none.
            if (m_receiptOptions.IsUseNotice && m_receiptOptions.Notice.Length != 0)
            {
                // 고정비용 + 비고 MAX 출력 3줄
                switch (_productLineNumber)
                {
                    case 15:
                        iProductCount += 3;
                        break;
                    case 42:
                        iProductCount += 4;
                        break;
                    case 21:
                        iProductCount += 2;
                        break;

                }
            }

            // A discount line is counted only when it is enabled and the total discount is
            // non-zero.
            if (m_receiptOptions.IsDcChangeTotal && _totalInfo.Dc != 0)
            {
                iProductCount += 1;
            }

            // The quantity-sum line counts whenever it is enabled.
            if (m_receiptOptions.IsPrintQntSum)
            {
                iProductCount += 1;
            }

            // A received-amount line counts only when it is enabled and the total is non-zero;
            // nothing in GetPrintData adds to Receive.
            if (m_receiptOptions.IsPrintReceive && _totalInfo.Receive != 0)
            {
                iProductCount += 1;
            }

            // The result is lines, not pages; GetPrintData divides it by the lines per page.
            return iProductCount;
        }
        #endregion ********** 사용자 정의 함수 End **********
        #region ********** 컨트롤 이벤트 **********
        /// <summary>
        /// cmbOffice_SelectionChanged
        /// </summary>
        private void cmbOffice_out_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // An empty RemovedItems means a first selection, as when FillComboBoxUtil fills the
            // list. InitControls fills the storehouse combos itself, so this handler acts only on
            // a real change.
            if (e.RemovedItems.Count == 0) return;
            // Refills the outgoing storehouse list for the chosen office; int.Parse needs a
            // numeric SelectedValue.
            FillComboBoxUtil.Fill(cmbStoreHouses_out, StoreHousesTable.GetFillComboBoxData(int.Parse(cmbOffice_out.SelectedValue.ToString())), FillComboBoxUtil.TopItemType.ALL);
        }
        /// <summary>
        /// cmbOffice_SelectionChanged
        /// </summary>
        private void cmbOffice_in_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Same guard and refill for the incoming side.
            if (e.RemovedItems.Count == 0) return;
            FillComboBoxUtil.Fill(cmbStoreHouses_in, StoreHousesTable.GetFillComboBoxData(int.Parse(cmbOffice_in.SelectedValue.ToString())), FillComboBoxUtil.TopItemType.ALL);
        }
        /// <summary>
        /// cmbStoreHouses_SelectionChanged
        /// </summary>
        private void cmbStoreHouses_out_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0) return;
        }
        /// <summary>
        /// cmbStoreHouses_SelectionChanged
        /// </summary>
        private void cmbStoreHouses_in_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0) return;
        }
        /// <summary>
        /// cmbProductCategory_SelectionChanged
        /// </summary>
        private void cmbProductCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0) return;
        }
        #endregion ********** 컨트롤 이벤트 End **********
        #region ********** FindBox 이벤트 핸들러 **********
        /// <summary>
        /// fbProduct_AfterFind
        /// </summary>
        private void fbProduct_AfterFind(object sender, bool succ)
        {
            // Unbinds the grid after a product search, so no rows show until the next query.
            // m_dtTable keeps the last result.
            dataGrid1.ItemsSource = null;
        }
        #endregion ********** FindBox 이벤트 핸들러 End **********
        #region ********** 상품분류 툴바 **********
        /// <summary>
        /// 상품분류 버튼 클릭 이벤트
        /// </summary>
        private void btnProduct_Click(object sender, RoutedEventArgs e)
        {
            Window parentWindow = this.Owner;
            // Opens the category popup in search mode, owned by this screen's owner.
            ProductCategoryPopUpWindow dlg = new ProductCategoryPopUpWindow(ProductCategoryPopUpWindow.ProductType.SEARCH);
            dlg.Owner = parentWindow;
            if (dlg.ShowDialog() == true)
            {
                // On OK the grid is unbound, as after a product search, until the next query.
                dataGrid1.ItemsSource = null;
            }
        }
        #endregion ********** 상품분류 툴바 End **********

        /// <summary>
        /// One grouping key, filled in keyField order: sKeyList1 is dealnum, sKeyList2 is the
        /// dealdate text, and iKeyList1–4 are ocode_o, ocode_i, scode_o and scode_i.
        /// </summary>
        public class KeyList
        {
            public string sKeyList1 { get; set; }
            public string sKeyList2 { get; set; }
            public int iKeyList1 { get; set; }
            public int iKeyList2 { get; set; }
            public int iKeyList3 { get; set; }
            public int iKeyList4 { get; set; }
        }
    }
}
