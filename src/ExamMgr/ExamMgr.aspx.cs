/*
 * Lists exams in a paged, filterable grid and adds actions to each row according to the exam's
 * state. Page_PreInit turns away users without the view permissions. In child-school mode it also
 * sends users whose center session is no longer alive to the center login. Every refresh, filter,
 * sort or paging event writes the page number and page size into ViewState and calls
 * Init_ExamsView. Init_ExamsView clamps the page, fetches exams locally or from the center web
 * service, binds ExamList and stores maxPage. ExamList_PreRender then rewrites the bound cells
 * into display text, row numbers and buttons.
 */
using System;
using System.Web;
using System.Linq;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using BELDARIO.Exam.BLL;
using BELDARIO.Exam.Enum;
using System.Drawing;
using System.Data.SqlClient;
using DataAdapter;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using NPOI.SS.Formula.Functions;
using Web.UserControl;
using Web.centerService;
using Newtonsoft.Json;
using System.Drawing.Imaging;

namespace Web.ExamMgr
{
    public partial class ExamMgr1 : System.Web.UI.Page
    {
        protected void Page_PreInit(object sender, EventArgs e)
        {
            // The role-range check below matters only when the install is not Standard or has no
            // school mode; a Standard install with a school mode passes on a valid login alone.
            UserRoleRangeBindInfosBLL userRoleRange = new UserRoleRangeBindInfosBLL();
            //非法登录
            if (!UserState.IsValid || (SystemInfo.Version != SystemInfo.VersionType.Standard || SystemInfo.SchoolMode == SystemInfo.SchoolExamMode.None) && !userRoleRange.CheckSpecialPermisionOfUser(UserState.ID, new BELDARIO.Exam.Enum.Enum_Operations[] { Enum_Operations.ViewExams, Enum_Operations.ExportTastDatasInPackage, Enum_Operations.ViewExamDetails }, true))
            {

                // The alert and the redirect to the login page run in the browser; Response.End on
                // the next line stops the rest of the page lifecycle.
                Response.Write("<script>alert('当前用户没有进入考务管理的权限(即查看考试列表权限)');location.replace('/login.htm');</script>");
                Response.End();
            }
            // In child-school mode, if CheckAlive returns false for the stored center session, the
            // top frame is replaced with the center login and this page is passed as the return
            // path.
            if (SystemInfo.SchoolMode == SystemInfo.SchoolExamMode.Child && !new CenterServiceSoapClient("CenterServiceSoap", SystemInfo.CenterServerIPAddress).CheckAlive(UserState.CenterServiceID))
            {

                Response.Write("<script>window.open('/centerLogin.html?old=/ExamMgr/ExamMgr.aspx','_top');</script>");
                Response.End();
            }

        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // Paging state lives in ViewState so it survives the partial postbacks of
            // UpdatePanel1; these defaults hold until the first refresh.
            if (!IsPostBack)
            {
                ViewState["pageNum"] = 1;
                ViewState["rowsPerPage"] = 10;
                ViewState["maxPage"] = 1;
                //其他版本在回发（刷新、筛选、翻页）时列出考试
                if (SystemInfo.Version == SystemInfo.VersionType.Standard)
                    Init_ExamsView();
            }
        }

        /// <summary>
        /// Clamps the requested page, collects the filter controls, fetches one page of exams and
        /// binds it, then stores the new maxPage and asks the client to redraw the pager. Clamping
        /// uses the maxPage from the previous fetch, so a page beyond it falls back to that last
        /// known page.
        /// </summary>
        private void Init_ExamsView()
        {
            int pageNum = (int)ViewState["pageNum"];
            // Example: prePage on page 1 gives 0, which becomes 1; nextPage on page 3 of 3 gives
            // 4, which becomes 3.
            if (pageNum <= 1) ViewState["pageNum"] = 1;
            else if (pageNum > (int)ViewState["maxPage"])
                ViewState["pageNum"] = ViewState["maxPage"];
            pageNum = (int)ViewState["pageNum"];
            int rowsPerPage = (int)ViewState["rowsPerPage"];

            ExamsList_ContentPanel.Visible = true;
            ExamBLL exambll = new ExamBLL(UserState.ID);

            DataList<Exams> exams;
            Filter_Exam filter = new Filter_Exam();

            // The first entry of each select means no filter; any other value must parse as an
            // enum name or Enum.Parse throws.
            if (ExamStateSelect.SelectedIndex != 0) filter.ExamState = (Enum_ExamState)Enum.Parse(typeof(Enum_ExamState), ExamStateSelect.SelectedValue);
            if (SearchKeywords.Text != "") filter.ExamNameLike = SearchKeywords.Text;
            if (ExamModeSelect.SelectedIndex != 0) filter.ExamMode = (Enum_ExamMode)Enum.Parse(typeof(Enum_ExamMode), ExamModeSelect.SelectedValue);
            if (ExamMgr_PaperTypeSelect.SelectedIndex != 0) filter.PaperType = (Enum_PaperType)Enum.Parse(typeof(Enum_PaperType), ExamMgr_PaperTypeSelect.SelectedValue);
            // The sort order always comes from the select; there is no unset entry for it.
            ExamBLL.SortOrder orderRule = (ExamBLL.SortOrder)Enum.Parse(typeof(ExamBLL.SortOrder), SortOrderSelect.SelectedValue);

            filter.State = Enum_State.Valid;
            // Basic installs and installs without a school mode query the local database; the last
            // argument hides details when the user lacks the ViewExamDetails permission. The
            // center paths below send only the session id and paging values, so filters and sort
            // order only affect this local query.
            if (SystemInfo.Version == SystemInfo.VersionType.Basic || SystemInfo.SchoolMode == SystemInfo.SchoolExamMode.None)
            {
                exambll.RetrieveBrief(filter, rowsPerPage, pageNum, orderRule, out exams, false, !Service<UserRoleRangeBindInfosBLL>.Load().CheckSpecialPermisionOfUser(Enum_Operations.ViewExamDetails));
            }
            else
            {
                //从总校拿考试
                if (SystemInfo.SchoolMode == SystemInfo.SchoolExamMode.Child)
                {
                    centerService.CenterServiceSoapClient csc1 = new CenterServiceSoapClient("CenterServiceSoap", SystemInfo.CenterServerIPAddress);
                    // The center returns JSON, which is deserialized into the same DataList<Exams>
                    // shape the local query produces.
                    exams = JsonProvider.GetObjectFromJson<DataList<Exams>>(csc1.GetExamInfo(UserState.CenterServiceID, rowsPerPage, pageNum));
                }
                else
                {
                    string loginCenterSerivceUrl = HttpContext.Current.Request.Url.AbsoluteUri;
                    String[] array = loginCenterSerivceUrl.Split('/');
                    string center = "";
                    for (int i = 0; i < array.Length - 1; i++)
                    {
                        center += array[i] + "/";
                    }
                    center += "centerService.asmx";

                    centerService.CenterServiceSoapClient csc2 = new CenterServiceSoapClient("CenterServiceSoap", center);
                    BELDARIO.Exam.Model.Entity.UserInfo user;
                    // The parent logs in to its own center service with the local user's stored
                    // name and password. It keeps the returned id in UserState.CenterServiceID for
                    // the following center call.
                    new UserBLL().Retrieve(UserState.ID, out user);
                    //该用户这个用户名信息跟总校用户信息相同
                    UserState.CenterServiceID = csc2.Login(user.UserName, user.Password, true, VersionHelper.Current);
                    exams = JsonProvider.GetObjectFromJson<DataList<Exams>>(csc2.GetExamInfo(UserState.CenterServiceID, rowsPerPage, pageNum));
                }
                // Both center paths run the client function centerExamMode after the partial
                // postback.
                ScriptManager.RegisterStartupScript(UpdatePanel1, GetType(), "hide", "centerExamMode();", true);
            }
            ExamList.DataSource = exams.data.rows;
            ExamList.DataBind();


            // Ceiling division: 23 exams at 10 per page give 2 + 1 = 3 pages, 20 exams give
            // exactly 2, and 0 exams give 0.
            int maxPage = exams.count / rowsPerPage + (exams.count % rowsPerPage == 0 ? 0 : 1);
            ViewState["maxPage"] = maxPage;
            // UpdatePanel1 is refreshed explicitly, and ShowPager receives the page count, current
            // page and page size so the client can draw the pager.
            UpdatePanel1.Update();
            ScriptManager.RegisterStartupScript(UpdatePanel1, GetType(), "click", "ShowPager(" + maxPage + "," + pageNum + "," + rowsPerPage + ");", true);
        }

        #region 分页控制
        /// <summary>
        /// Only moves the page number; results out of range, such as 0 or maxPage + 1, are clamped
        /// in Init_ExamsView.
        /// </summary>
        protected void JumpToButton(object sender, CommandEventArgs e)
        {
            switch (e.CommandName)
            {
                case "firstPage":
                    ViewState["pageNum"] = 1;
                    break;
                case "lastPage":
                    ViewState["pageNum"] = ViewState["maxPage"];
                    break;
                case "prePage":
                    ViewState["pageNum"] = (int)ViewState["pageNum"] - 1;
                    break;
                case "nextPage":
                    ViewState["pageNum"] = (int)ViewState["pageNum"] + 1;
                    break;
                default:
                    break;
            }
            Init_ExamsView();
        }
        #endregion

        /// <summary>
        /// Runs after binding and rewrites each row in place. Cell 0 holds the exam id and cell 8
        /// the raw state name; both are read before they are replaced by a row number and a state
        /// description. Row numbers continue across pages, so page 3 with 10 rows per page starts
        /// at 21.
        /// </summary>
        protected void ExamList_PreRender(object sender, EventArgs e)
        {
                int rowsPerPage = (int)ViewState["rowsPerPage"];
                int rowIndexCount = (Convert.ToInt32(ViewState["pageNum"]) - 1) * rowsPerPage + 1;
                string id;
                Enum_ExamState currentState;
                ExamBLL exambll = new ExamBLL();
                foreach (GridViewRow row in ExamList.Rows)
                {
                  // Any exception inside a row is swallowed: that row stays formatted only up to
                  // the failing step, and processing continues with the next row.
                  try
                  {
                    id = row.Cells[0].Text;
                    currentState = (Enum_ExamState)Enum.Parse(typeof(Enum_ExamState), row.Cells[8].Text);
                    row.Cells[3].Text = DateTime.Parse(row.Cells[3].Text).ToString("yyyy.MM.dd HH:mm");
                    row.Cells[4].Text = DateTime.Parse(row.Cells[4].Text).ToString("yyyy.MM.dd HH:mm");
                    Enum_ExamMode examMode = (Enum_ExamMode)Enum.Parse(typeof(Enum_ExamMode), row.Cells[5].Text);
                    row.Cells[5].Text = examMode.ToDescription();
                    row.Cells[6].Text = EnumDescription.GetDescription(typeof(Enum_PaperType), row.Cells[6].Text);

                    // An empty bound cell renders as &nbsp;, so both forms count as empty and are
                    // shown as a dash.
                    if (row.Cells[7].Text.Trim() == " " || row.Cells[7].Text.Replace("&nbsp;", "") == "")
                    {
                        row.Cells[7].Text = "-";
                    }

                    row.Cells[8].Text = currentState.ToDescription();

                    // Local mode: which buttons show depends on the exam state, and each button's
                    // ID gets the exam id so the rendered client IDs differ per row.
                    if (SystemInfo.Version == SystemInfo.VersionType.Basic || SystemInfo.SchoolMode == SystemInfo.SchoolExamMode.None)
                    {

                        var OpenButton = (LinkButton)row.Cells[9].FindControl("OpenButton");
                        OpenButton.Visible = false;
                        OpenButton.ID = "openexam-" + id;
                        if (currentState == Enum_ExamState.Created)
                        {
                            OpenButton.Text = "立即开启";
                            OpenButton.Visible = true;
                            var EditButton = (LinkButton)row.Cells[9].FindControl("EditButton");
                            EditButton.Visible = true;
                            // Cell 5 already holds the mode description here, so this compares
                            // against the class-exam description. Class exams open the edit dialog
                            // with mode 1 and other exams with mode 2; the callback clicks
                            // RefreshButton to reload the list.
                            if (row.Cells[5].Text == "班级考试")
                            {
                                EditButton.OnClientClick = "InitAddExamShow('" + id + "', 1, function () {  $('#RefreshButton').click(); });return false;";
                            }
                            else
                            {
                                EditButton.OnClientClick = "InitAddExamShow('" + id + "', 2, function () {  $('#RefreshButton').click(); });return false;";
                            }
                        }
                        var CloseButton = (LinkButton)row.Cells[9].FindControl("CloseButton");
                        CloseButton.Visible = false;
                        CloseButton.ID = "closeexam-" + id;
                        if (currentState == Enum_ExamState.Current)
                        {
                            CloseButton.Text = "立即结束";
                            CloseButton.Visible = true;
                        }
                        LinkButton deletBtn = (LinkButton)row.Cells[9].FindControl("DeleteButton");
                        // With the static client ID mode, the delete link renders with the id exam
                        // followed by the exam id, so client script can find it directly.
                        deletBtn.ClientIDMode = System.Web.UI.ClientIDMode.Static;
                        deletBtn.ID = "exam" + id;

                        // The exam name link calls ShowExamInfo on the client, and its text is
                        // shortened by SubStringThenAppendEllipsis with 23.
                        var hyperLink = (HyperLink)row.Cells[1].Controls[0];
                        hyperLink.NavigateUrl = "javascript:ShowExamInfo('" + id + "');";
                        hyperLink.Text = hyperLink.Text.SubStringThenAppendEllipsis(23);
                        row.Cells[0].Text = (rowIndexCount++).ToString();
                        // The count tooltip reads as expected examinees for class exams and as
                        // attempts for other modes.
                        if (row.Cells[5].Text == "班级考试")
                        {
                            row.Cells[7].ToolTip = "应考人数：" + row.Cells[7].Text + "人";
                        }
                        else
                        {
                            row.Cells[7].ToolTip = "实考人次：" + row.Cells[7].Text + "人次";
                        }
                        // A running exam is shown in red and cannot be deleted.
                        if (currentState == Enum_ExamState.Current)
                        {
                            row.Cells[8].ForeColor = System.Drawing.Color.Red;
                            deletBtn.Visible = false;
                        }

                        //判断是否有错误信息
                        if (currentState == Enum_ExamState.CreateExamError)
                        {
                            // For CreateExamError the state text becomes a red link that shows the
                            // error message, and editing is offered again with the same mode rule
                            // as for Created.
                            row.Cells[8].Text = "<a href=\"javascript:;\" style=\"color:red\" onclick=\"showErrMsg(" + id + ");\" >" + row.Cells[8].Text + "</a>";
                            var editIcon = (LinkButton)row.Cells[9].FindControl("EditButton");
                            editIcon.Visible = true;
                            if (row.Cells[5].Text == "班级考试")
                            {
                                editIcon.OnClientClick = "InitAddExamShow('" + id + "', 1, function () {  $('#RefreshButton').click(); });return false;";
                            }
                            else
                            {
                                editIcon.OnClientClick = "InitAddExamShow('" + id + "', 2, function () {  $('#RefreshButton').click(); });return false;";
                            }
                        }
                        else if (currentState == Enum_ExamState.Creating)
                        {
                            deletBtn.Visible = false;
                            // While an exam is being created, the state cell spans two columns and
                            // shows a loading image. showExamCreateLoading is registered under one
                            // key, so it is registered only once per response however many rows
                            // are creating.
                            row.Cells[8].ColumnSpan = 2;
                            row.Cells[8].Text = "<label style=\"color:red\">创建中</label><img class=\"creating\" src=\"/images/ajax-loader(2).gif\" />";
                            ScriptManager.RegisterStartupScript(UpdatePanel1, GetType(), "refreshState", "showExamCreateLoading();", true);
                        }
                    }
                    else
                    {
                        // Center mode: rows are read-only except for the links set below, and the
                        // exam name links to the center view page.
                        row.Cells[2].Text = "中心";
                        row.Cells[5].ForeColor = System.Drawing.Color.Red;
                        //设置按钮全无
                        ((LinkButton)row.Cells[9].FindControl("EditButton")).Visible = false;
                        ((LinkButton)row.Cells[9].FindControl("CloseButton")).Visible = false;
                        ((LinkButton)row.Cells[9].FindControl("DeleteButton")).Visible = false;
                        ((LinkButton)row.Cells[9].FindControl("OpenButton")).Visible = false;
                        ((HyperLink)row.Cells[1].Controls[0]).NavigateUrl = "/centerExamView.aspx?examid=" + id;
                        row.Cells[0].Text = (rowIndexCount++).ToString();
                        //添加判断
                        Exams exam;
                        // Each row makes its own RetrieveDetails call to read the exam's state and
                        // arrangement mode.
                        exambll.RetrieveDetails(Convert.ToInt32(id), out exam);
                        if (SystemInfo.SchoolMode == SystemInfo.SchoolExamMode.Parent)
                        {
                            if (exam.ExamState == Enum_ExamState.CreateExamAndArrangeOK)
                            {
                                //存在开启按钮 点击开启
                                LinkButton linkButton1 = (LinkButton)row.Cells[9].FindControl("OpenButton");
                                linkButton1.Text = "开启考试";
                                linkButton1.Visible = true;
                                // The open link passes openBigExam the id of the first exam room
                                // returned for this exam, together with the exam id.
                                ExamRoom examRoom = new ExamRoomBLL().RetrieveExamRoomsByExamId(Convert.ToInt32(id)).FirstOrDefault();
                                linkButton1.OnClientClick = "openBigExam(" + examRoom.Id + "," + id + ");return false;";
                            }
                        }
                        //添加上传考试结果
                        if (SystemInfo.SchoolMode == SystemInfo.SchoolExamMode.Parent && (currentState == Enum_ExamState.ChildSchoolEditedCompleted || (exam.ArrangeMentMode.Value == Enum_ArrangeMentMode.StudentOrderNumber && currentState != Enum_ExamState.CreateExamAndArrangeOK && currentState != Enum_ExamState.Created)))
                        {
                            
                                // Parent schools get an upload link when the child school has
                                // finished editing. They also get it when the arrangement is by
                                // student order number and the exam is neither Created nor
                                // CreateExamAndArrangeOK.
                                HyperLink h_Res = (HyperLink)row.Cells[9].FindControl("hyperLink");
                                h_Res.Visible = true;
                                h_Res.Text = "上传考试结果";
                                h_Res.NavigateUrl = "/centerExamView.aspx?examid=" + id;
                            
                        }
                        else if (SystemInfo.SchoolMode == SystemInfo.SchoolExamMode.Parent && currentState == Enum_ExamState.DownLoadEnd)
                        {
                            //存在链接
                            HyperLink hyperLink = (HyperLink)row.Cells[9].FindControl("hyperLink");
                            // Once download has ended, the parent is offered a re-upload through
                            // the same center view page.
                            hyperLink.Visible = true;
                            hyperLink.Text = "重新上传";
                            hyperLink.NavigateUrl = "/centerExamView.aspx?examid=" + id;
                        }
                        else if (SystemInfo.SchoolMode == SystemInfo.SchoolExamMode.Child && currentState == Enum_ExamState.ExamEnd)
                        {
                            //存在链接
                            HyperLink hyperLink = (HyperLink)row.Cells[9].FindControl("hyperLink");
                            // Child schools get the package download link once the exam has ended.
                            hyperLink.Visible = true;
                            hyperLink.Text = "下载考务包";
                            hyperLink.NavigateUrl = "/centerExamView.aspx?examid=" + id;
                        }
                    }
                  }
                  catch
                  {

                  }
                }
        }

        protected void ExamStateSelect_SelectedIndexChanged(object sender, EventArgs e)
        {
            Init_ExamsView();
        }
        protected void SortOrderSelect_SelectedIndexChanged(object sender, EventArgs e)
        {
            Init_ExamsView();
        }
        /// <summary>
        /// PageBox holds page and rows per page separated by a slash, and an empty box becomes
        /// 1/15. Example: 3/20 sets page 3 with 20 rows per page; Init_ExamsView then clamps the
        /// page against the last maxPage.
        /// </summary>
        protected void Button1_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(PageBox.Text))
            {
                PageBox.Text = "1/15";
            }
            ViewState["pageNum"] = Convert.ToInt32(PageBox.Text.Split('/')[0]);
            ViewState["rowsPerPage"] = Convert.ToInt32(PageBox.Text.Split('/')[1]);
            Init_ExamsView();
        }

        protected void ExamModeSelect_SelectedIndexChanged(object sender, EventArgs e)
        {
            Init_ExamsView();
        }

        protected void ExamList_DataBound(object sender, EventArgs e)
        {
            //确保<tr>被生成在一个<thead>块中
            GridView gridView = sender as GridView;
            // The header row is moved into a thead section only when rows were bound.
            if (gridView.Rows.Count > 0)
            {
                gridView.HeaderRow.TableSection = TableRowSection.TableHeader;
            }
        }
    }

}
