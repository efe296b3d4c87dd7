using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using BELDARIO.Exam.DAL;
using BELDARIO.Exam.Model.Entity;
using Npgsql;

namespace BELDARIO.Exam.BLL
{
    public class DBBackUPBLL : BLL_Root
    {
        public static string BackupDirectory { get; set; }

        private static Timer autoBackupTimer;

        /// <summary>
        /// 按自动备份设置每分钟检查一次，到期即备份
        /// </summary>
        public static void CheckAutoBackup()
        {
            var setting = new EntityDAL<DBBackUpSetting>().Retrieve(null).FirstOrDefault();
            if (autoBackupTimer != null) autoBackupTimer.Dispose();
            autoBackupTimer = null;
            if (setting == null || setting.Enable != true) return;
            autoBackupTimer = new Timer(_ =>
            {
                try
                {
                    if (IsBackupDue(setting, DateTime.Now)) new DBBackUPBLL().CreateBackUp();
                }
                catch (Exception ex)
                {
                    Trace.TraceError("自动备份失败: " + ex.Message);
                }
            }, null, TimeSpan.Zero, TimeSpan.FromMinutes(1));
        }

        private static bool IsBackupDue(DBBackUpSetting setting, DateTime now)
        {
            TimeSpan at;
            if (!TimeSpan.TryParse(setting.Time ?? "00:00", out at) || now.TimeOfDay < at) return false;
            var last = new EntityDAL<DBBackUp>().Retrieve(null, null, "\"Time\" DESC").FirstOrDefault();
            return last == null || last.Time.Value.Date.AddDays(setting.Interval ?? 1) <= now.Date;
        }

        /// <summary>用 pg_dump 把数据库备份到备份目录，并记一条备份记录</summary>
        public void CreateBackUp()
        {
            var csb = new NpgsqlConnectionStringBuilder(DBHelper.ConnectionString);
            var now = DateTime.Now;
            var name = csb.Database + "_" + now.ToString("yyyyMMddHHmmss") + ".backup";
            var start = new ProcessStartInfo("pg_dump", string.Format("-Fc -h {0} -p {1} -U {2} -f \"{3}\" {4}",
                csb.Host, csb.Port, csb.Username, Path.Combine(BackupDirectory, name), csb.Database)) { UseShellExecute = false, RedirectStandardError = true };
            start.EnvironmentVariables["PGPASSWORD"] = csb.Password;
            using (var p = Process.Start(start))
            {
                var error = p.StandardError.ReadToEnd();
                p.WaitForExit();
                new EntityDAL<DBBackUp>().Create(new DBBackUp { Name = name, Time = now, Status = p.ExitCode == 0 ? "成功" : "失败", Remark = error });
            }
        }
    }
}
