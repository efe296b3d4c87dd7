/*
 * Bulk-imports users from the first uploaded file, whatever its form field name. It answers with
 * success plus the imported count, or with success false plus the import's message.
 */
using System.Web;
using System.Web.SessionState;
using BELDARIO.Exam.BLL;
using DataAdapter;

namespace Web.Handlers
{
    /// <summary>
    /// 批量导入用户
    /// </summary>
    public class ImportUser : IHttpHandler, IRequiresSessionState
    {


        public void ProcessRequest(HttpContext context)
        {
            // Files[0] throws when the request carries no file at all.
            BasicResult<int> result = new User().ImportUsers(context.Request.Files[0].InputStream);
            if (result.ok)
            {
                context.Response.Write("{'success':true,'count':" + result.data + "}");
                return;
            }
            context.Response.Write("{'success':false,'msg':'" + result.msg + "'}");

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
