/*
 * Backs a search window. It loads candidate rows into m_dtTable through one of the
 * RefreshSheetCommon overloads, each of which runs the optional local-column callback, puts a
 * primary key on the record's KeyField and binds the table to the grid. After loading,
 * FormShownCommon checks the row count and the search parameters and returns a FindResult telling
 * the window to auto-select, open, offer registration or close. DataSelectCommon then copies the
 * focused or checked rows, found by that primary key, into SelectedDataTable and closes the
 * window, and GetResultRowCommon hands back the first of them. A refresh must come before
 * FormShownCommon, and FormShownCommon before DataSelectCommon, which reads the parameters it
 * stores.
 */
using System;
using System.Linq;
using System.Windows;
using System.Data;

using J3Main.DbObject;
using J3Main.UserControls;

using MjWpfForms;
using MjWpfControls;

using DevExpress.Xpf;
using DevExpress.Xpf.Grid;

namespace J3Main.BaseClasses
{
    class FindWindowHelper
    {
        /// <summary>
        /// Rows the user picked, rebuilt by DataSelectCommon from a clone of m_dtTable's schema;
        /// GetResultRowCommon reads its first row.
        /// </summary>
        public DataTable SelectedDataTable { get; set; }
        /// <summary>
        /// Rows currently bound to the grid; each RefreshSheetCommon overload disposes the previous
        /// table and replaces it, and RefreshSheetRowCommon passes single reloaded rows into it.
        /// </summary>
        public DataTable m_dtTable { get; set; }

        FindSetupWindow m_FindSetupWindow;
        TableBase m_dbObject;
        MjLib.IConfigManager m_cfgForm;

        /// <summary>
        /// Optional callback that receives each freshly loaded table before the primary key is set
        /// and it is bound, so the window can add columns of its own.
        /// </summary>
        AddLocalColumnsHandler m_addLocalColumnsHandler;
        
        System.Windows.Window m_window;
        MjDataGrid m_dataGrid;
        string m_caption;
        /// <summary>
        /// Alias that qualifies the code column in RefreshSheetRowCommon's default WHERE and in the
        /// default ORDER BY; it defaults to "a", so the select text must use that alias.
        /// </summary>
        string m_tblAlias;
        /// <summary>
        /// Set by FormShownCommon and read by DataSelectCommon, so DataSelectCommon must not run
        /// first.
        /// </summary>
        FindWindowParamsBase m_parms;

        /// <summary>
        /// Only stores collaborators; m_dtTable stays null until a refresh runs.
        /// </summary>
        public FindWindowHelper(System.Windows.Window _win, MjDataGrid _mjDataGrid, string _caption,
            TableBase _dbObject, FindSetupWindow _setupWindow,
            MjLib.IConfigManager _config,
            string _tblAlias = "a", AddLocalColumnsHandler _addLocalColumnsHandler = null)
        {
            m_window = _win;
            m_dataGrid = _mjDataGrid;
            m_caption = _caption;
            m_dbObject = _dbObject;
            m_FindSetupWindow = _setupWindow;
            m_cfgForm = _config;
            m_tblAlias = _tblAlias;
            m_addLocalColumnsHandler = _addLocalColumnsHandler;
        }

        /// <summary>
        /// Decides the window's next step from m_dtTable's row count and the find text. For
        /// example, 1 row with find text "A01" returns SELECTED so the window can take it without
        /// showing, while 1 row with empty text, or 2 or more rows, returns SHOW_DIALOG.
        /// </summary>
        public FindResult FormShownCommon(FindWindowParamsBase _parms, 
            string _sErrorMessage = "")
        {
            m_parms = _parms;

            if (m_dtTable.Rows.Count == 1 && !string.IsNullOrEmpty(_parms.FindText))
            {
                return FindResult.SELECTED;
            }
            else if (m_dtTable.Rows.Count < 1)
            {

                // No rows and no search word means the source itself is empty; the default or
                // supplied message is shown and the dialog still opens.
                if (string.IsNullOrEmpty(_parms.FindText))
                {
                    if (_sErrorMessage == "")
                    {
                        MessageBox.Show("등록된 자료가 한건도 없습니다.");
                    }
                    else
                    {
                        MessageBox.Show(_sErrorMessage);
                    }

                    return FindResult.SHOW_DIALOG;
                }

                string msg;
                // IsAllowAddNew is tested before IsAllowProdAddNew, so when both are set only the
                // yes/no add-new question is asked.
                if (_parms.IsAllowAddNew)
                {
                    msg = string.Format("[{0}] {1}은(는) 등록되어 있지 않습니다.\n신규 등록하겠습니까?", _parms.FindText, m_caption);
                    if (MjLib.MsgBox.ShowYesNo(msg, m_caption + " 검색")
                        == MessageBoxResult.Yes)
                    {
                        return FindResult.SHOW_ADDNEW;
                    }

                    return FindResult.CLOSE;
                }
                else if (_parms.IsAllowProdAddNew)
                {
                    msg = string.Format("[{0}] {1}은(는) 등록되어 있지 않습니다.\n\n상품 기초등록을 하고 전표를 등록하려면 [예]를\n\n기초등록을 하지 않고 전표를 등록하려면 [아니요]를\n\n등록을 취소하실려면 [취소]를 누르세요.", _parms.FindText, m_caption);
                    // Yes asks for a full registration (SHOW_ADDNEW), No asks for the product-only
                    // path (SHOW_PRODADDNEW), and Cancel or any other answer closes.
                    MessageBoxResult r = MjLib.MsgBox.ShowYesNoCancel(msg, m_caption + " 검색", 1);
                    if (r == MessageBoxResult.Yes)
                    {
                        return FindResult.SHOW_ADDNEW;
                    }
                    else if (r == MessageBoxResult.No)
                    {
                        return FindResult.SHOW_PRODADDNEW;
                    }

                    return FindResult.CLOSE;
                }
                else // 아무 경우도 해당 안되면 메세지 보여줌
                {
                    // This is an exact type comparison: only an AcntBriefsFindWindow itself, not a
                    // subclass, skips the not-registered message before closing.
                    if (m_window.GetType() != typeof(AcntBriefsFindWindow))
                    {
                        msg = string.Format("[{0}] {1}은(는) 등록되어 있지 않습니다.", _parms.FindText, m_caption);
                        System.Windows.MessageBox.Show(msg);
                    }
                    return FindResult.CLOSE;
                }
            }
            else
            {
                return FindResult.SHOW_DIALOG;

            }
        }

        /// <summary>
        /// Copies the chosen rows into SelectedDataTable and closes the window with DialogResult
        /// true. It returns false and leaves the window open when no data row is focused.
        /// </summary>
        public bool DataSelectCommon()
        {
            if (!m_parms.IsAllowMultiSelect)
            {
                // A negative handle means no data row is focused.
                int _rowHandle = m_dataGrid.View.FocusedRowHandle;
                if (_rowHandle < 0)
                {
                    MessageBox.Show(Properties.Resources.MSG_NOT_SELECT);
                    return false;
                }
                // Clone copies the schema, including the primary key on KeyField that the refresh
                // methods create, which Rows.Find below relies on.
                SelectedDataTable = m_dtTable.Clone();

                string sKey = GetRowKey(_rowHandle);
                if (sKey == null)
                {
                    MessageBox.Show(Properties.Resources.MSG_NOT_SELECT);
                    return false;
                }
                SelectedDataTable.ImportRow(m_dtTable.Rows.Find(sKey));
            }
            else
            {
                // With nothing checked, the focused row is selected, so focusing a row alone
                // counts as a choice.
                if (m_dataGrid.SelectedItems.Count == 0)
                {
                    int _rowHandle = m_dataGrid.View.FocusedRowHandle;
                    if (_rowHandle < 0)
                    {
                        MessageBox.Show(Properties.Resources.MSG_NOT_SELECT);
                        return false;
                    }

                    m_dataGrid.SelectItem(m_dataGrid.View.FocusedRowHandle);
                }

                SelectedDataTable = m_dtTable.Clone();
                foreach (DataRowView rowData in m_dataGrid.SelectedItems)
                {
                    // The key is read from the checked row, and the matching row is fetched from
                    // m_dtTable with Rows.Find using the primary key set at refresh.
                    string sKey = rowData.Row[m_dbObject.KeyField].ToString();
                    if (sKey == null)
                    {
                        MessageBox.Show(Properties.Resources.MSG_NOT_SELECT);
                        return false;
                    }
                    SelectedDataTable.ImportRow(m_dtTable.Rows.Find(sKey));
                }
            }

            // Setting DialogResult lets the ShowDialog caller see success before the window
            // closes.
            m_window.DialogResult = true;
            m_window.Close();
            return true;
        }

        /// <summary>
        /// Returns the KeyField value of the grid row at this handle as text, or null for a
        /// negative handle.
        /// </summary>
        public string GetRowKey(int _rowHandle)
        {
            if (_rowHandle < 0)
            {
                return null;
            }

            var rowData = m_dataGrid.GetRow(_rowHandle) as DataRowView;
            return rowData.Row[m_dbObject.KeyField].ToString();
        }

        /// <summary>
        /// Reloads one saved record by code and merges it into m_dtTable without reloading the
        /// whole list; nothing changes if the query returns no row.
        /// </summary>
        public void RefreshSheetRowCommon(string _sqlSelect, string _code, SaveMode _savemode, string _columnname = "", bool _bAddProdctCol = false)
        {
            string sql;
            // _code is inserted into the SQL text as given, so string keys must arrive already
            // quoted. For example, select "SELECT * FROM item a" with code 15 gives "SELECT * FROM
            // item a WHERE a.code = 15".
            if (_columnname == string.Empty)
            {
                sql = string.Format("{0} WHERE {1}.code = {2}",
                    _sqlSelect, m_tblAlias, _code);
            }
            else
            {
                sql = string.Format("{0} WHERE {1} = {2}",
                   _sqlSelect, _columnname, _code);
            }
            DataTable dt = GVar.Db.GetDataTable(sql, true);

            if (dt == null || dt.Rows.Count < 1)
            {
                return;
            }

            // The qty column is added before the local-column handler runs, with a default of 0 so
            // the merged row has a value there.
            if (_bAddProdctCol)
            {
                DataColumn row = new DataColumn("qty", typeof(System.Double));
                row.DefaultValue = 0;
                dt.Columns.Add(row);
            }

            if (m_addLocalColumnsHandler != null)
            {
                m_addLocalColumnsHandler(dt);
            }

            DataRow dRow = dt.Rows[0];
            // ADDNEW and COPY append the row and, when it is the only row, also make it the grid's
            // selected item. EDIT hands the row to DataRowOverwrite; other modes leave the table
            // unchanged.
            switch (_savemode)
            {
                case SaveMode.ADDNEW:
                case SaveMode.COPY:
                        m_dtTable.ImportRow(dRow);
                        if (m_dtTable.Rows.Count == 1)
                        {
                            m_dataGrid.SelectedItem = m_dataGrid.GetRowByListIndex(m_dtTable.Rows.Count - 1);
                        }
                    break;
                case SaveMode.EDIT:
                        GVar.Db.DataRowOverwrite(dRow, m_dtTable);
                    break;

            }
        }

        /// <summary>
        /// Builds the list query from the select text, an optional search clause and the caller's
        /// extra conditions, then loads, keys and binds the result.
        /// </summary>
        public void RefreshSheetCommon(string _sqlSelect, string _sqlWhere, string _findWord, SearchLimitBox _searchLimitBox,
            bool isFirstQuery =false, string _orderBy = "", bool _IsAllowProdAddNew = false)
        {
            string sql;
          
            // common values
            string sqlWhere = string.Empty;          

            // init sql query
            sql = _sqlSelect;
            // The setup window's search clause is skipped in product add-new mode, for an empty
            // word, or when no search column is selected.
            if (!_IsAllowProdAddNew && _findWord != string.Empty && m_FindSetupWindow.SelCount() > 0)
            {
                sqlWhere += " AND (" + m_FindSetupWindow.GetSQL(_findWord) + ")";
            }

            // exceptable sql
            sqlWhere += _sqlWhere;

            if (!string.IsNullOrEmpty(sqlWhere))
            {
                // Every fragment starts with " AND", and Substring(4) drops the first one. For
                // example, " AND (name LIKE x) AND a.use = 1" becomes " WHERE (name LIKE x) AND
                // a.use = 1", so _sqlWhere must also begin with " AND" when it is the only
                // fragment.
                sql += " WHERE" + sqlWhere.Substring(4);
            }

            if (_orderBy == string.Empty)
            {
                sql += " ORDER BY " + m_tblAlias + ".code";
            }
            else
            {
                sql += " ORDER BY " + _orderBy;
            }

            // A row limit is applied only when a limit box is supplied and checked.
            if (_searchLimitBox != null)
            {
                if (_searchLimitBox.IsChecked)
                {
                    sql = GVar.Db.MakeSqlLimit(sql,
                        _searchLimitBox.GetIntValue());
                }
            }
            

            // get table

            if (m_dtTable!=null)
                m_dtTable.Dispose();

            m_dtTable = GVar.Db.GetDataTable(sql, true);

            if (m_addLocalColumnsHandler != null)
            {
                m_addLocalColumnsHandler(m_dtTable);
            }
            // DataSelectCommon's Rows.Find uses this key to locate the chosen rows.
            GVar.Db.CreateTablePrimaryKey(m_dtTable, new string[] {
                m_dbObject.KeyField
            });
            
            m_dataGrid.ItemsSource = m_dtTable;


            // no table rows
            if (m_dtTable.Rows.Count == 0)
            {
                // The not-found notice is suppressed for the window's first automatic query.
                if (isFirstQuery == false)
                {
                    FloatMsg.Show(Properties.Resources.MSG_FIND_FAIL);
                }
            }
            else
            {
                m_dataGrid.View.Focus();
            }
        }

        /// <summary>
        /// Runs the same load, key, bind and notify steps as the main overload, but with complete
        /// SQL from the caller.
        /// </summary>
        public void RefreshSheetCommon(string _sql, bool isFirstQuery = false)
        {
            if (m_dtTable != null)
                m_dtTable.Dispose();

            m_dtTable = GVar.Db.GetDataTable(_sql, true);

            if (m_addLocalColumnsHandler != null)
            {
                m_addLocalColumnsHandler(m_dtTable);
            }

            GVar.Db.CreateTablePrimaryKey(m_dtTable, new string[] {
                m_dbObject.KeyField
            });

            m_dataGrid.ItemsSource = m_dtTable;


            // no table rows
            if (m_dtTable.Rows.Count == 0)
            {
                if (isFirstQuery == false)
                {
                    FloatMsg.Show(Properties.Resources.MSG_FIND_FAIL);
                }
            }
            else
            {
                m_dataGrid.View.Focus();
            }
        }

        /// <summary>
        /// Variant for data already in memory; the table is copied so that later disposing or
        /// keying m_dtTable leaves the caller's table untouched.
        /// </summary>
        public void RefreshSheetCommon(DataTable _dtTable, bool isFirstQuery = false)
        {
            if (m_dtTable != null)
                m_dtTable.Dispose();

            m_dtTable = _dtTable.Copy();

            if (m_addLocalColumnsHandler != null)
            {
                m_addLocalColumnsHandler(m_dtTable);
            }
            
            GVar.Db.CreateTablePrimaryKey(m_dtTable, new string[] {
                m_dbObject.KeyField
            });

            m_dataGrid.ItemsSource = m_dtTable;
            
            // no table rows
            if (m_dtTable.Rows.Count == 0)
            {
                if (isFirstQuery == false)
                {
                    FloatMsg.Show(Properties.Resources.MSG_FIND_FAIL);
                }
            }
            else
            {
                m_dataGrid.View.Focus();
            }
        }

        /// <summary>
        /// Returns only the first selected row, even after a multi-selection, or null when nothing
        /// was selected.
        /// </summary>
        public DataRow GetResultRowCommon()
        {
            if (SelectedDataTable != null && SelectedDataTable.Rows.Count > 0)
            {
                return SelectedDataTable.Rows[0];
            }
            return null;
        }

        /// <summary>
        /// Turns on multi-row selection with a check-box column; DataSelectCommon's multi-select
        /// branch reads the resulting SelectedItems.
        /// </summary>
        public void InitMultiSelectGrid()
        {
            m_dataGrid.SelectionMode = MultiSelectMode.MultipleRow;
            ((TableView)m_dataGrid.View).ShowCheckBoxSelectorColumn = true;
        }
        /// <summary>
        /// Turns selection off and hides the check-box column for single picking, where only the
        /// focused row counts.
        /// </summary>
        public void InitOneSelectGrid()
        {
            m_dataGrid.SelectionMode = MultiSelectMode.None;
            ((TableView)m_dataGrid.View).RetainSelectionOnClickOutsideCheckBoxSelector = true;
            ((TableView)m_dataGrid.View).ShowCheckBoxSelectorColumn = false;
        }

        /// <summary>
        /// Outcomes of FormShownCommon; NONE is 0 and the rest follow as 1 to 5.
        /// </summary>
        public enum FindResult
        {
            NONE = 0,
            CLOSE,
            SELECTED,
            SHOW_DIALOG,
            SHOW_ADDNEW,
            SHOW_PRODADDNEW
        }
    }

    /// <summary>
    /// give form parameters
    /// </summary>
    public class FindWindowParamsBase
    {
        /// <summary>
        /// Search word entered before the window opened; whether it is empty changes
        /// FormShownCommon's decisions.
        /// </summary>
        public string FindText { get; set; }
        public bool IsAllowMultiSelect { get; set; }
        public bool IsAllowAddNew { get; set; }
        public bool IsAllowProdAddNew { get; set; }

        public DataTable IsProdAddDtTable { get; set; }
        public string ResultMutiCode { get; set; }

        public FindWindowParamsBase(string _findText = "")
        {
            FindText = _findText;
        }
    }
}
