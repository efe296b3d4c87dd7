/*
 * Provides script-callable web methods that let the current organisation (UserState.ID) list
 * exams, exam centres and registered students, audit its subordinate units' registrations, submit
 * or withdraw the result, and set session times on exam centres. Every method writes JSON straight
 * to Context.Response and returns void, so the client gets exactly the anonymous shapes built
 * here. Read methods build deferred LINQ queries over BLL lookups. Write methods wrap their checks
 * and BLL calls in try/catch and report a BasicResult carrying ok or msg. The intended flow is
 * Audit for each unit, then Submit, with Reback undoing a submission while the exam is still
 * Created and before its deadline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Newtonsoft.Json;
using System.Data;
using System.ComponentModel;
using System.Web.Script.Serialization;
using NPOI.HSSF.Util;
using BELDARIO.Exam.BLL;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Enum;
using NPOI.HSSF.UserModel;
using BELDARIO.Exam.Model.Filter;
using DataAdapter;
using System.Web.Services;
using Framework;

namespace Web
{
    /// <summary>
    /// WebMethod(true) on every method enables session state, and each method scopes its queries by
    /// UserState.ID rather than by an organisation id sent from the client.
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    [System.Web.Script.Services.ScriptService]
    public class audit : System.Web.Services.WebService
    {

        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public void GetImportedExamCenters(int examId)
        {
            var userCode = UserState.Code;
            // Only centres whose school parent is the current user and that belong to this exam
            // are returned.
            var examCenters = Service<ExamCenterBLL>.Load().Retrieve(new Filter_ExamCenter() { SchoolParentId = UserState.ID, ExamId = examId });

            var examRoomBll = Service<ExamRoomBLL>.Load();

            var groupBll = Service<ComGroupBLL>.Load();

            // The exam is loaded once, and its name is copied onto every row.
            var exam = Service<ExamBLL>.Load().RetrieveExamById(examId);

            // Each centre triggers a room lookup and a group lookup, and Id, SchoolID and every
            // ComputerCount must have values because .Value throws on null. A centre with rooms of
            // 30 and 40 computers yields roomCount 2 and examerCount 70.
            var result = from item in examCenters
                         let rooms = examRoomBll.RetrieveExamRoomsByExamCenterId(item.Id.Value)
                         let @group = groupBll.Retrieve(item.SchoolID.Value)
                         select new
                         {
                             examName = exam.ExamName,
                             examCenterName = item.Name,
                             roomCount = rooms.Count,
                             examerCount = rooms.Sum(t => t.ComputerCount.Value),
                             adminName = @group.AdminUserName,
                             adminMobile = @group.Phone,
                             adminQQ = @group.QQ,
                             adminMail = @group.Email
                         };


            // The query is deferred, so Count() and serialization each run it and repeat the
            // per-centre lookups. The response is the {total, rows} envelope also used by
            // GetImportedStudents and GetCompanyStudentsInfo.
            string data = JsonConvert.SerializeObject(new { total = result.Count(), rows = result });
            Context.Response.ContentType = "application/json";
            Context.Response.Write(data);
        }

        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public void GetImportedStudents(int examId)
        {
            // Students are filtered to this exam and to schools under the current user.
            var students = Service<ExamStudentBLL>.Load().Retrieve(new Filter_ExamStudent() { ExamID = examId, SchoolParentId = UserState.ID });

            var result = from item in students
                         select new
                         {
                             name = item.RealName,
                             studentNum = item.StudentNum,
                             gender = EnumDescription.ToDescription(item.Gender.Value),
                             phone = item.Phone,
                             email = item.Email,
                             idCard = item.TestCardNum,
                             schoolName = item.SchoolName
                         };

            string data = JsonConvert.SerializeObject(new { total = result.Count(), rows = result });
            Context.Response.ContentType = "application/json";
            Context.Response.Write(data);
        }

        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public void GetCompanyStudentsInfo(int examId, int auditState)
        {
            // The int is cast without a range check, so undefined values reach the BLL unchanged.
            var auditEnum = (Enum_StudentAudit?)auditState;
            // The sequence stays deferred until ToList materialises the ids for the group filter.
            var schoolIds = from item in Service<OrgStudentsAuditBLL>.Load().Retrieve(examId, UserState.ID, auditEnum)
                                  select item.SchoolId.Value;

            var groups = Service<ComGroupBLL>.Load().Retrieve(new Filter_ComGroup() { Ids = schoolIds.ToList() });

            var registerBll = new RegisterBLL();

            var registerExamCenterBindBll = new RegisterExamCenterBindBLL();

            var comgroupbll = new ComGroupBLL();

            // studentsCount always counts Passed registrations, whatever auditState was requested.
            // examCenterInfos gives one "Name(count)" label per binding, with a missing count
            // shown as 0. A company bound to centres A with 12 students and B with 5 gives
            // ["A(12)", "B(5)"].
            var result = from item in groups
                         let examCenterBinds = registerExamCenterBindBll.Retrieve(examId, item.Id.Value)
                         select new
                         {
                             companyId = item.Id,
                             companyName = item.Name,
                             companyCode = item.Code,
                             studentsCount = registerBll.RetrieveStudentsCount(examId, item.Code, Enum_StudentAudit.Passed),
                             examCenterInfos = from t in examCenterBinds
                                               let examCenter = comgroupbll.Retrieve(t.ExamCenterId.Value)
                                               select examCenter.Name + "(" + t.StudentsCount.GetValueOrDefault() + ")"
                         };

            // Sorting puts the largest studentsCount first and breaks ties by code: counts 30/C2,
            // 30/C1 and 10/C0 come out as C1, C2, C0.
            result = result.OrderByDescending(item => item.studentsCount).ThenBy(item => item.companyCode);

            // rows, total and studentCount each enumerate the deferred query, so the per-company
            // lookups run three times. studentCount is the sum of passed students over all listed
            // companies.
            string data = JsonConvert.SerializeObject(new
            {
                rows = result,
                total = result.Count(),
                studentCount = result.Sum(item => item.studentsCount)
            });
            Context.Response.ContentType = "application/json";
            Context.Response.Write(data);
        }

        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public void GetCreatingExams()
        {
            // Exams in any of the three pre-account-creation states are included, newest id first.
            // The output is a bare array with no total envelope.
            var exams = new ExamBLL().RetrieveExamsByState(Enum_ExamState.Created, Enum_ExamState.WaitingCreateAccount, Enum_ExamState.CreatingAccount).OrderByDescending(item => item.Id);

            var result = from item in exams
                         select new
                         {
                             examId = item.Id.Value,
                             examName = item.ExamName,
                             state = EnumDescription.ToDescription(item.ExamState)
                         };

            Context.Response.ContentType = "application/json";
            Context.Response.Write(JsonConvert.SerializeObject(result));
        }

        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public void GetCreatedExams()
        {
            // Only Created exams whose submit deadline is set and already past are listed. Exams
            // without a deadline are excluded.
            var exams = new ExamBLL().RetrieveExamsByState(Enum_ExamState.Created).Where(item => item.AllowSubmitEndTime.HasValue && item.AllowSubmitEndTime.Value < DateTime.Now).OrderByDescending(item => item.Id);

            var result = from item in exams
                         select new
                         {
                             examId = item.Id.Value,
                             examName = item.ExamName
                         };

            Context.Response.ContentType = "application/json";
            Context.Response.Write(JsonConvert.SerializeObject(result));
        }

        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public void GetExamCentersBindInfo(int examId)
        {
            var comgroupBll = new ComGroupBLL();
            // Only companies directly under the current user are included, and their ids scope the
            // binding lookup.
            var companys = comgroupBll.Retrieve(new Filter_ComGroup() { Parent_ID = UserState.ID, Group_Flag = Enum_GroupFlags.Company });
            var companyIds = companys.Select(item => item.Id.Value);

            var orgStudentsAuditBll = new OrgStudentsAuditBLL();

            var bindInfos = new RegisterExamCenterBindBLL().Retrieve(examId, companyIds);

            // The passed school ids come from every organisation for this exam, not only the
            // current user's, and act as a filter. The sequence is re-enumerated on each Contains
            // check.
            var allPassedSchoolIds = orgStudentsAuditBll.RetrieveByState(examId, Enum_StudentAudit.Passed).Select(t => t.SchoolId.Value);

            // Bindings of schools that have not passed audit are dropped before grouping.
            var passedBindInfos = bindInfos.Where(item => allPassedSchoolIds.Contains(item.SchoolId.Value));

            // Each group holds the passed bindings for one exam centre, keyed by its id.
            var groupListData = passedBindInfos.GroupBy(item => item.ExamCenterId.Value);

            var sessionTimeBll = new SessionTimeBLL();

            var result = from item in groupListData
                         let examCenter = comgroupBll.Retrieve(item.Key)
                         let schools = comgroupBll.Retrieve(new Filter_ComGroup() { Ids = item.Select(t => t.SchoolId.Value).ToList() })
                         let sessionTimeId = item.Count() > 0 ? item.FirstOrDefault().SessionTimeId : null
                         select new
                         {
                             examCenterId = examCenter.Id,
                             examCenterName = examCenter.Name,
                             schoolNames = from t in schools
                                           select t.Name + "(" + item.FirstOrDefault(k => k.SchoolId.Value == t.Id).StudentsCount.Value + ")",
                             studentCount = item.Where(t => allPassedSchoolIds.Contains(t.SchoolId.Value)).Sum(t => t.StudentsCount.Value),
                             sessionTime = sessionTimeId.HasValue && sessionTimeId.Value > 0 ? sessionTimeBll.Retrieve(sessionTimeId.Value).StartTime.Value.ToString("yyyy-MM-dd HH:mm") : "",
                             checked1 = examCenter.Parent_ID == UserState.ID
                         };
            Context.Response.ContentType = "application/json";
            Context.Response.Write(JsonConvert.SerializeObject(result));
        }

        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public void GetBindedExamCenters(int examId)
        {
            var comgroupBll = new ComGroupBLL();
            var companys = comgroupBll.Retrieve(new Filter_ComGroup() { Parent_ID = UserState.ID, Group_Flag = Enum_GroupFlags.Company });
            var companyIds = companys.Select(item => item.Id.Value);

            // Grouping by centre id gives each centre bound by the user's companies once, with one
            // name lookup per centre.
            var result = from item in new RegisterExamCenterBindBLL().Retrieve(examId, companyIds)
                         group item by item.ExamCenterId.Value into t
                         select new
                         {
                             examCenterId = t.Key,
                             examCenterName = comgroupBll.Retrieve(t.Key).Name
                         };

            Context.Response.ContentType = "application/json";
            Context.Response.Write(JsonConvert.SerializeObject(result));
        }


        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public void Audit(string schoolIds, int examId, bool pass)
        {
            // An input of "3,7,12" becomes 3, 7 and 12. Parsing is deferred, so it runs when the
            // BLL enumerates the sequence.
            var schoolIdArray = schoolIds.Split(',').Select(item => int.Parse(item));
            // ok is set only after the BLL call returns. Any exception's message is returned in
            // msg instead.
            BasicResult result = new BasicResult();
            try
            {
                new OrgStudentsAuditBLL().Audit(examId, schoolIdArray, UserState.ID, pass);
                result.ok = true;
            }
            catch (Exception ex)
            {
                result.msg = ex.Message;
            }
            string data = JsonConvert.SerializeObject(result);
            Context.Response.ContentType = "application/json";
            Context.Response.Write(data);
        }

        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public void Submit(int examId, string sessionTimes)
        {
            BasicResult result = new BasicResult();
            var companyExamSubmitBLL = new OrgSumitInfoBLL();
            try
            {
                // Passing null as the state returns the audits of every state for the user's
                // schools.
                var mySchoolsAudits = new OrgStudentsAuditBLL().Retrieve(examId, UserState.ID, null);
                // The checks run in order: there must be at least one audit, none may still be
                // Auditing, and at least one must be Passed.
                if (mySchoolsAudits.Count() == 0)
                    throw new ApplicationException("没有可以提交到报名信息");
                if (mySchoolsAudits.Where(item => item.AuditState == Enum_StudentAudit.Auditing).Count() > 0)
                    throw new ApplicationException("还有未审核单位报名信息，请审核后再试");
                if (mySchoolsAudits.Where(item => item.AuditState == Enum_StudentAudit.Passed).Count() == 0)
                    throw new ApplicationException("没有审核通过任何单位，不能提交报名信息");

                // A second OrgSumitInfoBLL instance is used for this read, and the one from 248
                // performs the write.
                var mySubmitInfo = new OrgSumitInfoBLL().Retrieve(examId, UserState.ID);
                // Once the centre's audit of this submission is Passed, resubmitting is refused.
                if (mySubmitInfo != null && mySubmitInfo.CenterAudit == Enum_SubmitState.Passed)
                {
                    throw new ApplicationException("中心已经通过审核，不能再次提交");
                }
                // The exam must still be Created. A null deadline means no limit, while a past
                // deadline blocks the submission.
                var exam = new ExamBLL().RetrieveExamById(examId);
                if (exam.ExamState != Enum_ExamState.Created)
                    throw new ApplicationException("当前考务已经进入下一流程，不能再提交");
                if (exam.AllowSubmitEndTime.HasValue)
                    if (exam.AllowSubmitEndTime.Value < DateTime.Now)
                    {
                        throw new ApplicationException("中心已禁止提交报名信息");
                    }
                // The organisation's submission is recorded with state Passed, and GetSubmitInfo
                // reads that back as state 2.
                companyExamSubmitBLL.OrgSubmit(examId, UserState.ID, Enum_SubmitState.Passed);
                result.ok = true;
            }
            catch (Exception ex)
            {
                result.msg = ex.Message;
            }
            string data = JsonConvert.SerializeObject(result);
            Context.Response.ContentType = "application/json";
            Context.Response.Write(data);
        }

        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public void Reback(int examId)
        {
            BasicResult result = new BasicResult();
            var companyExamSubmitBLL = new OrgSumitInfoBLL();
            try
            {
                var orgStudentsAuditBLL = new OrgStudentsAuditBLL();
                // Withdrawal repeats Submit's centre-audit, exam-state and deadline guards but
                // skips the per-unit audit checks.
                var mySubmitInfo = new OrgSumitInfoBLL().Retrieve(examId, UserState.ID);
                if (mySubmitInfo != null && mySubmitInfo.CenterAudit == Enum_SubmitState.Passed)
                {
                    throw new ApplicationException("中心已经通过审核，不能再撤销");
                }
                var exam = new ExamBLL().RetrieveExamById(examId);
                if (exam.ExamState != Enum_ExamState.Created)
                    throw new ApplicationException("当前考务已经进入下一流程，不能再撤销");
                if (exam.AllowSubmitEndTime.HasValue)
                    if (exam.AllowSubmitEndTime.Value < DateTime.Now)
                    {
                        throw new ApplicationException("中心已禁止提交报名信息");
                    }
                // ReBack receives only the exam and the current user, so it applies to that
                // organisation's whole submission.
                companyExamSubmitBLL.ReBack(examId, UserState.ID);
                result.ok = true;
            }
            catch (Exception ex)
            {
                result.msg = ex.Message;
            }
            string data = JsonConvert.SerializeObject(result);
            Context.Response.ContentType = "application/json";
            Context.Response.Write(data);
        }

        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public void BindExamCenterSessionTime(int examId, int examCenterId, int sessionId)
        {
            BasicResult result = new BasicResult();
            RegisterExamCenterBindBLL Bll = new RegisterExamCenterBindBLL();
            try
            {
                // Ownership check: the centre must appear among this exam's bindings for companies
                // under the current user.
                var companyIds = new ComGroupBLL().Retrieve(new Filter_ComGroup() { Parent_ID = UserState.ID, Group_Flag = Enum_GroupFlags.Company }).Select(item => item.Id.Value);
                if (!Bll.Retrieve(examId, companyIds).Any(item => item.ExamCenterId == examCenterId))
                    throw new ApplicationException("本单位的考生没有绑定该考点");
                // UpdateSessionTime receives only exam, centre and session ids, with no company
                // id.
                Bll.UpdateSessionTime(examId, examCenterId, sessionId);
                result.ok = true;
            }
            catch (Exception ex)
            {
                result.msg = ex.Message;
            }
            string data = JsonConvert.SerializeObject(result);
            Context.Response.ContentType = "application/json";
            Context.Response.Write(data);
        }

        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public void GetSubmitInfo(int examId)
        {
            var submitInfo = new OrgSumitInfoBLL().Retrieve(examId, UserState.ID);
            // States map as follows: no record gives 0, a SubmitState of Passed gives 2, and any
            // other record gives 1.
            int state = 0;
            if (submitInfo == null)
                state = 0;
            else
                if (submitInfo.SubmitState == Enum_SubmitState.Passed)
                    state = 2;
                else
                    state = 1;
            string data = JsonConvert.SerializeObject(new
            {
                state = state
            });
            Context.Response.ContentType = "application/json";
            Context.Response.Write(data);
        }
    }
}
