using System;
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

        /// <summary>Deletes the folder with everything in it, read-only files included.</summary>
        public static void DeleteDirectory(string path)
        {
            var dir = new DirectoryInfo(path);
            if (!dir.Exists) return;
            foreach (FileInfo f in dir.GetFiles("*", SearchOption.AllDirectories)) f.Attributes = FileAttributes.Normal;
            dir.Delete(true);
        }

        /// <summary>The file's bytes; null with the reason in <paramref name="err"/> when it is missing, unreadable or above <paramref name="maxSize"/> bytes.</summary>
        public static byte[] ReadFileAllBytes(string path, out string err, long maxSize)
        {
            err = "";
            try
            {
                var fi = new FileInfo(path);
                if (!fi.Exists) { err = "파일을 찾을 수 없습니다.\n" + path; return null; }
                if (maxSize > 0 && fi.Length > maxSize) { err = string.Format("파일 크기는 {0:N0} 바이트를 넘을 수 없습니다.\n(현재 {1:N0} 바이트)", maxSize, fi.Length); return null; }
                return File.ReadAllBytes(path);
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return null;
            }
        }
    }
}
