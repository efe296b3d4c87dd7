/*
 * Adds contact fields to the site group class, a QQ field to School and a phone number to
 * ExamStudent, each as part of a partial class.
 */
namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>单位的考点：联系人（即考点管理员）与联系方式；Status 非空为已删除</summary>
    public partial class ComGroup
    {
        /// <summary>
        /// Contact doubles as the site admin's user name through the read-only AdminUserName, which
        /// cannot be set on its own.
        /// </summary>
        public string Contact { get; set; }
        public string Phone { get; set; }
        public string QQ { get; set; }
        public string Email { get; set; }
        public int? Status { get; set; }

        /// <summary>考点管理员，即 Contact</summary>
        public string AdminUserName { get { return Contact; } }
    }

    public partial class School
    {
        public string QQ { get; set; }
    }

    public partial class ExamStudent
    {
        public string Phone { get; set; }
    }
}
