// Stand-in for a Jira Server with the JEMH mail handler and the add-in's licence plugin: an
// HttpListener on http://127.0.0.1:<port>/ that answers the REST paths JiraRestClient calls and
// the two pages the add-in opens (secure/CreateIssue.jspa, browse/KEY), computed from the
// in-memory JiraState. The licence path always refuses. Run: mono JiraServer.exe <port> [seed.json]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using MimeKit;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace JiraStub
{
    public class JiraServer : IDisposable
    {
        private const string Api = "rest/api/latest/";
        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, string> sessions = new Dictionary<string, string>();

        public JiraState State { get; }
        public int Port { get; }
        public string BaseUrl => "http://127.0.0.1:" + Port;

        public JiraServer(int port, string seedPath = null)
        {
            Port = port;
            State = JiraState.Load(seedPath ?? Path.Combine(Path.GetDirectoryName(typeof(JiraServer).Assembly.Location), "seed.json"));
            listener.Prefixes.Add(BaseUrl + "/");
        }

        public static void Main(string[] args)
        {
            var server = new JiraServer(int.Parse(args[0]), args.Length > 1 ? args[1] : null);
            server.Start();
            Console.WriteLine("Jira stand-in listening on " + server.BaseUrl + "/");
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            if (listener.IsListening) listener.Close();
        }

        public void Dispose()
        {
            Stop();
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                try
                {
                    lock (State) Handle(context.Request, context.Response);
                }
                catch (Exception e)
                {
                    try { Json(context.Response, 500, new { errorMessages = new[] { e.Message }, errors = new { } }); } catch (Exception) { }
                }
            }
        }

        private void Handle(HttpListenerRequest req, HttpListenerResponse res)
        {
            string path = req.Url.AbsolutePath.Trim('/'), method = req.HttpMethod;
            var query = req.QueryString;
            string body = req.ContentType != null && req.ContentType.StartsWith("multipart/") ? null : new StreamReader(req.InputStream, Encoding.UTF8).ReadToEnd();
            Match arg = null;
            Func<string, string, bool> route = (m, pattern) => m == method && (arg = Regex.Match(path, "^" + pattern + "$")).Success;

            User user = BasicUser(req);
            // Only Basic credentials are checked on REST paths. The JSESSIONID cookie issued by
            // rest/auth/1/session is honoured only by the create page here, whereas Jira also
            // accepts that cookie on REST calls. serverInfo answers 401 here without credentials
            // too, while Jira serves it to anonymous callers.
            if (path.StartsWith("rest/") && path != "rest/auth/1/session" && user == null)
            {
                Json(res, 401, new { errorMessages = new[] { "You are not authenticated. Wrong user name or password." }, errors = new { } });
                return;
            }

            if (route("GET", Api + "serverInfo"))
                Json(res, 200, new { baseUrl = BaseUrl, version = State.Version, versionNumbers = State.Version.Split('.').Select(int.Parse), deploymentType = "Server", serverTitle = State.ServerTitle });
            else if (route("GET", Api + "user"))
            {
                var u = State.User(query["username"]);
                if (u == null) Json(res, 404, Errors("The user named '" + query["username"] + "' does not exist"));
                else Json(res, 200, UserJson(u));
            }
            else if (route("GET", Api + "project"))
                Json(res, 200, State.Projects.Select(ProjectJson));
            else if (route("GET", Api + "project/([^/]+)"))
            {
                var p = State.Project(arg.Groups[1].Value);
                if (p == null) Json(res, 404, Errors("No project could be found with key '" + arg.Groups[1].Value + "'."));
                else Json(res, 200, ProjectJson(p));
            }
            else if (route("GET", Api + "status"))
                Json(res, 200, State.Statuses.Select(s => new { self = BaseUrl + "/rest/api/2/status/" + s.Id, id = s.Id, name = s.Name }));
            else if (route("GET", Api + "issuetype"))
                Json(res, 200, State.IssueTypes.Select(t => new { self = BaseUrl + "/rest/api/2/issuetype/" + t.Id, id = t.Id, name = t.Name, subtask = t.Subtask }));
            else if (route("GET", Api + "field"))
                Json(res, 200, State.Fields.Select(f => new { id = f.Id, name = f.Name, custom = f.Custom, schema = f.Schema }));
            else if (route("GET", Api + "issue/createmeta"))
                Json(res, 200, CreateMeta(query["projectIds"], query["issuetypeIds"], (query["expand"] ?? "").Contains("projects.issuetypes.fields")));
            else if (route("POST", Api + "issue"))
            {
                var fields = JObject.Parse(body)["fields"] as JObject ?? new JObject();
                var values = fields.Properties().Where(f => f.Name != "project" && f.Name != "issuetype")
                    .ToDictionary(f => f.Name, f => f.Value.Type == JTokenType.Object ? (string)f.Value["name"] : (string)f.Value);
                var errors = new Dictionary<string, string>();
                var issue = State.CreateIssue((string)fields["project"]?["key"] ?? (string)fields["project"]?["id"], (string)fields["issuetype"]?["id"], values, user.Name, errors);
                if (issue == null) Json(res, 400, new { errorMessages = new string[0], errors });
                else Json(res, 201, new { id = issue.Id, key = issue.Key, self = BaseUrl + "/rest/api/2/issue/" + issue.Id });
            }
            else if (route("PUT", Api + "issue/([^/]+)/assignee"))
            {
                var issue = State.Issue(arg.Groups[1].Value);
                var name = (string)JObject.Parse(body)["name"];
                if (issue == null) Json(res, 404, Errors("Issue Does Not Exist"));
                else if (name != null && State.User(name) == null) Json(res, 400, new { errorMessages = new string[0], errors = new { assignee = "User '" + name + "' does not exist." } });
                else
                {
                    issue.Assignee = name == null ? null : State.User(name).Name;
                    Json(res, 204, null);
                }
            }
            else if (route("POST", Api + "issue/([^/]+)/comment"))
            {
                var issue = State.Issue(arg.Groups[1].Value);
                var text = (string)JObject.Parse(body)["body"];
                if (issue == null) Json(res, 404, Errors("Issue Does Not Exist"));
                else if (string.IsNullOrWhiteSpace(text)) Json(res, 400, new { errorMessages = new string[0], errors = new { comment = "Comment body can not be empty!" } });
                else
                {
                    var c = State.AddComment(issue, user.Name, text);
                    Json(res, 201, new { self = BaseUrl + "/rest/api/2/issue/" + issue.Id + "/comment/" + c.Id, id = c.Id, author = UserJson(user), body = c.Body });
                }
            }
            else if (route("POST", Api + "issue/([^/]+)/attachments"))
            {
                var issue = State.Issue(arg.Groups[1].Value);
                if (issue == null) Json(res, 404, Errors("Issue Does Not Exist"));
                else if (req.Headers["X-Atlassian-Token"] != "no-check") Json(res, 403, Errors("XSRF check failed"));
                else Json(res, 200, Upload(req).Select(p => AttachmentJson(State.AddAttachment(issue, p.FileName, MimeTypeOf(p), Bytes(p), user.Name))).ToList());
            }
            else if (route("GET", Api + "search"))
            {
                List<Issue> found;
                try { found = State.Search(query["jql"]); }
                catch (JqlException e) { Json(res, 400, Errors(e.Message)); return; }
                int startAt = int.Parse(query["startAt"] ?? "0"), max = int.Parse(query["maxResults"] ?? "50");
                // Of the requested fields only summary is returned, and without a fields parameter
                // the fields object is null. Jira returns each requested field and, when none is
                // named, all navigable fields.
                var wanted = (query["fields"] ?? "").Split(',');
                Json(res, 200, new
                {
                    startAt, maxResults = max, total = found.Count,
                    issues = found.Skip(startAt).Take(max).Select(i => new
                    {
                        id = i.Id, self = BaseUrl + "/rest/api/2/issue/" + i.Id, key = i.Key,
                        fields = wanted.Contains("summary") ? new { summary = i.Summary } : null
                    })
                });
            }
            else if (route("POST", "rest/auth/1/session"))
            {
                var login = JObject.Parse(body);
                var u = State.User((string)login["username"]);
                if (u == null || !u.Active || u.Password != (string)login["password"])
                {
                    Json(res, 401, Errors("Login failed"));
                    return;
                }
                var id = Guid.NewGuid().ToString("N").ToUpperInvariant();
                sessions[id] = u.Name;
                res.AppendHeader("Set-Cookie", "JSESSIONID=" + id + "; Path=/; HttpOnly");
                // Replies with the session object alone; Jira's reply also carries a loginInfo
                // object.
                Json(res, 200, new { session = new { name = "JSESSIONID", value = id } });
            }
            else if (route("GET", "rest/jemh/latest/public/profile/list"))
                Json(res, 200, State.JemhProfiles.Select(p => new { id = p.Id, name = p.Name, desc = p.Desc }));
            else if (route("POST", "rest/jemh/latest/public/mailbox/deliver"))
            {
                var form = Form(body);
                Json(res, 200, Deliver(form.TryGetValue("profileId", out var pid) ? pid : null, form.TryGetValue("email", out var mail) ? mail : "", user));
            }
            else if (route("GET", "rest/outlook2jira/latest/status"))
                // The add-in's licence server: it always refuses.
                Json(res, 200, new { status = "0", info = "No valid licence is installed for this add-in.", version = "3.1.0" });
            else if (route("GET", "secure/CreateIssue.jspa") || route("POST", "secure/CreateIssue.jspa"))
                CreateIssuePage(req, res, method == "POST" ? Form(body) : query.AllKeys.Where(k => k != null).ToDictionary(k => k, k => query[k]));
            else if (route("GET", "browse/([^/]+)"))
                BrowsePage(res, State.Issue(arg.Groups[1].Value));
            else if (path.StartsWith("rest/"))
                Json(res, 404, Errors("No resource " + method + " /" + path));
            else
                Html(res, 404, "Not found", "<p>The page /" + Enc(path) + " does not exist.</p>");
        }

        private User BasicUser(HttpListenerRequest req)
        {
            var header = req.Headers["Authorization"];
            if (header == null || !header.StartsWith("Basic ")) return null;
            string pair;
            try { pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim())); }
            catch (FormatException) { return null; }
            int colon = pair.IndexOf(':');
            var u = colon < 0 ? null : State.User(pair.Substring(0, colon));
            return u != null && u.Active && u.Password == pair.Substring(colon + 1) ? u : null;
        }

        private static object Errors(string message)
        {
            return new { errorMessages = new[] { message }, errors = new { } };
        }

        private object UserJson(User u)
        {
            return u == null ? null : new { self = BaseUrl + "/rest/api/2/user?username=" + Uri.EscapeDataString(u.Name), key = u.Name, name = u.Name, emailAddress = u.EmailAddress, displayName = u.DisplayName, active = u.Active };
        }

        private object ProjectJson(Project p)
        {
            return new { self = BaseUrl + "/rest/api/2/project/" + p.Id, id = p.Id, key = p.Key, name = p.Name };
        }

        private object AttachmentJson(Attachment a)
        {
            return new
            {
                self = BaseUrl + "/rest/api/2/attachment/" + a.Id, id = a.Id, filename = a.FileName, author = UserJson(State.User(a.Author)),
                size = a.Bytes.Length, mimeType = a.MimeType, content = BaseUrl + "/secure/attachment/" + a.Id + "/" + Uri.EscapeDataString(a.FileName)
            };
        }

        private object CreateMeta(string projectIds, string issueTypeIds, bool withFields)
        {
            var pids = projectIds?.Split(',');
            var tids = issueTypeIds?.Split(',');
            return new
            {
                projects = State.Projects.Where(p => pids == null || pids.Contains(p.Id) || pids.Contains(p.Key)).Select(p => new
                {
                    id = p.Id, key = p.Key, name = p.Name,
                    issuetypes = State.IssueTypes.Where(t => p.IssueTypes.Contains(t.Id) && (tids == null || tids.Contains(t.Id))).Select(t =>
                    {
                        var type = JObject.FromObject(new { id = t.Id, name = t.Name, subtask = t.Subtask });
                        // Only summary is marked required here, and every field offers just the
                        // set operation. Jira takes both from the project's field configuration
                        // for the issue type.
                        if (withFields)
                            type["fields"] = new JObject(State.CreateFields(p).Select(f => new JProperty(f.Id,
                                JObject.FromObject(new { required = f.Id == "summary", name = f.Name, schema = f.Schema, operations = new[] { "set" } }))));
                        return type;
                    })
                })
            };
        }

        private static IEnumerable<MimePart> Upload(HttpListenerRequest req)
        {
            // MimeKit parses the multipart body once the request's Content-Type header leads it.
            var stream = new MemoryStream();
            var head = Encoding.UTF8.GetBytes("Content-Type: " + req.ContentType + "\r\n\r\n");
            stream.Write(head, 0, head.Length);
            req.InputStream.CopyTo(stream);
            stream.Position = 0;
            var multipart = MimeEntity.Load(stream) as Multipart;
            return multipart == null ? new MimePart[0]
                : multipart.OfType<MimePart>().Where(p => p.ContentDisposition != null && p.ContentDisposition.Parameters.TryGetValue("name", out string name) && name == "file");
        }

        private static byte[] Bytes(MimePart part)
        {
            var stream = new MemoryStream();
            part.Content.DecodeTo(stream);
            return stream.ToArray();
        }

        private static string MimeTypeOf(MimePart part)
        {
            var type = part.Headers.Contains(HeaderId.ContentType) ? part.ContentType.MimeType : "application/octet-stream";
            return type == "application/octet-stream" ? MimeTypes.GetMimeType(part.FileName ?? "") : type;
        }

        private static Dictionary<string, string> Form(string body)
        {
            var form = new Dictionary<string, string>();
            foreach (var pair in (body ?? "").Split('&').Where(s => s != "").Select(s => s.Split(new[] { '=' }, 2)))
                form[WebUtility.UrlDecode(pair[0])] = pair.Length > 1 ? WebUtility.UrlDecode(pair[1]) : "";
            return form;
        }

        /// <summary>The mail handler: a subject naming an existing issue comments it, otherwise
        /// the mail becomes an issue in the profile's project; mail attachments go along.</summary>
        private object Deliver(string profileId, string email, User caller)
        {
            var created = new List<object>();
            var commented = new List<object>();
            var hints = new List<object>();
            var profile = State.JemhProfiles.FirstOrDefault(p => p.Id == profileId);
            string action = "REJECT", reason;
            if (profile == null)
            {
                reason = "No profile with id '" + profileId + "' exists, the mail was not processed.";
                hints.Add(new { hintText = "Choose one of the profiles " + string.Join(", ", State.JemhProfiles.Select(p => p.Id + " (" + p.Name + ")")) + ".", causedRejection = "true", providedValue = profileId, validValues = string.Join(", ", State.JemhProfiles.Select(p => p.Id)) });
            }
            else
            {
                var mail = MimeMessage.Load(new MemoryStream(Encoding.UTF8.GetBytes(email)));
                var from = mail.From.Mailboxes.FirstOrDefault()?.Address;
                var author = State.Users.FirstOrDefault(u => string.Equals(u.EmailAddress, from, StringComparison.OrdinalIgnoreCase)) ?? caller;
                var text = mail.TextBody ?? "";
                var issue = Regex.Matches(mail.Subject ?? "", @"\b[A-Za-z][A-Za-z0-9_]*-\d+\b").Cast<Match>().Select(m => State.Issue(m.Value)).FirstOrDefault(i => i != null);
                if (issue != null)
                {
                    State.AddComment(issue, author.Name, text);
                    commented.Add(new { id = issue.Id, key = issue.Key });
                    action = "COMMENT";
                    reason = "The subject names the issue " + issue.Key + ".";
                }
                else
                {
                    var project = State.Project(profile.Project);
                    var type = State.IssueTypes.FirstOrDefault(t => project.IssueTypes.Contains(t.Id) && !t.Subtask);
                    var errors = new Dictionary<string, string>();
                    var values = new Dictionary<string, string> { { "summary", mail.Subject }, { "description", text } };
                    issue = State.CreateIssue(project.Key, type?.Id, values, author.Name, errors);
                    if (issue != null)
                    {
                        created.Add(new { id = issue.Id, key = issue.Key });
                        action = "CREATE";
                        reason = "No issue key in the subject, a new issue was created in " + project.Key + ".";
                    }
                    else
                    {
                        reason = "The issue could not be created.";
                        hints.AddRange(errors.Select(e => new { hintText = e.Value, causedRejection = "true", providedValue = values.TryGetValue(e.Key, out var v) ? v : "", validValues = "" }));
                    }
                }
                if (issue != null)
                    foreach (var part in mail.Attachments.OfType<MimePart>())
                        State.AddAttachment(issue, part.FileName, part.ContentType.MimeType, Bytes(part), author.Name);
            }
            return new
            {
                createdIssues = created, updatedIssues = new object[0], commentedIssues = commented,
                filterResult = new { name = profile?.Name ?? "", action, reason }, hints
            };
        }

        private void CreateIssuePage(HttpListenerRequest req, HttpListenerResponse res, Dictionary<string, string> form)
        {
            form.TryGetValue("pid", out var pid);
            form.TryGetValue("issuetype", out var typeId);
            var project = pid == null ? null : State.Projects.FirstOrDefault(p => p.Id == pid);
            var type = project == null ? null : State.IssueTypes.FirstOrDefault(t => t.Id == typeId && project.IssueTypes.Contains(t.Id));
            if (type == null)
            {
                Html(res, 400, "Create issue", "<p class=\"error\">Unknown project or issue type.</p>");
                return;
            }
            var errors = new Dictionary<string, string>();
            if (req.HttpMethod == "POST")
            {
                var values = form.Where(kv => kv.Key != "pid" && kv.Key != "issuetype").ToDictionary(kv => kv.Key, kv => kv.Value);
                var cookie = req.Cookies["JSESSIONID"];
                var reporter = cookie != null && sessions.ContainsKey(cookie.Value) ? sessions[cookie.Value] : BasicUser(req)?.Name;
                var issue = State.CreateIssue(project.Key, type.Id, values, reporter, errors);
                if (issue != null)
                {
                    res.Redirect(BaseUrl + "/browse/" + issue.Key);
                    res.Close();
                    return;
                }
            }
            var html = new StringBuilder("<h1>Create issue: " + Enc(project.Name) + " / " + Enc(type.Name) + "</h1>");
            foreach (var e in errors) html.Append("<p class=\"error\">" + Enc(e.Value) + "</p>");
            html.Append("<form id=\"issue-create\" method=\"post\" action=\"/secure/CreateIssue.jspa\">");
            html.Append("<input type=\"hidden\" name=\"pid\" value=\"" + project.Id + "\"><input type=\"hidden\" name=\"issuetype\" value=\"" + type.Id + "\">");
            foreach (var f in State.CreateFields(project))
            {
                var value = Enc(form.TryGetValue(f.Id, out var v) ? v : "");
                html.Append("<p><label for=\"" + f.Id + "\">" + Enc(f.Name) + "</label> ");
                html.Append(f.Id == "description" ? "<textarea id=\"description\" name=\"description\">" + value + "</textarea></p>"
                                                  : "<input id=\"" + f.Id + "\" name=\"" + f.Id + "\" value=\"" + value + "\"></p>");
            }
            html.Append("<p><input type=\"submit\" value=\"Create\"> <a id=\"issue-create-cancel\" href=\"/\">Cancel</a></p></form>");
            Html(res, 200, "Create issue", html.ToString());
        }

        private void BrowsePage(HttpListenerResponse res, Issue issue)
        {
            if (issue == null)
            {
                Html(res, 404, "Issue does not exist", "<p>The issue you are trying to view does not exist.</p>");
                return;
            }
            var html = new StringBuilder("<h1><span id=\"key-val\">" + issue.Key + "</span> <span id=\"summary-val\">" + Enc(issue.Summary) + "</span></h1><dl>");
            Action<string, string> row = (name, value) => html.Append("<dt>" + Enc(name) + "</dt><dd>" + Enc(value) + "</dd>");
            row("Type", State.IssueTypes.FirstOrDefault(t => t.Id == issue.IssueTypeId)?.Name);
            row("Status", State.Statuses.FirstOrDefault(s => s.Id == issue.StatusId)?.Name);
            row("Assignee", issue.Assignee ?? "Unassigned");
            row("Reporter", issue.Reporter ?? "Anonymous");
            foreach (var cf in issue.CustomFields)
                row(State.Fields.FirstOrDefault(f => f.Id == cf.Key)?.Name ?? cf.Key, cf.Value);
            html.Append("</dl><h2>Description</h2><pre id=\"description-val\">" + Enc(issue.Description) + "</pre><h2>Attachments</h2><ul>");
            foreach (var a in issue.Attachments) html.Append("<li>" + Enc(a.FileName) + " (" + a.Bytes.Length + " bytes)</li>");
            html.Append("</ul><h2>Comments</h2>");
            foreach (var c in issue.Comments) html.Append("<div class=\"comment\"><b>" + Enc(c.Author ?? "Anonymous") + "</b><pre>" + Enc(c.Body) + "</pre></div>");
            Html(res, 200, issue.Key + " " + issue.Summary, html.ToString());
        }

        private static string Enc(string text)
        {
            return WebUtility.HtmlEncode(text ?? "");
        }

        private void Html(HttpListenerResponse res, int status, string title, string content)
        {
            Send(res, status, "text/html; charset=UTF-8", "<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>" + Enc(title) + "</title></head><body>"
                + "<div id=\"header\">" + Enc(State.ServerTitle) + "</div><div id=\"content\">" + content + "</div><div id=\"footer\">" + Enc(State.ServerTitle) + " " + State.Version + "</div></body></html>");
        }

        private static void Json(HttpListenerResponse res, int status, object value)
        {
            Send(res, status, "application/json;charset=UTF-8", value == null ? null : JsonConvert.SerializeObject(value));
        }

        private static void Send(HttpListenerResponse res, int status, string contentType, string text)
        {
            res.StatusCode = status;
            var bytes = Encoding.UTF8.GetBytes(text ?? "");
            if (text != null) res.ContentType = contentType;
            res.ContentLength64 = bytes.Length;
            res.OutputStream.Write(bytes, 0, bytes.Length);
            res.Close();
        }
    }
}
