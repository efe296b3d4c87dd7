/*
 * Lets a user pick knowledge points of one exam from a checkbox list for manual grading. The exam
 * ID comes from the id query value on first load and is kept in ViewState across postbacks. Points
 * already allocated to another group are listed but disabled.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using BELDARIO.Exam.BLL;
using BELDARIO.Exam.Model.Entity;
namespace Web.Widget
{
    public partial class SelectKP : System.Web.UI.Page
    {
        private int _examID = 0;
        protected int ExamID
        {
            get
            {

                // A cached 0 means not yet read, so each request reloads the value from ViewState
                // once.
                if (_examID == 0)
                {
                    _examID = Convert.ToInt32(ViewState["examid"]);
                }
                return _examID;
            }
            set
            {
                // On postback the query value is ignored, and the ID stored on first load stays in
                // force.
                if (!IsPostBack)
                {
                    ViewState["examid"] = _examID = value;
                }

            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                ExamID = Convert.ToInt32(Request.QueryString["id"]);
                if (ExamID == 0) return;
            }
            catch (Exception)
            {

                // A non-numeric id throws in Convert.ToInt32 and leaves the list empty, just as an
                // ID of 0 does.
                return;
            }


            if (!IsPostBack) LoadKpInfo();
        }

        private void LoadKpInfo()
        {
            JudgeManageBLL bll = new JudgeManageBLL(UserState.ID);

            var allocatedKpIDs = bll.GetAllocatedKP(ExamID);

            bll.GetKPFromExam(ExamID).ForEach(x =>
                {
                    ListItem li = new ListItem(string.Format("{0}（共{1}题需手动批阅）", x.Name, x.Total), x.ID.ToString());
                    li.Attributes.Add("class", x.ID.ToString());

                    if (allocatedKpIDs.Contains(x.ID))
                    {
                        li.Enabled = false;
                        li.Text += "（已分配到其他组）";
                    }

                    kpList.Items.Add(li);
                });
        }
    }
}
