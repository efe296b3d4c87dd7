/*
 * Data carriers for the exam packages offered to a test-centre: an exam with its rooms, each
 * room's package name, size, hash and opened state. They also hold the progress of package
 * download, upload and generation, and a simple result and message pair for pages.
 */
using System.Collections.Generic;

namespace DataAdapter
{
    /// <summary>中心给考点的考试信息：考点管理员可下载考试包的考场</summary>
    public class SchoolviewExamcenter
    {
        public int examId { get; set; }
        public string examName { get; set; }
        /// <summary>
        /// rooms starts as an empty list, so it is non-null unless explicitly set to null.
        /// </summary>
        public List<SchoolviewRoom> rooms { get; set; } = new List<SchoolviewRoom>();
    }

    public class SchoolviewRoom
    {
        public int id { get; set; }
        public string name { get; set; }
        /// <summary>
        /// examCenterId is nullable, so a room may carry no centre id.
        /// </summary>
        public int? examCenterId { get; set; }
        public string packageName { get; set; }
        /// <summary>
        /// size is a long, so packages larger than int.MaxValue bytes fit.
        /// </summary>
        public long size { get; set; }
        public string hashCode { get; set; }
        public bool opened { get; set; }
    }
}

namespace DataAdapter
{
    /// <summary>考点页上考试包、结果包的状态与进度</summary>
    public class PackageState
    {
        /// <summary>
        /// percentage is text while speed, leftTime and size are numbers. The download, upload and
        /// generate states are also kept as text.
        /// </summary>
        public string percentage { get; set; }
        public double speed { get; set; }
        public long leftTime { get; set; }
        public int bufferSize { get; set; }
        public string fileName { get; set; }
        public long size { get; set; }
        public string download { get; set; }
        public string upload { get; set; }
        public string generate { get; set; }
        public string msg { get; set; }
    }

    public class DataToPage
    {
        public bool result { get; set; }
        public string message { get; set; }
    }
}
