/*
 * An examinee of one exam, linked to a user account by UserID, with a test card number, a
 * password, name and gender. This declaration of ExamCenter supplies its Id and Name.
 */
using BELDARIO.Exam.Enum;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>考生：某场考试的准考证、密码与身份证号</summary>
    public partial class ExamStudent
    {
        public int? Id { get; set; }
        public int? ExamID { get; set; }
        public int? UserID { get; set; }
        public string RealName { get; set; }
        public string StudentNum { get; set; }
        public string TestCardNum { get; set; }
        public string Password { get; set; }
        public string SchoolName { get; set; }
        public Enum_Sex? Gender { get; set; }
    }

    public partial class ExamCenter
    {
        public int? Id { get; set; }
        public string Name { get; set; }
    }
}
