/*
 * Lists the exams the current user may judge, page by page, and starts a judging session for one
 * of them. Page_Load fills ListView1 through Init_ExamsView on the first request. Every filter,
 * sort, search and paging event calls Init_ExamsView again, which reads the page number and page
 * size from ViewState and writes the computed maxPage back there. ListView1_ItemDataBound sets
 * each row's labels, counts and button visibility from the exam data, the user's own task counts
 * from IHasJudgeTask and the user's management rights. A row's start command picks a judge mode if
 * none is saved, then redirects to a judging page or shows an alert.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using BELDARIO.Exam.BLL;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.BLL.Judge.Controller;
using System.Web.Configuration;
using BELDARIO.Exam.Model.Filter;
using DataAdapter;

namespace Web
{
    public partial class JudgeExam_DetailView : System.Web.UI.Page
    {
        /// <summary>
        /// These are created in Page_Init for the current user, so they exist before Page_Load and
        /// before any postback event handler that uses them.
        /// </summary>
        JudgeExamBLL judgeExamBLL;
        ExamBLL examBLL;

        /// <summary>
        /// Holds the exam ids the current user may manage. It is loaded on the first data-bound row
        /// or permission check and then reused for every other row, because the page instance lives
        /// for one request only.
        /// </summary>
        IEnumerable<int> canManageExamIDs;

        /// <summary>
        /// 每抽取到一份试卷，一次性加载的主观题数量
        /// </summary>
        private int maxDetailCountPerJudge = 2;



        protected void Page_PreInit(object sender, EventArgs e)
        {
            // An invalid login ends the response with a script that alerts and opens the login
            // page in the top window.
            if (!UserState.IsValid) { Response.Write("<script>alert('登录已失效，请重新登录!');window.open('/login.htm','_top');</script>"); Response.End(); }
            try
            {
                // The configured value replaces the default of 2 only when it is a positive
                // number. A missing key converts to 0 and keeps 2, and a non-numeric value throws,
                // is swallowed and also keeps 2.
                if (Convert.ToInt32(WebConfigurationManager.AppSettings["maxDetailCountPerJudge"]) > 0)
                {
                    maxDetailCountPerJudge = Convert.ToInt32(WebConfigurationManager.AppSettings["maxDetailCountPerJudge"]);

                }
            }
            catch (Exception)
            {
            }
        }

        protected void Page_Init(object sender, EventArgs e)
        {
            judgeExamBLL = new JudgeExamBLL(UserState.ID);
            examBLL = new ExamBLL(UserState.ID);
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // Paging starts at page 1 with 10 rows. Later postbacks keep whatever Button1_Click or
            // Init_ExamsView stored in ViewState.
            if (!IsPostBack)
            {
                this.ViewState["pageNum"] = 1;//初始化当前页
                this.ViewState["rowsPerPage"] = 10;//初始化每页记录数

                Init_ExamsView();

            }
            // The judging-module access check runs on every request, postbacks included.
            AuthorizationBLL.Authenticate(Enum_AllOperaion.Judge_批阅模块访问, UserState.ID, UserState.CurrentPurviewScope);

        }

        protected void ListView1_ItemCommand(object sender, ListViewCommandEventArgs e)
        {
            // Only the "start" command is handled. Its argument is the exam id bound to the row's
            // start button.
            if (e.CommandName == "start")
            {
                int examid = int.Parse(e.CommandArgument.ToString());

                //检查批阅模式
                Exams exam;
                examBLL.RetrieveDetails(examid, out exam);
                // An exam with no saved judge mode gets one from the system edition: Community
                // uses Proficient, NetWork uses Professional, and any other edition uses
                // AllConvenience. The choice is saved and also written to the loaded exam, so the
                // branch below uses it at once. An AllConvenience exam matches neither branch, and
                // the command then does nothing.
                if (exam.JudgeMode == null)
                {
                    Enum_JudgeMode judgemode = Enum_JudgeMode.AllConvenience;
                    if (SystemInfo.Version == SystemInfo.VersionType.Community)
                    {
                        judgemode = Enum_JudgeMode.Proficient;
                    }
                    else if (SystemInfo.Version == SystemInfo.VersionType.NetWork)
                    {
                        judgemode = Enum_JudgeMode.Professional;
                    }
                    judgeExamBLL.SaveJudgeMode(examid, judgemode);
                    exam.JudgeMode = judgemode;
                }

                //开始行为按模式分工
                if (exam.JudgeMode == Enum_JudgeMode.Proficient)
                {
                    //老批阅
                    List<int> willJudgeSheetIds;
                    int willJudgeAnswerSheetID;
                    judgeExamBLL.StartJudgeExamOnNormal(examid, out willJudgeSheetIds, out willJudgeAnswerSheetID);
                    // StartJudgeExamOnNormal yields a list of sheet ids and a single sheet id, and
                    // exactly one of them must be filled. An empty list with a non-zero id opens
                    // JudgeDetail.aspx for that sheet. A filled list with a zero id opens
                    // JudgeSheet.aspx with the ids joined by GetString. If both are empty or both
                    // are filled, an alert is shown and the popup closes.
                    if (willJudgeSheetIds.Count == 0 & willJudgeAnswerSheetID != 0)
                    {
                        Response.Redirect("JudgeDetail.aspx?sheetid=" + willJudgeAnswerSheetID + "&examid=" + examid);
                    }
                    else if (willJudgeSheetIds.Count != 0 & willJudgeAnswerSheetID == 0)
                    {
                        Response.Redirect("JudgeSheet.aspx?mySheetIds=" + willJudgeSheetIds.GetString() + "&examid=" + examid);
                    }
                    else
                    {
                        ScriptManager.RegisterClientScriptBlock(UpdatePanel1, GetType(), "tipsKey", "alert('没有试卷需要批阅或\\n" + "没有找到阅卷历史记录'" + ");popup_detailView.close()", true);
                    }
                }
                else if (exam.JudgeMode == Enum_JudgeMode.Professional)
                {
                    // Professional mode fetches at most maxDetailCountPerJudge answer details for
                    // this judge per start.
                    List<AnswerDetail> willJudgeDetails;
                    judgeExamBLL.GetWillJudgeAnswerSheetDetailID(examid, maxDetailCountPerJudge, out willJudgeDetails);
                    if (willJudgeDetails.Count > 0)
                    {
                        // The exam id and the JSON of the fetched details reach JudgeDetail.aspx
                        // through Session, not the query string. Redirect with true ends the
                        // response, so nothing after it runs.
                        Session["EXAMID_PROFESSIONAL"] = examid;
                        Session["WILLJUDGE_IDS"] = willJudgeDetails.TransferToJson();
                        Response.Redirect("JudgeDetail.aspx", true);//专业批阅：进入无需返回href
                    }
                    else
                    {
                        ScriptManager.RegisterClientScriptBlock(UpdatePanel1, GetType(), "tipsKey", "alert('当前无答卷（题）需要批阅，请稍后再试');popup_detailView.close();", true);
                    }
                }
            }
        }

        protected void ListView1_ItemDataBound(object sender, ListViewItemEventArgs e)
        {
            // Only data rows are decorated. Header, separator and empty items are skipped by
            // comparing the item type name.
            if (e.Item.ItemType.ToString() == "DataItem")
            {
                Button SetBtn = null;
                Button StartBtn = null;
                Literal tips = null;
                Button Stop = null;

                Button QueryButton = e.Item.FindControl("QueryButton") as Button;
                Button StatisticsButton = e.Item.FindControl("StatisticsButton") as Button;
                Button RejudgeButton = e.Item.FindControl("RejudgeButton") as Button;

                // Each of these four stays null when the row template lacks it, and
                // RenderOperations acts only when all four were found.
                findControlInThisRow(e, ref SetBtn, ref StartBtn, ref tips, ref Stop);//寻找当前行中的控件

                Literal lv_ExamMode = e.Item.FindControl("lv_ExamMode") as Literal;
                Literal lv_StartTime = e.Item.FindControl("lv_StartTime") as Literal;
                Literal lv_EndTime = e.Item.FindControl("lv_EndTime") as Literal;
                Literal lv_JudgeMode = e.Item.FindControl("lv_JudgeMode") as Literal;
                Label lv_JudgeState = e.Item.FindControl("lv_JudgeState") as Label;
                Literal lv_TotalDetailCount = e.Item.FindControl("lv_TotalDetailCount") as Literal;
                Literal lv_JudgedDetailCount = e.Item.FindControl("lv_JudgedDetailCount") as Literal;
                Literal lv_ExamType = e.Item.FindControl("lv_ExamType") as Literal;
                Literal lv_PaperType = e.Item.FindControl("lv_PaperType") as Literal;
                Literal lv_ExamState = e.Item.FindControl("lv_ExamState") as Literal;
                Panel Panel_Processer = e.Item.FindControl("Panel_Processer") as Panel;
                Panel Panel_TotalDetailCount = e.Item.FindControl("Panel_TotalDetailCount") as Panel;
                Panel Panel_JudgedDetailCount = e.Item.FindControl("Panel_JudgedDetailCount") as Panel;
                Panel Panel_JudgingDetailCount = e.Item.FindControl("Panel_JudgingDetailCount") as Panel;
                Literal Literal_JudgingDetailCount = e.Item.FindControl("Literal_JudgingDetailCount") as Literal;
                Literal ltl_myTotal = e.Item.FindControl("ltl_myTotal") as Literal;
                Literal ltl_MyJudged = e.Item.FindControl("ltl_MyJudged") as Literal;
                Literal ltl_MyRemain = e.Item.FindControl("ltl_MyRemain") as Literal;
                Literal ltl_ExpertTask = e.Item.FindControl("ltl_ExpertTask") as Literal;
                Panel Panel_ExpertTask = e.Item.FindControl("Panel_ExpertTask") as Panel;
                Panel Panel_myTotal = e.Item.FindControl("Panel_myTotal") as Panel;
                Panel Panel_MyJudged = e.Item.FindControl("Panel_MyJudged") as Panel;
                Panel Panel_MyRemain = e.Item.FindControl("Panel_MyRemain") as Panel;
                Panel Panel_JudgeMode = e.Item.FindControl("Panel_JudgeMode") as Panel;
                Panel Panel_ForPro = e.Item.FindControl("Panel_ForPro") as Panel;
                Label lbl_ExpertTask = e.Item.FindControl("lbl_ExpertTask") as Label;

                int examid = (int)DataBinder.Eval(e.Item.DataItem, "ID");

                // Tags the expert-task label with a per-exam css class, for example etc_15 for
                // exam 15.
                lbl_ExpertTask.Attributes.Add("class", "etc_" + examid);


                Enum_ExamMode? examMode = (Enum_ExamMode?)DataBinder.Eval(e.Item.DataItem, "ExamMode");
                // If the exam mode cannot be described, the label stays empty and the whole bind
                // does not fail.
                try
                {
                    lv_ExamMode.Text = EnumDescription.ToDescription(examMode);
                }
                catch (Exception)
                {
                }

                // The Community edition shows month, day, hour and minute. Other editions show
                // only month and day.
                if (SystemInfo.Version == SystemInfo.VersionType.Community)
                {
                    lv_StartTime.Text = ((DateTime)DataBinder.Eval(e.Item.DataItem, "ExamStartTime")).ToString("MM月dd日 HH时mm分");//需要显示时、分，所以不采用toshortdatestring
                    lv_EndTime.Text = ((DateTime)DataBinder.Eval(e.Item.DataItem, "ExamEndTime")).ToString("MM月dd日 HH时mm分");

                }
                else
                {
                    lv_StartTime.Text = ((DateTime)DataBinder.Eval(e.Item.DataItem, "ExamStartTime")).ToString("MM月dd日");
                    lv_EndTime.Text = ((DateTime)DataBinder.Eval(e.Item.DataItem, "ExamEndTime")).ToString("MM月dd日");
                }

                Enum_JudgeMode? judgemode = (Enum_JudgeMode?)DataBinder.Eval(e.Item.DataItem, "JudgeMode");
                lv_JudgeMode.Text = EnumDescription.ToDescription(judgemode);
                // An empty judge-mode description is replaced by a red unset marker.
                if (lv_JudgeMode.Text == "")
                {
                    lv_JudgeMode.Text = "<font color='Red'>(未设置)</font>";
                }

                Enum_ExamJudgeState JudgeState = new Enum_ExamJudgeState();
                JudgeState = (Enum_ExamJudgeState)DataBinder.Eval(e.Item.DataItem, "JudgeState");
                lv_JudgeState.Text = EnumDescription.ToDescription(JudgeState);

                // While judging runs (Start), the query, statistics and re-judge buttons and the
                // progress panel are hidden. When paused (Stop), only those buttons are hidden.
                // End keeps the template defaults.
                switch (JudgeState)
                {
                    case Enum_ExamJudgeState.Start:
                        QueryButton.Visible = StatisticsButton.Visible = RejudgeButton.Visible = false;
                        Panel_Processer.Visible = false;
                        break;
                    case Enum_ExamJudgeState.Stop:
                        QueryButton.Visible = StatisticsButton.Visible = RejudgeButton.Visible = false;
                        break;
                    case Enum_ExamJudgeState.End:
                        break;
                    default:
                        break;
                }

                // Fetched once per request and shared with CheckPermision for all rows.
                if (canManageExamIDs == null)
                {
                    canManageExamIDs = new ExamBLL(UserState.ID).RetrieveCanManageExamIdsByUserId(UserState.ID);
                }
                // A user who has neither the special permission to manage judges and their
                // division of work nor management rights on this exam sees no progress panels or
                // result buttons.
                if (!new UserRoleRangeBindInfosBLL().CheckSpecialPermisionOfUser(UserState.ID, Enum_Operations.阅卷用户管理_管理本次考试批阅人员和老师分工, false) && !canManageExamIDs.Contains(examid))
                {

                    Panel_Processer.Visible = false;
                    Panel_TotalDetailCount.Visible = false;
                    Panel_JudgedDetailCount.Visible = false;
                    Panel_JudgingDetailCount.Visible = false;
                    QueryButton.Visible = StatisticsButton.Visible = RejudgeButton.Visible = false;

                }

                lv_PaperType.Text = EnumDescription.ToDescription((Enum_PaperType)DataBinder.Eval(e.Item.DataItem, "PaperType"));

                // RenderOperations runs before CheckPermision. That way a Stop button shown for a
                // paused exam is hidden again for a user who cannot manage the exam.
                RenderOperations(StartBtn, tips, SetBtn, Stop, JudgeState);
                CheckPermision(Stop, SetBtn, examid);

                //单次测试模式下
                int? AnsweredSheetWhichHasAnsweredSubjectDetailCount = (int?)DataBinder.Eval(e.Item.DataItem, "AnsweredSheetWhichHasAnsweredSubjectDetailCount");
                // If the count of answered sheets with subjective answers is known to be zero, the
                // start button is hidden. A null count leaves the button as it is.
                if (AnsweredSheetWhichHasAnsweredSubjectDetailCount != null && AnsweredSheetWhichHasAnsweredSubjectDetailCount.Value == 0)
                {
                    StartBtn.Visible = false;
                }

                int MyTotalDetailCount = 0, MyTotalJgJudgedCount = 0, taskcount = 0;
                // The exam id is read back from the start button's CommandArgument. When the user
                // has no pending task, only Professional exams lose the start button, and other
                // modes keep it.
                if (IHasJudgeTask(Convert.ToInt32(StartBtn.CommandArgument), out MyTotalDetailCount, out MyTotalJgJudgedCount, out taskcount) == false)
                {
                    //更新“开始批阅”按钮可见性
                    if (judgemode == Enum_JudgeMode.Professional)
                    {
                        StartBtn.Visible = false;//任务分工（单次测试）暂隐藏开始按钮
                    }
                }
                // A negative total, the -1 expert marker, shows as 0. If more was judged than the
                // current total, the judged count gets the adjusted-total note. For example, total
                // 10 with 12 judged shows "12（总任务已调整）" and the remaining count shows done, while
                // total 10 with 4 judged shows 6 remaining.
                ltl_myTotal.Text = MyTotalDetailCount < 0 ? "0" : MyTotalDetailCount.ToString();
                ltl_MyJudged.Text = MyTotalJgJudgedCount <= MyTotalDetailCount ? MyTotalJgJudgedCount.ToString() : MyTotalJgJudgedCount.ToString() + "（总任务已调整）";
                ltl_MyRemain.Text = MyTotalDetailCount - MyTotalJgJudgedCount <= 0 ? "（已完成）" : (MyTotalDetailCount - MyTotalJgJudgedCount).ToString();

                //显示专家任务
                int detailJudged = Convert.ToInt32(DataBinder.Eval(e.Item.DataItem, "DetailJudgedCount"));
                int detailTotal = Convert.ToInt32(DataBinder.Eval(e.Item.DataItem, "DetailNeedJudgeCount"));
                // The expert-task panel appears for experts (total -1) or for users allowed into
                // the dispute flow, and only while unjudged details remain. For example, 50 needed
                // and 48 judged leaves 2, so the panel shows taskcount, or a note that there are
                // no disputed items yet when taskcount is 0.
                if (MyTotalDetailCount == -1 || AuthorizationBLL.Authenticate(Enum_AllOperaion.Judge_进入争议流程, UserState.ID, UserState.CurrentPurviewScope))
                {
                    if (detailTotal - detailJudged > 0)
                    {
                        Panel_ExpertTask.Visible = true;
                        ltl_ExpertTask.Text = taskcount > 0 ? taskcount.ToString() : "（目前无争议试题，可稍后刷新）";
                    }
                }

                // Experts have no personal quota, so their total, judged and remaining panels are
                // hidden.
                if (MyTotalDetailCount == -1)//专家状态
                {
                    Panel_MyJudged.Visible = false;
                    Panel_MyRemain.Visible = false;
                    Panel_myTotal.Visible = false;
                }

                // With no details to judge, the count and task panels are hidden and the total
                // shows a red note. For Proficient exams the note is worded as no subjective items
                // to judge.
                if (detailTotal == 0)
                {
                    lv_TotalDetailCount.Text = "<font color='red'>（没有任何答题）</font>";
                    if (judgemode == Enum_JudgeMode.Proficient)
                    {
                        lv_TotalDetailCount.Text = "<font color='red'>（无主观题需要批阅）</font>";
                    }
                    Panel_MyJudged.Visible = false;
                    Panel_MyRemain.Visible = false;
                    Panel_myTotal.Visible = false;
                    Panel_ExpertTask.Visible = false;
                    Panel_JudgedDetailCount.Visible = false;
                    Panel_JudgingDetailCount.Visible = false;
                }

                //非专业批阅模式时隐藏
                if (judgemode != Enum_JudgeMode.Professional)
                {
                    // Hidden whenever the judge mode is not Professional, an unset mode included.
                    Panel_ForPro.Visible = false;
                }

            }
        }

        /// <summary>
        /// Reports whether the current user still has judging work on the exam. CountPerson fills
        /// the user's total and judged counts, and a total of -1 marks an expert. An expert's work
        /// is the DetailIDs count of this exam's ExpertTask entry, taken only when exactly one
        /// entry matches, otherwise 0. A regular judge has work when the total exceeds the judged
        /// count: 20 and 15 gives true, while 20 and 20 gives false.
        /// </summary>
        private bool IHasJudgeTask(int examid, out int MyTotal, out int MyJudgedCount, out int expertTaskCount)
        {
            bool ret = false;
            MyTotal = 0;
            MyJudgedCount = 0;
            expertTaskCount = 0;
            AnswerSheetBLL answerSheetBLL = new AnswerSheetBLL(UserState.ID);
            answerSheetBLL.CountPerson(examid, AnswerSheetBLL.StaticsScope.Mine, ref MyTotal);
            answerSheetBLL.CountPerson(examid, AnswerSheetBLL.StaticsScope.MineJudged, ref MyJudgedCount);
            if (MyTotal == -1)//专家
            {
                var currExpertTask = ProfessionalTaskData.ExpertTask.Where(x => x.ExamID == examid);
                if (currExpertTask.Count() == 1)
                {
                    expertTaskCount = currExpertTask.Single().DetailIDs.Count;
                }
                if (expertTaskCount > 0)
                {
                    ret = true;
                }
            }
            else if (MyTotal > 0 && MyTotal - MyJudgedCount > 0)
            {
                ret = true;
            }
            return ret;
        }

        /// <summary>
        /// 访问控制过滤
        /// </summary>
        /// <param name="Stop"></param>
        /// <param name="SetBtn"></param>
        /// <param name="examid"></param>
        private void CheckPermision(Button Stop, Button SetBtn, int examid)
        {
            // Applies the same rule that hides the progress panels in ListView1_ItemDataBound,
            // here to the stop and settings buttons, using the shared canManageExamIDs cache.
            if (canManageExamIDs == null)
            {
                canManageExamIDs = new ExamBLL(UserState.ID).RetrieveCanManageExamIdsByUserId(UserState.ID);
            }
            if (!new UserRoleRangeBindInfosBLL().CheckSpecialPermisionOfUser(UserState.ID, Enum_Operations.阅卷用户管理_管理本次考试批阅人员和老师分工, false) && !canManageExamIDs.Contains(examid))
            {
                Stop.Visible = false;
                SetBtn.Visible = false;
            }
        }


        /// <summary>
        /// 按批阅状态显示操作按钮
        /// </summary>
        /// <param name="StartBtn"></param>
        /// <param name="tips"></param>
        /// <param name="SetBtn"></param>
        /// <param name="Stop"></param>
        /// <param name="examJudgeState"></param>
        private void RenderOperations(Button StartBtn, Literal tips, Button SetBtn, Button Stop, Enum_ExamJudgeState examJudgeState)
        {
            // Nothing changes unless all four controls were found. A paused exam shows its start
            // and stop buttons and refreshes UpdatePanel1. An ended exam hides the settings button
            // and shows the tips literal. A running exam keeps the template defaults.
            if (StartBtn != null && tips != null && SetBtn != null && Stop != null)
            {
                //如果批阅任务已暂停
                if (examJudgeState == Enum_ExamJudgeState.Stop)
                {
                    StartBtn.Visible = true;
                    Stop.Visible = true;
                    UpdatePanel1.Update();
                }
                //如果批阅任务已结束
                if (examJudgeState == Enum_ExamJudgeState.End)
                {
                    SetBtn.Visible = false;
                    tips.Visible = true;
                }
            }


        }

        /// <summary>
        /// Each ref argument keeps the caller's value, null here, when the row lacks that control
        /// or the control has a different type.
        /// </summary>
        private void findControlInThisRow(ListViewItemEventArgs e, ref Button SetBtn, ref Button StartBtn, ref Literal tips, ref Button Stop)
        {
            //按钮关联设置
            Control setBtnControl = e.Item.FindControl("SetBtn");
            if (setBtnControl != null)
            {
                SetBtn = setBtnControl as Button;
            }

            Control startBtnControl = e.Item.FindControl("StartBtn");
            if (startBtnControl != null)
            {
                StartBtn = startBtnControl as Button;
            }

            Control tipsControl = e.Item.FindControl("tips");
            if (tipsControl != null)
            {
                tips = tipsControl as Literal;
            }

            Control stopBtn = e.Item.FindControl("StopBtn");
            if (stopBtn != null)
            {
                Stop = stopBtn as Button;
            }
        }

        /// <summary>
        /// 初始化试卷列表
        /// </summary>
        private void Init_ExamsView()
        {
            //加载数据
            int PageNumber = (int)this.ViewState["pageNum"];//当前页

            //合法处理
            if (PageNumber <= 1)
            {
                // A page of 1 or less is reset to 1, and a page above the last stored maxPage is
                // clamped to it. For example, page 7 with maxPage 5 loads page 5.
                this.ViewState["pageNum"] = 1;
            }
            else if ((this.ViewState["maxPage"] != null) & (PageNumber > (int)this.ViewState["maxPage"]))
            {
                this.ViewState["pageNum"] = this.ViewState["maxPage"];
            }
            PageNumber = (int)this.ViewState["pageNum"];

            int RowsPerPage = (int)this.ViewState["rowsPerPage"];
            ExamsList_ContentPanel.Visible = true;
            ExamBLL eBLL = new ExamBLL(UserState.ID);

            DataList<Exams> exams;

            Filter_Exam searchConditions = new Filter_Exam();

            //查询的范围限制
            if (!new UserRoleRangeBindInfosBLL().CheckSpecialPermisionOfUser(UserState.ID, Enum_Operations.阅卷用户管理_管理本次考试批阅人员和老师分工, false))
            {
                // Without the special permission, the query is limited to the union of two sets:
                // exams where the user is judge manager, exam manager or creator, and exams where
                // the user is a judger, group leader or expert. With the permission, no id filter
                // is set.
                IEnumerable<int> identityExamIDs = new ExamIdentityUserBindInfosBLL().GetExamIDByPermision(UserState.ID, new Enum_ExamIdentityType[] { Enum_ExamIdentityType.JudgeManager, Enum_ExamIdentityType.ExamManager, Enum_ExamIdentityType.ExamCreator });
                IEnumerable<int> judgerExamIDs = judgeExamBLL.GetExamIDByUserIDAndJudgerType(UserState.ID, new Enum_JudgerType[] { Enum_JudgerType.Judger, Enum_JudgerType.GroupLeader, Enum_JudgerType.Expert });
                searchConditions.IDs = identityExamIDs.Union(judgerExamIDs).Distinct().ToList();
            }

            //查询
            if (JudgeStateSelect.SelectedIndex != 0)
            {
                // The first JudgeStateSelect entry means no state filter. Other values must be
                // Enum_ExamJudgeState names, or Enum.Parse throws.
                searchConditions.JudgeState = (Enum_ExamJudgeState)Enum.Parse(typeof(Enum_ExamJudgeState), JudgeStateSelect.SelectedValue);
            }
            if (SearchKeywords.Text != "")
            {
                searchConditions.ExamNameLike = SearchKeywords.Text;
            }

            // SortOrderSelect values must name ExamBLL.SortOrder members, or Enum.Parse throws.
            ExamBLL.SortOrder sortOrder = (ExamBLL.SortOrder)Enum.Parse(typeof(ExamBLL.SortOrder), SortOrderSelect.SelectedValue);

            judgeExamBLL.Retrieve(searchConditions, RowsPerPage, PageNumber, sortOrder, out exams, "", true);

            {
                // DataBind raises ListView1_ItemDataBound for each row, so all the per-row rules
                // run here.
                ListView1.DataSource = exams.data.rows;
                ListView1.DataBind();
            }

            // maxPage is the ceiling of the exam count over the page size. For example, 23 exams
            // at 10 per page gives 2 + 1 = 3, and 20 exams gives 2. It is stored for the next
            // clamp.
            int maxPage = (exams.count / RowsPerPage) + ((exams.count % RowsPerPage == 0) ? 0 : 1);//最大页数
            this.ViewState["maxPage"] = maxPage;

            UpdatePanel1.Update();
            // The client pager is redrawn after each load with the max page, current page and page
            // size.
            ScriptManager.RegisterStartupScript(UpdatePanel1, GetType(), "click", "ShowPager(" + maxPage + "," + PageNumber + "," + RowsPerPage + ");", true);
        }

        protected void JudgeStateSelect_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Filter, search and sort changes reload from the stored page number, not from page 1,
            // and rely on the clamp above.
            Init_ExamsView();
        }

        protected void Search_Click(object sender, EventArgs e)
        {
            Init_ExamsView();
        }


        protected void SortOrderSelect_SelectedIndexChanged(object sender, EventArgs e)
        {
            Init_ExamsView();
        }



        protected void Button1_Click(object sender, EventArgs e)
        {
            // PageBox holds "page/rowsPerPage" from the client pager, so "3/20" asks for page 3 at
            // 20 rows. Init_ExamsView then clamps the page.
            this.ViewState["pageNum"] = Convert.ToInt32(PageBox.Text.Split('/')[0]);//当前页
            this.ViewState["rowsPerPage"] = Convert.ToInt32(PageBox.Text.Split('/')[1]);//每页记录数
            Init_ExamsView();
        }

        protected void ExamModeSelect_SelectedIndexChanged(object sender, EventArgs e)
        {
            Init_ExamsView();
        }


        protected void ListView1_DataBound(object sender, EventArgs e)
        {

        }
    }
}
