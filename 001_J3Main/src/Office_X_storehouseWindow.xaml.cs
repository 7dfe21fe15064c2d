/*
 * Lets an administrator choose which offices are linked to each storehouse through the
 * office_x_storehouse table. Loading the window restores the filter checkboxes from the per-form
 * config, and ContentRendered then checks view rights and fills the storehouse list. Each
 * storehouse selection reloads the office list and records which offices were already linked in
 * m_sSelectedOld. That string is the baseline that Save, the selection-change prompt and the
 * closing prompt compare against the checkbox states. Checkbox clicks are checked against the
 * database first, and Save then applies only the differences as inserts or deletes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Data.Common;
using System.Data;

using MjLib;
using MjLib.DB;
using J3Main.DbObject;
using J3Main.Modules;
using J3Main.Properties;
using MjWpfForms;

namespace J3Main
{
    #region StoreHouseListItem class
    /// <summary>
    /// Row model for the storehouse list; ContentColor is red for hidden storehouses and black
    /// otherwise, and DisplayName is "[code] name".
    /// </summary>
    public class StoreHouseListItem
    {
        public int code { get; set; }
        public string name { get; set; }
        public string DisplayName { get; set; }
        public Brush ContentColor { get; set; }
    }
    #endregion


    #region OfficeListItem class
    /// <summary>
    /// Row model for the office list; IsChecked carries the pending link state that Save compares
    /// against m_sSelectedOld.
    /// </summary>
    public class OfficeListItem
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public bool IsChecked { get; set; }
        public Brush ContentColor { get; set; }
    }
    #endregion


    /// <summary>
    /// Interaction logic for Office_X_storehouseWindow.xaml
    /// </summary>
    [System.ComponentModel.DesignTimeVisible(false)]
    public partial class Office_X_storehouseWindow : Window
    {
        #region Class variables
        /// <summary>
        /// Per-user config for this form; holds the three filter checkbox states under their config
        /// keys.
        /// </summary>
        private IConfigManager m_cfgForm                = null;
        /// <summary>
        /// Semicolon-delimited office codes linked to the current storehouse when it was loaded,
        /// e.g. ";3;12;". Lookups search for ";" + code + ";", so code 2 does not match inside
        /// ";12;".
        /// </summary>
        private string m_sSelectedOld                   = String.Empty;
        /// <summary>
        /// Index to reselect when the user declines to leave a storehouse with unsaved changes; it
        /// is -1 after FillStoreHouses finds no rows.
        /// </summary>
        private int StoreHousesListPrevIndex = 0;
        /// <summary>
        /// Set while the previous warehouse is being reselected, so the selection handler skips it.
        /// </summary>
        private bool m_bRestoringStoreHouse = false;
        #endregion


        public Office_X_storehouseWindow()
        {
            InitializeComponent();
            m_cfgForm = GMod.GetUserConfig(this.GetType().Name); //폼의 이름으로 설정화일을 오픈함.
        }


        #region Init Controls
        /// <summary>
        /// Returns false after closing the window if the common load step fails. Otherwise it
        /// restores the three filters, each defaulting to checked when the key is absent.
        /// </summary>
        private bool InitControls()
        {
            if (!GMod.WindowLoadedCommon(this, m_cfgForm))
            {
                this.Close();
                return false;
            }

            chkViewHideStoreHouse.IsChecked = Boolean.Parse(m_cfgForm.GetValue("숨김_창고_보기", true.ToString()));
            chkViewHideOffice.IsChecked = Boolean.Parse(m_cfgForm.GetValue("숨김_사업장_보기", true.ToString()));
            chkViewSelectOffice.IsChecked = Boolean.Parse(m_cfgForm.GetValue("선택된_사업장만_보기", true.ToString()));

            return true;
        }
        #endregion


        #region Events
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (!InitControls()) this.Close();
        }


        /// <summary>
        /// Compares each listed office's IsChecked with the snapshot and asks for confirmation
        /// before discarding differences. Only offices currently in OfficeList are compared.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            bool bIsChanged = false;
         
            //변경된 데이터가 있는지 확인함
            for (int i = 0; i < OfficeList.Items.Count; i++)
            {
                OfficeListItem item = (OfficeListItem)OfficeList.Items[i];

                int scode = item.Id;
                // True when this office was linked when the list was last loaded.
                bool bChecked = System.Convert.ToBoolean((m_sSelectedOld.IndexOf(";" + scode + ";") > -1));
                if (GetItemChecked(i) != bChecked)
                {
                    bIsChanged = true;
                    break;
                }
            }

            if (bIsChanged)
            {
                if (MsgBox.ShowYesNo(this, Properties.Resources.MSG_NOT_SAVED_CLOSE, "닫기 확인") == MessageBoxResult.No)
                { 
                    e.Cancel = true;
                    return;
                }
            }

            GMod.WindowClosingCommon(this, m_cfgForm);
        }


        /// <summary>
        /// Requires INPUT rights. Save runs only for admins and only when at least one storehouse
        /// is listed.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            if (!GVar.Auth.CheckAuth(this.GetType().Name, AuthorityType.INPUT))
                return;

            if (GVar.LoginUser.IsAdmin && StoreHouseList.Items.Count > 0)
            {
                Save();
                StoreHouseListItem item = StoreHouseList.SelectedItem as StoreHouseListItem;
                // Reloading from the database rebuilds the office list and m_sSelectedOld from the
                // stored links after the save.
                if (item != null) FillOffices(item.code);
            }
        }
        #endregion


        #region Save, Fill Controls
        /// <summary>
        /// Non-admins see only storehouses linked to their own office, through the inner join. When
        /// the hidden checkbox is off, hidden storehouses are filtered out in SQL.
        /// </summary>
        private void FillStoreHouses(bool isAdmin)
        {
            string sSql = string.Empty,
                   sWhere = string.Empty;
            DbDataReader dr = null;

            StoreHouseList.Items.Clear();

            sSql += " SELECT s.code, s.name, s.hidden FROM storehouses AS s";

            if (!isAdmin)
                sSql += " INNER JOIN office_x_storehouse AS r ON (s.code = r.scode AND r.ocode = " + GVar.LoginUser.OfficeCode + ")";

            if (!chkViewHideStoreHouse.IsChecked ?? false)
                sSql += " WHERE s.hidden = 0";
            
            if (!GVar.Db.ExecuteReader(sSql, out dr)) return;

            while (dr.Read())
            {
                // Rows with a null code or name are skipped rather than shown.
                if (dr["code"] != DBNull.Value && dr["name"] != DBNull.Value)
                {
                    StoreHouseListItem newItem = new StoreHouseListItem();
                    newItem.code = int.Parse(dr["code"].ToString());
                    newItem.name = dr["name"].ToString();
                    newItem.DisplayName = "[" + newItem.code + "] " + newItem.name;

                    if (Boolean.Parse(dr["hidden"].ToString()))
                        newItem.ContentColor = Brushes.Red;
                    else
                        newItem.ContentColor = Brushes.Black;

                    StoreHouseList.Items.Add(newItem);
                }
            }
            dr.Close();

            // Selecting the first row raises SelectionChanged with no removed items, so the
            // handler returns early; callers must call FillOffices themselves.
            if (StoreHouseList.Items.Count > 0) StoreHouseList.SelectedIndex = 0;
            StoreHousesListPrevIndex = StoreHouseList.SelectedIndex;
        }


        /// <summary>
        /// The left join returns every office, with r.ocode non-null only where a link to this
        /// storehouse exists. That makes a non-null ocode the checked state.
        /// </summary>
        private void FillOffices(int scode)
        {
            OfficeList.Items.Clear();
            // Leading delimiter so the first appended code is also wrapped as ";code;".
            m_sSelectedOld = ";";

            string sSql = "SELECT o.code, o.comp_name, r.ocode, o.hidden FROM offices as o" +
                          " LEFT JOIN office_x_storehouse AS r ON (o.code = r.ocode and r.scode = " + scode + ")";

            if (!chkViewHideOffice.IsChecked ?? false) sSql += " WHERE o.hidden = 0";
            sSql += " ORDER BY o.code";
            DbDataReader dr = null;
            if (!GVar.Db.ExecuteReader(sSql, out dr)) return;

            while (dr.Read())
            {
                bool bIsChecked;
                if (dr["ocode"] != DBNull.Value)
                {
                    bIsChecked = true;
                    // The code is recorded as linked before the "selected only" filter, so the
                    // baseline includes linked offices whether or not they are shown.
                    m_sSelectedOld += dr["code"].ToString() + ";";
                }
                else
                    bIsChecked = false;

                OfficeListItem newItem = new OfficeListItem();
                newItem.Id = (int)dr["code"];
                newItem.IsChecked = bIsChecked;
                newItem.Name = dr["comp_name"].ToString();
                newItem.DisplayName = "[" + newItem.Id + "] " + newItem.Name;

                if (Boolean.Parse(dr["hidden"].ToString()))
                    newItem.ContentColor = Brushes.Red;
                else
                    newItem.ContentColor = Brushes.Black;

                // With "selected only" on, unlinked offices are not added. Checking a new office
                // is then impossible until the filter is turned off.
                if (chkViewSelectOffice.IsChecked ?? false)
                {
                    if (bIsChecked) OfficeList.Items.Add(newItem);
                }
                else
                    OfficeList.Items.Add(newItem);
            }
            dr.Close();
        }

        /// <summary>
        /// Counts stored links for the office across all storehouses, ignoring unsaved checkbox
        /// changes.
        /// </summary>
        private int GetOfficeCheckedCount(int ocode)
        {
            DataTable dt = null;
            string sSql = "SELECT count(*) AS `count` FROM office_x_storehouse WHERE ocode = " + ocode;
            dt = GVar.Db.GetDataTable(sSql);
            return int.Parse(dt.Rows[0]["count"].ToString());
        }

        private bool GetItemChecked(int index)
        {
            OfficeListItem oOficeItem = (OfficeListItem)OfficeList.Items[index];
            return oOficeItem.IsChecked;
        }

        /// <summary>
        /// Inserts one office-storehouse link. A result of zero or fewer affected rows shows the
        /// save-failure message and returns false, which makes Save stop.
        /// </summary>
        private bool SaveSelected(int ofcCode, int stoCode, string stoName)
        {
            string sSql = "";
            sSql = String.Format("INSERT INTO office_x_storehouse (ocode, scode) VALUES ({0}, {1})", ofcCode, stoCode);
            int iExeRow = GVar.Db.ExecuteNonQuery(sSql); //Execute
            if (iExeRow <= 0)
            {
                MessageBox.Show(Properties.Resources.MSG_SAVE_FAIL);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Removes a link only when no nonzero opening stock, no nonzero current stock and no
        /// employee default storehouse reference the pair. Each blocked case shows its own message
        /// and returns false.
        /// </summary>
        private bool SaveUnSelected(int ofcCode, int stoCode, string stoName)
        {
            string sSql = "",
                   sMeg = "",
                   sWhere = "";

            sWhere = "ocode = " + ofcCode;
            sWhere += " AND scode = " + stoCode;
            // The qty filter applies only to the two stock checks; the employee check rebuilds the
            // condition without it.
            sWhere += " AND qty <> 0";

            //기초재고 점검
            sMeg = "[" + stoName + "] 창고에 기초재고가 입력되어 있습니다.";

            sMeg += "\n\n기초재고가 입력된 창고에 대한 사업장을 지정해제 할 수 없습니다.";

            if (GVar.Db.IsExistRow("stock_begin", sWhere))
            {
                MessageBox.Show(sMeg);
                return false;
            }


            //재고 점검
            sMeg = "[" + stoName + "] 창고에 재고가 있습니다.";
            sMeg += "\n\n재고가 남아 있는 창고에 대한 사업장을 지정해제 할 수 없습니다.";

            if (GVar.Db.IsExistRow("stock_current", sWhere))
            {
                MessageBox.Show(sMeg);
                return false;
            }


            //직원 주거래 창고 점검
            sWhere = "ocode = " + ofcCode;
            sWhere += " AND scode = " + stoCode;
            sMeg = "[" + stoName + "]를 기본창고로 사용중인 직원이 있습니다.";
            sMeg += "\n\n먼저 직원관리에서 기본창고를 다른 창고로 수정해야 합니다.";

            if (GVar.Db.IsExistRow("employees", sWhere))
            {
                MessageBox.Show(sMeg);
                return false;
            }

            // The link is deleted before the stock rows. If this delete affects no row, the stock
            // rows are left alone.
            sSql = "DELETE FROM office_x_storehouse";
            sSql += " WHERE ocode=" + ofcCode;
            sSql += " AND scode=" + stoCode;

            int iExeRow = GVar.Db.ExecuteNonQuery(sSql); //Execute
            if (iExeRow <= 0)
            {
                MessageBox.Show(Properties.Resources.MSG_SAVE_FAIL);
                return false;
            }

            // Only zero-quantity rows can remain here because nonzero ones blocked the removal
            // above. These deletes ignore their row counts, so zero matches is fine.
            sSql = "DELETE FROM stock_begin";
            sSql += " WHERE ocode = " + ofcCode;
            sSql += " AND scode = " + stoCode;
            GVar.Db.ExecuteNonQuery(sSql);

            sSql = "DELETE FROM stock_current";
            sSql += " WHERE ocode = " + ofcCode;
            sSql += " AND scode = " + stoCode;
            GVar.Db.ExecuteNonQuery(sSql);

            return true;
        }
        #endregion


        #region Save process
        /// <summary>
        /// Walks the listed offices and, for each checkbox differing from the snapshot, inserts or
        /// deletes the link. The first failure returns false, and changes already written for
        /// earlier offices stay in the database.
        /// </summary>
        private bool Save()
        {
            if (StoreHouseList.SelectedIndex == -1)
            {
                MessageBox.Show("창고가 선택되지 않았습니다.");
                return false;
            }

            StoreHouseListItem currItem = StoreHouseList.SelectedItem as StoreHouseListItem;
            bool bChecked;
            int iScode;
            string sName;

            int scode = currItem.code;
            int iChangedCount = 0;
            for (int i = 0; i < OfficeList.Items.Count; i++)
            {
                OfficeListItem item = (OfficeListItem)OfficeList.Items[i];

                iScode = item.Id;
                // Here iScode holds the office Id; it is passed as the office code to SaveSelected
                // and SaveUnSelected.
                bChecked = System.Convert.ToBoolean((m_sSelectedOld.IndexOf(";" + iScode + ";") > -1));
                if (GetItemChecked(i) != bChecked)
                {
                    iChangedCount++;

                    if (GetItemChecked(i))
                    {
                        if (!SaveSelected(iScode, scode, item.DisplayName))
                            return false;
                    }
                    else
                    {
                        if (!SaveUnSelected(iScode, scode, item.DisplayName))
                            return false;
                    }
                }
            }

            FloatMsg.Show(Properties.Resources.MSG_SAVE_SUCC);
            // With no differences, the success message still shows and the snapshot is kept as is.
            if (iChangedCount == 0) return true;

            m_sSelectedOld = ";";
            for (int i = 0; i < OfficeList.Items.Count; i++)
            {
                OfficeListItem item = (OfficeListItem)OfficeList.Items[i];

                m_sSelectedOld += item.Id + ";";
            }

            return true;
        }
        #endregion

        /// <summary>
        /// Runs after the binding has updated IsChecked, so IsChecked == false means the user just
        /// unchecked the office. The office row is found by matching the checkbox caption to
        /// DisplayName.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            CheckBox chk = sender as CheckBox;
            StoreHouseListItem storeHouse = StoreHouseList.SelectedItem as StoreHouseListItem;
            foreach (OfficeListItem office in OfficeList.Items)
            {
                if (chk.Content.ToString() == office.DisplayName)
                {
                    int iScode = storeHouse.code;
                    int iOcode = office.Id;

                    if (office.IsChecked == false)
                    {
                        //한 사업장에 대하여 한 개 이상의 창고는 지정되어야 함. 최소한 기본창고라도..
                        if (GetOfficeCheckedCount(iOcode) == 1)
                        {
                            MessageBox.Show("[" + office.DisplayName + "] 사업장에 대한 창고가 적어도 1개 이상 지정되어야 합니다.", ApplicationDetails.ProductName);
                            // Toggling the box back also writes the old value into the office item through
                            // the binding.
                            chk.IsChecked = !chk.IsChecked;
                            e.Handled = true;
                            break;
                        }

                        //직원 주거래 창고 점검
                        string sSql = "";
                        sSql = "ocode = " + iOcode;
                        sSql += " AND scode = " + iScode;

                        // An employee whose default storehouse is this pair also blocks the
                        // uncheck, the same rule SaveUnSelected applies at save time.
                        if (GVar.Db.IsExistRow("employees", sSql))
                        {
                            MessageBox.Show("[" + office.DisplayName + "]에서 [" + storeHouse.name + "]을(를) 기본창고로 사용중인 직원이 있습니다." +
                                            "\n\n먼저 직원관리에서 기본창고를 다른 창고로 수정해야 합니다.", ApplicationDetails.ProductName);
                            chk.IsChecked = !chk.IsChecked;
                            e.Handled = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Saves the filter to config and reloads the offices. Unsaved checkbox changes are
        /// replaced by the stored links without a prompt.
        /// </summary>
        private void chkViewHideOffice_Click(object sender, RoutedEventArgs e)
        {
            m_cfgForm.SetValue("숨김_사업장_보기", chkViewHideOffice.IsChecked.ToString());
            StoreHouseListItem item = StoreHouseList.SelectedItem as StoreHouseListItem;
            if (item != null) FillOffices(item.code);
        }

        private void chkViewSelectOffice_Click(object sender, RoutedEventArgs e)
        {
            m_cfgForm.SetValue("선택된_사업장만_보기", chkViewSelectOffice.IsChecked.ToString());
            StoreHouseListItem item = StoreHouseList.SelectedItem as StoreHouseListItem;
            if (item != null) FillOffices(item.code);
        }


        /// <summary>
        /// Rebuilds the storehouse list, which selects the first row, and then loads that row's
        /// offices.
        /// </summary>
        private void chkViewHideStoreHouse_Click(object sender, RoutedEventArgs e)
        {
            m_cfgForm.SetValue("숨김_창고_보기", chkViewHideStoreHouse.IsChecked.ToString());

            FillStoreHouses(GVar.LoginUser.IsAdmin);
            StoreHouseListItem item = StoreHouseList.SelectedItem as StoreHouseListItem;
            if (item != null) FillOffices(item.code);
        }

        /// <summary>
        /// F2 with no modifier acts as the Save button, so it goes through the same rights checks.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.F2:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(this.btnSave);
                        e.Handled = true;
                    }
                    break;
            }
        }

        /// <summary>
        /// Asks before leaving a storehouse whose office checkboxes differ from the snapshot. On
        /// "No" it reselects the previous index, and the flag stops that reselection from
        /// re-entering this logic.
        /// </summary>
        private void StoreHouseList_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (m_bRestoringStoreHouse) return;

            // The initial selection removes nothing and is handled by the callers of
            // FillStoreHouses.
            if (e.RemovedItems.Count == 0) return;

            for (int i = 0; i < OfficeList.Items.Count; i++)
            {
                OfficeListItem item = (OfficeListItem)OfficeList.Items[i];

                int scode = item.Id;
                bool bChecked = System.Convert.ToBoolean((m_sSelectedOld.IndexOf(";" + scode + ";") > -1));
                if (GetItemChecked(i) != bChecked)
                {
                    if (MsgBox.ShowYesNo(this, "변경된 내용이 저장되지 않았습니다.\n정말 창고를 변경하시겠습니까?", "확인") == MessageBoxResult.No)
                    {
                        m_bRestoringStoreHouse = true;
                        StoreHouseList.SelectedIndex = StoreHousesListPrevIndex;
                        m_bRestoringStoreHouse = false;
                        return;
                    }
                    // One difference is enough to prompt, so the loop stops after the first one.
                    break;
                }
            }

            if (StoreHouseList.SelectedItem != null)
            {
                StoreHouseListItem strItem = StoreHouseList.SelectedItem as StoreHouseListItem;
                FillOffices(strItem.code);
            }
            StoreHousesListPrevIndex = StoreHouseList.SelectedIndex;
        }

        /// <summary>
        /// Blocks non-admins before the click reaches the checkbox, so its state never changes.
        /// </summary>
        private void CheckBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!GVar.LoginUser.IsAdmin)
            {
                MessageBox.Show("수정 권한이 없습니다.", ApplicationDetails.ProductName);
                e.Handled = true;
                return;
            }
        }

        /// <summary>
        /// The storehouse list is filled only after the VIEW_OR_USE check passes, and the first
        /// storehouse's offices are then loaded.
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            if (!GVar.Auth.CheckAuth(this.GetType().Name, AuthorityType.VIEW_OR_USE))
            {
                this.Close();
                return;
            }

            FillStoreHouses(GVar.LoginUser.IsAdmin);

            StoreHouseListItem item = StoreHouseList.SelectedItem as StoreHouseListItem;
            if (item != null) FillOffices(item.code);
            StoreHouseList.Focus();
        }
    }
}
