/*
 * Code-behind for a grading page that shows student answers one item per row and saves a score
 * whenever a row's score dropdown changes. It runs in one of two modes: single-sheet mode when a
 * sheetid is in the query string, or batch mode driven by a JSON list of AnswerDetail entries in
 * Session["WILLJUDGE_IDS"]. On the first GET, PreLoad resolves examid and sheetid and stores them
 * in ViewState, and Load binds the DataList and the progress labels. ItemDataBound renders each
 * row and appends its ID, judge mode and judge times to three hidden fields, whose trailing commas
 * PreRender trims. On postbacks the mode, IDs and batch list come back from ViewState, and the
 * "next" link either redirects to the next sheet or stores the next batch in Session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using BELDARIO.Exam.BLL;
using Web;
using System.Data;
using System.IO;
using BELDARIO.Exam.BLL.Judge.Controller;
using System.Dynamic;
using DataAdapter;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model.Entity;
using System.Web.Configuration;

namespace Web
{
    public partial class JudgeDetail : System.Web.UI.Page
    {
        /// <summary>
        /// 一次批阅的试题数量
        /// </summary>
        private int maxDetailCountPerJudge = 2;

        /// <summary>
        /// A new page instance is created for every request, so these fields start empty each time;
        /// Page_PreLoad refills them from the query string or Session on the first GET and from
        /// ViewState on postbacks.
        /// </summary>
        private string examid = "";
        private string sheetid = "";
        /// <summary>
        /// Created in Page_Init for the current user, so every later event handler in the page can
        /// use them.
        /// </summary>
        private BELDARIO.Exam.BLL.JudgeExamBLL judgeExamBLL;
        private BELDARIO.Exam.BLL.AnswerSheetDetailsBLL answerSheetDetailsBLL;
        private BELDARIO.Exam.BLL.AnswerSheetBLL answerSheetBLL;

        /// <summary>
        /// Replaces the default of 2 only with a positive value. A missing key gives
        /// Convert.ToInt32(null) = 0 and keeps the default, and a non-numeric value throws
        /// FormatException, which the empty catch ignores.
        /// </summary>
        protected void Page_PreInit(object sender, EventArgs e)
        {
            try
            {
                if (Convert.ToInt32(WebConfigurationManager.AppSettings["maxDetailCountPerJudge"]) > 0)
                {
                    maxDetailCountPerJudge = Convert.ToInt32(WebConfigurationManager.AppSettings["maxDetailCountPerJudge"]);
                }
            }
            catch (Exception) { }
        }
        protected void Page_Init(object sender, EventArgs e)
        {
            judgeExamBLL = new BELDARIO.Exam.BLL.JudgeExamBLL(UserState.ID);
            answerSheetDetailsBLL = new BELDARIO.Exam.BLL.AnswerSheetDetailsBLL(UserState.ID);
            answerSheetBLL = new AnswerSheetBLL(UserState.ID);
        }

       /// <summary>
       /// Must run before Page_Load, because Init_DetailsView and RenderProgress read examid and
       /// sheetid.
       /// </summary>
       protected void Page_PreLoad(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                // The query string wins; the Session value is the fallback when the query string
                // has no examid.
                if (!BELDARIO.Exam.BLL.ExtendMethod.IsNullOrEmpty(Request.QueryString["examid"]))
                {
                    examid = Request.QueryString["examid"];
                }
                else if (BELDARIO.Exam.BLL.ExtendMethod.IsNullOrEmpty(Request.QueryString["examid"]) && Session["EXAMID_PROFESSIONAL"] != null)
                {
                    examid = Session["EXAMID_PROFESSIONAL"].ToString();
                }

                // Saved even when empty, so that postbacks can restore the value; the instance
                // field would otherwise be lost between requests.
                this.ViewState["EXAMID"] = examid;

                sheetid = Request.QueryString["sheetid"];
                this.ViewState["SHEETID"] = sheetid;

                // A direct link with CommandName=GETACTUALANSWER streams the answer file.
                // OutPutFile ends the response when the answer has bytes; when it has none, the
                // return only leaves PreLoad and the page then loads as usual.
                if (!string.IsNullOrEmpty(Request.QueryString["CommandArgument"]) && Request.QueryString["CommandName"] == "GETACTUALANSWER")
                {
                    this.ExecOutputFile(int.Parse(Request.QueryString["CommandArgument"]));
                    return;
                }
            }
            else // post back
            {
                if (BELDARIO.Exam.BLL.ExtendMethod.IsNullOrEmpty(examid))
                {
                    examid = Convert.ToString(this.ViewState["EXAMID"]);
                }

                if (BELDARIO.Exam.BLL.ExtendMethod.IsNullOrEmpty(sheetid))
                {
                    sheetid = Convert.ToString(this.ViewState["SHEETID"]);
                }
            }

        }

        /// <summary>
        /// Rows are bound only on the first GET. On postbacks the DataList rebuilds its items from
        /// ViewState, so ItemDataBound does not run again and the hidden lists keep their posted
        /// values.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                this.Init_DetailsView();
                RenderRemainder();
            }
        }
        /// <summary>
        /// The next-group links are also shown here, after Init_DetailsView, whenever a batch list
        /// is in Session, even if RenderProgress hid them.
        /// </summary>
        protected void Page_PreRender(object sender, EventArgs e)
        {
            if (Session["WILLJUDGE_IDS"] != null)
            {
                lnk_nextSheet.Visible = true;
                lnk_nextSheet_bottom.Visible = true;
            }
          

            //去掉最后面的逗号
            HiddenField_DetailIdList.Value = BELDARIO.Exam.BLL.ExtendMethod.RemoveLastComma(HiddenField_DetailIdList.Value);
            // Each bound row appends "value,", so two rows in batch mode leave the mode list as
            // "1,1," (with whatever numbers the enum gives), which becomes "1,1". The three lists
            // then line up index by index.
            HiddenField_JudgeModeList.Value = HiddenField_JudgeModeList.Value.TrimEnd(',');
            HiddenField_JudgeTimesList.Value = HiddenField_JudgeTimesList.Value.TrimEnd(',');

        }

        /// <summary>
        /// 先初始化加载试题内容
        /// </summary>
        private void Init_DetailsView()
        {
            // Single mode takes priority: a non-empty sheetid selects it even when a batch list is
            // also in Session.
            if (!IsPostBack)
            {
                if (!BELDARIO.Exam.BLL.ExtendMethod.IsNullOrEmpty(this.sheetid)) // 单份批阅
                {
                    // JUDGEMODE is read again by RenderOtherParams, lnkbtnNextSheet_Click and
                    // ddlJudge_SelectedIndexChanged; the casts there assume it was stored here.
                    this.ViewState["JUDGEMODE"] = (int)Enum_JudgeMode.SINGLEJUDGE;
                    this.BackBtn.Visible = true;
                    lnk_nextSheet.Visible = true;
                    lnk_nextSheet_bottom.Visible = true;

                    // Convert.ToInt32 throws for a sheetid that is not numeric.
                    int sheetidAsKey = Convert.ToInt32(this.sheetid);

                    DataList<AnswerSheetDetail> ansSDetailList = new DataList<AnswerSheetDetail>();
                    answerSheetDetailsBLL.Retrive(sheetidAsKey, Enum_JudgeMode.SINGLEJUDGE, ref ansSDetailList, Server.MapPath(WebConfigurationManager.AppSettings["TempPath"]), 0);

                    // DataBind raises DataList1_ItemDataBound once for each row in
                    // ansSDetailList.data.rows.
                    this.DataList1.DataSource = ansSDetailList.data.rows;
                    this.DataList1.DataBind();

                }
                else if (Session["WILLJUDGE_IDS"] != null || this.ViewState["WILLJUDGE_IDS"] != null) // 预审评阅
                {
                    lnk_nextSheet.Visible = true;
                    lnk_nextSheet_bottom.Visible = true;
                    this.BackBtn.Visible = false;

                    lnk_nextSheet.Text = "下一组答题";
                    this.ViewState["JUDGEMODE"] = (int)Enum_JudgeMode.PROFESSIONAL;

                    // lnkbtnNextSheet_Click writes this Session value as JSON through
                    // TransferToJson.
                    List<AnswerDetail> curDetailIdList = Convert.ToString(Session["WILLJUDGE_IDS"]).TransferToObject<List<AnswerDetail>>();
                    // Caps the count at the actual batch size, for example a configured 5 with a
                    // batch of 3 gives 3. RenderProgress runs after this in Page_Load and shows
                    // the reduced number as "being judged".
                    if (curDetailIdList.Count < maxDetailCountPerJudge)
                    {
                        maxDetailCountPerJudge = curDetailIdList.Count;
                    }

                    // Falls back to the copy kept in ViewState when the Session list is missing or
                    // empty.
                    if (curDetailIdList.IsNullOrTheCountIsZero())
                    {
                        curDetailIdList = Convert.ToString(this.ViewState["WILLJUDGE_IDS"]).TransferToObject<List<AnswerDetail>>();
                    }
                    // This copy must be made before DataBind below, because RenderOtherParams
                    // reads the batch from ViewState while the rows bind. Later postbacks also
                    // read it from there.
                    if (Session["WILLJUDGE_IDS"] != null)
                    {
                        this.ViewState["WILLJUDGE_IDS"] = Session["WILLJUDGE_IDS"];
                    }

                    DataList<AnswerSheetDetail> ansSDetailList = new DataList<AnswerSheetDetail>();
                    answerSheetDetailsBLL.RetrieveOnProfessional(curDetailIdList, ref ansSDetailList, Server.MapPath(WebConfigurationManager.AppSettings["TempPath"]));

                    this.DataList1.DataSource = ansSDetailList.data.rows;
                    this.DataList1.DataBind();
                }
            }
        }

        /// <summary>
        /// 呈现进度信息
        /// </summary>
        private void RenderRemainder()
        {
            // Progress is shown only when an exam is known; without an examid the labels keep
            // their markup defaults.
            if (!BELDARIO.Exam.BLL.ExtendMethod.IsNullOrEmpty(this.examid))
            {
                RenderProgress();
            }
        }
        private void RenderProgress()
        {
            // Loads the exam's basic data; the count labels are filled only when the exam's judge
            // mode is PROFESSIONAL.
            BELDARIO.Exam.Model.Entity.Exams oneExam = judgeExamBLL.Retrieve(Convert.ToInt32(this.examid)); // 考试基本信息 

            if (oneExam != null) // 抽象的考试名 
            {
                this.lbl_ExamName.Text = oneExam.ExamName;
            }
            lbl_ExamName.Visible = true;

            Enum_JudgeMode? judgeMode = oneExam.JudgeMode;
            if (judgeMode == Enum_JudgeMode.PROFESSIONAL)
            {
                lbl_TotalCount.Visible = true;
                lbl_RemainCount.Visible = true;

                #region 逻辑代码块 
                int examPersonAll = 0;
                int examPersonHasJudged = 0;

                // CountPerson returns the totals through ref parameters; the first call gives all
                // sheets of the exam, the second gives the sheets already judged.
                answerSheetBLL.CountPerson(Convert.ToInt32(this.examid), AnswerSheetBLL.StaticsScope.ALLCOUNTOFTHISEXAM, ref examPersonAll);
                answerSheetBLL.CountPerson(Convert.ToInt32(examid), AnswerSheetBLL.StaticsScope.ONEEXAMEXAMINEE_HASALREADYJUDGEDSHEET, ref examPersonHasJudged); //总批阅数 
                // A total of -1 switches to the in-memory ProfessionalTaskData.ExpertTask list.
                // The remaining count is the DetailIDs count of the one task for this exam, and it
                // is 0 when there are none or several.
                if (examPersonAll == -1)
                {
                    int remainder = 0;
                    var currExpertTask = from x in ProfessionalTaskData.ExpertTask
                                         where x.ExamID == Convert.ToInt32(this.examid)
                                         select x;
                    if (currExpertTask.Count() == 1)
                    {
                        remainder = currExpertTask.Single().DetailIDs.Count;
                    }

                    lbl_RemainCount.Text = "当前剩余：" + (remainder > 0 ? remainder.ToString() : "0");
                    this.ltl_JudgedCount.Visible = false;
                    lbl_TotalCount.Visible = false;
                    this.ltl_JudgingCount.Visible = false;
                }
                else
                {
                    // Example: 100 in total, 40 judged and a batch of 2 give "done 38", "being
                    // judged 2" and "pending 60".
                    lbl_TotalCount.Text = "总任务：" + examPersonAll.ToString();
                    this.ltl_JudgedCount.Text = "已经完成：" + (examPersonHasJudged - maxDetailCountPerJudge).ToString();
                    this.ltl_JudgedCount.Visible = true;
                    this.ltl_JudgingCount.Text = "正在批阅：" + maxDetailCountPerJudge.ToString();
                    this.ltl_JudgingCount.Visible = true;
                    lbl_RemainCount.Text = "待批阅：" + (examPersonAll - examPersonHasJudged).ToString();
                }

                // When the total came back as -1, this holds for any judged count of -1 or more,
                // so the links are hidden in that case as well.
                if (examPersonAll <= examPersonHasJudged) //1 预审批阅已完成，无可批阅的试题 
                {
                    lnk_nextSheet.Visible = false;
                    lnk_nextSheet_bottom.Visible = false;
                }
                #endregion
            }
        }

        /// <summary>
        /// 填充内容的事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void DataList1_ItemDataBound(object sender, DataListItemEventArgs e)
        {
            // Header, footer and separator rows carry no data item and are skipped.
            if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
            {
                int detailID = (int)DataBinder.Eval(e.Item.DataItem, "ID");
                // IDs are appended in binding order. RenderOtherParams appends the mode and times
                // for the same row in the same order, which keeps the three hidden lists aligned.
                this.HiddenField_DetailIdList.Value += detailID + ",";
                DropDownList ddlJudge = (DropDownList)e.Item.FindControl("ddlJudge");

                Control ctr_lbl = e.Item.FindControl("ltr_standardAnswer");
                Control ctr_box = e.Item.FindControl("div_content");
                Control ctr_answer = e.Item.FindControl("actual_answer");
                Control ctr_StudentStringAnswer = e.Item.FindControl("ltr_StudentStringAnswer");
                Control ctr_phdRemainCount = e.Item.FindControl("REMAINCOUNT_HIDDENFIELD");

                RenderProbContent(e, ctr_box); // 绘制试题内容

                RenderStuAnswer(e, ctr_StudentStringAnswer, ctr_answer); // 绘制学生作答信息

                // The link text was set by RenderStuAnswer to a prefix plus whatever
                // GetFileExtensionName returns for the file name. EndsWith is case-sensitive, so
                // the online-view panel appears only for the lowercase extensions listed.
                LinkButton lnkBtn = ctr_answer as LinkButton;
                if (lnkBtn.Text != null && (lnkBtn.Text.EndsWith(".jpg") || lnkBtn.Text.EndsWith(".xls") || lnkBtn.Text.EndsWith(".xlsx")
                    ||lnkBtn.Text.EndsWith(".doc") || lnkBtn.Text.EndsWith(".docx") ||
                    lnkBtn.Text.EndsWith(".txt") || lnkBtn.Text.EndsWith(".html") || lnkBtn.Text.EndsWith(".htm") || lnkBtn.Text.EndsWith(".ppt") || lnkBtn.Text.EndsWith(".pptx")
                    || lnkBtn.Text.EndsWith(".png") ||lnkBtn.Text.EndsWith(".bmp")))
                {
                    Control ctr_panel = e.Item.FindControl("Panel_OnlineView");
                    ctr_panel.Visible = true;
                }

                RenderJudgeStandard(e, ctr_lbl); // 绘制批阅标准

                RenderOtherParams(e);

                // 预审批阅流程参数
                if (ctr_phdRemainCount != null)
                {
                    (ctr_phdRemainCount as HiddenField).Value = BELDARIO.Exam.BLL.Judge.Controller.Distributor.Retrieve(int.Parse(this.examid)).ToString();
                }
            }
        }

        /// <summary>
        /// Appends one judge-times value and one judge-mode value per row, matching the ID appended
        /// in ItemDataBound.
        /// </summary>
        private void RenderOtherParams(DataListItemEventArgs e)
        {
            // 标记批阅方式 
            int DetailID = (int)DataBinder.Eval(e.Item.DataItem, "ID");
            Enum_JudgeMode currentJudgeMode = (Enum_JudgeMode)this.ViewState["JUDGEMODE"];
            List<AnswerDetail> curDetailIdList = Convert.ToString(this.ViewState["WILLJUDGE_IDS"]).TransferToObject<List<AnswerDetail>>();

            // Single mode always records FIRSTTIME; only batch mode looks up the stored times.
            Enum_JudgeTimes currentJudgeTime = Enum_JudgeTimes.FIRSTTIME;
            if (currentJudgeMode == Enum_JudgeMode.PROFESSIONAL)
            {
                // First throws InvalidOperationException if this row's ID is not in the batch list
                // kept in ViewState.
                currentJudgeTime = (from x in curDetailIdList
                                    where x.ID == DetailID
                                    select x).First().JudgeTimes;
            }
            this.HiddenField_JudgeTimesList.Value += ((int)currentJudgeTime).ToString() + ",";

            // 标记批阅方式 
            this.HiddenField_JudgeModeList.Value += ((int)currentJudgeMode).ToString() + ",";
        }

        /// <summary>
        /// 绘制试题批阅参考标准。使用js脚本
        /// </summary>
        /// <param name="e"></param>
        /// <param name="ctr_lbl"></param>
        private void RenderJudgeStandard(DataListItemEventArgs e, Control ctr_lbl)
        {
            // Null, an empty string or "0" show a gray "none yet" placeholder instead of a
            // reference answer.
            if (ctr_lbl != null)
            {
                Literal literalStandard = (Literal)ctr_lbl;
                object answerFromObj = DataBinder.Eval(e.Item.DataItem, "ObjectProbAnswer");
                if (answerFromObj != null && (string)answerFromObj != "" && (string)answerFromObj != "0")
                {
                    literalStandard.Visible = true;
                    // Each character with code 31 becomes a comma, and so does each "$$"; for
                    // example "A$$B" is shown as "A,B".
                    literalStandard.Text = answerFromObj.ToString().Replace((byte)31, ',');
                    if (literalStandard.Text.Contains("$$"))
                    {
                        literalStandard.Text = literalStandard.Text.Replace("$$", ",");
                    }

                }
                else
                {
                    literalStandard.Visible = true;
                    literalStandard.Text = "<font color='Gray'>（暂无）</font>";
                }
            }
        }
        /// <summary>
        /// 渲染学生答案
        /// </summary>
        /// <param name="e"></param>
        /// <param name="ctr_StudentStringAnswer"></param>
        /// <param name="ctr_answer"></param>
        private void RenderStuAnswer(DataListItemEventArgs e, Control ctr_StudentStringAnswer, Control ctr_answer)
        {
            // Every row looks up its problem type's InputType in the full problem-type list, which
            // is loaded again for each row.
            if (ctr_answer != null)
            {
                int id = (int)DataBinder.Eval(e.Item.DataItem, "ID");
                string studentObjAnswer = Convert.ToString(DataBinder.Eval(e.Item.DataItem, "StudentObjectAnswer"));
                byte[] studentSubAnswer = (byte[])DataBinder.Eval(e.Item.DataItem, "StudentSubjectAnswer");

                int problemTypeID = Convert.ToInt32(DataBinder.Eval(e.Item.DataItem, "ProblemTypeID"));
                string studentSubjectFileName = Convert.ToString(DataBinder.Eval(e.Item.DataItem, "StudentSubjectFileName"));

                DataList<ProblemType> problemTypeDatalist;
                BELDARIO.Exam.BLL.ProblemTypeBLL.GetInstance.RetrieveAll(out problemTypeDatalist);

                // Single throws if the type ID matches no problem type or more than one, and a
                // null InputType throws ApplicationException.
                Enum_InputType? enum_InputType = problemTypeDatalist.data.rows.Where(p => p.Id == problemTypeID).Single().InputType;
                if (!enum_InputType.HasValue)
                {
                    throw new ApplicationException("数据库数据错误");
                }
                if (enum_InputType.Value == Enum_InputType.File)
                {
                    LinkButton answerLink = ctr_answer as LinkButton;
                    if (answerLink != null)
                    {
                        // The download link appears only when answer bytes exist. Without a file
                        // name it keeps its markup text; with no bytes, a red "not answered" note
                        // is shown instead.
                        if (studentSubAnswer != null)
                        {
                            answerLink.Visible = true;
                            if (studentSubjectFileName != string.Empty)
                            {
                                answerLink.Text = "下载:学生答案" + BELDARIO.Exam.BLL.ExtendMethod.GetFileExtensionName(studentSubjectFileName);
                            }
                        }
                        else
                        {
                            (ctr_StudentStringAnswer as Literal).Text = "<font color='#ff5555'>（未答）</font>";
                        }
                    }

                }
                else
                {
                    Literal tempLiteral = ctr_StudentStringAnswer as Literal;
                    if (tempLiteral != null)
                    {
                        if (studentObjAnswer != null)
                        {
                            // Characters with code 31 become commas and the text is HTML-encoded
                            // before the red "blank not answered" markup goes in as the
                            // replacement through the GetStringList, Replace and GetString
                            // helpers, so that markup itself is not encoded.
                            tempLiteral.Text = HttpUtility.HtmlEncode(studentObjAnswer.Replace((byte)31, ',')).GetStringList().ToArray().Replace("", "<font color='#ff5555'>（此空未答）</font>").ToList().GetString();
                        }
                        else
                        {
                            tempLiteral.Text = "<font color='#ff5555'>（未答）</font>";
                        }
                    }
                }
              
            }
        }
        /// <summary>
        /// 绘制试题提干信息
        /// </summary>
        /// <param name="e"></param>
        /// <param name="ctr_box"></param>
        private void RenderProbContent(DataListItemEventArgs e, Control ctr_box)
        {
            // Reads the problem's HTML stem file from the TempPath folder and passes it through
            // Clean with that folder as a URL path, for example "~/Temp" becomes "/Temp".
            if (ctr_box != null)
            {
                HtmlGenericControl div = ctr_box as HtmlGenericControl;
                string problemFileName = (string)DataBinder.Eval(e.Item.DataItem, "ProblemInfo.ProblemFileName");//获取题干

                string path = Server.MapPath(WebConfigurationManager.AppSettings["TempPath"] + "/" + problemFileName);
                string filepath = WebConfigurationManager.AppSettings["TempPath"].Replace("~", "");
                StreamReader ss = null;
                // A missing file makes StreamReader throw and the exception propagates; the
                // finally block closes the reader whenever it was opened.
                try
                {
                    ss = new StreamReader(path, System.Text.Encoding.Default);
                    div.InnerHtml = ss.ReadToEnd().Clean(filepath);
                }
                finally
                {
                    if (ss != null)
                    {
                        ss.Close();
                    }
                }
            }
        }

        /// <summary>
        /// The row's download LinkButton posts back with this command name and the answer-sheet
        /// detail ID as its argument.
        /// </summary>
        protected void DataList1_ItemCommand(object source, DataListCommandEventArgs e)
        {
            if (e.CommandName == "GETACTUALANSWER")
            {
                int AnswerSheetDetailID = int.Parse(e.CommandArgument.ToString());
                this.ExecOutputFile(AnswerSheetDetailID);
            }
        }

        /// <summary>
        /// Example: "report.docx" becomes "report(" plus the text that AppendGUIDWithoutSpecialChar
        /// adds, then ")" and ".docx". This keeps the original extension on the download name.
        /// </summary>
        private void ExecOutputFile(int answersheetdetailID)
        {
            AnswerSheetDetail DetailModel;
            answerSheetDetailsBLL.Retrive(answersheetdetailID, out DetailModel);

            if (DetailModel != null)
            {
                string fileNameTemp = DetailModel.StudentSubjectFileName;
                string filetype = DetailModel.StudentSubjectFileType;
                string ext = Path.GetExtension(fileNameTemp);
                fileNameTemp = (Path.GetFileNameWithoutExtension(fileNameTemp) + "(").AppendGUIDWithoutSpecialChar() + ")" + ext;

                this.OutPutFile(filetype, fileNameTemp, DetailModel.StudentSubjectAnswer);
            }
        }

        /// <summary>
        /// Clears the buffered page output and headers so that only the file bytes are sent.
        /// Response.End stops the rest of the page lifecycle. When answer is null nothing is
        /// written and the page renders normally.
        /// </summary>
        private void OutPutFile(string filetype, string filename, byte[] answer)
        {
            if (answer != null)
            {
                this.Context.Response.Clear();
                this.Context.Response.ClearContent();
                this.Context.Response.ClearHeaders();
                this.Context.Response.AddHeader("Content-Disposition", "attachment;filename=" + Server.UrlEncode(filename));
                this.Context.Response.AddHeader("Content-Length", answer.Length.ToString());
                this.Context.Response.AddHeader("Content-Transfer-Encoding", "binary");
                this.Context.Response.ContentType = filetype;
                this.Context.Response.BinaryWrite(answer);
                this.Context.Response.Flush();
                this.Context.Response.End();
            }
        }

        /// <summary>
        /// Runs on a postback, so examid comes from ViewState and maxDetailCountPerJudge holds the
        /// configured value; Init_DetailsView does not run and does not reduce it.
        /// </summary>
        protected void lnkbtnNextSheet_Click(object sender, EventArgs e)
        {
            Enum_JudgeMode judgeMode = (Enum_JudgeMode)this.ViewState["JUDGEMODE"];
            if (judgeMode == Enum_JudgeMode.SINGLEJUDGE)
            {
                // Single mode asks for the next sheet to judge and reloads this page with its
                // sheetid and the same examid.
                BELDARIO.Exam.Model.Entity.AnswerSheet nextSheet = judgeExamBLL.GetPreJudgePaper(int.Parse(this.examid));
                if (nextSheet != null)
                {
                    int sheetId = nextSheet.Id.Value;
                    Response.Redirect("JudgeDetail.aspx?sheetid=" + sheetId.ToString() + "&examid=" + this.examid);
                }
                else
                {
                    // With nothing left to judge, an alert is shown and the top window returns to
                    // the list page.
                    ScriptManager.RegisterClientScriptBlock(this.DataList1, this.GetType(), "tipsKey",
                    "alert('当前无试题待阅，请稍后再试。\\r\\n点击“确定”将返回上级页面');window.top.location='JudgeExam_DetailView.aspx';", true);
                }
            }
            else if (judgeMode == Enum_JudgeMode.PROFESSIONAL)
            {
                List<AnswerDetail> nextIdList;
                // Fetches up to maxDetailCountPerJudge details. The redirect has no query string,
                // so Init_DetailsView takes the batch branch using the list stored in Session.
                judgeExamBLL.GetWillJudgeAnswerSheetDetailID(Convert.ToInt32(this.examid), maxDetailCountPerJudge, out nextIdList);

                if (nextIdList.Count > 0)
                {
                    Session["WILLJUDGE_IDS"] = nextIdList.TransferToJson<List<AnswerDetail>>();
                    Response.Redirect("JudgeDetail.aspx");
                }
                else
                {
                    ScriptManager.RegisterClientScriptBlock(this.DataList1, this.GetType(), "tipsKey",
                    "alert('当前无试题待阅，请稍后再试。\\r\\n点击“确定”将返回上级页面');window.top.location='JudgeExam_DetailView.aspx';", true);
                }
            }
        }

        /// <summary>
        /// Starts normal judging for the exam and opens JudgeSheet.aspx with the sheet IDs joined
        /// by GetString; a null list leaves the user on this page.
        /// </summary>
        protected void BackBtn_Command(object sender, CommandEventArgs e)
        {
            List<int> mySheetIDList;
            int mySheetID;
            judgeExamBLL.StartJudgeExamOnNormal(int.Parse(this.examid), out mySheetIDList, out mySheetID);
            if (mySheetIDList != null)
            {
                Response.Redirect("JudgeSheet.aspx?mySheetIds=" + mySheetIDList.GetString() + "&examid=" + this.examid);
            }
        }

        /// <summary>
        /// 批阅按钮点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void ddlJudge_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Each row's dropdown posts back on its own, and the detail ID is read from the
            // HIDDENFIELD_DID field in the same row container.
            DropDownList ddlClicked = (DropDownList)sender;

            int dScore = 0;
            Control hfTemp = ddlClicked.Parent.FindControl("HIDDENFIELD_DID");
            HiddenField tempHF = null;
            if (hfTemp != null)
            {
                tempHF = (HiddenField)hfTemp;
            }
            int detailID = 0;
            if (tempHF != null && tempHF.Value != null)
            {
                // int.Parse throws if the hidden field is empty or not numeric.
                detailID = int.Parse(tempHF.Value);
            }
            // The single-space option means no score: nothing is saved, dScore stays 0, and the
            // message below still reports 0.
            if (ddlClicked != null && ddlClicked.SelectedValue != " ")
            {
                dScore = int.Parse(ddlClicked.SelectedValue);

                BELDARIO.Exam.Model.Entity.JudgeDetail judgeDetailModel = new BELDARIO.Exam.Model.Entity.JudgeDetail();
                judgeDetailModel.AnswerSheetDetailID = detailID;
                judgeDetailModel.Score = dScore;
                judgeDetailModel.Comments = "（暂无评论）";
                // Convert.ToInt32 turns a missing ViewState entry into 0.
                judgeDetailModel.ProbID = Convert.ToInt32(this.ViewState["PROBID"]);

                Enum_JudgeMode judgeMode = (Enum_JudgeMode)this.ViewState["JUDGEMODE"];
                if (judgeMode == Enum_JudgeMode.SINGLEJUDGE)
                {
                    this.answerSheetDetailsBLL.Judge(judgeDetailModel);
                }
                else if (judgeMode == Enum_JudgeMode.PROFESSIONAL)
                {
                    List<AnswerDetail> curDetailIdList = Convert.ToString(this.ViewState["WILLJUDGE_IDS"]).TransferToObject<List<AnswerDetail>>();

                    // Single throws unless the batch list holds exactly one entry with this detail
                    // ID; the stored judge times tell the save which pass the score belongs to.
                    judgeDetailModel.JudgeTimes = curDetailIdList.Where(x => x.ID == detailID).Single().JudgeTimes;
                    answerSheetDetailsBLL.JudgeOnProfessional_New0830(judgeDetailModel);
                }
            }

            // The confirmation goes into the "tips" literal of the same row; it shows even when no
            // score was saved.
            var resultOutputControl = (((sender as Control).Parent).FindControl("tips") as Literal);
            resultOutputControl.Text = "<font color='red'>本次打了" + dScore.ToString() + "分，已经保存成功</font>";
        }
    }

}
