/*
 * Drives the SystemMgr and PublicPlat service methods through SiteHost, usually by batching
 * several Call entries into one Run. Run returns the replies as strings in call order, so each
 * assertion picks the reply of a specific step by index. The first argument to Run is the session:
 * Admin for the logged-in administrator, an empty array for an anonymous caller, or a key/value
 * list built by hand. Rows and files are seeded with SiteHost.Scalar and under SiteHost.Root.
 * Later steps often reuse ids parsed out of earlier replies.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;
using static Tests.LoginTests;

namespace Tests
{
    public class SystemMgrTests
    {
        /// <summary>
        /// Returns the digits after the first "id": in a reply; without a match the group value is
        /// empty and the int.Parse calls below throw.
        /// </summary>
        private static string Id(string json) { return Regex.Match(json, "\"id\":(\\d+)").Groups[1].Value; }

        [Fact]
        public void LogsAreFilteredDeletedAndCleared()
        {
            // Empties the Log table and inserts exactly two known rows so the counts below are
            // exact; only the admin row has an IP containing 10.9.
            SiteHost.Scalar("DELETE FROM \"Log\"; INSERT INTO \"Log\" (\"UserID\", \"ClientIP\", \"LogInfo\", \"LogTime\", \"Operation\") VALUES ('admin', '10.9.9.9', '登录', now(), 1), ('t1', '10.1.1.1', '导出', now(), 20)");
            // The first query filters by an IP fragment; the second filters by the backup
            // operation's type key, and its reply carries a display label rather than that key.
            var r = SiteHost.Instance.Run(Admin, Call("SystemMgr.GetLogList", new { page = 1, limit = 10, query = "10.9", type = "" }), Call("SystemMgr.GetLogList", new { page = 1, limit = 10, query = "", type = "InformationMaintance_DBBackup" }));
            Assert.Contains("\"count\":1", r[0]);
            Assert.Contains("\"user\":\"admin\",\"ip\":\"10.9.9.9\",\"log\":\"登录\"", r[0]);
            Assert.Contains("\"type\":\"数据库备份\"", r[1]);
            // Deletes the row found by the IP filter, lists, clears everything, then lists again;
            // the ClearLogs reply in r[2] is not checked.
            r = SiteHost.Instance.Run(Admin, Call("SystemMgr.DeleteLogs", new { ids = new[] { int.Parse(Id(r[0])) } }), Call("SystemMgr.GetLogList", new { page = 1, limit = 10, query = "", type = "" }),
                Call("SystemMgr.ClearLogs"), Call("SystemMgr.GetLogList", new { page = 1, limit = 10, query = "", type = "" }));
            // DeleteLogs reports one row removed, leaving one of the two seeded rows until
            // ClearLogs empties the table.
            Assert.Contains("\"data\":1", r[0]);
            Assert.Contains("\"count\":1", r[1]);
            Assert.Contains("\"count\":0", r[3]);
            Assert.Contains("LoginTimeout", SiteHost.Instance.Run(new object[0], Call("SystemMgr.ClearLogs"))[0]);
        }

        [Fact]
        public void SettingsAreSavedOverHttpAndABadIpLineIsRefused()
        {
            // Starts a fresh browser session, so the first HTTP SaveSettings carries no login and
            // is refused.
            SiteHost.Instance.NewBrowser();
            Assert.Contains("LoginTimeout", SiteHost.Instance.Browse("SystemMgr.asmx/SaveSettings", "", Encoding.UTF8.GetBytes("{\"settings\":{\"readyTime\":15}}"), "application/json; charset=utf-8"));
            // Seeds an exam student for exam 72 so that the StudentLogin post can log this browser
            // in; the SaveSettings that follows is then accepted.
            SiteHost.Scalar("INSERT INTO \"ExamStudent\" (\"ExamID\", \"UserID\", \"TestCardNum\", \"Password\") VALUES (72, 1, 'T72', 'p72')");
            SiteHost.Instance.Browse("Web.asmx/StudentLogin", "", Encoding.UTF8.GetBytes("{\"name\":\"T72\",\"password\":\"p72\"}"), "application/json; charset=utf-8");
            // ipLimits is sent as one newline-separated string; GetSettings later returns it split
            // into an array of two rules.
            var saved = SiteHost.Instance.Browse("SystemMgr.asmx/SaveSettings", "", Encoding.UTF8.GetBytes("{\"settings\":{\"multiSelectCfg\":40,\"resultLevel\":[50,70,85],\"difficultyLevel\":[3,6],\"readyTime\":15,\"ipLimits\":\"192.168.1.*\\n10.0.0.1-10.0.0.9\"}}"), "application/json; charset=utf-8");
            Assert.Contains("\"ok\":true", saved);
            // Reads the settings saved over HTTP, tries a save whose IP has an octet of 300 (above
            // the IPv4 limit of 255), reads again, then saves new levels without checking that
            // reply.
            var r = SiteHost.Instance.Run(Admin, Call("SystemMgr.GetSettings"), Call("SystemMgr.SaveSettings", new { settings = new { readyTime = 20, ipLimits = "192.168.1.300" } }), Call("SystemMgr.GetSettings"),
                Call("SystemMgr.SaveSettings", new { settings = new { multiSelectCfg = 50, resultLevel = new[] { 60, 75, 90 }, difficultyLevel = new[] { 4, 7 } } }));
            Assert.Contains("\"multiSelectCfg\":40", r[0]);
            Assert.Contains("\"resultLevel\":[50,70,85]", r[0]);
            Assert.Contains("\"difficultyLevel\":[3,6]", r[0]);
            Assert.Contains("\"ipLimits\":[\"192.168.1.*\",\"10.0.0.1-10.0.0.9\"]", r[0]);
            Assert.Contains("\"ok\":false,\"msg\":\"IP规则格式不正确：192.168.1.300\"", r[1]);
            // readyTime comes back as the string "20" although the refused call sent it, so that
            // value was stored, while the bad ipLimits left the two earlier rules in place.
            Assert.Contains("\"readyTime\":\"20\"", r[2]);
            Assert.Contains("\"ipLimits\":[\"192.168.1.*\",\"10.0.0.1-10.0.0.9\"]", r[2]);
        }

        [Fact]
        public void ModeSwitchesToCenterAndBackKeepingTheAddress()
        {
            // Saves a center-mode address, switches to school mode, restores the last center mode
            // and switches to school mode again; that final reply is not checked.
            var r = SiteHost.Instance.Run(Admin, Call("SystemMgr.SaveModeSetting", new { server = "127.0.0.1:8080", mode = 1 }), Call("SystemMgr.GetModeSetting"),
                Call("SystemMgr.SwitchToSchoolMode"), Call("SystemMgr.GetModeSetting"), Call("SystemMgr.RestoreLastCenterExamMode"), Call("SystemMgr.GetModeSetting"), Call("SystemMgr.SwitchToSchoolMode"));
            Assert.Contains("\"ok\":true,\"data\":true", r[0]);
            Assert.Contains("\"server\":\"127.0.0.1:8080\",\"mode\":1", r[1]);
            // School mode sets mode 0 but keeps the saved address, which RestoreLastCenterExamMode
            // then reuses to bring mode 1 back.
            Assert.Contains("\"server\":\"127.0.0.1:8080\",\"mode\":0", r[3]);
            Assert.Contains("\"ok\":true", r[4]);
            Assert.Contains("\"server\":\"127.0.0.1:8080\",\"mode\":1", r[5]);
            // Removes the ExamMode row so that no mode setting from this run stays behind in the
            // shared database.
            SiteHost.Scalar("DELETE FROM \"SystemSetting\" WHERE \"Name\" = 'ExamMode'");
        }

        [Fact]
        public void BackupIsMadeAndARestoreDropsALaterChange()
        {
            // Enables scheduled backups, reads the setting back, makes a backup, lists backups,
            // then saves a note after the backup so the restore can be shown to drop it.
            var r = SiteHost.Instance.Run(Admin, Call("SystemMgr.SaveBackupSetting", new { setting = new { enable = true, interval = 2, time = "03:00" } }), Call("SystemMgr.GetBackupSetting"),
                Call("SystemMgr.DoBackup"), Call("SystemMgr.GetBackupList"), Call("SystemMgr.SaveNote", new { content = "备份之后", title = "后来的" }));
            Assert.Contains("\"data\":{\"enable\":true,\"interval\":2,\"time\":\"03:00\"}", r[1]);
            Assert.Contains("\"ok\":true", r[2]);
            Assert.Contains("\"status\":\"成功\"", r[3]);
            // The first id in the backup list is taken as the new backup and is used for the
            // restore and delete below.
            var id = int.Parse(Id(r[3]));
            // Restores that backup, reads the note, lists, deletes the backup, lists again, then
            // disables scheduling with only the enable flag.
            r = SiteHost.Instance.Run(Admin, Call("SystemMgr.RestoreBackup", new { id }), Call("SystemMgr.GetNote"), Call("SystemMgr.GetBackupList"), Call("SystemMgr.DeleteBackups", new { ids = new[] { id } }), Call("SystemMgr.GetBackupList"),
                Call("SystemMgr.SaveBackupSetting", new { setting = new { enable = false } }), Call("SystemMgr.GetBackupSetting"));
            Assert.Contains("\"ok\":true", r[0]);
            // The note saved after the backup is gone, so the restore replaced the stored data.
            Assert.DoesNotContain("后来的", r[1]);
            Assert.Contains("\"id\":" + id, r[2]);
            // The trailing comma stops a longer id from matching: for id 1, "id":12, contains
            // "id":1 but not "id":1,.
            Assert.DoesNotContain("\"id\":" + id + ",", r[4]);
            // With only enable sent, the reply falls back to interval 1 and time "-" instead of
            // keeping 2 and 03:00.
            Assert.Contains("\"data\":{\"enable\":false,\"interval\":1,\"time\":\"-\"}", r[6]);
            // A session whose userId has no backup right gets AccessDeny, while an empty session
            // gets LoginTimeout.
            Assert.Contains("AccessDeny", SiteHost.Instance.Run(new object[] { "userId", 999 }, Call("SystemMgr.DoBackup"))[0]);
            Assert.Contains("LoginTimeout", SiteHost.Instance.Run(new object[0], Call("SystemMgr.GetBackupSetting"))[0]);
        }

        [Fact]
        public void NoticesAreSavedListedPinnedAndShownOnThePortal()
        {
            var r = SiteHost.Instance.Run(Admin, Call("SystemMgr.SaveNote", new { content = "内容一", title = "公告一" }), Call("SystemMgr.SaveNote", new { content = "内容二", title = "" }),
                Call("SystemMgr.GetNote"), Call("SystemMgr.GetNoteList", new { page = 1, limit = 10 }));
            // GetNote returns the note saved last, here the one with the empty title.
            Assert.Contains("\"Title\":\"\",\"Content\":\"内容二\"", r[2]);
            // Collects the note ids in list order; ids[1] is the titled note, which the list shows
            // after the newer one.
            var ids = Regex.Matches(r[3], "\"id\":(\\d+)").Cast<Match>().Select(m => int.Parse(m.Groups[1].Value)).ToArray();
            // Only the newer note carries a label; the older one has null.
            Assert.Matches("\"title\":\"\",\"content\":\"内容二\",\"time\":\"[^\"]+\",\"label\":\"新\".*\"title\":\"公告一\",\"content\":\"内容一\",\"time\":\"[^\"]+\",\"label\":null", r[3]);
            // Pins the titled note, lists one note per page, reads the portal list and the single
            // note, deletes both notes, then lists again.
            r = SiteHost.Instance.Run(Admin, Call("SystemMgr.TopNote", new { ids = new[] { ids[1] } }), Call("SystemMgr.GetNoteList", new { page = 1, limit = 1 }),
                Call("PublicPlat.GetNotes", new { page = 1, pageSize = 10 }), Call("PublicPlat.GetNote", new { id = ids[1] }), Call("SystemMgr.DeleteNotes", new { ids }), Call("SystemMgr.GetNoteList", new { page = 1, limit = 10 }));
            // With one note per page, the pinned note is the one shown even though it is older.
            Assert.Contains("\"title\":\"公告一\"", r[1]);
            // The portal list starts with the pinned note, linking notice.html with its id and
            // giving the date as month-day; the untitled note follows under a default name.
            Assert.Matches("^\\[\\{\"name\":\"公告一\",\"time\":\"\\d\\d-\\d\\d\",\"value\":\"/notice.html\\?id=" + ids[1] + "\"\\},\\{\"name\":\"公告\",", r[2]);
            Assert.Matches("^\\{\"title\":\"公告一\",\"content\":\"内容一\",\"time\":\"\\d\\d-\\d\\d\"\\}$", r[3]);
            Assert.Contains("\"data\":2", r[4]);
            Assert.Contains("\"count\":0", r[5]);
        }

        [Fact]
        public void PortalListsOpenAndEndedExamsVideosAndManuals()
        {
            // Seeds three exams with states 5, 4 and 0; the Id that Scalar returns is the first
            // row's, as GetExam below shows.
            var id = SiteHost.Scalar("INSERT INTO \"Exams\" (\"ExamName\", \"ExamStartTime\", \"ExamEndTime\", \"ExamState\") VALUES ('后考', '1991-05-02', '1991-05-03', 5), ('先考', '1991-04-01', '1991-04-02', 4), ('未开', '1991-01-01', '1991-01-02', 0) RETURNING \"Id\"");
            // Each folder gets an old-dated file and a newer one, so the order by modification
            // time can be checked.
            foreach (var dir in new[] { "videos", "Manuals" })
            {
                Directory.CreateDirectory(Path.Combine(SiteHost.Root, dir));
                File.WriteAllText(Path.Combine(SiteHost.Root, dir, "old.mp4"), "");
                File.SetLastWriteTime(Path.Combine(SiteHost.Root, dir, "old.mp4"), new System.DateTime(2020, 1, 1));
                File.WriteAllText(Path.Combine(SiteHost.Root, dir, "新手册.pdf"), "");
            }
            // Calls the portal methods anonymously; GetManuals asks for page 2 with one item per
            // page.
            var r = SiteHost.Instance.Run(new object[0], Call("PublicPlat.GetExamsBrief", new { page = 1, pageSize = 10 }), Call("PublicPlat.GetExam", new { id }),
                Call("PublicPlat.GetVideos", new { page = 1, pageSize = 10 }), Call("PublicPlat.GetManuals", new { page = 2, pageSize = 1 }));
            // Removes the folders before asserting, so a failing assertion cannot leave them
            // behind.
            foreach (var dir in new[] { "videos", "Manuals" }) Directory.Delete(Path.Combine(SiteHost.Root, dir), true);
            // Exams are listed by start date with the earliest first, and the exam with state 0 is
            // left out.
            Assert.Matches("^\\[\\{\"name\":\"先考\",\"time\":\"04-01\",\"value\":\"/examdetail.html\\?id=\\d+\"\\},\\{\"name\":\"后考\",\"time\":\"05-02\"", r[0]);
            Assert.DoesNotContain("未开", r[0]);
            Assert.Equal("{\"name\":\"后考\",\"start\":\"1991年05月02日\",\"end\":\"1991年05月03日\"}", r[1]);
            // Videos are listed newest first, with the extension dropped from the name but kept in
            // the /videos link.
            Assert.Matches("^\\[\\{\"name\":\"新手册\",\"time\":\"\\d\\d-\\d\\d\",\"value\":\"/videos/新手册.pdf\"\\},\\{\"name\":\"old\"", r[2]);
            // Page 2 at one item per page holds only the older file, linked under /Manuals.
            Assert.Matches("^\\[\\{\"name\":\"old\",\"time\":\"\\d\\d-\\d\\d\",\"value\":\"/Manuals/old.mp4\"\\}\\]$", r[3]);
        }
    }
}
