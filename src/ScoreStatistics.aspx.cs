/*
 * Shows the score statistics of one exam, optionally narrowed to one class or school. PreInit
 * rejects expired logins, Init creates the business objects, and PreLoad resolves the exam ID from
 * a posted hidden field or the examid query value, which ViewState keeps across postbacks. The
 * first Load fills the class list and, in the big version, the school list. InitStatisticsView
 * then fetches the statistics, has chart images written into ~/temp, and binds the labels, images
 * and two lists. Changing the class reruns that view, and PreRender adjusts the paper-score label
 * and adds a sticky-title script.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Web.Utility;
using BELDARIO.Exam.BLL;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.DAL;
using System.Text;
using System.IO;
using System.Drawing.Drawing2D;
using BELDARIO.Exam.BLL.Judge;
using System.Runtime.Serialization.Json;

namespace Web
{
    public partial class ScoreStatistics : System.Web.UI.Page
    {
        /// <summary>
        /// Created anew in Page_Init on every request; three of them take the logged-in user's ID.
        /// </summary>
        ScoreStaticsBLL scoreStaticsBLL;
        ExamBLL examBLL;
        ExamSessionBLL examSessionBLL;
        ExamStudentBLL examStudentBLL;

        /// <summary>
        /// Set from the paper score after a successful retrieval; like every field here, it returns
        /// to its default on each request.
        /// </summary>
        int TotalScore;//试卷总分
        int ExamID;//考试ID
        /// <summary>
        /// Filled through ref by ScoreStaticsBLL.Retrieve; Scores is then stored in Session as
        /// JSON.
        /// </summary>
        List<string> ProblemTypeNames;
        List<float> Scores;
        Control ctrl;
        /// <summary>
        /// Overwritten for each class in the Page_Load loop, so it ends as the last class's title:
        /// with classes A then B it holds B's. Postbacks restore it from ViewState["BROKENTITLE"].
        /// </summary>
        private string brokenTitle = "";

        #region 页面事件处理
        /// <summary>
        /// An invalid login gets an alert and is sent to /login.htm in the top window; Response.End
        /// stops the request before any later page event runs.
        /// </summary>
        protected void Page_PreInit(object sender, EventArgs e)
        {
            if (!UserState.IsValid)
            {
                Response.Write("<script>alert('登录已失效，请重新登录!');window.open('/login.htm','_top');</script>");
                Response.End();
            }
        }
        protected void Page_Init(object sender, EventArgs e)
        {
            scoreStaticsBLL = new ScoreStaticsBLL(UserState.ID, false);
            examBLL = new ExamBLL(UserState.ID);
            examSessionBLL = new ExamSessionBLL(UserState.ID);
            examStudentBLL = new ExamStudentBLL();
        }
        protected void Page_PreLoad(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                // Only the first request reads the posted hidden field; postbacks rely on the copy
                // held in ViewState.
                ViewState["_EXAMID"] = Request.Form["_EXAMID_HiddenField"];
                // A missing field ends the request with an alert and opens
                // /JudgeExam_DetailView.aspx in the same window. A field that is present but empty
                // falls back to the examid query value below.
                if (ViewState["_EXAMID"] == null)
                {
                    Response.Write("<script>alert('未获取到考试编号，请返回上级菜单后重试!');window.open('/JudgeExam_DetailView.aspx','_self');</script>");
                    Response.End();
                }
                if (string.IsNullOrEmpty(Convert.ToString(ViewState["_EXAMID"])))
                {
                    ViewState["_EXAMID"] = Request.QueryString["examid"];
                }
            }
            // The page instance is new on each request, so ExamID starts at zero and is loaded
            // from ViewState here each time; a null value converts to 0.
            if (ExamID == 0)
            {
                ExamID = Convert.ToInt32(ViewState["_EXAMID"]);
            }

        }
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                List<Classe> classes = null;
                examSessionBLL.RetriveClassesByExamId(Convert.ToInt32(ViewState["_EXAMID"]), ref classes);
                Dictionary<int, string> classesDic = new Dictionary<int, string>();
                // Index 0 is the "all classes" entry. InitStatisticsView treats it as no class
                // filter because it filters only when SelectedIndex is above zero.
                ddlClasses.Items.Clear();
                ListItem liAll = new ListItem();
                liAll.Text = "所有班级";
                liAll.Selected = true;
                ddlClasses.Items.Add(liAll);

                foreach (Classe item in classes)
                {
                    // Dictionary.Add throws if two classes share an Id.
                    classesDic.Add(item.Id.Value, item.ClassName);
                    ListItem li = new ListItem();

                    // The small version labels a class by grade and class, the big version by
                    // school, grade and class; either way the item value is the class ID.
                    if (SystemInfo.Version == SystemInfo.VersionType.small)
                    {
                        li.Text = item.Gradename + " " + item.ClassName;
                        brokenTitle = item.Gradename + "·" + item.ClassName + "的成绩";
                        ViewState["BROKENTITLE"] = brokenTitle;
                    }
                    if (SystemInfo.Version == SystemInfo.VersionType.big)
                    {
                        li.Text = item.SchoolName + " " + item.Gradename + " " + item.ClassName;
                        brokenTitle = item.SchoolName + "·" + item.Gradename + "·" + item.ClassName + "的成绩";
                        ViewState["BROKENTITLE"] = brokenTitle;
                    }
                    li.Value = item.Id.Value.ToString();
                    ddlClasses.Items.Add(li);
                }
                //是大版本获取学校
                if (SystemInfo.Version == SystemInfo.VersionType.big)
                {
                    ddlSchools.Visible = true;
                    // School IDs and names for this exam follow an "all schools" entry at index 0,
                    // so that index also means no school filter.
                    Dictionary<int, string> schoolList = examStudentBLL.RetrieveSchoolID(ExamID);
                    ddlSchools.Items.Clear();
                    ListItem li = new ListItem();
                    li.Text = "所有学校";
                    li.Selected = true;
                    ddlSchools.Items.Add(li);

                    foreach (KeyValuePair<int, string> pair in schoolList)
                    {
                        ListItem liNew = new ListItem(pair.Value, pair.Key.ToString());
                        ddlSchools.Items.Add(liNew);
                    }
                }

                // Runs after both lists are filled, so the initial selections apply no class or
                // school filter.
                InitStatisticsView();
            }
            else
            {
                // Fields reset on every request, so a postback takes the title back from
                // ViewState.
                if (brokenTitle.IsNullOrEmpty())
                {
                    brokenTitle = Convert.ToString(ViewState["BROKENTITLE"]);
                }
            }
        }

        private void InitStatisticsView()
        {
            Exams exams;
            examBLL.RetrieveDetails(Convert.ToInt32(ViewState["_EXAMID"]), out exams);

            // The filter always carries the exam ID. Class and school are added only when a real
            // entry, not the index-0 "all" entry, is selected.
            Filter_ResultStatistics filter = new Filter_ResultStatistics();
            filter.examID = exams.Id.Value;

            if (ddlClasses.SelectedIndex > 0)
            {
                filter.ClassID = Convert.ToInt32(ddlClasses.SelectedValue);
            }
            if (ddlSchools.SelectedIndex > 0)
            {
                filter.SchoolID = Convert.ToInt32(ddlSchools.SelectedValue);
            }

            BELDARIO.Exam.Model.Entity.ScoreStatistics statistics = null;
            string savePath = Server.MapPath("~/temp");
            // Both versions get pie and bar charts; the big version adds the standard distribution
            // graph and the small one the broken line graph. Any other version asks for no
            // pictures.
            ScoreStaticsBLL.GeneratePicOptions generatePicOption = ScoreStaticsBLL.GeneratePicOptions.None;

            if (SystemInfo.Version == SystemInfo.VersionType.big)
            {
                generatePicOption = ScoreStaticsBLL.GeneratePicOptions.Pie | ScoreStaticsBLL.GeneratePicOptions.Bar | ScoreStaticsBLL.GeneratePicOptions.StdRateGraph;
            }
            else if (SystemInfo.Version == SystemInfo.VersionType.small)
            {
                generatePicOption = ScoreStaticsBLL.GeneratePicOptions.Pie | ScoreStaticsBLL.GeneratePicOptions.Bar | ScoreStaticsBLL.GeneratePicOptions.BrokenGraph;
            }
            // Retrieve fills statistics, Scores and ProblemTypeNames through ref and writes the
            // requested images under ~/temp, which is passed for both path arguments.
            Enum_Result retValue = scoreStaticsBLL.Retrieve(filter, ref statistics, ref Scores, ref ProblemTypeNames, savePath, savePath, generatePicOption);

            if (retValue == Enum_Result.Success)
            {
                // The score list goes to Session as JSON under the key GetBrokenLineGraph.
                Session["GetBrokenLineGraph"] = TransferToJson(Scores);
                InitLabel(statistics);
                TotalScore = statistics.PaperScore.Value;

                if (SystemInfo.Version == SystemInfo.VersionType.big)
                {
                    // Only the file name is kept, so each image must sit directly in ~/temp; a
                    // path ending in pie_3.png becomes ~/temp/pie_3.png.
                    ImgBrokenLine.ImageUrl = "~/temp/" + System.IO.Path.GetFileName(statistics.StandardDistributionGraphFilePath);

                }
                else if (SystemInfo.Version == SystemInfo.VersionType.small)
                {
                    ImgBrokenLine.ImageUrl = "~/temp/" + System.IO.Path.GetFileName(statistics.BrokenGraphFilePath);
                }

                imgBar.ImageUrl = "~/temp/" + System.IO.Path.GetFileName(statistics.BarGraphFilePath);
                imgPie.ImageUrl = "~/temp/" + System.IO.Path.GetFileName(statistics.PieGraphFilePath);
                ListView1.DataSource = statistics.KnowledgePointOfRate;
                ListView1.DataBind();
                ErrorDetailList.DataSource = statistics.ErrorDetails;
                ErrorDetailList.DataBind();
            }
            else if (retValue == Enum_Result.EmptyRecord)
            {
                // When there are no records, the user sees an alert and the browser goes back one
                // page. Any other result leaves the page without data.
                ClientScript.RegisterClientScriptBlock(this.GetType(), "NoRecordKey", "alert(\"目前该考试无统计数据！点击确定将返回。\");history.go(-1);", true);
            }
        }
        /// <summary>
        /// Fills one row of the most-missed questions list.
        /// </summary>
        protected void ErrorDetailList_ItemDataBound(object sender, ListViewItemEventArgs e)
        {
            // Header, empty and other item kinds carry no data and are skipped.
            if (e.Item.ItemType == ListViewItemType.DataItem)
            {
                Literal ltr_id = e.Item.FindControl("ltr_id") as Literal;
                Literal ltr_content = e.Item.FindControl("ltr_content") as Literal;
                Literal ltr_kpname = e.Item.FindControl("ltr_kpname") as Literal;
                Literal ltr_errorcount = e.Item.FindControl("ltr_errorcount") as Literal;
                Literal ltr_errorrate = e.Item.FindControl("ltr_errorrate") as Literal;
                Literal ltr_totalDifficulty = e.Item.FindControl("ltr_totalDifficulty") as Literal;
                Literal ltr_expectedDifficulty = e.Item.FindControl("ltr_expectedDifficulty") as Literal;

                // These unboxing casts need the bound values to be exactly int and double; any
                // other boxed type throws InvalidCastException.
                string id = ((int)DataBinder.Eval(e.Item.DataItem, "ProbID")).ToString();
                string fileName = (string)DataBinder.Eval(e.Item.DataItem, "ProbInfo.ProblemFileName");
                string shortText = Web.Utility.String.Ellipsis((string)DataBinder.Eval(e.Item.DataItem, "ProbInfo.ProContentText"), 555);
                string kpName = (string)DataBinder.Eval(e.Item.DataItem, "KpName");
                string errorcount = ((int)DataBinder.Eval(e.Item.DataItem, "ErrorCount")).ToString();
                // The error rate shows CurrentDifficulty rounded to two places, so 0.456 displays
                // as 0.46.
                string errorrate = Math.Round((double)DataBinder.Eval(e.Item.DataItem, "CurrentDifficulty"), 2).ToString("F2");

                string problemContent = "";
                // The problem file is read from ~/temp with the system default encoding, then
                // cleaned and its image sources rewritten. A missing file makes the StreamReader
                // constructor throw, and binding stops.
                using (System.IO.StreamReader sr = new System.IO.StreamReader(Server.MapPath("~/temp") + "/" + fileName, Encoding.Default))
                {
                    problemContent = sr.ReadToEnd();
                    problemContent = Web.Utility.String.Clean(problemContent, true);
                    problemContent = HTMLHelper.FixImageSrc(problemContent);
                }

                ltr_content.Text = shortText;
                ltr_kpname.Text = kpName;
                ltr_errorcount.Text = errorcount;
                ltr_errorrate.Text = errorrate;
                // Total and expected difficulty use the same two-place rounding as the error rate.
                ltr_totalDifficulty.Text = Math.Round((double)DataBinder.Eval(e.Item.DataItem, "TotalDifficulty"), 2).ToString("F2");
                ltr_expectedDifficulty.Text = Math.Round((double)DataBinder.Eval(e.Item.DataItem, "ExpectedDifficulty"), 2).ToString("F2");
            }
        }
        #endregion
        protected void ListView1_LayoutCreated(object sender, EventArgs e)
        {
            // Keeps the layout's tablePlaceHolder control each time ListView1 builds its layout.
            ctrl = ListView1.FindControl("tablePlaceHolder");
        }
        protected void Page_PreRender(object sender, EventArgs e)
        {
            // A paper score of -1 is replaced by a note that papers in practice mode carry
            // differing scores.
            if (lbl_ExamScore.Text == "-1")
            {
                lbl_ExamScore.Text = "(练习模式下各试卷分值不一致)";
            }
            // The script pins the #title element to the top once the window scrolls past its
            // starting offset, and restores it otherwise. With a start of 200 px, a scroll of 250
            // px fixes it at top 0.
            ClientScript.RegisterClientScriptBlock(this.GetType(), "positionKey",
                " $(document).ready(function () {" +

                "  var elm = $('#title');" +
                " var startPos = $(elm).offset().top;" +

                "  $.event.add(window, 'scroll', function () {" +
                " var p = $(window).scrollTop();" +

                "  $(elm).css('position', ((p) > startPos) ? 'fixed' : 'static');" +
                " $(elm).css('top', ((p) > startPos) ? '0px' : '');" +
                "  });" +

                " })",
            true);
        }

        /// <summary>
        /// Rebuilds the statistics with the current class and school selections.
        /// </summary>
        protected void ddlClasses_SelectedIndexChanged(object sender, EventArgs e)
        {
            InitStatisticsView();
        }
        #region 页面控件
        protected string GetValue(object d)
        {
            if (d == null || d.ToString() == "-200.00%" || d.ToString() == "-100.00%" || d.ToString() == "-1" || d.ToString().IsNullOrEmpty())
                return "-";
            else
            {
                if (Convert.ToDouble(d) < 0.01)
                    return "<1.00%";
                else
                    return Convert.ToDouble(d).ToString("P2");

            }
        }
        /// <summary>
        /// 初始化Label
        /// </summary>
        /// <param name="scoreStatistics"></param>
        private void InitLabel(BELDARIO.Exam.Model.Entity.ScoreStatistics scoreStatistics)
        {

            this.lblExamName.Text = scoreStatistics.ExamName;

            #region 统计基本信息
            // Each label is set only when its value is present, so a null value leaves the label's
            // current text.
            if (scoreStatistics.PaperScore != null)
                this.lbl_ExamScore.Text = Convert.ToString(scoreStatistics.PaperScore);

            // Duration() makes a negative time span positive before it is shown.
            this.lbl_ExamDuration.Text = scoreStatistics.ExamSessionTimeSpan == null ? "" : scoreStatistics.ExamSessionTimeSpan.Value.Duration().ToString();
            if (scoreStatistics.ExamStartTime != null)
                this.lbl_ExamTime.Text = scoreStatistics.ExamStartTime.Value.ToString("MM月dd日 HH:mm") + " - " + scoreStatistics.ExamEndTime.Value.ToString("MM月dd日 HH:mm");

            this.lbl_ExamSolution.Text = scoreStatistics.ExamSolution.IsNullOrEmpty() ? "-" : scoreStatistics.ExamSolution.ToString();

            if (scoreStatistics.PaperType != null)
                this.lbl_PaperType.Text = scoreStatistics.PaperType.ToString();

            if (scoreStatistics.ShouldArriveStudents != null)
                this.lbl_ShouldArriveCount.Text = Convert.ToString(scoreStatistics.ShouldArriveStudents);
            if (scoreStatistics.ActualArriveStudents != null)
                this.lbl_ActualArriveCount.Text = Convert.ToString(scoreStatistics.ActualArriveStudents);

            if (scoreStatistics.ActiveHandInStudents != null)
                this.lbl_HandCount.Text = Convert.ToString(scoreStatistics.ActiveHandInStudents);

            if (scoreStatistics.AutoHandInStudents != null)
                this.lbl_AutoHandCount.Text = Convert.ToString(scoreStatistics.AutoHandInStudents);

            this.lbl_MaxScore.Text = string.Format("{0}分", (scoreStatistics.MaxScore ?? 0).ToString());
            this.lbl_MinScore.Text = string.Format("{0}分", (scoreStatistics.MinScore ?? 0).ToString());

            // The absent students' user IDs go to Session as a string under _ABSENTSTUDENTUSERID.
            Session["_ABSENTSTUDENTUSERID"] = scoreStatistics.AbsentStudentUserID.GetString();

            // The rate is rounded to two places before p2 formatting, so 0.1234 becomes 0.12 and
            // shows as 12.00 percent.
            if (scoreStatistics.RateOfAbsent != null)
                this.lbl_AbsentRate.Text = Math.Round(scoreStatistics.RateOfAbsent.Value, 2).ToString("p2");


            // The three thresholds are multiplied by the paper score. With excellent 0.9, well
            // 0.75, fail 0.6 and a paper of 100, the bands are at least 90, 75 to under 90, 60 to
            // under 75, and under 60.
            double excellent = Convert.ToDouble(SystemSettingsBLL.GetVolatileValue(SystemSettingsBLL.Enum_Key.ThresholdValueForExcellent, true));
            double well = Convert.ToDouble(SystemSettingsBLL.GetVolatileValue(SystemSettingsBLL.Enum_Key.ThresholdValueForWell, true));
            double fail = Convert.ToDouble(SystemSettingsBLL.GetVolatileValue(SystemSettingsBLL.Enum_Key.ThresholdValueForFail, true));
            if (scoreStatistics.PaperScore != null)
            {
                this.lbl_Excellent.Text = "优秀:得分≥" + (excellent * scoreStatistics.PaperScore.Value) + "（分）";
                this.lbl_Well.Text = "良好:" + (well * scoreStatistics.PaperScore.Value) + "（分）≤得分＜" + (excellent * scoreStatistics.PaperScore.Value) + "（分）";
                this.lbl_General.Text = "一般:" + (fail * scoreStatistics.PaperScore.Value) + "（分）≤得分＜" + (well * scoreStatistics.PaperScore.Value) + "（分）";
                this.lbl_Fail.Text = "不及格:得分＜" + (fail * scoreStatistics.PaperScore.Value) + "（分）";
            }

            if (scoreStatistics.AverageScore != null)
                this.lbl_average.Text = Math.Round(scoreStatistics.AverageScore.Value, 2).ToString();
            if (scoreStatistics.VarianceOfClass != null)
                this.lbl_variance.Text = Math.Round(scoreStatistics.VarianceOfClass.Value, 2).ToString();
            #endregion

        }

        /// <summary>
        /// 构建表格
        /// </summary>
        /// <param name="BehindTheSeventhData"></param>
        /// <returns></returns>
        private Table builtTable(List<string> BehindTheSeventhData)
        {
            // The count of problem type names sets how many extra header columns are added; null
            // means none.
            int ItemAbout = 0;
            if (BehindTheSeventhData != null)
                ItemAbout = BehindTheSeventhData.Count;
            Table table = new Table();
            table.GridLines = GridLines.Both;
            table.ControlStyle.BorderStyle = BorderStyle.Inset;

            //第一行
            TableRow row_BodyKp = new TableRow();
            TableHeaderCell cell_kpName = new TableHeaderCell();
            cell_kpName.RowSpan = 3;
            cell_kpName.CssClass = "lb1";
            cell_kpName.Text = "知识点名称";
            row_BodyKp.Cells.Add(cell_kpName);

            TableHeaderCell cell_kpTotalScore = new TableHeaderCell();
            cell_kpTotalScore.RowSpan = 3;
            cell_kpTotalScore.CssClass = "lb2";
            cell_kpTotalScore.Text = "知识点总分";
            row_BodyKp.Cells.Add(cell_kpTotalScore);

            TableHeaderCell cell_kpAvgScore = new TableHeaderCell();
            cell_kpAvgScore.RowSpan = 3;
            cell_kpAvgScore.CssClass = "lb3";
            cell_kpAvgScore.Text = "知识点平均分";
            row_BodyKp.Cells.Add(cell_kpAvgScore);

            TableHeaderCell cell_KpRate = new TableHeaderCell();
            // The score-rate header spans one rate column, three difficulty columns and one column
            // per problem type, so two type names make it span 6.
            cell_KpRate.ColumnSpan = 4 + ItemAbout;
            cell_KpRate.Text = "得分率";
            row_BodyKp.Cells.Add(cell_KpRate);

            //第二行
            TableRow row_Second = new TableRow();
            TableHeaderCell cell_KpRateOfScore = new TableHeaderCell();
            // This cell spans rows two and three, so row three starts directly with the hard,
            // moderate and easy cells.
            cell_KpRateOfScore.RowSpan = 2;
            cell_KpRateOfScore.CssClass = "lb4";
            cell_KpRateOfScore.Text = "知识点得分率";
            row_Second.Cells.Add(cell_KpRateOfScore);
            TableHeaderCell cell_KpDifficulty = new TableHeaderCell();
            cell_KpDifficulty.ColumnSpan = 3;
            cell_KpDifficulty.Text = "难度";
            row_Second.Cells.Add(cell_KpDifficulty);
            // The problem-type group cell and its per-type cells are added only when the list is
            // not null.
            if (BehindTheSeventhData != null)
            {
                TableHeaderCell cell_PapeStyle = new TableHeaderCell();
                cell_PapeStyle.ColumnSpan = ItemAbout;
                cell_PapeStyle.Text = "题型 ";
                row_Second.Cells.Add(cell_PapeStyle);
            }
            TableRow row_Third = new TableRow();
            TableHeaderCell cell_Hard = new TableHeaderCell();
            cell_Hard.CssClass = "lb5";
            cell_Hard.Text = "难 ";
            row_Third.Cells.Add(cell_Hard);
            TableHeaderCell cell_Moderate = new TableHeaderCell();
            cell_Moderate.CssClass = "lb6";
            cell_Moderate.Text = "中等";
            row_Third.Cells.Add(cell_Moderate);
            TableHeaderCell cell_Easy = new TableHeaderCell();
            cell_Easy.CssClass = "lb7";
            cell_Easy.Text = "容易";
            row_Third.Cells.Add(cell_Easy);
            if (BehindTheSeventhData != null)
            {
                foreach (var q in BehindTheSeventhData)
                {
                    TableHeaderCell cell_PapeStyleData = new TableHeaderCell();
                    cell_PapeStyleData.Text = q;
                    row_Third.Cells.Add(cell_PapeStyleData);
                }

            }
            // Rows are added in this order because the row and column spans above assume a
            // three-row header.
            table.Rows.Add(row_BodyKp);
            table.Rows.Add(row_Second);
            table.Rows.Add(row_Third);
            table.CssClass = "HeadOfKpTab";
            return table;
        }

        #region 实体Json转换方法。
        /// <summary>
        /// 对象转化JSON的方法
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        /// <returns></returns>
        public string TransferToJson<T>(T obj)
        {
            // The serializer is built for the runtime type of obj, and the stream's bytes are
            // decoded as UTF-8 to give the JSON text.
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(obj.GetType());
            using (MemoryStream stream = new MemoryStream())
            {
                serializer.WriteObject(stream, obj);
                return System.Text.Encoding.UTF8.GetString(stream.ToArray());
            }
        }


        /// <summary>
        /// json转换为对象
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="jsonStr"></param>
        /// <returns></returns>
        public T TransferToObject<T>(string jsonStr)
        {
            // Activator needs a public parameterless constructor on T. The fresh instance is
            // returned as is when jsonStr is null; otherwise it only supplies the runtime type for
            // the serializer.
            T obj = Activator.CreateInstance<T>();
            MemoryStream stream = null;
            if (jsonStr != null)
            {
                stream = new MemoryStream();
                stream.Flush();
                using (stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(jsonStr)))
                {


                    return (T)new DataContractJsonSerializer(obj.GetType()).ReadObject(stream);


                }
            }
            else
            {
                return obj;
            }
        }
        #endregion

        #endregion
    }
}
