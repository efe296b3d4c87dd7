/*
 * Accepts an uploaded spreadsheet of unpaid fee records for one exam and saves it to a timestamped
 * temp file. It hands that path to the fee import and answers with a JSON result carrying ok and
 * msg.
 */
using System;
using System.Web;
using System.Web.SessionState;
using BELDARIO.Exam.BLL;
using DataAdapter;
namespace Web.Handlers
{
    /// <summary>
    /// ExamFee 费用管理未缴费人员批量导入的handler
    /// </summary>
    public class ExamFee : IHttpHandler, IRequiresSessionState
    {

        public void ProcessRequest(HttpContext context)
        {
            int examID = Int32.Parse(context.Request.Form["exid"]);
            HttpPostedFile file = context.Request.Files["file"];
            // The name is the current time to the second plus .xlsx, whatever extension the
            // uploaded file had.
            string tempFilePath = HttpContext.Current.Server.MapPath("~/temp") + "\\" + DateTime.Now.ToString("yyMMddHHmmss.") + "xlsx";
            file.SaveAs(tempFilePath);

            BasicResult result = new BasicResult();
            try
            {
                Service<ExamFeesBLL>.Load().Import(examID, tempFilePath);
                result.ok = true;
                result.msg = "导入成功";
            }
            catch (Exception ex)
            {
                // Any import failure comes back through msg, and ok is not set here.
                result.msg = ex.Message;
            }
            context.Response.Write(BELDARIO.Exam.BLL.JsonProvider.ToJsonString(result));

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
