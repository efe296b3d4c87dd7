namespace Web
{
    public partial class showVersion
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.WebControls.Label AdapterVersion;
        protected global::System.Web.UI.WebControls.Label BLLVersion;
        protected global::System.Web.UI.WebControls.Label DALVersion;
        protected global::System.Web.UI.WebControls.Label FrameworkVersion;
        protected global::System.Web.UI.WebControls.Label ModelVersion;
        protected global::System.Web.UI.WebControls.Label WebVersion;
    }
}
