/*
 * Shows, for one judge group, each member's progress, online status and add/remove task links,
 * plus the number of tasks still open for allocation in that group. The grid and the count are
 * built the same way twice: once in Page_Load and again in Page_PreRender. Postback event handlers
 * run between those two steps, so the second pass shows any changes they made. RowDataBound
 * formats each row as it is bound.
 */
using BELDARIO.Exam.BLL;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model.Entity;
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Web.UserControl
{
    public partial class RoundFirstJudgeProgress : System.Web.UI.UserControl
    {
        private const string OnlineImgUrl = "~/images/online.png";
        private const string OfflineImgUrl = "~/images/offline.png";



        public int CurrentJGroupID { get; set; }

        public int ExamID { set; get; }

        protected void Page_Load(object sender, EventArgs e)
        {

            // Zero means no group has been set, so neither the grid nor the count is bound.
            if (CurrentJGroupID == 0) return;
            this.RenderGridViewJGroupDetailList();
            this.GetCanAllocated();
        }

        private void GetCanAllocated()
        {
            // Fills Literal1 with the count the business layer reports for this exam and group.
            Literal1.Text = new JudgeManageBLL(UserState.ID).GetCanAllocated(ExamID, CurrentJGroupID).ToString();
        }

        protected void gridViewJGroupDetailList_RowDataBound(object sender, GridViewRowEventArgs e)
        {//当数据绑定到数据行时发生。
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                int userid = (int)DataBinder.Eval(e.Row.DataItem, "UserID");
                string realname = (string)DataBinder.Eval(e.Row.DataItem, "RealName");
                string username = (string)DataBinder.Eval(e.Row.DataItem, "UserName");
                int done = (int)DataBinder.Eval(e.Row.DataItem, "DoneASD");
                int allocated = (int)DataBinder.Eval(e.Row.DataItem, "AllocatedTotalASD");
                string groupName = (string)DataBinder.Eval(e.Row.DataItem, "ComGroupName");

                // The same label goes to two places. It is HTML-encoded for the cell, and
                // JavaScript-string-encoded because it sits inside a double-quoted literal in the
                // click script.
                string nameAndUsername = string.Format("{0} - {1}", username, realname);
                e.Row.Cells[0].Text = HttpUtility.HtmlEncode(nameAndUsername);
                string nameAndUsernameScript = HttpUtility.JavaScriptStringEncode(nameAndUsername);
                // Shows finished plus remaining tasks. For example, 3 done out of 10 allocated
                // shows "3 + 7".
                e.Row.Cells[2].Text = string.Format("{0} + {1}", done, allocated - done);

                // If the group name is empty, a placeholder is shown; otherwise the bound cell
                // text is kept.
                if (string.IsNullOrEmpty(groupName))
                {
                    e.Row.Cells[1].Text = "（未填写）";
                }
                bool isOnline = (bool)DataBinder.Eval(e.Row.DataItem, "IsOnline");
                
                (e.Row.FindControl("ImageIsOnline") as Image).ImageUrl = isOnline ? OnlineImgUrl : OfflineImgUrl;   //在线状态的判定，由统计模块表的日志表提供
                LinkButton lbtnAdd = e.Row.FindControl("LinkButtonAdd") as LinkButton;
                LinkButton lbtnDel = e.Row.FindControl("LinkButtonDel") as LinkButton;
                // This builds a call such as return updateTaskSize(5,12,40,"name",'add'). If the
                // script function returns false, the button's postback is cancelled.
                lbtnAdd.OnClientClick = string.Format("return updateTaskSize({0},{1},{2},\"{3}\",{4})", ExamID, CurrentJGroupID, userid, nameAndUsernameScript, "'add'");
                lbtnDel.OnClientClick = string.Format("return updateTaskSize({0},{1},{2},\"{3}\",{4})", ExamID, CurrentJGroupID, userid, nameAndUsernameScript, "'del'");
            }
        }

        protected void Page_PreRender(object sender, EventArgs e)
        {
            if (CurrentJGroupID == 0) return;
            // Rebinds after event handlers have run, so counts changed during this postback are
            // visible.
            this.RenderGridViewJGroupDetailList();
            this.GetCanAllocated();
        }

        private void RenderGridViewJGroupDetailList()
        {
            IList<JudgeGroupAndUserBindinfos> list = new JudgeManageBLL(UserState.ID).Retrieve(CurrentJGroupID);
            this.gridViewJGroupDetailList.DataSource = list;
            this.gridViewJGroupDetailList.DataBind();
        }

      
    }
}
