// Stand-in for the Jira server's data (part of the Jira stand-in, see JiraServer.cs): users,
// statuses, issue types, projects, fields, JEMH profiles and issues, held in memory and seeded
// from seed.json, with issue creation and the JQL subset that the add-in's issue search sends.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace JiraStub
{
    public class User
    {
        public string Name { get; set; }
        public string Password { get; set; }
        public string EmailAddress { get; set; }
        public string DisplayName { get; set; }
        public bool Active { get; set; } = true;
    }

    public class Status
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }

    public class IssueType
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public bool Subtask { get; set; }
    }

    public class Project
    {
        public string Id { get; set; }
        public string Key { get; set; }
        public string Name { get; set; }
        public List<string> IssueTypes { get; set; } = new List<string>();
    }

    public class Field
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public bool Custom { get; set; }
        public JObject Schema { get; set; }
        /// <summary>Keys of the projects a custom field applies to; null: all projects.</summary>
        public List<string> Projects { get; set; }
    }

    public class Profile
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Desc { get; set; }
        public string Project { get; set; }
    }

    public class Comment
    {
        public string Id { get; set; }
        public string Author { get; set; }
        public string Body { get; set; }
    }

    public class Attachment
    {
        public string Id { get; set; }
        public string FileName { get; set; }
        public string MimeType { get; set; }
        public byte[] Bytes { get; set; }
        public string Author { get; set; }
    }

    public class Issue
    {
        public string Id { get; set; }
        public string Key { get; set; }
        public string ProjectKey { get; set; }
        public string IssueTypeId { get; set; }
        public string StatusId { get; set; }
        public string Summary { get; set; }
        public string Description { get; set; }
        public string Assignee { get; set; }
        public string Reporter { get; set; }
        public Dictionary<string, string> CustomFields { get; set; } = new Dictionary<string, string>();
        public List<Comment> Comments { get; set; } = new List<Comment>();
        public List<Attachment> Attachments { get; set; } = new List<Attachment>();
        public int Number => int.Parse(Key.Substring(Key.LastIndexOf('-') + 1));
    }

    public class JqlException : Exception
    {
        public JqlException(string message) : base(message) { }
    }

    public class JiraState
    {
        private static readonly string[] SystemCreateFields = { "summary", "description", "assignee" };
        private int lastId = 10000;

        public string ServerTitle { get; set; }
        public string Version { get; set; }
        public List<User> Users { get; set; }
        public List<Status> Statuses { get; set; }
        public List<IssueType> IssueTypes { get; set; }
        public List<Project> Projects { get; set; }
        public List<Field> Fields { get; set; }
        public List<Issue> Issues { get; set; } = new List<Issue>();
        public List<Profile> JemhProfiles { get; set; }

        public static JiraState Load(string seedPath)
        {
            var state = JsonConvert.DeserializeObject<JiraState>(File.ReadAllText(seedPath));
            foreach (var issue in state.Issues)
            {
                issue.Id = state.NextId();
                issue.ProjectKey = issue.Key.Substring(0, issue.Key.LastIndexOf('-'));
                issue.Comments.ForEach(c => c.Id = state.NextId());
            }
            return state;
        }

        public string NextId()
        {
            return (++lastId).ToString();
        }

        private static bool Same(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        public Issue Issue(string key)
        {
            return Issues.FirstOrDefault(i => Same(i.Key, key));
        }

        public User User(string name)
        {
            return Users.FirstOrDefault(u => Same(u.Name, name));
        }

        /// <summary>A project by id or key.</summary>
        public Project Project(string idOrKey)
        {
            return Projects.FirstOrDefault(p => p.Id == idOrKey || Same(p.Key, idOrKey));
        }

        /// <summary>The fields on the create screen of a project: summary, description,
        /// assignee and the custom fields that apply to it.</summary>
        public IEnumerable<Field> CreateFields(Project project)
        {
            // The create screen here is fixed to summary, description, assignee and the custom
            // fields that apply to the project, and the issue type plays no part in it; Jira takes
            // the create screen from the screen scheme of the project and issue type.
            return Fields.Where(f => f.Custom ? f.Projects == null || f.Projects.Contains(project.Key) : SystemCreateFields.Contains(f.Id));
        }

        /// <summary>Creates an issue from field values keyed by field id (empty values count as
        /// unset), or fills errors (field id to message) and returns null.</summary>
        public Issue CreateIssue(string project, string issueTypeId, IDictionary<string, string> values, string reporter, IDictionary<string, string> errors)
        {
            Func<string, string> value = k => values.TryGetValue(k, out var v) && !string.IsNullOrWhiteSpace(v) ? v : null;
            var p = project == null ? null : Project(project);
            var type = p == null ? null : IssueTypes.FirstOrDefault(t => t.Id == issueTypeId && p.IssueTypes.Contains(t.Id));
            if (p == null)
                errors["project"] = "valid project is required";
            else if (type == null)
                errors["issuetype"] = "valid issue type is required";
            else if (type.Subtask)
                errors["issuetype"] = "Issue type is a sub-task but parent issue key or id not specified.";
            if (value("summary") == null)
                errors["summary"] = "You must specify a summary of the issue.";
            if (value("assignee") != null && User(value("assignee")) == null)
                errors["assignee"] = "User '" + value("assignee") + "' does not exist.";
            if (p != null)
            {
                var onScreen = CreateFields(p).Select(f => f.Id).ToList();
                foreach (var k in values.Keys.Where(k => value(k) != null && !onScreen.Contains(k)))
                    errors[k] = "Field '" + k + "' cannot be set. It is not on the appropriate screen, or unknown.";
            }
            if (errors.Count > 0)
                return null;

            // Each new issue starts in the first seeded status, and its key number is one more
            // than the highest number in its project (PRJ-3 and PRJ-7 give PRJ-8); Jira takes the
            // starting status from the workflow of the issue type.
            var issue = new Issue
            {
                Id = NextId(),
                Key = p.Key + "-" + (Issues.Where(i => i.ProjectKey == p.Key).Select(i => i.Number).DefaultIfEmpty(0).Max() + 1),
                ProjectKey = p.Key,
                IssueTypeId = type.Id,
                StatusId = Statuses[0].Id,
                Summary = value("summary"),
                Description = value("description"),
                Assignee = value("assignee") == null ? null : User(value("assignee")).Name,
                Reporter = reporter
            };
            // Custom field values are stored as the strings given, with no check against the
            // field's schema; Jira rejects a value that does not fit the field's type, such as
            // text in a number field.
            foreach (var f in CreateFields(p).Where(f => f.Custom && value(f.Id) != null))
                issue.CustomFields[f.Id] = value(f.Id);
            Issues.Add(issue);
            return issue;
        }

        public Comment AddComment(Issue issue, string author, string body)
        {
            var comment = new Comment { Id = NextId(), Author = author, Body = body };
            issue.Comments.Add(comment);
            return comment;
        }

        public Attachment AddAttachment(Issue issue, string fileName, string mimeType, byte[] bytes, string author)
        {
            var attachment = new Attachment { Id = NextId(), FileName = fileName, MimeType = mimeType, Bytes = bytes, Author = author };
            issue.Attachments.Add(attachment);
            return attachment;
        }

        /// <summary>Runs a JQL query: clauses project/status/issuekey with = or in (...),
        /// summary/description/comment ~ "words" (a trailing * matches a word prefix), joined by
        /// AND/OR and parentheses, then ORDER BY issuekey [ASC|DESC].</summary>
        public List<Issue> Search(string jql)
        {
            return new Jql(this, jql).Run();
        }

        private class Jql
        {
            private readonly JiraState s;
            private readonly List<string> t;
            private int i;

            public Jql(JiraState state, string jql)
            {
                s = state;
                t = Regex.Matches(jql ?? "", @"""(?:[^""\\]|\\.)*""|[(),~=]|[^\s(),~=""]+|\S").Cast<Match>().Select(m => m.Value).ToList();
            }

            public List<Issue> Run()
            {
                var where = i == t.Count || At("ORDER") ? (x => true) : Or();
                var result = s.Issues.Where(where);
                if (Accept("ORDER"))
                {
                    Expect("BY");
                    var field = Next().ToLowerInvariant();
                    // Only one sort field is taken, and it must be the issue key; Jira can sort by
                    // most fields and by several fields at once.
                    if (field != "issuekey" && field != "key")
                        throw new JqlException("Not able to sort using field '" + field + "'.");
                    bool desc = Accept("DESC");
                    if (!desc) Accept("ASC");
                    result = desc ? result.OrderByDescending(x => x.ProjectKey).ThenByDescending(x => x.Number)
                                  : result.OrderBy(x => x.ProjectKey).ThenBy(x => x.Number);
                }
                if (i < t.Count)
                    throw new JqlException("Error in the JQL Query: unexpected '" + t[i] + "'.");
                return result.ToList();
            }

            private bool At(string word)
            {
                return i < t.Count && Same(t[i], word);
            }

            private bool Accept(string word)
            {
                if (!At(word)) return false;
                i++;
                return true;
            }

            private void Expect(string word)
            {
                if (!Accept(word))
                    throw new JqlException("Error in the JQL Query: expecting '" + word + "' but got '" + (i < t.Count ? t[i] : "the end") + "'.");
            }

            private string Next()
            {
                if (i == t.Count)
                    throw new JqlException("Error in the JQL Query: the query ends unexpectedly.");
                return t[i++];
            }

            private string Value()
            {
                var v = Next();
                if (v.Length == 1 && "(),~=".Contains(v))
                    throw new JqlException("Error in the JQL Query: expecting a value but got '" + v + "'.");
                return v.StartsWith("\"") ? Regex.Replace(v.Substring(1, v.Length - 2), @"\\(.)", "$1") : v;
            }

            private Func<Issue, bool> Or()
            {
                var left = And();
                while (Accept("OR")) { var a = left; var b = And(); left = x => a(x) || b(x); }
                return left;
            }

            private Func<Issue, bool> And()
            {
                var left = Unary();
                while (Accept("AND")) { var a = left; var b = Unary(); left = x => a(x) && b(x); }
                return left;
            }

            private Func<Issue, bool> Unary()
            {
                if (!Accept("(")) return Clause();
                var e = Or();
                Expect(")");
                return e;
            }

            /// <summary>
            /// Besides ~, only = and IN are understood. Jira's other operators, such as !=, NOT IN,
            /// IS EMPTY and the comparison operators, and JQL functions all give a JqlException
            /// here.
            /// </summary>
            private Func<Issue, bool> Clause()
            {
                var field = Next().ToLowerInvariant();
                if (Accept("~"))
                {
                    var words = Regex.Matches(Value().ToLowerInvariant(), @"\w+\*?").Cast<Match>().Select(m => m.Value).ToList();
                    Func<Issue, IEnumerable<string>> texts;
                    if (field == "summary") texts = x => new[] { x.Summary };
                    else if (field == "description") texts = x => new[] { x.Description };
                    else if (field == "comment") texts = x => x.Comments.Select(c => c.Body);
                    else throw new JqlException("The operator '~' is not supported by the '" + field + "' field.");
                    return x => words.Count > 0 && texts(x).Any(text => TextMatch(text, words));
                }
                var values = new List<string>();
                if (Accept("="))
                    values.Add(Value());
                else if (Accept("IN"))
                {
                    Expect("(");
                    do values.Add(Value()); while (Accept(","));
                    Expect(")");
                }
                else
                    throw new JqlException("Error in the JQL Query: expecting an operator after '" + field + "'.");
                var ids = values.Select(v => Resolve(field, v)).ToList();
                return x => ids.Contains(field == "project" ? x.ProjectKey : field == "status" ? x.StatusId : x.Key);
            }

            private string Resolve(string field, string v)
            {
                string id;
                if (field == "project")
                    id = s.Projects.FirstOrDefault(p => p.Id == v || Same(p.Key, v) || Same(p.Name, v))?.Key;
                else if (field == "status")
                    id = s.Statuses.FirstOrDefault(x => x.Id == v || Same(x.Name, v))?.Id;
                else if (field == "issuekey" || field == "key")
                    id = s.Issue(v)?.Key;
                else
                    throw new JqlException("Field '" + field + "' does not exist or you do not have permission to view it.");
                if (id == null)
                    throw new JqlException(field == "project" || field == "status"
                        ? "The value '" + v + "' does not exist for the field '" + field + "'."
                        : "An issue with key '" + v + "' does not exist for field '" + field + "'.");
                return id;
            }

            /// <summary>Every query word is a word of the text; one ending in * a word's prefix.</summary>
            private static bool TextMatch(string text, List<string> words)
            {
                var have = Regex.Matches((text ?? "").ToLowerInvariant(), @"\w+").Cast<Match>().Select(m => m.Value).ToList();
                // Words are compared whole after lower-casing, or by prefix when the query word
                // ends in *, so "print" does not match "printing"; Jira's text search also applies
                // stemming.
                return words.All(w => w.EndsWith("*") ? have.Any(h => h.StartsWith(w.TrimEnd('*'))) : have.Contains(w));
            }
        }
    }
}
