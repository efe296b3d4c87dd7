namespace Web
{
    public partial class JudgeGL_progress
    {
        protected global::System.Web.UI.WebControls.Literal Literal1;
        protected global::System.Web.UI.WebControls.HyperLink HyperLinkBack;
        protected global::Web.UserControl.RoundFirstJudgeProgress RoundFirstJudgeProgress1;
    }
}
