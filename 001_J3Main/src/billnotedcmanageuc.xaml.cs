/*
 * Shows bill note rows with billpart 1 in a grid and lets the user move selected rows between two
 * states, billstat 0 and billstat 3, optionally writing or removing matching cashbook rows. The
 * two radio buttons pick the mode: rdoStand lists billstat 0 rows by expiredate and enables
 * saving, and rdoTake lists billstat 3 rows by outdate and enables cancelling. Saving computes a
 * charge from each row's amount, the entered annual rate and the days between the chosen date and
 * expiry, then stores the remainder as outamount. Both actions run through
 * GVar.Db.RunInTransaction, and on success the processed rows are removed from the in-memory table
 * that feeds the grid. Most control values are written to m_cfgForm as they change and read back
 * in Window_Loaded.
 */
namespace J3Main
{
    /// <summary>
    /// Interaction logic for BillnoteDcManageUC.xaml
    /// </summary>
    [System.ComponentModel.DesignTimeVisible(false)]
    public partial class BillnoteDcManageUC : MdiChildCommon
    {
        /// <summary>
        /// Created in the constructor; only its KeyField is read, in GetRowKey.
        /// </summary>
        J3Main.DbObject.BillnoteTable m_dbObject;
        /// <summary>
        /// Result of the last query and the grid's ItemsSource. It stays null until RefreshSheet
        /// runs, which the save and cancel handlers check before doing anything.
        /// </summary>
        System.Data.DataTable m_dtTable;

        /// <summary>
        /// Per-user settings store for this form. The handlers write control values to it and
        /// Window_Loaded reads them back.
        /// </summary>
        MjLib.IConfigManager m_cfgForm;
        /// <summary>
        /// Grid layout settings, looked up with the form config's ID and handed to the grid in
        /// InitSpread.
        /// </summary>
        MjLib.IConfigManager m_cfgGrid;
        /// <summary>
        /// Search-field setup. Its settings key is the form config ID plus "_FindSetup", and the
        /// fields are registered in Window_Loaded.
        /// </summary>
        MjWpfForms.FindSetupWindow m_FindSetupWindow;

        string m_Title_Name = string.Empty;

        public BillnoteDcManageUC()
        {
            InitializeComponent();
            m_dbObject = new J3Main.DbObject.BillnoteTable(GVar.Db);
            m_cfgForm = J3Main.GMod.GetUserConfig(this.GetType().Name);
            m_cfgGrid = J3Main.GMod.GetUserGridConfig(m_cfgForm.GetID());

            m_FindSetupWindow = new MjWpfForms.FindSetupWindow(GVar.Db.DataBaseKind,
                J3Main.GMod.GetUserConfig(m_cfgForm.GetID() + "_FindSetup"));
        }
        #region 프로그램 로딩 / 닫기
        /// <summary>
        /// Runs the shared load step first and closes the form if it fails. It then restores saved
        /// control values and configures the grid. Set_Form must run after the radio buttons are
        /// restored, because it reads them to choose the mode.
        /// </summary>
        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!LoadedCommon(m_cfgForm))
            {
                this.Close();
                return;
            }

            // Moves the start date to day 1 of its month. For day 17, AddDays(1 - 17) steps back
            // 16 days to day 1.
            dtpDate.SelectedDate1 = dtpDate.SelectedDate1.AddDays(1 - dtpDate.SelectedDate1.Day);
            // Moves the end date to the last day of its month by going one month ahead and
            // subtracting that date's day number. For day 10, one month ahead is day 10 of the
            // next month, and subtracting 10 days lands on the last day of the original month. For
            // a date on the 31st followed by a 30-day month, AddMonths gives the 30th, and
            // subtracting 30 still lands on the 31st.
            dtpDate.SelectedDate2 =
                dtpDate.SelectedDate2.AddMonths(1).AddDays(
                -dtpDate.SelectedDate2.AddMonths(1).Day);

            // The office combo gets an ALL top item and selects the login user's office.
            // RefreshSheet skips the office filter when index 0, the top item, is selected.
            Modules.FillComboBoxUtil.Fill(cmbOffice, DbObject.OfficesTable.GetFillComboBoxData(false),
                 Modules.FillComboBoxUtil.TopItemType.ALL, GVar.LoginUser.OfficeCode);
            Modules.FillComboBoxUtil.Fill(cmbBilltype, J3Main.DbObject.BillnoteTable.GetFillComboBoxData13(),
    Modules.FillComboBoxUtil.TopItemType.ALL, m_cfgForm.GetValue("cmbBilltype", "-1"));

            // The account combo gets a manual top item. Its value "-1" is what btnSave_Click
            // rejects when chkKyungBi is checked.
            Modules.FillComboBoxUtil.Fill(cmbAcnt, DbObject.CashBookAccountsTable.GetFillComboBoxDataWithParam(BizMode.BUY),
"[선택]", Modules.FillComboBoxUtil.TopItemType.MANUAL);

            // The account-number combo has no top item. A selected value of "0" makes ProcessDc
            // write ctype 0 and subcode 0, and any other value gives ctype 2.
            Modules.FillComboBoxUtil.Fill(cmbSubcode, DbObject.BankbookTable.GetFillComboBoxData_Detail(true),
   Modules.FillComboBoxUtil.TopItemType.NONE, m_cfgForm.GetValue("cmbSubcode", "0"));

            
            // The processing date starts at today's date with no time part.
            dtpDcdate.DateTime = System.DateTime.Today;

            // The index of each entry picks the rounding step ProcessDc applies to the computed
            // charge: 0 uses Math.Round, 1 uses Ceiling and 2 uses Floor.
            System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<int, string>> wonuplist =
                     new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<int, string>>();
            wonuplist.Add(new System.Collections.Generic.KeyValuePair<int, string>(0, "반올림"));
            wonuplist.Add(new System.Collections.Generic.KeyValuePair<int, string>(1, "올림"));
            wonuplist.Add(new System.Collections.Generic.KeyValuePair<int, string>(2, "버림"));

            // Create the binding and add it to the combo box.
            cmbWonUp.ItemsSource = wonuplist;
            // Restores the rounding choice as an index. A saved value that is not an integer
            // throws here.
            cmbWonUp.SelectedIndex = int.Parse(m_cfgForm.GetValue("cmbWonUp", "0").ToString());

            // Radio states are stored as the strings "True" or "False" and compared with
            // bool.ToString(). A missing key defaults to "False", so that button stays unchanged.
            if (m_cfgForm.GetValue("rdoTake", false.ToString()) == true.ToString())
                rdoTake.IsChecked = true;
            if (m_cfgForm.GetValue("rdoStand", false.ToString()) == true.ToString())
                rdoStand.IsChecked = true;

            txtDcBank.Text = m_cfgForm.GetValue("txtDcBank", "");
            txtDcRate.Text = m_cfgForm.GetValue("txtDcRate", "0");

            Set_Form();

            m_FindSetupWindow.AddA("a.code", "어음번호", MjWpfForms.FindSetupWindow.OperatorType.LIKE_START, true);
            m_FindSetupWindow.AddN("a.amount", "액면가", MjWpfForms.FindSetupWindow.OperatorType.LIKE_START);

            m_FindSetupWindow.LoadRecentSetting();
            m_FindSetupWindow.Owner = this.Owner;

            // The checkbox decides whether the account and account-number combos can be used.
            // chkKyungBi_Click keeps this link in step afterwards.
            chkKyungBi.IsChecked = (m_cfgForm.GetValue("chkKyungBi", false.ToString()) == true.ToString());
            cmbAcnt.IsEnabled = chkKyungBi.IsChecked == true;
            cmbSubcode.IsEnabled = chkKyungBi.IsChecked == true;

            InitSpread();
        }

        /// <summary>
        /// Applies the saved grid style and number formatting to the amount and outamount columns,
        /// using the configured count of price decimals.
        /// </summary>
        private void InitSpread()
        {
            dataGrid1.SetMjStyle(m_cfgGrid, this, MjWpfControls.MjDataGrid.MjDataGridStyle.Reporting);

            dataGrid1.SetColumnTypeNumber("amount", GVar.ConfigDB.OptPriceDecNum);
            dataGrid1.SetColumnTypeNumber("outamount", GVar.ConfigDB.OptPriceDecNum);

        }

        /// <summary>
        /// Checks view permission once the form is shown and closes it if permission is denied.
        /// Otherwise it raises the query button's click, so the grid fills without user action.
        /// </summary>
        private void Window_ContentRendered(object sender, System.EventArgs e)
        {
            if (!GVar.Auth.CheckAuth(
               this.GetType().Name,
               DbObject.AuthorityType.VIEW_OR_USE))
            {
                this.Close();
                return;
            }
            btnQuery.RaiseEvent(new System.Windows.RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
        }

        /// <summary>
        /// Saves the form settings and the grid layout as the form closes.
        /// </summary>
        private void Window_Closing(object sender, DevExpress.Xpf.Docking.Base.ItemCancelEventArgs e)
        {
            ClosingCommon(m_cfgForm);
            dataGrid1.MjSaveLayout();
        }
        #endregion
        #region 단축키 관련
        /// <summary>
        /// Maps function keys to buttons, acting only when no modifier is held. Esc closes the
        /// form, F2 saves, F4 cancels, F5 queries, F7 prints and F8 exports. Handled keys are
        /// marked so they go no further.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            switch (e.Key)
            {
                case System.Windows.Input.Key.Escape:
                    if (e.KeyboardDevice.Modifiers == System.Windows.Input.ModifierKeys.None)
                    {
                        Modules.ControlsUtil.PerformClick(btnClose);
                        e.Handled = true;
                    }
                    break;

                case System.Windows.Input.Key.F2:
                    if (e.KeyboardDevice.Modifiers == System.Windows.Input.ModifierKeys.None)
                    {
                        Modules.ControlsUtil.PerformClick(btnSave);
                        e.Handled = true;
                    }
                    break;

                case System.Windows.Input.Key.F4:
                    if (e.KeyboardDevice.Modifiers == System.Windows.Input.ModifierKeys.None)
                    {
                        Modules.ControlsUtil.PerformClick(btnDel);
                        e.Handled = true;
                    }
                    break;

                case System.Windows.Input.Key.F5:
                    if (e.KeyboardDevice.Modifiers == System.Windows.Input.ModifierKeys.None)
                    {
                        Modules.ControlsUtil.PerformClick(btnQuery);
                        e.Handled = true;
                    }
                    break;
                case System.Windows.Input.Key.F7:
                    if (e.KeyboardDevice.Modifiers == System.Windows.Input.ModifierKeys.None)
                    {
                        Modules.ControlsUtil.PerformClick(btnPrint);
                        e.Handled = true;
                    }
                    break;

                case System.Windows.Input.Key.F8:
                    if (e.KeyboardDevice.Modifiers == System.Windows.Input.ModifierKeys.None)
                    {
                        Modules.ControlsUtil.PerformClick(btnExcel);
                        e.Handled = true;
                    }
                    break;
            }
        }

        #endregion
        #region 인쇄 / 엑셀 / 닫기 / 조회
        /// <summary>
        /// Prints the grid in landscape. The centre header reuses labdate's text, which Set_Form
        /// changes per mode, so the printed date range names the date column being filtered.
        /// </summary>
        private void btnPrint_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            MjWpfControls.MjDataGridPrintContent content = new MjWpfControls.MjDataGridPrintContent();

            content.Header.Title = this.Title;
            content.Header.LeftText = GVar.LoginUser.OfficeName;
            content.Header.CenterText = string.Format("( {0}{1} ~ {2}, 받을어음 )", labdate.Content, dtpDate.Text1, dtpDate.Text2);
            content.IsLandscape = true;

            dataGrid1.PrintDialog(content, false);
        }
        private void btnExcel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            J3Main.GMod.ExportToExcel(dataGrid1);
        }
        private void btnClose_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// Every query path, whether keyboard, search box, combos or radios, ends here through the
        /// query button.
        /// </summary>
        private void btnQuery_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            RefreshSheet();
        }
        #endregion
        #region [2] 조회 및 출력
        /// <summary>
        /// 변경된 QUERY를 사용하기위해서 만들어 놓은 SELECT 문
        /// </summary>
        /// <returns></returns>
        private string GetSqlSelect()
        {
            string QStr = " SELECT ";
            QStr += " a.code, a.ocode, a.billpart, ";
            QStr += " a.billtype, b.name AS billtype_name, ";
            QStr += " a.bankcode, c.bankalias AS bankname,";
            QStr += " a.amount, a.publisher, a.issuedate, a.expiredate, ";
            QStr += " a.backsign, a.ccode, ";
            QStr += " d.comp_name AS deal_name,";
            QStr += " a.dealdate, a.hidden, a.remarks, ";
            QStr += " a.billstat, e.name AS billstat_name, ";
            QStr += " a.ccode2, f.comp_name AS back_name, ";
            QStr += " a.outdate, a.outamount, a.outbigo, ";
            QStr += " a.data_created, ";
            QStr += " a.data_creator, g.name AS data_creator_name, ";
            QStr += " a.data_updated, ";
            QStr += " a.data_updater, h.name AS data_updater_name";
            QStr += " FROM billnote AS a";
            QStr += " INNER JOIN code_dictionary AS b ON (a.billtype = b.code AND b.cate_code = 13)"; //어음종별
            QStr += " INNER JOIN bank AS c ON a.bankcode = c.code";
            QStr += " INNER JOIN customers AS d ON a.ccode = d.code";
            QStr += " INNER JOIN code_dictionary AS e ON (a.billstat = e.code AND e.cate_code = 14)"; //어음상태
            QStr += " LEFT JOIN customers AS f ON a.ccode2 = f.code";
            QStr += " INNER JOIN employees AS g ON a.data_creator=g.code";
            QStr += " INNER JOIN employees AS h ON a.data_updater=h.code";
            return QStr;
        }
        /// <summary>
        /// 조회 펑션
        /// </summary>
        private void RefreshSheet()
        {
            // Clears the old selection before the ItemsSource is replaced.
            dataGrid1.SelectedItems.Clear();
            string strSelect = GetSqlSelect();
            string strWhere = string.Empty;

            // Index 0 is the ALL top item, so a filter is added only for a specific selection.
            if (cmbOffice.SelectedIndex > 0)
            {
                strWhere += string.Format(" AND a.ocode = {0}", cmbOffice.SelectedValue);
            }
            if (cmbBilltype.SelectedIndex > 0)
            {
                strWhere += string.Format(" AND a.billtype = {0}", cmbBilltype.SelectedValue);
            }

            // Adds the search clause only when text was entered and at least one search field is
            // selected.
            if (txtFind.Text != string.Empty && m_FindSetupWindow.SelCount() > 0)
            {
                strWhere = strWhere + " AND (" + m_FindSetupWindow.GetSQL(txtFind.Text) + ")";
            }

            // The mode decides which date column the range applies to: outdate for rdoTake,
            // expiredate otherwise. The values come from the date control's Text1 and Text2
            // wrapped in # delimiters.
            if (rdoTake.IsChecked == true)
            {
                strWhere += string.Format(" and a.outdate between #{0}# and #{1}#", dtpDate.Text1, dtpDate.Text2);
            }
            else
            {
                strWhere += string.Format(" and a.expiredate between #{0}# and #{1}#", dtpDate.Text1, dtpDate.Text2);
            }

            // The billpart, billstat and hidden clauses are appended every time. As a result
            // strWhere is never empty when it reaches the WHERE step.
            strWhere += string.Format(" AND a.billpart = {0}", 1); //받을어음

            // rdoTake lists rows in state 3, which ProcessDc sets. The other mode lists state 0,
            // which ProcessDc_Cancel restores.
            if (rdoTake.IsChecked == true)
                strWhere += string.Format(" AND a.billstat = {0}", "3"); //출고
            else
                strWhere += string.Format(" AND a.billstat = {0}", "0"); //입고

            strWhere += string.Format(" AND a.hidden = {0}", "0");

            // Each clause starts with a four-character connector, " AND" or " and". Substring(4)
            // drops the first one, so " AND a.ocode = 5 AND ..." becomes " WHERE a.ocode = 5 AND
            // ...".
            if (strWhere != string.Empty)
                strSelect += " WHERE" + strWhere.Substring(4);

            strSelect += " ORDER BY a.code ";

            // Disposes the previous table before replacing it.
            if (m_dtTable != null)
                m_dtTable.Dispose();
            m_dtTable = GVar.Db.GetDataTable(strSelect);

            // Makes code the table's key column. Delete_Selected later passes code values to
            // DataRowDelete on this table.
            GVar.Db.CreateTablePrimaryKey(m_dtTable, "code");
            dataGrid1.ItemsSource = m_dtTable;

            // The no-rows message appears only when a search term was entered. An empty result
            // from the filters alone shows nothing.
            if (m_dtTable.Rows.Count == 0 && txtFind.Text != string.Empty)
                MjWpfForms.FloatMsg.Show(Properties.Resources.MSG_ROWS_ZERO, this);

            if (m_dtTable.Rows.Count > 0)
            {
                dataGrid1.View.Focus();
            }
        }
        #endregion
        #region [3] 입/출고, 삭제, 단가조정 기능

        /// <summary>
        /// Requires input permission, and closes the form if it is missing. It then checks that
        /// data was queried and rows are selected, that the account combos are set when chkKyungBi
        /// is checked, and that the bank text and rate are filled in. It confirms each row's expiry
        /// is after the processing date and asks for confirmation before running ProcessDc in a
        /// transaction.
        /// </summary>
        private void btnSave_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!GVar.Auth.CheckAuth(
               this.GetType().Name,
               DbObject.AuthorityType.INPUT))
            {
                this.Close();
                return;
            }

            if (m_dtTable == null)
            {
                System.Windows.MessageBox.Show("할인입금처리할 데이터가 조회되지 않았습니다!", "확인");
                return;
            }
            if (dataGrid1.SelectedItems.Count == 0)
            {
                System.Windows.MessageBox.Show("할인입금처리할 데이터가 선택되지 않았습니다!", "확인");
                return;
            }

            // The account combos are checked only when chkKyungBi is checked. Otherwise ProcessDc
            // writes no cashbook rows and does not read their values, apart from the account
            // lookup at its start.
            if (chkKyungBi.IsChecked == true)
            {
                if (cmbAcnt.SelectedValue.ToString() == "-1" || cmbSubcode.SelectedValue.ToString() == "-1")
                {
                    System.Windows.MessageBox.Show("할인입금 처리할 계정과목 또는 계좌가 입력되지 않았습니다.", "확인");
                    return;
                }
            }

            if (txtDcBank.Text == "")
            {
                System.Windows.MessageBox.Show("할인은행이 입력되지 않았습니다!", "확인");
                return;
            }

            // This compares text, so only the exact string "0" is rejected here.
            if (txtDcRate.Text == "0")
            {
                System.Windows.MessageBox.Show("할인율이 입력되지 않았습니다!", "확인");
                return;
            }

            // 20190514 만기일자가 할인일자보다 앞 날짜가 있는 행이 존재하는지 확인
            foreach (System.Data.DataRowView row in dataGrid1.SelectedItems)
            {
                // The nullable comparison below is false when either date is null, so such a row
                // passes this check. A row whose expiry equals the processing date is rejected,
                // because the test is less-than-or-equal.
                System.DateTime? expdate = J3Main.GMod.ConvertToDateTime(row.Row["expiredate"]);
                System.DateTime? dcdate = J3Main.GMod.ConvertToDateTime(dtpDcdate.DateTime);

                if (expdate <= dcdate)
                {
                    System.Windows.MessageBox.Show("만기일자가 할인일자보다 앞 날짜가 있는 행이 있습니다!", "확인");
                    return;
                }
            }

            if (System.Windows.MessageBox.Show("정말 할인입금처리를 하시겠습니까?", "확인",
                System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.No)
                return;

            // The wait cursor stays on through the transaction and is reset to the arrow after
            // either outcome.
            this.Cursor = System.Windows.Input.Cursors.Wait;

            // ProcessDc's false return leads to the error message. On true, the processed rows no
            // longer match this mode's billstat 0 filter, so Delete_Selected removes them from the
            // grid without running the query again.
            if (!GVar.Db.RunInTransaction(ProcessDc))
                MjWpfForms.FloatMsg.Show("할인입금처리시 오류가 발생하였습니다!", this);
            else
            {
                MjWpfForms.FloatMsg.Show("할인입금처리를 완료하였습니다!", this);
                Delete_Selected();
            }
            this.Cursor = System.Windows.Input.Cursors.Arrow;

        }


        /// <summary>
        /// Mirrors btnSave_Click for reversing processed rows. Missing delete permission simply
        /// returns instead of closing the form. There are no field checks, only a confirmation.
        /// </summary>
        private void btnDel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!GVar.Auth.CheckAuth(
        this.GetType().Name,
        DbObject.AuthorityType.DEL))
            {
                return;
            }

            if (m_dtTable == null)
            {
                System.Windows.MessageBox.Show("할인입금취소할 데이터가 조회되지 않았습니다!", "확인");
                return;
            }
            if (dataGrid1.SelectedItems.Count == 0)
            {
                System.Windows.MessageBox.Show("할인입금취소할 데이터가 선택되지 않았습니다!", "확인");
                return;
            }

            if (System.Windows.MessageBox.Show("정말 할인입금취소를 하시겠습니까?", "확인",
                System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.No)
                return;

            this.Cursor = System.Windows.Input.Cursors.Wait;

            if (!GVar.Db.RunInTransaction(ProcessDc_Cancel))
                MjWpfForms.FloatMsg.Show("할인입금취소시 오류가 발생하였습니다!", this);
            else
            {
                MjWpfForms.FloatMsg.Show("할인입금취소를 완료하였습니다!", this);
                Delete_Selected();
            }
            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }

        /// <summary>
        /// 할인입금 처리
        /// </summary>
        /// <returns></returns>
        private bool ProcessDc()
        {
            bool r = false;
            string Csql = string.Empty;
            string Bsql = string.Empty;
            string Billcode = string.Empty;
            string memo = string.Empty;
            int Daycnt = 0;
            double Rate = 0.0;
            double amount = 0.0;
            double cost = 0.0;
            double Lastamt = 0.0;

            // Dcdate keeps any time part the date control carries. TimeSpan.Days below counts only
            // whole days, so 30 days and 12 hours gives 30.
            System.DateTime Dcdate = System.DateTime.Parse(dtpDcdate.DateTime.ToString());
            Rate = (double.Parse(txtDcRate.Text));
            int ctype;
            int subcode;
            // A value of "0" from the account-number combo writes ctype 0 with subcode 0. Any
            // other value writes ctype 2 with the parsed number.
            if (cmbSubcode.SelectedValue.ToString() == "0")
            {
                ctype = 0;
                subcode = 0;

            }
            else
            {
                ctype = 2;
                subcode = int.Parse(cmbSubcode.SelectedValue.ToString());

            }

            // Reads profits_yn for the chosen account once, before the loop, even when chkKyungBi
            // is unchecked. Only the text "False" gives 0. A null result converts to an empty
            // string, which, like any other value, gives 1.
            Csql = " select profits_yn from cashbook_accounts where code = " + cmbAcnt.SelectedValue.ToString();
            int profitcd;
            if (System.Convert.ToString(GVar.Db.ExecuteScalar(Csql)) == "False")
                profitcd = 0;
            else
                profitcd = 1;
            foreach (System.Data.DataRowView row in dataGrid1.SelectedItems)
            {
                System.DateTime Paydate = System.DateTime.Parse(row.Row["expiredate"].ToString());

                Billcode = row.Row["code"].ToString();
                amount = double.Parse(row.Row["amount"].ToString()); ;
                System.TimeSpan result = Paydate - Dcdate;
                        Daycnt = result.Days;
                 // The charge is amount times rate percent times days over 365, rounded to one
                 // decimal. For amount 1,000,000, rate 6 and 30 days: 60,000 × 30 / 365 =
                 // 4931.5068, which rounds to 4931.5.
                 cost = System.Math.Round(amount * Rate / 100 * Daycnt / 365, 1);

                // Brings the charge to a whole number. Continuing the example: mode 0 gives 4932,
                // because Math.Round sends halves to the even neighbour, so 4932.5 would also give
                // 4932. Mode 1 gives 4932 and mode 2 gives 4931. Lastamt is then 1,000,000 minus
                // that value.
                if (cmbWonUp.SelectedIndex == 0)
                {
                    cost = System.Math.Round(cost, 0);
                }
                else if (cmbWonUp.SelectedIndex == 1)
                {
                    cost = System.Math.Ceiling(cost);
                }
                else if (cmbWonUp.SelectedIndex == 2)
                {
                    cost = System.Math.Floor(cost);
                }
                Lastamt = amount - cost;
                // SetComma formats the charge with group separators, so the note holds values such
                // as "4,932". Quotes are doubled when the note is put into the SQL text.
                memo = "수수료:" + SetComma(cost.ToString()) + "원(년" + Rate + "%," + Daycnt + "일), " + txtDcBank.Text;

                Csql = string.Empty;
                Csql = " update billnote set ";
                Csql += " billstat = '3'  ";
                Csql += " ,outdate = '" + Dcdate.ToString("yyyy-MM-dd") + "'";
                Csql += " ,outamount = " + Lastamt;
                Csql += " ,outbigo = '" + memo.Replace("'", "''") + "'";
                Csql += " where  ";
                Csql += " code = '" + Billcode.Replace("'", "''") + "'";

                // memo is reused here for the INSERT statement. This is safe because the update
                // text in Csql already contains the note. The inserted row records the bill code
                // as detail and Lastamt as income, under the login user's office and user code.
                if (chkKyungBi.IsChecked == true)
                {
                    memo = string.Empty;
                    memo = " INSERT INTO cashbook ";
                    memo += " (ocode, sdate, ctype, subcode, ";
                    memo += " acntcode, detail, income, outlay,  ";
                    memo += " uname, cname, transfer, profit_yn,  ";
                    memo += " input1_type, b_logcode,  ";
                    memo += " data_created, data_creator, data_updater)  ";
                    memo += " VALUES ( ";
                    memo += GVar.LoginUser.OfficeCode; //직원이선호하는동서무소
                    memo += " ,'" + Dcdate.ToString("yyyy-MM-dd") + "'";
                    memo += " ," + ctype;
                    memo += " ," + subcode;
                    memo += " ," + cmbAcnt.SelectedValue.ToString();
                    memo += " ,'" + Billcode.Replace("'", "''") + "'";
                    memo += " ," + Lastamt;
                    memo += " , 0";
                    memo += " , ''";
                    memo += " , ''";
                    memo += " , 0";
                    memo += " , " + profitcd;
                    memo += " , 3";
                    memo += " , 0";
                    memo += " , NOW()";
                    memo += " , " + GVar.LoginUser.UserCode;
                    memo += " , " + GVar.LoginUser.UserCode;
                    memo += ")";

                }

                // The cashbook insert runs only after the bill note update changed at least one
                // row. Either statement affecting no rows ends the run with false.
                if (GVar.Db.ExecuteNonQuery(Csql) > 0)
                {
                    r = true;
                    if (chkKyungBi.IsChecked == true && memo != "")
                    {
                        if (GVar.Db.ExecuteNonQuery(memo) <= 0) return false;
                    }
                }
                else
                {
                    return false;
                }



            }
            return r;
        }
        /// <summary>
        /// Reverses ProcessDc for each selected row: state back to 0, outdate null, outamount 0 and
        /// an empty note. When chkKyungBi is checked and an account is chosen, it also deletes
        /// cashbook rows matching the row's office, the chosen account and the bill code as detail.
        /// </summary>
        private bool ProcessDc_Cancel()
        {

            bool r = false;
            string Csql = string.Empty;
            string memo = string.Empty;
            string Billcode = string.Empty;

            foreach (System.Data.DataRowView row in dataGrid1.SelectedItems)
            {

                Billcode = row.Row["code"].ToString();
                Csql = string.Empty;

                Csql = " update billnote set ";
                Csql += " billstat = '0'  ";
                Csql += " ,outdate = null  ";
                Csql += " ,outamount = 0  ";
                Csql += " ,outbigo =''";
                Csql += " where  ";
                Csql += " code = '" + Billcode.Replace("'", "''") + "'";

                // The delete matches on the account currently selected in the combo, not on a
                // value stored with the bill note.
                if (chkKyungBi.IsChecked == true && cmbAcnt.SelectedValue.ToString() != "-1")
                {
                    memo = string.Empty;
                    memo = "";
                    memo += " delete from cashbook ";
                    memo += " where ";
                    memo += " ocode = " + row.Row["ocode"].ToString();
                    memo += " and acntcode = " + cmbAcnt.SelectedValue.ToString();
                    memo += " and detail = '" + Billcode.Replace("'", "''") + "'";
                }

                // A failed bill note update returns false. For the cashbook delete, only a
                // negative count aborts, so deleting zero rows still counts as success.
                if (GVar.Db.ExecuteNonQuery(Csql) > 0)
                {
                    r = true;
                    if (chkKyungBi.IsChecked == true && memo != "")
                    {
                        if (GVar.Db.ExecuteNonQuery(memo) < 0) return false;
                    }
                }
                else
                {
                    return false;
                }



            }
            return r;
        }


        /// <summary>
        /// Removes the selected rows from m_dtTable by their code values after a successful save or
        /// cancel. It joins the codes with commas and then splits them back, so codes "A1" and "B2"
        /// become "A1,B2" and then two lookups.
        /// </summary>
        void Delete_Selected()
        {
            string strSelected = string.Empty;
            int iCnt = 0;
            if (dataGrid1.SelectedItems.Count == 0)
                return;

            foreach (System.Data.DataRowView row in dataGrid1.SelectedItems)
            {
                iCnt++;
                if (iCnt == dataGrid1.SelectedItems.Count)
                    strSelected += string.Format("{0}", row.Row["code"].ToString());
                else
                    strSelected += string.Format("{0},", row.Row["code"].ToString());
            }
            string[] str_ary = strSelected.Split(',');
            for (int i = 0; i < str_ary.Length; i++)
                GVar.Db.DataRowDelete(m_dtTable, str_ary[i]);
        }
        #endregion
        #region [4] 기타
        private void searchManageBox_Query(object sender, System.EventArgs e)
        { btnQuery.RaiseEvent(new System.Windows.RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent)); }

        /// <summary>
        /// Returns the key-field value of the grid row at the given handle, or null for a negative
        /// handle.
        /// </summary>
        private string GetRowKey(int _rowHandle)
        {
            if (_rowHandle < 0)
                return null;
            System.Data.DataRowView row = dataGrid1.GetRow(_rowHandle) as System.Data.DataRowView;
            return row.Row[m_dbObject.KeyField].ToString();
        }
        #endregion
        #region 콤보박스 체인지 이벤트
        #region [1] 사업장 선택
        /// <summary>
        /// Selection changes with no removed item, such as the first selection made while filling
        /// the combo, are ignored. Because of this, loading the form does not start a query before
        /// ContentRendered.
        /// </summary>
        private void cmbOffice_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0 || cmbOffice.Items.Count == 0) return;

            btnQuery.RaiseEvent(new System.Windows.RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
        }
        #endregion

        private void txtFind_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                Modules.ControlsUtil.PerformClick(btnQuery);
                e.Handled = true;
            }
        }
        #endregion
        /// <summary>
        /// Opens the search-field setup centred on its button. The fields chosen there feed GetSQL
        /// in RefreshSheet.
        /// </summary>
        private void btnFindSetup_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            m_FindSetupWindow.ShowDialog(btnFindSetup, System.Windows.HorizontalAlignment.Center);
        }

        /// <summary>
        /// Enables the account combos only while the box is checked and stores the new state.
        /// </summary>
        private void chkKyungBi_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            cmbAcnt.IsEnabled = chkKyungBi.IsChecked == true;
            cmbSubcode.IsEnabled = chkKyungBi.IsChecked == true;
            m_cfgForm.SetValue("chkKyungBi", chkKyungBi.IsChecked.ToString());
        }

        /// <summary>
        /// Stores the chosen type and re-runs the query. When no value is selected, the stored
        /// value is written back unchanged.
        /// </summary>
        private void cmbBilltype_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0)
                return;
            if (cmbBilltype.SelectedValue != null)
                m_cfgForm.SetValue("cmbBilltype", cmbBilltype.SelectedValue.ToString());
            else
                m_cfgForm.SetValue("cmbBilltype", m_cfgForm.GetValue("cmbBilltype", "-1"));

            Modules.ControlsUtil.PerformClick(btnQuery);
        }

        /// <summary>
        /// Stores the chosen account number. The first selection, made while filling, is skipped.
        /// </summary>
        private void cmbSubcode_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0)
                return;

            m_cfgForm.SetValue("cmbSubcode", cmbSubcode.SelectedValue.ToString());
        }

        /// <summary>
        /// Stores the rounding choice by index, matching how Window_Loaded restores it.
        /// </summary>
        private void cmbWonUp_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0)
                return;

            m_cfgForm.SetValue("cmbWonUp", cmbWonUp.SelectedIndex.ToString());
        }

        /// <summary>
        /// Adds group separators to the integer part of a number string and keeps any fractional
        /// digits as they are. For example, "1234567.5" becomes "1,234,567.5" and "4932" becomes
        /// "4,932". Input that is not a number throws in double.Parse.
        /// </summary>
        public string SetComma(string argNum)
        {
            string rtnv = string.Empty;
            if (argNum.Contains("."))
            {
                char[] splitNum = new char[] { '.' };
                string[] numParts = argNum.Split(splitNum);
                string nn = string.Format("{0:#,0}", double.Parse(numParts[0]));

                rtnv = string.Format("{0}.{1}", nn, numParts[1]);
            }
            else
            {
                string nn = string.Format("{0:#,0}", double.Parse(argNum));
                rtnv = string.Format("{0}", nn);
            }
            return rtnv;
        }

        /// <summary>
        /// Stores the bank text on every edit. The null check covers events raised before the
        /// control field is assigned.
        /// </summary>
        private void txtDcBank_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            if (txtDcBank != null)
                m_cfgForm.SetValue("txtDcBank", txtDcBank.Text);  //값을 변경한다 
        }

        /// <summary>
        /// Stores the rate only while its value is non-zero, so clearing it to zero keeps the last
        /// stored non-zero rate.
        /// </summary>
        private void txtDcRate_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            if (txtDcRate.Value != 0)
                m_cfgForm.SetValue("txtDcRate", double.Parse(txtDcRate.Text).ToString());  //값을 변경한다 
        }

        /// <summary>
        /// Stores both radio keys as opposites, so Window_Loaded restores a consistent pair. It
        /// then switches the form mode and re-runs the query.
        /// </summary>
        private void rdoTake_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            m_cfgForm.SetValue("rdoTake", rdoTake.IsChecked.ToString());  //값을 변경한다 
            if (rdoTake.IsChecked == true)
            {
                m_cfgForm.SetValue("rdoStand", "False");  //값을 변경한다 
            }
            else
            {
                m_cfgForm.SetValue("rdoStand", "True");  //값을 변경한다 
            }
            Set_Form();
            btnQuery.RaiseEvent(new System.Windows.RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
        }

        /// <summary>
        /// The same as rdoTake_Click from the other button's side.
        /// </summary>
        private void rdoStand_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            m_cfgForm.SetValue("rdoStand", rdoStand.IsChecked.ToString());  //값을 변경한다 
            if (rdoStand.IsChecked == true)
            {
                m_cfgForm.SetValue("rdoTake", "False");  //값을 변경한다 
            }
            else
            {
                m_cfgForm.SetValue("rdoTake", "True");  //값을 변경한다 
            }
            Set_Form();
            btnQuery.RaiseEvent(new System.Windows.RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
        }
        /// <summary>
        /// Applies the current mode. rdoTake enables only cancelling, hides wrp1 and labels the
        /// range as the processing date. rdoStand enables only saving, shows wrp1 and labels the
        /// range as the expiry date. In both modes the outbigo column is read-only and takes the
        /// code column's cell style.
        /// </summary>
        void Set_Form()
        {
            DevExpress.Xpf.Grid.GridColumn col_outbigo;
            col_outbigo = dataGrid1.Columns["outbigo"];

            DevExpress.Xpf.Grid.GridColumn col_code;
            col_code = dataGrid1.Columns["code"];

            DevExpress.Xpf.Grid.GridColumn col_billpart;
            col_billpart = dataGrid1.Columns["billpart"];

            System.Windows.Style spdcombineStyle = col_billpart.CellStyle;
            System.Windows.Style spdcodeStyle = col_code.CellStyle;
            if (rdoTake.IsChecked == true)
            {
                J3Main.Modules.ControlsUtil.SetDocumentPanelBackground(backPanel,
    BizMode.BUY, true);
                btnSave.IsEnabled = false;
                btnDel.IsEnabled = true;
                wrp1.Visibility = System.Windows.Visibility.Collapsed;
                labdate.Content = "할인일자:";
                col_outbigo.AllowEditing = DevExpress.Utils.DefaultBoolean.False;
                col_outbigo.CellStyle = spdcodeStyle;

            }
            if (rdoStand.IsChecked == true)
            {
                J3Main.Modules.ControlsUtil.SetDocumentPanelBackground(backPanel,
BizMode.SALE, true);
                btnSave.IsEnabled = true;
                btnDel.IsEnabled = false;
                wrp1.Visibility = System.Windows.Visibility.Visible;
                labdate.Content = "만기일자:";
                col_outbigo.AllowEditing = DevExpress.Utils.DefaultBoolean.False;
                col_outbigo.CellStyle = spdcodeStyle;
            }
        }

    }
}
