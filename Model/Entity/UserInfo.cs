/*
 * Holds a user account with its login data, type, group, status and personal code fields.
 */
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
        /// <summary>
        /// Enum_UserType has aliases, so 教师 and Teacher are both 0, and 学生 and Student are both 3.
        /// </summary>
        public Enum_UserType? Type { get; set; }
        public int? Group_ID { get; set; }
        /// <summary>
        /// In Enum_ActiveFlag, 0 is 正常, 1 is 锁定 and 2 is 已删除.
        /// </summary>
        public Enum_ActiveFlag? Active_Flag { get; set; }
        /// <summary>只允许从这些IP登录（以“;”分隔），为空则不限</summary>
        public string LimitIP { get; set; }
        public string NationalityCode { get; set; }
        public string PoliticsStatusCode { get; set; }
        public string BloodCode { get; set; }
        public string EnglishName { get; set; }
        public string BirthPlace { get; set; }
        public string HongKongMacaoTaiwanAboardCode { get; set; }
        public string HealthyStatusCode { get; set; }
        public string MarriageStatusCode { get; set; }
        /// <summary>独生子女："1"/"0"</summary>
        public string IsSingleChildren { get; set; }
        public string ValidIdCard { get; set; }
        public string ReligiousBeliefCode { get; set; }
        public string SpellName { get; set; }
        /// <summary>
        /// Like the other code fields here, this holds a code as a string rather than as a number.
        /// </summary>
        public string IdentityTypeCode { get; set; }
    }
}
