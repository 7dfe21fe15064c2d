/*
 * Lists the login office's products in a grid and lets the user add, edit or delete them, or open
 * the category dialog, from that grid. The constructor builds the table object, the form and grid
 * configs and the search-field window. Window_Loaded applies the saved settings and column
 * formats. Window_ContentRendered checks the view right, counts all products and runs the first
 * query. After an add, edit or delete only the affected row and the counters change, and the list
 * is not queried again. The hide filter, the search text and the row limit all feed RefreshSheet.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Xpf.Grid;
using MjLib;
using MjWpfControls;
using MjWpfForms;
using J3Main.DbObject;
using J3Main.Modules;

namespace J3Main
{
    /// <summary>
    /// 상품 관리 (탭 화면) : 로그인 사업장의 단가로 상품을 나열하고 ProductSaveWindow 로 추가/수정, 삭제한다.
    /// [분류관리]는 ProductCategoryManageWindow (이 화면의 숨김 조회 설정 cmbHideData 를 따라 상품을 보여준다).
    /// 오른쪽에는 선택한 상품의 사진(pic1~pic6)을 보여준다.
    /// </summary>
    [DesignTimeVisible(false)]
    public partial class ProductManageUC : MdiChildCommon
    {
        private ProductTable m_dbObject;
        private DataTable m_dtTable;
        private IConfigManager m_cfgForm;
        private IConfigManager m_cfgGrid;
        private FindSetupWindow m_FindSetupWindow;
        /// <summary>
        /// Total shown in txtDataCntAll. It stays -1 until Window_ContentRendered counts the table,
        /// then moves up or down by one on add and delete rather than being recounted.
        /// </summary>
        private int m_countAll = -1;

        public ProductManageUC()
        {
            InitializeComponent();

            Title = "상품 관리";
            m_dbObject = new ProductTable(GVar.Db);
            m_cfgForm = GMod.GetUserConfig(GetType().Name, BizConfigLocation.UserConfig);
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());
            // The search-field settings are stored under the form's config ID plus "_FindSetup",
            // so they are kept apart from the form's own values.
            m_FindSetupWindow = new FindSetupWindow(GVar.Db.DataBaseKind, GMod.GetUserConfig(m_cfgForm.GetID() + "_FindSetup", BizConfigLocation.UserConfig));
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (!LoadedCommon(m_cfgForm))
            {
                Close();
                return;
            }

            searchLimitBox.Setting(m_cfgForm);
            // The stored value is parsed as an index into cmbHideData (0 all, 1 used, 2 hidden);
            // with nothing stored the list opens on index 1.
            cmbHideData.SelectedIndex = int.Parse(m_cfgForm.GetValue("cmbHideData", "1"));
            dataGrid1.SetMjStyle(m_cfgGrid, this);
            dataGrid1.SetColumnTypeNumber("buyprice", GVar.ConfigDB.OptPriceDecNum);
            dataGrid1.SetColumnTypeNumber("saleprice", GVar.ConfigDB.OptPriceDecNum);
            dataGrid1.SetColumnTypeNumber("baseprice", GVar.ConfigDB.OptPriceDecNum);
            // Only users with the buy-price right see the buyprice column.
            if (!GVar.Auth.IsShowBuyPrice)
                dataGrid1.SetColumnHidden("buyprice", true);

            // Each entry pairs a SQL column with its caption. Name is added without the third
            // argument, while the other fields pass false. LoadRecentSetting then restores the
            // user's last choice on top of these.
            m_FindSetupWindow.AddA("a.name", "상품명");
            m_FindSetupWindow.AddA("a.code1", "코드", false);
            m_FindSetupWindow.AddA("a.code2", "관리코드", false);
            m_FindSetupWindow.AddA("a.norm", "규격", false);
            m_FindSetupWindow.AddA("a.pce_bcode1", "바코드", false);
            m_FindSetupWindow.LoadRecentSetting();
            m_FindSetupWindow.Owner = Owner;
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            if (!GVar.Auth.CheckAuth(GetType().Name, AuthorityType.VIEW_OR_USE, false, true, true))
            {
                Close();
                return;
            }

            // Counts with only the filter code <> 1, so the total ignores the hide filter, the
            // search text and the row limit.
            m_countAll = GVar.Db.GetRowCount(m_dbObject.TableName, "code <> 1", false);
            // The first query runs here, after the authority check, not in Window_Loaded.
            RefreshSheet();
        }

        private void Window_Closing(object sender, DevExpress.Xpf.Docking.Base.ItemCancelEventArgs e)
        {
            // The search-field window is a separate window and is closed together with this tab;
            // the grid layout is saved after the form config.
            m_FindSetupWindow.Close();
            ClosingCommon(m_cfgForm);
            dataGrid1.MjSaveLayout();
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Shortcuts fire only without Ctrl, Alt or Shift, so key combinations reach the
            // controls unchanged.
            if (e.KeyboardDevice.Modifiers != ModifierKeys.None) return;

            Button btn = null;
            switch (e.Key)
            {
                case Key.F2: btn = btnAdd; break;
                case Key.F3: btn = btnEdit; break;
                case Key.F4: btn = btnDel; break;
                case Key.F5: btn = btnQuery; break;
                case Key.F8: btn = btnExcel; break;
                case Key.Escape: btn = btnClose; break;
            }
            if (btn == null) return;

            // The key acts as a click on the matching button, so keyboard and mouse share one
            // handler. Handled stops the key from also reaching the focused control.
            ControlsUtil.PerformClick(btn);
            e.Handled = true;
        }

        private void RefreshSheet()
        {
            // The search text becomes a WHERE fragment only when it is non-empty and at least one
            // search field is ticked; otherwise the list is not filtered by text.
            string findWhere = (txtFind.Text != string.Empty && m_FindSetupWindow.SelCount() > 0) ? m_FindSetupWindow.GetSQL(txtFind.Text) : string.Empty;
            if (m_dtTable != null) m_dtTable.Dispose();
            // Passes the login office, the hide-filter index, the search fragment, 0 in place of a
            // single product code, and the row limit, or 0 when the limit box is unchecked.
            m_dtTable = ProductTable.GetManageList(GVar.Db, GVar.LoginUser.OfficeCode, cmbHideData.SelectedIndex, findWhere, 0,
                searchLimitBox.IsChecked ? searchLimitBox.GetIntValue() : 0);
            if (m_dtTable == null) return;

            // The table is keyed on code, so RefreshSheetRow and btnDel_Click can find a row by
            // its code.
            GVar.Db.CreateTablePrimaryKey(m_dtTable, "code");
            dataGrid1.ItemsSource = m_dtTable.DefaultView;
            RefreshDataCount();

            // An empty result is reported only for a text search; an empty unfiltered list just
            // stays empty. When rows exist the grid takes focus, so Enter and the edit keys work
            // at once.
            if (m_dtTable.Rows.Count == 0 && txtFind.Text != string.Empty)
                FloatMsg.Show(Properties.Resources.MSG_ROWS_ZERO, this);
            else if (m_dtTable.Rows.Count > 0)
                dataGrid1.View.Focus();
        }

        private void RefreshSheetRow(string _code, SaveMode _saveMode)
        {
            // Fetches only the saved product, by its code, with hide index 0 (all), no search text
            // and no limit, so an edited product comes back even if it is now hidden.
            DataTable dt = ProductTable.GetManageList(GVar.Db, GVar.LoginUser.OfficeCode, 0, string.Empty, int.Parse(_code));
            if (dt == null || dt.Rows.Count == 0) return;

            // A new product is appended to the local table whatever the current hide filter and
            // search text, so it shows until the next full query.
            if (_saveMode == SaveMode.ADDNEW)
            {
                m_dtTable.ImportRow(dt.Rows[0]);
                m_countAll++;
                RefreshDataCount();
            }
            else
            {
                // An edited product replaces its existing row in place; the counters do not
                // change.
                GVar.Db.DataRowOverwrite(dt.Rows[0], m_dtTable);
            }
        }

        private void RefreshDataCount()
        {
            // Example: 12345 shows as "12,345". The second figure is the number of rows currently
            // loaded.
            txtDataCntAll.Text = m_countAll.ToString("#,##0");
            txtDataCntActive.Text = m_dtTable.Rows.Count.ToString("#,##0");
        }

        private string GetRowKey()
        {
            DataRowView drv = dataGrid1.GetRow(dataGrid1.View.FocusedRowHandle) as DataRowView;
            // Null when no row is focused; the edit and delete buttons turn that into a message.
            return (drv == null) ? null : drv.Row["code"].ToString();
        }

        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            RefreshSheet();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            ProductSaveWindow w = new ProductSaveWindow(SaveMode.ADDNEW);
            w.Owner = Owner;
            // Only a dialog confirmed with true triggers the row refresh; the new product's code
            // comes back through the window's Code property.
            if (w.ShowDialog() == true)
                RefreshSheetRow(w.Code, SaveMode.ADDNEW);
        }

        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            string code = GetRowKey();
            if (code == null)
            {
                MessageBox.Show(Properties.Resources.MSG_EDIT_SELECT);
                return;
            }

            ProductSaveWindow w = new ProductSaveWindow(SaveMode.EDIT);
            w.Owner = Owner;
            w.Code = code;
            if (w.ShowDialog() == true)
                RefreshSheetRow(code, SaveMode.EDIT);
        }

        private void btnDel_Click(object sender, RoutedEventArgs e)
        {
            // The delete right is checked on each press, while the view right is checked once on
            // rendering.
            if (!GVar.Auth.CheckAuth(GetType().Name, AuthorityType.DEL, false, true, true)) return;

            string code = GetRowKey();
            if (code == null)
            {
                MessageBox.Show(Properties.Resources.MSG_DEL_SELECT);
                return;
            }
            if (MsgBox.ShowYesNo(Properties.Resources.MSG_DEL_YN, "상품 삭제", false) == MessageBoxResult.No) return;
            // When the database delete fails, the local row and the counters are left as they are.
            if (!m_dbObject.DeleteRow(code)) return;

            FloatMsg.Show(Properties.Resources.MSG_DEL_SUCC, this);
            // Removes the row from the local table by its integer code instead of querying again.
            GVar.Db.DataRowDelete(m_dtTable, int.Parse(code));
            m_countAll--;
            RefreshDataCount();
        }

        private void btnCategory_Click(object sender, RoutedEventArgs e)
        {
            new ProductCategoryManageWindow { Owner = Owner }.ShowDialog();
            RefreshSheet();     // 분류 이름이 바뀌었거나 상품이 다른 분류로 옮겨졌을 수 있다
        }

        private void btnExcel_Click(object sender, RoutedEventArgs e)
        {
            GMod.ExportToExcel(dataGrid1);
        }

        private void btnFindSetup_Click(object sender, RoutedEventArgs e)
        {
            m_FindSetupWindow.ShowDialog(btnFindSetup);
        }

        private void txtFind_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return) return;

            ControlsUtil.PerformClick(btnQuery);
            e.Handled = true;
        }

        /// <summary>
        /// 숨김 조회 설정은 분류관리 창도 읽는다 (cmbHideData : 0 전체, 1 사용, 2 숨김)
        /// </summary>
        private void cmbHideData_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A change with no previously selected item, as when Window_Loaded first sets the
            // index, neither stores the setting nor queries.
            if (e.RemovedItems.Count == 0) return;

            // Stored at once, not only on closing, so the category window reads the current
            // choice.
            m_cfgForm.SetValue("cmbHideData", cmbHideData.SelectedIndex.ToString());
            RefreshSheet();
        }

        private void dataGrid1_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {
            DataRowView drv = e.NewItem as DataRowView;
            // With no current row the photo gallery is cleared; otherwise it is filled from the
            // new row's columns.
            if (drv == null)
                imageGallery.Refresh_Clear();
            else
                imageGallery.Refresh(drv.Row);
        }

        private void dataview_RowDoubleClick(object sender, RowDoubleClickEventArgs e)
        {
            // Only left double-clicks open the edit dialog.
            if (e.ChangedButton == MouseButton.Left) ControlsUtil.PerformClick(btnEdit);
        }

        private void dataGrid1_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Enter) return;

            // Handled is set before the click, so the grid does not also act on Enter, for example
            // by moving to the next row.
            e.Handled = true;
            ControlsUtil.PerformClick(btnEdit);
        }
    }
}
