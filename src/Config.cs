/*
 * Holds a shared default area code, which its comment marks as invalid.
 */
using System.Web;

namespace Web
{
    public class Config
    {
        public static string DefaultAreaCode = "000000"; //无效的区域
    }
}
