using System.Data;

namespace J3Main
{
    /// <summary>
    /// 업무 구분(매입/매출). 숫자는 DB 의 biztype 값 (0:매입, 1:매출, 2:매입매출 겸용)
    /// ToString() 값이 권한/설정 키로 쓰이므로 같은 값에 다른 이름을 두지 않는다.
    /// </summary>
    public enum BizMode
    {
        NONE = -1,      // 미지정
        BUY = 0,        // 매입
        SALE = 1,       // 매출
        BOTH = 2,       // 매입매출(겸용)
        SELECT = 3,     // 미지정(화면에서 선택)
    }

    /// <summary>설정이 저장되는 곳 (GMod.GetUserConfig 의 설정 유형)</summary>
    public enum BizConfigLocation { UserConfig = 1 }

    /// <summary>저장 창/테이블의 저장 모드</summary>
    public enum SaveMode { ADDNEW, EDIT, COPY, NONE }

    /// <summary>회계 전표구분 (accountbook_d.slip_type, code_dictionary cate_code 20)</summary>
    public enum AccountBookType
    {
        None = 0,
        PaymentVoucher = 1, // 출금
        DepositSlip = 2,    // 입금
        Debit = 3,          // 대체 차변
        Credit = 4,         // 대체 대변
    }

    /// <summary>차변/대변 (accounts.balance_side)</summary>
    public enum AccountDrCrType { Debit = 0, Credit = 1 }

    /// <summary>회계 거래처 유형 (account_cust.ccode_type : 일반 거래처, 통장, 신용카드)</summary>
    public enum AccountCustType { Normal = 0, Bankbook = 1, CreditCard = 2 }

    /// <summary>매출/매입 상세의 전표구분 (sale_d.slip_type, code_dictionary cate_code 23). 11(폐기)은 재고에 반영하지 않음</summary>
    public enum SaleType { Normal = 0, Return = 1, FreeAddition = 2, Gift = 3, Sample = 4, Discard = 11 }

    /// <summary>전표구분의 분류 (GMod.GetSaleTypesCategory). 정상 전표는 반품의 원매출이 되는 매출 분류이다.</summary>
    public enum SaleTypesCategory { NormalCategory, SaleCategory = NormalCategory, ReturnCategory, FreeCategory }

    /// <summary>sale_d.slip_type 을 다르게 부르는 이름들</summary>
    public enum SlipType
    {
        WASTE = SaleType.Return,                // 폐기 대상(반품)
        CARRY = SaleType.Discard,               // 폐기 처리
        SALE_CONSIGNMENT = SaleType.Discard,    // 수불부에 반영하지 않는 전표 (ModProdCalcMutilThread 의 slip_type 11)
        ESTIMATE = SaleType.Discard,            // 재고처리에서 제외 (StockDailyReportUC 의 slip_type 11)
    }

    /// <summary>입출금 구분 (receive/payment.dealtype, code_dictionary cate_code 6)</summary>
    public enum DealType { CASH = 0, CARD = 1, BANK = 2, NOTE = 3, SETOFF = 4 }

    /// <summary>입출금 등록 창의 결제 수단 (거래구분 콤보 0~3)</summary>
    public enum PaymentType { CASH, CREDIT_CARD, BANK_BOOK, BILL_NOTE }

    /// <summary>다중단가 계산 기준 (옵션 '다중단가계산기준Buy/Sale' 값, 콤보 순서)</summary>
    public enum MultiPriceBaseType { BuyPrice = 0, SalePrice = 1, BasePrice = 2 }

    /// <summary>상품 과세구분 (tax_type, tax_yn : 0 면세, 1 과세, 2 영세)</summary>
    public enum TaxType { NO_TAX = 0, NORMAL_TAX = 1, ZERO_TAX = 2 }

    /// <summary>거래처 부가세 계산 방식 (customers.vattype, 콤보 순서)</summary>
    public enum TaxCalculateType { NO_TAX = 0, TAX_FREE = 1, TAX_ADD = 2, TAX_FREE_ZERO = 3 }

    /// <summary>어음 입력 모드. 기초어음(전표 이전 어음)은 billnote_begin 에도 기록한다.</summary>
    public enum BillMode { GeneralBill, BeginBill, JeonpyoBill = BeginBill }

    /// <summary>프로그램 종류</summary>
    public enum AppKinds { CS }

    /// <summary>AppAssistNet.exe 실행 작업 ("/exec;p=번호")</summary>
    public enum AppAssistWorkKind { AskView_Monthly }

    /// <summary>자료 백업 방식 (PC/서버)</summary>
    public enum RetunBackupType { HARDBACKUP, SERVERBACKUP }

    /// <summary>POS 판매조회 창에서 처리한 작업 (기본값은 영수증 재출력이 없는 RECV_CANCEL)</summary>
    public enum PosFindSlipReturnType { RECV_CANCEL, MINUS_ALL, RESALE }

    /// <summary>전표 입력 경로 (sale_m/receive 등의 input_type, 기본값 0). 오프라인 POS 는 POS(10)와 같은 값으로 쓰고 찾는다 (POS 결제창, 조회창).</summary>
    public enum DataInputPath
    {
        BASIC = 0, BASIC_COPY = 1, BASIC_MOVE = 2, EXCEL = 3, ORDER_DETAIL_TO_SALE = 45, ACNT_AUTO_PC = 5, OFFLINE_BASIC = 6,
        POS = 10, OFFLINE_POS = POS,
    }

    /// <summary>POS 입력 구분 (input_type in (10, 11))</summary>
    public enum InputType { POS_SALE = DataInputPath.POS, POS_ORDER = 11 }

    /// <summary>계정 분류 (account_category.kind_code : 1~3 재무상태표, 4 손익)</summary>
    public enum AccountKinds { ASSETS = 1, LIBILITIES = 2, SHAREHOLDERS_EQUITY = 3, PL_COSTS = 4 }

    /// <summary>장부 조회의 행 구분 (rowtype : 0 일반행)</summary>
    public enum DetTotalRow { Normal = 0, DailyTot = 1, MonthlyTot = 2, Tot = 3 }

    /// <summary>POS 시재 구분 (posmoney.itype : 0 기초금)</summary>
    public enum PosMoneyType { POSMONEY_START = 0 }

    /// <summary>취소 여부 (cancel_flag : 0 정상)</summary>
    public enum CancelFlag { NORMAL = 0 }

    /// <summary>PosReceiptPrint.PrintRcpt 의 인쇄 종류(_itype)</summary>
    public static class ReceiptType
    {
        public const int WorkShift = 3;     // 정산서
    }

    /// <summary>PosReceiptPrint.PrintRcpt 의 영수증 종류(_iReceipType) : 3 은 매수 설정 없이 1장</summary>
    public static class ReportType
    {
        public const int Preview = 3;
    }

    /// <summary>전표관리의 NeedRefreshState 값 (0: 갱신됨, 1: 합계까지 다시 조회, 2: 내역만 다시 조회)</summary>
    public static class RefreshState
    {
        public const int ALREADY_REFRESHED = 0;
        public const int JUST_NEED_REFRESH = 2;
    }

    /// <summary>저장 창에서 저장 후 호출자에게 알림</summary>
    public delegate void SaveWindowDelegate(string _code, SaveMode _saveMode);
    /// <summary>조회 결과 테이블에 화면용 컬럼 추가</summary>
    public delegate void AddLocalColumnsHandler(DataTable _dtTable);
    /// <summary>그리드의 지정 위치(list index)에 새 줄 추가</summary>
    public delegate void AddNewRowHandler(int _listIndex);

    public delegate void FTPDownloadTotalSizeHandle(long totalSize);
    public delegate void FTPDownloadReceivedSizeHandle(int RcvSize);
    public delegate void FTPDownloadFinished(bool bSuccess);
}

namespace J3Main.DbObject
{
    /// <summary>권한 종류 (Authority.GetValue)</summary>
    public enum AuthorityType { VIEW_OR_USE, INPUT, EDIT, DEL }

    /// <summary>거래처 biztype 값 (SQL 에 그대로 붙여 쓰므로 정수 상수)</summary>
    public static class BizType
    {
        public const int MAECHUL = (int)BizMode.SALE;           // 매출
        public const int MO_MAECHUL = (int)BizMode.BOTH;        // 매입매출
        public const int SALE_PURCHASE = (int)BizMode.BOTH;     // 매입매출
    }
}
