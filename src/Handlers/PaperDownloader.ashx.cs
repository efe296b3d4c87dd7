/*
 * Generates a Word file for the paper in the id query value and sends it as a download.
 * DownloadPaper writes the file into the configured TempPath folder under a fresh name, and that
 * file is then streamed back. Any failure instead returns a script that alerts the message and
 * closes the window.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.IO;
using BELDARIO.Exam.BLL;
using System.Configuration;
using BELDARIO.Exam.BLL.WordProcess;

namespace Web.Handlers
{
   /// <summary>
   ///下载试卷
   /// </summary>
    public class PaperDownloader : System.Web.IHttpHandler, IRequiresSessionState
    {
        public void ProcessRequest(HttpContext context)
        {
            int paperID = Convert.ToInt32(context.Request.QueryString["id"]);
            WordFormat format = (WordFormat)Convert.ToInt32(context.Request.QueryString["type"]);
            PrintStyle printStyle = (PrintStyle)Convert.ToInt32(context.Request.QueryString["printType"]);
            string tmpDir = context.Server.MapPath(ConfigurationManager.AppSettings["TempPath"]);
            // The name is a 32-digit hex GUID, with .docx only for WordFormat.Docx and .doc for
            // every other format.
            string fileName = Guid.NewGuid().ToString("N") + (format == WordFormat.Docx ? ".docx" : ".doc");
            try
            {

                new Scheme().DownloadPaper(paperID, format, printStyle, tmpDir, fileName);
                context.Response.Clear();
                context.Response.ContentType = "application/msword";
                context.Response.AddHeader("Content-Disposition", "attachment;filename=" + fileName);
                context.Response.WriteFile(Path.Combine(tmpDir, fileName));
            }
            catch (Exception ex)
            {
                context.Response.ContentType = "text/html";
                // JavaScriptStringEncode escapes quotes and line breaks so the message stays
                // inside the alert's string literal.
                context.Response.Write("<script>alert('" + HttpUtility.JavaScriptStringEncode(ex.Message) + "');window.close();</script>");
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
