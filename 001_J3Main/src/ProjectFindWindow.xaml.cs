using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using MjLib;
using MjWpfControls;
using MjWpfForms;
using J3Main.BaseClasses;
using J3Main.Modules;
using J3Main.DbObject;

namespace J3Main
{
    /// <summary>
    /// 프로젝트를 찾는 화면
    /// </summary>
    public partial class ProjectFindWindow : Window, IFindWindow
    {
        /// <summary>
        /// ProjectFindWindow에 넘겨줄 수 있는 추가 옵션들
        /// </summary>
        public class Params : FindWindowParamsBase
        {
            /// <summary>
            /// 숨겨진 데이터를 보겠는지 여부
            /// </summary>
            public bool IsShowHiddenData { get; set; }
            /// <summary>
            /// 사업소코드
            /// </summary>
            public int Ocode { get; set; }
            /// <summary>
            /// 거래처 코드
            /// </summary>
            public int CCode { get; set; }
            /// <summary>
            /// 디폴트값을 정해주는 생성자
            /// </summary>
            /// <param name="_findText"></param>
            public Params(string _findText = "")
                : base(_findText)
            {
                Ocode = 0;
                CCode = 0;
                IsAllowAddNew = true;
            }
        }
        Params m_parms;         // 외부인자
        FindWindowHelper m_helper;      // 그리드 관련 기능을 돕는 객체
        FindSetupWindow m_FindSetupWindow;  // 사용자의 검색방법을 설정하는 화면

        ProjectTable m_dbObject;
        IConfigManager m_cfgForm;          // 이 화면을 위한 컨피그 파일
        IConfigManager m_cfgGrid;          // 그리드 셋팅을 위한 컨피그 파일

        /// <summary>
        /// ProjectFindWindow 생성자
        /// </summary>
        /// <param name="_parms"></param>
        public ProjectFindWindow(object _parms)
        {
            InitializeComponent();

            // Any argument that is not a Params runs the window with default options.
            if (_parms == null || (_parms is Params) == false)
            {
                m_parms = new Params("");
            }
            else
            {
                m_parms = (Params)_parms;
            }

            string sname = this.GetType().Name;
            m_dbObject = new ProjectTable(GVar.Db);

            m_cfgForm = GMod.GetUserConfig(sname, BizConfigLocation.UserConfig);
            // The grid settings are keyed by the form config ID, so renaming the class moves both
            // config entries.
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());

            // The search setup keeps its own config under the form ID plus "_FindSetup".
            m_FindSetupWindow = new FindSetupWindow(GVar.Db.DataBaseKind,
                GMod.GetUserConfig(m_cfgForm.GetID() + "_FindSetup", BizConfigLocation.UserConfig));

            m_helper = new FindWindowHelper(this, dataGrid1, "프로젝트", m_dbObject, m_FindSetupWindow, m_cfgForm);

            // 숨겨진 데이터 표시 여부 bind
            chkHidden.IsChecked = bool.Parse(m_cfgForm.GetValue("chkHidden", false.ToString()));

            if (chkHidden.IsChecked == true)
            {
                // Restores the filter saved by chkHidden_Click, using the same condition it
                // applies.
                dataGrid1.FilterString
                    = "([complete_date] >= #" + DateTime.Today.ToString("yyyy/MM/dd") + "#) OR ([complete_date] is null)";
            }
        }

        /// <summary>
        /// 화면 시작시 첫번째 초기화
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (GMod.WindowLoadedCommon(this, m_cfgForm) == false)
            {
                Close();
                return;
            }

            // 조회건수 설정
            searchLimitBox.Setting(m_cfgForm);

            // 그리드 초기화
            InitSpread();
            // The fields carry the "a." alias, so they must match the alias of constrt in
            // GetSqlSelect.
            m_FindSetupWindow.AddA("a.const_name", "공사명", FindSetupWindow.OperatorType.LIKE,   true);
            m_FindSetupWindow.AddA("a.remarks",   "메모",   FindSetupWindow.OperatorType.LIKE,   false);
            m_FindSetupWindow.LoadRecentSetting();

            m_FindSetupWindow.Owner = this;
            txtFind.Text = m_parms.FindText;

            // CCode가 0이면 거래처 먼저 선택하도록 함
            if (m_parms.CCode == 0)
            {
                MsgBox.ShowExclamation("먼저 거래처를 검색하시기 바랍니다.", ApplicationDetails.ProductName);
                // Setting DialogResult closes a window opened with ShowDialog, so the search never
                // runs without a customer.
                DialogResult = false;
            }
        }

        /// <summary>
        /// 그리드의 초기화
        /// </summary>
        private void InitSpread()
        {
            dataGrid1.SetMjStyle(m_cfgGrid, this);
        }

        /// <summary>
        /// 화면이 모두 표시된 이후 필요한 초기화 작업 수행
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // 최초 표시
            RefreshSheet(true);

            FindWindowHelper.FindResult ret = m_helper.FormShownCommon(m_parms);

            switch (ret)
            {
                case FindWindowHelper.FindResult.CLOSE:         // 창 닫기
                    this.Close();
                    break;

                case FindWindowHelper.FindResult.SELECTED:      // 하나 선택되어 있음
                    DataSelect();
                    break;

                case FindWindowHelper.FindResult.SHOW_ADDNEW:   // 신규저장 창 표시
                    // The window closes after the add-new screen whether or not a project was
                    // saved.
                    if (DataAdd() == true)
                        DataSelect();
                    this.Close();
                    break;

                case FindWindowHelper.FindResult.SHOW_DIALOG:   // 찾기 창 계속 표시
                default:
                    break;
            }
        }

        /// <summary>
        /// 창이 닫히기 전에 초기화
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The search setup window is closed along with this one before the config and grid
            // layout are saved.
            m_FindSetupWindow.Close();
            GMod.WindowClosingCommon(this, m_cfgForm);

            dataGrid1.MjSaveLayout();
        }

        /// <summary>
        /// 검색창 미리처리 (키 처리)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Only unmodified F2, F3 and F5 are taken here; with Ctrl, Shift or Alt the key passes
            // on to the focused control.
            switch (e.Key)
            {
                case Key.F2:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        btnAdd.PerformClick();
                        e.Handled = true;
                    }
                    break;

                case Key.F3:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        btnEdit.PerformClick();
                        e.Handled = true;
                    }
                    break;

                case Key.F5:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        btnQuery.PerformClick();
                        e.Handled = true;
                    }
                    break;
            }
        }

        /// <summary>
        /// 조회 버튼 클릭시 처리
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            RefreshSheet(false);
        }

        /// <summary>
        /// 선택 버튼 클릭시 처리
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSelect_Click(object sender, RoutedEventArgs e)
        {
            DataSelect();
        }

        /// <summary>
        /// 신규 버튼 클릭시 처리
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            DataAdd();
        }

        /// <summary>
        /// 수정 버튼 클릭시 처리
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            DataEdit(dataGrid1.View.FocusedRowHandle);
        }

        /// <summary>
        /// 닫기 버튼 클릭시 처리
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// 조회조건설정 버튼 클릭시 처리
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnFindSetup_Click(object sender, RoutedEventArgs e)
        {
            m_FindSetupWindow.ShowDialog(btnFindSetup);
        }

        /// <summary>
        /// 데이터 시트 중 행 선택시 행 더블 클릭시 (한 행 읽기)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dataview_RowDoubleClick(object sender, DevExpress.Xpf.Grid.RowDoubleClickEventArgs e)
        {
            // Only the left button selects; other buttons are ignored.
            if (e.ChangedButton == MouseButton.Left)
                btnSelect.PerformClick();
        }

        #region --------- Sheet Control 처리 ---------
        /// <summary>
        /// 그리드 컨트롤 PreviewKeyDown
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dataGrid1_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Marked handled first so the grid does not also act on Enter.
                e.Handled = true;
                btnSelect.PerformClick();
            }
        }
        #endregion

        #region --------- 검색 Control 처리 ---------
        /// <summary>
        /// textbox key down 엔터 처리
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtFind_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                btnQuery.PerformClick();
                e.Handled = true;
            }
        }
        #endregion

        /// <summary>
        /// Select Row
        /// </summary>
        /// <returns></returns>
        private bool DataSelect()
        {
            return m_helper.DataSelectCommon();
        }
        public DataRow GetResultRow()
        {
            return m_helper.GetResultRowCommon();
        }

        public DataTable GetResultTable()
        {
            return m_helper.SelectedDataTable;
        }
        #region --------- 화면 DB 처리용 --------
        /// <summary>
        /// 화면에 보여줄 데이터 Select문 만들기
        /// </summary>
        /// <returns></returns>

        private string GetSqlSelect()
        {
            //MSAccess
            string strQ
                = " SELECT a.code, a.const_name, a.start_date, a.complete_date, d.name as charge_name " +
                 ", a.cust_charge_name " + // 공사 담당자   
                 ",  a.hpno, a.faxno , a.hpno, a.hidden, a.remarks, a.data_created " +
                    ", a.data_creator, a.data_updated, a.data_updater " + // 수정자
                    ", b.name as data_creator_name, c.name as " +
                    "data_updater_name " +
                "FROM constrt a " +
                "LEFT JOIN employees AS b " +
                "   ON a.data_creator = b.code " +
                "LEFT JOIN employees AS c " +
                "   ON a.data_updater = c.code " +
                "LEFT JOIN employees AS d " +
                "   ON a.charge_code = d.code " +
                "LEFT JOIN customer_x_constrt AS e " +
                "   ON e.gcode = a.code ";
          
            return strQ;
        }

        /// <summary>
        /// 데이터 다시 읽어오기
        /// </summary>
        /// <param name="_isFirstQuery">최초 Query이면 True</param>
        private void RefreshSheet(bool _isFirstQuery = false)
        {
            string strWhere = String.Empty;

            // 정해지지 않은 프로젝트도 보여준다.
            // - 24460_프로젝트찾기 창에 행 추가되는 문제(건설업일 때)
            if (m_parms.Ocode > 0)
                strWhere += " AND ((a.ocode = " + m_parms.Ocode;
            else
                strWhere += " AND ((a.ocode = " + GVar.LoginUser.OfficeCode;

            if (m_parms.IsShowHiddenData == false)
                strWhere += " AND a.hidden = 0";

            if (m_parms.CCode > 0)
                strWhere += " AND e.ccode = " + m_parms.CCode;

            // Closes both groups opened above, so the row with code 0 is always listed whatever
            // its office, hidden flag or customer. Example with Ocode 3, hidden rows excluded and
            // CCode 7: " AND ((a.ocode = 3 AND a.hidden = 0 AND e.ccode = 7 ) or a.code = 0)".
            strWhere += " ) or a.code = 0)";

            m_helper.RefreshSheetCommon(GetSqlSelect(), strWhere, txtFind.Text, searchLimitBox, _isFirstQuery);
        }
        /// <summary>
        /// 한 행만 읽기
        /// </summary>
        /// <param name="_code"></param>
        /// <param name="_savemode"></param>
        private void RefreshSheetRow(string _code, SaveMode _savemode)
        {
            m_helper.RefreshSheetRowCommon(GetSqlSelect(), _code, _savemode);
        }
        #endregion

        #region --------- 기타 메서드 ---------
        /// <summary>
        /// 데이터 추가 - ProjectSaveWindow 화면을 통해서 추가
        /// </summary>
        private bool DataAdd()
        {
            ProjectSaveWindow f = new ProjectSaveWindow(SaveMode.ADDNEW);
            f.Owner = this;
            // The customer code is passed as a string and compared as a string after saving, so
            // "7" and the int 7 compare equal.
            f.CCode = m_parms.CCode.ToString(); // 거래처코드 추가

            if (f.ShowDialog() != true)
                return false;
            
            string sRetCode = f.Code;

            // 거래처가 변경되었다면 안내 메시지 표시
            if (m_parms.CCode.ToString() != f.CCode)
            {
                MsgBox.ShowInformation("거래처가 변경되었기 때문에 검색 목록에서 제외되며\n\n해당 거래처로 검색 시 나타납니다.", "");
            }
            else
            {   // 추가한 행만 새로고침하는 기능
                RefreshSheetRow(sRetCode, SaveMode.ADDNEW);
            }
            return true;
        }
        /// <summary>
        /// 데이터 수정 - ProjectSaveWindow 화면을 통해서 수정
        /// </summary>
        /// <param name="_rowHandle">수정할 행 핸들</param>
        private bool DataEdit(int _rowHandle)
        {
            // 선택된 행으로부터 Key Column 값을 하나 가져옴
            string keyValue = m_helper.GetRowKey(_rowHandle);
            // A null key means no row is focused, so the edit screen is not opened.
            if (keyValue == null)
            {
                System.Windows.MessageBox.Show(Properties.Resources.MSG_EDIT_SELECT);
                return false;
            }

            ProjectSaveWindow f = new ProjectSaveWindow(SaveMode.EDIT);
            f.Owner = this;
            f.Code = keyValue;
            f.CCode = m_parms.CCode.ToString(); // 거래처코드 추가
            if (f.ShowDialog() != true)
                return false;

            // 거래처가 변경되었다면 새로고침 시켜줌.
            if (m_parms.CCode.ToString() != f.CCode)
            {
                MsgBox.ShowInformation("거래처가 변경되었기 때문에 검색 목록에서 제외되며\n\n해당 거래처로 검색 시 나타납니다.", "");
                RefreshSheet();
            }
            else    // 수정한 행만 새로고침하는 기능
                RefreshSheetRow(keyValue, SaveMode.EDIT);
            return true;
        }
        /// <summary>
        /// 숨겨진 데이터 보기 버튼 클릭
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void chkHidden_Click(object sender, RoutedEventArgs e)
        {
            // 숨겨진 데이터 보기 상태 Config내 저장 - 버튼 클릭시 
            m_cfgForm.SetValue("chkHidden", chkHidden.IsChecked.ToString());

            // With nothing loaded there is nothing to filter on the client, so the list is queried
            // again instead.
            if ( m_helper.m_dtTable == null || m_helper.m_dtTable.Rows.Count == 0 ) 
            {
                RefreshSheet();
                return;
            }

            
            if (chkHidden.IsChecked == true)
            {
                // Checked keeps only rows whose complete date is today or later, or empty. This
                // string must match the one in the constructor, which reapplies the saved state on
                // open.
                dataGrid1.FilterString
                    = "([complete_date] >= #" + DateTime.Today.ToString("yyyy/MM/dd") + "#) OR ([complete_date] is null)";
            }
            else 
            {
                dataGrid1.FilterString = string.Empty;
            }
        }
        #endregion
    }
}
