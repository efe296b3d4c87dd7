using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using BELDARIO.Exam.BLL;

namespace Web.scripts.boxes
{
    public partial class baseinfo_upload : System.Web.UI.Page
    {



    }
}
