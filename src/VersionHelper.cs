/*
 * Builds a display version from the Web assembly's file version in bin. The build part is shown as
 * month and day, counted in days from the base date in the code. The revision is read as
 * two-second units after midnight, so 1800 becomes 3600 seconds and prints as 100.
 */
using System;
using System.Linq;
using System.Web;

namespace Web
{
    public class VersionHelper
    {
        public static string Current
        {
            get
            {
                AllDllVersion p = new AllDllVersion(HttpContext.Current.Server.MapPath("~/bin"));

                string[] res = p.GetVersion(AllDllVersion.DllType.Web).Split('.');
                res[2] = (DateTime.Parse("2000-01-01 00:00:00").AddDays(Double.Parse(res[2]))).ToString("MMdd");

                res[3] = (DateTime.Parse("2000-01-01 00:00:00").AddSeconds(Double.Parse(res[3]) * 2)).ToString("Hmm");

                return String.Join(".", res);
            }

        }
    }
}
