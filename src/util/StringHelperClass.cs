namespace com.galvorio.lynx.util
{
    using System;
    using System.Text;

    /// <summary>
    /// String helpers for HEXUtils; text and bytes convert as UTF-8 both ways.
    /// </summary>
    public class StringHelperClass
    {
        /// <summary>
        /// The characters from start up to, not including, end.
        /// </summary>
        public static string SubstringSpecial(string s, int start, int end)
        {
            return s.Substring(start, end - start);
        }

        public static string NewString(sbyte[] bytes)
        {
            byte[] unsigned = new byte[bytes.Length];
            Buffer.BlockCopy(bytes, 0, unsigned, 0, bytes.Length);
            return Encoding.UTF8.GetString(unsigned);
        }

        public static sbyte[] GetBytes(string s)
        {
            byte[] unsigned = Encoding.UTF8.GetBytes(s);
            sbyte[] bytes = new sbyte[unsigned.Length];
            Buffer.BlockCopy(unsigned, 0, bytes, 0, unsigned.Length);
            return bytes;
        }
    }
}
