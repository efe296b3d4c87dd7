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
                using (var fs = File.Open(context.Server.MapPath("~/errors.txt"), FileMode.Append, FileAccess.Write))
                {
                    var datastr = new System.Text.StringBuilder();
                    datastr.AppendLine(DateTime.Now.ToString("[MM-dd hh:mm:ss.fff]"));
                    datastr.AppendLine(context.Request.Form["userAgent"]);
                    datastr.AppendLine(context.Request.Form["errorInfo"]);
                    var data = System.Text.Encoding.UTF8.GetBytes(datastr.ToString());
                    fs.Write(data, 0, data.Length);
                    fs.Close();
                }
            }
            catch (Exception)
            {

            }
        }

        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
