/*
 * Business logic for center exams: exam centers and their rooms, how many students from each
 * school go to each center, time slots, the arrangement of students into sessions, state changes,
 * exports, mail and admission cards. Area filtering works on six-digit area codes; trailing "00"
 * pairs are stripped to leave a prefix that all child areas share. The usual order is: create the
 * exam, add centers and rooms, bind schools to centers, add time slots, run AutoArrangeStudents,
 * and then build cards and exports from each student's ExamCenterID, ExamRoomID and ExamSessionID.
 * The DAL fields are static and shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Web;
using BELDARIO.Exam.DAL;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model.BizModel;
using BELDARIO.Exam.Model.Entity;
using DataAdapter;

namespace BELDARIO.Exam.BLL
{
    /// <summary>中心考试：考点、考生分配、场次时间段、编排、导出与准考证</summary>
    public partial class ExamBLL
    {
        /// <summary>
        /// These static DALs are shared by every ExamBLL instance and are also used by the static
        /// helpers ArrangeOf and DeleteCenterRows.
        /// </summary>
        private static readonly EntityDAL<ExamCenter> centers = new EntityDAL<ExamCenter>();
        private static readonly EntityDAL<ExamRoom> rooms = new EntityDAL<ExamRoom>();
        private static readonly EntityDAL<ExamCenterBind> binds = new EntityDAL<ExamCenterBind>();
        private static readonly EntityDAL<SessionTime> times = new EntityDAL<SessionTime>();
        private static readonly EntityDAL<ExamStudent> examStudents = new EntityDAL<ExamStudent>();

        /// <summary>地区代码去掉末尾的“00”，下级地区的代码都以它开头（“000000”及树根“0”为全部）</summary>
        internal static string AreaPrefix(string areaCode)
        {
            // Examples: "320500" gives "3205", "320000" gives "32", and "000000" or "0" gives "".
            // Every code starts with "", so the empty prefix means every area.
            if (areaCode == "0") areaCode = "000000";
            while (areaCode.EndsWith("00")) areaCode = areaCode.Substring(0, areaCode.Length - 2);
            return areaCode;
        }

        internal static bool InArea(string code, string areaCode, bool includeSub)
        {
            // With includeSub, a null code is treated as "" and matches only the all-areas prefix.
            // Without includeSub, the codes must be exactly equal.
            return includeSub ? (code ?? "").StartsWith(AreaPrefix(areaCode)) : code == areaCode;
        }

        /// <summary>地区（含下级）内的学校 Id</summary>
        internal static List<int> SchoolIdsInArea(string areaCode)
        {
            // Loads every school group and filters by area in memory.
            return new EntityDAL<ComGroup>().Retrieve(new { Group_Flag = Enum_GroupFlags.School }).Where(x => InArea(x.AreaCode, areaCode, true)).Select(x => x.Id.Value).ToList();
        }

        private static void LoadUniPaper(Exams exam)
        {
            // UniPaper is loaded only for unified-paper exams that have PaperSolution set. Paper
            // ids whose paper is not found are skipped when the names are collected.
            if (exam.PaperType != Enum_PaperType.UniPaper || !exam.PaperSolution.HasValue) return;
            exam.UniPaper = new EntityDAL<UniPaper>().Retrieve(exam.PaperSolution.Value);
            exam.UniPaper.PaperNames = PaperIds(exam).Select(id => new EntityDAL<Paper>().Retrieve(id)).Where(p => p != null).Select(p => p.PaperName).ToList();
        }

        /// <summary>考试的考点、考场、分配、时间段、考试包、报名设置与身份</summary>
        private static void DeleteCenterRows(int examId)
        {
            // A single filter object is used for all seven deletes, each keyed on ExamID.
            var filter = new { ExamID = examId };
            centers.Delete(filter);
            rooms.Delete(filter);
            binds.Delete(filter);
            times.Delete(filter);
            new EntityDAL<Package>().Delete(filter);
            new EntityDAL<ExamRegisterConfig>().Delete(filter);
            new EntityDAL<ExamIdentityUserBindInfos>().Delete(filter);
        }

        public void RetrieveExamCenters(int examId, int pageSize, int pageIndex, out DataList<ExSchool> list, string areaCode, bool includeSubAreas)
        {
            var rows = centers.Retrieve(new { ExamID = examId }).Where(x => InArea(x.AreaCode, areaCode, includeSubAreas)).ToList();
            // Paging happens in memory after the area filter. pageIndex starts at 1, so pageSize
            // 10 with pageIndex 2 takes rows 11 to 20, while count keeps the total before paging.
            // Rooms are read only for the centers on the page.
            list = DataList.FromList(rows.Skip(pageSize * (pageIndex - 1)).Take(pageSize).ToList(), x =>
            {
                var r = rooms.Retrieve(new { ExamCenterID = x.Id });
                // account, admin and password are fixed display texts here.
                return new ExSchool { id = x.Id.Value, name = x.Name, code = x.Code, schoolId = x.SchoolID, rooms = r.Count, computersCount = r.Sum(y => y.ComputerCount ?? 0), account = "--", admin = "--", password = "**" };
            });
            list.count = rows.Count;
        }

        /// <summary>学校（或地区内各学校）的考生中尚未分到考点的人数</summary>
        public int RetrieveSchoolUnBindStudentsCount(int examId)
        {
            // Counts all students of the exam minus the students already bound to centers. The
            // result is negative when the bindings add up to more than the students.
            return examStudents.Count(new { ExamID = examId }) - binds.Retrieve(new { ExamID = examId }).Sum(x => x.StudentsCount ?? 0);
        }

        public int RetrieveSchoolUnBindStudentsCount(int examId, string areaCode)
        {
            // Applies the per-school overload to every school in the area and sums the results, so
            // a school with no students and no bindings adds 0.
            return SchoolIdsInArea(areaCode).Sum(id => RetrieveSchoolUnBindStudentsCount(examId, id));
        }

        public int RetrieveSchoolUnBindStudentsCount(int examId, int schoolId)
        {
            return examStudents.Count(new { ExamID = examId, SchoolID = schoolId }) - binds.Retrieve(new { ExamID = examId, SchoolID = schoolId }).Sum(x => x.StudentsCount ?? 0);
        }

        public int RetrieveExamCenterBindedStudentsCount(int examId, string areaCode)
        {
            // Picks the centers in the area, sub-areas included, and then sums the students bound
            // to those centers.
            var ids = centers.Retrieve(new { ExamID = examId }).Where(x => InArea(x.AreaCode, areaCode, true)).Select(x => x.Id.Value).ToArray();
            return binds.Retrieve(new { ExamID = examId, ExamCenterID_IN = ids }).Sum(x => x.StudentsCount ?? 0);
        }

        /// <summary>各学校未分配的考生分到本校的考点，没有时分到同一地区（代码前缀最长相同）的考点</summary>
        public Enum_Result AutoBind(int examId)
        {
            var all = centers.Retrieve(new { ExamID = examId });
            // Without any center nothing can be bound, so the call reports failure.
            if (all.Count == 0) return Enum_Result.失败;
            foreach (var schoolId in RetrieveSchoolIds(examId))
            {
                var unbind = RetrieveSchoolUnBindStudentsCount(examId, schoolId);
                if (unbind <= 0) continue;
                // A school with no area code is treated as "", which shares no characters with any
                // center code.
                var area = new EntityDAL<ComGroup>().Retrieve(schoolId).AreaCode ?? "";
                // The school's own center wins. Otherwise the center sharing the longest run of
                // leading area-code characters wins: school "320506" against "320500" (5 equal)
                // and "320100" (3 equal) picks "320500". A center with no code scores 0, and ties
                // keep Retrieve order because OrderByDescending is stable.
                var center = all.FirstOrDefault(x => x.SchoolID == schoolId)
                    ?? all.OrderByDescending(x => Enumerable.Range(0, Math.Min(area.Length, (x.AreaCode ?? "").Length)).TakeWhile(i => area[i] == x.AreaCode[i]).Count()).First();
                // An existing binding of this school to this center is increased instead of
                // duplicated. Because unbind is recomputed for each school, a second run of
                // AutoBind binds only what is still unbound.
                var bind = binds.Retrieve(new { ExamID = examId, ExamCenterID = center.Id, SchoolID = schoolId }).FirstOrDefault();
                if (bind == null) binds.Create(new ExamCenterBind { ExamID = examId, ExamCenterID = center.Id, SchoolID = schoolId, StudentsCount = unbind });
                else binds.Update(new ExamCenterBind { Id = bind.Id, StudentsCount = bind.StudentsCount + unbind });
            }
            return Enum_Result.成功;
        }

        public List<BigExam.ExamCenter> GetExamCenters(int examId, string areaCode, object options)
        {
            var groups = new EntityDAL<ComGroup>();
            // Each center in the area, sub-areas always included, is expanded with its rooms and
            // its school bindings; each school name is read by id.
            return centers.Retrieve(new { ExamID = examId }).Where(x => InArea(x.AreaCode, areaCode, true)).Select(x => new BigExam.ExamCenter
            {
                ID = x.Id.Value,
                Code = x.Code,
                Name = x.Name,
                ExamCenterSchoolID = x.SchoolID,
                ExamRooms = rooms.Retrieve(new { ExamCenterID = x.Id }),
                ExamSchools = binds.Retrieve(new { ExamCenterID = x.Id }).Select(b => new BigExam.ExamSchool { SchoolID = b.SchoolID.Value, SchoolName = groups.Retrieve(b.SchoolID.Value).Name, StudentsCount = b.StudentsCount ?? 0 }).ToList()
            }).ToList();
        }

        /// <summary>考点 ec.ID 绑定的学校及人数换成 ec.ExamSchools</summary>
        public Enum_Result AddExamCenterBind(int examId, BigExam.ExamCenter ec)
        {
            // Replaces the center's bindings rather than merging them: all are deleted first, and
            // schools with a count of 0 or less are not re-created, which is how a school gets
            // unbound.
            binds.Delete(new { ExamID = examId, ExamCenterID = ec.ID });
            foreach (var s in ec.ExamSchools.Where(x => x.StudentsCount > 0))
                binds.Create(new ExamCenterBind { ExamID = examId, ExamCenterID = ec.ID, SchoolID = s.SchoolID, StudentsCount = s.StudentsCount });
            return Enum_Result.成功;
        }

        /// <summary>还有考生未分配的学校</summary>
        public void RetrieveSchoolBindInfo(int examId, out DataList<ExBindInfo> list)
        {
            var groups = new EntityDAL<ComGroup>();
            // Lists only schools that still have unbound students; total is all of that school's
            // students in the exam.
            list = DataList.FromList(RetrieveSchoolIds(examId).Select(id => new ExBindInfo
            {
                schoolId = id,
                name = groups.Retrieve(id).Name,
                total = examStudents.Count(new { ExamID = examId, SchoolID = id }),
                unbind = RetrieveSchoolUnBindStudentsCount(examId, id)
            }).Where(x => x.unbind > 0).ToList());
        }

        public void RetrieveBigExamDetail(int examId, out BigExam exam)
        {
            var e = Retrieve(examId);
            exam = new BigExam
            {
                ExamName = e.ExamName, ExamStartTime = e.ExamStartTime, ExamEndTime = e.ExamEndTime, PaperType = e.PaperType, ExamState = e.ExamState,
                ExamTime = e.ExamTime, ArrangeMentMode = e.ArrangeMentMode, StudentCount = examStudents.Count(new { ExamID = examId }),
                ExamCenters = GetExamCenters(examId, "000000", null)
            };
        }

        /// <summary>新建中心考试，创建者为当前用户，也是考试的管理员</summary>
        public int CreateBasicInfo(Exams exam, bool registerIsOpen)
        {
            exam.CreaterID = CurrentUserId;
            exam.ExamMode = Enum_ExamMode.CenterExam;
            exam.ExamState = Enum_ExamState.Created;
            exam.JudgeState = Enum_ExamJudgeState.None;
            exam.State = Enum_State.Valid;
            exam.StudentCount = 0;
            // A new UniPaper row is created and its id is stored as PaperSolution before the exam
            // row is written.
            if (exam.UniPaper != null) exam.PaperSolution = new EntityDAL<UniPaper>().Create(exam.UniPaper);
            var id = dal.Create(exam);
            new EntityDAL<ExamRegisterConfig>().Create(new ExamRegisterConfig { ExamID = id, RegisterIsOpen = registerIsOpen });
            // The creator is registered as Adviser, the identity that the student export accepts
            // besides the creator id.
            new EntityDAL<ExamIdentityUserBindInfos>().Create(new ExamIdentityUserBindInfos { ExamID = id, UserID = CurrentUserId, Type = Enum_ExamIdentityType.Adviser });
            return id;
        }

        public void UpdateBasicInfo(Exams exam, bool registerIsOpen)
        {
            // Each update that carries a UniPaper creates another UniPaper row. The register
            // setting is replaced by a delete followed by a create.
            if (exam.UniPaper != null) exam.PaperSolution = new EntityDAL<UniPaper>().Create(exam.UniPaper);
            dal.Update(exam);
            var configs = new EntityDAL<ExamRegisterConfig>();
            configs.Delete(new { ExamID = exam.Id });
            configs.Create(new ExamRegisterConfig { ExamID = exam.Id, RegisterIsOpen = registerIsOpen });
        }

        /// <summary>
        /// Allowed moves for ChangeExamState: Created and 报名中 switch back and forth, WaitingForExam
        /// or TestCardCreated move to UnderWay, and UnderWay moves to Over. A state with no entry
        /// cannot be changed here.
        /// </summary>
        private static readonly Dictionary<Enum_ExamState, Enum_ExamState> NextState = new Dictionary<Enum_ExamState, Enum_ExamState>
        {
            { Enum_ExamState.Created, Enum_ExamState.报名中 }, { Enum_ExamState.报名中, Enum_ExamState.Created },
            { Enum_ExamState.WaitingForExam, Enum_ExamState.UnderWay }, { Enum_ExamState.TestCardCreated, Enum_ExamState.UnderWay },
            { Enum_ExamState.UnderWay, Enum_ExamState.Over },
        };

        /// <summary>开放/关闭报名，编排后开考，考试中结束（准备批阅）</summary>
        public Enum_Result ChangeExamState(int examId, ref Enum_ExamState after)
        {
            var exam = dal.Retrieve(examId);
            if (!NextState.ContainsKey(exam.ExamState.Value)) throw new ApplicationException("考试" + exam.ExamState.Value.ToDescription() + "，不能变更状态");
            after = NextState[exam.ExamState.Value];
            // Moving to Over also sets JudgeState to Judging, the same as DistributePaper does by
            // time. Other moves keep the current JudgeState.
            dal.Update(new Exams { Id = examId, ExamState = after, JudgeState = after == Enum_ExamState.Over ? Enum_ExamJudgeState.Judging : exam.JudgeState });
            return Enum_Result.成功;
        }

        public void RetrieveSessionTime(int examId, out DataList<SessionTime> list)
        {
            // Slots are ordered by StartTime.
            list = DataList.FromList(times.Retrieve(new { ExamID = examId }, null, "\"StartTime\""));
        }

        /// <summary>考生数除以全部考场的机位数（向上取整）</summary>
        public int RetrieveMinSessionCount(int examId)
        {
            // Adds up the computer seats of all rooms in the exam; one slot can seat that many
            // students at once.
            var seats = rooms.Retrieve(new { ExamID = examId }).Sum(x => x.ComputerCount ?? 0);
            // Ceiling division: 95 students and 40 seats give (95 + 39) / 40 = 3 slots. With no
            // seats the result is 0 instead of a division by zero.
            return seats == 0 ? 0 : (examStudents.Count(new { ExamID = examId }) + seats - 1) / seats;
        }

        /// <summary>添加时间段：在考试日期内，不与已有时间段重叠</summary>
        public void CreateBigExam_SessionTime(SessionTime st, bool check)
        {
            var exam = dal.Retrieve(st.ExamID.Value);
            // When check is false, the slot is saved with none of the checks below.
            if (check)
            {
                if (st.StartTime >= st.EndTime) throw new ApplicationException("开始时间应早于结束时间");
                if (st.StartTime < exam.ExamStartTime || st.EndTime > exam.ExamEndTime) throw new ApplicationException("时间段应在考试日期内");
                // Two ranges overlap when the existing start is before the new end and the
                // existing end is after the new start. Ranges that only touch, such as 9:00–10:00
                // and 10:00–11:00, are allowed.
                if (times.Count(new { ExamID = st.ExamID, StartTime_LT = st.EndTime, EndTime_GT = st.StartTime }) > 0) throw new ApplicationException("与已有时间段重叠");
            }
            times.Create(st);
        }

        public void RemoveSessionTime(int sessionTimeId)
        {
            times.Delete(sessionTimeId);
        }

        /// <summary>从 start 起补足所需的时间段，每段为考试时长，间隔 interval 分钟</summary>
        public void AutoCrateSessionTime(int examId, DateTime start, int interval)
        {
            var exam = dal.Retrieve(examId);
            // Creates only the missing slots: 3 needed with 1 existing creates 2, and a count of
            // zero or less creates none.
            var need = RetrieveMinSessionCount(examId) - times.Count(new { ExamID = examId });
            // Each slot lasts ExamTime minutes, and the next slot starts interval minutes after
            // the previous one ends. ExamTime 60, interval 30 and start 09:00 give 09:00–10:00 and
            // 10:30–11:30. A failed check throws partway through and leaves the earlier slots
            // saved.
            for (int i = 0; i < need; i++, start = start.AddMinutes(exam.ExamTime.Value + interval))
                CreateBigExam_SessionTime(new SessionTime { ExamID = examId, StartTime = start, EndTime = start.AddMinutes(exam.ExamTime.Value) }, true);
        }

        /// <summary>按考点绑定的学校与人数，把考生依次排进考点各考场的各时间段（每场不超过机位数）</summary>
        public void AutoArrangeStudents(int examId)
        {
            // Slots are ordered by start time, so the earlier ones fill first.
            var slots = times.Retrieve(new { ExamID = examId }, null, "\"StartTime\"");
            if (slots.Count == 0) throw new ApplicationException("请先设置场次时间段");
            // Every student must be bound to a center before arranging.
            if (RetrieveSchoolUnBindStudentsCount(examId) > 0) throw new ApplicationException("还有考生未分配考点");
            // The previous arrangement is wiped: all sessions of the exam are deleted, and every
            // student's center, room and session are reset to 0. That reset is what lets the
            // ExamCenterID = 0 filter below find students who are not yet placed.
            sessions.Delete(new { ExamId = examId });
            foreach (var s in examStudents.Retrieve(new { ExamID = examId }))
                examStudents.Update(new ExamStudent { Id = s.Id, ExamCenterID = 0, ExamRoomID = 0, ExamSessionID = 0 });
            foreach (var center in centers.Retrieve(new { ExamID = examId }))
            {
                var queue = new Queue<ExamStudent>();
                // For each school bound here, takes StudentsCount students of that school who have
                // not been placed. Students placed by an earlier center already carry its id, so a
                // school split across centers is not assigned twice.
                foreach (var b in binds.Retrieve(new { ExamCenterID = center.Id }))
                    foreach (var s in examStudents.Retrieve(new { ExamID = examId, SchoolID = b.SchoolID, ExamCenterID = 0 }).Take(b.StudentsCount ?? 0))
                        queue.Enqueue(s);
                // Fills slot by slot, and within a slot room by room, up to each room's
                // ComputerCount. Rooms of 30 and 20 seats with 70 students give 30 and 20 in the
                // first slot and 20 in the first room of the second slot. The break leaves only
                // the room loop.
                foreach (var slot in slots)
                    foreach (var room in rooms.Retrieve(new { ExamCenterID = center.Id }))
                    {
                        if (queue.Count == 0) break;
                        // The session is created before the room is filled, and its StudentCount
                        // is written afterwards. A room with no seats still gets a session, with 0
                        // students.
                        var esId = sessions.Create(new ExamSession { ExamId = examId, ExamMode = Enum_ExamMode.CenterExam, StartTime = slot.StartTime, EndTime = slot.EndTime, RoomName = room.RoomName, ExamRoomID = room.Id, SessionTimeID = slot.Id });
                        int n = 0;
                        for (; n < (room.ComputerCount ?? 0) && queue.Count > 0; n++)
                            examStudents.Update(new ExamStudent { Id = queue.Dequeue().Id, ExamCenterID = center.Id, ExamRoomID = room.Id, ExamSessionID = esId });
                        sessions.Update(new ExamSession { Id = esId, StudentCount = n });
                    }
                // Students left over after all slots mean the seats ran out. Centers handled
                // earlier in the loop stay arranged and saved.
                if (queue.Count > 0) throw new ApplicationException("考点" + center.Name + "的机位与时间段不够安排全部考生");
            }
            // The exam moves to WaitingForExam, with its student count, only after every center
            // fits.
            dal.Update(new Exams { Id = examId, ExamState = Enum_ExamState.WaitingForExam, StudentCount = examStudents.Count(new { ExamID = examId }) });
        }

        private static DataList<ExRoomset> Roomsets(IEnumerable<ExamSession> list, Func<ExamSession, int> count, int pageSize, int pageIndex)
        {
            // Sessions with a count of 0 are dropped before paging, and count is the total after
            // that filter.
            var rows = list.Select(x => new ExRoomset { id = x.Id.Value, room = x.RoomName, start = x.StartTime.Value.ToString("yyyy-MM-dd HH:mm"), end = x.EndTime.Value.ToString("yyyy-MM-dd HH:mm"), count = count(x) }).Where(x => x.count > 0).ToList();
            var res = DataList.FromList(rows.Skip(pageSize * (pageIndex - 1)).Take(pageSize).ToList());
            res.count = rows.Count;
            return res;
        }

        /// <summary>考点各考场的场次</summary>
        public void RetrieveStudentInfoByExamCenterID(int examId, int centerId, int pageSize, int pageIndex, out DataList<ExRoomset> list)
        {
            var roomIds = rooms.Retrieve(new { ExamCenterID = centerId }).Select(x => x.Id.Value).ToArray();
            list = Roomsets(sessions.Retrieve(new { ExamId = examId, ExamRoomID_IN = roomIds }, null, "\"StartTime\""), x => x.StudentCount ?? 0, pageSize, pageIndex);
        }

        /// <summary>有该校考生的场次及其中该校的人数</summary>
        public void RetrieveStudentInfoByBigExamIDAndSchoolID(int examId, int schoolId, int pageSize, int pageIndex, out DataList<ExRoomset> list)
        {
            var students = examStudents.Retrieve(new { ExamID = examId, SchoolID = schoolId });
            // For each session, counts in memory the school's students whose ExamSessionID
            // matches; sessions with none of them are then dropped.
            list = Roomsets(sessions.Retrieve(new { ExamId = examId }, null, "\"StartTime\""), x => students.Count(s => s.ExamSessionID == x.Id), pageSize, pageIndex);
        }

        public void RetrieveExamSessionsByExamCenterID(int centerId, int pageSize, int pageIndex, out DataList<ExamSession> list)
        {
            var roomIds = rooms.Retrieve(new { ExamCenterID = centerId }).Select(x => x.Id.Value).ToArray();
            int count;
            list = new DataList<ExamSession>();
            // Here paging is done by the DAL query, not in memory.
            list.data.rows = sessions.Retrieve(new { ExamRoomID_IN = roomIds }, null, pageSize, pageIndex, out count, "\"StartTime\"");
            list.count = count;
        }

        /// <summary>考试各考场的考试包；areaCode、schoolId（考点所在学校）、state（下载状态）、opened 为空时不筛选</summary>
        public void RetrieveExamPackInfoWithRooms(int examId, int pageSize, int pageIndex, out DataList<ExamPackageList> list, string packageDir, string areaCode, int? schoolId, Enum_TransState? state, bool? opened)
        {
            var packages = new EntityDAL<Package>();
            // Joins centers, their rooms and each room's first package. A room without a package
            // gets an empty Package, so it still appears with id 0 and default states. Each filter
            // given as null is skipped.
            var rows = (from c in centers.Retrieve(new { ExamID = examId })
                        where (areaCode == null || InArea(c.AreaCode, areaCode, true)) && (schoolId == null || c.SchoolID == schoolId)
                        from r in rooms.Retrieve(new { ExamCenterID = c.Id })
                        let p = packages.Retrieve(new { ExamID = examId, ExamRoomID = r.Id }).FirstOrDefault() ?? new Package()
                        where (state == null || p.DownloadState == state) && (opened == null || r.Opened.GetValueOrDefault() == opened)
                        select new ExamPackageList
                        {
                            id = p.Id.GetValueOrDefault(), roomId = r.Id.Value, room = r.RoomName, center = c.Name, fileName = p.ExamPackageName, hashCode = p.ExamPackageHashCode,
                            size = p.ExamPackageName != null && File.Exists(Path.Combine(packageDir, "exam", examId.ToString(), p.ExamPackageName)) ? new FileInfo(Path.Combine(packageDir, "exam", examId.ToString(), p.ExamPackageName)).Length : 0,
                            generate = p.GenerateState.GetValueOrDefault().ToString(), download = p.DownloadState.GetValueOrDefault().ToDescription(), upload = p.UploadState.GetValueOrDefault().ToDescription(),
                            opened = r.Opened.GetValueOrDefault()
                        }).ToList();
            list = DataList.FromList(rows.Skip(pageSize * (pageIndex - 1)).Take(pageSize).ToList());
            list.count = rows.Count;
        }

        public Enum_Result SetPackageDownloadTime(int examId, DateTime open, DateTime close)
        {
            // The window must open strictly before it closes; otherwise the call fails without
            // saving.
            if (open >= close) return Enum_Result.失败;
            return dal.Update(new Exams { Id = examId, PackageDownloadOpenTime = open, PackageDownloadCloseTime = close }) > 0 ? Enum_Result.成功 : Enum_Result.失败;
        }

        public Enum_Result SetPackageUploadTime(int examId, DateTime open, DateTime close)
        {
            if (open >= close) return Enum_Result.失败;
            return dal.Update(new Exams { Id = examId, PackageUploadOpenTime = open, PackageUploadCloseTime = close }) > 0 ? Enum_Result.成功 : Enum_Result.失败;
        }

        /// <summary>考生的考点、考场与场次时间（编排后）</summary>
        private static string[] ArrangeOf(ExamStudent s)
        {
            // An id of 0 means not arranged, which AutoArrangeStudents resets ids to, and gives an
            // empty string. The time text is the start date and time followed by "-" and the end
            // time only.
            var c = s.ExamCenterID > 0 ? centers.Retrieve(s.ExamCenterID.Value) : null;
            var r = s.ExamRoomID > 0 ? rooms.Retrieve(s.ExamRoomID.Value) : null;
            var es = s.ExamSessionID > 0 ? sessions.Retrieve(s.ExamSessionID.Value) : null;
            return new[] { c == null ? "" : c.Name, r == null ? "" : r.RoomName, es == null ? "" : es.StartTime.Value.ToString("yyyy-MM-dd HH:mm") + "-" + es.EndTime.Value.ToString("HH:mm") };
        }

        /// <summary>全部考生的考点、考场、场次与准考证号（needPassword 时含密码）；teacherId 不是考试的管理员时不能导出</summary>
        public string ExportAllExamCenterAllExamRoomAdminAndStudentsInfo(int examId, string tempDir, bool allCenters, bool needPassword, int? teacherId)
        {
            // Authorization is checked only when teacherId is given: the exam's creator or an
            // Adviser of the exam may export. SendExamCenterInfos passes null, so no check is
            // made.
            if (teacherId.HasValue && dal.Retrieve(examId).CreaterID != teacherId && !new ExamIdentityUserBindInfosBLL().IsManagerOfExam(examId, teacherId.Value, Enum_ExamIdentityType.Adviser))
                throw new Model.UnauthorizedException("不是该考试的管理员");
            // Each row holds the three ArrangeOf fields, then card number, name, student number
            // and password (empty unless needPassword), which matches the seven headers.
            var rows = examStudents.Retrieve(new { ExamID = examId }).Select(s => ArrangeOf(s).Concat(new[] { s.TestCardNum, s.RealName, s.StudentNum, needPassword ? s.Password : "" }).ToArray());
            return ExportExcel.Write(Path.Combine(tempDir, examId + "_考务信息.xls"), new[] { "考点", "考场", "场次", "准考证号", "姓名", "证件号", "密码" }, rows);
        }

        /// <summary>各考场的开考密码（考试的开启密码）</summary>
        public string ExportAllExamStartPassword(int examId, string tempDir, bool allCenters, bool withRooms)
        {
            var exam = dal.Retrieve(examId);
            // Every room row carries the same exam-wide ExamPassword.
            var rows = from c in centers.Retrieve(new { ExamID = examId }) from r in rooms.Retrieve(new { ExamCenterID = c.Id }) select new[] { c.Name, r.RoomName, exam.ExamPassword };
            return ExportExcel.Write(Path.Combine(tempDir, examId + "_开考密码.xls"), new[] { "考点", "考场", "开考密码" }, rows);
        }

        /// <summary>把考务信息发给各考点（考点学校机房登记的邮箱）</summary>
        public void SendExamCenterInfos(int examId, string tempDir)
        {
            // The workbook is built once, with passwords, and the same file is attached to every
            // mail.
            var file = ExportAllExamCenterAllExamRoomAdminAndStudentsInfo(examId, tempDir, true, true, null);
            var exam = dal.Retrieve(examId);
            foreach (var c in centers.Retrieve(new { ExamID = examId }))
                foreach (var email in new EntityDAL<ClassRoom>().Retrieve(new { SchoolID = c.SchoolID }).Select(x => x.Email).Where(x => !string.IsNullOrEmpty(x)).Distinct())
                    Mail.Send(email, exam.ExamName + " 考务信息", c.Name + "：考务信息见附件。", file);
        }

        /// <summary>把准考证的地址发给有邮箱的考生</summary>
        public void SendStudentExamInfos(int examId, string siteUrl)
        {
            var exam = dal.Retrieve(examId);
            foreach (var s in examStudents.Retrieve(new { ExamID = examId }).Where(x => !string.IsNullOrEmpty(x.Email)))
                Mail.Send(s.Email, exam.ExamName + " 准考证", s.RealName + "：准考证 " + siteUrl + "/testcards/" + examId + "/" + s.StudentNum + ".pdf", null);
        }

        /// <summary>考生的考试情况：未参加（没有答卷或未开考）、已参加、是否交卷</summary>
        private List<StudentExamInfo> StudentExamInfos(int examId, int? centerId, string keyWords, bool rightState, bool? submitState, bool missState)
        {
            var sheets = new EntityDAL<AnswerSheet>().Retrieve(new { ExamID = examId });
            return (from s in examStudents.Retrieve(new { ExamID = examId, ExamCenterID = centerId }, string.IsNullOrEmpty(keyWords) ? null : new { RealName_MM = keyWords, TestCardNum_MM = keyWords })
                    let a = sheets.FirstOrDefault(x => x.TestCardNum == s.TestCardNum || (s.UserID != null && x.UserID == s.UserID))
                    let absent = a == null || a.ExamState < Enum_ExamState.OnExamination
                    let arrange = ArrangeOf(s)
                    where (!missState || absent) && (!rightState || !absent) && (submitState == null || (a != null && a.HandInTime != null) == submitState)
                    select new StudentExamInfo
                    {
                        // id is the answer sheet id, or 0 when the student has no sheet.
                        id = a == null ? 0 : a.Id.Value, userId = s.UserID.GetValueOrDefault(), name = s.RealName, testCardNum = s.TestCardNum, center = arrange[0], room = arrange[1],
                        start = a == null || a.ExamStartTime == null ? "" : a.ExamStartTime.Value.ToString("yyyy-MM-dd HH:mm:ss"),
                        handIn = a == null || a.HandInTime == null ? "" : a.HandInTime.Value.ToString("yyyy-MM-dd HH:mm:ss"),
                        absent = absent, cheat = a != null && a.CenterStudentState == Enum_StudentState.Fraud
                    }).ToList();
        }

        public DataList<StudentExamInfo> RetrieveStudentExamInfoByExamCenterID(int examId, int pageSize, int pageIndex, int? centerId, string keyWords, bool expiredAnswer, bool rightState, bool? submitState, bool missState)
        {
            // Filtering runs over all students of the exam, and paging is then done in memory.
            var rows = StudentExamInfos(examId, centerId, keyWords, rightState, submitState, missState);
            var list = DataList.FromList(rows.Skip(pageSize * (pageIndex - 1)).Take(pageSize).ToList());
            list.count = rows.Count;
            return list;
        }

        public string ExportStudentExamInfoByExamCenterID(int examId, string tempPath, int? centerId, string keyWords, bool onlyAbsent, bool rightState, bool? submitState, bool missState)
        {
            // onlyAbsent has the same effect as missState.
            var rows = StudentExamInfos(examId, centerId, keyWords, rightState, submitState, missState || onlyAbsent)
                .Select(x => new[] { x.center, x.room, x.testCardNum, x.name, x.absent ? "缺考" : "参加", x.handIn, x.cheat ? "舞弊" : "" });
            return ExportExcel.Write(Path.Combine(tempPath, examId + "_考生考试情况.xls"), new[] { "考点", "考场", "准考证号", "姓名", "参加", "交卷时间", "舞弊" }, rows);
        }

        /// <summary>有考生参加考试的学校</summary>
        public IEnumerable<int> RetrieveSchoolIds(int examId)
        {
            // Students without a school are ignored, and each school id appears once.
            return examStudents.Retrieve(new { ExamID = examId }).Where(x => x.SchoolID.HasValue).Select(x => x.SchoolID.Value).Distinct().ToList();
        }

        /// <summary>机构下各学校考生中已导入实操成绩（SubPassed 有值）的人数</summary>
        public void RetrieveSubScoreImport(int examId, int orgId, ref int importedCount, ref int total)
        {
            // The schools are the groups whose parent is orgId. Their students are matched to
            // answer sheets by test card number.
            var schoolIds = new EntityDAL<ComGroup>().Retrieve(new { Parent_ID = orgId }).Select(x => x.Id.Value).ToArray();
            var cards = examStudents.Retrieve(new { ExamID = examId, SchoolID_IN = schoolIds }).Select(x => x.TestCardNum).ToArray();
            total = cards.Length;
            // SubPassed_IsNull = false counts only sheets that have a SubPassed value.
            importedCount = new EntityDAL<AnswerSheet>().Count(new { ExamID = examId, TestCardNum_IN = cards, SubPassed_IsNull = false });
        }

        /// <summary>用 wkhtmltopdf 把 url 加考生信息的页面打印为 ~/testcards/{考试}/{证件号}.pdf</summary>
        public void CreateTestCards(Exams exam, string url)
        {
            var dir = Path.Combine(GlobleVariable.RootPath, "testcards", exam.Id.ToString());
            Directory.CreateDirectory(dir);
            // Old PDFs are removed first, so the folder ends up holding only cards from this run.
            foreach (var old in Directory.GetFiles(dir, "*.pdf")) File.Delete(old);
            foreach (var s in examStudents.Retrieve(new { ExamID = exam.Id }))
            {
                var a = ArrangeOf(s);
                var fields = new Dictionary<string, string> { { "exam", exam.ExamName }, { "name", s.RealName }, { "kaohao", s.TestCardNum }, { "sn", s.StudentNum }, { "school", s.SchoolName }, { "center", a[0] }, { "room", a[1] }, { "time", a[2] } };
                // Values are URL-encoded and appended to url as given, so url is expected to end
                // with "?" or "&".
                var query = string.Join("&", fields.Select(x => x.Key + "=" + HttpUtility.UrlEncode(x.Value ?? "")));
                var pdf = Path.Combine(dir, s.StudentNum + ".pdf");
                // wkhtmltopdf runs once for each student. Success is judged by the PDF existing,
                // and the first failure stops the loop, leaving the cards already made in place.
                using (var p = Process.Start(new ProcessStartInfo("wkhtmltopdf", "-q \"" + url + query + "\" \"" + pdf + "\"") { UseShellExecute = false, RedirectStandardError = true }))
                {
                    var err = p.StandardError.ReadToEnd();
                    p.WaitForExit();
                    if (!File.Exists(pdf)) throw new ApplicationException("准考证生成失败：" + err);
                }
            }
            // TestCardCreated is a state that ChangeExamState can move on to UnderWay.
            dal.Update(new Exams { Id = exam.Id, ExamState = Enum_ExamState.TestCardCreated, StudentCount = examStudents.Count(new { ExamID = exam.Id }) });
        }

        /// <summary>一个城市的考生数、已开启的考场数</summary>
        public class CityCount
        {
            public string CityName { get; set; }
            public int Count { get; set; }
            public int OpenCount { get; set; }
        }

        private static string CityOf(string areaCode)
        {
            // The city code is the first four digits plus "00": "320506" gives "320500". A null
            // code becomes "000000". A code with no known area item is shown as the code itself.
            var code = (areaCode ?? "000000").Substring(0, 4) + "00";
            var item = BaseCodeBLL.GetAreaItem(code);
            return item == null ? code : item.Name.Trim();
        }

        public IEnumerable<CityCount> GetAllCityStudents(int examId)
        {
            var groups = new EntityDAL<ComGroup>();
            // Grouping happens in memory, and the school group is read once per student.
            return examStudents.Retrieve(new { ExamID = examId }).Where(x => x.SchoolID.HasValue).GroupBy(x => CityOf(groups.Retrieve(x.SchoolID.Value).AreaCode))
                .Select(g => new CityCount { CityName = g.Key, Count = g.Count() }).ToList();
        }

        public IEnumerable<CityCount> GetExamCenterOpenStatus(int examId)
        {
            return centers.Retrieve(new { ExamID = examId }).GroupBy(x => CityOf(x.AreaCode))
                .Select(g => new CityCount { CityName = g.Key, OpenCount = g.Sum(c => rooms.Count(new { ExamCenterID = c.Id, Opened = true })) }).ToList();
        }
    }
}
