/*
 * Manages how an exam's manual-judging work is split. The page lists unallocated knowledge points,
 * judge groups with their points and judgers, and proficient judges. Creating a group or adding
 * proficient judges goes through a client callback whose argument prefix picks the action.
 * RaiseCallbackEvent leaves a status code in resultState, and GetCallbackResult returns it under
 * the same prefix so the client can tell which action answered. Deletions arrive as GridView row
 * commands, and PreRender rebinds all three lists on every request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using BELDARIO.Exam.BLL;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;

namespace Web.JudgeManage
{
	public partial class JudgeManageTaskAllocate : Page, ICallbackEventHandler
	{
		#region ICallbackEventHandler implementation

		public void RaiseCallbackEvent(string arg)
		{
			// Saved because GetCallbackResult runs later in the same callback and needs the
			// prefix.
			__temp_arg = arg;
			if (arg.StartsWith(__prefix_normal)) {
				try {
					// Replace removes every occurrence of the prefix, not only the leading one.
					arg = arg.Replace(__prefix_normal, "");
					// After the prefix the argument must hold exactly four fields: name|leader
					// id|knowledge point ids|judger ids. Any other count returns with resultState
					// still 0.
					string[] paramls = arg.Split('|');
					if (paramls.Count() != 4) {
						return;
					}
					string name = paramls[0];
					string leaderUserId = (paramls[1]);
					string kpids = (paramls[2]);
					string userIDs = paramls[3];

					int leaderUserID = Convert.ToInt32(leaderUserId);
					List<int> kps = kpids.GetIntList();
					List<int> userids = userIDs.GetIntList();
					Exams exam;
					new ExamBLL().RetrieveDetails(ExamID, out exam);
					// Status codes: -1 when LeastNumberOfJudgersPerASD is null or 0, -2 when fewer
					// judgers than that are chosen, -3 when the leader is also a judger. Example:
					// a minimum of 3 with two judgers gives -2.
					if ((exam.LeastNumberOfJudgersPerASD ?? 0) == 0) {
						resultState = "-1";
						return;
					}
					if (userids.Count < exam.LeastNumberOfJudgersPerASD) {
						resultState = "-2";
						return;
					}
					if (userids.Contains(leaderUserID)) {
						resultState = "-3";
						return;
					}
					JudgeGroup jgModel = new JudgeGroup() {
					    ExamID = ExamID,
						GroupLeaderUserID = leaderUserID,
						Name = name,
						KpIDs = kps,
						UserIDs = userids
					};

					new JudgeManageBLL(UserState.ID).Create(jgModel);
				}
				catch (System.ApplicationException) {
					// An ApplicationException from the business layer reports 1; any other
					// exception leaves resultState at 0.
					resultState = "1";
					return;
				}
				catch (Exception) {
					return;
				}
				// 100 marks success.
				resultState = "100";
				return;
			}
			if (arg.StartsWith(__prefix_proficient)) {
				try {
					arg = arg.Replace(__prefix_proficient, "");
					// The whole remainder is the list of proficient judge ids.
					List<int> userIds = arg.GetIntList();
					new JudgeManageBLL(UserState.ID).AddProficient(userIds, ExamID);
				}
				catch (System.ApplicationException) {
					resultState = "1";
					return;
				}
				catch (Exception) {
					return;
				}
				resultState = "100";
			}
		}

		/// <summary>
		/// Status for the current callback; it stays 0 when the argument has neither prefix or an
		/// unexpected exception occurs.
		/// </summary>
		private string resultState = "0";
		private string __prefix_normal = "normal_";
		private string __prefix_proficient = "profic_";
		private string __temp_arg = string.Empty;

		public string GetCallbackResult()
		{
			string result = resultState;
			// Example: a successful group creation returns normal_100, and a business-rule failure
			// while adding proficient judges returns profic_1.
			if (__temp_arg.StartsWith(__prefix_normal)) {
				result = __prefix_normal + result;
			}
			else if (__temp_arg.StartsWith(__prefix_proficient)) {
				result = __prefix_proficient + result;
			}
			return result;
		}

		#endregion

		int _examID;
		private Exams currentExam;

		protected int ExamID
		{
			get {
				if (this._examID == 0) {
					this._examID = Convert.ToInt32(ViewState["examid"]);
				}
				return this._examID;
			}
			set {
				// Only the first request stores the id, so assignments on postback are ignored.
				if (!IsPostBack) {
					ViewState["examid"] = this._examID = value;
				}
			}
		}

		protected void Page_Load(object sender, EventArgs e)
		{
			// On the first GET the id also goes to the group editor control and a hidden field. A
			// non-numeric id throws, ending the load before the callback script is registered.
			if (!IsPostBack && !IsCallback) {
				try {
					ExamID = Convert.ToInt32(Request.QueryString["id"]);
					addOrUpdateJudgeGroup.ExamID = ExamID;
					HiddenField_ExamID.Value = ExamID.ToString();
				}
				catch (Exception) {
					return;
				}
				new ExamBLL().RetrieveDetails(ExamID, out currentExam);
				// Null ProficientIsArbiter counts as false and hides the section.
				this.PlaceHolderProficient.Visible = currentExam.ProficientIsArbiter.HasValue && currentExam.ProficientIsArbiter.Value ? true : false;
			}
			if (!IsCallback) {
				string callService = ClientScript.GetCallbackEventReference(this, "arg", "ReceiveData", "context", true);
				string callServerFunc = "function CallServer(arg,context){" + callService + "}";
				ClientScript.RegisterClientScriptBlock(this.GetType(), "callServerKey", callServerFunc, true);
			}
			HyperLinkBack.NavigateUrl = string.Format("~/JudgeManage/JudgeManageExamDetail.aspx?id={0}&state=1", ExamID);

			// PreRender renders this list again after row commands have run.
			if (IsPostBack) {
				RenderUnAllocatedKP();
			}
		}

		protected void Page_PreRender(object sender, EventArgs e)
		{
			RenderUnAllocatedKP();
			RenderJudgeGroupList();
			RenderProficientList();
		}

		private void RenderUnAllocatedKP()
		{
			this.Literal1.Text = string.Empty;
			List<KPInfo_JG> kpinfos = new JudgeManageBLL(UserState.ID).GetUnAllocatedKP(ExamID);
			// An empty list hides the placeholder; otherwise each point is HTML-encoded with its
			// count of answers needing manual judging.
			if (kpinfos.Count > 0) {
				PlaceHolder1.Visible = true;
				this.Literal1.Visible = true;
				StringBuilder sb = new StringBuilder();
				kpinfos.ForEach(x => sb.Append(string.Format("{0}（共{1}题需要手动批阅）<br />", HttpUtility.HtmlEncode(x.Name), x.Total)));
				Literal1.Text = sb.ToString();
			}
			else {
				Literal1.Text = "（已经全部分配）";
				PlaceHolder1.Visible = false;
				this.Literal1.Visible = false;
			}
		}

		private void RenderJudgeGroupList()
		{
			IList<JudgeGroup> jg = new JudgeManageBLL(UserState.ID).Retrieve(new Filter_JudgeGroup() { ExamID = ExamID }, true);
			JudgeGroupList.DataSource = jg;
			JudgeGroupList.DataBind();
		}

		private void RenderProficientList()
		{
			IList<JudgerAllocate> plist = new JudgeManageBLL(UserState.ID).RetrieveProficientByExamID(ExamID);
			ProficientList.DataSource = plist;
			ProficientList.DataBind();
		}

		protected void JudgeGroupList_RowDataBound(object sender, GridViewRowEventArgs e)
		{
			if (e.Row.RowType == DataControlRowType.DataRow) {
				// For each group row, cell 1 lists its points and the link shows the judger count
				// and calls ReviewJudger with the id and script-encoded name. The judger label
				// gets CSS class "lbl" plus the id, e.g. lbl7 for group 7.
				int jgid = (int)DataBinder.Eval(e.Row.DataItem, "Id");
				string jgname = (string)DataBinder.Eval(e.Row.DataItem, "name");

				List<KPInfo_JG> kpinfos = (List<KPInfo_JG>)DataBinder.Eval(e.Row.DataItem, "KpInfos");
				StringBuilder sb = new StringBuilder();
				foreach (var kp in kpinfos) {
					sb.Append(string.Format("{0}（共{1}题需要手动批阅）<br />", HttpUtility.HtmlEncode(kp.Name), kp.Total));
				}
				e.Row.Cells[1].Text = sb.ToString();
				List<UserInfo_JG> uinfo_lst = (List<UserInfo_JG>)DataBinder.Eval(e.Row.DataItem, "UserInfos");
				LinkButton likBtn = e.Row.FindControl("judgerOfGroup_LnkBtn") as LinkButton;
				likBtn.Text = string.Format("已经选择{0}人", uinfo_lst.Count);
				likBtn.OnClientClick = string.Format("ReviewJudger({0},'{1}');return false;", jgid, HttpUtility.JavaScriptStringEncode(jgname));

				sb = new StringBuilder();
				uinfo_lst.ForEach(x => sb.Append(string.Format("{0}<br />", HttpUtility.HtmlEncode(x.UserNameAndRealName))));
				Label label = e.Row.FindControl("JudgerNames_lbl") as Label;
				label.Text = sb.ToString();
				label.CssClass = string.Concat("lbl", jgid);

				LinkButton lnkbtn = e.Row.FindControl("del_LnkBtn") as LinkButton;
				lnkbtn.CommandArgument = jgid.ToString();
				lnkbtn.OnClientClick = string.Format("return confirmDeleteGroup('{0}');", HttpUtility.JavaScriptStringEncode(jgname));
				// The exam loads once per request on first need and later rows reuse it; deleting
				// is disabled unless JudgeState is 批阅中.
				if (currentExam == null) {
					new ExamBLL().RetrieveDetails(ExamID, out currentExam);
				}
				if (currentExam.JudgeState != Enum_ExamJudgeState.批阅中) {
					lnkbtn.Enabled = false;
				}
			}
		}

		protected void JudgeGroupList_RowCommand(object sender, GridViewCommandEventArgs e)
		{
			if (e.CommandName == "del") {
				// After deleting, a startup script clicks refresh_btn; the random key keeps
				// repeated deletes from sharing a registration key.
				int id = Convert.ToInt32(e.CommandArgument);
				new JudgeManageBLL(UserState.ID).Delete(id);
				Random random = new Random();
				ScriptManager.RegisterStartupScript(this, this.GetType(), "refreshKey" + random.Next(), "$('#refresh_btn').click();", true);
			}
		}

		protected void ProficientList_RowDataBound(object sender, GridViewRowEventArgs e)
		{
			if (e.Row.RowType == DataControlRowType.DataRow) {
				TableCell tcell = e.Row.Cells[0];
				// Row numbers start at 1.
				tcell.Text = (e.Row.RowIndex + 1).ToString();
				int id = (int)DataBinder.Eval(e.Row.DataItem, "Id");
				string UserName = (string)DataBinder.Eval(e.Row.DataItem, "UserName");
				string realName = (string)DataBinder.Eval(e.Row.DataItem, "RealName");
				LinkButton lnk_del = e.Row.FindControl("lnk_del") as LinkButton;
				lnk_del.OnClientClick = string.Format("return confirmDelProficient('{0}','{1}');", HttpUtility.JavaScriptStringEncode(UserName), HttpUtility.JavaScriptStringEncode(realName));
				lnk_del.CommandArgument = id.ToString();
				if (currentExam == null) {
					new ExamBLL().RetrieveDetails(ExamID, out currentExam);
				}
				if (currentExam.JudgeState != Enum_ExamJudgeState.批阅中) {
					lnk_del.Enabled = false;
				}
			}
		}

		protected void ProficientList_RowCommand(object sender, GridViewCommandEventArgs e)
		{
			if (e.CommandName == "del") {
				int id = Convert.ToInt32(e.CommandArgument);
				// PreRender rebinds the list afterwards, so the removed judge is already gone in
				// the same response.
				new JudgeManageBLL(UserState.ID).DeleteProficient(id);
			}
		}
	}
}
