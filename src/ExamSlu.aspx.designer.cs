namespace Web
{
    public partial class ExamSlu
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.WebControls.TextBox SearchKeywords;
    }
}
