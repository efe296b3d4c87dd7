/*
 * Serves a page that first turns away requests without a valid login and, when the query has
 * action=download, exports a paper to a Word file and sends the browser to it. The export writes
 * into the folder named by the TempPath app setting under a new random name, then redirects to
 * that file beneath /temp. If the export fails, the exception message is shown in an alert and the
 * window closes. The load, binding and click handlers have empty bodies.
 */
using System;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using BELDARIO.Exam.BLL;

namespace Web
{
    public partial class ExamSlu : System.Web.UI.Page
    {
        protected void Page_PreInit(object sender, EventArgs e)
        {
            //验证登录
            if (!UserState.IsValid)
            {
                Response.Write("<script>alert('登录已失效或无权限，请重新登录!');window.open('/login.htm','_top');</script>");
                // Response.End stops the request here, so a request without a valid login never
                // reaches the download branch.
                Response.End();
            }
            if (Request.QueryString["action"] == "download")
            {

                int id = int.Parse(Request.QueryString["id"]);
                var paperBLL = new PaperBLL(UserState.ID);
                // Format "N" gives 32 hex digits with no hyphens, so each export gets its own file
                // name.
                string filepath = Guid.NewGuid().ToString("N") + ".doc";
                string fullpath = System.Configuration.ConfigurationManager.AppSettings["TempPath"] + "/" + filepath;
                fullpath = Server.MapPath(fullpath);
                var type = (BELDARIO.Exam.BLL.WordProcess.WordFormat)Convert.ToInt32(Request.QueryString["type"]);
                var printType = (BELDARIO.Exam.BLL.WordProcess.PrintStyle)Convert.ToInt32(Request.QueryString["printType"]);
                try
                {

                    // fullpath is passed by ref, so the redirect below uses whatever path
                    // ConvertToWord leaves in it.
                    paperBLL.ConvertToWord(id, ref fullpath, System.Web.HttpContext.Current.Server.MapPath(ConfigurationManager.AppSettings["TempPath"]), "", type, printType);
                    // The index comes from a copy with backslashes turned into slashes, which has
                    // the same length, so it marks the last separator of either kind in fullpath;
                    // that tail, separator included, is appended to /temp.
                    Response.Redirect("/temp" + fullpath.Substring(fullpath.Replace("\\", "/").LastIndexOf('/')));
                }
                catch (Exception ex)
                {
                    Response.Write("<script>alert('" + HttpUtility.JavaScriptStringEncode(ex.Message) + "');window.close();</script>");
                    Response.End();
                }
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
            }
        }


        private void Init_List(bool isInit = false)
        {
        }


        private void BindColumns_PaperParam()
        {
        }

        private void BindColumns_Papers()
        {
        }

        private void BindColumns_UniPaperSlu()
        {
        }


        private void AddOperationBtn()
        {
        }

        private void UpdateViewState(int totalNum, int rowsPerPage, int pageNum)
        {
        }


        private void Init_PapersList(bool isInit)
        {
        }


        private void Init_PaperParamList(bool isInit)
        {
        }


        protected void Button1_Click(object sender, EventArgs e)
        {
        }


        protected void SolutionList_PreRender(object sender, EventArgs e)
        {
        }


        protected void PaperTypeSelect_SelectedIndexChanged(object sender, EventArgs e)
        {
        }
    }
}
