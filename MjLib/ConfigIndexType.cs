namespace MjLib
{
    /// <summary>Where a form keeps its settings, as numbered for GMod.GetUserConfig (0 is this computer's file).</summary>
    public enum ConfigIndexType
    {
        /// <summary>Per user, in the database.</summary>
        Window = 1,
    }

    /// <summary>The same store numbers under the names some forms use.</summary>
    public static class ConfigType
    {
        public const int User = (int)ConfigIndexType.Window;
    }
}
