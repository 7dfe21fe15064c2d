/*
 * Packs text as UTF-8, gzip-compresses it and Base64-encodes it, and the unzip method reverses
 * those steps.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace MjLib
{
    /// <summary>Text gzip-compressed into Base64 and back (layouts kept in the database).</summary>
    public static class CompressUtil
    {
        public static string ZipToBase64String(string text)
        {
            byte[] raw = Encoding.UTF8.GetBytes(text ?? "");
            using (var ms = new MemoryStream())
            {
                // The gzip stream must be disposed before ms.ToArray so its last block and footer
                // are written; reading sooner gives truncated data.
                using (var gz = new GZipStream(ms, CompressionMode.Compress)) gz.Write(raw, 0, raw.Length);
                return Convert.ToBase64String(ms.ToArray());
            }
        }

        /// <summary>The text ZipToBase64String made; "" when the value is not such text.</summary>
        public static string UnZipFromBase64String(string base64)
        {
            try
            {
                using (var gz = new GZipStream(new MemoryStream(Convert.FromBase64String(base64 ?? "")), CompressionMode.Decompress))
                using (var rd = new StreamReader(gz, Encoding.UTF8))
                    return rd.ReadToEnd();
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidDataException)
            {
                // Bad Base64 or non-gzip bytes give "" instead of an exception; any other error
                // still throws.
                return "";
            }
        }
    }
}
