/*
 * Row models for system-management lists: a log row, a backup row, the automatic backup setting
 * and an exam room. Logs and ExRoom are filled from entities through their constructors. ExRoom
 * also maps back to ClassRoom with ToEntity, so an edited room can return to the entity layer.
 */
using BELDARIO.Exam.Model.Entity;

namespace DataAdapter
{
    /// <summary>日志列表的一行</summary>
    public class Logs
    {
        public Logs() { }

        /// <summary>
        /// Reads Id and LogTime through .Value, so both must be set. The type field is never filled
        /// here and stays null.
        /// </summary>
        public Logs(Log log)
        {
            id = log.Id.Value;
            user = log.UserID;
            ip = log.ClientIP;
            this.log = log.LogInfo;
            // The year-first, 24-hour text with seconds sorts in time order even when compared as
            // plain strings.
            time = log.LogTime.Value.ToString("yyyy-MM-dd HH:mm:ss");
        }

        public int id { get; set; }
        public string user { get; set; }
        public string ip { get; set; }
        public string log { get; set; }
        public string time { get; set; }
        public string type { get; set; }
    }

    /// <summary>备份列表的一行</summary>
    public class Backup
    {
        public int id { get; set; }
        public string name { get; set; }
        public string time { get; set; }
        public string status { get; set; }
        public string remark { get; set; }
    }

    /// <summary>自动备份：每 interval 天在 time（HH:mm）备份一次</summary>
    public class AutoBackupSetting
    {
        public bool enable { get; set; }
        public int interval { get; set; }
        public string time { get; set; }
    }

    /// <summary>考场</summary>
    public class ExRoom
    {
        public int id { get; set; }
        public int schoolId { get; set; }
        public string name { get; set; }
        public string location { get; set; }
        public string admin { get; set; }
        public string email { get; set; }
        public string qq { get; set; }
        public string phone { get; set; }
        public short count { get; set; }

        public ExRoom() { }

        /// <summary>
        /// A null SchoolID or ComputerCount becomes 0 here, so ToEntity later writes 0 back rather
        /// than null.
        /// </summary>
        public ExRoom(ClassRoom room)
        {
            id = room.Id.Value;
            schoolId = room.SchoolID ?? 0;
            name = room.RoomName;
            location = room.Location;
            admin = room.Admin;
            email = room.Email;
            qq = room.QQ;
            phone = room.Phone;
            count = room.ComputerCount ?? 0;
        }

        /// <summary>
        /// Id is always copied, so a room built with the default id of 0 yields an entity whose Id
        /// is 0, not null.
        /// </summary>
        public ClassRoom ToEntity()
        {
            return new ClassRoom { Id = id, SchoolID = schoolId, RoomName = name, Location = location, Admin = admin, Email = email, QQ = qq, Phone = phone, ComputerCount = count };
        }
    }
}
