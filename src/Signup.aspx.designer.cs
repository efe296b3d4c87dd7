namespace Web
{
    public partial class Signup
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.WebControls.TextBox TestCardNumber;

        protected global::System.Web.UI.WebControls.TextBox RealName;

        protected global::System.Web.UI.WebControls.DropDownList ExamSelector;

        protected global::System.Web.UI.WebControls.Button Button1;

        protected global::System.Web.UI.WebControls.Button Button2;

        protected global::System.Web.UI.WebControls.Button Button3;
    }
}
