/*
 * Sends a problem's attachment as a download. The problem with the pid query ID is loaded in
 * detail, and its stored file name and bytes go straight into the response.
 */
using System;
using System.Web;
using System.Web.SessionState;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.BLL;
using DataAdapter;
namespace Web.Handlers
{
    /// <summary>
    /// 获取题目的附件的handler
    /// </summary>
    public class GetProblemAttachment : IHttpHandler, IRequiresSessionState
    {

        public void ProcessRequest(HttpContext context)
        {
            // int.Parse throws when pid is missing or not a whole number, so the request fails
            // before any lookup.
            int pid = int.Parse(context.Request.QueryString["pid"]);
            Problem pro;
            Service<ProblemBLL>.Load().RetrieveDetail(pid, out pro, null);

            context.Response.Clear();
            context.Response.AddHeader("Content-Type", "application/octet-stream");
            context.Response.AddHeader("Content-Disposition", "attachment;filename=" + pro.AttachFileName);
            context.Response.BinaryWrite(pro.AttachData);
            context.Response.Flush();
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
