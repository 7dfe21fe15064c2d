/*
 * Applies one set of customer field values to every customer row selected in the DevExpress grid
 * passed to the constructor. Each field has a selector checkbox named with a chk_ prefix; the
 * selector enables the DockPanel whose name has a dcp_ prefix instead, and on save only ticked
 * selectors write their values. DataSave checks that something is ticked, validates the charge
 * pair and asks for confirmation. Then, for each selected row, UpdateUnit reloads that customer's
 * full record into the shared m_dtTable, AssignData copies the ticked values into it, and DbUpdate
 * stamps the updater and writes the row. Loading runs InitControls, and after the first render an
 * INPUT authority check can close the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Xps.Packaging;
using System.Windows.Xps;
using System.Printing;

using MjLib;
using MjLib.Log;
using MjLib.DB;
using MjWpfForms;
using MjWpfControls;

using J3Main.DbObject;
using J3Main.Modules;

using DevExpress.Xpf.Printing;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Grid;
using J3Main.UserControls;
using ICSharpCode.SharpZipLib.Zip;

namespace J3Main
{
    /// <summary>
    /// CustomerMultiSaveWindow
    /// </summary>
    /// <remarks>
    /// 거래처 일괄 수정창
    /// </remarks>
    public partial class CustomersMultiSaveWindow : Window
    {
        #region 멤버변수

        /// <summary>
        /// 최대 코드 글자수
        /// </summary>
        private const int CODE_MAX_LENGTH = 6;

        /// <summary>
        /// 데이터베이스 개체
        /// </summary>
        private CustomersTable m_dbObject = null;

        /// <summary>
        /// 모든 속성이 들어있는 데이터테이블
        /// </summary>
        private System.Data.DataTable m_dtTable = null;

        /// <summary>
        /// Settings for this window, keyed by its type name; WindowLoadedCommon and
        /// WindowClosingCommon both receive it, and its ID selects the grid settings below, so it
        /// must be loaded first.
        /// </summary>
        private MjLib.IConfigManager m_cfgForm = null;
        private MjLib.IConfigManager m_cfgGrid = null;
        /// <summary>
        /// Settings of the customer management screen, read only in InitComboBox to choose the
        /// default VAT type for this dialog.
        /// </summary>
        private MjLib.IConfigManager m_cfgForm2 = null;

        #endregion

        #region 확장속성

        /// <summary>
        /// 코드
        /// </summary>
        public string Code { set; get; }

        /// <summary>
        /// 추가변환모드문구
        /// </summary>
        public string AddNewDefaultText { private get; set; }

        /// <summary>
        /// 사업모드
        /// </summary>
        public BizMode BizType { get; set; }
        /// <summary>
        /// Source of the rows to update: DataSave iterates its SelectedItems as DataRowView and
        /// takes each row's "code" column as the customer key.
        /// </summary>
        private DevExpress.Xpf.Grid.GridControl m_Grid = null;
        public string comp_name { get; set; }

        #endregion

        #region 생성자/소멸자

        /// <summary>
        /// 생성자
        /// </summary>
        public CustomersMultiSaveWindow(GridControl _grid)
        {
            InitializeComponent();

            this.m_Grid = _grid;

            this.m_dbObject = new CustomersTable(GVar.Db);

            // GetUserGridConfig needs the ID from m_cfgForm, so this line must run before the next
            // one.
            this.m_cfgForm = GMod.GetUserConfig(this.GetType().Name, BizConfigLocation.UserConfig);
            this.m_cfgGrid = GMod.GetUserGridConfig(this.m_cfgForm.GetID());

            this.Code = "-1";

            // The type is looked up by full name only to read its Name, so the second config is
            // stored under the customer management screen's key rather than this window's.
            System.Type oType = System.Type.GetType("J3Main.CustomersManageUC");
            this.m_cfgForm2 = GMod.GetUserConfig(oType.Name, BizConfigLocation.UserConfig);
        }

        #endregion


        #region 컨트롤 이벤트 처리부

        /// <summary>
        /// 윈도우가 로드될 때
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // A false result, for example from WindowLoadedCommon, closes the dialog before the
            // user can edit anything.
            if (!this.InitControls())
            {
                this.Close();
            }
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // The INPUT authority is checked against the customer management screen, not this
            // window, and only after the content has rendered; without the right the window closes
            // again at once.
            if (!GVar.Auth.CheckAuth("CustomersManageUC", AuthorityType.INPUT, false, true, true))
            {
                this.Close();

                return;
            }
        }

        /// <summary>
        /// Windnow 창 닫기 직전 이벤트
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // DataSave sets DialogResult to true only after a successful save, so closing after
            // saving skips the prompt; in every other case the prompt appears while any selector
            // is ticked, and answering No keeps the window open.
            if (this.DialogResult != true && this.IsCheckYn() == true)
            {
                if (MsgBox.ShowYesNo(this, "일괄수정할 항목이 선택되어 있습니다. 정말 닫으시겠습니까?", "닫기 확인", false) == MessageBoxResult.No)
                {
                    e.Cancel = true;
                    return;
                }
            }

            // Runs only when the close was not cancelled above, so window settings are stored
            // once, at the real close.
            GMod.WindowClosingCommon(this, this.m_cfgForm);
        }
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.F2:
                    // Plain F2 acts as the save button; F2 with Ctrl, Shift or Alt is left
                    // unhandled and passes through.
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(this.btnSave); e.Handled = true;
                    }
                    break;
            }
        }

        private void cmbOcode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // An empty RemovedItems means there was no previous selection, as when the combo is
            // first filled, so the finders are left as they are.
            if (e.RemovedItems.Count == 0)
            {
                return;
            }
            var parms = new EmployeesFindWindow.Params(string.Empty);
            // SelectedValue must hold an int here. Both charge finders share one Params object,
            // which limits their employee searches to the chosen office.
            parms.Ocode = (int)this.cmbOcode.SelectedValue;
            this.fbCharge.Parms = parms;
            this.fbCharge2.Parms = parms;
        }

        private void txtSettlementDay_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Accepts 0 to 31 only. For example, 35 shows the message, resets the text to "0",
            // refocuses the box and marks the event handled, which cancels the focus change.
            if (txtSettlementDay.Value < 0 || txtSettlementDay.Value > 31)
            {
                MsgBox.ShowInformation("결제 예정일은 0~31일 사이로 입력해주십시오.", "");
                txtSettlementDay.Text = "0";

                txtSettlementDay.Focus();
                txtSettlementDay.SelectAll();

                e.Handled = true;
            }
        }
        private void txtLoginPasswdConfirm_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (ControlsUtil.MyMoveFocus(sender, e, true))
            {
                e.Handled = true;
            }
        }
        #endregion

        #region 버튼 이벤트 처리

        /// <summary>
        /// 저장 버튼을 눌렀을 때
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            this.DataSave();
        }
        private void btnCustCateAdd_Click(object sender, RoutedEventArgs e)
        {
            // The window index 0, 1 or 2 matches customer_category, customer_category2 and
            // customer_category3. After an OK result the combo is refilled, with its current
            // SelectedValue passed where InitComboBox passes null.
            var w = new CustomerCategoryManageWindow(0) { Owner = this, m_cmbCateEnable = false };
            if (w.ShowDialog() == true)
            {
                FillComboBoxUtil.Fill(this.cmbCustCateCode, CustomerCategoryTable.GetFillComboBoxData("customer_category"), FillComboBoxUtil.TopItemType.NONE,
                    this.cmbCustCateCode.SelectedValue);
            }
        }

        private void btnCustCate2Add_Click(object sender, RoutedEventArgs e)
        {
            var w = new CustomerCategoryManageWindow(1) { Owner = this, m_cmbCateEnable = false };
            if (w.ShowDialog() == true)
            {
                FillComboBoxUtil.Fill(this.cmbCustCate2Code, CustomerCategoryTable.GetFillComboBoxData("customer_category2"), FillComboBoxUtil.TopItemType.NONE,
                    this.cmbCustCate2Code.SelectedValue);
            }
        }
        private void btnCustCate3Add_Click(object sender, RoutedEventArgs e)
        {
            var w = new CustomerCategoryManageWindow(2) { Owner = this, m_cmbCateEnable = false };
            if (w.ShowDialog() == true)
            {
                FillComboBoxUtil.Fill(this.cmbCustCate3Code, CustomerCategoryTable.GetFillComboBoxData("customer_category3"), FillComboBoxUtil.TopItemType.NONE,
                    this.cmbCustCate3Code.SelectedValue);
            }
        }
        /// <summary>
        /// This handler and the ones below it only show help text for the field beside their
        /// button; none of them changes data.
        /// </summary>
        private void btnCustCateCode_Click(object sender, RoutedEventArgs e)
        {
            MsgBox.ShowInformation("거래처를 사용자가 원하는 분류로 구분하여 관리 가능합니다.\n\n분류별로 구분하면 분류별로 매입/매출 조회가 가능합니다.", ApplicationDetails.ProductName);
        }
        private void btnBeginRecvbl_Click(object sender, RoutedEventArgs e)
        {
            MsgBox.ShowInformation(
                "전산관리 시작 시점에서 현재 거래처에 매출잔액(미수금)이 있으면 입력합니다.\n\n입력된 잔액을 가지고 미수금 전산관리를 시작합니다.",
                ApplicationDetails.ProductName);
        }
        private void btnSaleDcrate_Click(object sender, RoutedEventArgs e)
        {
            MsgBox.ShowInformation(
                "매출할인율을 지정하면 매출등록 시 판매가에서 할인율만큼 할인이 적용됩니다.\n\n할인된 금액은 전표화면에 표시되어 나타납니다.",
                ApplicationDetails.ProductName);
        }

        private void btnLimitAmt_Click(object sender, RoutedEventArgs e)
        {
            MsgBox.ShowInformation(
                "『한도금액』이란?\n\n미수금 또는 미불금의 최대 허용 금액을 지정하여,\n초과시 알림과 동시에 전표작성을 할 수 없도록 하는 기능입니다.\n\n단, 『거래중지』로 설정된 거래처는 금액과 상관없이 무조건 중지됩니다.",
                ApplicationDetails.ProductName);
        }
        private void btnPrintRecvbl_Click(object sender, RoutedEventArgs e)
        {
            MsgBox.ShowInformation(
                "『미수금 인쇄』란?\n\n거래명세표 발행시 미수금란에 금액인쇄 여부를 설정합니다.\n\n" +
                "1. 기본설정: 인쇄시 옵션창에서 설정한 대로 적용합니다.\n" +
                "2. 항상인쇄: 인쇄시 옵션창의 설정과 상관없이 무조건 인쇄합니다.\n" +
                "3. 항상공란: 인쇄시 옵션창의 설정과 상관없이 무조건 인쇄하지 않고 비워둡니다.",
                ApplicationDetails.ProductName);
        }
        private void btnSettlementDay_Click(object sender, RoutedEventArgs e)
        {
            MsgBox.ShowInformation(
                "미수조회시 결제일자를 확인 할 수 있습니다.",
                ApplicationDetails.ProductName);
        }
        private void btnBeginArrear_Click(object sender, RoutedEventArgs e)
        {
            MsgBox.ShowInformation(
                "전산관리 시작 시점에서 현재 거래처에 매입잔액(미불금)이 있으면 입력합니다.\n\n입력된 잔액을 가지고 미불금 전산관리를 시작합니다.",
                ApplicationDetails.ProductName);
        }

        private void btnBuyDcrate_Click(object sender, RoutedEventArgs e)
        {
            MsgBox.ShowInformation(
                "매입할인율을 지정하면 매입등록 시 매입가에서 할인율만큼 할인이 적용됩니다.\n\n할인된 금액은 전표화면에 표시되어 나타납니다.",
                ApplicationDetails.ProductName);
        }
        #endregion

        #region 비공개 메서드(화면제어 관련)

        /// <summary>
        /// 컨트롤 초기화 작업
        /// </summary>
        /// <returns>컨트롤 초기화 성공여부</returns>
        private bool InitControls()
        {
            // Returning false makes Window_Loaded close the dialog.
            if (GMod.WindowLoadedCommon(this, this.m_cfgForm) == false)
                return false;

            // The sale and buy price-level combos are filled here. AssignData later stores their
            // SelectedIndex, not a value, so item order must match the stored price numbers.
            MultpriceTable.GetFillComboBoxMultiPrice(this.cmbSalePriceNo, BizMode.SALE, 0);
            MultpriceTable.GetFillComboBoxMultiPrice(this.cmbBuyPriceNo, BizMode.BUY, 0);

            // The limit amount uses the configured number of amount decimals.
            this.txtLimitAmt.DecimalPlaces = GVar.ConfigDB.OptAmtDecNum;

            // Both finders start at code 0, shown as unassigned. AssignData also writes "0" when a
            // finder's code is empty, so the two cases store the same value.
            fbCharge.SetTextCode(0, "미지정");
            fbCharge2.SetTextCode(0, "미지정");

            // 쿼링
            this.InitComboBox();

            // 메뉴별 컨트롤 show / hidden
            switch (BizType)
            {
                // Shows the buy group, the sale group or both to match BizType; a value outside
                // these three cases leaves background and visibility as the XAML defines them.
                case BizMode.BUY:
                    ControlsUtil.SetDocumentPanelBackground(this.basePnl, BizMode.BUY, true);
                    this.GrpBuy.Visibility = Visibility.Visible;
                    this.GrpSale.Visibility = Visibility.Hidden;
                    break;

                case BizMode.SALE:
                    ControlsUtil.SetDocumentPanelBackground(this.basePnl, BizMode.SALE, true);
                    this.GrpBuy.Visibility = Visibility.Hidden;
                    this.GrpSale.Visibility = Visibility.Visible;
                    break;

                case BizMode.BOTH:
                    ControlsUtil.SetDocumentPanelBackground(this.basePnl, BizMode.BOTH, true);
                    this.GrpBuy.Visibility = Visibility.Visible;
                    this.GrpSale.Visibility = Visibility.Visible;
                    break;
            }

            this.Title += " - 『일괄수정』";


            // When the customer-sharing add-on is off, the value box is unticked and both it and
            // its selector are collapsed, so the user cannot tick custshare.
            if (GVar.ConfigDB.AddonCustShare == true)
            {
                this.chkCustShare.Visibility = Visibility.Visible;
                this.chk_CustShare.Visibility = Visibility.Visible;
            }
            else
            {
                this.chkCustShare.IsChecked = false;
                this.chkCustShare.Visibility = Visibility.Collapsed;
                this.chk_CustShare.Visibility = Visibility.Collapsed;
            }

            return true;
        }

        /// <summary>
        /// 콤보상자 목록을 출력
        /// </summary>
        private void InitComboBox()
        {
            // The three category combos and the office combo start with no preselected value.
            FillComboBoxUtil.Fill(this.cmbCustCateCode, CustomerCategoryTable.GetFillComboBoxData("customer_category"), FillComboBoxUtil.TopItemType.NONE, null);
            FillComboBoxUtil.Fill(this.cmbCustCate2Code, CustomerCategoryTable.GetFillComboBoxData("customer_category2"), FillComboBoxUtil.TopItemType.NONE, null);
            FillComboBoxUtil.Fill(this.cmbCustCate3Code, CustomerCategoryTable.GetFillComboBoxData("customer_category3"), FillComboBoxUtil.TopItemType.NONE, null);
            FillComboBoxUtil.Fill(this.cmbOcode, OfficesTable.GetFillComboBoxData(false), FillComboBoxUtil.TopItemType.NONE, null);
            //관리자가 아닐 시 지점을 바꿀 권한이 없으므로 지점 입력을 막는다.
            cmbVattype.SelectedIndex = int.Parse(m_cfgForm2.GetValue("거래처관리설정_VAT구분", "1").ToString());
            // Index 0 is the first print-receivable option; AssignData stores this index as
            // print_recvbl.
            this.cmbPrintRecvbl.SelectedIndex = 0;

            if (!GVar.LoginUser.IsAdmin)
                cmbOcode.IsEnabled = false;
        }

        #endregion

        #region 비공개 메서드(데이터 관련)

        /// <summary>
        /// 데이터 저장
        /// </summary>
        /// <remarks>
        /// 저장 로직
        /// 1. 화면에 입력된 정보를 데이터테이블에 할당
        /// 2. 데이터베이스에 저장
        /// </remarks>
        private void DataSave()
        {
            // Focus 점 찍기
            string gcode = string.Empty;
            // Turns true when at least one customer updates, so the failure message appears only
            // if every row failed; partial failures still end in the success path.
            bool bResultOK = false;

            // Taking focus from the active editor first makes its lost-focus handling, such as the
            // settlement-day range check, run before any values are read.
            if (this.btnSave.IsFocused == false) { this.btnSave.Focus(); }

            if (this.IsCheckYn() == false)
            {
                System.Windows.MessageBox.Show("일괄 수정할 항목이 선택되지 않았습니다.", MjLib.ApplicationDetails.ProductName);
                return;
            }

            // 검증로직
            if (this.IsValid() == false)
            {
                return;
            }

            if (MjLib.MsgBox.ShowYesNo("정말 선택한 항목에 대해 일괄 수정 하시겠습니까?", "거래처 일괄수정", false) == System.Windows.MessageBoxResult.No)
            {
                return;
            }

            // The selection count becomes the progress maximum; with 12 selected rows it is 12.0,
            // and Increase is called once per row.
            var dRowCnt = double.Parse(this.m_Grid.SelectedItems.Count.ToString());
            ProgressDialog prog = new ProgressDialog();
            prog.Show(this.Owner, "거래처일괄수정중...", dRowCnt);

            // Rows are processed one at a time and independently, so a failed row does not stop
            // the rows after it.
            foreach (System.Data.DataRowView row in this.m_Grid.SelectedItems)
            {
                gcode = row.Row["code"].ToString();
                prog.Increase();
                Cursor = Cursors.Wait;

                if (this.UpdateUnit(gcode))
                {
                    bResultOK = true;
                }

                this.Cursor = Cursors.Arrow;
            }

            prog.Close();

            if (bResultOK == false)
            {
                System.Windows.MessageBox.Show(Properties.Resources.MSG_SAVE_FAIL);
                return;
            }

            FloatMsg.Show(Properties.Resources.MSG_SAVE_SUCC, this.Owner);
            // Setting DialogResult closes the dialog with a true result for the owner, and it also
            // makes Window_Closing skip its prompt.
            this.DialogResult = true;
        }

        /// <summary>
        /// Loading, assigning and updating must run in this order, because AssignData and DbUpdate
        /// both work on Rows[0] of the m_dtTable filled here; any false step ends this customer
        /// with false.
        /// </summary>
        private bool UpdateUnit(string _code)
        {
            // Drops the previous customer's table before it is filled again through the out
            // parameter.
            this.m_dtTable = null;

            // 선택된 거래처 코드로 전체 조회
            if (this.m_dbObject.LoadDataTable(out this.m_dtTable, _code) == false)
                return false;

            // 데이터 할당
            if (this.AssignData() == false)
                return false;

            // 저장
            if (this.DbUpdate() == false)
                return false;
            return true;
        }


        /// <summary>
        /// Returns true once any selector box in the field list is ticked. The names below are
        /// skipped, so ticking only those never counts as a selection. chkAllCheck_Click uses a
        /// similar list.
        /// </summary>
        private bool IsCheckYn()
        {
            // Reset for each checkbox so that an excluded name affects only its own pass through
            // the loop.
            bool bResult = true;
            bool bCheckedYn = false;
            foreach (CheckBox chk in ControlsUtil.FindVisualChildren_Ver2<CheckBox>(this.field))
            {
                bResult = true;
                switch (chk.Name)
                {
                    case "chkCustShare":
                    case "chkHidden":
                    case "ChkTradestopYn":
                    case "chkLimitAmtOffYn":
                    case "chkAllCheck":
                        bResult = false;
                        break;
                    default:
                        break;
                }
                if (bResult == true)
                {
                    if (chk.IsChecked == true)
                    {
                        bCheckedYn = true;
                        // Leaves the foreach at the first ticked selector, since one is enough.
                        break;
                    }
                }
            }

            return bCheckedYn;

        }

        /// <summary>
        /// 입력 데이터를 데이터테이블에 할당
        /// </summary>
        private bool AssignData()
        {
            try
            {
                // If the load returned no rows, this index throws, and the catch below turns that
                // into false for this customer.
                System.Data.DataRow row = m_dtTable.Rows[0];

                // Each field is written only when its selector is ticked. Fields left unticked
                // keep the values just loaded from the database.
                if (this.chk_Ocode.IsChecked == true) { TableBase.ChangedAssign(row, "ocode", this.cmbOcode.SelectedValue); }
                if (this.chk_Charge.IsChecked == true)
                {
                    // An empty finder code is stored as "0", the same code the finder shows as
                    // unassigned.
                    string sCode = this.fbCharge.Code.Equals(string.Empty) ? "0" : this.fbCharge.Code;
                    TableBase.ChangedAssign(row, "charge_code", sCode);
                }

                if (this.chk_Charge2.IsChecked == true)
                {
                    string sCode2 = this.fbCharge2.Code.Equals(string.Empty) ? "0" : this.fbCharge2.Code;
                    TableBase.ChangedAssign(row, "charge_code2", sCode2);
                }
                if (this.chk_CustCateCode.IsChecked == true) { TableBase.ChangedAssign(row, "cust_cate_code", this.cmbCustCateCode.SelectedValue); }
                if (this.chk_CustCate2Code.IsChecked == true) { TableBase.ChangedAssign(row, "cust_cate2_code", this.cmbCustCate2Code.SelectedValue); }
                if (this.chk_CustCate3Code.IsChecked == true) { TableBase.ChangedAssign(row, "cust_cate3_code", this.cmbCustCate3Code.SelectedValue); }
                if (this.chk_Remarks.IsChecked == true) { TableBase.ChangedAssign(row, "remarks", this.txtRemarks.Text); }
                if (this.chk_Memo.IsChecked == true) { TableBase.ChangedAssign(row, "memo", this.txtMemo.Text); }
                // The chk_Hide selector controls whether the chkHidden value box is written; that
                // value box is excluded in IsCheckYn, so ticking it alone never counts as a
                // selection.
                if (this.chk_Hide.IsChecked == true) { TableBase.ChangedAssign(row, "hidden", this.chkHidden.IsChecked); }
                // VAT type, price numbers and print_recvbl are stored as combo indexes, so item
                // order defines the stored code.
                if (this.chk_Vattype.IsChecked == true) { TableBase.ChangedAssign(row, "vattype", this.cmbVattype.SelectedIndex); }
                if (this.chk_TradestopYn.IsChecked == true) { TableBase.ChangedAssign(row, "tradestop_yn", this.ChkTradestopYn.IsChecked); }
                if (this.chk_SalePriceNo.IsChecked == true) { TableBase.ChangedAssign(row, "sale_price_no", this.cmbSalePriceNo.SelectedIndex); }
                if (this.chk_SaleDcrate.IsChecked == true) { TableBase.ChangedAssign(row, "sale_dcrate", this.txtSaleDcrate.Value); }
                if (this.chk_LimitAmt.IsChecked == true) { TableBase.ChangedAssign(row, "limit_amt", this.txtLimitAmt.Value); }
                if (this.chk_PrintRecvbl.IsChecked == true) { TableBase.ChangedAssign(row, "print_recvbl", this.cmbPrintRecvbl.SelectedIndex); }
                if (this.chk_SettlementDay.IsChecked == true) { TableBase.ChangedAssign(row, "settlement_day", this.txtSettlementDay.Value); }
                if (this.chk_LimitAmtOffYn.IsChecked == true) { TableBase.ChangedAssign(row, "limit_amt_off_yn", this.chkLimitAmtOffYn.IsChecked); }
                // Bank book codes are written as the finders hold them, with no empty-to-"0"
                // mapping as used for the charges.
                if (this.chk_Bankbook.IsChecked == true) { TableBase.ChangedAssign(row, "bankbook_code_sale", this.fbBankbook.Code); }
                if (this.chk_BuyPriceNo.IsChecked == true) { TableBase.ChangedAssign(row, "buy_price_no", this.cmbBuyPriceNo.SelectedIndex); }
                if (this.chk_BuyDcRate.IsChecked == true) { TableBase.ChangedAssign(row, "buy_dcrate", this.txtBuyDcrate.Value); }
                if (this.chk_Bankbook2.IsChecked == true) { TableBase.ChangedAssign(row, "bankbook_code_buy", this.fbBankbook2.Code); }
                if (this.chk_CustShare.IsChecked == true) { TableBase.ChangedAssign(row, "custshare", this.chkCustShare.IsChecked); }
            }
            catch (Exception oExp)
            {
                GMod.ExceptionCommon(oExp, true, "");
                return false;
            }

            return true;
        }

        /// <summary>
        /// 데이터베이스에 Update 수행
        /// </summary>
        private bool DbUpdate()
        {
            // data_updater 필드를 UserCode로 갱신
            TableBase.ChangedAssign(this.m_dtTable.Rows[0], "data_updater", GVar.LoginUser.UserCode);

            // 저장
            return this.m_dbObject.UpdateRow(m_dtTable.Rows[0], true/*bUsedPrinted*/);
        }


        private bool IsValid()
        {
            // The charge pair is the only rule checked before saving.
            if (!IsValidCharge()) { return false; }

            return true;
        }

        private bool IsValidCharge()
        {
            // Rejects a secondary charge when the primary is empty or "0". For example, primary
            // "0" with secondary "15" fails, while primary "7" with secondary "0" passes. Both
            // finders are checked whether or not their selectors are ticked.
            if ((this.fbCharge.Code.Equals(string.Empty) || this.fbCharge.Code.Equals("0")) && !(this.fbCharge2.Code.Equals(string.Empty) || this.fbCharge2.Code.Equals("0")))
            {
                MsgBox.ShowInformation("주담당자를 먼저 선택하신 후에 부담당자를 선택해주십시오.", ApplicationDetails.ProductName);
                return false;
            }
            return true;
        }

        private void SetIsEnabled(CheckBox _chk)
        {
            // Derives the panel name from the selector name, for example chk_Memo gives dcp_Memo.
            // A name without "chk_" stays unchanged and matches no panel.
            string tbl = _chk.Name;
            tbl = tbl.Replace("chk_", "dcp_");

            // Every DockPanel under the field area is scanned, and each one with the derived name
            // takes the selector's state.
            foreach (DockPanel dcp in ControlsUtil.FindVisualChildren_Ver2<DockPanel>(this.field))
            {
                if (dcp.Name == tbl)
                {
                    dcp.IsEnabled = _chk.IsChecked.Value;
                }
            }
        }
        #endregion

        #region 체크박스 클릭 이벤트
        /// <summary>
        /// Each selector handler below syncs its own panel's enabled state with its tick.
        /// </summary>
        private void chk_Charge_Click(object sender, RoutedEventArgs e)
        {
            SetIsEnabled(chk_Charge);   
        }
        private void chk_Charge2_Click(object sender, RoutedEventArgs e)
        {
            SetIsEnabled(chk_Charge2);
        }

        private void chk_Ocode_Click(object sender, RoutedEventArgs e)
        {
            SetIsEnabled(chk_Ocode);
        }
        private void chk_CustCateCode_Click(object sender, RoutedEventArgs e)
        {
            SetIsEnabled(chk_CustCateCode);   
        }

        private void chk_CustCate2Code_Click(object sender, RoutedEventArgs e)
        {
            SetIsEnabled(chk_CustCate2Code);   
        }

        private void chk_CustCate3Code_Click(object sender, RoutedEventArgs e)
        {
            SetIsEnabled(chk_CustCate3Code);   
        }
        private void chk_Remarks_Click(object sender, RoutedEventArgs e)
        {
            SetIsEnabled(chk_Remarks);
        }

        private void chk_Memo_Click(object sender, RoutedEventArgs e)
        {
            SetIsEnabled(chk_Memo);
        }

        private void chk_CustShare_Click(object sender, RoutedEventArgs e)
        {
            SetIsEnabled(chk_CustShare);   
        }

        private void chk_Hide_Click(object sender, RoutedEventArgs e)
        {
            SetIsEnabled(chk_Hide);   
        }

        private void chk_Vattype_Click(object sender, RoutedEventArgs e)
        {
            SetIsEnabled(chk_Vattype);   
        }

        private void chk_TradestopYn_Click(object sender, RoutedEventArgs e)
        {
            SetIsEnabled(chk_TradestopYn);
        }

        private void chk_BuyPriceNo_Click(object sender, RoutedEventArgs e)
        {
            SetIsEnabled(chk_BuyPriceNo);   
        }

        private void chk_BuyDcRate_Click(object sender, RoutedEventArgs e)
        {
            SetIsEnabled(chk_BuyDcRate);   
        }

        private void chk_Bankbook2_Click(object sender, RoutedEventArgs e)
        {
            SetIsEnabled(chk_Bankbook2);   
        }

        private void chk_SalePriceNo_Click(object sender, RoutedEventArgs e)
        {
            SetIsEnabled(chk_SalePriceNo);   
        }

        private void chk_SaleDcrate_Click(object sender, RoutedEventArgs e)
        {
            SetIsEnabled(chk_SaleDcrate);   
        }

        private void chk_LimitAmt_Click(object sender, RoutedEventArgs e)
        {
            SetIsEnabled(chk_LimitAmt);   
        }

        private void chk_PrintRecvbl_Click(object sender, RoutedEventArgs e)
        {
            SetIsEnabled(chk_PrintRecvbl);   
        }

        private void chk_SettlementDay_Click(object sender, RoutedEventArgs e)
        {
            SetIsEnabled(chk_SettlementDay);   
        }

        private void chk_Bankbook_Click(object sender, RoutedEventArgs e)
        {
            SetIsEnabled(chk_Bankbook);   
        }

        private void chk_LimitAmtOffYn_Click(object sender, RoutedEventArgs e)
        {
            SetIsEnabled(chk_LimitAmtOffYn);   
        }

        /// <summary>
        /// Sets every selector outside the excluded list to match "select all", then syncs its
        /// panel. The excluded names match the list in IsCheckYn, except that this list skips the
        /// chk_CustShare selector where IsCheckYn skips the chkCustShare value box.
        /// </summary>
        private void chkAllCheck_Click(object sender, RoutedEventArgs e)
        {
            bool bAuth = true;
            foreach (CheckBox chk in ControlsUtil.FindVisualChildren_Ver2<CheckBox>(this.field))
            {
                bAuth = true;
                switch (chk.Name)
                {
                    case "chk_CustShare":
                    case "chkHidden":
                    case "ChkTradestopYn":
                    case "chkLimitAmtOffYn":
                    case "chkAllCheck":
                        bAuth = false; break;
                    default: break;
                }
                if (bAuth == true)
                {
                    // Each included box is set to the state of the select-all box, so unticking
                    // select-all clears all of them.
                    if (chkAllCheck.IsChecked == true)
                    {
                        chk.IsChecked = true;
                    }
                    else {
                        chk.IsChecked = false;
                    }
                    // Setting IsChecked in code does not raise the Click handlers above, so the
                    // panel state is synced here directly.
                    SetIsEnabled(chk);
                }
            }
        }

        #endregion

    }
}
