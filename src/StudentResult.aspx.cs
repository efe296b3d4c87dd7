/*
 * Shows a paged list of exams for the logged-in user, with paging state kept in ViewState. The
 * user's SN serves as a number in the answer-sheet filter and as the user id passed to
 * JudgeExamBLL.Retrieve. Page_PreInit sends invalid sessions away, and Page_Load seeds page 1 with
 * 10 rows on first load. Init_ScoreView clamps the page, runs the queries, binds ExamList from the
 * JudgeExamBLL result, stores maxPage, and asks the browser to redraw its pager. Every selection
 * and search handler rebuilds the view, and Button1_Click first reads new paging values from
 * PageBox.
 */
using System;
using System.Collections.Generic;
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
    public partial class StudentResult : System.Web.UI.Page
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

                ViewState["rowsPerPage"] = 10;
                ViewState["pageNum"] = 1;
                Init_ScoreView();
            }
        }


        private void Init_ScoreView()
        {
            // Clamps the page to 1..maxPage. maxPage is only written later in this method, so the
            // first call relies on pageNum being 1.
            int pageNum = (int)ViewState["pageNum"];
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
            ExamsList_ContentPanel.Visible = true;

            ScoreBLL scoreBLL = new ScoreBLL(0);
            DataList<AnswerSheet> answerSheetList;

            Filter_AnswerSheet filterExam = new Filter_AnswerSheet();
            // SN is parsed as an integer, so a non-numeric SN throws here. The same value is kept
            // in ViewState["ExamID"].
            filterExam.ExamID = Int32.Parse(UserState.SN);
            ViewState["ExamID"] = filterExam.ExamID;
            ScoreBLL.Enum_Sort sortExam = ScoreBLL.Enum_Sort.AssignTime;

            scoreBLL.Retrieve(filterExam, rowsPerPage, pageNum, sortExam, out answerSheetList);

            List<Classe> classesList;
            scoreBLL.GetClassesFromExamSession(Int32.Parse(UserState.SN), out classesList);

            ExamBLL examBLL = new ExamBLL();
            Exams exam = new Exams();
            JudgeExamBLL judgeExamBLL = new JudgeExamBLL(UserState.ID);
            Filter_Exam filter_Exam = new Filter_Exam();
            string userId = UserState.SN;
            DataList<Exams> examList = new DataList<Exams>();
            // The grid and the page count below both come from this call, which passes the SN
            // string as user id and the current page settings, sorted by end time.
            judgeExamBLL.Retrieve(filter_Exam, rowsPerPage, pageNum, ExamBLL.SortOrder.EndTime, out examList, userId, true);

            ExamList.DataSource = examList.data.rows;
            ExamList.DataBind();

            // Ceiling division: 23 exams at 10 per page gives 2 + 1 = 3 pages, and 0 exams gives
            // 0.
            int maxPage = examList.count / rowsPerPage + (examList.count % rowsPerPage == 0 ? 0 : 1);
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
            // Clears any message in Label1 before the list is rebuilt.
            Label1.Text = "";
            Init_ScoreView();
        }

        protected void ExamList_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                Enum_ExamState? state = (Enum_ExamState?)DataBinder.Eval(e.Row.DataItem, "ExamState");
                if (state != null)
                {
                   

                    // The third cell shows the description of the exam state, looked up by the
                    // enum value's name.
                    e.Row.Cells[2].Text = EnumDescription.GetDescription(typeof(Enum_ExamState), state.Value.ToString());
                }

                Enum_ExamMode? mode = (Enum_ExamMode?)DataBinder.Eval(e.Row.DataItem, "ExamMode");

                if (mode != null)
                {
                    // The fourth cell shows the exam mode's description the same way; rows with a
                    // null mode keep the bound text.
                    e.Row.Cells[3].Text = EnumDescription.GetDescription(typeof(Enum_ExamMode), mode.Value.ToString());
                }
            }
        }




    }
}
