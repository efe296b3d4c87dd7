/*
 * Shows first-round judging progress for the group the current user leads in the exam given by the
 * id query value, passing the group and exam ids to RoundFirstJudgeProgress1.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using BELDARIO.Exam.BLL;
using DataAdapter;
using BELDARIO.Exam.Model.Entity;

namespace Web
{
    public partial class JudgeGL_progress : System.Web.UI.Page
    {

      
        protected void Page_Load(object sender, EventArgs e)
        {
            int id = System.Convert.ToInt32(Request.QueryString["id"]);
            Literal1.Text = new ExamBLL().GetExamName(id);
            int jgid = new JudgeManageBLL(UserState.ID).GetJGroupIDByGLeaderID(id,UserState.ID);
            RoundFirstJudgeProgress1.CurrentJGroupID = jgid;
            RoundFirstJudgeProgress1.ExamID = id;
        }
    }
}
