/*
 * Manages classes and the bind records that tie students to classes. Binds keep history: a row is
 * closed by setting IsCurrent to false rather than being deleted. CClassBLL fills computed fields
 * on the classes it retrieves: school, grade name, current head count, and whether a next grade
 * exists. It also moves a class to the next grade of its school. StudentUserAndClassBindinfoBLL
 * moves students between classes. It always closes a student's current binds before opening a new
 * one and mirrors the current class in StudentUser.ClassID_Cur.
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
    /// <summary>班级</summary>
    public class CClassBLL : BLL_Root
    {
        private readonly EntityDAL<Classe> dal = new EntityDAL<Classe>();
        private readonly EntityDAL<StudentUserAndClassBindinfo> binds = new EntityDAL<StudentUserAndClassBindinfo>();

        public CClassBLL() { }

        public CClassBLL(int currentUserId)
        {
            CurrentUserId = currentUserId;
        }

        /// <summary>班级及年级名、人数；range 为“当前”时只取当前学年的班级</summary>
        public void Retrieve(Filter_Class filter, out List<Classe> list, Enum_AcademicYearRange range = Enum_AcademicYearRange.所有, bool withGradeName = true, bool withCounts = true)
        {
            int? year = filter.AcademicStartYear;
            // For the current range, the filter's start year is replaced by that of the academic
            // year flagged current; if no year is flagged, year becomes null.
            if (range == Enum_AcademicYearRange.当前)
            {
                var current = new AcademicYearBLL().GetAcademicYears().FirstOrDefault(x => x.IsCurrent == true);
                year = current == null ? (int?)null : current.StartYear;
            }
            // All grades are loaded once into a dictionary keyed by Id, so the per-class loop
            // needs no further grade queries.
            var grades = new EntityDAL<Grade>().Retrieve(null).ToDictionary(x => x.Id.Value);
            // When a school is given, classes are limited to that school's grade Ids.
            var schoolGrades = filter.SchoolID.HasValue ? new EntityDAL<Grade>().Retrieve(new { filter.SchoolID }).Select(x => x.Id.Value).ToArray() : null;
            // The grade condition takes filter.GradeID and falls back to filter.GradeCode when it
            // is null.
            list = dal.Retrieve(new { AcademicStartYear = year, GradeID = filter.GradeID ?? filter.GradeCode, GradeID_IN = schoolGrades, Id_IN = filter.IDs });
            foreach (var c in list)
            {
                Grade grade;
                // A class whose GradeID is null or matches no loaded grade gets a null SchoolID
                // and an empty grade name.
                var found = c.GradeID.HasValue && grades.TryGetValue(c.GradeID.Value, out grade) ? grade : null;
                c.SchoolID = found == null ? null : found.SchoolID;
                if (withGradeName) c.Gradename = found == null ? "" : found.GradeName;
                // This runs one count query per class, and only current binds are counted.
                if (withCounts) c.StudentCount = binds.Count(new { ClassID = c.Id, IsCurrent = true });
                c.NoneDividedCount = c.NoneDividedCount ?? 0;
                c.CanReDividedCount = c.CanReDividedCount ?? 0;
                // NextGrade makes two grade queries for each class in the list.
                c.CanUpgrated = c.GradeID.HasValue && NextGrade(c.GradeID.Value) != null;
            }
        }

        /// <summary>删除班级；还有学生的班级不能删除</summary>
        public void Delete(int[] ids)
        {
            // The whole batch is refused if any class still has a current bind; closed, historical
            // binds do not block deletion.
            if (binds.Count(new { ClassID_IN = ids, IsCurrent = true }) > 0) throw new ApplicationException("班级中还有学生，不能删除");
            dal.Delete(ids);
        }

        public Enum_Result Update(Classe klass)
        {
            var old = dal.Retrieve(klass.Id.GetValueOrDefault());
            if (old == null) return Enum_Result.失败;
            // The name clash check runs only when a new name is given. It compares within the
            // target grade (the new one, or the stored one when klass.GradeID is null) and the
            // stored academic year, and excludes the class itself.
            if (klass.ClassName != null && dal.Count(new { ClassName = klass.ClassName, GradeID = klass.GradeID ?? old.GradeID, AcademicStartYear = old.AcademicStartYear, Id_NE = klass.Id }) > 0)
                return Enum_Result.班级名称冲突;
            return dal.Update(klass) > 0 ? Enum_Result.成功 : Enum_Result.失败;
        }

        /// <summary>同校的下一个年级（按Id顺序）</summary>
        private Grade NextGrade(int gradeId)
        {
            var grade = new EntityDAL<Grade>().Retrieve(gradeId);
            if (grade == null) return null;
            // The next grade is the first grade of the same school with a larger Id among the rows
            // Retrieve returns; an unknown gradeId yields null.
            return new EntityDAL<Grade>().Retrieve(new { SchoolID = grade.SchoolID, Id_GT = gradeId }).FirstOrDefault();
        }

        /// <summary>升班：班级升到下一个年级、下一学年</summary>
        public void UpgradeClass(int classId)
        {
            var klass = dal.Retrieve(classId);
            var next = klass == null || !klass.GradeID.HasValue ? null : NextGrade(klass.GradeID.Value);
            // This covers a missing class, a class with no grade, and a grade with no later grade
            // in its school.
            if (next == null) throw new ApplicationException("班级不能升级");
            // The start year advances by one together with the grade.
            dal.Update(new Classe { Id = classId, GradeID = next.Id, AcademicStartYear = klass.AcademicStartYear + 1 });
        }
    }

    /// <summary>学生与班级的绑定（含历史）</summary>
    public class StudentUserAndClassBindinfoBLL : BLL_Root
    {
        private readonly EntityDAL<StudentUserAndClassBindinfo> binds = new EntityDAL<StudentUserAndClassBindinfo>();
        private readonly EntityDAL<StudentUser> students = new EntityDAL<StudentUser>();

        /// <summary>设置学生的异动状态；leaveClass 为真且有异动时学生离开当前班级</summary>
        public void ChangeStudentStatus(int studentUserId, Enum_ChangeFlag flag, bool leaveClass)
        {
            // The status is always written. Current binds are closed only when leaveClass is true
            // and the flag is a real change; ClassID_Cur is left as it is.
            students.Update(new StudentUser { Id = studentUserId, ChangeFlag = flag });
            if (leaveClass && flag != Enum_ChangeFlag.未异动)
                foreach (var b in binds.Retrieve(new { StudentUserID = studentUserId, IsCurrent = true }))
                    binds.Update(new StudentUserAndClassBindinfo { Id = b.Id, IsCurrent = false });
        }

        private int[] StudentIdsOf(int? classId, bool withHistory)
        {
            // When withHistory is true, IsCurrent is passed as null instead of true; Distinct
            // removes students bound to the class more than once.
            return binds.Retrieve(new { ClassID = classId, IsCurrent = withHistory ? (bool?)null : true }).Select(x => x.StudentUserID.Value).Distinct().ToArray();
        }

        public DataList<StudentUser> RetrieveContainHistoryStudent(Filter_StudentUsers filter, int page, int limit, int classId, bool onlyCurrent)
        {
            var ids = StudentIdsOf(classId, !onlyCurrent);
            // Exact fields go in the first object and the _MM fields in the second one; both are
            // passed to BLL_Root.Page together with limit and page.
            return Page(students, new { filter.PersonNumber, filter.Active_Flag, filter.ChangeFlag, Id_IN = ids }, new { filter.RealName_MM, filter.UserName_MM }, limit, page);
        }

        public DataList<StudentUser> RetrieveContainHistoryStudent(Filter_StudentUserAndClassBindinfo_View filter, int page, int limit, int? classId)
        {
            var fuzzy = new { filter.RealName_MM, PersonNumber_MM = filter.PersonNumber_MM };
            // Without a class, students are paged only by the name and number fields.
            if (!classId.HasValue) return Page(students, null, fuzzy, limit, page);
            return Page(students, new { Id_IN = StudentIdsOf(classId, true) }, fuzzy, limit, page);
        }

        /// <summary>
        /// Closes every current bind of the student first, so a student ends with one current
        /// class. It then adds the new bind and updates ClassID_Cur. Binding a student to the class
        /// they are already in still adds a fresh row.
        /// </summary>
        private void Bind(int classId, int studentUserId)
        {
            foreach (var b in binds.Retrieve(new { StudentUserID = studentUserId, IsCurrent = true }))
                binds.Update(new StudentUserAndClassBindinfo { Id = b.Id, IsCurrent = false });
            binds.Create(new StudentUserAndClassBindinfo { StudentUserID = studentUserId, ClassID = classId, IsCurrent = true });
            students.Update(new StudentUser { Id = studentUserId, ClassID_Cur = classId });
        }

        /// <summary>把另一个班级的当前学生加入本班</summary>
        public void FetchStudentFromClass(int currentClassId, int sourceClassId, out int count)
        {
            var ids = StudentIdsOf(sourceClassId, false);
            foreach (var id in ids) Bind(currentClassId, id);
            // count is the number of distinct current students of the source class, all of whom
            // were rebound.
            count = ids.Length;
        }

        public void FetchStudentFromStudentInfoLib(int currentClassId, List<int> studentUserIds, out int count)
        {
            foreach (var id in studentUserIds) Bind(currentClassId, id);
            count = studentUserIds.Count;
        }

        public void DeleteStudentFromClass(int classId, int studentUserId)
        {
            foreach (var b in binds.Retrieve(new { StudentUserID = studentUserId, ClassID = classId, IsCurrent = true }))
                binds.Update(new StudentUserAndClassBindinfo { Id = b.Id, IsCurrent = false });
            // ClassID_Cur is cleared only while it still points to this class, so a student
            // already moved to another class keeps that newer class.
            DBHelper.Execute("UPDATE \"StudentUser\" SET \"ClassID_Cur\" = NULL WHERE \"Id\" = @p0 AND \"ClassID_Cur\" = @p1", studentUserId, classId);
        }

        public int CountStudentByClassID(int classId)
        {
            return binds.Count(new { ClassID = classId, IsCurrent = true });
        }
    }
}
