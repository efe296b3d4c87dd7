using System;
using System.IO;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using System.Web.SessionState;
using Npgsql;

namespace Tests
{
    /// <summary>
    /// The site (src/) hosted in process: its own AppDomain, Web.config and bin, as ASP.NET runs it.
    /// One host for the whole run; the first request runs Application_Start against the fresh database.
    /// </summary>
    public class SiteHost : MarshalByRefObject
    {
        public static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "src"));

        private static SiteHost instance;

        public static SiteHost Instance
        {
            get
            {
                lock (Root)
                {
                    if (instance == null)
                    {
                        File.Copy(typeof(SiteHost).Assembly.Location, Path.Combine(Root, "bin", "Tests.dll"), true);
                        instance = (SiteHost)ApplicationHost.CreateApplicationHost(typeof(SiteHost), "/", Root);
                    }
                    return instance;
                }
            }
        }

        public override object InitializeLifetimeService() { return null; }

        private class Request : SimpleWorkerRequest
        {
            public readonly ManualResetEvent Done = new ManualResetEvent(false);
            public int Status = 200;
            public Request(string page, string query, TextWriter output) : base(page, query, output) { }
            public override void SendStatus(int statusCode, string statusDescription) { Status = statusCode; base.SendStatus(statusCode, statusDescription); }
            public override void EndOfRequest() { Done.Set(); }
        }

        /// <summary>Runs a request through the whole ASP.NET pipeline; answers "status\nbody".</summary>
        public string Get(string page, string query = "")
        {
            var output = new StringWriter();
            var request = new Request(page, query, output);
            HttpRuntime.ProcessRequest(request);
            request.Done.WaitOne(TimeSpan.FromMinutes(2));
            return request.Status + "\n" + output;
        }

        /// <summary>
        /// Runs action inside the site with a request context whose session holds the given
        /// (key, value) pairs, as a login would have written them; answers what action returns.
        /// </summary>
        public string InSession(Func<string> action, params object[] session)
        {
            var context = new HttpContext(new SimpleWorkerRequest("Web.asmx", "", new StringWriter()));
            var container = new HttpSessionStateContainer(Guid.NewGuid().ToString("N").Substring(0, 24), new SessionStateItemCollection(),
                new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false);
            SessionStateUtility.AddHttpSessionStateToContext(context, container);
            for (int i = 0; i < session.Length; i += 2) context.Session[(string)session[i]] = session[i + 1];
            HttpContext.Current = context;
            try { return action(); }
            finally { HttpContext.Current = null; }
        }

        public static object Scalar(string sql)
        {
            using (var conn = new NpgsqlConnection("Host=127.0.0.1;Port=5432;Database=exam;Username=exam;Password=exam"))
            {
                conn.Open();
                using (var cmd = new NpgsqlCommand(sql, conn)) return cmd.ExecuteScalar();
            }
        }
    }
}
