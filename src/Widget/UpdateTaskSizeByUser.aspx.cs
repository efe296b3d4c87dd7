/*
 * Dialog that adds judging tasks to one user in a judging group or takes them away. Page_Load
 * copies exam, group, user, method and name from the query string into ViewState-backed properties
 * on every request and labels the button. CalculateMax then shows the allowed range. Button1_Click
 * reads that range again from JudgeManageBLL before applying the change, so the limit shown to the
 * user is checked again on the server.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using BELDARIO.Exam.BLL;
using BELDARIO.Exam.Model.Entity;

namespace Web.Widget
{
    public partial class UpdateTaskSizeByUser : System.Web.UI.Page
    {
        private int _examID;
        private int _jgroupID;
        private int _userid;
        private string _method;
        private string _name;

        /// <summary>
        /// Each property caches its ViewState value in a field. A value of 0 or an empty string
        /// counts as unset and is read again from ViewState, and the setter writes both.
        /// </summary>
        public int ExamID { get { if (_examID == 0) { _examID = Convert.ToInt32(ViewState["examid"]); }; return _examID; } set { ViewState["examid"] = _examID = value; } }
        public int JgroupID { get { if (_jgroupID == 0) { _jgroupID = Convert.ToInt32(ViewState["JgroupID"]); }; return _jgroupID; } set { ViewState["JgroupID"] = _jgroupID = value; } }
        public int Userid { get { if (_userid == 0) { _userid = Convert.ToInt32(ViewState["Userid"]); }; return _userid; } set { ViewState["Userid"] = _userid = value; } }
        public string Method { get { if (String.IsNullOrEmpty(_method)) { _method = Convert.ToString(ViewState["Method"]); }; return _method; } set { ViewState["Method"] = _method = value; } }
        public string Name { get { if (String.IsNullOrEmpty(_name)) { _name = Convert.ToString(ViewState["Name"]); }; return _name; } set { ViewState["Name"] = _name = value; } }

        protected void Page_Load(object sender, EventArgs e)
        {
            // These are read on postbacks too, so the query string always overwrites the stored
            // values; a missing number becomes 0.
            int examID = Convert.ToInt32(Request.QueryString["examid"]);
            int currentJGroupID = Convert.ToInt32(Request.QueryString["CurrentJGroupID"]);
            int userid = Convert.ToInt32(Request.QueryString["userid"]);
            string method = Request.QueryString["method"];
            string name = Request.QueryString["name"];

            ExamID = examID;
            JgroupID = currentJGroupID;
            Userid = userid;
            Method = method;
            Name = name;

            // Any method other than add or del leaves the button text and the range message
            // unchanged.
            if (method == "add")
            {
                Button1.Text = "增加";
            }
            else if (method == "del")
            {
                Button1.Text = "减少";
            }
            CalculateMax();
        }

        //计算可新增/减少的最大任务量
        private void CalculateMax()
        {
            // For add, the maximum is what can still be allocated in the group; at 0 or below, the
            // input and the button are disabled. For del, it is the user's remaining task count.
            // The value also goes into HiddenFieldMaxValue for the client.
            JudgeManageBLL bll = new JudgeManageBLL(UserState.ID);
            if (Method == "add")
            {
                int maxValue = bll.GetCanAllocated(ExamID, JgroupID);
                if (maxValue > 0)
                {
                    Literal1.Text = string.Format("<span class=\"t1\">{0}</span><span class=\"t2\">（最大有效范围：<b>0 < X <= {1}</b>，确定增加时系统将进一步检测）</span>", HttpUtility.HtmlEncode(Name), maxValue);
                    HiddenFieldMaxValue.Value = maxValue.ToString();
                }
                else
                {
                    TextBox1.Enabled = false;
                    Button1.Enabled = false;
                    Literal1.Text = "没有更多答题可供再分配";
                }
            }
            else if (Method == "del")
            {
                int maxValue = bll.GetRemainder(ExamID, JgroupID, Userid);
                Literal1.Text = string.Format("<span class=\"t1\">{0}</span><span class=\"t2\">（可输入范围：<b>0 < X <= {1}</b>）</span><br /><span class=\"t3\">建议调整任务时至少保留2个任务</span>", HttpUtility.HtmlEncode(Name), maxValue);
                HiddenFieldMaxValue.Value = maxValue.ToString();
            }
        }
        protected void Button1_Click(object sender, EventArgs e)
        {
            JudgeManageBLL bll = new JudgeManageBLL(UserState.ID);
            // The text must be an integer or Convert.ToInt32 throws; the fallback result ":(" is
            // shown when the method is neither add nor del.
            int changeValue = Convert.ToInt32(TextBox1.Text);
            string result = ":(";
            if (Method == "add")
            {
                int maxValue = bll.GetCanAllocated(ExamID, JgroupID);
                if (changeValue <= maxValue && changeValue > 0)
                {
                    // IncreaseTaskSize returns how many tasks were actually moved, which may be
                    // fewer than requested. Example: asking for 5 and getting 3 reports 3 added
                    // and 2 that could not go to this user.
                    int actualValue = bll.IncreaseTaskSize(ExamID, JgroupID, Userid, changeValue);
                    if (actualValue == changeValue)
                    {
                        result = "成功增加" + actualValue + "个任务";
                    }
                    else if (actualValue > 0)
                    {
                        result = "成功增加" + actualValue + "个任务,还有" + (changeValue-actualValue)+"个任务不能添加到当前指定用户，因为当前指定的用户已经被指派到参与这些任务对应的答题在第一轮的某一次批阅。";
                    }
                    else if (actualValue == 0)
                    {
                        result = "任务未能调整，因为当前指定的用户已经被指派到参与这些任务对应的答题在第一轮的某一次批阅。";
                    }
                }
                else
                {
                    result = "请输入提示范围内的数字";
                }
            }
            else if (Method == "del")
            {
                int remainder = bll.GetRemainder(ExamID, JgroupID, Userid);
                if (changeValue <= remainder && changeValue > 0)
                {
                    // The reduction is checked against the user's current remainder, so with a
                    // remainder of 4, inputs from 1 to 4 are accepted.
                    bll.ReduceTaskSize(ExamID, JgroupID, Userid, changeValue);
                    result = "调整成功";
                }
                else
                {
                    result = "请输入提示范围内的数字";
                }
            }
            LiteralTips.Text = result;
        }

        protected void Page_PreRender(object sender, EventArgs e)
        {
            // display() runs on the client after every request, including the button postbacks
            // that set LiteralTips.
            ScriptManager.RegisterStartupScript(this, GetType(), "k", "display();", true);
        }
    }
}
