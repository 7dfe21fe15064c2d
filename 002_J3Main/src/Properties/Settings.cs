namespace J3Main.Properties {
    // The settings that only the sync program reads; the rest come from the client's Settings.Designer.cs.
    internal sealed partial class Settings {
        /// <summary>
        /// 자동 동기화 주기 (분)
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5")]
        public int SyncCycle {
            get { return ((int)(this["SyncCycle"])); }
            set { this["SyncCycle"] = value; }
        }

        /// <summary>
        /// 일자별 동기화 횟수 ("yyyy-MM-dd;n")
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SyncCount {
            get { return ((string)(this["SyncCount"])); }
            set { this["SyncCount"] = value; }
        }

        /// <summary>
        /// 마지막으로 동기화한 CS 계정
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string OffLineLastConnectID {
            get { return ((string)(this["OffLineLastConnectID"])); }
            set { this["OffLineLastConnectID"] = value; }
        }
    }
}
