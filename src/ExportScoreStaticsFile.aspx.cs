/*
 * Builds a Word analysis document for the query-string exam id under /temp and redirects the
 * browser to it. A missing, non-numeric or non-positive id does nothing.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using BELDARIO.Exam.BLL.OtherComponents;

namespace Web
{
    public partial class ExportScoreStaticsFile : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            int examId = 0;
            int.TryParse(Request.QueryString["examId"], out examId);
            if (examId > 0)
            {
                // e.g. examId 12 gives 12_质量分析.docx; the name depends only on the id.
                string docName = examId + "_质量分析.docx";
                ExportScoreStatics_School.Export(examId, Server.MapPath("/temp/") + docName);
                Response.Redirect("/temp/" + docName);
            }
            
            
        }
    }
}
