namespace Web
{
    public partial class JudgeGL_ASDList
    {
        protected global::System.Web.UI.ScriptManagerProxy ScriptManagerProxy1;
        protected global::System.Web.UI.WebControls.Literal Literal1;
        protected global::System.Web.UI.WebControls.HyperLink HyperLinkBack;
        protected global::Web.UserControl.RoundFirstJudgeFinshedASD RoundFirstJudgeFinshedASD1;
    }
}
