// Stand-in for DevExpress v15.2 (DevExpress.XtraPrinting export options), written from the client's callers.
namespace DevExpress.XtraPrinting
{
    public class XlsxExportOptions { public bool ShowGridLines { get; set; } }
    public class XlsExportOptions { public bool ShowGridLines { get; set; } }
}
