namespace Web.UserControl
{
    public partial class AmbiguousDetailForProficient
    {
        protected global::System.Web.UI.WebControls.Literal LiteralTotalAmbiguousAfterRound1;
        protected global::System.Web.UI.WebControls.Literal LiteralTotalAmbiguousAfterRound2;
        protected global::System.Web.UI.WebControls.Literal LiteralMyDoneSize;
        protected global::System.Web.UI.WebControls.GridView gridViewAmbiguousDetailList;
        protected global::System.Web.UI.WebControls.TextBox PageBox;
        protected global::System.Web.UI.WebControls.Button RefreshButton;
    }
}
