/*
 * Shows the sale detail lines shipped out in a date range, filtered by office, storehouse, one or
 * more customers, project, product, category groups and load place, in a grid that can be printed
 * or exported to Excel. The constructor loads the form and grid settings, and the Loaded event
 * runs InitControls, which fills the combo boxes, sets up the customer search and formats the
 * grid. The query button, F5 and the search box all lead to RefreshSheet, which builds an
 * Access-style SQL string from the current filters and binds the result to the grid. Most filter
 * changes set the grid's ItemsSource to null so old results are not shown under new filters.
 * Changing the office also reloads the storehouses and load places and moves the customer search
 * to that office.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

using MjLib;
using MjWpfControls;
using MjWpfForms;
using J3Main.Modules;
using J3Main.DbObject;

using DevExpress.Xpf.Printing;
using DevExpress.XtraReports.UI;
using DevExpress.Xpf.Charts;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Scheduler;
using DevExpress.XtraScheduler;
using DevExpress.XtraScheduler.Reporting;
using System.Windows.Input;

namespace J3Main
{
    /// <summary>
    /// Interaction logic for ProductReleaseReportUC.xaml
    /// </summary>
    [DesignTimeVisible(false)]
    public partial class ProductReleaseReportUC : MdiChildCommon
    {
        /// <summary>
        /// Result of the last successful RefreshSheet, bound as the grid's ItemsSource; each query
        /// replaces it with a new table.
        /// </summary>
        private DataTable m_dtTable;
        private IConfigManager m_cfgForm;
        /// <summary>
        /// The grid settings are keyed by the form settings' ID, so the constructor must create
        /// m_cfgForm first.
        /// </summary>
        private IConfigManager m_cfgGrid;
        /// <summary>
        /// Created only when the project add-on is on and null otherwise, so every use checks for
        /// null first.
        /// </summary>
        private ProjectFindWindow.Params m_parm;
        /// <summary>
        /// A single instance is created in InitControls and changed again in
        /// cmbOffice_SelectionChanged, then reassigned to fbCustomersBuy.Parms each time.
        /// </summary>
        private CustomersFindWindow.Params m_parm_cust;

        public ProductReleaseReportUC()
        {
            InitializeComponent();
            m_cfgForm = GMod.GetUserConfig(this.GetType().Name, BizConfigLocation.UserConfig);
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());
        }

        private void MdiChildCommon_Loaded(object sender, RoutedEventArgs e)
        {
            // If the shared load step or any setup fails, the form closes before the user can
            // query.
            if (!InitControls())
            {
                Close();
                return;
            }
        }

        private void MdiChildCommon_Closing(object sender, DevExpress.Xpf.Docking.Base.ItemCancelEventArgs e)
        {
            // Saves the form settings and the grid layout that the constructor loaded, so column
            // changes carry over to the next opening.
            ClosingCommon(m_cfgForm);
            dataGrid1.MjSaveLayout();
        }

        /// <summary>
        /// F5 queries, F7 prints and F8 exports by clicking the matching button. A press with any
        /// modifier key held is ignored, so a key such as Ctrl+F5 is not caught here.
        /// </summary>
        private void MdiChildCommon_PreviewKeyDown(object sender, KeyEventArgs e)
        {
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
            // The printout is landscape and its header shows the form title, the logged-in user's
            // office and the selected date range.
            var cont = new MjDataGridPrintContent()
            {
                Header =
                {
                    Title = Title,
                    LeftText = GVar.LoginUser.OfficeName,
                    CenterText = "( 검색기간: " + dtpDate.SelectedDate1.ToShortDateString() + " ~ " + dtpDate.SelectedDate2.ToShortDateString() + ")"
                },
                IsLandscape = true
            };
            dataGrid1.PrintDialog(cont, false);
        }


        private void btnExcel_Click(object sender, RoutedEventArgs e)
        {
            GMod.ExportToExcel(dataGrid1);
        }


        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            RefreshSheet();
        }


        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }


        private void searchManageBox_Query(object sender, EventArgs e)
        {
            // Goes through the query button, the same path as F5, so a search-box query runs
            // RefreshSheet.
            ControlsUtil.PerformClick(btnQuery);
        }

        /// <summary>
        /// 컨트롤즈 초기화
        /// </summary>
        private bool InitControls()
        {
            // A false result stops setup, and MdiChildCommon_Loaded then closes the form.
            if (!LoadedCommon(m_cfgForm))
                return false;

            FillComboBoxUtil.Fill(cmbProductCategory, ProductCategoryTable.GetFillComboBoxData(true, -1), FillComboBoxUtil.TopItemType.ALL, null);
            // The two category-group combos start on the values saved under the same keys the
            // SelectionChanged handlers write, with "-1" used when nothing is saved yet.
            FillComboBoxUtil.Fill(cmbProductCategory2, ProductCategoryGroupTable.GetFillComboBoxData("product_category2"), "상품그룹1", m_cfgForm.GetValue("상품출고리스트_상품그룹1", "-1"));
            FillComboBoxUtil.Fill(cmbProductCategory3, ProductCategoryGroupTable.GetFillComboBoxData("product_category3"), "상품그룹2", m_cfgForm.GetValue("상품출고리스트_상품그룹2", "-1"));

            // The office starts on the user's own office, and the storehouse list is loaded for
            // that office with the user's storehouse preselected.
            FillComboBoxUtil.Fill(cmbOffice, OfficesTable.GetFillComboBoxData(false), FillComboBoxUtil.TopItemType.ALL, GVar.LoginUser.OfficeCode);
            FillComboBoxUtil.Fill(cmbStoreHouses, StoreHousesTable.GetFillComboBoxData(GVar.LoginUser.OfficeCode, ""), FillComboBoxUtil.TopItemType.ALL, GVar.LoginUser.StoreHouseCode);
            // The load-place list follows the office and storehouse that were just preselected.
            InitLoadPlace(cmbOffice.SelectedValue, cmbStoreHouses.SelectedValue);

            if (!GVar.LoginUser.IsAdmin)
            {
                // Users who are not admins cannot change the office, so they query only their own
                // office.
                cmbOffice.IsEnabled = false;
            }

            m_parm_cust = new CustomersFindWindow.Params("");
            // Relies on cmbOffice having a selection whose text parses as an integer.
            m_parm_cust.Ocode = int.Parse(cmbOffice.SelectedValue.ToString());
            m_parm_cust.IsAllowMultiSelect = true;
            m_parm_cust.BizMode = BizMode.SALE;
            fbCustomersBuy.Parms = m_parm_cust;

            InitSpread();

            // The project search panel is shown and m_parm is created only when the project add-on
            // is on.
            if (GVar.ConfigDB.AddonProjectManage == true)
            {
                m_parm = new ProjectFindWindow.Params("");
                m_parm.Ocode = GVar.LoginUser.OfficeCode;
                pnlFbProject.Visibility = Visibility.Visible;
            }
            else
            {
                pnlFbProject.Visibility = Visibility.Collapsed;
            }

            return true;
        }

        private void InitSpread()
        {
            dataGrid1.SetMjStyle(m_cfgGrid, this);

            // Quantities use the configured number of decimals, and a total for out_qty is shown
            // in the summary row.
            dataGrid1.SetColumnTypeNumber("out_qty", GVar.ConfigDB.OptQtyDecNum, false, false, true);
            dataGrid1.AddTotalSummary("out_qty", GVar.ConfigDB.OptQtyDecNum);

            
            // The box and piece columns are shown, printed and offered in the column chooser only
            // when box units are in use.
            if (GVar.IsBoxUse)
            {
                this.dataGrid1.Columns["box_qty"].Visible = true;
                this.dataGrid1.Columns["box_qty"].AllowPrinting = true;
                this.dataGrid1.Columns["box_qty"].ShowInColumnChooser = true;

                this.dataGrid1.Columns["piece_qty"].Visible = true;
                this.dataGrid1.Columns["piece_qty"].AllowPrinting = true;
                this.dataGrid1.Columns["piece_qty"].ShowInColumnChooser = true;
            }
            else
            {
                this.dataGrid1.Columns["box_qty"].Visible = false;
                this.dataGrid1.Columns["box_qty"].AllowPrinting = false;
                this.dataGrid1.Columns["box_qty"].ShowInColumnChooser = false;

                this.dataGrid1.Columns["piece_qty"].Visible = false;
                this.dataGrid1.Columns["piece_qty"].AllowPrinting = false;
                this.dataGrid1.Columns["piece_qty"].ShowInColumnChooser = false;
            }

            // Box and piece counts are whole numbers, so they are shown with no decimals.
            dataGrid1.SetColumnTypeNumber("box_qty", 0, false, false, true);
            dataGrid1.SetColumnTypeNumber("piece_qty", 0, false, false, true);
            
        }

        /// <summary>
        /// A null or zero office or storehouse code adds no filter. For example, ocode 3 and scode
        /// 0 give SELECT DISTINCT loadplace FROM product_loadplace WHERE 1=1 AND ocode = 3 AND
        /// loadplace &lt;&gt; '' ORDER BY loadplace.
        /// </summary>
        private void InitLoadPlace(object _ocode, object _scode)
        {
            int ocode = 0;
            int scode = 0;

            if (_ocode != null)
            {
                ocode = int.Parse(_ocode.ToString());
            }
             
            if (_scode != null)
            {
                scode = int.Parse(_scode.ToString());
            }

            string strSql = string.Empty;
            strSql = "SELECT DISTINCT loadplace FROM product_loadplace ";
            strSql += " WHERE 1=1 ";

            if(ocode > 0)
                strSql += " AND ocode = " + ocode;
            

            strSql += " AND loadplace <> '' ";
            

            if (scode > 0)
                strSql += " AND scode = " + scode;

            strSql += " ORDER BY loadplace ";

            // The list is cleared before the query, so if the reader cannot be opened or throws,
            // the combo stays empty with no blank entry.
            cmbLoadPlace.Items.Clear();

            DbDataReader dr = null;
            try
            {
                if (!GVar.Db.ExecuteReader(strSql, out dr, true))
                    return;
                else
                {
                    // The leading blank entry lets the user pick no load place, and RefreshSheet
                    // skips the load-place filter when the text is empty.
                    cmbLoadPlace.Items.Add("");
                    while (dr.Read())
                    {
                        cmbLoadPlace.Items.Add(dr["loadplace"].ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                GMod.ExceptionCommon(ex);
                return;
            }
            finally
            {
                // The reader is disposed on every path, including the early return and the error
                // path.
                if (dr != null)
                    dr.Dispose();

                
            }
        }

        private void RefreshSheet(bool isSkipMsgBox = false)
        {
            string strSql = string.Empty;

            // Grouping by sd.midx and sd.seq gives one row per sale detail line. MIN(pl.loadplace)
            // picks a single load place when a product has several load-place rows.
            strSql += " SELECT sm.ccode as cust_code, c.comp_alias as cust_name, pc.name as prod_cate_name, pc2.name as prod_cate_name2, pc3.name as prod_cate_name3, MIN(pl.loadplace) AS loadplace_min";
            strSql += ", pm.unit, sd.pcode, sd.pname, sd.pnorm as norm, sd.scode, sh.name as storehouse, pm.packqty, sd.qty as out_qty, sd.remarks,";
            // box_qty is the number of whole packs and piece_qty the remainder. For example, qty
            // 25 with packqty 12 gives 2 boxes and 1 piece. When packqty is 0, both are 0, so
            // there is no division by zero.
            strSql += " IIF(pm.packqty=0, 0, FIX(sd.qty/pm.packqty)) as box_qty, IIF(pm.packqty=0, 0, sd.qty MOD pm.packqty) as piece_qty";
            strSql += " FROM sale_m as sm";
            strSql += " INNER JOIN sale_d as sd on (sm.midx = sd.midx)";
            strSql += " INNER JOIN product_m as pm on (sd.pcode = pm.code)";
            strSql += " INNER JOIN product_d as pd on (pm.code = pd.pcode)";
            strSql += " INNER JOIN product_category as pc on (pm.prod_cate_code = pc.code)";
            strSql += " INNER JOIN product_category2 as pc2 on (pm.prod_cate_code2 = pc2.code)";
            strSql += " INNER JOIN product_category3 as pc3 on (pm.prod_cate_code3 = pc3.code)";
            strSql += " INNER JOIN storehouses as sh on (sd.scode = sh.code)";
            strSql += " INNER JOIN customers as c on (sm.ccode = c.code)";
            
            // When a storehouse is chosen, only that storehouse's load-place rows are joined.
            // Otherwise load places from every storehouse of the product's office can match.
            if (cmbStoreHouses.SelectedIndex > 0)
            {
                strSql += " LEFT JOIN product_loadplace AS pl ON (pd.pcode = pl.pcode AND pd.ocode = pl.ocode AND pl.scode = " + cmbStoreHouses.SelectedValue + ")";
            }
            else
            {
                strSql += " LEFT JOIN product_loadplace AS pl ON pd.pcode = pl.pcode AND pd.ocode = pl.ocode";
            }
            

            // Dates are written as # literals, and BETWEEN includes both the first and the last
            // day.
            strSql += string.Format(" WHERE sm.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#", dtpDate.Text1, dtpDate.Text2);

            
            // A multi-select result is added right after "sm.ccode" with no operator, so the
            // string must carry its own comparison. A single code is used only when no
            // multi-select result is set.
            if(fbCustomersBuy.ResultMutiCode == "" || fbCustomersBuy.ResultMutiCode == null)
            {
                if (!fbCustomersBuy.Code.Equals(string.Empty) && fbCustomersBuy.Code != null)
                    strSql += string.Format(" AND sm.ccode = {0}", fbCustomersBuy.Code);
            }
            else
            {
                strSql += string.Format(" AND sm.ccode {0}", fbCustomersBuy.ResultMutiCode);
            }

            
          
            // Because && binds tighter than ||, the project filter is added when a single customer
            // code is set or a non-empty multi-code is set.
            if (fbCustomersBuy.Code != string.Empty || fbCustomersBuy.ResultMutiCode != "" && fbCustomersBuy.ResultMutiCode != null)
            {
                if (fbProject.Code != string.Empty)
                    strSql = strSql + " AND sd.gcode = " + fbProject.Code;
            }
                

            if (cmbOffice.SelectedIndex > 0)
                strSql += " AND sm.ocode = " + cmbOffice.SelectedValue;

            if (cmbStoreHouses.SelectedIndex > 0)
                strSql += " AND sd.scode = " + cmbStoreHouses.SelectedValue;

            // A product code above zero takes over from the name and the top category. Otherwise
            // the name is matched with LIKE with quotes doubled and no wildcards added, and the
            // category matches every pc.code2 that starts with the selected value.
            if (GMod.ConvertToInt(fbProduct.Code) > 0)
            {
                strSql = strSql + " AND sd.pcode = " + fbProduct.Code;
            }
            else
            {
                if (fbProduct.Text != string.Empty)
                    strSql = strSql + " AND pm.name LIKE '" + fbProduct.Text.Replace("'", "''") + "'";

                if (cmbProductCategory.SelectedIndex > 0)
                    strSql += " AND pc.code2 LIKE '" + cmbProductCategory.SelectedValue + "%'";
            }

            // SelectedIndex 0 is the top item filled at load, so no filter is added for it.
            if (cmbProductCategory2.SelectedIndex > 0)
                strSql += " AND pm.prod_cate_code2 = " + cmbProductCategory2.SelectedValue;

            if (cmbProductCategory3.SelectedIndex > 0)
                strSql += " AND pm.prod_cate_code3 = " + cmbProductCategory3.SelectedValue;
              
            // Filters on the joined load-place row and uses the combo's text, with single quotes
            // doubled.
            if(cmbLoadPlace.Text != string.Empty)
                strSql += " AND pl.loadplace = '" + cmbLoadPlace.Text.Replace("'", "''") + "'";
            
            strSql += " GROUP BY sm.ccode, pc.name, sd.midx, sd.seq";
            strSql += ", c.comp_alias, pc.name, pc2.name, pc3.name, pm.unit, sd.pcode";
            strSql += ", sd.pname,sd.pnorm, sd.scode, sh.name, pm.packqty, sd.qty, sd.remarks";
            

            try
            {
                // If the query throws, the method returns and leaves the previous table and grid
                // as they were.
                m_dtTable = GVar.Db.GetDataTable(strSql, true, false);
            }
            catch (Exception ex)
            {
                GMod.ExceptionCommon(ex);
                return;
            }

            // An empty result shows a floating message, but the empty table is still bound, so the
            // grid is cleared.
            if (m_dtTable.Rows.Count == 0)
                FloatMsg.Show(Properties.Resources.MSG_ROWS_ZERO);

            GVar.Db.CreateTablePrimaryKey(m_dtTable, "nidx");
            dataGrid1.ItemsSource = m_dtTable;

            dataGrid1.Focus();

            Cursor = Cursors.Arrow;
        }
        
        private void btnProduct_Click(object sender, RoutedEventArgs e)
        {
            

            // The chosen category's Code2_Sub_Result selects the matching entry in
            // cmbProductCategory, and the grid is cleared to match the new filter.
            ProductCategoryPopUpWindow frm = new ProductCategoryPopUpWindow(ProductCategoryPopUpWindow.ProductType.SEARCH);
            frm.Owner = this.Owner;
            if (frm.ShowDialog()==true)
            {
                
                cmbProductCategory.SelectedValue = frm.Code2_Sub_Result;
                 dataGrid1.ItemsSource = null;
            }
            
        }

        private void fbProduct_AfterFind(object sender, bool succ)
        {
            dataGrid1.ItemsSource = null;
        }

        private void cmbProductCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0)
                return;
        }

        private void cmbProductCategory2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Events with no removed item are skipped, so the first selection made while filling
            // does not overwrite the saved setting.
            if (e.RemovedItems.Count == 0)
                return;

            if (cmbProductCategory2.SelectedValue != null)
                m_cfgForm.SetValue("상품출고리스트_상품그룹1", cmbProductCategory2.SelectedValue.ToString());
            else
                m_cfgForm.SetValue("상품출고리스트_상품그룹1", m_cfgForm.GetValue("상품출고리스트_상품그룹1", "-1"));
        }

        private void cmbProductCategory3_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0)
                return;

            if (cmbProductCategory3.SelectedValue != null)
                m_cfgForm.SetValue("상품출고리스트_상품그룹2", cmbProductCategory3.SelectedValue.ToString());
            else
                m_cfgForm.SetValue("상품출고리스트_상품그룹2", m_cfgForm.GetValue("상품출고리스트_상품그룹2", "-1"));
        }

        private void cmbOffice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The first selection made while filling is skipped, so this runs only on a real
            // change of office.
            if (e.RemovedItems.Count == 0)
                return;

            dataGrid1.ItemsSource = null;

            // Casts SelectedValue straight to int, so the office combo's values must be boxed
            // integers.
            int Ocode = (int)cmbOffice.SelectedValue;
            // The storehouse list is refilled for the new office, still preferring the user's
            // storehouse. The load places are then reloaded for that pair.
            FillComboBoxUtil.Fill(cmbStoreHouses, StoreHousesTable.GetFillComboBoxData(Ocode, ""), FillComboBoxUtil.TopItemType.ALL, GVar.LoginUser.StoreHouseCode);

            InitLoadPlace((int)cmbOffice.SelectedValue, (int)cmbStoreHouses.SelectedValue);

            // The customer search is moved to the new office by changing the shared params and
            // assigning them again.
            m_parm_cust.Ocode = Ocode;
            fbCustomersBuy.Parms = m_parm_cust;

        }

        private void cmbStoreHouses_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0)
                return;

            dataGrid1.ItemsSource = null;
        }

        private void cmbLoadPlace_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0)
                return;

            dataGrid1.ItemsSource = null;
        }

        private void MdiChildCommon_ContentRendered(object sender, EventArgs e)
        {
            // A user without view rights has the form closed as soon as it is shown. Otherwise
            // focus goes to the product search.
            if (!GVar.Auth.CheckAuth(this.GetType().Name, AuthorityType.VIEW_OR_USE, false, true, true))
            {
                Close();
                return;
            }

            fbProduct.Focus();
        }


        private void fbCustomersBuy_AfterFind(object sender, bool succ)
        {
            // After a customer is found, any chosen project is cleared and the project search is
            // limited to that customer by its parsed code. A failed find resets the customer to 0.
            if (succ == true)
            {
                if (m_parm != null)
                {
                    fbProject.ClearTextAndCode();
                    m_parm.CCode = Int32.Parse(fbCustomersBuy.Code);
                    fbProject.Parms = m_parm;
                }
            }
            else
            {
                if (m_parm != null)
                {
                    fbProject.ClearTextAndCode();
                    m_parm.CCode = 0;
                    fbProject.Parms = m_parm;
                }
            }
        }

    }

}
