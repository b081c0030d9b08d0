using System.Linq;
using System.Net;
using System.Net.Security;
using System.Windows.Forms;
using AddinExpress.MSO;
using Microsoft.Office.Interop.Outlook;
using outlook2jira;
using outlook2jira.RemoteClient;
using Xunit;

namespace O2J.Tests
{
    /// <summary>The add-in's start, its settings dialogs, the about box and the licence check.</summary>
    public class AddinTests
    {
        /// <summary>
        /// The flag is saved before Load so that the add-in starts with it. The second half changes
        /// it without saving or reloading, and expects RefreshVisible alone to hide the Forward to
        /// JEMH button.
        /// </summary>
        [Fact]
        public void ForwardButtonShowsOnlyWhileJemhIsActivated()
        {
            using (Env env = new Env())
            {
                env.Settings.setJEMHActivated(true);
                env.Settings.saveStorageItem();
                env.Host.Load(typeof(Outlook2Jira));
                env.Host.RefreshVisible();
                Assert.True(env.Host.Tabs[0].Visible);
                Assert.True(env.Host.Buttons.Single(b => b.Caption == "Forward to JEMH").Visible);

                env.Settings.setJEMHActivated(false);
                env.Host.RefreshVisible();
                Assert.False(env.Host.Buttons.Single(b => b.Caption == "Forward to JEMH").Visible);
            }
        }

        [Fact]
        public void UnreadableSettingsHideTheTab()
        {
            using (Env env = new Env())
            {
                // This writes straight into the storage item that the add-in reads, under the same
                // identifier. That lets the test store a Logging value that no settings setter
                // would give, and loading such storage is expected to hide every entry point.
                StorageItem storage = env.Host.Application.Session.GetDefaultFolder(OlDefaultFolders.olFolderInbox)
                    .GetStorage("IPM.Configuration.outlook2jira", OlStorageIdentifierType.olIdentifyByMessageClass);
                storage.UserProperties.Add("Logging", OlUserPropertyType.olText).Value = "not a flag";
                storage.Save();
                env.Host.Load(typeof(Outlook2Jira));
                Assert.False(env.Host.Tabs[0].Visible);
                // Hosts before the ribbon show the command bars instead, which must be gone too.
                Assert.False(Ui.Get<ADXCommandBarPopup>(env.Host.Module, "adxCommandBarPopup2007").Visible);
                Assert.False(Ui.Get<ADXCommandBarButton>(env.Host.Module, "adxCommandBarButton2007CreateJiraIssue").Visible);
            }
        }

        [Fact]
        public void ConnectionSettingsStoreOnlyWhatTheServerAccepts()
        {
            using (Env env = new Env(connected: false))
            {
                env.Host.Load(typeof(Outlook2Jira));
                // This opens Connection settings and fills its first three text boxes, in control
                // order, with the URL, the user and the password. The URL gets a trailing slash,
                // and the later check against BaseUrl without it shows that the slash is expected
                // to be dropped before storing.
                System.Func<string, System.Collections.Generic.List<string>> login = password => Ui.Run<ConfigLogin>(() => env.Host.Click("Connection settings"), form =>
                {
                    TextBox[] fields = form.Controls.OfType<TextBox>().ToArray();
                    fields[0].Text = env.Jira.BaseUrl + "/";
                    fields[1].Text = "demo";
                    fields[2].Text = password;
                    form.Controls.OfType<Button>().First(b => b.Text == Env.Text("save")).PerformClick();
                });

                // A refused login must show the wrong-credentials text and leave the stored URL
                // empty.
                Assert.Contains(login("wrong"), s => s.Contains(Env.Text("wrongUserOrPass")));
                Assert.Equal("", env.Settings.getJiraUrl());

                login("demo");
                // The settings are reread from storage, so the checks below see what was saved and
                // not only what the form set.
                env.Settings.initializeProperties(env.Host.Application);
                Assert.Equal(env.Jira.BaseUrl, env.Settings.getJiraUrl());
                Assert.Equal("demo", env.Settings.getJiraUsername());
                Assert.Equal("demo", env.Settings.getJiraPassword());
                Assert.Equal("Server", env.Settings.getJiraDeploymentType());
                // The clients leave certificate checks on.
                Assert.False(ServicePointManager.ServerCertificateValidationCallback(null, null, null, SslPolicyErrors.RemoteCertificateChainErrors));
            }
        }

        [Fact]
        public void AdvancedConfigurationLoadsFromServerAndSaves()
        {
            using (Env env = new Env())
            {
                // Both values are saved before Load, so the form opened below is expected to show
                // the stored header flag as checked.
                env.Settings.setHeaderInformation(true);
                // A stored field that the server no longer has is dropped on save.
                env.Settings.setCopyMailAddressToCFRecipient("customfield_99999");
                env.Settings.saveStorageItem();
                env.Host.Load(typeof(Outlook2Jira));
                System.Collections.Generic.List<string> seen = Ui.Run<ConfigAdvanced>(() => env.Host.Click("Advanced configuration"), form =>
                {
                    Assert.True(Ui.Get<CheckBox>(form, "checkBoxHeaderInformation").Checked);
                    ComboBox issueTypes = Ui.Get<ComboBox>(form, "comboBoxAllIssueTypes");
                    ComboBox sender = Ui.Get<ComboBox>(form, "comboBoxCFMapSender");
                    Assert.Contains(issueTypes.Items.Cast<IssueType>(), t => t.Name == "Task");
                    // The sender choices start with an entry whose id is 0, followed by the
                    // server's three custom fields. The stored customfield_99999 is not among
                    // them.
                    Assert.Equal(new[] { "0", "customfield_10100", "customfield_10101", "customfield_10102" },
                        sender.Items.Cast<Field>().Select(f => f.Id));

                    // An invalid custom issue key pattern is refused and nothing is stored.
                    Ui.Get<RadioButton>(form, "radioButtonCommentCustomPattern").Checked = true;
                    // Here the character class is left unclosed. Logging is ticked in the same
                    // save, so isLogging staying false proves that the refused save wrote no
                    // setting at all.
                    Ui.Get<TextBox>(form, "textBoxCommentCustomPattern").Text = "[A-Z";
                    Ui.Get<CheckBox>(form, "checkBoxLogging").Checked = true;
                    Ui.Get<Button>(form, "buttonSave").PerformClick();
                    Assert.False(env.Settings.isLogging());

                    // The second save happens on the same open form, with logging still ticked.
                    // [A-Z]{2,} matches two or more capitals, such as DEMO in DEMO-1.
                    Ui.Get<TextBox>(form, "textBoxCommentCustomPattern").Text = "[A-Z]{2,}";
                    issueTypes.Text = "Task";
                    sender.SelectedValue = "customfield_10100";
                    Ui.Get<Button>(form, "buttonSave").PerformClick();
                });
                Assert.Contains(seen, s => s.Contains(Env.Text("testRegexError")));
                env.Settings.initializeProperties(env.Host.Application);
                Assert.True(env.Settings.isLogging());
                Assert.Equal("[A-Z]{2,}", env.Settings.getCustomIssueKeyPattern());
                Assert.Equal("Task", env.Settings.getDefaultIssueType());
                Assert.Equal("customfield_10100", env.Settings.getCopyMailAddressToCFSender());
                // The field that the server lacks comes back empty once the form has saved.
                Assert.Equal("", env.Settings.getCopyMailAddressToCFRecipient());
            }
        }

        [Fact]
        public void AboutShowsTheAssemblyVersion()
        {
            using (Env env = new Env())
            {
                env.Host.Load(typeof(Outlook2Jira));
                // The expected version is read from the add-in's own assembly, so the test holds
                // for any build number.
                string version = typeof(Outlook2Jira).Assembly.GetName().Version.ToString();
                Assert.Contains(Ui.Run(() => env.Host.Click("About")), s => s.Contains(version));
            }
        }

        [Fact]
        public void MailActionsStopAtTheRefusedLicence()
        {
            using (Env env = new Env())
            {
                env.Host.Load(typeof(Outlook2Jira));
                // The expected text is the licenseInvalid template with the refusal reason as its
                // one format argument.
                string refused = string.Format(Env.Text("licenseInvalid"), "No valid licence is installed for this add-in.");
                // Assert.Single requires the click to collect exactly one text, the refusal, and
                // nothing after it.
                Assert.Contains(refused, Assert.Single(Ui.Run(() => env.Host.Click("Create issue"))));
                // DEMO-1, DEMO-2 and SUP-1 are expected to be the only issues beforehand. Any
                // other key would mean that the click got past the licence check.
                Assert.Empty(env.Jira.State.Issues.Where(i => i.Key != "DEMO-1" && i.Key != "DEMO-2" && i.Key != "SUP-1"));
            }
        }

        [Fact]
        public void WrongPasswordGivesRestException()
        {
            using (Env env = new Env())
            {
                // The client is called directly, with no form. Its exception message is expected
                // to be the same text that the connection dialog shows for a refused login.
                O2JJiraRestException refused = Assert.Throws<O2JJiraRestException>(() =>
                    new JiraRestClient(true, env.Jira.BaseUrl).GetUser("demo", "wrong", env.Jira.BaseUrl));
                Assert.Equal(Env.Text("wrongUserOrPass"), refused.Message);
            }
        }
    }
}
