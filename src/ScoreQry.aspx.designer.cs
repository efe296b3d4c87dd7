namespace Web
{
    public partial class ScoreQry
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;

        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.ScriptManager ScriptManager1;

        protected global::System.Web.UI.UpdatePanel UpdatePanel1;

        protected global::System.Web.UI.WebControls.GridView ExamList;

        protected global::System.Web.UI.WebControls.TextBox PageBox;

        protected global::System.Web.UI.WebControls.Button RefreshButton;

        protected global::System.Web.UI.WebControls.HiddenField _EXAMID_HiddenField;
    }
}
