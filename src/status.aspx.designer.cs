namespace Web
{
    public partial class status
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm statusForm;
        protected global::System.Web.UI.WebControls.Repeater onlineList;
    }
}
