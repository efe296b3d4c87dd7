namespace Web.Widget
{
    public partial class UpdateTaskSizeByUser
    {
        protected global::System.Web.UI.WebControls.Literal Literal1;
        protected global::System.Web.UI.WebControls.TextBox TextBox1;
        protected global::System.Web.UI.WebControls.Button Button1;
        protected global::System.Web.UI.WebControls.Literal LiteralTips;
        protected global::System.Web.UI.WebControls.HiddenField HiddenFieldMaxValue;
    }
}
