/*
 * Lists products that had no matching sale in a chosen period, with their prices, optimum
 * quantities, load place and current stock, in a grid that can be printed or exported to Excel.
 * The constructor loads form and grid settings. InitControls fills the filter combos and the
 * customer-finder parameters when the window loads, and RefreshSheet turns the filters into one
 * Jet/Access SQL query whose result is bound to dataGrid1. Product filters pick which products are
 * candidates, while period, office, storehouse, customer and employee filters pick the sales that
 * rule a product out. Changing a filter clears the grid until the next query.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.ComponentModel;

using MjLib;
using DevExpress.Xpf.Grid;
using MjWpfControls;
using MjWpfForms;
using J3Main.DbObject;
using J3Main.Modules;
using J3Main.Properties;

namespace J3Main
{
	[DesignTimeVisible(false)]
	public partial class NonDealProductReportUC : MdiChildCommon
	{
		/// <summary>
		/// Result of the last query, bound to dataGrid1 and given a primary key on product code
		/// after loading.
		/// </summary>
		DataTable m_dtTable;
		IConfigManager m_cfgForm;
		/// <summary>
		/// Grid settings are looked up by the form config's ID, so the constructor creates
		/// m_cfgForm first.
		/// </summary>
		IConfigManager m_cfgGrid;

		/// <summary>
		/// Customer-finder parameters shared by InitControls and cmbOffice_SelectionChanged, which
		/// keeps their office code in step with the office combo.
		/// </summary>
		CustomersFindWindow.Params m_CustParams;

		public NonDealProductReportUC()
		{
			InitializeComponent();

			m_cfgForm = GMod.GetUserConfig(GetType().Name);
			m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());
		}

		private void MdiChildCommon_Loaded(object sender, RoutedEventArgs e)
		{
			// If common loading or the filter setup fails, the window closes before it is used.
			if (InitControls() == false)
			{
				Close();
				return;
			}
		}

		private void MdiChildCommon_Closing(object sender, DevExpress.Xpf.Docking.Base.ItemCancelEventArgs e)
		{
			// Form settings are saved first, then the grid's column layout.
			ClosingCommon(m_cfgForm);
			dataGrid1.MjSaveLayout();
		}

		void MdiChildCommon_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			switch (e.Key)
			{
				case Key.F5:
					// The function keys act only with no modifier held; Shift+F5, for example,
					// returns without querying.
					if (Keyboard.Modifiers != ModifierKeys.None) return;
					ControlsUtil.PerformClick(btnQuery);
					break;

				case Key.F7:
					if (Keyboard.Modifiers != ModifierKeys.None) return;
					ControlsUtil.PerformClick(btnPrint);
					break;

				case Key.F8:
					if (Keyboard.Modifiers != ModifierKeys.None) return;
					ControlsUtil.PerformClick(btnExcel);
					break;
			}
		}

		private void btnPrint_Click(object sender, RoutedEventArgs e)
		{
			MjDataGridPrintContent setup = new MjDataGridPrintContent();

			setup.Header.Title = this.Title;
			setup.Header.LeftText = GVar.LoginUser.OfficeName;
			// The print header shows both ends of the search period taken from the date picker.
			setup.Header.CenterText = "( 검색기간: " + dtpDate.SelectedDate1.ToShortDateString() + " ~ " +
					dtpDate.SelectedDate2.ToShortDateString() + ")";
			setup.IsLandscape = true;

			dataGrid1.PrintDialog(setup);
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
			ControlsUtil.PerformClick(btnQuery);
		}

		bool InitControls()
		{
			if (LoadedCommon(m_cfgForm) == false) return false;

			FillComboBoxUtil.Fill(cmbProductCategory,
				ProductCategoryTable.GetFillComboBoxData(true, -1),
				FillComboBoxUtil.TopItemType.ALL);

            FillComboBoxUtil.Fill(cmbProductGroup1,
                ProductCategoryGroupTable.GetFillComboBoxData("product_category2"),
                "상품그룹1");

            FillComboBoxUtil.Fill(cmbProductGroup2,
                ProductCategoryGroupTable.GetFillComboBoxData("product_category3"),
                "상품그룹2");


			// The office combo preselects the login user's office, and non-admin users cannot
			// change it.
			FillComboBoxUtil.Fill(cmbOffice,
				OfficesTable.GetFillComboBoxData(false),
				FillComboBoxUtil.TopItemType.ALL,
				GVar.LoginUser.OfficeCode);

			if (GVar.LoginUser.IsAdmin == false) cmbOffice.IsEnabled = false;

			// Storehouses start as the login user's office list with the user's own storehouse
			// preselected.
			FillComboBoxUtil.Fill(cmbStoreHouses,
				StoreHousesTable.GetFillComboBoxData(GVar.LoginUser.OfficeCode),
				FillComboBoxUtil.TopItemType.ALL,
				GVar.LoginUser.StoreHouseCode);

			dtpDate.ThisMonth();

			// The customer finder is limited to the selected office, allows multiple picks and
			// works in sale mode.
			m_CustParams = new CustomersFindWindow.Params("");
			m_CustParams.Ocode = int.Parse(cmbOffice.SelectedValue.ToString());
			m_CustParams.IsAllowMultiSelect = true;
			m_CustParams.BizMode = BizMode.SALE ;

			fbCustomersBuy.Parms = m_CustParams;

			InitSpread();

			return true;
		}

		void InitSpread()
		{
			dataGrid1.SetMjStyle(m_cfgGrid, this, MjWpfControls.MjDataGrid.MjDataGridStyle.Print);
			// Quantity and price columns use the decimal places from the database configuration.
			dataGrid1.SetColumnTypeNumber("packqty", GVar.ConfigDB.OptQtyDecNum);
			dataGrid1.SetColumnTypeNumber("min_optimum_qty", GVar.ConfigDB.OptQtyDecNum);
			dataGrid1.SetColumnTypeNumber("max_optimum_qty", GVar.ConfigDB.OptQtyDecNum);
			dataGrid1.SetColumnTypeNumber("cur_qty", GVar.ConfigDB.OptQtyDecNum);

			dataGrid1.SetColumnTypeNumber("buyprice", GVar.ConfigDB.OptPriceDecNum);
			dataGrid1.SetColumnTypeNumber("saleprice", GVar.ConfigDB.OptPriceDecNum);

            // Box and piece columns are shown, printed and offered in the column chooser only when
            // box use is on.
            dataGrid1.Columns["box_qty"].Visible = GVar.IsBoxUse;
            dataGrid1.Columns["box_qty"].AllowPrinting = GVar.IsBoxUse;
            dataGrid1.Columns["box_qty"].ShowInColumnChooser = GVar.IsBoxUse;
            dataGrid1.Columns["piece_qty"].Visible = GVar.IsBoxUse;
            dataGrid1.Columns["piece_qty"].AllowPrinting = GVar.IsBoxUse;
            dataGrid1.Columns["piece_qty"].ShowInColumnChooser = GVar.IsBoxUse;


            dataGrid1.SetColumnTypeNumber("box_qty", 0);
            dataGrid1.SetColumnTypeNumber("piece_qty", 0);

            
            // The buy price column stays visible only for users allowed to see buy prices.
            if (GVar.Auth.IsShowBuyPrice)
            {
                dataGrid1.SetColumnHidden("buyprice", false);
            }
            else
            {
                dataGrid1.SetColumnHidden("buyprice", true);
            }
		}

		/// <summary>
		/// 조회
		/// </summary>
		void RefreshSheet(bool isSkipMsgBox = false)
		{
			// Builds the whole query as text from the current filters, runs it, and binds the
			// result; on a database error the grid keeps its previous contents.
			string sql = string.Empty;
            string sql2 = string.Empty;

            // Jet needs each join nested in parentheses, and each optional group join below closes
            // one, so one extra opening parenthesis is added per selected group; the six fixed
            // ones match the six fixed joins.
            if (cmbProductGroup1.SelectedIndex > 0)
            {
                sql2 += "(";
            }
            if (cmbProductGroup2.SelectedIndex > 0)
            {
                sql2 += "(";
            }
            sql += " SELECT pc.name as prod_cate_name, p.code, p.code1, p.code2, p.pce_bcode1, p.name, p.norm, p.unit, p.packqty, pd.buyprice, ";
			sql += " pd.saleprice, pl.min_optimum_qty, pl.max_optimum_qty, pl.loadplace, SUM(sc.qty) AS cur_qty, c.comp_alias AS cust_buy_name, p.remarks, ";
			// Stock is split into whole packs and leftover pieces; with total 25 and packqty 12,
			// box_qty is 2 and piece_qty 1, and packqty 0 gives 0 for both instead of dividing by
			// zero.
			sql += " IIF(p.packqty = 0, 0, FIX(SUM(sc.qty) / p.packqty)) AS box_qty, IIF(p.packqty = 0, 0, SUM(sc.qty) MOD p.packqty) AS piece_qty";
            // Group name columns are selected only when their group filter is set, matching the
            // optional joins and GROUP BY entries.
            if (cmbProductGroup1.SelectedIndex > 0)
            {
                sql += ", pc2.name AS prodgroup1";
            }
            if (cmbProductGroup2.SelectedIndex > 0)
            {
                sql += ", pc3.name AS prodgroup2";
            }

            sql += " FROM " + sql2 + "((((((product_m AS p";
			sql += " INNER JOIN product_d AS pd ON (p.code = pd.pcode ";
			// Index 0 is the ALL item; product details are still limited to one office, falling
			// back to the login user's office.
			if (cmbOffice.SelectedIndex > 0)
			{
				sql += " AND pd.ocode = " + cmbOffice.SelectedValue;
			}
			else
			{
				sql += " AND pd.ocode = " + GVar.LoginUser.OfficeCode;
			}
			sql += "))";
			sql += " INNER JOIN product_category AS pc ON (p.prod_cate_code = pc.code))";
			sql += " INNER JOIN stock_current AS sc ON (p.code = sc.pcode ";
			// Without an office choice, stock rows from every office are summed into cur_qty.
			if (cmbOffice.SelectedIndex > 0)
			{
				sql += " AND sc.ocode = " + cmbOffice.SelectedValue;
			}
			
			if (cmbStoreHouses.SelectedIndex > 0)
			{
				sql += " AND sc.scode = " + cmbStoreHouses.SelectedValue;
			}
			sql += "))";

			// Load place data always comes from one storehouse: the selected one, or the login
			// user's storehouse when ALL is chosen.
			int iUseScode = 0;
			if (cmbStoreHouses.SelectedIndex > 0)
			{
				iUseScode = int.Parse(cmbStoreHouses.SelectedValue.ToString());
			}
			else
			{
				iUseScode = GVar.LoginUser.StoreHouseCode;
			}
			sql += " LEFT JOIN product_loadplace AS pl ON (pl.pcode = pd.pcode AND pl.ocode = pd.ocode AND pl.scode = " + iUseScode + "))";
            // Sale headers joined with their detail lines form a derived table matched to each
            // product by sale date within the period plus the optional sale filters below.
            sql += " LEFT JOIN (";
            sql += " SELECT sm.*, sd.pcode, sd.scode, sd.charge_code FROM sale_m as sm";
            sql += " INNER JOIN sale_d AS sd ON (sm.midx = sd.midx)";
            sql += " ) as a on (";
            // Jet date literals are delimited with # signs.
            sql += string.Format(" a.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#", dtpDate.Text1, dtpDate.Text2);
            sql += " AND a.pcode = p.code";
            if (cmbOffice.SelectedIndex > 0)
            {
                sql += " AND a.ocode = " + cmbOffice.SelectedValue;
            }
            // A multi-select result is appended straight after a.ccode, so it must carry its own
            // operator; otherwise a single chosen customer is matched by equality.
            if (fbCustomersBuy.ResultMutiCode == "" || fbCustomersBuy.ResultMutiCode == null)
            {
                if (!fbCustomersBuy.Code.Equals(string.Empty) && fbCustomersBuy.Code != null)
                {
                    sql += string.Format(" AND a.ccode = {0}", fbCustomersBuy.Code);
                }
            }
            else
            {
                sql += string.Format(" AND a.ccode {0}", fbCustomersBuy.ResultMutiCode);
            }
            if (cmbStoreHouses.SelectedIndex > 0)
            {
                sql += " AND a.scode = " + cmbStoreHouses.SelectedValue;
            }
            if (fbEmployees.Code != string.Empty)
            {
                sql += " AND a.charge_code = " + fbEmployees.Code;
            }
            sql += "))";
            sql += " LEFT JOIN customers AS c ON (pd.cust_buy_code_d = c.code))";
            if (cmbProductGroup1.SelectedIndex > 0)
            {
                sql += " LEFT JOIN product_category2 AS pc2 ON (p.prod_cate_code2 = pc2.code))";
            }
            if (cmbProductGroup2.SelectedIndex > 0)
            {
                sql += " LEFT JOIN product_category3 AS pc3 ON (p.prod_cate_code3 = pc3.code))";
            }

            // Hidden products are never listed.
            sql += " WHERE p.hidden = 0";
			// A chosen product code overrides the name and category filters; the name is matched
			// with LIKE after doubling single quotes, and the category by prefix of code2.
			if (GMod.ConvertToInt(fbProduct.Code) > 0)
			{
				sql += " AND p.code = " + fbProduct.Code;
			}
			else
			{
				if (fbProduct.Text != string.Empty)
				{
					sql += " AND p.name LIKE '" + fbProduct.Text.Replace("'", "''") + "'";
				}

				if (cmbProductCategory.SelectedIndex > 0)
				{
					sql += " AND pc.code2 LIKE '" + cmbProductCategory.SelectedValue + "%'";
				}
			}
			// Keeps only rows where the left join found no sale line, so a product appears only
			// when nothing in the period matched the sale filters.
			sql += " AND a.midx is NULL";

            if (cmbProductGroup1.SelectedIndex > 0)
            {
                sql += " AND p.prod_cate_code2 = " + cmbProductGroup1.SelectedValue;
            }
            if (cmbProductGroup2.SelectedIndex > 0)
            {
                sql += " AND p.prod_cate_code3 = " + cmbProductGroup2.SelectedValue;
            }

            // Every non-aggregated selected column must appear here, including the optional group
            // names, or the query fails.
            sql += " GROUP BY pc.name, p.code, p.code1, p.code2, p.pce_bcode1, p.name, p.norm, p.unit, p.packqty, pd.buyprice, ";
			sql += " pd.saleprice, pl.min_optimum_qty, pl.max_optimum_qty, pl.loadplace, c.comp_alias, p.remarks";
            if (cmbProductGroup1.SelectedIndex > 0)
            {
                sql += ", pc2.name";
            }
            if (cmbProductGroup2.SelectedIndex > 0)
            {
                sql += ", pc3.name";
            }
            sql += " ORDER BY p.code";

			try
			{
				m_dtTable = GVar.Db.GetDataTable(sql, true, false);
			}
			catch (Exception err)
			{
				GMod.ExceptionCommon(err);
				return;
			}

			// An empty result shows a notice but still binds the empty table, clearing older rows.
			if (m_dtTable.Rows.Count == 0)
			{
				FloatMsg.Show(Properties.Resources.MSG_ROWS_ZERO);
			}

			GVar.Db.CreateTablePrimaryKey(m_dtTable, "code");

			dataGrid1.ItemsSource = m_dtTable;

			dataGrid1.Focus();
		}

		private void btnProduct_Click(object sender, RoutedEventArgs e)
		{
			ProductCategoryPopUpWindow subWin = new ProductCategoryPopUpWindow(ProductCategoryPopUpWindow.ProductType.SEARCH);
			subWin.Owner = Owner;
			bool? result = subWin.ShowDialog();

			// A confirmed category dialog clears the grid, since categories may have changed.
			if ((result == true) && (result != null)) dataGrid1.ItemsSource = null;
		}

		private void fbProduct_AfterFind(object sender, bool succ)
		{
			dataGrid1.ItemsSource = null;
		}

		private void cmbProductCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// No removed items means the first selection made while filling the combo, which
			// should not clear results.
			if (e.RemovedItems.Count == 0) return;
			dataGrid1.ItemsSource = null;
		}

		private void cmbOffice_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (e.RemovedItems.Count == 0) return;
			dataGrid1.ItemsSource = null;

            // The selected value is unboxed as int, so the office list must supply int values.
            int iCode = (int)cmbOffice.SelectedValue;

			// The storehouse list is rebuilt for the new office, and the customer finder is
			// pointed at it.
			FillComboBoxUtil.Fill(cmbStoreHouses,
				StoreHousesTable.GetFillComboBoxData(iCode),
				FillComboBoxUtil.TopItemType.ALL,
				GVar.LoginUser.StoreHouseCode);

			m_CustParams.Ocode = iCode;

			fbCustomersBuy.Parms = m_CustParams;
		}

		private void cmbStoreHouses_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (e.RemovedItems.Count == 0) return;
			dataGrid1.ItemsSource = null;
		}

		private void MdiChildCommon_ContentRendered(object sender, EventArgs e)
		{
			// Closes the window when the user lacks view permission; otherwise focus starts on the
			// period picker.
			if (GVar.Auth.CheckAuth(GetType().Name, AuthorityType.VIEW_OR_USE, false, true, true) == false)
			{
				Close();
				return;
			}
			dtpDate.Focus();
		}

		private void fbCustomersBuy_AfterFind(object sender, bool succ)
		{
			
		}

		private void CmbUserType_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (e.RemovedItems.Count == 0) return;
			dataGrid1.ItemsSource = null;

			// The query reruns at once only when an employee is already chosen.
			if (fbEmployees.Code != string.Empty)
			{
				RefreshSheet();
			}
		}

		private void fbEmployees_AfterFind(object sender, bool succ)
		{
			
		}

		private void btnHelp_Click(object sender, RoutedEventArgs e)
		{
			// Explains to the user that product filters and sale filters play opposite roles, so
			// products without sales are listed.
			MessageBox.Show("※상품, 상품분류, 검색은 거래처에 대한 검색 조건이며\n\n  기간, 실적담당자, 사업장, 창고, 거래처는 매입(매출)에 대한 검색 조건입니다.\n\n  매입(매출)에 대한 검색 조건의 역으로 상품이 검색되는 화면이므로\n\n  착오 없으시기 바랍니다.\n\n\nex) 1월 1일부터 1월 15일까지 거래처명(테스트)로 검색 시\n\n해당기간에 거래처(테스트)의 매입(매출)이 없는 상품이 검색됩니다.", ApplicationDetails.ProductName, MessageBoxButton.OK, MessageBoxImage.Asterisk);
		}

        private void cmbProductGroup1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0) return;
            dataGrid1.ItemsSource = null;
        }

        private void cmbProductGroup2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0) return;
            dataGrid1.ItemsSource = null;
        }
	}
}
