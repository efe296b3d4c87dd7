namespace Web.JudgeManage
{
	public partial class JudgeManageTaskAllocate
	{
		protected global::System.Web.UI.ScriptManagerProxy ScriptManagerProxy1;
		protected global::System.Web.UI.WebControls.HyperLink HyperLinkBack;
		protected global::System.Web.UI.UpdatePanel UpdatePanel1;
		protected global::System.Web.UI.WebControls.PlaceHolder PlaceHolder1;
		protected global::System.Web.UI.WebControls.Literal Literal1;
		protected global::System.Web.UI.WebControls.GridView JudgeGroupList;
		protected global::System.Web.UI.WebControls.Button refresh_btn;
		protected global::System.Web.UI.WebControls.Button refresh_btn_post;
		protected global::System.Web.UI.WebControls.HiddenField HiddenField_ExamID;
		protected global::System.Web.UI.WebControls.PlaceHolder PlaceHolderProficient;
		protected global::System.Web.UI.WebControls.GridView ProficientList;
		protected ConfigJudgeGroup addOrUpdateJudgeGroup;
	}
}
