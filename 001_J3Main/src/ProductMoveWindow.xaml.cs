/*
 * Lets the user move products into a different small (level 2) product category and save the
 * change. The upper grid lists products for the login office, the lower grid lists level 2
 * categories, and a third grid shows the products already in the focused category. Window_Loaded
 * reads the settings and builds a one-row save table, and Window_ContentRendered then runs the
 * first query. On save, each selected product is written through that one reused row. After that,
 * the move grid and product grid are queried again. All three searches share m_dtTable, so after
 * any search it holds only the table of the grid filled last.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using J3Main.Modules;
using MjLib;
using MjWpfControls;
using J3Main.DbObject;
using J3Main.Properties;
using MjWpfForms;
using DataGrid = System.Windows.Controls.DataGrid;

namespace J3Main
{
    /// <summary>
    /// ProductMoveWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class ProductMoveWindow : Window
    {
        /// <summary>
        /// Does the database write for a move, through UpdateRow_Move in DbUpdate.
        /// </summary>
        ProductTable m_dbObject;

        /// <summary>
        /// Shared by Search_Before_Grid, Search_After_Grid and Search_Move_Grid. Each search
        /// disposes the previous table before it assigns its own.
        /// </summary>
        DataTable m_dtTable;    //그리드화면 표시 table
        /// <summary>
        /// Holds one row built from GetSqlSelect_Save, with primary key "code". Move_Product
        /// overwrites it for every product it moves, so Window_Loaded must fill it before any save.
        /// </summary>
        DataTable m_dtTable_Save;   //저장용테이블
        
        IConfigManager m_cfgForm = null;
        IConfigManager m_cfgGrid = null;

        /// <summary>
        /// Code of the category focused in the lower grid, set in
        /// dataGrid_After_CurrentItemChanged. A value of -1 means that no category is chosen.
        /// </summary>
        int m_code;
        /// <summary>
        /// Name of the focused category. It is shown only in the confirmation message of the save.
        /// </summary>
        string m_code_name;

        /// <summary>
        /// When true, product searches add the filter d.hidden = 0 on the office product table.
        /// </summary>
        bool m_bOfficeProdView;     // 사업장별 상품분류만 실행? 환경변수[사업장별지정상품만검색]
        /// <summary>
        /// Both product and category queries add the office category join only when this is true
        /// and GetOfficeXProudctCateogry also returns true for the login office.
        /// </summary>
        bool m_bOfficePCategoryView;    //사업자별 지정 상품 소분류 만 검색 할 것인가?

        /// <summary>
        /// 생성자
        /// </summary>
        public ProductMoveWindow()
        {
            InitializeComponent();

            // Every move goes through this table object, bound to the global database.
            m_dbObject = new ProductTable(GVar.Db);

            m_cfgForm = GMod.GetUserConfig(GetType().Name, BizConfigLocation.UserConfig);
            // The grid settings are keyed by the form config's ID, so all three grids share one
            // grid configuration source.
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());
        }

        /// <summary>
        /// Window Loaded 이벤트 핸들러
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The common load step may refuse the window. In that case it closes before any state
            // or query is set up.
            if (GMod.WindowLoadedCommon(this, m_cfgForm) == false)
            {
                Close();
                return;
            }
            // Starts with no category chosen, so the move grid has no valid category until the
            // user focuses one.
            m_code = -1;
            m_code_name = "";

            InitSpread();

            //상품분류 세팅 , true 소분류검색
            FillComboBoxUtil.Fill(cmbProductCategory, ProductCategoryTable.GetFillComboBoxData(true, -1), FillComboBoxUtil.TopItemType.ALL);

            // bool.Parse accepts only "True" or "False", in any letter case. Any other stored text
            // throws here.
            m_bOfficeProdView = bool.Parse(GVar.ConfigDB.GetValue("사업장별지정상품만검색", "False"));
            m_bOfficePCategoryView = bool.Parse(GVar.ConfigDB.GetValue("사업장별지정상품소분류만검색", "False"));

            // The save query returns a single row of -1 values, used only as a template row for
            // updates.
            string strSql = GetSqlSelect_Save();

            if (m_dtTable_Save != null)
                m_dtTable_Save.Dispose();
            m_dtTable_Save = GVar.Db.GetDataTable(strSql);
            GVar.Db.CreateTablePrimaryKey(m_dtTable_Save, "code");
            // Restores the last hide filter. When no item was selected before, the
            // SelectionChanged handler sees no removed items and returns without querying.
            cmbHideData.SelectedIndex = int.Parse(m_cfgForm.GetValue("cmbHideData", "0"));
        }

        #region InitSpread()

        private void InitSpread()
        {
            // The three grids are styled the same way, with the shared grid configuration and
            // editing enabled.
            dataGrid_Before.SetMjStyle(m_cfgGrid, this, MjDataGrid.MjDataGridStyle.DEFAULT_EDIT);
            dataGrid_After.SetMjStyle(m_cfgGrid, this, MjDataGrid.MjDataGridStyle.DEFAULT_EDIT);
            dataGrid_Move.SetMjStyle(m_cfgGrid, this, MjDataGrid.MjDataGridStyle.DEFAULT_EDIT);
        }

        #endregion

        /// <summary>
        /// 윈도우가 모두 표시되었을 때
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // Access is checked against the category management screen's input right. If it fails,
            // the window closes before any data is loaded.
            if (GVar.Auth.CheckAuth("ProductCategoryManageWindow", AuthorityType.INPUT, false, true, true) == false)
            {
                Close();
                return;
            }

            // Raising the click event runs btnQuery_Click, which fills both the product grid and
            // the category grid.
            btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        /// <summary>
        /// 윈도우가 닫히기전
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            GMod.WindowClosingCommon(this, m_cfgForm);

            // Each grid stores its own layout after the common closing step has run.
            dataGrid_Before.MjSaveLayout();
            dataGrid_After.MjSaveLayout();
            dataGrid_Move.MjSaveLayout();
        }

        /// <summary>
        /// 단축키
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                // F2 : 실행
                case Key.F2:
                    // Each shortcut acts only with no modifier keys pressed. Setting Handled stops
                    // the key from going on to the focused control.
                    if (e.KeyboardDevice.Modifiers != ModifierKeys.None)
                        break;
                    ControlsUtil.PerformClick(btnSave);
                    e.Handled = true;
                    break;
                // F5 : 조회
                case Key.F5:
                    if (e.KeyboardDevice.Modifiers != ModifierKeys.None)
                        break;
                    ControlsUtil.PerformClick(btnQuery);
                    e.Handled = true;
                    break;
                // ESC : 닫기
                case Key.Escape:
                    if (e.KeyboardDevice.Modifiers != ModifierKeys.None)
                        break;
                    ControlsUtil.PerformClick(btnClose);
                    e.Handled = true;
                    break;
            }
        }

        /// <summary>
        /// 닫기 버튼 클릭시
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// 빈값 가져오는 쿼리
        /// </summary>
        /// <returns></returns>
        private string GetSqlSelect_Save()
        {
            // Yields exactly one row, with code, prod_cate_code and data_updater all set to -1.
            string strSql = " select -1 as code, -1 as prod_cate_code, -1 as data_updater from dual";

            return strSql;
        }

        /// <summary>
        /// 상품 가져오는 쿼리
        /// </summary>
        /// <returns></returns>
        private string GetSqlSelect_Before()
        {
            string strSql = string.Empty;
            
            // "type" is a constant false column. The check box handlers toggle it in memory, and
            // it is not part of any save.
            strSql = " SELECT a.code, a.name , false as type, a.hidden , a.code1, a.code2, a.pce_bcode1, a.norm from product_m as a ";
            // The inner join keeps only products that have a product_d row for the login office
            // code.
            strSql += " inner join product_d as d on (a.code = d.pcode and d.ocode = " + GVar.LoginUser.OfficeCode + ")";
            strSql += " inner join product_category as b on a.prod_cate_code = b.code ";
            
            // For Check ProductCategory of Office, 사업장별 상품 소분류
            if (m_bOfficePCategoryView && ProductCategoryTable.GetOfficeXProudctCateogry(GVar.LoginUser.OfficeCode))
                strSql += " INNER JOIN office_x_product_category as i ON (a.prod_cate_code = i.prod_cate_code AND i.ocode = " + GVar.LoginUser.OfficeCode + ")";

            return strSql;
        }

        /// <summary>
        /// 상품분류 가져오는 쿼리
        /// </summary>
        /// <returns></returns>
        private string GetSqlSelect_After()
        {
            string strSql = string.Empty;

            //상품 검색 쿼리문
            strSql = "";
            strSql += " SELECT ";
            // SWITCH spreads the category path over three columns by level. For lv = 2, name1 is
            // cate1_name, name2 is cate2_name and name3 is the row's own name.
            strSql += " SWITCH(a.lv = 0, a.name , a.lv = 1 , a.cate1_name , a.lv = 2 , a.cate1_name) as name1, ";
            strSql += " SWITCH(a.lv = 0, '' , a.lv = 1 , a.name , a.lv = 2 , a.cate2_name) as name2, ";
            strSql += " SWITCH(a.lv = 0, '' , a.lv = 1 , '' , a.lv = 2 , a.name) as name3, ";
            strSql += " a.code, a.code2,  ";
            // Cuts code2 to the prefix of the row's level: the first 3 characters for lv 0, 6 for
            // lv 1, and the whole code for lv 2.
            strSql += " SWITCH(a.lv = 0, LEFT(a.code2,3) , a.lv = 1 , LEFT(a.code2,6) , a.lv = 2 , a.code2) as code2_sub, ";
            strSql += " a.lv,  ";
            // Indents the name by two spaces per level, so an lv 2 name gets four leading spaces.
            strSql += " SWITCH(a.lv = 0, a.name , a.lv = 1 , '  ' & a.name , a.lv = 2 , '    ' & a.name) as name_test ";
            strSql += " FROM product_category AS a ";

            // For Check ProductCategory of Office, 사업장별 상품 소분류
            if (m_bOfficePCategoryView && ProductCategoryTable.GetOfficeXProudctCateogry(GVar.LoginUser.OfficeCode))
                strSql += " INNER JOIN office_x_product_category i ON (a.code = i.prod_cate_code AND i.ocode = " + GVar.LoginUser.OfficeCode + ")";

            return strSql;
        }

        /// <summary>
        /// 조회버튼 클릭시
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            Search_Before_Grid();
            Search_After_Grid();

            // Focus goes to the product grid's view after both grids are refilled.
            dataGrid_Before.View.Focus();
        }

        /// <summary>
        /// 상단 그리드 보기
        /// </summary>
        private void Search_Before_Grid()
        {
            //쿼리문 가져오기
            string strSql = GetSqlSelect_Before();
            string _wh = string.Empty;

            // -1 is the "all" item. Convert.ToInt32 throws if the selected value is not numeric
            // text.
            if (Convert.ToInt32(cmbProductCategory.SelectedValue.ToString()) != -1)
            {
                // Prefix match on the category code2, with single quotes doubled inside the
                // literal.
                _wh += " AND b.code2 like  '" + cmbProductCategory.SelectedValue.ToString().Replace("'", "''") + "%' ";
            }

            if (cmbHideData.SelectedIndex > 0)
            {
                // Index 0 means no filter. Index 1 gives Convert.ToBoolean(0), so "a.hidden =
                // False", and index 2 gives "a.hidden = True".
                _wh += string.Format(" AND a.hidden = {0}", Convert.ToBoolean(cmbHideData.SelectedIndex - 1));
            }

            if (m_bOfficeProdView) _wh += " AND d.hidden = 0";

            if (_wh != string.Empty)
            {
                // Every condition begins with " AND". Substring(4) drops the first one, so " AND
                // a.hidden = False AND d.hidden = 0" becomes " WHERE a.hidden = False AND d.hidden
                // = 0".
                strSql = strSql + " WHERE" + _wh.Substring(4);
            }

            strSql += " ORDER BY a.code";
            if (searchLimitBox.IsChecked)
            {
                // The row limit wraps the query after the ORDER BY has been added.
                strSql = GVar.Db.MakeSqlLimit(strSql, searchLimitBox.GetIntValue());
            }

            //데이터 가져와서 그리드에 세팅
            if (m_dtTable != null)
                m_dtTable.Dispose();
            m_dtTable = GVar.Db.GetDataTable(strSql);

            this.dataGrid_Before.ItemsSource = m_dtTable;
        }

        /// <summary>
        /// 하단  그리드 보기
        /// </summary>
        private void Search_After_Grid()
        {
            //쿼리문 가져오기
            string strSql = GetSqlSelect_After();
            string _wh = string.Empty;

            // Only level 2 categories are listed as move targets. Because _wh is never empty here,
            // WHERE is always added.
            _wh += string.Format(" AND a.lv = {0}", 2);

            if (_wh != string.Empty)
            {
                strSql = strSql + " WHERE" + _wh.Substring(4);
            }

            strSql += " ORDER BY a.code2 asc";

            //데이터 가져와서 그리드에 세팅
            if (m_dtTable != null)
                m_dtTable.Dispose();
            m_dtTable = GVar.Db.GetDataTable(strSql);

            // Primary key on "code" for the category table.
            GVar.Db.CreateTablePrimaryKey(m_dtTable, "code");

            this.dataGrid_After.ItemsSource = m_dtTable;
        }

        /// <summary>
        /// 상품검색 그리드(이동 대상)
        /// </summary>
        private void Search_Move_Grid()
        {
            //쿼리문 가져오기
            string strSql = GetSqlSelect_Before();
            string _wh = string.Empty;

            // Filters on m_code. While m_code is -1, the query asks for category code -1.
            _wh += string.Format(" AND b.code = {0}", m_code);
            if (m_bOfficeProdView) _wh += " AND d.hidden = 0";

            if (_wh != string.Empty)
            {
                strSql = strSql + " WHERE" + _wh.Substring(4);
            }

            strSql += " ORDER BY a.code asc";

            //데이터 가져와서 그리드에 세팅
            if (m_dtTable != null)
                m_dtTable.Dispose();
            m_dtTable = GVar.Db.GetDataTable(strSql);

            GVar.Db.CreateTablePrimaryKey(m_dtTable, "code");
            this.dataGrid_Move.ItemsSource = m_dtTable;
        }



        /// <summary>
        /// 저장 버튼 클릭시
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void btnv_Click(object sender, RoutedEventArgs e)
        {
            // Exits silently when the product grid shows no rows.
            int _cnt = dataGrid_Before.VisibleRowCount;
            
            //그리드에 보이는 상품이 없을 때
            if (_cnt == 0)
                return;

            bool _bMsg = false;

            // 선택된 상품이 있는지 알아본다.
            foreach (var item in dataGrid_Before.SelectedItems)
            {
                DataRowView vrowTemp = (DataRowView)item;
                _bMsg = true;
            }

            if (_bMsg == false)
            {
                MessageBox.Show("이동할 상품이 선택되지 않았습니다!", "확인");
                return;
            }


            // Requires a focused row in the category grid, because the target code is read from
            // that row below.
            if (dataGrid_After.View.FocusedRowHandle < 0)
            {
                MessageBox.Show("이동할 소분류를 선택하십시오!");
                return;
            }

            MessageBoxResult result = MessageBox.Show("현재 선택된 상품을 소분류[" + m_code_name + "]로 이동하시겠습니까?", "확인",
                                                            MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
            if (result != MessageBoxResult.Yes)
                return;


            DataRowView _vrow = this.dataGrid_After.GetRow(this.dataGrid_After.View.FocusedRowHandle) as DataRowView;
            bool _Result = false;
            // 선택된 상품은 SelectedItems에서 가지고 온다.
            foreach (DataRowView vrowTemp in dataGrid_Before.SelectedItems)
            {
                // Each product is saved by its own update. The loop stops at the first failure,
                // and products already moved before it are not undone here.
                _Result = Move_Product(int.Parse(vrowTemp.Row["code"].ToString()), int.Parse(_vrow.Row["code"].ToString()));
                if (_Result == false)
                    break;
            }

            if (_Result == false)
            {
                MessageBox.Show(Properties.Resources.MSG_SAVE_FAIL);
            }
            else
            {
                // 성공 메시지 표시
                FloatMsg.Show(Properties.Resources.MSG_SAVE_SUCC, this);
                

                // On success the move grid is queried again for m_code, then the selection is
                // cleared and the product list is queried again.
                Search_Move_Grid();

                dataGrid_Before.UnselectAll();

                Search_Before_Grid();
            }
        }

        /// <summary>
        /// 선택된 항목 상품이동
        /// </summary>
        /// <param name="_code">상품pk</param>
        /// <param name="_prod_cate_code">상품분류 pk</param>
        /// <returns></returns>
        private bool Move_Product(int _code, int _prod_cate_code)
        {
            // Reuses the single template row and overwrites its code and target category for this
            // product.
            DataRow _row = m_dtTable_Save.Rows[0];

            TableBase.ChangedAssign(_row, "code", _code);
            TableBase.ChangedAssign(_row, "prod_cate_code", _prod_cate_code);
            bool bResult = false;

            // The result of the write decides the return value, true only when DbUpdate reports
            // success.
            bResult = DbUpdate();

            if (!bResult)
                return false;

            return true;
        }

        #region DbUpdate() : 기본 상품분류의 그리드 저장 함수
        /// <summary>
        /// 기본 상품분류의 그리드 저장 함수
        /// </summary>
        /// <returns></returns>
        private bool DbUpdate()
        {
            //이동한 사람의 코드를 집어 넣어준다.
            m_dtTable_Save.Rows[0]["data_updater"] = GVar.LoginUser.UserCode;

            //저장및 수정
            return m_dbObject.UpdateRow_Move(m_dtTable_Save.Rows[0], true);
        }
        #endregion

        /// <summary>
        /// 숨김 콤보가 변경이 되었을 때
        /// </summary>
        /// <param name="sender"> </param>
        /// <param name="e"> </param>
        private void cmbHideData_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
                // Nothing happens when no previous item was removed, as on the first selection, or
                // when the combo is empty.
                if (e.RemovedItems.Count == 0 || cmbHideData.Items.Count == 0)
                    return;

                // Saves the selected index. If there is no selection, the saved value is written
                // back unchanged.
                if (cmbHideData.SelectedValue != null)
                    m_cfgForm.SetValue("cmbHideData", cmbHideData.SelectedIndex.ToString());
                else
                    m_cfgForm.SetValue("cmbHideData", m_cfgForm.GetValue("cmbHideData", "0"));

                Search_Before_Grid();
        }

        private void CheckEdit_Checked(object sender, RoutedEventArgs e)
        {
            // Marks the "type" column of the focused product row. This changes only the in-memory
            // table.
            if (dataGrid_Before.View.FocusedRowHandle < 0)
                return;

            DataRowView _vrow = this.dataGrid_Before.GetRow(this.dataGrid_Before.View.FocusedRowHandle) as DataRowView;

            if (_vrow != null)
            {
                _vrow.Row["type"] = true;
            }
        }

        private void CheckEdit_Unchecked(object sender, RoutedEventArgs e)
        {
            // Clears "type" on the focused product row. Nothing happens when no row is focused.
            if (dataGrid_Before.View.FocusedRowHandle < 0)
                return;

            DataRowView _vrow = this.dataGrid_Before.GetRow(this.dataGrid_Before.View.FocusedRowHandle) as DataRowView;

            if (_vrow != null)
            {
                _vrow.Row["type"] = false;
            }
        }

        /// <summary>
        /// 하단 그리드가 바뀌었을 때
        /// </summary>
        /// <param name="sender"> </param>
        /// <param name="e"> </param>
        private void dataGrid_After_CurrentItemChanged(object sender, DevExpress.Xpf.Grid.CurrentItemChangedEventArgs e)
        {
            // Events without a RoutedEvent are ignored, so those changes leave m_code and the move
            // grid unchanged.
            if(e.RoutedEvent == null)
            return;

            DataRowView _vrow = e.NewItem as DataRowView;
            
            // A row with an empty code resets m_code to -1 and resets the group header. Otherwise
            // the code and name3 of the new row become the move target.
            if(_vrow != null && _vrow.Row["code"].ToString() != "" )
            {
                m_code = Int32.Parse(_vrow.Row["code"].ToString());
                m_code_name = _vrow.Row["name3"].ToString();


                grb_MoveGrid.Header = "소분류명 : (" + _vrow.Row["name3"].ToString() + ")";
            }
            else
            {
                m_code = -1;
                grb_MoveGrid.Header = "선택된 소분류의 상품들";
            }

            // The move grid is queried again after every handled change, even when m_code has just
            // been reset to -1.
            Search_Move_Grid();
        }

        private void cmbProductCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Same guard as the hide combo: an initial selection with nothing removed does not
            // trigger a query.
            if (e.RemovedItems.Count == 0 || cmbProductCategory.Items.Count == 0)
                return;

            // Saves the selected category value, or writes back the saved value when there is no
            // selection.
            if (cmbProductCategory.SelectedValue != null)
                m_cfgForm.SetValue("cmbProductCategory", cmbProductCategory.SelectedValue.ToString());
            else
                m_cfgForm.SetValue("cmbProductCategory", m_cfgForm.GetValue("cmbProductCategory", "-1"));

            Search_Before_Grid();
        }

        private void btnProduct_Click(object sender, RoutedEventArgs e)
        {
            ProductCategoryPopUpWindow dlg = new ProductCategoryPopUpWindow(ProductCategoryPopUpWindow.ProductType.SEARCH);
            // The popup is owned by this window's owner, not by this window.
            dlg.Owner = this.Owner;

            bool? _result = dlg.ShowDialog();

            if (_result == true && _result != null)
            {
                // The popup's code2 prefix becomes the combo value. This change can also raise
                // cmbProductCategory_SelectionChanged, which runs its own search.
                cmbProductCategory.SelectedValue = dlg.Code2_Sub_Result;
                Search_Before_Grid();
            }
        }

        private void dataview_Before_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Tab moves focus to the category grid. The key is not marked handled, so normal Tab
            // processing still follows.
            if (e.Key == Key.Tab)
                dataGrid_After.View.Focus();
        }

    }

}
