/*
 * Organization tree and school structure: groups with their ancestor path and flags, an optional
 * typed detail record, managers, school and campus records, grades and classes, and the binding of
 * students to classes with history.
 */
using BELDARIO.Exam.Enum;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>组织机构（单位、学校）；Path 为 “>0>a>b>” 形式的祖先路径</summary>
    public partial class ComGroup
    {
        public int? Id { get; set; }
        /// <summary>
        /// Parent_ID gives the direct parent, while Path repeats the whole chain, so ancestors can
        /// be found without walking parents one by one.
        /// </summary>
        public int? Parent_ID { get; set; }
        public string Name { get; set; }
        public string Code { get; set; }
        /// <summary>
        /// The leading and trailing '&gt;' delimit every id, so a search for '&gt;3&gt;' cannot
        /// match inside '&gt;13&gt;' or '&gt;31&gt;'.
        /// </summary>
        public string Path { get; set; }
        public string AreaCode { get; set; }
        public string GovernAreaCode { get; set; }
        public Enum_GroupFlags? Group_Flag { get; set; }
    }

    /// <summary>组织机构及其详细信息（School 或 ComOrganization，与组织同一个 Id）</summary>
    public class ComGroup<T> : ComGroup
    {
        /// <summary>
        /// Detail is the School or ComOrganization row for this group. The generic parameter lets
        /// one list type carry either kind without casting.
        /// </summary>
        public T Detail { get; set; }
    }

    /// <summary>组织机构的管理员</summary>
    public class ComGroupManager
    {
        public int? Id { get; set; }
        /// <summary>
        /// Holds one row per manager, linking a user to a group by id.
        /// </summary>
        public int? GroupID { get; set; }
        public int? UserID { get; set; }
    }

    public partial class School
    {
        public int? Id { get; set; }
        public string Name { get; set; }
        public string Code { get; set; }
        public string RegionCode { get; set; }
        public string PrincipalName { get; set; }
        public string CompenentAuthoritiesCode { get; set; }
        public string Address { get; set; }
        public string HoldTypeCode { get; set; }
        public string Phone { get; set; }
        public string HomePage { get; set; }
        public string Email { get; set; }
        public string GrNO { get; set; }
        public string SchoolNo { get; set; }
    }

    public class ComOrganization
    {
        public int? Id { get; set; }
        public string ShortName { get; set; }
        public string EnglishName { get; set; }
        public string Address { get; set; }
        public string HoldTypeCode { get; set; }
        public string ResponsiblePersonName { get; set; }
        public string ZipCode { get; set; }
        public string Introduction { get; set; }
        public string Location { get; set; }
        public string HomePage { get; set; }
        public string GrNo { get; set; }
        public string SchoolNo { get; set; }
        public string PrincipalName { get; set; }
        public string Phone { get; set; }
        public string Fax { get; set; }
        public string Email { get; set; }
        public int? SuperiorNo { get; set; }
    }

    public class ComCampusBaseInfo
    {
        /// <summary>
        /// Campus rows belong to a school through SchoolID.
        /// </summary>
        public int? Id { get; set; }
        public int? SchoolID { get; set; }
        public string CampusName { get; set; }
        public string CampusLocation { get; set; }
        public string CampusPrincipalNumber { get; set; }
        public string CampusFaxNumber { get; set; }
        public string CampusPhoneNumber { get; set; }
        public string CampusZipCode { get; set; }
        public string CampusSchoolCoding { get; set; }
        public string Email { get; set; }
        /// <summary>
        /// Counts, areas and asset values are held as strings, so they must be parsed before any
        /// arithmetic and may hold text that is not a number.
        /// </summary>
        public string ClassCount { get; set; }
        public string StudentCount { get; set; }
        public string TeacherCount { get; set; }
        public string Acreage { get; set; }
        public string HomePage { get; set; }
        public string FixedAsset { get; set; }
        public string SpecialtyName { get; set; }
        public string SportsSiteAcreage { get; set; }
    }

    public class Grade
    {
        public int? Id { get; set; }
        public int? SchoolID { get; set; }
        public string GradeName { get; set; }
        public string SchoolTypeName { get; set; }
    }

    /// <summary>班级</summary>
    public partial class Classe
    {
        public int? Id { get; set; }
        public int? GradeID { get; set; }
        /// <summary>所在学校：年级的 SchoolID</summary>
        public int? SchoolID { get; set; }
        public int? AcademicStartYear { get; set; }
        public string ClassName { get; set; }
        public string Gradename { get; set; }
        public string CreateDate { get; set; }
        public bool? CanUpgrated { get; set; }
        public bool? Enabled { get; set; }
        public int? StudentCount { get; set; }
        public int? NoneDividedCount { get; set; }
        public int? CanReDividedCount { get; set; }
    }
}

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>学生与班级的绑定；IsCurrent 为假的是历史记录</summary>
    public class StudentUserAndClassBindinfo
    {
        /// <summary>
        /// A student may have several bindings, and only rows with IsCurrent true are current.
        /// StudentInfo.ClassRefInfo counts them all, history included.
        /// </summary>
        public int? Id { get; set; }
        public int? StudentUserID { get; set; }
        public int? ClassID { get; set; }
        public bool? IsCurrent { get; set; }
    }
}
