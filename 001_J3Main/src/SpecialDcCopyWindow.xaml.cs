/*
 * A modal window that copies one customer's special discounts to other customers. The caller
 * passes the source customer's discount rows, its code and name, an ocode value and the business
 * mode. btnQuery_Click lists candidate customers in the grid, excluding the source customer.
 * btnSave_Click then writes each discount row into special_dc for every selected customer. For
 * each customer and pcode, Copy_Special first calls Check_Save_Mode, which reloads m_dtTable_Save.
 * It then either updates the row it found or inserts a new row built from that table.
 */
using System;
using System.Windows;
using MjLib;
using System.Data;
using J3Main.DbObject;
using MjWpfForms;
using MjWpfControls;
using System.Windows.Input;
using J3Main.Modules;
using System.Windows.Controls;

namespace J3Main
{
    /// <summary>
    /// SpecialDcCopyWindow.xaml에 대한 상호 작용 논리
    /// </summary>

    // 자식 윈도우를 모달로 띄울 때 필수
    [System.ComponentModel.DesignTimeVisible(false)]
    public partial class SpecialDcCopyWindow : Window
    {
        private SpecialDcTable m_dbObject;
        /// <summary>
        /// Holds the customer rows shown in dataGrid1. It is disposed and replaced on every query.
        /// </summary>
        private DataTable m_dtTable;
        /// <summary>
        /// Holds the special_dc rows for one (customer, pcode, biztype) combination.
        /// Check_Save_Mode refills it before each copy step, and Copy_Special reads it right
        /// afterwards.
        /// </summary>
        private DataTable m_dtTable_Save;
        private IConfigManager m_cfgForm = null;
        private IConfigManager m_cfgGrid = null;
        private BizMode m_BizMode;
        /// <summary>
        /// Set only in Window_Loaded. It filters both the customer query and the special_dc lookup,
        /// and it is written into every copied row's biztype.
        /// </summary>
        private int m_BizMode_int;
        /// <summary>
        /// Authority key used in Window_ContentRendered. It stays empty for any mode other than BUY
        /// or SALE.
        /// </summary>
        private string m_Title_Name = string.Empty;

        /// <summary>
        /// The source customer's discount rows, supplied by the caller. Copy_Special reads their
        /// nidx, pcode, dc, start_date and end_date columns.
        /// </summary>
        private DataTable m_dtSP;
        /// <summary>
        /// The source customer's code. The query excludes it so a customer cannot be copied onto
        /// itself.
        /// </summary>
        private int m_iPreCode;
        private string m_strPreName;
        /// <summary>
        /// Every listed customer must have this ocode.
        /// </summary>
        private int m_iPreOCode;
        public SpecialDcCopyWindow(BizMode _bizMode, DataTable _dtTable, string _preName, int _PreCode, int _PreOcode)
        {
            InitializeComponent();

            m_BizMode = _bizMode;
            m_dtSP = _dtTable;
            m_strPreName = _preName;
            m_iPreCode = _PreCode;
            m_iPreOCode = _PreOcode;
            m_dbObject = new SpecialDcTable(GVar.Db);

            m_cfgForm = GMod.GetUserConfig(GetType().Name);
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());

            // Picks the panel colour and the authority key from the mode. BOTH and any other mode
            // leave both unset.
            switch (m_BizMode)
            {
                case BizMode.BUY:
                    {
                        ControlsUtil.SetDocumentPanelBackground(backPanel, BizMode.BUY, true);
                        m_Title_Name = "SpecialDcManageUC_BUY";
                    }
                    break;
                case BizMode.SALE:
                    {
                        ControlsUtil.SetDocumentPanelBackground(backPanel, BizMode.SALE, true);
                        m_Title_Name = "SpecialDcManageUC_SALE";
                    }
                    break;
            }
            
        }       

        /// <summary>
        /// Runs before Window_ContentRendered, so m_BizMode_int and the filter controls are set
        /// before the first automatic query.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // 최상위 윈도우 세팅
            if (GMod.WindowLoadedCommon(this, m_cfgForm) == false)
            {
                Close();
                return;
            }
            
            // 스프레드 및 콤보박스 세팅
            InitSpread();
            txtPreName.Content = m_strPreName;
           
            switch (m_BizMode)
            {
                case BizMode.BUY: m_BizMode_int = (int)BizMode.BUY;
                    break;
                case BizMode.SALE: m_BizMode_int = (int)BizMode.SALE;
                    break;
                case BizMode.BOTH: m_BizMode_int = (int)BizMode.BOTH;
                    break;
            }

            // The setting is saved as the bool's text. Only the stored text "False" leaves the box
            // unchecked; a missing key defaults to "False", and any other stored value checks it.
            if (m_cfgForm.GetValue("chkHide", false.ToString()) == false.ToString())
            {
                chkHide.IsChecked = false;
            }
            else
            {
                chkHide.IsChecked = true;
            }
            // Restores the last customer-type filter index, defaulting to 0, which applies no type
            // filter.
            cmbCustomerType.SelectedIndex = Int32.Parse(m_cfgForm.GetValue("cmbCustomerType", "0"));

            CustomersFindWindow.Params cfParam = new CustomersFindWindow.Params("");
            cfParam.Ocode = m_iPreOCode;
            cfParam.BizMode = m_BizMode;
        }

        private void InitSpread()
        {
            // 그리드 설정
            dataGrid1.SetMjStyle(m_cfgGrid, this, MjDataGrid.MjDataGridStyle.COPY);
        }

        /// <summary>
        /// Saves the window settings and the grid column layout on every close path, including
        /// Escape.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            GMod.WindowClosingCommon(this, m_cfgForm);
            dataGrid1.MjSaveLayout();
        }

        /// <summary>
        /// The INPUT-authority check runs after the window is shown. If it fails, the window closes
        /// before any query runs.
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            if (GVar.Auth.CheckAuth(m_Title_Name, AuthorityType.INPUT, false, true, true) == false)
            {
                Close();
                return;
            }

            btnQuery.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Button.ClickEvent));
        }

        /// <summary>
        /// F2 saves, F5 queries and Escape closes, but only without modifier keys. Otherwise the
        /// key passes through unhandled.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            switch (e.Key)
            {
                case System.Windows.Input.Key.F2:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(btnSave);
                        e.Handled = true;
                    }
                    break;
                case System.Windows.Input.Key.F5:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(btnQuery);
                        e.Handled = true;
                    }
                    break;
                case System.Windows.Input.Key.Escape:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(btnClose);
                        e.Handled = true;
                    }
                    break;
            }
        }

        /// <summary>
        /// Every condition is appended with a leading " AND". The first one is then trimmed off
        /// when the WHERE clause is built.
        /// </summary>
        private void btnQuery_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // 기본쿼리 가져오기
            string qry = GetSqlSelect();

            // 자신이 가진 검색 조건 쿼리 가져오기
            string tmp = string.Empty;

            // Always added, so the filter string is never empty.
            tmp += String.Format(" AND a.ocode = {0}", m_iPreOCode);
            if (chkHide.IsChecked == false)
                tmp += String.Format(" AND a.hidden = {0}", 0);

            // BUY mode hides SALE-only customers. Every other mode hides BUY-only customers, so
            // BOTH customers stay visible either way.
            if(m_BizMode_int == (int)BizMode.BUY)
                tmp += String.Format(" AND a.biztype <> {0}", (int)BizMode.SALE);
            else
                tmp += String.Format(" AND a.biztype <> {0}", (int)BizMode.BUY);

            // Index 1 keeps only BOTH customers, index 2 drops them, and index 0 adds nothing. For
            // example, BUY mode with index 2 yields "biztype <> SALE AND biztype <> BOTH", so only
            // BUY customers remain.
            if (cmbCustomerType.SelectedIndex == 1)
                tmp += String.Format(" AND a.biztype = {0}", (int)BizMode.BOTH);
            else if (cmbCustomerType.SelectedIndex == 2)
                tmp += String.Format(" AND a.biztype <> {0}", (int)BizMode.BOTH);

            // Doubling single quotes keeps a typed name such as O'Neil inside the LIKE string
            // literal.
            if (txtName.Text != string.Empty)
                tmp += String.Format(" AND a.comp_name like '%{0}%' ", txtName.Text.Replace("'", "''"));



            tmp += string.Format(" AND a.code <> {0}", m_iPreCode);

            // Substring(4) removes the first " AND". For example, " AND a.ocode = 3 AND ..."
            // becomes "WHERE a.ocode = 3 AND ...".
            if (tmp != string.Empty)
                qry = qry + " WHERE" + tmp.Substring(4);

            // 정렬 조건
            qry += " ORDER BY a.code";

            // The previous table is disposed before a new one is bound to the grid.
            if (m_dtTable != null)
                m_dtTable.Dispose();
            m_dtTable = GVar.Db.GetDataTable(qry);
            dataGrid1.ItemsSource = m_dtTable;

            if (m_dtTable.Rows.Count == 0)
            {
                // 0건 조회시 메시지 표시
                FloatMsg.Show(Properties.Resources.MSG_ROWS_ZERO, this);
                return;
            }
        }

        private string GetSqlSelect()
        {
            // 기본 select 문 만들기
            string qry = "select a.code, a.code1, a.cust_cate_code, b.name as cust_cate_name " +
                ",a.comp_name, a.comp_alias, a.remarks, a.hidden from customers a " +
                "left join customer_category b on a.cust_cate_code = b.code ";

            return qry;
        }
        private void btnSave_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Cursor = Cursors.Wait;
            Copy_Special_Mast();
            this.Cursor = Cursors.Arrow;
        }
        /// <summary>
        /// Validates the selection, asks for confirmation, then copies to each selected customer
        /// with a progress dialog. It stops at the first customer whose copy fails. Customers
        /// already processed by then are not revisited.
        /// </summary>
        private void Copy_Special_Mast()
        {
            int selectCnt = dataGrid1.SelectedItems.Count;
            bool chk_save_Y = false;
            string comp_name;

            comp_name = "";

            if (selectCnt == 0)
            {
                MsgBox.ShowInformation("선택된 타 거래처가 없습니다.");
                return;
            }

            foreach (DataRowView dr in dataGrid1.SelectedItems)
            {
                comp_name = dr.Row["comp_name"].ToString();

                // With several rows selected, the label names the first selected row plus the
                // count of the others. For example, three rows starting with "A" give "[A 외 2건
                // 선택]".
                if (dataGrid1.SelectedItems.Count > 1)
                {
                    comp_name = "[" + comp_name + " 외 " + (dataGrid1.SelectedItems.Count - 1).ToString() + "건 선택]";
                    break;
                }
                else
                {
                    comp_name = "[" + comp_name + "]";
                }
            }

            if (MsgBox.ShowYesNo("정말 특별할인을 " + comp_name + " 거래처에 복사하시겠습니까?\n"
                + "※ 시작일, 종료일도 복사됩니다.", "특별 할인 복사") == MessageBoxResult.No)
            {
                return;
            }

            ProgressDialog dialog = new ProgressDialog();
            // The dialog's maximum equals the number of selected customers, so each Increase call
            // advances it by one customer.
            dialog.Show(Owner, "특별할인 복사중...", double.Parse(selectCnt.ToString()));

            foreach (DataRowView dr in dataGrid1.SelectedItems)
            {
                chk_save_Y = Copy_Special(Int32.Parse(dr.Row["code"].ToString()));

                dialog.Increase();
                // chk_save_Y always holds the result for the last customer attempted. The message
                // after the loop relies on it.
                if (chk_save_Y == false)
                {
                    dialog.Close();
                    break;
                }
            }
            dialog.Close();

            if (chk_save_Y == false)
            {
                MessageBox.Show(Properties.Resources.MSG_SAVE_FAIL);
                return;
            }

            FloatMsg.Show(Properties.Resources.MSG_SAVE_SUCC, Owner);
        }
        /// <summary>
        /// Copies the source discount rows to customer _Code one row at a time, choosing update or
        /// insert per pcode. It returns false as soon as any assign, update or insert call reports
        /// failure.
        /// </summary>
        private bool Copy_Special(int _Code)
        {
            bool saveMode;

            for (int i = 0; i < m_dtSP.Rows.Count - 1; i++)
            {
                DataRow drA = m_dtSP.Rows[i];

                // Source rows whose nidx is DBNull are skipped.
                if (drA["nidx"] != DBNull.Value)
                {
                    // This call must come first. It reloads m_dtTable_Save, and both branches
                    // below read that table.
                    saveMode = Check_Save_Mode(_Code, Int32.Parse(drA["pcode"].ToString()));
                    if (saveMode == true)
                    {
                        // An existing row for this customer, pcode and biztype is overwritten in
                        // place. Only its first row is used.
                        DataRow dr = m_dtTable_Save.Rows[0];
                        // 데이터 세팅
                        if (AssignData(dr, drA, _Code, Int32.Parse(drA["pcode"].ToString())) == false)
                            return false;
                        // 변경된 것만 취합
                        if (m_dbObject.UpdateRow(dr, true) == false)
                            return false;
                    }
                    else
                    {
                        // The new row is created from m_dtTable_Save, so it carries the same
                        // columns as the lookup query.
                        DataRow dr = m_dbObject.GetNewRow(m_dtTable_Save);

                        // 데이터 세팅
                        if (AssignData(dr, drA, _Code, Int32.Parse(drA["pcode"].ToString())) == false)
                            return false;

                        // 변경된 것만 취합
                        if (m_dbObject.InsertRow(dr, true) == false)
                            return false;
                    }
                }

            }
            return true;
        }
        /// <summary>
        /// Returns true when special_dc already holds a row for this customer, biztype and pcode.
        /// It leaves those rows in m_dtTable_Save for the caller.
        /// </summary>
        private bool Check_Save_Mode(int _Code, int _Pcode)
        {
            string qry = " SELECT a.nidx, a.pcode, a.ccode, a.biztype, a.dc, a.start_date, a.end_date, a.remarks" +
                            ",  a.data_created, a.data_creator, a.data_updated, a.data_updater" +
                            "  FROM special_dc a" ;
            qry = qry + " WHERE a.ccode = " + _Code;
            qry = qry + " and a.biztype = " + m_BizMode_int;
            qry = qry + " and a.pcode = " + _Pcode;

            if (m_dtTable_Save != null)
                m_dtTable_Save.Dispose();
            m_dtTable_Save = GVar.Db.GetDataTable(qry);

            if(m_dtTable_Save.Rows.Count > 0)
            {
                return true;
            } else
            {
                return false;
            }
        }

        // 타거래처 특별할인 - 데이터 세팅
        private bool AssignData(DataRow dtRow, DataRow dtRow_A, int _Code, int _Pcode)
        {
            // nidx is assigned its own current value. On an update the existing key is kept, and a
            // new row keeps whatever GetNewRow gave it.
            TableBase.ChangedAssign(dtRow, "nidx", dtRow["nidx"]);
            TableBase.ChangedAssign(dtRow, "pcode", _Pcode);
            TableBase.ChangedAssign(dtRow, "ccode", _Code);
            TableBase.ChangedAssign(dtRow, "biztype", m_BizMode_int);
            // A blank source dc is stored as 0 rather than copied as an empty value.
            if (dtRow_A["dc"].ToString() == "" || dtRow_A["dc"].ToString() == string.Empty)
                TableBase.ChangedAssign(dtRow, "dc", 0);
            else
                TableBase.ChangedAssign(dtRow, "dc", dtRow_A["dc"]);
            TableBase.ChangedAssign(dtRow, "start_date", dtRow_A["start_date"]);
            TableBase.ChangedAssign(dtRow, "end_date", dtRow_A["end_date"]);
            // Both creator and updater become the logged-in user, whether the row is inserted or
            // updated.
            TableBase.ChangedAssign(dtRow, "data_creator", GVar.LoginUser.UserCode);
            TableBase.ChangedAssign(dtRow, "data_updater", GVar.LoginUser.UserCode);
            return true;
        }

        private void fbCustomers_AfterFind(object sender, bool succ)
        {
            ControlsUtil.PerformClick(btnQuery);
        }

        private void cmbCustomerType_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // A change with nothing removed, such as the first selection, neither saves the
            // setting nor triggers a query.
            if (e.RemovedItems.Count == 0)
                return;

            m_cfgForm.SetValue("cmbCustomerType", cmbCustomerType.SelectedIndex.ToString());
            btnQuery.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Button.ClickEvent));
        }

        private void chkHide_Click(object sender, RoutedEventArgs e)
        {
            m_cfgForm.SetValue("chkHide", chkHide.IsChecked.ToString());
            btnQuery.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Button.ClickEvent));
        }

        private void btnSelectClear_Click(object sender, RoutedEventArgs e)
        {
            // Wrapping the change in Begin/EndSelection applies it as one batch.
            dataGrid1.BeginSelection();
            dataGrid1.UnselectAll();
            dataGrid1.EndSelection();
        }

        /// <summary>
        /// Inverts the selection. It records the codes of the selected rows, selects everything,
        /// then unselects visible data rows whose code was recorded.
        /// </summary>
        private void btnSelectBan_Click(object sender, RoutedEventArgs e)
        {
            // The buffer is sized to the loaded row count, which the number of selected rows
            // cannot exceed.
            string[] nameTmp = new string[m_dtTable.Rows.Count];
            int forCnt = 0;

            dataGrid1.BeginSelection();

            foreach (DataRowView dr in dataGrid1.SelectedItems)
            {
                nameTmp[forCnt] = dr["code"].ToString();
                forCnt++;
            }
            dataGrid1.SelectAll();

            // Only visible rows are walked, so only those are unselected. Rows not visible stay
            // selected after SelectAll.
            for (int row = 0; row < dataGrid1.VisibleRowCount; row++)
            {
                int rowHandle = dataGrid1.GetRowHandleByVisibleIndex(row);
                // Group rows carry no code cell and are passed over.
                if (!dataGrid1.IsGroupRowHandle(rowHandle))
                {
                    int CheckId = (int)dataGrid1.GetCellValue(rowHandle, dataGrid1.Columns["code"]);
                    for (int ii = 0; ii < forCnt; ii++)
                    {
                        if (CheckId.ToString() == nameTmp[ii])
                        {
                            dataGrid1.UnselectItem(rowHandle);
                        }
                    }
                }
            }
            dataGrid1.EndSelection();

        }

        /// <summary>
        /// Pressing Enter in the name box runs the query with the typed text.
        /// </summary>
        private void txtName_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                btnQuery.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Button.ClickEvent));
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
