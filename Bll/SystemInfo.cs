using System.Configuration;

namespace BELDARIO.Exam.BLL
{
    /// <summary>
    /// 程序运行的版本与考试模式，读自配置 SystemInfo.Version、SystemInfo.SchoolMode、CenterServerIPAddress
    /// </summary>
    public static class SystemInfo
    {
        public enum VersionType
        {
            普通,
            重庆,
            InternatedRegistered,
            InternatedUnregistered,
            Standard = InternatedUnregistered,
            Basic = InternatedUnregistered,
            Registered = InternatedRegistered,
            SchoolEdition = 4,
        }

        public enum SchoolExamMode
        {
            本校考试,
            外校异地考试,
            外校联合考试,
            Correcting,
            Invigilating,
            None = 本校考试,
            Child = 5,
            Parent = 6,
            AutoCheck = 7,
            ConformityCheat = 8,
            EachAndGlobal = 9,
            EachAndEach = 10,
        }

        public static VersionType Version
        {
            get { return (VersionType)System.Enum.Parse(typeof(VersionType), ConfigurationManager.AppSettings["SystemInfo.Version"]); }
        }

        public static SchoolExamMode SchoolMode
        {
            get { return (SchoolExamMode)System.Enum.Parse(typeof(SchoolExamMode), ConfigurationManager.AppSettings["SystemInfo.SchoolMode"]); }
        }

        /// <summary>中心服务器 CenterService.asmx 的地址</summary>
        public static string CenterServerIPAddress
        {
            get { return ConfigurationManager.AppSettings["CenterServerIPAddress"]; }
        }
    }
}
