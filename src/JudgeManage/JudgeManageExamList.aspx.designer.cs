namespace Web.JudgeManage
{
    public partial class JudgeManageExamList
    {
        protected global::System.Web.UI.WebControls.GridView ExamList;

        protected global::System.Web.UI.WebControls.TextBox PageBox;

        protected global::System.Web.UI.WebControls.Button RefreshButton;
    }
}
