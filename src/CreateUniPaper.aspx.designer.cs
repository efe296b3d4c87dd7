namespace Web
{
    public partial class CreateUniPaper
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.ScriptManager ScriptManager1;

        protected global::System.Web.UI.WebControls.RadioButton byPaperParam;

        protected global::System.Web.UI.WebControls.RadioButton byFixedPaper;

        protected global::System.Web.UI.UpdatePanel UpdatePanel2;

        protected global::System.Web.UI.WebControls.GridView SolutionList;

        protected global::System.Web.UI.WebControls.Button RefreshBtn;
    }
}
