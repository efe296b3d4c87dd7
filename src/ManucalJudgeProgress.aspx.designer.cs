namespace Web
{
    public partial class ManucalJudgeProgress
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.Timer TimerASYNC;
        protected global::System.Web.UI.ScriptManager ScriptManager1;
        protected global::System.Web.UI.UpdatePanel UpdatePanel1;
        protected global::System.Web.UI.WebControls.Literal LiteralExamName;
        protected global::System.Web.UI.WebControls.Literal Literal2;
        protected global::System.Web.UI.WebControls.Literal LiteralTotal;
        protected global::System.Web.UI.WebControls.Literal LiteralJudging;
        protected global::System.Web.UI.WebControls.Literal LiteralJudged;
        protected global::System.Web.UI.WebControls.Literal LiteralPercent;
        protected global::System.Web.UI.WebControls.Literal LiteralUnAllocated;
        protected global::System.Web.UI.WebControls.ListView ListView1;
        protected global::System.Web.UI.WebControls.HiddenField HiddenField_ExamID;
    }
}
