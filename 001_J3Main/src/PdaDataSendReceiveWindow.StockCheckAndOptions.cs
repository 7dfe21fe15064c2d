/*
 * Handles part of the PDA data send/receive window. RecSave checks a stock-move row and inserts
 * it, and Import_StockRealCheck reads stock-count rows from the PDA's SQL CE database and inserts
 * or updates them in the main database. Several buttons confirm with the user and then open a
 * runtime installer download through explorer. The option checkboxes, combo box and radio buttons
 * store their state as soon as they are clicked. btnCategory_Click swaps in a category panel,
 * Refresh_Category fills it and reselects the saved codes, and btnOk_Click stores the new
 * selection as a comma-separated list before btnCancel_Click swaps the main panel back.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace J3Main
{   
    public partial class PdaDataSendReceiveWindow : System.Windows.Window
    {
        #region ::: 내부 속성이벤트 메서드
        /// <summary>
        /// Checks one stock-move row and inserts it, returning the new nidx, or -1 after showing a
        /// message if a check fails; nothing is written to the database until every check has
        /// passed.
        /// </summary>
        int RecSave(System.Data.DataRow _CurrentRow)
        {
            {
                // The cast needs the cell to hold a DateTime, so a DBNull or text value throws
                // here instead of reaching the format check.
                System.DateTime CheckLegDate = (System.DateTime)_CurrentRow["dealdate"];
                if (IsDate(CheckLegDate.ToString("yyyy-MM-dd")) == false)
                {
                    MjLib.MsgBox.ShowInformation("날짜형식이 맞지 않습니다.", MjLib.ApplicationDetails.ProductName);
                    return -1;
                }
                // Compare returns 0 for equal dates, so a deal dated exactly on the last closing
                // date is rejected as closed, as is any earlier date.
                if (System.DateTime.Compare(CheckLegDate, GVar.ConfigDB.LastClosingDate) <= 0)
                {
                    // 마감된 월인 경우
                    MjLib.MsgBox.ShowInformation("마감된 월이기 때문에 전표를 변경, 등록 및 삭제할 수 없습니다.\r\n처리를 위해선 [마감해제]를 해야 합니다.", MjLib.ApplicationDetails.ProductName);
                    return -1;
                }

                string systemPcode = _CurrentRow["pcode"].ToString();
                if (systemPcode == string.Empty)
                {
                    MjLib.MsgBox.ShowInformation("상품은 공백이 허용되지 않습니다.", MjLib.ApplicationDetails.ProductName);
                    return -1;
                }
                // int.Parse throws on an empty or non-numeric cell, so both warehouse columns must
                // hold numbers; a value of 0 is the one treated as blank.
                int systemScode_o = int.Parse(_CurrentRow["scode_o"].ToString());
                int systemScode_i = int.Parse(_CurrentRow["scode_i"].ToString());
                if (systemScode_o == 0 || systemScode_i == 0)
                {
                    MjLib.MsgBox.ShowInformation("창고는 공백이 허용되지 않습니다.", MjLib.ApplicationDetails.ProductName);
                    return -1;
                }

                string systemCode = string.Empty;
                if (_CurrentRow["nidx"] == null || _CurrentRow["nidx"].ToString() == string.Empty)
                {
                    systemCode = "0";
                }
                else
                {
                    systemCode = _CurrentRow["nidx"].ToString();
                }
                string PdaCode = string.Format("nidx = {0}", systemCode);

                {
                    // The insert happens first, and only then is the new identity read back into
                    // the row, so the returned value is the database's key, not the nidx the row
                    // carried in.
                    m_StockMoveDt.InsertRow(_CurrentRow);
                    _CurrentRow["nidx"] = GVar.Db.GetLastInsertID();
                }

                return int.Parse(_CurrentRow["nidx"].ToString());
            }
        }

        /// <summary>
        /// iMode 0 only checks that the PDA's product codes exist and returns -1 or 0. Any other
        /// mode copies stock_check rows from dbCE into the main database, one row at a time, and
        /// returns the number of rows written, or -1 at the first invalid row.
        /// </summary>
        int Import_StockRealCheck(MjLib.DB.DbSqlCe dbCE, int iMode)
        {
            // A new table object is created on each call, so no state from an earlier import is
            // kept.
            m_StockCheckDt = new J3Main.DbObject.StockCheckTable(GVar.Db);

            int iCnt = 0;

            System.Text.StringBuilder SbDataRow = new System.Text.StringBuilder();
            System.Text.StringBuilder sbLog = new System.Text.StringBuilder();

            if (iMode == 0)  // pda상품코드/센터코드 에러찾기
            {
                {
                    SbDataRow.AppendLine(" SELECT  distinct pcode FROM stock_check ");
                    SbDataRow.AppendLine(" WHERE pcode <> '' ");
                }
                
                System.Data.DataTable dtPCode = dbCE.GetDataTable(SbDataRow.ToString());
                // When Valide_ExistPCode returns true the check fails and the caller gets -1.
                if (Valide_ExistPCode(dtPCode))
                {
                    iCnt = -1;
                    return iCnt;
                }
            }
            else    // pda실사자료 -> 센터로 import
            {
                {
                    SbDataRow.Remove(0, SbDataRow.Length);
                    SbDataRow.AppendLine(" SELECT nidx, dealdate, pcode, ocode, scode, ");
                    // qty is renamed to act_qty here, and the loop below reads the quantity under
                    // that name.
                    SbDataRow.AppendLine(" qty AS act_qty,  remarks, data_created, data_creator, data_updated, data_updater ");
                    SbDataRow.AppendLine(" FROM stock_check ");
                    SbDataRow.AppendLine(" WHERE pcode <> '' ");
                }

                System.Data.DataTable dtPCode = dbCE.GetDataTable(SbDataRow.ToString());
                if (dtPCode.Rows.Count > 0)
                {
                    // The fetched rows are kept in m_StockCheckTable, so they stay available after
                    // the call.
                    m_StockCheckTable = dtPCode;
                    for (int i = 0; i < m_StockCheckTable.Rows.Count; i++)
                    {
                        sbLog.Remove(0, sbLog.Length);
                        
                        string dealDate = GMod.ConvertToDateTimeString(m_StockCheckTable.Rows[i]["dealdate"].ToString());
                        string ocode = m_StockCheckTable.Rows[i]["ocode"].ToString();
                        string scode = m_StockCheckTable.Rows[i]["scode"].ToString();
                        string pcode = m_StockCheckTable.Rows[i]["pcode"].ToString();
                        // A row whose office or warehouse code is 0 or less, or whose product code
                        // is 1 or less, stops the import with -1; rows handled before it have
                        // already been written and are not undone. int.Parse throws on non-numeric
                        // codes.
                        if (int.Parse(ocode) <= 0 || int.Parse(scode) <= 0 || int.Parse(pcode) <= 1)
                        {
                            return -1;
                        }

                        string qty = m_StockCheckTable.Rows[i]["act_qty"].ToString();
                        string remarks = m_StockCheckTable.Rows[i]["remarks"].ToString();

                        // 이미 있는 자료인지 체크한다.
                        string objValue = GVar.Db.ExecuteScalar(string.Format("SELECT nidx FROM stock_check WHERE pcode = {0} AND ocode = {1} AND scode = {2}", pcode, ocode, scode));
                        // The lookup matches on product, office and warehouse only, so a second
                        // PDA row with the same three codes updates the row the first one inserted
                        // rather than adding another.
                        if (objValue == null || objValue == string.Empty)
                        {
                            {
                                // The date is wrapped in single quotes before being passed in, so
                                // it can be placed in SQL text as a literal.
                                m_StockCheckDt.DBInsert(m_StockCheckTable.Rows[i], pcode, ocode, scode, GVar.LoginUser.UserCode, "'" + dealDate + "'");
                            }

                        }
                        else
                        {
                            {
                                // 갱신
                                m_StockCheckDt.DBUpdate(m_StockCheckTable.Rows[i], objValue, GVar.LoginUser.UserCode, "'" + dealDate + "'");
                            }
                            
                        }

                        // Inserts and updates are both counted; for 3 valid rows where 1 already
                        // existed, the result is 3.
                        iCnt++;
                    }
                }
            }


            return iCnt;
        }

        #endregion ::: 내부 속성이벤트 메서드

        #region groupbox1 | .net framework 2.0

        private void btnNetFramework2_Click(object sender, RoutedEventArgs e)
        {
            // Only an explicit No stops the handler; any other answer goes on to open the
            // download.
            var result = MjLib.MsgBox.ShowYesNo(this, ".Net Framework 2.0을 설치 하시겠습니까?", ".NET Framework 2.0 설치");
            if (result == MessageBoxResult.No)
            {
                return;
            }
            NewExplorer("http://downloads.example/download/dotnetfx.exe");
        }
        #endregion

        #region Sql CE 3.5
        private void btnSqlCE_Click(object sender, RoutedEventArgs e)
        {
            var result = MjLib.MsgBox.ShowYesNo(this, "SQL CE 3.5를 설치하시겠습니까?", "SQL CE 3.5 설치");
            if (result == MessageBoxResult.No)
            {
                return;
            }

            NewExplorer("http://downloads.example/download/SSCERuntime_x86-KOR.msi");
        }
        #endregion

        #region Sql CE 3.5(윈도우 7 64비트용)
        private void btnSqlCE64_Click(object sender, RoutedEventArgs e)
        {
            // The prompt warns that the SP2 runtime has to be installed before the 64-bit package.
            var result = MjLib.MsgBox.ShowYesNo(this, "SQL CE 3.5(윈도우7 64비트용)을 설치하시겠습니까?\n ※ SQL CE 3.5(SP2)를 먼저 설치후 64비트용을 설치해야 합니다.", "SQL CE 3.5 설치(64bit)");
            if (result == MessageBoxResult.No)
            {
                return;
            }

            NewExplorer("http://downloads.example/download/SSCERuntime_x64-KOR.msi");
        }
        #endregion

        #region groupbox1 | .net framework 3.5
        private void btnNetFramework3_Click(object sender, RoutedEventArgs e)
        {
            var result = MjLib.MsgBox.ShowYesNo(this, ".Net Framework 3.5를 설치 하시겠습니까?", ".NET Framework 3.5 설치");
            if (result == MessageBoxResult.No)
            {
                return;
            }
            NewExplorer("http://downloads.example/download/dotnetfx35.exe");
        }
        #endregion

        #region 설치 시작, 설치 중지 이벤트 메서드
        #region NewExplorer | 익스플로어창 띄우기
        /// <summary>
        /// Passes the URL as an argument to explorer.exe, which hands it to the system's default
        /// handler for that kind of link.
        /// </summary>
        private void NewExplorer(string url)
        {
            System.Diagnostics.Process.Start("explorer.exe", url);
        }
        #endregion
        #endregion

        #region 속성에서 확인 체크 이벤트 메서드

        #region 속성에서 거래처별 상품단가로 전표입력 체크시 이벤트
        private void chkCustPro_Click(object sender, RoutedEventArgs e) // F4 | 거래처별단가
        {
            // Each of these checkbox handlers saves the box's state through m_helper under its own
            // settings key, right after the click.
            m_helper.SaveSettingCheckBox(chkCustPro, "PDA자료송수신_거래처별상품");
        }
        #endregion
        #region 속성에서 거래처별 별칭 사용 체크시 이벤트
        private void chkCompalias_Click(object sender, RoutedEventArgs e)
        {
            m_helper.SaveSettingCheckBox(chkCompalias, "PDA자료송수신_거래처명약칭");
        }
        #endregion
        #region 속성에서 매입가보기 체크시 이벤트
        private void chkBuyPriceHide_Click(object sender, RoutedEventArgs e)
        {
            m_helper.SaveSettingCheckBox(chkBuyPriceHide, "PDA자료송수신_매입가보기");
        }
        #endregion

        #region 속성에서 pda단가수정가능 체크시 이벤트
        private void chkPriceChange_Click(object sender, RoutedEventArgs e)
        {
            // This option goes straight into the database config, not through m_helper; a null
            // IsChecked would be stored as an empty string.
            GVar.ConfigDB.SetValue("PDA단가수정가능", chkPriceChange.IsChecked.ToString());
        }
        #endregion

        #region 속성에서 소분류별 할인사용 체크시 이벤트
        private void chkPclsDC_Click(object sender, RoutedEventArgs e)
        {
            m_helper.SaveSettingCheckBox(chkPclsDC, "PDA자료송수신_소분류별할인");
        }
        #endregion

        #region 속성에서 전체사업장 전송 체크시 이벤트
        private void chkAllOffice_Click(object sender, RoutedEventArgs e)
        {
            m_helper.SaveSettingCheckBox(chkAllOffice, "PDA자료송수신_전체사업장전송");
        }
        #endregion

        #region 속성에서 특별단가 사용 체크시 이벤트
        private void chkProcessSpecial_Click(object sender, RoutedEventArgs e)
        {
            m_helper.SaveSettingCheckBox(chkProcessSpecial, "PDA자료송수신_특별단가적용");
            // chkSpecial can only be used while special pricing is on. Turning special pricing off
            // disables and clears it, but setting IsChecked from code does not raise Click, so
            // chkSpecial_Click does not run here.
            if (chkProcessSpecial.IsChecked == true)
            {
                chkSpecial.IsEnabled = true;
            }
            else
            {
                chkSpecial.IsEnabled = false;
                chkSpecial.IsChecked = false;
            }
        }
        #endregion

        #region 속성에서 특별단가0 사용 체크시 이벤트
        private void chkSpecial_Click(object sender, RoutedEventArgs e)
        {
            m_helper.SaveSettingCheckBox(chkSpecial, "PDA자료송수신_특별단가0적용");
        }
        #endregion
        #endregion

        #region 속성에서 실사자료 선택 이벤트
        private void cmbSilsa_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // The guard skips saving while m_helper is still null, for example when the selection
            // changes before the helper has been assigned.
            if (m_helper != null)
                m_helper.SaveSettingComboBox(cmbSilsa, "PDA자료송수신_실사자료");
        }
        #endregion

        #region 속성에서 거래처전송방법 라디오버튼에 이벤트
        private void optCusSendAll_Click(object sender, RoutedEventArgs e)
        {
            // All three customer-send options save the group's value under the same key; only the
            // self-select option below enables the customer picker button.
            m_helper.SaveSettingRadioButton(customerSend, "PDA자료송수신_거래처전송방법");
            btnCust.IsEnabled = false;
        }

        private void optCusSendCharge_Click(object sender, RoutedEventArgs e)
        {
            m_helper.SaveSettingRadioButton(customerSend, "PDA자료송수신_거래처전송방법");
            btnCust.IsEnabled = false;
        }

        private void optCusSendSelf_Click(object sender, RoutedEventArgs e)
        {
            m_helper.SaveSettingRadioButton(customerSend, "PDA자료송수신_거래처전송방법");
            btnCust.IsEnabled = true;
        }
        #endregion

        #region 속성에서 상품분류전송방법 라디오버튼에 이벤트
        private void optAll_Click(object sender, RoutedEventArgs e)
        {
            m_helper.SaveSettingRadioButton(productClass, "PDA자료송수신_상품분류전송방법");
            btnCategory.IsEnabled = false;
        }

        private void optSelf_Click(object sender, RoutedEventArgs e)
        {
            m_helper.SaveSettingRadioButton(productClass, "PDA자료송수신_상품분류전송방법");
            btnCategory.IsEnabled = true;
        }
        #endregion

        #region 속성에서 선택거래처전송에서 선택 버튼 이벤트
        private void btnCust_Click(object sender, RoutedEventArgs e)
        {
            // Opens the customer search for the logged-in user's office, with multi-select
            // allowed.
            var param = new CustomersFindWindow.Params("");
            param.Ocode = GVar.LoginUser.OfficeCode;
            param.IsAllowMultiSelect = true;

            CustomersFindWindow window = new CustomersFindWindow(param);
            window.ShowDialog();
          
        }
        #endregion

        #region 속성에서 선택상품분류전송에서 선택 버튼 이벤트
        private void btnCategory_Click(object sender, RoutedEventArgs e)
        {
            
            // Hides the main panel and shows the category panel, then loads the categories so that
            // earlier choices appear selected.
            pnlOutMain.Visibility = Visibility.Collapsed;
            pnlCategory.Visibility = Visibility.Visible;
            Refresh_Category();
            
            
        }
        #endregion
        private void EJ_TEST_BUTTON_Click_1(object sender, RoutedEventArgs e)
        {
           
            
        }
    #region 상품분류에서 선택 눌렀을시 저장하기
        
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            #region ::: 상품 그룹 체크 리스트 업
            // At least one category must be selected; otherwise nothing is saved and the panel
            // stays open.
            if (this.dataGrid_Before.SelectedItems.Count == 0)
            {
                MjLib.MsgBox.ShowInformation("선택된 분류가 없습니다. 최소 1개 이상을 선택해야 합니다.", "");
                return;
            }

            m_sCategoryCodes = string.Empty;
            string code = string.Empty;

            foreach (DataRowView selectedItem in this.dataGrid_Before.SelectedItems)
            {
                code = selectedItem.Row["code"].ToString();
                // Each code is followed by a comma, so selecting 3 and 7 gives "3,7," before the
                // trim below turns it into "3,7".
                m_sCategoryCodes += string.Format("{0},", code);
            }


            if (m_sCategoryCodes.Length > 0)
            {
                m_sCategoryCodes = m_sCategoryCodes.Substring(0, m_sCategoryCodes.Length - 1);
            }
            #endregion

            // The list is stored in the PC-level config, under the same key Refresh_Category reads
            // to restore the selection.
            GVar.ConfigPC.SetValue("PDA자료송수신_상품분류전송자료", m_sCategoryCodes);
            MjWpfForms.FloatMsg.Show("선택한 분류를 저장하였습니다.");
            // Reuses the cancel handler to switch back to the main panel; it does not use its
            // arguments.
            btnCancel_Click(null, null);
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            pnlOutMain.Visibility = Visibility.Visible;
            pnlCategory.Visibility = Visibility.Collapsed;

        }

        //select 상품2(대분류)
        private string GetSqlSelect_Before()
        {
            string strSQL = string.Empty;

            // Only level-2 categories are selected; Refresh_Category adds the ordering.
            strSQL = " select a.* from product_category as a ";
            strSQL += " where a.lv = 2 ";
            return strSQL;
        }

        //refersh 상품2(대분류)
        private void Refresh_Category()
        {
            string strSQL = GetSqlSelect_Before();
            strSQL += " ORDER BY a.code2 asc";
            
            // The previous table is disposed before it is replaced, since each refresh loads a new
            // one.
            if (m_dtTable != null)
            {
                m_dtTable.Dispose();
            }
            m_dtTable = GVar.Db.GetDataTable(strSQL);

            // 폼에 보여지도록 설정
            dataGrid_Before.ItemsSource = m_dtTable;

            #region ::: 로드시 선택된 항목 체크 처리
            string strCode = GVar.ConfigPC.GetValue("PDA자료송수신_상품분류전송자료", "");
            // Restoring is skipped when no categories are loaded or nothing has been saved yet.
            if (m_dtTable.Rows.Count > 0 && strCode.Length > 0)
            {
                // 콤마를 기준으로 나누어서 리스트를 만든다.
                string[] str = strCode.Split(',');

                int rowIndex = 0;
                foreach (System.Data.DataRow dataRow in this.m_dtTable.Rows)
                {
                    // Contains on the split array compares whole strings, so a saved "1" selects
                    // code 1 but not code 11.
                    if (str.Contains(dataRow["code"].ToString()) == true)
                    {
                        dataGrid_Before.SelectItem(rowIndex);
                    }
                    
                    // rowIndex counts the rows in table order and is passed to SelectItem as the
                    // position of the matching row.
                    rowIndex++;

                }
            }
            
            #endregion
        }
        #endregion
    }
}
