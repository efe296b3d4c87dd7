/*
 * Lets a student look up results. The exam list shows only exams whose score publishing for
 * students is enabled. A matching name and number puts the test card number in session for
 * examresult.aspx.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using System.Data.SqlClient;
using BELDARIO.Exam.BLL;
using BELDARIO.Exam.Model.Entity;

namespace Web
{
    public partial class userLogin : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // Runs on every request, postbacks included, so a previous lookup is cleared before
            // Button1 can set a new one, and a failed attempt leaves nothing behind.
            Session.Remove("score_serach_testcardnumber");
            if (this.Page.IsPostBack == false)
            {
                TestCardNumber.Text = RealName.Text = "";

                ExamRegisterConfigBLL regConfig = new ExamRegisterConfigBLL();
                var filter = new BELDARIO.Exam.Model.Filter.Filter_ExamRegisterConfig
                {
                    ScorePublish_Students = true
                };

                var examIds = from item in regConfig.Retrieve(filter) select item.ExamId.Value;
                var exams = new ExamBLL().RetrieveExamById(examIds);
                ExamSelector.Items.Clear();
                ExamSelector.Items.Add(new ListItem("请选择考试", ""));
                foreach (var item in exams)
                {
                    ExamSelector.Items.Add(new ListItem(item.ExamName, item.Id.ToString()));
                }
            }
        }
        
        protected void Button1_Click(object sender, EventArgs e)
        {
            // Index 0 is the placeholder item added in Page_Load.
            if (ExamSelector.SelectedIndex == 0)
            {
                Response.Write("<script>alert('请选择考试')</script>");
                return;
            }
            if (string.IsNullOrWhiteSpace(RealName.Text))
            {
                Response.Write("<script>alert('姓名不能为空')</script>");
                return;
            }
            if (string.IsNullOrWhiteSpace(TestCardNumber.Text))
            {
                Response.Write("<script>alert('身份证号不能为空')</script>");
                return;
            }
            string testCardnumber = TestCardNumber.Text.Trim();
            int examId = int.Parse(ExamSelector.SelectedValue);

            //检查该场考试是否存在该考生
            string realName = RealName.Text.Trim();
            // The entered number is matched as the student number within the chosen exam.
            var student = Service<ExamStudentBLL>.Load().RetrieveStudentByExamIdAndStudentNumber(examId, testCardnumber);
            if (student == null)
            {
                Response.Write("<script>alert('该考生没有参加本场考试，请确认信息是否无误')</script>");
                return;
            }

            // The stored name is compared exactly with the trimmed input.
            if (student.RealName == realName)
            {
                // examresult.aspx reads this stored test card number; Redirect ends the request.
                Session["score_serach_testcardnumber"] = student.TestCardNum;
                Response.Redirect("/examresult.aspx");
                return;
            }
            Response.Write("<script>alert('考号与姓名不匹配')</script>");
        }
    }
}
