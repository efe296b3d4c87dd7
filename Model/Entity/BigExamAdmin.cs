/*
 * Links a user to an exam and an exam room as an administrator, with the kind given by AdminType.
 */
using BELDARIO.Exam.Enum;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>考点一侧：随考试包导入的考场管理员账户</summary>
    public class BigExamAdmin
    {
        public int? Id { get; set; }
        public int? ExamID { get; set; }
        public int? ExamRoomID { get; set; }
        public int? UserID { get; set; }
        public Enum_AdminType? AdminType { get; set; }
    }
}
