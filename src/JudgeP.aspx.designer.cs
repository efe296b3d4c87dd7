namespace Web
{
    public partial class JudgeP
    {
        protected global::System.Web.UI.WebControls.GridView GridViewExamList;
    }
}
