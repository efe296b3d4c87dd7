namespace Web
{
	public partial class JudgeDetail2
	{
		protected global::System.Web.UI.HtmlControls.HtmlHead Head1;
		protected global::System.Web.UI.HtmlControls.HtmlForm form1;
		protected global::System.Web.UI.WebControls.Label LabelExamName;
		protected global::System.Web.UI.WebControls.Label lbl_TotalCount;
		protected global::System.Web.UI.WebControls.Literal ltl_JudgedCount;
		protected global::System.Web.UI.WebControls.Label LabelGotOnLast;
		protected global::System.Web.UI.WebControls.Label LabelJudging;
		protected global::System.Web.UI.WebControls.Literal ltl_JudgingCount;
		protected global::System.Web.UI.WebControls.Literal lbl_RemainCount;
		protected global::System.Web.UI.WebControls.Panel PanelBack;
		protected global::System.Web.UI.WebControls.HyperLink HyperLinkBack;
		protected global::System.Web.UI.WebControls.HiddenField hfield_examid;
		protected global::System.Web.UI.WebControls.HiddenField HiddenField_DetailIdList;
		protected global::System.Web.UI.WebControls.HiddenField HiddenField_JudgeModeList;
		protected global::System.Web.UI.WebControls.HiddenField HiddenField_JudgeTimesList;
		protected global::System.Web.UI.WebControls.DataList DataList1;
		protected global::System.Web.UI.WebControls.HyperLink HyperLinkNext;
		protected global::System.Web.UI.WebControls.HiddenField HiddenFieldExamID;
		protected global::System.Web.UI.WebControls.HiddenField HiddenFieldUserID;
		protected global::System.Web.UI.WebControls.HiddenField HiddenFieldASDID;
		protected global::System.Web.UI.WebControls.HiddenField HiddenFieldJudgerType;
		protected global::System.Web.UI.WebControls.HiddenField HiddenFieldTotalTimesOnRound1;
		protected global::System.Web.UI.WebControls.HiddenField HiddenFieldAmbiguousID;
		protected global::System.Web.UI.WebControls.HiddenField HiddenFieldJudgeDetailID;
		protected global::System.Web.UI.WebControls.HiddenField HiddenFieldIamArbiter;
		protected global::System.Web.UI.WebControls.HiddenField HiddenFieldJudgeVersion;
		protected global::System.Web.UI.WebControls.Label Label1;
	}
}
