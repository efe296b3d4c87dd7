namespace Web
{
    public partial class machineCode
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.WebControls.Label machineCodeLabel;
    }
}
