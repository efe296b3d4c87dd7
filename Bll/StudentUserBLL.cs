/*
 * Handles students, teachers and exam candidates on top of generic entity data access. A student
 * is two rows with one Id: a user row created through UserBLL, which yields the Id, and a student
 * row written with that Id. Class membership lives in separate binding rows that are flagged
 * current or not. Reads fill a student with user fields and its current class, grade and school.
 * Writes do the user row first, so a duplicate login name stops before any student row exists.
 * Candidates log in against exam enrolment rows, not user accounts.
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
using DataAdapter;
using UserInfo = BELDARIO.Exam.Model.Entity.UserInfo;

namespace BELDARIO.Exam.BLL
{
    /// <summary>学生用户：UserInfo 一行（Type 学生）加 StudentUser 一行，同一个 Id</summary>
    public partial class StudentUserBLL : BLL_Root
    {
        /// <summary>
        /// Covers only the student rows; user, class, grade and enrolment rows each go through
        /// their own EntityDAL.
        /// </summary>
        private readonly EntityDAL<StudentUser> dal = new EntityDAL<StudentUser>();

        public StudentUserBLL() { }

        public StudentUserBLL(int currentUserId)
        {
            CurrentUserId = currentUserId;
        }

        /// <summary>考生用准考证号和密码登录，得到可参加的考试</summary>
        public Enum_Result Login(string name, string password, out IEnumerable<int> examIds)
        {
            // Matches enrolment rows whose card number and password both equal the input. One card
            // can be enrolled in several exams, so the exam ids are de-duplicated and
            // materialised, and an empty list means the login failed.
            examIds = new EntityDAL<ExamStudent>().Retrieve(new { TestCardNum = name, Password = password }).Select(x => x.ExamID.Value).Distinct().ToList();
            return examIds.Any() ? Enum_Result.成功 : Enum_Result.用户名或密码错误;
        }

        /// <summary>考生用身份证号登录</summary>
        public Enum_Result Login(string idCard, out IEnumerable<int> examIds)
        {
            // Works like the card login, but any enrolment carrying this student number succeeds
            // and no password is compared.
            examIds = new EntityDAL<ExamStudent>().Retrieve(new { StudentNum = idCard }).Select(x => x.ExamID.Value).Distinct().ToList();
            return examIds.Any() ? Enum_Result.成功 : Enum_Result.用户名或密码错误;
        }

        /// <summary>班级中是否有（当前在班的）学生</summary>
        public bool CheckHasStudentsInClass(int classId)
        {
            // Only bindings flagged current are counted, so a class whose students have all moved
            // out reports false.
            return new EntityDAL<StudentUserAndClassBindinfo>().Count(new { ClassID = classId, IsCurrent = true }) > 0;
        }

        /// <summary>学生的完整信息：用户、当前班级、年级与学校</summary>
        private StudentUser Fill(StudentUser s)
        {
            // If the user row is missing, the student keeps only its own fields. Class, grade and
            // school are looked up as a chain, and a missing link nulls every later field: a class
            // with no GradeID gives a class name but a null grade id, grade name and school.
            var user = new EntityDAL<UserInfo>().Retrieve(s.Id.Value);
            if (user != null)
                UserBLL.CopyTo(user, s);
            var klass = s.ClassID_Cur.HasValue ? new EntityDAL<Classe>().Retrieve(s.ClassID_Cur.Value) : null;
            var grade = klass != null && klass.GradeID.HasValue ? new EntityDAL<Grade>().Retrieve(klass.GradeID.Value) : null;
            // ClassID is overwritten with the current class, so callers never see a past class
            // here.
            s.ClassID = s.ClassID_Cur;
            s.ClassName = klass == null ? null : klass.ClassName;
            s.GradeID_Cur = klass == null ? null : klass.GradeID;
            s.GradeName = grade == null ? null : grade.GradeName;
            s.GroupIDOfSchool = grade == null ? null : grade.SchoolID;
            // Counts every binding of the student, current or past; a student moved once has two.
            s.ClassRefInfo = new EntityDAL<StudentUserAndClassBindinfo>().Count(new { StudentUserID = s.Id });
            return s;
        }

        public StudentUser RetrieveByID(int id)
        {
            // Returns null when no student row has this id, so Fill never runs on a missing row.
            var s = dal.Retrieve(id);
            return s == null ? null : Fill(s);
        }

        public void Retrieve(Filter_StudentUsers filter, int limit, int page, out DataList<StudentUser> list, Filter_StudentUsers fuzzy)
        {
            // The base Page helper returns one page. Each row is then filled in place, which costs
            // several lookups per student on the page.
            list = Page(dal, filter, fuzzy, limit, page);
            list.data.rows.ForEach(x => Fill(x));
        }

        /// <summary>学生库中的学生（不带班级等信息）</summary>
        public void Retrieve(Filter_StudentUsers filter, ref List<StudentUser> list)
        {
            // Returns plain student rows without Fill, so user, class and grade fields stay unset.
            // The caller's list is replaced, not appended to.
            list = dal.Retrieve(filter);
        }

        public void Create(StudentUser user, out int id)
        {
            // Forces the user type to student, whatever the caller set.
            user.Type = Enum_UserType.学生;
            // Any result other than success is reported as a duplicate student number. The
            // exception stops the method before a student row or binding is written.
            var result = new UserBLL().Create(user, out id);
            if (result != Enum_Result.成功) throw new ApplicationException("学号[" + user.UserName + "]已经存在");
            // The student row gets the same id as the user row just created.
            dal.Create(user, id);
            // A binding row is made only when a current class is given, and it is flagged current
            // from the start.
            if (user.ClassID_Cur.HasValue)
                new EntityDAL<StudentUserAndClassBindinfo>().Create(new StudentUserAndClassBindinfo { StudentUserID = id, ClassID = user.ClassID_Cur, IsCurrent = true });
        }

        public void Update(StudentUser user)
        {
            int id;
            // Only a user-name conflict becomes an exception; the student row is updated after the
            // user row.
            if (new UserBLL().Update(user, out id) == Enum_Result.用户名冲突) throw new ApplicationException("学号[" + user.UserName + "]已经存在");
            dal.Update(user);
        }

        /// <summary>导入学生：每行“学号,姓名,密码”；返回是否全部成功</summary>
        public bool ImportStudent(Stream file, Encoding encoding, out int successCount, out int failedCount, out List<string> failedLines, out string message)
        {
            // Lines are read until the end of the stream. Blank lines are skipped and count
            // neither as success nor as failure.
            successCount = failedCount = 0;
            failedLines = new List<string>();
            using (var reader = new StreamReader(file, encoding))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.Trim() == "") continue;
                    // Cells split on commas or tabs. "s001,Wang" gives two cells, so the fixed
                    // default password is used, while "s001\tWang\tpw" uses "pw". The password is
                    // stored as its MD5 hex string.
                    var cells = line.Split(',', '\t');
                    try
                    {
                        int id;
                        Create(new StudentUser { UserName = cells[0].Trim(), RealName = cells[1].Trim(), Password = Security.MD5.Encrypt(cells.Length > 2 ? cells[2].Trim() : "123456"), Active_Flag = Enum_ActiveFlag.正常 }, out id);
                        successCount++;
                    }
                    catch (Exception)
                    {
                        // Any exception counts the line as failed, keeps its raw text and lets
                        // later lines run. Examples are a line with fewer than two cells, which
                        // throws on cells[1], or a duplicate number rejected by Create.
                        failedCount++;
                        failedLines.Add(line);
                    }
                }
            }
            message = string.Format("成功{0}条，失败{1}条", successCount, failedCount);
            // True only when no line failed, so an empty file returns true with both counts zero.
            return failedCount == 0;
        }

        /// <summary>从用户系统删除学生：仍在班级中的、或有其他关联数据的不删除</summary>
        public Enum_DeleteStudentResult DeleteStudentInfoFromUserSystem(int studentUserId)
        {
            var binds = new EntityDAL<StudentUserAndClassBindinfo>();
            // A current class binding is checked before exam enrolments, so a student with both
            // gets the first result.
            if (binds.Count(new { StudentUserID = studentUserId, IsCurrent = true }) > 0) return Enum_DeleteStudentResult.被删除或异动超嗯关联;
            if (new EntityDAL<ExamStudent>().Count(new { UserID = studentUserId }) > 0) return Enum_DeleteStudentResult.除异动外另一关联;
            // Deletes bindings, including past ones, then the student row, then the user row, all
            // keyed by the same id.
            binds.Delete(new { StudentUserID = studentUserId });
            dal.Delete(studentUserId);
            new EntityDAL<UserInfo>().Delete(studentUserId);
            return Enum_DeleteStudentResult.不关联无数据;
        }
    }

    public partial class TeacherUserBLL : BLL_Root
    {
        public void Retrieve(Filter_TeacherUsers filter, int limit, int page, out DataList<TeacherUser> list, Filter_TeacherUsers fuzzy, bool withRoleNames)
        {
            // Teachers are all user rows whose type is not student. Filter fields are copied into
            // a new anonymous object, so only these conditions apply. Fuzzy matching covers the
            // user name and real name when a fuzzy filter is given.
            var users = Page(new EntityDAL<UserInfo>(), new { filter.UserName, filter.UserName_NE, filter.Group_ID, filter.Active_Flag, filter.RealName_MM, Type_NE = Enum_UserType.学生 },
                fuzzy == null ? null : new { fuzzy.UserName_MM, fuzzy.RealName_MM }, limit, page);
            // Role names are loaded once into an id-to-name map, so each user needs only its own
            // role-id lookup.
            var roles = new RoleInfosBLL().GetList().ToDictionary(x => x.Id.Value, x => x.RoleName);
            // The total comes from the user page, so it counts every matching user, not just this
            // page.
            list = new DataList<TeacherUser> { count = users.count };
            list.data.rows = users.data.rows.ConvertAll(u =>
            {
                var t = new TeacherUser();
                UserBLL.CopyTo(u, t);
                // Role ids absent from the map are dropped, and names are joined with "、": roles 1
                // and 3 named A and C give "A、C".
                if (withRoleNames) t.RoleNames = string.Join("、", UserRoleRangeBindInfosBLL.GetRoleIDs(u.Id.Value).Where(roles.ContainsKey).Select(x => roles[x]));
                return t;
            });
        }

        public TeacherUserBLL() { }

        public TeacherUserBLL(int currentUserId)
        {
            CurrentUserId = currentUserId;
        }

        public void Retrieve(Filter_UserInfo filter, out List<UserInfo> list)
        {
            // Only active users are returned, whatever the filter says. Type and the excluded user
            // name come from the filter, with fuzzy matching on the user name and real name.
            list = new EntityDAL<UserInfo>().Retrieve(new { filter.Type, filter.UserName_NE, Active_Flag = Enum_ActiveFlag.正常 }, new { filter.UserName_MM, filter.RealName_MM });
        }

        public Enum_Result Update(TeacherUser user)
        {
            // Only the shared user row is written; there is no teacher-specific table here.
            return new UserBLL().Update(user);
        }
    }

    public partial class ExamStudentBLL : BLL_Root
    {
        private readonly EntityDAL<ExamStudent> dal = new EntityDAL<ExamStudent>();

        public ExamStudent RetrieveStudentByExamIdAndStudentNumber(int examId, string studentNumber)
        {
            // Returns the first match or null. If several enrolments share the number, only the
            // first one returned is used.
            return dal.Retrieve(new { ExamID = examId, StudentNum = studentNumber }).FirstOrDefault();
        }

        /// <summary>某场考试中当前在这些班级的考生</summary>
        public IEnumerable<ExamStudent> RetrieveByExamIdAndClassIds(int examId, IEnumerable<int> classIds)
        {
            // Finds the students currently bound to any of the classes, then their enrolments in
            // this exam. A student who has left the class is excluded even if still enrolled.
            var userIds = new EntityDAL<StudentUserAndClassBindinfo>().Retrieve(new { ClassID_IN = classIds.ToArray(), IsCurrent = true })
                .Select(x => x.StudentUserID.Value).ToArray();
            return dal.Retrieve(new { ExamID = examId, UserID_IN = userIds });
        }

        public ExamStudent RetrieveStudentByExamIdAndUserId(int examId, int userId)
        {
            return dal.Retrieve(new { ExamID = examId, UserID = userId }).FirstOrDefault();
        }

        public ExamStudent RetrieveStudentByExamIdAndTestCardName(int examId, string testCardName)
        {
            return dal.Retrieve(new { ExamID = examId, TestCardNum = testCardName }).FirstOrDefault();
        }
    }
}
