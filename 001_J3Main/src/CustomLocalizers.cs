using DevExpress.Xpf.Docking.Base;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Printing;

namespace J3Main
{
    // App 시작 시 DevExpress 컨트롤의 문자열 제공자로 등록 (XtraLocalizer<...>.Active)
    public class CustomDXGridLocalizer : GridControlLocalizer { }

    public class CustomDockingLocalizer : DockingLocalizer { }

    public class CustomPrintingLocalizer : PrintingLocalizer { }
}
