/*
 * View models for exams as seen by examinees and invigilators. ExSession is built from an
 * ExamSession entity, while the other types are filled field by field elsewhere. The types cover
 * candidate and exam info for the client, problem types and problems, and an invigilation snapshot
 * with per-student rows.
 */
using System;
using System.Collections.Generic;
using BELDARIO.Exam.Model.Entity;

namespace DataAdapter
{
    /// <summary>考试场次（考生的考试列表、监考的场次列表）</summary>
    public class ExSession
    {
        public int id { get; set; }
        public int examId { get; set; }
        public string start { get; set; }
        public string end { get; set; }
        /// <summary>场次已结束</summary>
        public bool over { get; set; }
        /// <summary>
        /// type, isAdmin, count and classes are not set by the constructor and keep their defaults
        /// until assigned.
        /// </summary>
        public string type { get; set; }
        public bool isAdmin { get; set; }
        public int count { get; set; }
        public object classes { get; set; }

        public ExSession(ExamSession es)
        {
            // es.Id must have a value or Value throws. A missing ExamId becomes 0.
            id = es.Id.Value;
            examId = es.ExamId.GetValueOrDefault();
            // The pattern gives year-month-day and a 24-hour time to the minute. A missing time
            // becomes an empty string.
            start = es.StartTime.HasValue ? es.StartTime.Value.ToString("yyyy-MM-dd HH:mm") : "";
            end = es.EndTime.HasValue ? es.EndTime.Value.ToString("yyyy-MM-dd HH:mm") : "";
            // over is computed against local DateTime.Now at construction and is not refreshed
            // later. A session with no end time is never over.
            over = es.EndTime.HasValue && es.EndTime.Value < DateTime.Now;
        }
    }

    /// <summary>考生端显示的考生与考试信息</summary>
    public class ExClientInfo
    {
        public string studentName { get; set; }
        public string studentId { get; set; }
        public string studentFrom { get; set; }
        public string studentSex { get; set; }
        public string exDesc { get; set; }
        public string exName { get; set; }
        public int exType { get; set; }
        public int totalTime { get; set; }
        public int minTime { get; set; }
        /// <summary>距开考的秒数</summary>
        public int wait { get; set; }
        public bool isCenterMode { get; set; }
    }

    public class ExProbType
    {
        public string name { get; set; }
        public int count { get; set; }
        public int id { get; set; }
        public int score { get; set; }
    }

    public class ExProblem
    {
        public string content { get; set; }
        public int type { get; set; }
        public int count { get; set; }
        /// <summary>
        /// answer is an array, so one problem can carry several answer strings.
        /// </summary>
        public string[] answer { get; set; }
        public object[] attach { get; set; }
    }

    /// <summary>监考：一个场次的考生与进度</summary>
    public class EsWatcher
    {
        public List<EsStudent> students { get; set; }
        public int examed { get; set; }
        public int handed { get; set; }
        public int left { get; set; }
        /// <summary>
        /// count is a string here, unlike the integer progress counters above it.
        /// </summary>
        public string count { get; set; }
        public string exstart { get; set; }
        public string exend { get; set; }
    }

    public class EsStudent
    {
        public int count { get; set; }
        public int id { get; set; }
        public int asid { get; set; }
        public int delay { get; set; }
        /// <summary>
        /// sex is a number and sexString its text form. The two are set separately, and nothing
        /// keeps them in step.
        /// </summary>
        public int sex { get; set; }
        public int index { get; set; }
        public string name { get; set; }
        public string status { get; set; }
        public string start { get; set; }
        public string end { get; set; }
        public string sn { get; set; }
        public string ip { get; set; }
        public string paper { get; set; }
        public string sexString { get; set; }
        public string schoolName { get; set; }
        public string className { get; set; }
        public bool online { get; set; }
        public bool cheat { get; set; }
        public bool isManualHandin { get; set; }
    }
}
