/*
 * Declares the operations the add-in performs against a Jira server: license lookup, mail-handler
 * profiles and mail forwarding, session and create-issue metadata, issue creation with
 * attachments, assignment and comments, JQL search, and lookups of users, statuses, fields,
 * projects and server info.
 */
using System.Collections.Generic;

namespace outlook2jira.RemoteClient
{
    interface IJiraRemoteClient
    {
        License GetLicenseInfo();
        List<JEMHProfile> GetJEMHProfiles();
        JEMHResponse ForwardMailToJEMH(string mimeMail, string profileId);
        JiraSession GetJiraSession();
        CreateIssueMetaData GetCreateIssueMetaData();
        /// <summary>
        /// This overload narrows the metadata to one project and issue type, given by their IDs.
        /// </summary>
        CreateIssueMetaData GetCreateIssueMetaData(string projectId, string issueTypeId);
        JiraIssue CreateIssue(string projectKey, string issueType, IssueFields issueFields);
        /// <summary>
        /// Each attachment is passed as a name paired with an in-memory stream of its content.
        /// </summary>
        IEnumerable<JiraAttachment> AddAttachment(string issueKey, List<KeyValuePair<string, System.IO.MemoryStream>> streams);
        void assignIssue(string issueKey, string userName);
        List<Status> GetStatuses();
        JiraSearchResult SearchByJql(string jqlQuery);
        JiraComment AddComment(string issueKey, string comment);
        /// <summary>
        /// GetUser and GetServerInfo take the username, password and Jira URL as arguments on each
        /// call.
        /// </summary>
        JiraUser GetUser(string username, string password, string jiraUrl);
        List<IssueType> GetIssueTypes();
        List<Field> GetFields();
        IEnumerable<Project> GetAllVisibleProjects();
        string getRawResponseCreateMeta(string projectId, string issueTypeId);
        ServerInfo GetServerInfo(string username, string password, string jiraUrl);
    }
}
