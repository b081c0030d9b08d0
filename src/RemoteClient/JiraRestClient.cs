/*
 * Wraps the Jira REST API, JEMH endpoints and a cloud license service in typed calls. A
 * constructor picks one base REST URL, from a short key or a given server URL, and keeps it for
 * the client's lifetime. Each call builds a request with a path relative to that base, runs it
 * through a fresh RestSharp client, checks the HTTP status with AssertStatus and deserializes the
 * JSON body into one of the data classes. Credentials come from the shared StorageItemHandler at
 * call time unless a method takes them as arguments. Failures surface as O2JConnectionException or
 * O2JJiraRestException with localized messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using outlook2jira.Properties;
using System.Windows.Forms;
using NLog;
using RestSharp;
using RestSharp.Deserializers;
using RestSharp.Serialization.Json;
using System.Net;
using System.Resources;
using System.Reflection;
using System.IO;
using System.ComponentModel;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace outlook2jira.RemoteClient
{
    /// <summary>
    /// One instance talks to one base URL fixed at construction, so calls aimed at a different API
    /// family need a separate instance.
    /// </summary>
    class JiraRestClient : IJiraRemoteClient
    {
        /// <summary>
        /// Relative REST paths resolved against the stored Jira URL in initializeClient; they must
        /// not start with a slash, or they would replace the server's context path.
        /// </summary>
        private const string BASE_REST_URI_JIRA = "rest/api/latest/";
        private const string BASE_REST_URI_JIRA_AUTH = "rest/auth/1/";
        private const string BASE_REST_URI_O2J_SERVER = "rest/outlook2jira/latest/";
        /// <summary>
        /// Absolute base for the cloud license service, used as is without the stored Jira URL.
        /// </summary>
        private const string BASE_REST_URI_O2J_CLOUD  = "https://cals.dralano.de/otoj/";
        private const string BASE_REST_URI_JEMH = "rest/jemh/latest/";
        private static Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Shared settings store, read on each call, so later changes to URL or credentials affect
        /// requests but not the already computed baseUriRest.
        /// </summary>
        private readonly StorageItemHandler userProperties = StorageItemHandler.Instance;

        /// <summary>
        /// Localized message texts used to build every exception message in this class.
        /// </summary>
        private readonly ResourceManager resMan = new ResourceManager("outlook2jira.WinFormStrings", Assembly.GetExecutingAssembly());

        private JsonDeserializer deserializer;
        /// <summary>
        /// Absolute base URL that ExecuteRequest(request) resolves resource paths against; set once
        /// by initializeClient.
        /// </summary>
        private String baseUriRest;
        private String connectUrl;

        public JiraRestClient()
        {
            // Targets the core Jira REST API of the stored Jira URL.
            initializeClient(false, "jira");
        }

        public JiraRestClient(string baseUri)
        {
            // Here baseUri is a key: jira, o2j, jemh, auth or o2j_cloud; any other value falls
            // back to the Jira REST path.
            initializeClient(false, baseUri);
        }

        public JiraRestClient(bool testConnection, string uri)
        {
            // Whatever testConnection holds, initializeClient receives true, so uri is always
            // treated as a full server URL.
            initializeClient(true, uri);
        }


        public JiraRestClient(string uri, string connectUrl)
        {
            this.connectUrl = connectUrl;
            initializeClient(false, uri);
        }


        /// <summary>
        /// Resolves baseUriRest and creates the deserializer. Any failure, such as a null baseUri
        /// (Equals on null throws) or a malformed stored URL, is rethrown as O2JConnectionException
        /// with the localized connectionError text.
        /// </summary>
        private void initializeClient(bool testConnection, string baseUri)
        {

            //accept only certificates that pass validation
            ServicePointManager.ServerCertificateValidationCallback +=
                (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;

            try
            {
                // o2j_cloud is excluded here because it needs an absolute URL rather than the
                // stored Jira URL.
                if(!testConnection && !baseUri.Equals("o2j_cloud"))
                {
                    if (baseUri.Equals("jira"))
                    {
                        baseUri = BASE_REST_URI_JIRA;
                    }
                    else if (baseUri.Equals("o2j"))
                    {
                        baseUri = BASE_REST_URI_O2J_SERVER;
                    }
                    else if (baseUri.Equals("jemh"))
                    {
                        baseUri = BASE_REST_URI_JEMH;
                    }
                    else if (baseUri.Equals("auth"))
                    {
                        baseUri = BASE_REST_URI_JIRA_AUTH;
                    }
                    else
                    {
                        baseUri = BASE_REST_URI_JIRA;
                    }
                    // The trailing slash matters: for a stored URL with path /jira,
                    // rest/api/latest/ resolves to /jira/rest/api/latest/, while without the slash
                    // the jira segment would be replaced, giving /rest/api/latest/.
                    this.baseUriRest = new Uri(new Uri(userProperties.getJiraUrl() + "/"), baseUri).ToString(); 
                }
                else if (!testConnection && baseUri.Equals("o2j_cloud"))
                {
                    this.baseUriRest = new Uri(BASE_REST_URI_O2J_CLOUD).ToString();
                }
                else
                {
                    // Test mode always targets the core Jira REST path under the given URL,
                    // whatever key-like text it holds; no slash is appended here.
                    this.baseUriRest = new Uri(new Uri(baseUri), BASE_REST_URI_JIRA).ToString();
                }
            }
            catch (Exception e)
            {
                // connectionError is a format string whose single placeholder receives the
                // exception message.
                string msg = string.Format(resMan.GetString("connectionError"), e.Message);
                throw new O2JConnectionException(msg, e.Message);
            }
            
            this.deserializer = new JsonDeserializer();
        }

        /// <summary>
        /// Builds a JSON request with preemptive Basic authentication: the header goes out on the
        /// first request instead of after a 401 challenge. For user a and password b, the text a:b
        /// is UTF-8 encoded and then Base64 encoded, giving Basic YTpi.
        /// </summary>
        private RestSharp.RestRequest O2JRestRequest(string path, Method method, string username, string password)
        {
            var rr = new RestSharp.RestRequest
            {
                Method = method,
                Resource = path,
                RequestFormat = DataFormat.Json
            };
            rr.AddHeader("Authorization", "Basic " + (Convert.ToBase64String(Encoding.UTF8.GetBytes(String.Format("{0}:{1}", username, password)))));

            return rr;
        }

        /// <summary>
        /// Requests to the cloud license service carry a fixed Basic authorization value instead of
        /// the user's Jira credentials.
        /// </summary>
        private RestSharp.RestRequest O2JCloudRestRequest(string path, Method method)
        {
            var rr = new RestSharp.RestRequest
            {
                Method = method,
                Resource = path,
                RequestFormat = DataFormat.Json
            };
            rr.AddHeader("Authorization", "Basic <O2J_CLOUD_CREDENTIALS>");
            return rr;
        }

        private RestSharp.RestRequest O2JRestRequest(string path, Method method)
        {
            // Reads the stored username and password on every call, so a changed setting applies
            // to the next request without rebuilding the client.
            return O2JRestRequest(path, method, userProperties.getJiraUsername(), userProperties.getJiraPassword());
        }

        private IRestResponse ExecuteRequest(RestSharp.RestRequest request)
        {
            // A new RestClient is created per request; apart from baseUriRest, this class keeps
            // nothing between calls.
            var client = new RestClient(this.baseUriRest);
            return client.Execute(request);
        }

        /// <summary>
        /// Sends the request to the core Jira REST API of an explicit server URL instead of
        /// baseUriRest, so credentials can be checked against a URL that is not stored.
        /// </summary>
        private IRestResponse ExecuteRequest(RestSharp.RestRequest request, string serverUrl)
        {
            // Appends the slash so a context path survives resolution, as in initializeClient.
            if (!serverUrl.EndsWith("/"))
            {
                serverUrl += "/";
            }
            string serverUriRest = new Uri(new Uri(serverUrl), BASE_REST_URI_JIRA).ToString();
            var client = new RestClient(serverUriRest);

            return client.Execute(request);
        }

        /// <summary>
        /// Throws unless a response arrived with exactly the expected status; callers run it before
        /// deserializing, so an error body is never parsed as data.
        /// </summary>
        private void AssertStatus(IRestResponse response, HttpStatusCode status)
        {
            // A transport failure, such as DNS or TLS trouble, sets ErrorException; it is reported
            // as a connection problem and takes precedence over any status code.
            if (response.ErrorException != null)
            {
                string msg = string.Format(resMan.GetString("connectionError"), response.ErrorMessage);
                throw new O2JConnectionException(msg, response.ErrorException);
            }

            if (response.StatusCode != status)
            {
                string msg;
                // A 401 gets a dedicated credentials message. Any other mismatch, including a
                // different 2xx code, reports the status description, and the raw body is
                // attached.
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    msg = resMan.GetString("wrongUserOrPass");
                }
                else 
                {
                    msg = resMan.GetString("statusCode") + " " + response.StatusDescription; 
                }

                throw new O2JJiraRestException(msg, response.Content);
            }
        }

        /// <summary>
        /// On a deployment type containing cloud in any letter case, queries the cloud service with
        /// the stored Jira URL; otherwise it requests the status resource. Both paths resolve
        /// against the base chosen at construction.
        /// </summary>
        public License GetLicenseInfo()
        {
            try
            {
                RestSharp.RestRequest restRequest;
                string resource;
                if (!String.IsNullOrEmpty(userProperties.getJiraDeploymentType()) && userProperties.getJiraDeploymentType().ToLower().Contains("cloud"))
                {
                    // The URL is Base64 encoded so its slashes and colons do not break the query
                    // string.
                    resource = String.Format("licenseStatus?url={0}", Convert.ToBase64String(Encoding.UTF8.GetBytes(userProperties.getJiraUrl())));
                    restRequest = O2JCloudRestRequest(resource, Method.GET);
                }
                else
                {
                    resource = "status";
                    restRequest = O2JRestRequest(resource, Method.GET);
                }
                
                restRequest.AddHeader("ContentType", "application/json");

                IRestResponse response = ExecuteRequest(restRequest);

                AssertStatus(response, HttpStatusCode.OK);

                return deserializer.Deserialize<License>(response);

            }
            catch (Exception)
            {
                // Unlike the other calls, exceptions pass through unchanged, so callers can still
                // tell an O2JConnectionException from an O2JJiraRestException.
                throw;
            }
        }


        /// <summary>
        /// The profile list path resolves against the base chosen at construction.
        /// </summary>
        public List<JEMHProfile> GetJEMHProfiles()
        {
            try
            {
                var restRequest = O2JRestRequest("public/profile/list", Method.GET);
                restRequest.AddHeader("ContentType", "application/json");

                IRestResponse response = ExecuteRequest(restRequest);

                AssertStatus(response, HttpStatusCode.OK);

                var responseList = deserializer.Deserialize<List<JEMHProfile>>(response);
                return responseList;

            }
            catch (Exception e)
            {
                // Every failure, including O2JConnectionException from AssertStatus, is rewrapped
                // with only its message, so callers of this and most following methods see just
                // O2JJiraRestException.
                throw new O2JJiraRestException(resMan.GetString("jemhGetProfileError") + " " + e.Message);
            }
        }

        /// <summary>
        /// Posts a whole MIME message as text together with the target profile id; with POST and no
        /// files, RestSharp sends both parameters as a form body.
        /// </summary>
        public JEMHResponse ForwardMailToJEMH(string mimeMail, string profileId)
        {
            try
            {
                var restRequest = O2JRestRequest("public/mailbox/deliver", Method.POST);
                restRequest.AddHeader("ContentType", "multipart/form-data");
                restRequest.AddParameter("profileId", profileId);
                restRequest.AddParameter("email", mimeMail);

                IRestResponse response = ExecuteRequest(restRequest);

                AssertStatus(response, HttpStatusCode.OK);

                JEMHResponse jr = deserializer.Deserialize<JEMHResponse>(response);
                return jr;

            }
            catch (Exception e)
            {
                throw new O2JJiraRestException(resMan.GetString("jemhDeliveryError") + " " + e.Message);
            }
        }


        /// <summary>
        /// Uses explicit credentials and an explicit URL, bypassing both stored settings and
        /// baseUriRest, so it works for values that are not saved.
        /// </summary>
        public ServerInfo GetServerInfo(String username, String password, string jiraUrl)
        {
            try
            {
                var restRequest = O2JRestRequest("serverInfo", Method.GET, username, password);
                restRequest.AddHeader("ContentType", "application/json");

                IRestResponse response = ExecuteRequest(restRequest, jiraUrl);

                AssertStatus(response, HttpStatusCode.OK);

                return deserializer.Deserialize<ServerInfo>(response);

            }
            catch (Exception e)
            {
                throw new O2JJiraRestException(resMan.GetString("restServerInfoError") + " " + e.Message);
            }

        }

        /// <summary>
        /// Lists the projects the stored user can see; GetAllVisibleProjects sends the same
        /// request.
        /// </summary>
        public IEnumerable<Project> GetAllProjects()
        {
            try
            {
                var restRequest = O2JRestRequest("project", Method.GET);
                restRequest.AddHeader("ContentType", "application/json");

                IRestResponse response = ExecuteRequest(restRequest);

                AssertStatus(response, HttpStatusCode.OK);

                var responseList = deserializer.Deserialize<List<Project>>(response);
                return responseList;

            }
            catch (Exception e)
            {
                throw new O2JJiraRestException(resMan.GetString("fetchingProjectsFailed") + " " + e.Message);
            }
        }

        public List<Status> GetStatuses()
        {
            try
            {
                var restRequest = O2JRestRequest("status", Method.GET);
                restRequest.AddHeader("ContentType", "application/json");

                IRestResponse response = ExecuteRequest(restRequest);

                AssertStatus(response, HttpStatusCode.OK);

                var responseList = deserializer.Deserialize<List<Status>>(response);
                return responseList;

            }
            catch (Exception e)
            {
                throw new O2JJiraRestException(resMan.GetString("fetchingStatusesFailed") + " " + e.Message);
            }
        }


        /// <summary>
        /// Returns at most 100 matches with only the summary field, and no further pages are
        /// requested. As GET parameters, the JQL goes into the query string and RestSharp encodes
        /// it, so the caller passes raw JQL.
        /// </summary>
        public JiraSearchResult SearchByJql(string jqlQuery)
        {
            
            try
            {
                var restRequest = O2JRestRequest("search", Method.GET);
                restRequest.AddParameter("fields", "summary");
                restRequest.AddParameter("maxResults", "100");
                restRequest.AddParameter("jql", jqlQuery);

                IRestResponse response = ExecuteRequest(restRequest);

                AssertStatus(response, HttpStatusCode.OK);

                JiraSearchResult searchResult = deserializer.Deserialize<JiraSearchResult>(response);
                return searchResult;

            }
            catch (Exception e)
            {
                throw new O2JJiraRestException(resMan.GetString("searchIssuesFailed") + " " + e.Message);
            }
        }

        public Project GetProject(string projectId)
        {
            try
            {
                // projectId is inserted into the path as given.
                var resource = string.Format("project/{0}", projectId);
                var restRequest = O2JRestRequest(resource, Method.GET);
                restRequest.AddHeader("ContentType", "application/json");

                IRestResponse response = ExecuteRequest(restRequest);

                AssertStatus(response, HttpStatusCode.OK);

                var project = deserializer.Deserialize<Project>(response);
                return project;

            }
            catch (Exception e)
            {
                throw new O2JJiraRestException(resMan.GetString("fetchingProjectsFailed") + " " + e.Message);
            }
        }
        
        public IEnumerable<Project> GetAllVisibleProjects()
        {
            try
            {
                var resource = "project";
                var restRequest = O2JRestRequest(resource, Method.GET);
                restRequest.AddHeader("ContentType", "application/json");

                IRestResponse response = ExecuteRequest(restRequest);

                AssertStatus(response, HttpStatusCode.OK);

                return deserializer.Deserialize<List<Project>>(response);

            }
            catch (Exception e)
            {
                throw new O2JJiraRestException(resMan.GetString("fetchingProjectsFailed") + " " + e.Message);
            }
        }


        /// <summary>
        /// Sets the assignee by user name; only 204 No Content is accepted as success.
        /// </summary>
        public void assignIssue(string issueKey, string userName)
        {
            try
            {
                var resource = string.Format("issue/{0}/assignee", issueKey);
                var restRequest = O2JRestRequest(resource, Method.PUT);
                restRequest.AddHeader("ContentType", "application/json");
                restRequest.AddBody(new { name = userName });

                IRestResponse response = ExecuteRequest(restRequest);

                AssertStatus(response, HttpStatusCode.NoContent);
            }
            catch (Exception e)
            {
                throw new O2JJiraRestException(resMan.GetString("fetchingProjectsFailed") + " " + e.Message);
            }
        }


        /// <summary>
        /// Passes empty ids, which selects the unfiltered createmeta request.
        /// </summary>
        public CreateIssueMetaData GetCreateIssueMetaData()
        {
            return GetCreateIssueMetaData("", "");
        }

        /// <summary>
        /// With an empty or null projectId, the plain createmeta resource is requested and
        /// issueTypeId is ignored. Otherwise the fields of that one project and issue type are
        /// expanded.
        /// </summary>
        public CreateIssueMetaData GetCreateIssueMetaData(string projectId, string issueTypeId)
        {
            try
            {
                string resource;
                if(String.IsNullOrEmpty(projectId))
                    resource = "issue/createmeta";
                else
                    resource = string.Format("issue/createmeta?expand=projects.issuetypes.fields&projectIds={0}&issuetypeIds={1}", projectId, issueTypeId);
                var restRequest = O2JRestRequest(resource, Method.GET);
                restRequest.AddHeader("ContentType", "application/json");

                IRestResponse response = ExecuteRequest(restRequest);

                AssertStatus(response, HttpStatusCode.OK);

                CreateIssueMetaData metaData = deserializer.Deserialize<CreateIssueMetaData>(response);
                return metaData;
                
            }
            catch (Exception e)
            {
                throw new O2JJiraRestException(resMan.GetString("fetchingProjectsFailed") + " " + e.Message);
            }
        }

        /// <summary>
        /// Sends the filtered createmeta request but returns the JSON body as text without
        /// deserializing; it uses the filtered query even for empty ids.
        /// </summary>
        public string getRawResponseCreateMeta(string projectId, string issueTypeId)
        {
            try
            {
                string resource = string.Format("issue/createmeta?expand=projects.issuetypes.fields&projectIds={0}&issuetypeIds={1}", projectId, issueTypeId);
                var restRequest = O2JRestRequest(resource, Method.GET);
                restRequest.AddHeader("ContentType", "application/json");
                IRestResponse response = ExecuteRequest(restRequest);

                AssertStatus(response, HttpStatusCode.OK);

                return response.Content.ToString();

            }
            catch (Exception e)
            {
                throw new O2JJiraRestException(resMan.GetString("fetchingProjectsFailed") + " " + e.Message);
            }
        }

        /// <summary>
        /// Builds the fields object as a dictionary so custom field ids can serve as keys, then
        /// posts it. Returns the created issue on 201. A 400 returns null instead of throwing, so
        /// callers must treat null as a rejected issue; any other status throws.
        /// </summary>
        public JiraIssue CreateIssue(string projectKey, string issueType, IssueFields fields)
        {
            try
            {
                var restRequest = O2JRestRequest("issue", Method.POST);
                restRequest.AddHeader("ContentType", "application/json");

                var fieldsMap = new Dictionary<string, dynamic>();
                fieldsMap.Add("project", new { key = projectKey });
                fieldsMap.Add("issuetype", new { id = issueType });
                // Summary is sent whenever it is not null, even if empty, while description is
                // sent only when it has text.
                if (fields.Summary != null)
                {
                    fieldsMap.Add("summary", fields.Summary);
                }
                if (!String.IsNullOrEmpty(fields.Description))
                {
                    fieldsMap.Add("description", fields.Description);
                }

                if (fields.Assignee != null)
                {
                    fieldsMap.Add("assignee", new { name = fields.Assignee.Name });
                }

                // Entries with an empty id or value are skipped, and an id already in the map is
                // not overwritten. Standard fields and earlier duplicates therefore win: two
                // entries with id customfield_1 and values x then y send x. A null CustomField
                // list throws and ends up wrapped.
                foreach (CustomField cf in fields.CustomField)
                {
                    if (!String.IsNullOrEmpty(cf.Id) && !String.IsNullOrEmpty(cf.Value) && !fieldsMap.ContainsKey(cf.Id))
                    {
                        fieldsMap.Add(cf.Id, cf.Value);
                    }
                }
                restRequest.AddBody(new { fields = fieldsMap });

               IRestResponse response = ExecuteRequest(restRequest);

                if (response.StatusCode == HttpStatusCode.Created)  // issue created
                {
                    JiraIssue createdIssue = deserializer.Deserialize<JiraIssue>(response);
                    return createdIssue;
                }
                else if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    return null;                  
                }
                else
                {
                    // The status already differs from Created here, so AssertStatus always throws
                    // and the following return is not reached.
                    AssertStatus(response, HttpStatusCode.Created);
                    return null;
                }

            }
            catch (Exception e)
            {
                throw new O2JJiraRestException(resMan.GetString("issueCreateFailed") + " " + e.Message);
            }
        }


        /// <summary>
        /// Uploads every stream as a part named file, with the pair's key as file name; ToArray
        /// copies the whole buffer regardless of stream position. An empty list still sends the
        /// request.
        /// </summary>
        public IEnumerable<JiraAttachment> AddAttachment(string issueKey, List<KeyValuePair<string,MemoryStream>> fileStream)
        {
            try
            {
                string resource = String.Format("issue/{0}/attachments", issueKey);
                var restRequest = O2JRestRequest(resource, Method.POST);
                // Jira rejects attachment uploads without this header as part of its XSRF
                // protection.
                restRequest.AddHeader("X-Atlassian-Token", "no-check");
                restRequest.AddHeader("ContentType", "multipart/form-data");
                foreach(KeyValuePair<string, MemoryStream> attachment in fileStream)
                   restRequest.AddFile("file", attachment.Value.ToArray(), attachment.Key);
                IRestResponse response = ExecuteRequest(restRequest);

                AssertStatus(response, HttpStatusCode.OK);

                return deserializer.Deserialize<List<JiraAttachment>>(response);

            }
            catch (Exception e)
            {
                throw new O2JJiraRestException(resMan.GetString("addingAttachmentFailed") + " " + e.Message);
            }

        }

        /// <summary>
        /// Posts the stored credentials as JSON, on top of the Basic header every request carries.
        /// </summary>
        public JiraSession GetJiraSession()
        {
            try
            {
                var restRequest = O2JRestRequest("session", Method.POST);
                restRequest.AddJsonBody(new { username = userProperties.getJiraUsername(), password = userProperties.getJiraPassword() });  
                
                IRestResponse response = ExecuteRequest(restRequest);

                AssertStatus(response, HttpStatusCode.OK);

                JiraSession session = deserializer.Deserialize<JiraSession>(response);
                
                // Copies the response cookies by name; ToDictionary throws on two cookies with the
                // same name, which surfaces as O2JJiraRestException.
                session.cookies = response.Cookies.ToDictionary(x => x.Name, x => x.Value);

                return session;

            }
            catch (Exception e)
            {
                throw new O2JJiraRestException(resMan.GetString("restSessionError") + " " + e.Message);
            }

        }

        /// <summary>
        /// Posts plain comment text; only 201 Created counts as success.
        /// </summary>
        public JiraComment AddComment(string issueKey, string comment)
        {
            try
            {
                var resource = string.Format("issue/{0}/comment", issueKey);
                var restRequest = O2JRestRequest(resource, Method.POST);
                restRequest.AddHeader("ContentType", "application/json");
                restRequest.AddBody(new { body = comment });

                IRestResponse response = ExecuteRequest(restRequest);

                AssertStatus(response, HttpStatusCode.Created);

                return deserializer.Deserialize<JiraComment>(response);
            }
            catch (Exception e)
            {
                throw new O2JJiraRestException(resMan.GetString("commentFailed") + " " + e.Message);
            }
        }

        /// <summary>
        /// Looks the user up with the user's own credentials against an explicit URL, so a login
        /// can be verified before it is stored. The username goes into the query unescaped.
        /// </summary>
        public JiraUser GetUser(String username, String password, string jiraUrl)
        {
            try
            {
                var resource = string.Format("user?username={0}", username);
                var restRequest = O2JRestRequest(resource, Method.GET, username, password);
                restRequest.AddHeader("ContentType", "application/json");

                IRestResponse response = ExecuteRequest(restRequest, jiraUrl);

                AssertStatus(response, HttpStatusCode.OK);

                JiraUser user = deserializer.Deserialize<JiraUser>(response);
                return user;
            }
            catch (Exception e)
            {
                // Rewraps with the bare message, without a localized prefix.
                throw new O2JJiraRestException(e.Message);
            }
        }


        public List<IssueType> GetIssueTypes()
        {
            try
            {
                var restRequest = O2JRestRequest("issuetype", Method.GET);
                restRequest.AddHeader("ContentType", "application/json");

                IRestResponse response = ExecuteRequest(restRequest);

                AssertStatus(response, HttpStatusCode.OK);

                var issueTypeList = deserializer.Deserialize<List<IssueType>>(response);
                return issueTypeList;

            }
            catch (Exception e)
            {
                throw new O2JJiraRestException(resMan.GetString("fetchingAllIssueTypesFailed") + " " + e.Message);
            }

        }


        public List<Field> GetFields()
        {
            try
            {
                var restRequest = O2JRestRequest("field", Method.GET);
                restRequest.AddHeader("ContentType", "application/json");

                IRestResponse response = ExecuteRequest(restRequest);

                AssertStatus(response, HttpStatusCode.OK);

                // The whole response is written at debug level before parsing.
                logger.Debug(response);
                var fieldList = deserializer.Deserialize<List<Field>>(response);
                return fieldList;

            }
            catch (Exception e)
            {
                throw new O2JJiraRestException(resMan.GetString("fetchingAllFieldsFailed") + " " + e.Message);
            }

        }


        public void showErrorMessage(string errMsg, string title)
        {
            // Shows a modal error box that blocks the calling thread until the user closes it.
            MessageBox.Show(errMsg, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }


    }


    /// <summary>
    /// Jira issue type as read from the issuetype resource; Subtask marks sub-task types.
    /// </summary>
    public class IssueType
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public bool Required { get; set; }
        public bool Subtask { get; set; }
        public IssueFields Fields { get; set; }
    }
    /* Fields */
    class FieldSchema
    {
        public string Type { get; set; }
        public string System { get; set; }
    }

    /// <summary>
    /// Describes a rejected value: the hint, what caused rejection, the value given and the
    /// accepted values, all as strings.
    /// </summary>
    class JEMHHint
    {
        public string HintText { get; set; }
        public string CausedRejection { get; set; }
        public string ProvidedValue { get; set; }
        public string ValidValues { get; set; }
    }

    /// <summary>
    /// Body of the license status response read by GetLicenseInfo.
    /// </summary>
    public class License
    {
        public string Status { get; set; }
        public string Info { get; set; }     
        public string Version { get; set; }
    }

    /// <summary>
    /// The parameterless constructor lets the JSON deserializer create instances; CreateIssue sends
    /// only Name when a user is set as assignee.
    /// </summary>
    public class JiraUser
    {
        public JiraUser()
        {
        }

        public JiraUser(string name)
        {
            Name = name;
        }

        public string Name { get; set; }
        public string EmailAddress { get; set; }
        public string DisplayName { get; set; }
        public bool Active { get; set; }
    }
}
