/*
 * Manages special prices customer by customer. Through the protected constructor and its virtual
 * members, the same screen also serves special discounts, with a different table, value column and
 * windows. Loading fills the office combo and the grids; ContentRendered checks rights and calls
 * SearchCustomer, which lists the office's customers and passes the focused one to SelectCustomer.
 * SelectCustomer reloads m_dtTable through SearchSpecial only when the customer code changes.
 * btnAdd fills and saves a trailing blank row, edits to saved rows are saved cell by cell, and
 * deletions go straight to the database. OfficeCode is read from the combo on each call, so every
 * query follows the office shown.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Xpf.Grid;
using MjLib;
using MjWpfControls;
using MjWpfForms;
using J3Main.BaseClasses;
using J3Main.DbObject;
using J3Main.Modules;
using J3Main.UserControls;

namespace J3Main
{
    /// <summary>
    /// 거래처별 특별단가 관리 (탭 화면, 매입/매출) : 사업장의 거래처를 나열하고, 고른 거래처의 상품별 특별단가를
    /// [상품추가]로 넣고 그리드에서 단가와 기간을 고치면 바로 저장하며, [삭제]로 지운다.
    /// 목록의 맨 아래 빈 줄은 다음에 추가할 상품의 자리이다 (복사창은 마지막 줄을 빈 줄로 보고 건너뛴다).
    /// [일괄등록]은 SpecialpriceBatchWindow, [복사]는 이 거래처의 특별단가를 다른 거래처로 옮기는 SpecialpriceCopyWindow.
    /// 특별할인 관리(SpecialDcManageUC)가 이 화면을 그대로 쓰고 테이블, 값 컬럼(dc)과 창만 바꾼다.
    /// </summary>
    [DesignTimeVisible(false)]
    public partial class SpecialpriceManageUC : MdiChildCommon
    {
        /// <summary>
        /// Table object used for saving and deleting rows. It is SpecialpriceTable for this screen,
        /// or whatever table a derived screen passes in.
        /// </summary>
        private TableBase m_dbObject;
        private DataTable m_dtCustomer;
        /// <summary>
        /// The selected customer's rows. Saved rows carry nidx; when a real customer is selected,
        /// the last row is the blank entry row.
        /// </summary>
        protected DataTable m_dtTable;
        private IConfigManager m_cfgForm;
        private IConfigManager m_cfgGrid;
        protected BizMode m_BizMode;
        private string m_Title_Name = string.Empty;     // 권한 키 (화면 이름_BUY / _SALE)
        private string m_KindName;                      // 특별단가 / 특별할인
        /// <summary>
        /// -1 means no customer is selected. SearchCustomer sets 0 only so that the next
        /// SelectCustomer call reloads. A positive value is the selected customer's code.
        /// </summary>
        protected int m_Ccode = -1;
        protected string m_CustName = string.Empty;

        public SpecialpriceManageUC(BizMode _bizMode = BizMode.BOTH)
            : this(_bizMode, new SpecialpriceTable(GVar.Db), "특별단가", "price")
        {
        }

        /// <summary>
        /// _valueField is the editable value column, price or dc. It rebinds colValue, and the rest
        /// of the screen reaches that column through colValue.FieldName.
        /// </summary>
        internal SpecialpriceManageUC(BizMode _bizMode, TableBase _dbObject, string _kindName, string _valueField)
        {
            InitializeComponent();

            m_dbObject = _dbObject;
            m_KindName = _kindName;
            colValue.FieldName = _valueField;
            colValue.Header = _kindName;
            // The config key includes the biz mode, so the buy and sale tabs keep separate
            // settings and grid layouts.
            m_cfgForm = GMod.GetUserConfig(GetType().Name + _bizMode.ToString());
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());
            m_BizMode = _bizMode;

            // For BOTH no case matches, so the title, background and m_Title_Name are left as they
            // are, and m_Title_Name stays an empty string.
            switch (m_BizMode)
            {
                case BizMode.BUY:
                    ControlsUtil.SetDocumentPanelBackground(backPanel, BizMode.BUY);
                    Title = m_KindName + " 관리 - 매입";
                    Name = BizMode.BUY.ToString();
                    m_Title_Name = GetType().Name + "_BUY";
                    break;
                case BizMode.SALE:
                    ControlsUtil.SetDocumentPanelBackground(backPanel, BizMode.SALE);
                    Title = m_KindName + " 관리 - 매출";
                    Name = BizMode.SALE.ToString();
                    m_Title_Name = GetType().Name + "_SALE";
                    break;
            }
        }

        protected int OfficeCode
        {
            get { return Convert.ToInt32(cmbOfficeCategory.SelectedValue); }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (!LoadedCommon(m_cfgForm))
            {
                Close();
                return;
            }

            FillComboBoxUtil.Fill(cmbOfficeCategory, OfficesTable.GetFillComboBoxData(false), FillComboBoxUtil.TopItemType.NONE);
            // Nothing was selected before this point, so the resulting SelectionChanged has no
            // removed items and does not query. The first query runs in ContentRendered.
            cmbOfficeCategory.SelectedValue = GVar.LoginUser.OfficeCode;
            cmbOfficeCategory.IsEnabled = GVar.LoginUser.IsAdmin;      // 관리자만 다른 사업장을 본다

            ArrayList list = new ArrayList();
            list.Add(new SearchManageBox.SearchItem("comp_name", "거래처명"));
            list.Add(new SearchManageBox.SearchItem("comp_alias", "약칭"));
            list.Add(new SearchManageBox.SearchItem("code1", "코드"));
            searchManageBox_Customers.Setting(list, 0, m_cfgForm);

            dataGridCustomer.SetMjStyle(m_cfgGrid, this);
            dataGridSpecial.SetMjStyle(m_cfgGrid, this);
            dataGridSpecial.SetColumnTypeNumber("buyprice", GVar.ConfigDB.OptPriceDecNum);
            dataGridSpecial.SetColumnTypeNumber("saleprice", GVar.ConfigDB.OptPriceDecNum);
            dataGridSpecial.SetColumnTypeNumber(colValue.FieldName, GVar.ConfigDB.OptPriceDecNum);
            // Users not allowed to see buy prices get that column hidden.
            if (!GVar.Auth.IsShowBuyPrice)
                dataGridSpecial.SetColumnHidden("buyprice", true);
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            if (!GVar.Auth.CheckAuth(m_Title_Name, AuthorityType.VIEW_OR_USE, false, true, true))
            {
                Close();
                return;
            }
            // Without input rights, the value and date columns become read-only, and Add, Batch
            // and Copy are disabled. Delete has its own rights check in btnDel_Click.
            if (!GVar.Auth.CheckAuth(m_Title_Name, AuthorityType.INPUT, false, true, false))
            {
                foreach (string field in new[] { colValue.FieldName, "start_date", "end_date" })
                    dataGridSpecial.Columns[field].AllowEditing = DevExpress.Utils.DefaultBoolean.False;
                btnAdd.IsEnabled = btnBatch.IsEnabled = btnCopy.IsEnabled = false;
            }

            SearchCustomer();
        }

        private void Window_Closing(object sender, DevExpress.Xpf.Docking.Base.ItemCancelEventArgs e)
        {
            ClosingCommon(m_cfgForm);
            dataGridCustomer.MjSaveLayout();
            dataGridSpecial.MjSaveLayout();
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Only unmodified keys are handled, so combinations such as Ctrl+F5 pass through.
            if (e.KeyboardDevice.Modifiers != ModifierKeys.None) return;

            Button btn = null;
            switch (e.Key)
            {
                case Key.F2: btn = btnAdd; break;
                case Key.F4: btn = btnDel; break;
                case Key.F5: btn = btnQuery; break;
                case Key.F8: btn = btnExcel; break;
                case Key.Escape:
                    if (dataGridSpecial.View.ActiveEditor == null) btn = btnClose;     // 편집 중에는 편집 취소
                    break;
            }
            if (btn == null) return;

            ControlsUtil.PerformClick(btn);
            e.Handled = true;
        }

        private void SearchCustomer()
        {
            if (m_dtCustomer != null) m_dtCustomer.Dispose();
            // An empty search box passes an empty condition, which lists the office's customers
            // without narrowing.
            m_dtCustomer = CustomersTable.GetListByBizMode(GVar.Db, OfficeCode, m_BizMode,
                searchManageBox_Customers.IsEmpty() ? string.Empty : searchManageBox_Customers.GetSQL());
            if (m_dtCustomer == null) return;

            m_Ccode = 0;        // 같은 거래처라도 다시 조회
            dataGridCustomer.ItemsSource = m_dtCustomer.DefaultView;
            // If the list is empty, the focused row is null, so SelectCustomer receives -1. It
            // then loads a list that gets no blank row.
            SelectCustomer(dataGridCustomer.GetRow(dataGridCustomer.View.FocusedRowHandle) as DataRowView);

            if (m_dtCustomer.Rows.Count == 0 && !searchManageBox_Customers.IsEmpty())
                FloatMsg.Show(Properties.Resources.MSG_ROWS_ZERO, this);
        }

        private void SelectCustomer(DataRowView _drv)
        {
            int ccode = (_drv == null) ? -1 : Convert.ToInt32(_drv.Row["code"]);
            // Does nothing when the focused customer has not changed, so refocusing the same row
            // does not query again.
            if (ccode == m_Ccode) return;

            m_Ccode = ccode;
            m_CustName = (_drv == null) ? string.Empty : _drv.Row["comp_name"].ToString();
            txtCustomer.Text = m_CustName;
            SearchSpecial();
        }

        private void SearchSpecial()
        {
            if (m_dtTable != null) m_dtTable.Dispose();
            m_dtTable = GetList();
            if (m_dtTable == null) return;

            // The blank row is added only for a real customer, which matches btnAdd refusing
            // m_Ccode <= 0.
            if (m_Ccode > 0) AddEmptyRow();
            dataGridSpecial.ItemsSource = m_dtTable.DefaultView;
        }

        /// <summary>
        /// 다음에 추가할 상품의 빈 줄 (상품 없음)
        /// </summary>
        private void AddEmptyRow()
        {
            // btnAdd later reads this row as the last row of m_dtTable. Because pcode is null,
            // dataview_CellValueChanged skips it, and because nidx is unset, SaveRow inserts it.
            DataRow row = m_dbObject.GetNewRow(m_dtTable);
            row["pcode"] = DBNull.Value;
            row["ccode"] = m_Ccode;
            row["biztype"] = (int)m_BizMode;
        }

        private bool SaveRow(DataRow _row)
        {
            // A row without nidx has never been saved, so it is inserted. A row with nidx is
            // updated.
            return SaveWindowHelper.Save(Owner, m_dbObject, (_row["nidx"] == DBNull.Value) ? SaveMode.ADDNEW : SaveMode.EDIT, _row);
        }

        protected virtual DataTable GetList()
        {
            return SpecialpriceTable.GetListByCustomer(GVar.Db, m_Ccode, m_BizMode, OfficeCode);
        }

        /// <summary>
        /// 새로 넣는 상품의 특별단가 : 빈 줄에 입력하지 않았으면 현재 매입가/매출가
        /// </summary>
        protected virtual void SetNewValue(DataRow _row, DataRow _product)
        {
            // Example: on the buy tab, with the price left at 0 and a product buy price of 1200,
            // the saved price becomes 1200. A nonzero price typed into the blank row beforehand is
            // kept.
            if (Convert.ToDouble(_row["price"]) == 0)
                _row["price"] = (m_BizMode == BizMode.BUY) ? _product["buyprice"] : _product["saleprice"];
        }

        protected virtual void ShowBatchWindow()
        {
            SpecialpriceBatchWindow w = new SpecialpriceBatchWindow();
            w.Owner = Owner;
            w.m_BizType = m_BizMode;
            w.m_OfficeCode = OfficeCode;
            w.m_SaveMode = SaveMode.ADDNEW;
            w.ShowDialog();
        }

        protected virtual void ShowCopyWindow()
        {
            new SpecialpriceCopyWindow(m_BizMode, m_dtTable, m_CustName, m_Ccode, OfficeCode) { Owner = Owner }.ShowDialog();
        }

        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            SearchCustomer();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// 상품을 찾아 빈 줄에 넣고 저장한다
        /// </summary>
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            if (m_Ccode <= 0)
            {
                MessageBox.Show(Properties.Resources.MSG_NOT_SELECT);
                return;
            }

            ProductFindWindow.Params param = new ProductFindWindow.Params("");
            param.Ocode = OfficeCode;
            param.Ccode = m_Ccode;
            param.BizMode = m_BizMode;
            DataRow found = TableBase.ShowFindWindow(new ProductTable.DataFind(), param, Owner);
            if (found == null) return;

            // The check covers every row already in the list, so the same product cannot be added
            // twice for one customer.
            if (m_dtTable.Select("pcode = " + Convert.ToInt32(found["code"])).Length > 0)
            {
                MessageBox.Show("이미 입력된 상품입니다.", "확인");
                return;
            }

            // The last row is the blank entry row added by AddEmptyRow. The chosen product's
            // details are written into that row.
            DataRow row = m_dtTable.Rows[m_dtTable.Rows.Count - 1];
            foreach (string field in new[] { "code1", "name", "norm", "buyprice", "saleprice" })
                row[field] = found[field];
            row["pcode"] = found["code"];
            SetNewValue(row, found);

            if (!SaveRow(row))
            {
                // On failure, pcode is cleared so the row is again treated as the entry row and
                // cell edits to it are not saved. The copied names and prices stay in its cells.
                row["pcode"] = DBNull.Value;
                return;
            }
            // Only after a successful save is a new blank row appended for the next product.
            AddEmptyRow();
        }

        private void btnDel_Click(object sender, RoutedEventArgs e)
        {
            if (!GVar.Auth.CheckAuth(m_Title_Name, AuthorityType.DEL, false, true, true)) return;

            DataRowView drv = dataGridSpecial.GetRow(dataGridSpecial.View.FocusedRowHandle) as DataRowView;
            // The blank row and unsaved rows have no nidx, so they cannot be deleted.
            if (drv == null || drv.Row["nidx"] == DBNull.Value)
            {
                MessageBox.Show(Properties.Resources.MSG_DEL_SELECT);
                return;
            }
            if (MsgBox.ShowYesNo(Properties.Resources.MSG_DEL_YN, Title, false) == MessageBoxResult.No) return;

            if (!m_dbObject.DeleteRow(drv.Row["nidx"].ToString()))
            {
                FloatMsg.Show(Properties.Resources.MSG_DEL_FAIL, this);
                return;
            }
            // The row is removed from the list only after the database delete has succeeded.
            m_dtTable.Rows.Remove(drv.Row);
            FloatMsg.Show(Properties.Resources.MSG_DEL_SUCC, this);
        }

        private void btnBatch_Click(object sender, RoutedEventArgs e)
        {
            ShowBatchWindow();
            // Reloads after the batch dialog closes, whatever happened in it, so batch-added rows
            // appear here.
            SearchSpecial();
        }

        private void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            // At least one saved row is required; the blank row alone does not count.
            if (m_Ccode <= 0 || m_dtTable.Select("nidx IS NOT NULL").Length == 0)
            {
                MsgBox.ShowInformation("복사할 " + m_KindName + " 자료가 없습니다.", "");
                return;
            }

            ShowCopyWindow();
        }

        private void btnExcel_Click(object sender, RoutedEventArgs e)
        {
            GMod.ExportToExcel(dataGridSpecial);
        }

        private void cmbOfficeCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Initial selections have no removed items and are ignored. Only an actual change of
            // office reloads the customers.
            if (e.RemovedItems.Count > 0) SearchCustomer();
        }

        private void searchManageBox_Customers_Query(object sender, EventArgs e)
        {
            SearchCustomer();
        }

        private void dataGridCustomer_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {
            SelectCustomer(e.NewItem as DataRowView);
        }

        /// <summary>
        /// 저장된 줄의 단가, 기간을 고치면 바로 저장 (빈 줄은 상품을 넣을 때 저장)
        /// </summary>
        private void dataview_CellValueChanged(object sender, CellValueChangedEventArgs e)
        {
            DataRowView drv = e.Row as DataRowView;
            // The blank row is skipped and is saved only through btnAdd. Every other changed cell
            // triggers its own save.
            if (drv == null || drv.Row["pcode"] == DBNull.Value) return;

            SaveRow(drv.Row);
        }
    }
}
