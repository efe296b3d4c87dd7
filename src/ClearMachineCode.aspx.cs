/*
 * Lets an operator who knows a configured password reset the stored hash on the first exam
 * package. The outcome is reported as a script alert written straight into the response.
 */
using BELDARIO.Exam.BLL;
using BELDARIO.Exam.Model.Entity;
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace Web
{
    public partial class ClearMachineCode : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }

        protected void Button1_Click(object sender, EventArgs e)
        {
            // The typed text must match the ClearMachineCodePassword app setting exactly. Any
            // mismatch only shows the password error alert.
            if (this.TextBox1.Text == System.Configuration.ConfigurationManager.AppSettings["ClearMachineCodePassword"])
            {
                PackageBLL packageBll = new PackageBLL();
                // Only the first package returned is touched; when there are none, the "not found"
                // alert is shown instead.
                var package = packageBll.GetAllPackages().FirstOrDefault();
                if (package != null)
                {
                    // The update entity carries just the Id and a single-space
                    // ExamPackageHashCode; every other property stays at its default.
                    Package ep = new Package
                    {
                        Id = package.Id,
                        ExamPackageHashCode = " "
                    };
                    packageBll.Update(ep);
                    Response.Write("<script>alert('清除成功')</script>");
                }
                else
                {
                    Response.Write("<script>alert('未找到可用考试')</script>");
                }
            }
            else
            {
                Response.Write("<script>alert('清除密码错误')</script>");
            }
        }
    }
}
