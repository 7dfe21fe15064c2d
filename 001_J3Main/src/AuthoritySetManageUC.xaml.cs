/*
 * Lets an administrator choose a permission group and see, for each permission item, whether view,
 * input, edit and delete are allowed, and saves each change to the database straight away. Three
 * grids work together: groups, categories and item settings. After rendering, non-administrators
 * are closed out, then categories and groups are loaded. Focusing a group, selecting categories,
 * switching the radio buttons or combo, or pressing Enter in the find box reruns
 * AuthoritySetQuery, which builds its SQL from the focused group row and the selected category
 * rows. Checkbox edits and the bulk buttons go through UpdateAuthSetTable, which reads the same
 * focused group row and updates or inserts one authority_set row per group and item.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MjLib;
using MjWpfControls;
using MjWpfForms;
using J3Main.Modules;

using DevExpress.Xpf.Grid;
using Microsoft.Win32;
using J3Main.Properties;

namespace J3Main
{
    /// <summary>
    /// AuthoritySetManageUC.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class AuthoritySetManageUC : MdiChildCommon
    {
        #region|인스턴스 변수(DataTable)|

        /// <summary>
        /// Bound to dataGridUserGroup; each AuthorityUserGroupQuery disposes the previous table and
        /// replaces it.
        /// </summary>
        DataTable m_dtUserGroupTable;   // 권한그룹목록 테이블
        /// <summary>
        /// Bound to dataGridSet. CheckAllAuth uses its row count as the number of grid row handles
        /// to visit, so it must hold exactly the rows the grid shows.
        /// </summary>
        DataTable m_dtSetTable;

        #endregion //인스턴스 변수(DataTable)(끝)

        #region|인스턴스 변수(properties)|

        /// <summary>
        /// Keyed by this class's name; its ID also keys the grid layout config and the find-setup
        /// config.
        /// </summary>
        IConfigManager m_cfgForm;         // 환경 정보를 가져옵니다.
        IConfigManager m_cfgGrid;
        /// <summary>
        /// Created once in the constructor, reused for every search and closed only when the form
        /// closes.
        /// </summary>
        FindSetupWindow m_FindSetupWindow;

        #endregion //인스턴스 변수(properties)(끝)

        #region|인스턴스 변수(고유변수)|

        // 권한별 카테고리 코드
        string authority_category_Menu = "10, 20, 30, 40, 50, 60";
        /// <summary>
        /// Both lists are pasted verbatim into IN (...) clauses, so they must stay comma-separated
        /// numeric SQL literals. The menu list applies when btnMenu is checked, this one when
        /// neither btnAll nor btnMenu is.
        /// </summary>
        string authority_category_Function = "0, 90";

        #endregion //인스턴스 변수(고유변수)(끝)

        #region|생성자|

        public AuthoritySetManageUC()
            : base()
        {
            InitializeComponent();

            m_cfgForm = GMod.GetUserConfig(this.GetType().Name);
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());
            // The find window's config key is built from m_cfgForm.GetID(), so the form config
            // must be loaded first.
            m_FindSetupWindow = new FindSetupWindow(GVar.Db.DataBaseKind, GMod.GetUserConfig(m_cfgForm.GetID() + "_FindSetup"));
        }

        #endregion //생성자(End)

        #region|윈도우 폼 이벤트 처리기|

        /// <summary>
        /// MdiChildTemp UserControl Loaded 이벤트 핸들러입니다.
        /// </summary>
        /// <param name="sender">이 메서드를 호출하는 인스턴스입니다.</param>
        /// <param name="e">추가 이벤트 정보입니다.</param>
        private void MdiChildCommon_Loaded(object sender, RoutedEventArgs e)
        {
            // If the common load or control setup fails, the form closes before it is shown.
            if (InitControls() == false)
            {
                Close();
            }
        }

        /// <summary>
        /// MdiChildTemp UserControl ContentRendered 이벤트 핸들러입니다.
        /// </summary>
        /// <param name="sender">이 메서드를 호출하는 인스턴스입니다.</param>
        /// <param name="e">추가 이벤트 정보입니다.</param>
        private void MdiChildCommon_ContentRendered(object sender, EventArgs e)
        {
            #region 권한점검

            // The check runs before any query, so no permission data is loaded for other users.
            if (GVar.LoginUser.IsAdminOrOfficeAdmin == false)
            {
                this.Close();
                return;
            }
            #endregion

			// currentchanged event 제거
			this.dataGridAuthorityCategory.CurrentItemChanged -= new CurrentItemChangedEventHandler(dataGridAuthorityCategory_CurrentItemChanged);

            // Detaching the category handler first keeps the rebinding of the category grid from
            // running the toggle logic in dataGridAuthorityCategory_CurrentItemChanged.
            AuthorityCategoryQuery(); // 권한분류 조회

			// currentchanged event 추가
			this.dataGridAuthorityCategory.CurrentItemChanged += new CurrentItemChangedEventHandler(dataGridAuthorityCategory_CurrentItemChanged);
            // Does not call AuthoritySetQuery itself; the item grid is filled by the query
            // triggers.
            AuthorityUserGroupQuery();       // 권한그룹 조회

        }

        /// <summary>
        /// MdiChildTemp UserControl Closing 이벤트 핸들러입니다.
        /// </summary>
        /// <param name="sender">이 메서드를 호출하는 인스턴스입니다.</param>
        /// <param name="e">추가 이벤트 정보입니다.</param>
        private void MdiChildCommon_Closing(object sender, DevExpress.Xpf.Docking.Base.ItemCancelEventArgs e)
        {
            // Saves the form config and all three grid layouts, then closes the reusable find
            // window.
            ClosingCommon(m_cfgForm);
            this.dataGridUserGroup.MjSaveLayout();
            this.dataGridAuthorityCategory.MjSaveLayout();
            this.dataGridSet.MjSaveLayout();

            m_FindSetupWindow.Close();
        }

        /// <summary>
        /// 키보드가 눌렸을 때 발생합니다.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MdiChildCommon_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Keys are handled only with no modifier and go through the buttons, so the same click
            // handlers run as for a mouse click.
            switch (e.Key)
            {
                case Key.F5: // 조회
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(this.btnQuery);
                        e.Handled = true;
                    }
                    break;
                case Key.F7: // 출력
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(this.btnPrint);
                        e.Handled = true;
                    }
                    break;
                case Key.F8: // 엑셀
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(this.btnExcel);
                        e.Handled = true;
                    }
                    break;
            }
        }

        #endregion //윈도우 폼 이벤트 처리기(끝)

        #region|컨트롤 이벤트 처리기|

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            MjDataGridPrintContent headerForPrint = new MjDataGridPrintContent();

            headerForPrint.Header.Title = this.Title;
            headerForPrint.Header.LeftText = "사업장 : "+GVar.LoginUser.OfficeName;
            // The header names the office and the group of the focused group row.
            headerForPrint.Header.CenterText = "권한그룹 : " + this.dataGridUserGroup.GetCellValue(this.dataGridUserGroup.View.FocusedRowHandle, "group_name").ToString();
            headerForPrint.IsLandscape = true;
            this.dataGridSet.PrintDialog(headerForPrint, false);
        }
        private void btnExcel_Click(object sender, RoutedEventArgs e)
        {
            // Only the item settings grid is exported.
            GMod.ExportToExcel(this.dataGridSet);
        }

        private void btnUserGroupManage_Click(object sender, RoutedEventArgs e)
        {
            Window win = new AuthorityUserGroupManageWindow();

            win.Owner = this.Owner;

            if (win.ShowDialog() == true)
            {
                // Items are re-queried only when groups came back, because AuthorityUserGroupQuery
                // returns false on an empty result.
                if (AuthorityUserGroupQuery() == true)
                {
                    AuthoritySetQuery();
                }
            }
        }

        private void btnAuthorityCopy_Click(object sender, RoutedEventArgs e)
        {
            Window win = new AuthorityUserGroupCopyWindow();

            win.Owner = this.Owner;

            if (win.ShowDialog() == true)
            {
                // Re-query so that settings copied into the focused group show up.
                AuthoritySetQuery();
            }
        }

        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            AuthoritySetQuery();
        }
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// 조회문자열에서 엔터키가 눌렸을 때  발생하는 이벤트
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtFind_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                AuthoritySetQuery();
                e.Handled = true;
            }
        }

        private void btnFindSetup_Click(object sender, RoutedEventArgs e)
        {
            m_FindSetupWindow.ShowDialog(this.btnFindSetup, HorizontalAlignment.Center);
        }

        private void btnAllCheck_Click(object sender, RoutedEventArgs e)
        {
            // Confirmation is needed because every change is written to the database at once; the
            // wait cursor covers the whole loop.
            MessageBoxResult result = MsgBox.ShowYesNo("검색된 권한에 대해서 전체 선택을 하시겠습니까?\n\n설정하신 권한은 바로 적용됩니다.", ApplicationDetails.ProductName, false);

            if (result == MessageBoxResult.Yes)
            {
                this.Cursor = Cursors.Wait;
                CheckAllAuth(true);
                this.Cursor = Cursors.Arrow;
            }
        }

        private void btnAllSel_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;

            // Shared by two buttons and told apart by Name: "btnAuthoritySet" grants everything,
            // any other button clears it.
            if (btn.Name == "btnAuthoritySet")
            {
                MessageBoxResult result = MsgBox.ShowYesNo("검색된 권한에 대해서 전체 선택을 하시겠습니까?\n\n설정하신 권한은 바로 적용됩니다.", ApplicationDetails.ProductName, false);

                if (result == MessageBoxResult.Yes)
                {
                    this.Cursor = Cursors.Wait;
                    CheckAllAuth(true);
                    this.Cursor = Cursors.Arrow;
                }
            }
            else
            {
                MessageBoxResult result = MsgBox.ShowYesNo("검색된 권한에 대해서 전체 해제를 하시겠습니까?\n\n설정하신 권한의 해제는 바로 적용됩니다.", ApplicationDetails.ProductName, false);

                if (result == MessageBoxResult.Yes)
                {
                    this.Cursor = Cursors.Wait;
                    CheckAllAuth(false);
                    this.Cursor = Cursors.Arrow;
                }
            }
        }
        #endregion //컨트롤 이벤트 처리기(끝)

        #region|Spread 이벤트 처리기|

        /// <summary>
        /// 권한그룹 Row 포커스 변경시 이벤트 핸들러입니다.
        /// </summary>
        /// <param name="sender">이 메서드를 호출하는 인스턴스입니다.</param>
        /// <param name="e">추가 이벤트 정보입니다.</param>
        private void dataGridUserGroup_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {
            // Events without a RoutedEvent are ignored; otherwise the query button is clicked so
            // the items show the newly focused group's settings.
            if (e.RoutedEvent == null)
            {
                return;
            }
            ControlsUtil.PerformClick(this.btnQuery);
        }

        /// <summary>
        /// 권한분류 Row 포커스 변경시 이벤트 핸들러입니다.
        /// </summary>
        /// <param name="sender">이 메서드를 호출하는 인스턴스입니다.</param>
        /// <param name="e">추가 이벤트 정보입니다.</param>
        private void dataGridAuthorityCategory_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {
            if (e.RoutedEvent == null)
            {
                return;
            }
            // Toggles the focused category: a row whose IsSelect is true gets it set to false, any
            // other row is selected. The selection change then reruns the item query through
            // dataGridAuthorityCategory_SelectionChanged.
            bool value = Convert.ToBoolean(this.dataGridAuthorityCategory.GetCellValue(this.dataGridAuthorityCategory.View.FocusedRowHandle, "IsSelect"));

            if (value == true)
            {
                this.dataGridAuthorityCategory.SetCellValue(dataGridAuthorityCategory.View.FocusedRowHandle, "IsSelect", false);
            }
            else
            {
                this.dataGridAuthorityCategory.SelectItem(this.dataGridAuthorityCategory.View.FocusedRowHandle);
            }
        }

        /// <summary>
        /// 권한설정 셀의 값이 변경될때 이벤트 입니다.
        /// </summary>
        /// <param name="sender">이 메서드를 호출하는 인스턴스입니다.</param>
        /// <param name="e">추가 이벤트 정보입니다.</param>
        private void dataviewSet_CellValueChanging(object sender, CellValueChangedEventArgs e)
        {
            if (e.RoutedEvent == null)
            {
                return;
            }
            // Writes the edited checkbox to the database for the focused row and edited column;
            // e.Value must be a bool or the cast throws.
            UpdateAuthSetTable(this.dataGridSet.View.FocusedRowHandle, e.Column.FieldName, (bool)e.Value);
        }

        #endregion //Spread 이벤트 처리기(끝)

        #region| 사용자 정의 함수 |
        #region 공통 처리
        /// <summary>
        /// 폼 컨트롤들을 초기화합니다.
        /// </summary>
        /// <returns>성공여부</returns>
        private bool InitControls()
        {
            if (LoadedCommon(m_cfgForm) == false)
            {
                return false;
            }
            // Registers a.name as the one searchable field with a "contains" operator; GetSQL
            // later turns the find text into a condition on it.
            m_FindSetupWindow.AddA("a.name", "항목명", FindSetupWindow.OperatorType.contain, true);

            m_FindSetupWindow.LoadRecentSetting();
            m_FindSetupWindow.Owner = Owner;

            // Removes the third combo item; AuthoritySetQuery only tests for index 1, the PDA
            // filter.
            cmbSection.Items.RemoveAt(2);
            // Applies the same style and grid config to all three grids.
            InitSpread();

            return true;
        }

        /// <summary>
        /// 스프레드 시트의 열을 초기화하고 값을 입력합니다.
        /// </summary>
        private void InitSpread()
        {
            #region 권한그룹목록 스타일 적용
            // 스프레드 스타일 적용
            this.dataGridUserGroup.SetMjStyle(m_cfgGrid, this, MjDataGrid.MjDataGridStyle.SmallHeadBand);
            #endregion
            #region 권한분류 스타일 적용
            // 스프레드 스타일 적용
            this.dataGridAuthorityCategory.SetMjStyle(m_cfgGrid, this, MjDataGrid.MjDataGridStyle.SmallHeadBand);
            #endregion
            #region 권한설정 스타일 적용
            // 스프레드 스타일 적용
            this.dataGridSet.SetMjStyle(m_cfgGrid, this, MjDataGrid.MjDataGridStyle.SmallHeadBand);
            #endregion
        }
        #endregion

       private bool AuthorityUserGroupQuery()
        {
            string sql = GetAuthorityUserGroupSelectSql();

            // Ascending code order puts the lowest-level group first.
            sql += " WHERE a.code > 2 " ; // 일반사용자 이상만
            sql += " ORDER BY a.code "; // 권한레벨 낮은 것부터

            if (m_dtUserGroupTable != null)
                m_dtUserGroupTable.Dispose();

            m_dtUserGroupTable = GVar.Db.GetDataTable(sql);
            // On an empty result a message is shown, false is returned and the grid is not
            // rebound.
            if (m_dtUserGroupTable.Rows.Count < 1)
            {
                FloatMsg.Show(Properties.Resources.MSG_ROWS_ZERO, this);
                return false;
            }

            this.dataGridUserGroup.ItemsSource = m_dtUserGroupTable;
            return true;
        }
        /// <summary>
        /// 권한그룹 조회를 위한 쿼리문 조회를 한다.
        /// </summary>
        /// <returns></returns>
        private string GetAuthorityUserGroupSelectSql()
        {
            // Returns the select without WHERE so the caller can add conditions.
            string sql = string.Empty;

            sql += " SELECT ";
            sql += " a.code AS group_code, a.name AS group_name, a.remarks AS group_remarks ";
            sql += " FROM authority_user_group AS a";

            return sql;
        }

        /// <summary>
        /// 권한설정 조회를위한 쿼리문을 실행하여 DataTable을 받아온다.
        /// </summary>
        /// <returns></returns>
        private bool AuthoritySetQuery()
        {
            // Every condition is built with a leading " AND " so they can be chained in any order.
            string sql = GetAuthoritySetSelectSql();

            // 조회조건 생성 
            String strSql = String.Empty;

            String chkStr = String.Empty;
            foreach (DataRowView dr in dataGridAuthorityCategory.SelectedItems)
            {
                // Codes of all selected category rows, each followed by a comma; for selected
                // codes 10 and 20 this gives "10,20,", and the trailing comma is cut below.
                chkStr += dr["category_code"].ToString() + ",";
            }
            if (chkStr != null && chkStr.Length > 0)
            {
                strSql += " AND b.code IN (" + chkStr.Substring(0, chkStr.Length - 1) + " ) ";
            }

            // A find condition is added only when there is text and at least one field is selected
            // in the find window.
            if (txtFind.Text != String.Empty)
            {
                if (this.m_FindSetupWindow.SelCount() > 0)
                {
                    strSql += " AND " + this.m_FindSetupWindow.GetSQL(txtFind.Text);
                }
            }

            if (cmbSection.SelectedIndex == 1)
            {
                // In LIKE, [[] matches a literal "[", so only names starting with "[PDA" are kept.
                strSql += " AND a.name LIKE '[[]PDA%' ";
            }

            // 천년3s는 목록에서 뺀다.
            strSql += " AND a.name NOT LIKE '[[]천년3s]%' ";

            if (strSql != String.Empty)
            {
                // Substring(4) drops the first " AND", so " AND b.code IN (10,20 ) AND ..."
                // becomes " WHERE b.code IN (10,20 ) AND ...".
                sql += " WHERE" + strSql.Substring(4);
            }

            // SWITCH gives 3 for names with that tag and 2 for PDA names; other names match
            // neither branch. Rows then sort by category code and name.
            sql += " ORDER BY  SWITCH( a.name LIKE '%천년3S%' , 3, a.name LIKE '%PDA%', 2) ";
            sql += ", b.code, a.name ";

            if (m_dtSetTable != null)
                m_dtSetTable.Dispose();

            m_dtSetTable = GVar.Db.GetDataTable(sql);

            // The no-rows message appears only with find text; otherwise the success message is
            // shown even for zero rows.
            if (m_dtSetTable.Rows.Count == 0 && txtFind.Text != string.Empty)
            {
                FloatMsg.Show(Properties.Resources.MSG_ROWS_ZERO, this);
            }
            else
            {
                FloatMsg.Show(Properties.Resources.MSG_VIEW_SUCC);
            }

            this.dataGridSet.ItemsSource = m_dtSetTable;

            ((GridViewBase)dataGridUserGroup.View).Focus();

            // Always returns true; failures surface only through the database layer.
            return true;
        }

        /// <summary>
        /// 권한 기본 설정을 실행합니다.
        /// </summary>
        /// <returns></returns>
        private void DataGridSetBasic()
        {
            // Builds the same item select, filtered to the focused category, and loads it into
            // m_dtSetTable without binding it to a grid.
            string sql = GetAuthoritySetSelectSql();

            string strSql = String.Empty;
            string authCategory_Code = GetRowKeyTable(dataGridAuthorityCategory.View.FocusedRowHandle, dataGridAuthorityCategory);

            // A null, empty or "0" category key means no category filter.
            if (authCategory_Code != null && authCategory_Code.Length > 0 && authCategory_Code != "0")
            {
                strSql += " AND b.code = " + authCategory_Code;
            }


            if (strSql != String.Empty)
            {
                sql += " WHERE" + strSql.Substring(4);
            }

            sql += " ORDER BY b.code, a.name ";

            if (m_dtSetTable != null) { m_dtSetTable.Dispose(); }

            m_dtSetTable = GVar.Db.GetDataTable(sql);
        }

        private string GetAuthoritySetSelectSql()
        {
            string sql = string.Empty;

            sql += " SELECT ";
            sql += " b.name AS category_name, ";
            sql += " a.code, a.name, a.auth_cate_code, ";
            sql += " a.view_auth_able, a.input_auth_able, a.edit_auth_able, a.del_auth_able,";
            // IIF(ISNULL(...)) turns a missing authority_set row into 0, so items never saved for
            // the group show every allowance off.
            sql += " IIF(ISNULL(c.view_auth_allow),0, c.view_auth_allow) AS view_auth_allow, ";
            sql += " IIF(ISNULL(c.input_auth_allow),0, c.input_auth_allow) AS input_auth_allow, ";
            sql += " IIF(ISNULL(c.edit_auth_allow),0, c.edit_auth_allow) AS edit_auth_allow, ";
            sql += " IIF(ISNULL(c.del_auth_allow),0, c.del_auth_allow) AS del_auth_allow";
            sql += " FROM";
            // The parentheses nest the inner join of items and categories so that the left join
            // below applies to its result.
            sql += " (authority_item AS a";
            sql += " INNER JOIN authority_category AS b ON (b.code = a.auth_cate_code ";
            // Unless All is checked, the join itself limits categories to the menu or function
            // list, dropping items from other categories.
            if (this.btnAll.IsChecked != true)
            {
                if (this.btnMenu.IsChecked == true)
                {
                    sql += " AND b.code IN ( " + authority_category_Menu + " ) ";
                }
                else
                {
                    sql += " AND b.code IN ( " + authority_category_Function + " ) ";
                }
            }
            sql += " ))";
            sql += " LEFT OUTER JOIN authority_set AS c ON ( c.auth_item_code = a.code";

            // With no focused group row the key is null and the group condition is left out of the
            // join.
            string authUserGroup_Code = GetRowKeyTable(dataGridUserGroup.View.FocusedRowHandle, dataGridUserGroup);
            if (authUserGroup_Code != null && authUserGroup_Code.Length > 0)
            {
                sql += " AND c.auth_group_code = " + authUserGroup_Code;
            }

            sql += ") ";

            return sql;
        }

        private bool AuthorityCategoryQuery()
        {
            string sql = GetAuthorityCategorySelectSql();

            // The category table is held only by the grid; unlike the other tables it is not kept
            // in a field or disposed.
            var dtAuthorityCategory = GVar.Db.GetDataTable(sql);

            this.dataGridAuthorityCategory.ItemsSource = dtAuthorityCategory;

            return true;
        }


        private string GetAuthorityCategorySelectSql()
        {
            string sql = string.Empty;

            sql += " SELECT ";
            sql += " code AS category_code, name AS category_name ";
            sql += " FROM ";
            sql += " authority_category ";
            // "WHERE 1=1" gives the All case the same WHERE shape as the filtered cases.
            if (this.btnAll.IsChecked == true)
            { sql += " WHERE 1=1 "; }
            else
            {
                if (this.btnMenu.IsChecked == true)
                {
                    sql += " WHERE code IN ( " + authority_category_Menu + " ) ";
                }
                else
                {
                    sql += " WHERE code IN ( " + authority_category_Function + " ) ";
                }
            }
            sql += " ORDER BY code ";

            return sql;
        }

        /// <summary>
        /// 보이는 리스트의 커런트 전체 권한 설정 및 해제 처리
        /// </summary>
        /// <param name="bAuth">권한여부</param>
        private void CheckAllAuth(bool bAuth)
        {
            // Progress maximum is the row count, one step per row.
            double max = double.Parse(m_dtSetTable.Rows.Count.ToString());

            string auth_title = "권한설정중...";
            if (bAuth == false) auth_title = "권한해제중...";
            // 프로그래스바 띄우기 
            ProgressDialog prog = new ProgressDialog();
            prog.Show(this.Owner, auth_title, max);
            // Row index i is used as a grid row handle, so the grid's row order must match the
            // table. For each of the four rights the cell is set and saved only when its *_able
            // flag is true. Example: with bAuth true, a row with view_auth_able true and
            // del_auth_able false gets view saved and delete left alone. Each save costs an
            // existence check and one statement.
            for (int i = 0; i < m_dtSetTable.Rows.Count; i++)
            {

                prog.Increase();

                bool viewAbled = Convert.ToBoolean(this.dataGridSet.GetCellValue(i, "view_auth_able"));
                if (viewAbled.Equals(true))
                {
                    this.dataGridSet.SetCellValue(i, "view_auth_allow", bAuth);
                    UpdateAuthSetTable(i, "view_auth_allow", bAuth);
                }

                bool inputAbled = Convert.ToBoolean(this.dataGridSet.GetCellValue(i, "input_auth_able"));
                if (inputAbled.Equals(true))
                {
                    this.dataGridSet.SetCellValue(i, "input_auth_allow", bAuth);
                    UpdateAuthSetTable(i, "input_auth_allow", bAuth);
                }

                bool editAbled = Convert.ToBoolean(this.dataGridSet.GetCellValue(i, "edit_auth_able"));
                if (editAbled.Equals(true))
                {
                    this.dataGridSet.SetCellValue(i, "edit_auth_allow", bAuth);
                    UpdateAuthSetTable(i, "edit_auth_allow", bAuth);
                }

                bool delAbled = Convert.ToBoolean(this.dataGridSet.GetCellValue(i, "del_auth_able"));
                if (delAbled.Equals(true))
                {
                    this.dataGridSet.SetCellValue(i, "del_auth_allow", bAuth);
                    UpdateAuthSetTable(i, "del_auth_allow", bAuth);
                }

            }
            #region 프로그래스바 close
            // The success message is shown without checking the result of any single
            // UpdateAuthSetTable.
            prog.Close();
            FloatMsg.Show(Properties.Resources.MSG_SAVE_SUCC, this);
            #endregion
        }



        /// <summary>
        /// 변경된 권한 값을 DB에 저장합니다.
        /// </summary>
        /// <param name="_rowIndex">권한설정 행</param>
        /// <param name="_column">권한 컬럼명</param>
        /// <param name="_value">권한여부</param>
        private bool UpdateAuthSetTable(int _rowIndex, string _column, bool _value)
        {
            StringBuilder sbUpdate = new StringBuilder();
            String strSql = String.Empty;

            // The group key comes from the focused group row, not from a parameter, so the focused
            // group must not change during a bulk update.
            String authUserGroup_Code = GetRowKeyTable(this.dataGridUserGroup.View.FocusedRowHandle, this.dataGridUserGroup);
            string authItem_Code = GetRowKeyTable(_rowIndex, dataGridSet);
            string chkSql = string.Format(" auth_group_code = {0} ", authUserGroup_Code);
            // The group code is compared unquoted and the item code quoted, as in the UPDATE and
            // INSERT below.
            chkSql += string.Format(" AND auth_item_code = '{0}' ", authItem_Code);
            // An existing row gets only this column plus updated time and updater; otherwise a new
            // row is inserted with this one column, creation time, creator and updater.
            if (GVar.Db.IsExistRow("authority_set", chkSql)) // 값이 이미 있다면
            {
                strSql = "UPDATE authority_set SET ";
                GVar.Db.UpdateAppendN(sbUpdate, _column, _value);
                GVar.Db.UpdateAppendN(sbUpdate, "data_updated", "NOW()");
                GVar.Db.UpdateAppendN(sbUpdate, "data_updater", GVar.LoginUser.UserCode);
                sbUpdate.AppendFormat(" WHERE {0} = {1}", "auth_group_code", authUserGroup_Code);
                sbUpdate.AppendFormat(" AND auth_item_code = '{0}'", authItem_Code);
                strSql += sbUpdate.ToString();
            }
            else
            {
                strSql += " INSERT INTO authority_set ";
                strSql += string.Format(" ( auth_group_code, auth_item_code, {0}, data_created, data_creator, data_updater ) ", _column);
                strSql += " VALUES ( ";
                // A bool formats as True or False, which is written into the SQL text as is. For
                // group 5, item A01 and true, the values become "5, 'A01', True, NOW(), ...".
                strSql += string.Format("{0}, '{1}', {2}, NOW(), {3}, {4}) ", authUserGroup_Code, authItem_Code, _value, GVar.LoginUser.UserCode, GVar.LoginUser.UserCode);

            }
            // Returns false when no row was affected; only on success is the bound table marked
            // unchanged.
            if (GVar.Db.ExecuteNonQuery(strSql) <= 0)
            {
                return false;
            }
            m_dtSetTable.AcceptChanges();

            return true;
        }

        /// <summary>
        /// 그리드 내의 select된 key값을 문자열로 가져온다.
        /// </summary>
        /// <param name="rowHandle"></param>
        /// <returns></returns>
        private string GetRowKeyTable(int rowHandle, MjDataGrid dataGrid)
        {
            // Negative handles, such as when no row is focused, give null; callers then leave out
            // the matching condition.
            if (rowHandle < 0) // rowHandle 이 잘못된 것이면 null을 보낸다.
            {
                return null;
            }

            DataRowView dr = dataGrid.GetRow(rowHandle) as DataRowView;

            // If the handle yields no row view, the first row is used instead.
            if (dr == null)
            {
                dr = dataGrid.GetRow(0) as DataRowView;
            }

            // The key column depends on the grid: the set grid uses "code", the category grid
            // "category_code", any other grid "group_code".
            String strRowKey = dataGrid == this.dataGridSet ? "code" : "group_code";

            strRowKey = (dataGrid == this.dataGridAuthorityCategory) ? "category_code" : strRowKey;

            return dr.Row[strRowKey].ToString();
        }

        #endregion //사용자 정의 함수(끝)

        private void dataGridAuthorityCategory_SelectionChanged(object sender, GridSelectionChangedEventArgs e)
        {
            if (e.RoutedEvent == null)
            {
                return;
            }
            // Each change in selected categories reruns the item query with the new IN list.
            AuthoritySetQuery();
        }

        private void RadioButton_Click(object sender, RoutedEventArgs e)
        {
            if (e.RoutedEvent == null)
            {
                return;
            }
            // The radio buttons change both the category list and the item join, so categories are
            // reloaded before the items.
            AuthorityCategoryQuery();
            AuthoritySetQuery();
        }

        private void cmbSection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RoutedEvent == null)
            {
                return;
            }
            // Goes through the query button so the combo's PDA filter is applied the same way as a
            // manual query.
            ControlsUtil.PerformClick(this.btnQuery);
        }

    }
}
