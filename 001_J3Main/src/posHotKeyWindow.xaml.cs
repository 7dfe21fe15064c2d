/*
 * Lets the user assign products to 26 letter hot keys (A to Z) and keeps the assignments in the
 * text file DBS\PosHotKey.dat under the application base directory. RefreshSheet builds the grid
 * table from a product_m query whose aliases supply the columns, adds 13 rows pairing A–M with
 * N–Z, then reads the file and fills each key's half of a row from product_m. Typing in a name
 * cell opens the product finder and copies the chosen product into that half. Delete clears one
 * half in memory only, and Save rewrites the whole file from every half that has a code1. A
 * checkbox stores an on/off flag in the form config.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using J3Main.BaseClasses;
using J3Main.DbObject;
using J3Main.Modules;
using J3Main.Properties;
using MjLib;
using MjWpfControls;

namespace J3Main
{
    public partial class PosHotKeyWindow : Window
    {
        /// <summary>
        /// Null until the first RefreshSheet; each refresh disposes the previous table and replaces
        /// it, and every handler reads rows from the current one.
        /// </summary>
        DataTable m_dtTable; //조회 테이블
        IConfigManager m_cfgForm;
        IConfigManager m_cfgGrid;
        /// <summary>
        /// Read line by line by LoadHotKey; KeySave deletes it and KeySaveFile appends to it.
        /// </summary>
        private string m_sFilePath;

        public PosHotKeyWindow()
        {
            this.InitializeComponent();

            m_cfgForm = GMod.GetUserConfig(GetType().Name, BizConfigLocation.UserConfig);
            // The grid config is looked up by the form config's ID, so this must follow the line
            // above.
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());

            m_sFilePath = AppDomain.CurrentDomain.BaseDirectory + @"DBS\PosHotKey.dat";
        }

        /// <summary>
        /// Closes the window at once if the shared load routine or InitControls reports failure.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // 폼 초기화
            if (GMod.WindowLoadedCommon(this
                        , m_cfgForm) == false)
            {
                this.Close();
                return;
            }

            if (this.InitControls() == false)
            {
                Close();
                return;
            }
        }

        private bool InitControls()
        {
            // bool.ToString gives "False", so a missing key (default "False") leaves the box
            // unchecked; any other stored text checks it.
            if (m_cfgForm.GetValue("POS_단축키사용여부", false.ToString()) == false.ToString())
            {
                this.chkHKeyEnable.IsChecked = false;
            }
            else
            {
                this.chkHKeyEnable.IsChecked = true;
            }

            this.InitSpread();

            return true;
        }

        #region[InitSpread]

        private void InitSpread()
        {
            this.dataGrid1.SetMjStyle(
                m_cfgGrid, this, MjDataGrid.MjDataGridStyle.Nothing);
        }
        #endregion

        /// <summary>
        /// The first query runs after the content is rendered, not during Loaded.
        /// </summary>
        private void Window_ContentRendered(object sender, System.EventArgs e)
        {
            this.RefreshSheet();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            #region [저장유무 확인]

            // Only Modified rows count; RefreshSheet and KeySave both end with AcceptChanges, so
            // only edits or deletes made since the last load or save trigger the prompt.
            bool bUpdated = false;
            for (int i = 0; m_dtTable != null && i < m_dtTable.Rows.Count; i++)
            {
                if (m_dtTable.Rows[i].RowState == DataRowState.Modified)
                {
                    bUpdated = true;

                    break;
                }
            }

            if (bUpdated)
            {
                if (MsgBox.ShowYesNo(
                    this
                    , Properties.Resources.MSG_NOT_SAVED_CLOSE
                    , "닫기 확인"
                    , false) == MessageBoxResult.No)
                {
                    // Cancelling returns before the common closing routine and the layout save, so
                    // neither runs for a cancelled close.
                    e.Cancel = true;
                    dataGrid1.View.Focus();
                    return;
                }
            }
            #endregion [저장유무 확인]

            GMod.WindowClosingCommon(
                       this
                       , m_cfgForm);

            this.dataGrid1.MjSaveLayout();
        }


        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Each function key presses a toolbar button only when no modifier is held; Handled
            // stops the key from reaching the focused control.
            switch (e.Key)
            {
                case Key.Escape:
                    if (Keyboard.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(this.btnClose);
                        e.Handled = true;
                    }
                    break;

                case Key.F2:
                    if (Keyboard.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(this.btnSave);
                        e.Handled = true;
                        // Focus goes back to the grid so keyboard editing continues after saving
                        // or deleting.
                        dataGrid1.View.Focus();
                    }
                    break;
                case Key.F4:
                    if (Keyboard.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(this.btnDel);
                        e.Handled = true;
                        dataGrid1.View.Focus();
                    }
                    break;
                case Key.F5:
                    if (Keyboard.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(this.btnQuery);
                        e.Handled = true;
                    }
                    break;
                case Key.F7:
                    if (Keyboard.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(this.btnPrint);
                        e.Handled = true;
                    }
                    break;
                case Key.F8:
                    if (Keyboard.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(this.btnExcel);
                        e.Handled = true;
                    }
                    break;
            }
        }

        #region[EventHandle]
        /// <summary>
        /// Runs when a name_af cell is validated: the typed text becomes the finder's search term
        /// for the login user's office. The target row is the m_dtTable row behind the focused grid
        /// row, found through its list index. A chosen product puts its name in the editor and its
        /// code, code1, code2 and norm in the _af columns; no choice hides the editor and drops the
        /// typed text.
        /// </summary>
        private void name_Validate_product_af(object sender, DevExpress.Xpf.Grid.GridCellValidationEventArgs e)
        {
            DataRow rowFocus = m_dtTable.Rows[this.dataGrid1.GetListIndexByRowHandle(this.dataGrid1.View.FocusedRowHandle)];

            var parameter = new ProductFindWindow.Params(
                                e.Value == null ? String.Empty : e.Value.ToString());
            parameter.Ocode = GVar.LoginUser.OfficeCode;
            parameter.IsAllowAddNew = true;
            IFindBox f = new ProductTable.DataFind();

            var rtRow = ProductTable.ShowFindWindow(
                            f,
                            parameter,
                            Window.GetWindow(this));

            if (rtRow != null)
            {
                dataGrid1.View.ActiveEditor.EditValue = rtRow["name"];
                rowFocus["code_af"] = rtRow["code"];
                rowFocus["code1_af"] = rtRow["code1"];
                rowFocus["code2_af"] = rtRow["code2"];
                rowFocus["norm_af"] = rtRow["norm"];
            }
            else
            {
                dataGrid1.View.HideEditor();
            }
        }

        /// <summary>
        /// Same as name_Validate_product_af, but the chosen product fills the _bf columns.
        /// </summary>
        private void name_Validate_product_bf(object sender, DevExpress.Xpf.Grid.GridCellValidationEventArgs e)
        {
            DataRow rowFocus = m_dtTable.Rows[this.dataGrid1.GetListIndexByRowHandle(this.dataGrid1.View.FocusedRowHandle)];

            var parameter = new ProductFindWindow.Params(
                                e.Value == null ? String.Empty : e.Value.ToString());
            parameter.Ocode = GVar.LoginUser.OfficeCode;
            parameter.IsAllowAddNew = true;
            IFindBox f = new ProductTable.DataFind();

            var rtRow = ProductTable.ShowFindWindow(
                            f,
                            parameter,
                            Window.GetWindow(this));

            if (rtRow != null)
            {
                dataGrid1.View.ActiveEditor.EditValue = rtRow["name"];
                rowFocus["code_bf"] = rtRow["code"];
                rowFocus["code1_bf"] = rtRow["code1"];
                rowFocus["code2_bf"] = rtRow["code2"];
                rowFocus["norm_bf"] = rtRow["norm"];
            }
            else
            {
                dataGrid1.View.HideEditor();
            }
        }

        /// <summary>
        /// SelectAll is queued on the dispatcher, so it runs after the current event finishes, and
        /// typing then replaces the whole cell text.
        /// </summary>
        private void dataview_ShownEditor(object sender, DevExpress.Xpf.Grid.EditorEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(delegate ()
            {
                e.Editor.SelectAll();
            }));
        }

        /// <summary>
        /// Acts only on Enter in the two product name columns; other columns keep normal Enter
        /// handling.
        /// </summary>
        private void dataview_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                string[] sCol = { "name_af", "name_bf" };  //상품검색항목에서 엔터처리

                if (sCol.Contains(this.dataGrid1.CurrentColumn.FieldName) == false)
                {
                    return;
                }

                string sCd1 = string.Empty;
                string sCd2 = string.Empty;

                if (this.dataGrid1.GetFocusedValue() != null)
                    sCd1 = this.dataGrid1.GetFocusedValue().ToString();
                if (dataGrid1.View.ActiveEditor != null)
                {
                    if (dataGrid1.View.ActiveEditor.EditValue != null)
                        sCd2 = dataGrid1.View.ActiveEditor.EditValue.ToString();
                }

                // When both the stored cell value and the editor text are empty, the editor value
                // is set to 1 and then to an empty string, so it receives an edit but ends empty.
                if (sCd1 == string.Empty && sCd2 == string.Empty)
                {
                    if (dataGrid1.View.ActiveEditor != null)
                    {
                        dataGrid1.View.ActiveEditor.EditValue = 1;
                        dataGrid1.View.ActiveEditor.EditValue = string.Empty;
                    }
                }
            }
        }

        /// <summary>
        /// With exactly one row, focusing the grid opens that cell's editor immediately if none is
        /// open.
        /// </summary>
        private void dataview_GotFocus(object sender, RoutedEventArgs e)
        {
            if (m_dtTable != null && m_dtTable.Rows.Count == 1)
            {
                if (dataview.ActiveEditor == null)
                    dataview.ShowEditor();
            }
        }

        /// <summary>
        /// After a column change caused by Enter, any column that is not a tab stop is skipped, so
        /// Enter moves only between name_af and name_bf. The IsInitialized check keeps it from
        /// running before the window is set up.
        /// </summary>
        private void dataGrid1_CurrentColumnChanged(object sender, DevExpress.Xpf.Grid.CurrentColumnChangedEventArgs e)
        {
            if (this.IsInitialized == false)
                return;

            if (Keyboard.IsKeyDown(Key.Return) == false && dataGrid1.IsEnterKeyPressed == false)
            {
                return;
            }

            if (IsTabStopColumn(e.NewColumn.FieldName) == false)
            {
                this.dataview.MoveNextCell();
            }
        }

        /// <summary>
        /// Only the two product name columns are stops; any other field name returns false.
        /// </summary>
        bool IsTabStopColumn(string _fieldName)
        {
            if (_fieldName == "name_af" || _fieldName == "name_bf")
                return true;

            return false;
        }

        #endregion[EventHandle]

        #region [Event]

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            this.Cursor = Cursors.Wait;

            this.KeySave();

            this.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Deletion needs a focused data row, a cursor in name_af or name_bf, a code1 on that half
        /// and a Yes answer. It only clears the row in memory; the file changes on the next save.
        /// </summary>
        private void btnDel_Click(object sender, RoutedEventArgs e)
        {
            string sCd1 = this.GetRowKey(dataGrid1.View.FocusedRowHandle);
            string sCd = string.Empty;

            // 0 selects the _af half, 1 the _bf half; passed on to KeyDel.
            int nType = 0;
            sCd = "삭제할 상품항목을 선택하여 주십시오\n(현재 커서가 위치한 곳의 단축키 삭제)";

            if (sCd1 == null)
            {
                MessageBox.Show(sCd, "확인");
                return;
            }

            string strCol = dataGrid1.CurrentColumn.FieldName;
            if (strCol != "name_af" && strCol != "name_bf")
            {
                MessageBox.Show(sCd, "확인");
                return;
            }

            var rowFocus = m_dtTable.Rows[dataGrid1.GetListIndexByRowHandle(dataGrid1.View.FocusedRowHandle)];
            if (this.dataGrid1.CurrentColumn.FieldName == "name_af")
            {
                nType = 0;
                if (rowFocus["code1_af"].ToString() == "")
                {
                    sCd = "상품이 지정된 단축키만 삭제가능합니다.\n(현재 커서가 위치한 곳의 단축키 삭제)";

                    MessageBox.Show(sCd, "확인");

                    return;
                }
            }
            else if (this.dataGrid1.CurrentColumn.FieldName == "name_bf")
            {
                nType = 1;
                if (rowFocus["code1_bf"].ToString() == "")
                {
                    sCd = "상품이 지정된 단축키만 삭제가능합니다.\n(현재 커서가 위치한 곳의 단축키 삭제)";

                    MessageBox.Show(sCd, "확인");

                    return;
                }
            }

            if (MsgBox.ShowYesNo(
                "현재 커서위치의 단축키를 삭제할까요?"
                , "단축키 삭제"
                , false)
                == MessageBoxResult.No)
            {
                return;
            }

            this.KeyDel(nType);
        }

        /// <summary>
        /// Prints the grid in landscape with the window title and the login user's office name in
        /// the header.
        /// </summary>
        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            MjDataGridPrintContent content = new MjDataGridPrintContent();

            content.Header.Title = this.Title;
            content.Header.LeftText = GVar.LoginUser.OfficeName;
            content.IsLandscape = true; // 가로출력

            dataGrid1.PrintDialog(content, false);
        }

        private void btnExcel_Click(object sender, RoutedEventArgs e)
        {
            GMod.ExportToExcel(this.dataGrid1);
        }

        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            this.RefreshSheet();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Stores IsChecked as "True" or "False", the form InitControls compares against on the
        /// next open.
        /// </summary>
        private void chkHKeyEnable_Click(object sender, RoutedEventArgs e)
        {
            this.m_cfgForm.SetValue("POS_단축키사용여부", chkHKeyEnable.IsChecked.ToString());
        }

        #endregion [Event]

        #region [단축키 관리]

        /// <summary>
        /// Steps run in order: query, primary key, bind, 13 key rows, file contents, then
        /// AcceptChanges last so values loaded from the file count as unchanged and closing does
        /// not prompt.
        /// </summary>
        private void RefreshSheet()
        {
            string sSql = this.GetSqlSelect();

            if (m_dtTable != null)
            {
                m_dtTable.Dispose();
            }

            m_dtTable = GVar.Db.GetDataTable(sSql, true, false);
            // With row_key as primary key, a row_key that is already present makes Rows.Add throw
            // in AddEmptyRow_Base.
            GVar.Db.CreateTablePrimaryKey(m_dtTable, new string[] { "row_key" });

            dataGrid1.ItemsSource = m_dtTable;
            this.AddEmptyRow_Base();
            this.LoadHotKey();

            if (m_dtTable.Rows.Count == 0)
            {
                // Shown only when the table still has no rows after the key rows and file have
                // been added.
                MjWpfForms.FloatMsg.Show(Properties.Resources.MSG_FIND_FAIL);
            }
            else
            {
                this.dataGrid1.View.Focus();
            }

            m_dtTable.AcceptChanges();
        }

        /// <summary>
        /// Row i gets row_key i and the letters 'A'+i and 'N'+i; for example i = 2 gives C and P,
        /// so rows 0 to 12 cover A–Z once.
        /// </summary>
        private void AddEmptyRow_Base()
        {
            for (int i = 0; i < 13; i++)
            {
                DataRow newRow = m_dtTable.NewRow();
                newRow["row_key"] = i;

                switch (i)
                {
                    case 0:
                        newRow["key_name_af"] = "A";
                        newRow["key_name_bf"] = "N";
                        break;

                    case 1:
                        newRow["key_name_af"] = "B";
                        newRow["key_name_bf"] = "O";
                        break;

                    case 2:
                        newRow["key_name_af"] = "C";
                        newRow["key_name_bf"] = "P";
                        break;

                    case 3:
                        newRow["key_name_af"] = "D";
                        newRow["key_name_bf"] = "Q";
                        break;

                    case 4:
                        newRow["key_name_af"] = "E";
                        newRow["key_name_bf"] = "R";
                        break;

                    case 5:
                        newRow["key_name_af"] = "F";
                        newRow["key_name_bf"] = "S";
                        break;

                    case 6:
                        newRow["key_name_af"] = "G";
                        newRow["key_name_bf"] = "T";
                        break;

                    case 7:
                        newRow["key_name_af"] = "H";
                        newRow["key_name_bf"] = "U";
                        break;

                    case 8:
                        newRow["key_name_af"] = "I";
                        newRow["key_name_bf"] = "V";
                        break;

                    case 9:
                        newRow["key_name_af"] = "J";
                        newRow["key_name_bf"] = "W";
                        break;

                    case 10:
                        newRow["key_name_af"] = "K";
                        newRow["key_name_bf"] = "X";
                        break;

                    case 11:
                        newRow["key_name_af"] = "L";
                        newRow["key_name_bf"] = "Y";
                        break;

                    case 12:
                        newRow["key_name_af"] = "M";
                        newRow["key_name_bf"] = "Z";
                        break;
                }

                m_dtTable.Rows.Add(newRow);
            }
        }

        /// <summary>
        /// Each file line is one key letter followed by a product code1; for example "C12345" gives
        /// key "C" and code1 "12345". Empty lines are skipped, and a missing file leaves all keys
        /// unassigned.
        /// </summary>
        private void LoadHotKey()
        {
            FileInfo fInfo = new FileInfo(m_sFilePath);
            string sKey = string.Empty;
            string sCode1 = string.Empty;

            if (fInfo.Exists)
            {
                string[] strData = File.ReadAllLines(m_sFilePath);
                if (strData.Length > 0)
                {
                    for (int i = 0; i < strData.Length; i++)
                    {
                        if (strData[i].Length == 0) continue;
                        sKey = strData[i].Substring(0, 1);
                        // Takes everything after the first character; a one-character line gives
                        // an empty code1.
                        sCode1 = strData[i].Substring(1, strData[i].Length - 1);

                        GridLoad(sKey, sCode1);
                    }
                }
            }
        }

        /// <summary>
        /// Scans rows in order, checking the _af letter before the _bf letter, and fills the first
        /// match. A letter outside A–Z, such as lowercase, matches nothing and is ignored. A later
        /// line for the same letter overwrites an earlier one.
        /// </summary>
        private void GridLoad(string _sKey_Name, string _sPCode1)
        {
            for (int i = 0; i < m_dtTable.Rows.Count; i++)
            {
                DataRow rowFocus = m_dtTable.Rows[i];

                if (rowFocus["key_name_af"].ToString() == _sKey_Name)
                {
                    SetRowValue(rowFocus, _sPCode1, 0);
                    break;
                }
                else if (rowFocus["key_name_bf"].ToString() == _sKey_Name)
                {
                    SetRowValue(rowFocus, _sPCode1, 1);
                    break;
                }
            }
        }

        /// <summary>
        /// Uses the first product_m row whose code1 equals the stored code. With no match the row
        /// stays empty, so that key is not written on the next save.
        /// </summary>
        private void SetRowValue(DataRow _nRow, string _code, int _iType)
        {
            string sSql = string.Empty;
            DataTable dt = null;

            // Single quotes in the code are doubled so the value stays a valid SQL string literal.
            sSql = "select code, code1, code2, name, norm from product_m where code1 = '" + _code.Replace("'", "''") + "'";
            dt = GVar.Db.GetDataTable(sSql, true, false);

            if (dt.Rows.Count > 0)
            {
                if (_iType == 0)
                {
                    _nRow["code_af"] = dt.Rows[0]["code"];
                    _nRow["code1_af"] = dt.Rows[0]["code1"];
                    _nRow["code2_af"] = dt.Rows[0]["code2"];
                    _nRow["name_af"] = dt.Rows[0]["name"];
                    _nRow["norm_af"] = dt.Rows[0]["norm"];
                }
                else
                {
                    _nRow["code_bf"] = dt.Rows[0]["code"];
                    _nRow["code1_bf"] = dt.Rows[0]["code1"];
                    _nRow["code2_bf"] = dt.Rows[0]["code2"];
                    _nRow["name_bf"] = dt.Rows[0]["name"];
                    _nRow["norm_bf"] = dt.Rows[0]["norm"];
                }
            }
        }

        /// <summary>
        /// The select only defines the column layout: row_key, a key letter and code, code1, code2,
        /// name and norm for each half, taken from product_m filtered by code = -1.
        /// </summary>
        private string GetSqlSelect()
        {
            string sSql = string.Empty;

            sSql = " select";
            sSql += " 1 as row_key, ";
            sSql += " 'A' as key_name_af, code as code_af, code1 as code1_af, code2 as code2_af, name as name_af, norm as  norm_af, ";
            sSql += " 'N' as key_name_bf, code as code_bf, code1 as code1_bf, code2 as code2_bf, name as name_bf, norm as  norm_bf ";
            sSql += " from product_m where code = -1 ";

            return sSql;
        }

        /// <summary>
        /// Returns without touching the file when there is no table or no rows. Otherwise it
        /// deletes the file and appends one line per assigned half, _af before _bf in each row,
        /// giving the order A, N, B, O and so on. AcceptChanges then clears the Modified state that
        /// Window_Closing checks.
        /// </summary>
        private void KeySave()
        {
            string sData = string.Empty;

            if (m_dtTable == null)
            {
                return;
            }

            if (m_dtTable.Rows.Count == 0)
            {
                return;
            }

            FileInfo fInfo = new FileInfo(m_sFilePath);
            // The file must be removed first because KeySaveFile only appends; without this, old
            // lines would remain and be read again.
            fInfo.Delete();

            for (int i = 0; i < m_dtTable.Rows.Count; i++)
            {
                DataRow rowFocus = m_dtTable.Rows[i];

                if (rowFocus["code1_af"].ToString() != "")
                {
                    sData = rowFocus["key_name_af"].ToString() + rowFocus["code1_af"].ToString();
                    KeySaveFile(sData);
                }

                if (rowFocus["code1_bf"].ToString() != "")
                {
                    sData = rowFocus["key_name_bf"].ToString() + rowFocus["code1_bf"].ToString();
                    KeySaveFile(sData);
                }
            }

            m_dtTable.AcceptChanges();

            MjWpfForms.FloatMsg.Show(Properties.Resources.MSG_SAVE_SUCC, this.Owner);
        }

        /// <summary>
        /// Opens the file in append mode with UTF-8 for each line. A failure shows the exception
        /// message and KeySave carries on with the next key.
        /// </summary>
        private void KeySaveFile(string sKey)
        {
            try
            {
                StreamWriter writer = new StreamWriter(m_sFilePath, true, System.Text.Encoding.UTF8);
                
                writer.WriteLine(sKey);
                writer.Close();
            }
            catch (System.Exception e)
            {
                MjLib.MsgBox.ShowInformation(e.Message, "");
            }
        }

        /// <summary>
        /// Clears the chosen half of the focused row: code becomes DBNull and the other columns
        /// become empty strings. The empty code1 leaves this key out of the next KeySave, and the
        /// row becomes Modified, so closing prompts until it is saved.
        /// </summary>
        private void KeyDel(int _iType)
        {
            DataRow rowFocus = m_dtTable.Rows[dataGrid1.GetListIndexByRowHandle(dataGrid1.View.FocusedRowHandle)];

            if (_iType == 0)
            {
                rowFocus["code_af"] = DBNull.Value;
                rowFocus["code1_af"] = "";
                rowFocus["code2_af"] = "";
                rowFocus["name_af"] = "";
                rowFocus["norm_af"] = "";
            }
            else
            {
                rowFocus["code_bf"] = DBNull.Value;
                rowFocus["code1_bf"] = "";
                rowFocus["code2_bf"] = "";
                rowFocus["name_bf"] = "";
                rowFocus["norm_bf"] = "";
            }

            MjWpfForms.FloatMsg.Show(Properties.Resources.MSG_DEL_SUCC, this.Owner);
        }

        /// <summary>
        /// A negative handle means no data row is focused and returns null; otherwise the row's
        /// row_key comes back as text.
        /// </summary>
        string GetRowKey(int _rowHandle)
        {
            if (_rowHandle < 0)
            {
                return null;
            }

            DataRowView rowView = dataGrid1.GetRow(_rowHandle) as DataRowView;

            return rowView.Row["row_key"].ToString();
        }
        #endregion [단축키 관리]
    }
}
