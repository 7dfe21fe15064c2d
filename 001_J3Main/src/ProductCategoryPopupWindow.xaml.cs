/*
 * Popup that searches product categories by name and returns the chosen row's code, code2 and
 * code2_sub through public properties, with DialogResult true. Each row is split into three name
 * columns by level, so the grid and the path label can show the full path, and a search matches
 * the text against the category's own name and its cate1_name and cate2_name columns. In INSERT
 * mode only level 2 rows can be picked; SEARCH accepts any level. On render it first counts all
 * category rows, then runs the initial search, which fills the total and shown counts.
 */
using System;
using System.Linq;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using MjLib;
using MjLib.DB;

using J3Main.Modules;
using J3Main.DbObject;

namespace J3Main
{
    public partial class ProductCategoryPopUpWindow : Window
    {
        /// <summary>
        /// Decides which levels SearchValue accepts.
        /// </summary>
        public enum ProductType
        {
            SEARCH, INSERT
        }
        private ProductCategoryTable m_dbObject;
        private DataTable m_dtTable;

        private IConfigManager m_cfgForm;
        private IConfigManager m_cfgGrid;

        /// <summary>
        /// Stays -1 until ContentRendered counts all rows of the category table.
        /// </summary>
        private int m_countAll = -1;

        public ProductType m_ProductType { get; set; }
        /// <summary>
        /// The result properties are set only when a row is accepted; otherwise they keep their
        /// defaults.
        /// </summary>
        public int Code_Result { get; set; }
        public string Code2_Result { get; set; }
        public string Code2_Sub_Result { get; set; }

        public ProductCategoryPopUpWindow(ProductType _ProductType)
        {
            InitializeComponent();
            m_ProductType = _ProductType;

            this.m_dbObject = new ProductCategoryTable(GVar.Db);
            this.m_cfgForm = GMod.GetUserConfig(this.GetType().Name);
            this.m_cfgGrid = GMod.GetUserGridConfig(this.m_cfgForm.GetID());
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (!GMod.WindowLoadedCommon(this, this.m_cfgForm))
            {
                this.Close();
                return;
            }

            this.InitSpread();
            this.txtName.Focus();

        }
        private void InitSpread()
        {
            this.dataGrid1.SetMjStyle(this.m_cfgGrid, this);
        }

        private void Window_ContentRendered(Object sender, EventArgs e)
        {
            // An empty filter counts the whole table; this runs before the first search so
            // RefreshDataCount shows the real total.
            m_countAll = GVar.Db.GetRowCount(m_dbObject.TableName, "");

            this.btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            GMod.WindowClosingCommon(this, this.m_cfgForm);

            dataGrid1.MjSaveLayout();

        }
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.F5:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        this.btnQuery.PerformClick();
                        e.Handled = true;
                    }
                    break;
                case Key.Escape:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        this.btnClose.PerformClick();
                        e.Handled = true;
                    }
                    break;
            }
        }
        private string GetSqlSelect()
        {
            string strQuery = string.Empty;

            strQuery = " select ";
            // SWITCH takes the value of the first true condition: name1 holds the top name, name2
            // the middle one and name3 the row's own name at level 2, while levels 0 and 1 leave
            // the lower columns empty.
            strQuery += " SWITCH(lv = 0, name, lv = 1, cate1_name, lv = 2, cate1_name) as name1, ";
            strQuery += " SWITCH(lv = 0, '', lv = 1, name, lv = 2, cate2_name) as name2, ";
            strQuery += " SWITCH(lv = 0, '', lv = 1, '', lv = 2, name) as name3, ";
            strQuery += " code, code2, ";
            // code2_sub keeps a level-sized prefix of code2: 3 characters for level 0, 6 for level
            // 1 and all of it for level 2; for example, code2 "123456789" at level 1 gives
            // "123456".
            strQuery += " SWITCH(lv = 0, left(code2,3), lv = 1, left(code2,6) , lv = 2, code2) as code2_sub, ";
            strQuery += " lv, ";
            // name_test indents level 1 names by two spaces and level 2 names by four.
            strQuery += " SWITCH(lv = 0, name, lv = 1, '  ' & name , lv = 2, '    ' & name) as name_test ";
            strQuery += " from product_category ";

            return strQuery;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void RefreshDataCount()
        {
            txtDataCntAll.Text = m_countAll.ToString("#,##0");
            txtDataCntActive.Text = m_dtTable.Rows.Count.ToString("#,##0");
        }

        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            Search_Grid();
        }

        private void Search_Grid()
        {
            string strQuery = GetSqlSelect();
            string strWhere = string.Empty;
            // Single quotes are doubled so the text stays inside the SQL literals; an empty box
            // produces '%%' patterns.
            string strName = this.txtName.Text.Replace("'", "''");

            // A row matches when its own name, cate2_name or cate1_name contains the text.
            strWhere += string.Format(" (name like '%{0}%' or ", strName);
            strWhere += string.Format(" cate2_name like '%{0}%' or ", strName);
            strWhere += string.Format(" cate1_name like '%{0}%') ", strName);

            if (strWhere != string.Empty)
            {
                strQuery += " WHERE" + strWhere;
            }

            strQuery += " order by code2 asc";

            if (m_dtTable != null)
            {
                m_dtTable.Dispose();
            }
            m_dtTable = GVar.Db.GetDataTable(strQuery, true);

            this.dataGrid1.ItemsSource = m_dtTable;

            RefreshDataCount();

            // An empty result still updates the counts and then shows a floating notice.
            if (m_dtTable.Rows.Count == 0)
            {
                MjWpfForms.FloatMsg.Show(Properties.Resources.MSG_ROWS_ZERO, this);
            }
        }

        private void txtName_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                this.btnQuery.PerformClick();
                e.Handled = true;
            }
        }
        /// <summary>
        /// Builds the breadcrumb from the name columns according to lv; a level outside 0 to 2
        /// leaves the label as it was.
        /// </summary>
        private void dataGrid1_SelectedItemChanged(object sender, DevExpress.Xpf.Grid.SelectedItemChangedEventArgs e)
        {
            DataRowView dtRowView;
            dtRowView = dataGrid1.GetRow(dataGrid1.View.FocusedRowHandle) as DataRowView;
            if (dtRowView == null)
                return;
            string name1 = dtRowView.Row["name1"].ToString();
            string name2 = dtRowView.Row["name2"].ToString();
            string name3 = dtRowView.Row["name3"].ToString();
            int lv = int.Parse(dtRowView.Row["lv"].ToString());

            if (lv == 0)
                labPath.Content = name1;
            else if (lv == 1)
                labPath.Content = name1 + " > " + name2;
            else if (lv == 2)
                labPath.Content = name1 + " > " + name2 + " > " + name3;
        }
        /// <summary>
        /// Enter in the grid accepts the focused row; the key is not marked handled.
        /// </summary>
        private void dataGrid1_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                SearchValue();
            }

        }

        private void dataGrid1_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            SearchValue();
        }

        /// <summary>
        /// Accepts the focused row. INSERT takes only level 2 rows and shows a message for any
        /// other level; SEARCH and any other mode take every level. Setting DialogResult closes the
        /// dialog, and the Close call follows it.
        /// </summary>
        private void SearchValue()
        {
            DataRowView dtRowView;
            dtRowView = dataGrid1.GetRow(dataGrid1.View.FocusedRowHandle) as DataRowView;
            if (dtRowView == null)
                return;

            int _lv = int.Parse(dtRowView.Row["lv"].ToString());
            switch (m_ProductType)
            {
                case ProductType.INSERT:
                    if (_lv == 2)
                    {
                        Code_Result = int.Parse(dtRowView.Row["code"].ToString());
                        Code2_Result = dtRowView.Row["code2"].ToString();
                        Code2_Sub_Result = dtRowView.Row["code2_sub"].ToString();
                        this.DialogResult = true;
                        this.Close();
                    }
                    else
                    {
                        MessageBox.Show("소분류만 선택가능합니다!");
                        return;
                    }
                    break;
                case ProductType.SEARCH:
                default:
                    this.Code_Result = int.Parse(dtRowView.Row["code"].ToString());
                    this.Code2_Result = dtRowView.Row["code2"].ToString();
                    this.Code2_Sub_Result = dtRowView.Row["code2_sub"].ToString();
                    this.DialogResult = true;
                    this.Close();
                    break;
            }
           
        }        
    }
}
