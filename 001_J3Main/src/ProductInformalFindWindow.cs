namespace J3Main
{
    /// <summary>
    /// 상품 약식검색 ("상품검색창약식호출" 설정, POS) : 조회 조건은 상품검색창의 것을 그대로 쓰고,
    /// 검색과 선택은 ProductTable.DataFind 를 거쳐 상품검색창(ProductFindWindow)과 ModProdFind 가 맡는다.
    /// </summary>
    public static class ProductInformalFindWindow
    {
        public class Params : ProductFindWindow.Params
        {
            public Params(string _findText = "")
                : base(_findText)
            {
            }
        }
    }
}
