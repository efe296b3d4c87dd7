/*
 * Serves a plain-text endpoint for manual judging progress. Each request names an operation in
 * METHOD and an exam in EXAMID, and is sent to a JudgeExamBLL built for the current user. One
 * result string is written at the end: JSON for list queries, a number for the unallocated size,
 * "ok" after a size change, and status codes for even allocation. An invalid user gets an empty
 * body, and an unknown METHOD writes an empty string.
 */
using System.Collections;
using System.Web;
using System.Web.SessionState;
using BLL = BELDARIO.Exam.BLL;
using BELDARIO.Exam.BLL;
using BELDARIO.Exam.Model;
using BELDARIO.Exam.Model.Entity;
using System.Collections.Generic;

namespace Web
{
    /// <summary>
    /// Implementing IReadOnlySessionState gives the request read-only access to session state.
    /// </summary>
    public class ManualJudgeProgressHandler : IHttpHandler, IReadOnlySessionState
    {
        /// <summary>
        /// ProcessRequest sets this before any helper runs, and GetUnAllocatedSize and
        /// GetOnlineJudger depend on it. IsReusable returns false, so each request gets its own
        /// instance and the field is never shared.
        /// </summary>
        private BLL.JudgeExamBLL judgeExamBLL;
        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "text/plain";
            string retJsonCls = string.Empty;

            if (!UserState.IsValid)
            {
                return;
            }

            judgeExamBLL = new BLL.JudgeExamBLL(UserState.ID);
            string method = context.Request["METHOD"];
            // Convert.ToInt32 returns 0 when EXAMID is absent and throws on non-numeric text. This
            // runs before the switch, so it applies to every method.
            int ExamID = System.Convert.ToInt32(context.Request["EXAMID"]);
            switch (method)
            {
                case "GetOnlineJudger":
                    retJsonCls = BLL.JsonProvider.ToJsonString(this.GetOnlineJudger());
                    break;
                case "GetUnAllocatedSize":
                    retJsonCls = this.GetUnAllocatedSize(ExamID).ToString();
                    break;
                case "IncreaseSize":
                    int incUserID = System.Convert.ToInt32(context.Request["USERID"]);
                    int incSize = System.Convert.ToInt32(context.Request["SIZE"]);
                    judgeExamBLL.IncreaseSize(ExamID, incUserID, incSize);
                    retJsonCls = "ok";
                    break;
                case "DecreaseSize":
                    int decUserID = System.Convert.ToInt32(context.Request["USERID"]);
                    int decSize = System.Convert.ToInt32(context.Request["SIZE"]);
                    judgeExamBLL.DecreaseSize(ExamID, decUserID, decSize);
                    retJsonCls = "ok";
                    break;
                case "GetAddibleTeacher":
                    // Teachers are projected into the serializable Judger class, so the JSON holds
                    // only Id, UserName and RealName.
                    retJsonCls = BLL.JsonProvider.ToJsonString(judgeExamBLL.GetAddibleTeacher(ExamID).ConvertAll(x =>
                       new Judger() { Id = x.Id.Value, UserName = x.UserName, RealName = x.RealName }));
                    break;
                case "AddJudger_AVG":
                    try
                    {
                        string teacherIds = context.Request["teacherIds"];
                        int unallocatedSize = System.Convert.ToInt32(context.Request["unallocatedSize"]);
                        // The client's unallocated size is checked against the current value. On a
                        // mismatch the response becomes "98", but allocation still goes ahead with
                        // the current value.
                        int actualUASize = judgeExamBLL.GetUnAllocatedSize(ExamID);
                        if (actualUASize != unallocatedSize)
                        {
                            retJsonCls = "98";//表示未分配页数已经发生了变化！
                            unallocatedSize = actualUASize;
                        }
                        List<int> judgers = teacherIds.GetIntList();
                        // More teachers than pages returns "90" and allocates nothing; this
                        // overwrites an earlier "98".
                        if (judgers.Count > unallocatedSize)
                        {
                            retJsonCls = "90";//表示用户数比要分配的页数还多
                            break;
                        }
                        // Pages are split evenly, and the remainder goes one page each to the
                        // first teachers in list order. For example, 10 pages over 3 teachers
                        // gives 3 each with remainder 1, so the first teacher gets 4 and the
                        // others 3, for a total of 10. An empty teacher list divides by zero, and
                        // the catch turns that into "error".
                        int perUserSize = unallocatedSize / judgers.Count;
                        Dictionary<int, int> user_size = new Dictionary<int, int>();
                        int remainder = unallocatedSize % judgers.Count;
                        if (remainder != 0)
                        {
                            for (int i = 0; i < judgers.Count; i++)
                            {
                                int tmp = perUserSize;
                                if (i + 1 <= remainder)
                                {
                                    tmp += 1;
                                }
                                // A duplicate teacher id makes Dictionary.Add throw before any
                                // AddJudger call, so nothing is allocated and the response is
                                // "error".
                                user_size.Add(judgers[i], tmp);
                            }
                        }
                        else
                        {
                            judgers.ForEach(x => user_size.Add(x, perUserSize));
                        }

                        if (user_size.Count > 0)
                        {
                            foreach (var item in user_size)
                            {
                                judgeExamBLL.AddJudger(ExamID, item.Key, item.Value);
                            }
                        }
                        // "100" is set only when this branch has not already set a status code.
                        if (retJsonCls != "98" && retJsonCls != "90")
                        {
                            retJsonCls = "100";//表示分配工作成功
                        }
                    }
                    catch (System.Exception)
                    {
                        retJsonCls = "error";
                    }
                    break;
                case "GetDoneSizes":
                    retJsonCls = BLL.JsonProvider.ToJsonString(judgeExamBLL.GetDoneSizes(ExamID));
                    break;

            }
            context.Response.Write(retJsonCls);
        }
        private int GetUnAllocatedSize(int ExamID)
        {
            return judgeExamBLL.GetUnAllocatedSize(ExamID);
        }
        private IEnumerable<int> GetOnlineJudger()
        {
            return judgeExamBLL.GetOnlineJudger();
        }
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
        [System.Serializable]
        public class Judger
        {
            public int Id;
            public string UserName;
            public string RealName;
        }
    }
}
