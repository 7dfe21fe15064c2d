/*
 * Edits discount rates for product sub-categories in a grid, in one of two modes: by sub-category
 * for one chosen customer, or by customer for one chosen sub-category within an office. Each query
 * is built as SQL text from the combo and finder selections, loaded into m_dtTable and bound to
 * dataGrid1. The radio buttons, the combo changes, the customer finder and F5 all end in
 * btnQuery_Click, which picks the search by m_type. An edited cell is written back as soon as it
 * changes: the grid row is mapped to its m_dtTable row, a count query chooses insert or update,
 * and the row goes to m_dbObject. Form and grid settings, including the auto-save flag, come from
 * per-user config read in the constructor and saved on close.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using J3Main.Modules;
using J3Main.DbObject;
using MjWpfForms;
using MjWpfControls;
using OpenNETCF.Desktop.Communication;
using MjLib;
using System.Data;
using J3Main.Properties;


namespace J3Main
{
    /// <summary>
    /// ProductCategoryDcManageUC.xaml에 대한 상호 작용 논리
    /// </summary>
    [System.ComponentModel.DesignTimeVisible(false)]
    public partial class ProductCategoryDcManageUC : MdiChildCommon
    {
        /// <summary>
        /// 거래처 파인드 윈도우 파라미터 변수
        /// </summary>
        CustomersFindWindow.Params Parm = new CustomersFindWindow.Params("");

        /// <summary>
        /// enum 거래처/상세별 할인율 선택시 종류
        /// </summary>
        public enum ProductCategoryDCType
        {
            /// <summary>
            /// 거래처
            /// </summary>
            Customer,   

            /// <summary>
            /// 소분류
            /// </summary>
            ProdCate,   
        }

        /// <summary>
        /// 제품 소분류별 할인율 db
        /// </summary>
        private ProductCategoryDcTable m_dbObject;

        /// <summary>
        /// 제품 소분류별 할인율 dt
        /// </summary>
        private DataTable m_dtTable;

        /// <summary>
        /// 사용자 form config
        /// </summary>
        private IConfigManager m_cfgForm;

        /// <summary>
        /// 사용자 grid config
        /// </summary>
        private IConfigManager m_cfgGrid;

        /// <summary>
        /// 조회 종류
        /// </summary>
        private ProductCategoryDCType m_type;

        /// <summary>
        /// 생성자
        /// </summary>
        public ProductCategoryDcManageUC()
        {
            InitializeComponent();

            this.m_dbObject = new ProductCategoryDcTable(GVar.Db);
            // m_cfgGrid is looked up by the ID of the form config, so the form config has to be
            // loaded first.
            this.m_cfgForm = GMod.GetUserConfig(this.GetType().Name);
            this.m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());
        }

        /// <summary>
        /// Form 로드
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Sub-category mode is the default; Window_ContentRendered later raises the rdoProd
            // click that runs the first query.
            m_type = ProductCategoryDCType.ProdCate;
            // If LoadedCommon returns false, the form closes before any combo or grid setup runs.
            if (!LoadedCommon(m_cfgForm))
            {
                this.Close();
                return;
            }

            // 콤보박스 - 회사별
            FillComboBoxUtil.Fill(cmbOfficeCategory
                , OfficesTable.GetFillComboBoxData(false)
                , FillComboBoxUtil.TopItemType.NONE);

            // 콤보박스 - 대분류
            FillComboBoxUtil.Fill(cmbProd_cate_code
                , ProductTable.GetFillComboBoxData()
                , "[선택]", -1);

            // The office combo starts on the login user's office, and this code enables it only
            // for admins.
            cmbOfficeCategory.SelectedValue = GVar.LoginUser.OfficeCode;
            if (GVar.LoginUser.IsAdmin) { cmbOfficeCategory.IsEnabled = true; }

            // The customer finder is limited to the selected office and to sales mode;
            // cmbOfficeCategory_SelectionChanged repeats these settings when the office changes.
            Parm.Ocode = int.Parse(cmbOfficeCategory.SelectedValue.ToString());
            Parm.BizMode = J3Main.BizMode.SALE;
            fbCustomer.Parms = Parm;

            this.InitSpread();

            // 자동 저장
            if (m_cfgForm.GetValue("chkSaveAuto", false.ToString()) == false.ToString())
            {
                // The flag is stored as the text of a bool. A missing value defaults to the text
                // of false and leaves the box unchecked, and any stored text other than that
                // checks it.
                chkSaveAuto.IsChecked = false;
            }
            else
            {
                chkSaveAuto.IsChecked = true;
            }

        }

        /// <summary>
        /// dataGrid 초기화
        /// </summary>
        private void InitSpread()
        {
            // Styles dataGrid1 from the per-user grid config and then sets percent formatting on
            // the dc column.
            dataGrid1.SetMjStyle(this.m_cfgGrid, this, MjWpfControls.MjDataGrid.MjDataGridStyle.DELETE_IF);

            dataGrid1.SetColumnTypePercent(dc.FieldName, 2);
        }

        /// <summary>
        /// Form Open
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // 메뉴 권한 확인
            if (!GVar.Auth.CheckAuth(this.GetType().Name, AuthorityType.VIEW_OR_USE, false, true))
            {
                // Without view rights the form closes before any query runs.
                this.Close();
                return;
            }
            // Without input rights the editable dc and remarks columns are locked and take the
            // ccode column's cell style, so they look like the read-only key column.
            if (!GVar.Auth.CheckAuth(this.GetType().Name, AuthorityType.INPUT, false, true))
            {
                dataGrid1.Columns[dc.FieldName].AllowEditing = DevExpress.Utils.DefaultBoolean.False;
                dataGrid1.Columns[dc.FieldName].CellStyle = dataGrid1.Columns[ccode.FieldName].CellStyle;

                dataGrid1.Columns[remarks.FieldName].AllowEditing = DevExpress.Utils.DefaultBoolean.False;
                dataGrid1.Columns[remarks.FieldName].CellStyle = dataGrid1.Columns[ccode.FieldName].CellStyle;

            }

            // Raising the click runs rdoProd_Click, which sets sub-category mode, switches the
            // panels and runs the first query; IsChecked is set separately because raising the
            // routed event alone does not check the radio button.
            rdoProd.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            rdoProd.IsChecked = true;
        }

        /// <summary>
        /// Form Close
        /// </summary>
        private void Window_Closing(object sender, DevExpress.Xpf.Docking.Base.ItemCancelEventArgs e)
        {
            //중요!! 닫을 때 체크
            ClosingCommon(m_cfgForm);
            //그리드 정렬 상태 저장
            this.dataGrid1.MjSaveLayout();
        }
        /// <summary>
        /// 단축키 처리
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Shortcuts act only when no modifier is held, and handled keys are marked Handled so
            // the focused control does not process them as well. F5 queries, F7 prints, F8 exports
            // to Excel and Escape closes.
            switch (e.Key)
            {
                case Key.F5:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(this.btnQuery);
                        e.Handled = true;
                    }
                    break;
                case Key.F7:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(this.btnPrint);
                        e.Handled = true;
                    }
                    break;
                case Key.F8:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(this.btnExcel);
                        e.Handled = true;
                    }
                    break;
                case Key.Escape:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(this.btnClose);
                        e.Handled = true;
                    }
                    break;
           }
        }

        /// <summary>
        /// 조회버튼 클릭
        /// </summary>
        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            // m_type is set only in Window_Loaded and the two radio button handlers.
            if (m_type == ProductCategoryDCType.ProdCate)
            {
                this.search_prodcate();
            }
            else
            {
                this.search_customer();
            }
            return;
        }

        /// <summary>
        /// 거래처 할인율 검색
        /// </summary>
        private void search_customer()
        {
            String strSelect = string.Empty;

            // 거래처 select query 추가
            strSelect += this.GetSqlSelect_Customer();
            // GetSqlSelect_Customer ends with an open "WHERE lv = 2 and". This line completes that
            // subquery with the chosen category and names it b; for category 203 it appends " code
            // = 203) as b where ", and the office filter and ORDER BY follow.
            strSelect += string.Format(" code = {0}) as b where ", cmbProd_cate_code.SelectedValue);

            // 회사 select query 추가
            strSelect += string.Format(" ocode = {0} ", cmbOfficeCategory.SelectedValue);

            // Order by... 정렬
            strSelect += " ORDER BY ccode ";

            // The previous result table is disposed before the grid is rebound to the new one.
            if (m_dtTable != null)
            {
                m_dtTable.Dispose();
            }

            m_dtTable = GVar.Db.GetDataTable(strSelect);
            dataGrid1.ItemsSource = m_dtTable;

            // The message reports an empty or a successful load, and focus moves into the grid
            // only when there are rows.
            if (m_dtTable.Rows.Count == 0)
            {
                FloatMsg.Show(Properties.Resources.MSG_ROWS_ZERO, this);
            }
            else
            {
                FloatMsg.Show(Properties.Resources.MSG_VIEW_SUCC, this);
            }

            if (m_dtTable.Rows.Count > 0)
            {
                // 그리드에 포커스.
                dataGrid1.View.Focus();
            }
        }
        /// <summary>
        /// 제품 소분류 할인율 검색
        /// </summary>
        private void search_prodcate()
        {
            // 거래처 코드.
            int nSelect = 0;
            // With no customer chosen the code -1 is used, so the discount subquery looks only for
            // ccode -1 records.
            if (fbCustomer.Code.ToString() == string.Empty)
            {
                nSelect = -1;
            }
            else
            {
                nSelect = int.Parse(fbCustomer.Code.ToString());
            }

            String strSelect = " select ";
            // IIF fills ccode with the selected customer code on sub-categories that have no
            // discount record yet, so an edit on such a row still carries the customer it is saved
            // for.
            strSelect += string.Format("IIF(ISNULL(b.ccode), {0}, b.ccode) as ccode, ", nSelect);

            // 제품 대분류 select query 추가
            strSelect += this.GetSqlSelect_Prodcate();
            // Closes the product_category_dc subquery opened by GetSqlSelect_Prodcate. For
            // customer 15 the query becomes "... from product_category as a left join ( select *
            // from product_category_dc where ccode = 15) b on (a.code = b.prod_cate_code) where
            // a.lv =2", which lists every level-2 category with that customer's rate, if there is
            // one.
            strSelect += string.Format(" ccode = {0}) ", nSelect);
            strSelect += " b on (a.code = b.prod_cate_code) where a.lv =2 ";

            if (fbCustomer.Code.ToString() == string.Empty)
            {
                strSelect += " and ccode = " + nSelect;
            }

            // Order by... 정렬
            strSelect += " ORDER BY prod_cate_code";

            if (m_dtTable != null)
            {
                m_dtTable.Dispose();
            }

            m_dtTable = GVar.Db.GetDataTable(strSelect);
            dataGrid1.ItemsSource = m_dtTable;

            if (m_dtTable.Rows.Count == 0)
            {
                FloatMsg.Show(Properties.Resources.MSG_ROWS_ZERO, this);
            }
            else
            {
                FloatMsg.Show(Properties.Resources.MSG_VIEW_SUCC, this);
            }

            if (m_dtTable.Rows.Count > 0)
            {
                // 그리드에 포커스.
                dataGrid1.View.Focus();
            }
        }

        /// <summary>
        /// 거래처 - SQL문 select
        /// </summary>
        private String GetSqlSelect_Customer()
        {
            // Returns an unfinished query. The caller has to append the category code, the close
            // of subquery b and the outer where clause, as search_customer does.
            String strSelect = string.Empty;

            // 거래처
            strSelect = " SELECT * ";
            strSelect += " FROM ( ";

            // 2. 거래처 할인율 표
            strSelect += " SELECT a.code AS ccode, a.comp_name AS name, a.ocode, ";
            // Customers with no discount record for the category get dc 0 and empty remarks
            // through IIF(ISNULL(...)).
            strSelect += " IIF(ISNULL(b.dc), 0, b.dc) AS dc, IIF(ISNULL(b.remarks), '', b.remarks) AS remarks, ";
            strSelect += " b.data_created AS data_created, b.data_creator AS data_creator, b.data_updated AS data_updated, b.data_updater AS data_updater ";
            strSelect += " FROM (((CUSTOMERS as a ";
            // The category test sits in the ON clause rather than in WHERE, so customers without a
            // record for that category still come back from the left join.
            strSelect += " LEFT JOIN product_category_dc as b ON (a.code = b.ccode and b.prod_cate_code = " + cmbProd_cate_code.SelectedValue + "))";
            strSelect += " LEFT JOIN employees as c ON b.data_updater = c.code) ";
            strSelect += " LEFT JOIN employees as d ON b.data_creator = d.code) ";
            strSelect += " WHERE ";
            strSelect += " a.biztype in (1,2) ";     // 1:온라인, 2:매장+온라인

            // Subqueries a and b are listed with a comma and no join condition, so each customer
            // row is paired with the selected level-2 category and gains the prod_cate_code column
            // that the save path reads.
            strSelect += " ) a, (  ";

            // 1. 제품별 거래처 할인율 표
            // 거래처별
            strSelect += " SELECT a.code AS prod_cate_code  ";
            strSelect += " FROM product_category a WHERE lv = 2 and ";

            return strSelect;
        }

        /// <summary>
        /// 제품 소분류
        /// </summary>
        private string GetSqlSelect_Prodcate()
        {
            string strSelect = string.Empty;

            // Returns the column list, the FROM clause and an open left join; search_prodcate
            // supplies the leading ccode column, the customer filter and the join condition.
            strSelect = " a.code as prod_cate_code, ";
            strSelect += " a.name as name, ";
            strSelect += " IIF(ISNULL(b.dc), 0, b.dc) as dc, ";
            strSelect += " IIF(ISNULL(b.remarks), '', b.remarks) as remarks, ";
            strSelect += " b.data_created, ";
            strSelect += " b.data_creator, ";
            strSelect += " b.data_updated, ";
            strSelect += " b.data_updater ";
            strSelect += " from product_category as a ";
            strSelect += " left join ( ";

            // 제품에 대한 거래처별 할인율
            strSelect += " select * from product_category_dc ";
            strSelect += " where ";

            return strSelect;
        }

        /// <summary>
        /// 출력
        /// </summary>
        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            MjDataGridPrintContent dgPc = new MjDataGridPrintContent();
            if (m_type == ProductCategoryDCType.ProdCate)
            {
                // The printed title is the form title with a suffix for the current mode.
                dgPc.Header.Title = this.Title + "(소분류별)";
            }
            else
            {
                dgPc.Header.Title = this.Title + "(거래처별)";
            }
            // The header shows the login user's office name, not the office chosen in the combo.
            dgPc.Header.LeftText = GVar.LoginUser.OfficeName;
            dgPc.IsLandscape = true;
            dataGrid1.PrintDialog(dgPc);
        }
        
        /// <summary>
        /// 엑셀버튼 클릭
        /// </summary>
        private void btnExcel_Click(object sender, RoutedEventArgs e)
        {

            GMod.ExportToExcel(dataGrid1);
        }

        /// <summary>
        /// 닫기버튼 클릭
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// grid value changed
        /// </summary>
        private void dataview_CellValueChanged(object sender, DevExpress.Xpf.Grid.CellValueChangedEventArgs e)
        {
            // nRow starts as the grid row handle and is then turned into the index of the same
            // record in m_dtTable.Rows, since sorting or filtering changes the grid order.
            int nRow = int.Parse(dataGrid1.View.FocusedRowHandle.ToString());

            // For example, after sorting, grid handle 0 may show the record stored at
            // m_dtTable.Rows[5]. IndexOf on the underlying DataRow gives 5, and AssignData,
            // DbInsert and DbUpdate then use that index.
            DataRowView drvSource = dataGrid1.GetRow(nRow) as DataRowView;
            nRow = m_dtTable.Rows.IndexOf(drvSource.Row);

            // In both modes the result has ccode and prod_cate_code columns, so the record's full
            // key can be read from the focused row.
            int nCcode = int.Parse(dataGrid1.GetCellValue(dataGrid1.View.FocusedRowHandle, ccode.FieldName).ToString());
            int nProd_cate_code = int.Parse(dataGrid1.GetCellValue(dataGrid1.View.FocusedRowHandle, prod_cate_code.FieldName).ToString());

            double nDc = 0;
            // An empty dc cell is saved as 0.
            if (dataGrid1.GetCellValue(dataGrid1.View.FocusedRowHandle, dc.FieldName).ToString() != string.Empty)
            {
                nDc = double.Parse(dataGrid1.GetCellValue(dataGrid1.View.FocusedRowHandle, dc.FieldName).ToString());
            }

            string sRemark = dataGrid1.GetCellValue(dataGrid1.View.FocusedRowHandle, remarks.FieldName).ToString();

            int nSaveType = 0;

            // When the auto-save box is checked, each edit asks for confirmation and shows the old
            // value. Answering No writes the old value back into the row, and nothing is saved.
            if (chkSaveAuto.IsChecked == true)
            {
                string beforeData = e.OldValue.ToString();
                if (System.Windows.MessageBox.Show("정말 수정하시겠습니까?\n" + "이전데이터:" + beforeData, "", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                {
                    drvSource.Row[e.Column.Name] = e.OldValue;
                    return;
                }
            }

            // 처리유무에 따른 분기점.(0 = insert, 1 = update)
            nSaveType = SaveTypeFunctoin(nCcode, nProd_cate_code);

            // 대입
            if (!this.AssignData(nCcode, nProd_cate_code, nDc, sRemark, nRow))
            {
                return;
            }

            bool bSuccess = false;

            // The count chooses the branch: 0 inserts and 1 updates. A count of 2 or more matches
            // neither branch, so bSuccess stays false and the failure message is shown.
            if (nSaveType == 0)        // insert
            {
                bSuccess = this.DbInsert(nRow);
            }
            else if (nSaveType == 1)   // update
            {
                bSuccess = this.DbUpdate(nRow);
            }

            if (!bSuccess)
            {
                System.Windows.MessageBox.Show(Properties.Resources.MSG_SAVE_FAIL);
            }
        }

        /// <summary>
        /// 대입처리
        /// </summary>
        private bool AssignData(int _Ccode, int _Prod_cate_code, double _Dc, string _Remarks, int _Row)
        {
            // Copies the key and the edited values into the m_dtTable row through
            // TableBase.ChangedAssign, and returns true in every case.
            DataRow dr = m_dtTable.Rows[_Row];

            TableBase.ChangedAssign(dr, ccode.FieldName, _Ccode);
            TableBase.ChangedAssign(dr, prod_cate_code.FieldName, _Prod_cate_code);
            TableBase.ChangedAssign(dr, dc.FieldName, _Dc);
            TableBase.ChangedAssign(dr, remarks.FieldName, _Remarks);

            return true;
        }

        /// <summary>
        /// insert
        /// </summary>
        private bool DbInsert(int _Row)
        {
            // A new record stamps the current user as both creator and updater before the row is
            // passed to InsertRow.
            m_dtTable.Rows[_Row]["data_creator"] = GVar.LoginUser.UserCode;
            m_dtTable.Rows[_Row]["data_updater"] = GVar.LoginUser.UserCode;
            if (!m_dbObject.InsertRow(m_dtTable.Rows[_Row], true)) return false;

            return true;
        }

        /// <summary>
        /// update
        /// </summary>
        private bool DbUpdate(int _Row)
        {
            // An update stamps only the updater; the creator fields loaded with the row are left
            // as they are.
            m_dtTable.Rows[_Row]["data_updater"] = GVar.LoginUser.UserCode;
            if (!m_dbObject.UpdateRow(m_dtTable.Rows[_Row], true)) return false; ;

            return true;
        }

        /// <summary>
        /// 처리유무에 함수(0 = insert, 1 = update)
        /// </summary>
        private int SaveTypeFunctoin(int _Ccode, int _Prod_cate_code)
        {
            DataTable dt = null;
            int nCount = 0;

            // For customer 15 and category 203 this counts the rows with ccode = 15 and
            // prod_cate_code = 203. The count in the single result row is returned unchanged, and
            // the caller treats 0 as insert and 1 as update.
            string strsql = " select count(*) as cnt ";
            strsql += " from product_category_dc where ";
            strsql += string.Format(" ccode = {0} ", _Ccode);
            strsql += string.Format(" and prod_cate_code = {0}", _Prod_cate_code);

            if (dt != null)
            {
                dt.Dispose();
            }
            dt = GVar.Db.GetDataTable(strsql);
            DataRow dr = dt.Rows[0];

            nCount = int.Parse(dr.ItemArray[0].ToString());

            return nCount;
        }

        /// <summary>
        /// 선택한 거래처 코드
        /// </summary>
        private void fbCustomer_AfterFind(object sender, bool succ)
        {
            // 조회 버튼 클릭
            btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        /// <summary>
        /// 자동 저장 클릭
        /// </summary>
        private void chkSaveAuto_Click(object sender, RoutedEventArgs e)
        {
            // Stores the checked state as text, which Window_Loaded compares against the text of
            // false on the next load.
            m_cfgForm.SetValue("chkSaveAuto", chkSaveAuto.IsChecked.ToString());
        }

        /// <summary>
        /// dataGrid 엔터키
        /// </summary>
        private void dataview_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Enter in the remarks column jumps to the dc column of the next row, so entry can go
            // dc then remarks, row by row. On the last visible row Enter is left unhandled.
            if (e.Key == Key.Enter)
            {
                if (dataGrid1.CurrentColumn == dataGrid1.Columns[remarks.FieldName])        // remarks 컬럼
                {
                    // 마지막 row가 아니라면,
                    if (dataGrid1.View.FocusedRowHandle != dataGrid1.VisibleRowCount - 1)
                    {
                        // 한줄 이동
                        dataGrid1.View.MoveNextRow();

                        // dc 컬럼으로 focus 이동
                        dataGrid1.CurrentColumn = dataGrid1.Columns[dc.FieldName];

                        e.Handled = true;
                    }
                }
            }
        }

        /// <summary>
        /// 색상 변경 함수
        /// </summary>
        private void DC_Change_Color()
        {
            // The index i is used both as the DataTable row index and as the grid row handle. A
            // negative dc shows in red, and zero or a positive value shows in black.
            for (int i = 0, nLength = m_dtTable.Rows.Count; i < nLength; i++)
            {
                DevExpress.Xpf.Grid.LightweightCellEditor cellEditor =
                    ((DevExpress.Xpf.Grid.LightweightCellEditor)dataGrid1.View.GetCellElementByRowHandleAndColumn(i, dataGrid1.Columns[dc.FieldName]));

                double nDc = double.Parse(dataGrid1.GetCellValue(i, dc.FieldName).ToString());
                if (nDc < 0)
                {
                    cellEditor.Foreground = System.Windows.Media.Brushes.Red;
                }
                else
                {
                    cellEditor.Foreground = System.Windows.Media.Brushes.Black;
                }
            }
        }

        /// <summary>
        /// 회사 선택 변경됨.
        /// </summary>
        private void cmbOfficeCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // 취소되거나, 첫 로딩시는 무시
            if (e.RemovedItems.Count == 0) return;

            // The finder is limited to the new office and its displayed name is cleared before the
            // grid is queried again.
            Parm.Ocode = int.Parse(cmbOfficeCategory.SelectedValue.ToString());
            Parm.BizMode = J3Main.BizMode.SALE;
            fbCustomer.Parms = Parm;
            fbCustomer.Name = "";

            // 조회 버튼 클릭
            btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        /// <summary>
        /// 제품 대분류 클릭
        /// </summary>
        private void btnProd_Click(object sender, RoutedEventArgs e)
        {
            // Only when the popup returns true does its chosen code go into the category combo and
            // the query run again; cancelling leaves the screen unchanged.
            ProductCategoryPopUpWindow dialog = new ProductCategoryPopUpWindow(ProductCategoryPopUpWindow.ProductType.INSERT);
            dialog.Owner = this.Owner;
            if (dialog.ShowDialog() == true)
            {
                cmbProd_cate_code.SelectedValue = dialog.Code_Result;

                // 조회 버튼 클릭
                ControlsUtil.PerformClick(this.btnQuery);
            }
        }        
        /// <summary>
        /// 거래처별
        /// </summary>
        private void rdoCustomer_Click(object sender, RoutedEventArgs e)
        {
            // In customer mode the category becomes the filter, so dck_prod is shown, dck_customer
            // is hidden and the name column is headed for customer names.
            m_type = ProductCategoryDCType.Customer;
            dck_customer.Visibility = Visibility.Collapsed;
            dck_prod.Visibility = Visibility.Visible;
            name.Header = "거래처명";
            ControlsUtil.PerformClick(this.btnQuery);
        }
        /// <summary>
        /// 제품별
        /// </summary>
        private void rdoProd_Click(object sender, RoutedEventArgs e)
        {
            // In sub-category mode the customer becomes the filter, so dck_customer is shown,
            // dck_prod is hidden and the name column is headed for sub-category names.
            m_type = ProductCategoryDCType.ProdCate;
            dck_customer.Visibility = Visibility.Visible;
            dck_prod.Visibility = Visibility.Collapsed;
            name.Header = "소분류명";
            ControlsUtil.PerformClick(this.btnQuery);
        }

        /// <summary>
        /// 제품 대분류 선택
        /// </summary>
        private void cmbProd_cate_code_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // 취소되거나, 첫 로딩시는 무시
            if (e.RemovedItems.Count == 0) return;
            // Any real change of category runs the query again in the current mode.
            ControlsUtil.PerformClick(this.btnQuery);
        }
    }
}
