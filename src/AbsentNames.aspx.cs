/*
 * Shows a paged grid of the student users whose IDs arrive in session, inside an update panel. The
 * ID list is copied from session to view state on the first request so postbacks keep it. Page
 * number, page size and page count also live in view state, and UserInfo_Render uses them to
 * query, bind the grid and send the pager state to the browser.
 */
using DataAdapter;
using BELDARIO.Exam.BLL;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Web
{
    public partial class AbsentNames : System.Web.UI.Page
    {
        StudentUserBLL stuUserBLL;
        List<int> UserIds;
        String classid;

        protected void Page_Init(object sender, EventArgs e)
        {
            stuUserBLL = new StudentUserBLL(UserState.ID);
        }
        protected void Page_PreLoad(object sender, EventArgs e)
        {
            string suid = "";
            // Only the first request reads the session key; on postbacks suid stays empty and the
            // view state copy is used below.
            if (!IsPostBack)
            {
                this.ViewState["ABSENTUSERID"] = suid = Convert.ToString(this.Session["_ABSENTSTUDENTUSERID"]);

            }
            if (suid == "")
            {
                suid = Convert.ToString(this.ViewState["ABSENTUSERID"]);

            }
            UserIds = BELDARIO.Exam.BLL.ExtendMethod.GetIntList(suid);
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                this.ViewState["pageNum"] = 1;
                this.ViewState["rowsPerPage"] = 10;
                UserInfo_Render();
            }
        }
        void UserInfo_Render()
        {
            // Clamps the requested page: 1 or less becomes 1, and anything above the page count
            // saved by the previous render becomes that count. The first load starts at page 1, so
            // it never reads maxPage before it is set.
            int pageNum = Int32.Parse((this.ViewState["pageNum"]).ToString());
            if (pageNum <= 1)
            {
                this.ViewState["pageNum"] = 1;
            }
            else if (pageNum > (int)this.ViewState["maxPage"])
            {
                this.ViewState["pageNum"] = this.ViewState["maxPage"];
            }

            int rowsPerPage = (int)this.ViewState["rowsPerPage"];
            pageNum = (int)this.ViewState["pageNum"];
            var filter = new Filter_StudentUsers() { Ids = UserIds };
            if (classid != null)
            {
                filter.ClassID_Cur = Convert.ToInt32(classid);
            }

            DataList<StudentUser> userList;
            this.stuUserBLL.Retrieve(filter, rowsPerPage, pageNum, out userList);

            this.GridView1.DataSource = userList.data.rows;
            this.GridView1.DataBind();
            // Ceiling division: 23 rows at 10 per page gives 2 + 1 = 3 pages, and 0 rows gives 0
            // pages.
            var maxpage = userList.count / rowsPerPage + (userList.count % rowsPerPage == 0 ? 0 : 1);
            this.ViewState["maxPage"] = maxpage;
            // 更新控件
            UpdatePanel1.Update();
            ScriptManager.RegisterStartupScript(this.UpdatePanel1, GetType(), "click", "ShowPager(" + maxpage + "," + pageNum + "," + rowsPerPage + ",true);", true);
        }
        protected void Button1_Click(object sender, EventArgs e)
        {
            // PageBox holds "page/rows", so "3/20" asks for page 3 at 20 rows; text without a
            // slash, or with non-numbers, throws here.
            this.ViewState["pageNum"] = Convert.ToInt32(this.PageBox.Text.Split('/')[0]);
            this.ViewState["rowsPerPage"] = Convert.ToInt32(this.PageBox.Text.Split('/')[1]);

            UserInfo_Render();
        }
    }
}
