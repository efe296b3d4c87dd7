using BELDARIO.Exam.Enum;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>用户（教师、各级管理员）</summary>
    public class UserInfo
    {
        public int? Id { get; set; }
        public string UserName { get; set; }
        public string RealName { get; set; }
        public string Password { get; set; }
        public string PersonNumber { get; set; }
        public string RandomType { get; set; }
        public Enum_UserType? Type { get; set; }
        public int? Group_ID { get; set; }
        public Enum_ActiveFlag? Active_Flag { get; set; }
    }
}
