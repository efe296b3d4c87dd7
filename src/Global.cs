/*
 * Runs the one-time startup of the exam web application when ASP.NET starts it. InitSystem sets
 * static paths and settings in the business layer, initialises the database connection, adjusts
 * user and academic-year data, creates working folders, refreshes caches and failed exams, and,
 * for the registered internet version only, starts background threads. The steps run in one fixed
 * order, so a later step can use paths and settings set by an earlier one. Each new session also
 * records its own ID; the other application events are empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Configuration;
using BELDARIO.Exam.BLL;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model.Entity;

namespace Web
{
    public class Global : System.Web.HttpApplication
    {
        /// <summary>
        /// Shared by all instances of the application class; HasInit turns true only after the last
        /// step of InitSystem, so it stays false if any step throws.
        /// </summary>
        private static Init init = new Init();

        private class Init
        {
            public bool HasInit;
        }

        protected void Application_Start(object sender, EventArgs e)
        {
            InitSystem();
        }

        protected void Session_Start(object sender, EventArgs e)
        {
            if (Session.IsNewSession) 
            {
                // Storing a value in Session makes ASP.NET keep this session and its ID for later
                // requests; a session holding no data gets a fresh ID on each request.
                Session["SessionID_PerSession"] = Session.SessionID;
            }
        }

        protected void Application_BeginRequest(object sender, EventArgs e)
        {

        }

        protected void Application_AuthenticateRequest(object sender, EventArgs e)
        {
        }

        protected void Application_Error(object sender, EventArgs e)
        {

        }


        protected void Session_End(object sender, EventArgs e)
        {

        }

        protected void Application_End(object sender, EventArgs e)
        {

        }

        private bool TestConnection()
        {
            try
            {
                Application["error"] = null;
                SystemBiz.TestConnection();
                return true;
            }
            catch (Exception ex)
            {
                Application["error"] = "数据库连接存在问题";
                Application["errorMsg"] = ex.Message;
                return false;
            }
        }

        [System.Diagnostics.Conditional("DEBUG")]
        private void CalibrationSysVer()
        {
            var dbconn = System.Configuration.ConfigurationManager.ConnectionStrings["LocalDB"].ConnectionString;
            System.Data.SqlClient.SqlConnectionStringBuilder builder = new System.Data.SqlClient.SqlConnectionStringBuilder(dbconn);
        }

        private void InitSystem()
        {
            WriteVersion();

            //初始化全局参数
            InitGlobleVariables();

            //初始化数据库连接
            InitDBConnection();

            // Runs after InitDBConnection, so the user update inside it happens once the
            // connection has been initialised.
            ChangePassword();

            //校正当前学年
            checkAcademicYear();

            //设置数据备份和恢复的位置
            string backDir = Server.MapPath("~/DBBackup");
            string examdir = Server.MapPath("~/packages/exam");
            string resultdir = Server.MapPath("~/packages/result");
            string tempdir = Server.MapPath("~/temp");
            // Passes the site root and the backup, exam-package, result and temp folders to
            // SystemBiz as physical paths resolved with Server.MapPath.
            SystemBiz.SystemEnviromentInit(Server.MapPath("~/"), backDir, examdir, resultdir, tempdir);

            //创建文件夹
            SetDirectory();

            //初始化缓存
            new ProblemBLL().RefreshProblemCountInfo();

            //生成失败要重新生成
            new ExamBLL().RefreshFailedExams();

            //开启定期开考
            OpenPaperDistributing();

            RefreshStudentExamState();

            //开始登陆刷新页
            LoginRefreshInit();

            CheckProductAuthorization();
            DBBackUPBLL.CheckAutoBackup();

            //试题ID-类型
            InitProblemType();

            //刷新考试包生成信息
            RefreshPackageGenerateState();
            //删除旧的考试（3个月以前的问题）
            DeleteOldExams();

            //清理缓存
            ClearCach();

            init.HasInit = true;
        }

        /// <summary>
        /// 认证版-管理员账号修改
        /// </summary>
        private void ChangePassword()
        {
            // Only the registered internet version changes the account. On every start it then
            // overwrites the password of the user with Id 18 with the MD5 hash of the fixed string
            // below.
            if (SystemInfo.Version == SystemInfo.VersionType.InternatedRegistered)
            {
                var temp = new BELDARIO.Exam.Model.Entity.UserInfo() { Id = 18, Password = BELDARIO.Exam.BLL.Security.MD5.Encrypt("CHANGE_ME_PASSWORD") };
                new UserBLL().Update(temp);
            }
        }

        private void checkAcademicYear()
        {
            //网络版
            //校正当前s学年
            if ((SystemInfo.Version == SystemInfo.VersionType.InternatedUnregistered)
                || SystemInfo.SchoolMode == SystemInfo.SchoolExamMode.Correcting)
            {
                // Runs for the unregistered internet version or in correcting mode. It first gets
                // or creates the current academic year, then revises it from the data server's
                // time.
                new AcademicYearBLL().GetOrCreateCurrentAcademicYearID();
                new AcademicYearBLL().AutoReviseCurrentAcademicYearByDataServerTime();
            }
        }
        private void ClearCach()
        {
            ProblemBLL.ClearCachedProblemFiles();
        }

        private void InitGlobleVariables()
        {
            // TempPath is a configured app-relative path turned into a physical one; the other
            // folders are fixed under the site root.
            GlobleVariable.TempPath = Server.MapPath(ConfigurationManager.AppSettings["TempPath"]);
            GlobleVariable.RootPath = Server.MapPath("~/");


            ExamBLL.PackageDirectory = Server.MapPath("~/packages");
            ExamBLL.AnswerFilesDirectory = Server.MapPath("~/answerFiles");
        }

        /// <summary>
        /// Creates the answerFiles folder under the site root when it is missing, and only then
        /// registers it with AnswerSheetDetailsBLL, so the registered folder exists.
        /// </summary>
        private void SetDirectory()
        {
            //答案文件夹
            if (!System.IO.Directory.Exists(Server.MapPath("~/answerFiles"))) System.IO.Directory.CreateDirectory(Server.MapPath("~/") + "answerFiles");
            AnswerSheetDetailsBLL.SetSubjectAnswerFileDirectory(Server.MapPath("~/answerFiles"));
        }


        private void InitProblemType()
        {
            // Builds a plain and a concurrent map from problem-type Id to input type. Add throws
            // on a repeated Id, and Value throws when Id or InputType is null. Either case ends
            // InitSystem before its later steps, because Add runs before TryAdd.
            Dictionary<int, BELDARIO.Exam.Enum.Enum_InputType> PT = new Dictionary<int, BELDARIO.Exam.Enum.Enum_InputType>();
            var PTC = new System.Collections.Concurrent.ConcurrentDictionary<int, BELDARIO.Exam.Enum.Enum_InputType>();
            foreach (var pt in ProblemTypeDic.probTypes)
            {
                PT.Add(pt.Id.Value, pt.InputType.Value);
                PTC.TryAdd(pt.Id.Value, pt.InputType.Value);
            }
            ProblemTypeDic.ProblemTypeDIC = PT;
            ProblemTypeDic.ProblemTypeDIC_ConCurrent = PTC;
        }

        //开始按计划生成试卷
        private void OpenPaperDistributing()
        {
            // Starts nothing for any version other than the registered internet one. Otherwise
            // DistributePaper.Distributing runs on its own thread, and startup does not wait for
            // it.
            if (SystemInfo.Version != SystemInfo.VersionType.InternatedRegistered) return;
            //创建线程，定时执行自动发布试卷
            System.Threading.Thread thread = new System.Threading.Thread(DistributePaper.Distributing);
            thread.Start();
        }

        //开启在线状态刷线
        private void RefreshStudentExamState()
        {
            if (SystemInfo.Version != SystemInfo.VersionType.InternatedRegistered) return;
            System.Threading.Thread thread = new System.Threading.Thread(Monitor.RefreshOnline);
            thread.Start();
        }
        /// <summary>
        /// 刷新考试包失败信息
        /// </summary>
        private void RefreshPackageGenerateState()
        {
            if (SystemInfo.Version != SystemInfo.VersionType.InternatedRegistered) return;
            // Needs both the registered internet version and invigilating mode.
            if (SystemInfo.SchoolMode != SystemInfo.SchoolExamMode.Invigilating) return;
            System.Threading.Thread thread = new System.Threading.Thread(new PackageMgr("", "").RefreshFailedGenerateInfo);
            thread.Start();
        }

        private void InitDBConnection()
        {
            SystemBiz.InitDBConn();
        }


        private void LoginRefreshInit()
        {
            //config文件中与login有关的设置 
            string CheckOnlineInervalTimeOnClient = System.Configuration.ConfigurationManager.AppSettings["CheckOnlineInervalTimeOnClient"];
            // Both settings are read as milliseconds, so 5000 becomes five seconds. A missing key
            // gives null, which Convert.ToInt32 turns into 0. A non-numeric value throws
            // FormatException.
            BELDARIO.Exam.BLL.OtherComponents.ReLoginManager.CheckOnlineIntervalTime = new TimeSpan(0, 0, 0, 0, Convert.ToInt32(CheckOnlineInervalTimeOnClient));

            string ReceiveTimeout = System.Configuration.ConfigurationManager.AppSettings["ReceiveTimeout"];
            BELDARIO.Exam.BLL.OtherComponents.ReLoginManager.ReceiveTimeout = new TimeSpan(0, 0, 0, 0, Convert.ToInt32(ReceiveTimeout));

        }
        /// <summary>
        /// 存到静态类中，方便其他地方使用
        /// </summary>
        private void CheckProductAuthorization()
        {
            var key = System.Configuration.ConfigurationManager.AppSettings["ProductKey"];
            // The flag is false only when the key equals the second literal below. The first
            // literal, any other value and a missing key all turn the check on.
            if(key == "{PRODUCT-KEY-PLACEHOLDER-1}")
            {
                BELDARIO.Exam.BLL.BLL_Root.NeedCheckProductAuthorization = true;
                return;
            }
            if(key == "{PRODUCT-KEY-PLACEHOLDER-2}")
            {
                BELDARIO.Exam.BLL.BLL_Root.NeedCheckProductAuthorization = false;
                return;
            }
            BELDARIO.Exam.BLL.BLL_Root.NeedCheckProductAuthorization = true;
        }

        private void WriteVersion()
        {
            AllDllVersion allDlls = new AllDllVersion(Context.Server.MapPath("~/bin"));
            var vss = allDlls.GetVersion(AllDllVersion.DllType.Web).Split('.');
            // The build part is read as a count of days after the base day and written as month
            // and day digits.
            vss[2] = DateTime.Parse("2000-1-1").AddDays(double.Parse(vss[2])).ToString("MMdd");
            // The revision part counts two-second steps since midnight, so it is doubled: 30000
            // gives 60000 seconds, 16:40, written as 1640.
            vss[3] = DateTime.Parse("2000-1-1").AddSeconds(double.Parse(vss[3]) * 2).ToString("Hmm");
            using (var s = new System.IO.StreamWriter(Context.Server.MapPath("~/version.txt")))
            {
                s.Write("版本： " + string.Join(".", vss));
                s.Close();
            }
        }

        private void IntiMemcached()
        {
            if (SystemInfo.Version == SystemInfo.VersionType.InternatedUnregistered)
            {
                var ips = System.Configuration.ConfigurationManager.AppSettings["MemcachedServer"];
                MemcachedHelper.Init(ips.Split(';'));
            }
        }
        private void DeleteOldExams()
        {
            // The cutoff is three calendar months before the current local time, passed to
            // ExamBLL.DeleteOldExams.
            DateTime time = DateTime.Now.AddMonths(-3);
            var bll = new ExamBLL();
            bll.DeleteOldExams(time);
        }
    }
}
