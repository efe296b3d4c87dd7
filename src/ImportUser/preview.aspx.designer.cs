namespace Web.ImportUser
{
    public partial class preview
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.ScriptManager ScriptManager1;

        protected global::System.Web.UI.UpdatePanel UpdatePanel1;

        protected global::System.Web.UI.WebControls.LinkButton LinkButton_Import;

        protected global::System.Web.UI.WebControls.DropDownList DropDownList_Filter;

        protected global::System.Web.UI.WebControls.CheckBox CheckBox_RenderImported;

        protected global::System.Web.UI.WebControls.Literal Litera_tips;

        protected global::System.Web.UI.WebControls.Literal tips_row_error;

        protected global::System.Web.UI.WebControls.Literal tips_nonrelation_error;

        protected global::System.Web.UI.WebControls.Literal tips_relation_error;

        protected global::System.Web.UI.WebControls.Literal tips_warn;

        protected global::System.Web.UI.WebControls.GridView GridView1;

        protected global::System.Web.UI.WebControls.DetailsView DetailsView1;
    }
}
