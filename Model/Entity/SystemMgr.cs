/*
 * Holds system records: log entries tied to an operation, notices, allowed IP rules and the exam
 * rooms of each site.
 */
using System;
using BELDARIO.Exam.Enum;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>系统日志</summary>
    public class Log
    {
        public int? Id { get; set; }
        /// <summary>
        /// This UserID is a string, unlike the int UserID fields elsewhere.
        /// </summary>
        public string UserID { get; set; }
        public string ClientIP { get; set; }
        public string LogInfo { get; set; }
        public DateTime? LogTime { get; set; }
        /// <summary>
        /// Stores an Enum_AllOperaion value, for example 40 for 创建考试.
        /// </summary>
        public Enum_AllOperaion? Operation { get; set; }
    }

    /// <summary>公告：Label 为 0 的是最新的一条；TopTime 为置顶的时间</summary>
    public class Notice
    {
        public int? Id { get; set; }
        public string Title { get; set; }
        public string Content { get; set; }
        public DateTime? CreateTime { get; set; }
        public int? Label { get; set; }
        public DateTime? TopTime { get; set; }
    }

    /// <summary>允许的IP（一行一条规则）</summary>
    public class CustomIpBase
    {
        public int? Id { get; set; }
        public string IP { get; set; }
    }

    /// <summary>考点（SchoolID）的考场</summary>
    public class ClassRoom
    {
        public int? Id { get; set; }
        public int? SchoolID { get; set; }
        public string RoomName { get; set; }
        public string Location { get; set; }
        public string Admin { get; set; }
        public string Email { get; set; }
        public string QQ { get; set; }
        public string Phone { get; set; }
        /// <summary>
        /// A short, so it holds at most 32767.
        /// </summary>
        public short? ComputerCount { get; set; }
    }
}
