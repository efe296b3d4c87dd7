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

namespace Tests
{
    /// <summary>CenterService.asmx through the generated client, over HTTP: a listener passes requests to the in-process site.</summary>
    public class CascadeTests
    {
        private static readonly Random random = new Random();

        private static int Scalar(string sql) { return Convert.ToInt32(SiteHost.Scalar(sql)); }

        private static string Md5(byte[] b) { return BELDARIO.Exam.BLL.Security.MD5.Encrypt(new MemoryStream(b)); }

        /// <summary>Runs the test with a client of the center served at a port of its own.</summary>
        private static void WithCenter(Action<CenterServiceSoapClient> test)
        {
            var port = 8090 + random.Next(50);
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var c = listener.GetContext();
                        var body = new MemoryStream();
                        c.Request.InputStream.CopyTo(body);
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
            var binding = new BasicHttpBinding { MaxReceivedMessageSize = int.MaxValue };
            binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
            try { test(new CenterServiceSoapClient(binding, new EndpointAddress("http://127.0.0.1:" + port + "/centerService.asmx"))); }
            finally { listener.Stop(); }
        }

        /// <summary>An entry in the service's instance table for the user, as Login adds it.</summary>
        private static object AddInstance(object userId)
        {
            var table = (Hashtable)typeof(Web.CenterService).GetField("instanceContainer", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            var type = typeof(Web.CenterService).GetNestedType("CenterServiceInstance", BindingFlags.NonPublic);
            var entry = Activator.CreateInstance(type, true);
            type.GetProperty("UserID").SetValue(entry, userId, null);
            type.GetProperty("loginTime").SetValue(entry, DateTime.Now, null);
            var id = Guid.NewGuid().ToString();
            table.Add(id, entry);
            return id;
        }

        [Fact]
        public void LoginKeepsTheLicenceVersionAndLocationChecks()
        {
            var name = "site" + random.Next(100000);
            Scalar("INSERT INTO \"UserInfo\" (\"UserName\", \"Password\", \"Active_Flag\", \"LimitIP\") VALUES ('" + name + "', 'p', 0, '10.1.1.1') RETURNING \"Id\"");
            WithCenter(client =>
            {
                Assert.Equal("-加密不成功", client.Login("admin", Md5(Encoding.UTF8.GetBytes("123456")), true, "1.0"));
                Assert.StartsWith("-locationError-", client.Login(name, "p", false, "1.0"));
                SiteHost.Scalar("INSERT INTO \"SystemSetting\" (\"Name\", \"Value\") VALUES ('专线客户端版本强制更新', '9.9')");
                try { Assert.Equal("-请先更新至9.9后再试", client.Login("admin", "x", true, "1.0")); }
                finally { SiteHost.Scalar("DELETE FROM \"SystemSetting\" WHERE \"Name\" = '专线客户端版本强制更新'"); }
            });
        }

        [Fact]
        public void ASitesAdministratorFetchesThePackageSendsResultsAndOpensTheRoom()
        {
            var exam = Scalar("INSERT INTO \"Exams\" (\"ExamName\", \"CreaterID\") VALUES ('级联考试', 1) RETURNING \"Id\"");
            var room = Scalar("INSERT INTO \"ExamRoom\" (\"ExamID\", \"RoomName\") VALUES (" + exam + ", '一室') RETURNING \"Id\"");
            var bytes = new byte[100000];
            random.NextBytes(bytes);
            var name = exam + "-" + room + ".beldario";
            Directory.CreateDirectory(Path.Combine(SiteHost.Root, "packages", "exam", exam.ToString()));
            File.WriteAllBytes(Path.Combine(SiteHost.Root, "packages", "exam", exam.ToString(), name), bytes);
            var hash = Md5(bytes);
            Scalar("INSERT INTO \"Package\" (\"ExamID\", \"ExamRoomID\", \"ExamPackageName\", \"ExamPackageHashCode\", \"ExamPackageSize\", \"GenerateState\") VALUES ("
                + exam + ", " + room + ", '" + name + "', '" + hash + "', 100000, " + (int)BELDARIO.Exam.Enum.Enum_DataPackageState.已生成 + ") RETURNING \"Id\"");
            var instance = (string)SiteHost.Instance.InSite(AddInstance, 1);
            WithCenter(client =>
            {
                Assert.Contains("级联考试", client.GetExamInfo(instance, 100, 1));
                Assert.Contains(name, client.GetExamCenterInfo(exam, instance));
                string h = null;
                var id = client.Initialize(exam, room, true, ref h, instance);
                var got = new MemoryStream();
                for (byte[] chunk; (chunk = client.DownLoadChunk(id, got.Length, 30000)) != null;) got.Write(chunk, 0, chunk.Length);
                Assert.Equal(bytes, got.ToArray());
                Assert.Equal(hash, h);
                Assert.Equal(hash, client.GetHashCode(exam + "-" + room));

                var up = client.Initialize(exam, room, false, ref h, instance);
                Assert.Equal(60000, client.AppendChunk(up, 0, bytes.Take(60000).ToArray()));
                Assert.Equal(60000, client.AppendChunk(up, 0, bytes.Take(10).ToArray()));
                Assert.Equal(100000, client.AppendChunk(up, 60000, bytes.Skip(60000).ToArray()));
                Assert.True(client.CheckUploadComplete(up, hash));
                Assert.False(client.CheckUploadComplete(client.Initialize(exam, room, false, ref h, instance), "bad"));

                foreach (Web.centerService.Enum_TransState state in Enum.GetValues(typeof(Web.centerService.Enum_TransState)))
                {
                    client.MarkTransfer(exam, room, instance, true, state);
                    Assert.Equal((int)Enum.Parse(typeof(BELDARIO.Exam.Enum.Enum_TransState), state.ToString()), Scalar("SELECT \"DownloadState\" FROM \"Package\" WHERE \"ExamRoomID\" = " + room));
                }
                Assert.Equal("考试包还未下载完成", client.CheckCanOpenExam(instance, room, "M1"));
                client.MarkTransfer(exam, room, instance, true, Web.centerService.Enum_TransState.Donwloaded);
                Assert.Equal("", client.CheckCanOpenExam(instance, room, "M1"));
                Assert.True(client.EnsureOpenExam(instance, room, "M1"));
                Assert.Equal("该考场已在另一台服务器上开考", client.CheckCanOpenExam(instance, room, "M2"));
                Assert.Equal("-login", client.GetExamInfo("unknown", 10, 1));
                Assert.Equal("-login", client.Initialize(exam, room, true, ref h, "unknown"));
            });
        }
    }
}
