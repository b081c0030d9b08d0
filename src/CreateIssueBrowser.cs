/*
 * Hosts a web browser that opens the Jira create-issue page for the chosen project and issue type,
 * signs in either with session cookies or with a Basic authorization header, and fills the
 * summary, description, custom fields and assignee. Loading is driven by DocumentCompleted
 * handlers that hand off in a fixed order: setSummaryAndDescription runs once on the first load,
 * then subscribes checkCurrentPage, which re-subscribes itself while the create page is still
 * shown. When a later URL shows that an issue was created, the issue key is passed to the owning
 * CreateIssueDialog and the form closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using SHDocVw;
using System.Runtime.InteropServices; //needed for COM access
using System.Runtime.InteropServices.ComTypes;
using NLog;
using outlook2jira.RemoteClient;
using System.Resources;
using System.Reflection;

namespace outlook2jira
{
    public class CreateIssueBrowser : Form
    {

        private static Logger logger = LogManager.GetCurrentClassLogger();
        private ResourceManager resMan = new ResourceManager("outlook2jira.WinFormStrings", Assembly.GetExecutingAssembly());
        private StorageItemHandler userProperties = StorageItemHandler.Instance;
        private IContainer components = null;
        private System.Windows.Forms.WebBrowser webBrowser1;
        private string jiraUsername;
        private string jiraPassword;
        private string jiraUrl;
        private string projectId;
        private string issueTypeId;
        private IssueFields fields;
        private bool assignToUser;
        private bool logging;
        private bool debug;

        private SHDocVw.WebBrowser newWindowBrowser;

        /// <summary>
        /// Imported from wininet so cookies can be written into the WinINet cookie store, which the
        /// Internet Explorer based WebBrowser control uses for its requests.
        /// </summary>
        [DllImport("wininet.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern bool InternetSetCookie(string lpszUrlName, string lbszCookieName, string lpszCookieData);

        /// <summary>
        /// Reads the Jira settings from the shared StorageItemHandler before the controls exist,
        /// then starts navigation at once. The browser is shown from the start only in debug mode.
        /// </summary>
        public CreateIssueBrowser(string projectId, string issueTypeId, IssueFields fields, bool assignToUser)
        {
            logging = userProperties.isLogging();
            debug = userProperties.isDebug();
            jiraUrl = userProperties.getJiraUrl();
            jiraUsername = userProperties.getJiraUsername();
            jiraPassword = userProperties.getJiraPassword();
            this.issueTypeId = issueTypeId;
            this.projectId = projectId;
            this.fields = fields;
            this.assignToUser = assignToUser;

            InitializeComponent();

            if (debug)
            {
                webBrowser1.Visible = true;
            }
            else
            {
                webBrowser1.Visible = false;
            }

            // Set before navigating so script error dialogs and browser shortcuts are off from the
            // first page load.
            webBrowser1.WebBrowserShortcutsEnabled = false;
            webBrowser1.ScriptErrorsSuppressed = true;
            openCreateIssueDialog();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(CreateIssueBrowser));
            this.webBrowser1 = new System.Windows.Forms.WebBrowser();
            this.SuspendLayout();
            resources.ApplyResources(this.webBrowser1, "webBrowser1");
            this.webBrowser1.Name = "webBrowser1";
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.webBrowser1);
            this.Name = "CreateIssueBrowser";
            this.ResumeLayout(false);
        }

        /// <summary>
        /// The completion handler is attached before Navigate so the first finished load reaches
        /// it. For example, projectId "10000" and issueTypeId "3" give jiraUrl +
        /// "/secure/CreateIssue.jspa?pid=10000&amp;issuetype=3".
        /// </summary>
        public void openCreateIssueDialog()
        {
            webBrowser1.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(setSummaryAndDescription);

            string newIssueUrl = jiraUrl + "/secure/CreateIssue.jspa?pid=" + projectId + "&issuetype=" + issueTypeId;

            // For Cloud, each session cookie returned by the REST client is set for jiraUrl before
            // navigating. Otherwise the username and password are sent as a Basic header, ending
            // with a line break as the extra-headers string of Navigate expects.
            if (userProperties.getJiraDeploymentType().Equals("Cloud"))
            {
                IJiraRemoteClient client = new JiraRestClient("auth");
                IDictionary<string, string> cookies = client.GetJiraSession().cookies;
                foreach (KeyValuePair<string, string> cookie in cookies)
                {
                    InternetSetCookie(jiraUrl, null, cookie.Key + "=" + cookie.Value);
                }
                webBrowser1.Navigate(newIssueUrl);
            }
            else
            {
                //Not Cloud
                string authenticationHeader = "Authorization: Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(jiraUsername + ':' + jiraPassword)) + Environment.NewLine;
                webBrowser1.Navigate(newIssueUrl, "", null, authenticationHeader);
            }
        }


        /// <summary>
        /// Shows a Popup form and returns its browser's ActiveX instance through ppDisp, so a
        /// page's new window opens inside that popup.
        /// </summary>
        private void Web_V1_NewWindow2(ref object ppDisp, ref bool Cancel)
        {
            Popup p = new Popup();
            p.Show(this);
            p.BringToFront();
            ppDisp = p.WebBrowser1.ActiveXInstance;
        }

        /// <summary>
        /// Unsubscribes itself first so it runs only for the first completed load. Removing with a
        /// new delegate works because delegates compare equal by target and method.
        /// </summary>
        public void setSummaryAndDescription(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            if (logging) logger.Debug("setsummaryanddescription, navigating to: " + webBrowser1.Url.ToString());
            webBrowser1.DocumentCompleted -= new WebBrowserDocumentCompletedEventHandler(setSummaryAndDescription);


            // Summary and description are set without a null check. Each custom field is wrapped
            // in try, so a field whose id is not on the page is logged and skipped.
            webBrowser1.Document.GetElementById("summary").SetAttribute("value", fields.Summary);
            webBrowser1.Document.GetElementById("description").SetAttribute("value", fields.Description);

            foreach (CustomField field in fields.CustomField)
            {
                try
                {
                    webBrowser1.Document.GetElementById(field.Id).SetAttribute("value", field.Value);
                }
                catch
                {
                    if (logging) logger.Debug("setSummaryAndDescription: Could not set field with ID " + field.Id);
                }
            }

            if (assignToUser)
            {
                // Both ids are tried because the assignee input can appear under either one.
                if (webBrowser1.Document.GetElementById("assignee") != null)
                {
                    webBrowser1.Document.GetElementById("assignee").SetAttribute("value", jiraUsername);
                }
                if (webBrowser1.Document.GetElementById("assignee-field") != null)
                {
                    webBrowser1.Document.GetElementById("assignee-field").SetAttribute("value", jiraUsername);
                }
            }

            // The page is shown only after its layout elements are hidden and the fields are
            // filled.
            hideContent();
            webBrowser1.Visible = true;

            webBrowser1.ScriptErrorsSuppressed = true;
            // Script errors from the loaded page are routed to Window_Error.
            webBrowser1.Document.Window.Error += new HtmlElementErrorEventHandler(Window_Error);


            // The next completed load, usually after the form is submitted, is examined by
            // checkCurrentPage.
            webBrowser1.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(checkCurrentPage);
        }

        /// <summary>
        /// Does nothing in debug mode. Otherwise it hides elements by id, page headers, and links
        /// by class.
        /// </summary>
        private void hideContent()
        {
            if (!debug)
            {
                List<string> idsToHide = new List<string>() { "header", "footer", "issue-create-cancel" };

                HtmlElement toHide;

                foreach (string s in idsToHide)
                {
                    toHide = webBrowser1.Document.GetElementById(s);
                    if (toHide != null)
                    {
                        toHide.Style = "display: none;";
                    }
                }

                String className;
                foreach (HtmlElement h in webBrowser1.Document.GetElementsByTagName("header"))
                {
                    className = h.GetAttribute("className");
                    // Only headers whose whole className is exactly "aui-page-header" are hidden.
                    if (!string.IsNullOrEmpty(className) && className.Equals("aui-page-header"))
                    {
                        h.Style = "display:none";
                    }
                }

                List<string> names = new List<string>() { "popup-trigger", "issue-picker-popup", "help-lnk" };
                HtmlElementCollection links = webBrowser1.Document.GetElementsByTagName("a");
                if (links != null)
                {
                    foreach (HtmlElement link in links)
                    {
                        // IE's DOM exposes the class attribute as "className".
                        className = link.GetAttribute("className");
                        //classname may contain multiple class names
                        if (!string.IsNullOrEmpty(className) && className.Split(' ').Any(names.Contains))
                        {
                            link.Style = "display:none";
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Hides every element in the document whose whole className equals the given string.
        /// </summary>
        private void hideElementsByClass(HtmlDocument doc, string className)
        {
            foreach (HtmlElement element in doc.All)
            {
                if (element.GetAttribute("className") == className)
                    element.Style = "display: none;";
            }
        }

        /// <summary>
        /// The next step depends on the prefix of the URL that just loaded.
        /// </summary>
        public void checkCurrentPage(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            webBrowser1.DocumentCompleted -= new WebBrowserDocumentCompletedEventHandler(checkCurrentPage);
            if (logging) logger.Debug("checkCurrentPage: " + webBrowser1.Url.ToString());
            // The browser is hidden while the page is checked.
            webBrowser1.Visible = false;
            // Still on the create page, for example after a validation error reloads it, so the
            // page is cleaned again and watched once more.
            if (webBrowser1.Url.ToString().StartsWith(jiraUrl + "/secure/CreateIssue"))
            {
                if (logging) logger.Debug("URL starts with /secure/CreateIssue");
                hideContent();
                webBrowser1.Visible = true;
                webBrowser1.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(checkCurrentPage);
            }
            else if (webBrowser1.Url.ToString().StartsWith(jiraUrl + "/browse/"))
            {
                if (logging) logger.Debug("URL starts with /browse, close window and cleanup");
                // The key is the last path segment: jiraUrl + "/browse/ABC-12" gives "ABC-12".
                NotifyCreateIssueDialogAboutIssueCreation(webBrowser1.Url.ToString().Split('/').Last());
                cleanupAndClose();
            }
            else if (webBrowser1.Url.ToString().StartsWith(jiraUrl + "/i#browse/"))
            {
                if (logging) logger.Debug("URL starts with /i#browse, close window and cleanup");
                NotifyCreateIssueDialogAboutIssueCreation(webBrowser1.Url.ToString().Split('/').Last());
                // Closing waits until GoBack has finished navigating, which webBrowser1_Navigated
                // handles.
                webBrowser1.Navigated += new WebBrowserNavigatedEventHandler(webBrowser1_Navigated);
                webBrowser1.GoBack();
            }
            else
            {
                // On any other page the form closes and the owner is not notified.
                if (logging) logger.Debug("URL is " + webBrowser1.Url.ToString() + ", closing window and cleanup");
                cleanupAndClose();
            }
        }

        /// <summary>
        /// A one-shot handler that removes itself and then closes the form.
        /// </summary>
        void webBrowser1_Navigated(object sender, WebBrowserNavigatedEventArgs e)
        {
            webBrowser1.Navigated -= new WebBrowserNavigatedEventHandler(webBrowser1_Navigated);
            cleanupAndClose();
        }


        /// <summary>
        /// Attaches the error handler to the document window of whichever browser raised the event.
        /// </summary>
        private void webbrowser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            (sender as System.Windows.Forms.WebBrowser).Document.Window.Error += new HtmlElementErrorEventHandler(Window_Error);
        }

        /// <summary>
        /// Setting Handled stops the browser from showing its script error dialog.
        /// </summary>
        private void Window_Error(object sender, HtmlElementErrorEventArgs e)
        {
            if (logging) logger.Error("JavaScript error occured, supressing it and continue.");
            // Ignore the error and suppress the error dialog box. 
            e.Handled = true;
        }

        /// <summary>
        /// Owner must be a CreateIssueDialog. The cast throws if the owner is some other form.
        /// </summary>
        private void NotifyCreateIssueDialogAboutIssueCreation(string issueKey)
        {
            CreateIssueDialog creator = ((CreateIssueDialog)Owner);
            creator.IssueHasBeenCreatedByBrowser(issueKey);
        }

        /// <summary>
        /// Stops any loading before the form is hidden and closed.
        /// </summary>
        private void cleanupAndClose()
        {
            webBrowser1.Stop();
            Hide();
            Close();
        }

        private void CreateIssueBrowser_FormClosed(object sender, FormClosedEventArgs e)
        {
            cleanupAndClose();
        }

    }
}
