/*
 * Exposes session-enabled script web methods returning JSON for an exam-monitoring page. They list
 * monitorable sessions, show one session's students and timing, and assign monitor teachers. They
 * also act on a single answer sheet (delay, reopen, warn, forbid, change machine, hand in) or on a
 * whole session. Each method calls a business-layer service obtained through Service<T>.Load() or
 * built with the current UserState.ID, so nothing is kept in this class between calls. Most action
 * methods share one shape: ok becomes true only if the service call returns without throwing, and
 * any exception message is copied into msg instead of reaching the client as an error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.Security;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Web.Script.Serialization;
using System.Web.Script.Services;
using System.ComponentModel;
using Newtonsoft.Json;

using BELDARIO.Exam.Model;
using BELDARIO.Exam.BLL;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using BELDARIO.Exam.Enum;


using DataAdapter;

namespace Web
{
    /// <summary>
    /// Watch 的摘要说明
    /// </summary>
    [WebService(Namespace = "http://exam.example/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    [System.Web.Script.Services.ScriptService]
    public class Watch : System.Web.Services.WebService
    {
        /// <summary>
        /// Lists every session the current user may monitor, turning each into an ExSession with a
        /// per-session admin flag and a student count that falls back to 0 when unset.
        /// </summary>
        [WebMethodAttribute(EnableSession = true), ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public DataAdapter.DataList GetExamSessionList()
        {
            DataList<ExamSession> exinfos;
            ExamSessionBLL esbll = Service<ExamSessionBLL>.Load();

            esbll.RetrieveAllCanMonitorExamSessions(out exinfos, true);

            // The total count is carried over from the source list, while the rows are added one
            // by one below.
            DataList<ExSession> res = new DataList<ExSession> { count = exinfos.count };

            ExamIdentityUserBindInfosBLL examIdentityUserBindInfoBll = Service<ExamIdentityUserBindInfosBLL>.Load();
            UserRoleRangeBindInfosBLL userRoleBindInfoBll = new UserRoleRangeBindInfosBLL(UserState.ID);

            exinfos.data.rows.ForEach(x =>
            {
                // isAdmin needs all of these: the Registered version and the EachAndGlobal school
                // mode, plus either an ExamSessionManager identity on this session's exam or the
                // CanControlEsTime permission. Under any other version or mode it is false for
                // every session.
                res.data.rows.Add(new ExSession(x)
                {
                    isAdmin = BELDARIO.Exam.BLL.SystemInfo.Version == BELDARIO.Exam.BLL.SystemInfo.VersionType.Registered && BELDARIO.Exam.BLL.SystemInfo.SchoolMode == BELDARIO.Exam.BLL.SystemInfo.SchoolExamMode.EachAndGlobal && (examIdentityUserBindInfoBll.IsManagerOfExam(x.ExamId.Value, Enum_ExamIdentityType.ExamSessionManager) || userRoleBindInfoBll.CheckSpecialPermisionOfUser(Enum_Operations.CanControlEsTime)),
                    count = x.StudentCount.GetValueOrDefault(0),
                });
            });

            return res;
        }

        /// <summary>
        /// Loads one session by id and attaches its classes as {name, id} pairs, where name joins
        /// grade name and class name with no separator: grade "G1" and class "C2" give "G1C2". Only
        /// the first element of the filtered list is used, so esid must match an existing session.
        /// </summary>
        [WebMethod(true), ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public BasicResult GetSessionInfo(int esid)
        {
            List<ExamSession> esList;
            ExamSessionBLL esbll = Service<ExamSessionBLL>.Load();

            esbll.Retrieve(new Filter_ExamSession { Ids = new List<int> { esid } }, out esList, true);

            return new BasicResult<ExSession>()
            {
                ok = true,
                data = new ExSession(esList[0])
                {
                    classes = esList[0].ExamClassObjList.ConvertAll(x => new { name = x.Gradename + x.ClassName, id = x.Id.Value })
                }
            };
        }
      
        /// <summary>
        /// Returns every teacher with two flags for this exam. self marks session managers of the
        /// exam and holders of CanControlEsTime. mon is true for the same teachers and also for
        /// anyone bound as Monitor, so mon is never false where self is true.
        /// </summary>
        [WebMethod(EnableSession = true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public object GetAllTeachers(int examId) {
            TeacherUserBLL tubll = new TeacherUserBLL(UserState.ID);
            List<BELDARIO.Exam.Model.Entity.UserInfo> teacherList;
            Filter_UserInfo filter = new Filter_UserInfo();

            filter.Type =  Enum_UserType.Teacher;
            
            tubll.Retrieve(filter, out teacherList);

            ExamIdentityUserBindInfosBLL examIdentityUserBindInfosBll = new ExamIdentityUserBindInfosBLL();
            UserRoleRangeBindInfosBLL userRoleBindInfoBll = new UserRoleRangeBindInfosBLL();


            return teacherList.ConvertAll(teacher =>
            {
                var oper = examIdentityUserBindInfosBll.IsManagerOfExam(examId, teacher.Id.Value, Enum_ExamIdentityType.ExamSessionManager) || userRoleBindInfoBll.CheckSpecialPermisionOfUser(teacher.Id.Value, Enum_Operations.CanControlEsTime, false);

                return new
                {
                    id = teacher.Id,
                    name = teacher.RealName,
                    self = oper,
                    mon = oper || examIdentityUserBindInfosBll.IsManagerOfExam(examId, teacher.Id.Value, Enum_ExamIdentityType.Monitor)
                };
            });
        }

        /// <summary>
        /// monitorIds is a comma-separated teacher id list such as "4,9". Null or empty gives an
        /// empty list, which is still passed to Reset with the exam id and the Monitor identity
        /// type. A non-numeric id makes int.Parse throw; this is caught, so the reply carries ok
        /// false and the parse message.
        /// </summary>
        [WebMethod(EnableSession = true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public object SetMonitors(int examId, string monitorIds) {
            BasicResult result = new BasicResult()
            {
                ok = false
            };

            try
            {
                List<int> monitorIdsList = new List<int>();

                if (!string.IsNullOrEmpty(monitorIds))
                {
                    string[] monitorIdArrs = monitorIds.Trim().Split(',');

                    if (monitorIdArrs.Length > 0)
                    {
                        monitorIdsList = monitorIdArrs.ToList().ConvertAll(item => int.Parse(item));
                    }
                }

                ExamIdentityUserBindInfosBLL examIdentityUserBindInfosBll = new ExamIdentityUserBindInfosBLL();

                examIdentityUserBindInfosBll.Reset(monitorIdsList, examId, Enum_ExamIdentityType.Monitor);
                result.ok = true;
            }
            catch (Exception ex)
            {
                result.msg = ex.Message;
            }

            return result.ToEntity();
        }

        /// <summary>
        /// Builds the monitoring view of one session: one row per student, progress counts, and
        /// start, end and remaining time chosen by school mode. A classId of -1 is turned into null
        /// before it reaches the answer-sheet retrieval.
        /// </summary>
        [WebMethodAttribute(EnableSession = true), ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public BasicResult GetExamSessionInfo(int esid, int? classId)
        {
            if (classId == -1)
            {
                classId = null;
            }
            ExamSession es;
            Service<ExamSessionBLL>.Load().RetrieveExamSession(esid, out es);//获取考试场次信息
            BasicResult<EsWatcher> res = new BasicResult<EsWatcher>
            {
                data = new EsWatcher()
            };//结果

            //答题卡信息
            DataList<AnswerSheet> asinfo;
            Service<AnswerSheetBLL>.Load().RetrieveAllStudentInfoByExamSessionId(es.Id.Value, out asinfo, classId);

            res.data.students = new List<EsStudent>();

            //排序答题卡信息
            IOrderedEnumerable<AnswerSheet> orderAstinfo;
            // Rows sort by PersonNumber in EachAndGlobal mode and by TestCardNum otherwise; this
            // order becomes the order of the students list.
            if (BELDARIO.Exam.BLL.SystemInfo.SchoolMode == BELDARIO.Exam.BLL.SystemInfo.SchoolExamMode.EachAndGlobal) {
                orderAstinfo = asinfo.data.rows.OrderBy(x => x.PersonNumber);
            } else {
                orderAstinfo = asinfo.data.rows.OrderBy(x => x.TestCardNum);
            }
            

            //按同个用户分组
            orderAstinfo.ThenByDescending(x => x.ExamStartTime).GroupBy(x => x.UserID).ToList().ForEach(x =>
            {
                // Every row field comes from that newest sheet. Missing times show a fixed text
                // instead of HH:mm:ss. ip appears only while the state is BeingProcessed, with a
                // fixed text when the address is blank. sn uses TestCardNum when PersonNumber
                // merely repeats the student name.
                AnswerSheet temp = x.First();
                //处理res.students成员信息
                EsStudent es2 = new EsStudent
                {
                    count = x.Count(),
                    id = x.Key.Value,
                    name = temp.StudentName,
                    asid = temp.Id.Value,
                    status = temp.ExamState.Value.ToString().ToLower(),
                    online = temp.IsOnline.GetValueOrDefault(false),
                    start = temp.ExamStartTime.HasValue ? temp.ExamStartTime.Value.ToString("HH:mm:ss") : "未开始",
                    end = temp.HandInTime.HasValue ? temp.HandInTime.Value.ToString("HH:mm:ss") : "未交卷",
                    sn = temp.PersonNumber == temp.StudentName ? temp.TestCardNum : temp.PersonNumber,
                    ip = (temp.ExamState.Value == Enum_ExamState.BeingProcessed) ? (string.IsNullOrWhiteSpace(temp.IPAddress) ? "正在换机" : temp.IPAddress) : "",
                    delay = temp.TimeDelay.HasValue ? temp.TimeDelay.GetValueOrDefault() : 0,
                    cheat = temp.StudentState.GetValueOrDefault(Enum_StudentState.Normal).Equals(Enum_StudentState.Fraud),
                    paper = temp.PaperName,
                    sex = (int)temp.Sex,
                    sexString = temp.Sex.ToDescription(),
                    schoolName = temp.SchoolName,
                    className = temp.ClassName,
                    isManualHandin = temp.IsManulSubmit.GetValueOrDefault(true)
                };
                // Long numbers keep only their last 9 characters behind "...": "ABCDEFGHIJKL" (12
                // characters) becomes "...DEFGHIJKL".
                if (es2.sn.Length > 10)
                {
                    es2.sn = "..." + es2.sn.Substring(es2.sn.Length - 9);
                }
                res.data.students.Add(es2);
            });

            // index follows answer-sheet id order, not display order. The list stays sorted by
            // person or card number, but the loop writes into the same EsStudent objects, so each
            // row gets its 1-based position among ascending asid values.
            int index = 1;
            foreach (var i in res.data.students.OrderBy(item => item.asid))//按AnswerSheetId自然顺序排列，增加序号
            {
                i.index = index++;
            }

            // examed and handed count answer sheets, not grouped students, so a student with
            // several sheets can count more than once. A null ExamState is treated as NoProcessing
            // and, like Restart, is not counted as examed.
            res.data.examed = asinfo.data.rows.Count(item => ((item.ExamState.GetValueOrDefault(Enum_ExamState.NoProcessing) != Enum_ExamState.NoProcessing) && (item.ExamState.GetValueOrDefault(Enum_ExamState.NoProcessing) != Enum_ExamState.Restart)));
            res.data.handed = asinfo.data.rows.Count(item => item.HandInTime != null);
            res.data.count = asinfo.count.ToString();


            //不同的考试方式显示不同的结束时间
            if (BELDARIO.Exam.BLL.SystemInfo.SchoolMode == BELDARIO.Exam.BLL.SystemInfo.SchoolExamMode.EachAndEach)
            {
                // In EachAndEach mode the exam's arrangement decides whether the session's own
                // times apply or the times are derived from the answer sheets.
                bool singleSchoolProgressiveMode = Service<ExamBLL>.Load().RetrieveExamById(es.ExamId.Value).ArrangeMentMode == Enum_ArrangeMentMode.EachSchoolEachSession;

                if (singleSchoolProgressiveMode)
                {//分校分场，如果配置是分校分场就使用该分校的结束时间和
                    // left is in seconds and turns negative once the end time has passed.
                    res.data.left = (int)(es.EndTime.Value - DateTime.Now).TotalSeconds;//剩余时间只指剩余考试时间
                    res.data.exend = es.EndTime.Value.ToString("MM-dd HH:mm");//结束时间
                    res.data.exstart = es.StartTime.Value.ToString("MM-dd HH:mm");//开始时间
                }
                else
                {//分校分场配置是分校统考时，获取这个分校的最晚结束时间
                    // The latest end is each sheet's ExamEndTime plus its TimeDelay in minutes:
                    // sheets ending 10:00 with 5 minutes delay and 10:02 with none give 10:05.
                    // With no rows, DefaultIfEmpty yields MinValue, which shows as "-" with 0
                    // seconds left. The earliest start uses MaxValue the same way.
                    DateTime maxTime = asinfo.data.rows.Select(item => (item.ExamEndTime ?? DateTime.MinValue).AddMinutes(item.TimeDelay ?? 0)).DefaultIfEmpty(DateTime.MinValue).Max();//结束时间(最晚)
                    DateTime minTime = asinfo.data.rows.Select(item => item.ExamStartTime ?? DateTime.MaxValue).DefaultIfEmpty(DateTime.MaxValue).Min();//开始时间(最早)
                    res.data.left = (maxTime != DateTime.MinValue ? (int)(maxTime - DateTime.Now).TotalSeconds : 0);//剩余时间只指剩余考试时间
                    res.data.exend = (maxTime != DateTime.MinValue ? maxTime.ToString("MM-dd HH:mm") : "-");//结束时间
                    res.data.exstart = (minTime != DateTime.MaxValue ? minTime.ToString("MM-dd HH:mm") : "-");//开始时间
                }

            }
            else
            {//分校统考
                res.data.left = (int)(es.EndTime.Value - DateTime.Now).TotalSeconds;//剩余时间只指剩余考试时间
                res.data.exend = es.EndTime.Value.ToString("MM-dd HH:mm");//结束时间
                res.data.exstart = es.StartTime.Value.ToString("MM-dd HH:mm");//开始时间
            }
            res.ok = true;

            return res;
        }

        /// <summary>
        /// Reports, per problem type of one answer sheet, its name, the indexes already submitted
        /// (dudu) and the total problem count in that type.
        /// </summary>
        [WebMethodAttribute(EnableSession = true), ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public object GetStudentsSubmitInfo(int answerSheetId)
        {
            var res = new DataAdapter.BasicResult<object>();
            var subProblemInfos = new AnswerSheetDetailsBLL(UserState.ID).RetrieveSubmittedInfo(answerSheetId);
            res.data = subProblemInfos.SubmittedProblemsInProblemType.ToList().ConvertAll(x => new { name = x.ProblemTypeName, dudu = x.SubmittedProblemIndexes, count = x.TotalProblemCountInProblemType });
            res.ok = true;
            return res.ToEntity();
        }

        /// <summary>
        /// second is passed on as given, with false as the third argument; any failure comes back
        /// as ok false with the exception message.
        /// </summary>
        [WebMethodAttribute(EnableSession = true), ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public object DelayStudent(int asid, int second)
        {
            var ms = new BasicResult();
            try
            {
                Service<AnswerSheetBLL>.Load().ExamTimeDelay(asid, second, false);
                ms.ok = true;
            }
            catch (Exception ex)
            {
                ms.ok = false;
                ms.msg = ex.Message;
            };
            return ms;
        }

        [WebMethodAttribute(EnableSession = true), ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public object ReOpenExam(int asid)
        {
            var ms = new BasicResult();
            try
            {
                Service<AnswerSheetBLL>.Load().ReOpenExam(asid);
                ms.ok = true;
            }
            catch (Exception ex)
            {
                ms.ok = false;
                ms.msg = ex.Message;
            };
            return ms;
        }

        /// <summary>
        /// Unlike the per-sheet actions, this catches no exceptions: ok is true only when the
        /// service returns Enum_Result.Success, and msg is never filled.
        /// </summary>
        [WebMethodAttribute(EnableSession = true), ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public BasicResult DelaySession(int esid, int minute)
        {
            return new BasicResult() { ok = Service<ExamSessionBLL>.Load().ExamTimeDelay(esid, minute) == Enum_Result.Success };
        }

        [WebMethodAttribute(EnableSession = true), ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public BasicResult Warning(int asid, bool cancel)
        {
            var ms = new BasicResult();
            try
            {
                // cancel true restores Normal and false sets Fraud, the state GetExamSessionInfo
                // reports as cheat.
                var to = cancel ? Enum_StudentState.Normal : Enum_StudentState.Fraud;
                Service<AnswerSheetBLL>.Load().SetSate(asid, to);
                ms.ok = true;
            }
            catch (Exception ex)
            {
                ms.ok = false;
                ms.msg = ex.Message;
            };
            return ms;
        }

        [WebMethodAttribute(EnableSession = true), ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public BasicResult ChangeMachine(int asid)
        {
            var ms = new BasicResult();
            try
            {
                Service<AnswerSheetBLL>.Load().ChangeMachine(asid, 0, "");
                ms.ok = true;
            }
            catch (Exception ex)
            {
                ms.ok = false;
                ms.msg = ex.Message;
            };
            return ms;
        }

        [WebMethodAttribute(EnableSession = true), ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public BasicResult HandIn(int asid)
        {
            var ms = new BasicResult();
            try
            {
                Service<AnswerSheetBLL>.Load().HandIn(asid, false);
                ms.ok = true;
            }
            catch (Exception ex)
            {
                ms.ok = false;
                ms.msg = ex.Message;
            };
            return ms;
        }
        //强制考生退出本次考试
        [WebMethodAttribute(EnableSession = true), ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public BasicResult ClearStudentLoginState(int studentUserId)
        {
            var ms = new BasicResult();
            try
            {
                // Takes a student user id rather than an answer-sheet id, unlike the surrounding
                // actions.
                Service<AnswerSheetBLL>.Load().ClearStudentLoginState(studentUserId);
                ms.ok = true;
            }
            catch (Exception ex)
            {
                ms.ok = false;
                ms.msg = ex.Message;
            };
            return ms;
        }
        [WebMethodAttribute(EnableSession = true), ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public BasicResult Forbidden(int asid)
        {
            var ms = new BasicResult();
            try
            {
                // Uses the same SetSate call as Warning. Since cheat in GetExamSessionInfo is true
                // only for Fraud, a Forbidden sheet is not shown as cheat.
                Service<AnswerSheetBLL>.Load().SetSate(asid, Enum_StudentState.Forbidden);
                ms.ok = true;
            }
            catch (Exception ex)
            {
                ms.ok = false;
                ms.msg = ex.Message;
            };
            return ms;
        }

        [WebMethodAttribute(EnableSession = true), ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public BasicResult OpenClassExam(int examSessionId, int? classId)
        {
            var ms = new BasicResult();
            try
            {
                // As in GetExamSessionInfo, -1 from the client becomes null before it reaches
                // OpenExam.
                if (classId == -1)
                {
                    classId = null;
                }
                Service<AnswerSheetBLL>.Load().OpenExam(examSessionId, classId);
                ms.ok = true;
            }
            catch (Exception ex)
            {
                ms.ok = false;
                ms.msg = ex.Message;
            };
            return ms;
        }

        [WebMethodAttribute(EnableSession = true), ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public object CheckWatchPermission()
        {
            //设置默认值，防止在ASP.NET判断时报错
            bool isAdmin = false;
            // A Registered EachAndEach setup lets every caller watch. Registered EachAndGlobal
            // needs CanControlEsTime or at least one monitorable session. Any other version or
            // mode leaves isAdmin false.
            if (BELDARIO.Exam.BLL.SystemInfo.Version == BELDARIO.Exam.BLL.SystemInfo.VersionType.Registered && BELDARIO.Exam.BLL.SystemInfo.SchoolMode == BELDARIO.Exam.BLL.SystemInfo.SchoolExamMode.EachAndEach)
            {
                isAdmin = true;
            }
            else if (BELDARIO.Exam.BLL.SystemInfo.Version == BELDARIO.Exam.BLL.SystemInfo.VersionType.Registered && BELDARIO.Exam.BLL.SystemInfo.SchoolMode == BELDARIO.Exam.BLL.SystemInfo.SchoolExamMode.EachAndGlobal)
            {
                if (Service<UserRoleRangeBindInfosBLL>.Load().CheckSpecialPermisionOfUser(Enum_Operations.CanControlEsTime))
                {
                    isAdmin = true;
                }
                else
                {
                    DataList<ExamSession> exinfos;

                    Service<ExamSessionBLL>.Load().RetrieveAllCanMonitorExamSessions(out exinfos, true);

                    isAdmin = exinfos.data.rows.Count > 0;
                }
            }

            return new { data = isAdmin };
        }
    }
}
