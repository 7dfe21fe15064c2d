using System;
using System.IO;

namespace MjLib.Log
{
    /// <summary>
    /// Appends time-stamped lines to one file a day ("yyyy_MM_dd" + suffix) in a folder, and removes
    /// that folder's files of the same suffix older than the days to keep. Never throws.
    /// </summary>
    internal sealed class LogWriter
    {
        readonly object m_lock = new object();

        public string Directory { get; }
        public string Suffix { get; }

        public LogWriter(string directory, string suffix, int keepDays)
        {
            Directory = directory;
            Suffix = suffix;
            try
            {
                FileDir.CreateDirectoryIfNotExist(directory);
                if (keepDays <= 0) return;
                DateTime limit = DateTime.Today.AddDays(-keepDays);
                foreach (string f in System.IO.Directory.GetFiles(directory, "*" + suffix))
                {
                    if (File.GetLastWriteTime(f) < limit) File.Delete(f);
                }
            }
            catch { }
        }

        public string CurrentFile => Path.Combine(Directory, DateTime.Now.ToString("yyyy_MM_dd") + Suffix);

        public void Write(string text)
        {
            try
            {
                lock (m_lock)
                {
                    File.AppendAllText(CurrentFile, DateTime.Now.ToString("[HH:mm:ss.fff] ") + text + Environment.NewLine);
                }
            }
            catch { }
        }
    }
}
