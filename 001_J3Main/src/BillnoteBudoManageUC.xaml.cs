/*
 * Lists receivable bills (billpart 1, not hidden) whose expiry date falls in a chosen range, and
 * lets the user mark selected bills as bounced (billstat 4) or revert bounced ones. Loading
 * restores the saved filters and radio mode from the per-form config, and the first query runs
 * only after the view permission check in ContentRendered. RefreshSheet rebuilds the SQL from the
 * controls, replaces m_dtTable and binds it to the grid. The save and delete buttons update each
 * selected bill, then Delete_Selected drops those rows from the local table, because their new
 * state no longer matches the current filter. The two radio buttons drive both the status filter
 * and, through Set_Form, which action button is enabled.
 */
namespace J3Main
{
    using DevExpress.Xpf.Docking.Base;
    using DevExpress.Xpf.Grid;
    using J3Main.DbObject;
    using J3Main.Modules;
    using J3Main.Properties;
    using MjLib;
    using MjWpfForms;
    using MjWpfControls;
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Data;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Controls.Primitives;


    /// <summary>
    /// BillnoteBudoManageUC
    /// </summary>
    /// 
    [DesignTimeVisible(false)]
    public partial class BillnoteBudoManageUC : MdiChildCommon
    {
        /// <summary>
        /// Only its KeyField is read, to name the column GetRowKey takes from a grid row.
        /// </summary>
        private BillnoteTable m_dbObject;
        /// <summary>
        /// Result of the last query. It stays null until RefreshSheet first runs, and the bounce
        /// and cancel handlers refuse to act while it is null. Each query disposes and replaces it.
        /// </summary>
        private DataTable m_dtTable = null;

        /// <summary>
        /// Per-form user settings, keyed by the class name. They hold cmbBilltype, rdoTake and
        /// rdoStand as strings, and their ID also keys the grid and find-setup settings.
        /// </summary>
        private IConfigManager m_cfgForm;
        private IConfigManager m_cfgGrid;
        /// <summary>
        /// Decides which columns the text in txtFind searches. Its GetSQL output is inserted into
        /// the WHERE clause as one bracketed condition.
        /// </summary>
        private FindSetupWindow m_FindSetupWindow;

        /// <summary>
        ///생성자
        /// </summary>
		public BillnoteBudoManageUC()
        {
            InitializeComponent();

            m_dbObject = new BillnoteTable(GVar.Db);
            m_cfgForm = GMod.GetUserConfig(GetType().Name);
            // m_cfgForm must be created first, because its ID keys both the grid settings and the
            // find-setup settings built here.
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());
            m_FindSetupWindow = new FindSetupWindow(GVar.Db.DataBaseKind, GMod.GetUserConfig(m_cfgForm.GetID() + "_FindSetup"));

        }


        private string m_Title_Name = string.Empty;


        #region 폼 관련 정의 및 메소드

        /// <summary>
        /// Window_Loaded
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // If the common load step fails, the form closes before any control is filled.
            if (!LoadedCommon(m_cfgForm)) { Close(); return; }

            // 달력 설정
            dtpDate.SelectedDate1 = dtpDate.SelectedDate1.AddDays(1d - dtpDate.SelectedDate1.Day);
            // The line above moves SelectedDate1 to day 1 of its month, and this line moves
            // SelectedDate2 to the last day of its month. For example, from day 15 of a 30-day
            // month, one month later is day 15 of the next month, and subtracting 15 days lands on
            // day 30.
            dtpDate.SelectedDate2 = dtpDate.SelectedDate2.AddMonths(1).AddDays(-dtpDate.SelectedDate2.AddMonths(1).Day);

            // 콤보박스에 값 추가하기
            FillComboBoxUtil.Fill(cmbOffice, OfficesTable.GetFillComboBoxData(false), FillComboBoxUtil.TopItemType.ALL, GVar.LoginUser.OfficeCode);
            // The bill type combo restores the last choice saved by cmbBilltype_SelectionChanged,
            // or "-1" when nothing was saved.
            FillComboBoxUtil.Fill(cmbBilltype, BillnoteTable.GetFillComboBoxData13(), FillComboBoxUtil.TopItemType.ALL, m_cfgForm.GetValue("cmbBilltype", "-1"));

            // Only the date part of this picker is written as outdate when bills are marked
            // bounced.
            dtpBudodate.DateTime = DateTime.Today;

            // Flags are stored as bool.ToString() text, so they are compared with true.ToString().
            // When neither flag is saved as true, this code checks neither radio button.
            if (m_cfgForm.GetValue("rdoTake", "False") == true.ToString()) { rdoTake.IsChecked = true; }
            if (m_cfgForm.GetValue("rdoStand", "False") == true.ToString()) { rdoStand.IsChecked = true; }
            // Runs before the first query so the enabled buttons match the restored mode.
            Set_Form();

            // Registers the bill number as a text field and the face amount as a numeric field for
            // the find text, both matched with CONTAINS.
            m_FindSetupWindow.AddA("a.code", "어음번호", FindSetupWindow.OperatorType.CONTAINS);
            m_FindSetupWindow.AddN("a.amount", "액면가", FindSetupWindow.OperatorType.CONTAINS);

            m_FindSetupWindow.LoadRecentSetting();
            m_FindSetupWindow.Owner = this.Owner;

            // Grid styling is applied last, after the find fields are set up.
            InitSpread();
        }


        private void InitSpread()
        {
            // Applies the saved grid layout. The amount column shows the number of decimals set in
            // OptPriceDecNum.
            dataGrid1.SetMjStyle(m_cfgGrid, this);

            // 금액칼럼 숫자설정
            dataGrid1.SetColumnTypeNumber("amount", GVar.ConfigDB.OptPriceDecNum);
        }

        /// <summary>
        /// Window_ContentRendered
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // The view permission is checked here rather than in Loaded; without it the form
            // closes before any data is queried.
            if (!GVar.Auth.CheckAuth(GetType().Name, AuthorityType.VIEW_OR_USE))
            {
                Close(); return;
            }

            // The first query goes through the query button's click event, the same path a user
            // click takes.
            btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }


        /// <summary>
        /// Window_Closing
        /// </summary>
        private void Window_Closing(object sender, ItemCancelEventArgs e)
        {
            // Saves the form settings first, then the grid layout, so both are restored the next
            // time the form opens.
            ClosingCommon(m_cfgForm);

            dataGrid1.MjSaveLayout();
        }

        /// <summary>
        /// Window_KeyDown
        /// </summary>
        private void Window_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Each shortcut acts only with no modifier keys held. With a modifier the handler
            // returns without setting Handled, so the key passes on. F2 marks bills bounced, F4
            // cancels a bounce, and F5, F7, F8 and Escape run query, print, Excel and close.
            switch (e.Key)
            {
                case Key.F2:                      //입력 처리
                    if (e.KeyboardDevice.Modifiers != ModifierKeys.None) return;
                    ControlsUtil.PerformClick(btnSave);
                    e.Handled = true;
                    break;

                case Key.F4:                      //삭제 처리
                    if (e.KeyboardDevice.Modifiers != ModifierKeys.None) return;
                    ControlsUtil.PerformClick(btnDel);
                    e.Handled = true;
                    break;


                case Key.F5:                        //조회
                    if (e.KeyboardDevice.Modifiers != ModifierKeys.None) return;
                    ControlsUtil.PerformClick(btnQuery);
                    e.Handled = true;
                    break;
                case Key.F7:                        //인쇄
                    if (e.KeyboardDevice.Modifiers != ModifierKeys.None) return;
                    ControlsUtil.PerformClick(btnPrint);
                    e.Handled = true;
                    break;
                case Key.F8:                        //엑셀
                    if (e.KeyboardDevice.Modifiers != ModifierKeys.None) return;
                    ControlsUtil.PerformClick(btnExcel);
                    e.Handled = true;
                    break;
                case Key.Escape:                  //나가기
                    if (e.KeyboardDevice.Modifiers != ModifierKeys.None) return;
                    ControlsUtil.PerformClick(btnClose);
                    e.Handled = true;
                    break;
                default:
                    break;
            }
        }
        #endregion 폼 관련 정의 및 메소드

        #region 버튼 클릭
        /// <summary>
        /// btnPrint_Click
        /// </summary>
        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            MjDataGridPrintContent mjcontent = new MjDataGridPrintContent();
            mjcontent.Header.Title = Title;
            mjcontent.Header.LeftText = GVar.LoginUser.OfficeName;
            // The header shows the expiry date range used by the current query.
            mjcontent.Header.CenterText = "( 만기일자 : " + dtpDate.Text1 + " ~ " + dtpDate.Text2 + ", 받을어음 )";
            mjcontent.IsLandscape = true;

            dataGrid1.PrintDialog(mjcontent);
        }

        /// <summary>
        /// btnExcel_Click
        /// </summary>
        private void btnExcel_Click(object sender, RoutedEventArgs e)
        {
            GMod.ExportToExcel(dataGrid1);
        }

        /// <summary>
        /// btnClose_Click
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// btnQuery_Click
        /// </summary>
        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            RefreshSheet();
        }
        #endregion 버튼 클릭

        #region 데이터 처리

        /// <summary>
        /// GetSqlSelect
        /// </summary>
        private string GetSqlSelect()
        {
            // Builds only the SELECT and FROM parts; RefreshSheet appends WHERE and ORDER BY.
            // Because of the INNER JOINs, a bill is left out when its type (category 13), status
            // (category 14), bank, customer, creator or updater has no matching row. The endorsee
            // (ccode2) is a LEFT JOIN, so back_name is null when it is missing.
            string temp = " SELECT ";

            temp += " a.code, a.ocode, a.billpart, ";
            temp += " a.billtype, b.name AS billtype_name, ";
            temp += " a.bankcode, c.bankalias AS bankname,";
            temp += " a.amount, a.publisher, a.issuedate, a.expiredate, ";
            temp += " a.backsign, a.ccode, ";
            temp += " d.comp_name AS deal_name,";
            temp += " a.dealdate, a.hidden, a.remarks, ";
            temp += " a.billstat, e.name AS billstat_name, ";
            temp += " a.ccode2, f.comp_name AS back_name, ";
            temp += " a.outdate, a.outamount, a.outbigo, ";
            temp += " a.data_created, ";
            temp += " a.data_creator, g.name AS data_creator_name, ";
            temp += " a.data_updated, ";
            temp += " a.data_updater, h.name AS data_updater_name";

            temp += " FROM billnote AS a";
            temp += " INNER JOIN code_dictionary AS b ON (a.billtype = b.code AND b.cate_code = 13)";
            temp += " INNER JOIN bank AS c ON a.bankcode = c.code";
            temp += " INNER JOIN customers AS d ON a.ccode = d.code";
            temp += " INNER JOIN code_dictionary AS e ON (a.billstat = e.code AND e.cate_code = 14)";
            temp += " LEFT JOIN customers AS f ON a.ccode2 = f.code";
            temp += " INNER JOIN employees AS g ON a.data_creator=g.code";
            temp += " INNER JOIN employees AS h ON a.data_updater=h.code";

            return temp;
        }


        # region 어음 현황 조회

        /// <summary>
        /// RefreshSheet
        /// </summary>
        private void RefreshSheet()
        {
            // Clears the old selection before the grid is rebound to a new table.
            dataGrid1.SelectedItems.Clear();

            //조회
            string strSql = GetSqlSelect();

            // Every condition below starts with a four-character " AND" or " and". The expiry
            // condition is always added, so strWhere is never empty.
            string strWhere = string.Empty;
            // Index 0 is the ALL item added by FillComboBoxUtil, so only a real office selection
            // filters.
            if (cmbOffice.SelectedIndex > 0)
            {
                strWhere += string.Format(" AND a.ocode = {0}", cmbOffice.SelectedValue);
            }

            if (cmbBilltype.SelectedIndex > 0)
            {
                strWhere += string.Format(" AND a.billtype = {0}", cmbBilltype.SelectedValue);
            }

            // The find text filters only when it is non-empty and at least one find field is
            // selected.
            if (txtFind.Text != string.Empty && m_FindSetupWindow.SelCount() > 0) strWhere += " AND (" + m_FindSetupWindow.GetSQL(txtFind.Text) + ")";


            // The range uses #-delimited date literals, and BETWEEN includes both end days.
            strWhere += string.Format(" and a.expiredate between #{0}# and #{1}#", dtpDate.Text1, dtpDate.Text2);

            // 받을어음만 조회
            strWhere += string.Format(" AND a.billpart = {0}", 1);

            // The bounced mode lists status 4. Any other state, including neither radio button
            // checked, lists status 0 or 2.
            if (rdoTake.IsChecked == true)
            {
                //부도 처리된 어음
                strWhere += string.Format(" AND a.billstat = {0} ", "4");
            }
            else
            {
                //받을 어음, 추심 어음
                strWhere += string.Format(" AND (a.billstat = {0} or a.billstat = {1})", "0", "2");
            }

            //숨김어음은 제외
            strWhere += string.Format(" AND a.hidden = {0}", "0");


            if (strWhere != string.Empty)
            {
                // Substring(4) strips the first leading " AND". For example, " AND a.billtype = 3
                // and a.expiredate …" becomes "WHERE a.billtype = 3 and a.expiredate …".
                strSql = strSql + " WHERE" + strWhere.Substring(4);
            }

            strSql += " ORDER BY a.code ";
            if (m_dtTable != null)
            {
                m_dtTable.Dispose();
            }

            m_dtTable = GVar.Db.GetDataTable(strSql, true);
            // A key on code lets Delete_Selected remove rows from this table by bill code.
            GVar.Db.CreateTablePrimaryKey(m_dtTable, new string[] { "code" });
            dataGrid1.ItemsSource = m_dtTable;

            // An empty result shows a message only when find text was given. An empty result
            // without find text stays silent.
            if (m_dtTable.Rows.Count == 0)
            {
                if (txtFind.Text != string.Empty)
                {
                    FloatMsg.Show(J3Main.Properties.Resources.MSG_ROWS_ZERO, this);
                }
            }

            if (m_dtTable.Rows.Count > 0)
            {
                dataGrid1.View.Focus();
            }
        }
        # endregion 어음 현황 조회


        #region 부도 처리

        /// <summary>
        /// btnSave_Click
        /// 부도자 처리
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Order of checks: input permission, a query has run, at least one row is selected,
            // then the user confirms.
            if (!GVar.Auth.CheckAuth(GetType().Name, AuthorityType.INPUT)) return;

            if (m_dtTable == null)
            {
                MessageBox.Show("부도처리할 데이터가 조회되지 않았습니다!", "확인");
                return;
            }
            if (dataGrid1.SelectedItems.Count == 0)
            {
                MessageBox.Show("부도처리할 데이터가 선택되지 않았습니다!", "확인");
                return;
            }

            if (MessageBox.Show("정말 부도처리를 하시겠습니까?", "확인", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
            {
                return;
            }

            // The cursor is reset after both outcomes. On failure the grid keeps all selected
            // rows, even though rows handled before the failing one are already updated in the
            // database.
            Cursor = System.Windows.Input.Cursors.Wait;
            if (ProcessBudo() == false)
            {
                FloatMsg.Show("부도처리시 오류가 발생하였습니다!", this);
            }
            else
            {
                FloatMsg.Show("부도처리를 완료하였습니다!", this);
                // Rows now in status 4 no longer match the status 0/2 filter, so they are removed
                // from the list without a new query.
                Delete_Selected();
            }
            Cursor = System.Windows.Input.Cursors.Arrow;
        }

        /// <summary>
        /// btnDel_Click
        /// </summary>
        private void btnDel_Click(object sender, RoutedEventArgs e)
        {
            // Cancelling a bounce requires delete permission, not input permission.
            if (!GVar.Auth.CheckAuth(GetType().Name, AuthorityType.DEL)) return;

            if (m_dtTable == null)
            {
                MessageBox.Show("부도취소할 데이터가 조회되지 않았습니다!", "확인");
                return;
            }
            if (dataGrid1.SelectedItems.Count == 0)
            {
                MessageBox.Show("부도취소할 데이터가 선택되지 않았습니다!", "확인");
                return;
            }


            if (MessageBox.Show("정말 부도취소를 하시겠습니까?", "확인", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
            {
                return;
            }

            Cursor = System.Windows.Input.Cursors.Wait;

            if (ProcessBudo_Cancel() == false)
            {
                FloatMsg.Show("부도취소시 오류가 발생하였습니다!", this);
            }
            else
            {
                FloatMsg.Show("부도취소를 완료하였습니다!", this);
                // Reverted rows leave status 4, so they no longer belong in the bounced list.
                Delete_Selected();
            }
            Cursor = System.Windows.Input.Cursors.Arrow;

        }

        /// <summary>
        /// ProcessBudo
        /// 부도 처리
        /// 어음 테이블에서 선택한 데이터의 billstat를 부도(Bounced ='4')로 업데이트 한다
        /// </summary>
        private bool ProcessBudo()
        {
            // Runs one UPDATE per selected row and stops with false at the first row that affects
            // no record. It returns true only if at least one row was updated, so an empty
            // selection gives false. Quotes in the code are doubled before it goes into the SQL
            // text.
            bool bProcess = false;

            string strQuote = string.Empty;
            string strCode = string.Empty;
            string strRowKey = string.Empty;


            foreach (DataRowView drv in dataGrid1.SelectedItems)
            {
                strRowKey = drv.Row["code"].ToString();
                strCode = string.Empty;

                strCode = " update billnote set ";
                strCode += " billstat = '4'  ";
                // A bounced note gets the bounce date chosen in the date picker as the processing date.
                strCode += " ,outdate = @outdate";
                strCode += " where  ";
                strCode += " code = '" + strRowKey.Replace("'", "''") + "'";

                if (GVar.Db.ExecuteNonQuery(strCode, new[] { GVar.Db.CreateDbParameter("@outdate", dtpBudodate.DateTime.Date) }) <= 0)
                {
                    return false;
                }
                bProcess = true;
            }

            return bProcess;

        }


        /// <summary>
        /// ProcessBudo_Cancel
        /// 부도 취소
        /// 결제 내역이 있으면 billstat를 추심('2')으로, 없으면 받을어음('0')으로 되돌린다
        /// </summary>
        private bool ProcessBudo_Cancel()
        {
            // For each selected row, reads payment rows linked by billnote_code. If a payment
            // exists, the bill goes to status 2 and outdate becomes that payment's deal date;
            // otherwise it goes to status 0 and outdate is left unchanged. It stops with false at
            // the first UPDATE that affects no record.
            bool bProcess = false;

            string strQuote = string.Empty;
            string strCode = string.Empty;
            string strRowKey = string.Empty;
            string strdealdate = string.Empty;
            DateTime dealdate = DateTime.Today;

            foreach (DataRowView drv in dataGrid1.SelectedItems)
            {
                strRowKey = drv.Row["code"].ToString();
                strCode = string.Empty;
                strdealdate = string.Empty;

                strCode = " select dealdate from payment ";
                strCode += " where  ";
                strCode += " billnote_code = '" + strRowKey.Replace("'", "''") + "'";

                DataTable dt = GVar.Db.GetDataTable(strCode, true);



                // Only the first row returned is read, and the query has no ORDER BY. A null
                // dealdate turns into an empty string, so it counts as no payment.
                if (dt.Rows.Count != 0)
                {
                    DataRow dr;

                    dr = dt.Rows[0];
                    strdealdate = dr["dealdate"].ToString();
                    // dealdate is declared outside the loop but is read only when strdealdate is
                    // non-empty, and strdealdate is reset for every row.
                    dealdate = Convert.ToDateTime(strdealdate);
                }

                int state;
                if (strdealdate == string.Empty)
                {
                    state = 0;
                }
                else
                {
                    state = 2;
                }

                strCode = string.Empty;

                strCode = " update billnote set ";
                strCode += " billstat = " + state;
                if (strdealdate != "")
                {
                    // The stored outdate is written as yyyy-MM-dd text, taken from the date part
                    // of the payment date.
                    strCode += " ,outdate = '" + dealdate.ToString("yyyy-MM-dd") + "'";
                }
                strCode += " where  ";
                strCode += " code = '" + strRowKey.Replace("'", "''") + "'";

                if (GVar.Db.ExecuteNonQuery(strCode) <= 0)
                {
                    return false;
                }
                bProcess = true;
            }

            return bProcess;

        }

        /// <summary>
        /// Delete_Selected
        /// </summary>
        private void Delete_Selected()
        {
            // Must run while the grid selection still holds the processed rows, which is why both
            // handlers call it right after processing. All keys are collected before any row is
            // removed, so the selection is not enumerated while its rows are being deleted.
            string keyArray = string.Empty;

            int i = 0;

            if (dataGrid1.SelectedItems.Count == 0) { return; }

            foreach (DataRowView drv in dataGrid1.SelectedItems)
            {
                i++;
                // Leaving the comma off the last key makes Split return exactly one entry per
                // selected row. For example, codes A1 and A2 give "A1,A2", which splits into A1
                // and A2.
                if (i == dataGrid1.SelectedItems.Count)
                {
                    //마지막 ","붙이지 않는다.
                    keyArray += string.Format("{0}", drv.Row["code"].ToString());
                }
                else
                {
                    keyArray += string.Format("{0},", drv.Row["code"].ToString());
                }
            }

            foreach (string temp in keyArray.Split(new char[] { ',' }))
            {
                //DataRow 데이터를 테이블에서 제거하기
                GVar.Db.DataRowDelete(m_dtTable, temp);

            }
        }
        #endregion 부도 처리

        #endregion 데이터 처리

        #region 그리드 이벤트
        /// <summary>
        /// searchManageBox_Query
        /// </summary>
        private void searchManageBox_Query(object sender, EventArgs e)
        {
            // The search box reruns the query through the query button.
            btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        /// <summary>
        /// GetRowKey
        /// </summary>
        private string GetRowKey(int _rowHandle)
        {
            // A negative row handle gives null instead of looking up a row.
            if (_rowHandle < 0) return null;

            DataRowView drv = dataGrid1.GetRow(_rowHandle) as DataRowView;
            return drv.Row[m_dbObject.KeyField].ToString();
        }
        #endregion 그리드 이벤트

        #region 화면 기타 이벤트
        /// <summary>
        /// cmbOffice_SelectionChanged
        /// </summary>
        private void cmbOffice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // When RemovedItems is empty, the selection is the initial one set while the combo was
            // filled, so no extra query runs during loading.
            if (e.RemovedItems.Count == 0 || cmbOffice.Items.Count == 0) { return; }

            btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        /// <summary>
        /// txtFind_KeyDown
        /// </summary>
        private void txtFind_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                ControlsUtil.PerformClick(btnQuery);
                e.Handled = true;
            }
        }

        /// <summary>
        /// btnFindSetup_Click
        /// </summary>
        private void btnFindSetup_Click(object sender, RoutedEventArgs e)
        {
            m_FindSetupWindow.ShowDialog(btnFindSetup);
        }

        /// <summary>
        /// cmbBilltype_SelectionChanged
        /// </summary>
        private void cmbBilltype_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The first selection made while loading is ignored. A null selection saves the stored
            // value again, which keeps the previous setting.
            if (e.RemovedItems.Count == 0) { return; }
            if (cmbBilltype.SelectedValue != null)
            {
                m_cfgForm.SetValue("cmbBilltype", cmbBilltype.SelectedValue.ToString());
            }
            else
            {
                m_cfgForm.SetValue("cmbBilltype", m_cfgForm.GetValue("cmbBilltype", "-1"));
            }
            ControlsUtil.PerformClick(btnQuery);
        }



        private void rdoTake_Click(object sender, RoutedEventArgs e)
        {
            // Both flags are saved as opposites, so the next load finds exactly one of them set to
            // True.
            m_cfgForm.SetValue("rdoTake", rdoTake.IsChecked.ToString());
            if (rdoTake.IsChecked == true)
            {
                m_cfgForm.SetValue("rdoStand", "False");
            }
            else
            {
                m_cfgForm.SetValue("rdoStand", "True");
            }


            Set_Form();
            btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

        }

        private void rdoStand_Click(object sender, RoutedEventArgs e)
        {
            // Mirrors rdoTake_Click: the other flag is saved as the opposite value before the form
            // is refreshed and the query reruns.
            m_cfgForm.SetValue("rdoStand", rdoStand.IsChecked.ToString());

            if (rdoStand.IsChecked == true)
            {
                m_cfgForm.SetValue("rdoTake", "False");
            }
            else
            {
                m_cfgForm.SetValue("rdoTake", "True");
            }

            Set_Form();
            btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        private void Set_Form()
        {
            // outbigo is given the code column's cell style and made read-only in both modes.
            // Bounced mode enables only the cancel button and uses the BUY background; receivable
            // mode enables only the bounce button and uses the SALE background. If neither radio
            // button is checked, nothing here changes.
            GridColumn rememo = dataGrid1.Columns["outbigo"];
            GridColumn code = dataGrid1.Columns["code"];
            GridColumn part = dataGrid1.Columns["billpart"];
            Style normalStyle = code.CellStyle;
            Style buyStyle = part.CellStyle;


            if (rdoTake.IsChecked == true)
            {
                ControlsUtil.SetDocumentPanelBackground(backPanel, BizMode.BUY,true);

                btnSave.IsEnabled = false;
                btnDel.IsEnabled = true;
                rememo.AllowEditing = DevExpress.Utils.DefaultBoolean.False;
                rememo.CellStyle = normalStyle;
            }
            if (rdoStand.IsChecked == true)
            {
                ControlsUtil.SetDocumentPanelBackground(backPanel, BizMode.SALE,true);

                btnSave.IsEnabled = true;
                btnDel.IsEnabled = false;
                rememo.AllowEditing = DevExpress.Utils.DefaultBoolean.False;
                rememo.CellStyle = normalStyle;
            }

        }

     
     
    }
    #endregion 화면 기타 이벤트
}
