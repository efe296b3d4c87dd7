/*
 * Shows manual judging progress for one exam: its name, the judgers currently judging, and the
 * total, judging, judged and unallocated task counts with the judged percentage. The exam id comes
 * from the EXAMID query value on the first request and is kept in a hidden field. RenderView reads
 * it from that field on every pass, including the update panel's pre-render.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using BLL = BELDARIO.Exam.BLL;
using Model = BELDARIO.Exam.Model.Entity;
using System.Collections.Generic;
using BELDARIO.Exam.Model;
using BELDARIO.Exam.Model.Entity;

namespace Web
{
    public partial class ManucalJudgeProgress : System.Web.UI.Page
    {
        private int ExamID;
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                // Later postbacks read the exam id from this hidden field, not from the query
                // string.
                this.HiddenField_ExamID.Value = this.Request["EXAMID"];
                this.RenderView();
            }
            this.RenderView();
        }
        protected void UpdatePanel_PreRender(object sender, EventArgs e)
        {
            this.RenderView();
        }
        private void RenderView()
        {
            ExamID = System.Convert.ToInt32(this.HiddenField_ExamID.Value);
            var exam = new BLL.ExamBLL(UserState.ID).RetrieveExamById(ExamID);
            this.LiteralExamName.Text = (exam != null ? exam.ExamName : "");

            List<BLL.ManualJudgingJudger> judgingJudger =null;
            BLL.JudgeExamBLL bll = new BLL.JudgeExamBLL(UserState.ID);
            judgingJudger = bll.GetManualJudgingJudger(ExamID);
            this.ListView1.DataSource = judgingJudger;
            this.ListView1.DataBind();
            int total = bll.GetTotalManualJudgeTask(ExamID);
            int done = bll.GetManualJudgedTask(ExamID);
            this.LiteralTotal.Text = total.ToString();
            this.LiteralJudging.Text=bll.GetManualJudgingTask(ExamID).ToString();
            this.LiteralJudged.Text = done.ToString();
            // The percent is judged over total, rounded to two places; for example, 1 of 3 gives
            // 33.33. With no tasks the literal is left unset, which avoids dividing by zero.
            if (total != 0)
            {
                this.LiteralPercent.Text = Math.Round((done  * 100f / total), 2).ToString();
            }
            this.LiteralUnAllocated.Text = bll.GetUnAllocatedSize(ExamID).ToString();
        }
        protected void ListView1_ItemDataBound(object sender, ListViewItemEventArgs e)
        {
        }
    }
}
