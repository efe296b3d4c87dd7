/*
 * Extends several partial business classes with queries and workflows for organisations, schools,
 * exam centers and registration. Schools are stored as ComGroup entries flagged ExamCenter,
 * together with their classrooms. Individual registrations carry a photo file and can be imported
 * from a spreadsheet. An organisation submits its registrations for its parent to audit, binds
 * passed registrations to exam centers and sessions by head count, and records submissions to the
 * center. Many queries resolve an organisation's direct children through ComGroup.Parent_ID first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BELDARIO.Exam.DAL;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;

namespace BELDARIO.Exam.BLL
{
    public partial class ComGroupBLL
    {
        /// <summary>删除考试用过的考点：只做标记，Filter_ComGroup.StatusIsNull 不再取到它</summary>
        public void SoftDelete(int id)
        {
            // Only Status is set; the row itself stays.
            dal.Update(new ComGroup { Id = id, Status = 1 });
        }

        /// <summary>
        /// Direct children only, one level down.
        /// </summary>
        private IEnumerable<int> ChildIds(int parentId)
        {
            return dal.Retrieve(new { Parent_ID = parentId }).Select(x => x.Id.Value);
        }
    }

    /// <summary>单位的考点：组织（ExamCenter）、学校信息与考场</summary>
    public partial class SchoolBLL
    {
        public IEnumerable<School> Retrieve(Filter_School filter)
        {
            // Id_NE and Name are passed through as conditions.
            return new EntityDAL<School>().Retrieve(new { filter.Id_NE, filter.Name });
        }

        /// <summary>代码为 code 的单位，没有时为 null</summary>
        public School RetrieveByCode(string code)
        {
            // The School is built only from the group's Id, Code and Name; its other fields stay
            // unset.
            var g = new ComGroupBLL().Retrieve(code);
            return g == null ? null : new School { Id = g.Id, Code = g.Code, Name = g.Name };
        }

        private static ComGroup<School> Group(School school, int orgId)
        {
            // Places the school under orgId with the ExamCenter flag; contact fields are copied
            // and the full School goes in Detail.
            return new ComGroup<School> { Id = school.Id, Parent_ID = orgId, Name = school.Name, Code = school.Code, AreaCode = school.RegionCode, Group_Flag = Enum_GroupFlags.ExamCenter,
                Contact = school.PrincipalName, Phone = school.Phone, QQ = school.QQ, Email = school.Email, Detail = school };
        }

        public void Create(School school, IEnumerable<ClassRoom> rooms, int orgId)
        {
            int id;
            // The new group Id is passed out so the rooms can be attached to it.
            new ComGroupBLL().Create(Group(school, orgId), out id);
            SaveRooms(id, rooms);
        }

        public void Update(School school, IEnumerable<ClassRoom> rooms, int orgId)
        {
            new ComGroupBLL().Update(Group(school, orgId));
            // Requires school.Id, which ties the rooms to the existing group.
            SaveRooms(school.Id.Value, rooms);
        }

        /// <summary>考场按 Id 新建或修改，不在其中的删除</summary>
        private static void SaveRooms(int schoolId, IEnumerable<ClassRoom> rooms)
        {
            // Rooms of the school missing from the list are deleted, then rooms without an Id are
            // created and the rest updated. Given existing rooms 1, 2 and 3 and a list of room 2
            // plus a new room, rooms 1 and 3 are deleted, room 2 is updated and the new room is
            // created.
            var dal = new EntityDAL<ClassRoom>();
            var list = rooms.ToList();
            var keep = list.Where(r => r.Id != null).Select(r => r.Id.Value).ToList();
            foreach (var old in dal.Retrieve(new { SchoolID = schoolId }).Where(r => !keep.Contains(r.Id.Value)))
                dal.Delete(old.Id.Value);
            foreach (var r in list)
            {
                r.SchoolID = schoolId;
                if (r.Id == null) dal.Create(r); else dal.Update(r);
            }
        }
    }

    public partial class ClassRoomBLL
    {
        public IEnumerable<ClassRoom> Retrieve(Filter_ClassRoom filter)
        {
            return dal.Retrieve(filter);
        }
    }

    public partial class ExamCenterBLL
    {
        /// <summary>由这个考点（组织）建立的各考试的考点</summary>
        public IEnumerable<ExamCenter> RetrieveExamCenterBySchooId(int schoolId)
        {
            return dal.Retrieve(new { SchoolID = schoolId });
        }

        public IEnumerable<ExamCenter> Retrieve(Filter_ExamCenter filter)
        {
            // Exam centers for the exam whose SchoolID is a direct child of SchoolParentId.
            var ids = new EntityDAL<ComGroup>().Retrieve(new { Parent_ID = filter.SchoolParentId }).Select(x => x.Id.Value).ToArray();
            return dal.Retrieve(new { ExamID = filter.ExamId, SchoolID_IN = ids });
        }
    }

    public partial class ExamRoomBLL
    {
        public List<ExamRoom> RetrieveExamRoomsByExamCenterId(int examCenterId)
        {
            return new EntityDAL<ExamRoom>().Retrieve(new { ExamCenterID = examCenterId });
        }
    }

    public partial class ExamStudentBLL
    {
        public IEnumerable<ExamStudent> Retrieve(Filter_ExamStudent filter)
        {
            // ids stays null when no parent is given.
            var ids = filter.SchoolParentId == null ? null : new EntityDAL<ComGroup>().Retrieve(new { Parent_ID = filter.SchoolParentId }).Select(x => x.Id.Value).ToArray();
            return dal.Retrieve(new { filter.ExamID, filter.SchoolID, SchoolID_IN = ids });
        }
    }

    public partial class ExamBLL
    {
        /// <summary>
        /// Any number of states, passed as one condition.
        /// </summary>
        public IEnumerable<Exams> RetrieveExamsByState(params Enum_ExamState[] states)
        {
            return dal.Retrieve(new { ExamState_IN = states });
        }

        public IEnumerable<Exams> Retrieve(Enum_Currency currency, Enum_Position position)
        {
            return dal.Retrieve(new { Currency = currency, Position = position });
        }
    }

    public partial class SessionTimeBLL
    {
        public IEnumerable<SessionTime> RetrieveSessionTimesByExamID(int examId)
        {
            // Sessions come back ordered by start time.
            return new EntityDAL<SessionTime>().Retrieve(new { ExamID = examId }, null, "\"StartTime\"");
        }

        public SessionTime Retrieve(int id)
        {
            return new EntityDAL<SessionTime>().Retrieve(id);
        }
    }

    /// <summary>个人报名：照片存为 Register/{考试}/{身份证号}.jpg</summary>
    public partial class RegisterBLL
    {
        private readonly EntityDAL<Register> dal = new EntityDAL<Register>();

        public Register Retrieve(int id)
        {
            return dal.Retrieve(id);
        }

        public IEnumerable<Register> Retrieve(string orgCode, int examId, int auditState)
        {
            return dal.Retrieve(new { OrgCode = orgCode, ExamId = examId, AuditState = auditState });
        }

        public int RetrieveStudentsCount(int examId, string orgCode, Enum_StudentAudit state)
        {
            return dal.Count(new { OrgCode = orgCode, ExamId = examId, AuditState = state });
        }

        /// <summary>写到临时目录的表格，返回其地址</summary>
        public string ExportRegisterInfo(string orgCode, int examId, int auditState)
        {
            // Columns follow the header order below, with Sex written as its enum description.
            var rows = Retrieve(orgCode, examId, auditState).Select(x => new[] { x.Name, EnumDescription.ToDescription(x.Sex), x.IDCard, x.Phone, x.Email, x.QQ });
            // File name is orgCode_examId_ plus a timestamp to the second.
            var name = orgCode + "_" + examId + "_" + DateTime.Now.ToString("yyMMddHHmmss") + ".xls";
            ExportExcel.Write(Path.Combine(GlobleVariable.TempPath, name), new[] { "姓名", "性别", "身份证号", "电话", "邮箱", "QQ" }, rows);
            // Returns a site-relative path under /temp rather than the file system path.
            return "/temp/" + name;
        }

        public void Audit(IEnumerable<int> ids, bool pass)
        {
            // One update per id, changing only AuditState.
            foreach (var id in ids.ToList())
                dal.Update(new Register { Id = id, AuditState = pass ? Enum_StudentAudit.Passed : Enum_StudentAudit.Rejected });
        }

        public bool CheckIDCardNumberExist(string idCard, int examId)
        {
            return RetrieveByExamIdAndIDCard(idCard, examId) != null;
        }

        public Register RetrieveByExamIdAndIDCard(string idCard, int examId)
        {
            return dal.Retrieve(new { IDCard = idCard, ExamId = examId }).FirstOrDefault();
        }

        public Register RetrieveByNameAndIDCard(string name, string idCard, int examId)
        {
            return dal.Retrieve(new { Name = name, IDCard = idCard, ExamId = examId }).FirstOrDefault();
        }

        public void Add(Register register, string photoPath)
        {
            // An ID card may register only once per exam; the photo is copied before the row is
            // created, so a missing photo stops the add.
            if (CheckIDCardNumberExist(register.IDCard, register.ExamId.Value))
                throw new ApplicationException("身份证号" + register.IDCard + "已在本场考试报名");
            register.AuditState = Enum_StudentAudit.Auditing;
            register.Image = SavePhoto(register, photoPath);
            dal.Create(register);
        }

        public void Update(Register register, string photoPath)
        {
            // The same ID card is allowed when it belongs to this record itself.
            var other = RetrieveByExamIdAndIDCard(register.IDCard, register.ExamId.Value);
            if (other != null && other.Id != register.Id)
                throw new ApplicationException("身份证号" + register.IDCard + "已在本场考试报名");
            register.Image = SavePhoto(register, photoPath);
            dal.Update(register);
        }

        private static string SavePhoto(Register register, string photoPath)
        {
            // The photo is named after the ID card, so exam 7 and card X give Register/7/X.jpg
            // under RootPath.
            var image = register.IDCard + ".jpg";
            var dir = Path.Combine(GlobleVariable.RootPath, "Register", register.ExamId.ToString());
            if (!File.Exists(photoPath)) throw new ApplicationException("没有照片");
            Directory.CreateDirectory(dir);
            // Copying is skipped when the source already is the target file, and otherwise
            // overwrites it.
            if (Path.GetFullPath(photoPath) != Path.Combine(dir, image))
                File.Copy(photoPath, Path.Combine(dir, image), true);
            return image;
        }

        /// <summary>上级导入：每行 姓名、性别、身份证号、电话、邮箱、QQ、单位代码</summary>
        public void ImportRegisters(int examId, int orgId, string file, string photoDir)
        {
            // orgCode is null, so each row's seventh column supplies the organisation code.
            Import(examId, null, file, photoDir);
        }

        /// <summary>单位导入本单位的报名人员：每行 姓名、性别、身份证号、电话、邮箱、QQ</summary>
        public void CompanyImportRegisters(int examId, int orgId, string file, string photoDir)
        {
            // Every row uses orgId's code; a seventh column is ignored.
            Import(examId, new ComGroupBLL().Retrieve(orgId).Code, file, photoDir);
        }

        private void Import(int examId, string orgCode, string file, string photoDir)
        {
            var rows = ExportExcel.Read(file, Enum_SpreadSheetExtension.Xlsx, Encoding.UTF8);
            for (int i = 0; i < rows.Count; i++)
            {
                // Pads each row with seven empty cells, so a short row still reads its missing
                // columns as empty rather than out of range.
                var r = rows[i].Concat(Enumerable.Repeat("", 7)).ToArray();
                var code = orgCode ?? r[6];
                // Rows are numbered i + 2 in messages, so the first returned row is called row 2;
                // rows run in order and stop at the first failure, leaving earlier rows created.
                if (new ComGroupBLL().Retrieve(code) == null) throw new ApplicationException("第" + (i + 2) + "行：单位代码" + code + "不存在");
                try
                {
                    // "女" gives female and any other value male.
                    Add(new Register { ExamId = examId, Name = r[0], Sex = r[1] == "女" ? Enum_Sex.女 : Enum_Sex.男, IDCard = r[2], Phone = r[3], Email = r[4], QQ = r[5], OrgCode = code },
                        Path.Combine(photoDir, r[2] + ".jpg"));
                }
                catch (ApplicationException ex) { throw new ApplicationException("第" + (i + 2) + "行：" + ex.Message); }
            }
        }
    }

    /// <summary>单位把报名人员提交给上级审核</summary>
    public partial class OrgStudentsAuditBLL
    {
        /// <summary>
        /// One audit record per exam and organisation.
        /// </summary>
        private readonly EntityDAL<OrgStudentsAudit> dal = new EntityDAL<OrgStudentsAudit>();

        public OrgStudentsAudit Retrieve(int examId, int orgId)
        {
            return dal.Retrieve(new { ExamID = examId, SchoolId = orgId }).FirstOrDefault();
        }

        /// <summary>parentId 的下级单位的审核记录</summary>
        public IEnumerable<OrgStudentsAudit> Retrieve(int examId, int parentId, Enum_StudentAudit? state)
        {
            // Only records of direct children of parentId are returned.
            var ids = new EntityDAL<ComGroup>().Retrieve(new { Parent_ID = parentId }).Select(x => x.Id.Value).ToArray();
            return dal.Retrieve(new { ExamID = examId, SchoolId_IN = ids, AuditState = state });
        }

        public IEnumerable<OrgStudentsAudit> RetrieveByState(int examId, Enum_StudentAudit state)
        {
            return dal.Retrieve(new { ExamID = examId, AuditState = state });
        }

        public void SubmitAudit(int orgId, int examId)
        {
            // A passed submission cannot be resubmitted; a rejected or pending one is reset to
            // Auditing, and a missing one is created that way.
            var old = Retrieve(examId, orgId);
            if (old != null && old.AuditState == Enum_StudentAudit.Passed)
                throw new ApplicationException("上级已审核通过，不能再次提交");
            if (old == null) dal.Create(new OrgStudentsAudit { ExamID = examId, SchoolId = orgId, AuditState = Enum_StudentAudit.Auditing });
            else dal.Update(new OrgStudentsAudit { Id = old.Id, AuditState = Enum_StudentAudit.Auditing });
        }

        public void RebackAudit(int orgId, int examId)
        {
            // Only a pending submission can be withdrawn, and withdrawing deletes its record.
            var old = Retrieve(examId, orgId);
            if (old == null || old.AuditState != Enum_StudentAudit.Auditing)
                throw new ApplicationException("没有待审核的提交，不能撤销");
            dal.Delete(old.Id.Value);
        }

        /// <summary>上级审核下级单位的提交</summary>
        public void Audit(int examId, IEnumerable<int> schoolIds, int auditorOrgId, bool pass)
        {
            // Only submissions of the auditor's direct children can be audited; an unknown school
            // throws, but schools earlier in the list are already updated by then.
            var mine = Retrieve(examId, auditorOrgId, null).ToList();
            foreach (var id in schoolIds.ToList())
            {
                var audit = mine.FirstOrDefault(x => x.SchoolId == id);
                if (audit == null) throw new ApplicationException("单位" + id + "没有提交报名信息");
                dal.Update(new OrgStudentsAudit { Id = audit.Id, AuditState = pass ? Enum_StudentAudit.Passed : Enum_StudentAudit.Rejected });
            }
        }
    }

    /// <summary>单位把审核通过的报名人员分到考点与场次</summary>
    public partial class RegisterExamCenterBindBLL
    {
        private readonly EntityDAL<RegisterExamCenterBind> dal = new EntityDAL<RegisterExamCenterBind>();

        public IEnumerable<RegisterExamCenterBind> RetrieveByExamCenterId(int examCenterId)
        {
            return dal.Retrieve(new { ExamCenterId = examCenterId });
        }

        public IEnumerable<RegisterExamCenterBind> Retrieve(int examId, int orgId)
        {
            return dal.Retrieve(new { ExamID = examId, SchoolId = orgId });
        }

        public IEnumerable<RegisterExamCenterBind> Retrieve(int examId, IEnumerable<int> orgIds)
        {
            return dal.Retrieve(new { ExamID = examId, SchoolId_IN = orgIds.ToArray() });
        }

        public int GetUnbindStudentsCount(int examId, int orgId)
        {
            // Passed registrations with the organisation's code, minus the head counts already
            // bound, with a null count read as 0; 50 passed with binds of 20 and 15 leaves 15.
            var passed = new RegisterBLL().RetrieveStudentsCount(examId, new ComGroupBLL().Retrieve(orgId).Code, Enum_StudentAudit.Passed);
            return passed - Retrieve(examId, orgId).Sum(x => x.StudentsCount.GetValueOrDefault());
        }

        public void Bind(int examId, int examCenterId, int orgId, int studentsCount, int sessionTimeId)
        {
            // The count must be between 1 and the unbound number, so 15 unbound accepts 1 to 15.
            if (studentsCount <= 0 || studentsCount > GetUnbindStudentsCount(examId, orgId))
                throw new ApplicationException("绑定人数须大于0且不超过未绑定的人数");
            dal.Create(new RegisterExamCenterBind { ExamID = examId, ExamCenterId = examCenterId, SchoolId = orgId, StudentsCount = studentsCount, SessionTimeId = sessionTimeId });
        }

        public void DeleteBindInfo(int id)
        {
            dal.Delete(id);
        }

        public void UpdateSessionTime(int examId, int examCenterId, int sessionTimeId)
        {
            // Every bind of this exam and center moves to the new session.
            foreach (var bind in dal.Retrieve(new { ExamID = examId, ExamCenterId = examCenterId }))
                dal.Update(new RegisterExamCenterBind { Id = bind.Id, SessionTimeId = sessionTimeId });
        }
    }

    /// <summary>上级单位把下级的报名提交到中心</summary>
    public partial class OrgSumitInfoBLL
    {
        public OrgSubmitInfo Retrieve(int examId, int orgId)
        {
            return dal.Retrieve(new { ExamID = examId, OrgId = orgId }).FirstOrDefault();
        }

        public void OrgSubmit(int examId, int orgId, Enum_SubmitState state)
        {
            var old = Retrieve(examId, orgId);
            // CenterAudit is set to Agreed both on create and on update.
            if (old == null) dal.Create(new OrgSubmitInfo { ExamID = examId, OrgId = orgId, SubmitState = state, CenterAudit = Enum_SubmitState.Agreed });
            else dal.Update(new OrgSubmitInfo { Id = old.Id, SubmitState = state, CenterAudit = Enum_SubmitState.Agreed });
        }

        public void ReBack(int examId, int orgId)
        {
            var old = Retrieve(examId, orgId);
            // Does nothing when there is no submission.
            if (old != null) dal.Delete(old.Id.Value);
        }
    }
}
