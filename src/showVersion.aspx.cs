/*
 * Fills six labels with the version strings that AllDllVersion reports for the assemblies in the
 * site's bin folder, one label per DllType, on every load including postbacks.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace Web
{
    public partial class showVersion : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            init();
        }
        private void init()
        {
            // The bin path is mapped from the application root, so the versions shown follow the
            // assemblies actually deployed.
            AllDllVersion adv = new AllDllVersion(Context.Server.MapPath("~/bin"));
            BLLVersion.Text = adv.GetVersion(AllDllVersion.DllType.Bll);
            DALVersion.Text = adv.GetVersion(AllDllVersion.DllType.SQLServerDAL);
            FrameworkVersion.Text = adv.GetVersion(AllDllVersion.DllType.Framework);
            AdapterVersion.Text = adv.GetVersion(AllDllVersion.DllType.DataAdapter);
            ModelVersion.Text = adv.GetVersion(AllDllVersion.DllType.Model);
            WebVersion.Text = adv.GetVersion(AllDllVersion.DllType.Web);
        }
    }
}
