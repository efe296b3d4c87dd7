namespace Web
{
    public partial class centerExamView
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}
