/*
 * Runs the program update flow and returns true only when the update window closes with a true
 * result. It first asks for confirmation when _isAsk is set. Non-demo users must then log in,
 * still be inside the free upgrade period, and match any member ID stored in the config DB. Any
 * refusal, cancelled dialog or failed check shows a message where needed and returns false.
 */
using BzWpfComp;



using MjWpfForms;
using System.Windows;

namespace J3Main.Modules
{
    /// <summary>
    /// 자동 프로그램 업데이트를 위한 클래스
    /// </summary>
    class AppUpdate
    {
        public bool ShowUpdateWindow(Window _owner, bool _isAsk)
        {
            string askmsg;
            if (_isAsk)
            {
                askmsg = "정말 최신 버전으로 업데이트 하시겠습니까?";
                if (MjLib.MsgBox.ShowYesNo(askmsg, "최신버전 업데이트", true) == MessageBoxResult.No) return false;
            }

            string appName = "jego3_setup";

            if (GVar.License.IsDemoUser == false)
            {
                // 사용자 로그인
                LoginWebWindow loginWnd = new LoginWebWindow();
                // Both dialogs in this flow are owned by the caller's window when one is given,
                // and are centred on the screen otherwise.
                if (_owner != null)
                {
                    loginWnd.Owner = _owner;
                }
                else
                {
                    loginWnd.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }

                if (loginWnd.ShowDialog() != true)
                {
                    return false;
                }

                if (loginWnd.MembInfo.IsEndDate == true)
                {
                    MjLib.MsgBox.ShowInformation("무상 업그레이드 기간이 지났거나, 정품사용자가 아닙니다.", "");
                    return false;
                }

                string dbMembLoginId = GVar.ConfigDB.GetValue("mjmemberid", "", false);
                // An empty stored ID means no member is registered in the DB, so any member who
                // logs in may update.
                if (dbMembLoginId != string.Empty && dbMembLoginId != loginWnd.MembInfo.LoginID)
                {
                    MjLib.MsgBox.ShowInformation($"DB인증 된 회원 아이디만 업데이트 가능합니다.\n\nDB인증 아이디: {dbMembLoginId}", "");
                    return false;
                }
            }

            // Demo users reach this window directly, without the login and period checks.
            var versionUpdateWindow = new VersionUpdateWindow(appName);
            if (_owner != null)
            {
                versionUpdateWindow.Owner = _owner;
            }
            else
            {
                versionUpdateWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            if (versionUpdateWindow.ShowDialog() != true)
            {
                return false;
            }
            return true;

        }
    }
}
