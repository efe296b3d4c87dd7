/*
 * Wraps System.DateTime.TryParse so callers get a fallback value instead of an out parameter. The
 * class name hides System.DateTime inside this namespace, which is why the framework type is
 * written in full.
 */
using System;

namespace Web.Utility
{
    public static class DateTime
    {
        public static System.DateTime? TryParse(string s, System.DateTime? defaultValue = null)
        {
            System.DateTime result;
            if (!(System.DateTime.TryParse(s, out result)))
            {
                return defaultValue;
            }
            return result;
        }

        public static string TryFormat(string s, string format, string defaultValue = "")
        {
            System.DateTime result;
            if (!(System.DateTime.TryParse(s, out result)))
            {
                return defaultValue;
            }
            return result.ToString(format);
        }
    }
}
