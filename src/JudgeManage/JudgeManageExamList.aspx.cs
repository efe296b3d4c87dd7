/*
 * Lists exams whose end time has passed, one page at a time, for logged-in users with judging
 * permission. PreInit rejects expired logins, and Page_Load redirects the teacher edition and
 * checks permission. Init_ExamsView then queries a page using the page number and size kept in
 * ViewState and passes the page count to the client pager. Each bound row gets student and judging
 * counts plus links to the detail, score and statistics pages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using BELDARIO.Exam.BLL;
using BELDARIO.Exam.Enum;

namespace Web.JudgeManage
{
    public partial class JudgeManageExamList : System.Web.UI.Page
    {
        protected void Page_PreInit(object sender, EventArgs e)
        {
            if (!UserState.IsValid)
            {
                // Response.End stops the request after the alert script, so nothing more is
                // processed for an expired login.
                Response.Write("<script>alert('登录已失效，请重新登录!');window.open('/login.htm','_top');</script>");
                Response.End();
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // 如果是教师版的话，直接重定向到教师版的主页
            if (SystemInfo.Version == SystemInfo.VersionType.Teacher)
            {
                // The teacher edition never reaches the permission check or the list.
                Response.Redirect("~/JudgeExam_DetailView.aspx");
                Response.End();
            }

            // 检查权限
            CheckPermision();

            // First-request defaults: page 1 with 10 rows; later requests keep whatever ViewState
            // holds.
            if (!IsPostBack)
            {
                ViewState["pageNum"] = 1;
                ViewState["rowsPerPage"] = 10;
            }
            Init_ExamsView();
        }

        /// <summary>
        /// 检查权限
        /// </summary>
        private void CheckPermision()
        {
            int userID = UserState.ID;
            ExamIdentityUserBindInfosBLL bll = new ExamIdentityUserBindInfosBLL(userID);
            if (!bll.HasJudgeOfPermision(userID))
            {
                Response.Write("<script>alert('您当前没有该权限!');window.history.go(-1);</script>");
                Response.End();
            }

        }

        private void Init_ExamsView()
        {
            // The page number is clamped to 1 at the low end and to maxPage from the previous
            // render at the high end; with no stored maxPage only the low bound applies.
            int pageNum = (int)ViewState["pageNum"];
            if (pageNum <= 1)
            {
                ViewState["pageNum"] = 1;
            }
            else if (ViewState["maxPage"] != null && pageNum > (int)ViewState["maxPage"])
            {
                ViewState["pageNum"] = ViewState["maxPage"];
            }

            pageNum = (int)ViewState["pageNum"];
            int rowsPerPage = (int)ViewState["rowsPerPage"];
            DataAdapter.DataList<BELDARIO.Exam.Model.Entity.Exams> examList ;
            BELDARIO.Exam.Model.Filter.Filter_Exam filter = new BELDARIO.Exam.Model.Filter.Filter_Exam
            {
                ExamEndTimeLessThan = DateTime.Now

            };
            // Enum.Parse with "2" yields the SortOrder member whose value is 2.
            ExamBLL.SortOrder sortOrder =  (ExamBLL.SortOrder)Enum.Parse(typeof(ExamBLL.SortOrder), "2");
            new ExamBLL(UserState.ID).RetrieveBrief(filter, rowsPerPage, pageNum, sortOrder, out examList, true, false);
            ExamList.DataSource = examList.data.rows;
            ExamList.DataBind();
            // Ceiling division: 23 exams at 10 rows gives 2 + 1 = 3 pages, and no exams gives 0.
            // The result becomes the upper bound for the next request.
            int page = (examList.count / rowsPerPage) + ((examList.count % rowsPerPage) == 0 ? 0 : 1);
            ViewState["maxPage"] = page;
            ClientScript.RegisterStartupScript(this.GetType(), "click", String.Concat("ShowPager(", page, ",", pageNum, ",", rowsPerPage, ");"), true);

        }

        protected void Button1_Click(object sender, EventArgs e)
        {
            // PageBox must hold "page/rows", for example "3/20". Page_Load has already bound the
            // old page, so this binds again with the new values.
            ViewState["pageNum"] = Convert.ToInt32(PageBox.Text.Split('/')[0]);
            ViewState["rowsPerPage"] = Convert.ToInt32(PageBox.Text.Split('/')[1]);
            Init_ExamsView();
        }

        protected void ExamList_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                int? li_count = (int?)DataBinder.Eval(e.Row.DataItem, "StudentCount");
                int? li_actual = (int?)DataBinder.Eval(e.Row.DataItem, "ActualStudentCount");
                // Missing counts show as 0, for example "0/30".
                e.Row.Cells[3].Text = String.Format("{0}/{1}", li_actual.GetValueOrDefault(),li_count.GetValueOrDefault());
                var id = (int)DataBinder.Eval(e.Row.DataItem, "Id");
                //已经阅卷完毕的题目数

                var bll= new AmbiguousDetailBLL(UserState.ID);

                var judgeBll = new JudgeManageBLL(UserState.ID);
                // Judged items are round-1 and round-2 items without ambiguity plus round-3 judged
                // items; cell 4 shows them against the total needing manual judging.
                int judgerednum =bll.CountJudgedAndHasnotAmbiguousOfRound1(id) + bll.CountJudgedAndHasnotAmbiguousOfRound2(id) + bll.CountJudgedOfRound3(id);
                //需要阅卷的题目数
                int count = judgeBll.CountTotalNeedManualJudge(id);
                e.Row.Cells[4].Text = String.Format("{0}/{1}", judgerednum, count);

                var HyperLinkJM = e.Row.FindControl("HyperLinkJM") as HyperLink;
                var HyperLinkScore = e.Row.FindControl("HyperLinkScore") as HyperLink;
                var HyperLinkStatistics = e.Row.FindControl("HyperLinkStatistics") as HyperLink;
                HyperLinkJM.NavigateUrl = string.Format("~/JudgeManage/JudgeManageExamDetail.aspx?id={0}", id);
                HyperLinkScore.NavigateUrl = string.Format("~/ScoreQryDetail.aspx?examid={0}", id);
                HyperLinkStatistics.NavigateUrl = String.Format("/CenterExamAnalysis.html?exid={0}", id);

                //判断阅卷是否完成，是则允许查看统计信息
                var exam = new ExamBLL().Retrieve(id,new string[]{"JudgeState"});
                // Only JudgeState is fetched for each row; the statistics link stays active only
                // once judging is completed.
                if (exam.JudgeState != Enum_ExamJudgeState.JudgeCompleted)
                {
                    HyperLinkStatistics.Enabled = false;
                }
                
            }
        }


    }
}
