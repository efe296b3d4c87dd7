namespace Web
{
    public partial class ConfigJudgeGroup
    {
        protected global::System.Web.UI.WebControls.TextBox TextBox1;

        protected global::System.Web.UI.WebControls.Literal Literal1;

        protected global::System.Web.UI.WebControls.HiddenField HiddenField_ExamID;
    }
}
