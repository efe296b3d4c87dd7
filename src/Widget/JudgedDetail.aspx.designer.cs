namespace Web.Widget
{
    public partial class JudgedDetail
    {
        protected global::System.Web.UI.WebControls.ListView ListView1;
    }
}
