/*
 * Handles teacher sign-in and sign-out. A do=logout query logs the user out and reloads this page,
 * and a posted form with uname, upass and identity is checked by TeacherLogin. On success the
 * identity value picks the landing page; on failure the message is shown in an alert.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using BLL = BELDARIO.Exam.BLL;
using Model = BELDARIO.Exam.Model;
using DataAdapter;
using BELDARIO.Exam.BLL;

namespace Web
{
    public partial class login2 : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            if (Request.QueryString["do"] == "logout")
            {
                new Web.User().Logout();
                // Redirecting with endResponse true stops the page, so a logout request never
                // reaches the form check below.
                Response.Redirect("login2.aspx", true);
            }
            if (Request.Form.Count > 0) //如果是form提交过来的
            {
                string name = Request.Form["uname"].Trim();
                string pwd = Request.Form["upass"].Trim();
                string identity = Request.Form["identity"].Trim();//1代表科任老师界面，2代表年级组长，3代表校长
                Web.User userBll = new Web.User();
                var result = userBll.TeacherLogin(name, pwd, "");
                if (result.ok)
                {
                    // Identity 1, 2 and 3 go to JudgeT, JudgeGL and JudgeP. Any other value after
                    // a successful login falls through, and the page renders as usual.
                    if (identity =="1")
                    {
                        Response.Redirect("~/JudgeT.aspx");
                        Response.End();
                        return;
                    }
                    if (identity == "2")
                    {
                        Response.Redirect("~/JudgeGL.aspx");
                        Response.End();
                        return;
                    }
                    if (identity == "3")
                    {
                        Response.Redirect("~/JudgeP.aspx");
                        Response.End();
                        return;
                    }
                }
                else
                {
                    // After the alert, location.replace reloads the page after 100 ms. This
                    // fetches the page again by GET, so the form is not posted a second time.
                    Response.Write("<script type='text/javascript'>alert('" + result.msg + "');"
                       + "setTimeout('location.replace(location.href)',100)</script>");
                    Response.End();
                }
            }
        }
    }

}
