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
            private readonly string page;
            public Request(string page, string query, TextWriter output) : base(page, query, output) { this.page = page; }
            public override string GetUriPath() { return "/" + page; }
            public override string GetFilePath() { return "/" + page; }
            public override string GetPathInfo() { return ""; }
            public override string GetFilePathTranslated() { return Path.Combine(Root, page); }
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
            private readonly string contentType;
            public FormRequest(string page, string query, string form, string contentType, TextWriter output) : base(page, query, output)
            {
                this.contentType = contentType ?? "application/x-www-form-urlencoded";
                body = form == null ? null : (this.contentType.StartsWith("multipart") ? System.Text.Encoding.GetEncoding(28591) : System.Text.Encoding.UTF8).GetBytes(form);
            }
            public override string GetHttpVerbName() { return body == null ? "GET" : "POST"; }
            public override string GetKnownRequestHeader(int index)
            {
                if (body != null && index == HeaderContentType) return contentType;
                if (body != null && index == HeaderContentLength) return body.Length.ToString();
                return base.GetKnownRequestHeader(index);
            }
            public override byte[] GetPreloadedEntityBody() { return body; }
            public override bool IsEntireEntityBodyIsPreloaded() { return true; }
        }

        /// <summary>
        /// Runs, inside the site, a sequence of calls in one request context whose session first holds the
        /// given (key, value) pairs, as a login would have written them. A call is
        /// { "Method", json } for a web method of Web.User ("Service.Method" for another service), its arguments taken from the JSON object by name
        /// as the JSON protocol does; { "handler:Type?query", body, contentType } for a handler; or
        /// { "control:~/x.ascx" } to render a user control on a page of its own; { "page:x.aspx?query", form } for a page. Answers the JSON of each
        /// result, or the output of the handler or control.
        /// </summary>
        public string[] Run(object[] session, params string[][] calls)
        {
            var json = new System.Web.Script.Serialization.JavaScriptSerializer();
            var results = new string[calls.Length];
            for (int c = 0; c < calls.Length; c++)
            {
                var call = calls[c];
                var target = call[0].Split(new[] { '?' }, 2);
                var output = new StringWriter();
                var context = new HttpContext(new FormRequest(call[0].StartsWith("page:") ? target[0].Substring(5) : "Web.asmx", target.Length > 1 ? target[1] : "",
                    call[0].StartsWith("handler:") && call.Length > 1 ? call[1] : null, call.Length > 2 ? call[2] : null, output));
                SessionStateUtility.AddHttpSessionStateToContext(context, sessionState);
                if (c == 0)
                    for (int i = 0; i < session.Length; i += 2) context.Session[(string)session[i]] = session[i + 1];
                HttpContext.Current = context;
                try
                {
                    if (call[0].StartsWith("handler:"))
                    {
                        ((IHttpHandler)Activator.CreateInstance(Type.GetType(target[0].Substring(8) + ", Web", true))).ProcessRequest(context);
                        context.Response.Flush();
                        results[c] = output.ToString();
                    }
                    else if (call[0].StartsWith("control:"))
                    {
                        var page = new System.Web.UI.Page();
                        var form = new System.Web.UI.HtmlControls.HtmlForm();
                        page.Controls.Add(form);
                        form.Controls.Add(new System.Web.UI.ScriptManager());
                        form.Controls.Add(page.LoadControl(call[0].Substring(8)));
                        ((IHttpHandler)page).ProcessRequest(context);
                        context.Response.Flush();
                        results[c] = output.ToString();
                    }
                    else if (call[0].StartsWith("page:"))
                    {
                        ((IHttpHandler)System.Web.Compilation.BuildManager.CreateInstanceFromVirtualPath("~/" + target[0].Substring(5), typeof(System.Web.UI.Page))).ProcessRequest(context);
                        context.Response.Flush();
                        results[c] = output.ToString();
                    }
                    else
                    {
                        var service = call[0].Contains(".") ? Type.GetType("Web." + call[0].Split('.')[0] + ", Web", true) : typeof(Web.User);
                        var method = service.GetMethod(call[0].Substring(call[0].IndexOf('.') + 1));
                        var values = call.Length > 1 ? (System.Collections.Generic.IDictionary<string, object>)json.DeserializeObject(call[1]) : new System.Collections.Generic.Dictionary<string, object>();
                        var args = Array.ConvertAll(method.GetParameters(), p => !values.ContainsKey(p.Name) ? p.DefaultValue
                            : p.ParameterType == typeof(Stream) ? new MemoryStream(System.Text.Encoding.UTF8.GetBytes((string)values[p.Name])) : json.Deserialize(json.Serialize(values[p.Name]), p.ParameterType));
                        results[c] = json.Serialize(method.Invoke(Activator.CreateInstance(service), args));
                    }
                }
                catch (System.Reflection.TargetInvocationException e)
                {
                    results[c] = "exception: " + e.InnerException.GetType().Name + ": " + e.InnerException.Message;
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

        /// <summary>Sets appSettings inside the site (key, value, ...), as an edition or mode a test needs.</summary>
        public void Setting(params string[] pairs)
        {
            HttpContext.Current = new HttpContext(new FormRequest("Web.asmx", "", null, null, new StringWriter()));
            var settings = System.Configuration.ConfigurationManager.AppSettings;
            HttpContext.Current = null;
            typeof(System.Collections.Specialized.NameObjectCollectionBase).GetProperty("IsReadOnly", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(settings, false, null);
            for (int i = 0; i < pairs.Length; i += 2) settings[pairs[i]] = pairs[i + 1];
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
