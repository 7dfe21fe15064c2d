using System.ComponentModel;
using System.Data;
using J3Main.DbObject;

namespace J3Main
{
    /// <summary>
    /// 거래처별 특별할인 관리 (탭 화면, 매입/매출) : 특별단가 관리 화면(SpecialpriceManageUC)을 그대로 쓰고,
    /// 특별할인(special_dc, 할인 컬럼 dc : 환경설정에 따라 개당 금액 또는 %)과 그 일괄등록(SpecialDcBatchWindow),
    /// 복사(SpecialDcCopyWindow) 창을 쓴다. 새로 넣는 상품의 할인은 빈 줄에 입력한 값 그대로(없으면 0)이다.
    /// </summary>
    [DesignTimeVisible(false)]
    public class SpecialDcManageUC : SpecialpriceManageUC
    {
        public SpecialDcManageUC(BizMode _bizMode = BizMode.BOTH)
            : base(_bizMode, new SpecialDcTable(GVar.Db), "특별할인", "dc")
        {
        }

        protected override DataTable GetList()
        {
            return SpecialDcTable.GetListByCustomer(GVar.Db, m_Ccode, m_BizMode, OfficeCode);
        }

        protected override void SetNewValue(DataRow _row, DataRow _product)
        {
        }

        protected override void ShowBatchWindow()
        {
            SpecialDcBatchWindow w = new SpecialDcBatchWindow();
            w.Owner = Owner;
            w.m_BizType = m_BizMode;
            w.m_OfficeCode = OfficeCode;
            w.m_SaveMode = SaveMode.ADDNEW;
            w.ShowDialog();
        }

        protected override void ShowCopyWindow()
        {
            new SpecialDcCopyWindow(m_BizMode, m_dtTable, m_CustName, m_Ccode, OfficeCode) { Owner = Owner }.ShowDialog();
        }
    }
}
