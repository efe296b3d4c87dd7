/*
 * Query condition objects, one per entity, read by EntityDAL.Where through reflection, where each
 * non-null property becomes one SQL condition joined with AND. A suffix picks the operator and is
 * stripped, and the rest of the name is matched case-insensitively to a column of the queried
 * entity. A name with no matching column throws ArgumentException before any SQL runs. Partial
 * classes spread one filter's properties over several files, and all of them are read together.
 */
using BELDARIO.Exam.Enum;

namespace BELDARIO.Exam.Model.Filter
{
    // 属性名带运算符后缀：无后缀为等于，_NE 不等于，_MM 包含；值为 null 的不参与过滤

    public class Filter_UserInfo
    {
        /// <summary>
        /// _MM values are wrapped as %value% and compared against the column cast to text, so a
        /// search for "li" matches any name that contains li.
        /// </summary>
        public string UserName_MM { get; set; }
        public string RealName_MM { get; set; }
        /// <summary>
        /// _NE becomes IS DISTINCT FROM, so rows whose UserName is NULL also pass.
        /// </summary>
        public string UserName_NE { get; set; }
        public Enum_UserType? Type { get; set; }
        public int? Group_ID { get; set; }
        /// <summary>
        /// true yields IS NULL and false yields IS NOT NULL on Group_ID; no parameter is bound.
        /// </summary>
        public bool? Group_ID_IsNull { get; set; }
        /// <summary>不在其中的用户（按Id）</summary>
        public System.Collections.Generic.List<int> Ids_NE { get; set; }
    }

    public partial class Filter_StudentUsers
    {
        public string PersonNumber { get; set; }
        public string RealName_MM { get; set; }
        public string UserName_MM { get; set; }
        public int? ClassID_Cur { get; set; }
        /// <summary>
        /// Enum values are sent as their integer codes by DBHelper.ToDb, so the column must hold
        /// the number.
        /// </summary>
        public Enum_ActiveFlag? Active_Flag { get; set; }
        public Enum_ChangeFlag? ChangeFlag { get; set; }
    }

    public partial class Filter_TeacherUsers
    {
        public string UserName { get; set; }
        public string UserName_MM { get; set; }
        public string RealName_MM { get; set; }
        public string UserName_NE { get; set; }
        public int? Group_ID { get; set; }
        public Enum_ActiveFlag? Active_Flag { get; set; }
    }

    public class Filter_RoleInfos
    {
    }

    public partial class Filter_ComGroup
    {
        public string AreaCode { get; set; }
        public string Name_MM { get; set; }
        public int? Parent_ID { get; set; }
        public Enum_GroupFlags? Group_Flag { get; set; }
        /// <summary>
        /// A list with no suffix becomes an = ANY(array) test that matches rows whose column equals
        /// any listed value; an empty list matches no rows.
        /// </summary>
        public System.Collections.Generic.List<int> Ids { get; set; }
    }

    public partial class Filter_School
    {
        public int? ID { get; set; }
    }

    public class Filter_ComCampusBaseInfo
    {
        public int? SchoolID { get; set; }
    }

    public class Filter_Grade
    {
        public int? SchoolID { get; set; }
    }

    public class Filter_Class
    {
        public int? AcademicStartYear { get; set; }
        public int? GradeID { get; set; }
        public int? GradeCode { get; set; }
        public int? SchoolID { get; set; }
        public System.Collections.Generic.List<int> IDs { get; set; }
    }

    public class Filter_StudentUserAndClassBindinfo_View
    {
        public string RealName_MM { get; set; }
        public string PersonNumber_MM { get; set; }
    }
}

namespace BELDARIO.Exam.Model.Filter
{
    public class Filter_Log
    {
        public string LogInfo_MM { get; set; }
        public string ClientIP_MM { get; set; }
        public string UserID_MM { get; set; }
        public Enum_AllOperaion? Operation { get; set; }
    }

    public class Filter_ClassRoom
    {
        public int? SchoolID { get; set; }
    }

    public class Filter_Problem
    {
        /// <summary>知识点Id（含下级），0 为全部</summary>
        public int KpId { get; set; }
        public int? ProblemType { get; set; }
        public Enum_HardDegree? Difficulty { get; set; }
        public string ProblemKeywords { get; set; }
        public System.Collections.Generic.List<int> ProblemIds { get; set; }
    }

    public class Filter_Paper
    {
        public string TitleKeyWords { get; set; }
        public string Author { get; set; }
        public Framework.Model.Range<System.DateTime> CreateTimeRange { get; set; }
        public int? Id { get; set; }
        public Enum_UniPaperType? PaperType { get; set; }
        public Enum_State? State { get; set; }
    }

    public class Filter_PaperParam
    {
        public Enum_State? State { get; set; }
        public Enum_PaperParamType? ParamType { get; set; }
        public string SolutionNameKeyWords { get; set; }
    }

    public partial class Filter_Exam
    {
        public Enum_ExamState? ExamState { get; set; }
        public string ExamNameLike { get; set; }
        public Enum_ExamMode? ExamMode { get; set; }
        public Enum_PaperType? PaperType { get; set; }
        public Enum_State? State { get; set; }
        /// <summary>
        /// No suffix, so this is an exact equality on the timestamp.
        /// </summary>
        public System.DateTime? ExamEndTime { get; set; }
        /// <summary>
        /// DBHelper.ToDb turns this list of enums into an int array, so the IN test compares
        /// against the stored integer codes.
        /// </summary>
        public System.Collections.Generic.List<Enum_ExamState> ExamStates { get; set; }
    }

    public class Filter_ExamSession
    {
        public System.Collections.Generic.List<int> Ids { get; set; }
    }

    public partial class Filter_ExamStudent
    {
        public int? ExamID { get; set; }
        public int? SchoolID { get; set; }
    }

    public class Filter_BigAdmin
    {
        public Enum_AdminType? AdminType { get; set; }
        public int? ExamID { get; set; }
    }

    public class Filter_ExamIdentityUserBindInfos
    {
        public int? ExamID { get; set; }
    }
}
