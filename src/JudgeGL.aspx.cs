/*
 * Lists every exam whose judging group the current user leads and links each row to that group's
 * progress page and disputed-answer page.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using BELDARIO.Exam.BLL;

namespace Web
{
    public partial class JudgeGL : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            RenderExamList();
        }

        /// <summary>
        /// 绘制当前组长所负责的考试
        /// </summary>
        private void RenderExamList()
        {
            JudgeManageBLL bll = new JudgeManageBLL(UserState.ID);
            // int.MaxValue rows on page 1 loads every such exam in one page. The list is rebound
            // on every request, postbacks included.
            var lst = bll.RetrieveExamsByJGroupLeader(UserState.ID, int.MaxValue, 1);
            GridViewExamList.DataSource = lst;
            GridViewExamList.DataBind();     
        }

        protected void GridViewExamList_RowDataBound(object seder, GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                HyperLink h = e.Row.FindControl("HyperLinkReviewProgress") as HyperLink;
                HyperLink h2 = e.Row.FindControl("HyperLinkProcessAmbiguous") as HyperLink;
                // The row's Id becomes the id query value of both links, so id 8 gives
                // JudgeGL_progress.aspx?id=8 and JudgeGL_ASDList.aspx?id=8.
                int id = (int)DataBinder.Eval(e.Row.DataItem, "Id");
                h.NavigateUrl = string.Format("~/JudgeGL_progress.aspx?id={0}",id);
                h2.NavigateUrl = string.Format("~/JudgeGL_ASDList.aspx?id={0}",id); 

            }
        }



    }
}
