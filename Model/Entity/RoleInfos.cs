/*
 * Holds roles with their operations, the binding of users to roles within a range, a user's study
 * and work history entries, and code-table items.
 */
using System;
using System.Collections.Generic;
using BELDARIO.Exam.Enum;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>角色：OperationIDs 为其包含的操作（Enum_AllOperaion 的值）</summary>
    public class RoleInfos
    {
        public int? Id { get; set; }
        public string RoleName { get; set; }
        /// <summary>
        /// RoleType is 0 for built-in roles and 1 for roles a school defines.
        /// </summary>
        public Enum_RoleType? RoleType { get; set; }
        /// <summary>
        /// OperationIDs holds numeric Enum_AllOperaion values, for example 11 for PaperCreate.
        /// OperationNames is a separate sequence, and nothing in this class keeps it aligned with
        /// the Ids.
        /// </summary>
        public List<int> OperationIDs { get; set; }
        public IEnumerable<string> OperationNames { get; set; }
    }

    /// <summary>用户与角色的绑定（RangeID 为管理范围，0 为全系统）</summary>
    public class UserRoleRangeBindInfos
    {
        public int? Id { get; set; }
        public int? UserID { get; set; }
        public int? RoleID { get; set; }
        public int? RangeID { get; set; }
    }

    public class ComStudyResume
    {
        public int? Id { get; set; }
        public int? UserID { get; set; }
        public DateTime? StudyStartDate { get; set; }
        public DateTime? StudyEndDate { get; set; }
        public string References { get; set; }
        public string StudyContent { get; set; }
        public string GetedDegreeCode { get; set; }
        public string StudyProfessionalName { get; set; }
        public string StudyResumeRemark { get; set; }
        public string StudyUnit { get; set; }
    }

    public class ComWorkResume
    {
        public int? Id { get; set; }
        public int? UserID { get; set; }
        public DateTime? WorkStartDate { get; set; }
        public DateTime? WorkEndDate { get; set; }
        public string References { get; set; }
        public string WorkContent { get; set; }
        public string PolicyOfOncePlay { get; set; }
        public string CodeOfTechnologyOfOncePaly { get; set; }
        public string WorkResumeRemark { get; set; }
        public string WorkUnit { get; set; }
    }

    /// <summary>代码表中的一项</summary>
    public class BaseCode
    {
        public int? Id { get; set; }
        /// <summary>
        /// CodeType picks which Enum_CodeType table the entry belongs to, for example 性别代码; Code
        /// and Name are the entry's own code and label.
        /// </summary>
        public Enum_CodeType? CodeType { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
    }
}
