/*
 * Lets the user register and unregister PDA devices against a purchased license count, reading
 * each device's ID over a RAPI connection and recording state in the pda_regist and
 * pda_regist_history tables. On load, InitControls finds the program folder on the device,
 * compares active registrations with the license number, and fills the grid with active rows.
 * PdaIDRef launches a helper program on the device and copies back the DeviceID.txt it writes;
 * PdaAddProcess and CheckDeviceRegist then insert a new row or reactivate an existing one. The
 * grid's selection fills the select* fields that btnCancel_Click uses to deactivate a device, and
 * each change appends a history row.
 */
namespace J3Main
{
    using DevExpress.Xpf.Grid;
    using MjLib;
    using MjWpfControls;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using OpenNETCF.Desktop.Communication;
    using System;
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Diagnostics;
    using System.IO;
    using System.Net;
    using System.Text;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;

    public partial class PdaRegistWindow : Window
    {
        /// <summary>
        /// Local folder that DeviceID.txt is copied into from the device and read back from.
        /// </summary>
        private string appPath = global::System.Windows.Forms.Application.StartupPath;
        private IConfigManager m_cfgForm;
        private IConfigManager m_cfgGrid;
        /// <summary>
        /// Folder on the device that holds the helper program; it stays empty until GetDevicePath
        /// finds a match, so PdaIDRef builds device paths relative to the device root until then.
        /// </summary>
        private string mDeviePath = string.Empty;
        private RAPI m_rapi;
        private bool pdaIDCheckOK;
        /// <summary>
        /// Copy of GVar.License.PdaLicenseNum, reloaded by InitControls and PdaAddProcess and
        /// compared with the active count to enable or disable btnRegist.
        /// </summary>
        private int PdaLicenseNum;
        /// <summary>
        /// Most times one device may be registered; it is used in the re-registration checks, in
        /// the messages and inside the grid query to compute remainCount.
        /// </summary>
        private int pdaRegistLimitCount = 10;
        /// <summary>
        /// The next three hold the grid's current row as strings, set by
        /// dataGrid1_SelectedItemChanged and read by btnCancel_Click; they stay empty until a row
        /// is selected.
        /// </summary>
        private string selectDeviceID = string.Empty;
        private string selectregisterCount = string.Empty;
        private string selectremainCount = string.Empty;

        public PdaRegistWindow(RAPI _rapi)
        {
            this.InitializeComponent();
            // The form config has to load first, because its ID is the key for the grid config on
            // the next line.
            this.m_cfgForm = GMod.GetUserConfig(base.GetType().Name, BizConfigLocation.UserConfig);
            this.m_cfgGrid = GMod.GetUserGridConfig(this.m_cfgForm.GetID());
            this.m_rapi = _rapi;
        }

        /// <summary>
        /// Escapes text for a single-quoted SQL literal by doubling each backslash and each quote,
        /// so a'b becomes a''b; null becomes an empty string. Every value the class puts between
        /// quotes in a query goes through here.
        /// </summary>
        private static string SqlText(string value)
        {
            if (value == null)
            {
                return string.Empty;
            }
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }

        /// <summary>
        /// Makes sure the connected device has an active registration and returns true if it
        /// already does or if one is written now. The ID is fetched fresh from the device, then the
        /// license count is checked, then an earlier row for the device is reused or a new row is
        /// inserted, and a history row is added on success.
        /// </summary>
        public bool CheckDeviceRegist(bool currenForm)
        {
            StringBuilder builder = new StringBuilder();
            bool flag = false;
            int num = 0;
            num = this.GetSQLCount("pda_regist", "reg_status = 1");
            // Strict comparison: with 5 licenses and 5 active rows this still passes. The
            // non-strict check further down then blocks adding a sixth device.
            if (GVar.License.PdaLicenseNum < num)
            {
                return false;
            }
            // The old local copy is deleted so that a leftover file from an earlier device can't
            // be read in place of the one PdaIDRef is about to copy.
            if (File.Exists(this.appPath + @"\DeviceID.txt"))
            {
                File.Delete(this.appPath + @"\DeviceID.txt");
            }
            string text = string.Empty;
            if (this.PdaIDRef())
            {
                text = File.ReadAllText(this.appPath + @"\DeviceID.txt");
            }
            else
            {
                System.Windows.MessageBox.Show("장치ID를 알 수 없습니다.\nPDA와 PC간 연결상태를 확인하세요.");
                return false;
            }
            this.txtPdaDeviceID.Text = text;
            if (text.Length == 0)
            {
                System.Windows.MessageBox.Show("장치ID를 알 수 없습니다.\nPDA와 PC간 연결상태를 확인하세요.");
                return false;
            }
            // A device that is already active counts as registered and uses no extra license.
            num = this.GetSQLCount("pda_regist", "device_id = '" + SqlText(text) + "' AND reg_status = 1");
            if (num > 0)
            {
                return true;
            }
            num = this.GetSQLCount("pda_regist", "reg_status = 1");
            if (GVar.License.PdaLicenseNum <= num)
            {
                MsgBox.ShowInformation("PDA 구매수가 부족하여 재등록이 불가능합니다.", "");
                return false;
            }
            // This match ignores reg_status, so it finds an earlier row that was deactivated.
            num = this.GetSQLCount("pda_regist", "device_id = '" + SqlText(text) + "'");
            if (num > 0)
            {
                System.Windows.MessageBoxResult result = MsgBox.ShowYesNo(this, "등록된 이력이 있는 장비입니다.\n다시 등록 하시겠습니까?", "장치 등록", false);
                if (result == System.Windows.MessageBoxResult.No)
                {
                    return false;
                }
                int num2 = 0;
                // Only the first matching row's reg_count is read; if no row comes back, num2
                // stays 0 and the limit check passes.
                DataTable dataTable = GVar.Db.GetDataTable(" SELECT reg_count FROM pda_regist WHERE device_id = '" + SqlText(text) + "'", true, false);
                if (dataTable.Rows.Count > 0)
                {
                    num2 = int.Parse(dataTable.Rows[0]["reg_count"].ToString());
                }
                if (num2 >= this.pdaRegistLimitCount)
                {
                    MsgBox.ShowInformation("해당 장비는 등록횟수가 " + this.pdaRegistLimitCount + "회를 초과하여 재등록이 불가능합니다.", "");
                    return false;
                }
                builder.Remove(0, builder.Length);
                // Reactivates the existing row and updates its name and audit fields; reg_count is
                // not changed here.
                builder.AppendLine(" UPDATE pda_regist as a SET ");
                builder.AppendLine("  a.reg_status = 1 ");
                builder.AppendLine(" , a.reg_name = '" + SqlText(this.txtPdaName.Text) + "'");
                builder.AppendLine(" , a.data_updated = '" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "'");
                builder.AppendLine(" , a.data_updater = " + GVar.LoginUser.UserCode);
                builder.AppendLine(" WHERE a.device_id = '" + SqlText(text) + "'");
            }
            else
            {
                MsgBox.ShowInformation("연결된 장비가 등록되어 있지 않습니다.\n장비 등록을 진행합니다.", "");
                builder.Remove(0, builder.Length);
                builder.Remove(0, builder.Length);
                builder.AppendLine(" INSERT INTO pda_regist ");
                builder.AppendLine("  (device_id, reg_name, data_created, data_creator )  VALUES ( ");
                builder.AppendLine("'" + SqlText(text) + "', ");
                builder.AppendLine("'" + SqlText(this.txtPdaName.Text) + "',");
                builder.AppendLine("'" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "',");
                builder.AppendLine(GVar.LoginUser.UserCode + " )");
            }
            // Zero affected rows is taken as failure, and no history row is written.
            if (GVar.Db.ExecuteNonQuery(builder.ToString()) == 0)
            {
                MsgBox.ShowInformation("장비 등록을 실패하였습니다", "");
                return false;
            }
            flag = true;
            builder.Remove(0, builder.Length);
            builder.AppendLine(" INSERT INTO pda_regist_history ");
            builder.AppendLine(" (device_id, reg_status, data_created, data_creator) VALUES ( ");
            // txtPdaDeviceID.Text was set to the same ID above, so the history row matches the
            // device just registered.
            builder.AppendLine("'" + SqlText(this.txtPdaDeviceID.Text) + "', ");
            builder.AppendLine("1, ");
            builder.AppendLine("'" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "',");
            builder.AppendLine(GVar.LoginUser.UserCode + " )");
            GVar.Db.ExecuteNonQuery(builder.ToString());
            return flag;
        }

        /// <summary>
        /// Deactivates the selected device after confirmation. A device whose reg_count has already
        /// reached the limit needs a second confirmation. Then a status-0 history row is logged,
        /// and the grid and register button are refreshed.
        /// </summary>
        private void btnCancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (this.selectDeviceID.Length == 0)
            {
                MsgBox.ShowInformation("삭제할 자료를 선택하세요.", "");
            }
            else if (global::System.Windows.Forms.MessageBox.Show("동일한 기기로 최대 " + this.pdaRegistLimitCount + "회까지 등록이 가능합니다.\n해당 PDA의 등록을 해제하시겠습니까?\n잔여등록횟수: " + this.selectremainCount.ToString(), "등록 해제", global::System.Windows.Forms.MessageBoxButtons.YesNo) != global::System.Windows.Forms.DialogResult.No)
            {
                // selectregisterCount is the reg_count text from the grid row; it must parse as a
                // 16-bit number or this throws.
                int num = Convert.ToInt16(this.selectregisterCount);
                // The extra prompt is skipped unless reg_count equals the limit; with a limit of
                // 10 and reg_count 10, the user is asked twice.
                if ((num != this.pdaRegistLimitCount) || (global::System.Windows.Forms.MessageBox.Show("장치등록 해제시 더 이상 등록이 불가능합니다..\n계속 진행하시겠습니까?", "등록 해제", global::System.Windows.Forms.MessageBoxButtons.YesNo) != global::System.Windows.Forms.DialogResult.No))
                {
                    StringBuilder builder = new StringBuilder();
                    builder.AppendLine(" UPDATE pda_regist SET reg_status = 0 ");
                    builder.AppendLine(" , data_updated = '" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "'");
                    builder.AppendLine(" , data_updater = " + GVar.LoginUser.UserCode);
                    builder.AppendLine(" WHERE device_id = '" + SqlText(this.selectDeviceID) + "'");
                    GVar.Db.ExecuteNonQuery(builder.ToString());
                    builder.Remove(0, builder.Length);
                    builder.AppendLine(" INSERT INTO pda_regist_history ");
                    builder.AppendLine(" (device_id, reg_status, data_created, data_creator) VALUES ( ");
                    builder.AppendLine("'" + SqlText(this.selectDeviceID) + "', ");
                    builder.AppendLine("0, ");
                    builder.AppendLine("'" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "',");
                    builder.AppendLine(GVar.LoginUser.UserCode + " )");
                    GVar.Db.ExecuteNonQuery(builder.ToString());
                    // The grid is reloaded before the count check, so the deactivated row is gone
                    // from both.
                    this.Refresh_DataGrid();
                    // Freeing a license can enable btnRegist again, for example 5 licenses and 4
                    // active after release.
                    if (this.PdaLicenseNum <= this.GetPdaRegistCnt())
                    {
                        this.btnRegist.IsEnabled = false;
                    }
                    else
                    {
                        this.btnRegist.IsEnabled = true;
                    }
                    MsgBox.ShowInformation("해제가 완료되었습니다.", "");
                }
            }
        }

        private void btnRef_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Result is stored in pdaIDCheckOK; PdaIDRef also fills txtPdaDeviceID on success.
            this.pdaIDCheckOK = this.PdaIDRef();
        }

        private void btnRegist_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (this.PdaAddProcess())
            {
                System.Windows.MessageBox.Show("등록 처리가 완료 되었습니다.");
                base.Close();
            }
        }

        /// <summary>
        /// Downloads the helper program into the current directory and copies it to the device
        /// folder; returns false on any exception, after printing its message to the console.
        /// </summary>
        private bool DownloadCreateDeviceID(RAPI rapi)
        {
            bool flag = false;
            try
            {
                new WebClient().DownloadFile(new Uri("http://pda-tools.example/download/pda/CreateDeviceID.exe"), "CreateDeviceID.exe");
                // The download above uses a relative file name, so it lands in
                // Environment.CurrentDirectory, which is where this copy reads it from.
                this.m_rapi.CopyFileToDevice(Environment.CurrentDirectory + @"\CreateDeviceID.exe", this.mDeviePath + @"\CreateDeviceID.exe");
                return true;
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception.Message);
                return flag;
            }
        }

        /// <summary>
        /// Only DataRowView items are read; other selections leave the previous device values in
        /// place.
        /// </summary>
        private void dataGrid1_SelectedItemChanged(object sender, SelectedItemChangedEventArgs e)
        {
            if ((e.NewItem as DataRowView) != null)
            {
                this.selectDeviceID = ((DataRowView)e.NewItem)["device_id"].ToString();
                this.selectregisterCount = ((DataRowView)e.NewItem)["reg_count"].ToString();
                this.selectremainCount = ((DataRowView)e.NewItem)["remainCount"].ToString();
            }
        }

        /// <summary>
        /// Checks candidate folders on the device in order and keeps the first that exists; returns
        /// the current mDeviePath, unchanged, when the device is not connected.
        /// </summary>
        public string GetDevicePath()
        {
            try
            {
                string[] strArray = new string[] { @"\Program Files\MJPDAL3", @"프로그램 파일\MJPDAL3", @"\My Storage\Program Files\MJPDAL3", @"\Flash Disk\MJPDAL3" };
                if (!this.m_rapi.Connected)
                {
                    return this.mDeviePath;
                }
                foreach (string str in strArray)
                {
                    if (this.m_rapi.DeviceFileExists(str))
                    {
                        this.mDeviePath = str;
                        break;
                    }
                }
                // Also true when nothing matched on an earlier call, since the field is only set
                // on a match.
                if (this.mDeviePath == string.Empty)
                {
                    MsgBox.ShowInformation("PDA의 Program Files경로를 알수 없습니다.", "");
                }
            }
            catch (Exception exception)
            {
                System.Windows.MessageBox.Show(exception.Message, "GetDevicePath 오류");
            }
            return this.mDeviePath;
        }

        /// <summary>
        /// Counts active registrations and updates the count label, so each call also refreshes the
        /// display.
        /// </summary>
        public int GetPdaRegistCnt()
        {
            int sQLCount = this.GetSQLCount("pda_regist", "reg_status = 1");
            this.lblregistCount.Content = "PDA 등록수 : " + sQLCount.ToString();
            return sQLCount;
        }

        /// <summary>
        /// Returns COUNT(*) for the table with the given condition, or 0 if no row comes back. The
        /// condition is appended as-is, so callers must escape any literal in it with SqlText.
        /// </summary>
        private int GetSQLCount(string tblName, string where)
        {
            int num = 0;
            StringBuilder builder = new StringBuilder();
            builder.AppendLine(" SELECT COUNT(*) FROM " + tblName);
            builder.AppendLine(" WHERE " + where);
            DataTable dataTable = GVar.Db.GetDataTable(builder.ToString(), true, false);
            if (dataTable.Rows.Count > 0)
            {
                num = int.Parse(dataTable.Rows[0][0].ToString());
            }
            return num;
        }

        /// <summary>
        /// Order matters: the device path is looked up before any ID fetch, and the style is
        /// applied before data is bound. It always returns true.
        /// </summary>
        private bool InitControls()
        {
            this.PdaLicenseNum = GVar.License.PdaLicenseNum;
            this.lblsendCount.Content = "PDA 구매수: " + this.PdaLicenseNum.ToString();
            // Sets mDeviePath, which PdaIDRef and DownloadCreateDeviceID depend on.
            this.GetDevicePath();
            if (this.PdaLicenseNum <= this.GetPdaRegistCnt())
            {
                this.btnRegist.IsEnabled = false;
            }
            else
            {
                this.btnRegist.IsEnabled = true;
            }
            this.InitSpread();
            this.Refresh_DataGrid();
            return true;
        }

        private void InitSpread()
        {
            this.dataGrid1.SetMjStyle(this.m_cfgGrid, this, MjDataGrid.MjDataGridStyle.ReadOnlyStyle, MjDataGrid.CustomSummaryType.None, true, null);
        }

        /// <summary>
        /// Registers the ID in txtPdaDeviceID under the name in txtPdaName after license, input and
        /// user checks. An existing row is reactivated with reg_count raised by one; otherwise a
        /// new row is inserted. Then history is logged and the grid and button are refreshed.
        /// </summary>
        public bool PdaAddProcess()
        {
            this.PdaLicenseNum = GVar.License.PdaLicenseNum;
            // Reloads the license number first, so the check uses the current value and not the
            // one from InitControls.
            if (this.PdaLicenseNum <= this.GetPdaRegistCnt())
            {
                System.Windows.MessageBox.Show("PDA 구매수 확인바랍니다.");
                return false;
            }
            if (this.txtPdaDeviceID.Text.Length == 0)
            {
                System.Windows.MessageBox.Show("PDA 장치ID가 없습니다.");
                return false;
            }
            if (this.txtPdaName.Text.Length == 0)
            {
                System.Windows.MessageBox.Show("PDA 관리명을 입력해야 합니다.");
                return false;
            }
            if (global::System.Windows.Forms.MessageBox.Show("장치를 등록하시겠습니까?", "장치 등록", global::System.Windows.Forms.MessageBoxButtons.YesNo) == global::System.Windows.Forms.DialogResult.No)
            {
                return false;
            }
            StringBuilder builder = new StringBuilder();
            builder.AppendLine(" SELECT reg_count , reg_status  FROM pda_regist");
            builder.AppendLine(" WHERE device_id = '" + SqlText(this.txtPdaDeviceID.Text) + "'");
            DataTable dataTable = GVar.Db.GetDataTable(builder.ToString(), true, false);
            if (dataTable.Rows.Count > 0)
            {
                // Filters the fetched rows in memory to active ones for this device.
                DataRow[] rowArray = dataTable.Select(" reg_status = 1 ");
                int num = 0;
                if (rowArray.Length > 0)
                {
                    // Direct cast: reg_count must come back as a boxed int.
                    num = (int)rowArray[0]["reg_count"];
                }
                // An active row with reg_count above 0 blocks registration; an active row with
                // reg_count 0 goes on to the re-register prompt.
                if ((rowArray.Length > 0) && (num > 0))
                {
                    System.Windows.MessageBox.Show("현재 사용중인 장비입니다.");
                    return false;
                }
                System.Windows.MessageBoxResult result = MsgBox.ShowYesNo(this, "등록된 이력이 있는 장비입니다.\n다시 등록 하시겠습니까?", "장치 등록", false);
                if (result == System.Windows.MessageBoxResult.No)
                {
                    return false;
                }
                // num is still 0 when no active row exists, so this check only stops an active row
                // whose count has reached the limit.
                if (num >= this.pdaRegistLimitCount)
                {
                    System.Windows.MessageBox.Show("해당 장비는 등록횟수가 " + this.pdaRegistLimitCount + "회를 초과하여 재등록이 불가능합니다.");
                    return false;
                }
                builder.Remove(0, builder.Length);
                builder.AppendLine(" UPDATE pda_regist as a SET ");
                builder.AppendLine("  a.reg_status = 1 ");
                // Each reactivation here adds one to reg_count; with a limit of 10, the grid's
                // remainCount drops from 7 to 6 when reg_count goes from 3 to 4.
                builder.AppendLine("  ,a.reg_count = a.reg_count + 1");
                builder.AppendLine("  ,a.reg_name = '" + SqlText(this.txtPdaName.Text) + "'");
                builder.AppendLine(" , a.data_updated = '" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "'");
                builder.AppendLine("  ,a.data_updater = " + GVar.LoginUser.UserCode);
                builder.AppendLine("  WHERE a.device_id =  '" + SqlText(this.txtPdaDeviceID.Text) + "'");
                GVar.Db.ExecuteNonQuery(builder.ToString());
            }
            else
            {
                builder.Remove(0, builder.Length);
                builder.AppendLine(" INSERT INTO pda_regist ");
                builder.AppendLine("  (device_id, reg_name, data_created, data_creator )  VALUES ( ");
                builder.AppendLine("'" + SqlText(this.txtPdaDeviceID.Text) + "', ");
                builder.AppendLine("'" + SqlText(this.txtPdaName.Text) + "',");
                builder.AppendLine("'" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "',");
                builder.AppendLine(GVar.LoginUser.UserCode + " )");
                GVar.Db.ExecuteNonQuery(builder.ToString());
            }
            builder.Remove(0, builder.Length);
            builder.AppendLine(" INSERT INTO pda_regist_history ");
            builder.AppendLine(" (device_id, reg_status, data_created, data_creator) VALUES ( ");
            builder.AppendLine("'" + SqlText(this.txtPdaDeviceID.Text) + "', ");
            builder.AppendLine("1, ");
            builder.AppendLine("'" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "',");
            builder.AppendLine(GVar.LoginUser.UserCode + " )");
            GVar.Db.ExecuteNonQuery(builder.ToString());
            this.Refresh_DataGrid();
            // Same enable rule as InitControls: with 5 licenses, the fifth active device disables
            // the button.
            if (this.PdaLicenseNum <= this.GetPdaRegistCnt())
            {
                this.btnRegist.IsEnabled = false;
            }
            else
            {
                this.btnRegist.IsEnabled = true;
            }
            return true;
        }

        /// <summary>
        /// Gets the device ID by running the helper on the device and copying back its
        /// DeviceID.txt. Returns true and fills txtPdaDeviceID, or shows a timeout message and
        /// returns false.
        /// </summary>
        public bool PdaIDRef()
        {
            this.lblProcess.Content = " > 진행상태 : 장치 ID 구하는중...";
            try
            {
                // Downloads and copies the helper only if it is missing, then waits 2000 ms before
                // launching it; the download result is not checked.
                if (!this.m_rapi.DeviceFileExists(this.mDeviePath + @"\CreateDeviceID.exe"))
                {
                    this.DownloadCreateDeviceID(this.m_rapi);
                    Thread.Sleep(0x7d0);
                }
                this.m_rapi.CreateProcess(this.mDeviePath + @"\CreateDeviceID.exe");
                bool flag = false;
                // Polls for the output file up to 10 times, 500 ms apart, so it gives up after
                // about 5 seconds; once found, one more sleep runs before the loop breaks.
                for (int i = 0; i < 10; i++)
                {
                    if (flag)
                    {
                        break;
                    }
                    if (this.m_rapi.DeviceFileExists(this.mDeviePath + @"\DeviceID.txt"))
                    {
                        flag = true;
                    }
                    Thread.Sleep(500);
                }
                if (flag)
                {
                    // The true argument lets this copy overwrite an existing local DeviceID.txt.
                    this.m_rapi.CopyFileFromDevice(this.appPath + @"\DeviceID.txt", this.mDeviePath + @"\DeviceID.txt", true);
                    string text = File.ReadAllText(this.appPath + @"\DeviceID.txt");
                    this.txtPdaDeviceID.Text = text;
                }
                else
                {
                    System.Windows.MessageBox.Show("장치ID를 구해올 수 없습니다.(TimeOut)");
                    return false;
                }
                this.lblWorkPath.Content = " > 작업경로 :" + this.mDeviePath;
                this.lblProcess.Content = " > 진행상태 : ";
                return true;
            }
            catch (Exception exception)
            {
                // Any RAPI or file error is reported and the status label is reset, so the label
                // is not left in the in-progress state.
                System.Windows.MessageBox.Show("장치ID를 구해올 수 없습니다.(TimeOut)" + exception.Message);
                this.lblProcess.Content = " > 진행상태 : ";
                return false;
            }
        }

        /// <summary>
        /// Binds only active registrations. remainCount is computed in SQL from the limit, so a row
        /// with reg_count 3 shows 7 when the limit is 10.
        /// </summary>
        private void Refresh_DataGrid()
        {
            StringBuilder builder = new StringBuilder();

            builder.AppendLine(" SELECT device_id, reg_count, reg_name, " + this.pdaRegistLimitCount + " - reg_count AS remainCount ");
            builder.AppendLine(" FROM pda_regist ");
            builder.AppendLine(" WHERE reg_status = 1");
            DataTable dataTable = GVar.Db.GetDataTable(builder.ToString(), true, false);

            this.dataGrid1.ItemsSource = dataTable;
        }

        /// <summary>
        /// Saves the window settings and then the grid layout on every close.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            GMod.WindowClosingCommon(this, this.m_cfgForm);
            this.dataGrid1.MjSaveLayout();
        }

        /// <summary>
        /// Closes the window if the shared load step or InitControls reports failure.
        /// </summary>
        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!GMod.WindowLoadedCommon(this, this.m_cfgForm))
            {
                base.Close();
            }
            else if (!this.InitControls())
            {
                base.Close();
            }
        }
    }
}
