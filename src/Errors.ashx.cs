/*
 * Appends browser-posted error reports to errors.txt under the site root. Each entry has three
 * lines: a timestamp, the posted userAgent and the posted errorInfo, each flattened by OneLine.
 * Any failure is swallowed, and the caller gets no output either way.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.IO;

namespace Web
{
    /// <summary>
    /// Errors 的摘要说明
    /// </summary>
    public class Errors : IHttpHandler
    {
        public void ProcessRequest(HttpContext context)
        {
            try
            {
                var log = new FileInfo(context.Server.MapPath("~/errors.txt"));
                // The size check runs before writing, so the file can end up one entry past
                // MaxLogBytes before it stops growing.
                if (log.Exists && log.Length > MaxLogBytes) return;
                using (var fs = File.Open(log.FullName, FileMode.Append, FileAccess.Write))
                {
                    var datastr = new System.Text.StringBuilder();
                    datastr.AppendLine(DateTime.Now.ToString("[MM-dd hh:mm:ss.fff]"));
                    datastr.AppendLine(OneLine(context.Request.Form["userAgent"]));
                    datastr.AppendLine(OneLine(context.Request.Form["errorInfo"]));
                    var data = System.Text.Encoding.UTF8.GetBytes(datastr.ToString());
                    fs.Write(data, 0, data.Length);
                    fs.Close();
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>errors.txt stops growing past this size</summary>
        private const long MaxLogBytes = 10 * 1024 * 1024;

        /// <summary>A posted value as one line of at most 4000 characters, its line breaks written as \r \n, so that it cannot pass for another entry</summary>
        private static string OneLine(string value)
        {
            value = (value ?? "").Replace("\r", "\\r").Replace("\n", "\\n");
            return value.Length > 4000 ? value.Substring(0, 4000) : value;
        }

        public bool IsReusable
        {
            get
            {
                // Each request is served by a fresh handler instance.
                return false;
            }
        }
    }
}
