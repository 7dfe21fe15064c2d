/*
 * Lets a user view and edit several numbered price levels per product, for either the buy side or
 * the sale side. Select_Base loads one product row per item into m_dtTable. btnQuery_Click then
 * adds eight columns per level to both the grid and m_dtTable, fills defaults and stored
 * multi_price records, and computes the derived values of each row. A single cell edit reaches
 * dataview_CellValueChanged, which saves one level through the one-row m_dtTable_Save buffer
 * (AssignData, then DbInsert or DbUpdate) or saves product columns through m_dtTable. The flags
 * Is_Save_type and Is_Save_New_Add_type are switched off around the screen's own cell writes so
 * that those writes are not saved as edits. Bulk buttons delete, overwrite or copy whole level
 * columns and then mostly run the query again; Biz_type and the level count in cmbMultiNumber
 * drive every query and loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Docking.Base;
using J3Main.DbObject;
using J3Main.Modules;
using J3Main.UserControls;
using MjWpfForms;
using MjWpfControls;
using MjLib;
using MjLib.DB;

using System.Text.RegularExpressions;

using System.Data.OleDb;

namespace J3Main
{
    /// <summary>
    /// 다중단가 관리
    /// </summary>
    [System.ComponentModel.DesignTimeVisible(false)]
    public partial class MultiPriceManageUC : MdiChildCommon
    {
        #region 멤버필드

        /// <summary>
        /// Does insert, update and delete of single multi_price records by nidx. It also supplies
        /// the empty buffer row through GetNewRow.
        /// </summary>
        MultpriceTable m_dbObject;                                                        // DB처리용
        /// <summary>
        /// Used only to write product rows back through UpdateRow_MutiPrice, from single edits and
        /// from the bulk product actions.
        /// </summary>
        ProductTable m_dbObject_Product;                                                  // 상품DB처리용

        /// <summary>
        /// Bound to the grid. Its column set changes on every query, because btnQuery_Click appends
        /// the level columns to the table that Select_Base has just loaded.
        /// </summary>
        DataTable m_dtTable                     = null;                                   // 그리드 바인딩용 테이블
        /// <summary>
        /// Stored level records for the loaded products. Add_Multi_Value matches them to m_dtTable
        /// rows by product code, seq and biztype.
        /// </summary>
        DataTable m_dtTable_Type                = null;                                   // 다중단가가 있는 테이블
        /// <summary>
        /// Built by LoadDataTable from the level query's schema. AssignData clears it and uses
        /// Rows[0] as the one buffer row for every level insert or update.
        /// </summary>
        DataTable m_dtTable_Save                = null;                                   // 저장용

        IConfigManager m_cfgForm;                                                         // 사용자 Config
        IConfigManager m_cfgGrid;                                                         // 사용자 Config for Grid

        /// <summary>
        /// 0 means buy and 1 means sale; the radio buttons set it. It is the biztype filter of
        /// every multi_price query and the default biztypeN value of new levels.
        /// </summary>
        private int Biz_type = 0;                                                         // 거래 형식
        /// <summary>
        /// False while the screen writes cells itself (during a query, a recalculation or the
        /// clearing after a delete). dataview_CellValueChanged ignores every change while it is
        /// false.
        /// </summary>
        private bool Is_Save_type = false;                                                // 저장할 조건을 만족하는지 검사
        /// <summary>
        /// Switched off only while Save_Multi_Price writes a newly issued nidx into the grid, so
        /// that this write does not start another save.
        /// </summary>
        private bool Is_Save_New_Add_type = false;                                        // 저장할시 신규추가인지 다중단고나리번호 업데이트 인지의 구분
        /// <summary>
        /// Highest item of cmbMultiNumber; its items run from "0" to this number.
        /// MultiNumber_Setting never sets it below 10.
        /// </summary>
        private int Grid_Detail_Count = 10;                                               // 그리드의 기존 Detail 칸의 갯수
        /// <summary>
        /// Because the items are "0".."N", the selected index equals the number of levels shown.
        /// </summary>
        private int Grid_Detail_SelectIndex = 1;                                          // 선택된값

        /// <summary>
        /// DbInsert sets it from the buffer row after an insert, and Save_Multi_Price copies it
        /// into the level's nidx cell.
        /// </summary>
        public string NIDX = string.Empty;                                                // 신규추가시의 Nidx
        
        /// <summary>
        /// Cleared in Window_ContentRendered when input authority is missing. btnQuery_Click then
        /// creates the level columns read-only.
        /// </summary>
        private bool m_Is_AuthorityInput = true;                			              // 권한설정 - 수정

        private FindSetupWindow m_FindSetupWindow;     		                              // 검색설정 윈도우


        #endregion

        #region 초기화

        /// <summary>
        /// 생성자
        /// </summary>
        public MultiPriceManageUC()
        {
            InitializeComponent();

            m_dbObject                      = new MultpriceTable(GVar.Db);
            m_dbObject_Product              = new ProductTable(GVar.Db);
            
            // The grid config is looked up by the form config's ID, so the form config must exist
            // first.
            m_cfgForm                       = GMod.GetUserConfig(this.GetType().Name, BizConfigLocation.UserConfig);
            m_cfgGrid                       = GMod.GetUserGridConfig(m_cfgForm.GetID());

            // The find setup window gets its own config, keyed by the form ID plus a suffix, so
            // its field choices are kept per screen.
            m_FindSetupWindow               = new FindSetupWindow(GVar.Db.DataBaseKind, // 검색설정
                                              GMod.GetUserConfig(m_cfgForm.GetID() + "_FindSetup", BizConfigLocation.UserConfig));
        }

        /// <summary>
        /// 윈도우 로드 이벤트
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // When LoadedCommon rejects the form config, the window closes before any control is
            // set up.
            if (!LoadedCommon(m_cfgForm))
            {
                Close();
                return;
            }

            // Sets number formats and buy-price visibility before the grid receives any data.
            InitSpread();
            //거래건 상품구분 콤보박스 처리.
            Modules.FillComboBoxUtil.Fill(cmbProduct, ProductCategoryTable.GetFillComboBoxData(true), Modules.FillComboBoxUtil.TopItemType.ALL, m_cfgForm.GetValue("cmbProduct", ProductCategoryTable.GetCateGoryMinValue()));

            // 검색설정초기화
            m_FindSetupWindow.AddN("a.code",           "코드",            FindSetupWindow.OperatorType.LIKE_RIGHT,   true);
            // Each entry pairs a product column with a label and a LIKE variant. Select_Base and
            // Add_Multi_Value both call GetSQL with the search text, so the two queries filter the
            // same products.
            m_FindSetupWindow.AddA("a.code2",          "관리코드",                   FindSetupWindow.OperatorType.LIKE_RIGHT,   true);
            m_FindSetupWindow.AddA("a.name",           "상품명",                     FindSetupWindow.OperatorType.LIKE_RIGHT,   true);
            m_FindSetupWindow.AddA("a.norm",           "규격",                       FindSetupWindow.OperatorType.LIKE,         true);
            m_FindSetupWindow.AddA("a.remarks",        "비고",                       FindSetupWindow.OperatorType.LIKE_LEFT,    true);
            m_FindSetupWindow.AddA("a.unit",           "단위",                       FindSetupWindow.OperatorType.LIKE_LEFT,    true);
            m_FindSetupWindow.AddA("a.pce_bcode1",     "바코드",                     FindSetupWindow.OperatorType.LIKE_LEFT,    true);
            m_FindSetupWindow.LoadRecentSetting();
            this.m_FindSetupWindow.Owner = Owner;

            //그리드 셋팅 초기화
            cmbMultiNumber.Items.Clear();

            //수정시 확인 여부
            if (m_cfgForm.GetValue("chkLock", "False") == false.ToString())
            {
                // Each checkbox state is restored by comparing the stored text with "False". Any
                // other stored value checks the box, and a missing value defaults to unchecked.
                chkLock.IsChecked = false;
            }
            else
            {
                chkLock.IsChecked = true;
            }

            if (m_cfgForm.GetValue("chkMTypeSimp", "False") == false.ToString())
            {
                chkMTypeSimp.IsChecked = false;
            }
            else
            {
                chkMTypeSimp.IsChecked = true;
            }

            if (m_cfgForm.GetValue("chkMPctHide", "False") == false.ToString())
            {
                chkMPctHide.IsChecked = false;
            }
            else
            {
                chkMPctHide.IsChecked = true;
            }

            if (m_cfgForm.GetValue("chkMResultHide", "False") == false.ToString())
            {
                chkMResultHide.IsChecked = false;
            }
            else
            {
                chkMResultHide.IsChecked = true;
            }

            if (m_cfgForm.GetValue("chkHidden", "False") == false.ToString())
            {
                chkHidden.IsChecked = false;
            }
            else
            {
                chkHidden.IsChecked = true;
            }

            if (m_cfgForm.GetValue("chkTypeLock", "False") == false.ToString())
            {
                chkTypeLock.IsChecked = false;
            }
            else
            {
                chkTypeLock.IsChecked = true;
            }

            // This checkbox mirrors a database-wide setting rather than the form config.
            // chkMSelectType_Click writes it back to the database and to memory.
            if (GVar.ConfigDB.g_iMPriceSelection == 0)
            { 
                chkMSelectType.IsChecked = false;
            }
            else
            {
                chkMSelectType.IsChecked = true;
            }            
            
            // Boolean.Parse and int.Parse here throw if a stored value is not in the expected text
            // form.
            expander1.IsExpanded = Boolean.Parse(m_cfgForm.GetValue("expander1", false.ToString()));

            // The restored index is overwritten by the switch below whenever the sale-side base
            // type is one of the three listed names.
            cmbBasePrice.SelectedIndex = int.Parse(m_cfgForm.GetValue("cmbBasePrice", "0"));

            cmbDefMType.SelectedIndex = int.Parse(m_cfgForm.GetValue("cmbDefMType", "0"));
            
            // The customer finder is put in buy mode, matching the cust_buy_code_d filter that the
            // two queries build from its code.
            CustomersFindWindow.Params p    = new CustomersFindWindow.Params("");
            p.BizMode                       = BizMode.BUY;
            fbCustomer.Parms                = p;

            // Setting IsChecked does not raise rdoSale_Click, so Biz_type and the base-price
            // choice are set here directly.
            rdoSale.IsChecked = true;
            Biz_type = 1;

            // 다중단가1로 계산할 것인가의 셋팅 초기화
            MultiNumber_Setting();

            // Biz_type has just been set to 1, so only the sale branch runs here. The buy branch
            // repeats what rdoBuy_Click does.
            switch (Biz_type)
            {
                case 0:
                    switch (GVar.ConfigDB.BuyMultiPriceBaseType.ToString())
                    {
                        // Base-type names map to combo indexes: 0 is buy price, 1 is sale price, 2
                        // is base price. DispRealMPriceInfo picks the base column in the same
                        // order.
                        case "BuyPrice": cmbBasePrice.SelectedIndex =0; break;
                        case "SalePrice": cmbBasePrice.SelectedIndex = 1; break;
                        case "BasePrice": cmbBasePrice.SelectedIndex = 2; break;
                    }
                    break;
                case 1:
                    switch (GVar.ConfigDB.SaleMultiPriceBaseType.ToString())
                    {
                        case "BuyPrice": cmbBasePrice.SelectedIndex = 0; break;
                        case "SalePrice": cmbBasePrice.SelectedIndex = 1; break;
                        case "BasePrice": cmbBasePrice.SelectedIndex = 2; break;
                    }
                    break;
            }

            //본사 전송 버튼 처리
            if (GVar.LoginUser.OfficeCode == 1)
            {
                // Copying office 1's levels is offered only to users of another office, so the
                // button is hidden for office code 1.
                btnPriceSame.Visibility = Visibility.Collapsed;
            }
            else
            {
                btnPriceSame.Visibility = Visibility.Visible;
            }

            // Both flags become true only at the end of loading, so nothing written before this
            // point reaches the database.
            Is_Save_type = true;
            Is_Save_New_Add_type = true;
        }

        /// <summary>
        /// 그리드 초기화
        /// </summary>
        private void InitSpread()
        {
            // Must run before the data is bound, because the column settings below are applied to
            // the empty grid.
            dataGrid1.SetMjStyle(m_cfgGrid, this, MjDataGrid.MjDataGridStyle.NotDelete);

            // 숫자형식 초기화
            dataGrid1.SetColumnTypeNumber("packqty",       GVar.ConfigDB.OptQtyDecNum, true, false, true);
            // Quantity columns use the quantity decimal setting and price columns use the price
            // decimal setting.
            dataGrid1.SetColumnTypeNumber("buyprice",      GVar.ConfigDB.OptPriceDecNum, true, false, true);
            dataGrid1.SetColumnTypeNumber("saleprice",     GVar.ConfigDB.OptPriceDecNum, true, false, true);
            dataGrid1.SetColumnTypeNumber("baseprice",     GVar.ConfigDB.OptPriceDecNum, true, false, true);
            dataGrid1.SetColumnTypeNumber("min_optimum_qty", GVar.ConfigDB.OptQtyDecNum, true, false, true);
            dataGrid1.SetColumnTypeNumber("max_optimum_qty", GVar.ConfigDB.OptQtyDecNum, true, false, true);

            // Without the right to see buy prices, the column is hidden and also removed from the
            // column chooser, so the user cannot turn it back on.
            if (!GVar.Auth.IsShowBuyPrice)
            {
                dataGrid1.Columns.GetColumnByFieldName("buyprice").Visible = false;
                dataGrid1.Columns.GetColumnByFieldName("buyprice").ShowInColumnChooser = false;

            }
        } 

        /// <summary>
        /// 윈도우 이벤트
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // 보기권한체크
            if (!GVar.Auth.CheckAuth(this.GetType().Name, AuthorityType.VIEW_OR_USE))
            {
                // A user without view or use authority never sees data, because the first query is
                // raised only after this check.
                Close();
                return;
            }
            // 입력권한체크
            if (!GVar.Auth.CheckAuth(this.GetType().Name, AuthorityType.INPUT))
            {
                // Without input authority the product columns become read-only and take the code
                // column's cell style as a visual read-only mark. btnQuery_Click applies the same
                // rule to level columns through m_Is_AuthorityInput.
                m_Is_AuthorityInput = false;

                dataGrid1.Columns["code2"].AllowEditing = DevExpress.Utils.DefaultBoolean.False;
                dataGrid1.Columns["packqty"].AllowEditing = DevExpress.Utils.DefaultBoolean.False;
                dataGrid1.Columns["buyprice"].AllowEditing = DevExpress.Utils.DefaultBoolean.False;
                dataGrid1.Columns["saleprice"].AllowEditing = DevExpress.Utils.DefaultBoolean.False;
                dataGrid1.Columns["baseprice"].AllowEditing = DevExpress.Utils.DefaultBoolean.False;
                dataGrid1.Columns["pce_bcode1"].AllowEditing = DevExpress.Utils.DefaultBoolean.False;
                dataGrid1.Columns["min_optimum_qty"].AllowEditing = DevExpress.Utils.DefaultBoolean.False;
                dataGrid1.Columns["max_optimum_qty"].AllowEditing = DevExpress.Utils.DefaultBoolean.False;

                dataGrid1.Columns["code2"].CellStyle = dataGrid1.Columns["code"].CellStyle;
                dataGrid1.Columns["packqty"].CellStyle = dataGrid1.Columns["code"].CellStyle;
                dataGrid1.Columns["buyprice"].CellStyle = dataGrid1.Columns["code"].CellStyle;
                dataGrid1.Columns["saleprice"].CellStyle = dataGrid1.Columns["code"].CellStyle;
                dataGrid1.Columns["baseprice"].CellStyle = dataGrid1.Columns["code"].CellStyle;
                dataGrid1.Columns["pce_bcode1"].CellStyle = dataGrid1.Columns["code"].CellStyle;
                dataGrid1.Columns["min_optimum_qty"].CellStyle = dataGrid1.Columns["code"].CellStyle;
                dataGrid1.Columns["max_optimum_qty"].CellStyle = dataGrid1.Columns["code"].CellStyle;
            }

            // 조회버튼 쿼리
            btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        private void Window_Closing(object sender, ItemCancelEventArgs e)
        {
            // The find setup window is closed explicitly before the form config and grid layout
            // are saved.
            this.m_FindSetupWindow.Close();

            //부모 윈도우에게 메세지 전달용 이벤트
            ClosingCommon(m_cfgForm);
            dataGrid1.MjSaveLayout();
        }

        private void Window_MdiTabActivated(object sender, DockItemActivatedEventArgs ea)
        {
            BugFixGridFocus(dataGrid1, rdoBuy);
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // F5 runs the query, F7 prints, F8 exports to Excel and Escape closes, each only when
            // no modifier key is held. Escape is marked handled even with a modifier.
            switch (e.Key)
            {
                case Key.F5:
                    if (Keyboard.Modifiers == ModifierKeys.None)
                    {
                        btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                        e.Handled = true;
                    }
                    return;
                case Key.F7:
                    if (Keyboard.Modifiers == ModifierKeys.None)
                    {
                        btnPrint.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                        e.Handled = true;
                    }
                    return;
                case Key.F8:
                    if (Keyboard.Modifiers == ModifierKeys.None)
                    {
                        btnExcel.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                        e.Handled = true;
                    }
                    return;
                case Key.Escape:
                    if (Keyboard.Modifiers == ModifierKeys.None)
                    {
                        Modules.ControlsUtil.PerformClick(btnClose);
                        e.Handled = true;
                    }
                    e.Handled = true;
                    return;
            }
        }

        #endregion

        #region 버튼 이벤트

        /// <summary>
        /// 스프레스앤셋에서 출력
        /// </summary>
        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            // Prints the current grid in landscape, with the window title and the office name as
            // header.
            MjDataGridPrintContent content = new MjDataGridPrintContent();

            content.Header.Title = Title;
            content.Header.LeftText = GVar.LoginUser.OfficeName;

            content.IsLandscape = true;

            dataGrid1.PrintDialog(content, false);
        }

        /// <summary>
        /// 스프레스앤셋에서 엑셀로 내보냄
        /// </summary>
        private void btnExcel_Click(object sender, RoutedEventArgs e)
        {
            // The button exports as .xlsx and opens the file in Excel.
            ExportToExcel_Test(false, true, true);
        }

        /// <summary>
        /// 스프레스앤셋에서 엑셀로 내보냄(코드 간소화)
        /// </summary>
        private bool ExportToExcel_Test(bool _isSkipMsgBox = false, bool _isOpenExcel = true, bool _isXlsxType = false)
        {
            // Returns true once the file is written, even if Excel then fails to open it.
            bool isExportSucc = false;

            #region Excel 저장

            // Files go into an ExpExcel folder in the application directory, which is created on
            // first use.
            string tempDirPath = AppDomain.CurrentDomain.BaseDirectory + "ExpExcel";

            if (!System.IO.Directory.Exists(tempDirPath))
            {
                System.IO.Directory.CreateDirectory(tempDirPath);
            }

            // The name carries a yyMMdd_HHmmss timestamp, so exports made in different seconds get
            // different files.
            string tempFilePath = tempDirPath + "\\Exp" + DateTime.Now.ToString("yyMMdd_HHmmss");

            if (_isXlsxType)
            {
                tempFilePath += ".xlsx";
            }
            else
            {
                tempFilePath += ".xls";
            }
            // TableView형식이 아니면 엑셀로 Export 불가능
            TableView tableView = dataGrid1.View as TableView;
            // Export works only from a TableView; any other view returns false before anything is
            // written.
            if (tableView == null)
            {
                System.Windows.MessageBox.Show("Error: TableView 타입이 아닙니다.");
                return false;
            }

            // Grid lines are hidden for the export and shown again afterwards, whether the export
            // succeeded or not.
            tableView.ShowHorizontalLines = false;
            tableView.ShowVerticalLines = false;
                                 
            // Date-edit columns are set to width 130 before the export, and that width stays after
            // it.
            foreach (GridColumn column in dataGrid1.Columns)
            {
                if (column.EditSettings != null && column.EditSettings.GetType() == typeof(DevExpress.Xpf.Editors.Settings.DateEditSettings))
                {
                    column.Width = 130;
                }
            }
            
            if (_isXlsxType)
            {
                DevExpress.XtraPrinting.XlsxExportOptions xlsxOption = new DevExpress.XtraPrinting.XlsxExportOptions();
                xlsxOption.ShowGridLines = true;
                // Excel Export(DevExpress)
                try
                {
                    // An exception is passed to GMod.ExceptionCommon and leaves isExportSucc
                    // false.
                    tableView.ExportToXlsx(tempFilePath);
                    isExportSucc = true;
                }
                catch (Exception ex)
                {
                    GMod.ExceptionCommon(ex);
                }
            }
            else
            {
                DevExpress.XtraPrinting.XlsExportOptions xlsOption = new DevExpress.XtraPrinting.XlsExportOptions();
                xlsOption.ShowGridLines = true;
                // Excel Export(DevExpress)
                try
                {
                    tableView.ExportToXls(tempFilePath, xlsOption);
                    isExportSucc = true;
                }
                catch (Exception ex)
                {
                    GMod.ExceptionCommon(ex);
                }
            }

            tableView.ShowHorizontalLines = true;
            tableView.ShowVerticalLines = true;

            #endregion

            #region Excel 열기

            // On a failed export the user gets a message, false is returned and Excel is not
            // started.
            if (!isExportSucc)
            {
                System.Windows.MessageBox.Show("엑셀 내보내기를 실패했습니다.", "엑셀 내보내기");
                return false;
            }

            try
            {
                if (_isOpenExcel)
                {
                    // The path is wrapped in quotes so that spaces in the application folder do
                    // not split the argument.
                    System.Diagnostics.Process.Start("excel.exe", "\"" + tempFilePath + "\"");
                }
            }
            catch (Exception ex)
            {
                // If Excel cannot be started, the message shows the error text but the method
                // still returns the export result, which is true here.
                System.Windows.MessageBox.Show("엑셀이 내컴퓨터에 설치되어 있는지 확인바랍니다.\r\n" + ex.Message, "ExportToExcel Error!");
                return isExportSucc;
            }

            #endregion

            return isExportSucc;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnFindSetup_Click(object sender, RoutedEventArgs e)
        {
            m_FindSetupWindow.ShowDialog(btnFindSetup, HorizontalAlignment.Center);
        }
        private void txtFind_KeyDown(object sender, KeyEventArgs e)
        {
            // 엔터키 입력시 검색
            if (e.Key == Key.Return)
            {
                // Enter in the search box runs the same query as the button.
                Modules.ControlsUtil.PerformClick(btnQuery);
                e.Handled = true;
            }
        }
        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            // Rebuilds the whole grid: removes the previous level columns and bands, reloads
            // products, adds the level columns, fills defaults and stored values, then computes
            // derived values.
            Cursor = Cursors.Wait;
            
            // Saving stays off until every cell has been filled, so none of the loading writes are
            // taken as edits.
            Is_Save_type = false;
            dataGrid1.ItemsSource = null;
            dataview.FormatConditions.Clear();
            dataGrid1.Columns.BeginUpdate();
            int Column_count= dataGrid1.Columns.Count-1;
            // Only columns 0 to 16 are kept; every column after them is removed from the end,
            // which drops the level columns of an earlier query.
            for (int Column_T = Column_count; Column_T > 16; Column_T--)
            {
                dataGrid1.Columns.RemoveAt(Column_T);
            }
            
            int Band_count = dataGrid1.Bands.Count - 1;
            // Likewise only bands 0 and 1 are kept; later bands are level bands from an earlier
            // run.
            for (int Band_T = Band_count; Band_T > 1; Band_T--)
            {
                dataGrid1.Bands.RemoveAt(Band_T);
            }
            dataGrid1.Columns.EndUpdate();

            // Select_Base replaces m_dtTable, so the level columns below must be added to the new
            // table after this call.
            Select_Base();
            int iMultiNumber = 0;
            // The selected text is the level count. For example, "3" builds levels 1 to 3, and "0"
            // builds none.
            iMultiNumber = int.Parse(cmbMultiNumber.SelectedValue.ToString());

            // 순번별 밴드 표현.
            DataTable dt;
            string sSql;
            // Level names come from multi_price_name for the current Biz_type, ordered by seq.
            sSql = GetSqlMutilPriceName();
            dt = GVar.Db.GetDataTable(sSql, true, false);

            dataview.FormatConditions.Clear();
            dataGrid1.Columns.BeginUpdate();
            for (int i = 1; i <= iMultiNumber; i++)
            {
                DataRow dr = null;
                // Names are taken by position in that result: row i-1 names band i, and a missing
                // row gives a generated name with the level number.
                if (dt.Rows.Count >= i) { dr = dt.Rows[i - 1]; } else { dr = null; }
                GridControlBand band = new GridControlBand();
                if (dr != null ) { band.Header = dr["pricename"]; } else { band.Header = "다중단가" + i.ToString(); }
                band.Name = "Band_" + i.ToString();
                // Band_count and Column_count still hold the last indexes counted before removal.
                // Post-increment gives the new bands and columns rising VisibleIndex values in
                // creation order.
                band.VisibleIndex = Band_count++;
                band.HorizontalHeaderContentAlignment = HorizontalAlignment.Center;
                // 다중단가번호.
                GridColumn column = new GridColumn();
                // Each level i gets eight fields with suffix i (nidx, ocode, biztype, seq,
                // price_type, price, price_cal, percent). The same names are added to m_dtTable so
                // the grid binds to them, and every later method finds a level's cell by appending
                // the level number to the base name.
                column.Header = "다중단가코드";
                column.HorizontalHeaderContentAlignment = HorizontalAlignment.Center;
                column.FieldName = "nidx" + i.ToString();
                column.Name = "nidx" + i.ToString();
                column.VisibleIndex = Column_count++;
                // The four key columns are hidden and kept out of the column chooser. They carry
                // the record key and defaults that Save_Multi_Price reads.
                column.Visible = false;
                column.ShowInColumnChooser = false;
                dataGrid1.Columns.Add(column);
                // Added with no type, so this m_dtTable column is a string column. Empty values
                // read back as "", which the nidx checks elsewhere test for.
                m_dtTable.Columns.Add(column.FieldName);
                // 멀티단가-사업장코드
                GridColumn column2 = new GridColumn();
                column2.Header = "사업장코드";
                column2.HorizontalHeaderContentAlignment = HorizontalAlignment.Center;
                column2.FieldName = "ocode" + i.ToString();
                column2.Name = "ocode" + i.ToString();
                column2.VisibleIndex = Column_count++;
                column2.Visible = false;
                column2.ShowInColumnChooser = false;
                dataGrid1.Columns.Add(column2);
                m_dtTable.Columns.Add(column2.FieldName);
                // 멀티단가-거래구분
                GridColumn column3 = new GridColumn();
                column3.Header = "거래구분";
                column3.HorizontalHeaderContentAlignment = HorizontalAlignment.Center;
                column3.FieldName = "biztype" + i.ToString();
                column3.Name = "biztype" + i.ToString();
                column3.VisibleIndex = Column_count++;
                column3.Visible = false;
                column3.ShowInColumnChooser = false;
                dataGrid1.Columns.Add(column3);
                m_dtTable.Columns.Add(column3.FieldName);
                // 멀직단가-순번
                GridColumn column4 = new GridColumn();
                column4.HorizontalHeaderContentAlignment = HorizontalAlignment.Center;
                column4.Header = "순번";
                column4.FieldName = "seq" + i.ToString();
                column4.Name = "seq" + i.ToString();
                column4.VisibleIndex = Column_count++;
                column4.Visible = false;
                column4.ShowInColumnChooser = false;
                dataGrid1.Columns.Add(column4);
                m_dtTable.Columns.Add(column4.FieldName);
                // 멀티단가-적용법
                GridColumn column6 = new GridColumn();
                column6.HorizontalHeaderContentAlignment = HorizontalAlignment.Center;
                column6.Header = "적용법";
                column6.FieldName = "price_type" + i.ToString();
                column6.Name = "price_type" + i.ToString();
                column6.VisibleIndex = Column_count++;
                column6.CellStyle = dataGrid1.Columns["buyprice"].CellStyle;
                Style style = new Style(typeof(LightweightCellEditor));
                style.Setters.Add(new Setter(LightweightCellEditor.BackgroundProperty, Brushes.White));
                // The method column is read-only when the type lock is checked or input authority
                // is missing, and then takes the code column's style. Otherwise it is editable
                // with the buyprice style.
                if (chkTypeLock.IsChecked == true)
                {
                    column6.CellStyle = dataGrid1.Columns["code"].CellStyle;  //style색 변환.
                    column6.AllowEditing = DevExpress.Utils.DefaultBoolean.False;
                }
                else if (m_Is_AuthorityInput == false)
                {
                    column6.CellStyle = dataGrid1.Columns["code"].CellStyle;  //style색 변환.
                    column6.AllowEditing = DevExpress.Utils.DefaultBoolean.False;
                }
                else
                { 
                    column6.CellStyle = dataGrid1.Columns["buyprice"].CellStyle;  //style색 변환.
                    column6.AllowEditing = DevExpress.Utils.DefaultBoolean.True;
                }
                column6.Width = 80;
                // The method is chosen from a combo that does not accept typed text. It holds keys
                // 0, 1 and 2 (direct, add, percent), with items set below, and null is allowed.
                DevExpress.Xpf.Editors.Settings.ComboBoxEditSettings cbomsetting = new DevExpress.Xpf.Editors.Settings.ComboBoxEditSettings();
                cbomsetting.Name = "OpComboBox" + i.ToString();
                cbomsetting.DisplayMember = "Value";
                cbomsetting.ValueMember = "Key";
                cbomsetting.IsTextEditable = false;
                cbomsetting.ValidateOnTextInput = false;
                cbomsetting.AllowNullInput = true;

                column6.EditSettings = cbomsetting;
                dataGrid1.Columns.Add(column6);
                band.Columns.Add(column);

                // Typed Int32 so that the combo's integer keys bind to it.
                m_dtTable.Columns.Add(column6.FieldName, typeof(Int32));

                List<KeyValuePair<int, string>> Viewl;
                Viewl = new List<KeyValuePair<int, string>>();

                // The short labels drop the word for unit price. chkMTypeSimp_Click swaps between
                // the same two lists at runtime.
                if (chkMTypeSimp.IsChecked == true)
                {
                    Viewl.Add(new KeyValuePair<int, string>(0, "="));
                    Viewl.Add(new KeyValuePair<int, string>(1, "+"));
                    Viewl.Add(new KeyValuePair<int, string>(2, "%"));
                }
                else
                {
                    Viewl.Add(new KeyValuePair<int, string>(0, "단가="));
                    Viewl.Add(new KeyValuePair<int, string>(1, "단가+"));
                    Viewl.Add(new KeyValuePair<int, string>(2, "단가%"));
                }
                (column6.EditSettings as DevExpress.Xpf.Editors.Settings.ComboBoxEditSettings).ItemsSource = Viewl;

                // 멀티단가-입력값
                GridColumn column7 = new GridColumn();
                column7.Header = "입력값";
                column7.HorizontalHeaderContentAlignment = HorizontalAlignment.Center;
                column7.FieldName = "price" + i.ToString();
                column7.Name = "price" + i.ToString();
                column7.VisibleIndex = Column_count++;
                column7.Width = 80;
                column7.EditSettings = dataGrid1.Columns["buyprice"].EditSettings;
                if (m_Is_AuthorityInput == false)
                {
                    column7.CellStyle = dataGrid1.Columns["code"].CellStyle;  //style색 변환.
                    column7.AllowEditing = DevExpress.Utils.DefaultBoolean.False;
                }
                else
                {
                    column7.CellStyle = dataGrid1.Columns["buyprice"].CellStyle;  //style색 변환.
                    column7.AllowEditing = DevExpress.Utils.DefaultBoolean.True;
                }
                column7.EditSettings.HorizontalContentAlignment = DevExpress.Xpf.Editors.Settings.EditSettingsHorizontalAlignment.Right;
                // A format rule shows negative inputs in red. The computed value and the percent
                // get the same kind of rule below.
                DevExpress.Xpf.Grid.FormatCondition column7_1 = new DevExpress.Xpf.Grid.FormatCondition();
                column7_1.Expression = "[price" + i.ToString() + "]  < 0";
                column7_1.FieldName = "price" + i.ToString();
                column7_1.PredefinedFormatName = "RedText";
                dataview.FormatConditions.Add(column7_1);
                dataGrid1.Columns.Add(column7);
                // Typed double so that DispRealMPriceInfo can parse it and SetColumnTypeNumber can
                // format it with the price decimal places.
                m_dtTable.Columns.Add(column7.FieldName, typeof(double));
                dataGrid1.SetColumnTypeNumber(column7.FieldName, GVar.ConfigDB.OptPriceDecNum, false, false, true);
                // 멀티단가-계산값
                GridColumn column8 = new GridColumn();
                column8.Header = "계산값";
                column8.HorizontalHeaderContentAlignment = HorizontalAlignment.Center;
                column8.FieldName = "price_cal" + i.ToString();
                column8.Name = "price_cal" + i.ToString();
                column8.Width = 80;
                column8.VisibleIndex = Column_count++;
                column8.EditSettings = dataGrid1.Columns["buyprice"].EditSettings;
                column8.EditSettings.HorizontalContentAlignment = DevExpress.Xpf.Editors.Settings.EditSettingsHorizontalAlignment.Right;
                // The computed-value column starts hidden or shown according to chkMResultHide;
                // visibility is set again after binding below.
                if (chkMResultHide.IsChecked == true)
                {
                    column8.Visible = false;
                }
                else
                {
                    column8.Visible = true;
                }
                DevExpress.Xpf.Grid.FormatCondition column8_1 = new DevExpress.Xpf.Grid.FormatCondition();
                column8_1.Expression = "[price_cal" + i.ToString() + "]  < 0";
                column8_1.FieldName = "price_cal" + i.ToString();
                column8_1.PredefinedFormatName = "RedText";
                dataview.FormatConditions.Add(column8_1);
                dataGrid1.Columns.Add(column8);
                m_dtTable.Columns.Add(column8.FieldName, typeof(double));
                dataGrid1.SetColumnTypeNumber(column8.Name, GVar.ConfigDB.OptPriceDecNum, false, false, true);
                // 멀티단가-%
                GridColumn column9 = new GridColumn();
                column9.HorizontalHeaderContentAlignment = HorizontalAlignment.Center;
                column9.Header = "%";
                column9.FieldName = "percent" + i.ToString();
                column9.Name = "percent" + i.ToString();
                DevExpress.Xpf.Grid.FormatCondition column9_1 = new DevExpress.Xpf.Grid.FormatCondition();
                column9_1.Expression = "[percent" + i.ToString() + "]  < 0";
                column9_1.FieldName = "percent" + i.ToString();
                column9_1.PredefinedFormatName = "RedText";
                dataview.FormatConditions.Add(column9_1);
                if (chkMPctHide.IsChecked == true)
                {
                    column9.Visible = false;
                }
                else
                {
                    column9.Visible = true;
                }
                column9.Width = 80;
                column9.VisibleIndex = Column_count++;
                dataGrid1.Columns.Add(column9);
                m_dtTable.Columns.Add(column9.FieldName, typeof(double));
                // Percent values are shown with two decimals.
                dataGrid1.SetColumnTypePercent(column9.Name,2);

                band.Columns.Add(column);
                band.Columns.Add(column2);
                band.Columns.Add(column3);
                band.Columns.Add(column4);
                band.Columns.Add(column6);
                band.Columns.Add(column7);
                band.Columns.Add(column8);
                band.Columns.Add(column9);
                
                // 다중단가표현.
                dataGrid1.Bands.Add(band);
            }
            // EndUpdate closes the batch opened before the loop, so the grid lays out all new
            // columns at once.
            dataGrid1.Columns.EndUpdate();

            // The order matters. Add_Multi_Basic gives every level cell its defaults,
            // Add_Multi_Value overwrites them where a stored record exists, LoadDataTable prepares
            // the save buffer, and only then are derived values computed.
            Add_Multi_Basic();

            Add_Multi_Value();

            LoadDataTable();

            int Rows = m_dtTable.Rows.Count;
            // Each loaded row gets its price_cal and percent values for all displayed levels.
            for (int i = 0; i < Rows; i++)
            {
                DispRealMPriceInfo(i);
            }
            // Edits are accepted again only after every row has its derived values.
            Is_Save_type = true;

            // Column visibility is applied again after binding, from the two hide checkboxes.
            for (int i = 1; i <= iMultiNumber; i++)
            {
                if (chkMResultHide.IsChecked == true)
                {
                    dataGrid1.Columns.GetColumnByFieldName("price_cal" + i.ToString()).Visible = false;
                }
                else
                {
                    dataGrid1.Columns.GetColumnByFieldName("price_cal" + i.ToString()).Visible = true;
                }
                if (chkMPctHide.IsChecked == true)
                {
                    dataGrid1.Columns.GetColumnByFieldName("percent" + i.ToString()).Visible = false;
                }
                else
                {
                    dataGrid1.Columns.GetColumnByFieldName("percent" + i.ToString()).Visible = true;
                }
            }
            
            Cursor = Cursors.Arrow;
        }

        private string GetSqlMutilPriceName()
        { 
            string Sql = string.Empty;
            Sql = " select seq, ";
            // IIF with & joining is Access-style SQL. An empty name becomes the fixed prefix
            // followed by seq, e.g. seq 2 gives the prefix and 2.
            Sql += " IIF(pricename = '', '다중단가' & seq, pricename) AS pricename ";
            Sql += " from multi_price_name  ";
            Sql += "  where ";
            
            // Only names of the current side are read, so buy and sale levels can carry different
            // names.
            Sql += "  biztype = " + Biz_type;
            Sql += "  order by seq asc ";

            return Sql;
        }

        private string GetSqlSelect_Product()
        {
            // One row per product and office detail row; prices come from the product_d row.
            // min_optimum_qty and max_optimum_qty are always selected as 0. Select_Base appends
            // the office filter and the other conditions.
            string sql = " select  a.code, a.code1, a.name, a.norm, a.code2, a.packqty, b.buyprice,  b.saleprice, b.baseprice, a.pce_bcode1, 0 as min_optimum_qty,  0 as max_optimum_qty, a.data_created, a.data_creator, a.data_updated, a.data_updater, a.hidden, b.ocode  from product_m as a   inner join product_d as b  on a.code = b.pcode  inner join product_category as c on a.prod_cate_code = c.code ";
                        
            return sql;
        }

        private string GetSqlSelect_Multi_Price()
        { 
            string sql = string.Empty;
            // Left-joins each product to its stored levels of the login office. A product with no
            // level gives a row with null b columns, which Add_Multi_Value filters out with b.nidx
            // is not null.
            sql = " select a.code, b.nidx, b.ocode, b.biztype, b.pcode, b.seq, b.price, b.price_type, ";
            sql += " b.remarks, a.data_created, a.data_creator, a.data_updated, a.data_updater from ";
            sql += " product_m as a ";
            sql += " left join multi_price as b on (a.code = b.pcode AND b.ocode =  " + GVar.LoginUser.OfficeCode + ")";
            sql += " inner join product_category as c on a.prod_cate_code = c.code ";
            // The inner join to product_d limits the result to products that have a detail row for
            // the login office.
            sql += " inner join product_d as d on (a.code = d.pcode AND d.ocode =  " + GVar.LoginUser.OfficeCode + ")";

            return sql;
        }

        private void Select_Base()
        {
            string query = GetSqlSelect_Product();

            string Where = string.Empty;
            
            #region 기본조건

            // The search text narrows results only when at least one field is selected in the find
            // setup.
            if (txtFind.Text != string.Empty)
            {
                if (m_FindSetupWindow.SelCount() > 0)
                {
                    Where += " AND (" + m_FindSetupWindow.GetSQL(txtFind.Text) + ")";
                }
            }
            // 구매거래처
            long custCode;
            // The customer filter applies only when the finder holds a code that parses as a
            // number.
            if (fbCustomer.Code != string.Empty && long.TryParse(fbCustomer.Code, out custCode))
            {
                Where += string.Format(" AND b.cust_buy_code_d = {0}", custCode);
            }

            //숨김제품 제외조건
            if (chkHidden.IsChecked == false)
            {
                // Hidden products are left out unless chkHidden is checked.
                Where += string.Format(" AND a.hidden = {0}", 0);
            }

            // 제품구분 관련조건 추가
            if (int.Parse(cmbProduct.SelectedValue.ToString()) != -1)
            {
                // Any category other than -1 (all) filters by code2 prefix. For example, a
                // selected value of "01" matches every category code starting with "01".
                Where += " AND c.code2 like " + " '" + cmbProduct.SelectedValue + "%' ";
            }
            #endregion

            // The office condition always opens the WHERE clause, so every added condition can
            // start with AND.
            query += " WHERE b.ocode = " +  GVar.LoginUser.OfficeCode ;

            if (Where != string.Empty)
            {
                query += Where;

            }
            query += " ORDER BY a.code";

            // The previous table is disposed before the new one replaces it and is bound to the
            // grid.
            m_dtTable?.Dispose();
            
            m_dtTable = GVar.Db.GetDataTable(query, true, false);
            dataGrid1.ItemsSource = m_dtTable;

            // An empty result shows a floating no-rows message; otherwise the grid view takes
            // focus.
            if (m_dtTable.Rows.Count == 0)
            {
                MjWpfForms.FloatMsg.Show(Properties.Resources.MSG_ROWS_ZERO, this);
            }
            if (m_dtTable.Rows.Count > 0)
            {
                dataGrid1.View.Focus();
            }
        }

        private void Add_Multi_Basic()
        {
            // Gives every level of every row the values a new level would be saved with: login
            // office, current Biz_type, seq equal to the level number, and the default method from
            // cmbDefMType. For example, with index 2 every price_typeN starts as percent.
            int RowCnt = m_dtTable.Rows.Count;
            int iMultiNumber = int.Parse(cmbMultiNumber.SelectedValue.ToString());
            for (int i = 0; i < RowCnt; i++)
            {
                for (int i2 = 1; i2 <= iMultiNumber; i2++)
                {
                    // Rows are reached by index in m_dtTable, the same order the grid was just
                    // bound with.
                    DataRow contentsRow = m_dtTable.Rows[i];
                    contentsRow["ocode" + i2.ToString()] = GVar.LoginUser.OfficeCode;
                    contentsRow["biztype" + i2.ToString()] = Biz_type;
                    contentsRow["seq" + i2.ToString()] = i2;
                    contentsRow["price_type" + i2.ToString()] = cmbDefMType.SelectedIndex;
                }
            }
        }

        /// <summary>
        /// 저장된 다중단가 값을 그리드 테이블에 반영.
        /// </summary>
        private void Add_Multi_Value()
        {
            string sql = GetSqlSelect_Multi_Price();

            string Where = string.Empty;

            #region 기본조건

            if (txtFind.Text != string.Empty)
            {
                if (m_FindSetupWindow.SelCount() > 0)
                {
                    Where += " AND (" + m_FindSetupWindow.GetSQL(txtFind.Text) + ")";
                }
            }
            // 구매거래처
            long custCode;
            if (fbCustomer.Code != string.Empty && long.TryParse(fbCustomer.Code, out custCode))
            {
                // Same filters as Select_Base, but here the product detail table is aliased d.
                Where += string.Format(" AND d.cust_buy_code_d = {0}", custCode);
            }

            //숨김제품 제외조건
            if (chkHidden.IsChecked == false)
            {
                Where += string.Format(" AND a.hidden = {0}", 0);
            }

            // 제품구분 관련조건 추가
            if (int.Parse(cmbProduct.SelectedValue.ToString()) != -1)
            {
                Where += " AND c.code2 like " + " '" + cmbProduct.SelectedValue + "%' ";
            }

            // This condition is always added, so Where is never empty and the WHERE clause is
            // always written.
            Where += " AND b.nidx is not null";
            #endregion
            
            if (Where != string.Empty)
            {
                sql += " WHERE" + Where.Substring(4); //앞의 " AND"(4자)를 제거하여 WHERE 로 바꾸기위한 의도.

            }
            // Ordered by product and seq, the order in which the loop below meets matching
            // records.
            sql += " ORDER BY a.code, b.seq";

            m_dtTable_Type?.Dispose();

            // The previous stored-level table is disposed before it is replaced.
            m_dtTable_Type = GVar.Db.GetDataTable(sql, true, false);
            
            int RowCnt = m_dtTable.Rows.Count;
            int RowCol = m_dtTable_Type.Rows.Count;
            int iMultiNumber = int.Parse(cmbMultiNumber.SelectedValue.ToString());
            // For each grid row, every stored record is checked. One whose code, seq and biztype
            // match is copied into level slot seq, so the work grows with rows times records times
            // levels.
            for (int i = 0; i < RowCnt; i++)
            {
                for (int j = 0; j < RowCol; j++)
                {
                    DataRow contentsRow = m_dtTable_Type.Rows[j];
                    for (int i2 = 1; i2 <= iMultiNumber; i2++)
                    {
                        // The code is read from the grid by row handle i, and the write below goes
                        // to m_dtTable.Rows[i]. A record whose seq is above the displayed level
                        // count matches no slot and is not shown.
                        if (dataGrid1.GetCellValue(i, "code").ToString() == contentsRow["code"].ToString())
                            if (contentsRow["seq"].ToString() != "")
                                if (i2 == int.Parse(contentsRow["seq"].ToString()))
                                    if (Biz_type == int.Parse(contentsRow["biztype"].ToString()))
                                    {
                                        DataRow contentsRow2 = m_dtTable.Rows[i];
                                        // Copying nidx makes later saves of this level update the
                                        // stored record instead of inserting a new one.
                                        contentsRow2["nidx" + i2.ToString()] = contentsRow["nidx"];
                                        contentsRow2["seq" + i2.ToString()] = contentsRow["seq"];
                                        // The method keeps the Add_Multi_Basic default unless the
                                        // stored record supplies one.
                                        if (contentsRow["nidx"].ToString() != string.Empty)
                                        {
                                            contentsRow2["price_type" + i2.ToString()] = contentsRow["price_type"];
                                        }
                                        contentsRow2["price" + i2.ToString()] = contentsRow["price"];
                                        // break leaves the level loop once the matching slot has
                                        // been filled.
                                        break;
                                    }
                    }
                }
            }
        }

        private void dataview_CellValueChanged(object sender, CellValueChangedEventArgs e)
        {
            // Runs after each cell change the user commits. It confirms if needed, handles
            // delete-by-zero, recalculates the row, then saves the level or the product.
            if (Is_Save_type == false)  //값 설정 중이면 return.
                return;
            if (Is_Save_New_Add_type == false)  //신규저장이 아니면 return;
                return;

            // Edit중 데이터 수정.
            DataRowView row = dataGrid1.GetRow(e.RowHandle) as DataRowView;

            // With chkLock checked every edit needs confirmation. Declining puts the old value
            // back into the bound row and saves nothing.
            if (chkLock.IsChecked == true)
            {

                if (MessageBox.Show("정말 수정하시겠습니까?\n이전데이터:" + e.OldValue, "확인", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                {
                    row.Row[e.Column.Name] = e.OldValue;
                    return;
                }
            }

            bool _isSucc = false;
            // Keeps only the digits of the column name, which for level columns is the level
            // number. For example, "price3" gives "3", used to reach the other cells of that
            // level.
            string _sField = Regex.Replace(e.Column.Name, @"\D", "");

            // 가격부분만 삭제
            if (e.Column.Name == "price" + _sField && e.Value.ToString() == "0" && e.OldValue.ToString() != "" && e.OldValue.ToString() != String.Empty)
            {
                // Setting a stored input to 0 asks whether to delete the level. Yes deletes it
                // when delete authority is present; No saves 0 as an ordinary value.
                if (MessageBox.Show("다중단가를 삭제할까요?\n[아니오] 선택시 0값을 저장합니다.", "확인", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    // 기존 데이타 있을 때
                    // 삭제권한체크 - 정정전표
                    if (!GVar.Auth.CheckAuth(this.GetType().Name, AuthorityType.DEL))
                    {
                        // Without delete authority the old value is put back and nothing is saved.
                        row.Row[e.Column.Name] = e.OldValue;
                        return;
                    }

                    // A level with no nidx has no record to delete. It falls through to the normal
                    // path below, which saves the level with price 0.
                    if (dataGrid1.GetCellValue(e.RowHandle, "nidx" + _sField).ToString() != string.Empty)
                    {
                        int _nNidx;
                        _nNidx = int.Parse(dataGrid1.GetCellValue(e.RowHandle, "nidx" + _sField).ToString());

                        if (DataDelete(_nNidx))
                        {
                            //수정할 수 있는 상태인지 검사
                            Is_Save_type = false;

                            // After the delete, the level's cells are cleared with saving paused,
                            // so the clearing is not saved back.
                            dataGrid1.SetCellValue(e.RowHandle, "price" + _sField, "");
                            dataGrid1.SetCellValue(e.RowHandle, "nidx" + _sField, "");
                            dataGrid1.SetCellValue(e.RowHandle, "price_cal" + _sField, "");
                            dataGrid1.SetCellValue(e.RowHandle, "percent" + _sField, "");

                            Is_Save_type = true;

                        }
                        else
                        {
                            MessageBox.Show(Properties.Resources.MSG_DEL_FAIL);
                            return;
                        }

                        // Returns without recalculating, because the level has no values left.
                        return;
                    }
                }
                else {

                    // Choosing No writes 0 into the bound row, and the normal save below stores
                    // it.
                    row.Row[e.Column.Name] = 0;
                }
            }
            // 값 표현
            DispRealMPriceInfo(e.RowHandle);

            // 칼럼 "가격"의 tag
            if (e.Column.Tag == null)
            {
                // Columns created in btnQuery_Click have no Tag; a column with a Tag is saved as
                // product data through Save_Product. A changed method is saved only for a level
                // that already has a record, so picking a method alone creates nothing.
                if (e.Column.Name == "price_type" + _sField)
                {
                    if (dataGrid1.GetCellValue(e.RowHandle, "nidx" + _sField).ToString() != string.Empty)
                    {
                        _isSucc = Save_Multi_Price(_sField);
                    }
                    else
                    {
                        _isSucc = true;
                    }
                }
                else
                {
                    _isSucc = Save_Multi_Price(_sField);
                }
            }
            else
            {
                _isSucc = Save_Product();
            }

            // On failure the old value is put back into the bound row after the message.
            if (!_isSucc)
            {
                MessageBox.Show(Properties.Resources.MSG_SAVE_FAIL);
                row.Row[e.Column.Name] = e.OldValue;
                return;
            }

        }

        /// <summary>
        /// Recomputes price_cal and percent of every displayed level in one row, from its method,
        /// its input and the base price chosen in cmbBasePrice. Levels whose input cell is empty
        /// are left untouched.
        /// </summary>
        private void DispRealMPriceInfo(int _Row)
        {
            // 다중단가 Grid 셋팅 .
            int price_type; // 적용법
            double price; // 다중단고 입력값
            double price_cal; // 다중단가 계산값
            double BasePrice = 0; // 기준 단가
            double price_percent = 0; // 다중단가 입력값 %.
            // Levels run from 1 to the selected count, matching the column suffixes created in
            // btnQuery_Click.
            int iMultiNumber = int.Parse(cmbMultiNumber.SelectedValue.ToString());
            price_cal = 0;
            price_percent = 0;
            for (int i = 1; i <= iMultiNumber; i++)
            {
                // An empty method counts as 0 (direct).
                if (dataGrid1.GetCellValue(_Row, "price_type" + i).ToString() == string.Empty)
                {
                    price_type = 0;
                }
                else
                {
                    price_type = int.Parse(dataGrid1.GetCellValue(_Row, "price_type" + i).ToString());
                }
                if (dataGrid1.GetCellValue(_Row, "price" + i).ToString() == string.Empty)
                {
                    price = 0;
                }
                else
                {
                    price = double.Parse(dataGrid1.GetCellValue(_Row, "price" + i).ToString());
                    // Index 0, 1 or 2 reads the base from buyprice, saleprice or baseprice; no
                    // selection gives a base of 0.
                    if (cmbBasePrice.SelectedIndex == -1)
                    {
                        BasePrice = 0;
                    }
                    else if (cmbBasePrice.SelectedIndex == 0)
                    {
                        BasePrice = double.Parse(dataGrid1.GetCellValue(_Row, "buyprice").ToString());
                    }
                    else if (cmbBasePrice.SelectedIndex == 1)
                    {
                        BasePrice = double.Parse(dataGrid1.GetCellValue(_Row, "saleprice").ToString());
                    }
                    else if (cmbBasePrice.SelectedIndex == 2)
                    {
                        BasePrice = double.Parse(dataGrid1.GetCellValue(_Row, "baseprice").ToString());
                    }

                    // Example with base 1,000 and input 10: direct gives 10, add gives 1,010,
                    // percent gives 1,000 × 0.10 = 100. Percent is rounded to the price decimals
                    // with halves away from zero, so 10% of 125 with 0 decimals gives 13.
                    if (price_type == 0)
                    {
                        price_cal = price;
                    }
                    if (price_type == 1)
                    {
                        price_cal = BasePrice + price;
                    }
                    else if (price_type == 2)
                    {
                        price_cal = System.Math.Round(BasePrice * (price / 100), GVar.ConfigDB.OptPriceDecNum, System.MidpointRounding.AwayFromZero);
                    }

                    // 원단위처리
                    int iUnitFlag = 0;
                    int iUnitNumber = 0;
                    int iTmp = 0;

                    // The rounding options are read from the config for every level of every row.
                    // A value that does not parse leaves 0, which turns rounding off.
                    if (int.TryParse(GVar.ConfigDB.GetValue("원단위처리", "0", false), out iTmp))
                    {
                        iUnitFlag = iTmp;
                    }
                    if (int.TryParse(GVar.ConfigDB.GetValue("원단위자리수", "0", false), out iTmp))
                    {
                        iUnitNumber = iTmp;
                    }

                    // Unit rounding applies only to derived values (add or percent), never to a
                    // direct price. dUnit is 10^(|digits|+1), so digits 1 gives 100 and 1,234
                    // becomes 1,200 (flag 1, round), 1,300 (flag 2, up) or 1,200 (flag 3, down).
                    if (price_type != 0 && iUnitFlag != 0)
                    {
                        double dUnit = System.Math.Pow(10, System.Math.Abs(iUnitNumber) + 1);

                        switch (iUnitFlag)
                        {
                            case 1:
                                price_cal = System.Math.Round((price_cal) / dUnit, System.MidpointRounding.AwayFromZero) * dUnit;
                                break;
                            case 2:
                                price_cal = System.Math.Ceiling((price_cal) / dUnit) * dUnit;
                                break;
                            case 3:
                                price_cal = System.Math.Floor((price_cal) / dUnit) * dUnit;
                                break;
                        }
                    }

                    // In percent mode the percent shown is the input itself. Otherwise it is the
                    // computed value as a share of the base, e.g. 1,010 on 1,000 gives 101, and a
                    // zero base gives 0 so no division by zero occurs.
                    if (price_type == 2)
                    {
                        price_percent = price;
                    }
                    else if (BasePrice == 0)
                    {
                        price_percent = 0;
                    }
                    else
                    {
                        price_percent = (price_cal / BasePrice) * 100;
                    }

                    // Saving is paused around these writes so that the computed cells are not
                    // handled as user edits.
                    Is_Save_type = false;

                    dataGrid1.SetCellValue(_Row, "price_cal" + i, price_cal);
                    dataGrid1.SetCellValue(_Row, "percent" + i, price_percent);

                    Is_Save_type = true;
                }
            }
        }

        /// <summary>
        /// Saves level _i (a level number as text) of the focused row. It reads the key cells and
        /// input, fills the buffer through AssignData, then inserts when nidx is empty and updates
        /// otherwise. It reads the focused row rather than a passed handle, so the edited row must
        /// have focus.
        /// </summary>
        private bool Save_Multi_Price(string _i)
        {
            bool _isSucc = false;
            // Kept so the new nidx is written back to the same row after the insert.
            int nRow = int.Parse(dataGrid1.View.FocusedRowHandle.ToString());
            // 상품코드
            int PCode = int.Parse(dataGrid1.GetCellValue(dataGrid1.View.FocusedRowHandle, "code").ToString());
            // 다중단가일련번호
            int _nidx;
            // An empty nidx means the level has no stored record yet. It becomes 0, which selects
            // insert below.
            if (dataGrid1.GetCellValue(dataGrid1.View.FocusedRowHandle, "nidx" + _i).ToString() == string.Empty)
            {
                _nidx = 0;
            }
            else
            {
                _nidx = int.Parse(dataGrid1.GetCellValue(dataGrid1.View.FocusedRowHandle, "nidx" + _i).ToString());
            }
            // 오피스코드
            int _norg = int.Parse(dataGrid1.GetCellValue(dataGrid1.View.FocusedRowHandle, "ocode" + _i).ToString());
            // 거래구분
            int _ndoctype = int.Parse(dataGrid1.GetCellValue(dataGrid1.View.FocusedRowHandle, "biztype" + _i).ToString());
            // 순번
            int _nseq = int.Parse(dataGrid1.GetCellValue(dataGrid1.View.FocusedRowHandle, "seq" + _i).ToString());
            // 입력값
            double _silprice;
            // An empty input is saved as 0.
            if (dataGrid1.GetCellValue(dataGrid1.View.FocusedRowHandle, "price" + _i).ToString() == string.Empty)
            {
                _silprice = 0;
            }
            else
            {
                _silprice = double.Parse(dataGrid1.GetCellValue(dataGrid1.View.FocusedRowHandle, "price" + _i).ToString());
            }
            // 적용법
            int _price_type = int.Parse(dataGrid1.GetCellValue(dataGrid1.View.FocusedRowHandle, "price_type" + _i).ToString());

            if (!AssignData(PCode, _nidx, _norg, _ndoctype, _nseq, _silprice, _price_type))
            {
                return false;
            }

            if (_nidx == 0)
            {
                _isSucc = DbInsert();

                if (!_isSucc)
                {
                    // This message is shown here, and the caller shows its own failure message and
                    // restores the old value.
                    MessageBox.Show(Properties.Resources.MSG_SAVE_FAIL);
                    return false;
                }
                // The new nidx is written with Is_Save_New_Add_type off, so this write does not
                // start another save. Later edits of the level then update instead of insert.
                Is_Save_New_Add_type = false;
                dataGrid1.SetCellValue(nRow, "nidx" + _i, NIDX);
                Is_Save_New_Add_type = true;
            }
            else
            {
                _isSucc = DbUpdate();

                if (!_isSucc)
                {
                    MessageBox.Show(Properties.Resources.MSG_SAVE_FAIL);
                    return false;
                }
            }
            return true;

        }

        /// <summary>
        /// Resets the buffer to one new row from m_dbObject.GetNewRow and writes every level field
        /// into it through TableBase.ChangedAssign. It returns true in every case shown.
        /// </summary>
        private bool AssignData(int _PCode, int _Nidx, int _Ocode, int _Biztype, int _Seq, double _Price, int _Price_type)
        {
            // Clearing first leaves the row from GetNewRow as Rows[0], the only row DbInsert and
            // DbUpdate read.
            m_dtTable_Save.Rows.Clear();
            m_dbObject.GetNewRow(m_dtTable_Save);

            DataRow contentsRow = m_dtTable_Save.Rows[0];
            TableBase.ChangedAssign(contentsRow, "pcode", _PCode);                     // 상품코드
            // 0 for a level without a record. DbInsert reads nidx from the row again after
            // InsertRow returns.
            TableBase.ChangedAssign(contentsRow, "nidx", _Nidx);                        // 일련번호
            TableBase.ChangedAssign(contentsRow, "ocode", _Ocode);                      // 사업장코드
            TableBase.ChangedAssign(contentsRow, "biztype", _Biztype);                  // 거래구분
            TableBase.ChangedAssign(contentsRow, "seq", _Seq);                          // 거래순번
            TableBase.ChangedAssign(contentsRow, "price", _Price);                      // 단가
            TableBase.ChangedAssign(contentsRow, "price_type", _Price_type);            // 적용범
            // A new level gets empty remarks; DbUpdate keeps the stored ones.
            TableBase.ChangedAssign(contentsRow, "remarks", string.Empty);              // 비고

            return true;
        }

        /// <summary>
        /// Stamps creator and updater with the login user's code and inserts the buffer row. On
        /// success it copies the row's nidx into NIDX for Save_Multi_Price.
        /// </summary>
        private bool DbInsert()
        {
            m_dtTable_Save.Rows[0]["data_creator"]                  = GVar.LoginUser.UserCode;
            m_dtTable_Save.Rows[0]["data_updater"]                  = GVar.LoginUser.UserCode;

            if (!m_dbObject.InsertRow(m_dtTable_Save.Rows[0], true))
            {
                return false;
            }
            // Read after InsertRow, so the value is whatever the row holds once the insert has
            // returned.
            NIDX = m_dtTable_Save.Rows[0]["nidx"].ToString();
            return true;
        }

        /// <summary>
        /// Stamps the updater and updates the buffer row, which holds the record's nidx from
        /// AssignData.
        /// </summary>
        private bool DbUpdate()
        {
            m_dtTable_Save.Rows[0]["data_updater"]                  = GVar.LoginUser.UserCode;
            // Replaces the empty remarks written by AssignData with the stored ones, read by nidx;
            // a null scalar becomes DBNull.Value.
            m_dtTable_Save.Rows[0]["remarks"] = GVar.Db.ExecuteScalarObject("SELECT remarks FROM multi_price WHERE nidx = " + m_dtTable_Save.Rows[0]["nidx"]) ?? DBNull.Value;

            return m_dbObject.UpdateRow(m_dtTable_Save.Rows[0], true);
        }

        /// <summary>
        /// Saves the focused row's product columns. It finds the row's position in m_dtTable by
        /// product code, reads the editable cells with empty ones as 0, writes them into that row
        /// and updates it through the product table object.
        /// </summary>
        private bool Save_Product()
        {
            bool _isSucc = false;
            int Rows = m_dtTable.Rows.Count;
            int _cnt = 0;
            int PCode = int.Parse(dataGrid1.GetCellValue(dataGrid1.View.FocusedRowHandle, "code").ToString());
            // Compares codes as text to find the m_dtTable index of the focused product.
            for (int i = 0; i < Rows; i++)
            {
                DataRow contentsRow = m_dtTable.Rows[i];
                if (contentsRow["code"].ToString() == PCode.ToString())
                {
                    _cnt = i;
                    break;
                }
            }

            string _code2 = dataGrid1.GetCellValue(dataGrid1.View.FocusedRowHandle, "code2").ToString();
            int _packqty = 0;
            double _buyprice = 0;
            double _saleprice = 0;
            double _baseprice = 0;
            double _min_optimum_qty = 0;
            double _max_optimum_qty = 0;

            // Each empty cell keeps the 0 it started with; packqty is parsed as an integer, prices
            // and quantities as doubles.
            if (dataGrid1.GetCellValue(dataGrid1.View.FocusedRowHandle, "packqty").ToString() != string.Empty)
            {
                _packqty = int.Parse(dataGrid1.GetCellValue(dataGrid1.View.FocusedRowHandle, "packqty").ToString());
            }

            if (dataGrid1.GetCellValue(dataGrid1.View.FocusedRowHandle, "buyprice").ToString() != string.Empty)
            {
                _buyprice = double.Parse(dataGrid1.GetCellValue(dataGrid1.View.FocusedRowHandle, "buyprice").ToString());
            }

            if (dataGrid1.GetCellValue(dataGrid1.View.FocusedRowHandle, "saleprice").ToString() != string.Empty)
            {
                _saleprice = double.Parse(dataGrid1.GetCellValue(dataGrid1.View.FocusedRowHandle, "saleprice").ToString());
            }

            if (dataGrid1.GetCellValue(dataGrid1.View.FocusedRowHandle, "baseprice").ToString() != string.Empty)
            {
                _baseprice = double.Parse(dataGrid1.GetCellValue(dataGrid1.View.FocusedRowHandle, "baseprice").ToString());
            }
            if (dataGrid1.GetCellValue(dataGrid1.View.FocusedRowHandle, "min_optimum_qty").ToString() != string.Empty)
            {
                _min_optimum_qty = double.Parse(dataGrid1.GetCellValue(dataGrid1.View.FocusedRowHandle, "min_optimum_qty").ToString());
            }
            if (dataGrid1.GetCellValue(dataGrid1.View.FocusedRowHandle, "max_optimum_qty").ToString() != string.Empty)
            {
                _max_optimum_qty = double.Parse(dataGrid1.GetCellValue(dataGrid1.View.FocusedRowHandle, "max_optimum_qty").ToString());
            }

            string _pce_bcode1 = dataGrid1.GetCellValue(dataGrid1.View.FocusedRowHandle, "pce_bcode1").ToString();

            // The assignment writes into the m_dtTable row found above, and that same row is then
            // saved.
            if (!AssignData_Product(PCode, _code2, _packqty, _buyprice, _saleprice, _baseprice, _pce_bcode1, _min_optimum_qty, _max_optimum_qty, _cnt))
            {
                return false;
            }

            _isSucc = DbUpdate_Product(_cnt);

            if (!_isSucc)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes the given values into the existing m_dtTable row at _Row through
        /// TableBase.ChangedAssign, together with the login office code.
        /// </summary>
        private bool AssignData_Product(int _Code, string _Code2, int _Packqty, double _Buyprice, double _Saleprice, double _BasePrice, string _Pce_Bcode1, double _Min_optimum_qty, double _Max_optimum_qty, int _Row)
        {
            DataRow contentsRow = m_dtTable.Rows[_Row];

            TableBase.ChangedAssign(contentsRow, "code", _Code);                           // 코드
            TableBase.ChangedAssign(contentsRow, "code2", _Code2);                         // 관리코드
            TableBase.ChangedAssign(contentsRow, "ocode", GVar.LoginUser.OfficeCode);      // 사업장코드
            TableBase.ChangedAssign(contentsRow, "packqty", _Packqty);                     // 박스입수
            TableBase.ChangedAssign(contentsRow, "buyprice", _Buyprice);                   // 구매단가
            TableBase.ChangedAssign(contentsRow, "saleprice", _Saleprice);                 // 매출단가
            TableBase.ChangedAssign(contentsRow, "basePrice", _BasePrice);                 // 기준단가
            TableBase.ChangedAssign(contentsRow, "pce_Bcode1", _Pce_Bcode1);               // 낱개 바코드.

            return true;
        }

        /// <summary>
        /// Stamps the updater on the m_dtTable row at _Row and saves it through
        /// UpdateRow_MutiPrice.
        /// </summary>
        private bool DbUpdate_Product(int _Row)
        {
            m_dtTable.Rows[_Row]["data_updater"] = GVar.LoginUser.UserCode;

            return m_dbObject_Product.UpdateRow_MutiPrice(m_dtTable.Rows[_Row], false);
        }

        /// <summary>
        /// Same as DbUpdate_Product but takes the row itself. Used by the bulk product update and
        /// the level-1 copy.
        /// </summary>
        private bool DbUpdate_Product_nRow(DataRow _nRow)
        {
            _nRow["data_updater"] = GVar.LoginUser.UserCode;

            return m_dbObject_Product.UpdateRow_MutiPrice(_nRow, false);
        }

        //일괄삭제버튼(붉은색 칼럼 삭제)
        private void btnTotalDelete_Click(object sender, RoutedEventArgs e)
        {
            // Without delete authority the button does nothing and shows no message.
            if (!GVar.Auth.CheckAuth(this.GetType().Name, AuthorityType.DEL))
            {
                return;
            }

            // Acts on the grid's current column; a column with no field name is refused.
            if (dataGrid1.CurrentColumn.FieldName == string.Empty)
            {
                MessageBox.Show("삭제할 칼럼을 선택하세요!");
                return;
            }

            string _sFieldName = dataGrid1.CurrentColumn.FieldName;

            // While the confirmation is shown, the column is tinted red through a style based on
            // its current one. The original style is restored on both answers.
            GridColumn boundColumn  = dataGrid1.Columns[_sFieldName];
            Style _bak              = boundColumn.CellStyle;
            Style style             = new Style(typeof(LightweightCellEditor), _bak);
            bool _isSucc = false;

            style.Setters.Add(new Setter(LightweightCellEditor.BackgroundProperty, Brushes.Red));

            // Removing the digits leaves the base name. For example, "price4" gives level "4" and
            // name "price"; only a level's input column is accepted.
            string _Columns_Last_Char = Regex.Replace(_sFieldName, @"\D", "");

            if (_Columns_Last_Char != string.Empty)
            {
                _sFieldName = _sFieldName.Replace(_Columns_Last_Char, "");
            }

            if (_sFieldName == "price")
            {
                boundColumn.CellStyle = style; //style색 변환.

                if (MessageBox.Show("현재 선택된 칼럼[붉은색]의 모든 다중단가를 일괄삭제하시겠습니까?\n※삭제후 복구는 불가능합니다.", "다중단가 삭제", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    // Deletes the records of that level for every loaded row.
                    _isSucc = Delete_Multi_Price(_Columns_Last_Char);

                    boundColumn.CellStyle = _bak; //style색 변환.

                }
                else
                {
                    boundColumn.CellStyle = _bak; //style색 변환.
                    return;
                }
            }
            else
            {
                MessageBox.Show("일괄삭제 할 다중단가의 [입력값]칼럼을 선택하셔야 합니다.", "확인");
                return;
            }

            // After a successful delete the screen is queried again, so the deleted levels
            // disappear.
            if (!_isSucc)
            {
                MessageBox.Show(Properties.Resources.MSG_DEL_FAIL);
                return;
            }

            btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        //다중단가 일괄 삭제.
        private bool Delete_Multi_Price(string _MutilLine)
        {
            // Deletes the stored record of level _MutilLine for every loaded row and stops at the
            // first failure. Rows without nidx count as success. The result is that of the last
            // row handled, so an empty table returns false.
            bool isDeleteSucc = false;
            int nCntG = m_dtTable.Rows.Count;
            int _Delt_Idx;

            // The progress dialog advances once per row and is closed before returning, also after
            // a break.
            MjWpfForms.ProgressDialog dlg = new MjWpfForms.ProgressDialog();
            dlg.Show(Owner, "일괄삭제중...", nCntG);

            for (int i = 0; i < nCntG; i++)
            {
                DataRow contentsRow = m_dtTable.Rows[i];

                // A non-empty nidx cell means the row has a stored record for this level.
                if (contentsRow["nidx" + _MutilLine].ToString() != string.Empty)
                {
                    _Delt_Idx = int.Parse(contentsRow["nidx" + _MutilLine].ToString());
                    isDeleteSucc = DataDelete(_Delt_Idx);
                    if (!isDeleteSucc)
                    {
                        break;
                    }
                }
                else
                {
                    isDeleteSucc = true;
                }

                dlg.Increase();
            }
            dlg.Close();
            return isDeleteSucc;
        }

        /// <summary>
        /// Deletes one multi_price record by passing its nidx as text to m_dbObject.DeleteRow.
        /// </summary>
        private bool DataDelete(int _Nidx)
        {
            string _ncode;
            _ncode = _Nidx.ToString();

            if (_ncode == null)
            {
                MessageBox.Show(Properties.Resources.MSG_DEL_SELECT);
                return false;
            }


            // DeleteRow's false result is passed straight to the caller, which shows the failure
            // message.
            if (!m_dbObject.DeleteRow(_ncode, false))
            {
                return false;
            }

            return true;
        }

        //일괄수정 버튼
        private void btnTotalSave_Click(object sender, RoutedEventArgs e)
        {

            // Without input authority the button does nothing and shows no message.
            if (!GVar.Auth.CheckAuth(this.GetType().Name, AuthorityType.INPUT))
            {
                return;
            }
            
            if (dataGrid1.CurrentColumn.FieldName == string.Empty)
            {
                MessageBox.Show("일괄수정할 칼럼을 선택하세요!");
                return;
            }

            string _sFieldName = dataGrid1.CurrentColumn.FieldName;

            GridColumn boundColumn              = dataGrid1.Columns[_sFieldName];
            Style _bak                          = boundColumn.CellStyle;
            Style style                         = new Style(typeof(LightweightCellEditor), _bak);
            string _sDefMType;

            style.Setters.Add(new Setter(LightweightCellEditor.BackgroundProperty, Brushes.Red));
            
            // Reads the focused row's value of the chosen column before the name is stripped. For
            // a price_type column it becomes the preset method in the popup.
            _sDefMType = GetRowDefMType(dataGrid1.View.FocusedRowHandle, _sFieldName);

            // For example, "price_type2" gives level "2" and name "price_type".
            string _Columns_Last_Char = Regex.Replace(_sFieldName, @"\D", "");

            if (_Columns_Last_Char != string.Empty)
            {
                _sFieldName = _sFieldName.Replace(_Columns_Last_Char, "");
            }

            // Product-wide columns (baseprice, minimum and maximum optimum quantity) go to
            // Save_Total_Product. A level's method or input goes to Save_Totla_Multi_Price, and
            // any other column is refused with its header in the message.
            if (_sFieldName == "baseprice" || _sFieldName == "min_optimum_qty" || _sFieldName == "max_optimum_qty" || _sFieldName == "price_type" || _sFieldName == "price")
            {
                if (_sFieldName == "baseprice" || _sFieldName == "min_optimum_qty" || _sFieldName == "max_optimum_qty")
                {
                    boundColumn.CellStyle = style; //style색 변환.

                    // The column stays tinted red while the popup and confirmation are open, and
                    // the original style is restored when the call returns.
                    Save_Total_Product(_sFieldName);

                    boundColumn.CellStyle = _bak; //style색 변환.
                    return;
                }
                else
                {
                    boundColumn.CellStyle = style; //style색 변환.

                    Save_Totla_Multi_Price(_sFieldName, _Columns_Last_Char, _sDefMType);

                    boundColumn.CellStyle = _bak; //style색 변환.
                    return;
                }
            }
            else
            {
                MessageBox.Show("[" + dataGrid1.CurrentColumn.Header + "] 칸은 [일괄수정]이(가) 지원되지 않습니다.", "확인");
            }
        }

        /// <summary>
        /// Row에 대한 DefMType을 가져옴
        /// </summary>
        private string GetRowDefMType(int _rowHandle, string _sKeyField)
        {
            // A negative handle (no data row focused) gives null.
            if (_rowHandle < 0)
            {
                return null;
            }

            // Reads from the bound DataRow, so the key must be a column of m_dtTable.
            DataRowView row = dataGrid1.GetRow(_rowHandle) as DataRowView;
            return row.Row[_sKeyField].ToString();
        }

        /// <summary>
        /// 일괄Total 저장
        /// </summary>
        private void Save_Total_Product(string _Column_Name)
        {
            // Asks for one value in the popup and asks for confirmation, then updates every loaded
            // product row one by one, stopping at the first failure.
            bool _isSucc = false;
            int Rows = m_dtTable.Rows.Count;
            double iTotalInput = 0;

            // The popup is opened in SAVE mode, which returns the entered number.
            MultiPricePopUpWindow w = new MultiPricePopUpWindow(MultiPricePopUpWindow.MultPriceType.SAVE);
            if (w.ShowDialog() == true)
            {
                // ResultBox_SaveDate holds the number entered in the popup.
                iTotalInput = w.ResultBox_SaveDate;

                if (MessageBox.Show("현재 선택된 칼럼[붉은색]의 모든값을" + iTotalInput.ToString() + "로 수정하시겠습니까?\n※적용후 복구는 불가능합니다."
                    , "확인", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                {
                    return;
                }

                MjWpfForms.ProgressDialog dlg = new MjWpfForms.ProgressDialog();
                dlg.Show(Owner, "일괄수정중...", Rows);

                for (int i = 0; i < Rows; i++)
                {

                    DataRow contentsRow = m_dtTable.Rows[i];

                    if (_Column_Name == "baseprice")
                    {
                        contentsRow["baseprice"] = iTotalInput;
                    }

                    // AcceptChanges runs before the update, so the row reaches UpdateRow_MutiPrice
                    // with its new value but no longer marked Modified.
                    contentsRow.AcceptChanges();

                    _isSucc = DbUpdate_Product_nRow(contentsRow);

                    dlg.Increase();

                    // The loop stops at the first failed row, and the rows before it stay saved.
                    if (!_isSucc)
                    {
                        break;
                    }

                }
                dlg.Close();
                if (!_isSucc)
                {
                    MessageBox.Show(Properties.Resources.MSG_SAVE_FAIL);
                    return;
                }
                FloatMsg.Show(Properties.Resources.MSG_SAVE_SUCC, Owner);

                // A successful run reloads the screen so that recalculated levels use the new
                // values.
                btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
            else
            {
                return;
            }
        }

        private void Save_Totla_Multi_Price(string _Column_Name, string _Columns_Last_Char, string _sDefMType)
        {
            // Applies one value to a whole level column. The popup asks for the value (preset to
            // the focused row's method when a method column is edited), the user confirms, and
            // then each row is saved through the same buffer as a single edit.
            bool _isSucc = false;
            int Rows = m_dtTable.Rows.Count;
            double iTotalInput = 0;

            MultiPricePopUpWindow w = new MultiPricePopUpWindow(MultiPricePopUpWindow.MultPriceType.SAVE);
            // For the method column the popup switches to method selection and starts at the
            // focused row's current method.
            if (_Column_Name == "price_type")
            {
                w.M_DefMType = true;
                w.M_iDefMType = int.Parse(_sDefMType);
            }
            else
            {
                w.M_DefMType = false;
            }

            if (w.ShowDialog() == true)
            {
                iTotalInput = w.ResultBox_SaveDate;
                string _sTotalInput;

                if (_Column_Name == "price_type")
                {
                    // Label for the confirmation: key 0 is direct, 1 is add, anything else is
                    // percent.
                    if (iTotalInput == 0)
                    {
                        _sTotalInput = "직접";
                    }
                    else if (iTotalInput == 1)
                    {
                        _sTotalInput = "+";
                    }
                    else
                    {
                        _sTotalInput = "%";
                    }
                }
                else
                {
                    _sTotalInput = iTotalInput.ToString();
                }
                if (MessageBox.Show("현재 선택된 칼럼[붉은색]의 모든값을 [" + _sTotalInput + "]로 수정하시겠습니까?\n※적용후 복구는 불가능합니다."
                , "확인", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                {
                    return;
                }
                MjWpfForms.ProgressDialog dlg = new MjWpfForms.ProgressDialog();
                dlg.Show(Owner, "일괄수정중...", Rows);

                // 입력값 수정(nidx의 유무로 Insert와 Update를 구별함)
                for (int i = 0; i < Rows; i++)
                {
                    // Each row starts from its current cells, and only the chosen field is
                    // replaced by the entered value.
                    double _nsilprice = 0;
                    int _nidx = 0;

                    DataRow contentsRow = m_dtTable.Rows[i];

                    int _ncode = int.Parse(contentsRow["code"].ToString());
                    // An empty nidx leaves 0, which means the row has no stored record for this
                    // level.
                    if (contentsRow["nidx" + _Columns_Last_Char].ToString() != string.Empty)
                    {
                        _nidx = int.Parse(contentsRow["nidx" + _Columns_Last_Char].ToString());
                    }
                    int _norg = int.Parse(contentsRow["ocode" + _Columns_Last_Char].ToString());
                    int _ndoctype = int.Parse(contentsRow["biztype" + _Columns_Last_Char].ToString());
                    int _nseq = int.Parse(contentsRow["seq" + _Columns_Last_Char].ToString());
                    if (contentsRow["price" + _Columns_Last_Char].ToString() != string.Empty)
                    {
                        _nsilprice = double.Parse(contentsRow["price" + _Columns_Last_Char].ToString());
                    }
                    int _price_type = int.Parse(contentsRow["price_type" + _Columns_Last_Char].ToString());

                    // Only the input or the method is replaced; ocode, biztype and seq keep the
                    // row's current values.
                    if (_Column_Name == "price")
                    {
                        _nsilprice = iTotalInput;
                    }

                    if (_Column_Name == "price_type")
                    {
                        // Converting through the text works for whole numbers only: 2 becomes "2",
                        // while a fraction would not parse.
                        _price_type = int.Parse(iTotalInput.ToString());
                    }

                    if (!AssignData(_ncode, _nidx, _norg, _ndoctype, _nseq, _nsilprice, _price_type))
                    {
                        _isSucc = false;
                        break;
                    }

                    // Rows without a stored level are inserted when the input changes but skipped
                    // when only the method changes. This matches the single-edit rule in
                    // dataview_CellValueChanged.
                    if (_nidx == 0)
                    {
                        if (_Column_Name == "price_type")
                        {
                            _isSucc = true;
                        }
                        else
                        {
                            _isSucc = DbInsert();
                        }

                    }
                    else
                    {
                        _isSucc = DbUpdate();
                    }

                    dlg.Increase();

                    if (!_isSucc)
                    {
                        break;
                    }

                }
                // _isSucc now reflects the last row handled or the row that failed.
                dlg.Close();

                // _isSucc reflects the last row processed. With no rows it is false and a failure is
                // shown.
                if (!_isSucc)
                {
                    MessageBox.Show(Properties.Resources.MSG_SAVE_FAIL);
                    return;
                }

                FloatMsg.Show(Properties.Resources.MSG_SAVE_SUCC, Owner);
                btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

                // 칼럼의 DefaultMType 수정시 할 행동.(nidx가 0인 값을 삽입.)
                if (_Column_Name == "price_type")
                {
                    // The reload rebuilds the level cells from the database. The entered method is
                    // then written into every row's cell for this level with saving paused, so
                    // rows without a record show it without saving it.
                    Is_Save_type = false;
                    for (int i = 0; i < Rows; i++)
                    {
                        dataGrid1.SetCellValue(i, "price_type" + _Columns_Last_Char, int.Parse(iTotalInput.ToString()));
                    }
                    Is_Save_type = true;
                }
            }
            else
            {
                return;
            }
        }

        // 제품구분 관련조건 추가
        private void btnProduct_Click(object sender, RoutedEventArgs e)
        {
            // Opens the category picker in search mode and selects its result in cmbProduct.
            ProductCategoryPopUpWindow w = new ProductCategoryPopUpWindow(ProductCategoryPopUpWindow.ProductType.SEARCH);
            w.Owner = this.Owner;

            if (w.ShowDialog() == true)
            {
                cmbProduct.SelectedValue = w.Code2_Sub_Result;
            }
        }

        //매입 라디오 버튼 
        private void rdoBuy_Click(object sender, RoutedEventArgs e)
        {
            // Switching to buy sets Biz_type, colours the panel for buying, loads the buy-side
            // base choice, counts the buy levels again and runs the query.
            Biz_type = 0;
            Modules.ControlsUtil.SetDocumentPanelBackground(backPanel, BizMode.BUY, true);

            // Same name-to-index mapping as in Window_Loaded: buy price 0, sale price 1, base
            // price 2.
            switch (GVar.ConfigDB.BuyMultiPriceBaseType.ToString())
            {
                case "BuyPrice": cmbBasePrice.SelectedIndex = 0; break;
                case "SalePrice": cmbBasePrice.SelectedIndex = 1; break;
                case "BasePrice": cmbBasePrice.SelectedIndex = 2; break;
            }

            // 다중단가1로 계산할 것인가의 셋팅 초기화
            MultiNumber_Setting();
            btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        //매출 라디오 버튼 
        private void rdoSale_Click(object sender, RoutedEventArgs e)
        {
            // The sale counterpart of rdoBuy_Click, with Biz_type 1 and the sale-side base
            // setting.
            Biz_type = 1;
            Modules.ControlsUtil.SetDocumentPanelBackground(backPanel, BizMode.SALE, true);

            switch (GVar.ConfigDB.SaleMultiPriceBaseType.ToString())
            {
                case "BuyPrice": cmbBasePrice.SelectedIndex = 0; break;
                case "SalePrice": cmbBasePrice.SelectedIndex = 1; break;
                case "BasePrice": cmbBasePrice.SelectedIndex = 2; break;
            }
            // 다중단가1로 계산할 것인가의 셋팅 초기화
            MultiNumber_Setting();
            btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        //계산기준
        private void cmbBasePrice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Changes with no removed item (a first selection) or an empty item list are ignored.
            if (e.RemovedItems.Count == 0 || cmbBasePrice.Items.Count == 0)
            {
                return;
            }
            if (Biz_type == 0)
            {
                // The choice is stored as a database setting for the current side, and the
                // in-memory enum is set by casting the index. This works because the combo order
                // matches the enum values.
                GVar.ConfigDB.SetValue("다중단가계산기준Buy", cmbBasePrice.SelectedIndex.ToString());
                GVar.ConfigDB.BuyMultiPriceBaseType = (MultiPriceBaseType)cmbBasePrice.SelectedIndex;
            }
            else
            {
                GVar.ConfigDB.SetValue("다중단가계산기준Sale", cmbBasePrice.SelectedIndex.ToString());
                GVar.ConfigDB.SaleMultiPriceBaseType = (MultiPriceBaseType)cmbBasePrice.SelectedIndex;
            }

            // Also stored in the form config, then the query runs again so every level is
            // recalculated on the new base.
            m_cfgForm.SetValue("cmbBasePrice", cmbBasePrice.SelectedIndex.ToString());

            btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        //기본적용 방식 새로고침.
		private void cmbDefMType_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Ignored for a first selection or an empty list.
			if (e.RemovedItems.Count == 0 || cmbDefMType.Items.Count == 0)
			{
				return;
			}

            // Saved, then applied by a new query to every level cell without a stored record,
            // through Add_Multi_Basic.
            m_cfgForm.SetValue("cmbDefMType", cmbDefMType.SelectedIndex.ToString());

            btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
		}

        //다중단계 선택.
        private void cmbMultiNumber_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Ignored for a first selection or an empty list.
			if (e.RemovedItems.Count == 0 || cmbMultiNumber.Items.Count == 0)
			{
				return;
			}
            // The index equals the level count because the items are "0".."N".
            Grid_Detail_SelectIndex = cmbMultiNumber.SelectedIndex;

			btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
		}

        //제품구분 선택.
        private void cmbProduct_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0 || cmbProduct.Items.Count == 0)
            {
                return;
            }
            // A null selection keeps the stored value, or -1 (all) when nothing was stored.
            if (cmbProduct.SelectedValue != null)
            {
                m_cfgForm.SetValue("cmbProduct", cmbProduct.SelectedValue.ToString());
            }
            else
            {
                m_cfgForm.SetValue("cmbProduct", m_cfgForm.GetValue("cmbProduct", "-1"));
            }
			btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        //일괄 체크박스.
        private void chkLock_Click(object sender, RoutedEventArgs e)
        {
            // Only stored; dataview_CellValueChanged reads the checkbox on each edit.
            m_cfgForm.SetValue("chkLock", chkLock.IsChecked.ToString());
        }
        
        private void chkMPctHide_Click(object sender, RoutedEventArgs e)
        {
            // Stores the choice and shows or hides the percent column of every displayed level
            // without running the query.
            m_cfgForm.SetValue("chkMPctHide", chkMPctHide.IsChecked.ToString());
            
            int iMultiNumber = int.Parse(cmbMultiNumber.SelectedValue.ToString());
            for (int i = 1; i <= iMultiNumber; i++)
            {
                if (chkMPctHide.IsChecked == true)
                {
                    dataGrid1.Columns.GetColumnByFieldName("percent" + i.ToString()).Visible = false;
                }
                else
                {
                    dataGrid1.Columns.GetColumnByFieldName("percent" + i.ToString()).Visible = true;
                }
            }
        }

        private void chkMResultHide_Click(object sender, RoutedEventArgs e)
        {
            // Stores the choice and shows or hides the computed-value column of every displayed
            // level without running the query.
            m_cfgForm.SetValue("chkMResultHide", chkMResultHide.IsChecked.ToString());

            int iMultiNumber = int.Parse(cmbMultiNumber.SelectedValue.ToString());
            for (int i = 1; i <= iMultiNumber; i++)
            
            {
                if (chkMResultHide.IsChecked == true)
                {
                    dataGrid1.Columns.GetColumnByFieldName("price_cal" + i.ToString()).Visible = false;
                }
                else
                {
                    dataGrid1.Columns.GetColumnByFieldName("price_cal" + i.ToString()).Visible = true;
                }
            }
        }

        //숨김 거래처 제외여부 클릭 이벤트
        private void chkHidden_Click(object sender, RoutedEventArgs e)
        {
            // Stores the choice and runs the query, since hidden products are filtered in the SQL.
            m_cfgForm.SetValue("chkHidden", chkHidden.IsChecked.ToString());
            btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        private void chkMTypeSimp_Click(object sender, RoutedEventArgs e)
        {
            // Replaces the combo items of every displayed level; the keys stay 0, 1, 2, so stored
            // methods keep their meaning and only the labels change.
            m_cfgForm.SetValue("chkMTypeSimp", chkMTypeSimp.IsChecked.ToString());
            int iMultiNumber = int.Parse(cmbMultiNumber.SelectedValue.ToString());

            List<KeyValuePair<int, string>> Viewl;
            Viewl = new List<KeyValuePair<int, string>>();

            if (chkMTypeSimp.IsChecked == true)
            {
                Viewl.Add(new KeyValuePair<int, string>(0, "="));
                Viewl.Add(new KeyValuePair<int, string>(1, "+"));
                Viewl.Add(new KeyValuePair<int, string>(2, "%"));
            }
            else
            {
                Viewl.Add(new KeyValuePair<int, string>(0, "단가="));
                Viewl.Add(new KeyValuePair<int, string>(1, "단가+"));
                Viewl.Add(new KeyValuePair<int, string>(2, "단가%"));
            }

            // Every level's combo gets the same list object.
            for (int i = 1; i <= iMultiNumber; i++)
            {
                DevExpress.Xpf.Editors.Settings.ComboBoxEditSettings column6_1 = dataGrid1.Columns.GetColumnByFieldName("price_type" + i.ToString()).EditSettings as DevExpress.Xpf.Editors.Settings.ComboBoxEditSettings;
                (column6_1 as DevExpress.Xpf.Editors.Settings.ComboBoxEditSettings).ItemsSource = Viewl;
            }
        }

        private void chkTypeLock_Click(object sender, RoutedEventArgs e)
        {
            // Stores the choice and locks or unlocks every displayed method column, using the same
            // styles as btnQuery_Click.
            m_cfgForm.SetValue("chkTypeLock", chkTypeLock.IsChecked.ToString());

            Style style = new Style(typeof(CellContentPresenter));
            style.Setters.Add(new Setter(Control.BackgroundProperty, Brushes.White));

            int Rows = m_dtTable.Rows.Count;
            int iMultiNumber = int.Parse(cmbMultiNumber.SelectedValue.ToString());

            // Columns are set whole; the same column settings are applied again for each loaded
            // row.
            if (chkTypeLock.IsChecked == true)
            {
                for (int i = 0; i < Rows; i++)
                {
                    for (int i2 = 1; i2 <= iMultiNumber; i2++)
                    {
                        dataGrid1.Columns["price_type" + i2.ToString()].CellStyle = dataGrid1.Columns["code"].CellStyle; 
                        dataGrid1.Columns["price_type" + i2.ToString()].AllowEditing = DevExpress.Utils.DefaultBoolean.False;
                    }
                }
            }
            else
            {
                for (int i = 0; i < Rows; i++)
                {
                    for (int i2 = 1; i2 <= iMultiNumber; i2++)
                    {
                        dataGrid1.Columns["price_type" + i2.ToString()].CellStyle = dataGrid1.Columns["buyprice"].CellStyle; 
                        dataGrid1.Columns["price_type" + i2.ToString()].AllowEditing = DevExpress.Utils.DefaultBoolean.True;
                    }
                }
            }
        }

        private void chkMSelectType_Click(object sender, RoutedEventArgs e)
        {
            // Stores the selection-window option as a database setting ("1" or "0") and keeps the
            // in-memory value in step with it.
            GVar.ConfigDB.SetValue("다중단가선택창", chkMSelectType.IsChecked == true ? "1" : "0");
            if (chkMSelectType.IsChecked == false)
            {
                GVar.ConfigDB.g_iMPriceSelection = 0;
            }
            else
            {
                GVar.ConfigDB.g_iMPriceSelection = 1;
            }
           
        }

        /// <summary>
        /// 거래처 검색 조회
        /// </summary>
        private void fbCustomer_AfterFind(object sender, bool succ)
        {
            // Runs the query after every find, whether it succeeded or not.
            btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        /// <summary>
        /// 다중단가 세팅 클릭
        /// </summary>
        private void btnMultiNumber_Click(object sender, RoutedEventArgs e)
        {
            // The popup is opened in SEARCH mode to ask for a new highest level.
            MultiPricePopUpWindow w = new MultiPricePopUpWindow(MultiPricePopUpWindow.MultPriceType.SEARCH);
                                
            // The popup is prefilled with the current highest level, i.e. the item count minus 1,
            // since the items start at "0".
            int IntMCnt = this.cmbMultiNumber.Items.Count;
            string val = IntMCnt.ToString();
            int tint = int.Parse(val) - 1;

            w.txtCnt.Text = tint.ToString();

            if (w.ShowDialog() == true)
            {
                // The returned count rebuilds the items 0..N and selects N, so all N levels are
                // shown.
                Grid_Detail_Count = w.ResultBox_MultiNumber;
                this.cmbMultiNumber.Items.Clear();
                for (int i = 0; i <= Grid_Detail_Count; i++)
                {
                    this.cmbMultiNumber.Items.Add(i.ToString());
                }
                this.cmbMultiNumber.SelectedIndex = Grid_Detail_Count;
                Grid_Detail_SelectIndex = Grid_Detail_Count;
                
                Cursor = Cursors.Wait;
                btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                Cursor = Cursors.Arrow;
            }

        }
        /// <summary>
        /// 다중단가명 셋팅 클릭
        /// </summary>
        private void btnMutilName_Click(object sender, RoutedEventArgs e)
        {
            // Level names are edited in a separate window and appear as band headers at the next
            // query.
            MultiPriceNameWindow w = new MultiPriceNameWindow();
            w.ShowDialog();
        }

        /// <summary>
        /// Reads the highest stored seq for the login office and current Biz_type and sizes
        /// cmbMultiNumber from it. The list runs from 0 to the larger of 10 and that seq, and the
        /// selection shows every stored level, or 1 when there are none. For example, a highest seq
        /// of 3 gives items 0..10 with 3 selected, and 14 gives 0..14 with 14 selected.
        /// </summary>
        private void MultiNumber_Setting()
        {
            //용도 : 자료조회 시점에서 조회되는 줄수에 따라서 Multi_Number를 셋팅해줌
            //      사용자가 별도로 셋팅하는 값을 Detail_Count에 사용함.
            int _Detail_Count = 0;                    // 조회시 조회되는 갯수
            DataTable m_dt_detail_array;

            string query = string.Empty;
            query = " select ";
            // ISNULL on max(seq) returns 0 when no record exists, so the single result row always
            // holds a number.
            query += " IIF(ISNULL(max(seq)), 0, max(seq)) as cnt ";
            query += " from multi_price where";
            query += " ocode = " + GVar.LoginUser.OfficeCode;
            query += " and biztype = " + Biz_type;

            m_dt_detail_array = GVar.Db.GetDataTable(query, true, false);

            // An aggregate query without GROUP BY returns exactly one row, so Rows[0] exists.
            DataRow contentsRow = m_dt_detail_array.Rows[0];
            _Detail_Count = int.Parse(contentsRow["cnt"].ToString());

            // With no stored levels, one level is shown out of ten offered.
            if (_Detail_Count == 0)
            {
                Grid_Detail_Count = 10;
                Grid_Detail_SelectIndex = 1;
            }
            else
            {
                if (_Detail_Count > 10)
                {
                    Grid_Detail_Count = _Detail_Count;
                    Grid_Detail_SelectIndex = _Detail_Count;
                }
                else
                {
                    Grid_Detail_Count = 10;
                    Grid_Detail_SelectIndex = _Detail_Count;
                }
            }
            // 초기화.
            this.cmbMultiNumber.Items.Clear();
            for (int i = 0; i <= Grid_Detail_Count; i++)
            {
                this.cmbMultiNumber.Items.Add(i.ToString());
            }
            // Sets the index directly; the level count used by the next query is read from this
            // selection.
            this.cmbMultiNumber.SelectedIndex = Grid_Detail_SelectIndex;
        }

        private void btnCopyNo1ToSalePrice_Click(object sender, RoutedEventArgs e)
        {
            // 입력권한체크
            if (!GVar.Auth.CheckAuth(this.GetType().Name, AuthorityType.INPUT))
            {
                // Without input authority the button does nothing and shows no message.
                return;
            }

            // 매출 거래처 체크
            if (Biz_type != 1)
            {
                // Level 1 is copied into the sale price, so the action is refused on the buy side.
                MessageBox.Show("[매출] 다중단가 관리에 사용되는 버튼입니다.", "확인");
                return;
            }

            // 자료 조회여부 체크
            if (m_dtTable.Rows.Count <= 0)
            {
                // Needs a loaded table, since the copy reads the displayed price_cal1 values.
                MessageBox.Show("먼저 자료조회 후 사용가능합니다.", "확인");
                return;
            }

            // 화면에 나타난 다중단가 갯수 체크
            if (cmbMultiNumber.SelectedIndex == 0)
            {
                // Index 0 means no levels are displayed, so there is no price_cal1 column.
                MessageBox.Show("화면에 나타난 다중단가가 없습니다!", "확인");
                return;
            }

            // 확인 MsgBox
            if (MessageBox.Show("현재 이 화면에 나타난 상품들의 다중단가1번을 기본 매출가에\n복사하시겠습니까?", "확인", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) != MessageBoxResult.Yes)
            {
                return;
            }

            // The wait cursor covers the whole copy, including the reload at its end.
            Cursor = Cursors.Wait;
            CopyNo1ToSalePrice();
            Cursor = Cursors.Arrow;
        }

        private void CopyNo1ToSalePrice()
        {
            // For each loaded row with a stored level 1 whose method is not percent and whose
            // computed value differs from the sale price, copies price_cal1 into saleprice and
            // updates the product. It counts the copied rows and stops at the first failure.
            bool _isSucc = true;
            int _cnt = 0;
            string _Msg = string.Empty;
            int iRowCount = m_dtTable.Rows.Count;

            // Start ProgressDialog
            MjWpfForms.ProgressDialog dlg = new MjWpfForms.ProgressDialog();
            dlg.Show(Owner, "1단가 -> 매출가 복사중...", iRowCount);

            for (int i = 0; i < iRowCount; i++)
            {
                DataRow contentsRow = m_dtTable.Rows[i];

                // 변환 조건
                if (contentsRow["nidx1"].ToString() != "")
                {
                    // Reads the level-1 method from the row; a stored level always has one,
                    // because Add_Multi_Basic or Add_Multi_Value filled it.
                    int _price_type = int.Parse(contentsRow["price_type1"].ToString());

                    //1단가계산값(price_cal1)으로 치환
                    //1단가계산값(price_cal1)이 퍼센트가 아닐 때만 치환
                    //2 = "%"  (액면값이 퍼센트가 들어가서는 안되므로..)
                    if (_price_type != 2 && contentsRow["saleprice"].ToString() != contentsRow["price_cal1"].ToString())
                    {
                        //치환
                        contentsRow["saleprice"] = contentsRow["price_cal1"];

                        // AcceptChanges runs before the update, as in the bulk product update.
                        contentsRow.AcceptChanges();

                        // Uses the same product update as a single edit; only saleprice was
                        // changed in the row.
                        _isSucc = DbUpdate_Product_nRow(contentsRow);

                        if (!_isSucc)
                        {
                            break;
                        }

                        // 갯수 Count
                        _cnt++;
                    }
                }

                dlg.Increase();
            }

            dlg.Close();

            // Failed
            if (!_isSucc)
            {
                MessageBox.Show(Properties.Resources.MSG_SAVE_FAIL);
                return;
            }

            // Complete
            _Msg = _cnt.ToString() + "의 자료복사가 완료되었습니다.";
            // Reports how many rows were copied, then reloads the screen.
            FloatMsg.Show(_Msg, Owner);
            btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        private void btnPriceSame_Click(object sender, RoutedEventArgs e)
        {
            // 입력권한체크
            if (!GVar.Auth.CheckAuth(this.GetType().Name, AuthorityType.INPUT))
            {
                return;
            }

            // Office 1's name is read for the confirmation message.
            string officeName = GVar.Db.ExecuteScalar("select comp_name from offices where code = 1");
            if (MessageBox.Show("기본 사업장(" + officeName + ")의 다중단가를 가져와\n\n현재 사업장(" + GVar.LoginUser.OfficeName + ")의 다중단가와 일치시키겠습니까?(다중단가 복사)\n\n※작업대상 사업장을 다시한번 확인하시길 바랍니다.(처리후 복구불능)", "본사단가 복사",
                MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
            {
                //본사 다중단가를 가져온다.
                string sql = string.Empty;
                DataTable m_dtTable_Head = null;
                // Every stored level of office 1 for the current side is copied one by one. A
                // matching record of the login office (same side, product and seq) is updated,
                // otherwise a new one is inserted.
                sql = " select * from multi_price where";
                sql += " ocode = 1";
                sql += " and biztype = " + Biz_type;

                m_dtTable_Head = GVar.Db.GetDataTable(sql, true, false);

                // With nothing stored at office 1, the method returns without a message.
                if (m_dtTable_Head.Rows.Count == 0)
                {
                    return;
                }

                MjWpfForms.ProgressDialog dlg = new MjWpfForms.ProgressDialog();
                dlg.Show(Owner, "본사다중단가 복사", m_dtTable_Head.Rows.Count);
                for (int i = 0; i < m_dtTable_Head.Rows.Count; i++)
                {
                    DataRow contentsRow = m_dtTable_Head.Rows[i];

                    sql = string.Empty;
                    // Looks for the login office's record at the same product and seq as the
                    // current office 1 record.
                    sql = " select * from multi_price where";
                    sql += " ocode = " + GVar.LoginUser.OfficeCode;
                    sql += " and biztype = " + Biz_type;
                    sql += " and pcode = " + contentsRow["pcode"];
                    sql += " and seq = " + contentsRow["seq"];

                    DataTable m_dtTable_Body = GVar.Db.GetDataTable(sql, true, false);
                    if (m_dtTable_Body.Rows.Count == 0)
                    {
                        // contentsRow_body is the same DataRow as the office 1 row, so that row
                        // itself gets the login office code before it is inserted.
                        DataRow contentsRow_body = contentsRow;
                        contentsRow_body["ocode"] = GVar.LoginUser.OfficeCode;
                        contentsRow_body["data_creator"] = GVar.LoginUser.OfficeCode;
                        contentsRow_body["data_updater"] = GVar.LoginUser.OfficeCode;
                        contentsRow_body.AcceptChanges();
                        if (!m_dbObject.InsertRow(contentsRow_body, true))
                        {
                            dlg.Close();
                            MessageBox.Show("다중단가 복사중 오류가 발생하였습니다.", "확인");
                            break;
                        }
                    }
                    else
                    {
                        DataRow contentsRow_body = contentsRow;
                        DataRow contentsRow_body_KeyValue = m_dtTable_Body.Rows[0];
                        // Taking the existing record's nidx makes the update target the login
                        // office's record rather than office 1's.
                        contentsRow_body["nidx"] = contentsRow_body_KeyValue["nidx"];
                        contentsRow_body["ocode"] = GVar.LoginUser.OfficeCode;
                        contentsRow_body["data_creator"] = GVar.LoginUser.OfficeCode;
                        contentsRow_body["data_updater"] = GVar.LoginUser.OfficeCode;
                        contentsRow_body.AcceptChanges();
                        if (!m_dbObject.UpdateRow(contentsRow_body, true))
                        {
                            dlg.Close();
                            MessageBox.Show("다중단가 복사중 오류가 발생하였습니다.", "확인");
                            break;
                        }
                    }
                    dlg.Increase();
                    System.Threading.Thread.Sleep(1);
                }
                // After the loop the dialog is closed, a completion message is shown and the
                // screen reloads.
                dlg.Close();

                MessageBox.Show("복사가 완료 되었습니다.", "확인");
                btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        /// <summary>
        /// 다중단가에 대한 기본 Table 타입
        /// </summary>
        private void LoadDataTable()
        {
            // Reuses the level query so the buffer has the same columns as the records it saves.
            string sql = GetSqlSelect_Multi_Price();

            // Adds the condition nidx = -1, so the table holds only records with that nidx and
            // serves as the empty buffer with the query's columns.
            sql += " where b.nidx = -1";

            m_dtTable_Save?.Dispose();

            m_dtTable_Save = GVar.Db.GetDataTable(sql, true, false);
        }

        //표시화면 다중단가 펼칠시.
        private void expander1_Collapsed(object sender, RoutedEventArgs e)
        {
            // Both expander events store the current expanded state, which Window_Loaded restores.
            m_cfgForm.SetValue("expander1", expander1.IsExpanded.ToString());
        }
        //표시화면 다중단가 접을시.
        private void expander1_Expanded(object sender, RoutedEventArgs e)
        {
            m_cfgForm.SetValue("expander1", expander1.IsExpanded.ToString());
        }

        private void dataview_ShownEditor(object sender, EditorEventArgs e)
        {
            // SelectAll is queued on the dispatcher so it runs after the editor has finished
            // opening, letting typed input replace the whole value.
            this.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                e.Editor.SelectAll();
            }));
        }
    }
    #endregion
}
