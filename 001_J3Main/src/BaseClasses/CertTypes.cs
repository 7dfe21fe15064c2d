namespace Jmarket_In
{
    /// <summary>
    /// 온라인 DB 인증 결과 (ModDBKey.CheckOnlineCert).
    /// LoginWindow.DBConfirm 은 1 만 정상으로 보고 -1, 0, 2 는 차단한다: 서버가 인증을 거부한 경우도 2 로 차단된다.
    /// </summary>
    public enum eCertStat
    {
        eErr = -1,           // 인증서버 접속/처리 오류
        eNoKeyMatch = 0,     // 다른 PC 에서 이미 인증된 DB
        eCertok = 1,         // 인증 정상
        eNoPoint = 2,        // 회원 ID 없음
        eNoCertNoRenew = 2,  // 미인증, 갱신 불가
        eNoCertButRenew = 2, // 미인증, 갱신 가능
    }

    /// <summary>
    /// 인증서버 dbcertlist.stat (신규 등록 시 0)
    /// </summary>
    public enum ecertSTAT
    {
        eCertOKandNoRenewRight = 0,
        eCertOKandRenewRight = 1,
        eCertDenied = 2,
    }

    /// <summary>
    /// 인증 프로그램 번호 (LoginWindow 는 53 으로 인증하고 certkey_53 에 키를 저장)
    /// </summary>
    public enum eAppId
    {
        eCashBox = 53,
    }
}
