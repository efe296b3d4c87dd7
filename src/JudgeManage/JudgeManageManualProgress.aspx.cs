/*
 * Shows manual-judging progress for one exam and one judge group. The exam and group ids come from
 * the query string on the first GET and are kept in view state. On every non-callback request the
 * page emits a script that draws the group tabs and fills the summary labels. On postbacks the
 * hidden field supplies the selected group, and PreRender redraws the summary and reopens the
 * first-judge tab. A client callback can also switch groups: RaiseCallbackEvent stores the id,
 * then GetCallbackResult reruns the PreRender work.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using BELDARIO.Exam.BLL;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;

namespace Web.JudgeManage
{
	public partial class JudgeManageManualProgress : Page, ICallbackEventHandler
	{
		/// <summary>
		/// Zero means not yet read, so a stored id of zero is read again from view state on every
		/// access.
		/// </summary>
		private int _examid = 0;
		public int ExamID
		{
			get {
				if (_examid == 0) {
					_examid = Convert.ToInt32(ViewState["EXAMID"]);
				}
				return _examid;
			}
			// Writes the cache and view state together so the id survives postbacks.
			set { ViewState["EXAMID"] = _examid = value; }
		}

		private int _currentJGroupID = 0;
		public int CurrentJGroupID
		{
			get {
				if (_currentJGroupID == 0) {
					_currentJGroupID = Convert.ToInt32(ViewState["_CURRENTJGROUPID"]);
				}
				return _currentJGroupID;
			}
			set { ViewState["_CURRENTJGROUPID"] = _currentJGroupID = value; }
		}

		protected void Page_Load(object sender, EventArgs e)
		{
			try {
				// A non-numeric query value makes Convert throw, and the catch returns before the
				// child controls receive their ids.
				if (!IsPostBack && !IsCallback) {
					ExamID = Convert.ToInt32(Request.QueryString["id"]);
					CurrentJGroupID = Convert.ToInt32(Request.QueryString["gid"]);
					this.HyperLinkWholeProgress.NavigateUrl = string.Format("~/JudgeManage/JudgeManageExamDetail.aspx?id={0}&state=2", ExamID);
					this.HyperLinkProficientProgress.NavigateUrl = string.Format("~/JudgeManageProficientProgress.aspx?id={0}", ExamID);
					this.hyperLnk_back.NavigateUrl = string.Format("~/JudgeManage/JudgeManageExamDetail.aspx?id={0}", ExamID);
				}
				if (IsPostBack) {
					// On postback the hidden field's value replaces the group id held in view
					// state.
					CurrentJGroupID = Convert.ToInt32(HiddenFieldCurrentJGroupID.Value);
				}
				if (!IsCallback) {
					InitGroupTabs();
					RenderProgressSumary();
				}
			}
			catch (Exception) {
				return;
			}
			// Runs only when the try block finished, and on every request, so both child controls
			// follow a changed group.
			RoundFirstJudgeProgress1.CurrentJGroupID = this.CurrentJGroupID;
			RoundFirstJudgeProgress1.ExamID = this.ExamID;
			RoundFirstJudgeFinshedASD1.ExamID = this.ExamID;
			RoundFirstJudgeFinshedASD1.CurrentJGroupID = this.CurrentJGroupID;
		}

		private void InitCallServerFunc()
		{
			// The generated CallServer(arg, context) sends arg to RaiseCallbackEvent and hands the
			// returned string to the client ReceiveData function.
			var callService = this.ClientScript.GetCallbackEventReference(this, "arg", "ReceiveData", "context", true);
			var callServerFunc = string.Format("function CallServer(arg,context){{{0}}}", callService);
			this.ClientScript.RegisterClientScriptBlock(this.GetType(), "callServerKey", callServerFunc, true);
		}

		protected void Page_PreRender(object sender, EventArgs e)
		{
			// Rendered again after control events have run, then a script queued on the update
			// panel reopens the first-judge progress tab.
			if (IsPostBack) {
				RenderProgressSumary();
				ScriptManager.RegisterStartupScript(this.UpdatePanel1, this.UpdatePanel1.GetType(), "k2", "showFirstJudgeProgressTab();", true);
			}
		}

		private void RenderProgressSumary()
		{
			JudgeManageBLL bll = new JudgeManageBLL(UserState.ID);
			AmbiguousDetailBLL adBLL = new AmbiguousDetailBLL();

			var sumary = bll.RetrieveProgressSumary(ExamID, CurrentJGroupID);
			var totalTopicCount = sumary.TotalASDByTeacher;
			var judgerOnRounded1 = bll.GetCountOfJudgerOnRounded1(ExamID);
			var canAllocated = bll.GetCanAllocated(ExamID, this.CurrentJGroupID);
			// Example: 40 topics with 3 round-one judgers gives 120 tasks, with an unallocated
			// suffix only when canAllocated is above 0. A zero judger count shows a fixed message
			// instead.
			if (judgerOnRounded1 != 0) {
				LabelTotalASDByTeacher.Text = string.Format("总题数{0}道（总任务{1}个{2}）", totalTopicCount, (totalTopicCount * judgerOnRounded1), canAllocated > 0 ? string.Format("，其中{0}个任务未分配", canAllocated) : string.Empty);
			}
			else {
				LabelTotalASDByTeacher.Text = "（未获取到一轮最少次数）";
			}
			this.LabelJGroupLeaderName.Text = JudgeManageBLL.GetUserNameAndRealNameString(sumary.UserNames, sumary.RealNames, "{0}（{1}）,");

			// The comma-separated names are shown one per line.
			this.LabelKpOfNames.Text = sumary.KpNames.GetString().Replace(",", "<br />");

			ProgressSumary.judgeProgressSumaryViewModel = sumary;
		}

		private void InitGroupTabs()
		{
			var jgBLL = new JudgeManageBLL(UserState.ID);
			var jgLst = jgBLL.Retrieve(new Filter_JudgeGroup() { ExamID = ExamID }, true).ToList();
			// Each group becomes an id and name pair for the client renderGroups call; a group
			// with a null Id makes Value throw.
			var jg_json = jgLst.ConvertAll(x => new JGroupJson() { id = x.Id.Value, name = x.Name }).ToJsonString();
			var renderGroupsFunc = string.Format("renderGroups({0});", jg_json);
			this.Page.ClientScript.RegisterStartupScript(this.GetType(), "k1", renderGroupsFunc, true);
		}

		#region ICallbackEventHandler implementation
		public void RaiseCallbackEvent(string args)
		{
			// Only records the group; the rendering happens in GetCallbackResult, which runs
			// afterwards.
			CurrentJGroupID = Convert.ToInt32(args);
		}

		public string GetCallbackResult()
		{
			// A callback is also a postback, so calling the PreRender handler directly rebuilds
			// the summary for the new group; the client gets only "ok".
			Page_PreRender(this, EventArgs.Empty);
			UpdatePanel1.Update();
			return "ok";
		}
		#endregion
	}

	public class JGroupJson
	{
		public string name { get; set; }
		public int id { get; set; }
	}
}
