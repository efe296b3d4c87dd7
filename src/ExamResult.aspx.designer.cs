namespace Web
{
    public partial class ExamResult
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.WebControls.Label RealName;

        protected global::System.Web.UI.WebControls.Label IDCardNumber;

        protected global::System.Web.UI.WebControls.Label ObjecScore;

        protected global::System.Web.UI.WebControls.Label TheoryScore;
    }
}
