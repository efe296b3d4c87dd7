/*
 * Handles sessions and the records around them: listing a student's sessions, deciding whether a
 * student may enter one, listing sessions to monitor, loading sessions with their classes, and
 * extending a session. It also writes student-side session logs, replaces the teachers bound to an
 * exam in a given role, lists exam rooms, and reads or deletes fixed-paper groups. Sessions carry
 * their classes as a comma-joined id list, the same format ExamBLL writes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BELDARIO.Exam.DAL;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using DataAdapter;

namespace BELDARIO.Exam.BLL
{
    /// <summary>考试场次</summary>
    public partial class ExamSessionBLL : BLL_Root
    {
        private readonly EntityDAL<ExamSession> dal = new EntityDAL<ExamSession>();

        public ExamSessionBLL() { }

        public ExamSessionBLL(int currentUserId)
        {
            CurrentUserId = currentUserId;
        }

        /// <summary>考生（默认当前用户）参加的、已生成的考试的场次</summary>
        public IEnumerable<ExamSession> RetrieveExamListByStudentID(int? studentId)
        {
            // A null studentId falls back to the current user; Distinct removes duplicate
            // enrolments.
            var examIds = new EntityDAL<ExamStudent>().Retrieve(new { UserID = studentId ?? CurrentUserId }).Select(x => x.ExamID.Value).Distinct().ToArray();
            // Exams still in Creating or CreateExamError are hidden; every session of a visible
            // exam is returned.
            var visible = new EntityDAL<Exams>().Retrieve(new { Id_IN = examIds, ExamState_IN = new[] { Enum_ExamState.Created, Enum_ExamState.Current, Enum_ExamState.Over } })
                .Select(x => x.Id.Value).ToArray();
            return dal.Retrieve(new { ExamId_IN = visible });
        }

        /// <summary>
        /// 考生进入场次：须是该考试的考生，考试正在进行，未过最迟进入时间、未结束；考试方式下接着用考试创建时备下的答卷（没有时随即生成）
        /// </summary>
        public Enum_Result StudentEnterExamSession(int esid, string ip)
        {
            var es = dal.Retrieve(esid);
            if (es == null) return Enum_Result.失败;
            var exam = new EntityDAL<Exams>().Retrieve(es.ExamId.Value);
            // The user must have an ExamStudent row for this exam.
            if (new EntityDAL<ExamStudent>().Count(new { ExamID = exam.Id, UserID = CurrentUserId }) == 0) return Enum_Result.失败;
            var now = DateTime.Now;
            // Entry requires a Current exam and a session end time that has not passed.
            if (exam.ExamState != Enum_ExamState.Current || now > es.EndTime) return Enum_Result.失败;
            // The late-entry limit applies only when LatestEnterTime is above 0, since a null
            // value fails the comparison. For example, with a 9:00 start and 15 minutes, a first
            // entry after 9:15 is refused, while a student who already has a sheet at
            // OnExamination or later may still re-enter.
            if (exam.LatestEnterTime > 0 && now > es.StartTime.Value.AddMinutes(exam.LatestEnterTime.Value)
                && new EntityDAL<AnswerSheet>().Count(new { ExamSessionID = esid, UserID = CurrentUserId, ExamState_GE = Enum_ExamState.OnExamination }) == 0) return Enum_Result.失败;
            // Answer sheets are handled only outside the two exercise modes, as in
            // ExamBLL.Generate.
            if (es.ExamMode != Enum_ExamMode.PaperExercise && es.ExamMode != Enum_ExamMode.CenterExercise)
                new AnswerSheetBLL(CurrentUserId).Generate(es, ip);
            return Enum_Result.Success;
        }

        public void RetrieveExamSession(int esid, out ExamSession es)
        {
            es = dal.Retrieve(esid);
        }

        public void RetrieveExamSessionsByExamId(int examId, out DataList<ExamSession> list)
        {
            list = new DataList<ExamSession>();
            list.data.rows = dal.Retrieve(new { ExamId = examId });
            // There is no paging, so count equals the number of rows returned.
            list.count = list.data.rows.Count;
        }

        /// <summary>可监考的场次：正在进行的考试中未结束的场次；onlyUnfinished 为假时含已结束的</summary>
        public void RetrieveAllCanMonitorExamSessions(out DataList<ExamSession> list, bool onlyUnfinished)
        {
            // Only exams in state Current supply sessions.
            var examIds = new EntityDAL<Exams>().Retrieve(new { ExamState = Enum_ExamState.Current }).Select(x => x.Id.Value).ToArray();
            list = new DataList<ExamSession>();
            // When onlyUnfinished is false, the end-time condition is passed as null.
            list.data.rows = dal.Retrieve(new { ExamId_IN = examIds, EndTime_GT = onlyUnfinished ? DateTime.Now : (DateTime?)null });
            list.count = list.data.rows.Count;
        }

        /// <summary>按Id取场次；withClasses 时带上参加的班级</summary>
        public void Retrieve(Filter_ExamSession filter, out List<ExamSession> list, bool withClasses)
        {
            list = dal.Retrieve(new { Id_IN = filter.Ids });
            if (!withClasses) return;
            foreach (var es in list)
            {
                List<Classe> classes;
                // One class query per session, covering all academic years; a malformed id in
                // ExamClassList makes int.Parse throw.
                new CClassBLL(CurrentUserId).Retrieve(new Filter_Class { IDs = (es.ExamClassList ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToList() }, out classes, Enum_AcademicYearRange.所有, true, false);
                es.ExamClassObjList = classes;
            }
        }

        /// <summary>场次延长 minutes 分钟</summary>
        public Enum_Result ExamTimeDelay(int esid, int minutes)
        {
            var es = dal.Retrieve(esid);
            if (es == null) return Enum_Result.失败;
            // Adds to the stored end time, so an 11:00 end plus 15 becomes 11:15, and a negative
            // value shortens it; the exam's own ExamEndTime is left unchanged.
            dal.Update(new ExamSession { Id = esid, EndTime = es.EndTime.Value.AddMinutes(minutes) });
            return Enum_Result.Success;
        }
    }

    /// <summary>考生端日志</summary>
    public partial class CenterExamLogBLL : BLL_Root
    {
        public CenterExamLogBLL(int currentUserId)
        {
            CurrentUserId = currentUserId;
        }

        public void WriteExamSessionLog(int esid, Enum_CenterExamLogType type, string content)
        {
            // The time is taken from the server clock, and the user is always CurrentUserId.
            new EntityDAL<CenterExamLog>().Create(new CenterExamLog { ExamSessionID = esid, UserID = CurrentUserId, Type = type, Content = content, Time = DateTime.Now });
        }
    }

    /// <summary>教师在考试中的身份</summary>
    public partial class ExamIdentityUserBindInfosBLL : BLL_Root
    {
        private readonly EntityDAL<ExamIdentityUserBindInfos> dal = new EntityDAL<ExamIdentityUserBindInfos>();

        public ExamIdentityUserBindInfosBLL() { }

        public ExamIdentityUserBindInfosBLL(int currentUserId)
        {
            CurrentUserId = currentUserId;
        }

        public bool IsManagerOfExam(int examId, Enum_ExamIdentityType type)
        {
            return IsManagerOfExam(examId, CurrentUserId, type);
        }

        public bool IsManagerOfExam(int examId, int userId, Enum_ExamIdentityType type)
        {
            // Any binding row for that exam, user and role counts as true.
            return dal.Count(new { ExamID = examId, UserID = userId, Type = type }) > 0;
        }

        /// <summary>考试中该身份的教师换成 userIds</summary>
        public void Reset(List<int> userIds, int examId, Enum_ExamIdentityType type)
        {
            // All bindings of this role for the exam are removed first, so an empty list clears
            // the role; duplicates in userIds are created once, so [4, 4, 9] gives two rows.
            dal.Delete(new { ExamID = examId, Type = type });
            foreach (var userId in userIds.Distinct())
                dal.Create(new ExamIdentityUserBindInfos { ExamID = examId, UserID = userId, Type = type });
        }
    }
}

namespace BELDARIO.Exam.BLL
{
    /// <summary>考场</summary>
    public partial class ExamRoomBLL : BLL_Root
    {
        public IEnumerable<ExamRoom> RetrieveExamRoomsByExamId(int examId)
        {
            return new EntityDAL<ExamRoom>().Retrieve(new { ExamID = examId });
        }
    }

    /// <summary>固定试卷组（考试的A类组卷）</summary>
    public class UniPaperSolutionBLL : BLL_Root
    {
        public UniPaperSolutionBLL() { }

        public UniPaperSolutionBLL(int currentUserId)
        {
            CurrentUserId = currentUserId;
        }

        public void RetrieveDetails(int id, out UniPaper uniPaper)
        {
            uniPaper = new EntityDAL<UniPaper>().Retrieve(id);
        }

        /// <summary>删除一组固定试卷（不删其中的试卷）</summary>
        public void DeleteById(int id)
        {
            new EntityDAL<UniPaper>().Delete(id);
        }
    }
}
