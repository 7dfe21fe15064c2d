/*
 * Copies the saved special discounts of one product to other products that the user picks in a
 * grid. The constructor receives the source product's discount rows, its name, its product code
 * and its office code. ContentRendered checks input rights and loads every product-office pair,
 * and Filter_Changed narrows that list to the source office without the source product. Save runs
 * CopyTo once per selected product. For each saved source discount, CopyTo updates the target's
 * row for the same customer and biz type, or inserts a new row if there is none. A failure stops
 * the run, and products already handled stay saved.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using MjLib;
using MjWpfControls;
using MjWpfForms;
using J3Main.DbObject;
using J3Main.Modules;

namespace J3Main
{
    /// <summary>
    /// 특별할인 복사 : 기준 상품의 거래처별 특별할인(할인율, 시작일, 종료일)을 같은 사업장의 고른 상품들에 복사한다.
    /// 대상 상품에 같은 거래처의 할인이 있으면 바꾸고, 없으면 넣는다.
    /// </summary>
    public partial class SpecialDcProductCopyWindow : Window
    {
        private SpecialDcTable m_dbObject;
        private DataTable m_dtTable;
        private DataTable m_dtSP;           // 기준 상품의 특별할인 (nidx 가 있는 행이 저장된 할인)
        private IConfigManager m_cfgForm;
        private IConfigManager m_cfgGrid;
        private BizMode m_bizMode;
        private string m_preName;
        /// <summary>
        /// Source product code and its office. The list uses them to exclude the source product and
        /// to offer only products of the same office.
        /// </summary>
        private int m_prePcode;
        private int m_preOcode;

        public SpecialDcProductCopyWindow(BizMode _bizMode, DataTable _dtTable, string _preName, int _prePcode, int _preOcode)
        {
            InitializeComponent();

            m_bizMode = _bizMode;
            m_dtSP = _dtTable;
            m_preName = _preName;
            m_prePcode = _prePcode;
            m_preOcode = _preOcode;
            m_dbObject = new SpecialDcTable(GVar.Db);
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

            txtPreName.Content = m_preName;
            dataGrid1.SetMjStyle(m_cfgGrid, this, MjDataGrid.MjDataGridStyle.MultiSelect);
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // The rights key is the product discount screen's name with the biz mode appended, for
            // example SpecialDcProductManageUC_SALE. Without input rights the window closes before
            // any data is loaded.
            if (!GVar.Auth.CheckAuth("SpecialDcProductManageUC_" + m_bizMode, AuthorityType.INPUT, false, true, true))
            {
                Close();
                return;
            }

            // Products are joined with their per-office rows, so a product appears once for each
            // office it has. Filter_Changed then keeps only the source office.
            m_dtTable = GVar.Db.GetDataTable("SELECT a.code, a.code1, a.name, a.norm, a.hidden, b.ocode, b.saleprice"
                + " FROM product_m AS a INNER JOIN product_d AS b ON a.code = b.pcode ORDER BY a.code", true, false);
            if (m_dtTable == null) return;

            dataGrid1.ItemsSource = m_dtTable.DefaultView;
            Filter_Changed(null, null);
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            GMod.WindowClosingCommon(this, m_cfgForm);
            dataGrid1.MjSaveLayout();
        }

        // 같은 사업장의 다른 상품만, 상품명으로 거르고 숨긴 상품은 [숨김 포함]일 때만
        private void Filter_Changed(object sender, RoutedEventArgs e)
        {
            if (m_dtTable == null) return;

            string filter = string.Format("ocode = {0} AND code <> {1}", m_preOcode, m_prePcode);
            // hidden is converted to Boolean before the comparison. While the box is unchecked,
            // only products that are not hidden are shown.
            if (chkHide.IsChecked != true)
                filter += " AND Convert(hidden, 'System.Boolean') = false";
            if (txtName.Text != string.Empty)
                filter += string.Format(" AND name LIKE '%{0}%'", Regex.Replace(txtName.Text, @"[\[\]\*%]", "[$0]").Replace("'", "''"));

            m_dtTable.DefaultView.RowFilter = filter;
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            int count = dataGrid1.SelectedItems.Count;
            if (count == 0)
            {
                MsgBox.ShowInformation("선택된 상품이 없습니다.", "");
                return;
            }

            if (MsgBox.ShowYesNo(string.Format("특별할인을 선택한 {0}개 상품에 복사하시겠습니까?\n※ 시작일, 종료일도 복사됩니다.", count), "특별할인 복사", false) == MessageBoxResult.No)
                return;

            Cursor = Cursors.Wait;
            bool saved = true;
            // Each selected item is a row of the filtered view, and its code column is the target
            // product code.
            foreach (DataRowView target in dataGrid1.SelectedItems)
            {
                saved = CopyTo(Convert.ToInt32(target["code"]));
                // Stops at the first product whose copy fails. Products earlier in the selection
                // keep what was written for them.
                if (!saved) break;
            }
            Cursor = Cursors.Arrow;

            if (!saved)
            {
                MessageBox.Show(Properties.Resources.MSG_SAVE_FAIL);
                return;
            }

            FloatMsg.Show(Properties.Resources.MSG_SAVE_SUCC, Owner);
        }

        private bool CopyTo(int _pcode)
        {
            int biztype = (int)m_bizMode;
            foreach (DataRow source in m_dtSP.Rows)
            {
                // Only rows with nidx exist in the database. Any other row in the source table,
                // such as an unsaved entry row, is skipped.
                if (source["nidx"] == DBNull.Value) continue;

                // Looks up the target's existing discount by product, customer and biz type. This
                // is why a second copy to the same product updates its row rather than adding
                // another.
                DataRow row = GVar.Db.GetDataRow(m_dbObject.TableName, "pcode", _pcode.ToString(), true,
                    "ccode", source["ccode"].ToString(), true, "biztype", biztype.ToString(), true);
                bool isNew = (row == null);
                if (isNew)
                {
                    // A new row starts from the table's empty schema, and data_creator is set only
                    // here. An updated row keeps its original creator, while data_updater is set
                    // in both cases.
                    row = m_dbObject.GetNewRow(m_dbObject.GetEmptyDataTable());
                    row["data_creator"] = GVar.LoginUser.UserCode;
                }

                row["pcode"] = _pcode;
                row["ccode"] = source["ccode"];
                row["biztype"] = biztype;
                row["dc"] = source["dc"];
                row["start_date"] = source["start_date"];
                row["end_date"] = source["end_date"];
                row["data_updater"] = GVar.LoginUser.UserCode;

                // Returns false on the first failed insert or update. Discounts written before it
                // for this product remain.
                if (!(isNew ? m_dbObject.InsertRow(row, true) : m_dbObject.UpdateRow(row, true)))
                    return false;
            }

            return true;
        }
    }
}
