/*
 * Shows a paged grid of ambiguous details for an exam in one of two modes, set by IamProficient. A
 * proficient user sees only expert-pool rows, with links to process them and a count of their own
 * work; other users see all rows plus the round-one totals. Paging state is kept in ViewState as
 * pageNum and rowsPerPage, shown in PageBox as "page/rows", and read back from there by
 * Button1_Click. Page_Load loads the exam settings through InitField on every request.
 * Page_PreRender then rebinds the grid, so the grid reflects both those settings and any paging
 * change made by the click handler, which runs between the two.
 */
using BELDARIO.Exam.BLL;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace Web.UserControl
{
    public partial class AmbiguousDetailForProficient : System.Web.UI.UserControl
    {
        /// <summary>
        /// Not kept in ViewState, so the host must set it on every request; InitField and the grid
        /// query both read it.
        /// </summary>
        public int ExamID { get; set; }
        public int? Specialist { get; set; }
        private bool _iamProficient;
        /// <summary>
        /// Also held only for the current request; it switches the counts, the query filter and the
        /// process links between the proficient view and the general view.
        /// </summary>
        public bool IamProficient
        {
            get
            {
                return _iamProficient;
            }
            set
            {
                _iamProficient = value;
            }
        }
        /// <summary>
        /// Both settings are loaded by InitField from the exam on each request and read by the row
        /// binder to decide which grid columns to hide.
        /// </summary>
        private int LeastNumberOfJudgersPerASD;
        private bool ProficientIsArbiter;
        private const string HasProcessed = "已处理";

        protected void Page_Load(object sender, EventArgs e)
        {
            // Paging starts at page 1 with 10 rows on the first request; later requests keep
            // whatever ViewState carries.
            if (this.IsPostBack == false)
            {
                ViewState["pageNum"] = 1;           //第几页
                ViewState["rowsPerPage"] = 10;      //每页多少

                // On the first request this bind runs before InitField, so its rows see default
                // settings; the PreRender rebind replaces it after the settings are loaded.
                RenderGridViewAmbiguousDetailList();
            }
            InitField(this.ExamID);
        }

        private void InitField(int ExamID)
        {
            var fields = new string[] { "LeastNumberOfJudgersPerASD", "ProficientIsArbiter" };
            var exam = (new ExamBLL()).Retrieve(ExamID, fields);
            // .Value throws if the exam has no value stored for either setting.
            LeastNumberOfJudgersPerASD = exam.LeastNumberOfJudgersPerASD.Value;
            ProficientIsArbiter = exam.ProficientIsArbiter.Value;


            var busi = new AmbiguousDetailBLL();
            int TotalAmbiguousAfterRound2 = busi.CountJudgedAndHasAmbiguousOfRound2(ExamID);
            LiteralTotalAmbiguousAfterRound2.Text = TotalAmbiguousAfterRound2.ToString();
            // A proficient user sees only their own processed count; others see the round-one
            // total and the processed count across all users.
            if (IamProficient)
            {
                int DonSize = busi.CountJudgedForProficient(ExamID, proficientid: UserState.ID);
                LiteralMyDoneSize.Text = string.Format("，其中我已经处理：{0}", DonSize);
            }
            else
            {
                int TotalAmbiguousAfterRound1 = busi.CountJudgedAndHasAmbiguousOfRound1(ExamID);
                LiteralTotalAmbiguousAfterRound1.Visible = true;
                LiteralTotalAmbiguousAfterRound1.Text = string.Format("一轮后歧义总数：{0}。", TotalAmbiguousAfterRound1);
                int DonSize = busi.CountJudgedForProficient(ExamID);
                LiteralMyDoneSize.Text = string.Format("，其中已经处理：{0}", DonSize);
            }
        }
        protected void Page_PreRender(object sender, EventArgs e)
        {

            RenderGridViewAmbiguousDetailList();
            int PageNum = (int)ViewState["pageNum"];
            int RowsPerPage = (int)ViewState["rowsPerPage"];
            // Writes paging back as "page/rows", e.g. 3/10, which is the format Button1_Click
            // splits on '/'.
            PageBox.Text = PageNum + "/" + RowsPerPage;
        }

        private void RenderGridViewAmbiguousDetailList()
        {
            int PageNum = (int)ViewState["pageNum"];
            // Clamps the requested page using the maxPage stored by the previous bind: 0 or below
            // becomes 1, and 7 with a stored maxPage of 3 becomes 3.
            if (PageNum <= 1)
            {
                ViewState["pageNum"] = 1;
            }
            else if (ViewState["maxPage"] != null && PageNum > (int)ViewState["maxPage"])
            {
                ViewState["pageNum"] = ViewState["maxPage"];
            }
            PageNum = (int)ViewState["pageNum"];

            int RowsPerPage = (int)ViewState["rowsPerPage"];

            Filter_AmbiguousDetails Filter = null;
            // Without IamProficient the filter stays null, so the query is not narrowed.
            if (IamProficient)
            {
                Filter = new Filter_AmbiguousDetails() { IsInExpertPool = true };//专家只能处理专家池里出现的问题
            }


            int TotalSize = 0;
            gridViewAmbiguousDetailList.DataSource = new AmbiguousDetailBLL(UserState.ID).RetrieveAmbiguousDetail(ExamID, PageNum, RowsPerPage, out TotalSize, Filter, "SpecialisticScore");
            gridViewAmbiguousDetailList.DataBind();

            // Ceiling division: 25 rows at 10 per page gives 2 + 1 = 3 pages, 20 rows gives
            // exactly 2, and no rows gives 0.
            int MaxPageIndex = TotalSize / RowsPerPage + (TotalSize % RowsPerPage == 0 ? 0 : 1);
            ViewState["maxPage"] = MaxPageIndex;
            // Passes the page count, the current page and the page size to the client-side
            // ShowPager script after every bind.
            Page.ClientScript.RegisterStartupScript(this.GetType(), "click", "ShowPager(" + MaxPageIndex + "," + PageNum + "," + RowsPerPage + ");", true);
        }

        protected void gridViewAmbiguousDetailList_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                int id = (int)DataBinder.Eval(e.Row.DataItem, "Id");
                double? FinalScore = (double?)DataBinder.Eval(e.Row.DataItem, "FinalScore");
                // UNDONE marks an unfinished final score, which is shown as a text label in that
                // column instead of the number.
                if (FinalScore.HasValue && FinalScore.Value == ExtendForException.UNDONE)
                {
                    e.Row.Cells[13].Text = "未完";
                }

                if (IamProficient)
                {
                    HyperLink hyperLinkProcess = e.Row.FindControl("HyperLinkProcess") as HyperLink;
                    hyperLinkProcess.Visible = true;
                    hyperLinkProcess.NavigateUrl = string.Format("~/JudgeDetail2.aspx?id={0}&ptype={1}&AmbiguousDetailsID={2}", ExamID, (int)BussinessType.ProficientProcessAmbiguousDetails, id);
                    // Any final score other than UNDONE means the row is done, so the link is
                    // disabled and relabelled with HasProcessed.
                    if (FinalScore.HasValue && FinalScore.Value != ExtendForException.UNDONE)
                    {
                        hyperLinkProcess.Enabled = false;
                        hyperLinkProcess.Text = HasProcessed;
                    }
                }

                string AdoptedDiffSource = (string)DataBinder.Eval(e.Row.DataItem, "AdoptedDiffSource");
                if (!string.IsNullOrEmpty(AdoptedDiffSource))
                {
                    // ASCII commas in the source list are shown as full-width commas.
                    e.Row.Cells[11].Text = AdoptedDiffSource.Replace(",", "，");
                }
                Enum_AdoptedCause? AdoptedCause = (Enum_AdoptedCause?)DataBinder.Eval(e.Row.DataItem, "AdoptedCause");
                if (AdoptedCause.HasValue)
                {
                    e.Row.Cells[10].Text = AdoptedCause.ToDescription();
                }
                Enum_AdoptedFinalscoreCause? AdoptedFinalscoreCause = (Enum_AdoptedFinalscoreCause?)DataBinder.Eval(e.Row.DataItem, "AdoptedFinalscoreCause");
                if (AdoptedFinalscoreCause.HasValue)
                {
                    e.Row.Cells[14].Text = AdoptedFinalscoreCause.ToDescription();
                }

                LinkButton btnDetail = e.Row.FindControl("lnkBtnDetail") as LinkButton;
                // The detail button posts back only if the client-side openDetail returns true.
                btnDetail.OnClientClick = "return openDetail(" + id + ");";
            }
            // These checks sit outside the DataRow test, so header and footer cells are hidden too
            // and the columns stay aligned; the Cells.Count guard skips rows with fewer cells.
            if (LeastNumberOfJudgersPerASD == 2)
            {
                if (e.Row.Cells.Count > 4)
                {
                    e.Row.Cells[4].Visible = false;
                }
            }
            // Column 8 is shown only when the exam makes the proficient user an arbiter.
            if (!ProficientIsArbiter)
            {
                if (e.Row.Cells.Count > 8)
                {
                    e.Row.Cells[8].Visible = false;
                }
            }
        }
        protected void Button1_Click(object sender, EventArgs e)
        {
            // Expects PageBox to hold "page/rows"; int.Parse throws if either part is missing or
            // not a number. The new values take effect at the PreRender rebind.
            ViewState["pageNum"] = int.Parse(PageBox.Text.Split('/')[0]);
            ViewState["rowsPerPage"] = int.Parse(PageBox.Text.Split('/')[1]);
        }
    }
}
