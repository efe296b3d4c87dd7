/*
 * Redirects to an export file named by the filename query value, once GetThreadPermission has run,
 * and answers 400 to anything that is not a path on this site.
 */
using System.Web;
using System.Web.SessionState;
using BELDARIO.Exam.BLL;


namespace Web.Handlers
{
    /// <summary>
    /// 主要用于文件下载的处理
    /// </summary>
    public class ExportAdmins : System.Web.IHttpHandler, IRequiresSessionState
    {
        public bool IsReusable
        {

            get
            {

                return false;
            }
        }

        public void ProcessRequest(HttpContext context)
        {
            SystemBiz.GetThreadPermission();
            string filename = context.Request.QueryString["filename"];
            // only a path of this site (the exports hand out /temp/...), never another host
            if (filename == null || !filename.StartsWith("/") || filename.StartsWith("//") || filename.StartsWith("/\\"))
            {
                // Browsers read // or /\ as the start of another host's address, so such values
                // are refused along with null and relative ones.
                context.Response.StatusCode = 400;
                return;
            }
            context.Response.Redirect(filename);
        }

    }
}
