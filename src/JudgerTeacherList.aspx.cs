/*
 * Builds the judger setup page for one exam, listing teachers already allocated as priority
 * judgers and, in Flosfer mode, as proficient judgers. ASP.NET runs the handlers in order.
 * Page_PreInit ends the response for an invalid session, and Page_Init creates both BLL objects
 * with the user's ID. Page_PreLoad restores examid and judgemode and adjusts the panels, then
 * Page_Load fills the two repeaters. The exam id and mode are kept in ViewState between postbacks
 * because the fields start fresh on each request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using BELDARIO.Exam.BLL;
using BELDARIO.Exam.Enum;
using System.Web.UI.WebControls;
using System.Data;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using DataAdapter;

namespace Web
{
    public partial class JudgerTeacherList : System.Web.UI.Page
    {
        public int Examid;
        BELDARIO.Exam.Enum.Enum_JudgeMode Judgemode;
        BELDARIO.Exam.BLL.TeacherUserBLL teacherUserBLL;
        BELDARIO.Exam.BLL.JudgeExamBLL judgeExamBLL;
        protected void Page_PreInit(object sender, EventArgs e)
        {
            if (!UserState.IsValid)
            {
                // The written script shows an alert and opens /login.htm in the top window.
                // Response.End stops the page, so the later handlers never run.
                Response.Write("<script>alert('登录已失效或无权限，请重新登录!');window.open('/login.htm','_top');</script>");
                Response.End();
            }
        }

        protected void Page_Init(object sender, EventArgs e)
        {
            teacherUserBLL = new TeacherUserBLL(UserState.ID);
            judgeExamBLL = new JudgeExamBLL(UserState.ID);
        }

        protected void Page_PreLoad(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                var ExamID = Request.QueryString["examid"];
                var judgemode = Request.QueryString["judgemode"];
                // Both values are kept in ViewState as raw strings so postbacks can recover them;
                // a missing value converts to 0.
                ViewState["EXAMID"] = ExamID;
                ViewState["JUDGEMODE"] = judgemode;
                Examid = Convert.ToInt32(ExamID);
                Judgemode = (BELDARIO.Exam.Enum.Enum_JudgeMode)Convert.ToInt32(judgemode);
                //如果是匿名流程不显示优先阅卷老师
                if (Judgemode == Enum_JudgeMode.Anonymity)
                {
                    // Anonymity mode has no priority judger step, so its panel and checkbox are
                    // hidden and the label is retitled.
                    this.Prior_Panel.Visible = false;
                    this.CheckBox1.Visible = false;
                    this.JudgerTitle.Text = "阅卷老师：";
                }
            }
            else
            {
                // Each request builds a new page instance, so the fields hold their defaults here
                // and are refilled from ViewState. Judgemode is restored only while it still
                // equals All.
                if (Examid == 0)
                    Examid = Convert.ToInt32(ViewState["EXAMID"]);
                if (Judgemode == Enum_JudgeMode.All)
                    Judgemode = (BELDARIO.Exam.Enum.Enum_JudgeMode)Convert.ToInt32(ViewState["JUDGEMODE"]);
            }
            // HIDDENFIELD_JUDGEMODE gets 1 for Commercial and 2 for School; any other version
            // leaves it untouched.
            if (SystemInfo.Version == SystemInfo.VersionType.Commercial)
            {
                this.HIDDENFIELD_JUDGEMODE.Value = Convert.ToString(1);
            }
            else if (SystemInfo.Version == SystemInfo.VersionType.School)
            {
                this.HIDDENFIELD_JUDGEMODE.Value = Convert.ToString(2);
            }
            this.HiddenField_ExamID.Value = Convert.ToString(Examid);
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // This runs on every request, so the proficient panel stays hidden across postbacks in
            // Anonymity mode.
            if (this.Judgemode == Enum_JudgeMode.Anonymity)
            {
                Panel_Professional.Visible = false;
            }
            DataTable dt1 = new DataTable();
            dt1.Columns.Add("Id", typeof(int));
            dt1.Columns.Add("Name", typeof(string));
            // Copy gives dt2 the same Id and Name columns, so both repeaters bind to the same
            // shape.
            DataTable dt2 = dt1.Copy();
            if (!IsPostBack)
            {

                dt1.Rows.Clear();
                dt2.Rows.Clear();
                //绑定所有教师
                DataList<TeacherUser> teachers;
                // Loads teachers filtered with Type_NE set to Student; the rows are read from
                // teachers.data.rows.
                teacherUserBLL.Retrieve(
                     new Filter_TeacherUsers
                     {
                         Type_NE = Enum_UserType.Student
                     },
                     int.MaxValue,
                     1,
                     out teachers,
                     null,
                     false);
                var allTeachers = teachers.data.rows;
                //绑定已设置阅卷人
                List<JudgerAllocate> JudgerAllocates = null;
                // JudgerAllocates may come back null or empty, and then both tables stay empty.
                judgeExamBLL.JudgerHasSeted(Examid, out JudgerAllocates);

                allTeachers.ForEach(t =>
                {
                    ListItem item = new ListItem(t.RealName, t.Id.Value.ToString());
                    if (!IsPostBack && JudgerAllocates!=null && JudgerAllocates.Count() > 0)
                    { 
                        //检测是否是优先阅卷人
                        var pJudger = JudgerAllocates.Where(x => x.UserID.Value == t.Id.Value && x.JudgerType == Enum_JudgerType.Priority);
                        // A teacher is added at most once per table, however many matching
                        // allocations exist. For example, in Flosfer mode a teacher with both a
                        // Priority and a ProficientJudger allocation appears once in rep1 and once
                        // in rep2.
                        if (pJudger.Count() > 0)
                        {
                            dt1.Rows.Add(t.Id.Value, t.RealName);
                        }
                    }
                    item.Attributes["class"] = t.Id.Value.ToString();
                    var ats = new AttributeCollection(new StateBag { { "class", t.Id.Value.ToString() } });
                    item.Attributes.Add("class", t.Id.Value.ToString());
                    // Proficient judgers are collected only in Flosfer mode; otherwise dt2 binds
                    // empty.
                    if (Judgemode == Enum_JudgeMode.Flosfer)
                    {
                        ListItem item2 = new ListItem(t.RealName, t.Id.Value.ToString());
                        if (!IsPostBack && JudgerAllocates != null && JudgerAllocates.Count() > 0)
                        {
                            //检测是否是专家阅卷人
                            var rJudger = JudgerAllocates.Where(x => x.UserID.Value == t.Id.Value && x.JudgerType == Enum_JudgerType.ProficientJudger);
                            if (rJudger.Count() > 0)
                            {
                                dt2.Rows.Add(t.Id.Value, t.RealName);
                            }
                        }
                    }

                });
                // Binding happens only on the first request; postbacks do not rebind the
                // repeaters.
                this.rep1.DataSource = dt1;
                rep1.DataBind();
                this.rep2.DataSource = dt2;
                rep2.DataBind();
            }
        }
    }
}
