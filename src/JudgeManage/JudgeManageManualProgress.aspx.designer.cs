namespace Web.JudgeManage
{
	public partial class JudgeManageManualProgress
	{
		protected global::System.Web.UI.ScriptManagerProxy ScriptManagerProxy2;
		protected global::System.Web.UI.WebControls.HyperLink hyperLnk_back;
		protected global::System.Web.UI.WebControls.HyperLink HyperLinkProficientProgress;
		protected global::System.Web.UI.WebControls.HyperLink HyperLinkWholeProgress;
		protected global::System.Web.UI.WebControls.HiddenField HiddenFieldCurrentJGroupID;
		protected global::System.Web.UI.WebControls.Button refreshBtn;
		protected global::System.Web.UI.UpdatePanel UpdatePanel1;
		protected global::System.Web.UI.WebControls.Label LabelKpOfNames;
		protected global::System.Web.UI.WebControls.Label LabelJGroupLeaderName;
		protected global::System.Web.UI.WebControls.Label LabelTotalASDByTeacher;
		protected ExamJudgeProgressSumary ProgressSumary;
		protected global::Web.UserControl.RoundFirstJudgeProgress RoundFirstJudgeProgress1;
		protected global::Web.UserControl.RoundFirstJudgeFinshedASD RoundFirstJudgeFinshedASD1;
	}
}
