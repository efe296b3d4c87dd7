/*
 * Serves an HTTP endpoint that, for a valid session, looks up one exam's examinees in a
 * comma-separated list of classes and writes them as JSON. ProcessRequest checks the session,
 * dispatches on the "method" parameter and wraps what GetExamStudentInfoByClassIds builds inside a
 * {"result":...} object.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.SessionState;

using DataAdapter;

using BELDARIO.Exam.Model;
using BELDARIO.Exam.BLL;
using BELDARIO.Exam.Model.Entity;

namespace Web
{
    /// <summary>
    /// UserInfo 的摘要说明
    /// </summary>
    public class UserInfo : IHttpHandler, IRequiresSessionState
    {

        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "text/json";
            string jsonBack = "";

            // When the session check fails, result is a JSON string literal rather than an array,
            // so clients must check its type.
            if (UserState.IsValid)
            {
                string method = context.Request["method"];
                if (method == "showStudentByClassIds")
                {
                    // classIds "3,7" becomes [3, 7]; a missing parameter or a non-numeric entry
                    // throws here, before any lookup.
                    string[] classIds = context.Request["classIds"].Split(',');
                    int examId = Int32.Parse(context.Request["examId"]);
                    int[] classIdsArray = new int[classIds.Length];
                    for (int i = 0; i < classIds.Length; i++)
                    {
                        classIdsArray[i] = Convert.ToInt32(classIds[i]);
                    }

                    jsonBack = GetExamStudentInfoByClassIds(examId, classIdsArray);
                }
            }
            else
            {
                jsonBack = "\"登录已失效\"";
            }


            context.Response.Write(string.Format("{{\"result\":{0}}}", jsonBack));

        }

        public bool IsReusable
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// 用班级Ids获取考生的信息
        /// </summary>
        /// <param name="examId"></param>
        /// <param name="classIds"></param>
        /// <returns></returns>
        private string GetExamStudentInfoByClassIds(int examId, IEnumerable<int> classIds)
        {
            // The array is built by hand: each student adds {"name":...,"stuid":...} plus a comma,
            // the last comma is trimmed, and with no students the result stays "[]".
            // JavaScriptStringEncode escapes quotes and backslashes inside names.
            string jsonBack = "[";
            foreach (ExamStudent examStu in Service<ExamStudentBLL>.Load().RetrieveByExamIdAndClassIds(examId, classIds))
            {
                jsonBack += "{\"name\":\"" + HttpUtility.JavaScriptStringEncode(examStu.RealName) + "\",\"stuid\":\"" + HttpUtility.JavaScriptStringEncode(examStu.StudentNum) + "\"},";
            }
            if (jsonBack[jsonBack.Length - 1] == ',')
            {
                jsonBack = jsonBack.Remove(jsonBack.Length - 1);
            }
            jsonBack += "]";

            return jsonBack;
        }

    }
}
