/*
 * Shows one answer-sheet item to a judge for scoring, and streams a student's uploaded answer file
 * on request. Page_Load reads the exam id and page type from the query string. For group leaders
 * and proficient judges it keeps an optional ambiguity id in session across a self-redirect.
 * Init_DetailsView then fetches the current item for that role and binds it to DataList1, and
 * per-item data binding renders the problem, the answer and the scoring basis. The page type
 * decides which concrete judging type CurrentJudgingASD holds, and every later cast relies on that
 * match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using BELDARIO.Exam.BLL;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Enum;
using System.IO;
using Web.Utility;
using System.Configuration;
using System.Web.Configuration;
using DataAdapter;

namespace Web
{
	public partial class JudgeDetail2 : System.Web.UI.Page
	{
		private AmbiguousDetailBLL ambiguousDetailBLL;
		private JudgeManageBLL judgeManageBLL;

		private int examid;
		/// <summary>
		/// Answer-sheet detail id taken from CurrentJudgingASD in Init_DetailsView; it selects the
		/// row bound to DataList1.
		/// </summary>
		private int ASDID;
		private OrginalPageType CurrentOrginalPageType;
		/// <summary>
		/// Holds a JGroupMemberJudingASD, JGroupLeaderJudingASD or ProficientJudingASD depending on
		/// CurrentOrginalPageType; the casts in later methods assume that pairing.
		/// </summary>
		private Object CurrentJudgingASD;
		/// <summary>
		/// Null means no specific ambiguity item was asked for; the query value and the session
		/// value are both turned from 0 into null.
		/// </summary>
		private int? AmbiguousDetailsID;
		/// <summary>
		/// Set when the request came back from the self-redirect with isRedi=1, so Page_UnLoad
		/// drops the session copy of AmbiguousDetailsID.
		/// </summary>
		private bool isFirstRedirect;
		/// <summary>
		/// Tooltip for an item drawn for the first time; IsReView is used when GotOnLast is true.
		/// </summary>
		private const string IsFirstView = "该题为新抽到的题";
		private const string IsReView = "上次见过该题";
		private ProblemBLL problemBLL;

		protected void Page_Init(object sender, EventArgs e)
		{
			// Only the Management version serves this page; other versions get an alert and the
			// response ends before any business objects are built.
			if (SystemInfo.Version != SystemInfo.VersionType.Management)
			{
				Response.Write("<script>alert('请求的资源不适用当前版本');</script>");
				Response.End();
			}

			judgeManageBLL = new JudgeManageBLL(UserState.ID);
			ambiguousDetailBLL = new AmbiguousDetailBLL(UserState.ID);
		}

		protected void Page_Load(object sender, EventArgs e)
		{


			// A GET with CommandName=GETACTUALANSWER only streams the answer file for the given
			// detail id, then ends without rendering the page.
			if (!string.IsNullOrEmpty(Request.QueryString["CommandArgument"]) && Request.QueryString["CommandName"] == "GETACTUALANSWER")
			{
				ExecOutputFile(int.Parse(Request.QueryString["CommandArgument"]));
				Response.End();
			}

			// Both id and ptype are required; every later branch depends on the exam id and page
			// type.
			if (string.IsNullOrEmpty(Request.QueryString["id"]) || string.IsNullOrEmpty(Request.QueryString["ptype"]))
			{
				Response.Write("<script>alert('请求路径缺少参数');</script>");
				Response.End();
			}

			try
			{
				examid = Convert.ToInt32(Request.QueryString["id"]);
				// Any integer converts to the enum without a check, so an unknown ptype leaves the
				// back link empty and matches no case in the switches below.
				CurrentOrginalPageType = (OrginalPageType)Convert.ToInt32(Request.QueryString["ptype"]);
				try
				{
					if (Request.QueryString["isRedi"] == "1")
					{
						isFirstRedirect = true;
					}

				}
				catch (Exception)
				{

				}

				RenderBackUrl();
			}
			catch (Exception)
			{
				Response.Write("<script>alert('请求路径参数值不正确');</script>");
				Response.End();
			}

			try
			{
				// Convert.ToInt32 of a missing query value gives 0, which the next line maps to
				// null.
				AmbiguousDetailsID = Convert.ToInt32(Request.QueryString["AmbiguousDetailsID"]);
				AmbiguousDetailsID = (AmbiguousDetailsID == 0) ? (null) : (AmbiguousDetailsID);

				// A given id is parked in session and the page redirects to itself without it, so
				// the visible URL carries only id, ptype and isRedi=1.
				if (AmbiguousDetailsID != null)
				{
					Session["AmbiguousDetailsID"] = AmbiguousDetailsID;
					string url = string.Format("~/JudgeDetail2.aspx?id={0}&ptype={1}&isRedi=1", examid, (int)CurrentOrginalPageType);
					Response.Redirect(url, false);
					Response.End();
				}
				else
				{
					// On the redirected or plain request the id comes back from session; a missing
					// entry converts to 0 and so to null.
					AmbiguousDetailsID = Convert.ToInt32(Session["AmbiguousDetailsID"]);
					AmbiguousDetailsID = (AmbiguousDetailsID == 0) ? (null) : (AmbiguousDetailsID);
				}
			}
			catch (Exception)
			{

			}

			Init_DetailsView();
		}

		protected void Page_UnLoad(object sender, EventArgs e)
		{
			try
			{
				// Only the request that arrived through the redirect clears the session value, so
				// a later "next" request falls back to no specific ambiguity id.
				if (isFirstRedirect)
				{
					Session.Remove("AmbiguousDetailsID");
				}
			}
			catch (System.Exception)
			{


			}
		}

		private void RenderBackUrl()
		{
			string backUrl = string.Empty;
			// Each page type links back to its own list page; the first two carry the exam id, the
			// normal judge list does not.
			if (CurrentOrginalPageType == OrginalPageType.GLeader)
			{
				PanelBack.Visible = true;
				backUrl = string.Format("~/JudgeGL_ASDList.aspx?id={0}", examid);
			}
			else if (CurrentOrginalPageType == OrginalPageType.Pro)
			{
				PanelBack.Visible = true;
				backUrl = string.Format("~/JudgeP_ASDList.aspx?id={0}", examid);
			}
			else if (CurrentOrginalPageType == OrginalPageType.Normal)
			{
				PanelBack.Visible = true;
				backUrl = "~/JudgeT.aspx";
			}

			HyperLinkBack.NavigateUrl = backUrl;
		}

		private void Init_DetailsView()
		{
			// The item is fetched and bound only on the first GET; postbacks keep whatever the
			// controls hold in view state.
			if (!IsPostBack)
			{
				string defaultUrl = string.Empty;
				switch (CurrentOrginalPageType)
				{
					case OrginalPageType.Normal:
						CurrentJudgingASD = judgeManageBLL.GetJudgingASDByJudger(UserState.ID, examid);
						defaultUrl = "/JudgeT.aspx";
						break;

					case OrginalPageType.GLeader:
						// The leader, and likewise the proficient judge below, first asks for the
						// given ambiguity item; if that yields nothing it asks again with null for
						// any item assigned to the user.
						CurrentJudgingASD = judgeManageBLL.GetJudingASDByJGroupLeader(UserState.ID, examid, AmbiguousDetailsID);
						if (CurrentJudgingASD == null)
						{
							CurrentJudgingASD = judgeManageBLL.GetJudingASDByJGroupLeader(UserState.ID, examid, null);
						}
						defaultUrl = "/JudgeGL_ASDList.aspx?id=" + examid;
						break;

					case OrginalPageType.Pro:
						CurrentJudgingASD = judgeManageBLL.GetJudingASDByProficient(UserState.ID, examid, AmbiguousDetailsID);
						if (CurrentJudgingASD == null)
						{
							CurrentJudgingASD = judgeManageBLL.GetJudingASDByProficient(UserState.ID, examid, null);
						}
						defaultUrl = "/JudgeP_ASDList.aspx?id=" + examid;
						break;
				}

				// With no item the page alerts and replaces the location with the role's list
				// page. The message depends on whether a specific ambiguity id was asked for.
				if (CurrentJudgingASD == null)
				{
					string jsFunction = "<script>alert('{0}');window.location.replace('" + defaultUrl + "')</script>";

					if (AmbiguousDetailsID == null)
					{
						jsFunction = string.Format(jsFunction, "目前没有任务");
						Response.Write(jsFunction);
						Response.End();
						return;
					}
					else
					{
						jsFunction = string.Format(jsFunction, "目前不支持重审");
						Response.Write(jsFunction);
						Response.End();
						return;
					}
				}

				if (CurrentOrginalPageType == OrginalPageType.GLeader)
				{
					var grObj = (JGroupLeaderJudingASD)CurrentJudgingASD;
					ASDID = grObj.ASDID;
					var ambigudiousIDLeader = grObj.AmbiguousDetailsID.Value;
				}
				else if (CurrentOrginalPageType == OrginalPageType.Pro)
				{
					var proficientJudging = (ProficientJudingASD)CurrentJudgingASD;
					ASDID = proficientJudging.ASDID;
					var ambigudiousIDPro = proficientJudging.AmbiguousDetailsID.Value;
				}
				else
				{
					var mbObj = (JGroupMemberJudingASD)CurrentJudgingASD;
					ASDID = mbObj.ASDID;
				}

				// DataList1 is bound to a one-item list, so the ItemDataBound handler runs once
				// per page for that detail.
				DataList1.DataSource = new List<AnswerSheetDetail> { judgeManageBLL.RetrieveAnswerSheetDetail(ASDID, Server.MapPath(WebConfigurationManager.AppSettings["TempPath"])) };
				DataList1.DataBind();
				// The next link reloads this page without an ambiguity id, so the next call asks
				// for whatever item comes next for this judge.
				HyperLinkNext.NavigateUrl = string.Format("~/JudgeDetail2.aspx?id={0}&ptype={1}", examid, (int)CurrentOrginalPageType);
				RenderProgress();
				InitDataWillNeedOnJudgeScore();
			}


		}

		/// <summary>
		/// Copies the ids of the current item into hidden fields so the rendered page can send them
		/// back with a score. The judger type value tells the three roles apart, and only leaders
		/// and proficient judges get an ambiguity id.
		/// </summary>
		private void InitDataWillNeedOnJudgeScore()
		{
			bool gotonLast = false;

			switch (CurrentOrginalPageType)
			{
				case OrginalPageType.Normal:
					var mbExam = (JGroupMemberJudingASD)CurrentJudgingASD;
					HiddenFieldExamID.Value = examid + "";
					HiddenFieldUserID.Value = UserState.ID + "";
					HiddenFieldASDID.Value = mbExam.ASDID + "";
					HiddenFieldJudgerType.Value = (int)JudgerType.JudgerOfJudgeGroup + "";

					// Normal judges also expose the round-one judging count and the judge detail
					// id, which the other roles do not set.
					gotonLast = mbExam.GotOnLast.Value;
					HiddenFieldTotalTimesOnRound1.Value = mbExam.TotalTimesOfJudgeOnRound1 + "";

					HiddenFieldJudgeDetailID.Value = mbExam.JudgeDetailID + "";
					break;

				case OrginalPageType.GLeader:
					var gLeaderExam = (JGroupLeaderJudingASD)CurrentJudgingASD;
					HiddenFieldExamID.Value = examid + "";
					HiddenFieldUserID.Value = UserState.ID + "";
					HiddenFieldASDID.Value = gLeaderExam.ASDID + "";
					HiddenFieldJudgerType.Value = (int)JudgerType.JGroupLeader + "";
					HiddenFieldIamArbiter.Value = gLeaderExam.IamArbiter + "";
					HiddenFieldAmbiguousID.Value = gLeaderExam.AmbiguousDetailsID.Value + "";

					gotonLast = gLeaderExam.GotOnLast.Value;
					break;

				case OrginalPageType.Pro:
					var proficienyExam = (ProficientJudingASD)CurrentJudgingASD;
					HiddenFieldExamID.Value = examid + "";
					HiddenFieldUserID.Value = UserState.ID + "";
					HiddenFieldASDID.Value = proficienyExam.ASDID + "";
					HiddenFieldJudgerType.Value = (int)JudgerType.Proficienter + "";
					HiddenFieldAmbiguousID.Value = proficienyExam.AmbiguousDetailsID.Value + "";

					gotonLast = proficienyExam.GotOnLast.Value;
					break;
			}

			// A true GotOnLast marks an item seen before; otherwise the extra label is shown as
			// well as the first-view tooltip.
			if (gotonLast)
			{
				LabelJudging.ToolTip = IsReView;
			}
			else
			{
				LabelGotOnLast.Visible = true;
				LabelJudging.ToolTip = IsFirstView;
			}
		}

		private void RenderProgress()
		{
			// Only the ExamName column is requested for the header label.
			ExamBLL examBLL = new ExamBLL();
			var cols = new[] { "ExamName" };
			var exam = examBLL.Retrieve(examid, cols);

			LabelExamName.Text = exam.ExamName;

			int totalCount = 0;
			int judgedCount = 0;
			switch (CurrentOrginalPageType)
			{
				case OrginalPageType.Normal:
					var asdex = (JGroupMemberJudingASD)CurrentJudgingASD;
					int totalCount2 = ambiguousDetailBLL.CountTotalTaskForGroups(examid, null, UserState.ID);
					int isJudgedCount = ambiguousDetailBLL.CountJudgedForGroupsByCounter(examid, null, UserState.ID);
					// The item now on screen counts as neither done nor remaining: 10 assigned
					// with 3 done gives 10 - 3 - 1 = 6 left.
					int remain = totalCount2 - isJudgedCount - 1;
					this.lbl_TotalCount.Text = string.Format("分配给我的任务：{0}道", totalCount2);
					this.ltl_JudgingCount.Text = "正在批阅：1道";
					this.ltl_JudgedCount.Text = string.Format("我已经完成了：{0}道", isJudgedCount);
					this.lbl_RemainCount.Text = string.Format("剩余：{0}道", remain);
					totalCount = totalCount2;
					judgedCount = isJudgedCount;
					break;

				case OrginalPageType.GLeader:
					var grObj = (JGroupLeaderJudingASD)CurrentJudgingASD;
					// Leader totals and remainders are counted for the leader's judge group, while
					// the done count is counted for the leader alone.
					int gid = judgeManageBLL.GetJGroupIDByGLeaderID(examid, UserState.ID);
					int totalCount3 = ambiguousDetailBLL.CountJudgedButHasAmbiguousForGroups(examid, gid);
					int isJudgedCount3 = ambiguousDetailBLL.CountJudgedForGroupLeaders(examid, null, UserState.ID);
					int remain3 = ambiguousDetailBLL.CountRemainderForGroupLeaders(examid, gid);
					this.lbl_TotalCount.Text = string.Format("初评歧义：{0}道", totalCount3);
					this.ltl_JudgingCount.Text = "正在批阅：1道";
					this.ltl_JudgedCount.Text = string.Format("处理完成：{0}道", isJudgedCount3);
					this.lbl_RemainCount.Text = string.Format("剩余：{0}道", remain3);
					totalCount = totalCount3;
					judgedCount = isJudgedCount3;
					break;

				case OrginalPageType.Pro:
					var proficientJudging = (ProficientJudingASD)CurrentJudgingASD;
					int totalCount4 = ambiguousDetailBLL.CountTotalForProficient(examid);
					int isJudgedCount4 = ambiguousDetailBLL.CountJudgedForProficient(examid, null, UserState.ID);
					// The proficient remainder is counted for the whole exam, not for this user.
					int remain4 = ambiguousDetailBLL.CountRemainderForProficient(examid, null, null);
					this.lbl_TotalCount.Text = string.Format("初审歧义：{0}道", totalCount4);
					this.ltl_JudgingCount.Text = "正在批阅：1道";
					this.ltl_JudgedCount.Text = string.Format("处理完成：{0}道", isJudgedCount4);
					this.lbl_RemainCount.Text = string.Format("剩余：{0}道", remain4);
					totalCount = totalCount4;
					judgedCount = isJudgedCount4;
					break;
			}

			// Both values are percentages rounded to one place, top for the work done and down for
			// one item's share: 3 done of 8 gives 37.5 and 12.5, passed to the page's
			// RenderMyProgreee script.
			double top = Math.Round(judgedCount * 100.0 / totalCount, 1);
			double down = Math.Round(100 / ((double)totalCount), 1);
			this.Page.ClientScript.RegisterStartupScript(this.GetType(), "k1", @" RenderMyProgreee(100, " + top + "," + down + ");", true);
		}

		protected void DataList1_ItemDataBound(object sender, DataListItemEventArgs e)
		{
			if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
			{
				// Adds the detail id to a comma-terminated list in a hidden field, for example
				// "15,".
				var ASDID = (int)(DataBinder.Eval(e.Item.DataItem, "ID"));
				HiddenField_DetailIdList.Value += ASDID + ",";

				e.Item.FindControl("ddlJudge");
				Control ctr_lbl = e.Item.FindControl("ltr_standardAnswer");
				Control divContent = e.Item.FindControl("div_content");
				Control ctr_answer = e.Item.FindControl("actual_answer");
				Control ctr_StudentStringAnswer = e.Item.FindControl("ltr_StudentStringAnswer");
				Control ctr_txtAll = e.Item.FindControl("REMAINCOUNT_HIDDENFIELD");
				Control ct_attachment = e.Item.FindControl("attachment");

				// RenderStuAnswer must run before the check below, because it sets the link text
				// that the extension test reads.
				RenderProbContent(e, divContent);
				RenderStuAnswer(e, ctr_StudentStringAnswer, ctr_answer, ct_attachment);

				var linkbutton = ctr_answer as LinkButton;
				// The link text ends with the answer file's extension, so a match against the list
				// field shows the online-view panel.
				if (linkbutton.Text != null && EndsWith(list, linkbutton.Text))
				{
					e.Item.FindControl("Panel_OnlineView").Visible = true;
				}

				//为每个批阅框初始化评分依据
				RenderJudgeStandard(e, ctr_lbl);
			}
		}

		/// <summary>
		/// 返回给定文件名的，是否能在线查看的文件
		/// </summary>
		/// <param name="list"></param>
		/// <param name="str"></param>
		/// <returns></returns>
		private bool EndsWith(string[] list, string str)
		{
			// Returns true at the first suffix that matches; an empty list gives false. The
			// comparison uses string.EndsWith with the current culture and is case-sensitive.
			bool v = false;
			foreach (var item in list)
			{
				if (str.EndsWith(item))
				{
					v = true;
					break;
				}
			}
			return v;
		}

		/// <summary>
		/// 渲染评分依据
		/// </summary>
		/// <param name="e"></param>
		/// <param name="ctr_lbl"></param>
		private void RenderJudgeStandard(DataListItemEventArgs e, Control ctr_lbl)
		{
			// Made only when missing, but RenderStuAnswer and RenderProbContent replace problemBLL
			// with a new instance anyway.
			if (problemBLL == null) problemBLL = new ProblemBLL();

			if (ctr_lbl != null)
			{
				Literal lbl = (Literal)ctr_lbl;
				var probID = (int)(DataBinder.Eval(e.Item.DataItem, "ProbId"));

				Problem prob;
				problemBLL.RetrieveDetail(probID, out prob, Server.MapPath(ConfigurationManager.AppSettings["TempPath"]));

				// The scoring basis is stored as bytes, decoded with the system default encoding,
				// cleaned and given fixed image paths. With no basis the literal keeps its markup
				// default.
				if (prob.JudgeStandard != null)
				{
					lbl.Visible = true;
					lbl.Text = HTMLHelper.FixImageSrc(Utility.String.Clean(System.Text.Encoding.Default.GetString(prob.JudgeStandard), true));
				}
			}
		}

		/// <summary>
		/// 渲染学生答案
		/// </summary>
		/// <param name="e"></param>
		/// <param name="ctr_answer"></param>
		/// <param name="ctr_attachment"></param>
		private void RenderStuAnswer(DataListItemEventArgs e, Control ctr_StudentStringAnswer, Control ctr_answer, Control ct_attachment)
		{
			if (ctr_answer != null)
			{
				var ASDID = (int)(DataBinder.Eval(e.Item.DataItem, "ID"));
				string strAnswer = Convert.ToString(DataBinder.Eval(e.Item.DataItem, "StudentObjectAnswer"));
				byte[] byteAnswer = (byte[])DataBinder.Eval(e.Item.DataItem, "StudentSubjectAnswer");
				int problemTypeID = Convert.ToInt32(DataBinder.Eval(e.Item.DataItem, "ProblemTypeID"));

				var studentSubjectFileName = Convert.ToString(DataBinder.Eval(e.Item.DataItem, "StudentSubjectFileName"));

				DataAdapter.DataList<ProblemType> problemTypes;
				BLL_Root<ProblemTypeBLL>.GetInstance.RetrieveAll(out problemTypes);

				// Single throws unless exactly one problem type has this id, so a bad
				// ProblemTypeID stops rendering here.
				var inputType = (from p in problemTypes.data.rows
						 where p.Id == problemTypeID
						 select p).Single<ProblemType>().InputType;

				int probID = (int)(DataBinder.Eval(e.Item.DataItem, "ProbId"));
				problemBLL = new ProblemBLL();
				Problem problem;
				problemBLL.RetrieveDetail(probID, out problem, Server.MapPath(@"~/temp"));

				if (inputType == null)
				{
					throw new ApplicationException("数据库数据错误");
				}

				// File-type questions show a download link for the stored bytes, whose text ends
				// with the file's extension. An attachment link pointing under /temp/ is added
				// when the problem has an attachment file name.
				if (inputType == Enum_InputType.File)
				{
					LinkButton link_stuAns = ctr_answer as LinkButton;
					HyperLink link_attach = ct_attachment as HyperLink;

					if (link_stuAns != null)
					{
						if (byteAnswer != null)
						{
							link_stuAns.Visible = true;

							if (studentSubjectFileName != string.Empty)
							{
								link_stuAns.Text = "下载:学生答案" + studentSubjectFileName.GetFileExtensionName();
								if (!string.IsNullOrEmpty(problem.AttachFileName))
								{
									link_attach.Visible = true;
									link_attach.Text = "下载";
									link_attach.NavigateUrl = @"/temp/" + problem.AttachFileName;
								}
								else
								{
									link_attach.Visible = false;
								}
							}
						}
						else
						{
							// No uploaded bytes means the question was not answered; the red
							// marker goes into the text literal, not the link.
							var answNull = ctr_StudentStringAnswer as Literal;
							answNull.Text = "<font color='#ff5555'>（未答）</font>";
						}
					}
				}
				else
				{
					Literal literal_ans = ctr_StudentStringAnswer as Literal;
					if (literal_ans != null)
					{
						if (strAnswer != null)
						{
							// The text answer is HTML-encoded and split into a list of blanks, and
							// each empty entry becomes the red unanswered-blank marker before the
							// list is joined back for display.
							List<string> strList = HttpUtility.HtmlEncode(strAnswer.Replace((byte)31, ',')).GetStringList().ToArray().Replace("", "<font color='#ff5555'>（此空未答）</font>").ToList<string>();
							literal_ans.Text = strList.GetString();
						}
						else
						{
							literal_ans.Text = "<font color='#ff5555'>（未答）</font>";
						}
					}
				}
			}

		}

		private void RenderProbContent(DataListItemEventArgs e, Control box)
		{
			if (box != null)
			{
				var probID = (int)(DataBinder.Eval(e.Item.DataItem, "ProbId"));
				HtmlGenericControl main_box = box as HtmlGenericControl;
				Problem proItem;
				string s = Server.MapPath(ConfigurationManager.AppSettings["TempPath"]);
				problemBLL = new ProblemBLL();
				problemBLL.RetrieveDetail(probID, out proItem, s);
				// The problem body is stored as bytes and decoded with the system default encoding
				// before cleaning and image-path fixing.
				main_box.InnerHtml = HTMLHelper.FixImageSrc(Utility.String.Clean(System.Text.Encoding.Default.GetString(proItem.ProContent), true));
			}
		}

		/// <summary>
		/// The postback route to the same download that Page_Load serves for the GETACTUALANSWER
		/// query.
		/// </summary>
		protected void DataList1_ItemCommand(object sender, DataListCommandEventArgs e)
		{
			if (e.CommandName == "GETACTUALANSWER")
			{
				int answerSheetDetailID = int.Parse(e.CommandArgument.ToString());
				ExecOutputFile(answerSheetDetailID);
			}
		}

		/// <summary>
		/// Extensions the page offers for online viewing; matched as suffixes of the answer link
		/// text.
		/// </summary>
		readonly string[] list = { ".jpg", ".xls", ".xlsx", ".doc", ".docx", ".txt", ".html", ".htm", ".ppt", ".pptx", ".png", ".bmp" };

		private void ExecOutputFile(int answersheetdetailID)
		{
			AnswerSheetDetail detail;
			var detailBLL = new AnswerSheetDetailsBLL(UserState.ID);
			detailBLL.Retrive(answersheetdetailID, out detail);

			if (detail != null)
			{
				string fileName = detail.StudentSubjectFileName;
				string fileType = detail.StudentSubjectFileType;
				string ext = System.IO.Path.GetExtension(fileName);
				// A GUID in parentheses goes before the extension so each download gets a distinct
				// name, for example "report.docx" becomes "report(<guid>).docx".
				fileName = (System.IO.Path.GetFileNameWithoutExtension(fileName) + "(").AppendGUIDWithoutSpecialChar() + ")" + ext;
				OutPutFile(fileType, fileName, detail.StudentSubjectAnswer);
			}
		}

		private void OutPutFile(string filetype, string filename, byte[] answer)
		{
			// With no stored bytes nothing is written and the caller's response goes on as usual.
			if (answer != null)
			{
				// Clears the buffered page output and headers so only the file bytes reach the
				// client. The URL-encoded name and the byte length go in the headers, and
				// Response.End stops the page from rendering afterwards.
				Context.Response.Clear();
				Context.Response.ClearContent();
				Context.Response.ClearHeaders();
				Context.Response.AddHeader("Content-Disposition", "attachment;filename=" + Server.UrlEncode(filename));
				Context.Response.AddHeader("Content-Length", answer.Length.ToString());
				Context.Response.AddHeader("Content-Transfer-Encoding", "binary");
				Context.Response.ContentType = filetype;
				Context.Response.BinaryWrite(answer);
				Context.Response.Flush();
				Context.Response.End();
			}
		}
	}
}
