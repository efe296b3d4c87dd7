/*
 * Runs for every page that uses this master and writes the integer form of SystemInfo.Version into
 * the sysVersion hidden field.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using BELDARIO.Exam.BLL;
using BELDARIO.Exam.Model.Entity;

namespace Web.JudgeManage
{
    public partial class JudgeManage : System.Web.UI.MasterPage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            sysVersion.Value = Convert.ToInt32(SystemInfo.Version).ToString();
        }
    }
}
