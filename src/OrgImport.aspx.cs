/*
 * Saves an uploaded organisation workbook under ~/temp with a timestamped name, runs the import on
 * it, and shows the returned messages in the Errors element.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using BELDARIO.Exam.BLL.OtherComponents;

namespace Web
{
    public partial class OrgImport : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }
        protected void Button1_Click(object sender, EventArgs e)
        {
            
            // The quoted '.xlsx' in the format string is appended literally after a timestamp down
            // to ten-thousandths of a second.
            string name=MapPath("~/temp/")+DateTime.Now.ToString("yyyyMMddHHmmssffff'.xlsx'");
            FileUpload1.SaveAs(name);
            string msg = new BELDARIO.Exam.BLL.OtherComponents.OrgImport().Import(name);
            // Newlines become <br/> so each message shows on its own line.
            Errors.InnerHtml = msg.Replace("\n", "<br/>");
        }
    }
}
