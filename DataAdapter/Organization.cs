/*
 * Organisation data carriers. A base type holds id and name and is extended by a unit record
 * (OrganizationInfo) and a school record (SchoolInfo). Branches, grades, departments, classes and
 * an area path stand on their own. All only carry values, with a mix of lower-case and Pascal-case
 * property names.
 */
namespace DataAdapter
{
    /// <summary>
    /// OrganizationInfo and SchoolInfo are siblings. Code handling both can rely only on the id and
    /// name declared here.
    /// </summary>
    public class Organization
    {
        public int id { get; set; }
        public string name { get; set; }
    }

    /// <summary>单位</summary>
    public class OrganizationInfo : Organization
    {
        public string area { get; set; }
        public string boss { get; set; }
        public string department { get; set; }
        public string address { get; set; }
        public string ename { get; set; }
        public string simpleName { get; set; }
        public int orgLevel { get; set; }
        public int orgType { get; set; }
        public string adminArea { get; set; }
        public string address_zipCode { get; set; }
        public string Introduction { get; set; }
        public string Location { get; set; }
        public string HomePage { get; set; }
        /// <summary>
        /// SchoolInfo spells this GrNO while this type uses GrNo. Property names are
        /// case-sensitive, so mapping code must use each name exactly as written.
        /// </summary>
        public string GrNo { get; set; }
        public string SchoolNo { get; set; }
        public string PrincipalName { get; set; }
        public string Phone { get; set; }
        public string fax { get; set; }
        public string email { get; set; }
    }

    public class SchoolInfo : Organization
    {
        public string area { get; set; }
        public string boss { get; set; }
        public string department { get; set; }
        public string code { get; set; }
        public string address { get; set; }
        public int teachType { get; set; }
        public string telephone { get; set; }
        public string url { get; set; }
        public string email { get; set; }
        public string GrNO { get; set; }
        public string SchoolNo { get; set; }
    }

    /// <summary>校区</summary>
    public class SchoolBranch
    {
        public int id { get; set; }
        /// <summary>
        /// schoolId is nullable, so a branch may have no parent school set.
        /// </summary>
        public int? schoolId { get; set; }
        public string name { get; set; }
        public string address { get; set; }
        public string boss { get; set; }
        public string fax { get; set; }
        public string telephone { get; set; }
        public string zipcode { get; set; }
        public string CampusSchoolCoding { get; set; }
        public string Email { get; set; }
        /// <summary>
        /// The counts, the areas and FixedAsset are strings, not numbers, so any arithmetic on them
        /// needs parsing first.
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

    public class GradeInfo
    {
        public int id { get; set; }
        /// <summary>
        /// schoolId is a plain int here, unlike the nullable one on SchoolBranch.
        /// </summary>
        public int schoolId { get; set; }
        public string name { get; set; }
        public string SchoolTypeName { get; set; }
    }

    public class DepartmentInfo
    {
        /// <summary>
        /// DepartmentInfo carries only an id.
        /// </summary>
        public int id { get; set; }
    }

    public class ClassInfo
    {
        public int id { get; set; }
        /// <summary>
        /// grade is numeric while gradeName carries the text, so the two are filled separately.
        /// </summary>
        public int grade { get; set; }
        public string name { get; set; }
        public string code { get; set; }
        public string boss { get; set; }
        public string gradeName { get; set; }
        public string monitor { get; set; }
        public string year { get; set; }
    }

    public class AreaPath
    {
        /// <summary>
        /// path and pathtext carry a path together with its text form, as KpNode does.
        /// </summary>
        public string path { get; set; }
        public string pathtext { get; set; }
    }
}
