/*
 * Declares exam-centre enums for the login type, exam level, fees, package transfer state, the
 * audit of submissions and students, and the kinds of exam admins.
 */
using System.ComponentModel;

namespace BELDARIO.Exam.Enum
{
    /// <summary>考生登录考试的方式（客户端按数值提交）</summary>
    public enum Enum_LoginType
    {
        [Description("准考证号")] TestCardNum = 0,
        [Description("身份证号")] IDCard = 1,
    }

    /// <summary>考试的级别（客户端按数值提交）</summary>
    public enum Enum_Position
    {
        [Description("中心")] Center = 0,
        [Description("地区")] Area = 1,
    }

    /// <summary>考试是否收费（客户端按数值提交）</summary>
    public enum Enum_Currency
    {
        [Description("免费")] Free = 0,
        [Description("收费")] Charge = 1,
    }

    /// <summary>考试包的传输状态：考点（FileTrans 的 Uploading_*、Downloading_*）与代理送来的名称为同一状态的别名</summary>
    public enum Enum_TransState
    {
        /// <summary>
        /// Aliases share a number, so parsing any of 未传输, UnDownload or UnUpload gives 0. Turning 0
        /// back into text returns one of those names, and which one is not fixed.
        /// </summary>
        [Description("未传输")] 未传输 = 0, UnDownload = 0, UnUpload = 0,
        [Description("传输中")] 传输中 = 1, Downloading = 1, Uploading = 1, Downloading_Downloading = 1, Checking = 1, Uploading_Checking = 1, Downloading_Checking = 1,
        [Description("已传输")] 已传输 = 2, Donwloaded = 2, Uploaded = 2, Downloading_Completed = 2, Uploading_NotDownload = 2,
        [Description("异常")] 异常 = 3, Failed = 3, CheckFailed = 3, Uploading_Failed = 3, Uploading_Exception = 3, Downloading_Failed = 3, Downloading_Exception = 3,
        [Description("中止")] 中止 = 4, Pause = 4, Stop = 4, Uploading_Pause = 4, Downloading_Pause = 4,
        /// <summary>
        /// 等待传输 (5) is the only state with no alias.
        /// </summary>
        [Description("等待传输")] 等待传输 = 5,
    }

    /// <summary>机构上报的审核状态：Agreed 为已上报、待中心审核</summary>
    public enum Enum_SubmitState
    {
        /// <summary>
        /// The values start at 1, so a zero value matches no member.
        /// </summary>
        Agreed = 1,
        Passed = 2,
        Error = 3,
    }

    public enum Enum_StudentAudit
    {
        NotAudited = 0,
        Auditing = 1,
        Passed = 2,
        Rejected = 3,
    }

    /// <summary>考试中的管理员：考点管理员、考场管理员（监考）</summary>
    public enum Enum_AdminType
    {
        /// <summary>
        /// There is no zero member either; default(Enum_AdminType) has no name.
        /// </summary>
        EXAM_SCHOOL = 1,
        EXAM_ROOM = 2,
    }
}
