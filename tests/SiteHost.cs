/*
 * Hosts the web site inside the test process and offers three ways in: full-pipeline requests
 * through HttpRuntime (Get, Browse, Soap), direct in-context calls of web methods, handlers,
 * controls and pages (Run), and reflection on the site's configuration (Setting). Instance creates
 * the ASP.NET application domain once and returns a proxy, so every instance method runs inside
 * the site while static helpers such as Hidden, Form and Scalar run in the caller's domain. Two
 * SimpleWorkerRequest subclasses supply the verb, headers and preloaded body a server would, and
 * record status, content type and the session cookie. Run keeps one session container per call
 * sequence, seeded from a key/value array and replaced afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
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
        /// <summary>
        /// The site folder, four levels above the test binaries' folder; the same object serves as
        /// the lock for creating the host.
        /// </summary>
        public static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "src"));

        private static SiteHost instance;

        public static SiteHost Instance
        {
            get
            {
                // The lock keeps concurrently running tests from creating two hosts.
                lock (Root)
                {
                    if (instance == null)
                    {
                        // CreateApplicationHost loads SiteHost from the site's bin folder, so the
                        // test assembly is copied there first, overwriting any earlier copy.
                        File.Copy(typeof(SiteHost).Assembly.Location, Path.Combine(Root, "bin", "Tests.dll"), true);
                        instance = (SiteHost)ApplicationHost.CreateApplicationHost(typeof(SiteHost), "/", Root);
                        File.Delete(Path.Combine(Root, "version.txt"));
                        // The first request starts the application, so Application_Start has run
                        // before any test call reaches the site.
                        instance.Get("showVersion.aspx");
                    }
                    return instance;
                }
            }
        }

        /// <summary>
        /// A null lease keeps the cross-domain proxy alive for the whole run instead of letting
        /// remoting drop it when idle.
        /// </summary>
        public override object InitializeLifetimeService() { return null; }

        /// <summary>
        /// A full-pipeline request that carries an optional body, the browser cookie and a
        /// SOAPAction, and records the status, content type and new session cookie; Done is set
        /// when ASP.NET ends the request.
        /// </summary>
        private class Request : SimpleWorkerRequest
        {
            public readonly ManualResetEvent Done = new ManualResetEvent(false);
            public int Status = 200;
            public byte[] Body;
            public string ContentType, Cookie, Action, Type;
            private readonly string page, pathInfo;
            public Request(string page, string query, TextWriter output) : base(page, query, output)
            {
                // Splits a web-service path into the .asmx file and its path info: for
                // "Web.asmx/GetX" IndexOf gives 3 and i is 4, so page becomes "Web.asmx" and
                // pathInfo "/GetX". Without .asmx/, i is 0 and the whole page is kept.
                var i = page.IndexOf(".asmx/", StringComparison.Ordinal) + 1;
                this.page = i > 0 ? page.Substring(0, i + 4) : page;
                pathInfo = i > 0 ? page.Substring(i + 4) : "";
            }
            /// <summary>
            /// A body makes the request a POST; without one it is a GET.
            /// </summary>
            public override string GetHttpVerbName() { return Body == null ? "GET" : "POST"; }
            public override string GetKnownRequestHeader(int index)
            {
                // The cookie is answered whether or not there is a body, while content type and
                // length are answered only with one.
                if (index == HeaderCookie) return Cookie;
                if (Body != null && index == HeaderContentType) return ContentType;
                if (Body != null && index == HeaderContentLength) return Body.Length.ToString();
                return base.GetKnownRequestHeader(index);
            }
            public override byte[] GetPreloadedEntityBody() { return Body; }
            public override string GetUnknownRequestHeader(string name) { return name == "SOAPAction" ? Action : base.GetUnknownRequestHeader(name); }
            public override bool IsEntireEntityBodyIsPreloaded() { return Body != null; }
            /// <summary>
            /// A Set-Cookie is routed to the unknown-header path so the session cookie is captured
            /// in one place; the content type is kept for Get's type output.
            /// </summary>
            public override void SendKnownResponseHeader(int index, string value) { if (index == HeaderSetCookie) SendUnknownResponseHeader("Set-Cookie", value); if (index == HeaderContentType) Type = value; }
            /// <summary>
            /// Keeps only the name=value part of a session cookie, e.g. "ASP.NET_SessionId=abc;
            /// path=/" becomes "ASP.NET_SessionId=abc"; other cookies are ignored.
            /// </summary>
            public override void SendUnknownResponseHeader(string name, string value) { if (name == "Set-Cookie" && value.StartsWith("ASP.NET_SessionId=")) Cookie = value.Split(';')[0]; }
            /// <summary>
            /// The URI joins file and path info again, while the file path and translated path
            /// point at the .asmx or page itself under Root.
            /// </summary>
            public override string GetUriPath() { return "/" + page + pathInfo; }
            public override string GetFilePath() { return "/" + page; }
            public override string GetPathInfo() { return pathInfo; }
            public override string GetFilePathTranslated() { return Path.Combine(Root, page); }
            public override void SendStatus(int statusCode, string statusDescription) { Status = statusCode; base.SendStatus(statusCode, statusDescription); }
            /// <summary>
            /// Releases the waiting caller once the pipeline has finished.
            /// </summary>
            public override void EndOfRequest() { Done.Set(); }
        }

        /// <summary>Runs a request through the whole ASP.NET pipeline; answers "status\nbody" (with type: "status\nContent-Type\nbody").</summary>
        public string Get(string page, string query = "", bool type = false)
        {
            var output = new StringWriter();
            var request = new Request(page, query, output);
            HttpRuntime.ProcessRequest(request);
            // Waits at most two minutes; the result of the wait is ignored, so after a timeout the
            // status and output gathered so far are returned.
            request.Done.WaitOne(TimeSpan.FromMinutes(2));
            return request.Status + "\n" + (type ? request.Type + "\n" : "") + output;
        }

        /// <summary>
        /// The session cookie Browse sends and refreshes; it is null until a response sets one.
        /// </summary>
        private string cookie;

        /// <summary>As Get, posting the body when there is one, in one session (a browser's cookie) until NewBrowser.</summary>
        public string Browse(string page, string query = "", byte[] body = null, string contentType = "application/x-www-form-urlencoded")
        {
            var output = new StringWriter();
            var request = new Request(page, query, output) { Body = body, ContentType = contentType, Cookie = cookie };
            HttpRuntime.ProcessRequest(request);
            request.Done.WaitOne(TimeSpan.FromMinutes(2));
            // A response without a new session cookie leaves the sent one in the request, so the
            // same session carries over.
            cookie = request.Cookie;
            return request.Status + "\n" + output;
        }

        /// <summary>
        /// Forgets the cookie so the next Browse starts a new session.
        /// </summary>
        public void NewBrowser() { cookie = null; }

        /// <summary>A SOAP 1.1 request with its SOAPAction header; answers "status\nbody".</summary>
        public string Soap(string page, byte[] body, string action)
        {
            var output = new StringWriter();
            // Sent without a cookie, so no SOAP request shares a session with earlier ones.
            var request = new Request(page, "", output) { Body = body, ContentType = "text/xml; charset=utf-8", Action = action };
            HttpRuntime.ProcessRequest(request);
            request.Done.WaitOne(TimeSpan.FromMinutes(2));
            return request.Status + "\n" + output;
        }

        /// <summary>Runs a static method of the tests inside the site (as a table only the site holds needs).</summary>
        public object InSite(Func<object, object> f, object arg) { return f(arg); }

        /// <summary>
        /// An in-context request for Run and Setting that never passes through HttpRuntime; it only
        /// supplies the verb, content type, length, optional referer and preloaded form.
        /// </summary>
        private class FormRequest : SimpleWorkerRequest
        {
            private readonly byte[] body;
            private readonly string contentType, referer;
            public FormRequest(string page, string query, string form, string contentType, TextWriter output, string referer = null) : base(page, query, output)
            {
                this.referer = referer;
                this.contentType = contentType ?? "application/x-www-form-urlencoded";
                // Multipart bodies use the same code page as ScoreTests.Upload so every byte maps
                // back unchanged, and other forms are UTF-8; a null form leaves the body null and
                // the request a GET.
                body = form == null ? null : (this.contentType.StartsWith("multipart") ? System.Text.Encoding.GetEncoding(28591) : System.Text.Encoding.UTF8).GetBytes(form);
            }
            public override string GetHttpVerbName() { return body == null ? "GET" : "POST"; }
            public override string GetKnownRequestHeader(int index)
            {
                if (body != null && index == HeaderContentType) return contentType;
                if (index == HeaderReferer && referer != null) return referer;
                if (body != null && index == HeaderContentLength) return body.Length.ToString();
                return base.GetKnownRequestHeader(index);
            }
            public override byte[] GetPreloadedEntityBody() { return body; }
            /// <summary>
            /// Always reports the body as fully preloaded, so ASP.NET takes the form from
            /// GetPreloadedEntityBody.
            /// </summary>
            public override bool IsEntireEntityBodyIsPreloaded() { return true; }
            public override int GetLocalPort() { return 8080; }
        }

        /// <summary>
        /// Runs, inside the site, a sequence of calls in one request context whose session first holds the
        /// given (key, value) pairs, as a login would have written them. A call is
        /// { "Method", json } for a web method of Web.User (or "Service.Method" of Web.Service; a void one answers what it writes), its arguments taken from the JSON object by name
        /// as the JSON protocol does; { "handler:Type?query", body, contentType } for a handler; or
        /// { "control:~/x.ascx" } to render a user control on a page of its own; { "page:x.aspx?query", form, contentType, referer } for a page. Answers the JSON of each
        /// result, or the output of the handler or control.
        /// </summary>
        public string[] Run(object[] session, params string[][] calls)
        {
            // One serializer turns arguments and results to and from JSON for every call of the
            // sequence.
            var json = new System.Web.Script.Serialization.JavaScriptSerializer();
            var results = new string[calls.Length];
            for (int c = 0; c < calls.Length; c++)
            {
                var call = calls[c];
                var target = call[0].Split(new[] { '?' }, 2);
                var output = new StringWriter();
                // Page calls request the page's own path, and all other calls are made as requests
                // to Web.asmx. Only handler and page calls post call[1] as a body, because for a
                // web method it holds the JSON arguments. call[2] and call[3] give content type
                // and referer.
                var context = new HttpContext(new FormRequest(call[0].StartsWith("page:") ? target[0].Substring(5) : "Web.asmx", target.Length > 1 ? target[1] : "",
                    (call[0].StartsWith("handler:") || call[0].StartsWith("page:")) && call.Length > 1 ? call[1] : null, call.Length > 2 ? call[2] : null, output, call.Length > 3 ? call[3] : null));
                // All calls of one Run share the same session container, seeded only before the
                // first call, so a later call sees what an earlier one stored.
                SessionStateUtility.AddHttpSessionStateToContext(context, sessionState);
                if (c == 0)
                    for (int i = 0; i < session.Length; i += 2) context.Session[(string)session[i]] = session[i + 1];
                // Set for the length of the call so site code reading HttpContext.Current finds
                // this context; it is cleared in finally.
                HttpContext.Current = context;
                try
                {
                    // Handler types are looked up by name in the Web assembly and created fresh; a
                    // missing type throws rather than yielding null.
                    if (call[0].StartsWith("handler:"))
                    {
                        ((IHttpHandler)Activator.CreateInstance(Type.GetType(target[0].Substring(8) + ", Web", true))).ProcessRequest(context);
                        // Flushing pushes the buffered response into the StringWriter before it is
                        // read.
                        context.Response.Flush();
                        results[c] = output.ToString();
                    }
                    else if (call[0].StartsWith("control:"))
                    {
                        // A control needs a page and a server form to render in, and the
                        // ScriptManager is added ahead of it because controls using AJAX features
                        // require one on the page.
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
                        // A dotted name such as "Scheme.UpdateScheme_QUICK" selects Web.Scheme,
                        // and a bare name selects Web.User; the last segment is always the method
                        // name.
                        var name = call[0].Split('.');
                        var type = name.Length > 1 ? Type.GetType("Web." + name[0] + ", Web", true) : typeof(Web.User);
                        var method = type.GetMethod(name[name.Length - 1]);
                        // Without a JSON argument the call has no named arguments.
                        var values = call.Length > 1 ? (System.Collections.Generic.IDictionary<string, object>)json.DeserializeObject(call[1]) : new System.Collections.Generic.Dictionary<string, object>();
                        // Each parameter is filled by name: a missing one takes its declared
                        // default, and a Stream gets the string's UTF-8 bytes. Anything else is
                        // serialized back to JSON and deserialized into the parameter type,
                        // turning nested dictionaries and arrays into typed values such as int
                        // arrays.
                        var args = Array.ConvertAll(method.GetParameters(), p => !values.ContainsKey(p.Name) ? p.DefaultValue
                            : p.ParameterType == typeof(Stream) ? new MemoryStream(System.Text.Encoding.UTF8.GetBytes((string)values[p.Name])) : json.Deserialize(json.Serialize(values[p.Name]), p.ParameterType));
                        // Each call runs on a new instance of the service class.
                        var result = method.Invoke(Activator.CreateInstance(type), args);
                        context.Response.Flush();
                        // A void method answers what it wrote to the response, and any other
                        // method answers its return value as JSON.
                        results[c] = method.ReturnType == typeof(void) ? output.ToString() : json.Serialize(result);
                    }
                }
                catch (System.Reflection.TargetInvocationException e)
                {
                    // Reflection wraps an exception thrown by the invoked method or a reflectively
                    // created object. Such an exception becomes an "exception: Type: message"
                    // result, and the remaining calls still run. Other exceptions leave Run.
                    results[c] = "exception: " + e.InnerException.GetType().Name + ": " + e.InnerException.Message;
                }
                finally { HttpContext.Current = null; }
            }
            // A fresh session after each Run keeps one test's session values out of the next.
            sessionState = NewSession();
            return results;
        }

        /// <summary>
        /// The session container the next Run uses.
        /// </summary>
        private HttpSessionStateContainer sessionState = NewSession();

        private static HttpSessionStateContainer NewSession()
        {
            // The id is the first 24 of the 32 hex digits of a new GUID; the container is a new,
            // writable, in-process, cookie-based session with a 20-minute timeout.
            return new HttpSessionStateContainer(Guid.NewGuid().ToString("N").Substring(0, 24), new SessionStateItemCollection(),
                new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false);
        }

        /// <summary>Sets appSettings inside the site (key, value, ...) as the page (of its folder) reads them, as an edition or mode a test needs.</summary>
        public void Setting(string page, params string[] pairs)
        {
            // A context for the given page is current only while AppSettings is fetched.
            HttpContext.Current = new HttpContext(new FormRequest(page, "", null, null, new StringWriter()));
            var settings = System.Configuration.ConfigurationManager.AppSettings;
            HttpContext.Current = null;
            // The collection is read-only by default; clearing its non-public IsReadOnly flag lets
            // values be overwritten in place, and they stay changed in the site until set again.
            typeof(System.Collections.Specialized.NameObjectCollectionBase).GetProperty("IsReadOnly", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(settings, false, null);
            for (int i = 0; i < pairs.Length; i += 2) settings[pairs[i]] = pairs[i + 1];
        }

        /// <summary>The page's hidden fields (view state ...) as a browser posts them back, with these fields.</summary>
        public static string[] Hidden(string page, params string[] fields)
        {
            // Finds only hidden inputs whose attributes come in the order name, id, value, and
            // HTML-decodes their values. Inputs named in fields are skipped and the given fields
            // are appended instead. For example, a hidden __VIEWSTATE of "a&amp;b" with fields
            // ("Button1", "x") yields ["__VIEWSTATE", "a&b", "Button1", "x"].
            return Regex.Matches(page, "<input type=\"hidden\" name=\"([^\"]+)\" id=\"[^\"]*\" value=\"([^\"]*)\"").Cast<Match>()
                .Where(m => !fields.Contains(m.Groups[1].Value)).SelectMany(m => new[] { m.Groups[1].Value, WebUtility.HtmlDecode(m.Groups[2].Value) }).Concat(fields).ToArray();
        }

        /// <summary>The same, url-encoded as the posted form.</summary>
        public static string Form(string page, params string[] fields)
        {
            var all = Hidden(page, fields);
            // Names are sent as they are and values URL-encoded, pair by pair, so ["a", "1 2",
            // "b", "x"] becomes "a=1+2&b=x".
            return string.Join("&", Enumerable.Range(0, all.Length / 2).Select(i => all[2 * i] + "=" + WebUtility.UrlEncode(all[2 * i + 1])));
        }

        public static object Scalar(string sql)
        {
            // Reading Instance first makes sure the site is up, so Application_Start has run
            // against the database before any direct SQL.
            var started = Instance;
            // Opens a new connection for each statement, and the statement text is run as given.
            using (var conn = new NpgsqlConnection("Host=127.0.0.1;Port=5432;Database=exam;Username=exam;Password=exam"))
            {
                conn.Open();
                // Returns the first column of the first row as a plain object, for the caller to
                // cast or concatenate.
                using (var cmd = new NpgsqlCommand(sql, conn)) return cmd.ExecuteScalar();
            }
        }
    }
}
