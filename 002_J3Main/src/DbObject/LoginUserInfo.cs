namespace J3Main.DbObject
{
    /// <summary>
    /// - 로그인한 사용자 정보 구조체
    /// </summary>
    /// <remarks>
    /// - 같은 사무실에서 사용할 수 있는 기능이라면 이 구조체에 추가하여 사용
    ///   (예)사무실 넘버, 창고 넘버, 권한 정보 등
    /// </remarks>
    class LoginUserInfo
    {
        /// <summary>
        /// 로그인 유저 번호
        /// </summary>
        public int UserCode { get; set; }

        /// <summary>
        /// 로그인 유저 이름
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// 로그인 ID
        /// </summary>
        public string UserID { get; set; }

        /// <summary>
        /// 회사 번호 - 다중 지점 운영시 사용
        /// </summary>
        public int OfficeCode { get; set; }

        /// <summary>
        /// 회사 번호 - 문자열 형식
        /// </summary>
        public string OfficeCodeStr
        {
            // Computed from OfficeCode, so office 12 reads "12". It has no setter.
            get { return OfficeCode.ToString(); }
        }

        /// <summary>
        /// 회사 이름 - 다중 지점 운영시 사용
        /// </summary>
        public string OfficeName { get; set; }

        /// <summary>
        /// 창고 번호
        /// </summary>
        public int StoreHouseCode { get; set; }

        /// <summary>
        /// 창고 번호
        /// </summary>
        public string StoreHouseCodeStr
        {
            get { return StoreHouseCode.ToString(); }
        }

        /// <summary>
        /// 창고 이름
        /// </summary>
        public string StoreHouseName { get; set; }

        /// <summary>
        /// 시스템 관리자인가?
        /// </summary>
        public bool IsAdmin { get; set; }

        /// <summary>
        /// 사무실 관리자인가? (기초설정, 자료동기화, 백업관리 등 사용)
        /// </summary>
        public bool IsOfficeAdmin { get; set; }

        /// <summary>
        /// 시스템 관리자 or 사무실 관리자인가?
        /// </summary>
        public bool IsAdminOrOfficeAdmin { get; set; }
    }
}
