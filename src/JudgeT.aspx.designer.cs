namespace Web
{
    public partial class JudgeT
    {
        protected global::System.Web.UI.WebControls.GridView GridViewExamList;
    }
}
