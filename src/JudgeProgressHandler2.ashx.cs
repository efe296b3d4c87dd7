/*
 * Answers a request for one exam's judging progress with a small JSON text: the exam name, the
 * judge mode, and the auto and manual totals and done counts. ProcessRequest reads examidKey,
 * loads the exam through JudgeExamBLL and the counts through AnswerSheetDetailsBLL, then joins the
 * fields by hand. A missing key or any exception leaves the reply as the fail status object.
 */
using System;
using System.Linq;
using System.Web;
using System.Text;
using BELDARIO.Exam.BLL;
using System.Web.SessionState;

namespace Web
{
    public class JudgeProgressHandler2 : IHttpHandler,IRequiresSessionState
    {
        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "text/plain";
            // This is sent unchanged when examidKey is absent or empty, or when any step below
            // throws, because result is replaced only after the whole object is built.
            string result = "{\"status\":\"fail\"}";
            try
            {
                string examName = string.Empty;
                string judgeMode = string.Empty;
                string auto_total = string.Empty;
                string auto_done = string.Empty;
                string manual_total = string.Empty;
                string manual_done = string.Empty;
                string examid = context.Request["examidKey"];
                if (!string.IsNullOrEmpty(examid))
                {
                    StringBuilder sb = new StringBuilder();
                    var judgeExamBLL = new JudgeExamBLL(0);
                    var exam = judgeExamBLL.Retrieve(Convert.ToInt32(examid));
                    // If no exam is found, examname and examjudgemode stay empty strings, but the
                    // counts are still written.
                    if (exam!=null)
                    {
                        // Escaping quotes and backslashes lets the name sit inside a JSON string
                        // literal.
                        examName = HttpUtility.JavaScriptStringEncode(exam.ExamName);
                        // A null JudgeMode is sent as 0; otherwise the enum's integer value is
                        // sent.
                        judgeMode = (exam.JudgeMode.HasValue ? (int)exam.JudgeMode.Value : 0).ToString();
                    }
                    var answerSheetDetailsBLL = new AnswerSheetDetailsBLL(0);
                    var statistical = answerSheetDetailsBLL.Retrieve(Convert.ToInt32(examid));
                    auto_total = statistical[AnswerSheetDetailsBLL.staticsScope.AutoTotal].ToString();
                    auto_done = statistical[AnswerSheetDetailsBLL.staticsScope.AutoDone].ToString();
                    manual_total = statistical[AnswerSheetDetailsBLL.staticsScope.ManualTotal].ToString();
                    manual_done = statistical[AnswerSheetDetailsBLL.staticsScope.ManualDone].ToString();

                    // Every value is quoted, so a client receives strings, e.g.
                    // {"examname":"Math","examjudgemode":"0","auto_total":"10",...}.
                    sb.Append("{");
                    sb.Append("\"examname\":\"" + examName + "\",");
                    sb.Append("\"examjudgemode\":\"" + judgeMode + "\",");
                    sb.Append("\"auto_total\":\"" + auto_total + "\",");
                    sb.Append("\"auto_done\":\"" + auto_done + "\",");
                    sb.Append("\"manual_total\":\"" + manual_total + "\",");
                    sb.Append("\"manual_done\":\"" + manual_done + "\"");
                    sb.Append("}");
                    result = sb.ToString();
                }
            }
            catch { }
            context.Response.Write(result);
        }

        /// <summary>
        /// Returning false makes ASP.NET create a new handler instance for each request.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
