/*
 * User list rows and the user detail form, built from entity users. UserInfo copies the basic
 * account fields, and StudentInfo adds grade, class and gender fields that the caller fills.
 * UserDetail carries the full editable profile, with code fields holding code values.
 */
namespace DataAdapter
{
    public class UserInfo
    {
        public int id { get; set; }
        public string username { get; set; }
        public string realname { get; set; }
        public int usertype { get; set; }
        public int status { get; set; }
        public string organization { get; set; }

        public UserInfo() { }

        /// <summary>
        /// GetValueOrDefault turns a missing Id, Type or Active_Flag into 0, so an unsaved user
        /// shows id 0. The organization field is not filled here.
        /// </summary>
        public UserInfo(BELDARIO.Exam.Model.Entity.UserInfo user)
        {
            id = user.Id.GetValueOrDefault();
            username = user.UserName;
            realname = user.RealName;
            // Type and Active_Flag are cast to their numeric values, so usertype and status carry
            // codes, not names.
            usertype = (int)user.Type.GetValueOrDefault();
            status = (int)user.Active_Flag.GetValueOrDefault();
        }
    }

    public class StudentInfo : UserInfo
    {
        public int grade { get; set; }
        public string gradeName { get; set; }
        public int klass { get; set; }
        public string klassName { get; set; }
        public string changeFlag { get; set; }
        public int gender { get; set; }
        /// <summary>学生在班级中的关联数（含历史）</summary>
        public int ClassRefInfo { get; set; }

        public StudentInfo() { }

        /// <summary>
        /// Only the base fields are filled, which compiles only because StudentUser derives from
        /// the entity UserInfo. Grade, klass, their names, gender and ClassRefInfo keep their
        /// defaults until the caller sets them.
        /// </summary>
        public StudentInfo(BELDARIO.Exam.Model.Entity.StudentUser user) : base(user)
        {
        }
    }

    /// <summary>用户的详细信息（代码类字段为代码值）</summary>
    public class UserDetail
    {
        public int id { get; set; }
        public string username { get; set; }
        public string realname { get; set; }
        public int gender { get; set; }
        public string email { get; set; }
        public int? grade { get; set; }
        public int? klass { get; set; }
        public int usertype { get; set; }
        public int status { get; set; }
        public string identity { get; set; }
        public string password { get; set; }
        public string birthday { get; set; }
        public string question { get; set; }
        public string answer { get; set; }
        public string personNo { get; set; }
        public string organization { get; set; }
        public string role { get; set; }
        public int nation { get; set; }
        public int politic { get; set; }
        public int bloodType { get; set; }
        public int gatqwm { get; set; }
        public int healthy { get; set; }
        public int marriage { get; set; }
        public int religion { get; set; }
        public int icType { get; set; }
        public bool onlychild { get; set; }
        public string ename { get; set; }
        public string birthplace { get; set; }
        public string periodOfId { get; set; }
        public string spellname { get; set; }

        public UserDetail() { }

        /// <summary>
        /// Fills only the account fields and personNo, with the same 0 defaults as UserInfo. Every
        /// other field, including password, stays null or 0 until set.
        /// </summary>
        public UserDetail(BELDARIO.Exam.Model.Entity.UserInfo user)
        {
            id = user.Id.GetValueOrDefault();
            username = user.UserName;
            realname = user.RealName;
            usertype = (int)user.Type.GetValueOrDefault();
            status = (int)user.Active_Flag.GetValueOrDefault();
            personNo = user.PersonNumber;
        }
    }
}
