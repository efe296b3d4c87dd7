/*
 * Exposes judging-teacher management as session-enabled web methods that return JSON to script
 * callers. The methods list the teachers that can be chosen for an exam and judger type, assign
 * teachers, and request a rejudge. Each one forwards to JudgeExamBLL and wraps the outcome in
 * DataAdapter result types.
 */
using System;
using System.Web;
using System.Web.Services;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.Script.Serialization;
using BELDARIO.Exam.BLL;
using BELDARIO.Exam.Enum;

namespace Web
{
    /// <summary>
    /// Summary description for Judge
    /// </summary>
    [WebService(Namespace = "http://exam.example/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    [System.Web.Script.Services.ScriptService]
    public class Judge : System.Web.Services.WebService
    {
        [WebMethod(EnableSession = true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public DataAdapter.DataList GetSelectingJudger(int exid, int jtype)
        {
            // jtype is cast to Enum_JudgerType without a range check. Each teacher becomes an
            // object with id, name, realName and show, and a null HasSettedJudger counts as false.
            return DataAdapter.DataList.FromList(Service<JudgeExamBLL>.Load().GetSelectingJudger(exid, (Enum_JudgerType)jtype))
                .ConvertTo(x => new { id = x.Id.Value, name = x.UserName, realName = x.RealName, show = x.HasSettedJudger ?? false });
        }

        [WebMethod(EnableSession = true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public DataAdapter.BasicResult SetJudger(int exid, int[] tids, int jtype)
        {
            // Any result other than SUCCESS becomes one fixed failure message; the specific result
            // is not passed on.
            var ret = Service<JudgeExamBLL>.Load().SetJudger(exid, tids, (Enum_JudgerType)jtype);
            //失败
            if (ret != Enum_Result.SUCCESS)
            {
                return new DataAdapter.BasicResult() { ok = false, msg = "设置阅卷教师失败" };
            }
            return DataAdapter.BasicResult.OK;
        }

        [WebMethod(EnableSession = true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public DataAdapter.BasicResult Rejudge(int examId)
        {
            DataAdapter.BasicResult br = new DataAdapter.BasicResult();
            // Exceptions from SetRejudge are caught, and their message is returned in msg instead
            // of reaching the caller as a fault.
            try
            {
                new JudgeExamBLL().SetRejudge(examId);
                br.ok = true;
            }
            catch (Exception ex)
            {
                br.ok = false;
                br.msg = ex.Message;
            }

            return br;
        }
    }
}
