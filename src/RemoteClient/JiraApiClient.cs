using System;
using System.Collections.Generic;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using RestSharp;
using outlook2jira;
using Microsoft.Office.Interop.Outlook;

namespace outlook2jira.RemoteClient
{
    #region Utility Objects

    /// <summary>
    /// Describes the Jira instance as returned by its server info request, including where it is
    /// reached and which release it runs.
    /// </summary>
    public class ServerInfo
    {
        /// <summary>
        /// The base url of the Jira instance.  This can change based on a number of factors (load balancers, CDN's, behind firewalls).
        /// </summary>
        public string BaseUrl { get; set; }

        /// <summary>
        /// The version number of the Jira instance.
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// The build number of the Jira instance.
        /// </summary>
        public string BuildNumber { get; set; }

        /// <summary>
        /// The build date of the Jira instance.
        /// </summary>
        public DateTime? BuildDate { get; set; }

        /// <summary>
        /// The server time.
        /// </summary>
        public DateTime? ServerTime { get; set; }

        /// <summary>
        /// The SCM (source control management) revision of the instance. Icluded to help disambiguate different point releases which may have the same server.
        /// </summary>
        public string ScmInfo { get; set; }

        public string BuildPartnerName { get; set; }
        public string ServerTitle { get; set; }
        public string DeploymentType { get; set; }
    }

    /// <summary>
    /// One page of a JQL search: StartAt and MaxResults give the window, Total counts all matches.
    /// </summary>
    internal class JiraSearchResult
    {
        public JiraSearchResult()
        {
            // Issues starts as an empty list, so callers can enumerate it even when the response
            // carries no issues.
            this.Issues = new List<JiraIssue>();
        }
        /// <summary>
        /// Lower-case name kept as it stands so it lines up with the field of the same name in the
        /// response.
        /// </summary>
        public string expand { get; set; }
        public int MaxResults { get; set; }
        public int Total { get; set; }
        public int StartAt { get; set; }

        public List<JiraIssue> Issues { get; set; }
    }

    public class JiraAttachment
    {
        /// <summary>
        /// The filename of the attached file.
        /// </summary>
        public string Filename { get; set; }

        /// <summary>
        /// The content of the file.
        /// </summary>
        public string Content { get; set; }

        /// <summary>
        /// Held as text, so any arithmetic on the size needs parsing first.
        /// </summary>
        public string Size { get; set; }

        /// <summary>
        /// The mime-type of the file.
        /// </summary>
        public string MimeType { get; set; }

        /// <summary>
        /// The author who attached the file.
        /// </summary>
        public JiraUser Author { get; set; }
    }

    public class Project
    {
        public string Id { get; set; }
        public string Key { get; set; }
        public string Name { get; set; }
        public List<IssueType> Issuetypes { get; set; }

        /// <summary>
        /// The text the project combo boxes show.
        /// </summary>
        public string Display
        {
            get { return Name + " (" + Key + ")"; }
        }
    }

    public class CreateIssueMetaData
    {
        public List<Project> Projects { get; set; }
    }

    public class JiraIssue
    {
        public string Id { get; set; }
        public string Key { get; set; }
        public IssueFields Fields { get; set; }

        /// <summary>
        /// The text the issue list shows: the key and, where the search returned it, the summary.
        /// </summary>
        public string Display
        {
            get { return Fields == null ? Key : Key + " - " + Fields.Summary; }
        }
    }

    public class IssueFields
    {
        public IssueFields()
        {
            this.CustomField = new List<CustomField>();
        }
        public string Summary { get; set; }
        public string Description { get; set; }
        public JiraUser Assignee { get; set; }
        public List<CustomField> CustomField { get; set; }
    }

    public class CustomField
    {
        public string Id { get; set; }
        public string Value { get; set; }
    }

    public class Status
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }

    public class JiraComment
    {
        public string Id { get; set; }
        public string Body { get; set; }
    }

    class Field
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public bool Custom { get; set; }
        public FieldSchema Schema { get; set; }
    }

    /// <summary>
    /// The session the server opened (its name and value) and the cookies of that response.
    /// </summary>
    public class JiraSession
    {
        public Dictionary<string, string> Session { get; set; }
        public IDictionary<string, string> cookies { get; set; }
    }

    /// <summary>
    /// What the mail handler did with a delivered mail.
    /// </summary>
    class JEMHResponse
    {
        public List<JiraIssue> CreatedIssues { get; set; }
        public List<JiraIssue> UpdatedIssues { get; set; }
        public List<JiraIssue> CommentedIssues { get; set; }
        public JEMHFilterResult FilterResult { get; set; }
        public List<JEMHHint> Hints { get; set; }
    }
    #endregion

}
