namespace Web
{
    public partial class Register
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.WebControls.TextBox Name;

        protected global::System.Web.UI.WebControls.DropDownList Sex;

        protected global::System.Web.UI.WebControls.Image Image1;

        protected global::System.Web.UI.WebControls.FileUpload FileUpload1;

        protected global::System.Web.UI.WebControls.Button ImageUploadBtn;

        protected global::System.Web.UI.WebControls.DropDownList Position;

        protected global::System.Web.UI.WebControls.DropDownList Currency;

        protected global::System.Web.UI.WebControls.TextBox IDCard;

        protected global::System.Web.UI.WebControls.DropDownList ExamSelector;

        protected global::System.Web.UI.WebControls.TextBox CompanyCodeBox;

        protected global::System.Web.UI.WebControls.Button CheckCode;

        protected global::System.Web.UI.WebControls.TextBox Email;

        protected global::System.Web.UI.WebControls.TextBox CompanyName;

        protected global::System.Web.UI.WebControls.TextBox QQNO;

        protected global::System.Web.UI.WebControls.TextBox CellPhone;

        protected global::System.Web.UI.WebControls.Button Save;
    }
}
