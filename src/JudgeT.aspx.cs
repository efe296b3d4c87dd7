/*
 * Lists the exams in Judging status for the current user as judger in GridViewExamList, and gives
 * each row a link to JudgeDetail2.aspx with the exam id and the Normal page type. The list is
 * rebuilt on every load, postbacks included, so each request shows the current exam status.
 */
using System;
using System.Collections.Generic;
using Model = BELDARIO.Exam.Model;
using BLL = BELDARIO.Exam.BLL;
using System.Web.UI.WebControls;
using DataAdapter; 

namespace Web
{
    public partial class JudgeT : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            RenderExamList();
        }
        private void RenderExamList()
        {
            BLL.JudgeManageBLL bll = new BLL.JudgeManageBLL(UserState.ID);
            // The same user id goes to the BLL constructor and is also used as the judger filter.
            IList<BELDARIO.Exam.Model.Entity.Exams> Exams = bll.RetrieveExamsByJudger(UserState.ID, int.MaxValue, BELDARIO.Exam.Enum.Enum_ExamStatus.Judging);//获取需要老师判断卷子的考试
            GridViewExamList.DataSource = Exams;
            GridViewExamList.DataBind();
        }
        protected void GridViewExamList_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                HyperLink judge = e.Row.FindControl("HyperLinkJudge") as HyperLink;
                // Id is read from the bound exam through DataBinder.Eval and cast to int. The
                // DataRow check above skips header and footer rows, which have no DataItem.
                int examId = (int)System.Web.UI.DataBinder.Eval(e.Row.DataItem, "Id");
                judge.NavigateUrl = string.Format("~/JudgeDetail2.aspx?id={0}&ptype={1}", examId,(int)OrginalPageType.Normal);
            }
        }
    }
}
