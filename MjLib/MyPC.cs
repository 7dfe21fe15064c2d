using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace MjLib
{
    /// <summary>Facts about this computer: OS, name, addresses.</summary>
    public static class MyPC
    {
        public enum OsKind
        {
            Unknown = 0,
            WinXP,
            WinVista,
            Win7,
            Win8,
            Win81,
            Win10,
        }

        public static OsKind GetOS()
        {
            OperatingSystem os = Environment.OSVersion;
            if (os.Platform != PlatformID.Win32NT) return OsKind.Unknown;
            Version v = os.Version;
            // Without a manifest Windows 8.1 and later report 6.2; the registry tells the real release.
            object major = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CurrentMajorVersionNumber", null);
            if (major is int m && m >= 10) return OsKind.Win10;
            if (v.Major == 5) return OsKind.WinXP;
            if (v.Major == 6)
            {
                string cur = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CurrentVersion", "") as string;
                if (cur == "6.3") return OsKind.Win81;
                return v.Minor == 0 ? OsKind.WinVista : v.Minor == 1 ? OsKind.Win7 : OsKind.Win8;
            }
            return v.Major >= 10 ? OsKind.Win10 : OsKind.Unknown;
        }

        public static string GetOSName(OsKind os)
        {
            switch (os)
            {
                case OsKind.WinXP: return "Windows XP";
                case OsKind.WinVista: return "Windows Vista";
                case OsKind.Win7: return "Windows 7";
                case OsKind.Win8: return "Windows 8";
                case OsKind.Win81: return "Windows 8.1";
                case OsKind.Win10: return "Windows 10";
                default: return "Unknown";
            }
        }

        public static bool Is64BitOperatingSystem() => Environment.Is64BitOperatingSystem;

        [System.Runtime.InteropServices.DllImport("kernel32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        static extern bool GetVolumeInformation(string root, System.Text.StringBuilder name, int nameSize, out uint serial,
            out uint maxComponent, out uint flags, System.Text.StringBuilder fs, int fsSize);

        /// <summary>Volume serial number (8 hex digits) of the drive (letter or root; the system drive when empty); "" when unknown.</summary>
        public static string GetDriveSerialNumber(string drive = "")
        {
            try
            {
                string root = string.IsNullOrEmpty(drive) ? System.IO.Path.GetPathRoot(Environment.SystemDirectory) : drive.TrimEnd(':', '\\') + ":\\";
                uint serial, max, flags;
                return GetVolumeInformation(root, null, 0, out serial, out max, out flags, null, 0) ? serial.ToString("X8") : "";
            }
            catch { return ""; }   // not Windows
        }

        public static string GetMyComputerName() => Environment.MachineName;

        /// <summary>MAC address (12 hex digits) of the first working network card that is not loopback; "" for none.</summary>
        public static string GetMacAddress()
        {
            try
            {
                NetworkInterface nic = NetworkInterface.GetAllNetworkInterfaces()
                    .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback && n.GetPhysicalAddress().GetAddressBytes().Length > 0)
                    .OrderByDescending(n => n.OperationalStatus == OperationalStatus.Up)
                    .FirstOrDefault();
                return nic == null ? "" : nic.GetPhysicalAddress().ToString();
            }
            catch { return ""; }
        }

        /// <summary>This computer's first IPv4 address; "127.0.0.1" when it has none.</summary>
        public static string GetLocalIPAddress()
        {
            try
            {
                IPAddress ip = Dns.GetHostAddresses(Dns.GetHostName())
                    .FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(a));
                return ip == null ? "127.0.0.1" : ip.ToString();
            }
            catch { return "127.0.0.1"; }
        }

        // Answers an HTTP GET with the caller's public address as plain text.
        const string ExternalIPService = "https://api.ipify.org";

        /// <summary>This computer's address as seen from outside, asked of a public echo service with a 3-second limit; "" on failure.</summary>
        public static string GetExternalIPAddress()
        {
            try
            {
                var req = (HttpWebRequest)WebRequest.Create(ExternalIPService);
                req.Timeout = req.ReadWriteTimeout = 3000;
                using (var resp = req.GetResponse())
                using (var rd = new System.IO.StreamReader(resp.GetResponseStream()))
                {
                    string text = rd.ReadToEnd().Trim();
                    IPAddress ip;
                    return IPAddress.TryParse(text, out ip) ? ip.ToString() : "";
                }
            }
            catch { return ""; }
        }
    }
}
