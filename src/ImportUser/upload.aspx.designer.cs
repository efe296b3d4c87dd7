namespace Web.ImportUser
{
    public partial class upload
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}
