/*
 * Lists the answer sheets a teacher may mark for one exam and sends them to JudgeDetail.aspx for
 * marking. Every load shows progress counts. The sheet grid is filled only when the mySheetIds
 * query value holds IDs, and it is paged with the page number, page size and page count kept in
 * ViewState and passed to a client ShowPager script. The link button fetches the next sheet to
 * mark from the BLL, and person numbers are masked as rows bind.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using BELDARIO.Exam.BLL;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using DataAdapter;

namespace Web
{
    public partial class JudgeSheet : System.Web.UI.Page
    {
        /// <summary>
        /// Read again from the query string on every load.
        /// </summary>
        string examid = "";
        JudgeExamBLL judgeExamBLL;
        AnswerSheetBLL answerSheetBLL;
        /// <summary>
        /// IDs from the mySheetIds query value; without them the grid is never bound.
        /// </summary>
        List<int> MySheetIDs;

        /// <summary>
        /// 修改时间：在页面被创建前检查用户是否登陆
        /// </summary>
        protected void Page_PreInit(object sender, EventArgs e)
        {
            if (!UserState.IsValid)
            {
                Response.Write("<script>alert('登录已失效或无权限，请重新登录!');"
                    + "window.open('/login.htm','_top');</script>");
                Response.End();
            }
        }

        protected void Page_Init(object sender, EventArgs e)
        {
            judgeExamBLL = new JudgeExamBLL(UserState.ID);
            answerSheetBLL = new AnswerSheetBLL(UserState.ID);
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            examid = Request.QueryString["examid"];


            RenderProgress();

            if (!IsPostBack)
            {
                // The first load starts at page 1 with 10 rows per page.
                ViewState["pageNum"] = 1;
                ViewState["rowsPerPage"] = 10;
                Init_SheetsView();
            }

        }

        private void RenderProgress()
        {
            // Convert.ToInt32 gives 0 when examid is missing. A null exam leaves the name label as
            // it is.
            Exams exam = judgeExamBLL.Retrieve(Convert.ToInt32(examid));
            if (exam != null)
            {
                lbl_ExamName.Text = exam.ExamName;
            }
            lbl_ExamName.Visible = true;
            lbl_TotalCount.Visible = true;
            lbl_RemainCount.Visible = true;

            int total = 0;
            int done = 0;
            answerSheetBLL.CountPerson(Convert.ToInt32(examid), AnswerSheetBLL.StaticsScope.ALL, ref  total);
            answerSheetBLL.CountPerson(Convert.ToInt32(examid), AnswerSheetBLL.StaticsScope.DONE_JUDGE, ref done);


            lbl_TotalCount.Text = "题目总数：" + total.ToString();
            lbl_RemainCount.Text = "已经完成：" + done.ToString();

            // Hides the link once every sheet is done, for example when total and done are both
            // 30.
            if (total <= done)
            {
                ReGetSheet_LnkBtn.Visible = false;
            }

        }

        protected void SheetList_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            if (e.CommandName == "start")
            {
                // The row's CommandArgument holds the sheet ID.
                int id = int.Parse(e.CommandArgument.ToString());
                Response.Redirect("JudgeDetail.aspx?sheetid=" + id
                    + "&examid=" + examid);
            }
        }//End of SheetList_RowCommand

        protected void ReGetSheet_LnkBtn_Click(object sender, EventArgs e)
        {
            // If the BLL has a sheet ready, it opens for marking. Otherwise the page stays and the
            // grid header is marked as thead again for the partial postback.
            AnswerSheet aSheet = judgeExamBLL.GetPreJudgePaper(int.Parse(examid));

            if (aSheet != null)
            {
                int id = aSheet.Id.Value;

                Response.Redirect("JudgeDetail.aspx?sheetid=" + id
                    + "&examid=" + examid);
            }
            else
            {
                SheetList.HeaderRow.TableSection = TableRowSection.TableHeader;
            }
        }

        private void Init_SheetsView()
        {
            // Clamps the page: values of 1 or less become 1, and values above the stored maxPage
            // become maxPage. maxPage exists only after an earlier bind; the first call starts at
            // page 1, so that comparison is not reached.
            int currentPageNum = (int)ViewState["pageNum"];
            if (currentPageNum <= 1)
            {
                ViewState["pageNum"] = 1;
            }
            else if (currentPageNum > (int)ViewState["maxPage"])
            {
                ViewState["pageNum"] = ViewState["maxPage"];
            }
            currentPageNum = (int)ViewState["pageNum"];

            ExamBLL examBLL = new ExamBLL(UserState.ID);
            Filter_AnswerSheet filter = new Filter_AnswerSheet();
            String mysheetids = Request.QueryString["mySheetIds"];
            if (mysheetids != null && mysheetids.Length > 0)
            {
                MySheetIDs = mysheetids.GetIntList();
            }

            int rowsPerPage = (int)ViewState["rowsPerPage"];

            if (MySheetIDs != null && MySheetIDs.Count > 0)
            {
                filter.Ids = MySheetIDs;
                // Index 0 of the state list means no state filter. Any other value is parsed by
                // name into Enum_PaperJudgeState.
                if (PaperJudgeState.SelectedIndex != 0)
                {
                    filter.PaperJudgeState = (BELDARIO.Exam.Enum.Enum_PaperJudgeState)Enum.Parse(typeof(BELDARIO.Exam.Enum.Enum_PaperJudgeState), PaperJudgeState.SelectedValue);
                }

                DataList<AnswerSheet> data = new DataList<AnswerSheet>();
                answerSheetBLL.Retrieve(filter, rowsPerPage, currentPageNum, ref data);

                SheetList.DataSource = data.data.rows;
                SheetList.DataBind();

                // Rounds up: 23 sheets at 10 per page give 3 pages.
                int maxPage = ((int)(Math.Ceiling((double)data.count / rowsPerPage)));
                ViewState["maxPage"] = maxPage;

                UpdatePanel1.Update();
                // Passes the page count, current page and rows per page to the client ShowPager
                // function after the partial update.
                ScriptManager.RegisterStartupScript
                    (
                        UpdatePanel1,
                        this.GetType(), "click",
                        "ShowPager(" + maxPage + "," + currentPageNum + "," + rowsPerPage + ");",
                        true
                    );

            }//End of MySheetIDs
        }

        protected void PaperJudgeState_SelectedIndexChanged(object sender, EventArgs e)
        {
            Init_SheetsView();
        }
        protected void RefreshButton_Click(object sender, EventArgs e)
        {
            // PageBox holds "page/rows", so "2/10" selects page 2 with 10 rows.
            ViewState["pageNum"] = Convert.ToInt32(PageBox.Text.Split('/')[0]);
            ViewState["rowsPerPage"] = Convert.ToInt32(PageBox.Text.Split('/')[1]);
            Init_SheetsView();
        }

        protected void Search_Click(object sender, ImageClickEventArgs e)
        {
            Init_SheetsView();
        }

        protected void SheetList_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                // Masks the last two characters of the person number in the second column:
                // "123456" shows as "1234**". A value of two characters or fewer keeps only its
                // first character, so "7" shows as "7**".
                string pn = (string)DataBinder.GetPropertyValue(e.Row.DataItem, "PersonNumber");
                if (pn != null)
                {
                    if (pn.Length > 2)
                    {
                        e.Row.Cells[1].Text = pn.Substring(0, pn.Length - 2) + "**";
                    }
                    else
                    {
                        e.Row.Cells[1].Text = pn[0].ToString() + "**";
                    }
                }
            }
        }//End of SheetList_RowDataBound(object sender, GridViewRowEventArgs e)

        protected void SheetList_DataBound(object sender, EventArgs e)
        {
            // Puts the header row in a thead element.
            SheetList.HeaderRow.TableSection = TableRowSection.TableHeader;
        }
    }//End of Web.JudgeSheet
}//End of Web
