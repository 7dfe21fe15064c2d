/*
 * Gives the running program's name and version from its assembly attributes, falling back to the
 * assembly's own name and version.
 */
using System.Reflection;

namespace MjLib
{
    /// <summary>Name and version of the running program (its entry assembly).</summary>
    public static class ApplicationDetails
    {
        /// <summary>
        /// GetEntryAssembly can return null in some hosts, so this library's assembly is used
        /// instead.
        /// </summary>
        static Assembly App => Assembly.GetEntryAssembly() ?? typeof(ApplicationDetails).Assembly;

        internal static string AssemblyName => App.GetName().Name;

        public static string ProductName
            => App.GetCustomAttribute<AssemblyProductAttribute>()?.Product is string p && p.Length > 0 ? p : AssemblyName;

        public static string ProductVersion
            => App.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion ?? App.GetName().Version.ToString();
    }
}
