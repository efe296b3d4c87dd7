namespace Web
{
    public partial class JudgeGL
    {
        protected global::System.Web.UI.WebControls.GridView GridViewExamList;
    }
}
