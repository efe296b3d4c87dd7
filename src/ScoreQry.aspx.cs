/*
 * Lists exams fetched with ExamEndTime set to the current time, ten rows per page by default, with
 * paging kept in ViewState and drawn by a client-side pager. Page_PreInit ends the response when
 * the login is invalid. On the first request Page_Load seeds the page number and page size and
 * calls Init_ExamsView, which clamps the page, fetches and binds one page through ScoreBLL, stores
 * maxPage and asks the ShowPager script to redraw. ExamList_RowDataBound replaces enum columns
 * with descriptions and hides the query or statistics links by judge state and exam mode.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.BLL;
using BELDARIO.Exam.Model.Filter;
using Framework.Model;
using DataAdapter;
using BELDARIO.Exam.Enum;
using NPOI.XSSF.UserModel;

namespace Web
{
    public partial class ScoreQry : System.Web.UI.Page
    {
        protected void Page_PreInit(object sender, EventArgs e)
        {
            // An alert script sends the top window to the login page, and Response.End stops the
            // rest of the page lifecycle.
            if (!UserState.IsValid)
            {
                Response.Write("<script>alert('登录已失效，请重新登录!');window.open('/login.htm','_top');</script>");
                Response.End();
            }
            UserRoleRangeBindInfosBLL bll = new UserRoleRangeBindInfosBLL();
        }
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                // Both keys must exist before Init_ExamsView casts them; maxPage is not needed yet
                // because page 1 never reaches the maxPage comparison.
                ViewState["pageNum"] = 1;
                ViewState["rowsPerPage"] = 10;
                Init_ExamsView();
            }
        }

        private void Init_ExamsView()
        {
            DateTime time = DateTime.Now;

            //  判断页码数是否符合
            int pageNum = (int)ViewState["pageNum"];
            // Clamps pageNum into 1..maxPage, using the maxPage stored by the previous call;
            // asking for page 9 with maxPage 3 shows page 3.
            if (pageNum <= 1)
            {
                ViewState["pageNum"] = 1;
            }
            else if (pageNum > (int)ViewState["maxPage"])
            {
                ViewState["pageNum"] = ViewState["maxPage"];
            }
            int rowsPerPage = (int)ViewState["rowsPerPage"];
            pageNum = (int)ViewState["pageNum"];

            #region 业务逻辑
            ScoreBLL bll = new ScoreBLL(UserState.ID);
            DataList<Exams> examsDataList;
            Filter_Exam filterExam = new Filter_Exam();
            filterExam.ExamEndTime = time;
            ExamBLL.SortOrder sortOrder = ExamBLL.SortOrder.ByExamEndTime;

            bll.Retrieve(filterExam, rowsPerPage, pageNum, sortOrder, out examsDataList, "");
            ExamList.DataSource = examsDataList.data.rows;
            ExamList.DataBind();
            #endregion

            #region 动态输出页码
            int rowcount = examsDataList.count;
            // Ceiling division: 23 rows at 10 per page gives 2 + 1 = 3 pages, and 20 rows gives
            // exactly 2.
            int maxPage = rowcount / rowsPerPage + (rowcount % rowsPerPage == 0 ? 0 : 1);   //  最大页数
            // Stored for the clamp on the next call.
            ViewState["maxPage"] = maxPage;
            UpdatePanel1.Update();

            // Runs after the partial update, for example "ShowPager(3,1,10);", so the client pager
            // shows the clamped page and the new page count.
            ScriptManager.RegisterStartupScript(UpdatePanel1, this.GetType(), "click", "ShowPager(" + maxPage + "," + pageNum + "," + rowsPerPage + ");", true);
            #endregion
        }

        protected void ExamList_RowDataBound(object sender, GridViewRowEventArgs e)
        {

            // Header, footer and pager rows are skipped.
            if (e.Row.RowType == DataControlRowType.DataRow & e.Row.DataItem != null)
            {
                LinkButton LB = null;
                Enum_ExamJudgeState JudgeState = (Enum_ExamJudgeState)DataBinder.Eval(e.Row.DataItem, "JudgeState");
                e.Row.Cells[2].Text = EnumDescription.ToDescription(JudgeState);

                Control control = e.Row.FindControl("QueryButton");
                // While marking is in progress the state text turns red and the query link is
                // hidden.
                if (JudgeState == Enum_ExamJudgeState.Processing)//正在阅卷中，查询、统计不开放
                {
                    e.Row.Cells[2].Style.Add("color", "red");
                    if (control != null)
                    {
                        LinkButton QueryButton = control as LinkButton;
                        if (QueryButton != null)
                        {
                            QueryButton.Visible = false;
                        }
                    }

                }
                // Statistics are offered only once judging is completed.
                if (JudgeState != Enum_ExamJudgeState.JudgementCompleted)//要等全部阅卷完成才统计
                {
                    control = e.Row.FindControl("StatisticsButton");
                    if (control != null)
                    {
                        LB = control as LinkButton;
                        if (LB != null)
                        {
                            LB.Visible = false;
                        }
                    }
                }


                Enum_ExamMode ExamMode = (Enum_ExamMode)DataBinder.Eval(e.Row.DataItem, "ExamMode");
                e.Row.Cells[5].Text = EnumDescription.ToDescription(ExamMode);

                // For the UNTechnical mode the statistics link is also hidden, but only when the
                // row holds the ltr_NoSupportStatistics Literal.
                if (ExamMode == Enum_ExamMode.UNTechnical)//不支持统计
                {
                    Control ltrNoSupportStatistics = e.Row.FindControl("ltr_NoSupportStatistics");
                    control = e.Row.FindControl("StatisticsButton");
                    if (control != null)
                    {
                        LB = control as LinkButton;
                        if (LB != null && ltrNoSupportStatistics != null && ltrNoSupportStatistics is Literal && LB != null)
                        {
                            LB.Visible = false;
                        }
                    }
                }

                Enum_PaperType PaperType = (Enum_PaperType)DataBinder.Eval(e.Row.DataItem, "PaperType");
                e.Row.Cells[6].Text = EnumDescription.ToDescription(PaperType);
            }


        }

        protected void ExamStateSelect_SelectedIndexChanged(object sender, EventArgs e)
        {
            Init_ExamsView();
        }
        protected void Search_Click(object sender, ImageClickEventArgs e)
        {
            Init_ExamsView();
        }
        protected void SortOrderSelect_SelectedIndexChanged(object sender, EventArgs e)
        {

            Init_ExamsView();
        }
        protected void Button1_Click(object sender, EventArgs e)
        {
            // PageBox holds "page/size", so "2/20" selects page 2 with 20 rows; Convert.ToInt32
            // throws on non-numeric parts.
            ViewState["pageNum"] = Convert.ToInt32(PageBox.Text.Split('/')[0]);
            ViewState["rowsPerPage"] = Convert.ToInt32(PageBox.Text.Split('/')[1]);
            Init_ExamsView();
        }

        protected void ExamList_DataBound(object sender, EventArgs e)
        {
            //  判断是否有数据
            if (ExamList.Rows.Count > 0)
            {
                // Puts the header row in the table's thead section instead of tbody.
                ExamList.HeaderRow.TableSection = TableRowSection.TableHeader;
            }
        }
    }
}
