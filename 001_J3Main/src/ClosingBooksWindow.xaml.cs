/*
 * Sets the closing date of the books. On load it shows the last closing date and sets the date
 * picker to today, and on ContentRendered it closes if the user lacks view/use authority. The
 * Start button goes through a series of checks in order: admin login, a match with the stored
 * ADMIN password, a confirmation prompt, and being the only connected user. Only then does it save
 * the date to the config database and update the in-memory LastClosingDate.
 */
using System;
using System.Windows;
using MjLib;
using MjWpfControls;
using J3Main.BaseClasses;
using J3Main.DbObject;
using J3Main.Modules;

namespace J3Main
{
    /// <summary>
    /// ClosingBooksWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class ClosingBooksWindow : Window
    {
        /// <summary>
        /// 암호 체크 횟수
        /// </summary>
        private int m_pwdCheckCnt;

        /// <summary>
        /// The failed-attempt counter starts at 0 and is never reset while the window is open.
        /// </summary>
        public ClosingBooksWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (!this.InitControls())
            {
                this.Close();
            }
        }

        #region Windows 폼 이벤트
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            if (!GVar.Auth.CheckAuth(this.GetType().Name,
                AuthorityType.VIEW_OR_USE, false, true, true))
            {
                this.Close();
                return;
            }
        }
        #endregion

        #region 각종 컨트롤 초기화
        /// <summary>
        /// 각종 컨트롤 초기화
        /// </summary>
        private bool InitControls()
        {
            this.lblLastClosingDate.Content = DateTimeUtil.GetDate(GVar.ConfigDB.LastClosingDate);
            this.dtpClosingDate.ToDay();

            return true;
        }
        #endregion

        /// <summary>
        /// 마감처리 시작
        /// </summary>
        private void btnStart_Click(object sender, RoutedEventArgs e)
        {
            // Only an admin login can run the closing.
            if (!GVar.LoginUser.IsAdmin)
            {
                MsgBox.ShowInformation("이 기능은 총 관리자(ADMIN)로 로그인한 경우에만 처리가 가능합니다.\n\n관리자로 로그인 후 다시 시도하세요.");
                return;
            }

            // 암호 확인(총관리자)
            if (GVar.Db.GetRowCount(
                "employees",
                "login_id = 'ADMIN' AND login_passwd = '" + Crypto.GetSHA256Hash(this.txtPassword.Password) + "'",
                false) <= 0)
            {
                MsgBox.ShowInformation("총 관리자 암호가 일치하지 않습니다.");
                this.txtPassword.Focus();
                m_pwdCheckCnt++;
                // On the third failure, setting DialogResult to false ends the dialog.
                if (m_pwdCheckCnt == 3)
                {
                    MsgBox.ShowInformation("암호를 3번 잘못입력하여 창을 종료합니다.");
                    this.DialogResult = false;
                }
                return;
            }

            // 한번 더 묻기
            if (MsgBox.ShowYesNo("정말로 마감하시겠습니까?") == MessageBoxResult.No)
            {
                return;
            }

            // 동시 접속자 확인
            int connectCnt = GVar.Db.GetConnectUsersCount(0);
            // A negative count means the number of users could not be read.
            if (connectCnt < 0)
            {
                MsgBox.ShowInformation("동시 접속자 수를 구할 수 없어, 마감처리를 할 수 없습니다.");
                return;
            }
            // The count includes this session, so any value above 1 means others are connected.
            if (connectCnt > 1)
            {
                MsgBox.ShowInformation("다른 접속자가 있기 때문에 [마감처리]를 진행할 수 없습니다.\n다른 유저의 접속을 끊고 이 컴퓨터 혼자서 접속하셔야 합니다.\n\n * 현재 접속자 수(자신포함) : " + connectCnt);
                return;
            }

            // 마감일자 저장(최종마감일자)
            if (GVar.ConfigDB.SetValue("최종마감일자", this.dtpClosingDate.DateText))
            {
                // The in-memory date is updated only after SetValue succeeds, which keeps it in
                // step with the stored value.
                GVar.ConfigDB.LastClosingDate = this.dtpClosingDate.DateTime;
                MsgBox.ShowInformation("마감처리를 완료하였습니다.");
                this.DialogResult = true;
            }
            else
            {
                MsgBox.ShowExclamation("마감처리를 실패하였습니다.");
            }
        }
    }
}
