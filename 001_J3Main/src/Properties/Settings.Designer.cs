namespace J3Main.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "12.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2014-02-06")]
        public System.DateTime LastRunDate {
            get {
                return ((System.DateTime)(this["LastRunDate"]));
            }
            set {
                this["LastRunDate"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Login2Passwd {
            get {
                return ((string)(this["Login2Passwd"]));
            }
            set {
                this["Login2Passwd"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool Login2PasswdSaved {
            get {
                return ((bool)(this["Login2PasswdSaved"]));
            }
            set {
                this["Login2PasswdSaved"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("ADMIN")]
        public string Login2ID {
            get {
                return ((string)(this["Login2ID"]));
            }
            set {
                this["Login2ID"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool Login2Auto {
            get {
                return ((bool)(this["Login2Auto"]));
            }
            set {
                this["Login2Auto"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("user1")]
        public string Login1ID {
            get {
                return ((string)(this["Login1ID"]));
            }
            set {
                this["Login1ID"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Login1Passwd {
            get {
                return ((string)(this["Login1Passwd"]));
            }
            set {
                this["Login1Passwd"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool Login1PasswdSaved {
            get {
                return ((bool)(this["Login1PasswdSaved"]));
            }
            set {
                this["Login1PasswdSaved"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool Login1Auto {
            get {
                return ((bool)(this["Login1Auto"]));
            }
            set {
                this["Login1Auto"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool UpgradeRequired {
            get {
                return ((bool)(this["UpgradeRequired"]));
            }
            set {
                this["UpgradeRequired"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string DB_PASSWD {
            get {
                return ((string)(this["DB_PASSWD"]));
            }
            set {
                this["DB_PASSWD"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("FULL_LOG")]
        public string SqlLogWriteType {
            get {
                return ((string)(this["SqlLogWriteType"]));
            }
            set {
                this["SqlLogWriteType"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3")]
        public int SqlLogWriteSlowSec {
            get {
                return ((int)(this["SqlLogWriteSlowSec"]));
            }
            set {
                this["SqlLogWriteSlowSec"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool AppIntroSkip {
            get {
                return ((bool)(this["AppIntroSkip"]));
            }
            set {
                this["AppIntroSkip"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool QuickMenuSkip {
            get {
                return ((bool)(this["QuickMenuSkip"]));
            }
            set {
                this["QuickMenuSkip"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string DB_NetworkPath {
            get {
                return ((string)(this["DB_NetworkPath"]));
            }
            set {
                this["DB_NetworkPath"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string DB_NetworkDrive {
            get {
                return ((string)(this["DB_NetworkDrive"]));
            }
            set {
                this["DB_NetworkDrive"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int DB_NetworkSvType {
            get {
                return ((int)(this["DB_NetworkSvType"]));
            }
            set {
                this["DB_NetworkSvType"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public string UsePosMac {
            get {
                return ((string)(this["UsePosMac"]));
            }
            set {
                this["UsePosMac"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("ADMIN")]
        public string Login2IdRecent {
            get {
                return ((string)(this["Login2IdRecent"]));
            }
            set {
                this["Login2IdRecent"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Login1IdRecent {
            get {
                return ((string)(this["Login1IdRecent"]));
            }
            set {
                this["Login1IdRecent"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsRegistedAcntMod {
            get {
                return ((bool)(this["IsRegistedAcntMod"]));
            }
            set {
                this["IsRegistedAcntMod"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Printer_Receipt {
            get {
                return ((string)(this["Printer_Receipt"]));
            }
            set {
                this["Printer_Receipt"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Printer_PosReceipt {
            get {
                return ((string)(this["Printer_PosReceipt"]));
            }
            set {
                this["Printer_PosReceipt"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Printer_Tax {
            get {
                return ((string)(this["Printer_Tax"]));
            }
            set {
                this["Printer_Tax"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Printer_ETax {
            get {
                return ((string)(this["Printer_ETax"]));
            }
            set {
                this["Printer_ETax"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ImportExcelPath_Sale {
            get {
                return ((string)(this["ImportExcelPath_Sale"]));
            }
            set {
                this["ImportExcelPath_Sale"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ImportExcelPath_Buy {
            get {
                return ((string)(this["ImportExcelPath_Buy"]));
            }
            set {
                this["ImportExcelPath_Buy"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ImportExcelPath_SaleOrd {
            get {
                return ((string)(this["ImportExcelPath_SaleOrd"]));
            }
            set {
                this["ImportExcelPath_SaleOrd"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ImportExcelPath_BuyOrd {
            get {
                return ((string)(this["ImportExcelPath_BuyOrd"]));
            }
            set {
                this["ImportExcelPath_BuyOrd"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ImportExcelPath_Customer {
            get {
                return ((string)(this["ImportExcelPath_Customer"]));
            }
            set {
                this["ImportExcelPath_Customer"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ImportExcelPath_Product {
            get {
                return ((string)(this["ImportExcelPath_Product"]));
            }
            set {
                this["ImportExcelPath_Product"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ImportExcelPath_Employee {
            get {
                return ((string)(this["ImportExcelPath_Employee"]));
            }
            set {
                this["ImportExcelPath_Employee"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("96")]
        public int PrintControl {
            get {
                return ((int)(this["PrintControl"]));
            }
            set {
                this["PrintControl"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Printer_BillPrint {
            get {
                return ((string)(this["Printer_BillPrint"]));
            }
            set {
                this["Printer_BillPrint"] = value;
            }
        }
    }
}
