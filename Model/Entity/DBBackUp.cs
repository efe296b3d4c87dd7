/*
 * One database backup record with its name, time, state and remarks; the Backup list row carries
 * the same four facts as text.
 */
using System;
using BELDARIO.Exam.Enum;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>数据库备份记录</summary>
    public class DBBackUp
    {
        public int? Id { get; set; }
        public string Name { get; set; }
        public DateTime? BackUpTime { get; set; }
        public Enum_BackUpState? BackUpState { get; set; }
        public string Remarks { get; set; }
    }
}
