using System;

namespace outlook2jira
{
    /// <summary>
    /// A Jira REST call that the server refused or that failed; Content holds the response body
    /// where there was one.
    /// </summary>
    public class O2JJiraRestException : Exception
    {
        public O2JJiraRestException(string message) : base(message)
        {
        }

        public O2JJiraRestException(string message, string content) : base(message)
        {
            Content = content;
        }

        public string Content { get; private set; }
    }

    /// <summary>
    /// The Jira server could not be reached, or its address is not valid.
    /// </summary>
    public class O2JConnectionException : Exception
    {
        public O2JConnectionException(string message, string detail) : base(message)
        {
            Data["detail"] = detail;
        }

        public O2JConnectionException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
