/*
 * Runs the account maintenance screen. A category tree filters a read-only grid of accounts, and
 * selecting an account loads its brief rows into two editable grids, one for slip_type 0 and one
 * for slip_type 1. Accounts are added and edited in AcntSaveWindow, and afterwards only the
 * affected grid row is reloaded. Each brief grid is written to the database cell by cell: typing a
 * brief on the trailing blank row inserts it and appends a new blank row, while edits on existing
 * rows update them. The constructor prepares tables and configs, Window_Loaded builds the tree,
 * grids and find fields, and Window_ContentRendered applies authority and runs the first query.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Data;
using System.ComponentModel;
using MjWpfControls;
using MjLib;
using MjWpfForms;
using J3Main;
using J3Main.DbObject;
using J3Main.Properties;
using J3Main.Modules;

namespace J3Main
{
    /// <summary>
    /// AcntManageUC.xaml에 대한 상호 작용 논리
    /// </summary>
    [DesignTimeVisible(false)] 
    public partial class AcntManageUC : MdiChildCommon
    {
        /// <summary>
        /// Accounts table object; used for deletion and to supply the key column read from grid
        /// rows.
        /// </summary>
        private AccountsTable m_dbObject;
        /// <summary>
        /// Brief table object that validates, inserts, updates and deletes brief rows and creates
        /// new blank rows.
        /// </summary>
        private AccountBriefsTable m_dbBriefObject;
        /// <summary>
        /// Rows bound to dataGrid1; replaced on every RefreshSheet, then patched one row at a time
        /// after saves and deletes.
        /// </summary>
        private DataTable m_dtTable;
        /// <summary>
        /// Indexed by slip_type: index 0 feeds dataGridBt1 and index 1 feeds dataGridBt2, the same
        /// order as m_dataGridBottoms.
        /// </summary>
        private DataTable[] m_dtTableBottoms = new DataTable[2];
        //기본 폼 설정
        private IConfigManager m_cfgForm;
        //그리드 설정
        private IConfigManager m_cfgGrid;
        /// <summary>
        /// Set in Window_ContentRendered when the user lacks INPUT authority; brief writes check it
        /// before touching the database.
        /// </summary>
        private bool m_isReadOnlyAuth;
        private MjDataGrid[] m_dataGridBottoms;
        /// <summary>
        /// When its field selection is non-empty and txtFind has text, the condition it builds
        /// replaces the tree filter in RefreshSheet.
        /// </summary>
        private FindSetupWindow m_FindSetupWindow;
        /// <summary>
        /// Account whose briefs are shown; AddNewBriefRow stamps it onto each blank row, so
        /// RefreshSheetBrief sets it before adding one.
        /// </summary>
        private string m_acntCode;
        public AcntManageUC()
        {
            InitializeComponent();

            m_isReadOnlyAuth = false;
            m_dbObject = new AccountsTable(GVar.Db);
            m_dbBriefObject = new AccountBriefsTable(GVar.Db);

            // The grid and find-setup configs are keyed from this form config's ID, so it must be
            // loaded first.
            m_cfgForm = GMod.GetUserConfig(this.GetType().Name);
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());

            m_FindSetupWindow = new FindSetupWindow(GVar.Db.DataBaseKind, GMod.GetUserConfig(m_cfgForm.GetID() + "_FindSetup"));
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // If the common load fails, the control closes before the tree or grids are built.
            if (!LoadedCommon(m_cfgForm))
            {
                Close();
                return;
            }

            // Building the tree selects a node, but treeCategory_SelectedItemChanged ignores that
            // first selection, so no query runs here.
            RefreshTreeViewCategory();
            InitSpread();

            //찾기 설정
            m_FindSetupWindow.AddA("a.code", "코드", FindSetupWindow.OperatorType.LIKE, true);
            m_FindSetupWindow.AddA("a.name", "계정과목명", FindSetupWindow.OperatorType.CONTAIN, true);
            m_FindSetupWindow.AddA("a.remarks", "설명", FindSetupWindow.OperatorType.CONTAIN, false);
            // Restores the user's last find choices once the three searchable columns are
            // registered.
            m_FindSetupWindow.LoadRecentSetting();
            m_FindSetupWindow.Owner = Owner;

            
        }

        private void InitSpread()
        {

            // The top grid is read-only; both brief grids below use the detail-edit style, and all
            // three share m_cfgGrid.
            dataGrid1.SetMjStyle(m_cfgGrid, this, MjDataGrid.MjDataGridStyle.READONLY);

            //콤보박스 컬럼
            cmbColDataCreator.ItemsSource = EmployeesTable.GetGridComboBoxItems(GVar.Db);
            // Creator and updater columns show the same employee list, which displays employee
            // names for the stored codes.
            cmbColDataUpdater.ItemsSource = EmployeesTable.GetGridComboBoxItems(GVar.Db);

            dataGridBt1.SetMjStyle(m_cfgGrid, this, MjDataGrid.MjDataGridStyle.DETAIL_EDIT);
            dataGridBt2.SetMjStyle(m_cfgGrid, this, MjDataGrid.MjDataGridStyle.DETAIL_EDIT);

            // Array order matches m_dtTableBottoms and slip_type, so one index selects the grid,
            // its table and the slip type.
            m_dataGridBottoms = new MjDataGrid[] { dataGridBt1, dataGridBt2 };
        }
        /// <summary>
        /// Loads categories with kind_code below 5 into a DataSet with a self-relation, adds an
        /// untagged "전체" node, then adds each category with a null parent_code as a root and fills
        /// it recursively.
        /// </summary>
        private void RefreshTreeViewCategory()
        {
            DataSet ds = new DataSet();
            DataTable dt = GVar.Db.GetDataTable("select code, name, parent_code, lv from account_category where kind_code < 5", true);
            dt.TableName = "account_category";
            GVar.Db.CreateTablePrimaryKey(dt, new string[] { "code" });
            ds.Tables.Add(dt);

            // The parent column is code and the child column is parent_code, so GetChildRows on a
            // row returns its sub-categories.
            ds.Relations.Add("rsParentChild", ds.Tables["account_category"].Columns["code"],
                ds.Tables["account_category"].Columns["parent_code"]);

            // The "전체" node has no Tag, so RefreshSheet adds no category condition when it is
            // selected.
            TreeViewItem mainNode = new TreeViewItem();
            mainNode.Header = "전체";
            treeCategory.Items.Add(mainNode);
            foreach (DataRow dr in dt.Rows)
            {
                if (dr["parent_code"] == System.DBNull.Value)
                {
                    mainNode = new TreeViewItem();
                    mainNode.Header = dr["name"];
                    mainNode.Tag = dr;
                    treeCategory.Items.Add(mainNode);
                    PopulateTree(dr, mainNode);
                }
            }

            // Items[0] is "전체", so Items[1] is the first root category; its first child becomes
            // the initial selection.
            TreeViewItem tvItemMain = treeCategory.Items[1] as TreeViewItem;
            if (tvItemMain != null)
            {
                tvItemMain = tvItemMain.Items[0] as TreeViewItem;
                tvItemMain.IsSelected = true;
            }
        }

        /// <summary>
        /// Depth-first walk over the relation; each node carries its DataRow in Tag so RefreshSheet
        /// can read code and lv.
        /// </summary>
        private void PopulateTree(DataRow dr, TreeViewItem pNode)
        {

            TreeViewItem cNode;
            foreach (DataRow drChild in dr.GetChildRows("rsParentChild"))
            {
                cNode = new TreeViewItem();
                cNode.Header = drChild["name"];
                cNode.Tag = drChild;
                pNode.Items.Add(cNode);
                PopulateTree(drChild, cNode);
            }

            // Expanding every node that has children leaves the whole tree open.
            if (pNode.HasItems)
            {
                pNode.IsExpanded = true;
            }
        }

        /// <summary>
        /// Authority is checked once rendered: without VIEW_OR_USE the control closes; without
        /// INPUT the brief grids stop editing, delete buttons are disabled and m_isReadOnlyAuth
        /// blocks brief writes.
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            if (!GVar.Auth.CheckAuth(this.GetType().Name, AuthorityType.VIEW_OR_USE, false)) { Close(); return; }
            if (!GVar.Auth.GetValue(this.GetType().Name, AuthorityType.INPUT, false))
            {
                m_isReadOnlyAuth = true;
                tableViewBt1.AllowEditing = false;
                tableViewBt2.AllowEditing = false;
                btnDel.IsEnabled = false;
                btnBrief1Del.IsEnabled = false;
                btnBrief2Del.IsEnabled = false;
            }
            // The first query runs here, after the read-only state is known.
            btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        /// <summary>
        /// Closes the find window, saves the form config and saves column layouts for all three
        /// grids.
        /// </summary>
        private void Window_Closing(object sender, DevExpress.Xpf.Docking.Base.ItemCancelEventArgs e)
        {
            m_FindSetupWindow.Close();
            ClosingCommon(m_cfgForm);

            //컬럼넓이 저장
            dataGrid1.MjSaveLayout();
            dataGridBt1.MjSaveLayout();
            dataGridBt2.MjSaveLayout();
        }

        /// <summary>
        /// Shortcuts fire only with no modifier held; each key clicks its button, so the button's
        /// own handler and checks apply.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyboardDevice.Modifiers != ModifierKeys.None) return;
            switch (e.Key)
            {
                case Key.F2: ControlsUtil.PerformClick(btnAdd); e.Handled = true; break;
                case Key.F3: ControlsUtil.PerformClick(btnEdit); e.Handled = true; break;
                case Key.F4: ControlsUtil.PerformClick(btnDel); e.Handled = true; break;
                case Key.F5: ControlsUtil.PerformClick(btnQuery); e.Handled = true; break;
                case Key.F7: ControlsUtil.PerformClick(btnPrint); e.Handled = true; break;
                case Key.F8: ControlsUtil.PerformClick(btnExcel); e.Handled = true; break;
                case Key.Escape: ControlsUtil.PerformClick(btnClose); e.Handled = true; break;
            }
        }
        /// <summary>
        /// Focus moves to the grid only when the query returned rows.
        /// </summary>
        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            RefreshSheet(treeCategory.SelectedItem as TreeViewItem);
            if (m_dtTable.Rows.Count > 0)
            {
                dataGrid1.View.Focus();
            }
        }
        /// <summary>
        /// Builds the WHERE text as a chain of " AND ..." parts and strips the first " AND". When
        /// find text is used, the tree is ignored; otherwise the tree node's level chooses a prefix
        /// or exact match on cate_code.
        /// </summary>
        private void RefreshSheet(TreeViewItem _tvItem)
        {
            this.Cursor = Cursors.Wait;

            string strSql = GetSqlSelect();
            var sbWhere = "";
            sbWhere += " AND b.kind_code < 5";
            // Combo index 0 adds no filter; index 1 gives Convert.ToBoolean(0), written as
            // "a.hidden = False", and index 2 gives "a.hidden = True".
            if (cmbHideData.SelectedIndex > 0)
            {
                sbWhere += string.Format(" AND a.hidden = {0}", Convert.ToBoolean(cmbHideData.SelectedIndex - 1));
            }

            // A search needs both text and at least one selected find field; otherwise the tree
            // selection filters instead.
            if (txtFind.Text != string.Empty && m_FindSetupWindow.SelCount() > 0)
            {
                sbWhere += " AND (" + m_FindSetupWindow.GetSQL(txtFind.Text) + ")";
            }
            else
            {
                if (_tvItem.Tag != null)
                {
                    DataRow dr = _tvItem.Tag as DataRow;
                    if (dr != null)
                    {
                        // Level 0 matches on the first character of the category code and level 1
                        // on the first two; for example, code "123" at level 1 gives LIKE '12%'.
                        // Deeper levels must match exactly.
                        switch (Convert.ToSByte(dr["lv"]))
                        {
                            case 0:
                                // Doubling single quotes keeps the value inside the quoted SQL
                                // literal.
                                sbWhere += string.Format(" AND a.cate_code LIKE '{0}%'", dr["code"].ToString().Substring(0, 1).Replace("'", "''"));
                                break;
                            case 1:
                                sbWhere += string.Format(" AND a.cate_code LIKE '{0}%'", dr["code"].ToString().Substring(0, 2).Replace("'", "''"));
                                break;
                            default:
                                sbWhere += string.Format(" AND a.cate_code = '{0}'", dr["code"].ToString().Replace("'", "''"));
                                break;
                        }
                    }
                }
            }

            if (sbWhere != string.Empty)
            {
                // Substring(4) removes the leading " AND", so " AND b.kind_code < 5 AND a.hidden =
                // False" becomes " WHERE b.kind_code < 5 AND a.hidden = False".
                strSql += " WHERE" + sbWhere.Substring(4);
            }
            strSql += " ORDER BY a.cate_code, a.code";

            // The old table is disposed before a new one is bound; the new table is keyed on code,
            // the value later passed to DataRowDelete.
            if (m_dtTable != null)
            {
                m_dtTable.Dispose();
            }
            m_dtTable = GVar.Db.GetDataTable(strSql, true);
            GVar.Db.CreateTablePrimaryKey(m_dtTable, new string[] { "code" });
            dataGrid1.ItemsSource = m_dtTable;

            // The no-rows message appears only for searches, not for an empty category.
            if (m_dtTable.Rows.Count == 0 && txtFind.Text != string.Empty)
            {
                FloatMsg.Show(Properties.Resources.MSG_ROWS_ZERO, this);
            }

            this.Cursor = Cursors.Arrow;
        }
        /// <summary>
        /// Shared by RefreshSheet and RefreshSheetRow, whose WHERE clauses use the a, b, c18 and
        /// c19 aliases. Inner joins drop accounts with no matching category, category kind entry
        /// (code_dictionary cate_code 18) or balance-side entry (cate_code 19).
        /// </summary>
        private string GetSqlSelect()
        {
            StringBuilder sbSql = new StringBuilder();
            sbSql.Append("SELECT a.*, c18.name AS kind_name, b.name AS cate_name");
            sbSql.Append(", c19.name AS side_kind_name");
            sbSql.Append(" FROM accounts AS a");
            sbSql.Append(" INNER JOIN account_category b ON b.code = a.cate_code");
            sbSql.Append(" INNER JOIN code_dictionary c18 ON (b.kind_code = c18.code AND c18.cate_code = 18)");
            sbSql.Append(" INNER JOIN code_dictionary c19 ON (a.balance_side = c19.code AND c19.cate_code = 19)");

            return sbSql.ToString();
        }
        /// <summary>
        /// A null key means no focused row; after a confirmed save, only that account's row is
        /// reloaded.
        /// </summary>
        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            string strCode = GetRowKey(dataGrid1.View.FocusedRowHandle);
            if (strCode == null)
            {
                MessageBox.Show(Properties.Resources.MSG_EDIT_SELECT);
                return;
            }
            bool? result = new AcntSaveWindow(SaveMode.EDIT) { Owner = Owner, Code = strCode }.ShowDialog();
            if (result == true)
            {
                RefreshSheetRow(strCode, SaveMode.EDIT);
            }
        }

        /// <summary>
        /// Re-reads one account with a parameterized code. ADDNEW appends and selects it; EDIT
        /// overwrites the existing row. If the query returns nothing, the grid is left unchanged.
        /// </summary>
        private void RefreshSheetRow(string _code, SaveMode _savemode)
        {
            DataTable dt = GVar.Db.GetDataTable(GetSqlSelect() + " WHERE a.code = @code", new[] { GVar.Db.CreateDbParameter("@code", _code) }, false);
            if (dt == null || dt.Rows.Count == 0) return;

            switch (_savemode)
            {
                case SaveMode.ADDNEW:
                    m_dtTable.ImportRow(dt.Rows[0]);
                    // ImportRow appends at the end of Rows, so Count - 1 is the new row's list
                    // index.
                    dataGrid1.SelectedItem = dataGrid1.GetRowByListIndex(m_dtTable.Rows.Count - 1);
                    break;
                case SaveMode.EDIT:
                    GVar.Db.DataRowOverwrite(dt.Rows[0], m_dtTable);
                    break;
            }
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // A new account starts in the category chosen in the tree; each save calls
            // SaveWindowHandler, so the dialog result is not needed.
            TreeViewItem tvItem = treeCategory.SelectedItem as TreeViewItem;
            DataRow drCate = (tvItem == null) ? null : tvItem.Tag as DataRow;
            new AcntSaveWindow(SaveMode.ADDNEW)
            {
                Owner = Owner,
                CateCode = (drCate == null) ? null : drCate["code"].ToString(),
                IsShowContinue = true,
                CallerHandler = SaveWindowHandler
            }.ShowDialog();
        }


        /// <summary>
        /// Passed to AcntSaveWindow as CallerHandler; it receives the saved code and mode and
        /// patches the grid.
        /// </summary>
        private void SaveWindowHandler(string _code, SaveMode _saveMode)
        {
            RefreshSheetRow(_code, _saveMode);
        }
        /// <summary>
        /// DEL authority is checked again at click time, not only through the disabled button.
        /// </summary>
        private void btnDel_Click(object sender, RoutedEventArgs e)
        {
            if (!GVar.Auth.CheckAuth(this.GetType().Name, AuthorityType.DEL)) return;
            MainDataDelete(dataGrid1.View.FocusedRowHandle);
        }
        /// <summary>
        /// Returns true only after the database delete succeeds and the grid row is removed.
        /// </summary>
        private bool MainDataDelete(int _rowHandle)
        {
            string strCode = GetRowKey(_rowHandle);
            if (strCode == null)
            {
                MessageBox.Show(Properties.Resources.MSG_DEL_SELECT);
                return false;
            }
            if (MsgBox.ShowYesNo(Properties.Resources.MSG_DEL_YN, "계정과목 삭제", false) == MessageBoxResult.No)
            {
                return false;
            }

            // The table refuses default accounts and accounts that slip lines use.
            if (!m_dbObject.DeleteRow(strCode, false))
            {
                // An empty error message leaves the failure silent apart from the false result.
                if (m_dbObject.LastInvalidErrMessage != string.Empty)
                {
                    MessageBox.Show(m_dbObject.LastInvalidErrMessage);
                }
                return false;
            }
            FloatMsg.Show(Properties.Resources.MSG_DEL_SUCC, this);

            // The grid row goes only after the database delete succeeds.
            GVar.Db.DataRowDelete(m_dtTable, strCode);
            dataGrid1.View.Focus();
            return true;
        }

        /// <summary>
        /// Prints the grid in landscape, with the form title and the login user's office name in
        /// the header.
        /// </summary>
        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            MjDataGridPrintContent gridContent = new MjDataGridPrintContent();
            gridContent.Header.Title = this.Title;
            gridContent.Header.LeftText = GVar.LoginUser.OfficeName;
            gridContent.IsLandscape = true;
            dataGrid1.PrintDialog(gridContent);
        }

        private void btnExcel_Click(object sender, RoutedEventArgs e)
        {
            GMod.ExportToExcel(dataGrid1);
        }
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        private void txtFind_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter in the find box runs the same query as F5.
            if (e.Key == Key.Return)
            {
                ControlsUtil.PerformClick(btnQuery);
                e.Handled = true;
            }
        }
        private void btnFindSetup_Click(object sender, RoutedEventArgs e)
        {
            m_FindSetupWindow.ShowDialog(btnFindSetup);
        }
        /// <summary>
        /// RemovedItems is empty when the combo gets its first selection, so only a real change
        /// requeries.
        /// </summary>
        private void cmbHideData_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0)
            {
                return;
            }
            btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        /// <summary>
        /// 행핸들(화면)의 키문자 리턴
        /// </summary>
        /// <param name="_rowHandle"></param>
        /// <returns>키문자열 리턴. -1 이면 null 리턴</returns>
        private string GetRowKey(int _rowHandle)
        {
            if (_rowHandle < 0) return null;

            DataRowView row = dataGrid1.GetRow(_rowHandle) as DataRowView;
            // The key column name comes from the accounts table object, not from the grid.
            return row.Row[m_dbObject.KeyField].ToString();
        }
        /// <summary>
        /// Only a left double-click opens the edit dialog.
        /// </summary>
        private void dataview_RowDoubleClick(object sender, DevExpress.Xpf.Grid.RowDoubleClickEventArgs e)
        {
            if (e.ChangedButton != System.Windows.Input.MouseButton.Left)
            {
                return;
            }
            ControlsUtil.PerformClick(btnEdit);
        }
        /// <summary>
        /// Enter opens the edit dialog instead of moving to the next row.
        /// </summary>
        private void dataGrid1_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                e.Handled = true;
                ControlsUtil.PerformClick(btnEdit);
            }
        }

        private void RadioButton_Click(object sender, RoutedEventArgs e)
        {

        }
        /// <summary>
        /// OldValue is null only for the first selection made while the tree is built, so that
        /// selection is skipped.
        /// </summary>
        private void treeCategory_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (e.OldValue == null) return;

            RefreshSheet(e.NewValue as TreeViewItem);
        }

        /// <summary>
        /// The tree is greyed and disabled while find text exists, because RefreshSheet ignores it
        /// then.
        /// </summary>
        private void txtFind_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (txtFind.Text == string.Empty)
            {
                treeCategory.IsEnabled = true;
                treeCategory.ClearValue(TreeView.BackgroundProperty);
            }
            else
            {
                treeCategory.IsEnabled = false;
                treeCategory.Background = Brushes.LightGray;
            }

        }

        /// <summary>
        /// Each change of current account reloads both brief grids; with no current row, loaded
        /// brief tables are cleared instead.
        /// </summary>
        private void dataGrid1_CurrentItemChanged(object sender, DevExpress.Xpf.Grid.CurrentItemChangedEventArgs e)
        {
            DataRowView cur = e.NewItem as DataRowView;
            if (cur == null)
            {
                if (m_dtTableBottoms[0] != null) m_dtTableBottoms[0].Clear();
                if (m_dtTableBottoms[1] != null) m_dtTableBottoms[1].Clear();
                return;
            }

            this.Cursor = Cursors.Wait;
            RefreshSheetBrief(cur["code"].ToString());
            this.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// btnBrief1Del targets grid 0, and any other sender targets grid 1.
        /// </summary>
        private void btnBriefDel_Click(object sender, RoutedEventArgs e)
        {

            int gridIndex;
            Button senderBtn = sender as Button;
            gridIndex = (senderBtn.Name == "btnBrief1Del") ? 0 : 1;

            BriefDelete(gridIndex, m_dataGridBottoms[gridIndex].View.FocusedRowHandle);
        }

        /// <summary>
        /// For slip_type 0 and 1, loads the account's briefs ordered by seq, keys the table on seq,
        /// binds it and appends a blank entry row.
        /// </summary>
        private void RefreshSheetBrief(string _acntCode)
        {
            m_acntCode = _acntCode;

            for (int i = 0; i < this.m_dtTableBottoms.Length; i++)
            {
                StringBuilder sbSql = new StringBuilder();
                sbSql.Append("SELECT m.*");
                sbSql.Append(" FROM account_briefs m");
                sbSql.AppendFormat(" WHERE m.account_code='{0}'", _acntCode.Replace("'", "''"));
                sbSql.AppendFormat(" AND m.slip_type={0}", i);
                sbSql.Append(" ORDER BY m.seq");
                string strSql = sbSql.ToString();

                if (m_dtTableBottoms[i] != null) m_dtTableBottoms[i].Dispose();
                m_dtTableBottoms[i] = GVar.Db.GetDataTable(strSql, true);
                if (m_dtTableBottoms[i] != null)
                {
                    GVar.Db.CreateTablePrimaryKey(m_dtTableBottoms[i], new string[] { "seq" });
                    //시퀀스 널 허용. 널을 허용하지 않으면 마지막 빈신규행 추가 불가
                    m_dtTableBottoms[i].Columns["seq"].AllowDBNull = true;
                    m_dataGridBottoms[i].ItemsSource = m_dtTableBottoms[i];
                    // The trailing blank row is where new briefs are typed;
                    // tableViewBt_CellValueChanged inserts it once a brief is entered.
                    AddNewBriefRow(i);
                }
            }

        }

        /// <summary>
        /// An empty key identifies the blank entry row, which has no database record yet. The
        /// database delete uses the key field, but the grid row is removed by seq because the grid
        /// table is keyed on seq.
        /// </summary>
        private bool BriefDelete(int _gridIndex, int _rowHandle)
        {
            if (!GVar.Auth.CheckAuth(this.GetType().Name, AuthorityType.DEL)) return false;

            DataRowView dataRowView = GetBriefRow(_gridIndex, _rowHandle);
            if (dataRowView == null)
            {
                MessageBox.Show(Properties.Resources.MSG_DEL_SELECT);
                return false;
            }
            String strKey = dataRowView.Row[m_dbBriefObject.KeyField].ToString();
            String strSeq = dataRowView.Row["seq"].ToString();

            if (strKey == string.Empty)
            {
                MsgBox.ShowInformation(Properties.Resources.MSG_DEL_LAST_ROW);
                return false;
            }
            if (MsgBox.ShowYesNo(Properties.Resources.MSG_DEL_YN, "적요 삭제", false) == MessageBoxResult.No)
            {
                return false;
            }

            if (!m_dbBriefObject.DeleteRow(strKey, false))
            {
                if (m_dbBriefObject.LastInvalidErrMessage != string.Empty)
                {
                    MessageBox.Show(m_dbBriefObject.LastInvalidErrMessage);
                }
                else
                {
                    MessageBox.Show("알수 없는 오류 발생!");
                }
                return false;
            }
            FloatMsg.Show(Properties.Resources.MSG_DEL_SUCC, this);

            // seq is passed because m_dtTableBottoms is keyed on seq in RefreshSheetBrief.
            GVar.Db.DataRowDelete(m_dtTableBottoms[_gridIndex], strSeq);
            m_dataGridBottoms[_gridIndex].View.Focus();
            return true;
        }
        /// <summary>
        /// 행핸들(화면)의 키문자 리턴
        /// </summary>
        /// <param name="_rowHandle"></param>
        /// <returns>키문자열 리턴. -1 이면 null 리턴</returns>
        private string GetBriefRowKey(int _gridIndex, int _rowHandle)
        {
            if (_rowHandle < 0) return null;

            DataRowView row = m_dataGridBottoms[_gridIndex].GetRow(_rowHandle) as DataRowView;
            return row.Row[m_dbBriefObject.KeyField].ToString();
        }
        /// <summary>
        /// 행핸들(화면)의 행 리턴
        /// </summary>
        /// <param name="_rowHandle"></param>
        /// <returns>행 리턴. -1 이면 null 리턴</returns>
        private DataRowView GetBriefRow(int _gridIndex, int _rowHandle)
        {
            if (_rowHandle < 0) return null;

            DataRowView row = m_dataGridBottoms[_gridIndex].GetRow(_rowHandle) as DataRowView;
            return row;
        }

        /// <summary>
        /// Fills a new row from the brief table object with the current account, the slip type
        /// equal to the grid index, and the login user as creator and updater.
        /// </summary>
        private DataRow AddNewBriefRow(int _gridIndex)
        {
            DataRow dr = m_dbBriefObject.GetNewRow(m_dtTableBottoms[_gridIndex]);
            dr["account_code"] = m_acntCode;
            dr["slip_type"] = _gridIndex;
            dr["data_creator"] = GVar.LoginUser.UserCode;
            dr["data_updater"] = GVar.LoginUser.UserCode;
            return dr;
        }


        /// <summary>
        /// Only a new row with a value is checked; a seq already present in the same slip type's
        /// table is refused. For example, with seq 1 and 2 loaded, typing 2 on the blank row finds
        /// the existing row and the entry is rejected.
        /// </summary>
        private void GridColumn_Seq_Validate(object sender, DevExpress.Xpf.Grid.GridCellValidationEventArgs e)
        {
            int gridIndex;
            DevExpress.Xpf.Grid.GridColumn Column = sender as DevExpress.Xpf.Grid.GridColumn;
            gridIndex = (Column.Name == "colb1_seq") ? 0 : 1;
            DataRow dr = ((DataRowView)e.Row).Row;
            //데이터 행이 없을 경우 무시
            if (dr.RowState == DataRowState.Added && e.Value != null)
            {
                //입력한 seq값이 같은 값이 있는지 검색
                DataRow myDr = m_dtTableBottoms[gridIndex].Rows.Find(e.Value);
                // A match comes from the table's seq primary key, so duplicates are checked within
                // one grid only.
                if (myDr != null)
                {
                    e.IsValid = false;
                    e.ErrorContent = ("이미 입력된 적요번호입니다.");
                    MsgBox.ShowInformation(e.ErrorContent.ToString());

                }
            }
        }
        /// <summary>
        /// Writes each changed cell to the database. On the blank row, only a change to brief
        /// triggers validation and insert, then a fresh blank row. On saved rows seq is locked, and
        /// other fields go through UpdateBrief.
        /// </summary>
        private void tableViewBt_CellValueChanged(object sender, DevExpress.Xpf.Grid.CellValueChangedEventArgs e)
        {
            int gridIndex;
            DevExpress.Xpf.Grid.TableView tblView = sender as DevExpress.Xpf.Grid.TableView;
            gridIndex = (tblView.Name == "tableViewBt1") ? 0 : 1;
            object value = e.Value;
            DataRow dr = ((DataRowView)e.Row).Row;
            // A cleared cell becomes the non-null default for the column's type and is written
            // back to the row.
            if (value == System.DBNull.Value)
            {
                value = GVar.Db.GetDbNotNullValue(m_dtTableBottoms[gridIndex].Columns[e.Column.FieldName].DataType);
                dr[e.Column.FieldName] = value;
            }
            // An unchanged value causes no database write.
            if (e.OldValue == value || e.OldValue.Equals(value))
            {
                return;
            }
            if (m_isReadOnlyAuth)
            {
                MsgBox.ShowInformation("읽기전용 권한이므로 입력을 할 수 없습니다.");
                return;
            }
            int listIndex = m_dataGridBottoms[gridIndex].GetListIndexByRowHandle(e.RowHandle);
            // Added rows are the blank entry row; earlier cells such as seq simply stay on it
            // until brief is filled.
            if (dr.RowState == DataRowState.Added)
            {//신규행이면,
                if (e.Column.FieldName != "brief")
                {
                    return;
                }
                DataRow addDr = dr;
                if (!m_dbBriefObject.IsValidInput(SaveMode.ADDNEW, addDr))
                {
                    if (m_dbBriefObject.LastInvalidErrMessage != string.Empty)
                    {
                        MessageBox.Show(m_dbBriefObject.LastInvalidErrMessage);
                    }
                    else
                    {
                        MessageBox.Show("알 수 없는 오류 발생!");
                    }
                    addDr[e.Column.FieldName] = e.OldValue;
                    return;
                }
                // A new blank row is appended only when the insert succeeds.
                if (m_dbBriefObject.InsertRow(addDr, true))
                {
                    AddNewBriefRow(gridIndex);
                }
            }
            else
            {//신규행이 아니면,
                // seq is the grid table's key, so edits to it on saved rows are reverted.
                if (e.Column.FieldName == "seq")
                {
                    MsgBox.ShowInformation("적요번호는 수정할 수 없습니다.", "적요번호");
                    dr[e.Column.FieldName] = e.OldValue;
                    return;
                }

                //현재행 변경내역 적용 - add만 했을 경우 아래 코드가 없으면 ProposedVersion에 값이 남아 있어 소트가 변경 안되었었음.
                if (dr.RowState == DataRowState.Unchanged && dr.HasVersion(DataRowVersion.Proposed))
                {
                    dr.EndEdit();
                }
                UpdateBrief(dr, e.Column.FieldName, listIndex);
            }

        }
        /// <summary>
        /// 적요 행 업데이트
        /// </summary>
        /// <param name="_dtRow"></param>
        /// <returns></returns>
        private bool UpdateBrief(DataRow _dtRow, String _fieldName, int _listindex)
        {
            if (m_isReadOnlyAuth)
            {
                MsgBox.ShowInformation("읽기전용 권한이므로 입력을 할 수 없습니다.");
                return false;
            }
            // Stamps the current user as updater, validates in EDIT mode, and on failure restores
            // the field's Original version before returning false.
            _dtRow["data_updater"] = GVar.LoginUser.UserCode;

            if (!m_dbBriefObject.IsValidInput(SaveMode.EDIT, _dtRow))
            {
                if (m_dbBriefObject.LastInvalidErrMessage != string.Empty)
                {
                    MessageBox.Show(m_dbBriefObject.LastInvalidErrMessage);
                }
                else
                {
                    MessageBox.Show("알 수 없는 오류 발생!");
                }
                _dtRow[_fieldName] = _dtRow[_fieldName, DataRowVersion.Original];
                return false;
            }

            // The result reports whether the database update succeeded.
            if (!m_dbBriefObject.UpdateRow(_dtRow, true))
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Enforces entry order on the blank row: until seq has a value, editing any other column
        /// is cancelled.
        /// </summary>
        private void tableViewBt_ShowingEditor(object sender, DevExpress.Xpf.Grid.ShowingEditorEventArgs e)
        {
            int gridIndex;
            DevExpress.Xpf.Grid.TableView tblView = sender as DevExpress.Xpf.Grid.TableView;
            gridIndex = (tblView.Name == "tableViewBt1") ? 0 : 1;
            //신규 행이면
            DataRow dr = ((DataRowView)e.Row).Row;
            
            if (dr.RowState == DataRowState.Added && dr["seq"].ToString() == string.Empty && e.Column.FieldName != "seq")
            {
                e.Cancel = true;
                // Moving back one cell returns focus toward the seq column so it is filled first.
                m_dataGridBottoms[gridIndex].View.MovePrevCell();
                return;
            }
        }






    }
}
