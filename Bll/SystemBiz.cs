/*
 * Controls start-up and the environment. InitDBConn points the data layer at the exam database,
 * creates a table for every public concrete entity class with an Id, then seeds defaults.
 * SetUsingDB either does that or just swaps the connection string. Seeding inserts each item only
 * when a count shows it is absent, so running it on every start keeps existing data. Exam mode and
 * the central server address are stored as system settings, which SystemInfo reads back.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using BELDARIO.Exam.DAL;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model.Entity;

namespace BELDARIO.Exam.BLL
{
    public static class SystemBiz
    {
        /// <summary>
        /// 读取连接串 LocalDB，按实体类建表并写入种子数据
        /// </summary>
        public static void InitDBConn()
        {
            // Must run before EnsureTable and Seed, since every EntityDAL below goes through
            // DBHelper.
            DBHelper.ConnectionString = ConfigurationManager.ConnectionStrings["LocalDB"].ConnectionString;
            // Entity types are found by reflection: classes in UserInfo's namespace that are
            // public, non-abstract, not open generics and have an Id property. Any new class
            // meeting these rules gets a table automatically.
            foreach (var type in typeof(UserInfo).Assembly.GetTypes().Where(t => t.Namespace == typeof(UserInfo).Namespace
                && t.IsClass && t.IsPublic && !t.IsAbstract && !t.IsGenericTypeDefinition && t.GetProperty("Id") != null))
                DBHelper.EnsureTable(type);
            Seed();
        }

        /// <summary>程序所用的库：history 为历史库（连接串 HistoryDB），否则为考试库 LocalDB；init 时建表与种子</summary>
        public static void SetUsingDB(bool history, bool init)
        {
            // Only the exam database with init set creates tables and seeds. The history database
            // is never seeded, and with init false only the connection string changes.
            if (!history && init) InitDBConn();
            else DBHelper.ConnectionString = ConfigurationManager.ConnectionStrings[history ? "HistoryDB" : "LocalDB"].ConnectionString;
        }

        /// <summary>内置的 admin 账户（密码 123456）与题型；标准版新装时的本校（学校 Id 1）</summary>
        private static void Seed()
        {
            var users = new EntityDAL<UserInfo>();
            // The check is by user name, so an admin account is created whenever no user named
            // admin exists.
            if (users.Count(new { UserName = "admin" }) == 0)
                users.Create(new UserInfo { UserName = "admin", RealName = "系统管理员", Password = Security.MD5.Encrypt("123456"), Type = Enum_UserType.教师管理员, Active_Flag = Enum_ActiveFlag.正常 });

            var settings = new EntityDAL<SystemSetting>();
            if (settings.Count(new { Name = "ProductName" }) == 0)
                settings.Create(new SystemSetting { Name = "ProductName", Value = "考试管理系统" });
            // Each default setting is added only when missing, so values already changed are kept.
            foreach (var d in SystemSettingsBLL.Defaults)
                if (settings.Count(new { Name = d.Key.ToString() }) == 0)
                    settings.Create(new SystemSetting { Name = d.Key.ToString(), Value = d.Value });

            var roles = new EntityDAL<RoleInfos>();
            // Runs only when no built-in role exists. Distinct is needed because several operation
            // names can share one value. The role is bound to admin with range 0.
            if (roles.Count(new { RoleType = Enum_RoleType.系统内置 }) == 0)
            {
                var all = System.Enum.GetValues(typeof(Enum_AllOperaion)).Cast<int>().Distinct().ToList();
                var roleId = roles.Create(new RoleInfos { RoleName = "系统管理员", RoleType = Enum_RoleType.系统内置, OperationIDs = all });
                // An admin row exists at this point, either from the insert above or from earlier
                // runs, so First does not throw here.
                var admin = users.Retrieve(new { UserName = "admin" }).First();
                new EntityDAL<UserRoleRangeBindInfos>().Create(new UserRoleRangeBindInfos { UserID = admin.Id, RoleID = roleId, RangeID = 0 });
            }

            var codes = new EntityDAL<BaseCode>();
            // Base codes load from an embedded tab-separated resource only when the table is
            // empty. Lines starting with # or with fewer than three cells are skipped. A first
            // cell that is not an Enum_CodeType name makes Parse throw and stops seeding.
            if (codes.Count(null) == 0)
                using (var reader = new StreamReader(typeof(SystemBiz).Assembly.GetManifestResourceStream("BaseCode.tsv")))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        var cells = line.Split('\t');
                        if (line.StartsWith("#") || cells.Length < 3) continue;
                        codes.Create(new BaseCode { CodeType = (Enum_CodeType)System.Enum.Parse(typeof(Enum_CodeType), cells[0]), Code = cells[1], Name = cells[2] });
                    }
                }

            var types = new EntityDAL<ProblemType>();
            if (types.Count(null) == 0)
            {
                // Five text-answer types are created, and only the short-answer one defaults to
                // subjective judging. The file-upload operation type is subjective too.
                foreach (var name in new[] { "单选题", "多选题", "判断题", "填空题", "简答题" })
                    types.Create(new ProblemType { Name = name, InputType = Enum_InputType.Text, DefaultJudgeType = name == "简答题" ? Enum_JudgeType.SubjectiveQuestionJudgeType : Enum_JudgeType.ObjectiveQuestionJudgeType });
                types.Create(new ProblemType { Name = "操作题", InputType = Enum_InputType.File, DefaultJudgeType = Enum_JudgeType.SubjectiveQuestionJudgeType });
            }

            int schoolId;
            // The default school group is created only in the Standard version and only when no
            // group exists at all.
            if (SystemInfo.Version == SystemInfo.VersionType.Standard && new EntityDAL<ComGroup>().Count(null) == 0)
                new ComGroupBLL().Create(new ComGroup<School> { Name = "本校", Group_Flag = Enum_GroupFlags.学校, Detail = new School { Name = "本校" } }, out schoolId);
        }

        /// <summary>让当前线程以本进程的账户身份访问文件</summary>
        public static void GetThreadPermission()
        {
            // Replaces the thread principal with the process's Windows identity.
            System.Threading.Thread.CurrentPrincipal = new System.Security.Principal.WindowsPrincipal(System.Security.Principal.WindowsIdentity.GetCurrent());
        }

        /// <summary>
        /// 切换考试模式；ip、port 不为空时同时记下中心服务器的地址（本校考试时地址留着，供恢复）。模式或地址有变化时为真
        /// </summary>
        public static bool ChangeMode(SystemInfo.SchoolExamMode mode, string ip, string port)
        {
            // The comparison uses the mode read before the write, and the mode setting is written
            // even when unchanged.
            var changed = SystemInfo.SchoolMode != mode;
            SystemSettingsBLL.SetValue(SystemSettingsBLL.Enum_Key.ExamMode, ((int)mode).ToString());
            if (ip != null)
            {
                var old = SystemSettingsBLL.GetValue(new[] { SystemSettingsBLL.Enum_Key.ServerIP, SystemSettingsBLL.Enum_Key.ServerPort });
                changed |= old[0] != ip || old[1] != port;
                SystemSettingsBLL.SetValue(SystemSettingsBLL.Enum_Key.ServerIP, ip);
                SystemSettingsBLL.SetValue(SystemSettingsBLL.Enum_Key.ServerPort, port);
            }
            return changed;
        }

        /// <summary>回到上次的级联考试模式（中心服务器地址为上次记下的）</summary>
        public static void RestoreLastCenterExamMode()
        {
            // Requires a stored ServerIP. The mode is then switched with a null address, so the
            // stored address stays and CenterServerIPAddress builds its URL from it.
            if (SystemSettingsBLL.GetVolatileValue(SystemSettingsBLL.Enum_Key.ServerIP, true) == null) throw new ApplicationException("没有记录中心服务器地址");
            ChangeMode(SystemInfo.SchoolExamMode.级联考试服务器, null, null);
        }

        public static void TestConnection()
        {
            // Opens and immediately disposes a connection; any failure surfaces as the exception
            // from Open.
            using (DBHelper.Open()) { }
        }

        /// <summary>
        /// 记下并建好根目录、备份、考试包、结果包与临时文件的文件夹
        /// </summary>
        public static void SystemEnviromentInit(string rootDir, string backupDir, string examPackageDir, string resultPackageDir, string tempDir)
        {
            // Folders that already exist are left as they are. The root folder is only recorded,
            // never created, and folders are created before their paths are published.
            foreach (var dir in new[] { backupDir, examPackageDir, resultPackageDir, tempDir })
                Directory.CreateDirectory(dir);
            GlobleVariable.RootPath = rootDir;
            DBBackUPBLL.BackupDirectory = backupDir;
            PackageMgr.ExamPackageDirectory = examPackageDir;
            PackageMgr.ResultPackageDirectory = resultPackageDir;
        }
    }
}
