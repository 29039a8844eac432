using System;
using System.Globalization;

namespace ObdeNix.Common.Helpers
{
    public class Utils
    {
        /// <summary>
        /// Read date time yyyy-MM-dd HH:mm:ss or yyyy-MM-dd
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static DateTime ConvertStringToDateTime(string value)
        {
            // Only these two exact layouts are accepted, independent of culture. Any other text
            // throws FormatException.
            return DateTime.ParseExact(value, new[] { "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd" }, CultureInfo.InvariantCulture, DateTimeStyles.None);
        }
    }
}
