/*
 * Shows one exam's name and sets up the AmbiguousDetailForProficient control for that exam on
 * every request, with the current user as Specialist and IamProficient set to true.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using BELDARIO.Exam.BLL;

namespace Web
{
    public partial class JudgeP_ASDList : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // A missing id converts to 0, and non-numeric text throws FormatException.
            int examid = Convert.ToInt32(Request.QueryString["id"]);
            Literal1.Text = new ExamBLL().GetExamName(examid);
            this.AmbiguousDetailForProficient1.ExamID = examid;
            this.AmbiguousDetailForProficient1.Specialist = UserState.ID;
            this.AmbiguousDetailForProficient1.IamProficient = true;
        }
    }
}
