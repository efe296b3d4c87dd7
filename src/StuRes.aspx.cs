/*
 * Shows the logged-in student's answer sheets for exams that have already ended, a page at a time,
 * with paging state kept in ViewState. Page_PreInit sends invalid sessions away and builds the BLL
 * objects. Page_Load seeds page 1 with 10 rows on first load. Init_ScoreView clamps the page,
 * queries ScoreBLL, binds the grid, stores maxPage, and asks the browser to redraw its pager.
 * Every filter, sort and search handler simply rebuilds the view, and Button1_Click first reads
 * new paging values from PageBox.
 */
using System;
using System.Resources;
using System.Transactions;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using DataAdapter;
using BELDARIO.Exam.BLL;
using BELDARIO.Exam.BLL.Judge;
using BELDARIO.Exam.BLL.Judge.Controller;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;

namespace Web
{
    public partial class StuRes : System.Web.UI.Page
    {
        public string _answerSheetId;
        AnswerSheetBLL answerSheetBLL;
        StudentUserBLL studentUserBLL;

        protected void Page_PreInit(object sender, EventArgs e)
        {
            if (UserState.IsValid)
            {
                answerSheetBLL = new AnswerSheetBLL(UserState.ID);
                studentUserBLL = new StudentUserBLL(UserState.ID);
            }
            else
            {
                // Redirect with one argument ends the response, so Page_Load never runs for an
                // invalid user.
                Response.Redirect("default.htm");
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                StudentID.Value = UserState.SN;
                // Only Init_ScoreView sets maxPage, so it does not exist until the first call
                // below.
                ViewState["rowsPerPage"] = 10;
                ViewState["pageNum"] = 1;
                Init_ScoreView();
            }
        }

        protected void Page_PreRender(object sender, EventArgs e)
        {
            // Runs on every request and puts the student's name and number in front of the
            // literal's existing text.
            ltr_nameAndNo.Text = UserState.Name +"（学号：" + UserState.SN + "）"+ ltr_nameAndNo.Text;
        }

        private void Init_ScoreView()
        {
            int pageNum = (int)ViewState["pageNum"];
            // Clamps the page to 1..maxPage: with maxPage 3, a request for page 5 shows page 3. On
            // the first call pageNum is 1, so the maxPage branch, which needs that key, is not
            // reached.
            if (pageNum <= 1)
            {
                ViewState["pageNum"] = 1;
            }
            else if (pageNum > (int)ViewState["maxPage"])
            {
                ViewState["pageNum"] = ViewState["maxPage"];
            }
            pageNum = (int)ViewState["pageNum"];
            int rowsPerPage = (int)ViewState["rowsPerPage"];

            DataList<AnswerSheet> answerSheetList;
            Filter_AnswerSheet filterExam = new Filter_AnswerSheet();
            // Limits the list to the current user's sheets for exams whose end time is now or
            // earlier, sorted by assign time.
            filterExam.ExamEndTime_LE = DateTime.Now;
            filterExam.UserID =  UserState.ID ;
            ScoreBLL.Enum_Sort sortExam = ScoreBLL.Enum_Sort.AssignTime;
            ScoreBLL scoreBLL = new ScoreBLL(UserState.ID);
            scoreBLL.Retrieve(filterExam, rowsPerPage, pageNum, sortExam, out answerSheetList);

            MySheetList.DataSource = answerSheetList.data.rows;
            MySheetList.DataBind();

            // Ceiling division: 23 sheets at 10 per page gives 2 + 1 = 3 pages, and 0 sheets gives
            // 0.
            int maxPage = answerSheetList.count / rowsPerPage + (answerSheetList.count % rowsPerPage == 0 ? 0 : 1);
            ViewState["maxPage"] = maxPage;

            UpdatePanel1.Update();
            // Produces a call such as ShowPager(3,1,10); in the browser, with max page, current
            // page and rows per page.
            ScriptManager.RegisterStartupScript(UpdatePanel1, this.GetType(), "click",
                                                        "ShowPager(" + maxPage + "," + pageNum + "," + rowsPerPage + ");", true);
            
        }

        protected void ExamStateSelect_SelectedIndexChanged(object sender, EventArgs e)
        {
            Init_ScoreView();
        }


        protected void Search_Click(object sender, ImageClickEventArgs e)
        {
            Init_ScoreView();
        }

        protected void SortOrderSelect_SelectedIndexChanged(object sender, EventArgs e)
        {
            Init_ScoreView();
        }

        protected void Button1_Click(object sender, EventArgs e)
        {
            // PageBox holds "page/rows", so "2/20" means page 2 with 20 rows. Text without a '/'
            // or with non-numbers throws.
            ViewState["pageNum"] = Convert.ToInt32(PageBox.Text.Split('/')[0]);
            ViewState["rowsPerPage"] = Convert.ToInt32(PageBox.Text.Split('/')[1]);
            Init_ScoreView();

        }

        protected void ClassSelect_SelectedIndexChanged(object sender, EventArgs e)
        {
            Init_ScoreView();
        }

        protected void ExamList_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            TableCellCollection cells = e.Row.Cells;

            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                LinkButton viewSheetButton = (e.Row.FindControl("QueryButton")) as LinkButton;
                int sheetId = (int)DataBinder.Eval(e.Row.DataItem, "id");
                // Produces a client click such as queryScores(15,true), because the boolean is
                // lowered to "true".
                viewSheetButton.OnClientClick = "queryScores(" + sheetId.ToString()+","+true.ToString().ToLower() + ")";

                Enum_ScoreLevels? state = (Enum_ScoreLevels?)DataBinder.Eval(e.Row.DataItem, "ScoreLevel");

                if (DataBinder.Eval(e.Row.DataItem, "ExamState") != null)
                {
                    Enum_ExamState state1 = (Enum_ExamState)DataBinder.Eval(e.Row.DataItem, "ExamState");
                    // Exams whose state ranks below OnExamination show "(缺考)" in the fifth cell.
                    // Later states show the score-level description when one is set. Rows without
                    // ExamState keep the bound text.
                    if (state1 < Enum_ExamState.OnExamination)
                    {
                        cells[4].Text = "(缺考)";
                    }
                    else
                    {
                        if (state != null)
                        {
                            cells[4].Text = EnumDescription.ToDescription(state.Value);
                        }
                    }
                }

            }
        }




    }
}
