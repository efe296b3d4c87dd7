using System.Collections.Generic;

namespace DataAdapter
{
    /// <summary>中心给考点的考试信息：考点管理员可下载考试包的考场</summary>
    public class SchoolviewExamcenter
    {
        public int examId { get; set; }
        public string examName { get; set; }
        public List<SchoolviewRoom> rooms { get; set; } = new List<SchoolviewRoom>();
    }

    public class SchoolviewRoom
    {
        public int id { get; set; }
        public string name { get; set; }
        public int? examCenterId { get; set; }
        public string packageName { get; set; }
        public long size { get; set; }
        public string hashCode { get; set; }
        public bool opened { get; set; }
    }
}
