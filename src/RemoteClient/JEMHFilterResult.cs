/*
 * Holds one filter's name, action and reason as plain text.
 */
using System;

namespace outlook2jira.RemoteClient
{
    class JEMHFilterResult
    {
        public string Name { get; set; }
        public string Action { get; set; }
        public string Reason { get; set; }
    }
}
