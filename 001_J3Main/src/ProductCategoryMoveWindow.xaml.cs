/*
 * Lets the user move selected product categories under a different parent. The left grid lists the
 * categories that share a parent with Code_before. The right grid lists every category one level
 * above Lv_before as candidate new parents. A caller sets Lv_before and Code_before before showing
 * the window, because both queries read them when the rendered content fires the query button.
 * Each move is written through a one-row DataTable loaded on startup: its four columns are
 * overwritten and passed to the table object's UpdateRow, and then one more write is made for each
 * direct child, with the moved category as the after side.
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
using DevExpress.XtraPrinting;
using MjWpfControls;

using J3Main.Modules;
using J3Main.DbObject;

namespace J3Main
{
    /// <summary>
    /// ProductCategoryMoveWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class ProductCategoryMoveWindow : Window
    {
        /// <summary>
        /// Table object that receives the one-row move record through UpdateRow; it is created once
        /// in the constructor.
        /// </summary>
        private ProductCategoryMoveTable m_dbObject;

        /// <summary>
        /// Holds whichever grid result was loaded last; each search disposes the previous table
        /// before replacing it.
        /// </summary>
        private DataTable m_dtTable;

        /// <summary>
        /// One-row record with code_before, lv_before, code_after and lv_after; every write
        /// overwrites row 0, so writes must run one after another.
        /// </summary>
        private DataTable m_dtTable_Save;

        private IConfigManager m_cfgForm;
        private IConfigManager m_cfgGrid;

        /// <summary>
        /// Read from the configuration DB on load; when true and Lv_before is 2, the left grid
        /// keeps only categories assigned to the login user's office.
        /// </summary>
        private bool m_bOfficePCategoryView;

        /// <summary>
        /// Level of the category being moved (0, 1 or 2, per the level note on GetSqlSelect_After);
        /// the right grid and the move check both use Lv_before - 1.
        /// </summary>
        public int Lv_before { get; set; }
        /// <summary>
        /// Code of the category the caller started from; the left grid shows every category with
        /// the same parent_code.
        /// </summary>
        public int Code_before { get; set; }       

        public ProductCategoryMoveWindow()
        {
            InitializeComponent();

            this.m_dbObject = new ProductCategoryMoveTable(GVar.Db);

            // The form configuration is fetched first because the grid configuration is looked up
            // by its ID.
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

            // The stored text must be a boolean literal for bool.Parse; the second argument
            // supplies "False" as the default.
            m_bOfficePCategoryView = bool.Parse(GVar.ConfigDB.GetValue("사업장별지정상품소분류만검색", "False", false));
            string sql = GetSqlSelect_Save();
            if (m_dtTable_Save != null)
            {
                m_dtTable_Save.Dispose();
            }
            // Loaded once per window; every later move reuses its single row.
            m_dtTable_Save = GVar.Db.GetDataTable(sql, true);
        }

        private void InitSpread()
        {
            this.dataGrid_Before.SetMjStyle(this.m_cfgGrid, this);
            this.dataGrid_After.SetMjStyle(this.m_cfgGrid, this);
        }

        private void Window_ContentRendered(Object sender, EventArgs e)
        {
            // 윈폼에서는 Form_Load 하에 넣어도 되었으나, WPF에서 그렇게 하면 다이얼로그 모달이 작동 안 하는 문제가 있음
            /* 권한 검사 */
            if (!GVar.Auth.CheckAuth("ProductCategoryManageWindow", AuthorityType.INPUT, false, true, true))
            {
                this.Close();
                return;
            }
                                    
            // Raising Click runs btnQuery_Click directly, which fills both grids only after the
            // permission check has passed.
            this.btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            GMod.WindowClosingCommon(this, this.m_cfgForm);

            dataGrid_Before.MjSaveLayout();            
            dataGrid_After.MjSaveLayout();
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // F2 moves, F5 requeries and Escape closes; only presses without modifier keys are
            // consumed, and all others pass through.
            switch (e.Key)
            {
                case Key.F2:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        this.btnv.PerformClick();
                        e.Handled = true;
                    }
                    break;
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

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private string GetSqlSelect_Save()
        {
            // Selects one row of zeros from dual only to get a table with the four move columns;
            // the values are replaced before each write.
            string strQuery = " select 0 as code_before, 0 as lv_before, 0 as code_after, 0 as lv_after from dual";

            return strQuery;
        }
        /// <summary>
        /// Returns an unfinished query that ends inside a subquery; Search_Before_Grid closes it
        /// with the code filter and the parenthesis. The constant false column named type backs the
        /// check boxes handled by CheckEdit_Checked and CheckEdit_Unchecked.
        /// </summary>
        private string GetSqlSelect_Before()
        {
            string strQuery = string.Empty;
            strQuery = " select a.*, false as type from product_category as a ";

            /* 사업장별 상품분류 설정 */
            if (Lv_before == 2                      // 소분류 선택했고
                && m_bOfficePCategoryView           // 상품분류 정책이 있고
                && ProductCategoryTable.GetOfficeXProudctCateogry(GVar.LoginUser.OfficeCode))       // 사업장에 지정된 상품 분류가 1개라도 있으면
            {
                // The inner join keeps only categories listed for this office; the office code is
                // concatenated into the SQL text.
                strQuery += " INNER JOIN office_x_product_category as i ON (i.prod_cate_code = a.code AND i.ocode = " + GVar.LoginUser.OfficeCode + ")";
            }

            strQuery += " where ";
            strQuery += "  a.parent_code =  ";
            strQuery += "  (select parent_code from product_category ";

            return strQuery;
        }
        private string GetSqlSelect_After() //lv 대분류 i.lv = 0, 중분류 i.lv = 1, 소분류 i.lv = 2
        {
            string strQuery = string.Empty;

            strQuery = " SELECT ";
            strQuery += " a.code, a.parent_code, b.name as parent_name, a.code2, ";
            // Indents names by level (two spaces for level 1, five for level 2) so the flat list
            // reads like a tree; the self-join supplies the parent's name.
            strQuery += " SWITCH(a.lv = 0, a.name , a.lv = 1 , '  ' & a.name, a.lv = 2 , '     ' & a.name) as name, a.lv ";
            strQuery += " FROM product_category as a ";
            strQuery += " LEFT JOIN product_category as b on a.parent_code = b.code ";

            return strQuery;
        }

        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            // Left grid first, then right grid; both assign m_dtTable, so afterwards it refers to
            // the right grid's table.
            Search_Before_Grid();
            Search_After_Grid();

            dataGrid_Before.View.Focus();
        }

        private void Search_Before_Grid()
        {
            string strQuery = GetSqlSelect_Before();
            string strWhere = string.Empty;

            // Completes the subquery from GetSqlSelect_Before, including its closing parenthesis;
            // for Code_before = 15 the tail reads "(select parent_code from product_category WHERE
            // code = 15) ORDER BY a.code2 asc".
            strWhere += string.Format(" code = {0})", Code_before);

            if (strWhere != string.Empty)
            {
                strQuery += " WHERE" + strWhere;
            }

            strQuery += " ORDER BY a.code2 asc";

            if (m_dtTable != null)
            {
                m_dtTable.Dispose();
            }

            m_dtTable = GVar.Db.GetDataTable(strQuery, true);
            this.dataGrid_Before.ItemsSource = m_dtTable;
        }

        private void Search_After_Grid()
        {
            string strQuery = GetSqlSelect_After();
            string strWhere = string.Empty;

            // Lists only candidate parents one level up: Lv_before 2 lists level 1 rows, Lv_before
            // 1 lists level 0 rows, and Lv_before 0 asks for level -1.
            strWhere += string.Format(" a.lv = {0}", (Lv_before - 1));
            
            if (strWhere != string.Empty)
            {
                strQuery += " WHERE" + strWhere;
            }

            strQuery += " ORDER BY a.code2 asc";

            if (m_dtTable != null)
            {
                m_dtTable.Dispose();
            }            

            m_dtTable = GVar.Db.GetDataTable(strQuery, true);
            GVar.Db.CreateTablePrimaryKey(m_dtTable, "code");
            this.dataGrid_After.ItemsSource = m_dtTable;

        }        

        private void btnv_Click(object sender, RoutedEventArgs e)
        {
            // There is nothing to move when the left grid shows no rows.
            int nRowCount = this.dataGrid_Before.VisibleRowCount;

            if (nRowCount == 0)
            {
                return;
            }
            bool bcheck = false;
            // The loop only detects whether SelectedItems has any element at all.
            foreach (DataRowView dtRowView in this.dataGrid_Before.SelectedItems)
            {
                bcheck = true;
            }
            if (!bcheck)
            {
                MessageBox.Show("이동할 상품분류가 선택되지 않았습니다!", "확인");
                return;
            }

            //분류상품을 선택하지 않을경우..
            if (this.dataGrid_After.View.FocusedRowHandle < 0)
            {
                MessageBox.Show("이동될 분류상품을 선택하십시오!");
                return;
            }

            DataRowView dtRowView_After;

            // The target parent is the focused row of the right grid, not its selection.
            dtRowView_After = this.dataGrid_After.GetRow(this.dataGrid_After.View.FocusedRowHandle) as DataRowView;

            //내가 선택한 이동 트리높이 == 부모 높이
            int lv_val = Lv_before - 1;

            // The target must sit exactly one level above the moved category; for example,
            // Lv_before 2 requires a target with lv 1, and any other level refuses the move.
            if (lv_val != int.Parse(dtRowView_After.Row["lv"].ToString()))
            {
                MessageBox.Show("선택한 레벨로는 이동할 수 없습니다.");
                return;

            }

            if (MessageBox.Show("현재 선택된 분류를 이동하시겠습니까?", "확인", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) != MessageBoxResult.Yes)
            {
                return;
            }

            bool bMoved = false;
            // Moves the selected rows in order and stops at the first failure; rows written before
            // that stay written, and the grids are not requeried in that case.
            foreach (DataRowView dtRowView in this.dataGrid_Before.SelectedItems)
            {
                bMoved = Move_ProdCategory(int.Parse(dtRowView.Row["code"].ToString()), int.Parse(dtRowView.Row["lv"].ToString())
                                       , int.Parse(dtRowView_After.Row["code"].ToString()), int.Parse(dtRowView_After.Row["lv"].ToString()));
                if (!bMoved)
                {
                    break;
                }
            }


            if (!bMoved)
            {
                // 실패했을 때는 해당 메시지를 보여준 후 - False
                MessageBox.Show(Properties.Resources.MSG_SAVE_FAIL);
                return;
            }
            else
            {
                MjWpfForms.FloatMsg.Show(Properties.Resources.MSG_SAVE_SUCC, this.Owner);
                this.btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                // The requery runs before DialogResult is set, because setting it on a modal
                // window closes the dialog.
                this.DialogResult = true;
            }
        }
        /// <summary>
        /// Writes the move of one category, then reads its direct children by parent_code and
        /// writes one record per child, with the child as the before side and the moved category as
        /// the after side. Example: moving code 7 (lv 1) under code 2 (lv 0) writes (7,1,2,0), then
        /// for child 30 at lv 2 writes (30,2,7,1). Only one level of children is visited, and it
        /// returns false at the first failed write.
        /// </summary>
        private bool Move_ProdCategory(int _code_before, int _lv_before, int _code_after, int _lv_after)
        {
            DataRow drtemp = this.m_dtTable_Save.Rows[0];

            // All four columns of the shared row are assigned before DbUpdate sends it.
            TableBase.ChangedAssign(drtemp, "code_before", _code_before);            
            TableBase.ChangedAssign(drtemp, "lv_before", _lv_before);
            TableBase.ChangedAssign(drtemp, "code_after", _code_after);
            TableBase.ChangedAssign(drtemp, "lv_after", _lv_after);
            bool bcheck = false;
            bcheck = DbUpdate();
            if (!bcheck)
            {
                return false;
            }
            /* 하위 상품 분류도 변경 */
            string sql;
            DataTable dt = new DataTable();

            sql = string.Empty;
            sql = " select code, lv from product_category ";
            sql += " where parent_code = " + _code_before;
            // Children are looked up by _code_before after the first write has gone through.
            dt = GVar.Db.GetDataTable(sql, true);
            if (dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    DataRow dr = dt.Rows[i];                    
                    bcheck = true;
                    bcheck = Move_ProdCategory_detail(int.Parse(dr["code"].ToString()), int.Parse(dr["lv"].ToString()), _code_before, _lv_before);
                    if (!bcheck)
                    {
                        return false;
                    }                    
                }
            }

            return true;
        }
        /// <summary>
        /// Performs the same write as the first half of Move_ProdCategory, without visiting
        /// children.
        /// </summary>
        private bool Move_ProdCategory_detail(int _code_before, int _lv_before, int _code_after, int _lv_after)
        {
            DataRow drtemp = this.m_dtTable_Save.Rows[0];

            TableBase.ChangedAssign(drtemp, "code_before", _code_before);
            TableBase.ChangedAssign(drtemp, "lv_before", _lv_before);
            TableBase.ChangedAssign(drtemp, "code_after", _code_after);
            TableBase.ChangedAssign(drtemp, "lv_after", _lv_after);
            bool bcheck = false;
            bcheck = DbUpdate();
            if (!bcheck)
            {
                return false;
            }

            return true;
        }

        private bool DbUpdate()
        {
            // Always passes row 0 of the shared record; UpdateRow's result becomes the success
            // flag of the move.
            return this.m_dbObject.UpdateRow(this.m_dtTable_Save.Rows[0], true);
        }
        
        /// <summary>
        /// Mirrors the check box into the type column of the focused left row; it does nothing when
        /// no row is focused.
        /// </summary>
        private void CheckEdit_Checked(object sender, RoutedEventArgs e)
        {
            //선택
            if (this.dataGrid_Before.View.FocusedRowHandle < 0)
            {
                return;
            }

            DataRowView dtRowView;

            dtRowView = this.dataGrid_Before.GetRow(this.dataGrid_Before.View.FocusedRowHandle) as DataRowView;

            if (dtRowView != null)
            {
                dtRowView.Row["type"] = true;
            }
            
        }

        /// <summary>
        /// Clears the type column of the focused left row, with the same no-focus exit as
        /// CheckEdit_Checked.
        /// </summary>
        private void CheckEdit_Unchecked(object sender, RoutedEventArgs e)
        {
            //선택 해제
            if (this.dataGrid_Before.View.FocusedRowHandle < 0)
            {
                return;
            }

            DataRowView dtRowView;

            dtRowView = this.dataGrid_Before.GetRow(this.dataGrid_Before.View.FocusedRowHandle) as DataRowView;

            if (dtRowView != null)
            {
                dtRowView.Row["type"] = false;
            }

        }

        /// <summary>
        /// Pressing Tab in the left grid also focuses the right grid; the key is not marked
        /// handled.
        /// </summary>
        private void dataview_Before_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            //왼쪽 그리드에서 Tab을 누르면 오른쪽 그리드로 포커스 이동
            if (e.Key == Key.Tab)
            {
                dataGrid_After.View.Focus();
            }
        }
    }
}
