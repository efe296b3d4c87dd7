/*
 * Transfer objects for the centre's exam administration. They cover test-centres with their rooms
 * and computers, exam list rows, an exam's base settings, time slots and room sessions, per-school
 * binding counts, package state per room, per-student exam records, schedules, open windows, logs,
 * brief users and organisation submissions. All are property bags without logic. Dates and times
 * are carried as strings in whatever format their filler uses.
 */
using System.Collections.Generic;

namespace DataAdapter
{
    /// <summary>考点（Center.asmx 的考点列表行）</summary>
    public class ExSchool
    {
        public int id { get; set; }
        public string name { get; set; }
        public string account { get; set; }
        public string admin { get; set; }
        public string code { get; set; }
        public string password { get; set; }
        public int rooms { get; set; }
        /// <summary>
        /// binder is a list of untyped objects, so each element keeps whatever shape its producer
        /// gives it.
        /// </summary>
        public List<object> binder { get; set; }
        /// <summary>
        /// schoolId is nullable, so a test-centre row may have no linked school.
        /// </summary>
        public int? schoolId { get; set; }
        public int computersCount { get; set; }
    }

    public class ExStudent
    {
        public int id { get; set; }
        public string kaohao { get; set; }
        public string name { get; set; }
        public string uname { get; set; }
        public string pic { get; set; }
    }

    public class ExListItem
    {
        public int id { get; set; }
        public string name { get; set; }
        public string creator { get; set; }
        /// <summary>
        /// start and end are strings, so any comparison or sorting on them is textual unless parsed
        /// first.
        /// </summary>
        public string start { get; set; }
        public string end { get; set; }
        public string exType { get; set; }
        public string paperType { get; set; }
        public string status { get; set; }
        public int studentCount { get; set; }
        public bool showSetAdmin { get; set; }
    }

    public class ExBaseinfo
    {
        public int id { get; set; }
        public string name { get; set; }
        public bool registerIsOpen { get; set; }
        public bool randomArrange { get; set; }
        public bool disorder { get; set; }
        public string start { get; set; }
        public string end { get; set; }
        public int handin { get; set; }
        public int late { get; set; }
        public int length { get; set; }
        /// <summary>
        /// schemeType is a short while schemeId is a string, so the scheme's kind and its id are
        /// carried in different forms.
        /// </summary>
        public short schemeType { get; set; }
        public string schemeName { get; set; }
        public string schemeId { get; set; }
        public string description { get; set; }
        public string attachment { get; set; }
        public int arrange { get; set; }
        public int loginType { get; set; }
        public int position { get; set; }
        public int currency { get; set; }
    }

    public class ExTimeset
    {
        public int id { get; set; }
        public string date { get; set; }
        public string start { get; set; }
        public string end { get; set; }
        public string interval { get; set; }
    }

    /// <summary>考点（或学校）的一个场次：考场、时间段与考生数</summary>
    public class ExRoomset
    {
        public int id { get; set; }
        public string room { get; set; }
        public string start { get; set; }
        public string end { get; set; }
        public int count { get; set; }
    }

    /// <summary>学校的考生分配情况</summary>
    public class ExBindInfo
    {
        public int schoolId { get; set; }
        public string name { get; set; }
        public int total { get; set; }
        /// <summary>
        /// unbind is kept separately from total, and nothing here keeps it at or below total.
        /// </summary>
        public int unbind { get; set; }
    }

    /// <summary>考场的考试包</summary>
    public class ExamPackageList
    {
        public int id { get; set; }
        public int roomId { get; set; }
        public string room { get; set; }
        public string center { get; set; }
        public string fileName { get; set; }
        /// <summary>
        /// size is a long, like the package sizes elsewhere, so large files fit.
        /// </summary>
        public long size { get; set; }
        public string hashCode { get; set; }
        public string generate { get; set; }
        public string download { get; set; }
        public string upload { get; set; }
        public bool opened { get; set; }
    }

    /// <summary>考生的考试情况</summary>
    public class StudentExamInfo
    {
        public int id { get; set; }
        public int userId { get; set; }
        public string name { get; set; }
        public string testCardNum { get; set; }
        /// <summary>
        /// center and room are carried as names, not ids.
        /// </summary>
        public string center { get; set; }
        public string room { get; set; }
        public string start { get; set; }
        public string handIn { get; set; }
        public bool absent { get; set; }
        public bool cheat { get; set; }
    }

    public class ExSchedule
    {
        public int id { get; set; }
        public int count { get; set; }
        public string date { get; set; }
        public string start { get; set; }
        public string end { get; set; }
        public string room { get; set; }
    }

    public class OpenTime
    {
        public string startTime { get; set; }
        public string endTime { get; set; }
        public bool isOpen { get; set; }
    }

    public class ExamLog
    {
        public string time { get; set; }
        public string content { get; set; }
        public string type { get; set; }
    }

    public class UserBrief
    {
        /// <summary>
        /// Unlike the other types here, UserBrief uses Pascal-case property names.
        /// </summary>
        public int Id { get; set; }
        public string Name { get; set; }
        public bool Disabled { get; set; }
    }

    public class OrgSubmit
    {
        public int id { get; set; }
        public int orgId { get; set; }
        public string orgName { get; set; }
        public int studentsCount { get; set; }
        public bool payed { get; set; }
        /// <summary>
        /// passed is an int, unlike the payed flag, so it holds a number rather than yes or no.
        /// </summary>
        public int passed { get; set; }
        /// <summary>
        /// importState is free text, reported alongside the numeric importedCount.
        /// </summary>
        public string importState { get; set; }
        public int importedCount { get; set; }
    }
}
