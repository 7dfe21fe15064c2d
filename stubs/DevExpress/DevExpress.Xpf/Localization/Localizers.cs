// Stand-in for DevExpress v15.2 localization (DevExpress.Utils.Localization and the controls' string ids), written from
// the client's callers: App installs its own localizers through XtraLocalizer<T>.Active. The client names no
// string id, so the id enumerations hold none.

namespace DevExpress.Utils.Localization
{
    public abstract class XtraLocalizer<T> where T : struct
    {
        public static XtraLocalizer<T> Active { get; set; }
        public virtual string GetLocalizedString(T id) => id.ToString();
    }
}

namespace DevExpress.Xpf.Grid
{
    public enum GridControlStringId { }
    public class GridControlLocalizer : Utils.Localization.XtraLocalizer<GridControlStringId> { }
}

namespace DevExpress.Xpf.Docking.Base
{
    public enum DockingStringId { }
    public class DockingLocalizer : Utils.Localization.XtraLocalizer<DockingStringId> { }
}

namespace DevExpress.Xpf.Printing
{
    public enum PrintingStringId { }
    public class PrintingLocalizer : Utils.Localization.XtraLocalizer<PrintingStringId> { }
}
