/*
 * Shows a sales or purchase report per product, where set products are broken down into their
 * component products. The constructor uses the BizMode to choose the buy or sale table names and
 * the title. On load, InitControls fills the filter controls from the saved form config.
 * RefreshSheet builds a two-part UNION ALL query that shares one WHERE fragment, loads it into
 * m_dtTable, adds per-product subtotal rows, fills in their derived fields and binds the table to
 * the grid. Selection handlers either clear the grid so stale results are not shown, or write the
 * chosen filter back to m_cfgForm under the keys InitControls reads.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data;

using MjLib;
using MjWpfForms;
using MjWpfControls;
using J3Main.Modules;
using J3Main.DbObject;

using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SqlClient;

using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Printing;
using DevExpress.XtraReports.UI;


namespace J3Main
{
	/// <summary>
	/// 세트별매출현황을 표시하는 화면
	/// </summary>
	[DesignTimeVisible(false)]
	public partial class ProductSetReportUC : MdiChildCommon
    {
        #region 전역변수
        /// <summary>
        /// Result of the last query, including the subtotal rows added in RefreshSheet; it becomes
        /// the grid's ItemsSource only after those rows are filled in.
        /// </summary>
        private DataTable m_dtTable;

        private IConfigManager m_cfgForm;	// 설정값 
        private IConfigManager m_cfgGrid;	// 그리드설정값
        /// <summary>
        /// Chooses buy or sale tables and title, and is also passed to the customer finder, the
        /// authority check and the background setup.
        /// </summary>
        private BizMode m_bizMode;

        private string m_TableName_M;	// 매출(m) 테이블명
        private string m_TableName_D;   // 매출(d) 테이블명
        private string m_TableName_Set; // 매출(d_set) 테이블명

        /// <summary>
        /// Stays null unless the project add-on is enabled in InitControls;
        /// fbCustomersBuy_AfterFind checks for null before using it.
        /// </summary>
        private ProjectFindWindow.Params m_parm;
        /// <summary>
        /// Shared with fbCustomersBuy; cmbOffice_SelectionChanged updates its Ocode and assigns it
        /// again so the finder sees the new office.
        /// </summary>
        private CustomersFindWindow.Params m_parm_cust;

        #endregion

        #region 초기화
//---------------------------------------------------------------------------
        // 생성자
        public ProductSetReportUC(BizMode _bizmode)
		{
			InitializeComponent();

			// The grid config is looked up by the form config's ID, so the form config must be
			// loaded first.
			m_cfgForm = GMod.GetUserConfig(this.GetType().Name, BizConfigLocation.UserConfig);  // 설정값 초기화
			m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());

			m_bizMode = _bizmode;
			// Gives the buy and sale instances of this screen distinct names.
			this.Name = m_bizMode.ToString();

			// Any mode other than BUY uses the sale tables.
			if( m_bizMode == BizMode.BUY )
            {
                m_TableName_M = "buy_m";
				m_TableName_D = "buy_d";
                m_TableName_Set = "buy_d_set";
				Title = "세트별 매입현황";
			}
			else
			{
                m_TableName_M = "sale_m";
                m_TableName_D = "sale_d";
                m_TableName_Set = "sale_d_set";
                Title = "세트별 매출현황";
            }
        }
//---------------------------------------------------------------------------
		// 최초 로드시에만 실행되는 초기화
		private void MdiChildCommon_Loaded(object sender, RoutedEventArgs e)
		{
			// If the common load step fails, the screen closes before any filter is filled.
			if( ! InitControls() ) this.Close();  // 컨트롤 초기화
		}
//---------------------------------------------------------------------------
        // 화면 종료시, 설정 저장작업
		private void MdiChildCommon_Closing(object sender, DevExpress.Xpf.Docking.Base.ItemCancelEventArgs e)
		{
			// Form values written through SetValue by the selection handlers live in m_cfgForm,
			// which is handed to the common closing step here.
			ClosingCommon(m_cfgForm);
			this.dataGrid1.MjSaveLayout();
		}
//---------------------------------------------------------------------------
        // F5 : 조회, F7 : 인쇄, F8 : 엑셀
		private void MdiChildCommon_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			// Each key acts only with no modifier held, and goes through PerformClick so it
			// behaves exactly like clicking the button.
			switch( e.Key )
			{
			case Key.F5:
				if( e.KeyboardDevice.Modifiers == ModifierKeys.None )  
					ControlsUtil.PerformClick(btnQuery);
				break;
            case Key.F8:
                if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    ControlsUtil.PerformClick(btnExcel);
                break;
            case Key.F7:
                if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    ControlsUtil.PerformClick(btnPrint);
                break;
			}
		}
//---------------------------------------------------------------------------
        #endregion

//=============================================================================
        #region 버튼 클릭 이벤트
//---------------------------------------------------------------------------
        // 인쇄
        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            // The header text is built from the filter controls as they are at print time, not
            // from the values used by the last query.
            string txtHeader = string.Empty;
            MjDataGridPrintContent printContent = new MjDataGridPrintContent();

            printContent.Header.Title = this.Title;
            printContent.Header.LeftText = GVar.LoginUser.OfficeName;

            txtHeader = "( 검색기간: " + this.dtpDate.SelectedDate1.ToShortDateString() + " ~ " + this.dtpDate.SelectedDate2.ToShortDateString();
            // The project name is added only when a customer is chosen; the employee is shown only
            // when no customer is chosen.
            if (this.fbCustomersBuy.Code != string.Empty)
            {
                txtHeader += ", 거래처: " + this.fbCustomersBuy.Text;
                if (this.fbProject.Code != string.Empty)
                {
                    txtHeader += "(" + this.fbProject.Text + ")";
                }
            }
            else
            {
                if (this.fbEmployees.Code != string.Empty)
                {
                    txtHeader += ", 담당자: " + this.fbEmployees.Text;
                }
            }
            // Index 0 is the ALL top item, so only a specific store house is printed.
            if (this.cmbStoreHouses.SelectedIndex > 0)
            {
                txtHeader += ", 창고 : " + this.cmbStoreHouses.Text;
            }
            txtHeader += " )";

            printContent.Header.CenterText = txtHeader;

            // 페이지 방향
            printContent.IsLandscape = true;

            /// 그리드 + 인쇄양식
            this.dataGrid1.PrintDialog(printContent, false);
        }
//---------------------------------------------------------------------------
        // 엑셀
        private void btnExcel_Click(object sender, RoutedEventArgs e)
        {
            GMod.ExportToExcel(this.dataGrid1);
        }
//---------------------------------------------------------------------------
		// 조회
		private void btnQuery_Click(object sender, RoutedEventArgs e)
		{
			RefreshSheet(false);
		}
//---------------------------------------------------------------------------
		// 마감
		private void btnClose_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}
        #endregion

//=============================================================================
//=============================================================================
		#region Event
//---------------------------------------------------------------------------
		// 조회 실행
		private void searchManageBox_Query(object sender, EventArgs e)
		{
			// Sends the search box's query through the query button so the same path runs.
			ControlsUtil.PerformClick(btnQuery);
		}
//---------------------------------------------------------------------------
		// 추가내용 폼로드 시 같이 호출
        private bool InitControls()
        {
            // 폼 초기화
            if (!LoadedCommon(m_cfgForm)) return false;

            // 인자를 받지 않고 노멀하게 잡힐 떄는 로그인 사용자 기준으로 본다.
            FillComboBoxUtil.Fill(this.cmbOffice,
				OfficesTable.GetFillComboBoxData(false), 
				FillComboBoxUtil.TopItemType.ALL, GVar.LoginUser.OfficeCode);
            // Non-admin users are kept on their login office because the combo stays at the value
            // passed to Fill above.
            if (!GVar.LoginUser.IsAdmin) this.cmbOffice.IsEnabled = false;

            // Each category combo restores its last saved value, defaulting to "-1" when nothing
            // is stored.
            FillComboBoxUtil.Fill(this.cmbCustomerCategory,
                CustomerCategoryTable.GetFillComboBoxData("customer_category"), "분류1",
                m_cfgForm.GetValue("세트별매출현황_분류1", "-1"));

            FillComboBoxUtil.Fill(this.cmbCustomerCategory2,
                CustomerCategoryTable.GetFillComboBoxData("customer_category2"), "분류2",
                m_cfgForm.GetValue("세트별매출현황_분류2", "-1"));

            FillComboBoxUtil.Fill(this.cmbCustomerCategory3,
                CustomerCategoryTable.GetFillComboBoxData("customer_category3"), "분류3",
                m_cfgForm.GetValue("세트별매출현황_분류3", "-1"));

            FillComboBoxUtil.Fill(this.cmbStoreHouses,
                StoreHousesTable.GetFillComboBoxData(GVar.LoginUser.OfficeCode), FillComboBoxUtil.TopItemType.ALL, GVar.LoginUser.StoreHouseCode);

            // Index 0 filters by the customer's charge_code and 1 by the detail row's charge_code
            // in RefreshSheet.
            List<KeyValuePair<int, string>> cmbUserTypeData = new List<KeyValuePair<int, string>>();
            cmbUserTypeData.Add(new KeyValuePair<int, string>(0, "담당:"));
            cmbUserTypeData.Add(new KeyValuePair<int, string>(1, "실적:"));
            this.CmbUserType.ItemsSource = cmbUserTypeData;
            this.CmbUserType.SelectedIndex = this.cmbOrderBY.SelectedIndex = int.Parse(m_cfgForm.GetValue("세트별매출현황_담당구분", "0"));

            // RefreshSheet reads only SelectedIndex: 0 applies no filter, 1 keeps rows with qty >=
            // 0 and 2 keeps rows with qty < 0; the pair keys are not used.
            List<KeyValuePair<int, string>> returnData = new List<KeyValuePair<int, string>>();
            returnData.Add(new KeyValuePair<int, string>(0, "반품포함"));
            returnData.Add(new KeyValuePair<int, string>(1, "반품제외"));
            returnData.Add(new KeyValuePair<int, string>(1, "반품만"));
            this.cmbReturn.ItemsSource = returnData;
            this.cmbReturn.SelectedIndex = int.Parse(m_cfgForm.GetValue("세트별매출현황_반품구분", "0"));

            List<KeyValuePair<int, string>> orderData = new List<KeyValuePair<int, string>>();

            orderData.Add(new KeyValuePair<int, string>(0, "품명순"));
            orderData.Add(new KeyValuePair<int, string>(1, "코드순"));
            this.cmbOrderBY.ItemsSource = orderData;
            
            this.cmbOrderBY.SelectedIndex = int.Parse(m_cfgForm.GetValue("세트별매출현황_정렬", "0"));
            // bool.Parse expects the stored text to be "True" or "False"; that is the form
            // checkShowCurQty_Click writes.
            this.checkShowCurQty.IsChecked = bool.Parse(m_cfgForm.GetValue("세트별매출현황_현재고보기", false.ToString()));

            m_parm_cust = new CustomersFindWindow.Params("");
            // Needs cmbOffice to have a selected value after Fill; the customer finder starts out
            // limited to that office.
            m_parm_cust.Ocode = int.Parse(this.cmbOffice.SelectedValue.ToString());
            m_parm_cust.BizMode = m_bizMode;
            m_parm_cust.IsAllowMultiSelect = true;
            this.fbCustomersBuy.Parms = m_parm_cust;

            // The project finder panel and m_parm exist only when the project add-on is enabled.
            if (GVar.ConfigDB.AddonProjectManage)
            {
                m_parm = new ProjectFindWindow.Params("");
                m_parm.Ocode = GVar.LoginUser.OfficeCode;
                this.pnlFbProject.Visibility = Visibility.Visible;
            }
            else
            {
                this.pnlFbProject.Visibility = Visibility.Collapsed;
            }

            // The grid is styled after the filters are set up and before the background is
            // applied.
            InitSpread();

            // 매출,매입폼 배경 이미지 셋팅
            ControlsUtil.SetDocumentPanelBackground(this.backPanel, m_bizMode, true);

            return true;
        }
//---------------------------------------------------------------------------
        // 그리드 초기화
		private void InitSpread()
		{
            this.dataGrid1.SetMjStyle(m_cfgGrid, this, MjDataGrid.MjDataGridStyle.AutoAll, MjDataGrid.CustomSummaryType.None);

            // 옵션 자리수 적용
            this.dataGrid1.SetColumnTypeNumber("unitqty", GVar.ConfigDB.OptQtyDecNum);
            // Quantity, price and amount columns each take their decimal places from the matching
            // global option.
            this.dataGrid1.SetColumnTypeNumber("sale_qty", GVar.ConfigDB.OptQtyDecNum);
            this.dataGrid1.SetColumnTypeNumber("avg_price", GVar.ConfigDB.OptPriceDecNum);
            this.dataGrid1.SetColumnTypeNumber("amount", GVar.ConfigDB.OptAmtDecNum);
		}
//---------------------------------------------------------------------------
        // 세트별 집계표를 생성
		private void RefreshSheet(bool isSkipMsgBox = false)
		{
			// addWhere collects every filter that is shared by both halves of the UNION; the
			// product filter is added per half because each half uses a different product column.
			string sql = string.Empty;
			string addWhere = string.Empty;
			string order = string.Empty;

            // Gets one "(" for each active category filter, to pair with the ")" that closes each
            // extra category join. For example, with categories 1 and 3 selected, "((" is
            // prepended and two joins are appended, each ending in ")".
            string catefrom = string.Empty;

            if (this.cmbCustomerCategory.SelectedIndex > 0) catefrom += "(";
            if (this.cmbCustomerCategory2.SelectedIndex > 0) catefrom += "(";
            if (this.cmbCustomerCategory3.SelectedIndex > 0) catefrom += "(";

            // Clearing the grid first means that on a failed or empty query the grid stays empty.
            this.dataGrid1.ItemsSource = null;

            // 일자
			addWhere += string.Format(" AND s.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#",
											this.dtpDate.Text1, this.dtpDate.Text2);
			// 사업장
			if ( this.cmbOffice.SelectedIndex > 0 )
			{
				// Filters by the office on the header row.
				addWhere += " AND s.ocode = " + this.cmbOffice.SelectedValue;
			}
			// 거래처
            if (this.fbCustomersBuy.ResultMutiCode == "" || this.fbCustomersBuy.ResultMutiCode == null)
            {
                if (this.fbCustomersBuy.Code.Equals(string.Empty) == false && this.fbCustomersBuy.Code != null)
                {
                    addWhere += string.Format(" AND s.ccode = {0}", this.fbCustomersBuy.Code);
                }
            }
            else
            {
                addWhere += string.Format(" AND s.ccode {0}", this.fbCustomersBuy.ResultMutiCode);
            }

			// With no customer chosen, the office also limits the customer's own office; with a
			// customer chosen, the project filter on sd.gcode applies instead.
			if( this.fbCustomersBuy.Code == string.Empty &&
                (this.fbCustomersBuy.ResultMutiCode == "" || this.fbCustomersBuy.ResultMutiCode == null) )  // 특정거래처를 선택하지 않은 경우
            {
                if (this.cmbOffice.SelectedIndex > 0)
                {
                    addWhere += " AND c.ocode = " + this.cmbOffice.SelectedValue;
                }
			}
            else
            {
                if (this.fbProject.Code != string.Empty)
                {
                    addWhere += " AND sd.gcode = " + this.fbProject.Code;
                }
            }
			// Index 0 is the top item, so a category filter is added only for a real category.
			if (this.cmbCustomerCategory.SelectedIndex > 0)
			{
                addWhere += " AND c.cust_cate_code = " + this.cmbCustomerCategory.SelectedValue;
			}
			if (this.cmbCustomerCategory2.SelectedIndex > 0)
			{
                addWhere += " AND c.cust_cate2_code = " + this.cmbCustomerCategory2.SelectedValue;
			}
            if (this.cmbCustomerCategory3.SelectedIndex > 0)
            {
                addWhere += " AND c.cust_cate3_code = " + this.cmbCustomerCategory3.SelectedValue;
            }
			// 창고
			if ( this.cmbStoreHouses.SelectedIndex > 0 )
			{
				addWhere += " AND sd.scode = " + this.cmbStoreHouses.SelectedValue;
			}
			// 담당자/실적자
			if ( this.fbEmployees.Code != string.Empty )
			{
                // Index 0 matches the customer's assigned employee, and any other index matches
                // the employee on the detail row.
                if (this.CmbUserType.SelectedIndex == 0)
                {
                    addWhere += " AND c.charge_code = " + this.fbEmployees.Code;

                }
                else
                {
                    addWhere += " AND sd.charge_code = " + this.fbEmployees.Code;
                }
			}
			// 반품구분
			if(this.cmbReturn.SelectedIndex == 1)
			{
				// The return filter works on the sign of the detail quantity: zero counts as a
				// sale.
				addWhere += " AND sd.qty >= 0";
			}
			else if (this.cmbReturn.SelectedIndex == 2)
			{
                addWhere += " AND sd.qty < 0";
			}

            // 주소
			if( this.txtCustAddr.Text != string.Empty)
			{
				// Single quotes are doubled so that a quote in the text does not end the SQL
				// literal; the text is matched against either address column.
				string custAddr = this.txtCustAddr.Text.Replace("'", "''");
				addWhere += 
					" AND (c.addr_m LIKE '%" + custAddr + "%' OR " +
					"c.addr_d LIKE '%" + custAddr + "%')";
			}

			// The ORDER BY is added once after both halves; cate is the last key, so for equal
			// name and code, single-product rows (0) come before set-component rows (1).
			if (this.cmbOrderBY.SelectedIndex == 0)      // 품명순
			{
                order = " ORDER BY pname, pcode, cate";
			}
			else
			{
                order = " ORDER BY pcode, pname, cate";
			}
		
            // 일반품목
            sql = " SELECT 0 as cate, p.code1 as pcode1, sd.pname, sd.pnorm, sd.pcode, '단품' as set_name, 0 as unitqty, SUM(sd.qty) as sale_qty, SUM(sd.tot_amt) / SUM(sd.qty) as avg_price, SUM(sd.tot_amt) as amount";
            // The three "(" pair with the ")" closing each of the three joins that follow, after
            // any category parentheses.
            sql += " FROM " + catefrom + "(((" + m_TableName_M + " as s";
            sql += " INNER JOIN " + m_TableName_D + " as sd on (s.midx = sd.midx))";
            sql += " INNER JOIN product_m as p on (p.code = sd.pcode))";
            sql += " INNER JOIN customers as c on (c.code = s.ccode))";

            if (this.cmbCustomerCategory.SelectedIndex > 0)
            {
                sql += " INNER JOIN customer_category AS cc1 ON (c.cust_cate_code = cc1.code))";
            }

            if (this.cmbCustomerCategory2.SelectedIndex > 0)
            {
                sql += " INNER JOIN customer_category2 AS cc2 ON (c.cust_cate2_code = cc2.code))";
            }

            if (this.cmbCustomerCategory3.SelectedIndex > 0)
            {
                sql += " INNER JOIN customer_category3 AS cc3 ON (c.cust_cate3_code = cc3.code))";
            }

            // p is the product on the detail row, so this half takes only non-set detail lines.
            sql += " WHERE p.set_yn = 0 " + addWhere;
            // The product filter matches the detail product here and the component product in the
            // set half.
            if (this.fbProduct.Code != string.Empty)
            {
                sql += " AND sd.pcode = " + this.fbProduct.Code;
            }
            sql += " GROUP BY p.code1, sd.pname, sd.pnorm, sd.pcode";

            // 세트상품
            sql += " UNION ALL";
            // The set half takes detail lines whose product is a set and joins their component
            // rows by midx and seq. It groups by component product and unit quantity, prices
            // components at product_d.saleprice rather than at the transaction amount (for
            // example, qty 4 at 500 gives amount 2000 and avg 500), and shows the set's name and
            // spec in set_name.
            sql += " SELECT 1 as cate, p2.code1 as pcode1, p2.name as panme, p2.norm AS pnorm, s_SET.pcode, CONCAT(MAX(sd.pname), ' (', MAX(sd.pnorm), ')') AS set_name, s_SET.unitqty, SUM(s_SET.qty) AS sale_qty, SUM(s_SET.qty * pd2.saleprice) / SUM(s_SET.qty) as avg_price, SUM(s_SET.qty * pd2.saleprice) AS amount";
            // The six "(" pair with the six joins below, each of which ends in ")".
            sql += " FROM " + catefrom + "((((((" + m_TableName_M + " as s";
            sql += " INNER JOIN " + m_TableName_D + " as sd on (s.midx = sd.midx))";
            sql += " INNER JOIN " + m_TableName_Set + " as s_SET on s_SET.midx = s.midx AND s_SET.seq = sd.seq)";   
            sql += " INNER JOIN product_m as p on (p.code = sd.pcode))";
            sql += " INNER JOIN product_m as p2 on (p2.code = s_Set.pcode))";
            // Component prices come from the login user's office, whatever office is chosen in
            // cmbOffice.
            sql += " INNER JOIN product_d as pd2 on (p2.code = pd2.pcode AND pd2.ocode = " + GVar.LoginUser.OfficeCode + "))";
            sql += " INNER JOIN customers as c on (c.code = s.ccode))";

            if (this.cmbCustomerCategory.SelectedIndex > 0)
            {
                sql += " INNER JOIN customer_category AS cc1 ON (c.cust_cate_code = cc1.code))";
            }

            if (this.cmbCustomerCategory2.SelectedIndex > 0)
            {
                sql += " INNER JOIN customer_category2 AS cc2 ON (c.cust_cate2_code = cc2.code))";
            }

            if (this.cmbCustomerCategory3.SelectedIndex > 0)
            {
                sql += " INNER JOIN customer_category3 AS cc3 ON (c.cust_cate3_code = cc3.code))";
            }

            sql += " WHERE p.set_yn = 1 " + addWhere;
            if (this.fbProduct.Code != string.Empty)
            {
                sql += " AND s_SET.pcode = " + this.fbProduct.Code;
            }
            // Because unitqty is a grouping key, the same component used in sets with different
            // unit quantities gives separate rows.
            sql += " GROUP BY p2.code1, p2.name, p2.norm, s_SET.pcode,s_SET.unitqty";

            // The ORDER BY column names resolve against the first SELECT's column names.
            sql += order;

            try
			{
				m_dtTable = GVar.Db.GetDataTable(sql, true, false);
			}
			catch(Exception e)
			{
				// On a query error the exception is handled in common code and the method leaves
				// the grid empty.
				GMod.ExceptionCommon(e,true);
				return;
			}
		
			// With no rows, a message is shown and the cursor is reset; no subtotal rows are
			// added.
			if( this.m_dtTable.Rows.Count == 0 )
			{
				FloatMsg.Show(Properties.Resources.MSG_ROWS_ZERO);
				this.Cursor = Cursors.Arrow;
                return;
			}
            // Groups rows by pcode and sums sale_qty and amount into subtotal rows; the loop below
            // finds them by isSubTotal "1" and reads the row just before each one.
            this.dataGrid1.AddSubTotalRowSingleIndicate(m_dtTable, "pcode", new string[] { "sale_qty", "amount" }, "[소계]", new string[] { "pcode1" });

			// Each subtotal row gets its average price recomputed from the summed totals; for
			// example, amount 12000 over quantity 8 gives 1500. Its name and spec are copied from
			// the row above it.
			for( int i = 0 ; i < this.m_dtTable.Rows.Count ; i++ )
			{
                if (m_dtTable.Rows[i]["isSubTotal"].ToString() == "1")
                {
                    if (this.checkShowCurQty.IsChecked == true)
                    {
                        // Looks up stock for the previous row's product in the selected office and
                        // store house; both SelectedValues are cast to int. The stock is shown in
                        // set_name and also stored in unitqty.
                        double curQty = StockCurrentTable.GetQty(GVar.Db, (int)m_dtTable.Rows[i - 1]["pcode"], (int)this.cmbOffice.SelectedValue, (int)this.cmbStoreHouses.SelectedValue);
                        this.m_dtTable.Rows[i]["set_name"] = "현재고: " + curQty;
                        this.m_dtTable.Rows[i]["unitqty"] = curQty;
                    }
                    // Both totals go through their string form and are parsed as double before
                    // dividing.
                    this.m_dtTable.Rows[i]["avg_price"] = double.Parse(this.m_dtTable.Rows[i]["amount"].ToString()) / double.Parse(this.m_dtTable.Rows[i]["sale_qty"].ToString());
                    
                    this.m_dtTable.Rows[i]["pname"] = this.m_dtTable.Rows[i - 1]["pname"];
                    this.m_dtTable.Rows[i]["pnorm"] = this.m_dtTable.Rows[i - 1]["pnorm"];
                }
			}

			// The table is bound only after the subtotal rows are complete, so the grid shows the
			// final values.
			this.dataGrid1.ItemsSource = this.m_dtTable;

			((FrameworkElement)dataGrid1).Focus();
			FloatMsg.Show(Properties.Resources.MSG_VIEW_SUCC);

			this.Cursor = Cursors.Arrow;
			
		}
//---------------------------------------------------------------------------
        #endregion

        #region 이벤트 관리



        //---------------------------------------------------------------------------
        // 품목선택 버튼
        private void btnProduct_Click(object sender, RoutedEventArgs e)
        {
            // A confirmed popup only clears the grid; the selection is not read here.
            ProductCategoryPopUpWindow frm = new ProductCategoryPopUpWindow(ProductCategoryPopUpWindow.ProductType.SEARCH);
            frm.Owner = this.Owner;
            if (frm.ShowDialog() == true)
            {
                this.dataGrid1.ItemsSource = null;
            }
        }
        //---------------------------------------------------------------------------
        // 품목 FindBox 실행시
        private void fbProduct_AfterFind(object sender, bool succ)
        {
            // Any product find clears the grid so results from the old filter are not shown.
            this.dataGrid1.ItemsSource = null;
        }
        //---------------------------------------------------------------------------
        // 품목분류자 메뉴 Check 시
        private void cmbProductCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0) return;
        }
        //---------------------------------------------------------------------------
        // 사업자가 변경시
        private void cmbOffice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // RemovedItems is empty on the first selection, so the combo fill during InitControls
            // does not run this.
            if (e.RemovedItems.Count == 0) return;
            this.dataGrid1.ItemsSource = null;

            // The cast needs SelectedValue to be an int.
            int oCode = (int)this.cmbOffice.SelectedValue;

            // The store house list is reloaded for the new office, again defaulting to the login
            // user's store house.
            FillComboBoxUtil.Fill(this.cmbStoreHouses,
                StoreHousesTable.GetFillComboBoxData(oCode), FillComboBoxUtil.TopItemType.ALL, GVar.LoginUser.StoreHouseCode);

            // The customer finder is limited to the new office from now on.
            this.m_parm_cust.Ocode = oCode;
            this.fbCustomersBuy.Parms = m_parm_cust;

        }
        //---------------------------------------------------------------------------
        private void cmbStoreHouses_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0) return;
            this.dataGrid1.ItemsSource = null;
        }
        //---------------------------------------------------------------------------
        /// 동적 콘트롤의 포커스는 반드시 화면이 로드된 이벤트에서 처리
        private void MdiChildCommon_ContentRendered(object sender, EventArgs e)
        {
            // Closes the screen when the user lacks view or use permission for this screen in the
            // current mode.
            if (GVar.Auth.CheckAuth(this.GetType().Name,
                                    m_bizMode.ToString(),
                                    AuthorityType.VIEW_OR_USE,
                                    false, true) == false)
            {
                this.Close();
                return;
            }
            this.dtpDate.Focus();
        }




        //---------------------------------------------------------------------------
        // 거래처 FindForm이 변경시
        private void fbCustomersBuy_AfterFind(object sender, bool succ)
        {
            // A successful find clears the project and limits the project finder to the chosen
            // customer; otherwise CCode 0 lets projects be searched without a customer limit.
            if (succ)
            {
                if (this.m_parm != null)
                {
                    this.fbProject.ClearTextAndCode();
                    this.m_parm.CCode = int.Parse(this.fbCustomersBuy.Code);
                    this.fbProject.Parms = m_parm;
                }
            }
            else
            {
                if (this.m_parm != null)
                {
                    // 거래처가 없을때는 거래처 구분없이 프로젝트를 조회한다.
                    this.fbProject.ClearTextAndCode();
                    this.m_parm.CCode = 0;
                    this.fbProject.Parms = m_parm;
                }
            }
        }
        //---------------------------------------------------------------------------
        private void cmbReturn_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0) return;
            // Saves the index under the key InitControls reads on the next load.
            this.m_cfgForm.SetValue("세트별매출현황_반품구분", this.cmbReturn.SelectedIndex.ToString());
        }
        //---------------------------------------------------------------------------
        private void cmbCustomerCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0) return;

            // A null value writes back the already-stored value (or "-1"), so the saved category
            // stays the same.
            if(this.cmbCustomerCategory.SelectedValue != null)
            {
                this.m_cfgForm.SetValue("세트별매출현황_분류1", this.cmbCustomerCategory.SelectedValue.ToString());
            }
            else
            {
                this.m_cfgForm.SetValue("세트별매출현황_분류1", this.m_cfgForm.GetValue("세트별매출현황_분류1", "-1"));
            }
        }
        //---------------------------------------------------------------------------
        private void cmbCustomerCategory2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0) return;

            if (this.cmbCustomerCategory2.SelectedValue != null)
            {
                this.m_cfgForm.SetValue("세트별매출현황_분류2", this.cmbCustomerCategory2.SelectedValue.ToString());
            }
            else
            {
                this.m_cfgForm.SetValue("세트별매출현황_분류2", this.m_cfgForm.GetValue("세트별매출현황_분류2", "-1"));
            }
        }
        //---------------------------------------------------------------------------
        private void cmbCustomerCategory3_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0) return;

            if (this.cmbCustomerCategory3.SelectedValue != null)
            {
                this.m_cfgForm.SetValue("세트별매출현황_분류3", this.cmbCustomerCategory3.SelectedValue.ToString());
            }
            else
            {
                this.m_cfgForm.SetValue("세트별매출현황_분류3", this.m_cfgForm.GetValue("세트별매출현황_분류3", "-1"));
            }
        }
        //---------------------------------------------------------------------------
        private void cmbOrderBY_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0) return;
            this.m_cfgForm.SetValue("세트별매출현황_정렬", this.cmbOrderBY.SelectedIndex.ToString());
        }

        //---------------------------------------------------------------------------
        private void CmbUserType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0) return;
            this.m_cfgForm.SetValue("세트별매출현황_담당구분", this.CmbUserType.SelectedIndex.ToString());
        }
        //---------------------------------------------------------------------------
        private void fbEmployees_AfterFind(object sender, bool succ)
        {
        }
        //---------------------------------------------------------------------------
        private void checkShowCurQty_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is stored as text, which bool.Parse in InitControls reads back.
            this.m_cfgForm.SetValue("세트별매출현황_현재고보기", this.checkShowCurQty.IsChecked.ToString());
        }
#endregion
	}
}
