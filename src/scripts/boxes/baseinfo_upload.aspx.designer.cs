namespace Web.scripts.boxes
{
    public partial class baseinfo_upload
    {
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl form;

        protected global::System.Web.UI.WebControls.FileUpload @file;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl result;
    }
}
