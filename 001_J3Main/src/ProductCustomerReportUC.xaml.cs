/*
 * Builds a sales report of products by customer over a date range, optionally filtered to one
 * office, with one grid column per customer holding the quantity sold. RefreshSheet runs three
 * queries in order. The first loads one row per product into m_dtTable and binds it to the grid.
 * The second lists the customers and appends a numeric column to both the grid and m_dtTable for
 * each one. The third fetches per product and customer sums, which SetSumQty writes into those
 * columns and totals into qty. F5, F7 and F8 trigger the query, print and Excel buttons.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data;

using MjLib;

using DevExpress.Xpf.Grid;
using DevExpress.Data;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Docking.Base;
using MjWpfForms;
using MjWpfControls;
using DevExpress.Xpf.Printing;
using DevExpress.Xpf.Charts;

using J3Main.DbObject;
using J3Main.Modules;

namespace J3Main
{
    public partial class ProductCustomerReportUC   : MdiChildCommon
    {
        /// <summary>
        /// Product rows bound to dataGrid1; RefreshSheet replaces it and then adds one
        /// comp_&lt;ccode&gt; double column per customer, which SetSumQty fills.
        /// </summary>
        private DataTable m_dtTable;
        private IConfigManager m_cfgForm;
        private IConfigManager m_cfgGrid;

        #region Constructor
        public ProductCustomerReportUC()
        {
            InitializeComponent();

            m_cfgForm = GMod.GetUserConfig(this.GetType().Name);
            // The grid config is keyed by the form config's ID, so the form config must be loaded
            // first.
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());
        }
        #endregion

        #region Event Procedures
        private void MdiChildCommon_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // The form closes itself when common loading fails.
            if (!InitControls())
                Close();
        }

        private void MdiChildCommon_ContentRendered(object sender, EventArgs e)
        {
            // The permission check runs once the content is rendered, and the window closes if the
            // user lacks view or use rights.
            if (!GVar.Auth.CheckAuth(this.GetType().Name, AuthorityType.VIEW_OR_USE))
                Close();
        }

        private void MdiChildCommon_Closing(object sender, ItemCancelEventArgs e)
        {
            ClosingCommon(m_cfgForm);
            dataGrid1.MjSaveLayout();
        }
        private void MdiChildCommon_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Each shortcut works only with no modifier key held; with Ctrl, Shift or Alt the
            // handler returns without clicking anything.
            switch (e.Key)
            {
                case Key.F5:
                    if (e.KeyboardDevice.Modifiers != ModifierKeys.None)
                        return;

                    ControlsUtil.PerformClick(btnQuery);
                    break;

                case Key.F7:
                    if (e.KeyboardDevice.Modifiers != ModifierKeys.None)
                        return;

                    ControlsUtil.PerformClick(btnPrint);
                    break;

                case Key.F8:
                    if (e.KeyboardDevice.Modifiers != ModifierKeys.None)
                        return;

                    ControlsUtil.PerformClick(btnExcel);
                    break;
            }
        }

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            MjDataGridPrintContent printOption = new MjDataGridPrintContent();

            printOption.Header.Title = Title;
            printOption.Header.LeftText = GVar.LoginUser.OfficeName;
            // The header centre text shows the two selected dates of dtpDate as the search period.
            printOption.Header.CenterText = "( 검색기간: " + dtpDate.SelectedDate1.ToShortDateString() + " ~ " + dtpDate.SelectedDate2.ToShortDateString() + ")";
            printOption.IsLandscape = true;

            dataGrid1.PrintDialog(printOption, false);
        }

        private void btnExcel_Click(object sender, RoutedEventArgs e)
        {
            GMod.ExportToExcel(dataGrid1);
        }

        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            RefreshSheet(false);
        }

        private void btnClose_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Close();
        }

        #endregion

        #region User Function

        private bool InitControls()
        {
            if (!LoadedCommon(m_cfgForm))
                return false;

            // The combo gets an ALL item on top and preselects the login user's office.
            // RefreshSheet treats index 0 as that ALL item and adds no office filter for it.
            FillComboBoxUtil.Fill(cmbOffice, OfficesTable.GetFillComboBoxData(false), FillComboBoxUtil.TopItemType.ALL, GVar.LoginUser.OfficeCode);
            if (!GVar.LoginUser.IsAdmin)
                cmbOffice.IsEnabled = false;

            InitSpread();
            dtpDate.ThisMonth();

            return true;
        }

        private void InitSpread()
        {
            dataGrid1.SetMjStyle(m_cfgGrid, this, MjDataGrid.MjDataGridStyle.READ);

            // The quantity column is formatted with the configured number of decimal places. The
            // comp_ columns added later use the same setting.
            dataGrid1.SetColumnTypeNumber("qty", GVar.ConfigDB.OptQtyDecNum);

            if (GVar.Auth.IsShowBuyPrice)
                dataGrid1.SetColumnHidden("buyprice", false);
            else
                dataGrid1.SetColumnHidden("buyprice", true);
        }

        private void RefreshSheet(bool isSkipMsgBox = false)
        {
            string sql = string.Empty;
            DataTable summaryTable = null;

            //dynamic column wipe out
            for (int i = dataGrid1.Columns.Count - 1; i > 1; i--)
            {
                // The loop walks back from the last column and stops at the first column that is
                // not a customer column. It therefore removes only the trailing comp_ columns
                // appended by an earlier run, and columns 0 and 1 are never touched.
                if (!dataGrid1.Columns[i].FieldName.Contains("comp_"))
                    break;

                dataGrid1.Columns.RemoveAt(i);
            }
            for (int i = dataGrid1.TotalSummary.Count - 1; i >= 0; i--)
            {
                // These comp_ summaries would also go when TotalSummary is cleared further down,
                // but that point is reached only when both earlier queries succeed.
                if (dataGrid1.TotalSummary[i].FieldName.Contains("comp_"))
                    dataGrid1.TotalSummary.RemoveAt(i);
            }

            //display results
            sql = string.Empty;

            // One row per product. The qty value is only a placeholder (a SUM, so that the column
            // holds fractions); SetSumQty overwrites it with the sum of the customer columns.
            sql += "SELECT p.code2, p.name as pname, pd.buyprice, sd.pcode, p.norm, p.unit, SUM(sd.qty) as qty";
            sql += " FROM sale_m as s";
            sql += " INNER JOIN sale_d as sd on (s.midx = sd.midx)";
            sql += " INNER JOIN product_m as p on (sd.pcode = p.code)";
            // Buy prices always come from the login user's office, even when the combo selects
            // another office for the sales filter.
            sql += " INNER JOIN product_d as pd on (pd.pcode = p.code AND pd.ocode = " + GVar.LoginUser.OfficeCode + ")";
            sql += " INNER JOIN customers as c on (s.ccode = c.code)";
            // The # delimiters mark the dates as date literals in the SQL text.
            sql += string.Format(" WHERE s.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#", dtpDate.Text1, dtpDate.Text2);

            // A filter is added only when a specific office is selected, not the ALL item at index
            // 0.
            if (cmbOffice.SelectedIndex > 0)
                sql += " AND s.ocode = " + cmbOffice.SelectedValue;

            sql += " GROUP BY p.code2, p.name, pd.buyprice, sd.pcode, p.norm, p.unit";
            sql += " ORDER BY sd.pcode";

            try
            {
                m_dtTable = GVar.Db.GetDataTable(sql, true, false);
            }
            catch (Exception e)
            {
                // On a query error the exception is reported and the grid keeps what it showed
                // before.
                GMod.ExceptionCommon(e);
                return;
            }

            if (m_dtTable.Rows.Count == 0)
            {
                // With no products sold in the range the grid is cleared rather than left showing
                // an older result.
                dataGrid1.ItemsSource = null;
                FloatMsg.Show(Properties.Resources.MSG_ROWS_ZERO);

                this.Cursor = Cursors.Arrow;
                return;
            }


            // The table is bound before the customer columns are added, so those columns go into
            // the live bound table.
            dataGrid1.ItemsSource = m_dtTable;


            //dynamic column add
            sql = string.Empty;
            // One row per customer with a sale header in the range. This query doesn't join
            // sale_d, so it does not depend on detail rows.
            sql += " SELECT s.ccode, c.comp_name, c.code2";
            sql += " FROM sale_m as s";
            sql += " INNER JOIN customers as c on (s.ccode = c.code)";
            sql += string.Format(" WHERE s.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#", dtpDate.Text1, dtpDate.Text2);


            if (cmbOffice.SelectedIndex > 0)
                sql += " AND s.ocode = " + cmbOffice.SelectedValue;

            sql += " GROUP BY s.ccode, c.comp_name, c.code2";

            try
            {
                summaryTable = GVar.Db.GetDataTable(sql, true, false);
            }
            catch (Exception e)
            {
                GMod.ExceptionCommon(e);
                return;
            }

            // If no customers are found, the product rows stay bound but no customer columns are
            // added.
            if (summaryTable.Rows.Count == 0)
            {
                FloatMsg.Show(Properties.Resources.MSG_ROWS_ZERO);

                this.Cursor = Cursors.Arrow;
                return;
            }

            dataGrid1.Columns.BeginUpdate();
            // Clearing every summary and re-adding qty first keeps the quantity total ahead of the
            // per-customer totals.
            dataGrid1.TotalSummary.Clear();
            dataGrid1.AddTotalSummary("qty", GVar.ConfigDB.OptQtyDecNum, SummaryItemType.Sum);

            for (int i = 0; i < summaryTable.Rows.Count; i++)
            {
                GridColumn col = new GridColumn();
                col.Header = summaryTable.Rows[i]["comp_name"].ToString();
                col.Name = "comp_" + summaryTable.Rows[i]["ccode"].ToString();
                // Name and FieldName share the key, e.g. ccode 105 gives "comp_105", which
                // SetSumQty builds the same way to find the column.
                col.FieldName = "comp_" + summaryTable.Rows[i]["ccode"].ToString();
                col.HorizontalHeaderContentAlignment = System.Windows.HorizontalAlignment.Center;
                dataGrid1.Columns.Add(col);

                m_dtTable.Columns.Add(col.FieldName, typeof(double));

                dataGrid1.SetColumnTypeNumber(col.FieldName, GVar.ConfigDB.OptQtyDecNum);
                dataGrid1.AddTotalSummary(col.FieldName, GVar.ConfigDB.OptQtyDecNum, SummaryItemType.Sum);
            }
            dataGrid1.Columns.EndUpdate();



            //display qty to each column
            sql = string.Empty;

            // One row per product and customer pair, with the summed quantity that customer bought
            // of that product.
            sql += "SELECT sd.pcode, p.name, s.ccode, c.comp_name, SUM(sd.qty) as sumqty";
            sql += " FROM sale_m as s";
            sql += " INNER JOIN sale_d as sd on (s.midx = sd.midx)";
            sql += " INNER JOIN product_m as p on (sd.pcode = p.code)";
            sql += " INNER JOIN product_d as pd on (pd.pcode = p.code AND pd.ocode = " + GVar.LoginUser.OfficeCode + ")";
            sql += " INNER JOIN customers as c on (s.ccode = c.code)";
            sql += string.Format(" WHERE s.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#", dtpDate.Text1, dtpDate.Text2);

            if (cmbOffice.SelectedIndex > 0)
                sql += " AND s.ocode = " + cmbOffice.SelectedValue;

            sql += " GROUP BY sd.pcode, s.ccode, c.comp_name , p.name";
            sql += " ORDER BY sd.pcode";

            try
            {
                summaryTable = GVar.Db.GetDataTable(sql, true);
            }
            catch (Exception e)
            {
                GMod.ExceptionCommon(e);
                return;
            }

            // This runs after the columns exist, because SetSumQty writes to comp_ columns by
            // name.
            SetSumQty(summaryTable);

            dataGrid1.Focus();

            this.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// For each product row, SetSumQty scans every summary row and matches pcode as a string.
        /// It writes each matching sumqty into that customer's column and adds it to a running
        /// total, which then replaces qty. For example, product P1 with rows of 3 for customer A
        /// and 2.5 for B gives comp_A = 3, comp_B = 2.5 and qty = 5.5. Customers without sales of
        /// that product stay DBNull.
        /// </summary>
        private void SetSumQty(DataTable _table)
        {
            double sumQty = 0;

            for (int i = 0; i < m_dtTable.Rows.Count; i++)
            {
                // The total restarts for each product so amounts never carry over between rows.
                sumQty = 0;

                for (int j = 0; j < _table.Rows.Count; j++)
                {
                    if (_table.Rows[j]["pcode"].ToString() == m_dtTable.Rows[i]["pcode"].ToString())
                    {
                        m_dtTable.Rows[i]["comp_" + _table.Rows[j]["ccode"].ToString()] = _table.Rows[j]["sumqty"];

                        sumQty += double.Parse(_table.Rows[j]["sumqty"].ToString());
                    }
                }

                m_dtTable.Rows[i]["qty"] = sumQty;
            }
        }

        #endregion

        private void cmbOffice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The first selection made by filling the combo has no removed items and is ignored.
            // Later changes clear the grid, so results for the previous office aren't shown until
            // the next query.
            if (e.RemovedItems.Count == 0) return;
            dataGrid1.ItemsSource = null;
        }
    }
}
