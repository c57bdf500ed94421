/*
 * Converts between files and base64 text. SaveBase64ToFile decodes a string and writes the bytes,
 * replacing any existing file, and Base64FromFile reads a whole file and encodes it.
 */
using System;
using System.IO;

namespace Helper
{
    public class clsFileHelper
    {
        public void SaveBase64ToFile(string base64, string file)
        {
            // The argument is decoded before WriteAllBytes runs, so malformed base64 throws before
            // the file is touched.
            File.WriteAllBytes(file, EncodeExtensions.DecodeBase642ByteArray(base64));
        }

        public string Base64FromFile(string file)
        {
            return Convert.ToBase64String(File.ReadAllBytes(file));
        }
    }

    public static class EncodeExtensions
    {
        public static byte[] DecodeBase642ByteArray(this string base64)
        {
            return Convert.FromBase64String(base64);
        }
    }
}
