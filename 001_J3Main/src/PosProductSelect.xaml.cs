/*
 * Shows the login office's visible products in a grid, filtered as the user types, and returns the
 * chosen product's code. The query loads the product rows for every office once, on load. Each
 * change to the search box then filters those rows in memory without querying again. Double-click,
 * Enter in the grid or the select button store the focused row's code in m_Code and close with a
 * true dialog result; Escape closes without a selection.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Xpf.Grid;
using J3Main.Modules;
using MjLib;

namespace J3Main
{
    /// <summary>
    /// POS 상품 선택 : 로그인 사업장의 (숨기지 않은) 상품 가운데 하나를 골라 그 코드(m_Code)를 돌려준다.
    /// </summary>
    public partial class PosProductSelect : Window
    {
        /// <summary>고른 상품의 코드 (product_m.code)</summary>
        public string m_Code;

        private DataTable m_dtTable;

        private IConfigManager m_cfgForm;
        private IConfigManager m_cfgGrid;

        public PosProductSelect()
        {
            InitializeComponent();

            m_cfgForm = GMod.GetUserConfig(GetType().Name, BizConfigLocation.UserConfig);
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (!GMod.WindowLoadedCommon(this, m_cfgForm))
            {
                Close();
                return;
            }

            dataGrid1.SetMjStyle(m_cfgGrid, this, MjWpfControls.MjDataGrid.MjDataGridStyle.READ_ONLY_NO_CHECKBOX);
            dataGrid1.SetColumnTypeNumber("saleprice", GVar.ConfigDB.OptPriceDecNum, false, false, true);

            // 사업장별 상품정보(product_d)는 아래에서 로그인 사업장으로 거른다.
            m_dtTable = GVar.Db.GetDataTable("SELECT a.code, a.code1, a.name, a.norm, a.unit, a.pce_bcode1, b.ocode, b.saleprice"
                + " FROM product_m AS a INNER JOIN product_d AS b ON a.code = b.pcode"
                + " WHERE a.hidden = 0 AND a.code <> 1 ORDER BY a.name", true, false);
            // Filtering runs once here, so the grid opens already limited to the login office.
            RefreshSheet();
            txtFind.Focus();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            GMod.WindowClosingCommon(this, m_cfgForm);
            dataGrid1.MjSaveLayout();
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Only a bare Escape closes the window; Escape with a modifier key is left alone.
            if (e.Key == Key.Escape && e.KeyboardDevice.Modifiers == ModifierKeys.None)
            {
                ControlsUtil.PerformClick(btnClose);
                e.Handled = true;
            }
        }

        /// <summary>
        /// 로그인 사업장의 상품 가운데 검색어가 상품명, 상품코드, 바코드에 들어 있는 것만 보여 준다.
        /// </summary>
        private void RefreshSheet()
        {
            // When the query returned no table, the grid is left as it is.
            if (m_dtTable == null)
            {
                return;
            }

            // Names match as case-insensitive substrings, while the product code and the first
            // piece barcode must equal the whole search text. Example: "milk" matches a product
            // named "Low Fat MILK", but "123" matches on code1 only when code1 is exactly "123".
            // An empty search shows every row of the office.
            string find = txtFind.Text.Trim();
            int ocode = GVar.LoginUser.OfficeCode;
            dataGrid1.ItemsSource = m_dtTable.AsEnumerable()
                .Where(r => Convert.ToInt32(r["ocode"]) == ocode
                    && (find == "" || r["name"].ToString().IndexOf(find, StringComparison.OrdinalIgnoreCase) >= 0
                        || r["code1"].ToString() == find || r["pce_bcode1"].ToString() == find))
                .AsDataView();
        }

        private void txtFind_TextChanged(object sender, TextChangedEventArgs e)
        {
            RefreshSheet();
        }

        private void dataview_RowDoubleClick(object sender, RowDoubleClickEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                ControlsUtil.PerformClick(btnSelect);
            }
        }

        private void dataGrid1_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Marking Enter handled keeps the grid from acting on the key itself before the
            // selection.
            if (e.Key == Key.Enter)
            {
                e.Handled = true;
                ControlsUtil.PerformClick(btnSelect);
            }
        }

        private void btnSelect_Click(object sender, RoutedEventArgs e)
        {
            // When no row is focused, for example because the filter left the grid empty, a
            // message is shown instead of closing.
            DataRowView drv = dataGrid1.GetRow(dataGrid1.View.FocusedRowHandle) as DataRowView;
            if (drv == null)
            {
                MessageBox.Show(Properties.Resources.MSG_NOT_SELECT);
                return;
            }

            // Setting DialogResult closes the modal window with the code in m_Code.
            m_Code = drv["code"].ToString();
            DialogResult = true;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
