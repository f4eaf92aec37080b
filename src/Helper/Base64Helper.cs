/*
 * String extension methods that convert between text and Base64 through Encoding.Default, so the
 * bytes depend on the machine's default code page.
 */
using System;
using System.Text;

namespace Cloud.Public
{
    public static class Base64Helper
    {
        public static string Base64ToString(this string base64)
        {
            if (base64 != "")
            {
                char[] cc = base64.ToCharArray();
                byte[] b = Convert.FromBase64CharArray(cc, 0, cc.Length);
                return Encoding.Default.GetString(b);
            }
            return "";
        }
        /// <summary>
        /// 字符串转Base64
        /// </summary>
        public static string StringToBase64(this string str)
        {
            // Null and empty input both give an empty string.
            if (str != "" && str != null)
            {
                return Convert.ToBase64String(Encoding.Default.GetBytes(str));
            }
            return "";
        }
    }
}
