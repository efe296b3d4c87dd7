namespace Web
{
    public partial class JudgerTaskSize
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.WebControls.GridView GridView1;
    }
}
