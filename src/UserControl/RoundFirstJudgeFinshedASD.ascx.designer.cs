namespace Web.UserControl
{
    public partial class RoundFirstJudgeFinshedASD
    {
        protected global::System.Web.UI.WebControls.CheckBox CheckBoxDisplayAll;
        protected global::System.Web.UI.WebControls.Literal LiteralTotal;
        protected global::System.Web.UI.WebControls.Literal LiteralTotalAmbiguousAfterRound1;
        protected global::System.Web.UI.WebControls.Literal LiteralMyDoneSize;
        protected global::System.Web.UI.WebControls.GridView gridViewAmbiguousDetailList;
        protected global::System.Web.UI.WebControls.HiddenField AmbiguousDetailsID;
        protected global::System.Web.UI.WebControls.TextBox PageBox;
        protected global::System.Web.UI.WebControls.Button RefreshButton;
    }
}
