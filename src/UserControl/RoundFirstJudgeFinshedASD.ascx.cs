/*
 * Shows a paged grid of ambiguous details for one judge group of an exam, with the group's
 * ambiguous total and the current user's processed count. ExamID, CurrentJGroupID and
 * IamGroupLeader survive postbacks in ViewState, and each is cached in a field after its first
 * read. A group leader gets a link on each row to process it, which is disabled once the row is
 * done or already reviewed. Paging follows the ViewState, PageBox and PreRender-rebind cycle:
 * Page_Load reads the settings through InitField, Button1_Click changes the page, and
 * Page_PreRender binds the result.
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
    public partial class RoundFirstJudgeFinshedASD : System.Web.UI.UserControl
    {
        /// <summary>
        /// These backing fields act as a per-request cache of ViewState; 0, or null for the leader
        /// flag, means the value has not been read yet.
        /// </summary>
        private int _currentJGroupID;
        private int _examid;
        private bool? _iamGroupLeader;
        const string NoNeedProcessed = "无需处理";
        const string HasProcessed = "已处理";
        private int LeastNumberOfJudgersPerASD;
        private bool ProficientIsArbiter;

        public int CurrentJGroupID
        {
            get
            {
                // A cached value of 0 triggers a ViewState read on each access; Convert.ToInt32
                // turns a missing entry into 0, so an unset group stays 0.
                if (_currentJGroupID == 0)
                {
                    _currentJGroupID = Convert.ToInt32(ViewState["_currentJGroupID"]);
                }
                return _currentJGroupID;
            }
            set
            {
                // Updates the cache and ViewState together so that later postbacks see the value.
                ViewState["_currentJGroupID"] = _currentJGroupID = value;
            }
        }

        public int ExamID
        {
            get
            {
                if (_examid == 0)
                {
                    _examid = Convert.ToInt32(ViewState["_examid"]);
                }
                return _examid;
            }
            set
            {
                ViewState["_examid"] = _examid = value;
            }
        }

        public bool IamGroupLeader
        {
            get
            {
                // A missing ViewState entry means false; the result is cached for the rest of the
                // request.
                if (!_iamGroupLeader.HasValue)
                {
                    if (ViewState["_iamGroupLeader"] != null)
                    {
                        _iamGroupLeader = Convert.ToBoolean(ViewState["_iamGroupLeader"]);
                    }
                    else
                    {
                        _iamGroupLeader = false;
                    }
                }
                return _iamGroupLeader.Value;
            }
            set
            {
                ViewState["_iamGroupLeader"] = _iamGroupLeader = value;
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            if (this.IsPostBack == false)
            {
                // Paging starts at page 1 with 10 rows; later requests keep the ViewState values.
                ViewState["pageNum"] = 1;           //第几页
                ViewState["rowsPerPage"] = 10;      //每页多少

                // This first bind runs before InitField; the PreRender rebind repeats it after the
                // settings are loaded.
                RenderGridViewAmbiguousDetailList();
            }
            InitField(this.ExamID);
        }

        private void InitField(int ExamID)
        {
            var fields = new string[] { "LeastNumberOfJudgersPerASD", "ProficientIsArbiter" };
            var exam = (new ExamBLL()).Retrieve(ExamID, fields);
            LeastNumberOfJudgersPerASD = exam.LeastNumberOfJudgersPerASD.Value;
            ProficientIsArbiter = exam.ProficientIsArbiter.Value;

            var busi = new AmbiguousDetailBLL();
            // Both counts are scoped to the current judge group, and the done count is further
            // limited to the current user.
            int total = busi.CountJudgedButHasAmbiguousForGroups(ExamID, CurrentJGroupID);
            int done = busi.CountJudgedForGroupLeaders(ExamID, CurrentJGroupID, UserState.ID);
            LiteralTotalAmbiguousAfterRound1.Text = total.ToString();
            LiteralMyDoneSize.Text = done.ToString();
        }

        private void RenderGridViewAmbiguousDetailList()
        {
            int PageNum = (int)ViewState["pageNum"];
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

            // Rows are limited to the current group and, by default, to the NoAmbiguousIsNull
            // condition; ticking CheckBoxDisplayAll sets that condition to null so it no longer
            // narrows the list.
            var Filter = new Filter_AmbiguousDetails() { JudgeGroupID = CurrentJGroupID, NoAmbiguousIsNull = true };
            if (CheckBoxDisplayAll.Checked)
            {
                Filter.NoAmbiguousIsNull = null;
            }

            int TotalSize = 0;
            gridViewAmbiguousDetailList.DataSource = new AmbiguousDetailBLL(UserState.ID).RetrieveAmbiguousDetail(ExamID, PageNum, RowsPerPage, out TotalSize, Filter, "ProcessedTime");
            gridViewAmbiguousDetailList.DataBind();
            // Shows the unpaged total that the query returns through TotalSize.
            LiteralTotal.Text = string.Format("（共{0}条记录）", TotalSize);

            // Ceiling division: 31 rows at 10 per page gives 3 + 1 = 4 pages.
            int MaxPageIndex = TotalSize / RowsPerPage + (TotalSize % RowsPerPage == 0 ? 0 : 1);
            ViewState["maxPage"] = MaxPageIndex;
            // Leaders register the script through Page.ClientScript; others go through
            // ScriptManager, which also runs it after an asynchronous partial postback.
            if (IamGroupLeader)
            {
                Page.ClientScript.RegisterStartupScript(this.GetType(), "click", "ShowPager(" + MaxPageIndex + "," + PageNum + "," + RowsPerPage + ");", true);
            }
            else
            {
                ScriptManager.RegisterStartupScript(this, this.GetType(), "click", "ShowPager(" + MaxPageIndex + "," + PageNum + "," + RowsPerPage + ");", true);
            }
        }

        protected void Page_PreRender(object sender, EventArgs e)
        {
            RenderGridViewAmbiguousDetailList();
        }

        protected void gridViewAmbiguousDetailList_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                int id = (int)DataBinder.Eval(e.Row.DataItem, "Id");
                double? FinalScore = (double?)DataBinder.Eval(e.Row.DataItem, "FinalScore");
                if (FinalScore.HasValue && FinalScore.Value == ExtendForException.UNDONE)
                {
                    // Column indexes in this grid are lower than in the proficient view, e.g. 11
                    // instead of 13 for the unfinished label.
                    e.Row.Cells[11].Text = "未完";
                }
                double? FirstReviewScore = (double?)DataBinder.Eval(e.Row.DataItem, "FirstReviewScore");

                if (IamGroupLeader)
                {
                    HyperLink hyperLinkProcess = e.Row.FindControl("HyperLinkProcess") as HyperLink;
                    hyperLinkProcess.Visible = true;
                    hyperLinkProcess.NavigateUrl = string.Format("~/JudgeDetail2.aspx?id={0}&ptype={1}&AmbiguousDetailsID={2}", ExamID, (int)BussinessType.GroupLeaderProcessAmbiguousDetails, id);
                    // A final score other than UNDONE shows NoNeedProcessed; a first-review score
                    // is checked afterwards and overrides that with HasProcessed, so a row that
                    // has both shows HasProcessed.
                    if (FinalScore.HasValue && FinalScore.Value != ExtendForException.UNDONE)
                    {
                        hyperLinkProcess.Enabled = false;
                        hyperLinkProcess.Text = NoNeedProcessed;
                    }
                    if (FirstReviewScore.HasValue)
                    {
                        hyperLinkProcess.Enabled = false;
                        hyperLinkProcess.Text = HasProcessed;
                    }
                }

                string AdoptedDiffSource = (string)DataBinder.Eval(e.Row.DataItem, "AdoptedDiffSource");
                if (!string.IsNullOrEmpty(AdoptedDiffSource))
                {
                    // ASCII commas are shown as full-width commas.
                    e.Row.Cells[10].Text = AdoptedDiffSource.Replace(",", "，");
                }
                Enum_AdoptedCause? AdoptedCause = (Enum_AdoptedCause?)DataBinder.Eval(e.Row.DataItem, "AdoptedCause");
                if (AdoptedCause.HasValue)
                {
                    e.Row.Cells[9].Text = AdoptedCause.ToDescription();
                }

                Enum_AdoptedFinalscoreCause? AdoptedFinalscoreCause = (Enum_AdoptedFinalscoreCause?)DataBinder.Eval(e.Row.DataItem, "AdoptedFinalscoreCause");
                if (AdoptedFinalscoreCause.HasValue)
                {
                    e.Row.Cells[12].Text = AdoptedFinalscoreCause.ToDescription();
                }

                LinkButton btnDetail = e.Row.FindControl("lnkBtnDetail") as LinkButton;
                // The detail button posts back only if openDetail returns true.
                btnDetail.OnClientClick = "return openDetail(" + id + ");";
            }
            // This sits outside the DataRow test, so the header and footer lose the column too; an
            // index error on rows with fewer cells is swallowed.
            if (LeastNumberOfJudgersPerASD == 2)
            {
                try
                {
                    e.Row.Cells[4].Visible = false;
                }
                catch { }
            }
        }

        protected void Button1_Click(object sender, EventArgs e)
        {
            // Expects "page/rows" in PageBox; the change is bound at PreRender.
            ViewState["pageNum"] = int.Parse(PageBox.Text.Split('/')[0]);
            ViewState["rowsPerPage"] = int.Parse(PageBox.Text.Split('/')[1]);
        }
    }
}
