/*
 * Lets a candidate pick a recent exam and identify by ID card number and name. The candidate then
 * either continues to the registration page or downloads a test card PDF. Page_Load fills the exam
 * list once. Button1 checks for an existing registration and hands its ID and the exam ID to
 * register.aspx through session. Button2 clears that session entry. Button3 checks the
 * registration, the exam-student record and the exam's published state before streaming the file.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.IO;

using System.Data.SqlClient;
using BELDARIO.Exam.BLL;
using BELDARIO.Exam.Model.Entity;
using System.Data;
using BELDARIO.Exam.Enum;

namespace Web
{
    public partial class Signup : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // Runs only on first load, so postbacks keep the chosen exam and the entered text.
            if (this.Page.IsPostBack == false)
            {
                TestCardNumber.Text = RealName.Text = "";

                ExamBLL examBLL = new ExamBLL();
                // Keeps exams that are not started, open for registration or published, and that
                // start no earlier than two months ago, newest first.
                var exams = examBLL.RetrieveExamsByState(new Enum_ExamState[] { Enum_ExamState.NotStart, Enum_ExamState.RegOpened, Enum_ExamState.Published }).Where(item => item.ExamStartTime.Value >= DateTime.Now.AddMonths(-2)).OrderByDescending(item => item.ExamStartTime.Value);
                ExamSelector.Items.Clear();
                // The placeholder has an empty value, which every click handler rejects as no exam
                // chosen.
                ExamSelector.Items.Add(new ListItem("请选择考试", ""));
                foreach (var item in exams)
                {
                    ExamSelector.Items.Add(new ListItem(item.ExamName, item.Id.ToString()));
                }
            }
        }
        
        /// <summary>
        /// Checks run in order and stop at the first failure, writing a script alert into the page.
        /// </summary>
        protected void Button1_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(TestCardNumber.Text))
            {
                Response.Write("<script>alert('身份证号不能为空')</script>");
                return;
            }
            if (string.IsNullOrWhiteSpace(RealName.Text))
            {
                Response.Write("<script>alert('姓名不能为空')</script>");
                return;
            }
            if (string.IsNullOrWhiteSpace(ExamSelector.SelectedValue))
            {
                Response.Write("<script>alert('请选择考试')</script>");
                return;
            }

            string idCardNumber = TestCardNumber.Text.Trim();
            string realname = RealName.Text.Trim();
            int examId = int.Parse(ExamSelector.SelectedValue);

            RegisterBLL registerBLL = new RegisterBLL();
            // Confirms that a registration exists for this ID card in the exam before matching the
            // name, so no registration is reported apart from a wrong name.
            if (!registerBLL.CheckIDCardNumberExist(idCardNumber, examId))
            {
                Response.Write("<script>alert('您还未在本场考试下注册，请先注册后再试')</script>");
                return;
            }

            var entry = registerBLL.RetrieveByNameAndIDCard(realname, idCardNumber, examId);
            if (entry != null)
            {
                // register.aspx reads the registration ID and exam ID from session; Redirect ends
                // the request here.
                Session["register"] = entry.Id;
                Session["examId"] = examId;
                Response.Redirect("/register.aspx");
            }
            else
            {
                Response.Write("<script>alert('身份证号与姓名不匹配')</script>");
            }
        }
        protected void Button2_Click(object sender, EventArgs e)
        {
            // Clears the stored registration ID, so register.aspx is reached with no existing
            // registration ID.
            Session["register"] = null;

            Response.Redirect("/register.aspx");
        }
        /// <summary>
        /// Downloads the test card. It needs a registration, an exam-student record found with the
        /// ID card number as the student number, an exact name match, and an exam in Published
        /// state.
        /// </summary>
        protected void Button3_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(TestCardNumber.Text))
            {
                Response.Write("<script>alert('身份证号不能为空')</script>");
                return;
            }
            if (string.IsNullOrWhiteSpace(RealName.Text))
            {
                Response.Write("<script>alert('姓名不能为空')</script>");
                return;
            }
            if (string.IsNullOrWhiteSpace(ExamSelector.SelectedValue))
            {
                Response.Write("<script>alert('请选择考试')</script>");
                return;
            }
            string idCardNumber = TestCardNumber.Text.Trim();
            string realname = RealName.Text.Trim();
            int examId = int.Parse(ExamSelector.SelectedValue);
            //检查该考生是否参加过本场考试
            var tempRegModel = new RegisterBLL().RetrieveByExamIdAndIDCard(idCardNumber, examId);
            if (tempRegModel != null)
            {
                try
                {
                    var student = new ExamStudentBLL().RetrieveStudentByExamIdAndStudentNumber(examId, idCardNumber);
                    if (student != null)
                    {
                        if (student.RealName != realname)
                        {
                            Response.Write("<script>alert('身份证号与姓名不匹配')</script>");
                            return;
                        }

                        if (new ExamBLL().Retrieve(examId, null).ExamState.Value == Enum_ExamState.Published)
                        {
                            string appPath = GlobleVariable.RootPath;
                            // The file is expected at
                            // RootPath/testcards/{examId}/{idCardNumber}.pdf.
                            FileInfo file = new FileInfo(appPath + "/testcards/" + examId + "/" + idCardNumber + ".pdf");

                            if (file.Exists)
                            {
                                Response.Clear();
                                Response.AddHeader("Content-Disposition", "attachment; filename=" + HttpUtility.HtmlDecode("准考证") + ".pdf");
                                Response.AddHeader("Content-Length", file.Length.ToString());
                                Response.ContentType = "application/octet-stream";
                                // Response.End raises ThreadAbortException to stop the page after
                                // the file is written. The catch filter below lets that exception
                                // pass, so it is not shown as an error.
                                Response.Filter.Close();
                                Response.WriteFile(file.FullName);
                                Response.End();
                            }
                            else
                            {
                                Response.Write("<script>alert('未找到对应的准考证')</script>");
                            }
                        }
                        else
                        {
                            Response.Write("<script>alert('考试还未发布，不在下载时间范围内')</script>");
                        }
                    }
                    else
                    {
                        Response.Write("<script>alert('暂时还没有该考生的考务信息')</script>");
                        return;
                    }
                }
                catch (Exception ex) when (!(ex is System.Threading.ThreadAbortException))
                {
                    // JavaScriptStringEncode keeps quotes in the message from breaking the alert
                    // string literal.
                    Response.Write("<script>alert('" + HttpUtility.JavaScriptStringEncode(ex.Message) + "')</script>");
                    return;
                }
            }
            else
            {
                Response.Write("<script>alert('该考生没有参加该场考试，请确认信是否无误')</script>");
            }
        }
    }
}
