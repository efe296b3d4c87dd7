/*
 * Shows, page by page, how marking of one exam is allocated among its judging teachers. The exam
 * ID comes from the query string on first load and is kept in ViewState for postbacks, together
 * with page number, rows per page and the last page count. InitView loads one page from
 * JudgeExamBLL, binds the grid and calls the client ShowPager script, whose page box drives later
 * requests.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using BELDARIO.Exam.BLL;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model.Entity;

namespace Web
{
	public class JudgeAllocateManager : System.Web.UI.Page
	{
		int ExamID = 0;
		protected HtmlForm form1;
		protected ScriptManager ScriptManager1;
		protected UpdatePanel UpdatePanel1;
		protected GridView GridView1;
		protected TextBox PageBox;
		protected Button RefreshButton;

		protected void Page_PreInit(object sender, EventArgs e)
		{
			// Runs before the page is built; Response.End stops processing, so an invalid login
			// never reaches Page_Load.
			if (!UserState.IsValid)
			{
				Response.Write("<script>alert('登录已失效，请重新登录!');window.open('/login.htm','_top');</script>");
				Response.End();
			}
		}
		protected void Page_Load(object sender, EventArgs e)
		{
			if (!IsPostBack)
			{
				ViewState["pageNum"] = 1;
				ViewState["rowsPerPage"] = 10;
				string examId = Request.QueryString["ExamID"];

				if (!string.IsNullOrEmpty(examId))
				{
					ExamID = Convert.ToInt32(examId);
					ViewState["ExamID"] = ExamID;
				}
				InitView();
			}
			else
			{
				// Instance fields start afresh on every request, so the exam ID is restored from
				// ViewState. A first load without ExamID leaves it null, which converts to 0.
				ExamID = Convert.ToInt32(ViewState["ExamID"]);
			}

		}

		private void InitView()
		{
			int pageNum = (int)ViewState["pageNum"];
			if (pageNum <= 1)
			{
				ViewState["pageNum"] = 1;
			}
			else if (ViewState["maxPage"] != null & pageNum > (int)ViewState["maxPage"])
			{
				ViewState["pageNum"] = ViewState["maxPage"];
			}
			pageNum = (int)ViewState["pageNum"];

			int rowsPerPage = (int)ViewState["rowsPerPage"];

	        JudgeExamBLL judgeBLL = new JudgeExamBLL(UserState.ID);
	        List<BELDARIO.Exam.Model.Entity.JudgerAllocate> allocateList = null;
	        int count = 0;
	        judgeBLL.RetrieveJudgePercentForEveryJudger(ExamID, out allocateList, out count, pageNum, rowsPerPage);
	        GridView1.DataSource = allocateList;
			GridView1.DataBind();

			// Ceiling division: 25 rows at 10 per page give 2 + 1 = 3 pages, and no rows give 0.
			int maxpage = count / rowsPerPage + (count % rowsPerPage == 0 ? 0 : 1);
			ViewState["maxPage"] = maxpage;
			UpdatePanel1.Update();
			ScriptManager.RegisterStartupScript(UpdatePanel1, GetType(), "click", "ShowPager(" + maxpage + "," + pageNum + "," + rowsPerPage + ");", true);
		}
		protected void Button1_Click(object sender, EventArgs e)
		{
			// PageBox holds "page/rows", so "3/20" asks for page 3 with 20 rows; InitView then
			// clamps the page.
			ViewState["pageNum"] = Convert.ToInt32(this.PageBox.Text.Split('/')[0]);
			ViewState["rowsPerPage"] = Convert.ToInt32(this.PageBox.Text.Split('/')[1]);
			InitView();
		}


		protected void GridView1_RowDataBound(object sender, GridViewRowEventArgs e)
		{
			if (e.Row.RowType == DataControlRowType.DataRow)
			{
	            var judgeType = (BELDARIO.Exam.Enum.Enum_JudgerType?)DataBinder.Eval(e.Row.DataItem, "JudgerType");
	            if (judgeType != null)
	            {
	                // Replaces the third column's text with the judger type's description; rows
	                // with no type keep their bound text.
	                e.Row.Cells[2].Text = ((BELDARIO.Exam.Enum.Enum_JudgerType)judgeType).ToDescription();
	            }
			}
		}
		protected void GridView1_DataBound(object sender, EventArgs e)
		{
			GridView gv = (GridView)sender;
			if (gv.Rows.Count > 0)
			{
				// Moves the header row into a thead section. It checks the row count first because
				// the grid may render no header row when there is no data.
				gv.HeaderRow.TableSection = TableRowSection.TableHeader;
			}
		}
	}
}
