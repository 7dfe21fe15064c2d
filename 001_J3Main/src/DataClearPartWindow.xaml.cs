/*
 * Runs a bulk delete of business records dated before a chosen base date: orders, estimates, slips
 * (receipts, payments, sales, purchases and stock edits and moves) and expense-book entries,
 * optionally limited to one customer or one customer group. A delete starts in btnDelete_Click,
 * which passes through a chain of gates in a fixed order: the selected flags are read, the input
 * is checked, a backup is taken, a data repair must have been done today, and no other user may be
 * connected. DeleteDate then locks the system and runs each selected step in turn. Before the slip
 * and expense rows are removed, balances are carried forward as new rows dated on the base date.
 * Those new rows survive because every delete uses a strict "before the base date" condition.
 * DispStartDate finds the earliest record date, which gives the lower bound for the base date and
 * its default value.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;

using MjLib;
using MjWpfControls;
using J3Main.BaseClasses;
using J3Main.DbObject;
using J3Main.Modules;
using J3Main.UserControls;
using CallaVel;

namespace J3Main
{
    /// <summary>
    /// DataClearPartWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    [DesignTimeVisible(false)]
    public partial class DataClearPartWindow : Window
    {
        #region 멤버변수 선언부
        /// <summary>
        /// Per-form settings store keyed by this class name; holds the backup checkbox state, the
        /// last group selection and the day of the last automatic backup.
        /// </summary>
        IConfigManager m_cfgForm = null;    //각 폼의 환경설정 인스턴스

        /// <summary>
        /// These flags are copied from the list check boxes by CheckProcess just before validation.
        /// DispStartDate(true), IsDeleteValid and DeleteDate all read them, so they must be
        /// refreshed first or they reflect the previous click.
        /// </summary>
        bool m_bDeleteYn_Ord = false;      //주문 자동 삭제여부
        bool m_bDeleteYn_Estimate = false; //견적서 자동 삭제여부
        bool m_bDeleteYn_Sale = false;     //매출 자동 삭제여부
        bool m_bDeleteYn_AS = false;       //AS 삭제여부
        bool m_bDeleteYn_Cashbook = false; //경비 자동 삭제여부

        string m_sFilePath = string.Empty; //로그파일 저장경로

        /// <summary>
        /// Counts wrong admin passwords for this window instance; the window closes on the third.
        /// It is only set to zero here, so a correct password in between does not restart the
        /// count.
        /// </summary>
        int m_iCnt = 0;

        // 디버그용 임시
        bool m_bDebugMode = false;      //백업여부 체크 무시 모드.        
        /// <summary>
        /// Records that the slip step has already run BackUpSlip, so the expense step does not run
        /// it again in the same delete; DeleteDate clears it before the steps start.
        /// </summary>
        bool m_bBackUp = false;         //경비백업 체크
        #endregion

        #region 생성자
        /// <summary>
        /// Settings are looked up by the class name, the same key used for the permission check
        /// when the window is shown.
        /// </summary>
        public DataClearPartWindow()
        {
            InitializeComponent();

            //구성정보 읽기
            this.m_cfgForm = GMod.GetUserConfig(this.GetType().Name);
            m_iCnt = 0;
        }
        #endregion

        #region Delegate/Event 처리부

        /// <summary>
        /// Form 로드 시 초기화 작업
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Initialisation runs after the XAML controls exist, because it fills the list, reads
            // the combo box and writes to the status text box.
            if (!InitControls())
                this.Close();
        }

        /// <summary>
        /// Form 활성화 시 사용자 권한 체크
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // Access is checked once content is rendered; without view/use permission the window
            // closes without showing a message.
            if (!GVar.Auth.CheckAuth(this.GetType().Name, J3Main.DbObject.AuthorityType.VIEW_OR_USE, _isShowMsg: false))
            {
                this.Close();
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        /// <summary>
        /// The order matters here. The process list must exist before anything reads its items, and
        /// DispStartDate runs last because it reads the group combo box that is filled just above
        /// it.
        /// </summary>
        private bool InitControls()
        {
            //ListBox 항목생성
            this.FillProcessList();
            LoadSetState();

            //삭제옵션값 읽기
            chkBackUpYn.IsChecked = bool.Parse(m_cfgForm.GetValue("삭제자료_백업여부", false.ToString()));
            
            //로그 파일 폴더
            m_sFilePath = AppDomain.CurrentDomain.BaseDirectory + "Log";
            // Prepares the Log folder under the application directory; the path is kept in
            // m_sFilePath.
            MjLib.FileDir.CreateDirectoryIfNotExist(m_sFilePath);

            //업체그룹 콤보박스 데이타 채우기
            FillComboBoxUtil.Fill(cmbGroup1, CustomerCategoryTable.GetFillComboBoxData("customer_category"), "업체그룹", m_cfgForm.GetValue("cmbGroup1", "-1"));

            // Called with false, so besides showing the earliest date it also sets the base date
            // picker to that date plus three months.
            this.DispStartDate(false);

            return true;
        }

        #endregion

        #region 사용자 정의 메서드
        /// <summary>
        /// 조회조건에 따른 시작일 찍어주기
        /// </summary>
        private void DispStartDate(bool bSelect = false)
        {
            // Builds one UNION query with one row per table, giving the earliest date of each
            // table in a mindate column and a Ptype number that identifies the table, then shows
            // the earliest non-null date and its label. With bSelect false every table is queried
            // and the base date is reset; with bSelect true only the tables of the checked items
            // are queried and the base date is left alone.
            string sSql = string.Empty, sWhere = string.Empty, sPtype = string.Empty, sStartDate = string.Empty;
            DataTable dt = null;
            sWhere = "";
            sPtype = "";
            sStartDate = "";

            // A chosen customer takes precedence over the group. In group mode the join text is
            // put at the front of sWhere, so the same fragment can be appended directly after each
            // "from ... as s".
            if (fbCustomers.Code == "")
            {
                if (cmbGroup1.SelectedIndex > 0)
                {
                    sWhere = " inner join customers as c on s.ccode = c.code" ;
                    sWhere = sWhere + " WHERE c.cust_cate_code = " + cmbGroup1.SelectedValue;
                }
                else
                {
                    sWhere = "";
                }                
            }
            else
            {
                // The code is compared as a number, as in the delete queries.
                sWhere = " WHERE s.ccode = " + fbCustomers.Code;
            }

            // The bSelect branch relies on at least one flag being true; otherwise sSql is empty
            // and only " order by 2" would be sent. IsDeleteValid calls this only after it has
            // confirmed that an item is checked.
            if (bSelect)
            {
                if (m_bDeleteYn_Ord)
                {
                    if (sSql != "") { sSql = sSql + " UNION"; }
                    // Each block begins with UNION only when something already precedes it, so the
                    // flags can be combined in any mix.
                    sSql = sSql + " select 8 as Ptype, min(s.orddate) as mindate from sale_ord_m as s";
                    sSql = sSql + sWhere;
                    sSql = sSql + " UNION";
                    sSql = sSql + " select 9 as Ptype, min(s.orddate) as mindate from buy_ord_m as s";
                    sSql = sSql + sWhere;

                }

                if (m_bDeleteYn_Estimate)
                {
                    if (sSql != "") { sSql = sSql + " UNION"; }
                    sSql = sSql + " select 10 as Ptype, min(s.estidate) as mindate from estimate_m as s";
                    sSql = sSql + sWhere;
                }

                if (m_bDeleteYn_Sale)
                {
                    if (sSql != "") { sSql = sSql + " UNION"; }
                    sSql = sSql + " select 1 as Ptype, min(s.dealdate) as mindate from receive as s";
                    sSql = sSql + sWhere;
                    sSql = sSql + " UNION";
                    sSql = sSql + " select 2 as Ptype, min(s.dealdate) as mindate from payment as s";
                    sSql = sSql + sWhere;
                    sSql = sSql + " UNION";
                    sSql = sSql + " select 3 as Ptype, min(s.dealdate) as mindate from sale_m as s";
                    sSql = sSql + sWhere;
                    sSql = sSql + " UNION";
                    sSql = sSql + " select 4 as Ptype, min(s.dealdate) as mindate from buy_m as s";
                    sSql = sSql + sWhere;
                    sSql = sSql + " UNION";
                    // The stock edit and stock move selects get no sWhere, so their earliest date
                    // is taken over all customers. The same holds for cashbook below.
                    sSql = sSql + " select 5 as Ptype, min(s.dealdate) as mindate from stock_edit as s";
                    sSql = sSql + " UNION";
                    // Ptype 7 (production) and 11 (AS) are constant rows with a null date; they
                    // never supply a start date, because the row loop skips empty dates.
                    sSql = sSql + " select 7 as Ptype, null as mindate from dual";
                    sSql = sSql + " UNION";
                    sSql = sSql + " select 6 as Ptype, min(s.dealdate) as mindate from stock_move as s";
                }

                if (m_bDeleteYn_AS)
                {
                    if (sSql != "") { sSql = sSql + " UNION"; }
                    sSql = sSql + " select 11 as Ptype, null as mindate from dual";
                }

                if (m_bDeleteYn_Cashbook)
                {
                    if (sSql != "") { sSql = sSql + " UNION"; }
                    sSql = sSql + " select 12 as Ptype, min(s.sdate) as mindate from cashbook as s";
                }
            }
            else
            {
                // When not in selection mode, all twelve Ptype rows are queried regardless of
                // which items are checked, so the displayed start date reflects every table.
                sSql = " select 1 as Ptype, min(s.dealdate) as mindate from receive as s";
                sSql = sSql + sWhere;
                sSql = sSql + " UNION";
                sSql = sSql + " select 2 as Ptype, min(s.dealdate) as mindate from payment as s";
                sSql = sSql + sWhere;
                sSql = sSql + " UNION";
                sSql = sSql + " select 3 as Ptype, min(s.dealdate) as mindate from sale_m as s";
                sSql = sSql + sWhere;
                sSql = sSql + " UNION";
                sSql = sSql + " select 4 as Ptype, min(s.dealdate) as mindate from buy_m as s";
                sSql = sSql + sWhere;
                sSql = sSql + " UNION";
                sSql = sSql + " select 5 as Ptype, min(s.dealdate) as mindate from stock_edit as s";
                sSql = sSql + " UNION";
                sSql = sSql + " select 6 as Ptype, min(s.dealdate) as mindate from stock_move as s";
                sSql = sSql + " UNION";
                sSql = sSql + " select 7 as Ptype, null as mindate from dual ";
                sSql = sSql + " UNION";
                sSql = sSql + " select 8 as Ptype, min(s.orddate) as mindate from sale_ord_m as s";
                sSql = sSql + sWhere;
                sSql = sSql + " UNION";
                sSql = sSql + " select 9 as Ptype, min(s.orddate) as mindate from buy_ord_m as s";
                sSql = sSql + sWhere;
                sSql = sSql + " UNION";
                sSql = sSql + " select 10 as Ptype, min(s.estidate) as mindate from estimate_m as s";
                sSql = sSql + sWhere;
                sSql = sSql + " UNION";
                sSql = sSql + " select 11 as Ptype, null as mindate from dual";
                sSql = sSql + " UNION";
                sSql = sSql + " select 12 as Ptype, min(s.sdate) as mindate from cashbook as s";
            }
            // Sorts by the second column (mindate), so the earliest date comes first. Null rows
            // are skipped by the loop below wherever they sort.
            sSql = sSql + " order by 2";
            dt = GVar.Db.GetDataTable(sSql, true);
            if ((dt != null) && (dt.Rows.Count > 0))
            {
                foreach (System.Data.DataRow r in dt.Rows)
                {
                    // Only the first row with a real date is used. Its date gives sStartDate, its
                    // Ptype picks the label, and the break below stops the scan.
                    if ((r["mindate"] != null) && (r["mindate"].ToString() != ""))
                    {
                        DateTime date = Convert.ToDateTime(r["mindate"].ToString());
                        sStartDate = date.ToString("yyyy-MM-dd");

                        // Maps the Ptype number back to the label of its table. For example, a
                        // first row of Ptype 3 shows "(매출)" (sales) next to the start date.
                        switch (int.Parse(r["Ptype"].ToString()))
                        {
                            case 1:
                                sPtype = "(입금)";
                                break;
                            case 2:
                                sPtype = "(출금)";
                                break;
                            case 3:
                                sPtype = "(매출)";
                                break;
                            case 4:
                                sPtype = "(매입)";
                                break;
                            case 5:
                                sPtype = "(재고조정)";
                                break;
                            case 6:
                                sPtype = "(재고이동)";
                                break;
                            case 7:
                                sPtype = "(생산)";
                                break;
                            case 8:
                                sPtype = "(주문)";
                                break;
                            case 9:
                                sPtype = "(발주)";
                                break;
                            case 10:
                                sPtype = "(견적서)";
                                break;
                            case 11:
                                sPtype = "(AS)";
                                break;
                            case 12:
                                sPtype = "(경비)";
                                break;
                            default:
                                sPtype = "???";
                                break;
                        }
                        // Leaves the foreach after the first dated row; later rows hold later or
                        // equal dates and are not needed.
                        break;
                    }
                }
            }

            // With no dated rows at all, today is used as the start date, so the label is never
            // left empty on this path.
            if (sStartDate == "")
            {
                DateTime date = DateTime.Today;
                sStartDate = date.ToString("yyyy-MM-dd");
            }

            labPname.Content = sPtype;

            // sStartDate was produced by ToString("yyyy-MM-dd") above, so it normally parses; the
            // else branch clears both labels and shows an error.
            if (IsDate(sStartDate))
            {
                labStartdate.Content = sStartDate;
                // Only outside selection mode is the base date moved. For example, a start on the
                // 10th of a month gives a base date on the 10th, three months later.
                if (!bSelect)
                {
                    //기준일자는 시작일에서 3개월 후
                    dtpBasedate.DateTime = AddMonth(Convert.ToDateTime(sStartDate), 3);
                }
            }
            else
            {
                System.Windows.MessageBox.Show("시작일자의 날짜형식이 잘못되었습니다. 확인바랍니다.", "확인");
                labStartdate.Content = "";
                labPname.Content = "";
                if (!bSelect)
                {
                    // If the date cannot be read, the base date falls back to January 1 of the
                    // current year.
                    dtpBasedate.DateTime = new DateTime(DateTime.Today.Year, 1, 1);                     //올해 1월 1일
                }
            }
        }

        //리스트 박스 채우기
        private void FillProcessList()
        {
            // The position of each item is what CheckProcess uses (0 orders, 1 estimates, 2 slips,
            // 3 expenses), so reordering or inserting items here changes which flag each check box
            // sets.
            ProcessList.Items.Clear();
            //모듈의 처리테이블 참고
            ProcessList.Items.Add(this.ReturnProcessItem(0, "주문(수주,발주)                   "));
            ProcessList.Items.Add(this.ReturnProcessItem(1, "견적서                            "));
            ProcessList.Items.Add(this.ReturnProcessItem(2, "전표(매입(출),입(출)금,이동전표등)"));
            ProcessList.Items.Add(this.ReturnProcessItem(3, "경비                              "));
        }

        /// <summary>
        /// Every item starts unchecked and drawn in black; code holds the same number as the item's
        /// position in the list.
        /// </summary>
        private ProcessListItem ReturnProcessItem(int iKey, string sName)
        {
            return new ProcessListItem() { code = iKey, name = sName, DisplayName = sName, IsChecked = false, ContentColor = System.Windows.Media.Brushes.Black };
        }

        //초기 메세지
        private void LoadSetState()
        {
            // Clears the status box and writes the introductory help text, which says the function
            // deletes all records before the base date and is limited to the administrator.
            txtState.Text = "";
            showMessage("");
            showMessage("*작업전표 부분삭제란?");
            showMessage("");
            showMessage("입력된 주문, 견적서, 매입, 매출전표등의 기준일자 이전 자료를 한꺼번에");
            showMessage("모두 삭제하는 기능으로서 데이터 용량을 줄이거나 오래된 불필요한 자료를");
            showMessage("지울 목적등으로 사용됩니다.");
            showMessage("이 기능은 관리자(ADMIN)만 처리가능합니다.");
            showMessage("");
            showMessage("※전표삭제시 기간내 매입,매출,입금,출금,생산,재고조정,창고간이동");
            showMessage("자료가 삭제되며,재고단가는 선입선출이 아닌 기본단가를 가져갑니다.");
        }
        #endregion

        #region 삭제
        #region 삭제 처리

        /// <summary>
        /// Each gate below returns false after showing its own message, so a later gate only runs
        /// once the earlier ones pass. CheckProcess must come first because the validation and
        /// start-date lookup read the flags. The backup runs before the repair and connection
        /// checks, so it may run even when a later gate stops the delete.
        /// </summary>
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            string sSql = string.Empty;
            //대상 체크
            this.CheckProcess();

            //삭제할 자료 유효성 검사
            if (!this.IsDeleteValid()) return;

            //백업체크 및 백업수행
            if (!this.IsBackUpValid()) return;

            //데이터 점검복구 여부 확인
            if (!this.IsDataRepairValid()) return;

            //삭제시 동시접속자 확인
            if (!this.IsConnectedValid()) return;

            sSql = "";
            // The variable named sSql holds the confirmation text here, not a query. It shows the
            // base date, asks for a backup beforehand, and warns that the program may appear
            // frozen and must not be killed during the delete.
            sSql = sSql + dtpBasedate.DateTime.ToString("yyyy-MM-dd") + " 이전 자료를 정말로 삭제할까요?\n\n";
            sSql = sSql + "삭제전 반드시 백업하세요\n\n\n";
            sSql = sSql + "※ 경  고\n\n";
            sSql = sSql + "처리할 데이터가 많을 경우 프로그램이\n\n";
            sSql = sSql + "[응답없음] 상태가 될수 있습니다. 이때 강제종료를 하시면\n\n";
            sSql = sSql + "미수금, 재고등의 자료가 틀려질수 있으니 기다리시기 바랍니다.";

            if (MjLib.MsgBox.ShowYesNo(sSql, "[작업전표 부분삭제]") == MessageBoxResult.No) return;

            // The delete runs synchronously on the UI thread. The window is disabled and the wait
            // cursor is shown for the whole run, and both are restored afterwards whether or not
            // the steps succeed.
            this.Cursor = System.Windows.Input.Cursors.Wait;
            this.IsEnabled = false;

            //★ 삭제처리 실행 ★
            this.DeleteDate();

            this.IsEnabled = true;
            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }
        #endregion

        #region 처리대상 체크
        /// <summary>
        /// The AS flag is not touched here; only list positions 0 to 3 are read, into the order,
        /// estimate, slip and expense flags.
        /// </summary>
        private void CheckProcess()
        {
            m_bDeleteYn_Ord = this.CheckProcessItemYn(0);
            m_bDeleteYn_Estimate = this.CheckProcessItemYn(1);
            m_bDeleteYn_Sale = this.CheckProcessItemYn(2);
            m_bDeleteYn_Cashbook = this.CheckProcessItemYn(3);
        }

        /// <summary>
        /// Casts the item at that position to ProcessListItem and returns its IsChecked value; an
        /// index past the list's end throws.
        /// </summary>
        private bool CheckProcessItemYn(int index)
        {
            bool bResult = false;
            ProcessListItem plItem = (ProcessListItem)ProcessList.Items[index];
            bResult = plItem.IsChecked;
            return bResult;
        }
        #endregion

        #region 유효성 검사
        /// <summary>
        /// Checks, in order: administrator login, the admin password, a base date not in the future
        /// and before the last closing date, at least one item checked, customer and group not both
        /// set, a non-empty group, a start date, a base date not before the start date, and for
        /// slips or expenses a span of at most 100 days. Each failure shows its message, usually
        /// moves focus, and returns false.
        /// </summary>
        private bool IsDeleteValid()
        {
            string sSql = string.Empty;
            string sStartDate = string.Empty;
            bool bRet = false;
            bool bNoBackUp = false;
            // The last closing date that ClosingBooksWindow stores. "000000" (none stored) maps to
            // 1900-01-01 below, which disables the closing-date check.
            string sLastYM = GVar.ConfigDB.GetValue("최종마감일자", "000000");

            //관리자인지
            if (!GVar.LoginUser.IsAdmin)
            {
                // A user passes either by the IsAdmin flag or by having user code "1".
                if (!GVar.LoginUser.UserCode.ToString().Equals("1"))
                {
                    MessageBox.Show("이 기능은 관리자(ADMIN)로 로그인한 경우에만 처리가능합니다.\n관리자로 로그인 후 다시 시도 하세요.", ApplicationDetails.ProductName);
                    return false;
                }
            }

            //관리자 패스워드 체크
            StringBuilder oSb = new StringBuilder();
            // The typed password is hashed with SHA-256 and compared in SQL against the stored
            // login_passwd of the current user; a count of zero means a mismatch.
            oSb.Append("SELECT count(*) as cnt FROM employees e");
            oSb.AppendFormat(" WHERE e.code = {0}", GVar.LoginUser.UserCode);
            oSb.AppendFormat(" AND e.login_passwd = '{0}'", Crypto.GetSHA256Hash(txtPassword.Password));
            sSql = oSb.ToString();
            if (int.Parse(GVar.Db.ExecuteScalar(sSql)) == 0)
            {
                // On the third mismatch the window closes. Focus is still set and false returned
                // so the caller stops.
                m_iCnt++;
                if (m_iCnt == 3)
                {
                    MessageBox.Show("관리자암호가 일치하지 않습니다.\n\n제한된 암호 입력회수(3번)를 초과하여 해당 화면을 종료합니다.", ApplicationDetails.ProductName);
                    this.Close();
                }
                else
                {
                    MessageBox.Show("관리자암호가 일치하지 않습니다.", ApplicationDetails.ProductName);
                }
                txtPassword.Focus();
                return false;
            }
            //기준일자 체크(미래일자는 불가)
            if (dtpBasedate.DateTime > DateTime.Today)
            {
                // A base date after today is rejected; today itself is allowed.
                MessageBox.Show("기준일자가 오늘보다 큽니다.", ApplicationDetails.ProductName);
                dtpBasedate.Focus();
                return false;
            }

            DateTime lastymd;

            // With a stored closing date present, it is parsed with DateTime.Parse.
            if (sLastYM == "000000")
            {
                lastymd = new DateTime(1900, 1, 1);
            }
            else
            {
                lastymd = DateTime.Parse(sLastYM);
            }

            // With a closing date set, any base date on or after it is refused. For example, if
            // the last closing is on the 31st of a month, a base date on that same 31st is
            // rejected and only earlier dates pass.
            if (lastymd != new DateTime(1900, 1, 1) && DateTime.Compare(dtpBasedate.DateTime, lastymd) >= 0)
            {
                MessageBox.Show("최종마감이월일자 이후 일자는 부분삭제가 불가합니다\n\n해당년월일로 이월마감처리를 하거나, 부분삭제 기준일을 조정하셔야 합니다.", ApplicationDetails.ProductName);
                dtpBasedate.Focus();
                return false;
            }

            //대상선정 여부체크
            int iLoop;
            // Requires at least one checked item in the list; the loop stops at the first one
            // found.
            for (iLoop = 0; iLoop < ProcessList.Items.Count; iLoop++)
            {
                ProcessListItem plItem = (ProcessListItem)ProcessList.Items[iLoop];
                if (plItem.IsChecked)
                {
                    bRet = true;
                    break;
                }
            }
            if (!bRet)
            {
                MessageBox.Show("삭제할 대상을 선택하세요.", ApplicationDetails.ProductName);
                ProcessList.Focus();
                return false;
            }

            // Customer and group are mutually exclusive, which is why the delete queries can use
            // else-if between the two filters.
            if (fbCustomers.Code != "" && cmbGroup1.SelectedIndex > 0)
            {
                MessageBox.Show("거래처와 그룹 중 하나만 입력해야 합니다.", ApplicationDetails.ProductName);
                fbCustomers.Focus();
                return false;
            }

            if (cmbGroup1.SelectedIndex > 0)
            {
                // A group with no customers is refused, because the joined deletes would match
                // nothing.
                if(GetSQLCount("customers", "cust_cate_code = " + cmbGroup1.SelectedValue) < 1)
                {
                    MessageBox.Show("그룹에 속한 거래처가 한건도 없습니다.", ApplicationDetails.ProductName);
                    cmbGroup1.Focus();
                    return false;
                }
            }

            // Recomputes the start date for just the checked tables, without moving the base date,
            // so the checks below compare against the earliest record that would actually be
            // deleted.
            this.DispStartDate(true);
            if (labStartdate.Content.ToString() == "")
            {
                MessageBox.Show("시작일을 알수 없습니다.\n입력된 전표자료가 한건도 없는 경우일 수도 있습니다.", ApplicationDetails.ProductName);
                return false;
            }
           
            sStartDate = labStartdate.Content.ToString();
            // A base date earlier than the earliest record would delete nothing, so it is refused.
            if (dtpBasedate.DateTime < Convert.ToDateTime(sStartDate))
            {
                MessageBox.Show("기준일자가 시작일자 보다 더 작습니다.", ApplicationDetails.ProductName);
                return false;
            }
            // Slips and expenses also carry balances forward, so only for them is the span from
            // start date to base date limited.
            if ((m_bDeleteYn_Sale) || (m_bDeleteYn_Cashbook))   //전표나 경비를 선택한 경우
            {
                bNoBackUp = true;
            }
            if (bNoBackUp)
            {
                //시작일로 부터 기준일이 100일을 넘는 자료는 삭제할 수없음
                int iCheck = 0;
                // The span is parsed from the TotalDays text. For example, a start date and a base
                // date 105 days apart gives 105, which is over 100 and refused; 90 days passes.
                TimeSpan tDate = dtpBasedate.DateTime - Convert.ToDateTime(sStartDate);
                iCheck = int.Parse(tDate.TotalDays.ToString());
                if (iCheck > 100)
                {
                    MessageBox.Show("시작일자에서 최대 3개월까지만 삭제가 가능합니다.\n자료의 안정성과 처리지연시간 때문입니다.", ApplicationDetails.ProductName);
                    dtpBasedate.Focus();
                    return false;
                }
            }


            return true;
        }

        /// <summary>
        /// 삭제전 해당일자까지 백업 수행
        /// </summary>
        /// <returns></returns>
        private bool IsBackUpValid()
        {
            // Copies the database file once per calendar day before deleting. The day of the last
            // backup is kept in the form settings, so a second delete on the same day skips the
            // prompt and the copy. Declining the prompt or a failed copy stops the delete.
            bool bRet = false;
            string sFileName = string.Empty;    //백업파일 명칭
            string sLastDeleteDate = string.Empty;//마지막 삭제진행날짜

            
            sLastDeleteDate = m_cfgForm.GetValue("DataClearPart_Last", "");
            // The comparison is on the "yyyy-MM-dd" text of today. m_bDebugMode set to true also
            // skips the backup.
            if (sLastDeleteDate != DateTime.Now.ToString("yyyy-MM-dd") && !this.m_bDebugMode)
            {
                if (MjLib.MsgBox.ShowYesNo("만일을 위해 데이터 백업이 자동진행됩니다.\n\n시작하시겠습니까?", "DB백업") == MessageBoxResult.No) { return false; }

                this.Cursor = System.Windows.Input.Cursors.Wait;

                //MDB
                sFileName = "dbMain_Del_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".mdb";
                // The file name carries a timestamp down to the second, so backups made on
                // different runs get separate files.
                bRet = DBBackup_Mdb(sFileName);

                this.Cursor = System.Windows.Input.Cursors.Arrow;
                if(!bRet)
                {
                    MessageBox.Show("데이터 백업 실패!", ApplicationDetails.ProductName);
                    return false;
                }

                // The day is recorded only after a successful copy, so a failed backup is retried
                // on the next attempt.
                m_cfgForm.SetValue("DataClearPart_Last", DateTime.Now.ToString("yyyy-MM-dd"));
            }
            return true;
        }

        /// <summary>
        /// Lets the delete go ahead only when a full data repair is recorded for today or later. If
        /// none is recorded, or the last one is older than today, it opens the repair window and
        /// returns false, so the user must press delete again after repairing.
        /// </summary>
        private bool IsDataRepairValid()
        {
            bool bRet = false;
            DateTime dt = DateTime.Today;

            // An empty LastRepairAllDate means no repair has ever been recorded, which forces the
            // repair window below.
            if (GVar.ConfigDB.GetValue("LastRepairAllDate", "", false).ToString() == "")
            {
                bRet = true;
            }
            else
            {
                dt = Convert.ToDateTime(GVar.ConfigDB.GetValue("LastRepairAllDate", "", false).ToString());
            }

            if (!bRet)
            {
                // A repair from an earlier day is not accepted; if the user declines the prompt,
                // nothing opens and the delete stops.
                if (dt < DateTime.Today)
                {
                    if (MjLib.MsgBox.ShowYesNo("자료 삭제전에 [데이터 점검/복구]를 반드시 하셔야 합니다.\n\n지금하시겠습니까?", "데이터 점검복구") == MessageBoxResult.No) { return false; }

                    // The repair window is modal and owned by this window. Returning false
                    // afterwards means this click never proceeds to the delete, even after a
                    // successful repair.
                    DataRepairWindow oForm = new DataRepairWindow();
                    oForm.Owner = Window.GetWindow(this);
                    oForm.ShowDialog();
                    return false;
                }
            }
            else
            {
                // This branch is reached when no repair date is stored; the repair window is
                // opened without asking first.
                DataRepairWindow oForm = new DataRepairWindow();
                oForm.Owner = Window.GetWindow(this);
                oForm.ShowDialog();
                return false;
            }

            return true;
        }

        /// <summary>
        /// 동시접속자수 파악
        /// </summary>
        /// <returns></returns>
        private bool IsConnectedValid()
        {
            //이 기능을 수행할때 다른 사용자가 접속해서 프로그램을 사용하는 경우 정상적으로 수행되지 않으므로

            //동시 접속자 수를 체크
            int iCnt = GVar.Db.GetConnectUsersCount(0);
            // A negative count means the number of connected users could not be found, and the
            // delete is refused. A count above 1 means other users besides this one are connected,
            // unless m_bDebugMode is set.
            if (iCnt < 0)
            {
                MjLib.MsgBox.ShowInformation("동시 접속자 수를 구할 수 없어, [전표삭제 처리]를 할 수 없습니다.", ApplicationDetails.ProductName);
                return false;
            }
            else if(iCnt > 1 && !m_bDebugMode)
            {
                MjLib.MsgBox.ShowInformation("다른 접속자가 있기 때문에 [전표삭제 처리]를 진행할 수 없습니다.\n다른 유저의 접속을 끊고 이 컴퓨터 혼자서 접속하셔야 합니다.\n\n * 현재 접속자 수(자신포함) : " + iCnt, "");
                return false;
            }

            return true;

        }

        #endregion

        #region 주문/발주 삭제 메서드
        /// <summary>
        /// Locks the system, logs the settings, then runs the selected steps in a fixed order:
        /// orders, estimates, slips, AS, expenses. Once a step returns false, bSuccess stays false
        /// and the later steps are skipped. The progress bars are reset and the lock is released
        /// afterwards in either case.
        /// </summary>
        private void DeleteDate()
        {
            int iChecked = 0;
            bool bSuccess = true;

            //시스템 차단
            if (!GMod.SystemLock(2))
            {
                // If the lock cannot be taken, nothing has been changed yet and the method returns
                // before any step.
                MessageBox.Show("시스템을 차단할 수 없어 전표삭제 처리를 할 수 없습니다.", ApplicationDetails.ProductName);
                return;
            }

            //화면에 표시
            this.StartDeleteLog();

            //선택된 항목수
            for (int iLoop = 0; iLoop < ProcessList.Items.Count; iLoop++)
            {
                ProcessListItem plItem = (ProcessListItem)ProcessList.Items[iLoop];
                if (plItem.IsChecked)
                {
                    iChecked++;
                }
            }
            // Cleared on each run so the expense step knows whether the slip step has run
            // BackUpSlip in this run.
            m_bBackUp = false;

            // The overall bar has one unit per checked list item, and each successful step adds
            // one.
            UpdateProgressUtil.SetMaximum(m_TotalProgressBar, iChecked);
            UpdateProgressUtil.SetValue(m_TotalProgressBar, 0);

            //주문자료삭제
            if (m_bDeleteYn_Ord)
            {
                // Order and estimate rows are deleted directly, with no carry-forward, since they
                // do not feed any balance.
                if (!this.bDelete_Ord())
                { bSuccess = false; }
                else
                {
                    UpdateProgressUtil.SetValue(m_TotalProgressBar, (int)m_TotalProgressBar.Value + 1);
                }
            }

            //견적서자료삭제
            if (bSuccess && m_bDeleteYn_Estimate)
            {
                if (!this.bDelete_Estimate())
                { bSuccess = false; }
                else
                {
                    UpdateProgressUtil.SetValue(m_TotalProgressBar, (int)m_TotalProgressBar.Value + 1);
                }
            }

            //전표자료삭제
            if (bSuccess && m_bDeleteYn_Sale)
            {
                if (!this.bDelete_Sale())
                { bSuccess = false; }
                else
                {
                    UpdateProgressUtil.SetValue(m_TotalProgressBar, (int)m_TotalProgressBar.Value + 1);
                }
            }

            //AS자료삭제
            if (bSuccess && m_bDeleteYn_AS)
            {
                if (!this.bDelete_AS())
                { bSuccess = false; }
                else
                {
                    UpdateProgressUtil.SetValue(m_TotalProgressBar, (int)m_TotalProgressBar.Value + 1);
                }
            }

            //경비자료삭제
            if (bSuccess && m_bDeleteYn_Cashbook)
            {
                if (!this.bDelete_Cashbook())
                { bSuccess = false; }
                else
                {
                    UpdateProgressUtil.SetValue(m_TotalProgressBar, (int)m_TotalProgressBar.Value + 1);
                }
            }

            // The completion message appears only when every selected step succeeded; otherwise
            // the step's own message is the last shown.
            if (bSuccess)
            {
                showMessage("작업종료");
                MessageBox.Show("삭제가 완료 되었습니다.", ApplicationDetails.ProductName);
            }

            // Both bars are reset here whether the steps succeeded or not, just before the lock is
            // released.
            UpdateProgressUtil.SetValue(m_PresentProgressBar, 0);
            UpdateProgressUtil.SetValue(m_TotalProgressBar, 0);

            //시스템 차단 해제
            if (!GMod.SystemLock(0))
            {
                // If the unlock fails, the start date display is not refreshed.
                MessageBox.Show("시스템 차단 해제 실패", ApplicationDetails.ProductName);
                return;
            }

            // Re-reads the earliest dates after the delete and resets the base date to the new
            // start plus three months.
            this.DispStartDate(false);
        }
        #region 주문/발주 삭제
        /// <summary>
        /// Deletes sales orders, then purchase orders, dated before the base date. The customer
        /// filter compares ccode directly; the group filter needs the customers join, which is
        /// added only when a group is chosen. Each pass logs the row count returned by
        /// ExecuteNonQuery.
        /// </summary>
        private bool bDelete_Ord()
        {
            string sSql = string.Empty;
            int iAffected = 0;

            UpdateProgressUtil.SetMaximum(m_PresentProgressBar, 2);
            UpdateProgressUtil.SetValue(m_PresentProgressBar, 0);

            for (int iLoop = 0; iLoop < 2; iLoop++)
            {
                iAffected = 0;
                sSql = "";
                if(iLoop == 0) {
                    sSql = sSql + " delete s.* from sale_ord_m as s";
                }else{
                    sSql = sSql + " delete s.* from buy_ord_m as s";
                }
                // The join goes before the WHERE clause, and the group condition that uses alias c
                // is added after the date condition.
                if (cmbGroup1.SelectedIndex > 0)
                {
                    sSql = sSql + " inner join customers as c on s.ccode = c.code";
                }
                // The date is written between # marks as a yyyy-MM-dd literal, and the comparison
                // is strict, so rows dated on the base date itself are kept.
                sSql = sSql + " where s.orddate < #" + dtpBasedate.DateTime.ToString("yyyy-MM-dd") + "#";
                if (fbCustomers.Code != "")
                {
                    sSql = sSql + " and s.ccode = " + fbCustomers.Code;
                }
                else if (cmbGroup1.SelectedIndex > 0)
                {
                    sSql = sSql + " and c.cust_cate_code = " + cmbGroup1.SelectedValue;
                }
                iAffected = GVar.Db.ExecuteNonQuery(sSql);

                UpdateProgressUtil.SetValue(m_PresentProgressBar, (int)m_PresentProgressBar.Value + 1);

                if (iLoop == 0)
                {
                    showMessage("[자료삭제]" + iAffected.ToString() + "건의 [주문]자료가 삭제되었습니다.");
                }
                else
                {
                    showMessage("[자료삭제]" + iAffected.ToString() + "건의 [발주]자료가 삭제되었습니다.");
                }
            }
            return true;
        }
        #endregion

        #region 견적서 삭제
        /// <summary>
        /// Same pattern as the order delete, applied to estimate_m with its estidate column, in a
        /// single pass.
        /// </summary>
        private bool bDelete_Estimate()
        {
            string sSql = string.Empty;
            int iAffected = 0;

            UpdateProgressUtil.SetMaximum(m_PresentProgressBar, 1);
            UpdateProgressUtil.SetValue(m_PresentProgressBar, 0);
            
            sSql = "";
            sSql = sSql + " delete s.* from estimate_m as s";
            if (cmbGroup1.SelectedIndex > 0)
            {
                sSql = sSql + " inner join customers as c on s.ccode = c.code";
            }
            sSql = sSql + " where s.estidate < #" + dtpBasedate.DateTime.ToString("yyyy-MM-dd") + "#";
            if (fbCustomers.Code != "")
            {
                sSql = sSql + " and s.ccode = " + fbCustomers.Code;
            }
            else if (cmbGroup1.SelectedIndex > 0)
            {
                sSql = sSql + " and c.cust_cate_code = " + cmbGroup1.SelectedValue;
            }
            iAffected = GVar.Db.ExecuteNonQuery(sSql);

            UpdateProgressUtil.SetValue(m_PresentProgressBar, (int)m_PresentProgressBar.Value + 1);

            showMessage("[자료삭제]" + iAffected.ToString() + "건의 [견적서]자료가 삭제되었습니다.");

            return true;
        }
        #endregion

        #region 전표 삭제
        /// <summary>
        /// Carries balances forward before any slip row is removed, because each carry-forward
        /// reads the rows that are about to be deleted: receipt and payment totals into cashbook,
        /// customer balances, then stock. A failed carry-forward only shows a message and the
        /// deletes still run. After that, the dependent rows are removed before their parent slips:
        /// point edits when the points add-on is enabled, then the account-book rows that receipts
        /// and payments point to, then receipts and payments, purchases and sales, and finally
        /// stock edits and moves.
        /// </summary>
        private bool bDelete_Sale()
        {
            if(BackUpSlip())
            {
                // Marks the backup as done, so bDelete_Cashbook does not run BackUpSlip again in
                // the same delete.
                m_bBackUp = true;//경비삭제를 위해 체크해둔다.

              //이월작업부터 시작
                //-경비 (실패해도 계속 진행)
                if(!Transfer_Cashbook_Inout())
                {
                    // The failure is shown and logged, but the slip deletes below still run.
                    MessageBox.Show("경비 이월시 오류가 발생하였습니다.", ApplicationDetails.ProductName);
                    showMessage("[이월] 경비 - 실패");
                }
                else
                {
                    showMessage("[이월] 경비 - 성공");
                }
                
                //-미수금
                if(!Transfer_Misu())
                {
                    MessageBox.Show("거래처잔액 이월시 오류가 발생하였습니다.", ApplicationDetails.ProductName);
                    showMessage("[이월] 거래처잔액 - 실패");
                }
                else
                {
                    showMessage("[이월] 거래처잔액 - 성공");
                }

                //-재고
                if(!Transfer_Stock())
                {
                    MessageBox.Show("재고 이월시 오류가 발생하였습니다.", ApplicationDetails.ProductName);
                    showMessage("[이월] 재고 - 실패");
                }
                else
                {
                    showMessage("[이월] 재고 - 성공");
                }

                //-전표
                //포인트 사용이면
                if (GVar.ConfigDB.AddonPointManage)
                {//포인트 사용시 포인트 조정 자료 삭제
                    // Point edits go first when point management is on; a false return ends the
                    // slip step and marks the whole run as failed.
                    if (!bDelete_PointEdit_Det()) { return false; }
                }

                //꼭지대장부터 먼저 지운다
                if (!bDelete_AccountBook_Det()) { return false; }
                              
                //입금출금자료
                if (!bDelete_Sale_Det_1()) { return false; }

                //매입매출자료
                if (!bDelete_Sale_Det_2()) { return false; }
                //재고조정,생산,재고이동자료
                if (!bDelete_Sale_Det_3()) { return false; }
            }
            else
            {
                // Reached when BackUpSlip returns false; no carry-forward or delete has run at
                // that point.
                MessageBox.Show("삭제자료 백업시 오류가 발생하였습니다.", ApplicationDetails.ProductName);
                return false;
            }

        

            return true;
        }

        #region 포인트조정 삭제
        /// <summary>
        /// Collects the point_edit rows before the base date whose customer has biztype 1 or 2,
        /// narrowed by customer or group, then deletes them one nidx at a time. The logged count is
        /// the number of rows selected.
        /// </summary>
        private bool bDelete_PointEdit_Det()
        {
            string sSql = string.Empty;
            DataTable oDt = null;
            int iCntTot = 0;

            sSql = "";
            sSql = sSql + " select s.nidx from point_edit as s ";
            sSql = sSql + " inner join customers as c on s.ccode = c.code ";
            sSql = sSql + " where ";
            sSql = sSql + " s.dealdate < #" + dtpBasedate.DateTime.ToString("yyyy-MM-dd") + "#";
            // Always joins customers, because the biztype condition needs column c even when no
            // group is chosen.
            sSql = sSql + " and (c.biztype = 1 or c.biztype = 2) ";
            if (fbCustomers.Code != "")
            {
                sSql = sSql + " and s.ccode = " + fbCustomers.Code;
            }
            else if (cmbGroup1.SelectedIndex > 0)
            {
                sSql = sSql + " and c.cust_cate_code = " + cmbGroup1.SelectedValue;
            }
            oDt = GVar.Db.GetDataTable(sSql, true);
            if (oDt != null)
            {
                iCntTot = oDt.Rows.Count;
                if (oDt.Rows.Count > 0)
                {
                    UpdateProgressUtil.SetMaximum(m_PresentProgressBar, oDt.Rows.Count);
                    UpdateProgressUtil.SetValue(m_PresentProgressBar, 0);

                    // One DELETE per row lets the current progress bar move per record, with the
                    // bar's maximum set to the row count.
                    for (int i = 0; i < oDt.Rows.Count; i++)
                    {
                        DataRow nRow = oDt.Rows[i];

                        sSql = " delete from point_edit";
                        sSql = sSql + " where ";
                        sSql = sSql + " nidx = " + nRow["nidx"];

                        GVar.Db.ExecuteNonQuery(sSql);
                        UpdateProgressUtil.SetValue(m_PresentProgressBar, (int)m_PresentProgressBar.Value + 1);
                    }
                }
            }
            // Logs zero when the query returns no table or no rows.
            showMessage("[자료삭제]" + iCntTot.ToString() + "건의 [포인트조정]자료가 삭제되었습니다.");
            return true;
        }
        #endregion

        #region 꼭지대장 삭제
        /// <summary>
        /// For receipts and then payments, reads the accountbook_code of each row that is about to
        /// be deleted and removes the matching accountbook_m row. This must run before
        /// bDelete_Sale_Det_1, since afterwards the codes can no longer be found.
        /// </summary>
        private bool bDelete_AccountBook_Det()
        {
            string sSql = string.Empty;
            DataTable oDt = null;
            int iCntTot = 0;

            for (int iLoop = 0; iLoop < 2; iLoop++)
            {
                oDt = null;
                iCntTot = 0;
                sSql = "";
                if (iLoop == 0)
                {
                    sSql = sSql + " select s.accountbook_code from receive as s";
                }
                else
                {
                    sSql = sSql + " select s.accountbook_code from payment as s";
                }
                if (cmbGroup1.SelectedIndex > 0)
                {
                    sSql = sSql + " inner join customers as c on s.ccode = c.code";
                }
                sSql = sSql + " where s.dealdate < #" + dtpBasedate.DateTime.ToString("yyyy-MM-dd") + "#";
                if (fbCustomers.Code != "")
                {
                    sSql = sSql + " and s.ccode = " + fbCustomers.Code;
                }
                else if (cmbGroup1.SelectedIndex > 0)
                {
                    sSql = sSql + " and c.cust_cate_code = " + cmbGroup1.SelectedValue;
                }
                // Rows with no linked account-book entry are skipped, so the count logged is the
                // number of linked rows.
                sSql = sSql + " and s.accountbook_code is not null";
                oDt = GVar.Db.GetDataTable(sSql, true);
                if (oDt != null)
                {
                    iCntTot = oDt.Rows.Count;
                    if (oDt.Rows.Count > 0)
                    {
                        UpdateProgressUtil.SetMaximum(m_PresentProgressBar, oDt.Rows.Count);
                        UpdateProgressUtil.SetValue(m_PresentProgressBar, 0);

                        for (int i = 0; i < oDt.Rows.Count; i++)
                        {
                            DataRow nRow = oDt.Rows[i];

                            // Each linked code removes the accountbook_m row whose midx equals it.
                            sSql = " delete from accountbook_m";
                            sSql = sSql + " where ";
                            sSql = sSql + " midx = " + nRow["accountbook_code"];

                            GVar.Db.ExecuteNonQuery(sSql);
                            UpdateProgressUtil.SetValue(m_PresentProgressBar, (int)m_PresentProgressBar.Value + 1);
                        }
                    }

                    if (iLoop == 0)
                    {
                        showMessage("[자료삭제]" + iCntTot.ToString() + "건의 [입금회계]자료가 삭제되었습니다.");
                    }
                    else
                    {
                        showMessage("[자료삭제]" + iCntTot.ToString() + "건의 [출금회계]자료가 삭제되었습니다.");
                    }
                }
            }
            return true;
        }
        #endregion

        #region 입금,출금 삭제
        /// <summary>
        /// Deletes receipt and then payment rows before the base date, with the same customer or
        /// group filter as the selects that fed the carry-forward and the account-book delete, so
        /// the same rows are involved in each.
        /// </summary>
        private bool bDelete_Sale_Det_1()
        {
            string sSql = string.Empty;
            int iAffected = 0;

            UpdateProgressUtil.SetMaximum(m_PresentProgressBar, 2);
            UpdateProgressUtil.SetValue(m_PresentProgressBar, 0);

            for (int iLoop = 0; iLoop < 2; iLoop++)
            {
                iAffected = 0;
                sSql = "";
                if (iLoop == 0)
                {
                    sSql = sSql + " delete s.* from receive as s";
                }
                else
                {
                    sSql = sSql + " delete s.* from payment as s";
                }
                if (cmbGroup1.SelectedIndex > 0)
                {
                    sSql = sSql + " inner join customers as c on s.ccode = c.code";
                }
                sSql = sSql + " where s.dealdate < #" + dtpBasedate.DateTime.ToString("yyyy-MM-dd") + "#";
                if (fbCustomers.Code != "")
                {
                    sSql = sSql + " and s.ccode = " + fbCustomers.Code;
                }
                else if (cmbGroup1.SelectedIndex > 0)
                {
                    sSql = sSql + " and c.cust_cate_code = " + cmbGroup1.SelectedValue;
                }
                iAffected = GVar.Db.ExecuteNonQuery(sSql);

                UpdateProgressUtil.SetValue(m_PresentProgressBar, (int)m_PresentProgressBar.Value + 1);
                if (iLoop == 0)
                {
                    showMessage("[자료삭제]" + iAffected.ToString() + "건의 [입금]자료가 삭제되었습니다.");
                }
                else
                {
                    showMessage("[자료삭제]" + iAffected.ToString() + "건의 [출금]자료가 삭제되었습니다.");
                }
            }
            
            return true;
        }
        #endregion

        #region 매입,매출 삭제
        /// <summary>
        /// Removes set-detail rows first through bDelete_Sale_Det_2_Set, since those are found
        /// through the buy_m and sale_m rows, then deletes buy_m and sale_m with the usual date and
        /// customer or group filter.
        /// </summary>
        private bool bDelete_Sale_Det_2()
        {
            string sSql = string.Empty;
            int iAffected = 0;

            // Must run before the header deletes below, because its subquery selects the midx
            // values from buy_m and sale_m rows that are still present.
            bDelete_Sale_Det_2_Set();

            UpdateProgressUtil.SetMaximum(m_PresentProgressBar, 2);
            UpdateProgressUtil.SetValue(m_PresentProgressBar, 0);

            for (int iLoop = 0; iLoop < 2; iLoop++)
            {
                iAffected = 0;
                sSql = "";
                if (iLoop == 0)
                {
                    sSql = sSql + " delete s.* from buy_m as s";
                }
                else
                {
                    sSql = sSql + " delete s.* from sale_m as s";
                }
                if (cmbGroup1.SelectedIndex > 0)
                {
                    sSql = sSql + " inner join customers as c on s.ccode = c.code";
                }
                sSql = sSql + " where s.dealdate < #" + dtpBasedate.DateTime.ToString("yyyy-MM-dd") + "#";
                if (fbCustomers.Code != "")
                {
                    sSql = sSql + " and s.ccode = " + fbCustomers.Code;
                }
                else if (cmbGroup1.SelectedIndex > 0)
                {
                    sSql = sSql + " and c.cust_cate_code = " + cmbGroup1.SelectedValue;
                }

                iAffected = GVar.Db.ExecuteNonQuery(sSql);

                UpdateProgressUtil.SetValue(m_PresentProgressBar, (int)m_PresentProgressBar.Value + 1);
                if (iLoop == 0)
                {
                    showMessage("[자료삭제]" + iAffected.ToString() + "건의 [매입]자료가 삭제되었습니다.");
                }
                else
                {
                    showMessage("[자료삭제]" + iAffected.ToString() + "건의 [매출]자료가 삭제되었습니다.");
                }
            }
            return true;
        }

        #region 매입,매출 SET 삭제
        /// <summary>
        /// For purchases and then sales, deletes the set-detail rows whose midx belongs to a header
        /// row that the following delete will remove. The subquery repeats the same join and
        /// filters as that delete.
        /// </summary>
        private void bDelete_Sale_Det_2_Set()
        {
            string sSql = string.Empty;

            for (int iLoop = 0; iLoop < 2; iLoop++)
            {
                sSql = "";
                if (iLoop == 0)
                {
                    sSql = sSql + " delete from buy_d_set where midx in (";
                    sSql = sSql + " select s.midx from buy_m as s";
                }
                else
                {
                    sSql = sSql + " delete from sale_d_set where midx in (";
                    sSql = sSql + " select s.midx from sale_m as s";
                }
                if (cmbGroup1.SelectedIndex > 0)
                {
                    sSql = sSql + " inner join customers as c on s.ccode = c.code";
                }
                sSql = sSql + " where s.dealdate < #" + dtpBasedate.DateTime.ToString("yyyy-MM-dd") + "#";
                if (fbCustomers.Code != "")
                {
                    sSql = sSql + " and s.ccode = " + fbCustomers.Code;
                }
                else if (cmbGroup1.SelectedIndex > 0)
                {
                    sSql = sSql + " and c.cust_cate_code = " + cmbGroup1.SelectedValue;
                }
                // Closes the IN (...) subquery that the first line opened.
                sSql = sSql + ")";

                GVar.Db.ExecuteNonQuery(sSql);
            }
        }
        #endregion

        //재고조정, 재고이동
        private bool bDelete_Sale_Det_3()
        {
            // Deletes stock edits and then stock moves before the base date. Only the date
            // condition is applied here, with no customer or group filter, so every such row
            // before the base date is removed.
            string sSql = string.Empty;
            int iAffected = 0;

            UpdateProgressUtil.SetMaximum(m_PresentProgressBar, 2);
            UpdateProgressUtil.SetValue(m_PresentProgressBar, 0);

            for (int iLoop = 0; iLoop < 2; iLoop++)
            {
                iAffected = 0;
                sSql = "";
                if (iLoop == 0)
                {
                    sSql = sSql + " delete s.* from stock_edit as s";
                }
                else
                {
                    sSql = sSql + " delete s.* from stock_move as s";
                }

                sSql = sSql + " where s.dealdate < #" + dtpBasedate.DateTime.ToString("yyyy-MM-dd") + "#";
              
                iAffected = GVar.Db.ExecuteNonQuery(sSql);

                UpdateProgressUtil.SetValue(m_PresentProgressBar, (int)m_PresentProgressBar.Value + 1);
                if (iLoop == 0)
                {
                    showMessage("[자료삭제]" + iAffected.ToString() + "건의 [재고조정]자료가 삭제되었습니다.");
                }
                else
                {
                    showMessage("[자료삭제]" + iAffected.ToString() + "건의 [재고이동]자료가 삭제되었습니다.");
                }
            }
            return true;
        }
        #endregion

        #region AS
        private bool bDelete_AS()
        {
            UpdateProgressUtil.SetMaximum(m_PresentProgressBar, 1);
            UpdateProgressUtil.SetValue(m_PresentProgressBar, 0);
            UpdateProgressUtil.SetValue(m_PresentProgressBar, (int)m_PresentProgressBar.Value + 1);

            showMessage("[자료삭제] - AS관리 자료는 추후 개발예정입니다.");
            return true;
        }
        #endregion

        #region 경비삭제
        /// <summary>
        /// Ensures BackUpSlip has run, either in the slip step or here, then carries the expense
        /// balances forward and deletes every cashbook row dated before the base date. The
        /// carry-forward and this delete use only the date, with no customer or group filter.
        /// </summary>
        private bool bDelete_Cashbook()
        {
            string sSql = string.Empty;
            int iAffected = 0;

            // When slips were not selected, m_bBackUp is still false from DeleteDate, so the
            // backup runs here instead.
            if(!this.m_bBackUp)
            {
                if(this.BackUpSlip()) {
                    this.m_bBackUp = true;
                }else{
                    MessageBox.Show("삭제자료 백업시 오류가 발생하였습니다.", ApplicationDetails.ProductName);
                    return false;
                }
            }

            if (this.m_bBackUp)
            {
                // The carry-forward must come before the delete, because it sums the rows being
                // removed. Its return value is not checked.
                Transfer_Cashbook();//이월작업부터 진행

                UpdateProgressUtil.SetMaximum(m_PresentProgressBar, 1);
                UpdateProgressUtil.SetValue(m_PresentProgressBar, 0);

                sSql = "";
                sSql = sSql + " delete from cashbook";
                // The strict < keeps the rows just inserted on the base date, both the expense
                // carry-forward and the receipt and payment totals from the slip step.
                sSql = sSql + " where sdate < #" + dtpBasedate.DateTime.ToString("yyyy-MM-dd") + "#";
                iAffected = GVar.Db.ExecuteNonQuery(sSql);

                UpdateProgressUtil.SetValue(m_PresentProgressBar, (int)m_PresentProgressBar.Value + 1);
                showMessage("[자료삭제]" + iAffected.ToString() + "건의 [경비]자료가 삭제되었습니다.");
            }
            return true;
        }
        #endregion

        #region 사전준비작업
        private bool BackUpSlip()
        {
            return true;
        }
        #endregion

        #region 경비자료 이월

        /// <summary>
        /// 경비자료 이월
        /// </summary>
        /// <returns></returns>
        private bool Transfer_Cashbook()
        {
            // Sums income and outlay before the base date for each ocode, ctype and subcode group,
            // and inserts one cashbook row per group dated on the base date with acntcode 1 and
            // the net amount. Returns true when there is nothing to carry.
            string sSql = string.Empty;
            double dAmt = 0.0;
            DataTable oDt = null;

            //삭제할 자료가 있는지
            sSql = "";
            sSql = sSql + " select s.ocode, s.ctype, s.subcode, ";
            // IIF(ISNULL(...)) turns the sum of a group with only null amounts into 0, so the
            // double.Parse calls below do not get an empty value.
            sSql = sSql + " IIF(ISNULL(sum(s.income)), 0, sum(s.income)) as sumin, IIF(ISNULL(sum(s.outlay)), 0, sum(s.outlay)) as sumout from cashbook as s ";
            sSql = sSql + " where ";
            sSql = sSql + " s.sdate < #" + dtpBasedate.DateTime.ToString("yyyy-MM-dd") + "#";
            sSql = sSql + " group by s.ocode, s.ctype, s.subcode ";
            sSql = sSql + " order by s.ocode, s.ctype, s.subcode ";

            oDt = GVar.Db.GetDataTable(sSql, true);
            // A missing table and an empty result are both treated as nothing to carry forward,
            // and reported as success.
            if (oDt == null)
            {
                return true; // 이월할 자료가 없으므로 성공으로 처리
            }
            if (oDt.Rows.Count == 0)
            {
                return true;
            }
            
            UpdateProgressUtil.SetMaximum(m_PresentProgressBar, oDt.Rows.Count);
            UpdateProgressUtil.SetValue(m_PresentProgressBar, 0);

            for (int i = 0; i < oDt.Rows.Count; i++)
            {
                dAmt = 0.0;
                DataRow nRow = oDt.Rows[i];
                //잔액을 구해준다
                dAmt = double.Parse(nRow["sumin"].ToString()) - double.Parse(nRow["sumout"].ToString());

                //이월 자료를 생성
                sSql = "";
                sSql = sSql + " INSERT INTO cashbook ";
                sSql = sSql + " (ocode, sdate, ctype, subcode, acntcode, detail, income, outlay,";
                sSql = sSql + "  data_created, data_creator, data_updater)  ";
                sSql = sSql + " VALUES ( ";
                sSql = sSql + int.Parse(nRow["ocode"].ToString()); //ocode
                // The new row is dated exactly on the base date, outside the strict "before" range
                // that bDelete_Cashbook removes.
                sSql = sSql + " ,'" + dtpBasedate.DateTime.ToString("yyyy-MM-dd") + "'"; //sdate
                sSql = sSql + " ," + int.Parse(nRow["ctype"].ToString());    //ctype
                sSql = sSql + " ," + int.Parse(nRow["subcode"].ToString());  //subcode
                sSql = sSql + " ,1";    //acntcode
                sSql = sSql + " ,''";   //detail
                // A zero or positive net goes into income and a negative net into outlay as its
                // absolute value. For example, income 500 and outlay 800 give -300, which is
                // stored as outlay 300 with a null income.
                if (dAmt >= 0)
                {//입금sumin일때
                    sSql = sSql + " ," + dAmt; //income
                    sSql = sSql + " ,null"; //outlay
                }
                else
                {
                    sSql = sSql + " ,null"; //income
                    sSql = sSql + " ," + (dAmt * -1); //outlay
                }
                sSql = sSql + " ,now()";  //data_created
                sSql = sSql + " ," + GVar.LoginUser.UserCode; //data_creator
                sSql = sSql + " ," + GVar.LoginUser.UserCode; //data_updater
                sSql = sSql + ")";
                GVar.Db.ExecuteNonQuery(sSql);

                UpdateProgressUtil.SetValue(m_PresentProgressBar, (int)m_PresentProgressBar.Value + 1);
            }
            return true;
        }
        #endregion

        #region 입금 출근 자료 이월
        /// <summary>
        /// 입금,출금 자료 이월
        /// </summary>
        /// <returns></returns>
        private bool Transfer_Cashbook_Inout()
        {
            // For payments (pass 0) and then receipts (pass 1), totals the rows before the base
            // date for deal types 0, 1 and 2, per ocode, deal type, card and bank book, and writes
            // each total into cashbook on the base date with acntcode 2. Payments are written as
            // outlay and receipts as income.
            string sSql = string.Empty;
            DataTable oDt = null;
            int iDealtype = 0;

            for (int iLoop = 0; iLoop < 2; iLoop++)
            {
                //삭제할 자료가 있는지
                sSql = "";
                sSql = sSql + " select ";
                sSql = sSql + " s.ocode, s.dealtype, s.card_code, s.bankbook_code,  ";
                sSql = sSql + " IIF(ISNULL(sum(s.total)), 0, sum(s.total)) as sumamt ";
                if (iLoop == 0)
                {
                    sSql = sSql + " from payment as s ";
               }
                else
                {
                    sSql = sSql + " from receive as s ";
                }
                if (cmbGroup1.SelectedIndex > 0)
                {
                    sSql = sSql + " inner join customers as c on s.ccode = c.code";
                }
                sSql = sSql + " where ";
                sSql = sSql + " s.dealdate < #" + dtpBasedate.DateTime.ToString("yyyy-MM-dd") + "#";
                // Only deal types 0 to 2 are carried; rows of any other type stay out of the
                // totals.
                sSql = sSql + " and s.dealtype in (0,1,2) ";
                if (fbCustomers.Code != "")
                {
                    sSql = sSql + " and s.ccode = " + fbCustomers.Code;
                }
                else if (cmbGroup1.SelectedIndex > 0)
                {
                    sSql = sSql + " and c.cust_cate_code = " + cmbGroup1.SelectedValue;
                }
                // Grouping on card_code and bankbook_code as well keeps each card and each bank
                // book as its own carry-forward row, and its code becomes the subcode below.
                sSql = sSql + " group by s.ocode, s.dealtype, s.card_code, s.bankbook_code ";
                sSql = sSql + " order by s.ocode, s.dealtype ";
                oDt = GVar.Db.GetDataTable(sSql, true);
                if (oDt != null)
                {
                    if (oDt.Rows.Count > 0)
                    {
                        UpdateProgressUtil.SetMaximum(m_PresentProgressBar, oDt.Rows.Count);
                        UpdateProgressUtil.SetValue(m_PresentProgressBar, 0);

                        for (int i = 0; i < oDt.Rows.Count; i++)
                        {
                            DataRow nRow = oDt.Rows[i];

                            iDealtype = int.Parse(nRow["dealtype"].ToString());
                            //이월 자료를 생성
                            sSql = "";
                            sSql = sSql + " INSERT INTO cashbook ";
                            sSql = sSql + " (ocode, sdate, ctype, subcode, acntcode, detail, income, outlay,";
                            sSql = sSql + "  data_created, data_creator, data_updater)  ";
                            sSql = sSql + " VALUES ( ";
                            sSql = sSql + int.Parse(nRow["ocode"].ToString()); //ocode
                            sSql = sSql + " ,'" + dtpBasedate.DateTime.ToString("yyyy-MM-dd") + "'"; //sdate
                            // ctype takes the deal type. The subcode is 0 for cash, the card code
                            // for card and the bank book code for bank deals.
                            if (iDealtype == (int)DealType.CASH)
                            {
                                sSql = sSql + " ," + int.Parse(nRow["dealtype"].ToString());    //ctype
                                sSql = sSql + " ,0";    //subcode
                            }
                            else if (iDealtype == (int)DealType.CARD)
                            {
                                sSql = sSql + " ," + int.Parse(nRow["dealtype"].ToString());    //ctype
                                sSql = sSql + " ," + int.Parse(nRow["card_code"].ToString());  //subcode
                            }
                            else if (iDealtype == (int)DealType.BANK)
                            {
                                sSql = sSql + " ," + int.Parse(nRow["dealtype"].ToString());    //ctype
                                sSql = sSql + " ," + int.Parse(nRow["bankbook_code"].ToString());  //subcode
                            }
                            // The acntcode of 2 marks these rows, while the expense carry-forward
                            // in Transfer_Cashbook uses 1.
                            sSql = sSql + " ,2";    //acntcode
                            sSql = sSql + " ,''";   //detail
                            // Pass 0 reads payment, so its total goes into outlay; pass 1 reads
                            // receipt, so it goes into income.
                            if (iLoop == 0)
                            {
                                sSql = sSql + " ,null"; //income
                                sSql = sSql + " ," + double.Parse(nRow["sumamt"].ToString()); //outlay
                            }else{
                                sSql = sSql + " ," + double.Parse(nRow["sumamt"].ToString()); //income
                                sSql = sSql + " ,null"; //outlay
                            }
                            sSql = sSql + " ,now()";  //data_created
                            sSql = sSql + " ," + GVar.LoginUser.UserCode; //data_creator
                            sSql = sSql + " ," + GVar.LoginUser.UserCode; //data_updater
                            sSql = sSql + ")";
                            GVar.Db.ExecuteNonQuery(sSql);

                            UpdateProgressUtil.SetValue(m_PresentProgressBar, (int)m_PresentProgressBar.Value + 1);
                        }
                    }
                }
            }
            return true;
        }
        #endregion

        #region 미수금 이월
        private bool Transfer_Misu()
        {
            // Rebuilds the customers' opening balances at the base date. First the monthly balance
            // rows up to the base month are removed, then CustomersTable.GetCustPrev returns the
            // balances for the chosen customer or group. Then the remaining rows before the base
            // month are removed, and one base row per returned customer is written through
            // InsertBaseBaln. Returns false if a delete reports a negative count or no balances
            // come back.
            string sSql = string.Empty;
            string sSelectedCustcode = "";
            int iSelectedGrouping = 0;
            DataTable oDt = null; //잔액 구한 정보
            DataTable oDtSrc = null; //잔액 정보의 원본을 받아둘곳

            //전표조정에서 이월전의 모든 자료 삭제                        
            sSql = "";
            // Removes the monthly rows (yyyymm not 0) up to and including the base month, for the
            // chosen customer or group. For example, with a base date in March, the rows for
            // January, February and March go, while rows with yyyymm 0 and April onward stay.
            sSql = sSql + " delete s.* from customer_begin_balance as s ";
            sSql = sSql + " inner join customers as c on s.ccode = c.code  ";
            sSql = sSql + " where  ";
            sSql = sSql + " s.yyyymm <> 0  ";
            sSql = sSql + " and s.yyyymm <= " + dtpBasedate.DateTime.ToString("yyyyMM");
            if (fbCustomers.Code != "")
            {
                sSql = sSql + " and s.ccode = " + fbCustomers.Code;
                sSelectedCustcode = fbCustomers.Code.ToString();
            }
            else if (cmbGroup1.SelectedIndex > 0)
            {
                sSql = sSql + " and c.cust_cate_code = " + cmbGroup1.SelectedValue;
                iSelectedGrouping = int.Parse(cmbGroup1.SelectedValue.ToString());
            }
            // A negative result from ExecuteNonQuery is treated as a failure; zero rows removed is
            // acceptable.
            if (GVar.Db.ExecuteNonQuery(sSql) < 0)
            {
                return false;
            }
            UpdateProgressUtil.SetMaximum(m_PresentProgressBar, 1);
            UpdateProgressUtil.SetValue(m_PresentProgressBar, 0);

            //미수금을 구해온다
            oDt = CustomersTable.GetCustPrev(GVar.Db, dtpBasedate.DateTime, sSelectedCustcode, BizMode.BOTH, false, false, false, -1, 0, 0, "", iSelectedGrouping);  //미입금 금액

            if (oDt != null)
            {
                // The balances are copied before the customer_begin_balance rows are deleted
                // below, and the inserts are made from this copy.
                oDtSrc = oDt.Copy();
            }
            UpdateProgressUtil.SetValue(m_PresentProgressBar, (int)m_PresentProgressBar.Value + 1);
            //이월작업
            if (oDtSrc == null)
            {
                // No balance rows at all counts as a failure, so bDelete_Sale logs the customer
                // balance carry-forward as failed, although the slip deletes still run.
                return false;
            }
            if (oDtSrc.Rows.Count == 0)
            {
                return false;
            }

            //전표의 모든 자료 삭제
            sSql = "";
            sSql = sSql + " delete s.* from customer_begin_balance as s ";
            sSql = sSql + " inner join customers as c on s.ccode = c.code  ";
            sSql = sSql + " where  ";
            // Uses < rather than <=. Every non-zero month up to the base month was removed above,
            // so this mainly removes the yyyymm 0 base rows, which are written again from the copy
            // below.
            sSql = sSql + " s.yyyymm < " + dtpBasedate.DateTime.ToString("yyyyMM");
            if (fbCustomers.Code != "")
            {
                sSql = sSql + " and s.ccode = " + fbCustomers.Code;
            }
            else if (cmbGroup1.SelectedIndex > 0)
            {
                sSql = sSql + " and c.cust_cate_code = " + cmbGroup1.SelectedValue;
            }

            // The count is kept in a long for the log message; a negative value stops the
            // carry-forward before any base row is inserted.
            long iAffected = GVar.Db.ExecuteNonQuery(sSql);
            if (iAffected < 0)
            {
                return false;
            }
            showMessage("[자료삭제]" + iAffected.ToString() + "건의 [기초잔액]자료가 삭제되었습니다.");

            UpdateProgressUtil.SetMaximum(m_PresentProgressBar, oDtSrc.Rows.Count);
            UpdateProgressUtil.SetValue(m_PresentProgressBar, 0);

            //원본을 UPDATE한다.            
            for (int i = 0; i < oDtSrc.Rows.Count; i++)
            {
                // Each returned customer gets a base row built from its code, begin_arrear,
                // begin_recvbl and begin_pt columns, with "0" as the last argument.
                DataRow nRow = oDtSrc.Rows[i];
                //미수금
                CustomersTable.InsertBaseBaln(GVar.Db, nRow["code"].ToString(), double.Parse(nRow["begin_arrear"].ToString()), double.Parse(nRow["begin_recvbl"].ToString()), double.Parse(nRow["begin_pt"].ToString()), "0");
                UpdateProgressUtil.SetValue(m_PresentProgressBar, (int)m_PresentProgressBar.Value + 1);
            }
            return true;
        }
        #endregion

        #region 재고이월
        private bool Transfer_Stock()
        {
            // Rebuilds the base stock (yyyymm 0) at the base date. Monthly stock rows up to the
            // base month are deleted, then for each non-set product and store the FIFO calculation
            // at the base date gives quantity and price lots. The base quantity is zeroed, and
            // each lot is inserted or added onto a matching row. The stock rows are not limited by
            // the chosen customer or group.
            string sSql = string.Empty;
            int iSelectedGrouping = 0;
            DataTable oSelectDt = null; //재고 구한 정보
            DataTable oSrcDt = null;    //재고의 원본을 받아둘곳
            DataTable oInputDt = null;  //입력할 데이타가 들어갈 곳

            if (fbCustomers.Code != "")
            {
            }
            else if (cmbGroup1.SelectedIndex > 0)
            {
                iSelectedGrouping = int.Parse(cmbGroup1.SelectedValue.ToString());
            }

            //★처리대상이 되는 재고를 삭제
            sSql = "";
            // Removes every non-zero month up to and including the base month, for all products
            // and stores.
            sSql = sSql + " delete from stock_begin";
            sSql = sSql + " where  ";
            sSql = sSql + " yyyymm <> 0  ";
            sSql = sSql + " and yyyymm <= " + dtpBasedate.DateTime.ToString("yyyyMM");
            if (GVar.Db.ExecuteNonQuery(sSql) < 0)
            {
                return false;
            }

            //재고 입력할 제품을 구해온다.
            sSql = "";
            // Lists each store and product pair from product_d for products that are not sets
            // (set_yn 0), leaving out product code 1.
            sSql = sSql + " select b.ocode, b.pcode from product_m as a ";
            sSql = sSql + " inner join product_d as b on a.code = b.pcode ";
            sSql = sSql + " where ";
            sSql = sSql + " a.code <> 1 ";
            sSql = sSql + " and a.set_yn = 0 ";   //부속제품
            sSql = sSql + " group by b.ocode, b.pcode ";
            sSql = sSql + " order by b.ocode, b.pcode ";
            oInputDt = GVar.Db.GetDataTable(sSql, true);
            if (oInputDt != null)
            {
                UpdateProgressUtil.SetMaximum(m_PresentProgressBar, oInputDt.Rows.Count);
                UpdateProgressUtil.SetValue(m_PresentProgressBar, 0);

                for (int i = 0; i < oInputDt.Rows.Count; i++)
                {
                    oSrcDt = null;
                    DataRow nRow = oInputDt.Rows[i];

                    //매장별 공통 함수를 이용 재고불럭킹을 허용
                    oSelectDt = ModProdCalc.GetProdCalc_FiFo(dtpBasedate.DateTime, int.Parse(nRow["ocode"].ToString()), nRow["pcode"].ToString(), 0);
                    // The FIFO result is copied before use; when it is null, oSrcDt stays null and
                    // the product only gets its base quantity zeroed.
                    if (oSelectDt != null)
                    {
                        oSrcDt = oSelectDt.Copy();
                    }

                    //품번별,매장별로 선입선출 방식으로 정산하는 것으로 바뀜
                    //원본을 UPDATE한다.
                    sSql = "UPDATE stock_begin SET ";
                    // Zeroes every base row of this product in this store before the lots are
                    // added back, so adding onto existing rows below cannot double an older
                    // quantity.
                    sSql = sSql + " qty = 0 ";
                    sSql = sSql + " WHERE ";
                    sSql = sSql + " yyyymm = 0";
                    sSql = sSql + " and pcode = " + int.Parse(nRow["pcode"].ToString());
                    sSql = sSql + " and ocode = " + int.Parse(nRow["ocode"].ToString());

                    GVar.Db.ExecuteNonQuery(sSql);

                    // A product with no FIFO lots keeps its base rows at quantity 0.
                    if ((oSrcDt != null) && (oSrcDt.Rows.Count > 0))
                    {
                        //원본대장을 UPDATE한다.
                        for (int j = 0; j < oSrcDt.Rows.Count; j++)
                        {
                            int iCurrect = -1;
                            DataRow nRow_1 = oSrcDt.Rows[j];
                            // Lots with zero quantity are skipped, so no empty base rows are
                            // written.
                            if (double.Parse(nRow_1["qty"].ToString()) != 0)
                            {
                                // A lot matches an existing base row only on the same product,
                                // store, scode and price. For example, two lots of the same
                                // product at prices 100 and 120 end up as two separate rows.
                                iCurrect = this.SearchSockBegin(nRow_1);
                                if (iCurrect == -1)
                                {
                                    //INSERT한다
                                    sSql = "";
                                    sSql = "INSERT INTO stock_begin (yyyymm, pcode, ocode, scode, qty, price,";
                                    sSql = sSql + "data_created, data_creator,data_updater) VALUES (";
                                    sSql = sSql + "  0";
                                    sSql = sSql + ", " + int.Parse(nRow_1["pcode"].ToString());
                                    sSql = sSql + ", " + int.Parse(nRow_1["ocode"].ToString());
                                    sSql = sSql + ", " + int.Parse(nRow_1["scode"].ToString());
                                    sSql = sSql + ", " + double.Parse(nRow_1["qty"].ToString());
                                    sSql = sSql + ", " + double.Parse(nRow_1["price"].ToString());
                                    sSql = sSql + ", NOW()";
                                    sSql = sSql + ", " + GVar.LoginUser.UserCode;
                                    sSql = sSql + ", " + GVar.LoginUser.UserCode;
                                    sSql = sSql + " )";
                                }
                                else
                                {
                                    //UPDATE
                                    sSql = "UPDATE stock_begin SET ";
                                    // The existing row was zeroed above, so adding the lot
                                    // quantity sets it to this run's amount, and to the sum when
                                    // several lots share the same key.
                                    sSql = sSql + " qty = qty + " + double.Parse(nRow_1["qty"].ToString());
                                    sSql = sSql + " , data_updater = " + GVar.LoginUser.UserCode;
                                    sSql = sSql + " WHERE ";
                                    sSql = sSql + " yyyymm = 0";
                                    sSql = sSql + " and pcode = " + int.Parse(nRow_1["pcode"].ToString());
                                    sSql = sSql + " and ocode = " + int.Parse(nRow_1["ocode"].ToString());
                                    sSql = sSql + " and scode = " + int.Parse(nRow_1["scode"].ToString());
                                    sSql = sSql + " and price = " + double.Parse(nRow_1["price"].ToString());
                                }
                                GVar.Db.ExecuteNonQuery(sSql);
                            }
                        }
                    }
                    UpdateProgressUtil.SetValue(m_PresentProgressBar, (int)m_PresentProgressBar.Value + 1);
                }
            }

            return true;
        }

        #region 재고 이월 부속함수부

        /// <summary>
        /// Looks up the base stock row (yyyymm 0) with the lot's product, store, scode and price.
        /// Returns its nidx when exactly one row matches, and -1 when none or several match, which
        /// makes the caller insert a new row.
        /// </summary>
        private int SearchSockBegin(DataRow _nRow)
        {
            int iRet = -1;
            string sSql = string.Empty;
            DataTable dt = null;

            sSql = "";
            sSql = sSql + " select a.nidx from stock_begin as a ";
            sSql = sSql + " where ";
            sSql = sSql + " a.yyyymm = 0 ";
            sSql = sSql + " and a.pcode = " + int.Parse(_nRow["pcode"].ToString());
            sSql = sSql + " and a.ocode = " + int.Parse(_nRow["ocode"].ToString());
            sSql = sSql + " and a.scode = " + int.Parse(_nRow["scode"].ToString());
            sSql = sSql + " and a.price = " + double.Parse(_nRow["price"].ToString());
            dt = GVar.Db.GetDataTable(sSql, true);
            if (dt != null)
            {
                // Only a single match counts; with two matching rows the caller inserts a third
                // instead of updating either.
                if (dt.Rows.Count == 1)
                {
                    iRet = int.Parse(dt.Rows[0]["nidx"].ToString());
                }
            }

            return iRet;
        }
        #endregion
        #endregion
        #endregion
        #endregion
        #endregion

        #region 공통 부속함수부
        /// <summary>
        /// 그룹별 업체수 구하기
        /// </summary>
        /// <param name="tblName"></param>
        /// <param name="where"></param>
        /// <returns></returns>
        private int GetSQLCount(string tblName, string where)
        {
            // Runs SELECT COUNT(*) on the given table with the where text placed after WHERE, and
            // returns the first cell; the caller builds the condition text.
            int iRes = 0;

            StringBuilder sb = new StringBuilder();

            sb.AppendLine(" SELECT COUNT(*) FROM " + tblName);
            sb.AppendLine(" WHERE " + where);

            System.Data.DataTable dtRes = GVar.Db.GetDataTable(sb.ToString(), true);

            // The result is parsed from the first column of the first row; an empty table leaves
            // the count at 0.
            if (dtRes.Rows.Count > 0)
            {
                iRes = int.Parse(dtRes.Rows[0][0].ToString());
            }

            return iRes;
        }
        /// <summary>
        /// 로그 시작
        /// </summary>
        private void StartDeleteLog()
        {
            // Clears the status box and logs the run's settings: start and base dates, customer,
            // group, the backup checkbox state and the process items. The backup checkbox is read
            // only for this log line.
            string sChk = string.Empty;
            DateTime date;
            int iCnt;
            txtState.Text = "";
            this.showMessage("-------------------------------");
            this.showMessage("시작일자: " + labStartdate.Content.ToString());
            date = dtpBasedate.DateTime;
            this.showMessage("기준일자: " + date.ToString("yyyy-MM-dd"));

            if (fbCustomers.Code == "")
            {
                sChk = "미선택";
            }
            else
            {
                sChk = fbCustomers.Text;
            }
            this.showMessage("거래처: " + sChk);

            if (cmbGroup1.SelectedIndex > 0)
            {
                sChk = cmbGroup1.Text;
            }
            else
            {
                sChk = "미지정";
            }

            this.showMessage("그룹: " + sChk);

            if (chkBackUpYn.IsChecked == true)
            {
                sChk = "백업함";
            }
            else
            {
                sChk = "백업안함";
            }
            this.showMessage("삭제파일 백업여부: " + sChk);

            // Logs every list item with its code and name, whether checked or not.
            for (iCnt = 0; iCnt < ProcessList.Items.Count; iCnt++)
            {
                ProcessListItem plItem = (ProcessListItem)ProcessList.Items[iCnt];
                this.showMessage(plItem.code.ToString() + " " + plItem.DisplayName);
            }
            this.showMessage("-------------------------------");
        }

        /// <summary>
        /// Uses DateTime.AddMonths, which clamps to the last day of the target month. For example,
        /// the 30th of November plus three months gives the last day of February.
        /// </summary>
        private DateTime AddMonth(DateTime _date, int _addMonths)
        {
            return _date.AddMonths(_addMonths);
        }

        /// <summary>
        /// 날짜로 변환 가능한 값인지 반환
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        private bool IsDate(string date)
        {
            // Parses with the current culture; used to check the start date text before it is
            // shown and reused.
            DateTime datetmp;
            if (DateTime.TryParse(date, out datetmp))
                return true;
            return false;
        }

        /// <summary>
        /// MySQL DB 백업
        /// </summary>
        /// <param name="_sBkFileName"></param>
        private bool DBBackup_MySql(string _sBkFileName)
        {
            string sSql = string.Empty;
            string sMySqlDum = string.Empty;
            string sBkPath = string.Empty;
            string sPasswd = string.Empty;
            string sWorkFile = string.Empty;

            sSql = "SHOW VARIABLES LIKE 'version'";
            DataTable dt = GVar.Db.GetDataTable(sSql, true);
            if (dt.Rows.Count >= 1)
            {
                switch (dt.Rows[0]["Value"].ToString().Substring(0, 4))
                {
                    case "5.5.":
                        sMySqlDum = System.Windows.Forms.Application.StartupPath + "\\\\mysqldump_55.exe";
                        break;
                    default:
                        MjLib.MsgBox.ShowInformation("지원하지 않는 MySQL버전입니다.(" + dt.Rows[0]["Value"].ToString().Substring(0, 4) + ")", "");
                        return false;
                }
            }

            if (!System.IO.File.Exists(sMySqlDum))
            {
                MjLib.MsgBox.ShowInformation("mysqldump.exe 파일을 찾을 수 없습니다.", "");
                return false;
            }

            //백업폴더
            sBkPath = System.Windows.Forms.Application.StartupPath + "\\\\BK_DB";
            if (!System.IO.Directory.Exists(sBkPath))
            {
                System.IO.Directory.CreateDirectory(sBkPath);
            }

            DateTime date = DateTime.Now;

            this.txtState.Text = "";
            this.showMessage("DB백업시작");
            this.showMessage("");
            this.showMessage("백업경로: " + sBkPath + "\\" + _sBkFileName);
            this.showMessage("");
            this.showMessage("시작시간: " + date.ToString("G"));
            this.showMessage("");
            this.showMessage("백업 진행중..");

            sPasswd = J3Main.Properties.Settings.Default.DB_PASSWD;
            if (sPasswd == string.Empty) { sPasswd = "ENCRYPTED_DB_PASSWORD_PLACEHOLDER"; }
            sPasswd = MjLib.Crypto.DecryptAES128(sPasswd, GVar.CRYPT_KEY);

            sWorkFile = "/c " + sMySqlDum + " -q -e -c " + GVar.Db.DbName;
            sWorkFile += " -h" + GVar.Db.DbHost + " -u" + GVar.Db.DbUser + " -p" + sPasswd;
            sWorkFile += " > " + sBkPath + "\\" + _sBkFileName;

            System.Diagnostics.ProcessStartInfo psInfo = new System.Diagnostics.ProcessStartInfo();
            System.Diagnostics.Process prc = new System.Diagnostics.Process();
            psInfo.FileName = "cmd.exe";
            psInfo.Arguments = sWorkFile;
            psInfo.CreateNoWindow = false;
            psInfo.UseShellExecute = false;
            psInfo.RedirectStandardOutput = true;
            psInfo.RedirectStandardInput = true;
            psInfo.RedirectStandardError = true;
            prc.StartInfo = psInfo;
            prc.Start();

            string txConn;
            txConn = string.Empty;
            this.showMessage("");
            do
            {
                txConn = prc.StandardOutput.ReadLine();
            } while (txConn != null);
            prc.WaitForExit();
            prc.Close();

            this.showMessage("종료시각: " + DateTime.Now.ToString("G"));
            return true;
        }

        /// <summary>
        /// MDB DB 백업
        /// </summary>
        /// <param name="_sBkFileName"></param>
        private bool DBBackup_Mdb(string _sBkFileName)
        {
            // Copies dbMain.mdb to a timestamped file in the BK_DB folder under the startup path.
            // The source folder depends on the network setting: 0 uses the local DBS folder,
            // anything else asks modNetWork for the server path.
            int iIsUseServer = J3Main.Properties.Settings.Default.DB_NetworkSvType;
            bool bChkWork = false;
            string sSourceDb = string.Empty;
            string sDestDb = string.Empty;

            //소스폴더 (현재폴더 DBS폴더 또는 서버 DB경로)
            if (iIsUseServer == 0)
            {
                // In local mode the database sits in the DBS folder under the application
                // directory.
                sSourceDb = AppDomain.CurrentDomain.BaseDirectory + "DBS";
            }
            else
            {
                // In server mode modNetWork.GetServerDBPath returns the server folder; its out
                // flag is received but not read here.
                sSourceDb = BaseClasses.modNetWork.GetServerDBPath(out bChkWork);
            }

            //타겟파일 백업폴더
            sDestDb = System.Windows.Forms.Application.StartupPath + "\\\\BK_DB";
            if (!System.IO.Directory.Exists(sDestDb))
            {
                System.IO.Directory.CreateDirectory(sDestDb);
            }

            // The database file name is added to whichever source folder was chosen above.
            sSourceDb = sSourceDb + "\\dbMain.mdb";

            DateTime date = DateTime.Now;

            this.txtState.Text = "";
            this.showMessage("DB백업시작");
            this.showMessage("");
            this.showMessage("백업경로: " + sDestDb + "\\" + _sBkFileName);
            this.showMessage("");
            this.showMessage("시작시간: " + date.ToString("G"));
            this.showMessage("");
            this.showMessage("백업 진행중..");

            //실제 카피 시작 - 파일 존재 여부로 완료 판별
            System.IO.File.Copy(sSourceDb, sDestDb + "\\" + _sBkFileName);
            // File.Copy returns only after the copy is finished. The loop then checks that the
            // destination file exists, waiting five seconds between checks, and logs completion.
            while (true)
            {
                if (System.IO.File.Exists(sDestDb + "\\" + _sBkFileName))
                {
                    showMessage("백업 완료");
                    break;
                }
                System.Threading.Thread.Sleep(5000);
            }

            this.showMessage("종료시각: " + DateTime.Now.ToString("G"));
            return true;
        }

        /// <summary>
        /// 처리 상태보여주기
        /// </summary>
        /// <param name="msg"></param>
        private void showMessage(string msg, int newline = 1)
        {
            // Appends the text to the status box, plus a line break when newline is 1; any other
            // value keeps the next message on the same line.
            txtState.Text = txtState.Text + msg;
            if (newline == 1)
            {
                txtState.Text = txtState.Text + "\r\n";
            }
            //위치 조정
            txtState.SelectionStart = txtState.Text.Length;
            // Moves the caret to the end and scrolls there, so the newest line stays visible
            // during a long delete.
            txtState.ScrollToEnd();
        }




        #endregion

        /// <summary>
        /// Saves the checkbox state to the form settings at each click; InitControls reads it back
        /// the next time the window opens.
        /// </summary>
        private void chkBackUpYn_Click(object sender, RoutedEventArgs e)
        {
            m_cfgForm.SetValue("삭제자료_백업여부", chkBackUpYn.IsChecked.ToString());
        }

        /// <summary>
        /// Selecting a customer recomputes the start date and resets the base date to that date
        /// plus three months.
        /// </summary>
        private void fbCustomers_AfterFind(object sender, bool succ)
        {
            this.DispStartDate(false);
        }

        private void cmbGroup1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A change with nothing removed is the combo box's first selection, which happens
            // while it is being filled, and is ignored; InitControls calls DispStartDate itself
            // after filling.
            if (e.RemovedItems.Count == 0)
            {
                return;
            }
            this.DispStartDate(false);
        }
    }
}
