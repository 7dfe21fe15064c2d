namespace J3Main.Properties {
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// Resources.resx 의 문자열 (XAML 의 x:Static 에서도 쓰므로 public)
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        private static ResourceManager resourceMan;

        internal Resources() { }

        public static ResourceManager ResourceManager {
            get {
                if (resourceMan == null) resourceMan = new ResourceManager("J3Main.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        public static CultureInfo Culture { get; set; }

        public static string MSG_DATA_CLOSED { get { return ResourceManager.GetString("MSG_DATA_CLOSED", Culture); } }
        public static string MSG_DEL_ALL_YN { get { return ResourceManager.GetString("MSG_DEL_ALL_YN", Culture); } }
        public static string MSG_DEL_FAIL { get { return ResourceManager.GetString("MSG_DEL_FAIL", Culture); } }
        public static string MSG_DEL_LAST_ROW { get { return ResourceManager.GetString("MSG_DEL_LAST_ROW", Culture); } }
        public static string MSG_DEL_SELECT { get { return ResourceManager.GetString("MSG_DEL_SELECT", Culture); } }
        public static string MSG_DEL_SUCC { get { return ResourceManager.GetString("MSG_DEL_SUCC", Culture); } }
        public static string MSG_DEL_YN { get { return ResourceManager.GetString("MSG_DEL_YN", Culture); } }
        public static string MSG_DONT_DEL_DEF_DATA { get { return ResourceManager.GetString("MSG_DONT_DEL_DEF_DATA", Culture); } }
        public static string MSG_DONT_EDIT_DEF_DATA { get { return ResourceManager.GetString("MSG_DONT_EDIT_DEF_DATA", Culture); } }
        public static string MSG_EDIT_SELECT { get { return ResourceManager.GetString("MSG_EDIT_SELECT", Culture); } }
        public static string MSG_FIND_FAIL { get { return ResourceManager.GetString("MSG_FIND_FAIL", Culture); } }
        public static string MSG_NOT_SAVED_CLOSE { get { return ResourceManager.GetString("MSG_NOT_SAVED_CLOSE", Culture); } }
        public static string MSG_NOT_SELECT { get { return ResourceManager.GetString("MSG_NOT_SELECT", Culture); } }
        public static string MSG_ROWS_ZERO { get { return ResourceManager.GetString("MSG_ROWS_ZERO", Culture); } }
        public static string MSG_SAVE_FAIL { get { return ResourceManager.GetString("MSG_SAVE_FAIL", Culture); } }
        public static string MSG_SAVE_SUCC { get { return ResourceManager.GetString("MSG_SAVE_SUCC", Culture); } }
        public static string MSG_VIEW_OVER_YEAR { get { return ResourceManager.GetString("MSG_VIEW_OVER_YEAR", Culture); } }
        public static string MSG_VIEW_SUCC { get { return ResourceManager.GetString("MSG_VIEW_SUCC", Culture); } }
        public static string TOOLTIP_BTN_CLOSE { get { return ResourceManager.GetString("TOOLTIP_BTN_CLOSE", Culture); } }
        public static string TOOLTIP_BTN_EXCEL { get { return ResourceManager.GetString("TOOLTIP_BTN_EXCEL", Culture); } }
        public static string TOOLTIP_BTN_PRINT { get { return ResourceManager.GetString("TOOLTIP_BTN_PRINT", Culture); } }
        public static string TOOLTIP_BTN_QUERY { get { return ResourceManager.GetString("TOOLTIP_BTN_QUERY", Culture); } }
    }
}
