namespace Web
{
    public partial class JudgeManageProficientProgress
    {
        protected global::System.Web.UI.WebControls.HyperLink hyperLnk_back;
        protected global::System.Web.UI.WebControls.HyperLink HyperLinkJGroupProgress;
        protected global::System.Web.UI.WebControls.HyperLink HyperLinkWholeProgress;
        protected global::Web.UserControl.AmbiguousDetailForProficient AmbiguousDetailForProficient1;
    }
}
