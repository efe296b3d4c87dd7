/*
 * Lets a logged-in teacher set up how one exam is marked, both through a Web Forms page and
 * through a plain-text HTTP handler that answers client calls. The page works out the exam ID in
 * PreLoad. Button and dropdown handlers then write settings through the BLL objects built in Init.
 * PreRender loads a fresh copy of the exam and rebuilds the exam name, the multi-choice
 * partial-score list, the allocation button and the status tips from it, so the page shows what
 * the event handlers just saved. The handler dispatches on the "method" request value and returns
 * "ok", "fail", a status code or a small JSON string. For objective marking it starts a background
 * thread that judges answers and recalculates total scores.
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
using System.Text;
using System.Threading;

/// <summary>
/// 设置判卷模式.
/// </summary>
/// 
/// <remarks>
/// 该页面是为了完成设置指定试卷的判卷模式的功能
/// </remarks>
namespace Web
{
    public partial class JudgeSet : System.Web.UI.Page
    {
        /// <summary>
        /// ID of the exam being configured. It is set in Page_PreLoad and used by every handler and
        /// render step after that, so nothing that needs it may run before PreLoad.
        /// </summary>
        int examid;
        ExamBLL examBLL;
        JudgeExamBLL judgeExamBLL;
        TeacherUserBLL teacherUserBLL;
        AnswerSheetBLL asheetBll;
        AnswerSheetDetailsBLL aDetailBll;
        /// <summary>
        /// Exam entity that GetExamJudgeState loads at the start of Page_PreRender; the Render
        /// methods then read it.
        /// </summary>
        Exams currentExam;
        /// <summary>
        /// A second AnswerSheetDetailsBLL instance beside aDetailBll. This one supplies the
        /// multi-choice full score and runs objective judging.
        /// </summary>
        AnswerSheetDetailsBLL judgeAnswerSheetDetailBLL;

        /// <summary>
        /// 修改时间：在页面被创建前检查用户是否登陆.
        /// </summary>
        protected void Page_PreInit(object sender, EventArgs e)
        {
            // When the session is not valid, a script alerts the user and opens the login page in
            // the top frame. Response.End then stops the request, so no later lifecycle step runs.
            if (!UserState.IsValid)
            {
                Response.Write("<script>alert('登录已失效或无权限，请重新登录!');"
                    + "window.open('/login.htm','_top');</script>");
                Response.End();
            }
        }

        /// <summary>
        /// 页面初始化
        /// </summary>
        /// 
        protected void Page_Init(object sender, EventArgs e)
        {
            // Each BLL object is bound to the current user's ID. The login check in PreInit runs
            // first, so UserState is valid here.
            examBLL = new ExamBLL(UserState.ID);
            asheetBll = new AnswerSheetBLL(UserState.ID);
            aDetailBll = new AnswerSheetDetailsBLL(UserState.ID);
            judgeAnswerSheetDetailBLL = new AnswerSheetDetailsBLL(UserState.ID);
            judgeExamBLL = new JudgeExamBLL(UserState.ID);
            teacherUserBLL = new TeacherUserBLL(UserState.ID);
        }


        /// <summary>
        /// 页面预载入
        /// </summary>
        protected void Page_PreLoad(object sender, EventArgs e)
        {
            // Writes the numeric value of the edition into a hidden field for the client side.
            this.sysVersion.Value = Convert.ToInt32(SystemInfo.Version).ToString();

            //从参数中获取试卷ID
            if (!IsPostBack == true)
            {
                // On first load the query string must carry id as an integer; a missing or
                // non-numeric value makes int.Parse throw. The ID is copied to ViewState because
                // every postback creates a new page instance.
                examid = int.Parse(Request.QueryString["id"]);
                this.ViewState["EXAMID"] = examid;
            }
            else
            {
                if (examid == 0)
                {
                    // In the new instance of a postback the field still has its default of 0 at
                    // this point, so the ID is read back from ViewState.
                    examid = Convert.ToInt32(this.ViewState["EXAMID"]);
                }
            }

            // Passes the resolved ID to the client side of the page.
            EXAMID_HIDDENFIELD.Value = examid.ToString();
        }//End of Page_PreLoad


        /// <summary>
        /// 事件：页面加载完成，像页面添加内容.
        /// 意图：只是用来设置页面界面.
        /// </summary>
        protected void Page_PreRender(object sender, EventArgs e)
        {
            //获取考试判卷状态
            GetExamJudgeState(examid, out currentExam);

            //渲染考试名称标签
            RenderExamname(currentExam);

            //渲染判卷模式.
            RenderJudgeMode(currentExam);

            //渲染多选题为错不得分分值
            RenderMRQNotAllRight(currentExam);

            //渲染开启判断题按钮
            RenderOpenButton(currentExam);

            // PreRender runs after the postback event handlers, so a click on btnAllocate changes
            // the button caption in the same response.
            RenderButtonAllocate(currentExam.Id.Value);

            // In the Professional edition the judger panel is also forced visible here, after
            // every event handler has run.
            if (SystemInfo.Version == SystemInfo.VersionType.Professional)
            {
                SelectJudgerPanel.Visible = true;
            }
        }//End of Page_PreRender

        /// <summary>
        /// 页面载入.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // In the Professional edition the professional-mode panel is hidden on every request.
            if (SystemInfo.Version == SystemInfo.VersionType.Professional)
            {
                //渲染判卷模式.
                Panel_Professional.Visible = false;
            }
            if (!IsPostBack)
            {
                // Only the first load reads the stored judge state. The opened and closed states
                // hide the open-judging panel and show a status text. Any other state leaves the
                // panel as the markup defines it.
                Enum_ExamJudgeState? judgeState = judgeExamBLL.Retrieve(examid).JudgeState;
                if (judgeState != null)
                {
                    switch (judgeState.GetValueOrDefault())
                    {
                        case Enum_ExamJudgeState.OPEN_JUDGE_SUBJECT:
                            Panel_openJudgeObject.Visible = false;
                            Literal1.Text = "已开启";
                            break;
                        case Enum_ExamJudgeState.CLOSE_JUDGE:
                            Panel_openJudgeObject.Visible = false;
                            Literal1.Text = "已关闭";
                            break;

                    }//End of switch
                }//End of if
            }

            // Reset on every request before the event handlers run: Professional stores "2" and
            // General stores "1". rbt_CheckedChanged runs after Load, so it can still replace the
            // value for that response.
            Panel1_judgemode.Visible = false;

            if (SystemInfo.Version == SystemInfo.VersionType.Professional)
            {
                Selected_Judgemode.Value = "2";
            }
            else if (SystemInfo.Version == SystemInfo.VersionType.General)
            {
                Selected_Judgemode.Value = "1";
            }

            SelectJudgerPanel.Visible = true;
        }

        /// <summary>
        /// Changes the caption only when an allocation already exists for the exam; otherwise the
        /// caption from the markup stays.
        /// </summary>
        private void RenderButtonAllocate(int examId)
        {
            if(judgeExamBLL.Allocated(examId))
            {
                this.btnAllocate.Text = "重新分配";
            }
        }
        /// <summary>
        /// 渲染考试名称标签.
        /// </summary>
        /// <param name="exam">考试实体.</param>
        private void RenderExamname(Exams exam)
        {
            if (!currentExam.ExamName.IsNullOrEmpty())
            {
                lbl_ExamName.Text = exam.ExamName;
            }
        }//End of RenderExamname(BELDARIO.Exam.Model.Entity.Exams exam)

        /// <summary>
        /// 渲染判卷模式.
        /// </summary>
        /// <param name="exam">考试实体.</param>
        private void RenderJudgeMode(Exams exam)
        {
        }//End of RenderJudeMode(BELDARIO.Exam.Model.Entity.Exams exam)

        /// <summary>
        /// 渲染多选题答对了.
        /// </summary>
        /// <param name="exam">考试实体.</param>
        private void RenderMRQNotAllRight(Exams exam)
        {
            // The 10.0 start value is replaced by the result from the BLL on the next line.
            double fullScore = 10.0;

            // Full score of the exam's multi-choice questions, requested from the BLL with 1 as
            // the second argument.
            fullScore = judgeAnswerSheetDetailBLL.GetMRQFullScore(examid, 1);

            //The System Value indicates the percentage of full MRQ value
            double rate = Convert.ToDouble(SystemSettingsBLL.GetVolatileValue(SystemSettingsBLL.Enum_Key.MRQ_NOT_FULL_RIGHT, true));

            // Convert.ToInt32 rounds to the nearest integer and sends halves to the even value, so
            // a full score of 4.5 gives 4 and 5.5 gives 6. The list is built from that value minus
            // one.
            int totalpoint = Convert.ToInt32(fullScore);
            List<string> values = (totalpoint - 1).GetListInt().ConvertItemToString();
            // A non-empty list gets a single-space entry appended and is then reversed, so the
            // space becomes the first item. It acts as a blank choice that
            // ddl_MRQOnSelectedIndexChanged ignores. An empty list hides the whole panel.
            if (values.Count != 0)
            {
                values.Add(" ");
                values.Reverse();
                ddl_MRQ.DataSource = values;
            }
            else
            {
                //如果列表里面只有一个空的说明没有设置，不显示
                Panel_MRQ.Visible = false;
            }

            // Binds even when no data source was set above, which leaves the list empty.
            ddl_MRQ.DataBind();
            // Pre-selects the item whose value equals the stored MultiNotAllRightScore, or "0"
            // when none is stored. Nothing is selected if no item has that value. First load and
            // postback take the same steps.
            if (IsPostBack)
            {
                ListItem li0 = ddl_MRQ.Items.FindByValue((exam.MultiNotAllRightScore.HasValue ? exam.MultiNotAllRightScore.GetValueOrDefault() : 0).ToString());
                if (li0 != null)
                {
                    li0.Selected = true;
                }
            }
            else
            {
                ListItem li1 = ddl_MRQ.Items.FindByValue((exam.MultiNotAllRightScore.HasValue ? exam.MultiNotAllRightScore.GetValueOrDefault() : 0).ToString());
                if (li1 != null)
                {
                    li1.Selected = true;
                }
            }
        }//End of RenderMRQAllRight(BELDARIO.Exam.Model.Entity.Exams exam)

        /// <summary>
        /// 渲染判客观题按钮.
        /// </summary>
        /// <param name="exam">考试实体.</param>
        private void RenderOpenButton(Exams exam)
        {
            // A null flag counts as not judging, because comparing a null nullable bool with true
            // gives false.
            if (exam.ObjecttiveIsJudging == true)
            {
                lbl_tip.Text = "已开启";
                PanelTips.Visible = true;
            }
        }//End of RenderOpenButton(BELDARIO.Exam.Model.Entity.Exams exam)

        private void RenderTips(string msg)
        {
            // Reloads the exam and its state. A null or empty message falls back to the
            // description of that state.
            Enum_ExamJudgeState judgeState = GetExamJudgeState(examid, out currentExam);
            if (msg.IsNullOrEmpty())
            {
                msg = judgeState.ToDescription();
            }
            lbl_tip.Text = msg;
        }

        /// <summary>
        /// Handles both radio buttons. It stores the chosen mode's numeric value in the hidden
        /// field, shows the judger panel and saves the mode for the exam at once.
        /// </summary>
        protected void rbt_CheckedChanged(object sender, EventArgs e)
        {
            if (rbt_Normal.Checked)
            {
                Selected_Judgemode.Value = ((int)Enum_JudgeMode.NOT_FOR_PROFESSIONAL).ToString();
                SelectJudgerPanel.Visible = true;
                judgeExamBLL.SetJudgeMode(examid, Enum_JudgeMode.NOT_FOR_PROFESSIONAL);
            }
            else if (rbt_Professional.Checked)
            {
                Selected_Judgemode.Value = ((int)Enum_JudgeMode.FOR_PROFESSIONAL).ToString();
                SelectJudgerPanel.Visible = true;
                judgeExamBLL.SetJudgeMode(examid, Enum_JudgeMode.FOR_PROFESSIONAL);
            }
        }

        /// <summary>
        /// 事件：开启判客观题按钮事件.
        /// </summary>
        protected void OpenBtn_Click(object sender, EventArgs e)
        {
            //线程判卷
            JudgeObjective();
        }

        /// <summary>
        /// 线程判卷.
        /// </summary>
        private void JudgeObjective()
        {
            // Runs inside the postback request. The exam is first flagged as judging objective
            // questions, then the answers are judged, then unanswered items get zero.
            try
            {
                // Only Id and the judging flag are set on this entity before it is passed to
                // Update.
                Exams exam = new Exams
                {
                    Id = examid,
                    ObjecttiveIsJudging = true
                };

                judgeAnswerSheetDetailBLL.Update(exam);
                judgeAnswerSheetDetailBLL.JudgeObjectieves(examid);
                judgeAnswerSheetDetailBLL.SetZeroScoreOnNoAnswer(examid);
            }
            catch (Exception error)
            {
                // If any of those steps fails, the judging flag is cleared again and the error
                // text is shown, HTML-encoded before it goes into the label.
                judgeAnswerSheetDetailBLL.Update(new Exams { Id = examid, ObjecttiveIsJudging = false });
                lbl_tip.Text = "开启失败：" + HttpUtility.HtmlEncode(error.Message);
                PanelTips.Visible = true;
            }
        }

        /// <summary>
        /// 方法名：CheckTeacherHasSelected()
        /// 意图：检查当前方式是否分配了老师.
        /// </summary>
        /// <returns>检查结果描述。</returns>
        private string CheckTeacherHasSelected()
        {
            // Returns an empty string when the judgers for the selected mode are complete;
            // otherwise returns a red HTML fragment naming what is missing. Normal mode needs any
            // judger. Professional mode needs judgers, then at least one SeniorJudger, then at
            // least one JudgerFollower, checked in that order so only the first gap is reported.
            string tip = "";

            if (rbt_Normal.Checked)
            {
                int[] ids;
                if (judgeExamBLL.JudgerHasSeted(examid, out ids) == false)
                {
                    tip = "<font color='red'>(未设置阅卷老师)</font>";
                }
            }
            else if (rbt_Professional.Checked)
            {
                List<JudgerAllocate> lst;

                if (judgeExamBLL.JudgerHasSeted(examid, out lst) == false)
                {
                    tip = "<font color='red'>(未设置阅卷老师)</font>";
                }
                else if (lst.Where(x => x.JudgerType == Enum_JudgerType.SeniorJudger).Count() == 0)
                {
                    tip = "<font color='red'>(未设置专家组老师)</font>";
                }
                else if (lst.Where(x => x.JudgerType == Enum_JudgerType.JudgerFollower).Count() == 0)
                {
                    tip = "<font color='red'>(未设置一阅、二阅老师)</font>";
                }
            }//End of else

            return tip;
        }//End of CheckTeacherHasSelected()

        protected void ddl_MRQOnSelectedIndexChanged(object sender, EventArgs e)
        {
            string value = "";
            value = ddl_MRQ.SelectedValue;

            // The single-space placeholder added in RenderMRQNotAllRight is skipped. Any other
            // value is a number from the list and is saved as the exam's partial score.
            if (value != " ")
            {
                examBLL.SetJudgeSettings(new Exams { Id = examid, MultiNotAllRightScore = int.Parse(value) });
            }
        }

        /// <summary>
        /// 方法名：GetExamJudgeState(int ExamID, out BELDARIO.Exam.Model.Entity.Exams currentExam out )
        /// 意图：返回指定考试的考试判断状态.
        /// </summary>
        /// <param name=“ExamID">要返回判卷状态的考试ID</param>
        /// <param name=“currentExam">返回的考试实体信息</param>
        /// <returns>考试判断状态</returns>
        private Enum_ExamJudgeState GetExamJudgeState(int ExamID, out Exams currentExam)
        {
            // Throws ApplicationException when no exam is found. A stored judge state of null is
            // reported as NOT_READY_JUDGING.
            currentExam = null;
            currentExam = judgeExamBLL.Retrieve(examid);
            if (currentExam == null)
            {
                throw new ApplicationException("指定的考试未找到");
            }

            if (currentExam.JudgeState != null)
            {
                return currentExam.JudgeState.Value;
            }
            return Enum_ExamJudgeState.NOT_READY_JUDGING;
        }//End of GetExamJudgeState(int ExamID, out BELDARIO.Exam.Model.Entity.Exams currentExam out )

        protected void btnAllocate_Click(object sender, EventArgs e)
        {
            // After this, PreRender finds the allocation and relabels the button.
            judgeExamBLL.AutoAllocate(examid);
        }
    }//End of Web.JudgeSet

    /// <summary>
    /// Answers each request with plain text. Because IsReusable is false, each request gets its own
    /// instance, and the instance fields below rely on that.
    /// </summary>
    public class JudgeSetHandler : System.Web.IHttpHandler, System.Web.SessionState.IReadOnlySessionState, System.Web.SessionState.IRequiresSessionState
    {
        /// <summary>
        /// Copied from the request before the background thread starts, because JudgeObjective runs
        /// on that thread and reads these fields rather than the request.
        /// </summary>
        private int ExamID;
        private int UserID;

        public void ProcessRequest(System.Web.HttpContext context)
        {
            context.Response.ContentType = "text/plain";
            // Sent back unchanged when the session is invalid, the method is unknown, or a case
            // fails or has nothing to report.
            string result = "fail";

            //需要检查当前状态是否合法
            if (UserState.IsValid)
            {
                string method = context.Request["method"];
                string examid = context.Request["examid"];
                JudgeExamBLL bll = new JudgeExamBLL(UserState.ID);
                // Convert.ToInt32 turns a missing examid into 0 and throws on non-numeric text.
                int Examid = Convert.ToInt32(examid);

                switch (method)
                {
                    case "threshold":
                        // The client sends a percentage: 15 becomes 0.15 before it is stored as a
                        // system-wide setting.
                        double thresholdValue = Convert.ToDouble(context.Request.Form["thresholdValue"]) / 100;
                        SystemSettingsBLL.SetValue(SystemSettingsBLL.Enum_Key.JUDGE_THRESHOLDRATE, thresholdValue.ToString());
                        result = "ok";
                        break;
                    case "openJudgeObject":
                        try
                        {
                            double AllowMaxDiffRate = Convert.ToDouble(context.Request["AllowMaxDiffRate"]);
                            // Professional edition: makes sure judgers are set, falling back to
                            // SetDefalutJudger with the current user's ID. It then opens
                            // subjective judging with JudgeMode NOT_FOR_PROFESSIONAL.
                            if (SystemInfo.Version == SystemInfo.VersionType.Professional)
                            {
                                if (!bll.JudgerHasSeted(Examid))
                                {
                                    bll.SetDefalutJudger(Examid, UserState.ID);
                                }
                                ExamBLL BLL_Exam = new ExamBLL(UserState.ID);
                                BLL_Exam.Update(new Exams
                                {
                                    Id = Examid,
                                    JudgeMode = Enum_JudgeMode.NOT_FOR_PROFESSIONAL,
                                    JudgeState = Enum_ExamJudgeState.OPEN_JUDGE_SUBJECT
                                });
                            }
                            else if (SystemInfo.Version == SystemInfo.VersionType.General)
                            {
                                ExamBLL BLL_Exam = new ExamBLL(UserState.ID);
                                JudgeManageBLL BLL_JudgeManage = new JudgeManageBLL(UserState.ID);

                                //检查是否存在尚未分配的评卷组
                                if (BLL_JudgeManage.GetUnAllocatedKP(Examid).Count > 0)
                                {
                                    result = "HasUnAllocatedKP";
                                    break;
                                }
                                Exams currentExam = BLL_Exam.Retrieve(Examid, null);
                                if (currentExam.ProficientIsArbiter.HasValue)
                                {
                                    if (currentExam.ProficientIsArbiter.Value && !BLL_JudgeManage.HasSettedProficient(Examid))
                                    {
                                        result = "HasNotProficient";
                                        break;
                                    }
                                }
                                // The client's AllowMaxDiffRate is stored as ThreSholdRate as
                                // sent, without the division by 100 used in the threshold case.
                                BLL_Exam.Update(new Exams
                                {
                                    Id = Examid,
                                    JudgeMode = Enum_JudgeMode.FOR_PROFESSIONAL,
                                    JudgeState = Enum_ExamJudgeState.OPEN_JUDGE_SUBJECT,
                                    ThreSholdRate = AllowMaxDiffRate
                                });
                            }//End of if else
                            result = "ok";
                        }
                        catch (Exception error)
                        {
                            // Errors are logged and the response stays "fail".
                            bll.WriteLog(Enum_AllOperaion.JUDGE, "开启考试ID为" + Examid + "的考试的主观题自动批阅时，发生异常：" + error.Message, true, true);
                        }
                        break;
                    case "SaveJudgers":
                        {
                            // The mode comes from the JudeMode request value. ID lists arrive
                            // comma-separated, such as "3,7,", which becomes [3, 7] once the
                            // trailing comma is trimmed.
                            Enum_JudgeMode jm = (Enum_JudgeMode)Convert.ToInt32(context.Request["JudeMode"]);

                            String Gids = context.Request["generalGroupJuderIDs"];
                            string Eids = "";
                            if (jm == Enum_JudgeMode.FOR_PROFESSIONAL)
                                Eids = context.Request["expertGroupJudgerIDs"];

                            int[] IDs_g = Gids.TrimEnd(',').GetIntList().ToArray();
                            int[] IDs_e = new int[] { };
                            // Expert IDs are read only in FOR_PROFESSIONAL mode, and are ignored
                            // when the client sent text starting with "undefined". An empty ID
                            // list leaves that judger type untouched.
                            if (!Eids.StartsWith("undefined") && Eids.Length > 0 && jm == Enum_JudgeMode.FOR_PROFESSIONAL)
                                IDs_e = Eids.TrimEnd(',').GetIntList().ToArray();

                            if (IDs_g.Count() > 0)
                            {
                                bll.SetJudger(Convert.ToInt32(examid), IDs_g, Enum_JudgerType.JudgerFollower);
                            }

                            if (IDs_e.Count() > 0 && jm == Enum_JudgeMode.FOR_PROFESSIONAL)
                            {
                                bll.SetJudger(Convert.ToInt32(examid), IDs_e, Enum_JudgerType.SeniorJudger);
                            }

                            result = "ok";
                        }
                        break;
                    case "GetObjJudgePercent":
                        {
                            // Builds the JSON by hand with both counts quoted as strings: totals
                            // of 120 and 45 give {"auto_total":"120","auto_done":"45"}.
                            Dictionary<AnswerSheetDetailsBLL.staticsScope, int> percents = new AnswerSheetDetailsBLL(UserState.ID).Retrieve(Examid);
                            StringBuilder json = new StringBuilder();
                            json.Append("{");
                            json.Append("\"auto_total\"");
                            json.Append(":");
                            json.Append("\"" + percents[AnswerSheetDetailsBLL.staticsScope.AUTO_TOTAL] + "\"");
                            json.Append(",");
                            json.Append("\"auto_done\"");
                            json.Append(":");
                            json.Append("\"" + percents[AnswerSheetDetailsBLL.staticsScope.AUTO_DONE] + "\"");
                            json.Append("}");
                            result = json.ToString();
                        }
                        break;
                    case "MRQ_notfullright":
                        {
                            string value = context.Request.Form["mrq_NFR_value"];

                            string analyse = context.Request.Form["analyseNotAllRight"];
                            // The score and analysis settings are saved only when a score value is
                            // posted.
                            if (!string.IsNullOrEmpty(value))
                            {
                                ExamBLL ebll = new ExamBLL(UserState.ID);
                                ebll.SetJudgeSettings(new Exams
                                {
                                    Id = Examid,
                                    MultiNotAllRightScore = Convert.ToInt32(value),
                                    AnalyseNotAllRight = Convert.ToInt32(analyse)
                                });
                            }

                            string isrejudge = context.Request.Form["IsRejudge"];
                            if (!string.IsNullOrEmpty(isrejudge))
                            {
                                // Rejudging runs only when IsRejudge equals "true", ignoring case.
                                if (isrejudge.ToLower() == true.ToString().ToLower())
                                {
                                    AnswerSheetDetailsBLL JudgeAnswerSheetDetailBLL = new AnswerSheetDetailsBLL(UserState.ID);
                                    JudgeAnswerSheetDetailBLL.ReJudgeObject(Examid);
                                }
                            }
                            // Judging then always starts on a background thread, and "ok" is
                            // returned at once, before judging ends. IsBackground means the thread
                            // does not keep the process alive.
                            ExamID = Examid;
                            UserID = UserState.ID;
                            //获取，开启客观题批阅开关
                            //后台执行批阅（开启一个线程）

                            Thread thrd = new Thread(JudgeObjective)
                            {
                                IsBackground = true
                            };
                            thrd.Start();
                            result = "ok";
                        }
                        break;
                    case "getExpertTaskCount":
                        {
                            int count = -1;
                            result = "";
                            if (Examid != 0)
                            {
                                // Returns -1 unless exactly one expert task exists for the exam;
                                // in that case the count of its DetailIDs is returned.
                                var temp = ProfessionalTaskData.ExpertTask.Where(x => x.ExamID == Examid);
                                if (temp.Count() == 1)
                                {
                                    count = temp.Single().DetailIDs.Count;
                                }
                            }
                            result = count.ToString();
                        }
                        break;
                    case "checkKpHasAllAllocated":
                        JudgeManageBLL jm1 = new JudgeManageBLL(UserState.ID);
                        // Returns "ok" only when no marking group is left unallocated; otherwise
                        // the response stays "fail".
                        if (jm1.GetUnAllocatedKP(Examid).Count <= 0)//检查是否有未分配的评卷组
                        {
                            result = "ok";
                        }
                        break;
                    case "checkConfig":
                        // Any logged-in caller gets "ok".
                        result = "ok";
                        break;
                }//End of swith
            }//End of if
            context.Response.Write(result);
        }//End of ProcessRequest

        /// <summary>
        /// Runs on the thread started by MRQ_notfullright, using the copied ExamID and UserID. It
        /// flags the exam as judging, judges objective answers, scores unanswered items as zero,
        /// and then recalculates total scores.
        /// </summary>
        private void JudgeObjective()
        {
            AnswerSheetDetailsBLL JudgeAnswerSheetDetailBLL = new AnswerSheetDetailsBLL(UserID);
            Exams exam = new Exams()
            {
                Id = ExamID,
                ObjecttiveIsJudging = true
            };
            JudgeAnswerSheetDetailBLL.Update(exam);
            JudgeAnswerSheetDetailBLL.JudgeObjectieves(ExamID);
            JudgeAnswerSheetDetailBLL.SetZeroScoreOnNoAnswer(ExamID);

            // Unlike the other BLL objects here, this one is built without a user ID.
            AnswerSheetBLL answerSheetBLL = new AnswerSheetBLL();
            answerSheetBLL.CalculateTotalScore(ExamID);
        }//End of JudgeObjective

        public bool IsReusable
        {
            // Returning false makes ASP.NET create a new handler for each request, so the ExamID
            // and UserID fields are never shared between requests.
            get { return false; }
        }
    }//End of Web.JudgeSetHandler
}//End of Web
