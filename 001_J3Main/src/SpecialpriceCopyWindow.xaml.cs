/*
 * Copies a set of special prices onto other customers that the user picks in a grid. The
 * constructor receives the source price rows, a display name and two codes, and uses the business
 * mode to choose the panel background and the authority key. After the window renders, it checks
 * input rights and runs the customer query. That query builds a SQL WHERE clause from the group
 * code, the hidden flag, the business mode, the customer-type combo and a name filter. Saving
 * walks the selected customers and, for each source price row, updates the matching special_price
 * row or inserts a new one. The existence check and the write share m_dtTable_Save, so they run as
 * a pair.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace J3Main
{
    /// <summary>
    /// SpecialpriceCopyWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    [DesignTimeVisible(false)]
    public partial class SpecialpriceCopyWindow : Window
    {
        #region FIELDS

        /// <summary>
        /// Table wrapper used to create, update and insert special_price rows during the copy.
        /// </summary>
        DbObject.SpecialpriceTable m_dbObject;
        /// <summary>
        /// Result of the latest customer query, bound to dataGrid1; each query disposes and
        /// replaces it, and selection inversion sizes its array from it.
        /// </summary>
        DataTable m_dtTable;
        /// <summary>
        /// Holds the special_price rows found by the latest Check_Save_Mode call; Copy_Special
        /// reads it or adds a row to it immediately after that call.
        /// </summary>
        DataTable m_dtTable_Save;
        private MjLib.IConfigManager m_cfgForm;             //폼 설정
        private MjLib.IConfigManager m_cfgGrid;             //그리드 설정

        private BizMode m_BizMode = BizMode.NONE;
        /// <summary>
        /// Set in Window_Loaded from m_BizMode; it stays 0 when the mode is not BUY, SALE or BOTH,
        /// and it drives both the query filter and the biztype written on copied rows.
        /// </summary>
        private int m_BizMode_int = 0;        // 0 : 구매, 1 : 판매, 2 : 공통

        /// <summary>
        /// Source special-price rows from the caller; each row with a non-null nidx is copied to
        /// every selected customer.
        /// </summary>
        private DataTable m_dtSP;
        private int m_iPreCode = 0;                       // 품목코드
        private string m_strPreName;                       // 품명
        private int m_iPreOCode = 0;                      // 그룹코드
        /// <summary>
        /// Authority key checked in Window_ContentRendered; it stays empty unless the mode is BUY
        /// or SALE.
        /// </summary>
        private string m_Title_Name = string.Empty;
        
        #endregion

        #region Constructors

        public SpecialpriceCopyWindow(BizMode _bizMode, DataTable _dtTable, string _preName, int _PreCode, int _PreOcode)
        {
            InitializeComponent();

            m_BizMode = _bizMode;
            m_dtSP = _dtTable;
            m_strPreName = _preName;
            m_iPreCode = _PreCode;
            m_iPreOCode = _PreOcode;

            m_dbObject = new DbObject.SpecialpriceTable(GVar.Db);

            m_cfgForm = GMod.GetUserConfig(this.GetType().Name, BizConfigLocation.UserConfig);      //폼설정 객체 받기
            // The grid settings are looked up by the form settings' ID, so the form settings must
            // be fetched first.
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());      //그리드설정 객체 받기

            // Only BUY and SALE set a background and an authority key; other modes keep the
            // defaults.
            switch (m_BizMode)
            {
                case BizMode.BUY:
                    Modules.ControlsUtil.SetDocumentPanelBackground(backPanel, BizMode.BUY, true);
                    m_Title_Name = "SpecialpriceManageUC_BUY";
                    break;
                case BizMode.SALE:
                    Modules.ControlsUtil.SetDocumentPanelBackground(backPanel, BizMode.SALE, true);
                    m_Title_Name = "SpecialpriceManageUC_SALE";
                    break;
            }
            
        }


        #endregion Constructors

        #region Window

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //윈도우로드시 설정불러오기
            if (!GMod.WindowLoadedCommon(this, m_cfgForm))
            {
                // If the common load step fails, the window closes before the grid, the mode
                // integer or the filters are set up.
                this.Close();
                return;
            }
                        
            InitSpread();

            txtPreName.Content = m_strPreName;

            switch(this.m_BizMode)
            {
                case BizMode.BUY:
                    this.m_BizMode_int = (int)BizMode.BUY;
                    break;
                case BizMode.SALE:
                    this.m_BizMode_int = (int)BizMode.SALE;
                    break;
                case BizMode.BOTH:
                    this.m_BizMode_int = (int)BizMode.BOTH;
                    break;
            }            

            // 숨김 항목보기 에서 true이면 check
            if (m_cfgForm.GetValue("chkHide", false.ToString()) == false.ToString())
            {
                chkHide.IsChecked = false;
            }
            else
            {
                chkHide.IsChecked = true;
            }

            // Setting the index here raises SelectionChanged with no removed items, so that
            // handler neither saves nor queries; the first query comes from
            // Window_ContentRendered.
            cmbCustomerType.SelectedIndex = int.Parse(m_cfgForm.GetValue("cmbCustomerType", "0"));

            // 원가점 조회
            var param = new CustomersFindWindow.Params("");
                param.Ocode = m_iPreOCode;
                param.BizMode = this.m_BizMode;            
        }

        private void InitSpread()
        {
            dataGrid1.SetMjStyle(m_cfgGrid, this, MjWpfControls.MjDataGrid.MjDataGridStyle.NO4);
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            //창닫기전 설정저장하기
            GMod.WindowClosingCommon(this, m_cfgForm);
            dataGrid1.MjSaveLayout();
        }

        /// <summary>
        /// 시트 갱신 후
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // A user without input rights on m_Title_Name sees the window close before any query
            // runs.
            if (!GVar.Auth.CheckAuth(m_Title_Name, DbObject.AuthorityType.INPUT, false, true, true))
            {
                Close();
                return;
            }
            this.btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Shortcuts fire only when no modifier key is held, and they are marked handled so the
            // focused control does not also receive the key.
            switch (e.Key)
            {
                case Key.F2: if(e.KeyboardDevice.Modifiers == ModifierKeys.None) { Modules.ControlsUtil.PerformClick(btnSave); e.Handled = true; } break; //저장
                case Key.F5: if(e.KeyboardDevice.Modifiers == ModifierKeys.None) { Modules.ControlsUtil.PerformClick(btnQuery); e.Handled = true; } break;  //조회
                case Key.Escape: if (e.KeyboardDevice.Modifiers == ModifierKeys.None) { Modules.ControlsUtil.PerformClick(btnClose); e.Handled = true; } break;  //닫기
            }
        }

        #endregion Window


        #region Query

        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            string strSql = GetSqlSelect();
            string strWhere = string.Empty;

            // 공통 조건
            strWhere += string.Format(" AND a.ocode = {0}", m_iPreOCode);

            // 숨김 항목보기 true이면 hidden=0 조건 무시
            if (chkHide.IsChecked == false)
            {
                strWhere += string.Format(" AND a.hidden = {0}", 0);
            }

            // 사입일 때는 판매만 가능, 판매일 때는 사입만 가능
            if(this.m_BizMode_int == (int)BizMode.BUY)
            {
                // In BUY mode, sale-type customers are left out; in any other mode, buy-type
                // customers are left out.
                strWhere += string.Format(" AND a.biztype <> {0}", (int)BizMode.SALE);
            }
            else
            {
                strWhere += string.Format(" AND a.biztype <> {0}", (int)BizMode.BUY);
            }

            // 조회 조건이 셋팅 되었으면
            if (cmbCustomerType.SelectedIndex == 1) // 거래처
            {
                strWhere += string.Format(" AND a.biztype = {0}", (int)BizMode.BOTH);
            }
            else if (cmbCustomerType.SelectedIndex == 2) // 매입처
            {
                strWhere += string.Format(" AND a.biztype <> {0}", (int)BizMode.BOTH);
            }
            if(this.txtName.Text != string.Empty)
            {
                // Single quotes are doubled so the text stays inside the SQL literal; for example,
                // O'Neil becomes O''Neil.
                strWhere += string.Format(" AND a.comp_name like '%{0}%' ", this.txtName.Text.Replace("'", "''"));
            }

            // 특별단가 조회 품목 제외
            strWhere += string.Format(" AND a.code <> {0}", this.m_iPreCode);

            // UI 값 셋팅
            if (strWhere != string.Empty)
            {
                // Substring(4) strips the leading " AND", so " AND a.ocode = 5 AND a.hidden = 0"
                // becomes " WHERE a.ocode = 5 AND a.hidden = 0".
                strSql = string.Concat(strSql, " WHERE", strWhere.Substring(4));
            }
            // 정렬
            strSql = String.Concat(strSql, " ORDER BY a.code");

            // 데이터 조회
            if (m_dtTable != null) m_dtTable.Dispose();
            // The grid is rebound to the new table; an empty result still binds and then shows the
            // zero-rows message.
            m_dtTable = GVar.Db.GetDataTable(strSql, true, false);
            dataGrid1.ItemsSource = m_dtTable;

            if (m_dtTable.Rows.Count == 0)
                MjWpfForms.FloatMsg.Show(Properties.Resources.MSG_ROWS_ZERO, this);
        }

        private string GetSqlSelect()
        {
            // The left join keeps customers that have no category, whose cust_cate_name is then
            // null.
            string strSql = "select a.code, a.code1, a.cust_cate_code, b.name as cust_cate_name ,a.comp_name, a.comp_alias, a.remarks, a.hidden " +
                            "from customers as a " +
                            "left join customer_category as b " +
                            "on a.cust_cate_code = b.code ";

            return strSql;
        }

        #endregion Query
        #region Save

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // The wait cursor covers the whole copy, including the confirmation dialog and the
            // progress dialog.
            Cursor = System.Windows.Input.Cursors.Wait;

            Copy_Special_Mast();

            Cursor = System.Windows.Input.Cursors.Arrow;
        }

        private void Copy_Special_Mast()
        {
            int intRowCnt;
            string strCustN;
            bool pFlag = false;

            strCustN = "";
            intRowCnt = dataGrid1.SelectedItems.Count;

            if (intRowCnt == 0)
            {
                MjLib.MsgBox.ShowInformation("선택된 타 거래처가 없습니다.", "");
                return;
            }

            // This loop only builds the confirmation label from the first selected row. One
            // selection gives "[name]"; three selections give "[name 외 2건 선택]" and stop after the
            // first row.
            foreach (DataRowView Row in dataGrid1.SelectedItems)
            {
                strCustN = Row.Row["comp_name"].ToString();

                if (dataGrid1.SelectedItems.Count > 1)
                {
                    strCustN = "[" + strCustN + " 외 " + (dataGrid1.SelectedItems.Count - 1).ToString() + "건 선택]";
                    break;
                }
                strCustN = "[" + strCustN + "]";
            }

            // 복사할 거래처   2007-01-02
            if (MjLib.MsgBox.ShowYesNo("정말 특별단가를 " + strCustN + " 거래처에 복사하시겠습니까?" + "\n※ 시작일, 종료일도 복사됩니다.", "특별 단가 복사") == MessageBoxResult.No)
            {
                return;
            }

            // 반복 저장 처리 - 프로그래스 디알로그 사용
            var dlg = new MjWpfForms.ProgressDialog();
            // The progress maximum equals the number of selected customers, and the bar advances
            // once per customer.
            dlg.Show(this.Owner, "특별단가 복사중...", double.Parse(intRowCnt.ToString()));

            // 체크된 해당 거래처 대상
            foreach (DataRowView Row in dataGrid1.SelectedItems)
            {
                // 특별단가 복사
                pFlag = Copy_Special(int.Parse(Row.Row["code"].ToString()));

                // 프로그래스바를 증가함
                dlg.Increase();

                if (!pFlag)
                {
                    dlg.Close();
                    break;
                }
            }
            dlg.Close();

            // 결과 pFlag에 따라 처리            
            if (!pFlag)
            {
                MessageBox.Show(Properties.Resources.MSG_SAVE_FAIL);
                return;
            }
            MjWpfForms.FloatMsg.Show(Properties.Resources.MSG_SAVE_SUCC, Owner);
        }

        /// <summary>
        /// Copies the caller's price rows to one customer code and returns false at the first
        /// failed assign, update or insert.
        /// </summary>
        private bool Copy_Special(int _Code)
        {
            {
                bool pFlag;

                // 특별 단가 갯수 만큼
                for (int i = 0; i < this.m_dtSP.Rows.Count - 1; i++)
                {
                    // 해당 특별단가
                    DataRow dtRow_A = this.m_dtSP.Rows[i];

                    // 특별단가 데이터가 있는지 체크
                    if (dtRow_A["nidx"] != DBNull.Value)
                    {
                        // 해당 거래처의 특별단가 데이터가 있는지 체크
                        pFlag = Check_Save_Mode(_Code, int.Parse(dtRow_A["pcode"].ToString()));

                        if (pFlag == true)
                        {
                            // An existing match is updated in place, and only the first matching
                            // row is written.
                            DataRow dtRow = this.m_dtTable_Save.Rows[0];

                            // 저장 데이터
                            if (this.AssignData(dtRow, dtRow_A, _Code, int.Parse(dtRow_A["pcode"].ToString())) == false)
                            {
                                return false;
                            }

                            // 디비에 적용
                            if (this.m_dbObject.UpdateRow(dtRow, true) == false)
                            {
                                return false;
                            }
                        }
                        else
                        {
                            // The new row comes from the table filled by the check, which holds no
                            // rows on this branch.
                            DataRow dtRow = this.m_dbObject.GetNewRow(this.m_dtTable_Save);

                            // 저장 데이터
                            if (this.AssignData(dtRow, dtRow_A, _Code, int.Parse(dtRow_A["pcode"].ToString())) == false)
                            {
                                return false;
                            }

                            // 디비에 적용
                            if (this.m_dbObject.InsertRow(dtRow, true) == false)
                            {
                                return false;
                            }
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Looks up special_price rows by customer code, the window's biztype and the product code,
        /// keeps them in m_dtTable_Save, and returns true when at least one exists.
        /// </summary>
        private bool Check_Save_Mode(int _Code, int _Pcode)
        {
            string strSql = " SELECT a.nidx, a.pcode, a.ccode, a.biztype, a.price, a.start_date, a.end_date, a.remarks, " +
                            " a.data_created, a.data_creator, a.data_updated, a.data_updater FROM special_price as a";

            strSql = string.Concat(strSql, " WHERE a.ccode = ", _Code);
            strSql = string.Concat(strSql, " and a.biztype = ", this.m_BizMode_int);
            strSql = string.Concat(strSql, " and a.pcode = ", _Pcode);

            // The previous lookup table is disposed, so any row taken from it must not be used
            // after the next call.
            if (m_dtTable_Save != null) this.m_dtTable_Save.Dispose();
            this.m_dtTable_Save = GVar.Db.GetDataTable(strSql, true, false);

            if (this.m_dtTable_Save.Rows.Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        private bool AssignData(DataRow dtRow, DataRow dtRow_A, int _Code, int _Pcode)
        {
            // nidx is assigned its own value, so an updated row keeps its key.
            DbObject.TableBase.ChangedAssign(dtRow, "nidx", dtRow["nidx"]);
            DbObject.TableBase.ChangedAssign(dtRow, "pcode", _Pcode);
            DbObject.TableBase.ChangedAssign(dtRow, "ccode", _Code);
            DbObject.TableBase.ChangedAssign(dtRow, "biztype", this.m_BizMode_int);
            // DBNull.ToString() yields an empty string, so a missing source price is written as 0.
            if (dtRow_A["price"].ToString() == "" || dtRow_A["price"].ToString() == string.Empty)
            {
                DbObject.TableBase.ChangedAssign(dtRow, "price", 0);
            }
            else
            {
                DbObject.TableBase.ChangedAssign(dtRow, "price", dtRow_A["price"]);
            }
            DbObject.TableBase.ChangedAssign(dtRow, "start_date", dtRow_A["start_date"]);
            DbObject.TableBase.ChangedAssign(dtRow, "end_date", dtRow_A["end_date"]);
            // Creator and updater are both set to the current user, even when an existing row is
            // updated.
            DbObject.TableBase.ChangedAssign(dtRow, "data_creator", GVar.LoginUser.UserCode);
            DbObject.TableBase.ChangedAssign(dtRow, "data_updater", GVar.LoginUser.UserCode);

            // Every path shown returns true.
            return true;
        }

        #endregion Save


        #region
        private void fbCustomers_AfterFind(object sender, bool succ)
        {
            // The query is re-run whether or not the find succeeded.
            Modules.ControlsUtil.PerformClick(btnQuery);
        }

        #endregion




        private void cmbCustomerType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // removeItems가 우선 생김
            if (e.RemovedItems.Count == 0)
            {
                return;
            }

            // 그리드 설정 입력 구분 설정
            m_cfgForm.SetValue("cmbCustomerType", cmbCustomerType.SelectedIndex.ToString());

            // 검색 버튼 클릭
            this.btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        private void chkHide_Click(object sender, RoutedEventArgs e)
        {
            // This saves "True" or "False", the same text that Window_Loaded compares against.
            m_cfgForm.SetValue("chkHide", chkHide.IsChecked.ToString());

            // 검색 버튼 클릭
            this.btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        private void btnSelectClear_Click(object sender, RoutedEventArgs e)
        {
            // The selection changes are wrapped in Begin/EndSelection so the grid applies them as
            // one change.
            dataGrid1.BeginSelection();
            dataGrid1.UnselectAll();
            dataGrid1.EndSelection();
        }

        // 반전
        private void btnSelectBan_Click(object sender, RoutedEventArgs e)
        {
            int i; int j; int nRowHandle;
            // Holds the codes of the rows selected before the inversion, stored as strings.
            string[] strBunCustSel = new string[m_dtTable.Rows.Count];
            int intRowCnt = 0;

            dataGrid1.BeginSelection();
            
            foreach (DataRowView Row in dataGrid1.SelectedItems)
            {
                strBunCustSel[intRowCnt] = Row["code"].ToString();
                intRowCnt++;
            }

            // Everything is selected first; the loop below then unselects the rows that were
            // selected before.
            dataGrid1.SelectAll();

            // Only visible data rows are examined, and group rows are skipped. For example, with
            // rows 1, 2 and 3 and row 2 selected, rows 1 and 3 end up selected.
            for (i = 0; i < dataGrid1.VisibleRowCount; i++)
            {
                nRowHandle = dataGrid1.GetRowHandleByVisibleIndex(i);
                if (dataGrid1.IsGroupRowHandle(nRowHandle)) { continue; }
                // The cell value is cast straight to int, so the code column must hold ints.
                var val = (int)(dataGrid1.GetCellValue(nRowHandle, dataGrid1.Columns["code"]));
                for (j = 0; j < intRowCnt; j++)
                {
                    if (val.ToString() == strBunCustSel[j])
                    {
                        dataGrid1.UnselectItem(nRowHandle);
                    }
                }
            }
            dataGrid1.EndSelection();
        }

        private void txtName_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter in the name box runs the same query as F5.
                this.btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        #region CLOSE

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Closing raises Window_Closing, which saves the form settings and the grid layout.
            Close();
        }


        #endregion CLOSE


    }


}
