/*
 * Lists sale detail lines whose slip type is WASTE within a date range, filtered by office,
 * customer, product and employee, and lets the user switch selected lines to the CARRY slip type.
 * Loading builds the filter controls and the grid, and the view-authority check runs once the
 * content has rendered. Each filter change, finder result or F5 calls DataQuery, which appends
 * conditions to the GetSelectSql base query and keeps the result in m_dtTableDet. btnWaste_Click
 * needs that table loaded: it refuses selections dated on or before the last closing date, then
 * updates each selected row through m_dbDet together with its sale_m master row.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using MjLib;
using MjWpfForms;
using MjWpfControls;
using DevExpress.Xpf.Docking.Base;
using DevExpress.Xpf.Grid;

using J3Main.Modules;
using J3Main.DbObject;
using J3Main.UserControls;


namespace J3Main
{
    public partial class ProductWasteManageUC : MdiChildCommon
    {
        /// <summary>
        /// Per-form user settings, looked up by this class's name; also passed to LoadedCommon,
        /// ClosingCommon and the search-limit box.
        /// </summary>
        private IConfigManager m_cfgForm;
        /// <summary>
        /// Grid settings keyed by the form config's ID, so this can only be created after
        /// m_cfgForm.
        /// </summary>
        private IConfigManager m_cfgGrid;

        public ProductWasteManageUC()
        {
            InitializeComponent();

            m_cfgForm = GMod.GetUserConfig(this.GetType().Name, BizConfigLocation.UserConfig);
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());

            // Detail-table accessor in SALE mode; its KeyField and KeyField2 form the row key that
            // btnWaste_Click uses to find selected rows in m_dtTableDet.
            m_dbDet = new SaleDetTable(GVar.Db, BizMode.SALE); 
        }

        #region MDI 자식폼 표준 메서드

        private void MdiChildCommon_Loaded(object sender, RoutedEventArgs e)
        {
            // InitControls returns false only when LoadedCommon fails, and the form then closes
            // before any query can run.
            if (!InitControls())
            {
                Close();
            }
        }

        private void MdiChildCommon_ContentRendered(object sender, EventArgs e)
        {
            // The authority check runs after rendering; on failure the form closes and returns
            // before focusing the date picker.
            if (!GVar.Auth.CheckAuth(this.GetType().Name, AuthorityType.VIEW_OR_USE, false, true, true))
            {
                Close();
                return;
            }
            
            dtpDate.Focus();  // 포커싱
        }

        private void MdiChildCommon_Closing(object sender, ItemCancelEventArgs e)
        {
            ClosingCommon(m_cfgForm);

            dataGrid1.MjSaveLayout();  // 그리드설정 저장
        }

        private void MdiChildCommon_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Only unmodified F5, F7, F8 and Escape are mapped to buttons, so combinations such as
            // Ctrl+F5 pass through unhandled.
            switch (e.Key)
            {
                case Key.F5:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(btnQuery);
                        e.Handled = true;
                    }                    
                    break;

                case Key.F7:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(btnPrint);
                        e.Handled = true;
                    }
                    break;

                case Key.F8:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(btnExcel);
                        e.Handled = true;
                    }
                    break;

                case Key.Escape:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(btnClose);
                        e.Handled = true;
                    }
                    break;
            }
        }
        #endregion


        #region 버튼 클릭 이벤트

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            // Printing needs a loaded, non-empty result table; before the first query m_dtTableDet
            // is still null.
            if (m_dtTableDet == null || m_dtTableDet.Rows.Count == 0)
            {
                MsgBox.ShowExclamation("인쇄할 내역이 없습니다.");
                return;
            }

            var header = new MjDataGridPrintContent();
            header.Header.Title = this.Title;
            header.Header.LeftText = "사업장 : " + cmbOffice.Text;
            header.Header.CenterText = "거래처 : " + fbCustomersBuy.Text;
            header.IsLandscape = true;

            dataGrid1.PrintDialog(header, false);
        }

        private void btnExcel_Click(object sender, RoutedEventArgs e)
        {
            GMod.ExportToExcel(dataGrid1);
        }

        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            DataQuery();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        #endregion


        #region 콤보박스, 필터박스

        

        private void cmbOffice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // An empty RemovedItems means nothing was selected before, as when the combo is first
            // filled; InitControls sets Ocode itself in that case.
            if (e.RemovedItems.Count == 0)
            {
                return;
            }

            // Only the customer finder's office scope changes here; the grid is not re-queried
            // until the next search.
            m_CustParams.Ocode = int.Parse(cmbOffice.SelectedValue.ToString());

            fbCustomersBuy.Parms = m_CustParams;
        }


        private void dataview_RowDoubleClick(object sender, RowDoubleClickEventArgs e)
        {
            if (e.ChangedButton != System.Windows.Input.MouseButton.Left)
            {
                return;
            }
        }

        private void btnBasePoint_Click(object sender, RoutedEventArgs e)
        {
            // Opens the customer base-point screen as another MDI child of the main window.
            MainWindow controlName = (MainWindow)Application.Current.MainWindow;
            controlName.MdiChildShow(new CustomersBeginPointManageUC());
        }
        #endregion


        #region 그리드 및 화면 출력


        /// <summary>
        /// Any customer finder result, successful or not, re-runs the query.
        /// </summary>
        private void fbCustomersBuy_AfterFind(object sender, bool succ)
        {
            ControlsUtil.PerformClick(btnQuery);
        }

        private void fbProduct_AfterFind(object sender, bool succ)
        {
            ControlsUtil.PerformClick(btnQuery);
        }


        /// <summary>
        /// Parameter object shared with fbCustomersBuy; InitControls replaces it and the office
        /// combo updates its Ocode.
        /// </summary>
        private CustomersFindWindow.Params m_CustParams = new CustomersFindWindow.Params("");

       
        /// <summary>
        /// The combo has a single item at index 0, which is also the only index at which DataQuery
        /// applies the employee filter.
        /// </summary>
        private void CmbUserType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0)
            {
                return;
            }

            // 담당자 선택조건 변경후 조회
            ControlsUtil.PerformClick(btnQuery);
        }

        private void fbEmployees_AfterFind(object sender, bool succ)
        {
            ControlsUtil.PerformClick(btnQuery);
        }

        private bool InitControls()
        {
            if (!LoadedCommon(m_cfgForm))
            {
                return false;
            }

            #region    1) 거래처의 사업장 불러오기
            //지점조회
            FillComboBoxUtil.Fill(cmbOffice, OfficesTable.GetFillComboBoxData(), FillComboBoxUtil.TopItemType.ALL, GVar.LoginUser.OfficeCode);
            // Non-admins cannot change the office; DataQuery also limits them to their own office.
            if (!GVar.LoginUser.IsAdmin)
            {
                cmbOffice.IsEnabled = false;
            }
           
            m_CustParams = new CustomersFindWindow.Params("");
            m_CustParams.IsAllowMultiSelect = true;
            // The customer finder is scoped to the selected office, while the product finder below
            // uses the login office.
            m_CustParams.Ocode = int.Parse(cmbOffice.SelectedValue.ToString());
            fbCustomersBuy.Parms = m_CustParams;

            ProductFindWindow.Params productParam = new ProductFindWindow.Params("");
            productParam.IsAllowMultiSelect = true;
            productParam.Ocode = GVar.LoginUser.OfficeCode;
            fbProduct.Parms = productParam;

            #endregion
            
           

            #region 3) 콤보박스 

            dtpDate.ThisMonth();


            // 검색갯수 제한
            searchLimitBox.Setting(m_cfgForm);

            // Single-entry list, so SelectedIndex stays at 0 unless it is cleared.
            var tmpDt = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<int, string>>();
            tmpDt.Add(new System.Collections.Generic.KeyValuePair<int, string>(0, "담당:"));
            CmbUserType.ItemsSource = tmpDt;
            CmbUserType.SelectedIndex = 0;
            #endregion

            // 스프레드 초기화
            InitSpread();

            return true;
        }

        private void InitSpread()
        {
            dataGrid1.SetMjStyle(m_cfgGrid, this, MjDataGrid.MjDataGridStyle.SALE, MjDataGrid.CustomSummaryType.SALE);

            // Both amount columns take their decimal places from the quantity setting.
            dataGrid1.SetColumnTypeNumber("price", GVar.ConfigDB.OptQtyDecNum, false, false);  // 수량소수점
            dataGrid1.SetColumnTypeNumber("tot_amt", GVar.ConfigDB.OptQtyDecNum, false, false);  // 수량소수점
        }

        private void DataQuery()
        {
            string sqlQuery = GetSelectSql();

            string sqlWhere = string.Empty;
            // A multi-selection result is placed straight after "m.ccode", so it carries its own
            // operator; a single code becomes "= code".
            if (fbCustomersBuy.ResultMutiCode == "" || fbCustomersBuy.ResultMutiCode == null)
            {
                if (fbCustomersBuy.Code != string.Empty)
                {
                    sqlWhere = " AND m.ccode = " + fbCustomersBuy.Code;
                }
            }
            else
            {
                sqlWhere += string.Format(" AND m.ccode {0}", fbCustomersBuy.ResultMutiCode);
            }

            if (fbProduct.ResultMutiCode == "" || fbProduct.ResultMutiCode == null)
            {
                // The single product filter applies only when the code converts to an integer
                // greater than zero.
                if (GMod.ConvertToInt(fbProduct.Code) > 0)
                {
                    sqlWhere = sqlWhere + " AND d.pcode = " + fbProduct.Code;
                }
            }
            else
            {
                sqlWhere += string.Format(" AND d.pcode {0}", fbProduct.ResultMutiCode);
            }

            // 담당자 선택시 
            if (fbEmployees.Code != string.Empty && CmbUserType.SelectedIndex == 0)
            {
                sqlWhere = sqlWhere + " AND d.charge_code = " + fbEmployees.Code;
            }

            // Index 0 is the ALL top item, which adds no office condition.
            if (cmbOffice.SelectedIndex > 0)
            {
                sqlWhere += string.Format(" AND m.ocode = {0}", cmbOffice.SelectedValue);
            }

            // This condition is added for non-admins whatever the combo holds, so their results
            // never leave their own office.
            if (!GVar.LoginUser.IsAdmin)
            {
                sqlWhere += string.Format(" AND m.ocode = {0}", GVar.LoginUser.OfficeCode);
            }

            sqlQuery += sqlWhere;
            // Sorting by master id and then line number keeps each slip's lines together and in
            // order.
            sqlQuery += " ORDER BY m.midx, d.seq  ";


            // 제한검색
            if (searchLimitBox.IsChecked)
            {
                // The limit is applied to the fully built, ordered query.
                sqlQuery = GVar.Db.MakeSqlLimit(sqlQuery, searchLimitBox.GetIntValue());
            }

            // The previous result table is disposed of before it is replaced.
            if (m_dtTableDet != null) {
                m_dtTableDet.Dispose();
            }
            
            // Both dates drop their time part, and BETWEEN includes both bounds.
            m_dtTableDet = GVar.Db.GetDataTable(sqlQuery, new[] { GVar.Db.CreateDbParameter("@from", dtpDate.SelectedDate1.Date),
                GVar.Db.CreateDbParameter("@to", dtpDate.SelectedDate2.Date) }, false);
            dataGrid1.ItemsSource = m_dtTableDet;  // 그리드 출력

            RefreshDataCount();

            // A zero-row result shows a floating message, and only a non-empty result moves focus
            // to the grid.
            if (m_dtTableDet.Rows.Count == 0)
            {
                FloatMsg.Show(Properties.Resources.MSG_ROWS_ZERO, this);
            }

            if (m_dtTableDet.Rows.Count > 0)
            {
                dataGrid1.View.Focus();
            }
        }


        private DataTable m_dtTableDet;


        private string GetSelectSql()
        {

            string query = string.Empty;

            query += "SELECT m.midx, m.dealnum, m.dealdate, d.seq, d.slip_type";
            query += ", d.pname, d.pnorm, d.qty, d.price, d.tot_amt";
            query += ", d.slip_type, d.pcode, d.scode, d.sup_amt, d.vat";
            query += ", d.tax_type, d.charge_code, d.box_qty, d.pce_qty, d.cost_amt";
            query += ", d.gcode, d.remarks, d.origin_midx, d.origin_seq, d.data_updater";
            query += ", d.dc, d.data_updated, d.data_created, d.savepoint";        
            query += ", d.remarks";

            query += " FROM sale_m AS m";
            query += " INNER JOIN sale_d as d ON (m.midx = d.midx)";
            query += " INNER JOIN customers as c ON (m.ccode = c.code)";

            // The enum is written into the SQL as its integer value.
            query += " WHERE d.slip_type = " + (int)SlipType.WASTE;
            query += " AND m.dealdate BETWEEN @from AND @to";

            return query;

        }

        private void RefreshDataCount()
        {
            // The total is the row count of the result; the active count is the grid's current
            // selection.
            int dataCntAll = m_dtTableDet.Rows.Count;
            int dataCntActive = dataGrid1.SelectedItems.Count;
            txtDataCntAll.Text = dataCntAll.ToString("#,##0");
            txtDataCntActive.Text = dataCntActive.ToString("#,##0");
        }

        // 마감월 날짜체크(공통)
        private bool isCloseDataCheck()
        {
            // The counter is the 0-based position within the selection, so the message shows a
            // 1-based number: if the third selected item is closed, it reports "3 줄". The first
            // closed item stops the loop.
            int nRow = 0;

            foreach (DataRowView dr in dataGrid1.SelectedItems)
            {
                // 마감월 달이 같거나 이후면 RETURN
                if (DateTime.Compare((DateTime)dr["dealdate"], GVar.ConfigDB.LastClosingDate) <= 0)
                {
                    string tmpStr = string.Empty;
                    int ret = nRow + 1;

                    tmpStr = "현재 폐기 건 중 마감된 건이 있습니다. \n";
                    tmpStr += "마감일자 : " + string.Format("{0:yyyy-MM-dd}", GVar.ConfigDB.LastClosingDate) + "\n";
                    tmpStr += "마감자료 : " + ret + " 줄";

                    System.Windows.MessageBox.Show(tmpStr, MjLib.ApplicationDetails.ProductName);

                    return true;
                }

                ++nRow;
            }

            return false;
            
        }

        #endregion


        DbObject.SaleDetTable m_dbDet;

        private void btnWaste_Click(object sender, RoutedEventArgs e)
        {
            // With nothing selected the method returns without a message.
            if (dataGrid1.SelectedItems.Count <= 0)
            {
                return;
            }

            //
            // 마감된 데이터 체크
            //
            if (isCloseDataCheck())
            {
                return;
            }

            // 그리드의 체크 리스트를 datatable로 변환, check 컬럼이 있기 때문에 이를 예외한다
            GVar.Db.CreateTablePrimaryKey(m_dtTableDet, new string[] { m_dbDet.KeyField, m_dbDet.KeyField2 });  // 검색테이블

            // The primary key set just above lets Rows.Find locate each selected row by its two
            // key values.
            DataTable dt_sel;

            // When every row is selected, the whole table is copied; otherwise Clone copies only
            // the schema and the selected rows are imported one by one.
            if (dataGrid1.SelectedItems.Count == m_dtTableDet.Rows.Count)
            {
                dt_sel = m_dtTableDet.Copy();
            }
            else
            {
                dt_sel = m_dtTableDet.Clone();

                foreach (DataRowView dr in dataGrid1.SelectedItems)
                {
                    dt_sel.ImportRow(
                        m_dtTableDet.Rows.Find(new object[] { dr[m_dbDet.KeyField], dr[m_dbDet.KeyField2] })
                        );
                }
            }

            // Each detail row brings its own sale_m master row by midx, and both are stamped with
            // the current user before UpdateRow.
            foreach (DataRow dr in dt_sel.Rows)
            {
                // 출고 테이블 업데이트
                DataRow parentRow = GVar.Db.GetDataRow("sale_m", "midx", dr["midx"].ToString(), true);
                parentRow["data_updater"] = GVar.LoginUser.UserCode;

                // The row moves from WASTE to CARRY, so the requery below no longer lists it.
                dr["slip_type"] = (int)SlipType.CARRY;
                dr["data_updater"] = GVar.LoginUser.UserCode;
                // The first failed update ends the method; rows updated before it stay changed,
                // and no message or refresh follows.
                if (!m_dbDet.UpdateRow(dr, parentRow, true))
                {
                    return;
                }
            }


            {
                string msg = string.Empty;

                // The reported count is the number of selected rows, which equals the number
                // updated only when no update failed.
                msg += string.Format("{0} 건을 폐기 하셨습니다. \n", dt_sel.Rows.Count);

                // 사용자에게 알림
                System.Windows.MessageBox.Show(msg, ApplicationDetails.ProductName);
                // Re-querying reloads the table and counts without the converted rows.
                DataQuery();
            }
        }

        /// <summary>
        /// The selected count is refreshed both on selection change and on mouse release.
        /// </summary>
        private void dataGrid1_SelectedItemChanged(object sender, SelectedItemChangedEventArgs e)
        {
            int dataCntActive = dataGrid1.SelectedItems.Count;

            txtDataCntActive.Text = dataCntActive.ToString("#,##0");
        }

        private void dataGrid1_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            int dataCntActive = dataGrid1.SelectedItems.Count;

            txtDataCntActive.Text = dataCntActive.ToString("#,##0");
        }
    }
}
