using System;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>数据库备份记录</summary>
    public class DBBackUp
    {
        public int? Id { get; set; }
        public string Name { get; set; }
        public DateTime? Time { get; set; }
        public string Status { get; set; }
        public string Remark { get; set; }
    }

    /// <summary>自动备份设置：每 Interval 天在 Time（HH:mm）之后备份一次</summary>
    public class DBBackUpSetting
    {
        public int? Id { get; set; }
        public bool? Enable { get; set; }
        public int? Interval { get; set; }
        public string Time { get; set; }
    }
}
