// Stands in for the WXJ.SerialPort library's string helper, which no registry serves.
using System;
using System.Linq;

namespace WXJ.SerialPort
{
    /// <summary>
    /// Picks field values out of the device's text replies.
    /// </summary>
    public static class StringUtil
    {
        /// <summary>
        /// The text between the first start in source and the first end after it, trimmed; ""
        /// when either is missing. With onlyDigits, only the digits of that text are kept.
        /// </summary>
        public static string Find(string source, string start, string end, bool onlyDigits = false)
        {
            int from = source.IndexOf(start, StringComparison.Ordinal);
            if (from < 0)
                return "";
            from += start.Length;
            int to = source.IndexOf(end, from, StringComparison.Ordinal);
            if (to < 0)
                return "";
            string value = source.Substring(from, to - from).Trim();
            if (onlyDigits)
                value = new string(value.Where(char.IsAsciiDigit).ToArray());
            return value;
        }
    }
}
