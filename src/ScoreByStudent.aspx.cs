/*
 * Shows every marked detail of one answer sheet, chosen by the AnswerSheetID query string, in the
 * ExamList grid. Page_Load fills a lookup of problem-type names on every request. On the first
 * request it sets page 1 and calls Init_ScoreView, which fetches the details through ScoreBLL and
 * binds them. ExamList_RowDataBound then needs that lookup to turn each row into display text and
 * a judgement image, and the other handlers only rebind.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.BLL;
using BELDARIO.Exam.Model.Filter;
using Framework.Model;
using DataAdapter;
using BELDARIO.Exam.Enum;
using NPOI.XSSF.UserModel;

namespace Web
{
    public partial class ScoreByStudent : System.Web.UI.Page
    {
        /// <summary>
        /// Row images for a zero score, a score between zero and the full value, and a full score.
        /// </summary>
        private const string judge_errorImgUtl = "~/images/judge_error.jpg";
        private const string judge_partialRightImgUrl = "~/images/judge_partialRight.jpg";
        private const string judge_rightImgUrl = "~/images/judge_right.jpg";
        /// <summary>
        /// Maps problem-type Id to name; rebuilt in every Page_Load so rows bound on postbacks can
        /// still resolve names, and Add throws if two types share an Id.
        /// </summary>
        Dictionary<int, String> probTypes_Dic = new Dictionary<int, string>();
        protected void Page_PreInit(object sender, EventArgs e)
        {

        }

        protected void Page_PreLoad(object sender, EventArgs e)
        {

        }
        protected void Page_Load(object sender, EventArgs e)
        {
            ProblemTypeBLL problemTypeBLL = new ProblemTypeBLL(UserState.ID);
            DataList<ProblemType> problemTypeDataList;
            problemTypeBLL.RetrieveAll(out problemTypeDataList);
            foreach (ProblemType problemType in problemTypeDataList.data.rows)
            {
                probTypes_Dic.Add(problemType.Id.Value, problemType.Name);
            }
            if (!IsPostBack)
            {
                // Without AnswerSheetID nothing is bound and the grid stays empty.
                if (Request.QueryString["AnswerSheetID"] != null) {
                    ViewState["pageNum"] = 1;

                    Init_ScoreView();
                }
            }
        }

        private void Init_ScoreView() {
            // pageNum is only ever set to 1 in this class, so the clamp keeps it at 1 and the
            // maxPage branch is not taken.
            int pageNum = (int)ViewState["pageNum"];
            if (pageNum <= 1)
            {
                ViewState["pageNum"] = 1;
            }
            else if (pageNum > (int)ViewState["maxPage"])
            {
                ViewState["pageNum"] = ViewState["maxPage"];
            }
            pageNum = (int)ViewState["pageNum"];

            #region 业务逻辑

            ScoreBLL bll = new ScoreBLL(UserState.ID);
            DataList<AnswerSheetDetail> answerSheetDetailList;
            AnswerSheet answerSheet=new AnswerSheet();

            // int.Parse throws on a non-numeric AnswerSheetID.
            int answerSheetId = int.Parse(Request.QueryString["AnswerSheetID"]);

            // Int32.MaxValue as the page size puts every detail of the sheet on a single page;
            // answerSheet is filled by the call.
            bll.RetriveDetails(answerSheetId, Int32.MaxValue,pageNum, out answerSheetDetailList, out answerSheet,Server.MapPath("~/temp/"));

            ExamList.DataSource = answerSheetDetailList.data.rows;
            ExamList.DataBind();
            #endregion
        }

        protected void ExamList_RowDataBound(object sender, GridViewRowEventArgs e)
        {

            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                // The lookup throws KeyNotFoundException for a ProblemTypeID not among the loaded
                // types.
                int problemTypeId = (int)DataBinder.Eval(e.Row.DataItem, "ProblemTypeID");
                e.Row.Cells[1].Text = probTypes_Dic[problemTypeId];

                if ((bool)DataBinder.Eval(e.Row.DataItem, "IsObject"))
                {
                    e.Row.Cells[2].Text = "是";
                }
                else {
                    e.Row.Cells[2].Text = "否";
                }

                Image photo = e.Row.FindControl("Image1") as Image;

                double? problemScore = (double?)DataBinder.Eval(e.Row.DataItem, "ProblemScore");
                double? answerSheetDetailScore = (double?)DataBinder.Eval(e.Row.DataItem, "Score");

                // Example: Score 3 with ProblemScore 5 shows "3/5"; a null Score shows the
                // unmarked text and hides the image.
                if (problemScore != null)
                {
                    if (answerSheetDetailScore != null)
                        e.Row.Cells[3].Text = answerSheetDetailScore.ToString() + "/" + problemScore.ToString();
                    else {
                        e.Row.Cells[3].Text = "未阅";
                        photo.Visible = false;
                    }     
                }
                else
                    e.Row.Cells[3].Text = "分值未赋值";    //  题目未设置答案的情况


                if (photo != null && answerSheetDetailScore != null) {    //  !=null防止服务器未阅的情况

                    // Score 0 uses the error image, 3 of 5 the partial image and 5 of 5 the right
                    // image; a score above the full value leaves ImageUrl unchanged.
                    if (answerSheetDetailScore== 0)
                        photo.ImageUrl = judge_errorImgUtl;
                    else if (answerSheetDetailScore != 0 && answerSheetDetailScore < problemScore)
                        photo.ImageUrl = judge_partialRightImgUrl;
                    else if (answerSheetDetailScore == problemScore)
                        photo.ImageUrl = judge_rightImgUrl;
                }
            }
        }
        /// <summary>
        /// Each of these handlers re-runs Init_ScoreView with the page kept in ViewState.
        /// </summary>
        protected void ExamStateSelect_SelectedIndexChanged(object sender, EventArgs e)
        {
            Init_ScoreView();
        }
        protected void Search_Click(object sender, ImageClickEventArgs e)
        {
            Init_ScoreView();
        }
        protected void SortOrderSelect_SelectedIndexChanged(object sender, EventArgs e)
        {

            Init_ScoreView();
        }
        protected void Button1_Click(object sender, EventArgs e)
        {
            Init_ScoreView();
        }
        
        protected void ExamList_DataBound(object sender, EventArgs e)
        {
            //  判断是否有数据
            if (ExamList.Rows.Count > 0)
            {
                // Puts the header row in the table's thead section instead of tbody.
                ExamList.HeaderRow.TableSection = TableRowSection.TableHeader;
            }
        }

    }
}
