namespace MjLib
{
    /// <summary>A store of a form's or user's settings as key/value text (see UserConfig, XmlConfig).</summary>
    public interface IConfigManager
    {
        /// <summary>Name the settings are kept under.</summary>
        string GetID();
        /// <summary>The stored value, or the default when the key is not stored.</summary>
        string GetValue(string key, string defaultValue);
        /// <summary>Stores the value; false when it could not be saved.</summary>
        bool SetValue(string key, string value);
        void DeleteKey(string key);

        /// <summary>Store numbers under the name some forms use (see ConfigIndexType).</summary>
        public static class ConfigType
        {
            public const int Form = (int)ConfigIndexType.Window;
        }

        /// <summary>The kind of screen whose settings are kept: a WPF form keeps them per user.</summary>
        public enum UIType
        {
            WPF_FORM = ConfigIndexType.Window,
        }
    }
}
