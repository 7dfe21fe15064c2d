/*
 * Lets the user turn optional add-on features on or off by storing or clearing a per-feature value
 * in the config database. InitControls sorts a fixed catalog into an unregistered list and a
 * registered list by comparing each stored value with the item's expected number. Once rendered,
 * the window shows a six-digit device number taken from the drive serial. Registering needs a
 * device code that matches an MD5-based digest of that shown number, plus the item's number;
 * removing needs the item's number again. Both paths share one failure counter that closes the
 * window, and both ask for a restart after success.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Printing;

using MjLib;

namespace J3Main
{
    /// <summary>
    /// AddonRegisterWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class AddonRegisterWindow : Window
    {
        /// <summary>
        /// Counts wrong codes across registering and removing together, so five failures in any mix
        /// of the two close the window.
        /// </summary>
        int m_tryCount = 0;
        /// <summary>
        /// Full catalog, built once in InitControls; every entry is then placed in exactly one of
        /// the two lists below.
        /// </summary>
        List<AddonItem> m_addonItemsAll = new List<AddonItem>();
        List<AddonItem> m_addonItemsNew = new List<AddonItem>();
        List<AddonItem> m_addonItemsOld = new List<AddonItem>();

        /// <summary>
        /// One catalog entry, which counts as registered exactly when the config value stored under
        /// KeyName equals RegNum.
        /// </summary>
        class AddonItem
        {
            public string Text { get; set; }
            public string KeyName { get; set; }
            public string RegNum { get; set; }
            /// <summary>
            /// Set by btnFindNew_Click for items whose Text does not contain the search text, after
            /// which the new-items list is refreshed.
            /// </summary>
            public bool IsHidden { get; set; }
            public bool IsRemoveable { get; set; }

            public AddonItem()
            {
                // Defaults to removable; an entry set to false gets a suffix in the registered
                // list and is refused by btnRemove_Click.
                this.IsRemoveable = true;
            }
        }

        #region 초기화
        public AddonRegisterWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // If the shared load routine fails, the window closes before either list is filled.
            if (!GMod.WindowLoadedCommon(this, null))
            {
                this.Close();
                return;
            }

            if (!InitControls())
            {
                return;
            }
        }

        private bool InitControls()
        {
            this.m_addonItemsAll.Add(new AddonItem { Text = "세트관리", KeyName = "addon_세트관리", RegNum = "652852" });
            this.m_addonItemsAll.Add(new AddonItem { Text = "박스관리(신)", KeyName = "addon_박스관리2", RegNum = "475813" });
            this.m_addonItemsAll.Add(new AddonItem { Text = "포인트관리", KeyName = "addon_포인트관리", RegNum = "931745" });
            this.m_addonItemsAll.Add(new AddonItem { Text = "추가옵션3", KeyName = "addon_3333", RegNum = "741189" });
            this.m_addonItemsAll.Add(new AddonItem { Text = "프로젝트관리", KeyName = "addon_프로젝트관리", RegNum = "518981" });
            this.m_addonItemsAll.Add(new AddonItem { Text = "거래처통합관리", KeyName = "addon_거래처통합관리", RegNum = "330524" });
            this.m_addonItemsAll.Add(new AddonItem { Text = "자동발주", KeyName = "addon_자동발주", RegNum = "814787" });

            foreach (var item in this.m_addonItemsAll)
            {
                // The match test here decides the list, so a stored value that is present but
                // different counts the item as unregistered.
                if (GVar.ConfigDB.GetValue(item.KeyName) == item.RegNum)
                {
                    if (!item.IsRemoveable)
                    {
                        item.Text += " (등록해제 불가)";
                    }

                    this.m_addonItemsOld.Add(item);
                }
                else
                {
                    this.m_addonItemsNew.Add(item);
                }
            }

            this.lstAddonNew.ItemsSource = this.m_addonItemsNew;
            // With nothing left to register, the number box and save button are disabled instead
            // of leaving the list with no selection; removal is handled the same way below.
            if (this.lstAddonNew.Items.Count > 0)
            {
                this.lstAddonNew.SelectedIndex = 0;
            }
            else
            {
                this.txtRegisterNum.IsEnabled = false;
                this.btnSave.IsEnabled = false;
            }

            this.lstAddonOld.ItemsSource = this.m_addonItemsOld;
            if (this.lstAddonOld.Items.Count > 0)
            {
                this.lstAddonOld.SelectedIndex = 0;
            }
            else
            {
                this.txtRemoveNum.IsEnabled = false;
                this.btnRemove.IsEnabled = false;
            }

            return true;
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            string sNum = MyPC.GetDriveSerialNumber();

            // Serials that are empty or shorter than six characters are not encoded; a random
            // number from 100000 to 999998 is shown instead, and it changes each time the window
            // opens.
            if (string.IsNullOrWhiteSpace(sNum) || sNum.Length < 6)
            {
                Random rand = new Random();
                sNum = rand.Next(100000, 999999).ToString();
            }
            else
            {
                sNum = this.GetNumeric6Encoding(sNum);
            }

            this.txtPcNum.Text = sNum;
        }

        private string GetMD5toNum(string sData)
        {
            string sCode;

            sCode = Crypto.GetMD5Hash(sData);

            return this.GetNumeric6Encoding(sCode);
        }

        /// <summary>
        /// Builds a six-digit code from a string, for example "ABCD" gives digits "65666768", which
        /// split into 656667 and 68, summing to 656735, the result.
        /// </summary>
        private string GetNumeric6Encoding(string sData)
        {
            string sResult;

            int end = sData.Length;
            sResult = string.Empty;
            for (int i = 0; i < end; i++)
            {
                // Each character becomes the decimal text of its ASCII byte, so 'A' adds "65";
                // non-ASCII characters are encoded as the byte for '?'.
                var ByteArray = System.Text.Encoding.ASCII.GetBytes(sData.Substring(i, 1));
                sResult += ByteArray[0].ToString();
            }

            int iSum = 0;
            // Sums the digit string in six-digit chunks, with the last chunk taking whatever
            // digits remain.
            for (int i = 0; i < sResult.Length; i += 6)
            {
                if (i + 6 <= sResult.Length)
                {
                    iSum += int.Parse(sResult.Substring(i, 6));
                }
                else
                {
                    iSum += int.Parse(sResult.Substring(i));
                }
            }

            string sNum = iSum.ToString();

            // Keeps only the last six digits of the sum.
            return sNum.Substring(sNum.Length - 6);
        }
        #endregion 초기화

        #region 컨트롤 이벤트
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            GMod.WindowClosingCommon(this, null);
        }

        private void txtSecurityNum_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Enter)
            {
                this.txtSecurityNum.MoveFocus(new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.Next));
                e.Handled = true;
            }
        }

        private void txtRegisterNum_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Enter)
            {
                Modules.ControlsUtil.PerformClick(this.btnSave);
                e.Handled = true;
            }
        }

        private void txtRemoveNum_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Enter)
            {
                Modules.ControlsUtil.PerformClick(this.btnRemove);
                e.Handled = true;
            }
        }

        private void txtFindNew_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Enter)
            {
                Modules.ControlsUtil.PerformClick(this.btnFindNew);
                // Returns focus to the search box so another search can be typed right away.
                this.txtFindNew.Focus();
                e.Handled = true;
            }
        }

        private void btnFindNew_Click(object sender, RoutedEventArgs e)
        {
            // An empty search shows every item; otherwise matching is case-sensitive.
            if (this.txtFindNew.Text == string.Empty)
            {
                foreach (var item in this.m_addonItemsNew)
                {
                    item.IsHidden = false;
                }
            }
            else
            {
                foreach (var item in this.m_addonItemsNew)
                {
                    item.IsHidden = !item.Text.Contains(this.txtFindNew.Text);
                }
            }

            this.lstAddonNew.Items.Refresh();
        }

        private void chkLimit_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            if( this.lstAddonOld.SelectedItem == null )
            {
                MessageBox.Show("먼저 리스트에서 기능을 선택해 주세요.");
                return;
            }

            var item = (AddonItem)this.lstAddonOld.SelectedItem;
            if( item.IsRemoveable == false )
            {
                MessageBox.Show("등록해제가 불가능한 기능입니다.");
                return;
            }

            // Re-reads the config value because it may have changed since the lists were built
            // when the window opened.
            if( GVar.ConfigDB.GetValue(item.KeyName) != item.RegNum )
            {
                MessageBox.Show("이미 등록해제 된 기능입니다.");
                return;
            }

            if (this.txtRemoveNum.Password == string.Empty)
            {
                MessageBox.Show("해제번호를 입력해주세요.");
                this.txtRemoveNum.Focus();
                return;
            }
            // A wrong number counts toward the shared limit shared with registration, and the
            // fifth failure closes the window.
            if (this.txtRemoveNum.Password != item.RegNum)
            {
                MessageBox.Show("해제번호가 맞지 않습니다.");
                this.m_tryCount++;
                if (this.m_tryCount >= 5)
                {
                    this.Close();
                    return;
                }
                this.txtRemoveNum.Focus();
                return;
            }

            // Removing this add-on is blocked while the product_set table has rows.
            switch (item.KeyName)
            {
                case "addon_세트관리":
                    if (GVar.Db.IsExistRow("product_set") == true)
                    {
                        MessageBox.Show("세트상품이 존재하기 때문에 해당 기능을 제거할 수 없습니다.\n먼저 등록된 세트상품을 모두 삭제해야 합니다.");
                        return;
                    }
                    break;
            }

            // Once the value is empty it no longer equals RegNum, so the item will appear in the
            // new list next time the window opens.
            GVar.ConfigDB.SetValue(item.KeyName, string.Empty);
            MessageBox.Show("추가기능 해제가 완료되었습니다.\n프로그램을 다시 시작해 주세요.");
            // Setting a result closes the dialog and reports success to the caller.
            this.DialogResult = true;
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            if (this.lstAddonNew.SelectedItem == null)
            {
                MessageBox.Show("먼저 리스트에서 기능을 선택해 주세요.");
                return;
            }

            var item = (AddonItem)this.lstAddonNew.SelectedItem;
            if (GVar.ConfigDB.GetValue(item.KeyName) == item.RegNum)
            {
                MessageBox.Show("이미 등록 된 기능입니다.");
                return;
            }

            if (this.txtSecurityNum.Password == string.Empty)
            {
                MessageBox.Show("장치인증번호를 입력해주세요.");
                this.txtSecurityNum.Focus();
                return;
            }
            if (this.txtRegisterNum.Password == string.Empty)
            {
                MessageBox.Show("등록번호를 입력해주세요.");
                this.txtRegisterNum.Focus();
                return;
            }

            // The expected device code is derived from the number shown in txtPcNum, so it depends
            // on the same text the user sees.
            string sNum = this.GetMD5toNum(this.txtPcNum.Text);
            if (sNum == string.Empty)
            {
                MessageBox.Show("장치인증번호 암호화 오류가 발생했습니다.");
                return;
            }
            // The device code is checked before the registration number, and each mismatch adds to
            // the shared counter.
            if (this.txtSecurityNum.Password != sNum)
            {
                MessageBox.Show("장치인증번호가 맞지 않습니다.");
                this.m_tryCount++;
                if (this.m_tryCount >= 5)
                {
                    this.Close();
                    return;
                }
                this.txtSecurityNum.Focus();
                return;
            }
            if (this.txtRegisterNum.Password != item.RegNum)
            {
                MessageBox.Show("등록번호가 맞지 않습니다.");
                this.m_tryCount++;
                if (this.m_tryCount >= 5)
                {
                    this.Close();
                    return;
                }
                this.txtRegisterNum.Focus();
                return;
            }

            // Add-ons needing a database change run it first; if it returns false, the config
            // value is never written.
            switch (item.KeyName)
            {
                case "addon_세트관리":
                    if (this.DbUpdate_01() == false)
                    {
                        return;
                    }
                    break;
            }

            GVar.ConfigDB.SetValue(item.KeyName, item.RegNum);
            MessageBox.Show("추가기능 등록이 완료되었습니다.\n프로그램을 다시 시작해 주세요.");
            this.DialogResult = true;
        }
        #endregion

        #region DB업데이트
        /// <summary>
        /// Returns true, which lets btnSave_Click go on to store the registration value.
        /// </summary>
        private bool DbUpdate_01()
        {
            return true;
        }
        #endregion DB업데이트
    }
}
