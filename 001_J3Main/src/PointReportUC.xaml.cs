/*
 * Builds a per-customer point ledger: for one office, a date range and optional customer and
 * product filters, it lists sales that earned points, receipts that earned or spent points, manual
 * point adjustments and an opening balance row. Window_Loaded sets up the finders, the default
 * month range, the office list and the grid formats. Every query path (the button, F5, a finished
 * find, an office change) ends in btnQuery_Click. That method runs GetSqlSelect, keeps the result
 * in m_dtTable, has AddSubTotal insert a total row after each customer's rows, blanks zero cells
 * and binds the table. Print and Excel work from the grid; closing saves the form settings and the
 * grid layout.
 */
using DevExpress.Data;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Printing;
using DevExpress.XtraReports.UI;
using J3Main.DbObject;
using J3Main.Modules;
using J3Main.Properties;
using J3Main.UserControls;
using MjLib;
using MjWpfControls;
using MjWpfForms;
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace J3Main
{
    /// <summary>
    /// PointReportUC.xaml에 대한 상호 작용 논리
    /// </summary>
    [DesignTimeVisible(false)]
    public partial class PointReportUC : MdiChildCommon
    {
        /// <summary>
        /// Result of the last query. It stays bound to the grid and is disposed when the next query
        /// replaces it.
        /// </summary>
        DataTable m_dtTable;
        /// <summary>
        /// Per-user settings for this form, looked up by the class name and passed to the shared
        /// load and close helpers.
        /// </summary>
        IConfigManager m_cfgForm;
        /// <summary>
        /// Grid layout settings, which dataGrid1 uses for its style and for saving its layout on
        /// close.
        /// </summary>
        IConfigManager m_cfgGrid;

        public PointReportUC()
        {
            InitializeComponent();

            // The grid config is looked up by the form config's ID, so m_cfgForm has to be loaded
            // first.
            m_cfgForm = GMod.GetUserConfig(GetType().Name);
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());
        }

        #region ◈◈ 이벤트 처리 ◈◈

        // 윈도우 오픈될 때
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // When the shared load step fails, the window closes before any control is set up.
            if (!LoadedCommon(m_cfgForm))
            {
                this.Close();
                return;
            }

            // 업체찾기 창 설정
            CustomersFindWindow.Params param = new CustomersFindWindow.Params();
            // Both finders allow several selections. That fills ResultMutiCode, which GetSqlSelect
            // checks before the single Code.
            param.IsAllowMultiSelect = true;
            param.Ocode = GVar.LoginUser.OfficeCode; // 사용자의 오피스
            fbCustomers.Parms = param;

            //// 제품찾기 창 설정
            ProductFindWindow.Params param2 = new ProductFindWindow.Params();
            param2.IsAllowMultiSelect = true;
            param2.Ocode = GVar.LoginUser.OfficeCode;
            fbProduct.Parms = param2;

            // Moves the start date to day 1 of its month. On the 17th, AddDays(1 - 17) goes back
            // 16 days to the 1st.
            dtpDate.SelectedDate1 = dtpDate.SelectedDate1.AddDays(1 - dtpDate.SelectedDate1.Day);
            // Moves the end date to the last day of its month. From March 17, AddMonths(1) gives
            // April 17, and taking off 17 days gives March 31. From January 31, AddMonths(1)
            // clamps to February 28, and taking off 28 days still gives January 31.
            dtpDate.SelectedDate2 = dtpDate.SelectedDate2.AddMonths(1).AddDays(-dtpDate.SelectedDate2.AddMonths(1).Day);

            // Starts on the user's own office with no blank top item. The query reads
            // cmbOffice.SelectedValue, so it needs a value here.
            FillComboBoxUtil.Fill(cmbOffice, OfficesTable.GetFillComboBoxData(), FillComboBoxUtil.TopItemType.NONE, GVar.LoginUser.OfficeCode);
            InitSpread();
        }

        private void InitSpread()
        {
            // Read-only grid with multi-row selection and a SUM summary. Quantity and point
            // columns take the quantity decimal setting; money columns take the price decimal
            // setting.
            dataGrid1.SetMjStyle(m_cfgGrid, this, MjDataGrid.MjDataGridStyle.MULTIROWSELECT_NO_EDIT, MjDataGrid.CustomSummaryType.SUM, showCustomSummary: true);
            dataGrid1.SetColumnTypeNumber("boxqty", GVar.ConfigDB.OptQtyDecNum, true);
            dataGrid1.SetColumnTypeNumber("qty", GVar.ConfigDB.OptQtyDecNum, true);
            dataGrid1.SetColumnTypeNumber("price", GVar.ConfigDB.OptPriceDecNum, true);
            dataGrid1.SetColumnTypeNumber("sup_amt", GVar.ConfigDB.OptPriceDecNum, true);
            dataGrid1.SetColumnTypeNumber("vat", GVar.ConfigDB.OptPriceDecNum, true);
            dataGrid1.SetColumnTypeNumber("dc", GVar.ConfigDB.OptPriceDecNum, true);
            dataGrid1.SetColumnTypeNumber("tot_amt", GVar.ConfigDB.OptPriceDecNum, true);
            dataGrid1.SetColumnTypeNumber("amount", GVar.ConfigDB.OptPriceDecNum, true);
            dataGrid1.SetColumnTypeNumber("receive_dc", GVar.ConfigDB.OptPriceDecNum, true);
            dataGrid1.SetColumnTypeNumber("receive_tot_amt", GVar.ConfigDB.OptPriceDecNum, true);
            dataGrid1.SetColumnTypeNumber("usepoint", GVar.ConfigDB.OptQtyDecNum, true);
            dataGrid1.SetColumnTypeNumber("savepoint", GVar.ConfigDB.OptQtyDecNum, true);
            dataGrid1.SetColumnTypeNumber("editpoint", GVar.ConfigDB.OptQtyDecNum, true);
            dataGrid1.SetColumnTypeNumber("basepoint", GVar.ConfigDB.OptQtyDecNum, true);
        }

        // 윈도우 render 완료
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // The view right is checked once the window has rendered, and the window closes
            // without it.
            if (!GVar.Auth.CheckAuth(GetType().Name, AuthorityType.VIEW_OR_USE))
            {
                this.Close();
                return;
            }

            // Puts focus on the date range so the user can change it and press F5 right away.
            dtpDate.Focus();
        }

        // 윈도우가 닫히기 전
        private void Window_Closing(object sender, DevExpress.Xpf.Docking.Base.ItemCancelEventArgs e)
        {
            // The shared closing step gets the form config, then the grid writes its column layout
            // back through m_cfgGrid.
            ClosingCommon(m_cfgForm);
            dataGrid1.MjSaveLayout();
        }

        // 어느 곳에서든지 키를 눌렀을 때
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // The shortcuts fire only with no modifier key held. A handled key stops there and is
            // not passed on to the focused control.
            switch (e.Key)
            {
                case Key.F5:
                    if (e.KeyboardDevice.Modifiers != ModifierKeys.None)
                        break;

                    ControlsUtil.PerformClick(btnQuery);
                    e.Handled = true;
                    break;

                case Key.F7:
                    if (e.KeyboardDevice.Modifiers != ModifierKeys.None)
                        break;

                    ControlsUtil.PerformClick(btnPrint);
                    e.Handled = true;
                    break;

                case Key.F8:
                    if (e.KeyboardDevice.Modifiers != ModifierKeys.None)
                        break;

                    ControlsUtil.PerformClick(btnExcel);
                    e.Handled = true;
                    break;

                case Key.Escape:
                    if (e.KeyboardDevice.Modifiers != ModifierKeys.None)
                        break;

                    ControlsUtil.PerformClick(btnClose);
                    e.Handled = true;
                    break;
            }
        }

        // 출력 버튼 클릭
        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            MjDataGridPrintContent printContent = new MjDataGridPrintContent();
            printContent.Header.Title = this.Title;
            printContent.Header.LeftText = GVar.LoginUser.OfficeName;
            // Prints in landscape because the grid is wide. The header shows the window title, and
            // the login user's office name on the left.
            printContent.IsLandscape = true;

            dataGrid1.PrintDialog(printContent);
        }

        // 엑셀 버튼 클릭
        private void btnExcel_Click(object sender, RoutedEventArgs e)
        {
            GMod.ExportToExcel(dataGrid1);
        }

        // 닫기 버튼 클릭
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        // 조회 버튼 클릭
        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            // The wait cursor shows during the database call and row processing and goes back to
            // the arrow at the end.
            this.Cursor = Cursors.Wait;

            string sql = GetSqlSelect();

            // Within each customer, the opening row sorts first because its date is 1900-01-01.
            // Rows on the same date then follow p_type order: sales (2), receipts (3), adjustments
            // (4). AddSubTotal depends on each customer's rows being next to each other.
            sql += "order by a.ccode, a.dealdate asc, a.p_type ";

            // 기존에 있던 테이블은 dispose
            if (m_dtTable != null)
                m_dtTable.Dispose();

            // Sets a new table. Any subtotal rows from the last query go with the disposed table.
            m_dtTable = GVar.Db.GetDataTable(sql);

            if (m_dtTable.Rows.Count > 0)
            {
                // Inserts one total row after each comp_name group. Only the four point columns
                // are summed; the "basepoint" sum becomes the opening figure for that customer's
                // closing balance. This runs only when rows exist, because AddSubTotal reads row 0
                // first.
                AddSubTotal(m_dtTable, "comp_name", new string[] { "usepoint", "savepoint", "editpoint", "basepoint" }, "comp_name");

                // Every numeric column, including the ones on the new total rows, is checked so
                // that zero shows as an empty cell.
                string[] cols = { "boxqty", "qty", "price", "sup_amt", "vat", "dc", "tot_amt", "amount", "receive_dc", "receive_tot_amt", "usepoint", "savepoint", "editpoint", "basepoint" };

                for (int i = 0; i < m_dtTable.Rows.Count; i++)
                {
                    var rows = m_dtTable.Rows[i];

                    for (int j = 0; j < cols.Length; j++)
                    {
                        if (rows[cols[j]].ToString() == "0")
                        {
                            rows[cols[j]] = DBNull.Value;
                        }

                        // Commits the changed cells so the blanking doesn't leave the rows marked
                        // as modified.
                        rows.AcceptChanges();
                    }
                }
            }
            dataGrid1.ItemsSource = m_dtTable;

            // An empty result still binds, which clears the grid, and a floating message says
            // nothing was found.
            if (m_dtTable.Rows.Count == 0)
                FloatMsg.Show(Properties.Resources.MSG_ROWS_ZERO, this);

            this.Cursor = Cursors.Arrow;
        }

        // SQL 문 작성
        /// <summary>
        /// 조회할 SELECT문 완성해줌
        /// </summary>
        private string GetSqlSelect()
        {
            string sql = string.Empty;


            // The outer select wraps four UNION ALL branches and adds dealdate_display. That
            // column shows a fixed label for the 1900-01-01 opening row and the date as text for
            // every other row.
            sql = " select * , ";
            sql += " IIF(cstr(dealdate) = '1900-01-01', '전 기 이 월', cstr(dealdate)) as dealdate_display from ";
            // Branch 1, p_type 2: sale detail lines. The quantities and amounts come from sale_d,
            // and points come only from savepoint. The other point columns are set to 0 so the
            // column list matches the other branches by position.
            sql += " (select a.ccode, c.comp_name, a.dealdate, b.pname,b.pnorm,0 as boxqty,b.qty,b.price,b.sup_amt,b.vat,b.dc,b.tot_amt,0 as amount,0 as receive_dc, ";
            sql += " 0 as receive_tot_amt,0 as usepoint,b.`savepoint`,0 as editpoint,0 as basepoint,2 as p_type ";
            sql += " from (((sale_m as a ";
            sql += " inner join sale_d as b on a.midx = b.midx) ";
            // c.biztype = 1 limits every branch to customers of that type. Both the transaction
            // and the customer must belong to the selected office.
            sql += " inner join customers as c on (a.ccode = c.code and c.biztype = 1))";
            sql += " inner join product_m as d on b.pcode = d.code) ";
            sql += " where ";
            sql += " a.ocode = " + cmbOffice.SelectedValue;
            sql += " and c.ocode = " + cmbOffice.SelectedValue;
            // The start and end dates are written between # marks as date literals, and BETWEEN
            // includes both ends.
            sql += " and a.dealdate between #" + dtpDate.Text1 + "# and #" + dtpDate.Text2 + "# ";

            // With a multi-selection, ResultMutiCode goes right after the column name, so it has
            // to bring its own operator. Without one, a non-empty single Code is compared with =.
            // If both are empty, no customer filter is added. The same rule repeats in every
            // branch below.
            if (fbCustomers.ResultMutiCode == "" || fbCustomers.ResultMutiCode == null)
            {
                if (fbCustomers.Code != "" && fbCustomers.Code != null)
                    sql += string.Format(" and a.ccode = {0}", fbCustomers.Code);
            }
            else
            {
                sql += string.Format(" and a.ccode {0}", fbCustomers.ResultMutiCode);
            }

            if (fbProduct.ResultMutiCode == "" || fbProduct.ResultMutiCode == null)
            {
                if (fbProduct.Code != "" && fbProduct.Code != null)
                    sql += string.Format(" and b.pcode = {0}", fbProduct.Code);
            }
            else
            {
                sql += string.Format(" and b.pcode {0}", fbProduct.ResultMutiCode);
            }


            // Only sale lines that earned points are listed.
            sql += " and b.`savepoint` <> 0 ";

            sql += " union all ";

            sql += " select  ";
            sql += " a.ccode, b.comp_name, a.dealdate, ";
            // Branch 2, p_type 3: receipts. SWITCH returns the first true case. A receipt with
            // only a discount gets the discount label. A receipt that used points gets the points
            // label, plus the deal type name when money was also received. A money-only receipt
            // gets the deal type name. Any other combination leaves pname null.
            sql += " SWITCH(a.total = 0 and a.dc <> 0, '입금(할인)', ";
            sql += " a.usepoint <> 0, IIF(a.total = 0 and a.dc = 0, '입금(포인트)', '입금(' & c.name & ')+포인트'), ";
            sql += " a.total <> 0 and a.dc = 0 and a.usepoint = 0, '입금(' & c.name &')') as pname, ";
            sql += " '' as pnorm,0 as boxqty,0 as qty,0 as price,0 as sup_amt,0 as vat,0 as dc,0 as tot_amt,a.amount,a.dc as receive_dc, ";
            sql += " a.total as receive_tot_amt,a.usepoint,a.`savepoint`,0 as editpoint,0 as basepoint,3 as p_type ";
            sql += " from ((receive as a  ";
            sql += " inner join customers as b on (a.ccode = b.code and b.biztype = 1)) ";
            // The deal type name comes from code_dictionary category 6. Because this is an inner
            // join, a receipt whose deal type has no entry there is left out.
            sql += " inner join code_dictionary as c on (a.dealtype = c.code and c.cate_code = 6)) ";
            sql += " where ";
            sql += " a.ocode = " + cmbOffice.SelectedValue;
            sql += " and b.ocode = " + cmbOffice.SelectedValue;
            sql += " and a.dealdate between #" + dtpDate.Text1 + "# and #" + dtpDate.Text2 + "# ";

            if (fbCustomers.ResultMutiCode == "" || fbCustomers.ResultMutiCode == null)
            {
                if (fbCustomers.Code != "" && fbCustomers.Code != null)
                    sql += string.Format(" and a.ccode = {0}", fbCustomers.Code);
            }
            else
            {
                sql += string.Format(" and a.ccode {0}", fbCustomers.ResultMutiCode);
            }

            // Receipts are listed only if they earned or spent points. This branch has no product
            // filter.
            sql += " and (a.`savepoint` <> 0 or a.usepoint <> 0) ";

            sql += " union all ";

            sql += " select  ";
            // Branch 3, p_type 4: manual point adjustments. The signed point value goes in
            // editpoint, and every row in the range is included whatever its value.
            sql += " a.ccode,b.comp_name,a.dealdate,'포인트조정' as pname,'' as pnorm,0 as boxqty,0 as qty,0 as price,0 as sup_amt,0 as vat,0 as dc,0 as tot_amt,0 as amount,0 as receive_dc, ";
            sql += " 0 as receive_tot_amt,0 as usepoint,0 as savepoint,a.point as editpoint,0 as basepoint,4 as p_type ";
            sql += " from point_edit as a  ";
            sql += " inner join customers as b on (a.ccode = b.code and b.biztype = 1) ";
            sql += " where ";
            sql += " a.ocode = " + cmbOffice.SelectedValue;
            sql += " and b.ocode = " + cmbOffice.SelectedValue;
            sql += " and a.dealdate between #" + dtpDate.Text1 + "# and #" + dtpDate.Text2 + "# ";

            if (fbCustomers.ResultMutiCode == "" || fbCustomers.ResultMutiCode == null)
            {
                if (fbCustomers.Code != "" && fbCustomers.Code != null)
                    sql += string.Format(" and a.ccode = {0}", fbCustomers.Code);
            }
            else
            {
                sql += string.Format(" and a.ccode {0}", fbCustomers.ResultMutiCode);
            }

            sql += " union all ";

            sql += " select  ";
            sql += " a.ccode,bb.comp_name as comp_name, ";
            // Branch 4, p_type 1: one opening row per customer with the fixed date 1900-01-01, so
            // that it sorts first and gets the display label.
            sql += " CDATE('1900-01-01') as dealdate, ";
            sql += " '' as pname,'' as pnorm,0 as boxqty,0 as qty,0 as price,0 as sup_amt,0 as vat,0 as dc,0 as tot_amt, ";
            // UNION takes column names from the first branch, so the base_pt alias here lands in
            // the basepoint column.
            sql += " 0 as amount,0 as receive_dc,0 as receive_tot_amt,0 as usepoint,0 as savepoint,0 as editpoint,sum(a.base_pt) as base_pt,1 as p_type ";
            sql += " from  ";
            sql += " (select a.ccode, a.base_pt from  ";
            // The opening balance is begin_pt from the yyyymm = 0 balance row plus all movements
            // before the start date. When the left join finds no earlier movement, the sum is null
            // and ISNULL swaps in 0.
            sql += " (select a.ccode, a.base_pt_a + IIF(ISNULL(sum(base_pt_b)), 0, sum(base_pt_b)) as base_pt from ( ";
            sql += " select ccode, begin_pt as base_pt_a from customer_begin_balance  ";
            sql += " where yyyymm = 0) as a ";
            sql += " left join  ";
            sql += " (select ccode, point as base_pt_b from point_edit  ";
            sql += " where  ";
            sql += " ocode = " + cmbOffice.SelectedValue;
            // Earlier movement is taken from three sources: adjustments, sale points (with the
            // same product filter) and receipts (savepoint minus usepoint), all dated before the
            // start date.
            sql += " and dealdate <  #" + dtpDate.Text1 + "# ";

            if (fbCustomers.ResultMutiCode == "" || fbCustomers.ResultMutiCode == null)
            {
                if (fbCustomers.Code != "" && fbCustomers.Code != null)
                    sql += string.Format(" and ccode = {0}", fbCustomers.Code);
            }
            else
            {
                sql += string.Format(" and ccode {0}", fbCustomers.ResultMutiCode);
            }

            sql += " union all ";

            sql += " select  ";
            sql += " a.ccode, ";
            sql += " sum(b.`savepoint`) as base_pt_b ";
            sql += " from ((sale_m as a ";
            sql += " inner join sale_d as b on a.midx = b.midx) ";
            sql += " inner join customers as c on (a.ccode = c.code and c.biztype = 1)) ";
            sql += " where ";
            sql += " a.ocode = " + cmbOffice.SelectedValue;
            sql += " and c.ocode = " + cmbOffice.SelectedValue;
            sql += " and a.dealdate <  #" + dtpDate.Text1 + "# ";

            if (fbCustomers.ResultMutiCode == "" || fbCustomers.ResultMutiCode == null)
            {
                if (fbCustomers.Code != "" && fbCustomers.Code != null)
                    sql += string.Format(" and a.ccode = {0}", fbCustomers.Code);
            }
            else
            {
                sql += string.Format(" and a.ccode {0}", fbCustomers.ResultMutiCode);
            }

            if (fbProduct.ResultMutiCode == "" || fbProduct.ResultMutiCode == null)
            {
                if (fbProduct.Code != "" && fbProduct.Code != null)
                    sql += string.Format(" and b.pcode = {0}", fbProduct.Code);
            }
            else
            {
                sql += string.Format(" and b.pcode {0}", fbProduct.ResultMutiCode);
            }

            sql += " and b.`savepoint` <> 0 ";

            sql += " group by a.ccode ";

            sql += " union all ";

            // Receipts add savepoint and subtract usepoint. For example, 40 earned and 15 used
            // give +25 to the opening figure.
            sql += " select ccode, sum(savepoint) - sum(usepoint) as base_pt_b from receive ";
            sql += " where ";
            sql += " ocode = " + cmbOffice.SelectedValue;
            sql += " and dealdate <  #" + dtpDate.Text1 + "# ";

            sql += " and (savepoint <> 0 or usepoint <> 0) ";

            sql += " group by ccode) as b on a.ccode = b.ccode ";
            // Customers without a yyyymm = 0 row in customer_begin_balance get no opening row at
            // all.
            sql += " group by a.ccode, a.base_pt_a) a ";
            sql += " inner join  ";
            // The inner join with this list of customers who had point activity in the range means
            // an opening row appears only for customers with movement in the period.
            sql += " (select ccode from  ";

            sql += " (select ccode from point_edit  ";
            sql += " where  ";
            sql += " ocode = " + cmbOffice.SelectedValue;
            sql += " and dealdate between #" + dtpDate.Text1 + "# and #" + dtpDate.Text2 + "# ";

            if (fbCustomers.ResultMutiCode == "" || fbCustomers.ResultMutiCode == null)
            {
                if (fbCustomers.Code != "" && fbCustomers.Code != null)
                    sql += string.Format(" and ccode = {0}", fbCustomers.Code);
            }
            else
            {
                sql += string.Format(" and ccode {0}", fbCustomers.ResultMutiCode);
            }

            sql += " union all ";

            sql += " select  ";
            sql += " a.ccode ";
            sql += " from ((sale_m as a ";
            sql += " inner join sale_d as b on a.midx = b.midx) ";
            sql += " inner join customers as c on (a.ccode = c.code and c.biztype = 1)) ";
            sql += " where ";
            sql += " a.ocode = " + cmbOffice.SelectedValue;
            sql += " and c.ocode = " + cmbOffice.SelectedValue;
            sql += " and a.dealdate between #" + dtpDate.Text1 + "# and #" + dtpDate.Text2 + "# ";

            if (fbCustomers.ResultMutiCode == "" || fbCustomers.ResultMutiCode == null)
            {
                if (fbCustomers.Code != "" && fbCustomers.Code != null)
                    sql += string.Format(" and a.ccode = {0}", fbCustomers.Code);
            }
            else
            {
                sql += string.Format(" and a.ccode {0}", fbCustomers.ResultMutiCode);
            }

            if (fbProduct.ResultMutiCode == "" || fbProduct.ResultMutiCode == null)
            {
                if (fbProduct.Code != "" && fbProduct.Code != null)
                    sql += string.Format(" and b.pcode = {0}", fbProduct.Code);
            }
            else
            {
                sql += string.Format(" and b.pcode {0}", fbProduct.ResultMutiCode);
            }

            sql += " and b.`savepoint` <> 0 ";

            sql += " group by a.ccode ";

            sql += " union all ";

            sql += " select ccode from receive ";
            sql += " where ";
            sql += " ocode = " + cmbOffice.SelectedValue;
            sql += " and dealdate between #" + dtpDate.Text1 + "# and #" + dtpDate.Text2 + "# ";

            if (fbCustomers.ResultMutiCode == "" || fbCustomers.ResultMutiCode == null)
            {
                if (fbCustomers.Code != "" && fbCustomers.Code != null)
                    sql += string.Format(" and ccode = {0}", fbCustomers.Code);
            }
            else
            {
                sql += string.Format(" and ccode {0}", fbCustomers.ResultMutiCode);
            }

            sql += " and (savepoint <> 0 or usepoint <> 0) ";

            sql += " group by ccode) as a  ";
            sql += " group by ccode) as b on a.ccode = b.ccode) a  ";
            // The final join limits the opening rows to customers of the selected office with
            // biztype 1. Grouping by code and name gives one row per customer.
            sql += " inner join customers as bb on a.ccode = bb.code ";
            sql += " where ";
            sql += " bb.ocode = " + cmbOffice.SelectedValue;
            sql += " and bb.biztype = 1 ";
            sql += " group by a.ccode, bb.comp_name) as a ";


            return sql;
        }

        // 제품찾기 완료
        private void fbProduct_AfterFind(object sender, bool succ)
        {
            // A successful find reruns the query with the new selection. A cancelled find leaves
            // the grid as it is.
            if (succ)
                btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        // 업체찾기 완료
        private void fbCustomers_AfterFind(object sender, bool succ)
        {
            if (succ)
                btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        // cmbOffice 값이 변경되었을 때
        private void cmbOffice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Nothing is removed on the first selection made while the combo is filled in
            // Window_Loaded. This guard keeps that selection from running a query before the
            // window is ready.
            if (e.RemovedItems.Count == 0 || cmbOffice.Items.Count == 0)
                return;

            btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        // 직원찾기 완료
        private void fbEmployees_AfterFind(object sender, bool succ)
        {
            // Reruns the query whether or not the find succeeded.
            btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }
        #endregion

        /// <summary>
        /// Walks the sorted table once and inserts a total row at each change in
        /// _indiCatorColumnName, plus one at the end. Each total row is labelled with the group
        /// value in brackets and flagged with isSubTotal = 1 and p_type 5. The table must have at
        /// least one row.
        /// </summary>
        private void AddSubTotal(DataTable _table, string _indiCatorColumnName, string[] _sumColumnName, string _printTextColumnName = "")
        {
            double base_pt = 0;

            // Both checks show a message and return before BeginDataUpdate, so no grid update is
            // left open.
            if (_sumColumnName.Length <= 0)
            {
                MessageBox.Show("합계를 보여줄 컬럼명이 없습니다.\n\n합계를 낼 칼럼명을 인자로 넘겨주세요.");
                return;
            }

            if (_indiCatorColumnName == string.Empty)
            {
                MessageBox.Show("소계를 구분할 컬럼명이 입력되지 않았습니다.\n\n다시 셋팅해주세요.");
                return;
            }

            DataColumn col;

            // Added only when missing, so the flag column exists before any row reads it. Rows
            // from the query start with it null.
            if (!_table.Columns.Contains("isSubTotal"))
            {
                col = new DataColumn("isSubTotal", typeof(int));
                _table.Columns.Add(col);
            }

            if (_printTextColumnName == string.Empty)
                _printTextColumnName = _indiCatorColumnName;


            int nTableLength = _table.Rows.Count;
            // Grouping starts from row 0's value. If that value is empty, no total is inserted
            // inside the loop, and every row adds into the single final total.
            string indiColumn = _table.Rows[0][_indiCatorColumnName].ToString();

            int i = 0;
            int arrayLength = _sumColumnName.Length;
            double[] sumValues = new double[arrayLength];
            dataGrid1.BeginDataUpdate();
            for (i = 0; i < nTableLength; i++)
            {
                // Skips total rows that are already in the table so they are not added into the
                // next group.
                if (_table.Rows[i]["isSubTotal"].ToString() == "1")
                    continue;

                if (indiColumn != string.Empty && indiColumn != _table.Rows[i][_indiCatorColumnName].ToString())
                {
                    indiColumn = _table.Rows[i][_indiCatorColumnName].ToString();
                    DataRow insertRow = _table.NewRow();
                    // The group that just ended is the one on the row above i, so the label comes
                    // from that row.
                    DataRow dr = _table.Rows[i - 1];
                    insertRow[_printTextColumnName] = "[" + dr[_printTextColumnName].ToString() + " 계]";
                    if (_printTextColumnName == "comp_name" && _table.Columns.Contains("comp_alias"))
                        insertRow["comp_alias"] = "[" + dr[_printTextColumnName].ToString() + " 계]";

                    for (int j = 0; j < arrayLength; j++)
                    {
                        // The summed "basepoint" is not written as a column. It becomes the "이월"
                        // text in pname and the starting figure base_pt, and its total is then
                        // reset for the next group.
                        if (_sumColumnName[j].ToString() == "basepoint")
                        {
                            base_pt = 0;
                            insertRow["dealdate_display"] = "[업체계]";
                            insertRow["pname"] = "이월 : " + sumValues[j].ToString("#,##0");
                            base_pt = double.Parse(sumValues[j].ToString());
                            sumValues[j] = 0;
                        }
                        else
                        {
                            insertRow[_sumColumnName[j]] = sumValues[j];
                            sumValues[j] = 0;
                        }
                    }

                    // Closing balance = opening - used + earned + adjusted. This reads the point
                    // columns written just above, so "basepoint" has to stay last in the column
                    // list. With an opening of 100, 50 used, 35 earned and 0 adjusted, the total
                    // row shows 85.
                    insertRow["basepoint"] = base_pt - double.Parse(insertRow["usepoint"].ToString()) + (double.Parse(insertRow["savepoint"].ToString()) + double.Parse(insertRow["editpoint"].ToString()));
                    insertRow["p_type"] = "5";

                    // The total goes in at i, which pushes the current row to i + 1. That row then
                    // matches indiColumn and adds into the new group on the next pass. The row
                    // count goes up by one to match.
                    _table.Rows.InsertAt(insertRow, i);
                    nTableLength++;
                    _table.Rows[i]["isSubTotal"] = 1;
                }
                else
                {
                    for (int j = 0; j < arrayLength; j++)
                    {
                        // Empty cells, including nulls whose text is empty, are skipped so they
                        // count as 0.
                        if (_table.Rows[i][_sumColumnName[j]].ToString() != string.Empty)
                            sumValues[j] += double.Parse(_table.Rows[i][_sumColumnName[j]].ToString());

                        _table.Rows[i]["isSubTotal"] = 0;
                    }
                }
            }

            // 마지막 합계를 넣어준다.
            if (i == nTableLength)
            {

                // Adds the last group's total at the end of the table, using the same label and
                // balance rules as the in-loop totals.
                DataRow insertRow = _table.NewRow();
                DataRow dr = _table.Rows[i - 1];
                insertRow[_printTextColumnName] = "[" + dr[_printTextColumnName].ToString() + " 계]";
                if (_printTextColumnName == "comp_name" && _table.Columns.Contains("comp_alias"))
                    insertRow["comp_alias"] = "[" + dr[_printTextColumnName].ToString() + " 계]";

                for (int j = 0; j < arrayLength; j++)
                {
                    if (_sumColumnName[j].ToString() == "basepoint")
                    {
                        base_pt = 0;
                        insertRow["dealdate_display"] = "[업체계]";
                        insertRow["pname"] = "이월 : " + sumValues[j].ToString("#,##0");
                        base_pt = double.Parse(sumValues[j].ToString());
                    }
                    else
                    {
                        insertRow[_sumColumnName[j]] = sumValues[j];
                    }
                }

                insertRow["basepoint"] = base_pt - double.Parse(insertRow["usepoint"].ToString()) + (double.Parse(insertRow["savepoint"].ToString()) + double.Parse(insertRow["editpoint"].ToString()));
                insertRow["p_type"] = "5";

                _table.Rows.InsertAt(insertRow, i);
                _table.Rows[i]["isSubTotal"] = 1;
            }
            // Ends the grid update that was started before the loop.
            dataGrid1.EndDataUpdate();
        }
    }
}
