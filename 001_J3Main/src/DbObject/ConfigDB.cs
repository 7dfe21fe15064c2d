namespace J3Main.DbObject
{
    /// <summary>
    /// options 테이블 설정값(GVar.ConfigDB)의 코드값
    /// </summary>
    static class ConfigDB
    {
        /// <summary>
        /// 금액 소수점 자리수 (OptAmtDecNum)
        /// </summary>
        public enum OptionAmountDecNum { DECI_0 = 0, DECI_1 = 1, DECI_2 = 2, DECI_3 = 3, DECI_4 = 4 }

        /// <summary>
        /// 세액 끝자리 처리 (OptTaxRoundType)
        /// </summary>
        public enum OptionTaxRoundType { DOWN = 0, ROUND = 1, UP = 2 }
    }
}
