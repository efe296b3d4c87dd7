/*
 * Displays the code from MachineCode.GetMachineCode in a label each time the page loads.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using BELDARIO.Exam.BLL.OtherComponents;

namespace Web
{
    public partial class machineCode : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            machineCodeLabel.Text = BELDARIO.Exam.BLL.OtherComponents.MachineCode.GetMachineCode();
        }
    }
}
