/*
 * Shows the answer sheets and scores of one exam as a paged grid, for either a teacher or a
 * student. For teachers it also exports scores and certificates, imports theory scores and opens
 * or closes score queries. Page_PreInit picks the role from UserKind and keeps it as flags in
 * ViewState. Page_PreLoad and Page_Load then take the exam id from posted form fields or the query
 * string. Init_SheetsView builds a filter, queries ScoreBLL, binds ExamList and registers a
 * ShowPager script. ExamList_RowDataBound adds pass marks and notes to each row, and the publish
 * buttons read their own captions, which InitScoreOpen writes, to know the current state.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using BELDARIO.Exam.BLL;
using DataAdapter;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using BELDARIO.Exam.Enum;
using System.Data.SqlClient;
using System.IO;
using System.Collections;
using System.Text;

namespace Web
{
    /// <summary>
    /// One page serves both roles: the ISSTUDENT/ISTEACHER flags in ViewState and UserKind decide
    /// which panels show, which filter is used and where the back link points.
    /// </summary>
    public class ScoreQryDetail : System.Web.UI.Page
    {
        protected System.Web.UI.HtmlControls.HtmlHead Head1;
        protected System.Web.UI.HtmlControls.HtmlForm form1;
        protected ScriptManager ScriptManager1;
        protected Panel TeacherPanel;
        protected Panel StudentPanel;
        protected Label Label1;
        protected DropDownList ClassSelect;
        protected CheckBox chkBox;
        protected TextBox SearchKeywords;
        protected ImageButton Search;
        protected Panel Panel1;
        protected LinkButton LinkButton1;
        protected LinkButton lnkBack;
        protected FileUpload FileUpload1;
        protected Button Button1;
        protected Button OpenScore_Org;
        protected Button OpenScore_Company;
        protected Button OpenScore_Students;
        protected Button Button2;
        protected HiddenField ExamID_HiddenField;
        protected UpdatePanel UpdatePanel1;
        protected GridView ExamList;
        /// <summary>
        /// Read by Button1_Click as "page/rows", for example "3/20" for page 3 with 20 rows per
        /// page.
        /// </summary>
        protected TextBox PageBox;
        protected Button RefreshButton;
        /// <summary>
        /// Set once on the first request to the lowercase string "true" or "false" so the browser
        /// side can tell the two roles apart.
        /// </summary>
        protected HiddenField _ISSTUDENT_HIDDENFIELD;

        /// <summary>登录写入的用户类型：学生为 Student，各种教师身份为 Teacher</summary>
        private static string UserKind { get { return UserState.Type == null ? null : UserState.Type == Enum_UserType.学生.ToString() ? "Student" : "Teacher"; } }

        /// <summary>
        /// Both flags are reset and worked out again on every request; a role flag is set only when
        /// the request has a referrer and UserKind matches a known role.
        /// </summary>
        protected void Page_PreInit(object sender, EventArgs e)
        {
            ViewState["ISSTUDENT"] = false;
            ViewState["ISTEACHER"] = false;
            if (Request.UrlReferrer != null)
            {
                if (UserKind == "Teacher")
                {
                    ViewState["ISTEACHER"] = true;
                }
                else if (UserKind == "Student")
                {
                    ViewState["ISSTUDENT"] = true;
                }
            }
            else
            {
                // Response.Redirect ends the current request by default, so a request with no
                // referrer never reaches the code below.
                Response.Redirect("default.htm");
            }

            // answerSheetBLL stays null unless a role was recognised; Init_SheetsView checks for
            // that before using it in the student branch.
            if (Convert.ToBoolean(ViewState["ISSTUDENT"]) || Convert.ToBoolean(ViewState["ISTEACHER"]))
            {
                answerSheetBLL = new BELDARIO.Exam.BLL.AnswerSheetBLL(UserState.ID);
            }
        }

        protected void Page_InitComplete(object sender, EventArgs e)
        {
            // Students lose the class selector, the search box and the teacher panel; teachers
            // keep the visibility set in the markup.
            if (Convert.ToBoolean(ViewState["ISSTUDENT"]))
            {
                this.ClassSelect.Visible = false;
                this.Search.Visible = false;
                this.SearchKeywords.Visible = false;
                this.Panel1.Visible = false;
                this.TeacherPanel.Visible = false;
                this.StudentPanel.Visible = true;
            }
        }

        protected void Page_PreLoad(object sender, EventArgs e)
        {
            // Only the first request reads the exam id; later postbacks rely on the ViewState copy
            // made here.
            if (!IsPostBack)
            {
                if (Convert.ToBoolean(ViewState["ISSTUDENT"]))
                {
                    // On a first request the student data can only come from hidden fields posted
                    // by the referring page, so the ids are copied into ViewState for later
                    // postbacks.
                    ViewState["_SHEETIDS"] = Request.Form["_SHEETIDS_HiddenField"];
                    ViewState["_EXAMID"] = Request.Form["_EXAMID_HiddenField"];
                    this._ISSTUDENT_HIDDENFIELD.Value = true.ToString().ToLower();
                }
                if (Convert.ToBoolean(ViewState["ISTEACHER"]))
                {
                    ViewState["_EXAMID"] = Request.QueryString["examid"];
                    this._ISSTUDENT_HIDDENFIELD.Value = false.ToString().ToLower();
                }
            }
            else
            {
                int id = Convert.ToInt32(ViewState["_EXAMID"]);

            }

        }

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                // Falls back to the query string when neither role branch in Page_PreLoad set an
                // exam id.
                if (ViewState["_EXAMID"] == null)
                {
                    ViewState["_EXAMID"] = Request.QueryString["examid"];
                }

                // Default paging is 10 rows on page 1; Init_SheetsView must run after these are
                // set because it casts them straight to int.
                ViewState["rowsPerPage"] = 10;
                ViewState["pageNum"] = 1;
                Init_SheetsView();
                InitScoreOpen();
            }
        }

        /// <summary>
        /// Ensures a registration config exists for the exam, then sets each publish button caption
        /// to the action opposite to the current flag.
        /// </summary>
        private void InitScoreOpen()
        {
            int examId = Convert.ToInt32(ViewState["_EXAMID"]);
            //初始化
            ExamRegisterConfigBLL BLL = new ExamRegisterConfigBLL();
            ExamRegisterConfig model = BLL.Retrieve(examId);
            // With no config yet, one is created with the exam name and false, then read back, so
            // model is not null from here on.
            if (model == null)
            {
                ExamBLL examBLL = new ExamBLL();
                Exams exam = examBLL.RetrieveExamById(examId);
                BLL.Create(examId, exam.ExamName, false);
                model = BLL.Retrieve(examId);
            }

            // GetValueOrDefault treats a null flag as closed, so the caption offers to open it.
            if (model.ScorePublish_Org.GetValueOrDefault())
            {
                this.OpenScore_Org.Text = "关闭人行查询";
            }
            else
            {
                this.OpenScore_Org.Text = "开放人行查询";
            }
            if (model.ScorePublish_Company.GetValueOrDefault())
            {
                this.OpenScore_Company.Text = "关闭单位查询";
            }
            else
            {
                this.OpenScore_Company.Text = "开放单位查询";
            }
            if (model.ScorePublish_Students.GetValueOrDefault())
            {
                this.OpenScore_Students.Text = "关闭考生查询";
            }
            else
            {
                this.OpenScore_Students.Text = "开放考生查询";
            }
        }

        protected void Page_LoadComplete(object sender, EventArgs e)
        {
            // The back link target follows the role: students return to their result list,
            // teachers return to the judging exam list.
            if (UserKind == "Student")
            {
                lnkBack.PostBackUrl = "StudentResult.aspx";
            }
            else if (UserKind == "Teacher")
            {
                lnkBack.PostBackUrl = "JudgeManage/JudgeManageExamList.aspx";
            }
        }

        protected void Page_PreRender(object sender, EventArgs e)
        {
            // SelectedIndex is -1 when the list has no items, for example for students, whose
            // branch never binds it, so the empty selector is hidden.
            if (ClassSelect.SelectedIndex == -1)
            {
                ClassSelect.Visible = false;
            }
        }

        /// <summary>
        /// Holds the rows bound by the most recent Init_SheetsView call.
        /// </summary>
        IEnumerable<AnswerSheet> dataSource;
        AnswerSheetBLL answerSheetBLL;
        /// <summary>
        /// Clamps the page number, builds a role-specific filter, fetches one page of sheets, binds
        /// the grid and stores the new page count.
        /// </summary>
        private void Init_SheetsView()
        {
            int pageNum = (int)ViewState["pageNum"];
            // maxPage exists only after an earlier call; the first call starts at page 1 and never
            // reaches that branch. With maxPage 3, a request for page 5 becomes page 3.
            if (pageNum <= 1)
            {
                this.ViewState["pageNum"] = 1;
            }
            else if (pageNum > (int)ViewState["maxPage"])
            {
                this.ViewState["pageNum"] = ViewState["maxPage"];
            }
            pageNum = (int)ViewState["pageNum"];
            int rowsPerPage = Convert.ToInt32(ViewState["rowsPerPage"]);

            ScoreBLL bll = new ScoreBLL(UserState.ID);

            DataList<AnswerSheet> list;

            Filter_AnswerSheet filter = new Filter_AnswerSheet();
            if (this.chkBox.Checked)
            {
                // Ticking chkBox sets ExamState_GE to Submitted on the filter.
                filter.ExamState_GE = Enum_ExamState.Submitted;
            }
            if (SearchKeywords.Text != "")
            {
                filter.StudentName = SearchKeywords.Text;
            }
            // Index 0 is the "所有班级" entry with Id 0 inserted below, so choosing it, or having
            // nothing selected (-1), adds no class filter.
            if (ClassSelect.SelectedIndex != 0 && ClassSelect.SelectedIndex != -1)
            {
                filter.StudentClass = new List<int> { int.Parse(ClassSelect.SelectedValue) };
            }

            if (UserKind.ToLower() == "Teacher".ToLower())
            {
                filter.ExamID = Convert.ToInt32(ViewState["_EXAMID"]);
                List<Classe> clist = new List<Classe>();
                // The class list is fetched on every call, but it is bound only while the dropdown
                // is empty, so the user's selection survives postbacks.
                bll.GetClassesFromExamSession(Convert.ToInt32(ViewState["_EXAMID"]), out clist);

                Classe c = new Classe();
                c.Id = 0;
                c.ClassName = "所有班级";
                if (clist != null && c != null)
                {
                    // Puts the all-classes entry first so that index 0 always means no class
                    // filter.
                    clist.Insert(0, c);
                }

                ClassSelect.DataSource = clist;
                ClassSelect.DataTextField = "ClassName";
                ClassSelect.DataValueField = "ID";
                if (ClassSelect.Items.Count == 0)
                {
                    ClassSelect.DataBind();
                }
            }
            else if (UserKind.ToLower() == "Student".ToLower())
            {
                // For students the filter is built again from scratch, so the keyword, class and
                // checkbox criteria never apply; ids stays null when there is no exam id or no
                // answerSheetBLL.
                List<int> ids = null;
                if (ViewState["_EXAMID"] != null && answerSheetBLL != null)
                {
                    ids = answerSheetBLL.GetSheetsID(Convert.ToInt32(ViewState["_EXAMID"]));
                }
                filter = null;
                filter = new Filter_AnswerSheet();
                List<int> tempList = (Convert.ToString(ViewState["_SHEETIDS"])).GetIntList();
                filter.Ids = ids;
                filter.ExamID = Convert.ToInt32(ViewState["_EXAMID"]);
            }
            // Rows always come back in ascending test-number order, whatever sort control raised
            // the event.
            ScoreBLL.Enum_Sort sort = ScoreBLL.Enum_Sort.TestNumberASC;
            bll.Retrieve(filter, rowsPerPage, pageNum, sort, out list);
            ExamBLL examBLL = new ExamBLL();
            Exams exam = new BELDARIO.Exam.Model.Entity.Exams();
            // The exam name is loaded again only to build the grid title shown in Label1.
            examBLL.RetrieveDetails((Convert.ToInt32(ViewState["_EXAMID"])), out exam);
            string title = exam.ExamName.ToString();
            string num = " 考生成绩列表";
            this.Label1.Text = title + num;
            if (UserKind.ToLower() == "Student".ToLower())
            {
                // Student rows are narrowed again to those whose UserID equals the logged-in
                // user's ID.
                dataSource = list.data.rows.Where(p => p.UserID.Value == UserState.ID);
            }
            else if (UserKind.ToLower() == "Teacher".ToLower())
            {
                dataSource = list.data.rows;
            }

            var v = dataSource.ToList();
            ExamList.DataSource = dataSource;
            ExamList.DataBind();

            //总页数
            int maxPage = list.count / rowsPerPage + ((list.count % rowsPerPage == 0) ? 0 : 1);
            ViewState["maxPage"] = maxPage;

            // Refreshes the UpdatePanel and queues ShowPager(maxPage, pageNum, rowsPerPage) to run
            // in the browser after the partial postback.
            UpdatePanel1.Update();
            ScriptManager.RegisterStartupScript(UpdatePanel1, this.GetType(),
                              "click", "ShowPager(" + Convert.ToInt32(ViewState["maxPage"]) + "," + Convert.ToInt32(ViewState["pageNum"]) + "," + Convert.ToInt32(ViewState["rowsPerPage"]) + ");", true);
        }

        /// <summary>
        /// These filter and sort handlers only re-run Init_SheetsView with the current page and
        /// page size.
        /// </summary>
        protected void ExamStateSelect_SelectedIndexChanged(object sender, EventArgs e)
        {
            Init_SheetsView();
        }

        protected void Search_Click(object sender, ImageClickEventArgs e)
        {
            Init_SheetsView();
        }

        protected void SortOrderSelect_SelectedIndexChanged(object sender, EventArgs e)
        {
            Init_SheetsView();
        }

        protected void Button1_Click(object sender, EventArgs e)
        {
            // The text is split on '/': the first part becomes the page and the second the page
            // size; clamping happens inside Init_SheetsView.
            ViewState["pageNum"] = Convert.ToInt32(PageBox.Text.Split('/')[0]);
            ViewState["rowsPerPage"] = Convert.ToInt32(PageBox.Text.Split('/')[1]);
            Init_SheetsView();
        }

        /// <summary>
        /// Exports the scores of the whole exam as a download. The filter repeats the teacher
        /// filter without the checkbox and adds UserID_NE = -1 and UserId_IsNull = false.
        /// </summary>
        protected void LinkButton1_Click(object sender, EventArgs e)
        {
            int pageNum = (int)ViewState["pageNum"];
            if (pageNum <= 1)
            {
                this.ViewState["pageNum"] = 1;
            }
            else if (pageNum > (int)ViewState["maxPage"])
            {
                this.ViewState["pageNum"] = ViewState["maxPage"];
            }
            pageNum = (int)ViewState["pageNum"];
            int rowsPerPage = (int)ViewState["rowsPerPage"];
            ScoreBLL bll = new ScoreBLL(0);
            Filter_AnswerSheet filter = new Filter_AnswerSheet();
            filter.ExamID = int.Parse(this.ViewState["_EXAMID"].ToString());
            if (SearchKeywords.Text != "")
            {
                filter.StudentName = SearchKeywords.Text;
            }
            if (ClassSelect.SelectedIndex != 0 && ClassSelect.SelectedIndex != -1)
            {
                filter.StudentClass = new List<int> { int.Parse(ClassSelect.SelectedValue) };
            }

            string tempFolder = Server.MapPath("~/temp/");
            // The temp folder is created on first use because ExportScores writes its file into
            // it.
            if (!Directory.Exists(tempFolder))
            {
                Directory.CreateDirectory(tempFolder);
            }

            filter.UserID_NE = -1;
            filter.UserId_IsNull = false;
            string fileName;
            List<AnswerSheet> list;
            // ExportScores returns the full path of the file it wrote in fileName, and the rows it
            // exported in list.
            bll.ExportScores(filter.ExamID.Value, filter, out list, tempFolder, out fileName);

            Response.Clear();
            Response.Buffer = true;
            this.EnableViewState = false;
            Response.ContentEncoding = System.Text.Encoding.UTF8;
            Response.AppendHeader("content-type", "application/vnd-ms.excel");//HTTP：vnd-ms.excel
            // The download name is the file path with the temp folder prefix removed, URL-encoded
            // so that non-ASCII names survive the header.
            Response.AppendHeader("Content-Disposition", "attachment;filename=" + Server.UrlEncode(fileName.Replace(tempFolder, ""))); //FileName可以是中文名       
            Response.WriteFile(fileName);
            Response.Flush();
            Response.Close();
            // Response.End stops the page, so no grid or ViewState markup follows the file bytes.
            Response.End();
        }

        /// <summary>
        /// Same filter and download steps as the score export, but ExportCertificate builds the
        /// file and the name is encoded with UTF-8 explicitly.
        /// </summary>
        protected void LinkButton2_Click(object sender, EventArgs e)
        {
            ScoreBLL bll = new ScoreBLL(0);
            Filter_AnswerSheet filter = new Filter_AnswerSheet();
            filter.ExamID = int.Parse(this.ViewState["_EXAMID"].ToString());
            if (SearchKeywords.Text != "")
            {
                filter.StudentName = SearchKeywords.Text;
            }
            if (ClassSelect.SelectedIndex != 0 && ClassSelect.SelectedIndex != -1)
            {
                filter.StudentClass = new List<int> { int.Parse(ClassSelect.SelectedValue) };
            }
            string tempFolder = Server.MapPath("~/temp/");
            if (!Directory.Exists(tempFolder))
            {
                Directory.CreateDirectory(tempFolder);
            }
            filter.UserID_NE = -1;
            filter.UserId_IsNull = false;
            string fileName;
            List<AnswerSheet> list;
            bll.ExportCertificate(filter, out list, tempFolder, out fileName);

            Response.Clear();// 清空Buffer及其中已有的内容
            Response.Charset = "UTF8";// 设置输出字符集
            Response.Buffer = true;// 启用输出缓冲
            this.EnableViewState = false;
            // 以指定的typename格式为Excel格式。
            Response.AppendHeader("content-type", "application/ms-excel");//HTTP：application/ms-excel
            //使用指定的文件格式写指定的文件到 HTTP 响应输出流。
            Response.AppendHeader("Content-Disposition", "attachment;filename=" + HttpUtility.UrlEncode(fileName.Replace(tempFolder, ""), System.Text.Encoding.UTF8)); //FileName可以是中文名
            Response.WriteFile(fileName);
            Response.Flush();
            Response.Close();
            Response.End();
        }

        /// <summary>
        /// Runs for every grid row, header included, and loads the exam each time to get PassScore;
        /// only data rows are changed.
        /// </summary>
        protected void ExamList_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            int examId = Convert.ToInt32(ViewState["_EXAMID"]);
            Exams exam = Service<ExamBLL>.Load().RetrieveExamById(examId);
            if (e.Row.RowType == DataControlRowType.DataRow && e.Row.RowIndex != -1)
            {
                // isShow is false on both paths, so queryScores always receives false as its
                // second argument.
                bool isShow = false;
                if (Convert.ToBoolean(ViewState["ISSTUDENT"]))
                {
                    isShow = false;
                }
                ((LinkButton)e.Row.FindControl("QueryButton")).Attributes.Add("onclick",
                    "queryScores(" + this.ExamList.DataKeys[e.Row.RowIndex].Values["Id"].ToString() + "," + isShow.ToString().ToLower() + ")");
                /*-----以下是成绩统计-----*/
                Enum_ScoreLevels? scoreLevel = (Enum_ScoreLevels?)DataBinder.Eval(e.Row.DataItem, "ScoreLevel");
                bool? subPass = (bool?)DataBinder.Eval(e.Row.DataItem, "SubPassed");
                // SubPassed adds a pass or fail suffix to column 2; a null value leaves the cell
                // unchanged.
                if (subPass != null)
                {
                    if ((bool)subPass)
                    {
                        e.Row.Cells[2].Text += "/合格";
                    }
                    else
                    {
                        e.Row.Cells[2].Text += "/不合格";
                    }
                }
                /*-客观题-*/
                double? objScore = (double?)DataBinder.Eval(e.Row.DataItem, "ObjectiveScore");
                if (objScore != null)
                {
                    // The objective score is compared with the exam's PassScore: with PassScore
                    // 60, a score of 60 is marked as a pass and 59.5 as a fail.
                    if (objScore >= exam.PassScore)
                    {
                        e.Row.Cells[3].Text += "/合格";
                    }
                    else
                    {
                        e.Row.Cells[3].Text += "/不合格";
                    }
                }
                /*-考生状态-*/
                Enum_ExamState? examState = (Enum_ExamState?)DataBinder.Eval(e.Row.DataItem, "ExamState");
                Enum_StudentState? centerState = (Enum_StudentState?)DataBinder.Eval(e.Row.DataItem, "CenterStudentState");
                Enum_StudentState? studentState = (Enum_StudentState?)DataBinder.Eval(e.Row.DataItem, "StudentState");
                if (examState != null)
                {
                    // Column 5 shows the absent mark for any state before OnExamination.
                    // Otherwise, when a score level exists, cheating replaces the level with a
                    // fail.
                    if (examState < Enum_ExamState.OnExamination)
                    {
                        e.Row.Cells[5].Text = "(缺考)";
                    }
                    else if (scoreLevel != null)
                    {
                        // The centre's student state wins over the student's own state, and Normal
                        // is the default when both are null.
                        Enum_StudentState? checkState = centerState ?? studentState ?? Enum_StudentState.Normal;
                        if (checkState == Enum_StudentState.Cheating)
                        {
                            e.Row.Cells[5].Text = "不合格";
                        }
                        else
                        {
                            e.Row.Cells[5].Text = EnumDescription.GetDescription(typeof(Enum_ScoreLevels), scoreLevel.Value.ToString());
                        }
                    }

                }
                /*-异常情况-*/
                List<string> list = new List<string>();
                // Column 6 lists cheating and any positive delay; a TimeDelay of 5 adds "延迟了5分钟",
                // and "-" is shown when the list is empty.
                Enum_StudentState? checkState2 = centerState ?? studentState ?? Enum_StudentState.Normal;
                if (checkState2 == Enum_StudentState.Cheating)
                {
                    list.Add("舞弊");
                }
                int? timeDelay = (int?)DataBinder.Eval(e.Row.DataItem, "TimeDelay");
                if ((timeDelay != null) && (timeDelay.Value > 0))
                {
                    list.Add("延迟了" + timeDelay.Value + "分钟");
                }
                if (list.Count > 0)
                {
                    e.Row.Cells[6].Text = list.GetString();
                }
                else
                {
                    e.Row.Cells[6].Text = "-";
                }
            }
        }

        protected void ClassSelect_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The title is cleared first, but Init_SheetsView writes it again from the exam name.
            this.Label1.Text = "";
            Init_SheetsView();
        }

        protected void ExamList_DataBound(object sender, EventArgs e)
        {
            // The header row is moved into a thead section only when there are data rows.
            if (ExamList.Rows.Count > 0)
            {
                ExamList.HeaderRow.TableSection = TableRowSection.TableHeader;
            }
        }

        protected void chkBox_CheckedChanged(object sender, EventArgs e)
        {
            Init_SheetsView();
        }

        protected void Button1_Click1(object sender, EventArgs e)
        {
            try
            {
                if (!FileUpload1.HasFile)
                {
                    throw new ApplicationException("请选择要上传的理论成绩文件");
                }
                // The upload is saved under ~/temp with a timestamp to the second as its name, so
                // two uploads in the same second write the same path.
                string serverPath = HttpContext.Current.Server.MapPath("~/temp") + "/" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".xlsx";
                FileUpload1.SaveAs(serverPath);
                // The exam id is read from the query string here, not from ViewState as the other
                // handlers do.
                int examId = Convert.ToInt32(Request.QueryString["examid"]);
                new ScoreBLL(0).ImportTheoryScore(examId, serverPath);
                // On success the page reloads with an extra time parameter appended with '&', so
                // the new URL differs from the current one.
                Response.Write("<script>alert('导入成功');location.href=location.href+'&time=" + DateTime.Now.ToString("MMddHHmmssffff") + "';</script>");
            }
            catch (Exception ex)
            {
                // Any failure, including a missing file, is shown as an alert with its message
                // encoded for a JavaScript string, then the page reloads.
                Response.Write("<script>alert('导入失败！" + HttpUtility.JavaScriptStringEncode(ex.Message) + "');location.reload();</script>");
            }
        }

        /// <summary>
        /// The caption holds the state: a caption containing "关闭" means publishing is on now, so
        /// this click turns it off.
        /// </summary>
        protected void OpenScore_Org_Click(object sender, EventArgs e)
        {
            bool IsOpen = true;
            if (OpenScore_Org.Text.Contains("关闭"))
            {
                IsOpen = false;
            }
            int examId = Convert.ToInt32(ViewState["_EXAMID"]);
            ExamRegisterConfigBLL BLL = new ExamRegisterConfigBLL();
            ExamRegisterConfig model = BLL.Retrieve(examId);
            // Update receives a new object with only Id and this one flag set; model must exist,
            // which InitScoreOpen guarantees on the first load.
            ExamRegisterConfig EC1 = new ExamRegisterConfig() { Id = model.Id };
            EC1.ScorePublish_Org = IsOpen;
            BLL.Update(EC1);
            // InitScoreOpen rebuilds all three captions, so the next click reads the new state.
            InitScoreOpen();
        }

        /// <summary>
        /// Same toggle as OpenScore_Org_Click, applied to ScorePublish_Company.
        /// </summary>
        protected void OpenScore_Company_Click(object sender, EventArgs e)
        {
            bool IsOpen = true;
            if (OpenScore_Company.Text.Contains("关闭"))
            {
                IsOpen = false;
            }
            int examId = Convert.ToInt32(ViewState["_EXAMID"]);
            ExamRegisterConfigBLL BLL = new ExamRegisterConfigBLL();
            ExamRegisterConfig model = BLL.Retrieve(examId);
            ExamRegisterConfig EC1 = new ExamRegisterConfig() { Id = model.Id };
            EC1.ScorePublish_Company = IsOpen;
            BLL.Update(EC1);
            InitScoreOpen();
        }

        /// <summary>
        /// Same toggle as OpenScore_Org_Click, applied to ScorePublish_Students.
        /// </summary>
        protected void OpenScore_Students_Click(object sender, EventArgs e)
        {
            bool IsOpen = true;
            if (OpenScore_Students.Text.Contains("关闭"))
            {
                IsOpen = false;
            }
            int examId = Convert.ToInt32(ViewState["_EXAMID"]);
            ExamRegisterConfigBLL BLL = new ExamRegisterConfigBLL();
            ExamRegisterConfig model = BLL.Retrieve(examId);
            ExamRegisterConfig EC1 = new ExamRegisterConfig() { Id = model.Id };
            EC1.ScorePublish_Students = IsOpen;
            BLL.Update(EC1);
            InitScoreOpen();
        }


    }
}
