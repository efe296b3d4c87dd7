/*
 * Backs up and restores the PostgreSQL database by running pg_dump and pg_restore as child
 * processes, and keeps a DBBackUp record for each dump. A one-minute timer makes a dump whenever
 * the configured schedule says one is due. Run builds the host, port and user arguments from
 * DBHelper's connection string and passes the password through the environment. Dump files live in
 * BackupDirectory, which must be set before any backup, delete or restore; the file names are
 * stored in the records, which is how DeleteBackUp and ReStoreDB find the files.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using BELDARIO.Exam.DAL;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model.Entity;
using DataAdapter;
using Npgsql;

namespace BELDARIO.Exam.BLL
{
    public class DBBackUPBLL : BLL_Root
    {
        public static string BackupDirectory { get; set; }

        /// <summary>
        /// There is one shared timer. CheckAutoBackup disposes the previous timer, so calling it
        /// again restarts the schedule instead of adding a second timer.
        /// </summary>
        private static Timer autoBackupTimer;

        private readonly EntityDAL<DBBackUp> dal = new EntityDAL<DBBackUp>();

        /// <summary>
        /// 按自动备份设置（BackUpTime 为 HH:mm，BackUpInterval 为小时数，“-”为不备份）每分钟检查一次，到期即备份
        /// </summary>
        public static void CheckAutoBackup()
        {
            if (autoBackupTimer != null) autoBackupTimer.Dispose();
            // The callback fires immediately and then every minute on a thread-pool thread.
            // Exceptions are caught and traced so that they do not escape the timer callback, and
            // later ticks still run.
            autoBackupTimer = new Timer(_ =>
            {
                try
                {
                    if (IsBackupDue(DateTime.Now)) new DBBackUPBLL().CreateBackUp();
                }
                catch (Exception ex)
                {
                    Trace.TraceError("自动备份失败: " + ex.Message);
                }
            }, null, TimeSpan.Zero, TimeSpan.FromMinutes(1));
        }

        private static bool IsBackupDue(DateTime now)
        {
            var setting = SystemSettingsBLL.GetValue(new[] { SystemSettingsBLL.Enum_Key.BackUpTime, SystemSettingsBLL.Enum_Key.BackUpInterval });
            TimeSpan at;
            double hours;
            // No backup is due when BackUpTime is missing or "-", when the interval is not a
            // number, or when today's clock time is still before the set time.
            if (!TimeSpan.TryParse(setting[0] ?? "-", out at) || !double.TryParse(setting[1], out hours) || now.TimeOfDay < at) return false;
            var last = new EntityDAL<DBBackUp>().Retrieve(null, null, "\"BackUpTime\" DESC").FirstOrDefault();
            // A backup is due when none exists, or when the last backup's date plus the set time
            // plus the interval has passed. Example: a last backup on the 1st at 09:12, with time
            // 02:00 and interval 24, is due from the 2nd at 02:00. The latest record of any state
            // counts, failed ones included.
            return last == null || last.BackUpTime.Value.Date.Add(at).AddHours(hours) <= now;
        }

        public DataList<DBBackUp> Retrieve(int page, int limit)
        {
            int count;
            var rows = dal.Retrieve(null, null, limit, page, out count, "\"BackUpTime\" DESC");
            return new DataList<DBBackUp> { count = count, data = { rows = rows } };
        }

        /// <summary>运行 pg_dump 或 pg_restore；连接取自 DBHelper 的连接串</summary>
        private static int Run(string program, string args, out string error)
        {
            var csb = new NpgsqlConnectionStringBuilder(DBHelper.ConnectionString);
            var start = new ProcessStartInfo(program, string.Format("-h {0} -p {1} -U {2} {3}", csb.Host, csb.Port, csb.Username, args)) { UseShellExecute = false, RedirectStandardError = true };
            // The password is passed in PGPASSWORD so that pg_dump and pg_restore do not prompt
            // for it.
            start.EnvironmentVariables["PGPASSWORD"] = csb.Password;
            using (var p = Process.Start(start))
            {
                // Only standard error is redirected. Its text is returned to the caller, which
                // saves it with the record or shows it on failure.
                error = p.StandardError.ReadToEnd();
                p.WaitForExit();
                return p.ExitCode;
            }
        }

        /// <summary>用 pg_dump 把数据库（备份记录表及其序列除外）备份到备份目录，并记一条备份记录</summary>
        public void CreateBackUp()
        {
            var db = new NpgsqlConnectionStringBuilder(DBHelper.ConnectionString).Database;
            var now = DateTime.Now;
            var name = db + "_" + now.ToString("yyyyMMddHHmmss") + ".backup";
            string error;
            // -Fc writes the custom format that pg_restore reads. -T excludes the tables matching
            // the quoted name "DBBackUp" followed by anything, which also covers its sequences, so
            // a restore does not roll back the list of backups.
            var code = Run("pg_dump", string.Format("-Fc -T \"\\\"DBBackUp\\\"*\" -f \"{0}\" {1}", Path.Combine(BackupDirectory, name), db), out error);
            // A record is written whether pg_dump succeeded or not: exit code 0 sets 成功, any other
            // code sets 失败, and the error text goes to Remarks.
            dal.Create(new DBBackUp { Name = name, BackUpTime = now, BackUpState = code == 0 ? Enum_BackUpState.成功 : Enum_BackUpState.失败, Remarks = error });
        }

        /// <summary>删除备份记录及其文件</summary>
        public void DeleteBackUp(int[] ids)
        {
            // Files are deleted before the records, while their names are still known. File.Delete
            // does nothing when the file is already gone.
            foreach (var b in dal.Retrieve(new { Id_IN = ids }))
                File.Delete(Path.Combine(BackupDirectory, b.Name));
            dal.Delete(ids);
        }

        /// <summary>用 pg_restore 把数据库恢复到该备份时的状态（备份记录保留）</summary>
        public void ReStoreDB(int id)
        {
            var backup = dal.Retrieve(id);
            if (backup == null || backup.BackUpState != Enum_BackUpState.成功) throw new ApplicationException("备份不存在或未成功");
            // Pooled connections are cleared first, so this application holds no idle connections
            // to the database while the restore runs.
            NpgsqlConnection.ClearAllPools();
            string error;
            // --clean --if-exists drops each object before recreating it and skips objects that do
            // not exist. The DBBackUp table was left out of the dump, so the backup records stay
            // as they are.
            if (Run("pg_restore", string.Format("--clean --if-exists -d {0} \"{1}\"", new NpgsqlConnectionStringBuilder(DBHelper.ConnectionString).Database, Path.Combine(BackupDirectory, backup.Name)), out error) != 0)
                throw new ApplicationException("恢复失败：" + error);
        }
    }
}
