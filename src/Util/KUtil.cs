using System.Collections.Generic;

namespace Garviza.Util
{
    /// <summary>
    /// Small helpers for writing bytes as text.
    /// </summary>
    public static class KUtil
    {
        /// <summary>
        /// The bytes as two-digit hex numbers separated by spaces, e.g. "FA 30 7E 51".
        /// </summary>
        public static string ArrayToString(byte[] bytes)
        {
            if (bytes == null)
            {
                return "";
            }
            string[] parts = new string[bytes.Length];
            for (int i = 0; i < bytes.Length; i++)
            {
                parts[i] = bytes[i].ToString("X2");
            }
            return string.Join(" ", parts);
        }

        /// <summary>
        /// The same as ArrayToString for a list of bytes.
        /// </summary>
        public static string ListToString(List<byte> bytes)
        {
            return bytes == null ? "" : ArrayToString(bytes.ToArray());
        }
    }
}
