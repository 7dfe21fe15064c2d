/*
 * Lets a user pick an Excel workbook, read one sheet over OLE DB into a grid, map sheet columns to
 * employee fields through a panel of combo boxes, check a chosen row range, and then insert or
 * update employee records through an EmployeesTable object. Control runs Open, then Refresh
 * (InitExcelSheet lists the sheets, LoadExcelSheet fills the grid and the combo items), then
 * Import (IsValidControl, a confirmation, IsValidExcelData, DataImport). IsValidRange sets
 * m_fromIndex and m_toIndex, 1-based grid rows that every later loop shares. m_dtImport gets one
 * GetNewRow call per grid row in that range, so its row iRow is read as grid row
 * m_fromIndex-1+iRow. Progress and errors go to a log list whose entries can be copied, saved,
 * deleted or used to jump to a grid row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Diagnostics;
using System.Data.OleDb;
using DevExpress.Xpf.Grid;
using Microsoft.Win32;
using MjWpfControls;
using MjLib;
using J3Main.DbObject;
using J3Main.Modules;
using System.IO;
using System.Linq;
using J3Main.Properties;

namespace J3Main
{
    /// <summary>
    /// EmployeesImportUC.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class EmployeesImportUC : MdiChildCommon
    {
        /// <summary>
        /// One entry of the log list. Plain messages leave the Excel fields empty; row-level errors
        /// from the AddLog overload fill them so the entry can point back into the grid.
        /// </summary>
        private class ListViewLog
        {
            public string logDateTime { get; set; }

            public string logMessage { get; set; }

            /// <summary>
            /// Grid row as 1-based text, or empty when the message is not tied to a row.
            /// ExcelCellSelection parses it and ToString uses its emptiness to decide whether to
            /// print a row prefix.
            /// </summary>
            public string logExcelRow { get; set; }

            /// <summary>
            /// AddLog fills this with the combo box label text, the same text as logHeaderCaption,
            /// so the int.TryParse in ExcelCellSelection falls back to column 0 unless that text
            /// happens to be a number.
            /// </summary>
            public string logExcelColumn { get; set; }

            public string logHeaderCaption { get; set; }

            public string logComboBoxLabel { get; set; }

            public override string ToString()
            {
                // Row entries get a "row, caption : " prefix, so an entry for row "5" and caption
                // "성명" prints as "[time] 5, 성명 : message". A null logExcelRow would throw here,
                // which is why AddLog sets it to string.Empty instead of leaving it null.
                string dataInfo = logExcelRow.Equals(string.Empty) ? string.Empty : "" + logExcelRow + ", " + logHeaderCaption + " : ";
                return "[" + logDateTime + "] " + dataInfo + logMessage;
            }
        }

        /// <summary>
        /// Pairs the label shown on screen with the target column name. The label is matched
        /// against Excel header captions to preselect a column and is used in log messages; the
        /// field names the column in m_dtImport and in the employees queries.
        /// </summary>
        private class ComboBoxTag
        {
            public ComboBoxTag(string _label = "", string _field = "")
            {
                this.label = _label;
                this.field = _field;
            }

            public string label { get; set; }

            public string field { get; set; }
        }

        /// <summary>
        /// Chooses the message text in the row-level AddLog overload; the names group errors found
        /// while checking the sheet and errors raised while writing to the database.
        /// </summary>
        private enum ImportErrorType
        {
            DUPLICATION,
            DATA,
            TYPE_CASTING,
            DB_UPDATE,
            DB_INSERT,
            ETC,
            BELONGOFFICES,
        }

        /// <summary>
        /// Address of the help page that btnHelp_Click passes to the browser process.
        /// </summary>
        private string m_helpAddr = "http://help.example/html/millennium/customerfaq.php?uid=201&pg=1&SearchMsw1=";
        /// <summary>
        /// Per-form user configuration, loaded in the constructor and handed to LoadedCommon on
        /// load and ClosingCommon on close.
        /// </summary>
        IConfigManager m_cfgForm;
        /// <summary>
        /// Grid layout configuration, looked up by the form configuration's ID and applied to
        /// dataGridExcel in InitDataGrid.
        /// </summary>
        IConfigManager m_cfgGrid;
        /// <summary>
        /// Employees table object used to build m_dtImport, to validate rows and to insert or
        /// update them.
        /// </summary>
        DbObject.EmployeesTable m_dbObject;
        /// <summary>
        /// Working table of rows to import, built by MakeDataTable, filled by IsValidHidden and
        /// IsValidDataType, matched and written by DataImport.
        /// </summary>
        DataTable m_dtImport;
        /// <summary>
        /// First grid row of the import range, 1-based; loops convert it with m_fromIndex - 1 to a
        /// zero-based grid row index.
        /// </summary>
        int m_fromIndex;
        /// <summary>
        /// Last grid row of the import range, 1-based and inclusive; loops run while the zero-based
        /// index is below it.
        /// </summary>
        int m_toIndex;

        #region 1. Initialize
        /// <summary>
        /// The grid configuration is fetched with the form configuration's ID, so m_cfgForm has to
        /// be loaded before m_cfgGrid.
        /// </summary>
        public EmployeesImportUC()
        {
            InitializeComponent();
            this.m_cfgForm = GMod.GetUserConfig(this.GetType().Name, BizConfigLocation.UserConfig);
            this.m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());
            this.m_dbObject = new EmployeesTable(GVar.Db);
        }

        /// <summary>
        /// If InitControls fails, for example because LoadedCommon rejects the form, the window
        /// closes instead of showing half-set controls.
        /// </summary>
        private void MdiChildCommon_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.InitControls() == false)
            {
                this.Close();
            }
        }

        private void EmployeesImport_ContentRendered(object sender, EventArgs e)
        {
            // Checks the view-or-use permission for this form when its content is first rendered
            // and closes the form if the check returns false.
            if (GVar.Auth.CheckAuth(this.GetType().Name, AuthorityType.VIEW_OR_USE, false, true, true) == false)
            {
                this.Close();
            }

            // InitControls restores the last used path only when that file still exists, so a
            // non-empty box here means a readable earlier choice and the sheet list is loaded at
            // once.
            if (txtPath.Text != "")
            {
                ControlsUtil.PerformClick(btnRefresh);
            }
        }

        private void MdiChildCommon_Closing(object sender, DevExpress.Xpf.Docking.Base.ItemCancelEventArgs e)
        {
            // Saves the form configuration through ClosingCommon when the form closes.
            this.ClosingCommon(this.m_cfgForm);
        }

        /// <summary>
        /// F2 opens a workbook and F5 reloads it, but only with no modifier keys; Handled stops the
        /// key from reaching other controls.
        /// </summary>
        private void MdiChildCommon_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.F2:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(this.btnOpen);
                        e.Handled = true;
                    }
                    break;

                case Key.F5:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(this.btnRefresh);
                        e.Handled = true;
                    }
                    break;
            }
        }
        #endregion

        #region 2. Event
        #region 2-1. Control Event
        private void btnOpen_Click(object sender, RoutedEventArgs e)
        {
            // 파일 오픈
            if (this.OpenFile() == true)
            {
                // A file was chosen and its path saved, so the refresh path reads its sheets and
                // loads the grid.
                ControlsUtil.PerformClick(this.btnRefresh);
            }
        }

        /// <summary>
        /// Reads the sheet list first and then the selected sheet. Either failure calls
        /// ResetControls, which clears the path and grid so no stale data stays mapped, and every
        /// exit puts the arrow cursor back.
        /// </summary>
        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            this.Cursor = Cursors.Wait;

            if (this.InitExcelSheet() == false)
            {
                this.ResetControls();
                this.Cursor = Cursors.Arrow;
                return;
            }

            if (this.LoadExcelSheet() == false)
            {
                this.ResetControls();
            }

            this.Cursor = Cursors.Arrow;
        }

        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            // Opens the help address in Internet Explorer through Process.Start.
            System.Diagnostics.Process.Start("IEXPLORE.EXE", this.m_helpAddr);
        }

        /// <summary>
        /// Import runs in stages and stops at the first failed stage: control checks, a yes/no
        /// confirmation, the sheet data checks, then the database write. Each stage reports its own
        /// problems, and the final message tells the user to look at the log.
        /// </summary>
        private void btnImport_Click(object sender, RoutedEventArgs e)
        {
            bool result = false;
            this.Cursor = Cursors.Wait;

            if (this.IsValidControl() == false)
            {
                this.Cursor = Cursors.Arrow;
                return;
            }

            // The range comes from IsValidRange, which IsValidControl has just run; rows 3 to 10
            // give the question "[3]행부터 [10]행까지 총[8]행", since 10 - 3 + 1 = 8.
            string message = string.Format("[{0}]행부터 [{1}]행까지 총[{2}]행에 가져오기를 실행하겠습니까?", m_fromIndex, m_toIndex, m_toIndex - m_fromIndex + 1);
            MessageBoxResult msgResult = MsgBox.ShowYesNo(message);
            if (msgResult != MessageBoxResult.Yes)
            {
                this.Cursor = Cursors.Arrow;
                return;
            }

            this.AddLog("[자료검사 시작]");
            // IsValidExcelData builds m_dtImport as a side effect, so DataImport below depends on
            // this call having run first.
            result = this.IsValidExcelData();

            if (result == false)
            {
                this.Cursor = Cursors.Arrow;
                this.AddLog("[자료검사 종료]");
                MjLib.MsgBox.ShowInformation("자료검사 중 오류가 발견되었습니다.\n로그를 확인해주십시오.", MjLib.ApplicationDetails.ProductName);
                return;
            }

            this.AddLog("[자료검사 종료]");

            this.AddLog("[가져오기 시작]");
            // DataImport runs only when every check passed, and it may still stop at a database
            // error, leaving earlier rows already written.
            result = this.DataImport();

            if (result == false)
            {
                this.Cursor = Cursors.Arrow;
                this.AddLog("[가져오기 종료]");
                MjLib.MsgBox.ShowInformation("가져오기 중 오류가 발견되었습니다.\n로그를 확인해주십시오.", MjLib.ApplicationDetails.ProductName);
                return;
            }

            this.Cursor = Cursors.Arrow;

            this.AddLog("[가져오기 종료]");
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void txtPath_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Enter in an empty path box opens the file dialog instead of moving on.
            if (this.txtPath.Text == string.Empty && e.Key == Key.Return)
            {
                ControlsUtil.PerformClick(this.btnOpen);
            }

            // With a path present, the key goes to ControlsUtil.MyMoveFocus, and the event is
            // marked handled when that call returns true.
            if (this.txtPath.Text != string.Empty && ControlsUtil.MyMoveFocus(sender, e, true))
            {
                e.Handled = true;
            }
        }

        private void btnPath_Click(object sender, RoutedEventArgs e)
        {
            ControlsUtil.PerformClick(this.btnOpen);
        }

        private void cmbSheet_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignores selections that replace nothing, such as the first pick after InitExcelSheet
            // refills the list, and the null selection left by clearing the list. Moving from one
            // sheet to another reloads the grid here.
            if (e.RemovedItems.Count == 0 || this.cmbSheet == null || this.cmbSheet.SelectedItem == null)
            {
                return;
            }

            if (this.LoadExcelSheet() == false)
            {
                this.ResetControls();
            }
        }

        /// <summary>
        /// The range boxes are editable only while the box is ticked; IsValidRange reads them only
        /// in that case and otherwise imports every row.
        /// </summary>
        private void chkRange_Click(object sender, RoutedEventArgs e)
        {
            if (this.chkRange.IsChecked == true)
            {
                this.txtFrom.IsEnabled = true;
                this.txtTo.IsEnabled = true;
            }
            else
            {
                this.txtFrom.IsEnabled = false;
                this.txtTo.IsEnabled = false;
            }
        }

        private void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            // The buttons act on every log entry (true); the context menu and shortcut keys pass
            // false and act only on the selected entries.
            this.CopyLog(true);
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            this.SaveLog(true);
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            this.DeleteLog(true);
        }

        private void listViewLog_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Return:
                    // Enter jumps the grid to the row named by the selected log entry.
                    this.ExcelCellSelection(this.listViewLog.SelectedItem as ListViewLog);
                    break;

                case Key.A:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.Control)
                    {
                        // Ctrl+A, Ctrl+C and Ctrl+S mirror the context menu; Delete needs no
                        // modifier.
                        this.listViewLog.SelectAll();
                    }
                    break;

                case Key.C:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.Control)
                    {
                        this.CopyLog(false);
                    }
                    break;

                case Key.S:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.Control)
                    {
                        this.SaveLog(false);
                    }
                    break;

                case Key.Delete:
                    this.DeleteLog(false);
                    break;

                default:
                    break;
            }
        }

        private void listViewLog_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The double-clicked element's DataContext is the log entry when the click lands on an
            // item; any other context gives null and is ignored.
            ListViewLog log = ((System.Windows.FrameworkElement)e.OriginalSource).DataContext as ListViewLog;
            if (log != null)
            {
                this.ExcelCellSelection(log);
            }
        }

        private void mnuCopy_Click(object sender, RoutedEventArgs e)
        {
            this.CopyLog(false);
        }

        private void mnuSave_Click(object sender, RoutedEventArgs e)
        {
            this.SaveLog(false);
        }

        private void mnuDelete_Click(object sender, RoutedEventArgs e)
        {
            this.DeleteLog(false);
        }

        private void mnuSelectAll_Click(object sender, RoutedEventArgs e)
        {
            this.listViewLog.SelectAll();
        }

        private void btnCompare_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The handlers from here on only show fixed usage hints. Several of them state rules
            // enforced later: the name must be mapped, the compare key must be unique, office,
            // storehouse and department codes must already exist, and the hidden flag must be 0, 1
            // or its Korean word.
            MjLib.MsgBox.ShowInformation("동일 데이터 발견시\n\n건너뛰기 선택시 발견된 데이터를 제외하고 추가됩니다.\n덮어쓰기 선택시 발견된 데이터만 수정되고\n발견되지 않은 데이터는 추가됩니다.", MjLib.ApplicationDetails.ProductName);
        }

        private void btnName_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            MjLib.MsgBox.ShowInformation("성명 입력 방법\n\n성명은 필수입니다. 해당하는 엑셀의 칼럼을 선택해주십시오.", MjLib.ApplicationDetails.ProductName);
        }

        private void btnCode_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            MjLib.MsgBox.ShowInformation("코드 입력 방법\n\n코드는 중복되지 않은 유일한 값을 가져야입니다.", MjLib.ApplicationDetails.ProductName);
        }

        private void btnOcode_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            MjLib.MsgBox.ShowInformation("사업장코드 입력 방법\n\n먼저 사업장관리에서 등록하신 후 등록된 사업장코드를 정확하게 입력해주십시오.", MjLib.ApplicationDetails.ProductName);
        }

        private void btnScode_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            MjLib.MsgBox.ShowInformation("창고코드 입력 방법\n\n먼저 창고관리에서 등록하신 후 등록된 창고코드를 정확하게 입력해주십시오.", MjLib.ApplicationDetails.ProductName);
        }

        private void btnDcode_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            MjLib.MsgBox.ShowInformation("부서코드 입력 방법\n\n먼저 부서관리에서 등록하신 후 등록된 부서코드를 정확하게 입력해주십시오.", MjLib.ApplicationDetails.ProductName);
        }

        private void btnSsn_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            MjLib.MsgBox.ShowInformation("주민등록번호 입력 방법\n\n주민등록번호는 중복되지 않은 유일한 값을 가져야입니다.", MjLib.ApplicationDetails.ProductName);
        }

        private void btnAuthGroupCode_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            MjLib.MsgBox.ShowInformation("권한그룹코드 입력 방법\n\n먼저 사용자권한관리-권한그룹관리에서 등록하신 후 등록된 권한그룹코드를 정확하게 입력해주십시오.", MjLib.ApplicationDetails.ProductName);
        }

        private void btnHidden_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            MjLib.MsgBox.ShowInformation("자료숨김 입력 방법\n\n[ 0 ] 표시\n[ 1 ] 숨김\n\n괄호안의 숫자에 해당하는 코드 또는 한글로 자료숨김 여부를 정확하게 입력해주십시오.", MjLib.ApplicationDetails.ProductName);
        }
        #endregion

        /// <summary>
        /// Runs once on load. It applies the saved form settings, styles the grid, tags the field
        /// combo boxes and restores the last workbook path. Only a LoadedCommon failure makes it
        /// return false.
        /// </summary>
        private bool InitControls()
        {
            if (this.LoadedCommon(this.m_cfgForm) == false)
            {
                return false;
            }

            this.InitDataGrid();

            this.InitComboBox();

            // 이전에 사용했던 경로 보여주기
            string path = Settings.Default.ImportExcelPath_Employee;
            // A path saved from an earlier session is shown only if the file still exists;
            // otherwise the setting is cleared and saved so a stale path is not offered again.
            if (System.IO.File.Exists(path) == true)
            {
                this.txtPath.Text = path;
            }
            else
            {
                Settings.Default.ImportExcelPath_Employee = string.Empty;
                Settings.Default.Save();
            }

            return true;
        }

        private void InitDataGrid()
        {
            // Applies the grid configuration from m_cfgGrid to the Excel preview grid.
            this.dataGridExcel.SetMjStyle(this.m_cfgGrid, this);
        }

        /// <summary>
        /// Every field combo box gets a tag holding its label text, used to match an Excel header
        /// of the same text, and its target column name. IsValidDataType and IsValidInput look
        /// columns up by that field text, so each field has to name a column of m_dtImport.
        /// </summary>
        private bool InitComboBox()
        {
            try
            {
                cmbName.Tag = new ComboBoxTag(this.lblName.Content.ToString(), "name");
                cmbCode.Tag = new ComboBoxTag(this.lblCode.Content.ToString(), "code");
                cmbEmplNo.Tag = new ComboBoxTag(this.lblEmplNo.Content.ToString(), "empl_no");
                cmbOcode.Tag = new ComboBoxTag(this.lblOcode.Content.ToString(), "ocode");
                cmbScode.Tag = new ComboBoxTag(this.lblScode.Content.ToString(), "scode");
                cmbDcode.Tag = new ComboBoxTag(this.lblDcode.Content.ToString(), "deptcode");
                cmbJoindate.Tag = new ComboBoxTag(this.lblJoindate.Content.ToString(), "joindate");
                cmbReioindate.Tag = new ComboBoxTag(this.lblReioindate.Content.ToString(), "rejoindate");
                cmbLeavedate.Tag = new ComboBoxTag(this.lblLeavedate.Content.ToString(), "leavedate");
                cmbSsn.Tag = new ComboBoxTag(this.lblSsn.Content.ToString(), "ssn");
                cmbEmail.Tag = new ComboBoxTag(this.lblEmail.Content.ToString(), "email");
                cmbTelno.Tag = new ComboBoxTag(this.lblTelno.Content.ToString(), "telno");
                cmbHpno.Tag = new ComboBoxTag(this.lblHpno.Content.ToString(), "hpno");
                cmbZipcode.Tag = new ComboBoxTag(this.lblZipcode.Content.ToString(), "zipcode");
                cmbAddrD.Tag = new ComboBoxTag(this.lblAddrD.Content.ToString(), "addr_d");
                cmbAddrM.Tag = new ComboBoxTag(this.lblAddrM.Content.ToString(), "addr_m");
                cmbRemarks.Tag = new ComboBoxTag(this.lblRemarks.Content.ToString(), "remarks");
                cmbLoginId.Tag = new ComboBoxTag(this.lblLoginId.Content.ToString(), "login_id");
                cmbAuthGroupCode.Tag = new ComboBoxTag(this.lblAuthGroupCode.Content.ToString(), "auth_group_code");
                cmbHidden.Tag = new ComboBoxTag(this.lblHidden.Content.ToString(), "hidden");
            }
            catch (Exception ex)
            {
                MjLib.MsgBox.ShowInformation(ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Shows an Excel file dialog that starts in the folder of the last used workbook, or on
        /// the desktop if none was saved. On success it puts the chosen path into txtPath and saves
        /// it in the settings.
        /// </summary>
        private bool OpenFile()
        {
            string path = string.Empty;

            try
            {
                OpenFileDialog dlgOpen = new OpenFileDialog();

                // 이전에 사용했던 경로 보여주기
                path = Settings.Default.ImportExcelPath_Employee;
                // An empty setting starts on the desktop and an existing file starts in its
                // folder. A stale path is cleared from the settings and the dialog keeps its own
                // default folder.
                if (path == "")
                {
                    dlgOpen.InitialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
                }
                else if (System.IO.File.Exists(path) == true)
                {
                    dlgOpen.InitialDirectory = System.IO.Path.GetDirectoryName(path);
                }
                else
                {
                    Settings.Default.ImportExcelPath_Employee = string.Empty;
                    Settings.Default.Save();
                }

                dlgOpen.DefaultExt = ".xls";
                dlgOpen.Filter = "Excel file|*.xls;*.xlsx";
                bool? result = dlgOpen.ShowDialog();
                if (result != true)
                {
                    return false;
                }

                // Guards against a name typed into the dialog that does not resolve to an existing
                // file.
                if (System.IO.File.Exists(dlgOpen.FileName) == false)
                {
                    MjLib.MsgBox.ShowInformation("파일을 찾을 수 없습니다.");
                    return false;
                }

                this.txtPath.Text = dlgOpen.FileName;

                // 경로 저장
                if (txtPath.Text != "" || txtPath.Text != string.Empty)
                {
                    Settings.Default.ImportExcelPath_Employee = this.txtPath.Text;
                    Settings.Default.Save();
                }
            }
            catch (Exception ex)
            {
                // Any failure while showing the dialog or saving settings also clears the form
                // through ResetControls.
                MjLib.MsgBox.ShowInformation(ex.Message);
                this.ResetControls();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Clears the path, the sheet list, the grid and every field mapping, so later steps cannot
        /// run against a half-loaded workbook. It then logs that the user has to start over.
        /// </summary>
        private void ResetControls()
        {
            this.txtPath.Text = string.Empty;

            this.cmbSheet.Items.Clear();

            this.dataGridExcel.ItemsSource = null;

            foreach (MjComboBox cmb in ControlsUtil.FindVisualChildren<MjComboBox>(this.fieldComboBoxes))
            {
                cmb.ItemsSource = null;
            }

            this.RefreshDataCount();

            this.AddLog("[컨트롤 초기화] 새로 작업을 시작해주십시오.");
        }

        /// <summary>
        /// Builds an ACE OLE DB 12.0 connection string for an Excel 12.0 workbook, taking the file
        /// path from txtPath.Text.
        /// </summary>
        private string SetConnectString(string _path)
        {
            return string.Format(@"Provider=Microsoft.ACE.OLEDB.12.0; Extended Properties = Excel 12.0;Data Source = {0};", this.txtPath.Text);
        }

        /// <summary>
        /// Opens the workbook, lists its sheets in cmbSheet and selects one; it does not load any
        /// rows.
        /// </summary>
        private bool InitExcelSheet()
        {
            try
            {
                if (this.txtPath.Text == null || this.txtPath.Text == string.Empty || System.IO.File.Exists(this.txtPath.Text) == false)
                {
                    MjLib.MsgBox.ShowInformation("해당 엑셀파일을 찾을 수 없습니다.");
                    return false;
                }

                // 엑셀 연결 문자열 생성
                string connectString = GMod.GetExcelConnectString(this.txtPath.Text);

                OleDbConnection conn = new OleDbConnection(connectString);
                conn.Open();

                // The provider reports each sheet as a schema table whose TABLE_NAME carries a
                // trailing $ and sometimes quotes.
                DataTable dt = conn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, null);
                if (dt == null)
                {
                    conn.Close();
                    MjLib.MsgBox.ShowInformation("시트정보를 가져올 수 없습니다.");
                    return false;
                }

                this.cmbSheet.Items.Clear();

                int i;
                string sheetName;
                for (i = 0; i < dt.Rows.Count; i++)
                {
                    // Strips $ and quotes so the name can be put back into a SELECT later; "'직원
                    // 명단$'" becomes "직원 명단".
                    sheetName = dt.Rows[i]["TABLE_NAME"].ToString().Replace("$", "");
                    sheetName = sheetName.Replace("'", "").Trim();
                    // Skips Excel's hidden _FilterDatabase ranges, which appear as tables when a
                    // sheet uses an autofilter.
                    if (sheetName.Contains("_FilterDatabase") == false)
                    {
                        this.cmbSheet.Items.Add(sheetName);
                    }
                }

                // Starts on the first sheet but switches to a sheet named "직원" (employees) if one
                // exists; with several matches the last one wins.
                this.cmbSheet.SelectedIndex = 0;
                for (i = 0; i < this.cmbSheet.Items.Count; i++)
                {
                    if (this.cmbSheet.Items[i].ToString() == "직원")
                    {
                        this.cmbSheet.SelectedIndex = i;
                    }
                }

                conn.Close();
            }
            catch (Exception ex)
            {
                MjLib.MsgBox.ShowInformation(ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads every row of the selected sheet into a DataTable, drops empty columns, binds the
        /// table to the grid and rebuilds the field combo items from the grid columns.
        /// </summary>
        private bool LoadExcelSheet()
        {
            try
            {
                if (this.IsValidExcelFile() == false)
                {
                    return false;
                }

                // 엑셀 연결 문자열 생성
                string connectString = GMod.GetExcelConnectString(this.txtPath.Text);
                DataTable dt = new DataTable();
                using (OleDbConnection conn = new OleDbConnection(connectString))
                {
                    conn.Open();

                    // The name given by InitExcelSheet gets its $ back and is bracketed, so a
                    // sheet "직원" is read with SELECT * FROM [직원$]; column names come from the
                    // provider's reading of the sheet.
                    using (OleDbCommand command = new OleDbCommand($@"SELECT * FROM [{this.cmbSheet.SelectedItem.ToString()}$]", conn))
                    using (OleDbDataAdapter adap = new OleDbDataAdapter())
                    {
                        adap.SelectCommand = command;
                        adap.Fill(dt);
                    }
                }

                // Columns with no text in any row are dropped before binding, so they are not
                // offered in the field combo boxes.
                this.EmptyColumnDel(dt);
                this.dataGridExcel.ItemsSource = dt;

                this.RefreshDataCount();
                // Runs after the grid is bound because the combo items are built from
                // dataGridExcel.Columns.
                this.FillComboBoxItems();

                string message = $"[{this.cmbSheet.SelectedItem.ToString()}] 시트를 가져왔습니다.";
                this.AddLog(message);
            }
            catch (Exception ex)
            {
                MjLib.MsgBox.ShowInformation(ex.Message);
                return false;
            }

            return true;
        }

        private void EmptyColumnDel(DataTable dt)
        {
            bool hasText = true;

            for (int col = 0; col < dt.Columns.Count; col++)
            {
                // A column is removed only if every cell is empty text. col-- re-checks the same
                // index because RemoveAt shifts later columns left. With no rows, hasText stays true
                // and nothing is removed.
                for (int row = 0; row < dt.Rows.Count; row++)
                {
                    hasText = false;
                    // DBNull and null-free empty cells both give "" from ToString, so missing
                    // cells count as empty; a cell of only spaces counts as text.
                    if (dt.Rows[row][col].ToString() != "")
                    {
                        hasText = true;
                        break;
                    }
                }

                if (hasText == false)
                {
                    dt.Columns.RemoveAt(col);
                    col--;
                }
            }
        }

        /// <summary>
        /// Shows the grid's visible row count with thousands separators, so 1234 rows show as
        /// "1,234"; the same count bounds the import range.
        /// </summary>
        private void RefreshDataCount()
        {
            if (this.dataGridExcel == null)
            {
                return;
            }

            this.txtDataCnt.Text = this.dataGridExcel.VisibleRowCount.ToString("#,##0");
        }

        /// <summary>
        /// Builds one shared list of (column index, header caption) pairs for all field combo
        /// boxes. Key 0 is "*", meaning not mapped, so grid column 0 gets no entry of its own and
        /// keys equal grid column indexes from 1 upward.
        /// </summary>
        private void FillComboBoxItems()
        {
            List<KeyValuePair<int, string>> items = new List<KeyValuePair<int, string>>();
            items.Add(new KeyValuePair<int, string>(0, "*"));
            for (int i = 1; i < this.dataGridExcel.Columns.Count; i++)
            {
                items.Add(new KeyValuePair<int, string>(i, this.dataGridExcel.Columns[i].HeaderCaption.ToString()));
            }

            foreach (MjComboBox cmb in ControlsUtil.FindVisualChildren<MjComboBox>(this.fieldComboBoxes))
            {
                cmb.ItemsSource = items;
                // SelectedValue becomes the key, which the checks cast to int to pick the grid
                // column for a field.
                cmb.SelectedValuePath = "Key";
                cmb.DisplayMemberPath = "Value";

                this.SelectComboBoxItem(cmb);
            }
        }

        /// <summary>
        /// Preselects the column whose header caption equals the combo's tag label, or "*" when
        /// none does.
        /// </summary>
        private void SelectComboBoxItem(System.Windows.Controls.ComboBox _cmb)
        {
            if (_cmb == null || _cmb.Tag == null)
            {
                return;
            }

            for (int i = 0; i < _cmb.Items.Count; i++)
            {
                // KeyValuePair.ToString gives "[3, 성명]"; splitting on the comma and dropping the
                // trailing bracket leaves "성명". A caption that contains a comma keeps only the
                // text before that comma here.
                string[] items = _cmb.Items[i].ToString().Split(',');
                items[1] = items[1].Substring(0, items[1].Length - 1).Trim();

                if (items[1].Equals(((ComboBoxTag)_cmb.Tag).label))
                {
                    _cmb.SelectedIndex = i;
                    return;
                }
            }

            // No header matched the label, so the field stays unmapped ("*").
            _cmb.SelectedIndex = 0;
        }

        /// <summary>
        /// Adds a general message with no row, so ToString prints no row prefix and
        /// ExcelCellSelection ignores the entry.
        /// </summary>
        private void AddLog(string _message)
        {
            try
            {
                ListViewLog log = new ListViewLog();
                log.logDateTime = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                log.logMessage = _message;
                log.logExcelRow = string.Empty;
                log.logExcelColumn = string.Empty;
                log.logHeaderCaption = string.Empty;
                log.logComboBoxLabel = string.Empty;

                this.listViewLog.Items.Add(log);
                // Scrolls to the newest entry so the latest message stays in view.
                this.listViewLog.ScrollIntoView(this.listViewLog.Items[this.listViewLog.Items.Count - 1]);
            }
            catch (Exception ex)
            {
                MjLib.MsgBox.ShowInformation(ex.Message);
            }
        }

        /// <summary>
        /// Adds a row-level error. _rowIndex is the zero-based grid index and is stored plus one;
        /// _cmb supplies the field label. DUPLICATION and TYPE_CASTING read the label without a
        /// null check, so callers pass a combo for them, and any exception is shown in a message
        /// box instead of being thrown.
        /// </summary>
        private void AddLog(ImportErrorType _type, int _rowIndex, MjComboBox _cmb = null, string _msg = "")
        {
            try
            {
                string message = string.Empty;
                switch (_type)
                {
                    case ImportErrorType.DUPLICATION:
                        message = string.Format("[자료검사 오류] 엑셀의 {0}이(가) 중복되어 있습니다.", ((ComboBoxTag)_cmb.Tag).label);
                        break;

                    // DATA works with or without a combo and adds any extra text, such as the
                    // table object's validation message, on a new line.
                    case ImportErrorType.DATA:
                        if (_cmb != null)
                        {
                            message = string.Format("[자료검사 오류] 유효하지 않은 {0}입니다.", ((ComboBoxTag)_cmb.Tag).label);
                        }
                        else
                        {
                            message = "[자료검사 오류] 유효하지 않습니다.";
                        }
                        if (_msg != null && _msg != "")
                        {
                            message += string.Format("\n{0}", _msg);
                        }
                        break;

                    case ImportErrorType.TYPE_CASTING:
                        message = string.Format("[자료검사 오류] {0} 자료형이 맞지 않습니다.", ((ComboBoxTag)_cmb.Tag).label);
                        break;

                    case ImportErrorType.DB_UPDATE:
                        message = "[가져오기 오류] 데이터베이스 업데이트 중 오류가 발생하였습니다.";
                        break;

                    case ImportErrorType.DB_INSERT:
                        message = "[가져오기 오류] 데이터베이스 추가 중 오류가 발생하였습니다.";
                        break;

                    // ETC logs the caller's text unchanged.
                    case ImportErrorType.ETC:
                        message = _msg;
                        break;

                    case ImportErrorType.BELONGOFFICES:
                        message = "[자료검사 오류] 사업장에 소속된 창고가 아닙니다.";
                        break;
                }

                ListViewLog log = new ListViewLog();
                log.logDateTime = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                log.logMessage = message;
                // A zero-based index 4 is stored as "5", the row number that ExcelCellSelection
                // later turns back into row handle 4.
                log.logExcelRow = (_rowIndex + 1).ToString();
                // All three label fields get the same combo label; ToString shows it as the
                // caption.
                log.logExcelColumn = _cmb == null ? string.Empty : ((ComboBoxTag)_cmb.Tag).label;
                log.logHeaderCaption = _cmb == null ? string.Empty : ((ComboBoxTag)_cmb.Tag).label;
                log.logComboBoxLabel = _cmb == null ? string.Empty : ((ComboBoxTag)_cmb.Tag).label;
                this.listViewLog.Items.Add(log);
                this.listViewLog.ScrollIntoView(this.listViewLog.Items[this.listViewLog.Items.Count - 1]);
            }
            catch (Exception ex)
            {
                MjLib.MsgBox.ShowInformation(ex.Message);
            }
        }

        /// <summary>
        /// Puts the log text on the clipboard, one ToString line per entry, taking all entries or
        /// only the selected ones; an empty log leaves the clipboard as it was.
        /// </summary>
        private void CopyLog(bool _isSelectAll)
        {
            try
            {
                if (this.listViewLog.Items.Count < 1)
                {
                    return;
                }

                StringBuilder sb = new StringBuilder();

                if (_isSelectAll == true)
                {
                    foreach (ListViewLog log in this.listViewLog.Items)
                    {
                        sb.AppendLine(log.ToString());
                    }
                }
                else
                {
                    foreach (ListViewLog log in this.listViewLog.SelectedItems)
                    {
                        sb.AppendLine(log.ToString());
                    }
                }

                // Replaces the clipboard contents with the collected lines.
                Clipboard.SetText(sb.ToString());
            }
            catch (Exception ex)
            {
                MjLib.MsgBox.ShowInformation(ex.Message);
            }
        }

        /// <summary>
        /// Writes all or the selected log entries to a text file chosen in a save dialog that
        /// starts on the desktop; an empty log or a cancelled dialog writes nothing.
        /// </summary>
        private void SaveLog(bool _isSelectAll)
        {
            try
            {
                if (this.listViewLog.Items.Count < 1)
                {
                    return;
                }

                Microsoft.Win32.SaveFileDialog dlgSave = new Microsoft.Win32.SaveFileDialog();
                dlgSave.InitialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
                dlgSave.Title = "작업내역 저장";
                dlgSave.DefaultExt = ".txt";
                dlgSave.Filter = "Text (*.txt)|*.txt;";
                bool? result = dlgSave.ShowDialog();
                if (result != true)
                {
                    return;
                }

                // The second argument opens in append mode, so saving to an existing file adds the
                // lines after its current content, encoded as UTF-8.
                StreamWriter sw = new StreamWriter(dlgSave.FileName, true, Encoding.UTF8);

                if (_isSelectAll == true)
                {
                    foreach (ListViewLog log in this.listViewLog.Items)
                    {
                        sw.WriteLine(log.ToString());
                    }
                }
                else
                {
                    foreach (ListViewLog log in this.listViewLog.SelectedItems)
                    {
                        sw.WriteLine(log.ToString());
                    }
                }

                sw.Close();
            }
            catch (Exception ex)
            {
                MjLib.MsgBox.ShowInformation(ex.Message);
            }
        }

        /// <summary>
        /// Deletes all or the selected log entries after a yes/no confirmation whose text depends
        /// on _isSelectAll.
        /// </summary>
        private void DeleteLog(bool _isSelectAll)
        {
            try
            {
                if (this.listViewLog.Items.Count < 1)
                {
                    return;
                }

                string message = _isSelectAll ? "작업내역 전체를 삭제하시겠습니까?" : "선택한 작업내역을 삭제 하시겠습니다?";
                MessageBoxResult result = MsgBox.ShowYesNo(message);
                if (result != MessageBoxResult.Yes)
                {
                    return;
                }

                if (_isSelectAll == true)
                {
                    this.listViewLog.Items.Clear();
                }
                else
                {
                    // Copies the selection to an array first, because removing an item from Items
                    // also changes SelectedItems while it is being looped over.
                    object[] items = this.listViewLog.SelectedItems.Cast<object>().ToArray();
                    foreach (object log in items)
                    {
                        this.listViewLog.Items.Remove(log);
                    }
                }
            }
            catch (Exception ex)
            {
                MjLib.MsgBox.ShowInformation(ex.Message);
            }
        }

        /// <summary>
        /// Moves the grid focus to the row and column recorded in a log entry.
        /// </summary>
        private void ExcelCellSelection(ListViewLog _log)
        {
            try
            {
                // General messages have no row and nothing to jump to.
                if (_log.logExcelRow == string.Empty)
                {
                    return;
                }

                int row;
                if (int.TryParse(_log.logExcelRow, out row) == false)
                {
                    return;
                }

                int col;
                // A column text that does not parse leaves the column at 0.
                if (int.TryParse(_log.logExcelColumn, out col) == false)
                {
                    col = 0;
                }

                // Rows up to VisibleRowCount are accepted; the stored row is 1-based, so "5"
                // focuses row handle 4.
                if (row > this.dataGridExcel.VisibleRowCount || col > this.dataGridExcel.Columns.Count)
                {
                    return;
                }

                this.dataGridExcel.View.FocusedRowHandle = Convert.ToInt32(row - 1);
                this.dataGridExcel.CurrentColumn = this.dataGridExcel.Columns[col];
            }
            catch (Exception ex)
            {
                MjLib.MsgBox.ShowInformation(ex.Message);
            }
        }

        /// <summary>
        /// Checks run in a fixed order and stop at the first failure: file and sheet, range (which
        /// also sets m_fromIndex and m_toIndex), compare key mapping, then the name mapping. Each
        /// check shows its own message box.
        /// </summary>
        private bool IsValidControl()
        {
            if (this.IsValidExcelFile() == false)
            {
                return false;
            }

            if (this.IsValidRange() == false)
            {
                return false;
            }

            if (this.IsValidCompareComboBox() == false)
            {
                return false;
            }

            if (this.IsValidBaseComboBox() == false)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Needs an existing file in txtPath and a selected sheet; LoadExcelSheet and
        /// IsValidControl both use it before touching the workbook.
        /// </summary>
        private bool IsValidExcelFile()
        {
            if (this.txtPath.Text == null || this.txtPath.Text == string.Empty || System.IO.File.Exists(this.txtPath.Text) == false)
            {
                MjLib.MsgBox.ShowInformation("해당 엑셀파일을 찾을 수 없습니다.");
                return false;
            }

            if (this.cmbSheet == null || this.cmbSheet.SelectedItem == null)
            {
                MjLib.MsgBox.ShowInformation("엑셀시트 정보를 가져올 수 없습니다.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sets the 1-based inclusive range. Ticked: from 3 and to 10 on a 20-row grid pass, while
        /// from 0, from 25 or from 12 with to 10 fail. Unticked: 1 to VisibleRowCount, which gives
        /// 1 to 0 on an empty grid, so the row loops do nothing.
        /// </summary>
        private bool IsValidRange()
        {
            if (this.chkRange.IsChecked == true)
            {
                m_fromIndex = (int)this.txtFrom.Value;
                m_toIndex = (int)this.txtTo.Value;

                if (m_fromIndex < 1 || m_fromIndex > this.dataGridExcel.VisibleRowCount)
                {
                    MjLib.MsgBox.ShowInformation("시작범위 지정 오류입니다.");
                    return false;
                }

                if (m_toIndex < 1 || m_toIndex > this.dataGridExcel.VisibleRowCount)
                {
                    MjLib.MsgBox.ShowInformation("종료범위 지정 오류입니다.");
                    return false;
                }

                if (m_fromIndex > m_toIndex)
                {
                    MjLib.MsgBox.ShowInformation("시작범위가 종료범위보다 큽니다.");
                    return false;
                }
            }
            else
            {
                m_fromIndex = 1;
                m_toIndex = dataGridExcel.VisibleRowCount;
            }

            return true;
        }

        /// <summary>
        /// cmbCompare index 0 compares on code, 1 on name and 2 on resident number; the chosen key
        /// field must be mapped to a column because DataImport looks existing employees up by it.
        /// </summary>
        private bool IsValidCompareComboBox()
        {
            switch (this.cmbCompare.SelectedIndex)
            {
                case 0:

                    if (this.cmbCode.SelectedIndex == 0)
                    {
                        MjLib.MsgBox.ShowInformation("코드 콤보박스가 * 로 선택되어 동일 코드를 비교할 수 없습니다.");
                        return false;
                    }
                    break;

                case 1:
                    if (this.cmbName.SelectedIndex == 0)
                    {
                        MjLib.MsgBox.ShowInformation("성명 콤보박스가 * 로 선택되어 동일 성명을 비교할 수 없습니다.");
                        return false;
                    }
                    break;

                case 2:
                    if (this.cmbSsn.SelectedIndex == 0)
                    {
                        MjLib.MsgBox.ShowInformation("주민등록번호 콤보박스가 * 로 선택되어 동일 주민등록번호를 비교할 수 없습니다.");
                        return false;
                    }
                    break;
            }

            // Once a code column is mapped, the comparison must be on code; mapping code while
            // comparing on name or resident number is refused.
            if (cmbCode.SelectedIndex > 0)
            {
                if (cmbCompare.SelectedIndex != 0)
                {
                    MjLib.MsgBox.ShowInformation("기본 정보 - 코드의 항목을 [*]이 아닌 항목을 선택하시면\n비교 조건을 동일 [코드] 발견시로 변경해주십시오.");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Name is the only field that must always be mapped.
        /// </summary>
        private bool IsValidBaseComboBox()
        {
            if (this.cmbName.SelectedIndex == 0)
            {
                MjLib.MsgBox.ShowInformation("성명은 필수 입니다.\n\n[ * ]이 아닌 다른 필드를 선택해주십시오.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Stages 1 and 2 stop at once, since later checks need m_dtImport and a name on every row.
        /// Stages 3 to 6 all run so the log collects every error before false is returned. The
        /// hidden check in stage 5 writes converted codes into m_dtImport, which stage 6 then reads
        /// for the hidden field.
        /// </summary>
        private bool IsValidExcelData()
        {
            this.AddLog("[자료검사 시작]");

            #region 1. Make DataTable
            if (this.MakeDataTable() == false)
            {
                return false;
            }
            #endregion

            #region  2. Valid Base Data
            if (this.IsValidBaseData() == false)
            {
                return false;
            }
            #endregion

            bool result = true;

            #region 3. Valid Compare Data
            if (this.IsValidCompareData() == false)
            {
                result = false;
            }
            #endregion

            #region 4. Valid Foreign Key
            if (this.IsValidForeignKeyData() == false)
            {
                result = false;
            }
            #endregion

            #region 5. Valid Etc Data
            if (this.IsValidEtcData() == false)
            {
                result = false;
            }
            #endregion

            #region 6. Data Type Check
            if (this.IsValidDataType() == false)
            {
                result = false;
            }
            #endregion

            this.AddLog("[자료검사 종료]");
            return result;
        }

        /// <summary>
        /// Fills m_dtImport through LoadDataTable and then calls GetNewRow once per grid row in the
        /// range, so rows 3 to 10 give eight calls. Later steps index m_dtImport.Rows from 0 and
        /// treat row iRow as grid row m_fromIndex-1+iRow.
        /// </summary>
        private bool MakeDataTable()
        {
            if (this.m_dbObject.LoadDataTable(out m_dtImport, "-1") == false)
            {
                return false;
            }

            for (int i = m_fromIndex; i <= m_toIndex; i++)
            {
                this.m_dbObject.GetNewRow(m_dtImport);
            }

            return true;
        }

        /// <summary>
        /// Every row in range must have a name that is not blank after trimming trailing spaces;
        /// blank names are logged with the DUPLICATION message type.
        /// </summary>
        private bool IsValidBaseData()
        {
            bool result = true;

            int startRow = m_fromIndex - 1;

            for (int iRow = startRow; iRow < m_toIndex; iRow++)
            {
                // The zero-based loop from m_fromIndex-1 to below m_toIndex covers the inclusive
                // 1-based range; rows 3 to 10 read grid indexes 2 to 9.
                string value = this.dataGridExcel.GetCellValue(iRow, this.dataGridExcel.Columns[(int)this.cmbName.SelectedValue]).ToString();
                if (value.TrimEnd().Equals(string.Empty))
                {
                    result = false;
                    this.AddLog(ImportErrorType.DUPLICATION, iRow, this.cmbName);
                }
            }

            return result;
        }

        /// <summary>
        /// Checks the chosen compare key column inside the range: a blank value or a value already
        /// seen is logged. Values A, B, A flag only the third row, because the first A stays in the
        /// list.
        /// </summary>
        private bool IsValidCompareData()
        {
            bool result = true;

            MjComboBox cmb = null;
            switch (this.cmbCompare.SelectedIndex)
            {
                case 0:
                    cmb = this.cmbCode;
                    break;

                case 1:
                    cmb = this.cmbName;
                    break;

                case 2:
                    cmb = this.cmbSsn;
                    break;
            }

            List<string> fList = new List<string>();

            int startRow = m_fromIndex - 1;

            for (int iRow = startRow; iRow < m_toIndex; iRow++)
            {
                string value = this.dataGridExcel.GetCellValue(iRow, this.dataGridExcel.Columns[(int)cmb.SelectedValue]).ToString();

                // Only the blank test trims; repeats are exact string matches, so "A" and "A "
                // count as different keys.
                if (value.TrimEnd().Equals(string.Empty) || fList.Contains(value) == true)
                {
                    result = false;
                    this.AddLog(ImportErrorType.DUPLICATION, iRow, cmb);
                }
                else
                {
                    fList.Add(value);
                }
            }

            return result;
        }

        /// <summary>
        /// For each mapped office, storehouse or department combo, checks its column against the
        /// codes stored in the matching table and collects errors for every row rather than
        /// stopping at the first.
        /// </summary>
        private bool IsValidForeignKeyData()
        {
            bool result = true;

            foreach (MjComboBox cmb in ControlsUtil.FindVisualChildren<MjComboBox>(this.fieldComboBoxes))
            {
                if (cmb.SelectedIndex == 0)
                {
                    continue;
                }

                switch (((ComboBoxTag)cmb.Tag).field)
                {
                    case "ocode":
                        #region Office (offices)
                        if (this.ForeignKeyCheck(this.cmbOcode, "code", "offices") == false)
                        {
                            result = false;
                        }
                        #endregion

                        break;

                    case "scode":
                        #region Storehouse (storehouses)
                        if (this.ForeignKeyCheck(this.cmbScode, "code", "storehouses") == false)
                        {
                            result = false;
                        }
                        #endregion

                        break;

                    case "deptcode":
                        #region department (depart)
                        if (this.ForeignKeyCheck(this.cmbDcode, "code", "depart") == false)
                        {
                            result = false;
                        }
                        #endregion

                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// Loads every _selectField value of _table as text, then logs each range row whose mapped
        /// cell text is not in that list. The match is on the string forms, so a blank cell passes
        /// only if the table has a blank value. The query text comes from the constant arguments
        /// passed in this file.
        /// </summary>
        private bool ForeignKeyCheck(MjComboBox _cmb, string _selectField, string _table)
        {
            bool result = true;

            string query = $"SELECT {_selectField} FROM {_table}";
            DataTable dt = GVar.Db.GetDataTable(query);

            List<string> fList = new List<string>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                string value = dt.Rows[i][_selectField].ToString();
                fList.Add(value);
            }

            int startRow = m_fromIndex - 1;

            for (int iRow = startRow; iRow < m_toIndex; iRow++)
            {
                string value = dataGridExcel.GetCellValue(iRow, dataGridExcel.Columns[(int)_cmb.SelectedValue]).ToString();

                if (fList.Contains(value) == false)
                {
                    result = false;
                    AddLog(ImportErrorType.DATA, iRow, _cmb);
                }
            }

            return result;
        }

        /// <summary>
        /// Runs the extra per-field rules; among the shown fields only the hidden flag has one.
        /// </summary>
        private bool IsValidEtcData()
        {
            bool result = true;

            foreach (MjComboBox cmb in ControlsUtil.FindVisualChildren<MjComboBox>(this.fieldComboBoxes))
            {
                if (cmb.SelectedIndex == 0)
                {
                    continue;
                }

                string field = ((ComboBoxTag)cmb.Tag).field;
                if (field.Equals("hidden"))
                {
                    if (IsValidHidden() == false)
                    {
                        result = false;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Accepts 0 or 1, or the words "표시" (show, 0) and "숨김" (hide, 1), and writes the resulting
        /// code into the matching m_dtImport row. "숨김" stores 1, while "2" or any other word is
        /// logged as invalid data.
        /// </summary>
        private bool IsValidHidden()
        {
            bool result = true;
            int startRow = m_fromIndex - 1;

            for (int rowIndex = startRow, iRow = 0; rowIndex < m_toIndex; rowIndex++, iRow++)
            {
                bool isValid = true;

                string value = this.dataGridExcel.GetCellValue(rowIndex, this.dataGridExcel.Columns[(int)this.cmbHidden.SelectedValue]).ToString();

                int outCode;
                // int.TryParse accepts surrounding spaces and a sign, so " 1" passes and "-1"
                // parses but falls outside 0 to 1.
                bool isNumber = int.TryParse(value, out outCode);
                if (isNumber == true)
                {
                    if (outCode < 0 || outCode > 1) { isValid = false; }
                }
                else if (value.Equals("표시"))
                {
                    outCode = 0;
                }
                else if (value.Equals("숨김"))
                {
                    outCode = 1;
                }
                else
                {
                    isValid = false;
                }

                if (isValid == false)
                {
                    result = false;
                    this.AddLog(ImportErrorType.DATA, rowIndex, cmbHidden);
                }
                else
                {
                    m_dtImport.Rows[iRow]["hidden"] = outCode;
                }
            }

            return result;
        }

        /// <summary>
        /// For each row and each mapped field, checks the value against the type of the same-named
        /// m_dtImport column with TableBase.IsValidDataType. Values that fit are written into the
        /// row with TableBase.ChangedAssign and values that do not are logged as type errors. The
        /// hidden field reads the code IsValidHidden already stored instead of the raw cell text.
        /// </summary>
        private bool IsValidDataType()
        {
            bool result = true;

            int startRow = m_fromIndex - 1;

            for (int rowIndex = startRow, iRow = 0; rowIndex < m_toIndex; rowIndex++, iRow++)
            {
                DataRow row = m_dtImport.Rows[iRow];

                foreach (MjComboBox cmb in ControlsUtil.FindVisualChildren<MjComboBox>(this.fieldComboBoxes))
                {
                    if (cmb.SelectedIndex == 0)
                    {
                        continue;
                    }

                    DataColumn column = m_dtImport.Columns[((ComboBoxTag)cmb.Tag).field];
                    object value;

                    if (cmb == this.cmbHidden)
                    {
                        value = row[column];
                    }
                    else
                    {
                        value = this.dataGridExcel.GetCellValue(rowIndex, this.dataGridExcel.Columns[(int)cmb.SelectedValue]);
                    }

                    if (TableBase.IsValidDataType(column, value) == false)
                    {
                        result = false;
                        this.AddLog(ImportErrorType.TYPE_CASTING, rowIndex, cmb);
                    }
                    else
                    {
                        // A storehouse must also belong to the row's office; StoreshouseCheck
                        // reads the row's ocode and scode as they stand at this point.
                        if (((ComboBoxTag)cmb.Tag).field == "scode")
                        {
                            if (StoreshouseCheck(row) == false)
                            {
                                result = false;
                                AddLog(ImportErrorType.BELONGOFFICES, rowIndex, cmb);

                            }
                        }

                        TableBase.ChangedAssign(row, ((ComboBoxTag)cmb.Tag).field, value);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Counts office_x_storehouse rows for the row's office and storehouse codes and fails when
        /// there are none. Both values go through GMod.ConvertToInt into the where text, giving "
        /// ocode = 3 AND scode = 7" when the conversions yield 3 and 7.
        /// </summary>
        private bool StoreshouseCheck(DataRow row)
        {
            string where = string.Empty;
            where = @" ocode = " + GMod.ConvertToInt(row["ocode"].ToString());
            where = where + @" AND scode = " + GMod.ConvertToInt(row["scode"].ToString());
            if (GVar.Db.GetRowCount("office_x_storehouse", where) <= 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Looks each import row up among existing employees by the compare field, records whether
        /// it exists, drops rows whose match has code "1", validates the rest with IsValidInput and
        /// writes them with UpdateDBdata. isExistArray is indexed in step with m_dtImport.Rows.
        /// </summary>
        private bool DataImport()
        {
            int rowCount = 0;
            bool[] isExistArray = new bool[m_dtImport.Rows.Count];
            List<DataRow> adminRows = new List<DataRow>();

            #region 1. DbObject
            int count = 0;
            bool flagCompare = false;
            foreach (DataRow row in m_dtImport.Rows)
            {
                #region  검색 Select문 생성

                string field = string.Empty;
                switch (this.cmbCompare.SelectedIndex)
                {
                    // Code is compared as a bare value, while name and resident number are quoted.
                    // flagCompare follows the compare index on every row.
                    case 0: field = ((ComboBoxTag)this.cmbCode.Tag).field; flagCompare = true; break;
                    case 1: field = ((ComboBoxTag)this.cmbName.Tag).field; flagCompare = false; break;
                    case 2: field = ((ComboBoxTag)this.cmbSsn.Tag).field; flagCompare = false; break;
                }

                string query = string.Empty;
                if (flagCompare == true)
                {
                    query = string.Format("SELECT * FROM employees WHERE {0} = {1}", field, row[field]);
                }
                else
                {
                    // Single quotes are doubled for the SQL literal, so O'Neil is searched as
                    // 'O''Neil'.
                    query = string.Format("SELECT * FROM employees WHERE {0} = '{1}'", field, row[field].ToString().Replace("'", "''"));
                }

                #endregion

                #region  1 Select DataRow
                DataRow findRow = GVar.Db.GetDataRow(query);

                // rowCount advances for every row, including skipped admin rows, so isExistArray
                // stays aligned with m_dtImport until the admin rows are removed below.
                isExistArray[rowCount] = true;
                if (findRow == null)
                {
                    isExistArray[rowCount] = false;
                }
                else if (findRow["code"].ToString() == "1")
                {
                    // Rows matching the employee with code "1" are never inserted or updated; they
                    // are logged and kept aside for removal after the loop.
                    AddLog(ImportErrorType.ETC, m_fromIndex + count - 1, null, "[가져오기 제외] ADMIN 계정은 추가 및 수정하실 수 없습니다.");
                    adminRows.Add(row);
                    rowCount++;
                    continue;
                }

                bool isExist = isExistArray[rowCount];
                #endregion

                #region  2 Bind DataRow and Combobox Tag
                // In overwrite mode (cmbOverwrite index 1) the existing employee's code is copied
                // into the import row so the later update targets that record. In skip mode an
                // existing row is left untouched and not counted.
                if (isExist == true && this.cmbOverwrite.SelectedIndex == 1)
                {
                    //match code
                    row["code"] = findRow["code"];

                    if (row.RowState != DataRowState.Modified)
                    {
                        foreach (MjComboBox cmb in ControlsUtil.FindVisualChildren<MjComboBox>(this.fieldComboBoxes))
                        {
                            if (cmb.SelectedIndex == 0)
                            {
                                continue;
                            }
                            // ChangedAssign writes the import value into the found row. When it
                            // reports a change, every m_dtImport row is marked Modified;
                            // AcceptChanges comes first because SetModified only works on an
                            // Unchanged row. Later rows are then already Modified and skip this
                            // block.
                            if (TableBase.ChangedAssign(findRow, ((ComboBoxTag)cmb.Tag).field, row[((ComboBoxTag)cmb.Tag).field].ToString()))
                            {
                                foreach (DataRow datarowChanged in m_dtImport.Rows)
                                {
                                    datarowChanged.AcceptChanges();
                                    datarowChanged.SetModified();
                                }
                            }
                        }
                    }
                    count++;
                }

                if (isExist == false)
                {
                    count++;
                }
                #endregion

                rowCount++;
            }
            #endregion

            // Filters the existence flags by index while the admin rows are still in m_dtImport,
            // because the lambda reads m_dtImport.Rows[index]. With four rows and row 1 being
            // admin, the flags for rows 0, 2 and 3 remain and match the table after removal.
            isExistArray = isExistArray.Where((exists, index) => adminRows.Contains(m_dtImport.Rows[index]) == false).ToArray();
            foreach (DataRow adminRow in adminRows)
            {
                m_dtImport.Rows.Remove(adminRow);
            }

            // All rows are validated before any is written, so an invalid row stops the import
            // with nothing saved.
            if (this.IsValidInput(isExistArray) == false)
            {
                return false;
            }

            if (this.UpdateDBdata(isExistArray) == false)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes the rows in order: existing rows are updated in overwrite mode, new rows are
        /// inserted, and existing rows in skip mode are passed over. The first database failure is
        /// logged and stops the loop, and rows written before it stay written. count holds only the
        /// rows written, so five rows with two existing ones in skip mode report 3.
        /// </summary>
        private bool UpdateDBdata(bool[] isExist)
        {
            int count = 0;
            int rowCount = 0;

            foreach (DataRow row in m_dtImport.Rows)
            {
                // Row number for the log, derived from the count of rows written so far.
                int rowIndex = m_fromIndex + count - 1;

                // A non-empty resident number is encrypted with MjLib.Crypto.EncryptAES128 and
                // GVar.CRYPT_KEY before it is stored.
                if (row["ssn"].ToString() != null && row["ssn"].ToString() != "")
                {
                    row["ssn"] = MjLib.Crypto.EncryptAES128(row["ssn"].ToString(), GVar.CRYPT_KEY);
                }

                if (isExist[rowCount] == true && this.cmbOverwrite.SelectedIndex == 1)
                {
                    if (DbUpdate(row) == false)
                    {
                        this.AddLog(ImportErrorType.DB_UPDATE, rowIndex);
                        return false;
                    }
                    count++;
                }

                if (isExist[rowCount] == false)
                {
                    if (DbInsert(row) == false)
                    {
                        this.AddLog(ImportErrorType.DB_INSERT, rowIndex);
                        return false;
                    }
                    count++;
                }

                rowCount++;
            }

            MjLib.MsgBox.ShowInformation(string.Format("{0}행의 엑셀 데이터를 성공적으로 가져왔습니다.", count), MjLib.ApplicationDetails.ProductName);

            return true;
        }

        /// <summary>
        /// Runs the table object's own row validation, in edit mode for rows that will overwrite an
        /// existing record and in the default mode otherwise. The first failure is logged with that
        /// object's message, and its field name is mapped back to a combo box so the log shows the
        /// field label.
        /// </summary>
        private bool IsValidInput(bool[] isExist)
        {
            int count = 0;
            string message = null;
            string field = null;
            MjComboBox cmbField = null;

            SaveMode mode = SaveMode.NONE;
            foreach (DataRow row in m_dtImport.Rows)
            {
                if (isExist[count] == true && this.cmbOverwrite.SelectedIndex == 1)
                {
                    mode = SaveMode.EDIT;
                }
                else
                {
                    mode = SaveMode.NONE;
                }

                // In skip mode existing rows are not checked, since UpdateDBdata will not write
                // them.
                if (isExist[count] == false || this.cmbOverwrite.SelectedIndex != 0)
                {
                    #region DbObject DataRow Valid
                    if (this.m_dbObject.IsValidInput(mode, row) == false)
                    {
                        message = this.m_dbObject.LastInvalidErrMessage;
                        field = this.m_dbObject.LastInvalidErrField;

                        if (field != null && field != "")
                        {
                            foreach (MjComboBox cmb in ControlsUtil.FindVisualChildren<MjComboBox>(this.fieldComboBoxes))
                            {
                                if (field.ToString().Equals(((ComboBoxTag)cmb.Tag).field))
                                {
                                    cmbField = cmb;
                                    break;
                                }
                            }
                        }
                        // count is the row's position in m_dtImport, so the logged row number
                        // counts from the first imported row rather than from the top of the grid.
                        this.AddLog(ImportErrorType.DATA, count, cmbField, message);
                        return false;
                    }
                    #endregion
                }

                count++;
            }

            return true;
        }

        /// <summary>
        /// New records get the logged-in user as creator and updater. A missing office code
        /// defaults to the user's own office; "" also covers DBNull, whose ToString is empty.
        /// </summary>
        private bool DbInsert(DataRow _row)
        {
            TableBase.ChangedAssign(_row, "data_creator", GVar.LoginUser.UserCode);
            TableBase.ChangedAssign(_row, "data_updater", GVar.LoginUser.UserCode);

            if (_row["ocode"].ToString() == "" || _row["ocode"].ToString() == null)
            {
                TableBase.ChangedAssign(_row, "ocode", GVar.LoginUser.OfficeCode);
            }

            if (this.m_dbObject.InsertRow(_row) == false)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Updates only record the logged-in user as the last updater before handing the row to
        /// UpdateRow.
        /// </summary>
        private bool DbUpdate(DataRow _row)
        {
            TableBase.ChangedAssign(_row, "data_updater", GVar.LoginUser.UserCode);

            if (this.m_dbObject.UpdateRow(_row) == false)
            {
                return false;
            }

            return true;
        }
        #endregion
    }
}
