/*
 * Imports purchase or sales orders from an Excel sheet into the master and detail order tables
 * chosen by BizMode. The user picks a file, its sheet names come from the OLE DB schema, and the
 * chosen sheet fills the grid. Each field combo then lists the grid's column captions and
 * preselects the caption equal to its label. On import, IsValidControls fixes the row range, and
 * IsValidExcelData checks every row. That check also writes to the database: it creates customers
 * and products, adds product_d rows and updates prices, while it builds in-memory master rows
 * grouped by customer and order date, each with its detail rows. DataImport then inserts those
 * rows and appends a "midx;seq;time" line per detail to a log file, which SaleDataDelete can later
 * read to delete the same orders. Progress and errors are shown in the listViewLog work log.
 */
#region USING

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;
using System.IO;
using System.Data;
using System.Data.SqlClient;
using Microsoft.Win32;
using MjLib;
using MjWpfForms;
using MjWpfControls;
using J3Main.DbObject;
using J3Main.Modules;
using System.Data.OleDb;
using System.Windows.Input;
using DevExpress.Xpf.Grid;
using System.Windows.Media.Animation;

#endregion


namespace J3Main
{
    [System.ComponentModel.DesignTimeVisible(false)]
    public partial class OrderImportUC : MdiChildCommon
    {
        /// <summary>
        /// Per-user settings for the form and its grid. The constructor keys both by type name plus
        /// BizMode, so the BUY and SALE screens keep separate checkbox, combo and grid-layout
        /// values.
        /// </summary>
        IConfigManager m_cfgForm = null;
        IConfigManager m_cfgGrid = null;
        private string m_helpAddr = "http://help.example/faq/excel_order.html";
        /// <summary>
        /// Master and detail table names, fixed once in the constructor from BizMode. LoadMaster,
        /// LoadDetail, SaleDataDelete and the error-free path of DataImport all work against these
        /// two tables.
        /// </summary>
        private readonly string MST_TABLE_NAME;
        private readonly string DET_TABLE_NAME;
        /// <summary>
        /// Customer row for the sheet row most recently checked in IsValidDataType. It carries
        /// price_no, vattype, dcrate and cur_baln, and InsertMaster's credit check reads cur_baln
        /// from it.
        /// </summary>
        DataRow m_dtRowCust;
        /// <summary>
        /// Table helpers that NewMaster recreates each time it starts a new master. DataImport and
        /// SaleDataDelete use whichever pair was created last for every insert or delete.
        /// </summary>
        SaleOrderMstTable m_dbMst = null;
        SaleOrderDetTable m_dbDet = null;
        /// <summary>
        /// Working tables loaded by LoadMaster and LoadDetail. IsValidDataType adds the new master
        /// and detail rows to them, and DataImport writes those rows to the database.
        /// </summary>
        DataTable m_dtTableMst = null;
        DataTable m_dtTableDet = null;
        /// <summary>
        /// Most recently created master row and detail row. NewMaster also calls AcceptChanges on
        /// the master row, and ExportToSale and InsertMaster read these rows.
        /// </summary>
        DataRow m_dtRowMst = null;
        DataRow m_dtRowDet = null;
        BizMode m_bizMode;
        /// <summary>
        /// While rows are checked, this is the next provisional midx that NewMaster hands out,
        /// starting at 1. During DataImport it holds the midx read back from the master row just
        /// inserted.
        /// </summary>
        public int MasterIndex { get; private set; }
        /// <summary>
        /// Set to true by IsValidDealDate when a mapped date falls on or before the last closing
        /// date. InsertMaster refuses to insert while it is true.
        /// </summary>
        private bool m_isClosedData = false;
        private bool m_isReadOnlyAuth = false;

        /// <summary>
        /// One-based, inclusive sheet row range set by IsValidRange. The row loops run i from
        /// m_fromIndex - 1 to m_toIndex - 1, so a range of 3 to 5 visits grid rows 2, 3 and 4.
        /// </summary>
        int m_fromIndex;
        int m_toIndex;

        /// <summary>
        /// Filled by SaleDataDelete from a log file. dic holds one entry per valid line, keyed by
        /// the entry object, so repeated lines stay separate. masterKey holds one item per distinct
        /// midx, keyed by its text.
        /// </summary>
        private Dictionary<readTextClass, string> dic = new Dictionary<readTextClass, string>();
        private Dictionary<string, int> masterKey = new Dictionary<string, int>();
        /// <summary>
        /// Row position that Test animates next. It wraps back to 0 once it reaches the grid's
        /// visible row count.
        /// </summary>
        int mCnt = 0;
        int m_nLogFileff = -1;
        string m_sLogFileName = string.Empty;

        /// <summary>
        /// One AnimationElement per grid list index, created on first use by GetAnimationElement
        /// and kept for reuse.
        /// </summary>
        private Dictionary<int, AnimationElement> animationElements = new Dictionary<int, AnimationElement>();

        private DispatcherTimer timer = new DispatcherTimer();
        Random randow = new Random();

        /// <summary>
        /// BizMode chooses the title, the control name and the pair of order tables. Any value
        /// other than BUY takes the sales branch, so later code can rely on MST_TABLE_NAME and
        /// DET_TABLE_NAME always being set.
        /// </summary>
        public OrderImportUC(BizMode _bizMode)
        {
            InitializeComponent();

            // For SALE the form key becomes the type name plus "_SALE". The grid key is built from
            // that form's ID plus the mode again.
            m_cfgForm = GMod.GetUserConfig(this.GetType().Name + "_" + _bizMode.ToString(), BizConfigLocation.UserConfig);
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID() + "_" + _bizMode.ToString());

            m_bizMode = _bizMode;
            if (m_bizMode == BizMode.BUY)
            {
                Title = "발주(매입주문) 엑셀 가져오기";
                this.Name = BizMode.BUY.ToString();
                MST_TABLE_NAME = "buy_ord_m";
                DET_TABLE_NAME = "buy_ord_d";
            }
            else                                   
            {
                Title = "수주(매출주문) 엑셀 가져오기";
                this.Name = BizMode.SALE.ToString();
                MST_TABLE_NAME = "sale_ord_m";            
                DET_TABLE_NAME = "sale_ord_d";
            }

            m_isClosedData = false;
            m_isReadOnlyAuth = false;
            // 임시로 비활성화
            sp1.Visibility = Visibility.Collapsed;

        }

        // ** 1. 폼 초기화
        private void OrderImport_Loaded(object sender, RoutedEventArgs e)
        {
            // InitControls returns false when LoadedCommon refuses the form; the window then
            // closes before any field setup is used.
            if (!InitControls())
            {
                this.Close();
                return;
            }
        }

        // ** 2. 분석 시작
        private void OrderImport_ContentRendered(object sender, EventArgs e)
        {
            // txtPath is only filled at this point when InitControls restored a saved path whose
            // file still exists. In that case the sheet list and grid load without a click.
            if (txtPath.Text != "")
            {
                ControlsUtil.PerformClick(btnRefresh);
            }
        }

        // ** 3. 폼 종료
        private void MdiChildCommon_Closing(object sender, DevExpress.Xpf.Docking.Base.ItemCancelEventArgs e)
        {
            ClosingCommon(m_cfgForm);
        }

        // ** *. KeyDown
        private void MdiChildCommon_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // F2 opens a file and F5 reloads. Both act only with no modifier keys held, so
            // combinations such as Ctrl+F5 pass through unhandled.
            switch(e.Key)
            {
                case Key.F2:
                    if(e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(btnOpen);
                        e.Handled = true;
                    }
                    break;     
                case Key.F5:
                    if(e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(btnRefresh);
                        e.Handled = true;
                        
                    }
                    break;    
            }
        }


        // ** [파일 열기]
        private void btnOpen_Click(object sender, RoutedEventArgs e)
        {
                // OpenFile returns true only after a file was chosen and found. The refresh then
                // rebuilds the sheet list and loads the first sheet.
                if (OpenFile())
                {

                    ControlsUtil.PerformClick(btnRefresh);
                }
        }

        // ** [새로고침]
        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            Cursor = System.Windows.Input.Cursors.Wait;

            // InitExcelSheet fills cmbSheet and selects index 0, and LoadExcelSheet then reads
            // that sheet. A failure at either step runs ResetControls, which also empties txtPath,
            // so a later refresh asks for a file again.
            if (!InitExcelSheet())
            {
                this.ResetControls();
                Cursor = System.Windows.Input.Cursors.Arrow;
                return;
            }

            if (!LoadExcelSheet())
            {
                this.ResetControls();
            }

            Cursor = System.Windows.Input.Cursors.Arrow;
        }

        // ** [헬프]
        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            // Starts IEXPLORE.EXE with m_helpAddr as its argument.
            System.Diagnostics.Process.Start("IEXPLORE.EXE", m_helpAddr);
        }

        // ** [가져오기]
        private void btnImport_Click(object sender, RoutedEventArgs e)
        {
            Cursor = System.Windows.Input.Cursors.Wait;

            // ** 0. 입력 체크
            if (!this.IsValidControls())
            {
                // IsValidControls must run first, because IsValidRange inside it sets m_fromIndex
                // and m_toIndex, which the confirmation text and both row loops use.
                Cursor = System.Windows.Input.Cursors.Arrow;
                return;
            }

            // ** -3 최종확인
            string strMessage = string.Format("[{0}]행부터 [{1}]행까지 총[{2}]행에 가져오기를 실행하겠습니까?", this.m_fromIndex, this.m_toIndex, this.m_toIndex - this.m_fromIndex + 1);
            // The prompt is this warning text followed by the range line. For example, rows 3 to
            // 10 give a total of 10 - 3 + 1 = 8.
            string Message1 =
                "백업필수\n\n" +
                "사용자가 필드를 잘못 지정하는 경우 또는 잘못된 데이터의 입력으로\n\n" +
                "처리도중 문제가 발생하는 경우가 있을수 있습니다.\n\n" +
                "잘못처리된 자료는 복원 기능이 없으며 A/S 또한 어렵습니다.\n\n" +
                "항상 백업후 [가져오기]를 하시고, 문제발생시 백업DB로\n\n" +
                "복원하시기 바랍니다.\n\n";

            strMessage = Message1 + strMessage;

            // Any answer other than Yes stops before anything is checked or written.
            MessageBoxResult result = MsgBox.ShowYesNo(strMessage, "", false);
            if (result != MessageBoxResult.Yes)
            {
                Cursor = System.Windows.Input.Cursors.Arrow;
                return;
            }

            // ** 1. 자료검사, DB테이블에 넣기
            AddLog("[자료검사 시작]");
            // This check stops at the first bad row, after logging it. Rows checked before that
            // point may already have created customers and products or updated prices in the
            // database. It also builds every in-memory master and detail row that DataImport
            // inserts.
            if (!IsValidExcelData())
            {
                Cursor = System.Windows.Input.Cursors.Arrow;
                AddLog("[자료검사 종료]");
                MsgBox.ShowInformation("자료검사 중 오류가 발견되었습니다.\n로그를 확인해주십시오.", ApplicationDetails.ProductName);
                return;
            }
            AddLog("[자료검사 종료]");
            // LogFileEdit has to come before DataImport: it sets m_sLogFileName, the file
            // AddTextLog appends one line to per inserted detail.
            LogFileEdit();
            // ** 2. 가져오기
            AddLog("가져오기 시작");
            if (!DataImport())
            {
                Cursor = System.Windows.Input.Cursors.Arrow;
                AddLog("[가져오기 종료]");
                MsgBox.ShowInformation("가져오기 중 오류가 발견되었습니다.\n로그를 확인해주십시오.", ApplicationDetails.ProductName);
            }

            Cursor = System.Windows.Input.Cursors.Arrow;
            AddLog("가져오기 종료");
        }


        // ** [닫기]
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        
        private void txtPath_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Enter on an empty path opens the file dialog. With a path present, a key that
            // ControlsUtil.MyMoveFocus acts on is marked handled; otherwise focus goes back to the
            // path box.
            if ( txtPath.Text == string.Empty && e.Key == Key.Return)
            {
                ControlsUtil.PerformClick(btnOpen);
            }

            if (txtPath.Text != string.Empty && ControlsUtil.MyMoveFocus(sender, e, true))
            {
                e.Handled = true;
            }
            else
            {
                txtPath.Focus();
            }
        }

        private void btnPath_Click(object sender, RoutedEventArgs e)
        {
            ControlsUtil.PerformClick(btnOpen);
        }

        private void cmbSheet_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A change with no removed item is skipped. This covers InitExcelSheet choosing index
            // 0 after clearing the list; btnRefresh_Click loads that sheet itself, so the sheet is
            // not read twice. A user switching sheets has a removed item and reloads.
            if (e.RemovedItems.Count == 0 || cmbSheet == null || cmbSheet.SelectedItem == null)
            {
                return;
            }

            if (!LoadExcelSheet())
            {
                ResetControls();
            }
        }

        private void chkRange_Click(object sender, RoutedEventArgs e)
        {
            // The From and To boxes are editable only when a range is requested. IsValidRange
            // ignores them otherwise.
            if (chkRange.IsChecked == true)
            {
                txtFrom.IsEnabled = true;
                txtTo.IsEnabled = true;
            }
            else
            {
                txtFrom.IsEnabled = false;
                txtTo.IsEnabled = false;
            }
        }

        /// <summary>
        /// The toolbar buttons pass true and act on every log entry. The keyboard shortcuts and
        /// context menu pass false and act on the selection only.
        /// </summary>
        private void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            CopyLog(true);
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            SaveLog(true);
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            DeleteLog(true);
        }

        private void listViewLog_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Enter jumps to the grid cell of the selected entry. Ctrl+A, Ctrl+C and Ctrl+S
            // select, copy and save entries, and Delete asks before removing the selection.
            switch (e.Key)
            {
                case System.Windows.Input.Key.Enter:
                    ExcelCellSelection((ListViewLog)listViewLog.SelectedItem);
                    break;

                case System.Windows.Input.Key.A:
                    if (e.KeyboardDevice.Modifiers == System.Windows.Input.ModifierKeys.Control)
                    {
                        listViewLog.SelectAll();
                    }
                    break;

                case System.Windows.Input.Key.C:
                    if (e.KeyboardDevice.Modifiers == System.Windows.Input.ModifierKeys.Control)
                    {
                        CopyLog(false);
                    }
                    break;

                case System.Windows.Input.Key.S:
                    if (e.KeyboardDevice.Modifiers == System.Windows.Input.ModifierKeys.Control)
                    {
                        SaveLog(false);
                    }
                    break;

                case System.Windows.Input.Key.Delete:
                    DeleteLog(false);
                    break;
            }
        }

        private void listViewLog_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The clicked element's DataContext is the log entry under the mouse. Clicks outside
            // an entry have no ListViewLog context and are ignored.
            ListViewLog log = ((System.Windows.FrameworkElement)e.OriginalSource).DataContext as ListViewLog;
            if (log != null)
            {
                ExcelCellSelection(log);
            }
        }

        private void mnuCopy_Click(object sender, RoutedEventArgs e)
        {
            CopyLog(false);
        }

        private void mnuSave_Click(object sender, RoutedEventArgs e)
        {
            SaveLog(false);
        }

        private void mnuDelete_Click(object sender, RoutedEventArgs e)
        {
            DeleteLog(false);
        }

        private void mnuSelectAll_Click(object sender, RoutedEventArgs e)
        {
            listViewLog.SelectAll();
        }

        #region 함수
        /// <summary>
        /// 컨트롤 초기화
        /// </summary>
        private bool InitControls()
        {
            // LoadedCommon is the only step whose failure makes this return false. The steps after
            // it set up the grid, the customer find box, the field combos, the checkboxes, the
            // saved recognition types and the saved path.
            if (!this.LoadedCommon(m_cfgForm))
            {
                return false;
            }

            // DataGrid 초기화
            this.InitDataGrid();

            // FindBox 초기화
            CustomersFindWindow.Params pcus = new CustomersFindWindow.Params("");
            // The customer find box searches in the same BizMode as the form, so BUY and SALE look
            // up their own customer kinds.
            pcus.BizMode = m_bizMode;
            this.fbCustomer.Parms = pcus;

            // ComboBox 초기화
            this.InitComboBox();

            // CheckBox 초기화
            this.InitCheckBox();

            // 거래처 인식 방법 설정
            cmbCustType.SelectedIndex = int.Parse(m_cfgForm.GetValue("cmbCustType", "0"));

            // 상품 인식 방법 설정
            cmbProdCmpType.SelectedIndex = int.Parse(m_cfgForm.GetValue("cmbProdCmpType", "0"));


            // The saved path is kept separately for BUY and SALE and is used only if the file
            // still exists, which is what lets ContentRendered load it automatically.
            string excelPath = J3Main.Properties.Settings.Default.ImportExcelPath_BuyOrd;
            if (m_bizMode == BizMode.SALE)
            {
                excelPath = J3Main.Properties.Settings.Default.ImportExcelPath_SaleOrd;
            }

            if (File.Exists(excelPath))
            {
                txtPath.Text = excelPath;
            }

            return true;
        }

        /// <summary>
        /// DataGrid 초기화
        /// </summary>
        private void InitDataGrid()
        {
            // Applies the shared grid style with the per-mode grid config, so the column layout is
            // remembered per mode.
            this.dataGridExcel.SetMjStyle(m_cfgGrid, this,
                MjDataGrid.MjDataGridStyle.NormalWithDetails,
                MjDataGrid.CustomSummaryType.None);
        }
        
        /// <summary>
        /// ComboBox 초기화
        /// </summary>
        private bool InitComboBox()
        {
            // Each field combo's Tag keeps its label's caption and a field name. The caption is
            // matched against Excel headers in SelectComboBoxItem and shown in log messages. A
            // label with null Content throws here, and the method then returns false.
            try
            {
                cmbOrddate.Tag = new ComboBoxTag(lblOrddate.Content.ToString(), "orddate");                        // 주문일자
                cmbDealdate.Tag = new ComboBoxTag(lblDealdate.Content.ToString(), "deliverydate");                  // 납품일자
                cmbCode2.Tag = new ComboBoxTag(lblCode2.Content.ToString(), "code2");                               // 관리코드
                cmbPcode.Tag = new ComboBoxTag(lblPcode.Content.ToString(), "pcode");                               // 상품코드
                cmbPce_bcode1.Tag = new ComboBoxTag(lblPce_bcode1.Content.ToString(), "pce_bcode1");                // 바코드
                cmbPname.Tag = new ComboBoxTag(lblPname.Content.ToString(), "pname");                               // 상품명
                cmbCcode.Tag = new ComboBoxTag(lblCcode.Content.ToString(), "ccode");                               // 거래처
                cmbPnorm.Tag = new ComboBoxTag(lblPnorm.Content.ToString(), "pnorm");                               // 규격
                cmbQty.Tag = new ComboBoxTag(lblQty.Content.ToString(), "qty");                                     // 수량
                cmbUnit.Tag = new ComboBoxTag(lblUnit.Content.ToString(), "unit");                                  // 단위
                cmbProd_cate_name.Tag = new ComboBoxTag(lblProd_cate_name.Content.ToString(), "prod_cate_code");    // 상품분류
                cmbBuyPrice.Tag = new ComboBoxTag(lblBuyPrice.Content.ToString(), "buyprice");                      // 매입단가
                cmbSalePrice.Tag = new ComboBoxTag(lblSalePrice.Content.ToString(), "saleprice");                   // 매출단가
                cmbVat.Tag = new ComboBoxTag(lblVat.Content.ToString(), "vat");                                     // 과면세여부
                cmbRemarks.Tag = new ComboBoxTag(lblRemarks.Content.ToString(), "remarks");                         // 비고
            }
            catch (Exception e)
            {
                MsgBox.ShowInformation(e.Message, "");
                return false;
            }

            return true;
        }

        /// <summary>
        /// CheckBox 초기화
        /// </summary>
        private void InitCheckBox()
        {
            // Each checkbox value is restored from m_cfgForm, and the Setting_ methods are applied
            // at once so the panels match. The two base-price options default to true and the rest
            // to false.
            this.chkShowCName.IsChecked = bool.Parse(this.m_cfgForm.GetValue("거래처필드지정", false.ToString()));
            this.Setting_ShowCName();

            this.chkAutoPrice.IsChecked = bool.Parse(this.m_cfgForm.GetValue("단가자동처리", false.ToString()));
            this.Setting_AutoPrice();

            this.chkApplyBase1.IsChecked = bool.Parse(this.m_cfgForm.GetValue("기초단가에적용1", true.ToString()));
            this.chkApplyBase2.IsChecked = bool.Parse(this.m_cfgForm.GetValue("기초단가에적용2", true.ToString()));
        }

        /// <summary>
        /// 엑셀 파일 열기
        /// </summary>
        private bool OpenFile()
        {
            // Returns true only when a file was chosen and exists. On success the path is also
            // saved as the per-mode default for the next start.
            string excelPath = string.Empty;
            try
            {
                OpenFileDialog dlg = new OpenFileDialog();

                if (m_bizMode == BizMode.SALE)
                    excelPath = J3Main.Properties.Settings.Default.ImportExcelPath_SaleOrd;
                else
                    excelPath = J3Main.Properties.Settings.Default.ImportExcelPath_BuyOrd;

                // The dialog starts on the Desktop when no path was saved, or in the folder of the
                // saved file. A saved path whose file is gone is cleared from settings and the
                // dialog opens in its default folder.
                if (excelPath == "")
                    dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                else if (File.Exists(excelPath))
                    dlg.InitialDirectory = Path.GetDirectoryName(excelPath);
                else
                {
                    if (m_bizMode == BizMode.SALE)
                        J3Main.Properties.Settings.Default.ImportExcelPath_SaleOrd = string.Empty;
                    else
                        J3Main.Properties.Settings.Default.ImportExcelPath_BuyOrd = string.Empty;

                    J3Main.Properties.Settings.Default.Save();
                }

                // Both .xls and .xlsx are offered, and GMod.GetExcelConnectString picks the OLE DB
                // connection for the file.
                dlg.DefaultExt = ".xls";                            // 기본 파일 확장명 설정
                dlg.Filter = "Excel file|*.xls;*.xlsx";              // Filter files by extension

                // Show open file dialog box
                bool? result = dlg.ShowDialog();

                // A cancelled or closed dialog returns null or false, and either leaves the form
                // unchanged.
                if (result == false || result == null)
                {
                    return false;
                }

                if (!File.Exists(dlg.FileName))
                {
                    MsgBox.ShowInformation("파일을 찾을 수 없습니다.", "");
                    return false;
                }

                // Set control value
                txtPath.Text = dlg.FileName;

                // The condition holds for any non-empty file name, so each successful pick
                // replaces the saved default for the current mode.
                if (txtPath.Text != "" || txtPath.Text != string.Empty)
                {
                    if (m_bizMode == BizMode.SALE)
                    {
                        J3Main.Properties.Settings.Default.ImportExcelPath_SaleOrd = txtPath.Text;

                    }
                    else
                    {
                        J3Main.Properties.Settings.Default.ImportExcelPath_BuyOrd = txtPath.Text;
                    }

                    J3Main.Properties.Settings.Default.Save();
                }


            }
            catch (Exception e)
            {
                // Any exception, for example from the dialog or saving settings, is shown and
                // clears the form through ResetControls.
                MsgBox.ShowInformation(e.Message, "");
                ResetControls();

                return false;
            }

            return true;
        }

        /// <summary>
        /// 컨트롤 초기화
        /// </summary>
        private void ResetControls()
        {
            // Returns the form to a no-file state: the path, sheet list, grid data and every field
            // combo's items are emptied, then the count is refreshed and a restart notice is
            // logged.
            txtPath.Text = string.Empty;
            cmbSheet.Items.Clear();
            dataGridExcel.ItemsSource = null;

            // Walks the visual tree under fieldComboBoxes, so every MjComboBox placed there is
            // cleared, tagged or not.
            foreach (var cmb in ControlsUtil.FindVisualChildren<MjComboBox>(fieldComboBoxes))
            {
                cmb.ItemsSource = null;
            }

            RefreshDataCount();

            this.AddLog("[컨트롤 초기화] 새로 작업을 시작해주십시오.");
        }

        /// <summary>
        /// 엑셀 시트 정보 가져오기
        /// </summary>
        private bool InitExcelSheet()
        {
            try
            {
                // Only an existing file is opened. The same test is repeated in IsValidExcelFile
                // because the path box can be edited by hand.
                if (txtPath.Text == null || txtPath.Text == string.Empty || !File.Exists(txtPath.Text))
                {
                    MsgBox.ShowInformation("해당 엑셀파일을 찾을 수 없습니다.", "");
                    return false;
                }

                // connect to database
                string connectString = GMod.GetExcelConnectString(txtPath.Text);

                // The connection is opened only to read the table schema and is closed again on
                // both the success and the empty-schema paths.
                OleDbConnection conn = new OleDbConnection(connectString);
                conn.Open();

                // get data from data base
                DataTable tables = conn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, null);

                // A null schema table stops here with a message, before the sheet list is cleared.
                if (tables == null)
                {
                    conn.Close();
                    MsgBox.ShowInformation("시트정보를 가져올 수 없습니다.", "");
                    return false;
                }

                // delete items
                cmbSheet.Items.Clear();

                // Get Worksheet List
                for (int i = 0; i < tables.Rows.Count; i++)
                {
                    // OLE DB lists sheets as table names ending in "$" and sometimes wrapped in
                    // quotes. For example, 'My Sheet$' becomes My Sheet, and LoadExcelSheet adds
                    // the "$" back.
                    string sheetName = tables.Rows[i]["TABLE_NAME"].ToString().Replace("$", "");
                    sheetName = sheetName.Replace("'", "").Trim();

                    // Entries whose names contain "_FilterDatabase" are left out, so only
                    // worksheet names reach the sheet list.
                    if (!sheetName.Contains("_FilterDatabase"))
                    {
                        cmbSheet.Items.Add(sheetName); 
                    }
                }

                // Selects the first sheet. SelectionChanged skips this change, leaving the load to
                // the caller.
                cmbSheet.SelectedIndex = 0;
                conn.Close();
            }
            catch (Exception e)
            {
                MsgBox.ShowInformation(e.Message, "");
                return false;
            }

            return true;
        }

        /// <summary>
        /// 액셀 시트 불러오기
        /// </summary>
        private bool LoadExcelSheet()
        {
            try
            {
                // IsValidExcelFile shows its own message, so a false result here needs no further
                // notice.
                if (!this.IsValidExcelFile())
                {
                    return false;
                }

                // connect to database
                string connectString = GMod.GetExcelConnectString(txtPath.Text);

                // A fresh connection is opened for each load. The SELECT adds "$" to the sheet
                // name, so a sheet listed as Orders is read as [Orders$], and its columns come
                // from the sheet's header row.
                OleDbConnection conn = new OleDbConnection(connectString);
                conn.Open();

                // data adapter
                OleDbCommand command = new OleDbCommand("SELECT * FROM [" + cmbSheet.SelectedItem.ToString() + "$]", conn);
                OleDbDataAdapter adapter = new OleDbDataAdapter();
                adapter.SelectCommand = command;

                // The sheet is filled into a new DataTable and bound to the grid. The grid's
                // column count then drives the choices that FillComboBoxItems builds.
                DataTable tb = new DataTable();

                // fill data table
                adapter.Fill(tb);
                conn.Close();
                dataGridExcel.ItemsSource = tb;

                // 개수 표시
                this.RefreshDataCount();

                // This must follow the ItemsSource assignment, because the combo items are taken
                // from the grid's current column captions.
                this.FillComboBoxItems();

                string strMsg = string.Format("[{0}] 시트를 가져왔습니다.", cmbSheet.SelectedItem.ToString());
                this.AddLog(strMsg);
            }
            catch (Exception e)
            {
                MsgBox.ShowInformation(e.Message, "");
                return false;
            }

            return true;
        }

        /// <summary>
        /// DataCount 개수 갱신
        /// </summary>
        private void RefreshDataCount()
        {
            // Shows the grid's visible row count, which is also the upper bound that IsValidRange
            // accepts.
            if (dataGridExcel == null)
            {
                return;
            }

            // The "#,##0" format adds group separators, so 1234 rows show as 1,234.
            txtDataCnt.Text = dataGridExcel.VisibleRowCount.ToString("#,##0");
        }

        /// <summary>
        /// Combox Item 오토 체크
        /// </summary>
        private void FillComboBoxItems()
        {
            // Position 0 is "*", meaning the field is not mapped. Position i, for i from 1, is
            // grid column i's caption, so a combo's SelectedIndex can index dataGridExcel.Columns
            // directly. Grid column 0 is never offered.
            List<string> items = new List<string>();
            items.Add("*");
            for (int i = 1; i < dataGridExcel.Columns.Count; i++)
            {
                items.Add(dataGridExcel.Columns[i].HeaderCaption.ToString());
            }

            // ComboBoxItem 생성
            foreach (var cmb in ControlsUtil.FindVisualChildren<MjComboBox>(fieldComboBoxes))
            {
                // Only tagged combos get items. The same list instance is shared by all of them,
                // and each one is then preselected by caption.
                if (cmb.Tag != null)
                {
                    cmb.ItemsSource = items;
                    SelectComboBoxItem(cmb);
                }
            }
        }

        /// <summary>
        /// 컨트롤 아이템 선택
        /// </summary>
        private void SelectComboBoxItem(ComboBox _cmb)
        {
            // Selects the first item equal to the tag's label, so a sheet whose header row uses
            // the screen's label text maps itself. Otherwise it falls back to "*".
            if (_cmb == null || _cmb.Tag == null) return;

            for (int i = 0; i < _cmb.Items.Count; i++)
            {
                // The comparison is exact, with case and spaces significant, against the caption
                // strings built in FillComboBoxItems.
                if (_cmb.Items[i].Equals(((ComboBoxTag)_cmb.Tag).label))
                {
                    _cmb.SelectedIndex = i;
                    return;
                }
            }

            _cmb.SelectedIndex = 0;
        }

        /// <summary>
        /// ListViewLog에 항목 추가
        /// </summary>
        private void AddLog(string _message)
        {
            try
            {
                // Plain messages carry no row or column, so ExcelCellSelection ignores them and
                // ListViewLog.ToString prints only the time and text.
                ListViewLog log = new ListViewLog();
                log.logDateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                log.logMessage = _message;
                log.logExcelRow = string.Empty;
                log.logExcelColumn = string.Empty;
                log.logHeaderCaption = string.Empty;
                log.logComboBoxLabel = string.Empty;

                listViewLog.Items.Add(log);
                // Scrolls to the newest entry so the latest step stays visible during long checks.
                listViewLog.ScrollIntoView(listViewLog.Items[listViewLog.Items.Count - 1]);
            }
            catch(Exception e)
            {
                MsgBox.ShowInformation(e.Message, "");
            }
        }

        /// <summary>
        /// ListViewLog에 항목 추가
        /// </summary>
        private void AddLog(ImportErrorType _type, int _rowIndex, MjComboBox _cmb = null)
        {
            // Logs a typed error tied to a sheet row and, if given, a field combo. DUPLICATION,
            // DATA, TYPE_CASTING and CLOSING_DATA read the combo's label, so they need a non-null
            // _cmb.
            try
            {
                string message = string.Empty;
                switch (_type)
                {
                    case ImportErrorType.DUPLICATION:
                        message = string.Format("[자료검사 오류] 엑셀의 {0}이(가) 비어있거나 중복되어 있습니다.", ((ComboBoxTag)_cmb.Tag).label);
                        break;

                    case ImportErrorType.DATA:
                        message = string.Format("[자료검사 오류] 유효하지 않은 {0}입니다.", ((ComboBoxTag)_cmb.Tag).label);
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

                    case ImportErrorType.CLOSING_DATA:
                        message = string.Format("[자료검사 오류] {0} 마감된 자료입니다.", ((ComboBoxTag)_cmb.Tag).label);
                        break;
                }

                ListViewLog log = new ListViewLog();
                log.logDateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                log.logMessage = message;
                // _rowIndex is the zero-based grid row, stored one-based; row index 4 is logged as
                // row 5. ExcelCellSelection subtracts 1 again.
                log.logExcelRow = (_rowIndex + 1).ToString();
                // The column is stored as the combo's SelectedIndex, which equals the grid column
                // index. The caption is read from that column for the log text.
                log.logExcelColumn = _cmb == null ? string.Empty : _cmb.SelectedIndex.ToString();
                log.logHeaderCaption = _cmb == null ? string.Empty : dataGridExcel.Columns[_cmb.SelectedIndex].HeaderCaption.ToString();
                log.logComboBoxLabel = _cmb == null ? string.Empty : ((ComboBoxTag)_cmb.Tag).label;

                listViewLog.Items.Add(log);
                listViewLog.ScrollIntoView(listViewLog.Items[listViewLog.Items.Count - 1]);
            }
            catch (Exception e)
            {
                MsgBox.ShowInformation(e.Message, "");
            }
        }

        /// <summary>
        /// [작업내역] 복사 기능
        /// </summary>
        private void CopyLog(bool _isSelectAll)
        {
            try
            {
                // Does nothing with an empty log. Each entry is written on its own line in
                // ListViewLog.ToString form.
                if (listViewLog.Items.Count < 1)
                {
                    return;
                }

                StringBuilder sb = new StringBuilder();
                if (_isSelectAll)
                {
                    foreach (ListViewLog log in listViewLog.Items)
                    {
                        sb.AppendLine(log.ToString());
                    }
                }
                else
                {
                    foreach (ListViewLog log in listViewLog.SelectedItems)
                    {
                        sb.AppendLine(log.ToString());
                    }
                }

                Clipboard.SetText(sb.ToString());
            }
            catch (Exception e)
            {
                MsgBox.ShowInformation(e.Message, "");
            }
        }

        /// <summary>
        /// [작업내역] 저장 기능
        /// </summary>
        private void SaveLog(bool _isSelectAll)
        {
            try
            {
                // The dialog comes first, and a cancel writes nothing.
                if (listViewLog.Items.Count < 1)
                {
                    return;
                }

                SaveFileDialog dlg = new SaveFileDialog();
                dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                dlg.Title = "작업내역 저장";
                dlg.DefaultExt = ".txt";
                dlg.Filter = "Text (*.txt)|*.txt;";

                bool? result = dlg.ShowDialog();

                if (result == false || result == null)
                {
                    return;
                }

                // The writer opens in append mode with UTF-8, so saving to an existing file adds
                // lines after its current content.
                StreamWriter sw = new StreamWriter(dlg.FileName, true, Encoding.UTF8);
                if (_isSelectAll)
                {
                    foreach (ListViewLog log in listViewLog.Items)
                    {
                        sw.WriteLine(log.ToString());
                    }
                }
                else
                {
                    foreach (ListViewLog log in listViewLog.SelectedItems)
                    {
                        sw.WriteLine(log.ToString());
                    }
                }

                sw.Close();
            }
            catch (Exception e)
            {
                MsgBox.ShowInformation(e.Message, "");
            }
        }

        /// <summary>
        /// [작업내역] 삭제 기능
        /// </summary>
        private void DeleteLog(bool _isSelectAll)
        {
            try
            {
                if (listViewLog.Items.Count < 1)
                {
                    return;
                }

                // Deletion needs a Yes answer. true clears every entry, and false removes only the
                // selected ones.
                string strMessage = _isSelectAll ? "작업내역 전체를 삭제하시겠습니까?" : "선택한 작업내역을 삭제 하시겠습니다?";

                MessageBoxResult result = MsgBox.ShowYesNo(strMessage, "", false);
                if (result != MessageBoxResult.Yes)
                {
                    return;
                }

                if (_isSelectAll)
                {
                    listViewLog.Items.Clear();
                }
                else
                {
                    // The selection is copied to an array first, because removing items changes
                    // SelectedItems and would break a loop over it.
                    object[] selectedLogs = listViewLog.SelectedItems.Cast<object>().ToArray();
                    foreach (object log in selectedLogs)
                    {
                        listViewLog.Items.Remove(log);
                    }
                }
            }
            catch (Exception e)
            {
                MsgBox.ShowInformation(e.Message, "");
            }
        }

        /// <summary>
        /// [작업내역] 더블클릭시 셀 선택
        /// </summary>
        private void ExcelCellSelection(ListViewLog _log)
        {
            try
            {
                // Entries without a row number are not tied to a cell and are ignored.
                if (_log.logExcelRow == string.Empty)
                {
                    return;
                }

                int rowNum = 0;
                if (!int.TryParse(_log.logExcelRow, out rowNum))
                {
                    return;
                }

                int colNum = 0;
                // A missing or non-numeric column, as in plain messages with a row, falls back to
                // grid column 0.
                if (!int.TryParse(_log.logExcelColumn, out colNum))
                {
                    colNum = 0;
                }

                // Row and column numbers beyond the current grid are ignored, which covers a log
                // entry kept after another sheet was loaded.
                if (rowNum > dataGridExcel.VisibleRowCount || colNum > dataGridExcel.Columns.Count)
                {
                    return;
                }

                // The logged row is one-based, so logged row 5 focuses row handle 4, the grid row
                // AddLog was given.
                dataGridExcel.View.FocusedRowHandle = Convert.ToInt32(rowNum - 1);
                dataGridExcel.CurrentColumn = dataGridExcel.Columns[colNum];
            }
            catch (Exception e)
            {
                MsgBox.ShowInformation(e.Message, "");
            }
        }

        /// <summary>
        /// 입력값 체크
        /// </summary>
        private bool IsValidControls()
        {
            // The checks run in order and stop at the first failure, each showing its own message.
            // IsValidRange also stores the range the import uses.
            if (!this.IsValidExcelFile())
            {
                return false;
            }

            if (!this.IsValidRange())
            {
                return false;
            }

            if (!this.IsValidCustomer())
            {
                return false;
            }

            if (!this.IsValidCompareComboBox())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 엑셀 파일이 유효한 경로에 있는지 체크
        /// </summary>
        private bool IsValidExcelFile()
        {
            // The path and sheet are checked at import time as well, because the path box can
            // change after loading.
            if (txtPath.Text == null || txtPath.Text == string.Empty || !File.Exists(txtPath.Text))
            {
                MsgBox.ShowInformation("해당 엑셀파일을 찾을 수 없습니다.", "");
                return false;
            }

            if (cmbSheet == null || cmbSheet.SelectedItem == null)
            {
                MsgBox.ShowInformation("엑셀시트 정보를 가져올 수 없습니다.", "");
                return false;
            }

            return true;
        }

        /// <summary>
        /// 인덱스 입력 범위 체크
        /// </summary>
        private bool IsValidRange()
        {
            // Without a range the whole grid is used, from 1 to VisibleRowCount.
            if (chkRange.IsChecked == null || chkRange.IsChecked == false)
            {
                m_fromIndex = 1;
                m_toIndex = dataGridExcel.VisibleRowCount;

                return true;
            }

            // The spin-box values are cast to int. Both must lie in 1..VisibleRowCount, and From
            // must not exceed To.
            m_fromIndex = (int)txtFrom.Value;
            m_toIndex = (int)txtTo.Value;

            if (m_fromIndex < 1 || m_fromIndex > dataGridExcel.VisibleRowCount)
            {
                MsgBox.ShowInformation("시작범위 지정 오류입니다.", "");
                return false;
            }

            if (m_toIndex < 1 || m_toIndex > dataGridExcel.VisibleRowCount)
            {
                MsgBox.ShowInformation("종료범위 지정 오류입니다.", "");
                return false;
            }

            // For example, From 8 and To 5 pass both bound checks but are rejected here.
            if (m_fromIndex > m_toIndex)
            {
                MsgBox.ShowInformation("시작범위가 종료범위보다 큽니다.", "");
                return false;
            }

            return true;
        }

        /// <summary>
        /// 거래처 체크
        /// </summary>
        private bool IsValidCustomer()
        {
            // With sheet-based customers off, a customer must be picked in fbCustomer. With it on,
            // cmbCcode must name a column. IsValidDataType relies on these when it parses
            // fbCustomer.Code or reads that column.
            if (chkShowCName.IsChecked == false && fbCustomer.Code == string.Empty)
            {
                MsgBox.ShowInformation("거래처는 필수입니다. 거래처를 선택하세요.", "");
                fbCustomer.Focus();
                return false;
            }

            if (chkShowCName.IsChecked == true && cmbCcode.SelectedIndex == 0)
            {
                MsgBox.ShowInformation("거래처는 필수입니다.\n\n[ * ]이 아닌 다른 필드를 선택해주십시오.", "");
                return false;
            }

            return true;
        }

        /// <summary>
        /// 콤보박스 필수 비교
        /// </summary>
        private bool IsValidCompareComboBox()
        {
            // The order date is always required. IsValidDataType parses it for every row without
            // another mapping check.
            if (cmbOrddate.SelectedIndex == 0)
            {
                MsgBox.ShowInformation("주문일자는 필수 입니다.\n\n[ * ]이 아닌 다른 필드를 선택해주십시오.", "");
                return false;
            }

            // cmbProdCmpType 0, 1 and 2 each require their key column: code, barcode, or name.
            // Other indexes, such as 3, have no required column here.
            switch (cmbProdCmpType.SelectedIndex)
            {
                case 0:
                    if (cmbPcode.SelectedIndex == 0)
                    {
                        MsgBox.ShowInformation("상품코드는 필수 입니다.\n\n[ * ]이 아닌 다른 필드를 선택해주십시오. 또는 [상품 인식방법]을 확인하세요.", "");
                        cmbPcode.Focus();
                        return false;
                    }
                    break;

                case 1:
                    if (cmbPce_bcode1.SelectedIndex == 0)
                    {
                        MsgBox.ShowInformation("바코드는 필수 입니다.\n\n[ * ]이 아닌 다른 필드를 선택해주십시오. 또는 [상품 인식방법]을 확인하세요.", "");
                        cmbPce_bcode1.Focus();
                        return false;
                    }
                    break;

                case 2:
                    if (cmbPname.SelectedIndex == 0)
                    {
                        MsgBox.ShowInformation("상품명은 필수 입니다.\n\n[ * ]이 아닌 다른 필드를 선택해주십시오. 또는 [상품 인식방법]을 확인하세요.", "");
                        cmbPname.Focus();
                        return false;
                    }
                    break;

            }

            // Quantity must be mapped. Prices are required only when chkAutoPrice is off, and only
            // the price column for the current mode: buy price for BUY, sale price otherwise.
            if (cmbQty.SelectedIndex == 0)
            {
                MsgBox.ShowInformation("수량은 필수 입니다.\n\n[ * ]이 아닌 다른 필드를 선택해주십시오.", "");
                return false;
            }

            if (chkAutoPrice.IsChecked == false)
            {
                if (m_bizMode == BizMode.BUY)
                {
                    if (cmbBuyPrice.SelectedIndex == 0)
                    {
                        MsgBox.ShowInformation("매입가는 필수 입니다.\n\n[ * ]이 아닌 다른 필드를 선택해주십시오.", "");
                        return false;
                    }
                }
                else
                {
                    if (cmbSalePrice.SelectedIndex == 0)
                    {
                        MsgBox.ShowInformation("매출가는 필수 입니다.\n\n[ * ]이 아닌 다른 필드를 선택해주십시오.", "");
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// 자료검사
        /// </summary>
        private bool IsValidExcelData()
        {
            // The date pass runs first, so every order and delivery date in the range is known to
            // parse before IsValidDataType calls DateTime.Parse on them.
            if (!this.IsValidDealDate()) return false;
            if (!this.IsValidDataType()) return false;

            return true;
        }

        /// <summary>
        /// 날짜 값 체크
        /// </summary>
        private bool IsValidDealDate()
        {
            bool ret = true;

            // Stops at the first invalid or closed date, logging the row and field.
            int start = m_fromIndex - 1;
            for (int i = start; i < m_toIndex; i++)
            {
                string deliverydate = string.Empty;
                string orddate = string.Empty;

                // Unmapped date columns are skipped. IsValidCompareComboBox has already made the
                // order date mandatory.
                if (cmbOrddate.SelectedIndex > 0)
                {

                    deliverydate = dataGridExcel.GetCellValue(i, dataGridExcel.Columns[cmbOrddate.SelectedIndex]).ToString();
                    DateTime datetime = new DateTime();
                    if (!IsDate(deliverydate, ref datetime))
                    {
                        ret = false;
                        this.AddLog(ImportErrorType.DATA, i, cmbOrddate);
                        return ret;
                    }

                    // A date on or before GVar.ConfigDB.LastClosingDate counts as closed. Compare
                    // returns 0 for equal values, so the closing date itself is rejected.
                    if (DateTime.Compare(datetime, GVar.ConfigDB.LastClosingDate) <= 0)
                    {
                        ret = false;
                        m_isClosedData = true;
                        this.AddLog(ImportErrorType.CLOSING_DATA, i, cmbOrddate);
                        return ret;
                    }
                }
                if (cmbDealdate.SelectedIndex > 0)
                {
                    orddate = dataGridExcel.GetCellValue(i, dataGridExcel.Columns[cmbDealdate.SelectedIndex]).ToString();
                    DateTime datetime = new DateTime();
                    if (!IsDate(orddate, ref datetime))
                    {
                        ret = false;
                        this.AddLog(ImportErrorType.DATA, i, cmbDealdate);
                        return ret;
                    }

                    if (DateTime.Compare(datetime, GVar.ConfigDB.LastClosingDate) <= 0)
                    {
                        ret = false;
                        m_isClosedData = true;
                        this.AddLog(ImportErrorType.CLOSING_DATA, i, cmbDealdate);
                        return ret;
                    }
                }


            }

            return ret;
        }

        /// <summary>
        /// 날짜 체크
        /// </summary>
        private bool IsDate(Object value, ref DateTime datevalue)
        {
            // Parses value.ToString() with DateTime.TryParse and copies the result out only on
            // success.
            DateTime dt;
            if (DateTime.TryParse(value.ToString(), out dt))
            {
                datevalue = dt;
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// 데이터 타입 체크
        /// </summary>
        private bool IsValidDataType()
        {
            bool ret = true;

            // LoadMaster and LoadDetail reset MasterIndex and reload both working tables, so each
            // check builds the master and detail rows from scratch.
            if (!LoadMaster())
                return false;

            if (!LoadDetail())
                return false;

            // The dialog's maximum is m_toIndex, and it is advanced once for each row visited.
            double maxValue = double.Parse(m_toIndex.ToString());

            ProgressDialog pd = new ProgressDialog();

            string bizName = string.Empty;
            if (m_bizMode == BizMode.BUY)
            {
                bizName = "발주";

            }
            else
            {
                bizName = "수주";
            }
            pd.Show(this.Owner, bizName + "자료 유효성 검사중...", maxValue);

            int start = m_fromIndex - 1;

            for (int i = start; i < m_toIndex; i++)
            {
               
                pd.Increase();

                string orddate = string.Empty;
                string deliverydate = string.Empty;
                int ccode = -1;
                string comp_name = string.Empty;
                int pcode = -1;
                int seq = 0;
                string pnorm = string.Empty;
                int packqty       = 0;
                int price_no = 0;
                string pce_bcode1 = string.Empty;
                string pname = string.Empty;
                string code2 = string.Empty;
                int tax_type = 0;
                double dcrate = 0;
                int masterKeyVal = 0;
                double qty = 0;
                double totamt = 0;
                double buyPrice = 0;
                double salePrice = 0;
                double basePrice = 0;
                string remarks = string.Empty;
                
                // DateTime.Parse is safe here because IsValidDealDate has already parsed the same
                // cells. Dates are kept as yyyy-MM-dd text, the form NewMaster groups on.
                DateTime outOrddate = DateTime.Parse(dataGridExcel.GetCellValue(i, dataGridExcel.Columns[cmbOrddate.SelectedIndex]).ToString());
                orddate = outOrddate.ToString("yyyy-MM-dd");

                // Without a delivery date column, the delivery date equals the order date.
                if (cmbDealdate.SelectedIndex > 0)
                {
                    outOrddate = DateTime.Parse(dataGridExcel.GetCellValue(i, dataGridExcel.Columns[cmbDealdate.SelectedIndex]).ToString());
                    deliverydate = outOrddate.ToString("yyyy-MM-dd");
                }
                else
                {
                    deliverydate = orddate;
                }

                ccode = -1;
                if (this.chkShowCName.IsChecked == false)
                {
                    // With one customer for the whole sheet, its code and text come from
                    // fbCustomer. IsValidCustomer guarantees a code is present.
                    ccode = int.Parse(this.fbCustomer.Code);
                    comp_name = fbCustomer.Text;
                }
                else
                {
                    string strColCust = dataGridExcel.GetCellValue(i, dataGridExcel.Columns[cmbCcode.SelectedIndex]).ToString();
                    comp_name = strColCust;

                    // Candidates must be visible, of this mode's biztype or BizType.SALE_PURCHASE,
                    // and either in the login office or shared. The cell is then compared, by
                    // cmbCustType, with comp_name (0), comp_alias (1) or code1 (any other index).
                    string strWhereCust = "hidden = 0 ";
                    strWhereCust += " AND ( biztype = " + (int)m_bizMode + " OR biztype = " + BizType.SALE_PURCHASE + ") ";
                    strWhereCust += " AND ( ocode = " + GVar.LoginUser.OfficeCode + " OR custshare = 1 ) ";
                    if (cmbCustType.SelectedIndex == 0)
                    {
                        strWhereCust += " AND comp_name ='" + GVar.Db.AddSlashes(strColCust) + "'";
                        string tempCcode = GVar.Db.GetMaxData("customers", "code", strWhereCust, false);
                        // An empty GetMaxData result is treated as no match and leaves ccode at
                        // -1.
                        if (tempCcode != "") ccode = int.Parse(tempCcode);
                    }
                    else if (cmbCustType.SelectedIndex == 1)
                    {
                        strWhereCust += " AND comp_alias ='" + GVar.Db.AddSlashes(strColCust) + "'";
                        string tempCcode = GVar.Db.GetMaxData("customers", "code", strWhereCust, false);
                        if (tempCcode != "") ccode = int.Parse(tempCcode);
                    }
                    else
                    {
                        strWhereCust += " AND code1 ='" + GVar.Db.AddSlashes(strColCust) + "'";
                        string tempCcode = GVar.Db.GetMaxData("customers", "code", strWhereCust, false);
                        if (tempCcode != "") ccode = int.Parse(tempCcode);
                    }
                }

                // 해당 거래처가 등록되어있지 않으면
                if (ccode == -1)
                {
                    // An unknown customer opens the customer entry dialog prefilled with the
                    // sheet's name. Saving it lets the row continue under the new code, and
                    // cancelling ends the whole check with a log line.
                    CustomersSaveWindow input = new CustomersSaveWindow(SaveMode.ADDNEW, false);
                    input.Owner         = this.Owner;
                    input.BizType       = m_bizMode;
                    input.comp_name     = comp_name;
                    bool? res = input.ShowDialog();

                    // 새로 생성후 자동 선택
                    if (res == true && input.Code != "")
                        ccode = int.Parse(input.Code);
                    else
                    {
                        this.AddLog(i + "행: 해당 거래처가 등록되어 있지 않습니다.(약칭명 비교)");
                        pd.Close();
                        return false;
                    }
                }

                //m_dtRowMst 새로 만들어줌
                this.NewMaster(ccode, orddate,deliverydate, ref masterKeyVal, ref seq);

                #region [거래처 체크]
                // NewMaster has just given this row its midx and seq. This query loads the
                // customer's price settings, and the BUY and SALE columns are aliased to price_no,
                // dcrate and cur_baln so later code reads one set of names.
                StringBuilder sql = new StringBuilder();
                sql.Append("select c.code, c.comp_alias, c.charge_code, c.charge_code2, c.ceo_name, c.comp_sn, c.telno, c.hpno, c.faxno, c.tradestop_yn, c.vattype, c.limit_amt, limit_amt_off_yn");
                if (m_bizMode == BizMode.BUY)
                {
                    sql.Append(", c.buy_price_no AS price_no, c.buy_dcrate AS dcrate, c.cur_arrear AS cur_baln");
                }
                else
                {
                    sql.Append(", c.sale_price_no AS price_no, c.sale_dcrate AS dcrate, c.cur_recvbl AS cur_baln");
                }
                
                sql.Append(", e1.name AS charge_name");
                sql.Append(" from customers AS c");
                sql.Append(" inner join employees AS e1 on c.charge_code = e1.code");
                sql.AppendFormat(" where c.code = {0}", ccode);

                string strSql = sql.ToString();

                DataTable tbCust = GVar.Db.GetDataTable(strSql, true, false);

                // The inner join with employees returns no row when charge_code has no matching
                // employee. The check then returns false without a log entry.
                if (tbCust == null || tbCust.Rows.Count == 0)
                {
                    pd.Close();
                    return false;
                }
                m_dtRowCust = tbCust.Rows[0];
                price_no = (int)m_dtRowCust["price_no"];
                tax_type = Convert.ToInt32(m_dtRowCust["vattype"]);
                dcrate = GMod.ConvertToDouble(m_dtRowCust["dcrate"].ToString());
                #endregion

                #region [상품코드 체크]
                string code = string.Empty;

                // The code, barcode, name, norm and code2 cells are read only when their combos
                // are mapped, and stay empty otherwise.
                if (cmbPcode.SelectedIndex > 0)
                    code = dataGridExcel.GetCellValue(i, dataGridExcel.Columns[cmbPcode.SelectedIndex]).ToString();

                if (cmbPce_bcode1.SelectedIndex > 0)
                {
                    pce_bcode1 = dataGridExcel.GetCellValue(i, dataGridExcel.Columns[cmbPce_bcode1.SelectedIndex]).ToString();
                }
                // Barcodes over 20 characters end the check with a log entry.
                if (pce_bcode1.Length > 20)
                {
                    this.AddLog(i + "행의 바코드 길이가 너무 깁니다. 최대 20자까지 가능합니다.");
                    pd.Close();
                    return false;
                }

                if (cmbPname.SelectedIndex > 0)
                {
                    pname = dataGridExcel.GetCellValue(i, dataGridExcel.Columns[cmbPname.SelectedIndex]).ToString();
                }
                if (cmbPnorm.SelectedIndex > 0)
                {
                    pnorm = dataGridExcel.GetCellValue(i, dataGridExcel.Columns[cmbPnorm.SelectedIndex]).ToString();
                }

                if (cmbCode2.SelectedIndex > 0)
                {
                    code2 = dataGridExcel.GetCellValue(i, dataGridExcel.Columns[cmbCode2.SelectedIndex]).ToString();
                }


                // The branch is chosen by recognition type: 0 looks up code1; 1 looks up a
                // non-empty barcode; 2 looks up name and norm, both non-empty. If no earlier
                // branch applies, a non-empty code2 is used. If none applies, pcode stays -1.
                if (cmbProdCmpType.SelectedIndex == 0)         // ProductCode
                {
                    pcode = GMod.ConvertToInt(GVar.Db.GetMaxData("product_m", "code", "code1 ='" + GVar.Db.AddSlashes(code) + "'", false));
                }
                else if (cmbProdCmpType.SelectedIndex == 1 && pce_bcode1 != "")    // Barcode
                {
                    // The barcode may match any of the three piece or three box barcode columns of
                    // product_m.
                    string strWhere = "(pce_bcode1 ='" + GVar.Db.AddSlashes(pce_bcode1) + "' OR ";
                    strWhere += "pce_bcode2 ='" + GVar.Db.AddSlashes(pce_bcode1) + "' OR ";
                    strWhere += "pce_bcode3 ='" + GVar.Db.AddSlashes(pce_bcode1) + "' OR ";
                    strWhere += "box_bcode1 ='" + GVar.Db.AddSlashes(pce_bcode1) + "' OR ";
                    strWhere += "box_bcode2 ='" + GVar.Db.AddSlashes(pce_bcode1) + "' OR ";
                    strWhere += "box_bcode3 ='" + GVar.Db.AddSlashes(pce_bcode1) + "')";

                    pcode = GMod.ConvertToInt(GVar.Db.GetMaxData("product_m", "code", strWhere, false));
                }
                else if (cmbProdCmpType.SelectedIndex == 2 && pname != "" && pnorm != "")    // ProdName, Norm
                {
                    // An empty result leaves pcode at -1, and for type 2 that case continues to
                    // the new-product branch.
                    string prodTemp = GVar.Db.GetMaxData("product_m", "code", "name ='" + GVar.Db.AddSlashes(pname) + "' AND norm = '" + GVar.Db.AddSlashes(pnorm) + "'", false);

                    if (prodTemp != "")
                    {
                        pcode = int.Parse(prodTemp);
                    }
                }
                else if (code2.Length > 0)     // Code2
                {
                    // This fallback also runs for types 1 and 2 when their key cells are empty, so
                    // a code2 column can still find the product.
                    pcode = GMod.ConvertToInt(GVar.Db.GetMaxData("product_m", "code", "code2 = '" + GVar.Db.AddSlashes(code2) + "'", false));
                }

                // Codes over 6 characters end the check, even when the product was found by
                // another key.
                if (code.Length > 6)
                {
                    this.AddLog(i + "행의 상품코드 길이가 너무 깁니다. 최대 6자까지 가능합니다.");
                    pd.Close();
                    return false;
                }

                // A zero result with a non-empty code cell is retried by code1, whatever
                // recognition type is chosen.
                if (code.Length > 0 && pcode == 0)
                {
                    pcode = GMod.ConvertToInt(GVar.Db.GetMaxData("product_m", "code", "code1 ='" + GVar.Db.AddSlashes(code) + "'", false));
                }

                // -1 means no lookup ran or a name and norm lookup found nothing. Only type 2 may
                // continue from here, to create the product.
                if (pcode == -1 && cmbProdCmpType.SelectedIndex != 2)
                {
                    this.AddLog(i + "행: 존재하는 코드와 상품명/규격이 다릅니다." + code + " " + pname + " " + pnorm);
                    pd.Close();
                    return false;
                }


                // 0 is treated as not found for types 0, 1 and 3, and each gets its own log text.
                if (pcode == 0 && cmbProdCmpType.SelectedIndex == 0)
                {
                    this.AddLog(i + "행: 해당 상품코드로 저장된 상품이 없습니다." + code);
                    pd.Close();
                    return false;
                }
                else if (pcode == 0 && cmbProdCmpType.SelectedIndex == 1)
                {
                    this.AddLog(i + "행: 해당 바코드로 저장된 상품이 없습니다." + pce_bcode1);
                    pd.Close();
                    return false;
                }
                else if (pcode == 0 && cmbProdCmpType.SelectedIndex == 3)
                {
                    this.AddLog(i + "행: 해당 관리코드로 저장된 상품이 없습니다." + code2);
                    pd.Close();
                    return false;
                }

                #endregion

                #region [상품 단가 + 행추가]
                strSql = string.Empty;
                // Reads name, norm, packqty, tax_yn and the prices from product_d for the login
                // office only.
                strSql +=   "select a.name, a.norm, a.packqty, b.buyprice, b.saleprice, b.baseprice, a.tax_yn, b.ocode, b.pcode from ";
                strSql +=   "product_m AS a ";
                strSql +=   "inner join product_d AS b on ( a.code = b.pcode  ";
                strSql +=   " and b.ocode = " + GVar.LoginUser.OfficeCode +" )";
                strSql += string.Format(" WHERE a.{0} = {1}", "code", pcode);

                int taxYN = 0;
                string unit = string.Empty;
                // Unit and category cells are read here but used only when a new product is
                // created.
                if (cmbUnit.SelectedIndex > 0)
                {
                    unit = dataGridExcel.GetCellValue(i, dataGridExcel.Columns[cmbUnit.SelectedIndex]).ToString();
                }
                int newCateCode = 0;
                string prod_cate_name = string.Empty;
                if (cmbProd_cate_name.SelectedIndex > 0)
                {
                    prod_cate_name = dataGridExcel.GetCellValue(i, dataGridExcel.Columns[cmbProd_cate_name.SelectedIndex]).ToString();
                }

                // A product found in product_m without a product_d row for the login office gets
                // that row, its prices 0 as a new product's; only a product not found goes to the
                // new-product branch.
                DataRow prow = GVar.Db.GetDataRow(strSql);
                if (prow == null && pcode > 0)
                {
                    if (GVar.Db.ExecuteNonQuery("INSERT INTO product_d (pcode, ocode, buyprice, saleprice, baseprice, data_updater) VALUES (@pcode, @ocode, 0, 0, 0, @user)",
                        new[] { GVar.Db.CreateDbParameter("@pcode", pcode), GVar.Db.CreateDbParameter("@ocode", GVar.LoginUser.OfficeCode), GVar.Db.CreateDbParameter("@user", GVar.LoginUser.UserCode) }) <= 0)
                    {
                        pd.Close();
                        return false;
                    }
                    prow = GVar.Db.GetDataRow(strSql);
                }
                // For a found product, the name and norm from the database replace the sheet's, so
                // the detail row shows the registered product.
                if (prow != null && pcode != 0)
                {
                    pname = prow["name"].ToString();
                    pnorm = prow["norm"].ToString();
                    packqty = int.Parse(prow["packqty"].ToString());
                    buyPrice = GMod.ConvertToDouble(prow["buyprice"].ToString());
                    salePrice = GMod.ConvertToDouble(prow["saleprice"].ToString());
                    basePrice = GMod.ConvertToDouble(prow["baseprice"].ToString());
                    taxYN = int.Parse(prow["tax_yn"].ToString());                    

                    // Only a changed price is logged. UpdateProduct returns false both when
                    // nothing changed and when price updates do not apply.
                    if (UpdateProduct(prow, pcode, i))
                    {
                        this.AddLog((i+1).ToString() + "행: 단가업데이트");
                    }
                }
                else
                {
                    // ** 상품분류 처리
                    if (prod_cate_name != "")
                    {
                        //-- 상품분류(소분류)에서 찾기
                        strSql = string.Format("SELECT code FROM product_category3 WHERE name = '{0}'", GVar.Db.AddSlashes(prod_cate_name));
                        // The category name is matched by exact name in product_category3. A miss,
                        // or an empty cell, falls back to the lowest level-2 product_category
                        // code.
                        newCateCode = GMod.ConvertToInt(Convert.ToString(GVar.Db.ExecuteScalarObject(strSql)));
                    }
                    if (newCateCode == 0)
                    {
                        strSql = "SELECT MIN(code)  FROM product_category WHERE lv = 2 ";
                        newCateCode = GMod.ConvertToInt(GVar.Db.ExecuteScalarObject(strSql).ToString());
                    }

                    // ** 과세/면세 처리
                    int newTaxYn = 0;
                    // With no tax column mapped, the new product's tax_yn is 0.
                    if (cmbVat.SelectedIndex > 0)
                    {
                        string strVatYn = dataGridExcel.GetCellValue(i, dataGridExcel.Columns[cmbVat.SelectedIndex]).ToString();
                        // The tax column must hold an integer. An empty cell gives 0, and any
                        // other text stops the check.
                        if (strVatYn != "" && !int.TryParse(strVatYn, out newTaxYn))
                        {
                            this.AddLog(ImportErrorType.TYPE_CASTING, i, cmbVat);
                            pd.Close();
                            return false;
                        }
                    }

                    // ** 비고 처리
                    if (cmbRemarks.SelectedIndex > 0)
                    {
                        remarks = dataGridExcel.GetCellValue(i, dataGridExcel.Columns[cmbRemarks.SelectedIndex]).ToString();
                    }

                    // LoadDataTable with "-1" gives an empty table with the product columns, and
                    // GetNewRow makes the single row filled in below.
                    ProductTable product = new ProductTable(GVar.Db);
                    DataTable prodTable;
                    product.LoadDataTable(out prodTable, "-1");     // 데이터 구조만 가져옴

                    // DataRow 생성
                    product.GetNewRow(prodTable);

                    // 기본 입력
                    prodTable.Rows[0]["code2"] = code2;

                    // code1 is the sheet's code cell if present, otherwise the pcode from the
                    // lookup, and otherwise a code from product.GetNewCode. For example, a type 2
                    // row with no code cell and pcode -1 gets a generated code.
                    if (pcode == -1)
                    {
                        prodTable.Rows[0]["code1"] = string.Empty; 
                    }
                    else
                    {
                        prodTable.Rows[0]["code1"] = pcode;
                    }

                    if (code != "")
                    {
                        prodTable.Rows[0]["code1"] = code;
                    }

                    if (prodTable.Rows[0]["code1"].ToString().Equals(string.Empty))
                    {
                        prodTable.Rows[0]["code1"] = product.GetNewCode();
                    }

                    // code ends up holding the final code1, so the product can be found again
                    // after the insert.
                    if (code.Equals(string.Empty))
                    {
                        code = prodTable.Rows[0]["code1"].ToString();
                    }

                    

                    prodTable.Rows[0]["pce_bcode1"] = pce_bcode1;
                    prodTable.Rows[0]["name"] = pname;
                    prodTable.Rows[0]["norm"] = pnorm;
                    prodTable.Rows[0]["unit"] = unit;
                    prodTable.Rows[0]["prod_cate_code"] = newCateCode;
                    prodTable.Rows[0]["tax_yn"] = newTaxYn;
                    taxYN = newTaxYn;
                    prodTable.Rows[0]["stock_mng_yn"] = true;
                    prodTable.Rows[0]["remarks"] = remarks;

                    // INSERT
                    if (!product.InsertRow(prodTable.Rows[0], true))
                    {
                        pd.Close();
                        return false;
                    }

                    // The new product's key is read back by code1, because the detail row needs
                    // product_m's code.
                    pcode = GMod.ConvertToInt(GVar.Db.GetMaxData("product_m", "code", "code1 ='" + GVar.Db.AddSlashes(code) + "'", false));

                    this.AddLog((i+1).ToString() + "행: 신규상품 추가" + pcode + " " + pname + " " + pnorm);
                }

                // An empty quantity cell leaves qty at 0.
                if (cmbQty.SelectedIndex > 0)
                {
                    string strQty = dataGridExcel.GetCellValue(i, dataGridExcel.Columns[cmbQty.SelectedIndex]).ToString();
                    if (strQty != "")
                        qty = GMod.ConvertToDouble(strQty);
                }

                double box_qty = 0;
                double pce_qty = 0;
                double supamt = 0;
                double vat = 0;
                double price = 0;
                double dc = 0;

                // With automatic pricing, FnPrice.GetCustPrice picks the price from the customer's
                // price list number and the product's stored prices as of the order date.
                // Otherwise the mapped sheet price for the mode is used.
                if (chkAutoPrice.IsChecked == true)
                {
                    price = J3Main.DbObject.FnPrice.GetCustPrice(GVar.Db, pcode, ccode, m_bizMode, GVar.LoginUser.OfficeCode, DateTime.Parse(orddate), price_no, buyPrice, salePrice, basePrice, false);
                    
                }
                else
                {
                    // An unmapped price column keeps the stored product price read above, or 0 for
                    // a new product.
                    if (cmbBuyPrice.SelectedIndex > 0)
                    {
                        buyPrice = GMod.ConvertToDouble(dataGridExcel.GetCellValue(i, dataGridExcel.Columns[cmbBuyPrice.SelectedIndex]).ToString());
                    }
                    if (cmbSalePrice.SelectedIndex > 0)
                    {
                        salePrice = GMod.ConvertToDouble(dataGridExcel.GetCellValue(i, dataGridExcel.Columns[cmbSalePrice.SelectedIndex]).ToString());
                    }

                    if (m_bizMode == BizMode.SALE) price = salePrice;
                    else price = buyPrice;
                    
                }

                // Splits qty into box and piece quantities using the product's packqty.
                GMod.CalculateQtyToBox(qty, packqty, out box_qty, out pce_qty);

                // LastPriceKind is static state left by the most recent FnPrice price lookup. It
                // must be read after GetCustPrice. When prices come from the sheet, it is not
                // consulted.
                bool isSpecialPrice = (chkAutoPrice.IsChecked == true && J3Main.DbObject.FnPrice.LastPriceKind == J3Main.DbObject.FnPrice.PriceKind.SPECIAL);
                TaxType tax_type2 = (TaxType)taxYN;
                TaxCalculateType shr_type = (TaxCalculateType)tax_type;
                // The amount is rounded to OptAmtDecNum decimals, with halves away from zero. For
                // example, qty 3 at price 333.5 with 0 decimals gives 1000.5, rounded to 1001.
                double amt = System.Math.Round(qty * price, GVar.ConfigDB.OptAmtDecNum, MidpointRounding.AwayFromZero);

                // Splits the amount into supply amount, VAT and total, using the product's tax
                // type and the customer's vattype.
                J3Main.DbObject.FnPrice.GetAmtVatTot(amt, tax_type2, shr_type, out supamt, out vat, out totamt, 0);

                // 할인 처리
                double price2;
                bool isAvailableApply;
                // The discount call returns either a new unit price (isAvailableApply true) or a
                // discount amount. A new price replaces the old one and the amounts are
                // recomputed. A discount amount is stored in dc and subtracted from the total
                // only.
                price2 = J3Main.DbObject.FnPrice.GetAllDiscount(GVar.Db, m_bizMode, DateTime.Parse(orddate), ccode, pcode, dcrate, qty, price, isSpecialPrice, totamt, out isAvailableApply);
                if (isAvailableApply)
                {
                    price = price2;
                    amt = Math.Round(qty * price, GVar.ConfigDB.OptAmtDecNum, MidpointRounding.AwayFromZero);
                    J3Main.DbObject.FnPrice.GetAmtVatTot(amt, tax_type2, shr_type, out supamt, out vat, out totamt, 0);
                }
                else
                {
                    dc = price2;
                    totamt -= dc;
                }
                #endregion

                // DB처리
                m_dtRowDet = m_dbMst.GetNewRow(m_dtTableDet);
                // The detail row joins its master by the provisional midx from NewMaster and is
                // numbered by seq. DataImport later swaps that midx for the real one.
                m_dtRowDet["midx"] = masterKeyVal;
                m_dtRowDet["pname"] = pname;
                m_dtRowDet["pnorm"] = pnorm;
                m_dtRowDet["seq"] = seq;
                m_dtRowDet["pcode"] = pcode;
                m_dtRowDet["tax_type"] = taxYN;
                m_dtRowDet["box_qty"] = box_qty;
                m_dtRowDet["pce_qty"] = pce_qty;
                m_dtRowDet["qty"] =  qty;
                m_dtRowDet["price"] = price;
                m_dtRowDet["sup_amt"] = supamt;
                m_dtRowDet["vat"] = vat;
                m_dtRowDet["dc"] = dc;
                m_dtRowDet["tot_amt"] = totamt;
                m_dtRowDet["remarks"] = remarks;
                m_dtRowDet["data_creator"] = GVar.LoginUser.UserCode;
                m_dtRowDet["data_updater"] = GVar.LoginUser.UserCode;
            }
            // Success means every row in the range produced a master and detail row in the working
            // tables.
            pd.Close();

            return ret;
        }

        /// <summary>
        /// Product 수정
        /// </summary>
        private bool UpdateProduct(DataRow dtRow, int pcode, int i)
        {
            // Stored prices are never changed when prices come automatically. The method returns
            // true only when a price was written.
            if (chkAutoPrice.IsChecked == true)
            {
                return false;
            }

            // Stored prices are compared with the sheet's. Unmapped or zero sheet prices count as
            // 0 and never overwrite a stored price.
            double buyPrice_temp = GMod.ConvertToDouble(dtRow["buyPrice"].ToString());
            double salePrice_temp = GMod.ConvertToDouble(dtRow["salePrice"].ToString());
            double buyPriceTemp = 0;
            double salePriceTemp = 0;

            if (cmbBuyPrice.SelectedIndex > 0)
            {
                buyPriceTemp = GMod.ConvertToDouble(dataGridExcel.GetCellValue(i, dataGridExcel.Columns[cmbBuyPrice.SelectedIndex]).ToString());
            }
            if (cmbSalePrice.SelectedIndex > 0)
            {
                salePriceTemp = GMod.ConvertToDouble(dataGridExcel.GetCellValue(i, dataGridExcel.Columns[cmbSalePrice.SelectedIndex]).ToString());
            }

            // A side applies only when its checkbox is on and the stored price is nonzero. When
            // neither applies, nothing is loaded or written, so a product with stored price 0
            // keeps it.
            if ((chkApplyBase1.IsChecked == false || buyPrice_temp == 0) && (chkApplyBase2.IsChecked == false || salePrice_temp == 0))
            {
                return false;
            }

            ProductTable product = new ProductTable(GVar.Db);
            DataTable prodTable;
            product.LoadDataTable(out prodTable, pcode.ToString());
            bool isModify = false;

            // 단가 수정
            if (chkApplyBase1.IsChecked == true && buyPriceTemp != 0 && buyPrice_temp != buyPriceTemp)
            {
                // Only nonzero sheet prices that differ from the stored price are written. For
                // example, stored 1000, sheet 1200 and apply1 on gives buyprice 1200.
                prodTable.Rows[0]["buyprice"] = buyPriceTemp;
                isModify = true;
            }

            if (chkApplyBase2.IsChecked == true && salePriceTemp != 0 && salePrice_temp != salePriceTemp)
            {
                prodTable.Rows[0]["salePrice"] = salePriceTemp;
                isModify = true;
            }

            // UpdateRow is called only when a price was changed.
            if (isModify && product.UpdateRow(prodTable.Rows[0], true))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Master Data 가져오기
        /// </summary>
        private bool LoadMaster()
        {
            // MasterIndex is reset to 0 and the query filters on midx 0. The resulting table is
            // the working store that NewMaster appends masters to. Its data_updater_name and
            // data_creator_name columns are filled by NewMaster.
            MasterIndex = 0;
            StringBuilder sql = new StringBuilder();
            sql.Append("select s.*");
            sql.Append(", e1.name AS data_updater_name, e2.name AS data_creator_name");
            sql.AppendFormat(" FROM {0} AS s", MST_TABLE_NAME);
            sql.Append(" INNER JOIN employees AS e1 on s.data_updater=e1.code");
            sql.Append(" INNER JOIN employees AS e2 on s.data_creator=e2.code");
            sql.AppendFormat(" where s.midx={0}", MasterIndex);

            string strSql = sql.ToString();

            // The previous working table is disposed and m_dtRowMst cleared, so no row from an
            // earlier check is reused.
            if (m_dtTableMst != null)
            {
                m_dtRowMst = null;
                m_dtTableMst.Dispose();
            }
            m_dtTableMst = GVar.Db.GetDataTable(strSql, true, false);
            
            return true;
        }

        /// <summary>
        /// 새로 Master Data 생성
        /// </summary>
        private void NewMaster(int _ccode, string _orddate, string _deliverydate, ref int masterKeyVal, ref int seq)
        {
            // The first master of a check gets midx 1.
            if (MasterIndex <= 0)
            {
                this.MasterIndex = 1;
            }

            // Rows with the same customer and order date share one master. This grouping relies on
            // GetNewRow having put earlier masters into m_dtTableMst.
            DataRow[] rows = m_dtTableMst.Select(string.Format(" ccode = {0} AND orddate = '{1}'", _ccode, _orddate));
            if (rows.Length == 0)
            {
                // A new master also gets fresh table helpers. DataImport uses the last pair for
                // all rows.
                m_dbMst = new SaleOrderMstTable(GVar.Db, this.m_bizMode);

                m_dbDet = new SaleOrderDetTable(GVar.Db, this.m_bizMode);


                m_dtRowMst = m_dbMst.GetNewRow(m_dtTableMst);
                m_dtRowMst.SetField("orddate", _orddate);
                m_dtRowMst.SetField("deliverydate", _deliverydate);
                m_dtRowMst.SetField("ocode", GVar.LoginUser.OfficeCode);
                m_dtRowMst.SetField("input_type", DataInputPath.EXCEL);
                m_dtRowMst.SetField("data_creator", GVar.LoginUser.UserCode);
                m_dtRowMst.SetField("data_creator_name", GVar.LoginUser.UserName);
                m_dtRowMst.SetField("data_updater", GVar.LoginUser.UserCode);
                m_dtRowMst.SetField("data_updater_name", GVar.LoginUser.UserName);

                if (_ccode > 0)
                    m_dtRowMst.SetField("ccode", _ccode);

               // The provisional midx is handed back, then MasterIndex is advanced. For example,
               // the first master gets 1 and MasterIndex becomes 2 for the next new customer and
               // date.
               m_dtRowMst.SetField("midx", this.MasterIndex);

                masterKeyVal = this.MasterIndex;

                this.MasterIndex = this.MasterIndex + 1;

                // The first detail under a new master is seq 1.
                seq = 1;
            }
            else
            {
                // For an existing master, seq is one more than the number of detail rows already
                // under that midx. If none exist yet, seq keeps the caller's value, which
                // IsValidDataType passes as 0.
                masterKeyVal = (int)rows[0]["midx"];
                DataRow[] getSeqVals = m_dtTableDet.Select(" midx = " + masterKeyVal);
                if (getSeqVals.Length > 0)
                {
                    seq = getSeqVals.Length + 1;
                }
            }

            // Marks m_dtRowMst, the most recently created master, as unchanged.
            m_dtRowMst.AcceptChanges();
        }

        

        /// <summary>
        /// Detail Data 초기화
        /// </summary>
        private bool LoadDetail()
        {
             // Resets MasterIndex and reloads the detail working table with the same midx 0
             // filter. It adds a constant special_price_yn column of 0.
             MasterIndex = 0;

            StringBuilder sql = new StringBuilder();
            sql.Append("select s.*, 0 AS special_price_yn ");
            sql.AppendFormat(" from {0} s", DET_TABLE_NAME);
            sql.AppendFormat(" where s.midx={0}", MasterIndex);

            string strSql = sql.ToString();

            if (m_dtTableDet != null)
                m_dtTableDet = null;

            m_dtTableDet = GVar.Db.GetDataTable(strSql, true, false);
            return true;
        }

        /// <summary>
        /// DB INSERT
        /// </summary>
        private bool DataImport()
        {

            // Assumes a successful IsValidExcelData in the same click, since it only writes the
            // rows that check left in m_dtTableMst and m_dtTableDet.
            int importCnt = 0;
            // The progress bar counts detail rows, the unit importCnt also counts.
            double maxValue = m_dtTableDet.Rows.Count;

            ProgressDialog pd = new ProgressDialog();

            string bizName = string.Empty;
            if (m_bizMode == BizMode.BUY)
            {
                bizName = "발주";

            }
            else
            {
                bizName = "수주";
            }
            pd.Show(this.Owner, bizName + "자료 가져오는 중...", maxValue);
            
            // oldMidx keeps each master's provisional midx so its details can be found after the
            // insert.
            int oldMidx = 0;

            if (m_dtTableMst.Rows.Count > 0)
            {
                foreach (DataRow row in m_dtTableMst.Rows)
                {
                    oldMidx = (int)row["midx"];
                    // Each master is validated and inserted before its details. The first failure
                    // stops the import, and masters and details already inserted stay in the
                    // database.
                    if (!m_dbMst.IsValidInput(SaveMode.ADDNEW, row))
                    {
                        if (m_dbMst.LastInvalidErrMessage != string.Empty)
                        {
                            MessageBox.Show(m_dbMst.LastInvalidErrMessage);
                        }
                        else
                        {
                            MessageBox.Show("알 수 없는 오류 발생!");
                        }

                        pd.Close();
                        return false;
                    }
                    if (!m_dbMst.InsertRow(row, true))
                    {
                        pd.Close();
                        return false;
                    }
                    this.MasterIndex = (int)row["midx"];
                    // Details are selected by oldMidx, the midx from before the insert. MasterIndex
                    // may already hold the value read back after InsertRow, so swapping oldMidx for
                    // MasterIndex here would match the wrong or no detail rows.
                    DataRow[] rows = m_dtTableDet.Select(" midx = " + oldMidx);
                    foreach (DataRow detRow in rows)
                    {
                        pd.Increase();

                        if (!m_dbDet.IsValidInput(SaveMode.ADDNEW, detRow))
                        {
                            if (m_dbDet.LastInvalidErrMessage != string.Empty)
                            {
                                MessageBox.Show(m_dbDet.LastInvalidErrMessage);
                            }
                            else
                            {
                                MessageBox.Show("알 수 없는 오류 발생!");
                            }

                            pd.Close();
                            return false;
                        }

                        // Details are switched from the provisional midx to the inserted master's
                        // midx just before their own insert.
                        detRow["midx"] = this.MasterIndex;
                        
                        if (!m_dbDet.InsertRow(detRow, row, true))
                        {
                            pd.Close();
                            return false;
                        }
                        // Writes midx, seq and creation time for each inserted detail to the log
                        // file that SaleDataDelete reads.
                        this.AddTextLog(MasterIndex.ToString(), detRow["seq"].ToString(), detRow["data_created"].ToString());
                        importCnt++;
                    }

                }
            }

            pd.Close();

            // The count is of detail rows, not masters.
            this.AddLog(importCnt + "건의 자료를 가져오기 하였습니다.");
            return true;
        }

        /// <summary>
        /// Master 등록
        /// </summary>
        private bool InsertMaster()
        {
            // Refuses read-only users and closed data, checks the credit limit in SALE mode, then
            // inserts m_dtRowMst.
            if (m_isReadOnlyAuth)
            {
                MjLib.MsgBox.ShowInformation("읽기전용 권한이므로 입력을 할 수 없습니다.", "");
                return false;
            }

            if (m_isClosedData)
            {
                MjLib.MsgBox.ShowInformation(J3Main.Properties.Resources.MSG_DATA_CLOSED, "");
                return false;
            }

            // 여신제한 체크
            if (m_bizMode == BizMode.SALE && CustomersTable.IsOverCreditLimit(m_dtRowCust, (double)m_dtRowCust["cur_baln"], 0, false))
            {
                // In SALE mode, a customer over the credit limit, judged from m_dtRowCust and its
                // cur_baln, stops the insert. No message is shown here.
                return false;
            }

            if (!m_dbMst.IsValidInput(SaveMode.ADDNEW, m_dtRowMst))
            {
                if (m_dbMst.LastInvalidErrMessage != string.Empty)
                {
                    MessageBox.Show(m_dbMst.LastInvalidErrMessage);
                }
                else
                {
                    MessageBox.Show("알 수 없는 오류 발생!");
                }
                return false;
            }
            if (!m_dbMst.InsertRow(m_dtRowMst, true))
            {
                return false;
            }
            // The midx read back after the insert is written into the first detail row of
            // m_dtTableDet.
            this.MasterIndex = (int)m_dtRowMst["midx"];
            m_dtTableDet.Rows[0]["midx"] = MasterIndex;



            return true;
        }
        #endregion

        private void chkShowCName_Click(object sender, RoutedEventArgs e)
        {
            // The choice is saved at once, and the panels are switched to match.
            this.m_cfgForm.SetValue("거래처필드지정", chkShowCName.IsChecked.ToString());
            this.Setting_ShowCName();           
        }

        private void Setting_ShowCName()
        {
            // With sheet-based customers, the customer column and recognition type are shown and
            // fbCustomer is disabled and cleared. Otherwise the column is hidden and the find box
            // is used.
            if (chkShowCName.IsChecked == true)
            {
                pnlCcode.Visibility = Visibility.Visible;
                fbCustomer.IsEnabled = false;
                fbCustomer.Text = string.Empty;
                cmbCustType.IsEnabled = true;
            }
            else
            {
                pnlCcode.Visibility = Visibility.Hidden;
                fbCustomer.IsEnabled = true;
                cmbCustType.IsEnabled = false;
            }
        }
        private void chkAutoPrice_Click(object sender, RoutedEventArgs e)
        {
            // Saved immediately. With automatic pricing, the price columns and base-price options
            // are hidden because they are not used.
            this.m_cfgForm.SetValue("단가자동처리", chkAutoPrice.IsChecked.ToString());
            this.Setting_AutoPrice();       
        }

        private void Setting_AutoPrice()
        {
            if (chkAutoPrice.IsChecked == true)
            {
                pnlBuyPrice.Visibility = Visibility.Collapsed;
                pnlSalePrice.Visibility = Visibility.Collapsed;
                pnlApplyBase1.Visibility = Visibility.Collapsed;
                pnlApplyBase2.Visibility = Visibility.Collapsed;
            }
            else
            {
                pnlBuyPrice.Visibility = Visibility.Visible;
                pnlSalePrice.Visibility = Visibility.Visible;
                pnlApplyBase1.Visibility = Visibility.Visible;
                pnlApplyBase2.Visibility = Visibility.Visible;
            }
        }


        private void cmbCustType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only real user changes are saved. A change with no removed item, such as the initial
            // selection, is skipped.
            if (e.RemovedItems.Count == 0 || cmbCustType.Items.Count == 0)
            {
                return;
            }

            this.m_cfgForm.SetValue("cmbCustType", cmbCustType.SelectedIndex.ToString());
        }

        private void cmbStoreHouses_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void cmbProdCmpType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0 || cmbProdCmpType.Items.Count == 0)
            {
                return;
            }

            this.m_cfgForm.SetValue("cmbProdCmpType", cmbProdCmpType.SelectedIndex.ToString());
        }

        /// <summary>
        /// Builds one sales master from m_dtRowMst and one detail from m_dtRowDet, inserts both,
        /// and returns their midx and seq. Both outs stay -1 on failure.
        /// </summary>
        private bool ExportToSale(out int saleMstIndex, out int saleDetIndex, string dealdate)
        {
            saleMstIndex = -1;
            saleDetIndex = -1;
            DataRow row = null;

            // An empty table shaped like the sale master table gives the new row. The deal date,
            // customer and office come from the order master.
            TableBase dbMaster = new SaleMstTable(GVar.Db, m_bizMode);
            DataTable table = GVar.Db.GetEmptyDataTable(dbMaster.TableName);
            row = dbMaster.GetNewRow(table);
            row["dealdate"] = m_dtRowMst["dealdate"];
            row["ccode"] = m_dtRowMst["ccode"];
            row["ocode"] = m_dtRowMst["ocode"];
            row["input_type"] = DataInputPath.ORDER_DETAIL_TO_SALE;       // 구분값 넣어주기
            row["data_creator"] = GVar.LoginUser.UserCode;
            row["data_updater"] = GVar.LoginUser.UserCode;
            
            if (!dbMaster.IsValidInput(SaveMode.ADDNEW, row))
            {
                if (dbMaster.LastInvalidErrMessage != string.Empty)
                {
                    MessageBox.Show(dbMaster.LastInvalidErrMessage);
                }
                else
                {
                    MessageBox.Show("알 수 없는 오류 발생!");
                }

                return false;
            }

            if (!dbMaster.InsertRow(row, true))
            {
                return false;
            }

            saleMstIndex = (int)row["midx"];

            if (saleMstIndex == -1)
            {
                return false;
            }

            TableBase dbDetail = null;
            DataTable tbDetail = null;
            dbDetail = new SaleDetTable(GVar.Db, m_bizMode);
            tbDetail = GVar.Db.GetEmptyDataTable(dbDetail.TableName);

            // The quantity for the sale is taken from the master row's qty column. When it differs
            // from the order detail's quantity, the amounts are scaled.
            double qty = (double)m_dtRowMst["qty"];

            DataRow detRow = dbDetail.GetNewRow(tbDetail);

            string[] recvKeypairsDetail = new string[]
                    {
                        "pcode", "pname", "pnorm",
                        "price", "remarks"
                    };

            // Product, name, norm, price and remarks are copied unchanged from the order detail.
            for (int i = 0; i < recvKeypairsDetail.Length; i++)
            {
                detRow[recvKeypairsDetail[i]] = m_dtRowDet[recvKeypairsDetail[i]];
            }
            detRow["midx"] = row["midx"];
            detRow["seq"] = 0;

            double tempSupAmt = (double)m_dtRowDet["sup_amt"];
            double tempVat = (double)m_dtRowDet["vat"];
            double tempDc = (double)m_dtRowDet["dc"];
            double tempTotAmt = (double)m_dtRowDet["tot_amt"];
            double tempBoxQty = (double)m_dtRowDet["box_qty"];
            double tempPceQty = (double)m_dtRowDet["pce_qty"];
            double tempQty = (double)m_dtRowDet["qty"];


            // For example, if the order detail has qty 10 at price 1000 and the sale qty is 4,
            // then tempAmt is 4000. With no VAT, the supply amount is simply 4000.
            if (tempQty != qty)
            {
                double tempPrice = (double)m_dtRowDet["price"];
                double tempAmt = tempPrice * qty;

                if (tempVat == 0)
                {
                    tempSupAmt = tempAmt;
                }
                else
                {
                    // If price times qty equals the stored supply amount, the price excludes VAT:
                    // the supply amount is 4000 and VAT is 0.1 of it, 400. Otherwise the price
                    // includes VAT: 4000 / 1.1 = 3636.36, floored to 3636 with rounding type 0,
                    // and VAT is 364.
                    if (tempPrice * tempQty == tempSupAmt)
                    {
                        tempSupAmt = tempAmt;

                        switch (GVar.ConfigDB.OptTaxRoundType)
                        {
                            // Rounding type 0 floors, 1 rounds halves away from zero and 2 rounds
                            // up. Any other value keeps the order detail's own value.
                            case 0: tempVat = Math.Floor(tempAmt * 0.1); break;
                            case 1: tempVat = Math.Round(tempAmt * 0.1, MidpointRounding.AwayFromZero); break;
                            case 2: tempVat = Math.Ceiling(tempAmt * 0.1); break;
                            default: break;
                        }
                    }
                    else
                    {

                        switch (GVar.ConfigDB.OptTaxRoundType)
                        {
                            case 0: tempSupAmt = Math.Floor(tempAmt / 1.1); break;
                            case 1: tempSupAmt = Math.Round(tempAmt / 1.1, MidpointRounding.AwayFromZero); break;
                            case 2: tempSupAmt = Math.Ceiling(tempAmt / 1.1); break;
                            default: break;
                        }
                        tempVat = tempAmt - tempSupAmt;
                    }
                }

                // The discount is scaled by qty / tempQty. For example, a dc of 500 on qty 10
                // becomes Round(500 / 10 * 4) = 200 for qty 4.
                tempDc = Math.Round((double)m_dtRowDet["dc"] / tempQty * qty);
                tempTotAmt = tempSupAmt + tempVat - tempDc;


                // Box and piece counts are per-unit ratios rounded first, then multiplied by the
                // new qty.
                tempBoxQty = Math.Round((double)m_dtRowDet["box_qty"] / tempQty) * qty;
                tempPceQty = Math.Round((double)m_dtRowDet["pce_qty"] / tempQty) * qty;

            }

            detRow["qty"] = qty;
            detRow["sup_amt"] = tempSupAmt;
            detRow["vat"] = tempVat;
            detRow["dc"] = tempDc;
            detRow["tot_amt"] = tempTotAmt;
            detRow["box_qty"] = tempBoxQty;
            detRow["pce_qty"] = tempPceQty;
            detRow["charge_code"] = m_dtRowMst["charge_code"];
            detRow["data_creator"] = GVar.LoginUser.UserCode;
            detRow["data_updater"] = GVar.LoginUser.UserCode;

            if (!dbDetail.IsValidInput(SaveMode.ADDNEW, detRow))
            {
                if (dbDetail.LastInvalidErrMessage != string.Empty)
                {
                    MessageBox.Show(dbDetail.LastInvalidErrMessage);
                }
                else
                {
                    MessageBox.Show("알 수 없는 오류 발생!");
                }

                return false;
            }

            if (!dbDetail.InsertRow(detRow, row, true))
            {
                return false;
            }
            // The detail's seq is read back after the insert, since it is sent as 0.
            saleDetIndex = (int)detRow["seq"];

            return true;
        }

        private void btnImpCancle_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Creates the element for a list index on first request and keeps it, so later calls
        /// restart the same element's animation.
        /// </summary>
        private AnimationElement GetAnimationElement(int listIndex)
        {
            AnimationElement element;
            bool isAbled = animationElements.TryGetValue(listIndex, out element);
            if (!isAbled)
            {
                element = new AnimationElement();
                animationElements[listIndex] = element;
            }
            return element;
        }

        private void TableView_CellValueChanged(object sender, CellValueChangedEventArgs e)
        {
            // The changed row handle is turned into a list index so the animation follows the data
            // row, not the on-screen position.
            GetAnimationElement(dataGridExcel.GetListIndexByRowHandle(e.RowHandle)).StartAnimation();
        }

        /// <summary>
        /// Each call animates the next row, and after the last visible row the counter wraps to 0.
        /// Nothing happens on an empty grid.
        /// </summary>
        private void Test()
        {
            if (dataGridExcel.VisibleRowCount > 0 && dataGridExcel.VisibleRowCount > mCnt)
            {
                AnimationElement animation = GetAnimationElement(mCnt);
                animation.StartAnimation();
                mCnt++;
            }
            else if (dataGridExcel.VisibleRowCount > 0)
            {
                mCnt = 0;
            }
        }

        /// <summary>
        /// The log goes under DBS\엑셀가져오기_로그 in the current directory, which is created if missing.
        /// The name is the mode number, a yyMMdd_HHmmss_ timestamp and the Excel file name without
        /// extension. For example, orders.xlsx in SALE mode gives a name starting with the sale
        /// mode's number and ending in _orders.log.
        /// </summary>
        private void LogFileEdit()
        {
            string temp = string.Empty;
            string path = string.Empty;

            path = Directory.GetCurrentDirectory() + "\\DBS\\엑셀가져오기_로그";
            
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            if (txtPath.Text.Length > 0)
            {
                // Takes the text after the last backslash, then drops everything from the last
                // dot. If the path is empty, m_sLogFileName is not changed.
                temp = txtPath.Text.Substring(txtPath.Text.LastIndexOf("\\") + 1, txtPath.Text.Length - txtPath.Text.LastIndexOf("\\") - 1);
                temp = temp.Substring(0, temp.LastIndexOf("."));
                m_sLogFileName = path + "\\" + ((int)m_bizMode).ToString() + "_" + DateTime.Now.ToString("yyMMdd_HHmmss_") + temp + ".log";
            }

        }

        private void AddTextLog(string midx, string seq, string data_created)
        {
            // Writes one line per detail as midx;seq;time, with the creation time formatted
            // yyMMddHHmm. This is the format SaleDataDelete splits on ';'.
            File.AppendAllText(m_sLogFileName, midx + ";" + seq + ";" + DateTime.Parse(data_created).ToString("yyMMddHHmm") + Environment.NewLine);
        }

        /// <summary>
        /// Reads an import log chosen by the user and deletes, through the order table helpers,
        /// every logged detail and then its master.
        /// </summary>
        private void SaleDataDelete()
        {
            string strFileName = string.Empty;
            try
            {
                OpenFileDialog dlg = new OpenFileDialog();
                dlg.DefaultExt = ".log";                            // 기본 파일 확장명 설정
                dlg.Filter = "LOG file|*.log;*.log";              // Filter files by extension

                // Show open file dialog box
                bool? result = dlg.ShowDialog();

                if (result == false || result == null)
                {
                    return;
                }

                if (!File.Exists(dlg.FileName))
                {
                    MsgBox.ShowInformation("파일을 찾을 수 없습니다.", "");
                    return;
                }

                // Set control value
                strFileName = dlg.FileName;
            }
            catch { }

            // A cancelled dialog returns earlier. Every line is read at once, before any delete.
            string[] readText = File.ReadAllLines(strFileName);
            int year = -1;
            int midx = -1;    
            int seq = -1;

            string logTime = string.Empty;
            dic.Clear();
            masterKey.Clear();

            if (readText.Length > 0)
            {
                ProgressDialog pd = new ProgressDialog();

                string bizName = string.Empty;
                if (m_bizMode == BizMode.BUY)
                {
                    bizName = "매입";

                }
                else
                {
                    bizName = "매출";
                }
                pd.Show(this.Owner, bizName + "처리된 자료 취소 중...", this.MaxHeight);

                foreach (string str in readText)
                {
                    // Lines with at least three ';' fields are parsed. Other lines show a format
                    // warning and are skipped.
                    string[] readTemp = str.Split(';');
                    if (readTemp.Length > 2)
                    {
                        midx = int.Parse(readTemp[0].ToString());
                        seq = int.Parse(readTemp[1].ToString());
                        logTime = readTemp[2].ToString();

                        readTextClass logEntry = new readTextClass();
                        logEntry.midx = midx;
                        logEntry.seq = seq;
                        // The text key is midx and seq joined. Entries are keyed in dic by object,
                        // so equal keys do not clash.
                        logEntry.key = midx.ToString() + seq.ToString();
                        logEntry.logtime = logTime;
                        dic.Add(logEntry, logEntry.key);
                        if (!masterKey.ContainsKey(midx.ToString()))
                        {
                            masterKey.Add(midx.ToString(), midx);
                        }
                    }
                    else
                    {
                        MessageBox.Show("[!오류] 로그파일의 내용이 형식에 맞지 않습니다.");
                    }
                }

                string sql = ""; //쿼리.
                sql = " SELECT * FROM " + DET_TABLE_NAME + " WHERE";

                string strSql = "";
                if (dic.Count > 0)
                {
                    // The working tables are reloaded for their columns and then cleared, so they
                    // hold only rows built from the log.
                    LoadMaster();
                    LoadDetail();

                    m_dtTableMst.Clear();
                    m_dtTableDet.Clear();

                    // One local master row per distinct midx is built, with the table helpers
                    // recreated for each. The last pair does the deletes.
                    foreach (KeyValuePair<string, int> dkm in masterKey)
                    {                        
                            m_dbMst = new SaleOrderMstTable(GVar.Db, this.m_bizMode);

                            m_dbDet = new SaleOrderDetTable(GVar.Db, this.m_bizMode);


                            m_dtRowMst = m_dbMst.GetNewRow(m_dtTableMst);
                            m_dtRowMst.SetField("midx", dkm.Value);
                            m_dtRowMst.AcceptChanges();
                      
                    }

                    // Each logged (midx, seq) must still exist in the detail table. The first
                    // missing one shows a message and stops before anything is deleted.
                    foreach (KeyValuePair<readTextClass, string> dk in dic)
                    {             
                        strSql = " midx = " + dk.Key.midx + " AND seq = " + dk.Key.seq;
                        DataTable dtTablefind = GVar.Db.GetDataTable(sql + strSql, true, false);
                        if (dtTablefind.Rows.Count == 0)
                        {
                            MessageBox.Show("[!오류] 동일한 전표번호를 찾을 수 없습니다.");
                            return;
                        }
                        else
                        {
                            m_dtRowDet = m_dbMst.GetNewRow(m_dtTableDet);
                            m_dtRowDet["midx"] = dk.Key.midx;
                            m_dtRowDet["seq"] = dk.Key.seq;
                        }
                    }

                    // The control's MaxHeight is set to the number of detail rows built from the
                    // log.
                    this.MaxHeight = m_dtTableDet.Rows.Count;

                    if (m_dtTableMst.Rows.Count > 0)
                    {
                        foreach (DataRow row in m_dtTableMst.Rows)
                        {

                            int ldfMidx = int.Parse(row["midx"].ToString());
                            if (m_dtTableDet.Rows.Count > 0)
                            {
                                DataRow[] detrow = m_dtTableDet.Select(" midx =" + ldfMidx);
                                if (detrow.Length > 0)
                                {
                                    foreach (DataRow detrow2 in detrow)                                        
                                    {
                                        pd.Increase();

                                        // Each detail is checked with IsValidDelete and then
                                        // deleted by midx and seq. A false result closes the
                                        // progress dialog, and the loop goes on to the next row.
                                        if (!m_dbDet.IsValidDelete(ldfMidx.ToString(), detrow2["seq"].ToString()))
                                        {
                                            pd.Close();
                                        }
                                        if (!m_dbDet.DeleteRow(ldfMidx.ToString(), detrow2["seq"].ToString(), true))
                                        {
                                            pd.Close();
                                        }
                                    }
                                    // The master is deleted after all its logged details.
                                    if (!m_dbMst.DeleteRow(ldfMidx.ToString(), true))
                                    {
                                        pd.Close();
                                    }
                                }
                            }
                        }
                    }
                    pd.Close();
                }
            }
        }

        private void chkApplyBase1_Click(object sender, RoutedEventArgs e)
        {
            // Both base-price options are stored when clicked. UpdateProduct reads the checkboxes
            // directly.
            this.m_cfgForm.SetValue("기초단가에적용1", chkApplyBase1.IsChecked.ToString());
        }

        private void chkApplyBase2_Click(object sender, RoutedEventArgs e)
        {
            this.m_cfgForm.SetValue("기초단가에적용2", chkApplyBase2.IsChecked.ToString());
        }

        /// <summary>
        /// One work-log entry. Row and column are kept as text so ExcelCellSelection can parse them
        /// back, and all fields are empty strings for plain messages.
        /// </summary>
        private class ListViewLog
        {
            public string logDateTime { get; set; }
            public string logMessage { get; set; }
            public string logExcelRow { get; set; }
            public string logExcelColumn { get; set; }
            public string logHeaderCaption { get; set; }
            public string logComboBoxLabel { get; set; }

            public override string ToString()
            {
                // An entry with a row prints as "[time] 5, Qty : message". An entry without a row
                // prints as "[time] message".
                string excelRow = logExcelRow.Equals(string.Empty) ? string.Empty : logExcelRow + ", " + logHeaderCaption + " : ";

                return "[" + logDateTime + "] " + excelRow + logMessage;
            }
        }

        /// <summary>
        /// Tag of each field combo: label is the caption used for header matching and log text, and
        /// field is a column name.
        /// </summary>
        private class ComboBoxTag
        {
            public ComboBoxTag(string _label = "", string _field = "")
            {
                label = _label;
                field = _field;
            }

            public string label { get; set; }
            public string field { get; set; }
        }

        /// <summary>
        /// Holds an animatable Color per grid row, stored in animationElements.
        /// ColorToBrushConverter turns that Color into a brush.
        /// </summary>
        public class AnimationElement : FrameworkContentElement
        {
            public static readonly DependencyProperty ColorProperty = DependencyProperty.Register(
                 "Color",
                 typeof(Color),
                 typeof(OrderImportUC.AnimationElement),
                 new PropertyMetadata(Colors.White, OnChanged));

            /// <summary>
            /// Empty change callback. The Color value is only read through the property.
            /// </summary>
            private static void OnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
            {
            }

            public Color Color
            {
                get { return (Color)GetValue(ColorProperty); }
                set { SetValue(ColorProperty, value); }
            }

           
            /// <summary>
            /// Fades from white to gray (200, 200, 200) over 5 seconds and back to white by 10
            /// seconds. SnapshotAndReplace restarts from the current color when called during a
            /// running fade.
            /// </summary>
            public void StartAnimation()
            {
                ColorAnimationUsingKeyFrames animation = new ColorAnimationUsingKeyFrames();

                animation.KeyFrames.Add(new DiscreteColorKeyFrame(Color.FromArgb(255, 255, 255, 255), KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0))));
                animation.KeyFrames.Add(new LinearColorKeyFrame(Color.FromArgb(255, 200, 200, 200), KeyTime.FromTimeSpan(TimeSpan.FromSeconds(5))));
                animation.KeyFrames.Add(new LinearColorKeyFrame(Color.FromArgb(255, 255, 255, 255), KeyTime.FromTimeSpan(TimeSpan.FromSeconds(10))));

                this.BeginAnimation(ColorProperty, animation, HandoffBehavior.SnapshotAndReplace);
            }
        }
        /// <summary>
        /// Turns a Color into a new SolidColorBrush. ConvertBack returns its input unchanged.
        /// </summary>
        public class ColorToBrushConverter : MarkupExtension, IValueConverter
        {
            object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                return new SolidColorBrush((Color)value);
            }

            object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                return value;
            }

            public override object ProvideValue(IServiceProvider serviceProvider)
            {
                // Returning itself lets the converter be used directly as a markup extension in
                // XAML.
                return this;
            }
        }

        /// <summary>
        /// Each member selects one message format in the typed AddLog overload.
        /// </summary>
        private enum ImportErrorType
        {
            DUPLICATION,
            DATA,
            TYPE_CASTING,
            DB_UPDATE,
            DB_INSERT,
            CLOSING_DATA
        }

        /// <summary>
        /// One parsed import-log line: midx, seq, the joined key and the logged time text.
        /// </summary>
        class readTextClass
        {
            public int midx;
            public int seq;
            public string key = string.Empty;
            public string logtime = string.Empty;
        }
    }
}
