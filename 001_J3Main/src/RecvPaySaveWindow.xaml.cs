/*
 * Edits one cash entry: a receipt in SALE mode, stored in the receive table, or a payment in BUY
 * mode, stored in the payment table. The entry may be linked to a sale or purchase master by its
 * index. LoadDataTable reads the entry into the single-row m_dtTable, and RefreshData copies that
 * row into the controls. On save, AssignData writes the controls back into the row, IsValid checks
 * it, DbInsert or DbUpdate stores it, and Save_After adjusts bill notes, customer balances and
 * accounts. Entries sharing the group key m_sComplexNum form a complex payment: they are listed
 * from m_dtTable_Complex in dataGrid1, and picking a row reloads that entry into the same form.
 * m_saveMode, Nidx and m_iMasterIndex are shared by nearly every method, and LoadDataTable must
 * run before RefreshData.
 */
using J3Main.DbObject;
using J3Main.Modules;
using J3Main.UserControls;
using MjLib;
using MjWpfControls;
using MjWpfForms;
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace J3Main
{
  public partial class RecvPaySaveWindow : Window
  {
    /// <summary>
    /// 코드 필드 최대 길이
    /// </summary>
    private const int CODE_MAX_LENGTH = 4;

    /// <summary>
    /// Table helper for the entry. It supplies new rows, insert, update and delete, table-level
    /// validation, change logging and the generated group key.
    /// </summary>
    private RecvPayTable m_dbObject;
    /// <summary>
    /// Holds the entry being edited. Every method reads and writes Rows[0], so the table must hold
    /// exactly one row once loading has finished.
    /// </summary>
    private DataTable m_dtTable;
    /// <summary>
    /// Rows of every entry that shares m_sComplexNum, bound to dataGrid1. It is null while the
    /// window works on a single entry, and its row count (0, 1 or more) decides which buttons
    /// SetTotalDisPlay enables.
    /// </summary>
    private DataTable m_dtTable_Complex;
    private IConfigManager m_cfgForm;     // 윈도우 표시 관련 컨픽 관리자
    private IConfigManager m_cfgGrid;     // 그리드 컨픽 관리자
    /// <summary>
    /// Not fixed for the window's life: ChangeUpdateMode switches it to EDIT and ChangeNewMode
    /// switches it to ADDNEW when the user moves between entries of a group.
    /// </summary>
    private SaveMode m_saveMode;
    /// <summary>
    /// Created only when the project add-on is on. Every other use is guarded by m_bProjectUseYn,
    /// so it stays null otherwise.
    /// </summary>
    private ProjectFindWindow.Params m_parm_Project;
    /// <summary>
    /// Bill-note search parameters. The selected customer and the typed amount are pushed into it
    /// as they change, so the bill-note search is scoped to them.
    /// </summary>
    private BillnoteFindWindow.Params m_parm_bill = new BillnoteFindWindow.Params("");

    private BizMode m_BizMode;
    private PaymentType m_PaymentType;
    /// <summary>
    /// Set by the constructor to "payment" for BUY or "receive" for SALE, and spliced into every
    /// query that reads or writes the entry. Any other mode leaves it empty.
    /// </summary>
    private string MainTable = string.Empty;
    /// <summary>
    /// Authority key that Window_ContentRendered checks against the current save mode.
    /// </summary>
    private string m_Title_Name = string.Empty;
    /// <summary>
    /// Stored amount + dc + usepoint of the entry as loaded. In EDIT it is subtracted from the new
    /// total and added back to the customer balance, so the entry's old effect is counted only
    /// once.
    /// </summary>
    private double m_fOldTot;
    /// <summary>
    /// Stored usepoint - savepoint of the entry. When the customer changes, this net is returned to
    /// the old customer's points.
    /// </summary>
    private double m_fOldPoint;
    /// <summary>
    /// Deal number as loaded. IsValid looks up the linked sale or purchase again only if this
    /// number or the customer has changed since loading.
    /// </summary>
    private string m_sOldDealNo;


    /// <summary>
    /// Deal date as loaded. IsValid refuses the save if this old date is on or before the closing
    /// date, even when the new date is later.
    /// </summary>
    private DateTime m_dOldDealdate;
    /// <summary>
    /// Key of the current entry, or "-1" for a new one. It is spliced into SQL unquoted, and it is
    /// replaced by the generated key after an insert or by a grid selection.
    /// </summary>
    public string Nidx { get; set; }
    /// <summary>
    /// Enables the continue-entry checkbox, and with it the clear-and-continue path after a save,
    /// for new entries.
    /// </summary>
    public bool IsShowContinue { private get; set; }
    /// <summary>
    /// Called with the new key after a single insert, and after every complex save whatever the
    /// mode.
    /// </summary>
    public SaveWindowDelegate CallerHandler { private get; set; }
    public SaveWindowDelegate DeleteHandler { private get; set; }

    //2017-01-03
    public int m_SaleBuyCode { get; set; }
    /// <summary>
    /// Customer code as loaded; empty in ADDNEW. In EDIT, a difference from fbCustomers.Code
    /// signals that the entry is being moved to another customer.
    /// </summary>
    private string m_ccode;
    /// <summary>
    /// Stored total as loaded. On a customer change it is added back to the old customer's balance,
    /// and in EDIT it is added to the current balance to show the balance before this entry.
    /// </summary>
    private double m_Total;

    /// <summary>
    /// Point type of the selected customer. Only type 1 yields non-zero save points in
    /// SetSavePoint.
    /// </summary>
    private int m_iPointIndex;

    /// <summary>
    /// Set by the caller. SetResult uses it to read m_SaleBuyCode as a master index (true) or as a
    /// customer code (false). In SetTotalDisPlay it allows the automatic switch to complex mode
    /// when the amounts differ.
    /// </summary>
    public bool m_bSaleYn = false;

    private bool m_bPointUseYn;
    private bool m_bProjectUseYn;
    /// <summary>
    /// midx of the linked sale_m or buy_m master, or -1 when none. While set, the customer is
    /// locked, txtDealPrice holds the master's detail total, and amounts are taken from that total.
    /// </summary>
    private int m_iMasterIndex;

    /// <summary>
    /// 컨트롤 간, 강제적인 데이터 연동 방지 체크 플래그
    /// 2021-02-10
    /// 기존 강제적인 데이터 연동 기능 방식에서 편의성을 고려하여
    /// 데이터 연동 방식으로 변경하되, 사용중에 강제데이터연동 방지 기능 필요
    /// </summary>
    private bool m_NoSetDealPriceYn = false;


    //2020-10-16
    private string m_sComplexNum = "";                //입출금 그룹키
    /// <summary>
    /// Kept false while the window loads, so that focusing a grid row from code does not reload the
    /// form. Window_Loaded sets it to true at its very end.
    /// </summary>
    private bool m_bComplexSelectYn = false;          //그리드 선택시 이벤트 사용여부
    /// <summary>
    /// Set by btnMoveMain_Click so that Window_Closing skips the unsaved-changes prompt.
    /// </summary>
    private bool m_bCloseCompulsoin = false;          //화면종료시 강제종료여부

    /// <summary>
    /// True only around the ReFreshSaleData call inside ComplexNew. It makes ReFreshSaleData fill
    /// the amount with what remains unpaid on the linked deal.
    /// </summary>
    private bool m_bComplexAmountYn = false;          //미수 별도계산 여부

    /// <summary>
    /// 입금전표 수정 및 복합결제 시 (세금)계산서 존재 유무 타입
    /// 2021-01-30
    /// </summary>
    private ReceiveTaxType m_ReceiveTaxType = RecvPaySaveWindow.ReceiveTaxType.NONE;
    /// <summary>
    /// Whether the loaded SALE entry carries a tax number. ISSUED blocks saving and deleting and
    /// suppresses the close prompt, and SetTotalDisPlay resets the value to NONE for new entries.
    /// </summary>
    private enum ReceiveTaxType
    {
      NONE = 0,     //미발행 (세금)계산서
      ISSUED        //발행
    }


    /// <summary>
    /// 과거일자 등록 사용권한
    /// </summary>
    private bool m_bPastDayInputYn = false;

    /// <summary>
    /// 화면 호출 당시 일자
    /// </summary>
    private DateTime m_DtToday;


    /// <summary>
    /// Sets mode-specific captions, the target table and the config managers. Nidx starts at "-1",
    /// so the caller must set it before the window loads if an existing entry is to be edited.
    /// </summary>
    public RecvPaySaveWindow(SaveMode _saveMode, BizMode _bizMode)
    {
      InitializeComponent();

      m_BizMode = _bizMode;
      m_saveMode = _saveMode;
      m_PaymentType = PaymentType.CASH;
      m_fOldTot = 0.0;
      m_fOldPoint = 0.0;
      m_iMasterIndex = -1;
      m_NoSetDealPriceYn = false;

      //2020-10-16
      m_sComplexNum = "";
      m_bComplexSelectYn = false;
      m_bCloseCompulsoin = false;


      m_bComplexAmountYn = false;
      m_ReceiveTaxType = ReceiveTaxType.NONE;
      m_bPastDayInputYn = false;

      // Only BUY and SALE set the table name, the authority key and the captions.
      switch (m_BizMode)
      {
        case BizMode.BUY:
          ControlsUtil.SetDocumentPanelBackground(basePnl, BizMode.BUY, true);
          m_Title_Name = "RecvPayManageUC_BUY";
          MainTable = "payment";
          labBefore.Content = "전미불";
          labTotal.Content = "출금합계";
          labAmount.Content = "출금액";
          labPresent.Content = "현미불";
          grbDeal.Header = "출금정보";
          chkBaseDay.Content = "기준일자미불계산";
          chkPrevBaln.Content = "전미불자동출금등록";
          labDealdate.Content = "출금일자";
          labFindSale.Content = "매입검색";

          break;
        case BizMode.SALE:
          ControlsUtil.SetDocumentPanelBackground(basePnl, BizMode.SALE, true);
          m_Title_Name = "RecvPayManageUC_SALE";
          MainTable = "receive";
          labBefore.Content = "전미수";
          labTotal.Content = "입금합계";
          labAmount.Content = "입금액";
          labPresent.Content = "현미수";
          grbDeal.Header = "입금정보";
          chkBaseDay.Content = "기준일자미수계산";
          chkPrevBaln.Content = "전미수자동입금등록";
          labDealdate.Content = "입금일자";
          labFindSale.Content = "매출검색";
          break;
      }
      m_dbObject = new RecvPayTable(GVar.Db);
      // The grid configuration is keyed by the form configuration's ID, so both settings are
      // stored per window type.
      m_cfgForm = GMod.GetUserConfig(GetType().Name, BizConfigLocation.UserConfig);
      m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());

      Nidx = "-1";
    }

    /// <summary>
    /// Runs once, in this order: read options, load the row, fill the controls, restore checkboxes,
    /// handle history input or complex view, then set the button states. Any load failure closes
    /// the window.
    /// </summary>
    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      txtRemarks.MaxLength = 100;

      m_bPointUseYn = GVar.ConfigDB.AddonPointManage;
      m_bProjectUseYn = GVar.ConfigDB.AddonProjectManage;

      // Must run before anything validates: it records the moment the window opened and the
      // past-date permission that CheckChangeDayYn uses.
      SetToDay();

      //포인트 사용여부
      if (m_bPointUseYn)
      {
        m_iPointIndex = 0;
      }

      //프로젝트 사용여부
      if (m_bProjectUseYn)
      {
        m_parm_Project = new ProjectFindWindow.Params("");
        m_parm_Project.Ocode = GVar.LoginUser.OfficeCode;
        m_parm_Project.IsAllowAddNew = true;
        fbProject.Parms = m_parm_Project;

        pnlFbProject.Visibility = Visibility.Visible;
      }

      if (!GMod.WindowLoadedCommon(this, m_cfgForm))
      {
        Close();
        return;
      }

      // The combo box is filled before the new-row branch reads its SelectedValue into dealtype.
      FillComboBoxUtil.Fill(cmbDealType, RecvPayTable.GetFillComboBoxData());

      CustomersFindWindow.Params parms_cust = new CustomersFindWindow.Params("");
      parms_cust.Ocode = GVar.LoginUser.OfficeCode;
      parms_cust.BizMode = m_BizMode;
      fbCustomers.Parms = parms_cust;      // 거래처 검색 상자 초기화

      CreditCardFindWindow.Params parms_cdCard = new CreditCardFindWindow.Params("");
      parms_cdCard.Ocode = GVar.LoginUser.OfficeCode;
      parms_cdCard.BizMode = m_BizMode;
      parms_cdCard.IsAllowAddNew = true;
      fbCRCard.Parms = parms_cdCard;			// 카드종류 검색 컨트롤 초기화

      // SALE limits the bill-note search to sale notes; BUY searches both kinds.
      m_parm_bill.Ocode = GVar.LoginUser.OfficeCode;
      if (m_BizMode == BizMode.SALE)
      {
        m_parm_bill.BizMode = m_BizMode;
      }
      else
      {
        m_parm_bill.BizMode = BizMode.BOTH;
      }
      fbBNote.Parms = m_parm_bill;      // 어음 검색 컨트롤 초기화

      //소수점 자리수
      txtAmount.DecimalPlaces = GVar.ConfigDB.OptAmtDecNum;
      txtDc.DecimalPlaces = GVar.ConfigDB.OptAmtDecNum;
      txtBefore.DecimalPlaces = GVar.ConfigDB.OptAmtDecNum;
      txtTotal.DecimalPlaces = GVar.ConfigDB.OptAmtDecNum;
      txtPresent.DecimalPlaces = GVar.ConfigDB.OptAmtDecNum;
      txtDealPrice.DecimalPlaces = GVar.ConfigDB.OptAmtDecNum;

      // ==============================================================================================
      // 주 데이터테이블 로드
      // ==============================================================================================

      if (!LoadDataTable(Nidx))
      {
        Close();
        return;
      }

      switch (m_saveMode)
      {
        case SaveMode.ADDNEW:
          switch (m_BizMode)
          {
            case BizMode.BUY:
              Title = Title.Replace("입출금전표", "출금전표");
              break;
            case BizMode.SALE:
              Title = Title.Replace("입출금전표", "입금전표");
              break;
          }
          Title += " - 『신규등록』";
          // Defaults for a new row: today's date, the selected type, no customer, and 0 with a
          // placeholder name for employee and project.
          m_dbObject.GetNewRow(m_dtTable);
          m_dtTable.Rows[0]["dealdate"] = DateTime.Today;
          m_dtTable.Rows[0]["dealtype"] = cmbDealType.SelectedValue;
          m_dtTable.Rows[0]["input_type"] = DataInputPath.OFFLINE_BASIC;

          m_dtTable.Rows[0]["ccode"] = DBNull.Value;

          m_dtTable.Rows[0]["charge_code"] = 0;
          m_dtTable.Rows[0]["charge_name"] = "미지정";
          m_dtTable.Rows[0]["gcode"] = 0;
          m_dtTable.Rows[0]["const_name"] = "미지정";

          // Marks the defaults as original values, so the row counts as Modified only after the
          // user changes something. Window_Closing relies on this.
          m_dtTable.Rows[0].AcceptChanges();      // 초기 데이터 입력 후 DataRow의 상태를 초기화함

          break;
        case SaveMode.EDIT:

          switch (m_BizMode)
          {
            case BizMode.BUY:
              Title = Title.Replace("입출금전표", "출금전표");
              break;
            case BizMode.SALE:
              Title = Title.Replace("입출금전표", "입금전표");
              break;
          }

          // The payment type of a stored entry cannot change, so the type combo and its lock
          // checkbox are disabled.
          fbBNote.IsEnabled = true;
          cmbDealType.IsEnabled = false;
          chkDealTypeFix.IsEnabled = false;
          Title += " - 『수정』";
          break;
      }

      // The continue option is shown only when the caller allows it for a new entry. Its last
      // state is restored from the form config.
      if (m_saveMode == SaveMode.ADDNEW && IsShowContinue)
      {
        chkContinueSave.Visibility = Visibility.Visible;
        // The stored text is compared with "False"; any other stored value turns the box on. The
        // same pattern restores the three checkboxes below.
        if (m_cfgForm.GetValue("chkContinueSave", false.ToString()) == false.ToString())
        {
          chkContinueSave.IsChecked = false;
        }
        else
        {
          chkContinueSave.IsChecked = true;
        }
      }
      else
      {
        chkContinueSave.Visibility = Visibility.Hidden;
      }
      // table a 의 field 들을 컨트롤들에 표시함         
      if (!RefreshData())
      {
        Close();
        return;
      }


      if (m_cfgForm.GetValue("chkBaseDay", false.ToString()) == false.ToString())
      {
        chkBaseDay.IsChecked = false;
      }
      else
      {
        chkBaseDay.IsChecked = true;
      }

      if (m_cfgForm.GetValue("chkPrevBaln", false.ToString()) == false.ToString())
      {
        chkPrevBaln.IsChecked = false;
      }
      else
      {
        chkPrevBaln.IsChecked = true;
      }

      if (m_cfgForm.GetValue("chkDealTypeFix", false.ToString()) == false.ToString())
      {
        chkDealTypeFix.IsChecked = false;
      }
      else
      {
        chkDealTypeFix.IsChecked = true;
      }

      // Recomputes the previous balance for the stored customer. Because RefreshData set
      // m_NoSetDealPriceYn for a linked entry, this first call keeps the stored amount and only
      // clears the flag.
      if (m_saveMode == SaveMode.EDIT)
      {
        GetRecvPayPrice(fbCustomers.Code);
        chkDealTypeFix.IsChecked = true;
      }

      // Earned points are shown only for SALE with the point add-on. In every other case the
      // amount-skip box is shown instead.
      if (m_bPointUseYn)
      {
        if (m_BizMode == BizMode.SALE)
        {
          chkAmountSkip.Visibility = Visibility.Hidden;
          btnPoint.Visibility = Visibility.Visible;
          txtSavepoint.Visibility = Visibility.Visible;
        }
        else
        {
          chkAmountSkip.Visibility = Visibility.Visible;
          btnPoint.Visibility = Visibility.Hidden;
          txtSavepoint.Visibility = Visibility.Hidden;
        }
      }
      else
      {
        chkAmountSkip.Visibility = Visibility.Visible;
        btnPoint.Visibility = Visibility.Hidden;
        txtSavepoint.Visibility = Visibility.Hidden;
      }

      Setting_DealTypeFix();

      fbCustomers.Focus();

      //2017-01-06 m_SaleBuyCode 반환값이 있을 경우 과거이력의 매출매입건이 있다.
      if (m_SaleBuyCode != -1 && m_SaleBuyCode != 0)
      {

        //거래처이력을 통한 매출매입검색건이 있다면 수금에서는 이력건을 보여주고, 입출금전표에서는 매출매입건을 보여준다.
        //입출금전표에서 내부적으로 이력건은 화면상보여지지 않고 전송되어 계산만 된다.
        SetResult(m_SaleBuyCode, m_bSaleYn);

        m_SaleBuyCode = -1;

        //수금관리 화면으로 이동처리 버튼을 활성화 시킴, 단, 팝업으로 열러는 상황(return 값이 0)은 불필요, 이경우 팝업창이 닫히지 않음
        btnMoveMain.Visibility = Visibility.Visible;
      }
      else
      {
        //==========================================================================================
        //2020-10-15
        //입출금 건을 놓고 복합결제 할수 있는 기능을 제공하기 위한 로직
        //복합결제를 이용하면 입출금 건 내역에 대한 선택 및 삭제도 가동하게됨
        //==========================================================================================
        if (m_saveMode == SaveMode.ADDNEW)
        {
          //신규등록이라면 복합결제 화면을 표시하지 않음
          ComplexView(false);
        }
        else
        {
          //신규등록도 아니고 수정이라면 복합결제건인가를 판단해서 표시유무를 설정함
          if (CheckComplex(Nidx))
          {
            //==========================================================================================
            //복합결제임으로 관련 데이터를 불러오고 화면을 표시함
            ComplexView(true);
          }
          else
          {
            //복합결제가 아님으로 화면을 표시하지 않음
            ComplexView(false);
          }
        }
        // Only the history path offers the jump to the management screen.
        btnMoveMain.Visibility = Visibility.Hidden;
      }

      InitSpread();

      //복합결제건의 상세내역을 그리드에 표현
      if (m_saveMode == SaveMode.EDIT) 
      {
        //============================================================
        LoadDataComplexTable();
        //============================================================
        if ((m_dtTable_Complex != null) && (m_dtTable_Complex.Rows.Count > 1))
        {
          MoveComplexSelectRow();
        }
      }
      m_bComplexSelectYn = true;

      // An entry dated on or before the closing date opens read-only. Moving the date past the
      // closing date re-enables saving through dtpDealdate_EditValueChanged.
      if (dtpDealdate.DateTime.CompareTo(GVar.ConfigDB.LastClosingDate) <= 0)
      {
        btnSave.IsEnabled = false;
        lblClosingCaption.Visibility = Visibility.Visible;
        dtpDealdate.IsEnabled = false;
      }

      //2020-10-15
      SetTotalDisPlay();
    }

    /// <summary>
    /// 저장 버튼의 사용 가능 여부를 설정함
    /// </summary>
    private void SetTotalDisPlay()
    {
      // Sets control availability from three inputs: save mode, master link and the group's row
      // count. Example: with two rows in m_dtTable_Complex, single save is disabled while adding
      // to or deleting from the group is enabled.
      switch (m_saveMode)
      {
        case SaveMode.ADDNEW:
          fbBNote.IsEnabled = false;
          cmbDealType.IsEnabled = true;
          chkDealTypeFix.IsEnabled = true;

          //신규등록에서 입금건 이력거래처에서 불러오기 시 화면이 초기화 되면
          //m_ReceiveTaxType 값을 미발행(NONE) 으로 변경함
          dcp_Taxbill.Visibility = Visibility.Hidden;
          m_ReceiveTaxType = ReceiveTaxType.NONE;
          break;
        case SaveMode.EDIT:
          fbBNote.IsEnabled = true;
          cmbDealType.IsEnabled = false;
          chkDealTypeFix.IsEnabled = false;

          //세금 계산서 발행 유무에 대해서 데이터가 FILL 되기 때문에
          //(세금)계산서 발행 유무를 체크하는 셋팅작업은 필요하지 않음
          if (m_BizMode == BizMode.SALE)
          {
            dcp_Taxbill.Visibility = Visibility.Visible; ;
          }
          break;
      }

      // A linked master fixes the customer and the deal, so the customer box and both deal-search
      // buttons are locked.
      if (m_iMasterIndex == -1)
      {
        fbCustomers.IsEnabled = true;
        btnFindSaleNum.IsEnabled = true;
        btnFindSaleCancel.IsEnabled = true;
      }
      else
      {
        fbCustomers.IsEnabled = false;
        btnFindSaleNum.IsEnabled = false;
        btnFindSaleCancel.IsEnabled = false;
      }

      // With no group table the window is in plain single-entry mode, and only the single-save
      // path is available.
      if (m_dtTable_Complex == null)
      {
        btnComplexNew.IsEnabled = false;
        btnComplexDelete.IsEnabled = false;
        btnSaveView.IsEnabled = true;
        fbCustomers.IsEnabled = true;
        btnSave.IsEnabled = true;

        //2021-01-29
        //입금건 수정시 미수금액과 입금액이 다를 경우
        //저장처리 전에 미리 복합모드로 변경하여 진행토록 한다.
        //차이 금액 발생을 방지하여 저장하면서 복합결제모드로 진행시 수금관리 화면에서 오류를 발생시키는 것을 방지
        //기존에는 음수의 결과를 참조하여 입금액이 미수금액과 차이가 있는 경우에도 단일모드로 수금관리의 수정을 진행하였고,
        //복합결제버튼을 누르게 되면 입금액이 미수금액과 달라 복합결제를 진행하지 않고 단일모드상태로 되돌아 갔으나
        //이후 수금관리 화면에서 해당 입금건을 불러오면 sql 데이터 오류발생을 하였음

        if (m_bSaleYn && m_saveMode == SaveMode.EDIT)
        {
          // Both boxes must hold parseable numbers here. txtDealPrice is "0" when no master is
          // linked.
          double _dDealPrice = double.Parse(txtDealPrice.Text.ToString());
          double _dTotal = double.Parse(txtAmount.Text.ToString());
          if (_dDealPrice != _dTotal)
          {
            ControlsUtil.PerformClick(btnSaveView);
            ControlsUtil.PerformClick(btnComplexNew);
          }
        }
      }
      else
      {
        if (m_dtTable_Complex.Rows.Count == 0)
        {
          btnComplexNew.IsEnabled = false;
          btnComplexDelete.IsEnabled = false;
          btnSaveView.IsEnabled = true;
          fbCustomers.IsEnabled = true;
          btnSave.IsEnabled = true;
        }
        else if (m_dtTable_Complex.Rows.Count == 1)
        {
          btnComplexNew.IsEnabled = true;
          btnComplexDelete.IsEnabled = true;
          btnSaveView.IsEnabled = false;
          fbCustomers.IsEnabled = false;
          btnSave.IsEnabled = false;
        }
        else if (m_dtTable_Complex.Rows.Count > 1)
        {
          btnComplexNew.IsEnabled = true;
          btnComplexDelete.IsEnabled = true;
          btnSaveView.IsEnabled = false;
          fbCustomers.IsEnabled = false;
          btnSave.IsEnabled = false;

          if (m_bSaleYn)
          {
            if (m_saveMode == SaveMode.EDIT)
            {
              // Compares the linked deal price with the sum of all group totals. Any gap opens a
              // new entry for the remainder, as in the single-entry case above.
              double _dDealPrice = double.Parse(txtDealPrice.Text.ToString());
              double _dTotal = double.Parse(m_dtTable_Complex.Compute("Sum(total)", "").ToString());
              if (_dDealPrice != _dTotal)
              {
                ControlsUtil.PerformClick(btnSaveView);
                ControlsUtil.PerformClick(btnComplexNew);
              }
            }
          }
        }
      }
    }

    private void InitSpread()
    {
      // Applies the saved grid layout and formats the total column with the configured number of
      // decimals, including its footer sum.
      dataGrid1.SetMjStyle(m_cfgGrid, this);
      dataGrid1.SetColumnTypeNumber("total", GVar.ConfigDB.OptAmtDecNum);
      dataGrid1.AddTotalSummary("total", GVar.ConfigDB.OptAmtDecNum);
    }

    // 166 - 닫기 버튼이벤트가 먹지 않으므로 복사함
    private void Window_Closing(object sender, CancelEventArgs e)
    {
      // The two branches differ only in that the group branch skips the table null checks and
      // clears the group key when a single row remains.
      if (m_sComplexNum == "")
      {
        if (m_bCloseCompulsoin == false)
        {
          //166-닫기버튼 추가
          if (DialogResult != true && m_dtTable != null && m_dtTable.Rows.Count > 0 && AssignData() && m_dtTable.Rows[0].RowState == DataRowState.Modified)
          {
            //==========================================================================================
            //2021-01-30
            //입금건에 대한 (세금)계산서가 발행된 경우 과거건에대하여 변경(수정 및 삭제) 할수 없으므로
            //수정을 진행한 경우 아래의 처리를 진행하지 않고 바로 창닫기 처리를 진행하도록 함
            if (m_ReceiveTaxType != RecvPaySaveWindow.ReceiveTaxType.ISSUED)
            {
              if (MsgBox.ShowYesNo(this, Properties.Resources.MSG_NOT_SAVED_CLOSE, "닫기 확인") == MessageBoxResult.No)
              {
                e.Cancel = true;
                return;
              }
            }
            //==========================================================================================
          }
        }

        // Saves the window placement. It is skipped only when the close is cancelled.
        GMod.WindowClosingCommon(this, m_cfgForm);
      }
      else
      {
        if (m_bCloseCompulsoin == false)
        {
          //166-닫기버튼 추가
          if (DialogResult != true && AssignData() && m_dtTable.Rows[0].RowState == DataRowState.Modified)
          {
            //==========================================================================================
            //2021-01-30
            //입금건에 대한 (세금)계산서가 발행된 경우 과거건에대하여 변경(수정 및 삭제) 할수 없으므로
            //수정을 진행한 경우 아래의 처리를 진행하지 않고 바로 창닫기 처리를 진행하도록 함
            if (m_ReceiveTaxType != RecvPaySaveWindow.ReceiveTaxType.ISSUED)
            {
              if (MsgBox.ShowYesNo(this, Properties.Resources.MSG_NOT_SAVED_CLOSE, "닫기 확인") == MessageBoxResult.No)
              {
                e.Cancel = true;
                return;
              }
            }
            //==========================================================================================
          }
        }

        GMod.WindowClosingCommon(this, m_cfgForm);


        // A group reduced to one entry is no longer a complex payment, so its key is cleared from
        // the stored row.
        if (m_dtTable_Complex.Rows.Count == 1)
        {
          DeleteComplexNum();
        }
      }
    }

    /// <summary>
    /// 닫기 버튼
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void btnClose_Click(object sender, RoutedEventArgs e)
    {
    }

    /// <summary>
    /// SQL 문자열 값의 작은따옴표를 처리함
    /// </summary>
    /// <param name="_value"></param>
    /// <returns></returns>
    private static string SqlText(string _value)
    {
      // Null becomes an empty string. Otherwise each single quote is doubled so the value can sit
      // inside a quoted SQL literal; for example, ab'c becomes ab''c.
      if (_value == null)
      {
        return string.Empty;
      }

      return _value.Replace("'", "''");
    }

    /// <summary>
    /// 데이터테이블 로드 처리
    /// </summary>
    /// <param name="_code"></param>
    /// <returns></returns>
    private bool LoadDataTable(string _code)
    {
      // Reads the entry with its customer and the display names of linked rows. The inner join on
      // customers means an entry whose customer row is missing returns nothing.
      string sql = " select ";
      sql += " m.nidx, m.dealdate, ";
      sql += " m.ocode, m.ccode, c.comp_alias, c.comp_name, ";
      sql += " m.amount, m.total, m.dc, m.dealtype, ";
      sql += " m.fee, m.subcode, m.submemo, ";
      sql += " m.expiredate, m.charge_code, ";
      sql += " e3.name as charge_name, m.remarks, ";
      sql += " m.dealidx, m.input_type, ";
      sql += " m.billnote_code, bi.code as billnote_name, ";
      sql += " m.card_code, cc.name as card_name, ";
      sql += " m.bankbook_code, bb.name as bank_name, ";
      sql += " m.`savepoint`, ";
      sql += " m.usepoint, ";
      // oldtot and oldpoint are the stored totals that EDIT later backs out; they feed m_fOldTot
      // and m_fOldPoint.
      sql += " m.amount + m.dc + m.usepoint as oldtot, ";
      sql += " m.usepoint - m.`savepoint` as oldpoint, ";
      sql += " m.gcode, ct.const_name as const_name, ";
      sql += " m.accountbook_code,";
      // Only the receive table is queried for these three extra columns.
      if (m_BizMode == BizMode.SALE)
      {
        sql += " m.ret_pair_nidx,";
        sql += " m.approvaltype,";
        sql += " m.changemoney,";
      }

      sql += " m.data_creator, e2.name as data_creator_name, ";
      sql += " m.data_updater, e1.name as data_updater_name, ";
      sql += " m.data_updated, m.data_created,";
      // Each balance is returned net of the other. For example, arrear 300 and receivable 1000
      // give cur_recvbl 700 and cur_arrear -700.
      sql += " c.cur_arrear - c.cur_recvbl as cur_arrear, c.cur_recvbl - c.cur_arrear  as cur_recvbl, m.taxno";
      sql += " from " + MainTable + " m ";
      sql += " inner join customers c on m.ccode = c.code ";
      sql += " left join employees e1 on m.data_updater = e1.code ";
      sql += " left join employees e2 on m.data_creator = e2.code ";
      sql += " left join employees e3 on m.charge_code = e3.code ";
      sql += " LEFT JOIN billnote bi ON m.billnote_code = bi.code ";
      sql += " LEFT JOIN credit_card cc on m.card_code = cc.nidx ";
      sql += " LEFT JOIN bankbook bb on m.bankbook_code = bb.nidx ";
      sql += " LEFT JOIN constrt ct ON m.gcode = ct.code ";
      sql += " where m.nidx = " + _code;

      m_dtTable = GVar.Db.GetDataTable(sql);
      // A failed query fails, and so does an empty result when editing, since there is then
      // no row to edit.
      if (m_dtTable == null || (m_saveMode == SaveMode.EDIT && m_dtTable.Rows.Count == 0))
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// 새데이터를 가져와 화면을 새로 그림
    /// </summary>
    /// <returns></returns>
    private bool RefreshData()
    {
      // Assumes LoadDataTable, and in ADDNEW GetNewRow, has left exactly one row.
      DataRow dtRow = m_dtTable.Rows[0];

      dtpDealdate.EditValue = GMod.ConvertToDateTime(dtRow["dealdate"]);
      m_dOldDealdate = dtpDealdate.DateTime;

      // The type must be selected before Display_Setting, which sets m_PaymentType. The fee and
      // date branches further down depend on that value.
      cmbDealType.SelectedValue = int.Parse(dtRow["dealtype"].ToString());
      Display_Setting();

      if (m_saveMode != SaveMode.ADDNEW)
      {
        // In ADDNEW the customer box is cleared instead, and m_ccode is empty, so any customer
        // picked later is not treated as a change of customer.
        fbCustomers.SetTextCode(dtRow["ccode"].ToString(), dtRow["comp_name"].ToString());
        m_ccode = dtRow["ccode"].ToString();

        if (m_bProjectUseYn)
        {
          // Scopes the project search to the stored customer. int.Parse requires ccode to be
          // numeric here.
          m_parm_Project.CCode = int.Parse(m_ccode);
          fbProject.Parms = m_parm_Project;
        }
      }
      else
      {
        fbCustomers.SetTextCode(DBNull.Value, DBNull.Value);
        m_ccode = string.Empty;
      }
      fbEmployees.SetTextCode(dtRow["charge_code"].ToString(), dtRow["charge_name"].ToString());
      fbProject.SetTextCode(dtRow["gcode"].ToString(), dtRow["const_name"].ToString());

      txtAmount.Text = dtRow["amount"].ToString();
      txtDc.Text = dtRow["dc"].ToString();
      txtSavepoint.Text = dtRow["savepoint"].ToString();
      txtUsepoint.Text = dtRow["usepoint"].ToString();
      txtTotal.Text = dtRow["total"].ToString();
      // total, oldtot and oldpoint must hold numbers; double.Parse throws on an empty value.
      m_Total = double.Parse(dtRow["total"].ToString());
      m_fOldTot = double.Parse(dtRow["oldtot"].ToString());
      m_fOldPoint = double.Parse(dtRow["oldpoint"].ToString());

      // 2017-03-16
      // 입출금전표 3행 영역의 [전미불:0] 이 실시간 계산되고 있지 않아 수정함
      // CUSTOMERS 테이블의 cur_arrear 와 cur_recvbl 이 실시간 값이 아니라서 생기는 현상으로 보임
      switch (m_BizMode)
      {
        case BizMode.BUY:
          txtPresent.Text = dtRow["cur_arrear"].ToString();
          break;
        case BizMode.SALE:
          txtPresent.Text = dtRow["cur_recvbl"].ToString();
          break;
      }
      
      txtRemarks.Text = dtRow["remarks"].ToString();
      txtSaleNum.Text = dtRow["dealidx"].ToString();
      m_sOldDealNo = txtSaleNum.Text;

      if (m_saveMode != SaveMode.ADDNEW)
      {
        fbCRCard.SetTextCode(dtRow["card_code"].ToString(), dtRow["card_name"].ToString());
        // Recomputes the card fee from the current amount and the card's rate. For a card entry,
        // the stored fee read below then replaces it.
        CRCard_Validate(dtRow["card_code"].ToString());
      }
      else
      {
        fbCRCard.SetTextCode(DBNull.Value, DBNull.Value);
      }

      if (m_saveMode != SaveMode.ADDNEW)
      {
        fbBankbook.SetTextCode(dtRow["bankbook_code"].ToString(), dtRow["bank_name"].ToString());
      }
      else
      {
        fbBankbook.SetTextCode(DBNull.Value, DBNull.Value);
      }

      if (m_saveMode != SaveMode.ADDNEW)
      {
        fbBNote.SetTextCode(dtRow["billnote_code"].ToString(), dtRow["billnote_name"].ToString());
        // The bill-note details are looked up only when a note is recorded.
        if (dtRow["billnote_code"].ToString() != string.Empty)
        {
          BillNote_Validate(dtRow["billnote_code"].ToString());
        }
      }
      else
      {
        fbBNote.SetTextCode(DBNull.Value, DBNull.Value);
      }

      // 결제수단에 따른 필드값 표시    //2018-02-09 수정  결제수단에 따른 필드값 표시
      if (m_PaymentType == PaymentType.CREDIT_CARD)
      {
        txtChargeCard.Text = dtRow["fee"].ToString();
        dtpPaydate.EditValue = GMod.ConvertToDateTime(dtRow["expiredate"]);
      }
      else if (m_PaymentType == PaymentType.BANK_BOOK)
      {
        txtChargeBank.Text = dtRow["fee"].ToString();
      }
      else if (m_PaymentType != PaymentType.CASH)
      {
        // Reached only for a bill note: CASH, card and bank are handled above.
        dtpPaydate.EditValue = GMod.ConvertToDateTime(dtRow["expiredate"]);
      }

      if (m_saveMode != SaveMode.ADDNEW)
      {
        txtDataCreated.Text = string.Format("{0:yyyy-MM-dd HH:mm:ss}", dtRow["data_created"]);
        txtDataCreatorName.Text = dtRow["data_creator_name"].ToString();
        txtDataCreator.Text = string.Format(" ({0})", dtRow["data_creator"]);
        txtDataUpdated.Text = string.Format("{0:yyyy-MM-dd HH:mm:ss}", dtRow["data_updated"]);
        txtDataUpdaterName.Text = dtRow["data_updater_name"].ToString();
        txtDataUpdater.Text = string.Format(" ({0})", dtRow["data_updater"]);
      }

      // Without a deal number the entry is unlinked and the deal can be searched. With one, the
      // master index is taken and m_NoSetDealPriceYn is set, so the next GetRecvPayPrice in EDIT
      // keeps the stored amount instead of copying the deal price.
      if (dtRow["dealidx"].ToString() == "")
      {
        //신규등록시 1:N 제한을 풀기 위해서 -1
        //등록 수정시에도 연관된 1Q 가 입력되면 1:N 으로 정녹 데이터 전송될 수 있도록 처리함
        m_iMasterIndex = -1;
        btnFindSaleNum.IsEnabled = true;
        btnFindSaleCancel.IsEnabled = true;
      }
      else
      {
        btnFindSaleNum.IsEnabled = false;
        btnFindSaleCancel.IsEnabled = false;
        m_iMasterIndex = int.Parse(dtRow["dealidx"].ToString());
        m_NoSetDealPriceYn = true;
      }

      //==================================================================
      //20-12-09
      //수정일 경우에 (세금)계산서 발행유무를 체크하는 기능 추가
      //(세금)계산서가 이미 발행된 경우라면 데이터의 변경은 할 수 없음
      //==================================================================
      if (m_BizMode == BizMode.SALE && m_saveMode == SaveMode.EDIT)
      {
        if (dtRow["taxno"].ToString() != "")
        {
          lblTaxBillYn.Content = "발행";
          lblTaxBillYn.Foreground = Brushes.Blue;
          m_ReceiveTaxType = ReceiveTaxType.ISSUED;
        }
        else
        {
          lblTaxBillYn.Content = "미발행";
          lblTaxBillYn.Foreground = Brushes.Red;
          m_ReceiveTaxType = ReceiveTaxType.NONE;
        }
      }
      //==================================================================

      //2019-02-10
      //매입 매출건과 출금 입금건의 합계 차이 겁증 동작 수행
      FindDealTotalByDealNum();

      return true;
    }

    /// <summary>
    /// 데이터테이블에 입력한 값을 할당
    /// </summary>
    /// <returns></returns>
    private bool AssignData()
    {
      // Copies every control into Rows[0]. It always returns true, so its callers never stop at
      // this step.
      bool bWasModified = false;
      DataRow dtRow = m_dtTable.Rows[0];

      // Records whether the user had already changed the row, before the balance column is
      // written.
      if (dtRow.RowState == DataRowState.Modified)
      {
        bWasModified = true;
      }

      // Stores the customer's balance as it will be after this entry, computed by Get_cur. If the
      // row was unchanged before, AcceptChanges then clears that computed change, so it alone
      // never marks the row as edited.
      if (fbCustomers.Code != "")
      {
        switch (m_BizMode)
        {
          case BizMode.BUY:
            TableBase.ChangedAssign(dtRow, "cur_arrear", Get_cur(fbCustomers.Code));
            break;
          case BizMode.SALE:
            TableBase.ChangedAssign(dtRow, "cur_recvbl", Get_cur(fbCustomers.Code));
            break;
        }

        //==========================================================================================
        //2014-10-24 최상위 m_dtTable.Rows[0].RowState 가 DataRowState.Modified 가 아니면 RowState 초기화
        if (bWasModified == false)
        {
          m_dtTable.Rows[0].AcceptChanges();
        }
        //==========================================================================================
      }

      if (m_saveMode != SaveMode.ADDNEW)
      {
        TableBase.ChangedAssign(dtRow, "nidx", Nidx);
      }

      TableBase.ChangedAssign(dtRow, "ocode", GVar.LoginUser.OfficeCode);
      TableBase.ChangedAssign(dtRow, "dealdate", dtpDealdate.EditValue);

      // An empty customer becomes DBNull, and an empty project or employee becomes 0, matching the
      // defaults that new rows receive.
      if (fbCustomers.Code != "")
      {
        TableBase.ChangedAssign(dtRow, "ccode", fbCustomers.Code);
      }
      else
      {
        TableBase.ChangedAssign(dtRow, "ccode", DBNull.Value);
      }

      if (fbProject.Code != "")
      {
        TableBase.ChangedAssign(dtRow, "gcode", fbProject.Code);
      }
      else
      {
        TableBase.ChangedAssign(dtRow, "gcode", 0);
      }

      TableBase.ChangedAssign(dtRow, "dealtype", cmbDealType.SelectedValue);
      TableBase.ChangedAssign(dtRow, "amount", txtAmount.Value);
      TableBase.ChangedAssign(dtRow, "dc", txtDc.Value);
      TableBase.ChangedAssign(dtRow, "savepoint", txtSavepoint.Value);
      TableBase.ChangedAssign(dtRow, "usepoint", txtUsepoint.Value);
      TableBase.ChangedAssign(dtRow, "total", txtTotal.Value);

      // 결제수단에 따른 필드값 할당   //2018-02-09 수정 - 결제수단에 따른 필드값 할당 
      if (m_PaymentType == PaymentType.CREDIT_CARD)
      {
        TableBase.ChangedAssign(dtRow, "fee", txtChargeCard.Value);

        if (fbCRCard.Code != "")
        {
          TableBase.ChangedAssign(dtRow, "card_code", fbCRCard.Code);
          TableBase.ChangedAssign(dtRow, "subcode", fbCRCard.Code);
          TableBase.ChangedAssign(dtRow, "submemo", fbCRCard.Text);
        }
        else
        {
          TableBase.ChangedAssign(dtRow, "card_code", DBNull.Value);
        }

        TableBase.ChangedAssign(dtRow, "expiredate", dtpPaydate.EditValue);
      }
      else if (m_PaymentType == PaymentType.BANK_BOOK)
      {
        TableBase.ChangedAssign(dtRow, "fee", txtChargeBank.Value);

        if (fbBankbook.Code != "")
        {
          TableBase.ChangedAssign(dtRow, "bankbook_code", fbBankbook.Code);
          TableBase.ChangedAssign(dtRow, "subcode", fbBankbook.Code);
          TableBase.ChangedAssign(dtRow, "submemo", fbBankbook.Text);
        }
        else
        {
          TableBase.ChangedAssign(dtRow, "bankbook_code", DBNull.Value);
        }
      }
      else if (m_PaymentType != PaymentType.CASH)
      {
        if (fbBNote.Code != "")
        {
          TableBase.ChangedAssign(dtRow, "billnote_code", fbBNote.Code);
          TableBase.ChangedAssign(dtRow, "subcode", fbBNote.Code);
          TableBase.ChangedAssign(dtRow, "submemo", fbBNote.Text);
        }
        else
        {
          TableBase.ChangedAssign(dtRow, "billnote_code", DBNull.Value);
        }

        TableBase.ChangedAssign(dtRow, "expiredate", dtpPaydate.EditValue);
      }

      if (fbEmployees.Code != "")
      {
        TableBase.ChangedAssign(dtRow, "charge_code", fbEmployees.Code);
      }
      else
      {
        TableBase.ChangedAssign(dtRow, "charge_code", 0);
      }
      TableBase.ChangedAssign(dtRow, "remarks", txtRemarks.Text);

      // An empty deal number is stored as DBNull, which unlinks the entry from any master.
      if (txtSaleNum.Text != "")
      {
        TableBase.ChangedAssign(dtRow, "dealidx", txtSaleNum.Text);
      }
      else
      {
        TableBase.ChangedAssign(dtRow, "dealidx", DBNull.Value);
      }

      return true;
    }

    /// <summary>
    /// 저장 버튼
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void btnSave_Click(object sender, RoutedEventArgs e)
    {
      // Moving focus to the button takes it away from an editor the user may still be typing in,
      // before the values are read.
      if (!btnSave.IsFocused)
      {
        btnSave.Focus();
      }

      //==========================================================================================
      //2021-01-30
      //입금건에 대한 (세금)계산서가 발행된 경우 과거건에대하여 변경(수정 및 삭제) 할수 없음
      if (m_ReceiveTaxType == RecvPaySaveWindow.ReceiveTaxType.ISSUED)
      {
        MsgBox.ShowInformation("(세금)계산서가 발행된 입금건은 수정을 할 수 없습니다.", "");
        return;
      }
      //==========================================================================================

      if (!AssignData())
      {
        return;
      }

      if (!IsValid())
      {
        return;
      }

      if (m_saveMode == SaveMode.EDIT)
      {
        // The change is logged before the update, while the row still reflects the stored key.
        m_dbObject.WriteLog(m_dtTable, m_BizMode, 0);
      }

      bool bSaved = false;
      switch (m_saveMode)
      {
        case SaveMode.ADDNEW:
          bSaved = DbInsert();
          break;
        case SaveMode.EDIT:
          bSaved = DbUpdate();
          break;
      }

      if (!bSaved)
      {
        MessageBox.Show(J3Main.Properties.Resources.MSG_SAVE_FAIL);
        return;
      }

      // Runs only after a successful insert or update, since it adjusts other tables on the basis
      // of the saved row.
      Save_After();

      FloatMsg.Show(J3Main.Properties.Resources.MSG_SAVE_SUCC, Owner);
      // The caller is told about new entries here; updates are reported only by the window's
      // dialog result.
      if (m_saveMode == SaveMode.ADDNEW && CallerHandler != null)
      {
        CallerHandler(Nidx, m_saveMode);
      }

      // With continue-entry on, the window stays open with a fresh row; otherwise setting
      // DialogResult closes the modal window.
      if (chkContinueSave.IsChecked == true && m_saveMode == SaveMode.ADDNEW && IsShowContinue == true)
      {
        ContinueAddNew();
      }
      else
      {
        DialogResult = true;
      }
    }

    /// <summary>
    /// 계속등록해
    /// </summary>
    private void ContinueAddNew()
    {
      // Resets the window to the same new-row state that Window_Loaded builds, including the
      // unlinked master. The type is set to 0 before it is copied into the row.
      Nidx = "-1";
      m_iMasterIndex = -1;
      m_dtTable.Rows.Clear();
      m_dbObject.GetNewRow(m_dtTable);
      cmbDealType.SelectedValue = 0;
      m_dtTable.Rows[0]["dealdate"] = DateTime.Today;
      m_dtTable.Rows[0]["dealtype"] = cmbDealType.SelectedValue;
      m_dtTable.Rows[0]["input_type"] = DataInputPath.OFFLINE_BASIC;

      m_dtTable.Rows[0]["ccode"] = DBNull.Value;
      txtOffset.Text = "";
      btnOffset.IsEnabled = false;

      m_dtTable.Rows[0]["charge_code"] = 0;
      m_dtTable.Rows[0]["charge_name"] = "미지정";
      m_dtTable.Rows[0]["gcode"] = 0;
      m_dtTable.Rows[0]["const_name"] = "미지정";

      // Marks the defaults as unchanged before RefreshData shows them, so closing right away does
      // not ask about unsaved data.
      m_dtTable.Rows[0].AcceptChanges();      // 초기 데이터 입력 후 DataRow의 상태를 초기화함

      if (!RefreshData())
      {
        Close();
        return;
      }
      Setting_DealTypeFix();
    }


    /// <summary>
    /// 전표 저장 후 체크, 처리사항이 여기에 들어감
    /// </summary>
    private void Save_After()
    {
      // Follow-up writes after the entry itself is stored. Failures are reported with a message
      // box but do not undo the saved entry.
      string sql = string.Empty;
      DataTable dt;

      // The saved row must have a numeric dealtype and ccode, or int.Parse throws.
      int _dealtype = int.Parse(m_dtTable.Rows[0]["dealtype"].ToString());
      int _ccode = int.Parse(m_dtTable.Rows[0]["ccode"].ToString());
      string _billnote = m_dtTable.Rows[0]["billnote_code"].ToString();

      // Moving an edited entry to another customer: the old customer gets back the stored total
      // and the point net. Example: a balance of 500 after a 200 payment returns to 700. A bill
      // note is reassigned to the new customer.
      if ((m_saveMode == SaveMode.EDIT) && (m_ccode != fbCustomers.Code))
      {
        if (m_Total != 0)
        {
          //이전거래처 전미수 전미불 복원
          if (!Before_Customers_Update())
          {
            MessageBox.Show("이전거래처 잔액 계산중 오류가 발행하였습니다");
          }
        }
        if (m_fOldPoint != 0)
        {
          //이전거래처 포인트 복원
          if (!Before_Customers_Update_Point())
          {
            MessageBox.Show("이전거래처 포인트 계산중 오류가 발행하였습니다");
          }
        }

        if (_dealtype == (int)DealType.NOTE)
        {
          sql = string.Empty;
          sql = " update billnote set ";
          sql += " ccode = " + fbCustomers.Code;
          sql += " where ";
          sql += " code = '" + SqlText(_billnote) + "'";

          if (GVar.Db.ExecuteNonQuery(sql) <= 0)
          {
            MessageBox.Show("입금 혹은 출금은 되었으나 어음정보를 업데이트하는 과정에서 문제가 발생하였습니다!", "확인");
          }
        }

      }
      else if (_dealtype == (int)DealType.NOTE)
      {
        //===================================================
        //2020-10-16
        //반제 업데이트 이전에 입금일자 갱신이 되도록 조치함
        //2020-09-19 billnote 테이블 수정_입금/출금일 수정하기
        //===================================================
        if (m_BizMode == BizMode.SALE)
        {
          sql = string.Empty;
          sql = " update billnote set ";
          sql += " dealdate = '" + dtpDealdate.DateTime.ToString("yyyy-MM-dd") + "'";
          sql += " where ";
          sql += " code = '" + SqlText(_billnote) + "'";

          if (GVar.Db.ExecuteNonQuery(sql) <= 0)
          {
            MessageBox.Show("입금 혹은 출금은 되었으나 어음정보를 업데이트하는 과정에서 문제가 발생하였습니다!", "확인");
          }
        }
        else
        {
          sql = string.Empty;
          sql = " select billpart from billnote ";
          sql += " where ";
          sql += " code = '" + SqlText(_billnote) + "'";

          dt = GVar.Db.GetDataTable(sql);
          // Assumes the bill-note row exists; Rows[0] fails if the query returns none.
          DataRow dr = dt.Rows[0];
          int _billpart = int.Parse(dr["billpart"].ToString());

          //출금어음이고
          if (_billpart == 0)
          {
            sql = string.Empty;
            sql = " update billnote set ";
            sql += " billstat = 2";
            sql += " ,dealdate = '" + dtpDealdate.DateTime.ToString("yyyy-MM-dd") + "'";
            sql += " where ";
            sql += " code = '" + SqlText(_billnote) + "'";

            if (GVar.Db.ExecuteNonQuery(sql) <= 0)
            {
              MessageBox.Show("입금 혹은 출금은 되었으나 어음정보를 업데이트하는 과정에서 문제가 발생하였습니다!", "확인");
            }
          }
          else
          {
            sql = string.Empty;
            sql = " update billnote set ";
            sql += " billstat = 2";
            sql += " ,dealdate = '" + dtpDealdate.DateTime.ToString("yyyy-MM-dd") + "'";
            sql += " ,outbigo = '" + SqlText(fbCustomers.Text) + "'";
            sql += " where ";
            sql += " code = '" + SqlText(_billnote) + "'";

            if (GVar.Db.ExecuteNonQuery(sql) <= 0)
            {
              MessageBox.Show("입금 혹은 출금은 되었으나 어음정보를 업데이트하는 과정에서 문제가 발생하였습니다!", "확인");
            }
          }
        }
      }

      // Always the last step, for every mode and deal type.
      m_dbObject.SetAccount(GVar.Db, m_dtTable, m_BizMode, m_saveMode);
    }

    /// <summary>
    /// 전표 저장하기 전 체크, 저장하기 전 체크   
    /// </summary>
    /// <returns></returns>
    private bool IsValid()
    {
      // Runs its checks in order. The first one that fails shows a message, usually focuses a
      // control, and returns false.
      string sMessage = string.Empty;

      // Both the stored date and the new date are checked, so an entry inside a closed period can
      // neither be edited nor moved out of it.
      if (m_dOldDealdate.CompareTo(GVar.ConfigDB.LastClosingDate) <= 0)
      {
        sMessage = string.Format(
            "마감일({0:yyyy-MM-dd}) 이전의 날짜는 전표를 변경, 등록 및 삭제할 수 없습니다.\n\n" +
            "[마감해제] 후 처리가 가능합니다.", GVar.ConfigDB.LastClosingDate);
        System.Windows.MessageBox.Show(sMessage, "확인");
        dtpDealdate.Focus();

        return false;
      }

      if (dtpDealdate.DateTime.CompareTo(GVar.ConfigDB.LastClosingDate) <= 0)
      {
        sMessage = string.Format(
            "마감일({0:yyyy-MM-dd}) 이전의 날짜는 전표를 변경, 등록 및 삭제할 수 없습니다.\n\n" +
            "[마감해제] 후 처리가 가능합니다.", GVar.ConfigDB.LastClosingDate);
        System.Windows.MessageBox.Show(sMessage, "확인");
        dtpDealdate.Focus();

        return false;
      }

      //==========================================================================================
      //2021-03-05
      //과거일자 입출금 등록제한
      if (CheckChangeDayYn() == false)
      {
        switch (m_saveMode)
        {
          case SaveMode.ADDNEW:
            if (m_BizMode == BizMode.SALE)
            {
              sMessage = "과거일자 입금전표 등록 사용권한이 없습니다.";
            }
            else
            {
              sMessage = "과거일자 출금전표 등록 사용권한이 없습니다.";
            }
            break;
          case SaveMode.EDIT:
            if (m_BizMode == BizMode.SALE)
            {
              sMessage = "과거일자 입금전표 수정 사용권한이 없습니다.";
            }
            else
            {
              sMessage = "과거일자 출금전표 수정 사용권한이 없습니다.";
            }
            break;
        }
        MessageBox.Show(sMessage, "권한 제한");
        return false;
      }
      //==========================================================================================

      if (dtpDealdate.DateTime > DateTime.Today)
      {
        if (MessageBox.Show("오늘이후 일자(미래)입니다. 그래도 저장하시겠습니까?", "확인",
            MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
        {
          dtpDealdate.Focus();
          return false;
        }
      }

      //프로젝트 사용옵션 설정인 경우 아래의 함수를 수행함
      //2020-08-26 추가 : 프로젝트 입금을 선택안한 경우 수정 불가능하도록 변경중
      if (m_bProjectUseYn == true && fbCustomers.Code.ToString() != "" && fbProject.Code.ToString() != "0" && fbProject.Code.ToString() != "")
      {
        string ssql = string.Empty;
        ssql = "select count(*) cnt from constrt as a inner join customer_x_constrt as b on a.code = b.gcode ";
        ssql += " where ";
        ssql += " b.ccode = " + fbCustomers.Code;
        ssql += " and b.gcode = " + fbProject.Code;

        if (GVar.Db.ExecuteScalar(ssql) == "0")
        {
          MessageBox.Show("해당 거래처의 프로젝트코드가 아닙니다.", "확인");
          fbProject.Focus();
          return false;
        }
      }

      // A zero amount together with a zero discount is allowed only after confirmation.
      if (txtAmount.Value == 0 && txtDc.Value == 0)
      {
        if (MessageBox.Show("입금액이나 할인금액이 입력되지 않았습니다. 그래도 저장하시겠습니까?", "필수입력", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
        {
          txtAmount.Focus();
          return false;
        }
      }

      // Each non-cash type requires its instrument: a card, a bank account or a bill note.
      switch (int.Parse(cmbDealType.SelectedValue.ToString()))
      {
        case (int)DealType.CARD:
          if (fbCRCard.Code == "")
          {
            MessageBox.Show("카드종류를 입력하세요", "필수입력");
            fbCRCard.Focus();
            return false;
          }

          break;
        case (int)DealType.BANK:
          if (fbBankbook.Code == "")
          {
            MessageBox.Show("통장계좌를 입력하세요", "필수입력");
            fbBankbook.Focus();
            return false;
          }

          break;
        case (int)DealType.NOTE:
          if (fbBNote.Code == "")
          {
            MessageBox.Show("어음을 입력하세요", "필수입력");
            fbBNote.Focus();
            return false;
          }

          break;
      }

      // A linked deal number must match a master of the same customer. The lookup runs only if the
      // number or the customer differs from the loaded values; txtSaleNum must parse as an
      // integer.
      if (m_BizMode == BizMode.SALE)
      {
        if (txtSaleNum.Text != "")
        {
          if ((m_sOldDealNo != txtSaleNum.Text) || (m_ccode != fbCustomers.Code))
          {
            string sql = string.Empty;
            sql = " select * from sale_m ";
            sql += " where midx = " + int.Parse(txtSaleNum.Text);
            sql += " and ccode = " + fbCustomers.Code;

            DataTable temp = GVar.Db.GetDataTable(sql);

            if (temp.Rows.Count == 0)
            {
              MessageBox.Show("매출자료에서 해당 거래번호를 찾을 수 없습니다.\n\n" +
                               "매출과 입금자료의 거래처, 거래번호가 모두 일치해야 합니다. \n\n" +
                "외상입금(후일결제)일 경우엔 [거래번호]를 지워야 입금일자 수정이 가능합니다.", "거래번호 검색실패");
              txtSaleNum.Focus();
              return false;
            }
          }
        }
      }
      else
      {
        if (txtSaleNum.Text != "")
        {
          if ((m_sOldDealNo != txtSaleNum.Text) || (m_ccode != fbCustomers.Code))
          {
            string sql = string.Empty;
            sql = " select * from buy_m ";
            sql += " where midx = " + int.Parse(txtSaleNum.Text);
            sql += " and ccode = " + fbCustomers.Code;
            DataTable temp = GVar.Db.GetDataTable(sql);

            if (temp.Rows.Count == 0)
            {
              MessageBox.Show("매입자료에서 해당 거래번호를 찾을 수 없습니다.\n\n" +
                                 "매입과 출금자료의 거래처, 거래번호가 모두 일치해야 합니다. \n\n" +
                  "외상입금(후일결제)일 경우엔 [거래번호]를 지워야 출금일자 수정이 가능합니다.", "거래번호 검색실패");
              txtSaleNum.Focus();
              return false;
            }
          }
        }

        //매입의 경우에만 참조하도록 조치, 2020-07-20
        //m_iMasterIndex 는 returnidx 에 해당하며 매출매입 등록 화면에서 입출금 연계 저장시 전과거에 저장된 입출금건을 검색한 후 등록해 놓기 때문에
        //m_iMasterIndex 값이 -1 이 아닌 경우는 매출매입 금액과 입출금 금액이 반드시 일치 해야 한다.
        if (m_iMasterIndex != -1)
        {
          if (double.Parse(txtTotal.Text.ToString()) != double.Parse(txtDealPrice.Text.ToString()))
          {
            MessageBox.Show("매입자료의 총 매입금액과 총출금액이 동일해야 합니다.", "거래번호 검색실패");
            txtSaleNum.Focus();
            return false;
          }
        }

      }

      // Table-level validation last. Its error field is mapped to a control, which receives focus
      // if it can.
      bool bValid = m_dbObject.IsValidInput(m_saveMode, m_dtTable.Rows[0]);
      if (!bValid)
      {
        if (m_dbObject.LastInvalidErrMessage != string.Empty)
        {
          MessageBox.Show(m_dbObject.LastInvalidErrMessage);
        }

        Control ctrl = ControlsUtil.GetControlByFieldName(m_dbObject.LastInvalidErrField, this);
        if (ctrl != null && ctrl.Focusable == true)
        {
          ctrl.Focus();
        }

        return false;
      }
      return true;
    }

    /// <summary>
    /// DB 에 INSERT
    /// </summary>
    /// <returns></returns>
    private bool DbInsert()
    {
      // A new entry records the current user as both creator and updater.
      m_dtTable.Rows[0]["data_creator"] = GVar.LoginUser.UserCode;
      m_dtTable.Rows[0]["data_creator_name"] = GVar.LoginUser.UserName;
      m_dtTable.Rows[0]["data_updater"] = GVar.LoginUser.UserCode;
      m_dtTable.Rows[0]["data_updater_name"] = GVar.LoginUser.UserName;

      if (!m_dbObject.InsertRow_Biz(m_dtTable.Rows[0], true, m_BizMode))
      {
        return false;
      }

      // Later steps (CallerHandler, ComplexNumCreate, RefreshSheetRow) find the entry by this key,
      // so it is taken from the row's nidx after the insert.
      Nidx = m_dtTable.Rows[0]["nidx"].ToString();   // pk 컬럼(nidx) 셋팅
      return true;
    }

    /// <summary>
    /// DB 에 UPDATE
    /// </summary>
    /// <returns></returns>
    private bool DbUpdate()
    {
      m_dtTable.Rows[0]["data_updater"] = GVar.LoginUser.UserCode;
      m_dtTable.Rows[0]["data_updater_name"] = GVar.LoginUser.UserName;

      return m_dbObject.UpdateRow_Biz(m_dtTable.Rows[0], true, m_BizMode);
    }

    private void chkContinueSave_Click(object sender, RoutedEventArgs e)
    {
      // Stores the checkbox state as "True" or "False" text, which Window_Loaded compares against
      // on the next opening.
      m_cfgForm.SetValue("chkContinueSave", chkContinueSave.IsChecked.ToString());
    }

    private void cmbDealType_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // Earned points depend on the cash or card rate, and the instrument panel depends on the
      // type, so both are refreshed.
      SetSavePoint();
      Display_Setting();
    }

    private void Display_Setting()
    {
      // Maps the type value to m_PaymentType and shows at most one instrument group. A value
      // outside the four cases leaves the previous type and panels in place.
      switch (int.Parse(cmbDealType.SelectedValue.ToString()))
      {
        case (int)DealType.CASH:
          this.m_PaymentType = PaymentType.CASH;
          this.grbCRCard.Visibility = Visibility.Hidden;
          this.grbBankbook.Visibility = Visibility.Hidden;
          this.grbBNote.Visibility = Visibility.Hidden;
          break;
        case (int)DealType.CARD:
          this.m_PaymentType = PaymentType.CREDIT_CARD;
          this.grbCRCard.Visibility = Visibility.Visible;
          this.grbBankbook.Visibility = Visibility.Hidden;
          this.grbBNote.Visibility = Visibility.Hidden;
          break;
        case (int)DealType.BANK:
          this.m_PaymentType = PaymentType.BANK_BOOK;
          this.grbCRCard.Visibility = Visibility.Hidden;
          this.grbBankbook.Visibility = Visibility.Visible;
          this.grbBNote.Visibility = Visibility.Hidden;
          break;
        case (int)DealType.NOTE:
          this.m_PaymentType = PaymentType.BILL_NOTE;
          this.grbCRCard.Visibility = Visibility.Hidden;
          this.grbBankbook.Visibility = Visibility.Hidden;
          this.grbBNote.Visibility = Visibility.Visible;
          break;
      }
    }

    private void fbCustomers_AfterFind(object sender, bool succ)
    {
      // On success the balances are recomputed first, because DispTotal reads txtBefore. The point
      // type is updated before SetSavePoint, so the new customer's rate is used.
      if (succ)
      {
        GetRecvPayPrice(fbCustomers.Code);
        DispTotal();

        //2020-09-19 어음DB 테이블(미수금련 처리)로 이동처리 필요
        m_parm_bill.M_Ccode = int.Parse(fbCustomers.Code);
        m_parm_bill.M_Ccode_name = fbCustomers.Text;
        fbBNote.IsEnabled = true;

        if (m_bPointUseYn)
        {
          SetPointIndex();
        }

        if (m_bProjectUseYn)
        {
          m_parm_Project.CCode = int.Parse(fbCustomers.Code);
          fbProject.Parms = m_parm_Project;
        }
        SetSavePoint();
      }
      else
      {
        // On failure every customer-derived value is reset: point type, memo button, balances,
        // employee, project scope and bill-note scope.
        if (m_bPointUseYn)
        {
          m_iPointIndex = 0;
        }

        btnOffset.IsEnabled = false;
        txtOffset.Text = "";

        txtBefore.Text = "0";
        txtPresent.Text = "0";

        fbEmployees.SetTextCode("", "");

        if (m_bProjectUseYn)
        {
          m_parm_Project.CCode = 0;
          fbProject.Parms = m_parm_Project;
          fbProject.SetTextCode("", "");
        }

        //2020-09-19 어음DB 테이블(미수금련 처리)로 이동처리 필요
        m_parm_bill.M_Ccode = 0;
        m_parm_bill.M_Ccode_name = "";
        fbBNote.IsEnabled = false;
      }
    }

    /// <summary>
    /// 포인트 인덱스를 셋팅함
    /// </summary>
    private void SetPointIndex()
    {
      // Fetches the customer's point type, or 0 when the add-on is off. fbCustomers.Code must be
      // numeric when points are used.
      if (m_bPointUseYn)
      {
        m_iPointIndex = PointEditTable.GetPointType(GVar.Db, int.Parse(fbCustomers.Code.ToString()));
      }
      else
      {
        m_iPointIndex = 0;
      }
    }

    /// <summary>
    /// 전미수, 전미불, 결제 담당자를 거래처에 등록한 값으로 가져와서 표시 
    /// </summary>
    /// <param name="_code"></param>
    private void GetRecvPayPrice(string _code)
    {
      // Shows the customer's balance before this entry in txtBefore and may prefill the amount. An
      // empty code becomes -1, which matches no customer and gives a balance of 0.
      string sql;
      double _curnbalance = 0;
      if (_code == "")
        _code = "-1";

      // The inner join on employees means a customer whose charge_code has no employee row is
      // treated as not found, with a balance of 0.
      sql = " SELECT a.cur_arrear, a.cur_recvbl, a.biztype, a.remarks, a.memo, a.charge_code, e1.name as charge_name  FROM customers as a inner join employees e1 on a.charge_code = e1.code ";
      sql += " WHERE a.code = " + int.Parse(_code);

      DataTable dt = GVar.Db.GetDataTable(sql);

      if (dt.Rows.Count > 0)
      {
        DataRow dr = dt.Rows[0];

        //사업종류가 도매인 경우 메모 버튼을 사용함
        if (dr["biztype"].ToString() == "2")
        {
          btnOffset.IsEnabled = true;
        }
        else
        {
          btnOffset.IsEnabled = false;
        }

        txtOffset.Text = dr["remarks"].ToString();

        //입력시 거래처의 결제담당자 자동셋팅
        if (fbEmployees.Code == "")
        {
          fbEmployees.SetTextCode(dr["charge_code"].ToString(), dr["charge_name"].ToString());
        }

        double _curArrear = double.Parse(dr["cur_arrear"].ToString());
        double _curRecvbl = double.Parse(dr["cur_recvbl"].ToString());
        // With the base-date option on, the balance is computed as of the deal date; otherwise the
        // current balance is used.
        if (chkBaseDay.IsChecked == true)
        {
          //채권금액을 기준일자 계산으로 처리함
          _curnbalance = CustomersTable.GetCurnBalance(GVar.Db, int.Parse(_code), m_BizMode, dtpDealdate.DateTime, false, 0);
        }
        else
        {
          _curnbalance = CustomersTable.GetCurnBalance(int.Parse(_code), m_BizMode);
        }
      }
      else
      {
        _curnbalance = 0;
      }

      switch (m_saveMode)
      {
        // ADDNEW: an unlinked entry takes the whole balance as its amount only with the
        // previous-balance option (balance 120000 gives amount 120000), otherwise 0. A linked
        // entry takes the deal price.
        case SaveMode.ADDNEW:
          txtBefore.Text = _curnbalance.ToString();

          if (m_iMasterIndex == -1)
          {
            if (chkPrevBaln.IsChecked == true)
            {
              txtAmount.Text = txtBefore.Text;
            }
            else
            {
              txtAmount.Text = "0";
            }
          }
          else
          {
            txtAmount.Text = txtDealPrice.Text;
          }

          break;
        case SaveMode.EDIT:

          //2017-01-05 edit 에서 거래처정보 변경시 오류수정
          if (fbCustomers.Code != m_ccode)
          {
            txtTotal.Text = "0";
            txtBefore.Text = (_curnbalance + double.Parse(txtTotal.Text.ToString())).ToString();
          }
          else
          {
            // The stored balance already has this entry deducted, so its total is added back.
            // Example: balance 80000 and entry total 20000 give txtBefore 100000.
            txtBefore.Text = (_curnbalance + m_Total).ToString();
          }
          //2020.10.30
          if (m_iMasterIndex != -1)
          {
            //m_NoSetDealPriceYn 변수를 체크하여 값을 셋팅을 제한함
            if (m_NoSetDealPriceYn == true)
            {
              m_NoSetDealPriceYn = false;
            }
            else
            {
              txtAmount.Text = txtDealPrice.Text;
            }

          }
          break;
      }
    }

    private void txtAmount_TextChanged(object sender, TextChangedEventArgs e)
    {
      // On each text change, the earned points, total, present balance and the bill-note search's
      // amount are recomputed.
      SetSavePoint();
      DispTotal_Sub();

      m_parm_bill.M_Amount = txtAmount.Value.ToString();      // 어음 계산 컨트롤 초기화
    }

    /// <summary>
    /// 포인트 산정기준 업데이트
    /// </summary>
    private void SetSavePoint()
    {
      double dCashRate = 0;
      double dCardRate = 0;
      double _dAmt = 0;

      // Only point type 1 uses the customer's own cash and card rates, both in percent; other
      // types earn 0.
      if (m_iPointIndex == 1) // 개별 (복합)
      {
        if (fbCustomers.Code.ToString() != "")
        {
          PointEditTable.GetCustomerPointRate(GVar.Db, int.Parse(fbCustomers.Code.ToString()), out dCashRate, out dCardRate);
        }
        else
        {
          dCashRate = 0;
          dCardRate = 0;
        }
      }
      else
      {
        dCashRate = 0;
        dCardRate = 0;
      }

      // Points are earned only on SALE with the add-on. An empty box or a lone minus sign counts
      // as 0, so partial input is never parsed.
      if (m_BizMode == BizMode.SALE && m_bPointUseYn)
      {
        if (txtAmount.Text == "")
        {
          _dAmt = 0.0;
        }
        else if (txtAmount.Text.ToString() == "-")
        {
          _dAmt = 0.0;
        }
        else
        {
          _dAmt = double.Parse(txtAmount.Text.ToString());
        }

        // Type value "1" uses the card rate; every other type uses the cash rate. Example: amount
        // 10000 at a 2 percent rate earns 200 points.
        if (cmbDealType.SelectedValue.ToString() == "1")
        {
          txtSavepoint.Text = (_dAmt * (dCardRate / 100)).ToString();
        }
        else
        {
          txtSavepoint.Text = (_dAmt * (dCashRate / 100)).ToString();
        }
      }
    }

    private void txtDc_TextChanged(object sender, TextChangedEventArgs e)
    {
      DispTotal_Sub();
    }

    private void DispTotal_Sub()
    {
      // Total = amount + discount + used points, and the present balance is txtBefore minus that
      // total. Example: 90000 + 5000 + 5000 = 100000; with 150000 before, 50000 remains.
      double tot = 0;
      // The null checks cover change events raised while the XAML is still loading, before every
      // box is assigned.
      if (txtAmount != null && txtDc != null && txtPresent != null && txtUsepoint != null)
      {
        decimal _Value = txtAmount.Value;
        tot = double.Parse(_Value.ToString()) + double.Parse(txtDc.Value.ToString()) + double.Parse(txtUsepoint.Value.ToString());
        txtTotal.Text = tot.ToString();
        DispPresent(tot);
      }
    }

    /// <summary>
    /// 총금액변경 (미수변경 포함)
    /// </summary>
    private void DispTotal()
    {
      // Same sum as DispTotal_Sub, but in EDIT the stored total, re-read from the database first,
      // is subtracted. Example: an unchanged stored 100000 shows a total of 0.
      double tot = 0;
      if (txtAmount != null && txtDc != null && txtPresent != null && txtUsepoint != null)
      {
        var _Value = txtAmount.Value;
        tot = double.Parse(_Value.ToString()) + double.Parse(txtDc.Value.ToString()) + double.Parse(txtUsepoint.Value.ToString());

        if (m_saveMode == SaveMode.EDIT)
        {
          Set_OldValue();
          tot -= m_fOldTot;
        }
        txtTotal.Text = tot.ToString();
        DispPresent(tot);
      }
    }

    /// <summary>
    /// 거래처 수정시 이전 내용 체크
    /// </summary>
    private void Set_OldValue()
    {
      string _sOldCcode = fbCustomers.Code;

      // Re-reads the stored totals by Nidx. If no row is found, both old values become 0, so
      // nothing is backed out.
      string sql = " select amount + dc + usepoint as oldtot, usepoint - `savepoint` as oldpoint from  " + MainTable;
      sql += " WHERE nidx = " + int.Parse(Nidx);

      DataTable dt = GVar.Db.GetDataTable(sql);

      if (dt.Rows.Count > 0)
      {
        DataRow dr = dt.Rows[0];

        m_fOldTot = double.Parse(dr["oldtot"].ToString());
        m_fOldPoint = double.Parse(dr["oldpoint"].ToString());

      }
      else
      {
        m_fOldTot = 0.0;
        m_fOldPoint = 0;
      }
    }

    private void DispPresent(double _tot)
    {
      // Present balance = previous balance - the given total.
      txtPresent.Text = (double.Parse(txtBefore.Value.ToString()) - _tot).ToString();
    }

    private void fbCRCard_AfterFind(object sender, bool succ)
    {
      // Only SALE recomputes the fee and the payment date when a card is picked.
      if (m_BizMode == BizMode.SALE)
      {
        CRCard_Validate(fbCRCard.Code);
      }
    }

    /// <summary>
    /// 카드종류에 따른 수수료, 결제일 표시
    /// </summary>
    /// <param name="_code"></param>
    private void CRCard_Validate(string _code)
    {
      // Fee = amount × card rate / 100, and the payment date is the card's setday added to the
      // current time. Example: 200000 at 2.5 gives 5000. An unknown card shows 0% and clears the
      // date.
      string sql;
      double _fee = 0;
      double _amount = 0;
      double _fee_amount = 0;

      _amount = double.Parse(txtAmount.Value.ToString());
      // An empty code becomes -1, which matches no card and gives the zero-fee branch.
      if (_code == "")
        _code = "-1";

      sql = " SELECT a.fee, a.setday, CONCAT('(',a.fee,'%)') as fee_name, concat('(',a.setday,'일후)') as setday_name, ";
      sql += " cdate(NOW() + a.setday) as paydate ";
      sql += " FROM credit_card as a";
      sql += " WHERE a.nidx = " + int.Parse(_code);

      DataTable dt = GVar.Db.GetDataTable(sql);

      if (dt.Rows.Count > 0)
      {
        DataRow dr = dt.Rows[0];

        _fee = double.Parse(dr["fee"].ToString());
        int.Parse(dr["setday"].ToString());
        labCharge.Content = dr["fee_name"].ToString();
        labPaydate.Content = dr["setday_name"].ToString();
        _fee_amount = (_amount * (_fee / 100));

        txtChargeCard.Text = _fee_amount.ToString();
        dtpPaydate.EditValue = GMod.ConvertToDateTime(dr["paydate"]);
      }
      else
      {
        labCharge.Content = "(0%)";
        labPaydate.Content = "(0일후)";
        txtChargeCard.Text = "0";
        dtpPaydate.EditValue = null;
      }
    }

    private void btnCalculator_Click(object sender, RoutedEventArgs e)
    {
      // Starts the system calculator from its fixed folder.
      string calc_url = @"C:\Windows\System32\";

      System.Diagnostics.Process.Start(calc_url + "calc.exe");
    }

    private void fbBNote_AfterFind(object sender, bool succ)
    {
      // A failed search clears the note's shown details.
      if (succ)
      {
        BillNote_Validate(fbBNote.Code);
      }
      else
      {
        txtBNote_Amount.Text = "";
        txtBNote_expiredate.Text = "";
        txtBNote_Publisher.Text = "";

        txtBNote_Remarks.Text = "";
      }
    }

    /// <summary>
    /// 어음번호에 따른 설명 표시
    /// </summary>
    /// <param name="_code"></param>
    private void BillNote_Validate(string _code)
    {
      // Shows the note's amount, issuer, remarks and its issue date, which goes into
      // txtBNote_expiredate. If no note matches, the boxes keep their previous text.
      string sql = "";

      sql = " select amount, publisher, FORMAT(issuedate,'yyyy-mm-dd') as issuedate, remarks from billnote ";
      sql += " WHERE code = '" + SqlText(_code) + "'";

      DataTable dt = GVar.Db.GetDataTable(sql);

      if (dt.Rows.Count > 0)
      {
        DataRow dr = dt.Rows[0];

        txtBNote_Amount.Text = dr["amount"].ToString();
        txtBNote_expiredate.Text = dr["issuedate"].ToString();
        txtBNote_Publisher.Text = dr["publisher"].ToString();
        txtBNote_Remarks.Text = dr["remarks"].ToString();
      }
    }

    /// <summary>
    /// Returns the customer's balance after this entry, as text. ADDNEW: balance - total. EDIT:
    /// balance + old total - total; for example, 100000 + 30000 - 40000 = 90000. An unknown
    /// customer gives "0".
    /// </summary>
    private string Get_cur(string _ccode)
    {
      string sql;
      double _totcur = 0;

      sql = " SELECT cur_arrear, cur_recvbl FROM CUSTOMERS ";
      sql += " WHERE code = " + int.Parse(_ccode);

      DataTable dt = GVar.Db.GetDataTable(sql);

      if (dt.Rows.Count > 0)
      {
        DataRow dr = dt.Rows[0];

        switch (m_saveMode)
        {
          case SaveMode.ADDNEW:

            switch (m_BizMode)
            {
              case BizMode.BUY:
                _totcur = double.Parse(dr["cur_arrear"].ToString()) - double.Parse(txtTotal.Value.ToString());     //전미불에서 출금합계를 뺀값
                break;
              case BizMode.SALE:
                _totcur = double.Parse(dr["cur_recvbl"].ToString()) - double.Parse(txtTotal.Value.ToString());      //전미수에서 입금합계를 뺀값
                break;
            }

            break;
          case SaveMode.EDIT:

            switch (m_BizMode)
            {
              case BizMode.BUY:
                _totcur = double.Parse(dr["cur_arrear"].ToString()) + m_fOldTot - double.Parse(txtTotal.Value.ToString());      //(전미불 + 이전출금합계) - 출금합계
                break;
              case BizMode.SALE:
                _totcur = double.Parse(dr["cur_recvbl"].ToString()) + m_fOldTot - double.Parse(txtTotal.Value.ToString());       //(전미수 + 이전입금합계) - 입금합계  
                break;
            }

            break;
        }
      }

      return _totcur.ToString();
    }

    /// <summary>
    /// 기존거래처 처리 체크
    /// </summary>
    /// <returns></returns>
    private bool Before_Customers_Update()
    {
      // Adds the stored total back to the old customer's balance column. It returns false only if
      // the update touches no row, and true for modes other than BUY and SALE.
      string sql = string.Empty;

      if (m_BizMode == BizMode.BUY)
      {
        sql = "UPDATE customers SET " +
        " cur_arrear = cur_arrear + " + m_Total +
        " where code = " + m_ccode;

      }
      else if (m_BizMode == BizMode.SALE)
      {
        sql = "UPDATE customers SET " +
        " cur_recvbl = cur_recvbl + " + m_Total +
        " where code = " + m_ccode;
      }

      if (sql != string.Empty)
      {
        if (GVar.Db.ExecuteNonQuery(sql) <= 0)
        {
          return false;
        }
      }

      return true;
    }

    /// <summary>
    /// 기존거래처 처리 포인트 관련 체크
    /// </summary>
    /// <returns></returns>
    private bool Before_Customers_Update_Point()
    {
      // Adds the stored point net back to the old customer. Example: usepoint 1000 and savepoint
      // 300 return 700 points.
      string sql = string.Empty;

      sql = "UPDATE customers SET " +
      " cur_pt = cur_pt + " + m_fOldPoint +
      " where code = " + m_ccode;

      if (sql != string.Empty)
      {
        if (GVar.Db.ExecuteNonQuery(sql) <= 0)
        {
          return false;
        }
      }

      return true;
    }

    /// <summary>
    /// 입출금 전표에서 F2를 누르면 저장 버튼 이벤트 실행
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
    {
      // Handled in the preview phase, so plain F2 saves before the focused control sees the key.
      // F2 with any modifier is left alone.
      switch (e.Key)
      {
        case Key.F2:
          if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
          {
            ControlsUtil.PerformClick(btnSave);
            e.Handled = true;
          }

          break;
      }

    }

    /// <summary>
    /// 기준일자미수 계산체크
    /// 체크시 기준일자는 Dealdate로 변경
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void chkBaseDay_Click(object sender, RoutedEventArgs e)
    {

      // Stores the option, then recomputes the balance under the new rule if a customer is chosen.
      m_cfgForm.SetValue("chkBaseDay", chkBaseDay.IsChecked.ToString());

      if (fbCustomers.Code != "")
      {
        GetRecvPayPrice(fbCustomers.Code);
      }
    }

    /// <summary>
    /// 유형고정 체크박스
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void chkDealTypeFix_Click(object sender, RoutedEventArgs e)
    {
      m_cfgForm.SetValue("chkDealTypeFix", chkDealTypeFix.IsChecked.ToString());
      Setting_DealTypeFix();
    }

    private void Setting_DealTypeFix()
    {
      // With the lock on, the payment type cannot be changed.
      if (chkDealTypeFix.IsChecked == true)
      {
        cmbDealType.IsEnabled = false;
      }
      else
      {
        cmbDealType.IsEnabled = true;
      }
    }

    /// <summary>
    /// [권한관리] 화면이 열릴 때 설정된 권한에 따라, CRUD 여부 결정
    /// (1) 입력 및 출력 : 신규등록, 전표조회/수정
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Window_ContentRendered(object sender, EventArgs e)
    {
      // Closes the window if the user lacks input rights for a new entry or edit rights for an
      // existing one, then sizes it for single or group view.
      if (m_saveMode == SaveMode.ADDNEW)  // 신규등록
      {
        if (!GVar.Auth.CheckAuth(m_Title_Name, AuthorityType.INPUT, false, true, true)) { this.Close(); return; }
      }
      else if (m_saveMode == SaveMode.EDIT) // 전표조회/수정
      {
        if (!GVar.Auth.CheckAuth(m_Title_Name, AuthorityType.EDIT, false, true, true)) { this.Close(); return; }
      }

      if (m_sComplexNum == "")
      {
        this.Width = 580;
      }
      else
      {
        this.Width = 900;
      }
    }

    /// <summary>
    /// 비율을 구한 가격만큼 할인금액을 변경시킴
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void txtDc_rate_TextChanged(object sender, TextChangedEventArgs e)
    {
      // Discount = amount × rate / 100, and 0 if either is 0. Example: 50000 at 10 gives 5000.
      // Setting txtDc triggers its change handler, which recomputes the total.
      double _damount = 0;
      double _dDcRate = 0;
      double _dDcdAmount = 0;

      _damount = double.Parse(txtAmount.Value.ToString());
      _dDcRate = double.Parse(txtDc_rate.Value.ToString());

      if (!(_damount == 0) && !(_dDcRate == 0))
      {
        _dDcdAmount = _damount * (_dDcRate / 100);
      }

      txtDc.Text = _dDcdAmount.ToString();
    }

    /// <summary>
    /// 포인트 결제시 포인트 조정창이 열리는 이벤트 
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void btnPoint_Click(object sender, RoutedEventArgs e)
    {
      // Needs a customer. The point window receives the amount, point type, current point values,
      // the customer's point balance and whether cash rates apply. Its values are copied back only
      // on OK, but the total is recomputed either way.
      string sMessage;

      if (fbCustomers.Code == "")
      {
        sMessage = "거래처를 먼저 입력하세요";
        MessageBox.Show(sMessage, "확인");
        return;
      }

      // 포인트 변경 UI에 여기서 구한 값을 표시함
      RecvPayPointWindow win = new RecvPayPointWindow();
      win.Ccode = int.Parse(fbCustomers.Code);
      win.m_dAmount = double.Parse(txtAmount.Text.ToString());
      win.m_iPointIndex = m_iPointIndex;
      win.txtSave_Point.Text = txtSavepoint.Text;
      win.txtUse_Point.Text = txtUsepoint.Text;

      // Type value "1" is treated as card, as in SetSavePoint.
      if (cmbDealType.SelectedValue.ToString() == "1")
      {
        win.m_bCashSaveYn = false;
      }
      else
      {
        win.m_bCashSaveYn = true;
      }

      win.txtPrev_Point.Text = CustomersTable.GetCurnPoint(int.Parse(fbCustomers.Code)).ToString();
      win.Owner = Owner;
      bool? bresult = win.ShowDialog();
      if (bresult == true)
      {
        txtSavepoint.Text = win.txtSave_Point.Text;
        txtUsepoint.Text = win.txtUse_Point.Text;
      }

      DispTotal_Sub();
    }

    private void btnFindSaleNum_Click(object sender, RoutedEventArgs e)
    {
      // Lets the user pick a master to link. A master that already has an entry is refused, so one
      // master is linked to at most one entry from here.
      DataTable _dt;

      SaleFindWindow win = new SaleFindWindow(m_BizMode);
      win.txtDealListNum.Text = txtDealNum.Text;
      if (fbCustomers.Code != "")
      {
        win.fbCustomer.SetTextCode(fbCustomers.Code, fbCustomers.Text);
      }
      win.Owner = Owner;
      bool? bresult = win.ShowDialog();

      if ((bresult == true) && (win.ResultMasterIdx > 0))
      {
        _dt = CheckDataTable(win.ResultMasterIdx).Copy();
        if (_dt != null)
        {
          if (_dt.Rows.Count != 0)
          {
            if (m_BizMode == BizMode.SALE)
            {
              MessageBox.Show("해당 매출건은 이미 입금이 등록되어 있습니다.", "확인");
              return;
            }
            else if (m_BizMode == BizMode.BUY)
            {
              MessageBox.Show("해당 매입건은 이미 출금이 등록되어 있습니다.", "확인");
            }
            return;
          }
        }

        // Links the chosen master and fills customer, balances and amount from it.
        ReFreshSaleData(win.ResultMasterIdx);
      }
    }

    //2017-01-04
    private bool ReFreshSaleData(int _masterIndex)
    {
      // Loads the master with its customer. An index with no master, such as the -1 passed by the
      // cancel button, clears the link instead.
      DataTable _dtMaster = null;
      DataRow _DrMaster = null;

      StringBuilder _sb = new StringBuilder();
      _sb.Append("select s.*, c.comp_name, c.comp_alias ");

      if (m_BizMode == BizMode.SALE)
      {
        _sb.Append(" from sale_m as s");
      }
      else
      {
        _sb.Append(" from buy_m as s");
      }

      _sb.Append(" inner join customers as c on s.ccode = c.code");
      _sb.AppendFormat(" where s.midx = {0}", _masterIndex);

      string _strSQLMaster = _sb.ToString();

      _dtMaster = GVar.Db.GetDataTable(_strSQLMaster);

      if (_dtMaster == null)
      {
        return false;
      }

      // No master: the link and both deal-number boxes are cleared, and the deal price is reset to
      // 0.
      if (_dtMaster.Rows.Count == 0)
      {
        m_iMasterIndex = -1;
        txtDealNum.Text = "";
        txtSaleNum.Text = "";

        FindDealTotalByDealNum();

        if (txtSaleNum.Text != "")
        {
          MessageBox.Show(string.Format("해당 전표를 찾을 수 없습니다.(전표번호:{0})", _masterIndex));
        }
        return false;
      }

      _DrMaster = _dtMaster.Rows[0];

      // Order matters: the deal price is set before GetRecvPayPrice copies it into the amount, and
      // the group remainder then overwrites that amount before DispTotal recomputes the totals.
      m_iMasterIndex = _masterIndex;
      txtDealNum.Text = _DrMaster["dealnum"].ToString();
      txtSaleNum.Text = _DrMaster["midx"].ToString();
      fbCustomers.SetTextCode(_DrMaster["ccode"], _DrMaster["comp_name"]);


      //2019-02-10 신규등록 중에 거래번호를 지웠다 넣었다 반복시 입출금계 반영되지 않아 조치
      FindDealTotalByDealNum();
      SetPointIndex();
      GetRecvPayPrice(fbCustomers.Code);

      if (m_bComplexAmountYn == true)
      {
        //2019-02-10 신규등록 중에 거래번호를 지웠다 넣었다 반복시 입출금계 반영되지 않아 조치
        SetComPlexAmount();
      }

      //2017-01-12 소스이관 누락-처리루틴
      DispTotal();

      //2020-09-19 어음DB 테이블(미수금련 처리)로 이동처리 필요
      m_parm_bill.M_Ccode = int.Parse(fbCustomers.Code);
      m_parm_bill.M_Ccode_name = fbCustomers.Text;
      fbBNote.IsEnabled = true;

      SetSavePoint();


      return true;
    }

    private void FindDealTotalByDealNum()
    {
      // Unlinked: the deal price is 0, the missing-amount panel is hidden, and the customer stays
      // editable unless the group has more than one row.
      if (m_iMasterIndex == -1)
      {
        txtDealPrice.Text = "0";

        if (m_dtTable_Complex == null)
        {
          fbCustomers.IsEnabled = true;
        }
        else if (m_dtTable_Complex.Rows.Count > 1)
        {
          fbCustomers.IsEnabled = false;
        }
        else
        {
          fbCustomers.IsEnabled = true;
        }
        dcpDealMisu.Visibility = Visibility.Hidden;
        chkPrevBaln.Visibility = Visibility.Visible;
      }
      else
      {
        // Linked: the deal price is the sum of tot_amt over the master's detail rows, and the
        // customer is locked. If the query fails or returns nothing, the previous deal price
        // stays.
        StringBuilder _sb = new StringBuilder();
        _sb.Append("select sum(s.tot_amt) as Total_amt ");

        if (m_BizMode == BizMode.SALE)
        {
          _sb.Append(" from sale_d as s");
        }
        else
        {
          _sb.Append(" from buy_d as s");
        }

        _sb.AppendFormat(" where s.midx = {0}", m_iMasterIndex);

        DataTable _dt;
        string _strSQL = _sb.ToString();
        _dt = GVar.Db.GetDataTable(_strSQL);

        if (_dt == null)
        {
          return;
        }

        if (_dt.Rows.Count == 0)
        {
          return;
        }

        txtDealPrice.Text = _dt.Rows[0]["Total_amt"].ToString();

        //명목상 m_iMasterIndex 에 참이 들었을 경우 수정 불가로 했으나
        //기능상 신규등록에서 m_iMasterIndex 에 참이 들어간 경우는 수정을 가능토록 소스 조치하기로 함
        //신규등록의 경우에만 거래처를 수정할 수 있도록 조치하여 신규등록 이후 신규등록과 수정이 진행될 때 m_iMasterIndex 가 -1 이 아닌 경우는
        //거래처 수정 막기만 처리 해줌

        fbCustomers.IsEnabled = false;

        // 2016-04-05 20:57
        chkPrevBaln.Visibility = Visibility.Hidden;

        dcpDealMisu.Visibility = Visibility.Visible;
      }
    }

    //기표일자를 바꾸면 미수에 오차가 발생하므로 제약을 줌
    private void dtpDealdate_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
    {
      // A cleared date is ignored.
      if (dtpDealdate.EditValue == null) return;

      if (dtpDealdate.DateTime.CompareTo(GVar.ConfigDB.LastClosingDate) <= 0)
      {
        // An empty previous value means the stored date is being loaded; there is nothing to restore.
        if (e.OldValue == null) return;
        string _sMessage = string.Format("마감일({0:yyyy-MM-dd}) 이전으로 일자를 변경할 수 없습니다.\n\n" +
            "[마감해제] 후 처리가 가능합니다.", GVar.ConfigDB.LastClosingDate);
        MjLib.MsgBox.ShowInformation(_sMessage, "");
        // The handler is detached while the old value is restored, so the restore does not run
        // this check again.
        dtpDealdate.EditValueChanged -= dtpDealdate_EditValueChanged;
        dtpDealdate.EditValue = (DateTime)e.OldValue;
        dtpDealdate.EditValueChanged += dtpDealdate_EditValueChanged;
        return;
      }
      // A date after the closing date re-enables saving, which undoes the read-only state set by
      // Window_Loaded.
      btnSave.IsEnabled = true;
      lblClosingCaption.Visibility = Visibility.Hidden;
    }

    private void btnOffset_Click(object sender, RoutedEventArgs e)
    {
      // Opens a new slip window, without continue-entry, for the selected customer.
      RecvPaySlipSaveWindow win = new RecvPaySlipSaveWindow(SaveMode.ADDNEW);
      win.Owner = Owner;
      win.IsShowContinue = false;
      win.chkContinueSave.IsChecked = false;

      // RPS에 거래처 정보 넘김
      if (fbCustomers.Code != "")
      {
        win.m_sCcode = fbCustomers.Code;
        win.m_sCName = fbCustomers.Text;
      }


      win.ShowDialog();
    }

    private void chkPrevBaln_Click(object sender, RoutedEventArgs e)
    {
      //전미불,전미수
      m_cfgForm.SetValue("chkPrevBaln", chkPrevBaln.IsChecked.ToString());

      // Stores the option and, with a customer chosen, recomputes the balance so the amount
      // follows it.
      if (fbCustomers.Code.ToString() != "")
      {
        GetRecvPayPrice(fbCustomers.Code);
      }

    }

    private void btnFindSaleCancel_Click(object sender, RoutedEventArgs e)
    {
      // -1 matches no master, so ReFreshSaleData takes its clearing path.
      ReFreshSaleData(-1);
    }

    /// <summary>
    /// 2017-01-06 수금관리 화면으로 가기
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void btnMoveMain_Click(object sender, RoutedEventArgs e)
    {
      // Closes without the unsaved-changes prompt, then shows the management screen for this mode
      // and customer. An already open screen is refreshed instead of opening a second one.
      m_bCloseCompulsoin = true;
      DialogResult = false;

      MdiChildCommon _panal = null;

      if (m_BizMode == BizMode.SALE)
      {
        _panal = ((MainWindow)Application.Current.MainWindow).GetPanelByTagName("RecvPayManageUC_SALE");
      }
      else
      {
        _panal = ((MainWindow)Application.Current.MainWindow).GetPanelByTagName("RecvPayManageUC_BUY");
      }

      if (_panal != null)
      {
        // 이미 메인에 있는 창이면 새로운 Param 으로 검색
        ((RecvPayManageUC)_panal).RefreshDataTable(int.Parse(fbCustomers.Code.ToString()));
      }
      else
      {
        // 메인 MDI에 해당 화면 출력
        RecvPayManageUC manageUC = new RecvPayManageUC(m_BizMode, int.Parse(fbCustomers.Code.ToString()));
        ((MainWindow)Application.Current.MainWindow).MdiChildShow(manageUC);
      }
    }

    /// <summary>
    /// 과거 일자 등록 사용권한 체크
    /// </summary>
    private void SetToDay()
    {
      // The moment the window opens is the cutoff for the past-date check; the permission is read
      // per mode.
      DateTime _localDate = DateTime.Now;
      m_DtToday = _localDate;

      switch (m_BizMode)
      {
        case BizMode.BUY:
          m_bPastDayInputYn = GVar.Auth.CheckAuth("RecvPayPastDay_BUY", AuthorityType.VIEW_OR_USE, false, true, false);
          break;
        case BizMode.SALE:
          m_bPastDayInputYn = GVar.Auth.CheckAuth("RecvPayPastDay_SALE", AuthorityType.VIEW_OR_USE, false, true, false);
          break;
      }


    }

    /// <summary>
    /// 일자변경 여부 체크
    /// </summary>
    /// <returns></returns>
    private bool CheckChangeDayYn()
    {
      // Without the permission, a date earlier than the opening day is refused. Only dates are
      // compared: opened on the 10th, the 9th fails and the 10th passes.
      bool bAllowed = true;

      if (m_bPastDayInputYn == false)
      {
        if (dtpDealdate.DateTime.Date < m_DtToday.Date)
        {
          bAllowed = false;
        }
      }

      return bAllowed;
    }

    /// <summary>
    /// 복합결제에서 입출금 건을 삭제함
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void btnComplexDelete_Click(object sender, RoutedEventArgs e)
    {
      // Deletes the focused grid entry. If that was the group's last entry, the table becomes null
      // and the form switches to a new entry; otherwise the button states are refreshed.
      if (m_dtTable_Complex == null)
      {
        MessageBox.Show("삭제할 내역이 없습니다.", "확인");
        return;
      }

      if (m_dtTable_Complex.Rows.Count == 0)
      {
        MessageBox.Show("복합결제 내역이 한건도 없는경우는 삭제가 되지 않습니다.", "확인");
        return;
      }

      //==========================================================================================
      //2021-01-30
      //입금건에 대한 (세금)계산서가 발행된 경우 과거건에대하여 변경(수정 및 삭제) 할수 없으므로
      //삭제를 진행한 경우 바로 처리를 멈추도록 함
      if (m_ReceiveTaxType == RecvPaySaveWindow.ReceiveTaxType.ISSUED)
      {
        MsgBox.ShowInformation("(세금)계산서가 발행된 입금건은 삭제를 할 수 없습니다.", "");
        return;
      }
      //==========================================================================================

      DataDelete(dataGrid1.View.FocusedRowHandle);

      //입출금건이 없으면 복합결제 입력으로 함
      if (m_dtTable_Complex == null)
      {
        ComplexNew();
      }
      else
      {
        SetTotalDisPlay();
      }
    }

    private string GetRowKey(int _rowHandle)
    {
      // A negative handle, or a row that is not backed by a DataRowView, yields null, which
      // callers treat as nothing selected.
      if (_rowHandle < 0)
      {
        return null;
      }

      DataRowView rowView = dataGrid1.GetRow(_rowHandle) as DataRowView;
      if (rowView == null)
      {
        return null;
      }

      return rowView.Row[m_dbObject.KeyField].ToString();
    }

    private bool DataDelete(int _rowHandle)
    {
      // The grid handle is mapped to its list index to find the table row, so deletion hits the
      // row the user sees even when handles differ from table positions.
      string key = GetRowKey(_rowHandle);
      string _strTitle;

      if (key == null)
      {
        MessageBox.Show(J3Main.Properties.Resources.MSG_DEL_SELECT);
        return false;
      }

      DataRow _row = m_dtTable_Complex.Rows[dataGrid1.GetListIndexByRowHandle(_rowHandle)];

      //==========================================================================================
      //2021-01-30
      //입금건에 대한 (세금)계산서가 발행된 경우 과거건에대하여 변경(수정 및 삭제) 할수 없으므로
      //바로 삭제 처리를 끝내도록 수정
      if(_row["taxno"].ToString() != "")
      {
        MsgBox.ShowInformation("(세금)계산서가 발행된 입금건은 삭제를 할 수 없습니다.", "");
        return false;
      }
      //==========================================================================================


      _strTitle = "입출금전표 삭제";
      switch (m_BizMode)
      {
        case BizMode.BUY:
          _strTitle = "출금전표 삭제";
          break;
        case BizMode.SALE:
          _strTitle = "입금전표 삭제";
          break;
      }

      if (MsgBox.ShowYesNo(J3Main.Properties.Resources.MSG_DEL_YN, _strTitle) == MessageBoxResult.No)
      {
        return false;
      }

      // Stored effects are undone first; the local row is removed only after DeleteEntry succeeds.
      if (DeleteEntry(_row, key, m_BizMode) == false)
      {
        return false;
      }

      FloatMsg.Show(J3Main.Properties.Resources.MSG_DEL_SUCC, this);


      GVar.Db.DataRowDelete(m_dtTable_Complex, key);

      dataGrid1.View.Focus();

      if (DeleteHandler != null)
      {
        DeleteHandler(key, m_saveMode);
      }

      // The last entry is gone, so the group key is cleared and the table dropped, which returns
      // the window to single mode.
      if (m_dtTable_Complex.Rows.Count == 0)
      {
        DeleteComplexNum();
        m_sComplexNum = "";
        m_dtTable_Complex = null;
      }

      return true;
    }

    /// <summary>
    /// Deletes one entry (_row, its key) and takes back what it did: the customer's balance, its bill note
    /// (a 어음 entry) and its points. DataDelete and RecvPayManageUC's delete go through it.
    /// </summary>
    internal static bool DeleteEntry(DataRow _row, string key, BizMode _bizMode)
    {
      // Order: log, restore balance, delete row, release the bill note, restore points. It stops
      // at the first step that fails, and earlier steps stay done.
      RecvPayTable dbObject = new RecvPayTable(GVar.Db);
      int _ccode = int.Parse(_row["ccode"].ToString());
      double _total = double.Parse(_row["total"].ToString());
      int _dealtype = int.Parse(_row["dealtype"].ToString());
      string _billnote = _row["billnote_code"].ToString();
      double _savepint = double.Parse(_row["savepoint"].ToString());
      double _usepoint = double.Parse(_row["usepoint"].ToString());
      double _dBefore = 0;

      //변경사항을 기록
      //2019-03-09 LOGMESSAGE 구분 코드 수정 및 MODETYPE 추가
      dbObject.WriteLog(null, _bizMode, 2, int.Parse(key));

      //이전거래처입금건 금액에 대한 거래처 금액 처리
      if (Before_Customers_Update_Complex(_ccode, _total, _bizMode) == false)
      {
        return false;
      }

      if (dbObject.DeleteRow_Biz(key, false, _bizMode, true) == false)
      {
        return false;
      }

      //어음건일 경우엔 byu,recv 테이블에 업데이트 처리하여 해당 어음을 참조하는건이 없는경우, 어음건을 삭제 처리함
      if (_dealtype == (int)DealType.NOTE)
      {
        if (Before_BillNote_Update(_billnote, _bizMode) == false)
        {
          return false;
        }
      }

      // The point net is returned to the customer. Example: usepoint 500 and savepoint 200 add
      // back 300.
      _dBefore = _usepoint - _savepint;

      //포인트 처리
      if (_dBefore != 0)
      {
        if (Before_Customers_CurnPoint(_ccode, _dBefore) == false)
        {
          return false;
        }
      }

      return true;
    }

    private static bool Before_Customers_Update_Complex(int _ccode, double _total, BizMode _bizMode)
    {
      // Adds the entry's total back to the customer's balance column. It returns false only if no
      // row is updated.
      string sql = string.Empty;

      if (_bizMode == BizMode.BUY)
      {
        sql = "UPDATE customers SET " +
        " cur_arrear = cur_arrear + " + _total +
        " where code = " + _ccode;

      }
      else if (_bizMode == BizMode.SALE)
      {
        sql = "UPDATE customers SET " +
        " cur_recvbl = cur_recvbl + " + _total +
        " where code = " + _ccode;
      }

      if (sql != string.Empty)
      {
        if (GVar.Db.ExecuteNonQuery(sql) <= 0)
        {
          return false;
        }
      }

      return true;
    }

    private static bool Before_BillNote_Update(string _sBillNote, BizMode _bizMode)
    {
      // Acts only when neither the receive nor the payment table still references the note. An
      // opening-balance note is deleted only after confirmation; answering No returns true and
      // leaves the note untouched.
      string sql = string.Empty;

      int _billcnt = 0;
      sql = string.Empty;
      sql = "select * from receive where  billnote_code = '" + SqlText(_sBillNote) + "'";
      DataTable dt = GVar.Db.GetDataTable(sql);

      if (dt.Rows.Count > 0)
      {
        _billcnt++;
      }

      sql = string.Empty;
      sql = "select * from payment where  billnote_code = '" + SqlText(_sBillNote) + "'";
      dt = GVar.Db.GetDataTable(sql);

      if (dt.Rows.Count > 0)
      {
        _billcnt++;
      }

      if (_billcnt == 0)
      {

        sql = string.Empty;
        sql = "select * from billnote_begin where  code = '" + SqlText(_sBillNote) + "'";
        dt = GVar.Db.GetDataTable(sql);

        if (dt.Rows.Count > 0)
        {
          if (MsgBox.ShowYesNo("삭제할 어음정보가 기초어음입니다. 어음정보도 삭제하시겠습니까?", "어음삭제") == MessageBoxResult.No)
          {
            return true;
          }

          sql = string.Empty;
          sql = " delete from billnote_begin";
          sql += " where  ";
          sql += " code = '" + SqlText(_sBillNote) + "'";

          if (GVar.Db.ExecuteNonQuery(sql) <= 0)
          {
            return false;
          }
        }

        // SALE deletes the note. BUY resets a note in status 2 to status 0 and clears its out date
        // and memo. A note in any other status matches no row, so the method returns false.
        if (_bizMode == BizMode.SALE)
        {
          sql = string.Empty;
          sql = " delete from billnote";
          sql += " where  ";
          sql += " code = '" + SqlText(_sBillNote) + "'";
        }
        else if (_bizMode == BizMode.BUY)
        {
          sql = string.Empty;
          sql = " update billnote set ";
          sql += " billstat = '0'  ";
          sql += " ,outdate = null";
          sql += " ,outbigo = ''";
          sql += " where  ";
          sql += " code = '" + SqlText(_sBillNote) + "'";
          sql += " and billstat = '2' ";
        }

        if (GVar.Db.ExecuteNonQuery(sql) <= 0)
        {
          return false;
        }
      }
      return true;
    }

    private static bool Before_Customers_CurnPoint(int _ccode, double _dAddpt)
    {
      // Adds points to the customer and records the current user as updater.
      string sql = string.Empty;

      sql = "UPDATE customers SET " +
        " cur_pt = cur_pt + " + _dAddpt +
        " ,data_updater = " + GVar.LoginUser.UserCode +
        " where code = " + _ccode;

      if (sql != string.Empty)
      {
        if (GVar.Db.ExecuteNonQuery(sql) <= 0)
        {
          return false;
        }
      }

      return true;
    }

    /// <summary>
    /// 복합결제 키값을 삭제처리함
    /// </summary>
    private void DeleteComplexNum()
    {
      // Clears the key on every entry of the group in the user's office. The result is not
      // checked, and the method must run before m_sComplexNum is cleared.
      string _sSql = string.Empty;

      _sSql = "";
      if (m_BizMode == BizMode.SALE)
      {
        _sSql = " update receive set";
      }
      else
      {
        _sSql = " update payment set";
      }
      _sSql += " complexnum = '' ";
      _sSql += " where ";
      _sSql += " complexnum = '" + SqlText(m_sComplexNum) + "'";
      _sSql += " and ocode = " + GVar.LoginUser.OfficeCode;

      GVar.Db.ExecuteNonQuery(_sSql);
    }

    /// <summary>
    /// 저장 No, 복합결재 키값 생성
    /// </summary> 
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void btnSaveView_Click(object sender, RoutedEventArgs e)
    {
      // In EDIT, the entry gets a group key and is added to the grid. In ADDNEW only the wider
      // view is shown, and the key is created on the first complex save.
      if (m_saveMode == SaveMode.EDIT)
      {
        ComplexNumCreate();
        RefreshSheetRow();
      }
      ComplexView(true);
      SetTotalDisPlay();
    }

    /// <summary>
    /// 복합결제 화면을 표시함
    /// </summary>
    /// <param name="_ComplexYN"></param>
    private void ComplexView(bool _ComplexYN)
    {
      // Group view widens the window to 900 and splits the columns 2:1. Single view returns to 580
      // and collapses the grid column.
      GridLengthConverter _gConverter = new GridLengthConverter();

      if (_ComplexYN == true)
      {
        this.Width = 900;
        Cdf_Main.Width = (GridLength)_gConverter.ConvertFromString("2*");
        Cdf_Sub.Width = (GridLength)_gConverter.ConvertFromString("1*");
        btnSaveView.Visibility = Visibility.Hidden;
      }
      else
      {
        this.Width = 580;
        Cdf_Main.Width = (GridLength)_gConverter.ConvertFromString("1*");
        Cdf_Sub.Width = (GridLength)_gConverter.ConvertFromString("0");
        btnSaveView.Visibility = Visibility.Visible;
      }

    }

    /// <summary>
    /// 입출금건에 대한 복합결제건인지를 판단함
    /// </summary>
    /// <param name="_Nidx"></param>
    /// <returns></returns>
    private bool CheckComplex(string _Nidx)
    {
      // Reads the entry's group key into m_sComplexNum. An empty key means single, while a failed
      // query or a missing row is treated as complex.
      string _sSql = string.Empty;

      DataTable _dt = null;

      _sSql = "select a.complexnum from " + MainTable + " as a where a.nidx = " + _Nidx;

      _dt = GVar.Db.GetDataTable(_sSql);

      if (_dt == null)
      {
        return true;
      }

      if (_dt.Rows.Count == 0)
      {
        return true;
      }

      m_sComplexNum = _dt.Rows[0]["complexnum"].ToString();

      if (m_sComplexNum == "")
      {
        return false;
      }
      else
      {
        return true;
      }
    }

    /// <summary>
    /// 복합결제건의 상세결제 내역 데이터 따로 불러옴
    /// </summary>
    private void LoadDataComplexTable()
    {
      // With no key nothing is loaded, and m_dtTable_Complex stays as it is.
      string _sSql = string.Empty;
      if (m_sComplexNum == "")
        return;

      _sSql = "";

      //2021-01-11
      //taxno(세금계산서 종류) 추가
      _sSql = " select a.nidx, a.total, b.name as dealname, a.ccode, a.total, a.dealtype, a.billnote_code, a.savepoint, a.usepoint, a.taxno from  " + MainTable + "  as a ";
      // The inner join on code_dictionary category 6 supplies the type name, so an entry whose
      // type has no entry there is not listed.
      _sSql += " inner join code_dictionary b ON (a.dealtype = b.code AND b.cate_code = 6) ";
      _sSql += " where ";
      _sSql += " a.complexnum = '" + SqlText(m_sComplexNum) + "'";
      _sSql += " and a.ocode = " + GVar.LoginUser.OfficeCode;
      _sSql += " order by a.nidx, a.dealdate, a.dealtype ";

      if (m_dtTable_Complex != null)
      {
        m_dtTable_Complex.Dispose();
      }

      m_dtTable_Complex = GVar.Db.GetDataTable(_sSql);

      //프라이머리키 생성
      GVar.Db.CreateTablePrimaryKey(m_dtTable_Complex, "nidx");

      dataGrid1.ItemsSource = m_dtTable_Complex;
    }

    /// <summary>
    /// 복합결제 적용하고 데이터 저장
    /// </summary> 
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void btnComplexSave_Click(object sender, RoutedEventArgs e)
    {
      //==========================================================================================
      //2021-01-30
      //입금건에 대한 (세금)계산서가 발행된 경우 과거건에대하여 변경(수정 및 삭제) 할수 없음
      if (m_ReceiveTaxType == RecvPaySaveWindow.ReceiveTaxType.ISSUED)
      {
        MsgBox.ShowInformation("(세금)계산서가 발행된 입금건은 수정을 할 수 없습니다.", "");
        return;
      }
      //==========================================================================================
      if (!AssignData())
      {
        return;
      }

      if (!IsValid())
      {
        return;
      }

      if (m_saveMode == SaveMode.EDIT)
      {
        m_dbObject.WriteLog(m_dtTable, m_BizMode, 0);
      }

      bool bSaved = false;
      switch (m_saveMode)
      {
        case SaveMode.ADDNEW:
          bSaved = DbInsert();         
          break;
        case SaveMode.EDIT:
          bSaved = DbUpdate();           
          break;
      }

      if (!bSaved)
      {
        MessageBox.Show(J3Main.Properties.Resources.MSG_SAVE_FAIL);
        return;
      }


      Save_After();
      // Assigns the group key after Save_After, then lists the saved row in the grid.
      ComplexNumCreate();

      if (CallerHandler != null)
      {
        CallerHandler(Nidx, m_saveMode);
      }

      RefreshSheetRow();

      // Marks the saved values as original so closing does not ask about unsaved changes.
      m_dtTable.Rows[0].AcceptChanges();      // 저장 후 DataRow의 상태를 초기화함

      SetTotalDisPlay();

      FloatMsg.Show(J3Main.Properties.Resources.MSG_SAVE_SUCC, this);
    }

    /// <summary>
    /// 복합결제 묶음 키값 생성
    /// </summary>
    private void ComplexNumCreate()
    {
      // Reuses the current key, or generates one from the entry on the first complex save, and
      // then writes it to the stored entry.
      if (m_sComplexNum == "")
      {
        m_sComplexNum = m_dbObject.GetDealNum(GVar.Db, m_dtTable.Rows[0], m_BizMode);
      }

      m_dbObject.UpdateDealNum(GVar.Db, m_dtTable.Rows[0], m_BizMode, m_sComplexNum);
    }

    /// <summary>
    /// 복합결제 상태에서 입력하면 폼을 다시 지우고 입력창으로 바꿔줌
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void btnComplexNew_Click(object sender, RoutedEventArgs e)
    {
      ComplexNew();
    }

    /// <summary>
    /// 복합결제 상태에서 같은 거래처(또는 거래번호)로 신규 입력 모드로 전환함
    /// </summary>
    private void ComplexNew()
    {
      // From EDIT only: remembers the current entry's customer and deal link, resets the form to a
      // new entry, then links the same deal (with the amount set to the unpaid remainder) or the
      // same customer.
      if (m_saveMode == SaveMode.ADDNEW)
      {
        return;
      }

      // ccode must be numeric; dealidx is optional.
      int _iCcode = int.Parse(m_dtTable.Rows[0]["ccode"].ToString());
      int _iDealIdx = -1;
      if (m_dtTable.Rows[0]["dealidx"].ToString() != "")
      {
        _iDealIdx = int.Parse(m_dtTable.Rows[0]["dealidx"].ToString());
      }

      ChangeNewMode();
      Nidx = "-1";
      m_iMasterIndex = -1;
      m_dtTable.Rows.Clear();
      m_dbObject.GetNewRow(m_dtTable);
      cmbDealType.SelectedValue = 0;
      m_dtTable.Rows[0]["dealdate"] = DateTime.Today;
      m_dtTable.Rows[0]["dealtype"] = cmbDealType.SelectedValue;
      m_dtTable.Rows[0]["input_type"] = DataInputPath.OFFLINE_BASIC;

      m_dtTable.Rows[0]["ccode"] = DBNull.Value;

      txtOffset.Text = "";
      btnOffset.IsEnabled = false;

      m_dtTable.Rows[0]["charge_code"] = 0;
      m_dtTable.Rows[0]["charge_name"] = "미지정";
      m_dtTable.Rows[0]["gcode"] = 0;
      m_dtTable.Rows[0]["const_name"] = "미지정";

      if (!RefreshData())
      {
        Close();
        return;
      }
      Setting_DealTypeFix();
      if (_iDealIdx == -1)
      {
        FindCust(_iCcode);
      }
      else
      {
        m_bComplexAmountYn = true;
        ReFreshSaleData(_iDealIdx);
        m_bComplexAmountYn = false;
      }

      SetTotalDisPlay();

      // Marks the prefilled values as original, so only the user's own changes count as unsaved.
      m_dtTable.Rows[0].AcceptChanges();      // 초기 데이터 입력 후 DataRow의 상태를 초기화함
    }

    private void SetComPlexAmount()
    {
      // Amount = deal price - sum of the group's totals, and 0 if the result is not positive.
      // Example: 100000 - 70000 = 30000.
      double dDealPrice = 0;
      double dTotal = 0;
      double dMisuAmount = 0;

      dDealPrice = double.Parse(txtDealPrice.Text.ToString());

      if (m_dtTable_Complex != null)
      {
        if (m_dtTable_Complex.Rows.Count > 0)
        {
          dTotal = double.Parse(m_dtTable_Complex.Compute("Sum(total)", "").ToString());
        }
      }

      dMisuAmount = dDealPrice - dTotal;
      if (dMisuAmount > 0)
      {
        txtAmount.Text = dMisuAmount.ToString();
      }
      else
      {
        txtAmount.Text = "0";
      }
    }

    private void MoveComplexSelectRow()
    {
      // Focuses the grid row whose nidx equals Nidx, using the table position as the row handle.
      for (int i = 0; i < m_dtTable_Complex.Rows.Count; i++)
      {
        if(m_dtTable_Complex.Rows[i]["nidx"].ToString() == Nidx)
        {
          dataGrid1.View.FocusedRowHandle = i;
          break;
        }
      }
    }

    private void dataGrid1_CurrentItemChanged(object sender, DevExpress.Xpf.Grid.CurrentItemChangedEventArgs e)
    {
      // Ignored while loading and for changes without a routed event. Otherwise the selected entry
      // becomes the form's entry.
      string _sDealIdx;

      if (e.RoutedEvent == null)
      {
        return;
      }

      if (m_bComplexSelectYn == false)
      {
        return;
      }

      DataRowView drv = e.NewItem as DataRowView;
      if (drv != null)
      {
        if (drv.Row["nidx"].ToString() != "")
        {
          _sDealIdx = drv.Row["nidx"].ToString();
        }
        else
        {
          _sDealIdx = "";
        }
      }
      else
      {
        _sDealIdx = "";
      }

      if (_sDealIdx == "")
        return;

      Nidx = _sDealIdx;

      // A new, still unsaved form is switched to EDIT for the picked entry; an existing one only
      // reloads.
      if (m_saveMode == SaveMode.ADDNEW)
      {
        ChangeUpdateMode();
      }
      else
      {
        ComplexEdit();
      }
    }

    private void ComplexEdit()
    {
      // Reloads the picked entry in EDIT, refreshes its balance and locks the type. A failed load
      // closes the window.
      m_dtTable = null;
      if (!LoadDataTable(Nidx))
      {
        Close();
        return;
      }
      if (!RefreshData())
      {
        Close();
        return;
      }

      GetRecvPayPrice(fbCustomers.Code);
      chkDealTypeFix.IsChecked = true;
    }

    /// <summary>
    /// 데이터 저장 후 신규 행을 불러오거나 기존데이터 수정 시 기존행의 수정된 내용을 표시함
    /// </summary>
    private void RefreshSheetRow()
    {
      // Puts the saved entry into the grid. A new entry is appended and selected, creating the
      // empty table first if needed. In EDIT an existing table has the row overwritten by key.
      string _sSql = string.Empty;

      _sSql = "";
      _sSql = " select a.nidx, a.total, b.name as dealname, a.ccode, a.total, a.dealtype, a.billnote_code, a.savepoint, a.usepoint from  " + MainTable + "  as a ";
      _sSql += " inner join code_dictionary b ON (a.dealtype = b.code AND b.cate_code = 6) ";
      _sSql += " where ";
      _sSql += " a.nidx = " + Nidx;
      _sSql += " order by a.nidx, a.dealdate, a.dealtype ";

      DataRow _dr = GVar.Db.GetDataRow(_sSql);

      if (_dr == null)
      {
        return;
      }

      switch (m_saveMode)
      {
        case SaveMode.ADDNEW:
          if (m_dtTable_Complex == null)
          {
            ComplexVirtual();
          }

          m_dtTable_Complex.ImportRow(_dr);
          dataGrid1.SelectedItem = dataGrid1.GetRowByListIndex(m_dtTable_Complex.Rows.Count - 1);
          break;
        case SaveMode.EDIT:

          if (m_dtTable_Complex == null)
          {
            ComplexVirtual();

            m_dtTable_Complex.ImportRow(_dr);
            dataGrid1.SelectedItem = dataGrid1.GetRowByListIndex(m_dtTable_Complex.Rows.Count - 1);
          }
          else
          {
            GVar.Db.DataRowOverwrite(_dr, m_dtTable_Complex);
          }

          break;
      }
    }

    /// <summary>
    /// 입출금 건이 1건도 없는 상태에서 복합모드 처리시 강제 그리드 구조 처리용
    /// </summary>
    private void ComplexVirtual()
    {
      // nidx -1 matches no row, so the result is an empty table with the grid's columns, ready for
      // imported rows.
      string _sSql = string.Empty;

      _sSql = "";
      _sSql = " select a.nidx, a.total, b.name as dealname, a.ccode, a.total, a.dealtype, a.billnote_code, a.savepoint, a.usepoint, a.taxno from  " + MainTable + "  as a ";
      _sSql += " inner join code_dictionary b ON (a.dealtype = b.code AND b.cate_code = 6) ";
      _sSql += " where ";
      _sSql += " a.nidx = -1";
      _sSql += " order by a.nidx, a.dealdate, a.dealtype ";

      if (m_dtTable_Complex != null)
      {
        m_dtTable_Complex.Dispose();
      }

      m_dtTable_Complex = GVar.Db.GetDataTable(_sSql);

      //프라이머리키 생성
      GVar.Db.CreateTablePrimaryKey(m_dtTable_Complex, "nidx");

      dataGrid1.ItemsSource = m_dtTable_Complex;
    }

    /// <summary>
    /// 거래처 찾기 창에서 처리 완료버튼을 눌렀을때 처리
    /// </summary>
    /// <param name="m_key"></param>
    /// <param name="m_SaleYN"></param>
    private void SetResult(int m_key, bool m_SaleYN)
    {
      // For history input, a master index is linked only if no entry refers to it yet; otherwise
      // CheckResult has already switched to editing that entry. A customer code loads that
      // customer in single view.
      if (m_BizMode == BizMode.SALE)
      {
        if (m_SaleYN == true)
        {
          //2019-02-09 신규등록에 매출정보 조회 시 입금전표 등록이 된 경우 신규  X 수정으로 들어와짐 , 오류가 발생되니 검증 동작을 수행하도록 조치
          if (CheckResult(m_key) == false)
          {
            txtSaleNum.Text = m_key.ToString();
            ReFreshSaleData(m_key);
          }
        }
        else   //이력조회
        {
          ComplexView(false);
          FindCust(m_key);
        }
      }
      else if (m_BizMode == BizMode.BUY)
      {
        if (m_SaleYN == true)
        {
          //2019-02-09 신규등록에 매입정보 조회 시 입금전표 등록이 된 경우 신규  X 수정으로 들어와짐 , 오류가 발생되니 검증 동작을 수행하도록 조치
          if (CheckResult(m_key) == false)
          {
            txtSaleNum.Text = m_key.ToString();
            ReFreshSaleData(m_key);
          }
        }
        else
        {
          ComplexView(false);
          FindCust(m_key);
        }
      }
    }

    /// <summary>
    /// 전송된 수주번호에 대한 등록된 키를 찾아보고 없으면 -1, 있으면 복합화면표시하게 한다.
    /// 수정화면이 등록화면일경우 신규등록으로 전환 및 데이터 전송
    /// </summary>
    /// <param name="_iKey"></param>
    /// <returns></returns>
    private bool CheckResult(int _iKey)
    {
      // Finds entries linked to the master. None returns false. With more than one, the first
      // entry and its group key are loaded in group view; with exactly one, that entry is loaded
      // in single view.
      DataTable _dt = CheckDataTable(_iKey).Copy();

      if (_dt == null)
      {
        m_sComplexNum = "";
        ComplexView(false);
        return false;
      }

      if (_dt.Rows.Count == 0)
      {
        m_sComplexNum = "";
        ComplexView(false);
        return false;
      }

      if (_dt.Rows.Count > 1)
      {
        Nidx = _dt.Rows[0]["nidx"].ToString();
        m_sComplexNum = _dt.Rows[0]["complexnum"].ToString();
        ComplexView(true);
      }
      else
      {
        Nidx = _dt.Rows[0]["nidx"].ToString();
        m_sComplexNum = "";
        ComplexView(false);
      }
      ChangeUpdateMode();

      return true;
    }

    private DataTable CheckDataTable(int _iKey)
    {
      // Returns nidx and group key of every entry whose dealidx equals the given master index.
      DataTable _dt;

      string _sSql = string.Empty;

      _sSql = "";
      _sSql = "select a.nidx, a.complexnum from ";
      if (m_BizMode == BizMode.SALE)
      {
        _sSql += " receive as a";
      }
      else if (m_BizMode == BizMode.BUY)
      {
        _sSql += " payment as a";
      }
      _sSql += " where";
      _sSql += " a.dealidx  = " + _iKey;

      _dt = GVar.Db.GetDataTable(_sSql);
      return _dt;
    }

    /// <summary>
    /// Modee Change Edit 모드로..
    /// </summary>
    private void ChangeUpdateMode()
    {
      // Switches to EDIT before loading, so an entry that cannot be found closes the window.
      m_dtTable = null;

      m_saveMode = SaveMode.EDIT;

      if (!LoadDataTable(Nidx))
      {
        Close();
        return;
      }

      Title = Title.Replace("『신규등록』", "『수정』");

      fbBNote.IsEnabled = true;

      cmbDealType.IsEnabled = false;
      chkDealTypeFix.IsEnabled = false;
      chkContinueSave.Visibility = Visibility.Hidden;

      dcp_Taxbill.Visibility = Visibility.Visible;

      if (!RefreshData())
      {
        Close();
        return;
      }

      GetRecvPayPrice(fbCustomers.Code);
      chkDealTypeFix.IsChecked = true;
    }

    /// <summary>
    /// Modee Change New 모드로..
    /// </summary>
    private void ChangeNewMode()
    {
      // Does nothing if already in ADDNEW. Otherwise it re-enables the type controls and disables
      // the bill-note search.
      if (m_saveMode == SaveMode.ADDNEW)
      {
        return;
      }
      m_saveMode = SaveMode.ADDNEW;
      Title = Title.Replace("『수정』", "『신규등록』");

      fbBNote.IsEnabled = false;

      cmbDealType.IsEnabled = true;
      chkDealTypeFix.IsEnabled = true;
    }

    /// <summary>
    /// 이력거래처에서 실행시 거래처 찾아서 불러오기
    /// </summary> 
    /// <param name="_ikey"></param>
    private void FindCust(int _ikey)
    {
      // Loads a customer by code and updates balance, points and bill-note scope like a successful
      // search. If no customer matches, a message is shown.
      string _sSql = "  SELECT code, comp_name, comp_alias, biztype FROM CUSTOMERS ";
      _sSql += " WHERE code = " + _ikey;
      DataTable dt = GVar.Db.GetDataTable(_sSql);

      if (dt.Rows.Count > 0)
      {
        string _sCode;
        string _sCompName;
        int _iBizType;

        DataRow dr = dt.Rows[0];
        _sCode = dr["code"].ToString();
        _sCompName = dr["comp_name"].ToString();
        _iBizType = int.Parse(dr["biztype"].ToString());


        fbCustomers.SetTextCode(_sCode, _sCompName);        //거래처

        SetPointIndex();        //포인트인덱스변경
        GetRecvPayPrice(_sCode);
        DispTotal();
        //2020-09-19 어음DB 테이블(미수금련 처리)로 이동처리 필요
        m_parm_bill.M_Ccode = int.Parse(_sCode);
        m_parm_bill.M_Ccode_name = fbCustomers.Text;

        fbBNote.IsEnabled = true;

        SetSavePoint();
        return;
      }

      MessageBox.Show("해당 거래처을 찾을수 없습니다!", "확인");
      return;
    }

    private void dataview_RowDoubleClick(object sender, DevExpress.Xpf.Grid.RowDoubleClickEventArgs e)
    {
      // Left double-click only: loads the focused entry the same way a grid selection does, but
      // without the loading guard.
      if (e.ChangedButton != System.Windows.Input.MouseButton.Left)
      {
        return;
      }

      string _sDealIdx;
      _sDealIdx = GetRowKey(dataGrid1.View.FocusedRowHandle);

      if (_sDealIdx == null)
        return;

      if (_sDealIdx == "")
        return;

      Nidx = _sDealIdx;

      if (m_saveMode == SaveMode.ADDNEW)
      {
        ChangeUpdateMode();
      }
      else
      {
        ComplexEdit();
      }

    }
  }
}
