namespace Web.UserControl
{
    public partial class RegionGroupTree
    {
        protected global::System.Web.UI.UpdatePanel UpdatePanel1;
        protected global::System.Web.UI.WebControls.TreeView RegionGroupTreeView;
    }
}
