/*
 * Lists the exams returned by JudgeManageBLL for the current user in a grid and links each row to
 * that exam's ambiguous-sheet list. Binding the grid raises GridViewExamList_RowDataBound once per
 * row, and that handler fills the row's hyperlink.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using BELDARIO.Exam.BLL;
using BELDARIO.Exam.Enum;
using DataAdapter;
using BELDARIO.Exam.Model.Filter;
using BELDARIO.Exam.Model.Entity;

namespace Web
{
    public partial class JudgeP : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // The grid is rebound on every request, postbacks included.
            RenderExamList();
        }

        private void RenderExamList()
        {
            var judgeManageBLL = new JudgeManageBLL(UserState.ID);
            var list = judgeManageBLL.RetrieveExamsByProficietn(UserState.ID, int.MaxValue, 1);
            this.GridViewExamList.DataSource = list;
            this.GridViewExamList.DataBind();
        }

        protected void GridViewExamList_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                var hrefAmbiguous = e.Row.FindControl("HyperLinkAmbiguous") as HyperLink;
                // Header and footer rows are skipped. For a data item with Id 42 the link becomes
                // ~/JudgeP_ASDList.aspx?id=42&type=1. Id must be a boxed int for the cast to
                // succeed.
                int examid = (int)DataBinder.Eval(e.Row.DataItem, "Id");
                hrefAmbiguous.NavigateUrl = string.Format("~/JudgeP_ASDList.aspx?id={0}&type=1", examid);
            }
        }
    }
}
