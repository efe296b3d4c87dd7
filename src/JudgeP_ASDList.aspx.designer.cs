namespace Web
{
    public partial class JudgeP_ASDList
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.ScriptManager ScriptManager1;
        protected global::System.Web.UI.WebControls.Literal Literal1;
        protected global::System.Web.UI.WebControls.HyperLink HyperLinkBack;
        protected global::Web.UserControl.AmbiguousDetailForProficient AmbiguousDetailForProficient1;
    }
}
