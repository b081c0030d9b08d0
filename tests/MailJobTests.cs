/*
 * The tests set values on env.Settings without loading the add-in. They then build a dialog on
 * env.Host.Mail, or call forwardMailToJEMH, drive the form through the callback given to Ui.Run,
 * and read the outcome from env.Jira.State. The assertions expect the host mail to name DEMO-1 in
 * its subject and to carry printer-log.txt.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using JiraStub;
using outlook2jira;
using outlook2jira.RemoteClient;
using Xunit;

namespace O2J.Tests
{
    /// <summary>
    /// The three mail actions, begun behind the licence check as the ribbon handlers go on after
    /// it: create an issue, comment issues, forward to the mail handler.
    /// </summary>
    public class MailJobTests
    {
        /// <summary>
        /// These flags are set without saving. With all three on, printer-log.txt is expected to be
        /// chosen already, and the attachment checks rely on that.
        /// </summary>
        private static void PreselectAllAttachments(Env env)
        {
            env.Settings.setPreselectAttachments(true);
            env.Settings.setPreselectAttachmentsImages(true);
            env.Settings.setPreselectAttachmentsAllOther(true);
        }

        [Fact]
        public void CreateIssueStoresTheMailOnTheServer()
        {
            using (Env env = new Env())
            {
                PreselectAllAttachments(env);
                env.Settings.setHeaderInformation(true);
                env.Settings.setAssignToUser(true);
                env.Settings.setCopyMailAddressToCFSender("customfield_10100");
                CreateIssueDialog dialog = new CreateIssueDialog(env.Host.Mail);
                List<string> seen = Ui.Run<CreateIssueDialog>(() => dialog.ShowDialog(), form => Ui.Get<Button>(form, "buttonCreate").PerformClick());

                // DEMO-1 and DEMO-2 already exist, so the new issue is expected to be DEMO-3.
                Issue issue = env.LastIssue("DEMO");
                Assert.Equal("DEMO-3", issue.Key);
                Assert.Equal(env.Host.Mail.Subject, issue.Summary);
                // The *Subject:* line, in Jira's bold markup, comes from setHeaderInformation. The
                // [^printer-log.txt] below is Jira's link to an attachment.
                Assert.Contains("*Subject:* " + env.Host.Mail.Subject, issue.Description);
                Assert.Contains("shows paper jam error E-12 again.", issue.Description);
                Assert.Contains("[^printer-log.txt]", issue.Description);
                Assert.Equal("demo", issue.Assignee);
                Assert.Equal("alice.sender@example.com", issue.CustomFields["customfield_10100"]);
                // The stored bytes are decoded as UTF-8, so the upload is checked by its content
                // and not only by its name.
                Assert.Contains("09:02 E-12 paper jam", Encoding.UTF8.GetString(issue.Attachments.Single(a => a.FileName == "printer-log.txt").Bytes));
                Assert.Contains(seen, s => s.Contains(env.Jira.BaseUrl + "/browse/DEMO-3"));
            }
        }

        [Fact]
        public void RefusedCreateKeepsTheDialogOpen()
        {
            using (Env env = new Env())
            {
                int issues = env.Jira.State.Issues.Count;
                CreateIssueDialog dialog = new CreateIssueDialog(env.Host.Mail);
                bool stayedOpen = false;
                List<string> seen = Ui.Run<CreateIssueDialog>(() => dialog.ShowDialog(), form =>
                {
                    // An empty summary is expected to be refused. Visible is read inside the
                    // callback, right after the click, while ShowDialog is still running.
                    Ui.Get<TextBox>(form, "textBoxSummary").Text = "";
                    Ui.Get<Button>(form, "buttonCreate").PerformClick();
                    stayedOpen = form.Visible;
                });
                Assert.True(stayedOpen);
                Assert.Contains(seen, s => s.Contains(Env.Text("issueCreateFailed")));
                Assert.Equal(issues, env.Jira.State.Issues.Count);
            }
        }

        [Fact]
        public void CommentGoesToTheIssueNamedInTheSubject()
        {
            using (Env env = new Env())
            {
                PreselectAllAttachments(env);
                AddCommentDialog dialog = new AddCommentDialog(env.Host.Mail);
                Ui.Run<AddCommentDialog>(() => dialog.ShowDialog(), form =>
                {
                    ListBox issues = Ui.Get<ListBox>(form, "listBoxIssues");
                    // Exactly one candidate is expected: DEMO-1, the key named in the subject. It
                    // must be selected before the click.
                    Assert.Equal("DEMO-1", issues.Items.Cast<JiraIssue>().Single().Key);
                    issues.SelectedIndex = 0;
                    Ui.Get<Button>(form, "buttonAddComment").PerformClick();
                });

                Issue issue = env.Jira.State.Issue("DEMO-1");
                Assert.Contains("shows paper jam error E-12 again.", issue.Comments.Last().Body);
                Assert.Contains("[^printer-log.txt]", issue.Comments.Last().Body);
                Assert.Single(issue.Attachments, a => a.FileName == "printer-log.txt");
            }
        }

        [Fact]
        public void ForwardToJemhCreatesOrComments()
        {
            using (Env env = new Env())
            {
                // This mail's subject names no existing issue, so the call is expected to create
                // one. The later call on the host mail, which names DEMO-1, comments on it
                // instead.
                List<string> seen = Ui.Run(() => new O2JUtils().forwardMailToJEMH(env.Mail("html-inline-image.eml"), "1"));
                Issue created = env.LastIssue("DEMO");
                Assert.Equal("Login page fails after the update", created.Summary);
                Assert.Contains("the login page fails after the update.", created.Description);
                Assert.Contains(Env.Text("jemhIssueCreated"), Assert.Single(seen));
                Assert.Contains("/browse/" + created.Key, seen[0]);

                seen = Ui.Run(() => new O2JUtils().forwardMailToJEMH(env.Host.Mail, "1"));
                Assert.Contains(Env.Text("jemhIssueCommented"), Assert.Single(seen));
                Assert.Contains("shows paper jam error E-12 again.", env.Jira.State.Issue("DEMO-1").Comments.Last().Body);
            }
        }
    }
}
