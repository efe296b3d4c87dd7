/*
 * On button click, switches to exam mode: calls SystemBiz.SetUsingDB, sets SystemInfo.SchoolMode
 * to Content, then redirects to the login page.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using BELDARIO.Exam.BLL;

namespace Web
{
    public partial class SwitchMode : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }

        protected void SwitchToExamMode_Click(object sender, EventArgs e)
        {
            SystemBiz.SetUsingDB(false, true);
            SystemInfo.SchoolMode = SystemInfo.SchoolExamMode.Content;

            Response.Redirect("/login.htm");
        }
    }
}
