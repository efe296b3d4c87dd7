namespace Web
{
    public partial class ExportScoreStaticsFile
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}
