namespace Web
{
    public partial class AbsentNames
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.ScriptManager ScriptManager1;

        protected global::System.Web.UI.UpdatePanel UpdatePanel1;

        protected global::System.Web.UI.WebControls.GridView GridView1;

        protected global::System.Web.UI.WebControls.TextBox PageBox;

        protected global::System.Web.UI.WebControls.Button RefreshButton;
    }
}
