/*
 * Shows the products of one office in a grid and lets the user flip each product's per-office
 * hidden flag (product_d.hidden). The flag can be flipped for one row, for a dragged group of
 * rows, or for every row matching the current filters. DataQuery joins GetSqlSelect with a WHERE
 * built from the filter controls, loads the result into m_dtTable and binds it to dataGrid1;
 * GetSqlUpdate rebuilds the same WHERE for the bulk UPDATE. Single and multi-row edits change the
 * bound DataRow and hand it to m_dbObject.UpdateProductHidden. Filter choices, expander state and
 * the selection rectangle setting persist in m_cfgForm, and InitControls must fill cmbOffice
 * before any query because every SQL statement reads its selected office code.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data;
using System.Windows.Controls.Primitives;

namespace J3Main
{
	public partial class OfficeXProductUC : MdiChildCommon
	{
		/// <summary>
		/// Result of the last DataQuery and the grid's ItemsSource; null until the first query,
		/// disposed and replaced on every re-query, and the source GetDataRow searches by code.
		/// </summary>
		private DataTable m_dtTable = null;

        //
        // 데이터 리스트
        //
        private J3Main.DbObject.ProductTable m_dbObject;

        // 설정
        private MjLib.IConfigManager m_cfgForm;     // 폼 설정 [지점별로]
		/// <summary>
		/// Keyed by m_cfgForm's ID, so the grid layout follows the form configuration rather than
		/// the type name directly.
		/// </summary>
		private MjLib.IConfigManager m_cfgGrid;     // 그리드 설정 [폼별 고유]

		// 검색 설정
		private MjWpfForms.FindSetupWindow m_FindSetupWindow;


		public OfficeXProductUC()
		{
			this.InitializeComponent();
			// Form settings are looked up by the runtime type name, so every key stored through
			// m_cfgForm below (cmbHideData, cmbState, expander1, chkShowRectangle) is shared by
			// all instances of this form.
			m_cfgForm = GMod.GetUserConfig( this.GetType().Name, BizConfigLocation.UserConfig);
			m_cfgGrid = GMod.GetUserGridConfig( m_cfgForm.GetID() );

			m_dbObject = new J3Main.DbObject.ProductTable(GVar.Db);
			// The search setup window gets its own configuration entry, the form ID plus
			// "_FindSetup", so its remembered column choices stay apart from the form's own keys.
			m_FindSetupWindow = new MjWpfForms.FindSetupWindow( GVar.Db.DataBaseKind, GMod.GetUserConfig( m_cfgForm.GetID() + "_FindSetup", BizConfigLocation.UserConfig) );
		}

		private void MdiChildCommon_Loaded( object sender, RoutedEventArgs e )
		{
			// InitControls returns false when LoadedCommon fails, in which case the window is
			// closed.
			if ( !this.InitControls() ) {
				this.Close();
			}
            // The setting is stored as bool.ToString(), so only the exact text "False" (also the
            // default when the key is missing) turns the selection rectangle off; any other stored
            // text turns it on.
            if(m_cfgForm.GetValue("chkShowRectangle", false.ToString()) == false.ToString())
            {
                chkShowRectangle.IsChecked = false;
                dataGridView.ShowSelectionRectangle = false;
            }
            else
            {
                chkShowRectangle.IsChecked = true;
                dataGridView.ShowSelectionRectangle = true;
            }
        }


		private void MdiChildCommon_ContentRendered( object sender, EventArgs e )
		{
			// Permission is checked after rendering; a user without view-or-use rights on this
			// form type has the window closed.
			if ( !GVar.Auth.CheckAuth( this.GetType().Name, J3Main.DbObject.AuthorityType.VIEW_OR_USE, false, true, true ) ) {
				this.Close();
			}
		}

		private void MdiChildCommon_Closing( object sender, DevExpress.Xpf.Docking.Base.ItemCancelEventArgs e )
		{
			// Saves the form settings before the grid layout, and the shared find setup window is
			// closed here because the form created and owns it.
			this.ClosingCommon( m_cfgForm );

			dataGrid1.MjSaveLayout();
			m_FindSetupWindow.Close();
		}

		private void MdiChildCommon_PreviewKeyDown( object sender, KeyEventArgs e )
		{
			// Shortcut keys only fire with no modifier held and go through PerformClick so they
			// run the same handlers as the buttons: F5 query, F7 print, F8 Excel, Escape close; F6
			// is caught but does nothing.
			switch ( e.Key ) {
				case Key.F5:
					if ( Keyboard.Modifiers == ModifierKeys.None ) {
						J3Main.Modules.ControlsUtil.PerformClick( btnQuery );
						e.Handled = true;
					}
					break;
				case Key.F7:
					if ( Keyboard.Modifiers == ModifierKeys.None ) {
						J3Main.Modules.ControlsUtil.PerformClick( btnPrint );
						e.Handled = true;
					}
					break;
				case Key.F8:
					if ( Keyboard.Modifiers == ModifierKeys.None ) {
						J3Main.Modules.ControlsUtil.PerformClick( btnExcel );
						e.Handled = true;
					}
					break;
				case Key.Escape:  // 창닫기
					if(Keyboard.Modifiers == ModifierKeys.None)
					{
						J3Main.Modules.ControlsUtil.PerformClick(btnClose);
						e.Handled = true;
					}
					break;
				case Key.F6:
					break;
			}
        }


		// 출력
		private void btnPrint_Click( object sender, RoutedEventArgs e )
		{
			// Nothing to print before the first query or when it returned no rows.
			if ( m_dtTable == null || m_dtTable.Rows.Count == 0 ) {
				MjLib.MsgBox.ShowExclamation( "인쇄할 내역이 없습니다.", "" );
				return;
			}

			// 프린트 내용
			MjWpfControls.MjDataGridPrintContent printContent = new MjWpfControls.MjDataGridPrintContent();
			printContent.Header.Title = this.Title;
			// The header shows the office name as displayed in cmbOffice, which is the office
			// every row was queried for.
			printContent.Header.LeftText = "사업장 : " + cmbOffice.Text;
			
			printContent.IsLandscape = true;

			dataGrid1.PrintDialog( printContent );
		}


		// EXCEL
		private void btnExcel_Click( object sender, RoutedEventArgs e )
		{
			GMod.ExportToExcel( dataGrid1 );
		}


		private void btnQuery_Click( object sender, RoutedEventArgs e )
		{
			this.DataQuery();
		}

		private void btnClose_Click( object sender, RoutedEventArgs e )
		{
			this.Close();
		}

		private void cmbOffice_SelectionChanged( object sender, SelectionChangedEventArgs e )
		{
			// A first selection (nothing removed), such as the one made while the combo is filled
			// in InitControls, does not start a query; only a change from an earlier item does.
			if ( e.RemovedItems.Count == 0 ) {
				return;
			}
			J3Main.Modules.ControlsUtil.PerformClick( btnQuery );
		}

		private void txtFind_KeyDown( object sender, KeyEventArgs e )
		{
			if ( e.Key == Key.Return ) {
				J3Main.Modules.ControlsUtil.PerformClick( btnQuery );
				e.Handled = true;
			}
		}

		private void btnFindSetup_Click( object sender, RoutedEventArgs e )
		{
			m_FindSetupWindow.ShowDialog( btnFindSetup, HorizontalAlignment.Center );
		}

        #region 상품그룹 관련

        // 상품그룹 콤보박스 Selection Changed
        private void cmbProdCate_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0)
            {
                return;
            }
            J3Main.Modules.ControlsUtil.PerformClick(btnQuery);
        }

        // 상품그룹 버튼 클릭
        private void btnProdCate_Click(object sender, RoutedEventArgs e)
        {
            // On a confirmed popup the chosen code is pushed into cmbProdCate, whose
            // SelectionChanged handler then re-queries if the selection actually changed.
            var winPopUp = new ProductCategoryPopUpWindow(ProductCategoryPopUpWindow.ProductType.SEARCH);
            winPopUp.Owner = this.Owner;
            bool? bRtn = winPopUp.ShowDialog();

            // ShowDialog returns a nullable bool; only an explicit true applies the result.
            if (bRtn != null && (bool)bRtn == true)
            {
                cmbProdCate.SelectedValue = winPopUp.Code2_Sub_Result;      //  콤보박스 코드값
            }
        }

        #endregion


        #region 상품그룹1 관련

        // 상품그룹1 콤보박스 Selection Changed
        private void cmbProdCate2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0)
            {
                return;
            }
            J3Main.Modules.ControlsUtil.PerformClick(btnQuery);
        }

        #endregion


        #region 상품그룹2 관련

        // 상품그룹2 콤보박스 Selection Changed
        private void cmbProdCate3_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0)
            {
                return;
            }
            J3Main.Modules.ControlsUtil.PerformClick(btnQuery);
        }

        #endregion


        // 거래처 아이템 조회 후 처리
        private void fbBuyCustomers_AfterFind(object sender, bool succ)
        {
            // Runs after every customer lookup, whatever its success flag, so the grid always
            // reflects the current customer filter.
            J3Main.Modules.ControlsUtil.PerformClick(btnQuery);
        }


        /// <summary>
        /// 모두 선택 또는 해체
        /// </summary>
        private void chkSelectAll_Click(object sender, RoutedEventArgs e)
        {
            // The bulk update builds its WHERE from the live filter controls rather than from
            // m_dtTable, so a query must have been run and shown rows before select-all is
            // allowed.
            if (m_dtTable == null)
            {
                MjLib.MsgBox.ShowInformation("조회 후 선택해주십시오,", "");
                return;
            }

            if (m_dtTable.Rows.Count <= 0)
            {
                MjLib.MsgBox.ShowInformation("조회 후 선택해주십시오,", "");
                return;
            }

            this.Cursor = Cursors.Wait;

            if (chkSelectAll.IsChecked == true)
            {
                // Declining the confirmation restores the checkbox to its state before the click,
                // leaving both the database and the label unchanged.
                if (MessageBoxResult.No == MjLib.MsgBox.ShowYesNo("정말 전체선택 하시겠습니까?\n\n데이터 양에 따라 다소 시간이 소요 될 수 있습니다.", "전체선택"))
                {
                    chkSelectAll.IsChecked = false;
                    this.Cursor = Cursors.Arrow;
                    return;
                }

                // The label switches to the opposite action so the next click undoes this one.
                chkSelectAll.Content = "전체해제";

                // true sets b.hidden = 0 for every matching row; the query maps that to a grid
                // hidden value of 1, so all rows show checked after the re-query.
                DataRegistAll(true);
            }
            else
            {
                if (MessageBoxResult.No == MjLib.MsgBox.ShowYesNo("정말 전체해제 하시겠습니까?\n\n데이터 양에 따라 다소 시간이 소요 될 수 있습니다.", "전체해제"))
                {
                    chkSelectAll.IsChecked = true;
                    this.Cursor = Cursors.Arrow;
                    return;
                }

                chkSelectAll.Content = "전체선택";

                DataRegistAll(false);
            }
            this.Cursor = Cursors.Arrow;
        }


        /// <summary>
        /// 상품시용여부 변경 시 이벤트
        /// </summary>
        private void dataviewSet_CellValueChanging(object sender, DevExpress.Xpf.Grid.CellValueChangedEventArgs e)
		{
			// Only notifications carrying a routed event are acted on; any other notification
			// returns without writing to the database.
			if ( e.RoutedEvent == null ) {
				return;
			}
			// Saves at once for the edited row handle, so each checkbox change is a separate
			// database update.
			this.DataRegist( e.RowHandle );
        }

        private void dataviewSet_RowDoubleClick(object sender, DevExpress.Xpf.Grid.RowDoubleClickEventArgs e)
        {
        }

        private void cmbHideData_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count != 0)
            {
                if (this.cmbHideData.Items.Count == 0)
                {
                    return;
                }
                else
                {
                    if (this.cmbHideData.SelectedValue != null)
                    {
                        // The index, not the value, is stored, and InitControls restores it with
                        // int.Parse on startup.
                        m_cfgForm.SetValue("cmbHideData", this.cmbHideData.SelectedIndex.ToString());
                    }
                    else
                    {
                        // With no selected value the stored entry is rewritten with its current
                        // content (or "0" if missing), so the saved choice survives.
                        m_cfgForm.SetValue("cmbHideData", m_cfgForm.GetValue("cmbHideData", "0"));
                    }
                }
                // Raises the button's Click routed event directly instead of calling DataQuery, so
                // any other Click handlers on btnQuery also run.
                this.btnQuery.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
            }
        }

        private void cmbState_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count != 0)
            {
                if (this.cmbHideData.Items.Count == 0)
                {
                    return;
                }
                else
                {
                    if (this.cmbState.SelectedValue != null)
                    {
                        // Stored by index, matching the int.Parse restore in InitControls.
                        m_cfgForm.SetValue("cmbState", this.cmbState.SelectedIndex.ToString());
                    }
                    else
                    {
                        m_cfgForm.SetValue("cmbState", m_cfgForm.GetValue("cmbState", "0"));
                    }
                }
                this.btnQuery.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
            }
        }


        // 컨트롤 초기화
        private bool InitControls()
		{
			// LoadedCommon comes first; on failure no control is filled and the caller closes the
			// window.
			if ( !this.LoadedCommon( m_cfgForm ) ) {
				return false;
			}

			//지점 콤보박스
			J3Main.Modules.FillComboBoxUtil.Fill( this.cmbOffice, DbObject.OfficesTable.GetFillComboBoxData( false ), J3Main.Modules.FillComboBoxUtil.TopItemType.NONE, GVar.LoginUser.OfficeCode );
			if ( GVar.LoginUser.IsAdmin == false ) {
				this.cmbOffice.IsEnabled = false;
			}

            //품목그룹 (Code2)
            J3Main.Modules.FillComboBoxUtil.Fill(this.cmbProdCate, DbObject.ProductCategoryTable.GetFillComboBoxData(true), J3Main.Modules.FillComboBoxUtil.TopItemType.ALL);

            //품목그룹1 (Code3)
            J3Main.Modules.FillComboBoxUtil.Fill(this.cmbProdCate2, DbObject.ProductCategoryGroupTable.GetFillComboBoxData("product_category2"), "상품그룹1");

            //품목그룹2 (Code4)
            J3Main.Modules.FillComboBoxUtil.Fill(this.cmbProdCate3, DbObject.ProductCategoryGroupTable.GetFillComboBoxData("product_category3"), "상품그룹2");

            // First-run defaults: index 1 for cmbHideData (filter a.hidden = False in DataQuery)
            // and 0 for cmbState (no b.hidden filter).
            cmbHideData.SelectedIndex = int.Parse(m_cfgForm.GetValue("cmbHideData", "1"));
            this.cmbState.SelectedIndex = int.Parse(m_cfgForm.GetValue("cmbState", "0"));

            // Registers the searchable columns, each with its match operator and a final flag; all
            // columns must be added before LoadRecentSetting restores the saved choices.
            m_FindSetupWindow.AddA( "a.code1", "코드", MjWpfForms.FindSetupWindow.OperatorType.LIKE2, false );
			m_FindSetupWindow.AddA( "a.code2", "관리코드", MjWpfForms.FindSetupWindow.OperatorType.LIKE2, false );
			m_FindSetupWindow.AddA( "a.pce_bcode1", "바코드", MjWpfForms.FindSetupWindow.OperatorType.LIKEALL, false );
			m_FindSetupWindow.AddA( "a.name", "상품명", MjWpfForms.FindSetupWindow.OperatorType.LIKEALL, true );
			m_FindSetupWindow.AddA( "a.norm", "규격", MjWpfForms.FindSetupWindow.OperatorType.LIKEALL, false );
			m_FindSetupWindow.AddA( "a.remarks", "상품비고", MjWpfForms.FindSetupWindow.OperatorType.LIKEALL, false );
			m_FindSetupWindow.AddA( "a.unit", "단위", MjWpfForms.FindSetupWindow.OperatorType.LIKEALL, false );
			m_FindSetupWindow.LoadRecentSetting();
			m_FindSetupWindow.Owner = this.Owner;

			//거래처
			CustomersFindWindow.Params tempParams = new CustomersFindWindow.Params( string.Empty );
			tempParams.IsAllowMultiSelect = true;

            // The customer lookup is tied to the office chosen above, so this must run after
            // cmbOffice is filled; SelectedValue must hold an integer string.
            int nOcode = int.Parse(this.cmbOffice.SelectedValue.ToString());

            tempParams.Ocode = nOcode;

			// The lookup is set to purchase-side customers, which feeds the b.cust_buy_code_d
			// filter in both queries.
			tempParams.BizMode = BizMode.BUY;

			fbBuyCustomers.Parms = tempParams;

			// Restores the value written by the expander handlers as "True"/"False".
			expander1.IsExpanded = bool.Parse( m_cfgForm.GetValue( "expander1", false.ToString() ) );

			this.InitSpread();

			return true;
		}


		// 그리드 초기화
		private void InitSpread()
		{
			// The decimal places for both price columns come from the shared database
			// configuration, so buyprice and saleprice display alike.
			dataGrid1.SetMjStyle( m_cfgGrid, this, MjWpfControls.MjDataGrid.MjDataGridStyle.GRID_UPDATE_GRID_SUMMARY );
			dataGrid1.SetColumnTypeNumber( "buyprice", GVar.ConfigDB.OptPriceDecNum, false );
			dataGrid1.SetColumnTypeNumber( "saleprice", GVar.ConfigDB.OptPriceDecNum, false );

			// Besides hiding buyprice, it is removed from the column chooser so a user without
			// price rights cannot show it again from the grid menu.
			if ( GVar.Auth.IsShowBuyPrice == false ) {
				dataGrid1.Columns.GetColumnByFieldName( "buyprice" ).Visible = false;
				dataGrid1.Columns.GetColumnByFieldName( "buyprice" ).ShowInColumnChooser = false;
			}
		}

		private void expander1_Collapsed( object sender, RoutedEventArgs e )
		{
			// Both expander handlers store the state read back by InitControls on the next open.
			m_cfgForm.SetValue( "expander1", expander1.IsExpanded.ToString() );
		}

		private void expander1_Expanded( object sender, RoutedEventArgs e )
		{
		    m_cfgForm.SetValue( "expander1", expander1.IsExpanded.ToString() );
			
		}

		/// <summary>
		/// 데이터 조회
		/// </summary>
		private void DataQuery()
		{
			
			// Every filter clause below begins with " AND" so the first four characters can be cut
			// off once the list is complete.
			string sqlselect = this.GetSqlSelect();
			string sqlwhere = string.Empty;

			//조회조건 체크시
			if ( cmbHideData.SelectedIndex > 0 ) {
				// Index 0 means no filter; index 1 gives Convert.ToBoolean(0) = False and index 2
				// gives True, written into the SQL as the text "False" or "True".
				sqlwhere += string.Format( " AND a.hidden = {0}", Convert.ToBoolean( cmbHideData.SelectedIndex - 1 ) );
			}

            //사용여부
            if (this.cmbState.SelectedIndex == 1)
            {
                // Index 1 filters b.hidden = 0, which the SELECT shows as hidden = 1; index 2
                // filters b.hidden = True.
                sqlwhere += string.Format(" AND b.hidden = {0}", (int)0);   // 미사용
            }
            else if (this.cmbState.SelectedIndex == 2)
            {
                sqlwhere += string.Format(" AND b.hidden = {0}", Convert.ToBoolean(1));  // 사용
            }
            //상품명 찾기
            if (this.txtFind.Text != string.Empty && m_FindSetupWindow.SelCount() > 0 ) {
				sqlwhere += string.Format( " AND ({0})", m_FindSetupWindow.GetSQL( this.txtFind.Text ) );
			}

            //상품그룹 (ex : 상품, 저장품, 기타)
            if (this.cmbProdCate.SelectedIndex > 0)
            {
                // Prefix match on c.code2, so picking a top-level category also returns products
                // in every category whose code starts with it.
                sqlwhere += " AND c.code2 LIKE '" + this.cmbProdCate.SelectedValue + "%'";  // 카테고리 대분류 기준 찾기위해 like 처리
            }

            //상품그룹1
            if (this.cmbProdCate2.SelectedIndex > 0)
            {
                sqlwhere += string.Format(" AND a.prod_cate_code2 = {0}", this.cmbProdCate2.SelectedValue);
            }

            //상품그룹2
            if (this.cmbProdCate3.SelectedIndex > 0)
            {
                sqlwhere += string.Format(" AND a.prod_cate_code3 = {0}", this.cmbProdCate3.SelectedValue);
            }

            // 매입처 조회 
            if (fbBuyCustomers.ResultMutiCode == "" || fbBuyCustomers.ResultMutiCode == null)
            {
                if (this.fbBuyCustomers.Code != "" && this.fbBuyCustomers.Code != null)
                {
                    // With no multi-selection, a single customer code is compared with "="; an
                    // empty or null code adds no filter.
                    sqlwhere += string.Format(" AND b.cust_buy_code_d = {0}", this.fbBuyCustomers.Code);
                }
            }
            else
            {
                // The multi-select result is appended right after the column name, so its text
                // must carry its own comparison operator.
                sqlwhere += string.Format(" AND b.cust_buy_code_d {0}", this.fbBuyCustomers.ResultMutiCode);
            }

            //완성된 쿼리
            if (sqlwhere != string.Empty)
			{
				// Where 는 첫단어가 AND 이기 때문에 첫단어 AND을 제거한다.
				sqlselect = sqlselect + " WHERE" + sqlwhere.Substring( 4 );
			}

            //최종 정렬
            sqlselect += " ORDER BY a.code1 ";

			if ( m_dtTable != null ) {
				// The previous table is disposed before being replaced; the grid is rebound to the
				// new one a few lines below.
				m_dtTable.Dispose();
			}

			m_dtTable = GVar.Db.GetDataTable( sqlselect, true );
			// A primary key on code is set on the loaded table so each product appears as one row.
			GVar.Db.CreateTablePrimaryKey( m_dtTable, new string[] { "code" } );

			dataGrid1.ItemsSource = m_dtTable;
			//focus 한번 가줌 전체 체크할수 있게;
			if ( m_dtTable.Rows.Count > 0 ) {
				// Focus is moved into the view only when rows exist so the grid is ready for
				// checkbox input right after a query.
				dataGrid1.View.Focus();
			}
		}



		/// <summary>
		/// SELECT쿼리
		/// </summary>
		/// <returns></returns>
		private string GetSqlSelect()
		{
            string SelectSql = " select a.code, a.code1, a.code2, a.pce_bcode1, a.name, a.norm, a.remarks, ";
            SelectSql += " b.pcode, b.ocode, b.buyprice, b.saleprice, b.baseprice,";
            SelectSql += " b.sale_charge_code, b.pointrate, ";
            // The displayed hidden column is inverted from the stored value: b.hidden 0 becomes 1
            // (checked) and any other value becomes 0, so a checked box means the product is not
            // hidden for this office.
            SelectSql += " IIF(b.hidden = 0, 1, 0) AS hidden,";
            SelectSql += " a.hidden as hidden_mast, ";
            SelectSql += " b.data_updated, b.data_updater ";
            SelectSql += " from product_m a ";
            // Products without a product_d row for the selected office, or without a matching
            // category, are left out by the inner joins.
            SelectSql += " inner join product_d b on (a.code = b.pcode and b.ocode =  " + this.cmbOffice.SelectedValue + ")";
            SelectSql += " inner join product_category c on a.prod_cate_code = c.code";

            return SelectSql;
		}

		/// <summary>
		/// 상품 데이터 Regist 업데이트
		/// </summary>
		private void DataRegist( int _rowIndex )
		{
			// Example: a cell reading true calls DataSave with 1, which then sets the cell to
			// false; a cell reading false saves 0 and sets the cell to true.
			bool bHidden = Convert.ToBoolean( dataGrid1.GetCellValue( _rowIndex, "hidden" ) );

			if ( bHidden ) {    //상품 체크 표시를 true한경우
				DataSave( _rowIndex, 1 );
            }
            else {           
				DataSave( _rowIndex, 0 );
			}
		}

		/// <summary>
		/// 데이터 테이블 및 DB 업데이트
		/// </summary>
		/// <param name="_rowIndex"></param>
		/// <param name="_iValue"></param>
		/// <returns></returns>
		private bool DataSave( int _rowIndex, int _iValue )
		{
			//로우 가져옴
			DataRow dr = GetDataRow( _rowIndex );
			// GetDataRow returns null unless exactly one row in m_dtTable has the code, and then
			// nothing is written.
			if ( dr == null ) {
				MessageBox.Show( "데이터 변경시 오류가 발생하였습니다.", "확인" );
				return false;
            }

			dr["hidden"] = _iValue;
			dr["data_updater"] = GVar.LoginUser.UserCode;
			// AcceptChanges marks the edited row as unchanged in m_dtTable before it is passed to
			// UpdateProductHidden, and it happens even if that update then fails.
			dr.AcceptChanges();

			if ( !m_dbObject.UpdateProductHidden( dr ) ) {
				return false;
            }

			// The grid cell is set to the opposite of the saved value: 0 shows true, 1 shows
			// false.
			if ( _iValue == 0 ) {
				dataGrid1.SetCellValue( _rowIndex, "hidden", true );
			}
			else {
				dataGrid1.SetCellValue( _rowIndex, "hidden", false );
			}

			return true;
		}

		/// <summary>
		/// 전체 리스트 및 조회조건 데이터 처리
		/// </summary>
		/// <param name="_isAdd"></param>
		private void DataRegistAll( bool _isAdd )
		{
            // A negative affected-row count is treated as failure; zero or more counts as success
            // and the grid is re-queried so it shows the new flags.
            if (0 > GVar.Db.ExecuteNonQuery(GetSqlUpdate(_isAdd)))
            {
                MessageBox.Show("일괄수정시 오류가 발생하였습니다.", "확인");
                return;
            }
            else
            {
				// 재조회
				this.DataQuery();
			}
		}


		/// <summary>
		/// row index로 데이터테이블의 DataRow 를 가져옴
		/// </summary>
		/// <param name="_rowIndex"></param>
		/// <returns></returns>
		private DataRow GetDataRow( int _rowIndex )
		{
			DataRow dr = null;

			string sCode;
			string sWhere = string.Empty;

			// The row is located by the code column of the grid row, not by its position, so
			// sorting or filtering in the grid does not change which DataRow is found.
			sCode = dataGrid1.GetCellValue( _rowIndex, "code" ).ToString();

			sWhere = " code = " + sCode;

			DataRow[] rows = m_dtTable.Select( sWhere );
			// Zero matches or more than one match both give null.
			if ( rows.Length == 1 ) {
				dr = rows[0];
			}

			return dr;
		}


		/// <summary>
		/// 전체선택 또는 전체해제시 쿼리
		/// </summary>
		/// <param name="_bSetYn"></param>
		/// <returns></returns>
		private string GetSqlUpdate( bool _bSetYn )
		{
			string sqlUpdate = string.Empty;
			string sqlwhere = string.Empty;


			sqlUpdate = "";
            sqlUpdate += " update ((product_m as a ";
            // Uses the same joins and office restriction as GetSqlSelect, so the UPDATE touches
            // the same rows the query lists.
            sqlUpdate += " INNER JOIN product_d as b ON (a.code = b.pcode AND b.ocode = " + this.cmbOffice.SelectedValue + "))";
            sqlUpdate += " INNER JOIN product_category as c ON a.prod_cate_code = c.code) ";
            sqlUpdate += " set ";

			if ( _bSetYn ) {     //상품 체크 표시를 true한경우
                // true writes b.hidden = 0, shown as checked after the re-query; false writes the
                // text "True" from Convert.ToBoolean(1).
                sqlUpdate += " b.hidden = 0 ";
            }
            else {
				sqlUpdate += " b.hidden = " + Convert.ToBoolean(1) + "";
			}

			// The login user's code is written into data_updater for every updated row.
			sqlUpdate += ", b.data_updater = " + GVar.LoginUser.UserCode + "";


            // The clauses below repeat those in DataQuery one for one, so a bulk update reaches
            // exactly the rows the current filters list; a change to one set must be made to the
            // other.
            if (this.cmbHideData.SelectedIndex > 0)
            {
                sqlwhere += string.Format(" AND a.hidden = {0}", Convert.ToBoolean(this.cmbHideData.SelectedIndex - 1));
            }


            if (this.cmbState.SelectedIndex == 1)
            {
                sqlwhere += string.Format(" AND b.hidden = {0}", (int)0);   // 미사용
            }
            else if (this.cmbState.SelectedIndex == 2)
            {
                sqlwhere += string.Format(" AND b.hidden = {0}", Convert.ToBoolean(1));  // 사용
            }

            if (this.txtFind.Text != string.Empty && m_FindSetupWindow.SelCount() > 0 )
            {
				sqlwhere += string.Format( " AND ({0})", m_FindSetupWindow.GetSQL( this.txtFind.Text )) ;
			}

            if (this.cmbProdCate.SelectedIndex > 0)      //상품그룹
            {
                sqlwhere += " AND c.code2 LIKE '" + this.cmbProdCate.SelectedValue + "%'";  // 카테고리 대분류 기준 찾기위해 like 처리
            }

            if (this.cmbProdCate2.SelectedIndex > 0)    //상품그룹1
            {
                sqlwhere += string.Format(" AND a.prod_cate_code2 = {0}", this.cmbProdCate2.SelectedValue);
            }

            if (this.cmbProdCate3.SelectedIndex > 0)    //상품그룹2
            {
                sqlwhere += string.Format(" AND a.prod_cate_code3 = {0}", this.cmbProdCate3.SelectedValue);
            }

            // 매입처 조회 
            if (fbBuyCustomers.ResultMutiCode == "" || fbBuyCustomers.ResultMutiCode == null)
            {
                if (this.fbBuyCustomers.Code != "" && this.fbBuyCustomers.Code != null)
                {
                    sqlwhere += string.Format(" AND b.cust_buy_code_d = {0}", this.fbBuyCustomers.Code);
                }
            }
            else
            {
                sqlwhere += string.Format(" AND b.cust_buy_code_d {0}", this.fbBuyCustomers.ResultMutiCode);
            }


            // 완성된 쿼리
            if ( sqlwhere != string.Empty ) {
				// Same trimming as DataQuery: the leading " AND" is removed and " WHERE" put in
				// its place.
				sqlUpdate = sqlUpdate + " WHERE" + sqlwhere.Substring( 4 );
			}
			return sqlUpdate;
		}


        // 폼 복사
        private void btnCopy_Click(object sender, RoutedEventArgs e)
        {
        }

        
        /// <summary>
        /// 멀티체크박스 체크 함수
        /// </summary>
        private void ChangeMutilRowState()
        {
            if(dataGrid1 == null)
            {
                return;
            }
            if(dataGrid1.SelectedItems == null)
            {
                return;
            }
            // Only a selection of two or more rows is handled here; a single row goes through the
            // cell edit path instead.
            if(dataGrid1.SelectedItems.Count <= 1)
            {
                return;
            }

            MjWpfForms.ProgressDialog progress = new MjWpfForms.ProgressDialog();
            progress.Show(this.Owner, "상태변경중...", dataGrid1.SelectedItems.Count);
            //선택된 데이터 case
            foreach(DataRowView targetRow in dataGrid1.SelectedItems)
            {
                progress.Increase();
                // Each selected row is toggled on its own current value, so a mixed selection ends
                // up mixed the other way rather than uniform.
                bool isHidden = Convert.ToBoolean(targetRow.Row["hidden"]);
                if (isHidden)
                {
                    // Example: a row with hidden = 1 is saved with 1, then its in-memory value is
                    // set to 0; a row with 0 is saved with 0 and set to 1.
                    DataSaveMutilRow(targetRow.Row, 1);
                    targetRow.Row["hidden"] = 0;
                }
                else
                {
                    DataSaveMutilRow(targetRow.Row, 0);
                    targetRow.Row["hidden"] = 1;
                }
            }
            progress.Close();
            // Clearing the selection afterwards keeps the next mouse-up from toggling the same
            // rows again.
            dataGrid1.SelectedItems.Clear();
        }

        /// <summary>
        /// 선택된 데이터 잠시 DataBase에 등록
        /// </summary>
        /// <param name="_nRow"></param>
        /// <param name="_iValue"></param>
        /// <returns></returns>
        private bool DataSaveMutilRow( DataRow _nRow, int _iValue )
        {
            _nRow["hidden"] = _iValue;
            _nRow["data_updater"] = GVar.LoginUser.UserCode;
            // As in DataSave, the row is marked unchanged before the database call, and the
            // update's result is returned to the caller.
            _nRow.AcceptChanges();

            if(!m_dbObject.UpdateProductHidden(_nRow))
            {
                return false;
            }
            return true;
        }

        // 포인트바 넣을시 한줄이 아닌 여러줄 체크박스 변경가능
        private void dataGrid1_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The multi-row toggle runs only while the selection rectangle is on; the mouse-down
            // handler turns it off when the current column is hidden.
            if(dataGridView.ShowSelectionRectangle)
            {
                this.Cursor = Cursors.Wait;
                ChangeMutilRowState();
                this.Cursor = Cursors.Arrow;
            }
        }

        //셀렉트 셀 전부 선택기능
        private void dataGridView_ShownEditor(object sender, DevExpress.Xpf.Grid.EditorEventArgs e)
        {
            // SelectAll is deferred through the dispatcher so it runs after the editor has been
            // shown.
            Dispatcher.BeginInvoke(new Action(() => e.Editor.SelectAll()));
        }

        // 데이터 그리드 체크박스 체인지
        private void chkShowRectangle_Click(object sender, RoutedEventArgs e)
        {
            // Clearing the selection first keeps rows picked in the other mode from being toggled
            // on the next mouse-up.
            dataGrid1.SelectedItems.Clear();
            if (chkShowRectangle.IsChecked == false)
            {
                dataGridView.ShowSelectionRectangle = false;
            }
            else
            {
                dataGridView.ShowSelectionRectangle = true;
            }
            // Stored as "True" or "False", read back with the string comparison in the Loaded
            // handler.
            m_cfgForm.SetValue("chkShowRectangle", this.chkShowRectangle.IsChecked.ToString());
        }

        private void dataGrid1_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            string column = dataGrid1.CurrentColumn != null ? dataGrid1.CurrentColumn.FieldName : string.Empty;

            // Within the hidden column the rectangle is always turned off for this click;
            // elsewhere it follows the checkbox.
            if(column == "hidden")
            {
                dataGridView.ShowSelectionRectangle = false;
            }
            else
            {
                if (chkShowRectangle.IsChecked == false)
                {
                    dataGridView.ShowSelectionRectangle = false;
                }
                else
                {
                    dataGridView.ShowSelectionRectangle = true;
                }
            }
        }
    }
}
