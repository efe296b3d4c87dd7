/*
 * Extends the exam entities for centrally run exams and holds the tables that plan them: exam
 * centers, their rooms, session times, registration, fees and package transfer state. Partial
 * classes here add fields to Exams, UniPaper, ExamCenter, ExamRoom, ExamStudent, ExamSession,
 * AnswerSheet and Package, whose other declarations sit beside them in the model. A second
 * namespace holds BigExam, a view that nests centers with their schools and rooms. The usings at
 * the top serve both namespaces.
 */
using System;
using System.Collections.Generic;
using BELDARIO.Exam.Enum;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>中心考试（大考）的基本信息与考试包上传下载时段</summary>
    public partial class Exams
    {
        public bool? RandomArrange { get; set; }
        public string SolutionName { get; set; }
        public string DescriptionFileName { get; set; }
        public Enum_LoginType? LoginType { get; set; }
        public Enum_Position? Position { get; set; }
        public Enum_Currency? Currency { get; set; }
        /// <summary>
        /// These four times bound two windows: one for downloading the exam package and one for
        /// uploading the result package. Each window runs from its Open time to its Close time.
        /// </summary>
        public DateTime? PackageDownloadOpenTime { get; set; }
        public DateTime? PackageDownloadCloseTime { get; set; }
        public DateTime? PackageUploadOpenTime { get; set; }
        public DateTime? PackageUploadCloseTime { get; set; }
    }

    public partial class UniPaper
    {
        /// <summary>PapersCollection 中各试卷的名称（不存库）</summary>
        public List<string> PaperNames { get; set; }
    }

    /// <summary>考点：考试中作为考点的学校</summary>
    public partial class ExamCenter
    {
        /// <summary>
        /// Ties a school to an exam as a center; the class's Id and Name come from its other
        /// declaration.
        /// </summary>
        public int? ExamID { get; set; }
        public int? SchoolID { get; set; }
        public string Code { get; set; }
        public string AreaCode { get; set; }
    }

    /// <summary>考点的考场（取自学校的机房）</summary>
    public partial class ExamRoom
    {
        public int? ExamCenterID { get; set; }
        public int? ClassRoomID { get; set; }
        public int? ComputerCount { get; set; }
        public bool? Opened { get; set; }
        public string MachineCode { get; set; }
    }

    /// <summary>考生所在学校与编排到的考点、考场、场次</summary>
    public partial class ExamStudent
    {
        /// <summary>
        /// ExamCenterID, ExamRoomID and ExamSessionID record the arrangement in a nesting: a
        /// session belongs to a room through ExamSession.ExamRoomID, and a room belongs to a center
        /// through ExamRoom.ExamCenterID.
        /// </summary>
        public int? SchoolID { get; set; }
        public int? ExamCenterID { get; set; }
        public int? ExamRoomID { get; set; }
        public int? ExamSessionID { get; set; }
        public string Email { get; set; }
    }

    /// <summary>场次：考场在某个时间段的一场考试</summary>
    public partial class ExamSession
    {
        /// <summary>
        /// SessionTimeID links the session to one SessionTime window, so every room sharing that
        /// window runs in the same time slot.
        /// </summary>
        public int? ExamRoomID { get; set; }
        public int? SessionTimeID { get; set; }
    }

    public partial class AnswerSheet
    {
        public bool? SubPassed { get; set; }
    }

    public partial class Package
    {
        public int? ExamID { get; set; }
        public string ExamPackageName { get; set; }
        /// <summary>
        /// A hash name and a size are kept for both the exam package and the result package.
        /// DownloadState and UploadState track the two directions separately.
        /// </summary>
        public string ExamPackageHashCode { get; set; }
        public long? ExamPackageSize { get; set; }
        public Enum_TransState? DownloadState { get; set; }
        public Enum_TransState? UploadState { get; set; }
        public string ExamResultPackageName { get; set; }
        public string ExamResultPackageHashCode { get; set; }
        public long? ResultPackageSize { get; set; }
        public bool? Imported { get; set; }
    }

    /// <summary>考试的场次时间段</summary>
    public class SessionTime
    {
        public int? Id { get; set; }
        public int? ExamID { get; set; }
        public DateTime? StartTime { get; set; }
        public DateTime? EndTime { get; set; }
    }

    /// <summary>考试的报名设置</summary>
    public partial class ExamRegisterConfig
    {
        public int? Id { get; set; }
        public int? ExamID { get; set; }
        public bool? RegisterIsOpen { get; set; }
    }

    /// <summary>学校的考生分到考点的人数</summary>
    public class ExamCenterBind
    {
        /// <summary>
        /// Holds one row per exam, school and center, giving how many of the school's students go
        /// to that center.
        /// </summary>
        public int? Id { get; set; }
        public int? ExamID { get; set; }
        public int? ExamCenterID { get; set; }
        public int? SchoolID { get; set; }
        public int? StudentsCount { get; set; }
    }

    /// <summary>机构的报名上报</summary>
    public class OrgSubmitInfo
    {
        public int? Id { get; set; }
        public int? ExamID { get; set; }
        public int? OrgId { get; set; }
        public Enum_SubmitState? CenterAudit { get; set; }
        public Enum_SubmitState? SubmitState { get; set; }
    }

    /// <summary>机构报到考点的人数</summary>
    public class RegisterExamCenterBind
    {
        public int? Id { get; set; }
        public int? ExamID { get; set; }
        /// <summary>单位（ComGroup）</summary>
        public int? SchoolId { get; set; }
        /// <summary>考点（ExamCenter 类的 ComGroup）</summary>
        public int? ExamCenterId { get; set; }
        public int? StudentsCount { get; set; }
        /// <summary>
        /// SessionTimeId also fixes which session time those students take.
        /// </summary>
        public int? SessionTimeId { get; set; }
    }

    /// <summary>考试费：未缴费的考生</summary>
    public class ExamFees
    {
        public int? Id { get; set; }
        public int? ExamID { get; set; }
        public int? OrgId { get; set; }
        public string StudentNum { get; set; }
        public string RealName { get; set; }
        public bool? Payed { get; set; }
    }

    /// <summary>单位的报名人员</summary>
    public class Register
    {
        public int? Id { get; set; }
        public int? ExamId { get; set; }
        /// <summary>单位代码（ComGroup.Code）</summary>
        public string OrgCode { get; set; }
        public string Name { get; set; }
        public Enum_Sex? Sex { get; set; }
        public string IDCard { get; set; }
        public string Phone { get; set; }
        public string QQ { get; set; }
        public string Email { get; set; }
        /// <summary>照片 ~/Register/{ExamId}/{Image}，即 {IDCard}.jpg</summary>
        public string Image { get; set; }
        public Enum_StudentAudit? AuditState { get; set; }
    }

    /// <summary>学校报名考生的审核</summary>
    public class OrgStudentsAudit
    {
        public int? Id { get; set; }
        public int? ExamID { get; set; }
        public int? SchoolId { get; set; }
        public Enum_StudentAudit? AuditState { get; set; }
    }
}

namespace BELDARIO.Exam.Model.BizModel
{
    /// <summary>中心考试及其考点、考点绑定的学校与考场</summary>
    public class BigExam
    {
        public string ExamName { get; set; }
        public DateTime? ExamStartTime { get; set; }
        public DateTime? ExamEndTime { get; set; }
        public Enum_PaperType? PaperType { get; set; }
        public Enum_ExamState? ExamState { get; set; }
        public int? StudentCount { get; set; }
        public int? ExamTime { get; set; }
        public Enum_ArrangeMentMode? ArrangeMentMode { get; set; }
        /// <summary>
        /// Within BigExam, ExamCenter names the nested class below, not the entity of the same
        /// name.
        /// </summary>
        public List<ExamCenter> ExamCenters { get; set; }

        public class ExamCenter
        {
            public int ID { get; set; }
            public string Code { get; set; }
            public string Name { get; set; }
            /// <summary>
            /// ExamCenterSchoolID is the school serving as the center. ExamSchools lists the
            /// schools whose students are sent there, with their counts.
            /// </summary>
            public int? ExamCenterSchoolID { get; set; }
            public List<ExamSchool> ExamSchools { get; set; }
            /// <summary>
            /// Entity.ExamRoom is qualified because this namespace does not import the entity
            /// namespace; the rooms are the entity rows themselves.
            /// </summary>
            public List<Entity.ExamRoom> ExamRooms { get; set; }
        }

        public class ExamSchool
        {
            public int SchoolID { get; set; }
            public string SchoolName { get; set; }
            public int StudentsCount { get; set; }
        }
    }
}
