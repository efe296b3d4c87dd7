/*
 * A Web Forms page that lists exams in a paged, filterable and sortable grid and lets the user
 * start judging one of them. Page_PreInit rejects an invalid login and reads a per-judge limit
 * from configuration. Page_Init builds the BLL objects, and Page_Load fills the grid on the first
 * request only. Init_ExamsView keeps paging state in ViewState (pageNum, rowsPerPage, maxPage) and
 * is called again by every filter, sort and refresh event. Each bound row is styled by the Render
 * helpers, and GridView1_RowCommand sends the user to another page according to the exam's judge
 * mode.
 */
using BELDARIO.Exam.BLL;
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.Configuration;
using System.Drawing;
using BELDARIO.Exam.Model.Entity;
using DataAdapter;
using BELDARIO.Exam.Model.Filter;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.BLL.Judge.Controller;

namespace Web
{
    public partial class JudgeExam : System.Web.UI.Page
    {

        #region 字段

        private JudgeExamBLL judgeExamBLL;

        /// <summary>
        /// Defaults to 2 and is replaced in Page_PreInit when the appSettings key is present. It is
        /// passed as the count argument of GetWillJudgeAnswerSheetDetailID in Mix mode.
        /// </summary>
        private int maxDetailCountPerJudge = 2;//每个试卷总分批阅项。

        private ExamBLL examBLL;

        #endregion

        #region 事件

        protected void Page_PreInit(object sender, EventArgs e)
        {
            if (!UserState.IsValid)
            {
                Response.Write("<script>alert('登录已失效，请重新登录!');window.open('/login.htm','_top');</script>");
                // Response.End stops the request here, so Init and Load never run for a user whose
                // login state is invalid.
                Response.End();
            }

            // A missing key keeps the default. A value that Convert.ToInt32 cannot parse throws,
            // and the empty catch keeps the default as well.
            try
            {
                string setting = WebConfigurationManager.AppSettings["maxDetailCountPerJudge"];
                if (setting != null)
                {
                    maxDetailCountPerJudge = Convert.ToInt32(setting);
                }
            }
            catch (Exception) { }
        }

        protected void Page_Init(object sender, EventArgs e)
        {
            // Both BLL objects are built for the current user in Init, so they exist before Load
            // and before postback events such as RowCommand use them.
            judgeExamBLL = new JudgeExamBLL(UserState.ID);
            examBLL = new ExamBLL(UserState.ID);
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                // Paging state is seeded only on the first request. Later postbacks reuse it, or
                // Button1_Click overwrites it from PageBox.
                ViewState["pageNum"] = 1;
                ViewState["rowsPerPage"] = 10;

                Init_ExamsView();
            }

            // This check runs on every request, so the score query panel is hidden on postbacks as
            // well as on the first load.
            if (!AuthorizationBLL.Authenticate(Enum_AllOperaion.ExamLog_BrowseLog, UserState.ID, UserState.CurrentPurviewScope))
            {
                ScoreQry_Panel.Visible = false;
            }
        }

        /// <summary>
        /// 设置或开始
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void GridView1_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            if (e.CommandName == "start")
            {
                // CommandArgument carries the exam id. int.Parse throws if it is not numeric.
                int examid = int.Parse(e.CommandArgument.ToString());
                Exams exams;
                examBLL.RetrieveDetails(examid, out exams);
                if (exams.JudgeMode == Enum_JudgeMode.ByHand)
                {
                    List<int> noAnsweredDirctorySheet;
                    int mySheetid;
                    judgeExamBLL.StartJudgeExamOnNormal(examid, out noAnsweredDirctorySheet, out mySheetid);
                    // Three outcomes are possible. With an empty list and a non-zero sheet id, for
                    // example sheet 5, the user goes to JudgeDetail.aspx?sheetid=5. With a
                    // non-empty list and sheet id 0, the list goes to JudgeSheet.aspx. Any other
                    // combination, both set or neither, falls to the detail view.
                    if (noAnsweredDirctorySheet.Count == 0 & mySheetid != 0)
                    {
                        Response.Redirect("JudgeDetail.aspx?sheetid=" + mySheetid.ToString() + "&examid=" + examid.ToString());
                    }
                    else if (noAnsweredDirctorySheet.Count != 0 & mySheetid == 0)
                    {
                        Response.Redirect("JudgeSheet.aspx?mySheetIds=" + noAnsweredDirctorySheet.GetString() + "&examid=" + examid.ToString());
                    }
                    else//当前无可批阅答卷
                    {
                        Response.Redirect("JudgeExam_DetailView.aspx");
                    }
                }
                else if (exams.JudgeMode == Enum_JudgeMode.Mix)
                {
                    List<AnswerDetail> WillJudgeDetails;
                    judgeExamBLL.GetWillJudgeAnswerSheetDetailID(examid, maxDetailCountPerJudge, out WillJudgeDetails);
                    if (WillJudgeDetails.Count > 0)
                    {
                        // The exam id and the JSON list of details are handed to JudgeDetail.aspx
                        // through Session, because this redirect carries no query string.
                        Session["EXAMID_PROFESSIONAL"] = examid;
                        Session["WILLJUDGE_IDS"] = WillJudgeDetails.TransferToJson();
                        Response.Redirect("JudgeDetail.aspx");
                    }
                    else
                    {
                        // Shows the alert and reloads the top window, so the user sees a refreshed
                        // list.
                        ScriptManager.RegisterClientScriptBlock(UpdatePanel1, this.GetType(), "tipsKey", "alert('当前无答卷（题）需要批阅，请稍后再试');window.top.location.reload();", true);
                    }
                }
                // Response.Redirect ends the response, so this line runs only when no redirect
                // happened. It keeps the grid header rendered as a thead after the partial update.
                GridView1.HeaderRow.TableSection = TableRowSection.TableHeader;

            }
        }

        protected void GridView1_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                LinkButton SetBtn = null, StartBtn = null;
                Literal tips = null;
                LinkButton Stop = null;

                Enum_ExamJudgeState examJudgeState = Enum_ExamJudgeState.None;
                Enum_JudgeMode judgeMode = default(Enum_JudgeMode);

                // The order of these calls matters. RenderJudgeMode yields the judge mode that
                // RenderTask uses, RenderExamJudgeState yields the state that RenderOperations
                // uses, and CheckPermision runs last so it can hide buttons that RenderOperations
                // showed. The cell indexes 1 to 6 must match the grid's column layout.
                findControlInThisRow(e, ref SetBtn, ref StartBtn, ref tips, ref Stop);
                RenderExamName(1, e);
                RenderExamMode(2, e);
                RenderJudgeMode(3, e, out judgeMode);
                RenderTask(new int[] { 4, 5 }, e, judgeMode);
                RenderExamJudgeState(6, e, out examJudgeState);
                RenderOperations(StartBtn, tips, SetBtn, Stop, examJudgeState);
                CheckPermision(Stop, SetBtn);


                int? count = (int?)DataBinder.Eval(e.Row.DataItem, "AnsweredSheetWhichHasAnsweredSubjectDetailCount");
                // The start button is hidden only when the count is known to be zero. A null count
                // leaves it as the earlier steps set it.
                if (count.HasValue && count.Value == 0)
                {
                    StartBtn.Visible = false;
                }
            }
        }

        #endregion

        #region Render
        private void RenderExamName(int index, GridViewRowEventArgs e)
        {
            String ExamName = (string)DataBinder.Eval(e.Row.DataItem, "ExamName");
            // The name is shortened to 24 characters before it is HTML-encoded, so an encoded
            // entity is never cut in half.
            e.Row.Cells[index].Text = HttpUtility.HtmlEncode(ExamName.SubStringThenAppendEllipsis(24));
        }

        /// <summary>
        /// judgeMode 为 Mix 时启用
        /// </summary>
        /// <param name="indexs"></param>
        /// <param name="e"></param>
        /// <param name="judgeMode"></param>
        private void RenderTask(int[] indexs, GridViewRowEventArgs e, Enum_JudgeMode judgeMode)
        {
            // In Mix mode the two task cells are replaced with a red dash. In other modes the
            // bound text stays.
            if (judgeMode == Enum_JudgeMode.Mix)
            {
                foreach (int possibleIndex in indexs)
                {
                    e.Row.Cells[possibleIndex].ForeColor = Color.Red;
                    e.Row.Cells[possibleIndex].Text = "-";
                }
            }
        }

        private void CheckPermision(LinkButton Stop, LinkButton SetBtn)
        {
            // Without the stop-exam permission, both Stop and Set are hidden, even if
            // RenderOperations made them visible.
            if (!AuthorizationBLL.Authenticate(Enum_AllOperaion.ExamJudge_StopExam, UserState.ID))
            {
                Stop.Visible = false;
                SetBtn.Visible = false;
            }
        }


        /// <summary>
        /// mode 为空时，显示("未设置")
        /// </summary>
        /// <param name="index"></param>
        /// <param name="e"></param>
        /// <param name="judgeMode"></param>
        private void RenderJudgeMode(int index, GridViewRowEventArgs e, out Enum_JudgeMode judgeMode)
        {
            judgeMode = default(Enum_JudgeMode);

            Enum_JudgeMode? mode = (Enum_JudgeMode?)DataBinder.Eval(e.Row.DataItem, "JudgeMode");
            // When the mode is null the cell shows the "not set" text in red, and judgeMode is
            // left at its default value.
            if (mode.HasValue)
            {
                e.Row.Cells[index].Text = EnumDescription.GetDescription(typeof(Enum_JudgeMode), mode.Value.ToString());
                judgeMode = mode.Value;
            }
            else
            {
                e.Row.Cells[index].Text = "(未设置)";
                e.Row.Cells[index].ForeColor = System.Drawing.Color.Red;
            }
        }

        private void RenderOperations(LinkButton StartBtn, Literal tips, LinkButton SetBtn, LinkButton Stop, Enum_ExamJudgeState examJudgeState)
        {
            // Nothing changes unless all four controls were found in the row.
            if (StartBtn != null && tips != null && SetBtn != null && Stop != null)
            {
                // While judging is under way, Start and Stop are shown and the UpdatePanel is
                // refreshed. When judging has finished, Set is hidden and the tips literal is
                // shown. Any other state keeps the markup defaults.
                if (examJudgeState == Enum_ExamJudgeState.JudgeUnderWay)
                {
                    StartBtn.Visible = true;
                    Stop.Visible = true;
                    UpdatePanel1.Update();
                }

                else if (examJudgeState == Enum_ExamJudgeState.JudgeFinished)
                {
                    SetBtn.Visible = false;
                    tips.Visible = true;
                }
                                
            }
        }

        private void RenderExamJudgeState(int index, GridViewRowEventArgs e, out Enum_ExamJudgeState examJudgeState)
        {
            examJudgeState = Enum_ExamJudgeState.None;
            Enum_ExamJudgeState? state = (Enum_ExamJudgeState?)DataBinder.Eval(e.Row.DataItem, "JudgeState");
            if (state.HasValue)
            {
                e.Row.Cells[index].Text = EnumDescription.GetDescription(typeof(Enum_ExamJudgeState), state.Value.ToString());
                // Every state other than JudgeUnderWay is shown in red. A null state keeps the
                // bound cell text and reports None.
                if (state.Value != Enum_ExamJudgeState.JudgeUnderWay)
                {
                    e.Row.Cells[index].ForeColor = System.Drawing.Color.Red;
                }
                examJudgeState = state.Value;
            }
        }


        private void RenderExamMode(int index, GridViewRowEventArgs e)
        {
            Enum_ExamMode? mode = (Enum_ExamMode?)DataBinder.Eval(e.Row.DataItem, "ExamMode");
            if (mode.HasValue)
            {
                e.Row.Cells[index].Text = EnumDescription.GetDescription(typeof(Enum_ExamMode), mode.Value.ToString());
            }
            else
            {
                e.Row.Cells[index].Text = "-";
            }
        }

        private void findControlInThisRow(GridViewRowEventArgs e, ref LinkButton SetBtn, ref LinkButton StartBtn, ref Literal tips, ref LinkButton Stop)
        {
            // Each reference is assigned only when the control exists. A control of the wrong type
            // becomes null through the as cast, and a missing one leaves the ref value unchanged.
            Control setBtnControl = e.Row.FindControl("SetBtn");
            if (setBtnControl != null)
            {
                SetBtn = setBtnControl as LinkButton;
            }

            Control startBtnControl = e.Row.FindControl("StartBtn");
            if (startBtnControl != null)
            {
                StartBtn = startBtnControl as LinkButton;
            }

            Control tipsControl = e.Row.FindControl("tips");
            if (tipsControl != null)
            {
                tips = tipsControl as Literal;
            }

            Control stopBtn = e.Row.FindControl("StopBtn");
            if (stopBtn != null)
            {
                Stop = stopBtn as LinkButton;
            }
        }

        #endregion

        #region 方法

        private void Init_ExamsView()
        {
            int rowsPerPage;
            int pageNum;
            pageNum = (int)ViewState["pageNum"];
            // The page number is clamped to the range 1 to maxPage. maxPage comes from the
            // previous query, so a filter or sort change keeps the current page unless that page
            // is now past the end.
            if (pageNum <= 1)
            {
                ViewState["pageNum"] = 1;
            }
            else
            {
                if (ViewState["maxPage"] != null & pageNum > (int)ViewState["maxPage"])
                {
                    ViewState["pageNum"] = ViewState["maxPage"];
                }
            }

            pageNum = (int)ViewState["pageNum"];
            rowsPerPage = (int)ViewState["rowsPerPage"];

            ExamsList_ContentPanel.Visible = true;


            ExamBLL eb = new ExamBLL(UserState.ID);

            DataList<Exams> exams;

            Filter_Exam filter_Exam = new Filter_Exam();

            // Index 0 of the dropdown means no state filter is applied.
            if (JudgeStateSelect.SelectedIndex != 0)
            {
                filter_Exam.JudgeState = (Enum_ExamJudgeState)Enum.Parse(typeof(Enum_ExamJudgeState), this.JudgeStateSelect.SelectedValue);
            }

            if (SearchKeywords.Text != "")
            {
                filter_Exam.ExamNameLike = SearchKeywords.Text;
            }
            // The dropdown value must be the name of a SortOrder member, or Enum.Parse throws.
            ExamBLL.SortOrder sortOrder = (ExamBLL.SortOrder)Enum.Parse(typeof(ExamBLL.SortOrder), SortOrderSelect.SelectedValue);


            judgeExamBLL.Retrieve(filter_Exam, rowsPerPage, pageNum, sortOrder, out exams, "", true);
            GridView1.DataSource = exams.data.rows;
            GridView1.DataBind();

            // Ceiling division. For example, 25 rows at 10 per page gives 2 + 1 = 3 pages, 20 rows
            // gives 2, and 0 rows gives 0.
            int maxPage = exams.count / rowsPerPage + (exams.count % rowsPerPage == 0 ? 0 : 1);
            ViewState["maxPage"] = maxPage;

            UpdatePanel1.Update();
            // Sends the page count, the current page and the page size to the client-side
            // ShowPager function, which runs after the partial update.
            ScriptManager.RegisterStartupScript(UpdatePanel1, this.GetType(), "click", "ShowPager(" + maxPage + "," + pageNum + "," + rowsPerPage + ");", true);
        }

        #endregion

        #region combox状态改变true

        protected void JudgeStateSelect_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Requeries with the new state filter, keeping the current page number.
            Init_ExamsView();
        }

        #endregion

        #region 时间

        protected void Search_Click(object sender, EventArgs e)
        {
            // Requeries with the current keyword text, keeping the current page number.
            Init_ExamsView();
        }

        #endregion

        #region 排序方式改变后

        protected void SortOrderSelect_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Requeries with the new sort order, keeping the current page number.
            Init_ExamsView();
        }
        #endregion

        #region 刷新按钮面板中刷新按钮点击事件

        protected void Button1_Click(object sender, EventArgs e)
        {
            // PageBox is expected to hold "page/rows". For example, "3/20" sets page 3 and 20 rows
            // per page, and Init_ExamsView then clamps the page. Text without a slash or with
            // non-numeric parts throws.
            ViewState["pageNum"] = Convert.ToInt32(PageBox.Text.Split('/')[0]);
            ViewState["rowsPerPage"] = Convert.ToInt32(PageBox.Text.Split('/')[1]);
            Init_ExamsView();
        }
        #endregion

        protected void ExamModeSelect_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Requeries with the current filters; the exam mode value itself is not read by
            // Init_ExamsView.
            Init_ExamsView();
        }
        protected void GridView1_DataBound(object sender, EventArgs e)
        {
            GridView gv = sender as GridView;

            // The header section is set to thead only when the grid has rows.
            if (gv.Rows.Count > 0)
            {//控制表头显示
                gv.HeaderRow.TableSection = TableRowSection.TableHeader;
            }
        }
    }
}
