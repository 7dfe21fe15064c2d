using System.IO;

namespace MjLib
{
    /// <summary>File and folder helpers.</summary>
    public static class FileDir
    {
        public static void CreateDirectoryIfNotExist(string path)
        {
            if (!Directory.Exists(path)) Directory.CreateDirectory(path);
        }
    }
}
