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
                        File.Delete(Path.Combine(Root, "version.txt"));
                        instance.Get("showVersion.aspx");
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

        private class FormRequest : SimpleWorkerRequest
        {
            private readonly byte[] body;
            public FormRequest(string page, string query, string form, TextWriter output) : base(page, query, output)
            {
                body = form == null ? null : System.Text.Encoding.UTF8.GetBytes(form);
            }
            public override string GetHttpVerbName() { return body == null ? "GET" : "POST"; }
            public override string GetKnownRequestHeader(int index)
            {
                if (body != null && index == HeaderContentType) return "application/x-www-form-urlencoded";
                if (body != null && index == HeaderContentLength) return body.Length.ToString();
                return base.GetKnownRequestHeader(index);
            }
            public override byte[] GetPreloadedEntityBody() { return body; }
            public override bool IsEntireEntityBodyIsPreloaded() { return true; }
        }

        /// <summary>
        /// Runs, inside the site, a sequence of web methods of Web.User ("Method", args...) or, for
        /// "handler:Type", that handler's ProcessRequest with args[0] as posted form, all in one request
        /// whose session holds the given (key, value) pairs, as a login would have written them.
        /// Answers the JSON of each result (a handler's: its output).
        /// </summary>
        public string[] Run(object[] session, params object[][] calls)
        {
            var results = new string[calls.Length];
            for (int c = 0; c < calls.Length; c++)
            {
                var name = (string)calls[c][0];
                var args = new object[calls[c].Length - 1];
                Array.Copy(calls[c], 1, args, 0, args.Length);
                var output = new StringWriter();
                var context = new HttpContext(new FormRequest("Web.asmx", "", name.StartsWith("handler:") ? (string)args[0] : null, output));
                SessionStateUtility.AddHttpSessionStateToContext(context, sessionState);
                if (c == 0)
                    for (int i = 0; i < session.Length; i += 2) context.Session[(string)session[i]] = session[i + 1];
                HttpContext.Current = context;
                try
                {
                    if (name.StartsWith("handler:"))
                    {
                        ((IHttpHandler)Activator.CreateInstance(Type.GetType(name.Substring(8) + ", Web", true))).ProcessRequest(context);
                        context.Response.Flush();
                        results[c] = output.ToString();
                    }
                    else
                    {
                        var service = new Web.User();
                        var result = typeof(Web.User).GetMethod(name).Invoke(service, args);
                        results[c] = new System.Web.Script.Serialization.JavaScriptSerializer().Serialize(result);
                    }
                }
                finally { HttpContext.Current = null; }
            }
            sessionState = NewSession();
            return results;
        }

        private HttpSessionStateContainer sessionState = NewSession();

        private static HttpSessionStateContainer NewSession()
        {
            return new HttpSessionStateContainer(Guid.NewGuid().ToString("N").Substring(0, 24), new SessionStateItemCollection(),
                new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false);
        }

        public static object Scalar(string sql)
        {
            var started = Instance;
            using (var conn = new NpgsqlConnection("Host=127.0.0.1;Port=5432;Database=exam;Username=exam;Password=exam"))
            {
                conn.Open();
                using (var cmd = new NpgsqlCommand(sql, conn)) return cmd.ExecuteScalar();
            }
        }
    }
}
