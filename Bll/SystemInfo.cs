/*
 * Reports the program version and exam mode. Version is parsed from app settings on every access.
 * Exam mode and the central server address prefer values stored in the system settings and fall
 * back to the config file. Many enum members share a number, so equality matches any alias of the
 * same value.
 */
using System.Configuration;

namespace BELDARIO.Exam.BLL
{
    /// <summary>
    /// 程序运行的版本与考试模式，读自配置 SystemInfo.Version、SystemInfo.SchoolMode、CenterServerIPAddress；
    /// 考试模式与中心地址在切换后（SystemBiz.ChangeMode）读自系统设置
    /// </summary>
    public static class SystemInfo
    {
        /// <summary>
        /// Members without a value continue from the previous one. Standard and Basic both equal
        /// InternatedUnregistered, 3, and Community follows beldario = 7, so it is 8.
        /// </summary>
        public enum VersionType
        {
            普通,
            重庆,
            InternatedRegistered,
            InternatedUnregistered,
            School,
            SchoolVersion = School,
            SchoolEdition = School,
            Standard = InternatedUnregistered,
            Basic = InternatedUnregistered,
            Registered = InternatedRegistered,
            Company = 6,
            Center = 7,
            // 统计图：一所学校（折线图）与多校的中心（正态分布图）
            small = School,
            dzjy = School,
            big = Center,
            beldario = Center,
            Community,
            NetWork,
            Professional,
            General,
            Commercial,
            专用版,
            Management,
            Teacher,
        }

        /// <summary>
        /// None and School equal 本校考试, 0, and Child equals 级联考试服务器, which is 外校异地考试, 1; Parent
        /// restarts explicit numbering at 6.
        /// </summary>
        public enum SchoolExamMode
        {
            本校考试,
            School = 本校考试,
            外校异地考试,
            级联考试服务器 = 外校异地考试,
            外校联合考试,
            Correcting,
            Invigilating,
            None = 本校考试,
            Child = 级联考试服务器,
            Parent = 6,
            AutoCheck = 7,
            ConformityCheat = 8,
            EachAndGlobal = 9,
            EachAndEach = 10,
            Content = 11,
        }

        public static VersionType Version
        {
            // Enum.Parse accepts any member name or a numeric string. A missing key or an unknown
            // name throws on every read.
            get { return (VersionType)System.Enum.Parse(typeof(VersionType), ConfigurationManager.AppSettings["SystemInfo.Version"]); }
        }

        public static SchoolExamMode SchoolMode
        {
            get
            {
                // A stored number takes precedence. "1" maps to 外校异地考试, the same value as 级联考试服务器,
                // and a number outside the enum still casts without error.
                var stored = SystemSettingsBLL.GetVolatileValue(SystemSettingsBLL.Enum_Key.ExamMode, true);
                if (stored != null) return (SchoolExamMode)int.Parse(stored);
                return (SchoolExamMode)System.Enum.Parse(typeof(SchoolExamMode), ConfigurationManager.AppSettings["SystemInfo.SchoolMode"]);
            }
            // Writes the same setting that SystemBiz.ChangeMode writes.
            set { SystemSettingsBLL.SetValue(SystemSettingsBLL.Enum_Key.ExamMode, ((int)value).ToString()); }
        }

        /// <summary>中心服务器 CenterService.asmx 的地址：切换模式时记下的 ServerIP、ServerPort，否则为配置的地址</summary>
        public static string CenterServerIPAddress
        {
            get
            {
                var ip = SystemSettingsBLL.GetVolatileValue(SystemSettingsBLL.Enum_Key.ServerIP, true);
                if (ip == null) return ConfigurationManager.AppSettings["CenterServerIPAddress"];
                return "http://" + ip + ":" + SystemSettingsBLL.GetVolatileValue(SystemSettingsBLL.Enum_Key.ServerPort, true) + "/centerService.asmx";
            }
        }
    }
}
