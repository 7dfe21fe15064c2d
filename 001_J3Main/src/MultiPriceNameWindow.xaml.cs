/*
 * Maintains the ordered list of price names kept in multi_price_name for the sales or purchase
 * side, switched by the radio buttons. Search_Grid loads the rows for the current BizMode into
 * m_dtTable, which backs dataGrid1, and adds blank rows for entry. Each committed cell edit saves
 * at once through dataview_CellValueChanged. On a first-time (empty) list, one edit inserts ten
 * rows together. Otherwise only the focused row is inserted or updated, depending on whether its
 * biztype/seq already exists in the database. Every save path reloads or moves focus afterwards,
 * so grid row positions must stay aligned with seq values.
 */
using System;
using System.Linq;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using MjLib;
using J3Main.DbObject;
using MjWpfControls;
using J3Main.Modules;

namespace J3Main
{
    public partial class MultiPriceNameWindow : Window
    {
        /// <summary>
        /// Table helper that builds new rows and writes single rows to multi_price_name.
        /// </summary>
        private MultiPriceNameTable m_dbObject;
        /// <summary>
        /// Grid data for the current BizMode; it is replaced and the old one disposed on every
        /// search.
        /// </summary>
        private DataTable m_dtTable = null;
        /// <summary>
        /// Scratch result of the existence count in GetSaveType, kept only so the next call can
        /// dispose it.
        /// </summary>
        private DataTable m_dtTable_Type = null;
        private IConfigManager m_cfgForm;
        private IConfigManager m_cfgGrid;

        private BizMode M_BizMode;
        /// <summary>
        /// True while the grid shows only the ten placeholder rows of an empty list; it selects the
        /// bulk-insert path in dataview_CellValueChanged.
        /// </summary>
        private bool m_FristTime;

        public MultiPriceNameWindow()
        {
            InitializeComponent();

            m_dbObject = new MultiPriceNameTable(GVar.Db);
            m_cfgForm = GMod.GetUserConfig(this.GetType().Name, BizConfigLocation.UserConfig);
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());
            m_FristTime = false;

            // The form opens on the sales side, so the radio button and M_BizMode are set
            // together.
            rdoSale.IsChecked = true;
            M_BizMode = BizMode.SALE;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (GMod.WindowLoadedCommon(this, m_cfgForm) == false)
            {
                Close();
                return;
            }

            // The lock setting is stored as a bool's string form. Only a stored value equal to
            // false.ToString() clears the box; any other value checks it.
            if (m_cfgForm.GetValue("chkLock", false.ToString()) == false.ToString())
            {
                chkLock.IsChecked = false;
            }
            else
            {
                chkLock.IsChecked = true;
            }

            InitSpread();
        }

        private void InitSpread()
        {
            dataGrid1.SetMjStyle(m_cfgGrid, this, MjDataGrid.MjDataGridStyle.NORMAL);
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // The permission check runs before the first query, so a user without view rights
            // never loads data.
            if (GVar.Auth.CheckAuth(this.GetType().Name, AuthorityType.VIEW_OR_USE, false, true, true)
                    == false)
            {
                Close();
                return;
            }

            this.Cursor = System.Windows.Input.Cursors.Wait;
            Search_Grid();
            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            GMod.WindowClosingCommon(this, m_cfgForm);
            // Saves the grid layout as well as the form settings, so column arrangement persists
            // per user.
            dataGrid1.MjSaveLayout();
        }

        private void Window_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            switch (e.Key)
            {
                case System.Windows.Input.Key.Escape:
                    if (e.KeyboardDevice.Modifiers == System.Windows.Input.ModifierKeys.None)
                    {
                        // Escape with no modifier keys goes through the close button's click path
                        // instead of closing directly.
                        ControlsUtil.PerformClick(btnClose); e.Handled = true;
                    }
                    break;
            }
        }

        private string GetSqlSelect()
        {
            string strSql = "select a.biztype, a.seq, a.pricename, a.data_created, a.data_creator, a.data_updated, a.data_updater "
                          + "from multi_price_name as a ";

            return strSql;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #region  << Search Grid >>
        private void Search_Grid()
        {
            string strSql = GetSqlSelect();

            string strWhere = string.Empty;

            // The BizMode enum value is written as an integer, so the clause is never empty and
            // WHERE is always appended.
            strWhere += string.Format(" biztype = {0}", (int)M_BizMode);


            if (strWhere != string.Empty)
            {
                strSql = strSql + " WHERE" + strWhere;
            }

            // Ordering by seq keeps grid row index i matched to seq i+1, which both save paths
            // rely on.
            strSql += " order by a.seq asc";

            if (m_dtTable != null)
            {
                m_dtTable.Dispose();
            }

            m_dtTable = GVar.Db.GetDataTable(strSql, true, false);
            dataGrid1.ItemsSource = m_dtTable;

            // An empty result gets ten blank rows and marks the first-time state. Otherwise a
            // single blank row is offered at the end for a new entry.
            if (m_dtTable.Rows.Count == 0)
            {
                m_FristTime = true;
                for (int i = 0; i < 10; i++)
                {
                    AddEmptyRow();
                }
            }
            else
            {
                m_FristTime = false;
                AddEmptyRow();
            }
        }

        /// <summary>
        /// Key columns are left as DBNull so the row has no biztype/seq until a save assigns them.
        /// The creator and updater are prefilled with the logged-in user.
        /// </summary>
        private void AddEmptyRow()
        {
            DataRow row = m_dbObject.GetNewRow(m_dtTable);
            row["biztype"] = DBNull.Value;
            row["seq"] = DBNull.Value;
            row["pricename"] = DBNull.Value;
            row["data_creator"] = GVar.LoginUser.UserCode;
            row["data_updater"] = GVar.LoginUser.UserCode;
        }

        #endregion

        private void rdoSale_Click(object sender, RoutedEventArgs e)
        {
            // Switching side recolours the panel, changes the mode and reloads, so rows of the
            // other side are no longer shown.
            ControlsUtil.SetDocumentPanelBackground(backPanel, BizMode.SALE, true);
            M_BizMode = BizMode.SALE;
            Search_Grid();
        }

        private void rdoBuy_Click(object sender, RoutedEventArgs e)
        {
            ControlsUtil.SetDocumentPanelBackground(backPanel, BizMode.BUY, true);
            M_BizMode = BizMode.BUY;
            Search_Grid();
        }

        private void dataview_CellValueChanged(object sender, DevExpress.Xpf.Grid.CellValueChangedEventArgs e)
        {
            // The lock only guards the pricename column. Answering No writes the old value back
            // and returns before any save.
            if (chkLock.IsChecked == true)
            {
                if (e.Column.Name == "pricename")
                {
                    DataRowView oRowView = dataGrid1.GetRow(e.RowHandle) as DataRowView;
                    if (MessageBox.Show("정말 수정하시겠습니까?\n이전데이터:" + e.OldValue.ToString(), "확인", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                    {
                        oRowView.Row[e.Column.Name] = e.OldValue;
                        return;
                    }
                }
            }
            bool m_SaveType = false;

            // In the first-time state the bulk insert reports its own failure, so m_SaveType is
            // forced true here to avoid a second message.
            if (m_FristTime)
            {
                m_SaveType = true;
                this.Cursor = System.Windows.Input.Cursors.Wait;
                Save_Price_Name_Mutil();
                this.Cursor = System.Windows.Input.Cursors.Arrow;
            }
            else
            {
                this.Cursor = System.Windows.Input.Cursors.Wait;
                m_SaveType = Save_Price_Name();
                this.Cursor = System.Windows.Input.Cursors.Arrow;
            }

            if (m_SaveType == false)
            {
                System.Windows.MessageBox.Show(Properties.Resources.MSG_SAVE_FAIL);
            }
        }

        /// <summary>
        /// Writes all ten placeholder rows at once: seq runs 1 to 10 and biztype is the current
        /// side. The edited row keeps the typed name; every other row gets a fixed prefix plus its
        /// seq, so seq 4 gets prefix + "4". It assumes m_dtTable has at least ten rows.
        /// </summary>
        private void Save_Price_Name_Mutil()
        {
            bool SaveType = true;

            int Seq = 0;
            int biztype = (int)M_BizMode;
            int Row = int.Parse(dataGrid1.View.FocusedRowHandle.ToString());
            string Pricename = dataGrid1.GetCellValue(dataGrid1.View.FocusedRowHandle, "pricename").ToString();

            DataRow tempRow;
            for(int i=0;i< 10; i++)
            {
                tempRow = m_dtTable.Rows[i];
                Seq = i + 1;
                if (i == Row)
                {
                    TableBase.ChangedAssign(tempRow, "biztype", biztype);
                    TableBase.ChangedAssign(tempRow, "seq", Seq);
                    TableBase.ChangedAssign(tempRow, "pricename", Pricename);
                }
                else
                {
                    TableBase.ChangedAssign(tempRow, "biztype", biztype);
                    TableBase.ChangedAssign(tempRow, "seq", Seq);
                    TableBase.ChangedAssign(tempRow, "pricename", "다중단가" + Seq.ToString());
                }

                // Inserting stops at the first failure; rows already inserted stay in the
                // database.
                SaveType = DbInsert(i);
                if(SaveType == false)
                {
                    break;
                }
            }
            // Reloading clears the first-time state once rows exist, so later edits go through
            // Save_Price_Name.
            Search_Grid();
            if(SaveType == false)
            {
                System.Windows.MessageBox.Show(Properties.Resources.MSG_SAVE_FAIL);
            }
        }

        /// <summary>
        /// Saves only the focused row. Its seq is the focused row handle plus one, so handle 2
        /// gives seq 3. GetSaveType decides between insert and update. Returns false on an assign
        /// or database failure.
        /// </summary>
        private bool Save_Price_Name()
        {
            bool SaveType = false;

            bool SelectType = false;
            int Row = 0;
            int biztype = (int)M_BizMode;
            int Seq = int.Parse(dataGrid1.View.FocusedRowHandle.ToString()) + 1;

            string Pricename = dataGrid1.GetCellValue(dataGrid1.View.FocusedRowHandle, "pricename").ToString();
            // True means a row with this biztype and seq already exists, so the focused row is
            // updated. False means the row is inserted.
            SelectType =  GetSaveType(biztype, Seq);
            if (SelectType == false)
            {
                DataRowView oRowView = dataGrid1.GetRow(dataGrid1.View.FocusedRowHandle) as DataRowView;
                Row = oRowView.DataView.Count - 1;
                if(AssignData(biztype, Seq, Pricename, Row, SelectType) == false)
                {
                    return false;
                }
                SaveType = DbInsert(Row);
                if(SaveType == false)
                {
                    return false;
                }
                // After a new name is inserted, focus moves on so the next entry can be typed.
                dataGrid1.View.MoveNextRow();
            }
            else
            {
                Row = int.Parse(dataGrid1.View.FocusedRowHandle.ToString());
                if (AssignData(biztype, Seq, Pricename, Row, SelectType) == false)
                {
                    return false;
                }
                SaveType = DbUpdate(Row);
                if (SaveType == false)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// When _SaveType is false, a row is appended before the key columns are set on the row at
        /// index _Row.
        /// </summary>
        private bool AssignData(int _Biztype, int _Seq, string _Pricename, int _Row, bool _SaveType)
        {
            if (_SaveType == false)
            {
                m_dtTable.Rows.Add(new object[]{_Row});
            }
            DataRow tempRow = m_dtTable.Rows[_Row];
            TableBase.ChangedAssign(tempRow, "biztype", _Biztype);
            TableBase.ChangedAssign(tempRow, "seq", _Seq);
            TableBase.ChangedAssign(tempRow, "pricename", _Pricename);
            return true;
        }

        /// <summary>
        /// The creator and updater are stamped with the logged-in user immediately before the
        /// insert.
        /// </summary>
        private bool DbInsert(int _Row)
        {
            m_dtTable.Rows[_Row]["data_creator"] = GVar.LoginUser.UserCode;
            m_dtTable.Rows[_Row]["data_updater"] = GVar.LoginUser.UserCode;
            if (m_dbObject.InsertRow(m_dtTable.Rows[_Row], false) == false)
            {
                return false;
            }
            return true;
        }

        private bool DbUpdate(int _Row)
        {
            m_dtTable.Rows[_Row]["data_updater"] = GVar.LoginUser.UserCode;
            return m_dbObject.UpdateRow(m_dtTable.Rows[_Row], false);
        }
        /// <summary>
        /// Counts existing rows with this biztype and seq and returns true when the count is above
        /// zero. It also returns false when the query returns no row.
        /// </summary>
        private bool GetSaveType(int _biztype, int _Seq)
        {
            string strSql = " select count(*) as cnt from multi_price_name where ";
            strSql += string.Format(" biztype = {0} ", _biztype);
            strSql += string.Format(" and seq = {0}", _Seq);
 
            if (m_dtTable_Type != null)
            {
                m_dtTable_Type.Dispose();
            }

            m_dtTable_Type = GVar.Db.GetDataTable(strSql, true, false);
            if (m_dtTable_Type.Rows.Count > 0)
            {
                DataRow rowCustomer = m_dtTable_Type.Rows[0];
                int SaveType = int.Parse(rowCustomer.ItemArray[0].ToString());
                if (SaveType > 0)
                {
                    return true;
                }
                return false;
            }
            return false;
        }

        private void chkLock_Click(object sender, RoutedEventArgs e)
        {
            // The check state is stored on every click, so the lock is restored the next time the
            // window opens.
            m_cfgForm.SetValue("chkLock", chkLock.IsChecked.ToString());
        }

        private void dataview_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Enter moves to the next row and is marked handled, so the grid's own Enter handling
            // does not run.
            if (e.Key == System.Windows.Input.Key.Enter)
            {
                dataGrid1.View.MoveNextRow();
                e.Handled = true;
            }
        }
    }
}
