namespace J3Main
{
    /// <summary>
    /// code_dictionary 의 분류번호(cate_code) : GMod.GetCodeDictionary 에 넘긴다.
    /// </summary>
    public static class CodeKind
    {
        /// <summary>과세구분 (tax_yn, 전표 tax_type : 0 면세, 1 과세, 2 영세)</summary>
        public const int SLIP_TAXTYPE = 4;
        /// <summary>입력경로 (input_type : DataInputPath, 80 은행계좌 연계관리 넘김)</summary>
        public const int SALE_INPUTTYPE = 7;
    }
}
