/*
 * Shows product categories as a three-level tree (levels 0, 1 and 2 under a synthetic root at
 * level -1) and lets the user add, edit, move, delete and search them. RefreshTree rebuilds the
 * whole tree from the Access-style SQL produced by GetSqlSelect. Each node gets a sequential Id
 * that is also its index in _dataList. Edit, add and delete re-run RefreshTree and then re-select
 * a node by that Id through FindFocus_M. Delete, focus and name-search walks only visit
 * TreeViewItem containers that WPF has already generated, which is why ExpandSubContainers expands
 * everything after each rebuild.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using MjLib;
using System.Data.Common;
using System.Data;
using System.Collections.ObjectModel;
using J3Main.Properties;
using J3Main.BaseClasses;
using J3Main.Modules;
using J3Main.DbObject;

namespace J3Main
{
    /// <summary>
    /// ProductCategoryManageWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class ProductCategoryManageWindow : Window
    {
        ProductCategoryTable m_dbObject;                // 상품분류 db
        IConfigManager m_cfgForm;                       // 폼 기본정보 관리자

        // Tree
        TreeDataObject _dataRoot;
        /// <summary>
        /// Flat list of every node in creation order; a node's Id is its index here, and
        /// CreateAndAddNode uses this to find a parent by position.
        /// </summary>
        ObservableCollection<TreeDataObject> _dataList;
        /// <summary>
        /// Next Id to hand out; reset to 0 by each RefreshTree, so Ids describe positions in the
        /// current tree only.
        /// </summary>
        private int _currentId = 0;

        //==================================================
        private int _self_code;
        //==================================================

        string[] m_ProductCategory;

        /// <summary>
        /// When true, product counts skip products hidden for the logged-in office (d.hidden = 0).
        /// </summary>
        bool m_bOfficeProdView;
        /// <summary>
        /// When true, and the office has category links, level-2 categories are limited to those
        /// linked to the logged-in office.
        /// </summary>
        bool m_bOfficePCategoryView;

        /// <summary>
        /// Beyond the count of checked nodes, MutilDataDelete reuses this to hold the Id of the
        /// last node it deleted, for focusing.
        /// </summary>
        int m_iDelCnt;                          // 삭제할 목록수
        /// <summary>
        /// Created and closed inside MutilDataDelete; DelTree advances it once per checked node.
        /// </summary>
        MjWpfForms.ProgressDialog m_progWin = null;        //프로그레스바

        //::::::::::::::::::::::::::::::::::::::::::::::::::::::::::::::::::::::::::::::::::::::::::::::::::::
        // 
        // 생성자
        // 
        public ProductCategoryManageWindow()
        {
            InitializeComponent();

            // Category table wrapper over the shared database connection; used here only for row
            // deletion.
            m_dbObject = new ProductCategoryTable(GVar.Db);
            // Per-user form settings keyed by this window's type name, passed to the common load
            // and closing helpers.
            m_cfgForm = GMod.GetUserConfig(GetType().Name, BizConfigLocation.UserConfig);
            
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // If the shared load routine rejects the window, it closes before any config is read
            // or the tree is built.
            if (!GMod.WindowLoadedCommon(this, m_cfgForm))
            {
                Close();
                return;
            }

            // bool.Parse accepts only "True" or "False" text, so the stored values must be in that
            // form; "False" is the default when the key is missing.
            m_bOfficeProdView = bool.Parse(GVar.ConfigDB.GetValue("사업장별지정상품만검색", "False", false));
            m_bOfficePCategoryView = bool.Parse(GVar.ConfigDB.GetValue("사업장별지정상품소분류만검색", "False", false));

            InitSpread();
        }

        private void InitSpread()
        {
        }

        /// <summary>
        /// 폼 단축키 적용, 권한체크
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // Checked at render time rather than load time, so the window closes without building
            // the tree if the user lacks view or use rights.
            if (!GVar.Auth.CheckAuth(GetType().Name, AuthorityType.VIEW_OR_USE, false, true, true))
            {
                this.Close();
                return;
            }

            // Raising the query button's Click event builds the tree first; FindItem then returns
            // at once unless the search box already holds text.
            btnQuery.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
            FindItem();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            GMod.WindowClosingCommon(this, m_cfgForm);
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Function keys map to the toolbar buttons (F2 add, F3 edit, F4 delete, F5 query, F6
            // move category, F9 move products) only when no modifier is held, so combinations like
            // Ctrl+F4 still reach other handlers.
            switch (e.Key)
            {
                case Key.F2 :
                    if(e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(btnAdd);
                        e.Handled = true;
                    }
                    break;

                case Key.F3 :
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(btnEdit);
                        e.Handled = true;
                    }
                    break;

                case Key.F4 :
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(btnDel);
                        e.Handled = true;
                    }
                    break;

                case Key.F5 :
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(btnQuery);
                        e.Handled = true;
                    }
                    break;

                case Key.F6:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(btnCharge);
                        e.Handled = true;
                    }
                    break;

                case Key.F9:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(btnCharge_Product);
                        e.Handled = true;
                    }
                    break;

            }

        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

       #region [상품분류 Tree구성]
        /// <summary>
        /// Rebuilds the tree from scratch, discarding selection, expansion and check marks, then
        /// expands every level.
        /// </summary>
        private void RefreshTree()
        {
            _currentId = 0;
            // Invisible holder whose Children collection becomes the TreeView's ItemsSource; it is
            // never added to _dataList.
            _dataRoot = new TreeDataObject(0, "상품분류", -1, 0, "", Visibility.Collapsed, false);
            _dataList = new ObservableCollection<TreeDataObject>();

            // The visible top node takes Id 0 and index 0 in _dataList, with level -1 and an empty
            // code; the edit, move and add handlers use level -1 to recognise it.
            TreeDataObject _dataRootChild = new TreeDataObject(_currentId, "상품분류", -1, 0, "", Visibility.Collapsed, false);

            _dataRoot.Children.Add(_dataRootChild);
            _dataList.Add(_dataRootChild);
            _currentId++;

            trvProt.ItemsSource = _dataRoot.Children;

            // Must run after the top node is in _dataList, because rows with parent position 0
            // attach to it.
            CreateAndAddNode();

            // Expansion also generates the item containers that DelCount, FindFocus_M and FindAll
            // need, since those walks skip ungenerated items.
            ExpandSubContainers(trvProt);
        }

        /// <summary>
        /// Reads the rows in code2 order and attaches each one under the node at index parent_code
        /// of _dataList. The parent must therefore already be present, which the code2 ordering is
        /// relied on to ensure.
        /// </summary>
        private void CreateAndAddNode()
        {
            TreeDataObject newchild;
            string strSql = GetSqlSelect();
            DataTable table = GVar.Db.GetDataTable(strSql, true);

            DbDataReader reader = null;
            GVar.Db.ExecuteReader(strSql, out reader, true);

            if (table != null)
            {
                while (reader.Read())
                {
                    // The node's code is kept as text, while level and parent position are parsed
                    // as integers; a row whose text doesn't parse throws here.
                    newchild = new TreeDataObject(_currentId, reader["name"].ToString(), int.Parse(reader["lv"].ToString()),
                                                    int.Parse(reader["parent_code"].ToString()), reader["code"].ToString(), Visibility.Visible, false);

                    // Example: a row with parent_code 3 goes under _dataList[3], the node created
                    // fourth counting the top node at index 0.
                    _dataList[int.Parse(reader["parent_code"].ToString())].Children.Add(newchild);
                    _dataList.Add(newchild);
                    _currentId++;
                }

                reader.Close();
            }
        }

        /// <summary>
        /// Expands every container that has children and recurses. Containers that have not yet
        /// generated their children get a one-shot StatusChanged handler, which recurses once
        /// generation finishes and then unhooks itself.
        /// </summary>
        private static void ExpandSubContainers(ItemsControl parentContainer)
        {
            foreach (Object item in parentContainer.Items)
            {
                TreeViewItem currentContainer = parentContainer.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
                if (currentContainer != null && currentContainer.Items.Count > 0)
                {
                    currentContainer.IsExpanded = true;
                    if (currentContainer.ItemContainerGenerator.Status != System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
                    {
                        // if the container has not been generated, 
                        // we need to hook the StatusChanged event 
                        // to ExpandSubContainers when the items get generated
                        EventHandler eh = null;
                        // The handler refers to itself through eh, which is why eh is declared as
                        // null first and assigned afterwards.
                        eh = delegate
                        {
                            if (currentContainer.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
                            {
                                ExpandSubContainers(currentContainer);
                                currentContainer.ItemContainerGenerator.StatusChanged -= eh;
                            }
                        };
                        currentContainer.ItemContainerGenerator.StatusChanged += eh;
                    }
                    else // otherwise, lets recurse deeper to generate the containers inside this one
                    {
                        ExpandSubContainers(currentContainer);
                    }
                }
            }
        }
        #endregion

       #region [조회]
        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            RefreshTree();
            // Blocks the UI thread for 400 ms after the rebuild, before the success message is
            // shown.
            System.Threading.Thread.Sleep(400);
            MjWpfForms.FloatMsg.Show(Properties.Resources.MSG_VIEW_SUCC, this);
        }

        #endregion

        #region [쿼리문 가져오기]
        /// <summary>
        /// The query returns code, parent_code, code2, name and lv for every category, ordered by
        /// code2. parent_code is replaced by the parent's rank in code2 order, and level-2 names
        /// carry a product count suffix.
        /// </summary>
        private string GetSqlSelect()
        {
            string strSql = string.Empty;
            char strDot = '"';

            strSql = " SELECT ";
            // For level-2 rows the display name becomes name[count], for example a category named
            // A with 5 products shows as "A[5]"; a missing count shows as 0.
            strSql += " a.code, a.parent_code, a.code2, IIF(a.lv = 2, a.name & '[' &IIF(ISNULL(p.cnt),0,p.cnt) & ']',a.name) AS name, a.lv ";
            strSql += " FROM  ";
            // Wraps a union of non-level-2 rows and (optionally office-filtered) level-2 rows; a
            // null parent_code becomes 0 before the join.
            strSql += " (SELECT b.code AS code, a.num as parent_code, b.code2 AS code2, b.name, b.lv AS lv ";
            strSql += " FROM  ";
            strSql += " (SELECT b.code, IIF(ISNULL(b.parent_code),0,b.parent_code) AS parent_code, b.code2, b.name, b.lv ";
            strSql += " FROM product_category AS b ";
            strSql += " WHERE b.lv <> 2 UNION ALL ";
            strSql += " SELECT b.code, IIF(ISNULL(b.parent_code),0,b.parent_code) AS parent_code, b.code2, b.name, b.lv ";
            strSql += " FROM ";
            // The extra parentheses and the INNER JOIN are added only together, so the FROM clause
            // stays balanced in both branches.
            if(m_bOfficePCategoryView && ProductCategoryTable.GetOfficeXProudctCateogry(GVar.LoginUser.OfficeCode))
            {
                strSql += " ( ";
            }

            strSql += " product_category AS b ";

            if (m_bOfficePCategoryView && ProductCategoryTable.GetOfficeXProudctCateogry(GVar.LoginUser.OfficeCode))
            {
                strSql += " INNER JOIN office_x_product_category as i on (b.code = i.prod_cate_code and i.ocode = " + GVar.LoginUser.OfficeCode;
                strSql += " )) ";
            }
            strSql += " WHERE b.lv = 2) AS b ";
            strSql += " LEFT JOIN( ";
            strSql += " SELECT  ";
            strSql += " DCount('code2', 'product_category', ";
            // Builds the DCount criterion code2 <= 'x' for each row, so num is the 1-based rank of
            // that category's code2 across the whole product_category table.
            strSql += strDot + "code2 <= '" + strDot + " & a.code2 & " + strDot + "'" + strDot + ") AS num, ";
            strSql += " a.* ";
            strSql += " FROM ( ";
            strSql += " SELECT a.code, a.code2 ";
            strSql += " FROM ( ";
            strSql += " SELECT code, code2 ";
            strSql += " FROM product_category ";
            strSql += " WHERE lv <> 2 UNION ALL ";
            strSql += " SELECT a.code, a.code2 ";
            strSql += " FROM ";

            if (m_bOfficePCategoryView && ProductCategoryTable.GetOfficeXProudctCateogry(GVar.LoginUser.OfficeCode))
            {
                strSql += " ( ";
            }

            strSql += " product_category AS a ";

            if (m_bOfficePCategoryView && ProductCategoryTable.GetOfficeXProudctCateogry(GVar.LoginUser.OfficeCode))
            {
                strSql += " INNER JOIN office_x_product_category as i on (a.code = i.prod_cate_code and i.ocode = " + GVar.LoginUser.OfficeCode;
                strSql += " )) ";
            }

            strSql += " WHERE a.lv = 2) AS a ";
            // Joining each row's parent_code to a.code swaps the stored parent code for the
            // parent's rank. CreateAndAddNode uses that rank as an index into _dataList, so it
            // must match the parent's position there.
            strSql += " ORDER BY a.code2 ASC) AS a) AS a ON b.parent_code = a.code) AS a ";
            strSql += " LEFT JOIN ";
            // Counts products per category for the logged-in office, excluding product code 1.
            strSql += " (SELECT p.prod_cate_code, COUNT(*) AS cnt ";
            strSql += " FROM (product_m AS p ";
            strSql += " INNER JOIN product_d AS d ON (p.code = d.pcode AND ";
            strSql += " d.ocode = " + GVar.LoginUser.OfficeCode;
            strSql += " AND p.code <> 1  ";

            //숨기기 조건
            if (int.Parse(GMod.GetUserConfig("ProductManageUC", BizConfigLocation.UserConfig).GetValue("cmbHideData", "1")) > 0)
            {
                // cmbHideData 0 adds no filter. 1 gives Convert.ToBoolean(0), so the SQL reads
                // "p.hidden = False"; 2 gives Convert.ToBoolean(1), so it reads "p.hidden = True".
                strSql += string.Format(" AND p.hidden = {0}", Convert.ToBoolean(int.Parse(GMod.GetUserConfig("ProductManageUC", BizConfigLocation.UserConfig).GetValue("cmbHideData", "1")) - 1));
            }

            //사업장별 상품 숨기기
            if (m_bOfficeProdView)
            {
                // Applied only when the office-specific product view setting is on.
                strSql += " AND d.hidden = 0";
            }

            strSql += " )) ";
            strSql += " GROUP BY p.prod_cate_code) AS p ON a.code = p.prod_cate_code ";
            strSql += " ORDER BY a.code2 ";
 
            return strSql;
        }

        #endregion

        #region [상품분류 수정]
        /// <summary>
        /// Opens the save window in edit mode for the selected category. After a successful save it
        /// rebuilds the tree and re-selects whichever node now holds the same position Id.
        /// </summary>
        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            TreeDataObject item = this.trvProt.SelectedItem as TreeDataObject;
            if (this.trvProt.SelectedItem == null || item.lv == -1)
            {
                MessageBox.Show("수정할 상품분류를 선택하여 주십시오!");
                return;
            }
            // Holds the node Id, meaning its position in the tree, and not the database code;
            // FindFocus_M matches on this value after the rebuild.
            _self_code = item.Id;
            // 화면에서 선택한 코드
            string selfCode = item.self_code.ToString();
            if (selfCode == null)
            {
                MessageBox.Show(Properties.Resources.MSG_EDIT_SELECT);
                return;
            }

            // 수정 화면
            ProductCategorySaveWindow productCateSaveWindow = new ProductCategorySaveWindow(SaveMode.EDIT)
            {
                Owner = this.Owner,
                Code = selfCode
            };

            if (productCateSaveWindow.ShowDialog() != true)
            {           
                return;
            }

            RefreshTree();

            // Id 0 is the top node, which cannot reach this point through edit, so the message and
            // focus normally follow every successful save.
            if(_self_code != 0)
            {
                MjWpfForms.FloatMsg.Show(Properties.Resources.MSG_SAVE_SUCC, this);
                FindFocus_M(_self_code);
            }
        }
        #endregion

       #region [상품분류 저장]
        /// <summary>
        /// Adds a child under the selected node. The top node (level -1) yields a level-0 category
        /// with no parent, and levels 0 and 1 yield a child one level deeper. Level-2 nodes are
        /// refused, so the tree never goes below level 2.
        /// </summary>
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // 추가버튼 클릭시, 
            if (this.trvProt.SelectedItem == null)
            {
                MessageBox.Show("추가할 상위레벨을 선택하여 주십시오!");
                return;
            }
            string selfLv;
            string selfParentCode;

            TreeDataObject item = this.trvProt.SelectedItem as TreeDataObject;
            if (item.lv == -1)
            {
                selfLv = "0";
                selfParentCode = string.Empty;
                _self_code = item.Id;
            }
            else if (item.lv == 0 || item.lv == 1)
            {
                // Example: selecting a level-1 node with code 12 prepares level "2" and parent
                // code "12".
                selfLv = (item.lv + 1).ToString();
                selfParentCode = item.self_code.ToString();
                _self_code = item.Id;
            }
            else
            {
                MessageBox.Show("상위레벨을 선택하여 추가하여 주십시오!");
                return;
            }
            ProductCategorySaveWindow productCateSaveWindow = new ProductCategorySaveWindow(SaveMode.ADDNEW);
            productCateSaveWindow.txtLv.Text = selfLv;
            productCateSaveWindow.txtParent_code.Text = selfParentCode;
            if(item.lv == -1) //최상위
            {
                productCateSaveWindow.txtNamePath_Save.Text = "";
            }
            else
            {
                // Only level-0 and level-1 nodes reach here, so item.name has no product count
                // suffix when it is used in the path.
                productCateSaveWindow.txtNamePath_Save.Text = GetCate_Path(int.Parse(item.self_code), item.name.ToString());
            }

            productCateSaveWindow.Owner = this.Owner;
            if (productCateSaveWindow.ShowDialog() != true)
            {
                return;
            }

                RefreshTree();

                // Adding under the top node leaves _self_code at 0, so neither the message nor the
                // focus runs in that case.
                if (_self_code != 0)
                {
                    MjWpfForms.FloatMsg.Show(Properties.Resources.MSG_SAVE_SUCC, this);
                    FindFocus_M(_self_code);
                }
        }
        #endregion

       #region [상품정보 삭제]
        /// <summary>
        /// Needs delete rights. It counts the checked nodes, asks for confirmation with that count,
        /// then deletes them with the wait cursor shown.
        /// </summary>
        private void btnDel_Click(object sender, RoutedEventArgs e)
        {
            if (!GVar.Auth.CheckAuth(GetType().Name, AuthorityType.DEL, false, true, true))
            {
                return;
            }

            // Sets m_iDelCnt, which both the confirmation text and the progress dialog maximum
            // use.
            DelCount();

            if (m_iDelCnt > 0)
            {
                if (MsgBox.ShowYesNo("정말 [" + m_iDelCnt.ToString() + "] 건의 상품분류를 삭제하시겠습니까?"
                                                        + "\n\n※삭제대상 분류가 하위분류를 가지고 있거나\n상품이 속해 있는 경우에는 제외됩니다.", "상품분류삭제", false) == MessageBoxResult.No)
                {
                    return;
                }
            }
            else
            {
                MessageBox.Show("삭제할 상품분류를 체크하여 주십시오!");
                return;
            }

             this.Cursor = Cursors.Wait;

             MutilDataDelete();

              this.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Counts checked nodes below each generated top-level container; nodes whose containers
        /// were never generated are not counted.
        /// </summary>
        private void DelCount()                   // 체크된 ROW 수 카운트 처리
        {
            m_iDelCnt = 0;

            foreach (Object item in trvProt.Items)
            {
                TreeViewItem currentContainer = trvProt.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
                if (currentContainer != null)
                {
                    TreeDelCheck(currentContainer);
                }
            }
        }

        /// <summary>
        /// Visits children before testing the container itself, so every generated descendant is
        /// counted once.
        /// </summary>
        private void TreeDelCheck(ItemsControl items)
        {
            foreach (Object subItem in items.Items)
            {
                ItemsControl c = items.ItemContainerGenerator.ContainerFromItem(subItem) as ItemsControl;
                if (c != null)
                {
                    TreeDelCheck(c);
                }

                var viewItem = c as TreeViewItem;
                if (viewItem != null)
                {
                    var header = viewItem.Header as TreeDataObject;
                    if (header.checkyn)
                    {
                        m_iDelCnt++;
                    }
                }
            }
        }

        /// <summary>
        /// 다중 선택 삭제
        /// </summary>
        private void MutilDataDelete()
        {
            m_progWin = new MjWpfForms.ProgressDialog();
            // The progress maximum is the checked count, taken before m_iDelCnt is cleared and
            // reused.
            m_progWin.Show(this.Owner, "상품분류삭제중...", m_iDelCnt);

            // From here m_iDelCnt holds the Id of the last node deleted, with 0 meaning nothing
            // was deleted.
            m_iDelCnt = 0;

            foreach (Object item in trvProt.Items)
            {
                TreeViewItem currentContainer = trvProt.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
                if (currentContainer != null)
                {
                    DelTree(currentContainer);
                }
            }

            m_progWin.Close();

            if (m_iDelCnt > 0)
            {
                RefreshTree();
                MjWpfForms.FloatMsg.Show(Properties.Resources.MSG_DEL_SUCC, this);
                // Focuses the node one position before the last deleted one; for example, if Id 7
                // was the last deleted, Id 6 is selected in the rebuilt tree.
                FindFocus_M(m_iDelCnt - 1);
            }
            else
            {
                MessageBox.Show("선택된 분류에 상품이 존재하거나 하위분류가 존재하여 삭제할 수 없습니다.", "확인");
            }
        }

        /// <summary>
        /// Walks the tree in the same order as TreeDelCheck, with children before their parent. A
        /// checked child is therefore attempted before a checked parent, and each checked node
        /// advances the progress bar whether or not its delete succeeds.
        /// </summary>
        private void DelTree(ItemsControl items)
        {
            foreach (Object subItem in items.Items)
            {
                ItemsControl c = items.ItemContainerGenerator.ContainerFromItem(subItem) as ItemsControl;
                if (c != null)
                {
                    DelTree(c);
                }

                var viewItem = c as TreeViewItem;
                if (viewItem != null)
                {
                    var header = viewItem.Header as TreeDataObject;
                    if (header.checkyn)
                    {
                        m_progWin.Increase();
                        if(Delete(header.self_code.ToString()))
                        {
                            // Records the node's position Id, not a count, so MutilDataDelete can
                            // choose a node to focus after the rebuild.
                            m_iDelCnt = header.Id; //찾을 포커스
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the result of DeleteRow for the given category code.
        /// </summary>
        private bool Delete(string _sCode)        
        {
            if (m_dbObject.DeleteRow(_sCode) != true)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Deletes the selected category alone after a yes/no prompt. On success it rebuilds and
        /// then focuses the node one position before it.
        /// </summary>
        private bool DataDelete()
        {
            TreeDataObject item = this.trvProt.SelectedItem as TreeDataObject;
            _self_code = item.Id;
            // 화면에서 선택한 코드
            string selfCode = item.self_code.ToString();
            if (selfCode == null)
            {
                MessageBox.Show(Properties.Resources.MSG_DEL_SELECT);
                return false;
            }

            if (MsgBox.ShowYesNo(Properties.Resources.MSG_DEL_YN, "상품분류삭제", false) == MessageBoxResult.No)
            {
                return false;
            }

            if (m_dbObject.DeleteRow(selfCode) != true)
            {
                return false;
            }

            RefreshTree();

            if(_self_code != 0)
            {
                MjWpfForms.FloatMsg.Show(Properties.Resources.MSG_DEL_SUCC, this);
                // Example: deleting the node at Id 4 selects Id 3 after the rebuild.
                FindFocus_M(_self_code - 1);
            }

            return true;            
        }

        #endregion

       #region [FindFocus]
        /// <summary>
        /// Selects the node whose Id equals CodeToFind, searching only generated containers; Ids
        /// are unique within one build, so at most one node matches.
        /// </summary>
        private void FindFocus_M(int CodeToFind)
        {
            foreach (Object item in trvProt.Items)
            {
                TreeViewItem currentContainer = trvProt.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
                if (currentContainer != null)
                {
                    FindFocus_D(currentContainer, CodeToFind);
                }
            }
        }

        private void FindFocus_D(ItemsControl items, int CodeToFind)
        {
            foreach (Object subItem in items.Items)
            {
                ItemsControl c = items.ItemContainerGenerator.ContainerFromItem(subItem) as ItemsControl;
                if (c != null)
                {
                    FindFocus_D(c, CodeToFind);
                }

                var viewItem = c as TreeViewItem;
                if (viewItem != null)
                {
                    var header = viewItem.Header as TreeDataObject;
                    // Expanding, selecting and focusing the node brings it into view as the
                    // current item for later button actions.
                    if (header.Id == CodeToFind)
                    {
                        viewItem.IsExpanded = true;
                        viewItem.IsSelected = true;
                        viewItem.Focus();
                    }
                }
            }
        }

        private void searchManageBox_Query(object sender, EventArgs e)
        {
            btnQuery.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
        }
        #endregion

        #region [상품분류명으로 찾기]
        //찾기
        private void txtNameSearch_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter in the search box runs the name search against the current tree.
            if (e.Key == Key.Return)
            {
                FindItem();
            }
        }

        /// <summary>
        /// Looks up categories whose name contains the search text and selects the matching node in
        /// the tree. Only the first result row, in code2 order, is used before the loop exits.
        /// </summary>
        private void FindItem()
        {
            if (txtNameSearch.Text == "")
            {
                return;
            }

            string strSql = " SELECT ";
            strSql += " IIF(a.lv = 2,a.name & '[' & IIF(ISNULL(b.cnt),0,b.cnt) & ']',a.name) as name, a.name as name_real ";
            strSql += " FROM product_category a ";
            strSql += " LEFT JOIN ( ";
            strSql += " SELECT p.prod_cate_code, COUNT(*) AS cnt ";
            strSql += " FROM (product_m AS p ";
            strSql += " INNER JOIN product_d AS d ON (p.code = d.pcode AND ";
            strSql += " d.ocode = " + GVar.LoginUser.OfficeCode;
            strSql += " AND p.code <> 1  ";

            //숨기기 조건
            if (int.Parse(GMod.GetUserConfig("ProductManageUC", BizConfigLocation.UserConfig).GetValue("cmbHideData", "1")) > 0)
            {
                strSql += string.Format(" AND p.hidden = {0}", Convert.ToBoolean(int.Parse(GMod.GetUserConfig("ProductManageUC", BizConfigLocation.UserConfig).GetValue("cmbHideData", "1")) - 1));
            }

            //사업장별 상품 숨기기
            if (m_bOfficeProdView)
            {
                strSql += " AND d.hidden = 0";
            }

            strSql += " )) ";
            strSql += " GROUP BY p.prod_cate_code ";
            strSql += " ) as b on a.code = b.prod_cate_code ";
            // Single quotes are doubled so the text can sit inside the quoted LIKE pattern; % on
            // both sides matches the text anywhere in the name.
            strSql += " WHERE a.name like '%" + txtNameSearch.Text.Replace("'", "''") + "%'";
            strSql += " ORDER BY a.code2 ASC ";
            
            DataTable table = GVar.Db.GetDataTable(strSql, true);
            // Sized to the result row count; its entries stay null until they are assigned after
            // each tree walk.
            m_ProductCategory = new string[table.Rows.Count];

            int j = 0;
            while (j < table.Rows.Count)
            {
                DataRow dtRow = table.Rows[j];
                string find = dtRow["name_real"].ToString();

                foreach (Object item in trvProt.Items)
                {
                    TreeViewItem currentContainer = trvProt.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
                    if (currentContainer != null)
                    {
                        // Matching uses the display name, including any "[count]" suffix, because
                        // tree nodes carry the same decorated names that GetSqlSelect produces.
                        FindAll(currentContainer, dtRow["name"].ToString());
                    }
                }

                m_ProductCategory[j] = dtRow["name"].ToString();
                // Leaves the loop after the first row, so only the first match in code2 order is
                // selected.
                break;
            }
        }

        /// <summary>
        /// Selects every generated node whose display name equals textToFind, unless that name
        /// already appears in m_ProductCategory. Before selecting, it expands the whole tree so the
        /// node's ancestors are open.
        /// </summary>
        private void FindAll(ItemsControl items, string textToFind)
        {
            // Declared once per call, so after one node is blocked by the m_ProductCategory check,
            // later matches at the same level are blocked too.
            bool bEnd = true;

            foreach (Object subItem in items.Items)
            {
                ItemsControl c = items.ItemContainerGenerator.ContainerFromItem(subItem) as ItemsControl;
                if (c != null)
                {
                    FindAll(c, textToFind);
                }

                var viewItem = c as TreeViewItem;
                if (viewItem != null)
                {
                    dynamic header = viewItem.Header;
                    if ((header).name == textToFind)
                    {
                        // During the first row's search the array entries are still null, so this
                        // check cannot block a match.
                        foreach (string s in m_ProductCategory)
                        {
                            if ((header).name == s)
                            {
                                bEnd = false;
                            }
                        }
                        
                        if (bEnd == true)
                        {
                            ExpandSubContainers(trvProt);
                            viewItem.IsSelected = true;
                            viewItem.Focus();
                        }
                        
                    }
                }
            }
        }
#endregion

        private void trvProt_KeyDown(object sender, KeyEventArgs e)
        {
            TreeDataObject item = this.trvProt.SelectedItem as TreeDataObject;

            if (e.Key == Key.Return)
            {
                e.Handled = true;
                // The top node has an empty code, so Enter on it is consumed without opening the
                // editor.
                if (item != null && item.self_code != string.Empty)
                {
                    e.Handled = true;
                    ControlsUtil.PerformClick(btnEdit);
                }
            }
        }

        /// <summary>
        /// Opens the move dialog for a level-1 or level-2 category, passing its level and code. The
        /// tree is rebuilt only when the dialog returns true.
        /// </summary>
        private void btnCharge_Click(object sender, RoutedEventArgs e)
        {
            if (this.trvProt.SelectedItem == null)
            {
                MessageBox.Show("이동할 상품분류를 선택하십시오");
                return;
            }

            TreeDataObject item = this.trvProt.SelectedItem as TreeDataObject;
            if (item.lv == -1)
            {
                MessageBox.Show("최상위 레벨은 이동할 수 없습니다!");
                return;
            }
            // Level-0 categories cannot be moved, and neither can the top node.
            if (item.lv == 0)
            {
                MessageBox.Show("대분류는 이동할 수 없습니다!");
                return;
            }
            
            ProductCategoryMoveWindow productCateMoveWindow = new ProductCategoryMoveWindow();
            productCateMoveWindow.Owner = Owner;
            productCateMoveWindow.Lv_before = item.lv;
            // int.Parse requires the node's code to be numeric text.
            productCateMoveWindow.Code_before = int.Parse(item.self_code);
            if (productCateMoveWindow.ShowDialog() == true)
            {
                RefreshTree();
            }
            else
            {
                return;
            }            
        
            
        }

        #region [분류명 Path 구하기]
        /// <summary>
        /// Returns the name path shown in the add dialog. It takes the stored ancestor path for the
        /// category code and appends the node's own name after "&gt;"; an unknown code gives an
        /// empty string.
        /// </summary>
        private string GetCate_Path(int _code, string _name)                        // 분류 Path 구하기 
        {
            string strSql;
            string _cate_path;

            //=================================================
            DataTable table = new DataTable();
            _cate_path = string.Empty;
            table = null;
            // SWITCH chooses the ancestor part by level: empty for level 0, cate1_name for level
            // 1, and "cate1_name  > cate2_name" for level 2.
            strSql = " select SWITCH(lv = 0,'', lv = 1, cate1_name, lv = 2, cate1_name &  '  > ' & cate2_name) as cate_path from product_category where ";
            strSql += " code=" + _code;
            //파라미터로 받은 _code 값으로 lv이 >> 후 다음 이름
            table = GVar.Db.GetDataTable(strSql);

            if (table.Rows.Count > 0)
            {
                System.Data.DataRow dtRow = table.Rows[0];
                _cate_path = dtRow["cate_path"].ToString();

                if (_cate_path == "" || _cate_path == string.Empty)
                { 
                    _cate_path = _name;
                }
                else
                {
                    // Example: a level-1 node named B whose cate1_name is A gives "A>B"; a level-0
                    // node named A gives just "A".
                    _cate_path = dtRow["cate_path"].ToString() + ">" + _name;
                }
            }
            else
            { 
                _cate_path = "";
            }

            return _cate_path;
        }
        #endregion

        /// <summary>
        /// Opens the product move dialog modally for the current owner window.
        /// </summary>
        private void btnCharge_Product_Click(object sender, RoutedEventArgs e)
        {
            ProductMoveWindow productMoveWindow = new ProductMoveWindow();
            productMoveWindow.Owner = this.Owner;
            productMoveWindow.ShowDialog();

            // Rebuilds whatever the dialog returned, so the per-category product counts in level-2
            // names are refreshed.
            RefreshTree();
        }
   }
}
