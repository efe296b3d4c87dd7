/*
 * Drives the judging-management detail page for one exam, identified by the id query parameter.
 * Page_Load loads the exam once into currentExam and fills the labels, progress figures, the two
 * partial-credit dropdowns and the three judging-setting dropdowns; PreRender repeats the parts
 * that postback handlers can change. Each setting dropdown writes one field back through ExamBLL
 * when it changes. A client callback (CallServer, then RaiseCallbackEvent, then GetCallbackResult,
 * then ReceiveData) replaces the exam's AS-type identity bindings. Closing judging marks the exam
 * completed, then copies scores and runs analysis on a background task that restores the earlier
 * state if it fails.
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
using BELDARIO.Exam.Model.Filter;
using System.Threading.Tasks;

namespace Web.JudgeManage
{
    public partial class JudgeManageExamDetail : System.Web.UI.Page,ICallbackEventHandler
    {
        /// <summary>
        /// Cache for ExamID; it starts at 0 on every request, so the first read of ExamID refills
        /// it from ViewState.
        /// </summary>
        private int _examID = 0;
        /// <summary>
        /// The setter stores only on the first request; on postbacks and callbacks it is ignored
        /// and the id comes from ViewState, so a changed query string cannot switch exams after the
        /// first load. A missing ViewState entry converts to 0.
        /// </summary>
        protected int ExamID
        {
            get
            {
                if (_examID == 0)
                {
                    _examID = Convert.ToInt32(ViewState["examid"]);
                }
                return _examID;
            }
            set
            {
                if (!IsPostBack)
                {
                    ViewState["examid"] = _examID = value;
                }
            }
        }
        /// <summary>
        /// Panel number from the state query parameter; 0 when it is absent or not an integer,
        /// which makes InitLabel fall back to the exam's judge state.
        /// </summary>
        int requestPanel = 0; // 请求的Panel

        /// <summary>
        /// Loaded once in Page_Load before any setting changes. It stays null when the id is 0,
        /// which PreRender checks, and the close handler uses its state as the one to restore.
        /// </summary>
        private Exams currentExam; // 当前的Exam
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // Convert.ToInt32 of a missing parameter yields 0; a non-numeric id throws and is
                // swallowed by the outer catch, leaving currentExam null.
                ExamID = Convert.ToInt32(Request.QueryString["id"]);

                try
                {//请求的阅卷状态 
                    requestPanel = Convert.ToInt32(Request.QueryString["state"]);
                }
                catch (Exception)
                {
                }
                // The getter runs here, which also fills _examID for InitHyperLink. Returning
                // leaves Page_Load entirely, so the CallServer script below is not registered
                // either.
                if (ExamID == 0)
                {
                    return;
                }
                EXAMID_HIDDENFIELD.Value = ExamID.ToString();
                currentExam = new JudgeExamBLL(UserState.ID).Retrieve(ExamID);
                InitHyperLink();
                InitLabel();
                RenderLabel();
                // Progress failures are swallowed so the rest of the page still renders; labels
                // set before the failing call keep their new values.
                try
                {
                    RenderProgressSumary();
                }
                catch 
                {
                    
                }
                
                RenderMRQNotAllRight();
                RenderAnalyseNotAllRight();
                RenderPanelOpenJudgeObject();

                RenderJudgerManger();
                // These three only change selections on the first request, so a choice posted back
                // by the user is not overwritten by the stored value.
                LeastJudgersIsSetted(currentExam);
                ProficientIsArbitrateHasSetted(currentExam);
                ThreSholdRateHasSetted(currentExam);
                TryDisableSettings(currentExam);
                RenderJudgeStatistics();
            }
            catch (Exception ee)
            {
            }
            if (!IsCallback)
            {
                // CallServer(arg, context) posts arg asynchronously to RaiseCallbackEvent and
                // hands the result string to the page's ReceiveData function.
                String cbReference = ClientScript.GetCallbackEventReference(this, "arg", "ReceiveData", "context", true);
                String callbackScript = "function CallServer(arg,context){" + cbReference + "}";
                ClientScript.RegisterClientScriptBlock(this.GetType(), "callServerKey", callbackScript, true);
            }
        }

        /// <summary>
        /// Runs after postback event handlers, so the manager names and the state label reflect
        /// their updates. InitLabel registers switchPanel under the same key as in Page_Load, and a
        /// duplicate type and key registration is ignored, so the script from Page_Load is the one
        /// emitted.
        /// </summary>
        protected void Page_PreRender(object sender, EventArgs e)
        {
            if (currentExam == null) return; // 缺少考试 id 或查不到这场考试
            RenderJudgerManger();
            LeastJudgersIsSetted(currentExam);
            ProficientIsArbitrateHasSetted(currentExam);
            InitLabel();
        }
        /// <summary>
        /// Each round's count is shown as a share of the round-1 total, rounded to two decimals: 3
        /// of 8 gives "37.5%(3/8)". With a zero total the literals keep their markup text.
        /// </summary>
        private void RenderJudgeStatistics()
        {
            var bll= new AmbiguousDetailBLL();
            int count1= bll.CountJudgedOnRounded1ByExamID(ExamID);
            int count2= bll.CountJudgedOnRounded2ByExamID(ExamID);
            int count3= bll.CountJudgedOnRounded3ByExamID(ExamID);
            int aSDTotal = bll.CountTotalOfRound1(ExamID);
            if (aSDTotal != 0)
            {
                LiteralRounded1.Text = String.Format("{0}%({1}/{2})", Math.Round((count1 * 100.0) / aSDTotal, 2), count1, aSDTotal);
                LiteralRounded2.Text = String.Format("{0}%({1}/{2})", Math.Round((count2 * 100.0) / aSDTotal, 2), count2, aSDTotal);
                LiteralRounded3.Text = String.Format("{0}%({1}/{2})", Math.Round((count3 * 100.0) / aSDTotal, 2), count3, aSDTotal);
            }
        }
        /// <summary>
        /// A stored value of -1 counts as unset and keeps the markup's default item; any other
        /// stored number must match an item value in the list.
        /// </summary>
        private void LeastJudgersIsSetted(Exams exam)
        {
            if (!IsPostBack) {
                if (exam.LeastNumberOfJudgersPerASD != null)
                {
                    if (exam.LeastNumberOfJudgersPerASD.Value.ToString() != "-1")
                    {
                        // Clearing the current selection first keeps exactly one item selected; a
                        // DropDownList with two selected items throws when rendered.
                        DropDownListTotalTimesOnRound1.SelectedItem.Selected = false;
                        DropDownListTotalTimesOnRound1.Items.FindByValue(exam.LeastNumberOfJudgersPerASD.Value.ToString()).Selected = true;
                    }
                }
            }
        }
        private void ProficientIsArbitrateHasSetted(Exams exam)
        {
            if (!IsPostBack) {
                if (exam.ProficientIsArbiter != null)
                {
                    DropDownListProIsArbiter.SelectedItem.Selected = false;
                    // bool.ToString gives "True" or "False", so it is lower-cased to match the
                    // item values.
                    DropDownListProIsArbiter.Items.FindByValue(exam.ProficientIsArbiter.Value.ToString().ToLower()).Selected = true;
                }
            }
        }
        private void ThreSholdRateHasSetted(Exams exam)
        {
            if (!IsPostBack) {
                if (exam.ThreSholdRate != null)
                {
                    // A stored rate that matches no item is ignored, leaving the list with its
                    // selection cleared.
                    try
                    {
                        DropDownListAllowMaxDiffRate.SelectedItem.Selected = false;
                        DropDownListAllowMaxDiffRate.Items.FindByValue(
                            exam.ThreSholdRate.Value.ToString()).Selected = true;
                    }
                    catch (Exception)
                    {
                        
                    }
                }
                else
                {
                    // With no rate stored on the exam, the ObjToSubAlarmRate system setting
                    // supplies the default selection; any parse or lookup failure is ignored.
                    try
                    {
                        var defaultRate = Convert.ToDouble(
                            SystemSettingsBLL.GetStaticValue(SystemSettingsBLL.Enum_Key.ObjToSubAlarmRate));
                        DropDownListAllowMaxDiffRate.SelectedItem.Selected = false;
                        DropDownListAllowMaxDiffRate.Items.FindByValue(defaultRate.ToString()).Selected = true;
                    }
                    catch (Exception)
                    {
                        
                    }
                }
            }
        }
        private void TryDisableSettings(Exams exam)
        {
            // In every judge state other than Judging the three setting lists are disabled.
            if (exam.JudgeState != Enum_ExamJudgeState.Judging)
            {
                DropDownListTotalTimesOnRound1.Enabled = false;
                DropDownListProIsArbiter.Enabled = false;
                DropDownListAllowMaxDiffRate.Enabled = false;
            }
        }
        /// <summary>
        /// 渲染组返回控件
        /// </summary>
        private void RenderJudgerManger()
        {
            // Names of users bound to the exam with identity type AS; a non-empty result switches
            // the link text to 重新设置 ("set again").
            selectedJudgeManagerNames.Text = new ExamIdentityUserBindInfosBLL().GetJudgeManagerNamesByExamID(ExamID,Enum_ExamIdentityType.AS);
            
            if (!selectedJudgeManagerNames.Text.IsNullOrEmpty())
            {
                LiteralSetJudgeManager.Text = "重新设置";
            }
        }
        /// <summary>
        /// 渲染打开的阅卷状态
        /// </summary>
        private void RenderPanelOpenJudgeObject()
        {
            // Judging leaves the panel and Literal1 as in the markup; the opened and completed
            // states hide the panel and show 已开启 or 已关闭.
            switch (currentExam.JudgeState)
            {
                case Enum_ExamJudgeState.Judging:
                    break;
                case Enum_ExamJudgeState.OpenNetAmbiguous:
                    Panel_openJudgeObject.Visible = false;
                    Literal1.Text = "已开启";
                    break;
                case Enum_ExamJudgeState.JudgeCompleted:
                    Panel_openJudgeObject.Visible = false ;
                    Literal1.Text = "已关闭";
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// 绑定映射表
        /// </summary>
        private void RenderMRQNotAllRight()
        {
            double RoundOneFullScore = 10;
            // Convert.ToInt32 rounds the full score halves to even, so 7.5 becomes 8, and
            // GetListInt receives one less than that.
            RoundOneFullScore = new AnswerSheetDetailsBLL(UserState.ID).GetMRQFullScore(ExamID, 1);

            double threSholdRate = Convert.ToDouble(
                SystemSettingsBLL.GetVolatileValue(
                SystemSettingsBLL.Enum_Key.MrqMutlifyTypeAvgRate, true));

            int EachAllRightScore = Convert.ToInt32(RoundOneFullScore);

           List<string> mapList= (BELDARIO.Exam.BLL.ExtendMethod.GetListInt(EachAllRightScore - 1).ConvertItemToString());
            if (mapList.Count > 0)
            {
                // The blank option is appended and the list reversed, so the blank comes first and
                // the other entries follow in reverse order. An empty list hides the whole
                // Panel_MRQ instead, and DataBind still runs with no data source set.
                mapList.Add(" ");
                mapList.Reverse();    
                ddl_MRQ.DataSource = mapList;
            }
            else
            {
                Panel_MRQ.Visible = false;
            }
            // Binding on every request rebuilds the items, so the posted choice is discarded and
            // the selection always comes from MultiNotAllRightScore, with null treated as 0.
            ddl_MRQ.DataBind();
            //设置选中值
            if (IsPostBack)
            {
                var item = ddl_MRQ.Items.FindByValue(  (currentExam.MultiNotAllRightScore ?? 0).ToString());
                if (item != null)
                {
                    
                    item.Selected = true;
                }
            }
            else
            {
                var item = ddl_MRQ.Items.FindByValue(  (currentExam.MultiNotAllRightScore ?? 0).ToString());
                if (item != null)
                {
                    item.Selected = true;
                }
            }
        }
        /// <summary>
        /// 绑定解析框
        /// </summary>
        private void RenderAnalyseNotAllRight()
        {
            // Same construction as RenderMRQNotAllRight but for question type 7 and the
            // AnalyseNotAllRight field; an empty list hides only this dropdown.
            double RoundOneFullScore = 10;
            RoundOneFullScore = new AnswerSheetDetailsBLL(UserState.ID).GetMRQFullScore(ExamID, 7);

            double threSholdRate = Convert.ToDouble(
                SystemSettingsBLL.GetVolatileValue(
                SystemSettingsBLL.Enum_Key.MrqMutlifyTypeAvgRate, true));

            int EachAllRightScore = Convert.ToInt32(RoundOneFullScore);

            List<string> mapList = (BELDARIO.Exam.BLL.ExtendMethod.GetListInt(EachAllRightScore - 1).ConvertItemToString());
            if (mapList.Count > 0)
            {
                mapList.Add(" ");
                mapList.Reverse();
                analyseNAR.DataSource = mapList;
            }
            else
            {
                analyseNAR.Visible = false;
            }
            analyseNAR.DataBind();
            //设置选中值
            if (IsPostBack)
            {
               var item = analyseNAR.Items.FindByValue((currentExam.AnalyseNotAllRight ?? 0).ToString());
                if (item != null)
                
                    item.Selected = true;               
                       
            }
            else
            {
                var item = analyseNAR.Items.FindByValue((currentExam.AnalyseNotAllRight ?? 0).ToString());
                if (item != null)
                    item.Selected = true;
                
                         
            }
        }
        private void InitHyperLink()
        {
                // Reads _examID directly, which is filled only because ExamID was read earlier in
                // Page_Load. Without a default group the link gets explanatory text instead of a
                // target.
                int groupID= new JudgeManageBLL(UserState.ID).GetDefaultGroupIDByExamID(this._examID);
                if (groupID > 0)
                {
                    HyperLink1.NavigateUrl = String.Format("~/JudgeManage/JudgeManageManualProgress.aspx?id={0}&gid={1}", this._examID,groupID);
                }
                else 
                {
                   HyperLink1.Text = "至少包含一个阅卷组才能继续查看";
                }
           
        }
        private void RenderLabel()
        {
            // ObjecttiveIsJudging is nullable; only an explicit true counts as started, while null
            // and false both show the first-start wording.
            lbl_tip.Text = (currentExam.ObjecttiveIsJudging == true) ? "已开启" : "";
            ObjStartBtn.Text = (currentExam.ObjecttiveIsJudging == true) ? "重新开启" : "开启";
        }
        private void RenderProgressSumary()
        {
            JudgeManageBLL bll = new JudgeManageBLL(UserState.ID);

            JudgeProgressSumaryViewModel model= bll.RetrieveProgressSumary(this.ExamID);
            // The comma-separated KpNames are shown one per line.
            this.LabelKpNames.Text =model.KpNames.GetString().Replace(",","<br />");
            LabelJudgeManager.Text = model.UserNameAndRealNames;

            int totalASDByTeacher = model.TotalASDByTeacher;
            int countofjudgers_manual = bll.GetCountOfJudgerOnRounded1(this.ExamID);
            int unAllocatedTaskSize = bll.GetUnAllocatedTaskSize(this.ExamID);
            // Total tasks are questions times round-1 judgers: 50 questions with 3 judgers gives
            // 150. The unassigned-task clause is added only when GetUnAllocatedTaskSize is
            // positive.
            LabelTotalOfASDByTeacher.Text = string.Format("总题数{0}道（总任务{1}个{2}）",  
                totalASDByTeacher,
                totalASDByTeacher * countofjudgers_manual,
                (unAllocatedTaskSize > 0) ? String.Format("，其中{0}个任务未分配", unAllocatedTaskSize) : String.Empty);
            ProgressSumary.judgeProgressSumaryViewModel = model;

                // The three percentages go to the client function RenderGroupProgress after a
                // fixed first argument of 100.
                string scriptstring = "RenderGroupProgress(100," + model.CoundOfJudgingPercent + "," + model.CountOfAmbiguousPercent + "," + model.CoundOfJudgedPercent + ");";
                this.Page.ClientScript.RegisterStartupScript(this.GetType(), "k2", scriptstring, true);
        }
        /// <summary>
        /// 初始化标签
        /// </summary>
        private void InitLabel()
        {
           // Fetches the exam again instead of using currentExam, so when called from PreRender
           // the name and state include updates made by handlers.
           Exams exam= new ExamBLL(UserState.ID).Retrieve(ExamID);
            lbl_ExamName.Text = exam.ExamName;
            lbl_ExamJudgeState.Text = EnumDescription.ToDescription(exam.JudgeState);
            // Panels 1 to 3 requested in the query win; otherwise the panel number is the judge
            // state's integer value minus 3.
            switch (requestPanel)
            {
                case 1:
                case 2:
                case 3:
                    SelectedPanel(requestPanel);
                    break;
                default:
                    SelectedPanel(((int)exam.JudgeState) - 3);
                    break;
            }
        }

        private void SelectedPanel(int state)
        {
            
            // Only the first registration of key k1 in a request is kept.
            String scriptstring = String.Format("switchPanel({0});", state );
          this.Page.ClientScript.RegisterStartupScript(this.GetType(), "k1", scriptstring, true);
        }

        protected void DropDownListProIsArbiter_SelectedIndexChanged(object sender, EventArgs e)
        {
            // A selected value that is not a boolean, such as a blank item, leaves value null.
            // Only Id and ProficientIsArbiter are set on the Exams passed to Update.
            DropDownList drp = sender as DropDownList;
           
            bool? value = null;
            try {
                value = Convert.ToBoolean(drp.SelectedValue.ToLower()); }
            catch (Exception)
            { 
            }
            ExamBLL _bllExam = new ExamBLL();
            Exams exams = new Exams();
            exams.Id = ExamID;
            exams.ProficientIsArbiter = value;
            _bllExam.Update(exams);
        }
        protected void DropDownListTotalTimesOnRound1_SelectedIndexChanged(object sender, EventArgs e)
        {

            // The selected value must be an integer or Convert.ToInt32 throws; only Id and
            // LeastNumberOfJudgersPerASD are set on the update.
            DropDownList drp = sender as DropDownList;

            int val = Convert.ToInt32(drp.SelectedValue);
            ExamBLL _bllExam = new ExamBLL();
            Exams exams = new Exams();
            exams.Id = ExamID;
            exams.LeastNumberOfJudgersPerASD = Convert.ToInt32(drp.SelectedValue);
            _bllExam.Update(exams);
        }
        protected void DropDownListAllowMaxDiffRate_SelectedIndexChanged(object sender, EventArgs e)
        {

            // Same pattern for the maximum difference rate; the selected value must parse as a
            // double.
            DropDownList drp = sender as DropDownList;

            double val = Convert.ToDouble(drp.SelectedValue);

            ExamBLL _bllExam = new ExamBLL();
            Exams exams = new Exams();
            exams.Id = ExamID;
            exams.ThreSholdRate = Convert.ToDouble( drp.SelectedValue);
            _bllExam.Update(exams);
        }
        #region ICallbackEventHandler成员

        /// <summary>
        /// Runs for CallServer requests after Page_Load, so ExamID comes from ViewState. Reply
        /// codes: -1 for an empty argument, -2 when parsing or Reset throws, 100 on success.
        /// </summary>
        public void RaiseCallbackEvent(string eventArgument)
        {
            if (String.IsNullOrEmpty(eventArgument))
            {
                resultCallBack = "-1";
                return;
            }
            try
            {
                // GetIntList parses the argument into the integer list that Reset applies to the
                // exam's AS bindings.
                List<int> items = eventArgument.GetIntList();
                new ExamIdentityUserBindInfosBLL().Reset(items, ExamID, Enum_ExamIdentityType.AS);

            }
            catch (Exception)
            {
                this.resultCallBack = "-2";
                return;
            }


            this.resultCallBack = "100";
        }

        /// <summary>
        /// GetCallbackResult returns this to the client's ReceiveData; "0" appears only if
        /// RaiseCallbackEvent never set it.
        /// </summary>
        string resultCallBack = "0";
        public string GetCallbackResult()
        {
            return resultCallBack;
        }

        #endregion

        public void ImageButtonCloseJudge_Click(object sender, EventArgs e)
        {
            ExamBLL bllExam = new ExamBLL();
            Exams exams = new Exams();

            exams.Id = this.ExamID;
            // The completed state is written synchronously, before the background work starts.
            exams.JudgeState = Enum_ExamJudgeState.JudgeCompleted;

            // Scores are then copied and analysed on a background task that is not awaited; only
            // if Analysis throws does the continuation write back currentExam.JudgeState, the
            // state loaded before this update.
            bllExam.UpdateExamInfo(exams);

            // 成绩没有复制成功时，考试回到关闭前的批阅状态
            Task.Factory.StartNew(this.Analysis).ContinueWith(t => bllExam.UpdateExamInfo(new Exams { Id = this.ExamID, JudgeState = currentExam.JudgeState }), TaskContinuationOptions.OnlyOnFaulted);

            // Registered immediately, without waiting for the background task to finish.
            ClientScript.RegisterStartupScript(this.GetType(), "k3", String.Concat("reloadToState3(", this.ExamID.ToString(), ");"), true);

        }

        /// <summary>
        /// CopyScore runs before ScoreAnalysis.Analysis; an exception in either faults the task and
        /// triggers the state rollback.
        /// </summary>
        private void Analysis()
        {
          new AnswerSheetBLL().CopyScore(ExamID);


            ScoreAnalysis.Analysis(ExamID);

        }

    }
}
