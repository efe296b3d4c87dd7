/*
 * These tests drive the center service of the exam cascade through its generated SOAP client over
 * real HTTP, while a local listener forwards each request to the site running in process. The
 * service tracks logins in a private static instance table; the tests add entries to it by
 * reflection and pass the entry key as the instance token. One test walks a package through
 * download, upload, transfer marks and opening a room; the next drives the same package through
 * the site's handler. Others cover login checks, the exam list in child mode and the machine
 * pages. Settings such as the exam mode are saved and restored in finally blocks so later tests
 * see the same state.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.ServiceModel;
using System.Text;
using System.Threading;
using Web.centerService;
using Xunit;

using static Tests.JudgeTests;
namespace Tests
{
    /// <summary>CenterService.asmx through the generated client, over HTTP: a listener passes requests to the in-process site.</summary>
    public class CascadeTests
    {
        /// <summary>
        /// A shared Random for unique user and exam names; names clash only if two draws below
        /// 100000 repeat.
        /// </summary>
        private static readonly Random random = new Random();


        /// <summary>
        /// The hash the service compares against: the MD5 of the bytes as the site's own helper
        /// produces it.
        /// </summary>
        private static string Md5(byte[] b) { return BELDARIO.Exam.BLL.Security.MD5.Encrypt(new MemoryStream(b)); }

        /// <summary>Runs the test with a client of the center served at the settings' address (the port site requests report).</summary>
        private static void WithCenter(Action<CenterServiceSoapClient> test)
        {
            // The listener serves a fixed port that the site also reports as its center address,
            // so only one WithCenter can run at a time.
            var listener = new HttpListener();
            listener.Prefixes.Add("http://*:8080/");
            listener.Start();
            // Each request's body and SOAPAction header go to the in-process site, whose answer is
            // the status code, a newline, then the body.
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var c = listener.GetContext();
                        var body = new MemoryStream();
                        c.Request.InputStream.CopyTo(body);
                        // Splitting into at most 2 parts cuts only at the first newline, so a body
                        // with newlines stays whole.
                        var r = SiteHost.Instance.Soap("centerService.asmx", body.ToArray(), c.Request.Headers["SOAPAction"]).Split(new[] { '\n' }, 2);
                        var b = Encoding.UTF8.GetBytes(r[1]);
                        c.Response.StatusCode = int.Parse(r[0]);
                        c.Response.ContentType = "text/xml; charset=utf-8";
                        c.Response.OutputStream.Write(b, 0, b.Length);
                        c.Response.Close();
                    }
                }
                catch { }
            }).Start();
            // The default quotas of 64 KB per message would reject large package chunks, so both
            // limits are raised to the maximum.
            var binding = new BasicHttpBinding { MaxReceivedMessageSize = int.MaxValue };
            binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
            try { test(new CenterServiceSoapClient(binding, new EndpointAddress("http://127.0.0.1:8080/centerService.asmx"))); }
            finally { listener.Stop(); }
        }

        /// <summary>An entry in the service's instance table for the user, as Login adds it.</summary>
        private static object AddInstance(object userId)
        {
            // The service keeps logins in a private static Hashtable keyed by an id string, which
            // the client later sends as its instance token.
            var table = (Hashtable)typeof(Web.CenterService).GetField("instanceContainer", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            var type = typeof(Web.CenterService).GetNestedType("CenterServiceInstance", BindingFlags.NonPublic);
            // The nested type has no public constructor, so the true argument lets Activator call
            // a non-public one.
            var entry = Activator.CreateInstance(type, true);
            type.GetProperty("UserID").SetValue(entry, userId, null);
            type.GetProperty("loginTime").SetValue(entry, DateTime.Now, null);
            var id = Guid.NewGuid().ToString();
            // A new GUID string as the key gives every call its own instance, and the returned key
            // is what the tests pass as instance.
            table.Add(id, entry);
            return id;
        }

        [Fact]
        public void LoginKeepsTheLicenceVersionAndLocationChecks()
        {
            var name = "site" + random.Next(100000);
            // The limited IP differs from the loopback the listener forwards, so logging in as
            // this user fails the location check.
            Scalar("INSERT INTO \"UserInfo\" (\"UserName\", \"Password\", \"Active_Flag\", \"LimitIP\") VALUES ('" + name + "', 'p', 0, '10.1.1.1') RETURNING \"Id\"");
            // The site must report the listener's port as its center address, or the client below
            // would reach nothing.
            Assert.Contains("\"remoteUrl\":\"127.0.0.1:8080\"", SiteHost.Instance.Run(LoginTests.Admin, LoginTests.Call("GetInfo"))[0]);
            WithCenter(client =>
            {
                Assert.Equal("-加密不成功", client.Login("admin", Md5(Encoding.UTF8.GetBytes("123456")), true, "1.0"));
                Assert.StartsWith("-locationError-", client.Login(name, "p", false, "1.0"));
                SiteHost.Scalar("INSERT INTO \"SystemSetting\" (\"Name\", \"Value\") VALUES ('专线客户端版本强制更新', '9.9')");
                try
                {
                    // The forced version 9.9 is above 1.0, so the login is refused before the
                    // password is checked.
                    Assert.Equal("-请先更新至9.9后再试", client.Login("admin", "x", true, "1.0"));
                    SiteHost.Scalar("UPDATE \"SystemSetting\" SET \"Value\" = '1.9' WHERE \"Name\" = '专线客户端版本强制更新'");
                    // With 1.9 forced, 1.10 passes, so versions compare part by part (10 > 9)
                    // rather than as text, where "1.10" would sort first; the reply equals the one
                    // for a passing version.
                    Assert.Equal("-加密不成功", client.Login("admin", Md5(Encoding.UTF8.GetBytes("123456")), true, "1.10"));
                }
                finally { SiteHost.Scalar("DELETE FROM \"SystemSetting\" WHERE \"Name\" = '专线客户端版本强制更新'"); }
            });
        }

        [Fact]
        public void ASitesAdministratorFetchesThePackageSendsResultsAndOpensTheRoom()
        {
            var exam = CenterTests.NewExam();
            var user = Scalar("INSERT INTO \"UserInfo\" (\"UserName\", \"Password\", \"Active_Flag\") VALUES ('cs" + random.Next(100000) + "', 'p', 0) RETURNING \"Id\"");
            SiteHost.Scalar("UPDATE \"Exams\" SET \"CreaterID\" = " + user + " WHERE \"Id\" = " + exam);
            var center = Scalar("INSERT INTO \"ExamCenter\" (\"ExamID\", \"Name\") VALUES (" + exam + ", '考点') RETURNING \"Id\"");
            var room = Scalar("INSERT INTO \"ExamRoom\" (\"ExamID\", \"ExamCenterID\", \"RoomName\", \"ComputerCount\") VALUES (" + exam + ", " + center + ", '一室', 2) RETURNING \"Id\"");
            var zip = new MemoryStream();
            using (var archive = new System.IO.Compression.ZipArchive(zip, System.IO.Compression.ZipArchiveMode.Create, true))
                foreach (var t in new[] { "Exams.json|[{\"Id\":" + exam + ",\"ExamName\":\"级联考试\",\"CreaterID\":" + user + "}]", "ExamRoom.json|[{\"Id\":" + room + ",\"ExamID\":" + exam + ",\"RoomName\":\"一室\"}]" })
                    using (var w = new StreamWriter(archive.CreateEntry(t.Split('|')[0]).Open())) w.Write(t.Split('|')[1]);
            var bytes = zip.ToArray();
            var name = exam + "-" + room + ".beldario";
            Directory.CreateDirectory(Path.Combine(SiteHost.Root, "packages", "exam", exam.ToString()));
            // The file goes where the service looks for it: packages/exam/<exam id>/ under the
            // site root, named from the exam and room ids.
            File.WriteAllBytes(Path.Combine(SiteHost.Root, "packages", "exam", exam.ToString(), name), bytes);
            var hash = Md5(bytes);
            // The stored hash and size must match the file, since the client checks the downloaded
            // bytes and hash against them.
            Scalar("INSERT INTO \"Package\" (\"ExamID\", \"ExamRoomID\", \"ExamPackageName\", \"ExamPackageHashCode\", \"ExamPackageSize\", \"GenerateState\") VALUES ("
                + exam + ", " + room + ", '" + name + "', '" + hash + "', " + bytes.Length + ", " + (int)BELDARIO.Exam.Enum.Enum_DataPackageState.已生成 + ") RETURNING \"Id\"");
            try
            {
                FetchSendAndOpen(exam, room, bytes, hash, (string)SiteHost.Instance.InSite(AddInstance, user));
                // Resets the package as downloaded and not yet uploaded, so the handler test
                // starts with a state its checks expect.
                SiteHost.Scalar("UPDATE \"Package\" SET \"DownloadState\" = 1, \"UploadState\" = 0 WHERE \"ExamRoomID\" = " + room);
                SiteHandlerFetchesImportsAndSends(exam, room, name, bytes, (string)SiteHost.Instance.InSite(AddInstance, user));
            }
            finally { SiteHost.Scalar("DELETE FROM \"Exams\" WHERE \"Id\" = " + exam); }
        }

        /// <summary>Stores the exam mode as SystemBiz.ChangeMode does (none: Web.config's); answers the one stored before.</summary>
        private static object Mode(object value)
        {
            // The previous value, or null when none is stored, which a later Mode call restores.
            var old = SiteHost.Scalar("SELECT \"Value\" FROM \"SystemSetting\" WHERE \"Name\" = 'ExamMode'");
            // Delete and insert run in one statement; with a null value only the delete runs,
            // leaving no stored mode.
            SiteHost.Scalar("DELETE FROM \"SystemSetting\" WHERE \"Name\" = 'ExamMode'" + (value == null ? "" : "; INSERT INTO \"SystemSetting\" (\"Name\", \"Value\") VALUES ('ExamMode', '" + value + "')"));
            return old;
        }

        private static string Until(Func<string> f, string expected)
        {
            var r = f();
            // Polls every 100 ms for up to 100 tries, about ten seconds, and returns the last
            // answer even when it never matched so the assertion shows it.
            for (int i = 0; i < 100 && !r.Contains(expected); i++) { Thread.Sleep(100); r = f(); }
            return r;
        }

        private static void SiteHandlerFetchesImportsAndSends(int exam, int room, string name, byte[] bytes, string instance)
        {
            // The session holds the admin login plus the instance key, which the handler needs
            // before it calls the center.
            var session = LoginTests.Admin.Concat(new object[] { "centerServiceID", instance }).ToArray();
            Func<string, string> call = q => SiteHost.Instance.Run(session, LoginTests.Handler("Web.centerExamview?" + q, null))[0];
            WithCenter(client =>
            {
                // Without centerServiceID in the session the handler answers login instead of
                // contacting the center.
                Assert.Equal("{\"result\":\"login\"}", SiteHost.Instance.Run(LoginTests.Admin, LoginTests.Handler("Web.centerExamview?method=getcenterinfo&examid=" + exam, null))[0]);
                Assert.Contains(name, call("method=getcenterinfo&examid=" + exam));
                // marked 传输中 with no transfer running here (as after a restart): no progress yet
                var check = "method=checkDownload&examid=" + exam + "&roomid=" + room + "&totalSize=" + bytes.Length + "&keep=true";
                // The package is marked in transfer but nothing is downloading in this process, so
                // progress reads 0 instead of failing.
                Assert.Contains("\"percentage\":\"0\"", call(check));
                // The download runs in the background; the check below is polled until both its
                // download state and message read as transferred.
                Assert.Contains("\"result\":\"ok\"", call("method=download&examid=" + exam + "&roomid=" + room + "&totalSize=" + bytes.Length));
                var dl = Until(() => call(check), "已传输"); Assert.True(dl.Contains("\"download\":\"已传输\"") && dl.Contains("\"msg\":\"已传输\""), dl);
                var r = SiteHost.Instance.Run(session, LoginTests.Handler("Web.centerExamview?method=import&examid=" + exam + "&filename=" + name + "&packageName=" + exam + "-" + room, null),
                    LoginTests.Handler("Web.centerExamview?method=ExportResultPackage&examid=" + exam, null), LoginTests.Handler("Web.centerExamview?method=upload&examid=" + exam, null),
                    LoginTests.Handler("Web.centerExamview?method=downLoadAccount&examid=" + exam + "&roomid=" + room + "&isStudent=true", null));
                // Import, export of the results, upload and account download must all succeed in
                // order within one session.
                Assert.Equal(new[] { true, true, true }, new[] { r[0].StartsWith("{\"ok\":true"), r[1].StartsWith("{\"ok\":true"), r[2].StartsWith("{\"result\":true") });
                // The account download writes a spreadsheet for the room's students under temp,
                // named from the exam and room ids.
                Assert.True(File.Exists(Path.Combine(SiteHost.Root, "temp", exam + "_" + room + "_考生.xls")));
                // Upload runs in the background; UploadState 2 is waited for before the result
                // package is checked.
                Assert.Equal("2", Until(() => SiteHost.Scalar("SELECT \"UploadState\" FROM \"Package\" WHERE \"ExamRoomID\" = " + room).ToString(), "2"));
                Assert.Contains("\"upload\":\"已传输\",\"generate\":\"已生成\"", call("method=checkResultPackage&examid=" + exam + "&keep=true"));
                // A second upload and export after completion still succeed, so these steps can be
                // repeated.
                Assert.StartsWith("{\"result\":true", call("method=upload&examid=" + exam));
                Assert.Equal("2", Until(() => SiteHost.Scalar("SELECT \"UploadState\" FROM \"Package\" WHERE \"ExamRoomID\" = " + room).ToString(), "2"));
                Assert.StartsWith("{\"ok\":true", call("method=ExportResultPackage&examid=" + exam));
                // The room package can be imported on the center side once the site has sent its
                // results.
                Assert.Contains("\"ok\":true", SiteHost.Instance.Run(LoginTests.Admin, LoginTests.Call("Center.ImportRoomPackage", new { exid = exam, roomid = room }))[0]);
            });
        }

        private static void FetchSendAndOpen(int exam, int room, byte[] bytes, string hash, string instance)
        {
            WithCenter(client =>
            {
                // A known instance gets the exam's data; an unknown one gets -login, as checked at
                // the end.
                Assert.Contains("\"Id\":" + exam + ",", client.GetExamInfo(instance, 1000, 1));
                Assert.Contains(exam + "-" + room + ".beldario", client.GetExamCenterInfo(exam, instance));
                string h = null;
                // The true flag makes this a download: the returned id names the transfer, and h
                // receives the package hash.
                var id = client.Initialize(exam, room, true, ref h, instance);
                var got = new MemoryStream();
                // Each request asks for 100 bytes from the count already received, and a null
                // chunk ends the loop.
                for (byte[] chunk; (chunk = client.DownLoadChunk(id, got.Length, 100)) != null;) got.Write(chunk, 0, chunk.Length);
                Assert.Equal(bytes, got.ToArray());
                Assert.Equal(hash, h);
                Assert.Equal(hash, client.GetHashCode(exam + "-" + room));

                var up = client.Initialize(exam, room, false, ref h, instance);
                // AppendChunk answers the stored length: 200 after the first chunk.
                Assert.Equal(200, client.AppendChunk(up, 0, bytes.Take(200).ToArray()));
                // Rewriting 10 bytes at offset 0 leaves the length at 200, so resending an earlier
                // chunk does not cut the file short.
                Assert.Equal(200, client.AppendChunk(up, 0, bytes.Take(10).ToArray()));
                // Appending the remaining bytes at 200 brings the length to the full package size.
                Assert.Equal(bytes.Length, client.AppendChunk(up, 200, bytes.Skip(200).ToArray()));
                Assert.True(client.CheckUploadComplete(up, hash));
                // A fresh upload with a wrong hash reports incomplete.
                Assert.False(client.CheckUploadComplete(client.Initialize(exam, room, false, ref h, instance), "bad"));

                // Each client state must store the number of the site enum value of the same name,
                // so the two enums are matched by name, not by value.
                foreach (Web.centerService.Enum_TransState state in Enum.GetValues(typeof(Web.centerService.Enum_TransState)))
                {
                    client.MarkTransfer(exam, room, instance, true, state);
                    Assert.Equal((int)Enum.Parse(typeof(BELDARIO.Exam.Enum.Enum_TransState), state.ToString()), Scalar("SELECT \"DownloadState\" FROM \"Package\" WHERE \"ExamRoomID\" = " + room));
                }
                // The last state the loop marked leaves the room not downloaded, so opening is
                // refused.
                Assert.Equal("考试包还未下载完成", client.CheckCanOpenExam(instance, room, "M1"));
                client.MarkTransfer(exam, room, instance, true, Web.centerService.Enum_TransState.Donwloaded);
                // An empty answer means the room may open on machine M1.
                Assert.Equal("", client.CheckCanOpenExam(instance, room, "M1"));
                Assert.True(client.EnsureOpenExam(instance, room, "M1"));
                // After M1 opened the room, a second machine is refused.
                Assert.Equal("该考场已在另一台服务器上开考", client.CheckCanOpenExam(instance, room, "M2"));
                Assert.Equal("-login", client.GetExamInfo("unknown", 10, 1));
                Assert.Equal("-login", client.Initialize(exam, room, true, ref h, "unknown"));
            });
        }

        /// <summary>Only the refresh button lists when the edition is not Standard (= Basic, which lists the local exams).</summary>
        [Fact]
        public void ExamMgrInChildModeListsTheCentersExams()
        {
            var exam = CenterTests.NewExam();
            var name = "中心的考试" + random.Next(100000);
            SiteHost.Scalar("UPDATE \"Exams\" SET \"ExamName\" = '" + name + "' WHERE \"Id\" = " + exam);
            var session = LoginTests.Admin.Concat(new object[] { "centerServiceID", SiteHost.Instance.InSite(AddInstance, 1) }).ToArray();
            // Clears the stored mode so the Web.config mode applies, and keeps the old value for
            // the finally block.
            var mode = Mode(null);
            // Registered version and cascade school mode make the page use the center's exam list.
            SiteHost.Instance.Setting("ExamMgr/ExamMgr.aspx", "SystemInfo.Version", "Registered", "SystemInfo.SchoolMode", "级联考试服务器");
            try
            {
                // a site (in the cascade mode) whose login its center does not take keeps its center address
                Mode((int)BELDARIO.Exam.BLL.SystemInfo.SchoolExamMode.级联考试服务器);
                // The center address points at a port nothing serves, so the login fails and
                // answers no.
                Assert.Contains("\"result\":\"no\"", SiteHost.Instance.Run(new object[0], LoginTests.Handler("Web.centerExamview?method=login&username=x&password=y&centerUrl=127.0.0.9:1", null))[0]);
                // The failed login must not store the new center address.
                Assert.Equal(0, Scalar("SELECT count(*) FROM \"SystemSetting\" WHERE \"Value\" = '127.0.0.9'"));
                Mode(null);
                WithCenter(client =>
                {
                    Assert.Contains("/centerLogin.html?old=/ExamMgr/ExamMgr.aspx", SiteHost.Instance.Run(LoginTests.Admin, new[] { "page:ExamMgr/ExamMgr.aspx" })[0]);
                    var page = SiteHost.Instance.Run(session, new[] { "page:ExamMgr/ExamMgr.aspx" })[0];
                    // The first view does not show the center's exam; only the refresh below lists
                    // it.
                    Assert.DoesNotContain(name, page);
                    // Posting back with the refresh button and a page of up to 1000 exams fetches
                    // the list from the center.
                    page = SiteHost.Instance.Run(session, ScoreTests.PostBackCall("ExamMgr/ExamMgr.aspx", page, "PageBox", "1/1000", "RefreshButton", "刷新").Split('|'))[0];
                    Assert.Contains("centerExamView.aspx?examid=" + exam + "\">" + name + "</a>", page);
                });
            }
            finally
            {
                // Puts back the settings this test changed, so later tests see an unregistered
                // single-school site.
                SiteHost.Instance.Setting("ExamMgr/ExamMgr.aspx", "SystemInfo.Version", "InternatedUnregistered", "SystemInfo.SchoolMode", "本校考试");
                Mode(mode);
                SiteHost.Scalar("DELETE FROM \"Exams\" WHERE \"Id\" = " + exam);
            }
        }

        [Fact]
        public void MachinePagesShowAStableCodeRefuseAWrongPasswordAndSwitchTheMode()
        {
            var code = SiteHost.Instance.Get("machineCode.aspx");
            // The machine code is 32 uppercase hex digits and is the same on every request.
            Assert.Matches("machineCodeLabel\">[0-9A-F]{32}<", code);
            Assert.Equal(code, SiteHost.Instance.Get("machineCode.aspx"));
            // A wrong clear password leaves the code as it is and shows an error.
            Assert.Contains("清除密码错误", ImportTests.PostBack("ClearMachineCode.aspx", SiteHost.Instance.Browse("ClearMachineCode.aspx"), "TextBox1", "#1#", "Button1", "清除"));
            var mode = Mode(null);
            try
            {
                Assert.Contains("/login.htm", ImportTests.PostBack("switchMode.aspx", SiteHost.Instance.Browse("switchMode.aspx"), "SwitchToExamMode", "x"));
                // Switching stores the Content mode value in the settings table; finally restores
                // the earlier one.
                Assert.Equal(((int)BELDARIO.Exam.BLL.SystemInfo.SchoolExamMode.Content).ToString(), SiteHost.Scalar("SELECT \"Value\" FROM \"SystemSetting\" WHERE \"Name\" = 'ExamMode'"));
            }
            finally { Mode(mode); }
        }
    }
}
