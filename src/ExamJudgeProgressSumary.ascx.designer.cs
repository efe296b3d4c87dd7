namespace Web
{
    public partial class ExamJudgeProgressSumary
    {
        protected global::System.Web.UI.WebControls.Label LabelDoneASD;
        protected global::System.Web.UI.WebControls.Label LabelDoneASDPercent;
        protected global::System.Web.UI.WebControls.Label LabelDoneASD_Nomal;
        protected global::System.Web.UI.WebControls.Label LabelDoneASD_JGroupLeader;
        protected global::System.Web.UI.WebControls.Label LabelDoneASD_Proficient;
        protected global::System.Web.UI.WebControls.Label LabelJudging;
        protected global::System.Web.UI.WebControls.Label LabelJudgingPercent;
        protected global::System.Web.UI.WebControls.Label LabelJudging_Nomal;
        protected global::System.Web.UI.WebControls.Label LabelJudging_JGroupLeader;
        protected global::System.Web.UI.WebControls.Label LabelJudging_Proficient;
        protected global::System.Web.UI.WebControls.Label LabelCountOfAmbiguous;
        protected global::System.Web.UI.WebControls.Label LabelCountOfAmbiguousPercent;
        protected global::System.Web.UI.WebControls.Label LabelCountOfAmbiguous_FirstTrial;
        protected global::System.Web.UI.WebControls.Label LabelCountOfAmbiguous_Retrial;
        protected global::System.Web.UI.WebControls.Label LabelRemainder;
        protected global::System.Web.UI.WebControls.Label LabelRemainderPercent;
    }
}
