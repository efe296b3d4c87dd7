/*
 * Shows one problem and its reference answer next to a student's answer, and streams the answer as
 * a file when it is stored as bytes. Page_Init builds the problem and score BLLs, and Page_PreLoad
 * reads the problem id and the answer-sheet detail id from the query string. Page_Load renders the
 * problem and chooses between showing the answer text and offering a download. Button1_Click
 * fetches the answer again and writes it as an attachment.
 */
using System;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.IO;
using BLL = BELDARIO.Exam.BLL;


namespace Web
{
    public partial class ProblemDetail : System.Web.UI.Page
    {
        private BLL.ProblemBLL problemBLL;
        private BLL.ScoreBLL scoreBLL;

        private string Probid;
        private int AnswerSheetDetailId;
        protected void Page_Init(object sender, EventArgs e)
        {
            problemBLL = new BLL.ProblemBLL(UserState.ID);

            scoreBLL = new BLL.ScoreBLL(UserState.ID);
        }
        protected void Page_PreLoad(object sender, EventArgs e)
        {
            Probid = Request.QueryString["probid"];
            string answerIdStr = Request.QueryString["id"];
            // A missing id ends the response with only an error message, so the later lifecycle
            // events never run.
            if (string.IsNullOrEmpty(answerIdStr))
            {
                Response.Write("(发生错误，未接受到数据)");
                Response.End();
                return;
            }
            AnswerSheetDetailId = Convert.ToInt32(answerIdStr);
            if (AnswerSheetDetailId != 0)
            {
                this.ViewState["AnswerSheetDetailId"] = AnswerSheetDetailId;
            }
            // On postback the id comes from ViewState. If it was 0 on the first request, nothing
            // was stored, and Convert.ToInt32 of the missing entry gives 0.
            if (IsPostBack)
            {
                AnswerSheetDetailId = Convert.ToInt32(this.ViewState["AnswerSheetDetailId"]);
            }
        }
        protected void Page_Load(object sender, EventArgs e)
        {
            this.ProlemDetail_Render();
            string studentAnswer = string.Empty;
            string output = string.Empty;
            byte[] answer;
            string contenttype = "";
            string filename="";            
            scoreBLL.GetStudentAnswer(AnswerSheetDetailId, ref output, out answer, out contenttype,out filename);

            // Both null means no answer was given, and text takes priority over bytes. Because
            // output starts empty and is passed by ref, a result with only bytes leaves
            // studentAnswer empty, and the link button is shown for download.
            if (output == null && answer == null)
            {
                studentAnswer = "(未答)";
            }
            else if (output != null)
            {
                studentAnswer = output;
            }

            if (!string.IsNullOrEmpty(studentAnswer))
            {
                Literal1.Text = HttpUtility.HtmlEncode(studentAnswer);
                LinkButton1.Visible = false;
                Literal1.Visible = true;
            }
            else
            {
                LinkButton1.Visible = true;
                Literal1.Visible = false;
            }
        }

        private void OutPutFile(string filetype, string filename, byte[] answer)
        {
            // With no bytes, nothing is written and the page renders as usual. Otherwise the
            // buffered page output is cleared, the bytes are sent as a named attachment with their
            // length, and Response.End stops the rest of the page.
            if (answer != null)
            {
                this.Context.Response.Clear();
                this.Context.Response.ClearContent();
                this.Context.Response.ClearHeaders();
                // Server.UrlEncode encodes the file name so that characters such as non-ASCII ones
                // survive in the header value.
                this.Context.Response.AddHeader("Content-Disposition", "attachment;filename=" + Server.UrlEncode(filename));
                this.Context.Response.AddHeader("Content-Length", answer.Length.ToString());
                this.Context.Response.AddHeader("Content-Transfer-Encoding", "binary");
                this.Context.Response.ContentType = filetype;
                this.Context.Response.BinaryWrite(answer);
                this.Context.Response.Flush();
                this.Context.Response.End();
            }
        }
        private void ProlemDetail_Render()
        {
            // The folder comes from the TempPath app setting. The same path is passed to
            // RetrieveDetail and then used to read ProblemFileName back.
            string downloadpath = Server.MapPath(System.Configuration.ConfigurationManager.AppSettings["TempPath"]) + "/";
            BELDARIO.Exam.Model.Entity.Problem detail = null;
            if (Probid != null)
            {
                problemBLL.RetrieveDetail(Convert.ToInt32(Probid), out detail, downloadpath);
            }

            if (detail != null && detail.ProblemFileName != null)
            {
                // The file is read with the system default encoding. After Clean("temp"), its HTML
                // goes into Literal2 without HTML encoding.
                string cleanHtmlStr = System.IO.File.ReadAllText(downloadpath + detail.ProblemFileName, Encoding.Default).Clean("temp");
                this.Literal2.Text = cleanHtmlStr;
                this.Literal3.Text = detail.Answer;
            }
        }

        protected void Button1_Click(object sender, EventArgs e)
        {
            string output = string.Empty;
            byte[] answer;
            string contenttype = "";
            string filename = "";
            scoreBLL.GetStudentAnswer(AnswerSheetDetailId, ref output, out answer, out contenttype, out filename);
            // Page_Load has already run on this postback. When bytes exist, OutPutFile replaces
            // that output with the file.
            OutPutFile(contenttype, filename, answer);
        }
    }
}
