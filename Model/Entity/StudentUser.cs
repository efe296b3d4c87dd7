/*
 * Extends UserInfo with student-only fields such as gender, identity, class and grade, and extends
 * UserInfo into TeacherUser with a RoleNames string.
 */
using System;
using BELDARIO.Exam.Enum;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>学生用户：与其 UserInfo 同一个 Id</summary>
    public class StudentUser : UserInfo
    {
        /// <summary>
        /// In Enum_Sex, 0 is Both/NoChoice, 1 is 男 and 2 is 女 (also named Female).
        /// </summary>
        public Enum_Sex? Gender { get; set; }
        public string Email { get; set; }
        public string IdNumber { get; set; }
        public string Question { get; set; }
        public string Answer { get; set; }
        public DateTime? BirthDate { get; set; }
        /// <summary>
        /// The current class and grade Ids (_Cur) and the plain ClassID are kept as separate
        /// properties.
        /// </summary>
        public int? ClassID_Cur { get; set; }
        public int? GradeID_Cur { get; set; }
        public int? ClassID { get; set; }
        public int? GroupIDOfSchool { get; set; }
        public string GradeName { get; set; }
        public string ClassName { get; set; }
        public Enum_ChangeFlag? ChangeFlag { get; set; }
        /// <summary>学生在班级中的关联数（含历史）</summary>
        public int? ClassRefInfo { get; set; }
    }

    /// <summary>教师用户（UserInfo 的视图，带角色名）</summary>
    public class TeacherUser : UserInfo
    {
        public string RoleNames { get; set; }
    }
}
