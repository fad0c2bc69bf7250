// Stand-in for CollaborationService.Shared.Utils: the server sends large answers as GZip-compressed UTF-8 in base64.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace CollaborationService.Shared.Utils
{
    public static class StringCompressor
    {
        /// <summary>The text of a base64 string of GZip-compressed UTF-8.</summary>
        public static string DecompressString(string compressedText)
        {
            using (GZipStream zip = new GZipStream(new MemoryStream(Convert.FromBase64String(compressedText)), CompressionMode.Decompress))
            using (StreamReader reader = new StreamReader(zip, Encoding.UTF8))
                return reader.ReadToEnd();
        }

        /// <summary>The text as GZip-compressed UTF-8 in base64.</summary>
        public static string CompressString(string text)
        {
            MemoryStream compressed = new MemoryStream();
            using (GZipStream zip = new GZipStream(compressed, CompressionMode.Compress))
            {
                byte[] bytes = Encoding.UTF8.GetBytes(text);
                zip.Write(bytes, 0, bytes.Length);
            }
            return Convert.ToBase64String(compressed.ToArray());
        }
    }
}
