/*
 * Creates a Jira issue from an Outlook mail. On construction it loads the projects the user may
 * create issues in, preselects one from the sender's address and fills summary, description and
 * attachment list from the mail. On Create it builds the issue fields and adds mail addresses to
 * the configured custom fields. It then either creates the issue over REST or hands the fields to
 * a browser form that calls back when done. Both paths end in issueCreated, which uploads the
 * checked attachments and the mail, then closes the dialog.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net.Mail;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using NLog;
using outlook2jira.RemoteClient;
using Attachment = Microsoft.Office.Interop.Outlook.Attachment;
using Exception = System.Exception;

namespace outlook2jira
{
    /// <summary>
    /// Modal dialog that creates a Jira issue from the open mail: project, issue type, summary
    /// and description taken from the mail, the checked attachments and, when chosen, the mail
    /// itself. The issue is created over REST, or in the embedded browser when that setting is on.
    /// </summary>
    class CreateIssueDialog : Form
    {
        /// <summary>
        /// Writes only when the logging setting, cached in the logging field, is on.
        /// </summary>
        private static Logger logger = LogManager.GetCurrentClassLogger();
        private ResourceManager resMan = new ResourceManager("outlook2jira.WinFormStrings", Assembly.GetExecutingAssembly());
        private StorageItemHandler userProperties = StorageItemHandler.Instance;
        private O2JUtils utils = new O2JUtils();
        private IJiraRemoteClient remoteJiraClient;
        private MailItem mailItem;
        /// <summary>
        /// Read once at construction, so a change to the setting applies only to dialogs opened
        /// later.
        /// </summary>
        private bool logging;
        private List<Project> projects;
        private Dictionary<int, Attachment> attachmentDictionary;
        /// <summary>
        /// Empty when timestamps are off; otherwise an underscore, an eight-digit date, an
        /// underscore and a four-digit time.
        /// </summary>
        private string attachmentSuffix;

        private Label labelProject;
        private ComboBox comboBoxProject;
        private Label labelIssueType;
        private ComboBox comboBoxIssueType;
        private Label labelSummary;
        private TextBox textBoxSummary;
        private Label labelDescription;
        private CheckBox checkBoxAddHeaderInformation;
        private RichTextBox textBoxDescription;
        private CheckBox checkBoxAssignToMe;
        private Label labelAttachments;
        private CheckedListBox checkedListBoxAttachments;
        private CheckBox checkBoxAddMailAsAttachment;
        private Button buttonCreate;
        private Button buttonCancel;

        /// <summary>
        /// Disposes itself when the server lists no project to create the issue in.
        /// </summary>
        public CreateIssueDialog(MailItem mail)
        {
            this.mailItem = mail;
            this.logging = userProperties.isLogging();
            InitializeComponent();
            try
            {
                // The no-argument client is used, which relies on the stored connection settings
                // rather than any passed in here.
                remoteJiraClient = new JiraRestClient();
                projects = remoteJiraClient.GetCreateIssueMetaData().Projects;
            }
            catch (Exception e)
            {
                // After a failure projects stays null, and the check below ends construction
                // without a second message.
                MessageBox.Show(e.Message, resMan.GetString("error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            if (projects == null || projects.Count == 0)
            {
                if (projects != null)
                {
                    MessageBox.Show(resMan.GetString("noProjectsFound"), resMan.GetString("error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                // The caller gets back a form that is already disposed.
                this.Dispose();
                return;
            }
            // Display and value members are set before DataSource, so the binding uses them from
            // the start and SelectedValue is a project Id.
            comboBoxProject.DisplayMember = "Display";
            comboBoxProject.ValueMember = "Id";
            comboBoxProject.DataSource = projects;
            string preselectedProject = utils.preselectProject(projects, utils.GetSendersMailAddressFromMailitem(mailItem));
            if (preselectedProject != null)
            {
                // The preselected value is matched against the project Ids.
                comboBoxProject.SelectedValue = preselectedProject;
            }
            // Called directly because the SelectedValueChanged handler is only attached at the
            // end, so the binding and preselection above do not trigger it.
            loadIssueTypes();

            textBoxSummary.Text = mailItem.Subject;
            checkBoxAddHeaderInformation.Checked = userProperties.isHeaderInformation();
            checkBoxAssignToMe.Checked = userProperties.isAssignToUser();
            checkBoxAddMailAsAttachment.Checked = userProperties.isAddMailAsAttachment();
            // Same suffix as the comment dialog: the description, the list and the uploads share it.
            attachmentSuffix = userProperties.isAddTimestampToAttachmentFilename() ? DateTime.Now.ToString("_yyyyMMdd_HHmm") : "";
            if (!userProperties.isDoNotAddDescription())
            {
                // Skipped when the do-not-add-description setting is on, which leaves the
                // description empty.
                textBoxDescription.Text = utils.generateDescription(checkBoxAddHeaderInformation.Checked, mailItem, attachmentSuffix);
            }
            attachmentDictionary = utils.getFilledAttachmentDictionary(mailItem.Attachments);
            foreach (KeyValuePair<int, Attachment> attEntry in attachmentDictionary)
            {
                string attachmentNameWithSuffix = utils.getAttachmentNameWithSuffix(attEntry.Value.FileName, attachmentSuffix);
                // The list shows the suffixed names, which are the names the uploads get. Whether
                // an entry starts checked depends on that suffixed name.
                checkedListBoxAttachments.Items.Add(attachmentNameWithSuffix, utils.preselectAttachment(attachmentNameWithSuffix));
            }
            // Attached only now. Setting Checked above would otherwise regenerate the description
            // before attachmentSuffix is set.
            this.checkBoxAddHeaderInformation.CheckedChanged += new EventHandler(this.checkBoxAddHeaderInformation_CheckedChanged);
            this.comboBoxProject.SelectedValueChanged += new EventHandler(this.comboBoxProject_SelectedValueChanged);
        }

        /// <summary>
        /// Only Cancel is bound to a key, so Enter does not press Create. The attachment list
        /// toggles a check on a single click.
        /// </summary>
        private void InitializeComponent()
        {
            this.labelProject = new Label();
            this.comboBoxProject = new ComboBox();
            this.labelIssueType = new Label();
            this.comboBoxIssueType = new ComboBox();
            this.labelSummary = new Label();
            this.textBoxSummary = new TextBox();
            this.labelDescription = new Label();
            this.checkBoxAddHeaderInformation = new CheckBox();
            this.textBoxDescription = new RichTextBox();
            this.checkBoxAssignToMe = new CheckBox();
            this.labelAttachments = new Label();
            this.checkedListBoxAttachments = new CheckedListBox();
            this.checkBoxAddMailAsAttachment = new CheckBox();
            this.buttonCreate = new Button();
            this.buttonCancel = new Button();
            this.SuspendLayout();
            this.labelProject.SetBounds(12, 15, 95, 20);
            this.labelProject.Text = resMan.GetString("createIssueProject");
            this.comboBoxProject.SetBounds(110, 12, 250, 21);
            this.comboBoxProject.DropDownStyle = ComboBoxStyle.DropDownList;
            this.labelIssueType.SetBounds(375, 15, 80, 20);
            this.labelIssueType.Text = resMan.GetString("createIssueIssueType");
            this.comboBoxIssueType.SetBounds(460, 12, 168, 21);
            this.comboBoxIssueType.DropDownStyle = ComboBoxStyle.DropDownList;
            this.labelSummary.SetBounds(12, 45, 95, 20);
            this.labelSummary.Text = resMan.GetString("createIssueSummary");
            this.textBoxSummary.SetBounds(110, 42, 518, 20);
            this.labelDescription.SetBounds(12, 75, 95, 20);
            this.labelDescription.Text = resMan.GetString("createIssueDescription");
            this.checkBoxAddHeaderInformation.SetBounds(110, 72, 300, 20);
            this.checkBoxAddHeaderInformation.Text = resMan.GetString("createIssueAddHeader");
            this.textBoxDescription.SetBounds(12, 98, 616, 250);
            this.checkBoxAssignToMe.SetBounds(12, 356, 300, 20);
            this.checkBoxAssignToMe.Text = resMan.GetString("createIssueAssignToMe");
            this.labelAttachments.SetBounds(12, 384, 300, 20);
            this.labelAttachments.Text = resMan.GetString("createIssueAttachments");
            this.checkedListBoxAttachments.SetBounds(12, 404, 616, 90);
            this.checkedListBoxAttachments.CheckOnClick = true;
            this.checkBoxAddMailAsAttachment.SetBounds(12, 500, 400, 20);
            this.checkBoxAddMailAsAttachment.Text = resMan.GetString("createIssueAddMailAsAttachment");
            this.buttonCreate.SetBounds(472, 528, 75, 25);
            this.buttonCreate.Text = resMan.GetString("createIssueCreate");
            this.buttonCreate.Click += new EventHandler(this.buttonCreate_Click);
            this.buttonCancel.SetBounds(553, 528, 75, 25);
            this.buttonCancel.Text = resMan.GetString("cancel");
            this.buttonCancel.Click += new EventHandler(this.buttonCancel_Click);
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new Size(640, 565);
            this.Controls.AddRange(new Control[] { this.labelProject, this.comboBoxProject, this.labelIssueType, this.comboBoxIssueType,
                this.labelSummary, this.textBoxSummary, this.labelDescription, this.checkBoxAddHeaderInformation, this.textBoxDescription,
                this.checkBoxAssignToMe, this.labelAttachments, this.checkedListBoxAttachments, this.checkBoxAddMailAsAttachment,
                this.buttonCreate, this.buttonCancel });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = resMan.GetString("createIssueTitle");
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Lists the issue types of the chosen project, sub-tasks left out, and selects the default
        /// issue type when that setting is on and the project has it.
        /// </summary>
        private void loadIssueTypes()
        {
            // Called on every project change. Rebinding the issue types resets whatever type was
            // selected before.
            Project project = (Project)comboBoxProject.SelectedItem;
            comboBoxIssueType.DisplayMember = "Name";
            comboBoxIssueType.ValueMember = "Id";
            // A project without an issue type list gives an empty list instead of an exception.
            // Sub-task types are filtered out.
            comboBoxIssueType.DataSource = (project.Issuetypes ?? new List<IssueType>()).Where(x => !x.Subtask).ToList();
            if (userProperties.isUseDefaultIssueType() && !String.IsNullOrEmpty(userProperties.getDefaultIssueType()))
            {
                // Setting Text matches the stored default against the displayed Name, not the Id.
                comboBoxIssueType.Text = userProperties.getDefaultIssueType();
            }
        }

        private void buttonCreate_Click(object sender, EventArgs e)
        {
            Project project = (Project)comboBoxProject.SelectedItem;
            string issueTypeId = (string)comboBoxIssueType.SelectedValue;
            IssueFields fields = new IssueFields();
            fields.Summary = textBoxSummary.Text;
            // Markup for the checked attachments is appended to the edited description, using the
            // same suffix as the list and the uploads.
            fields.Description = textBoxDescription.Text + utils.addMarkupForAttachments(checkedListBoxAttachments, attachmentDictionary, textBoxDescription.Text, attachmentSuffix);
            if (checkBoxAddMailAsAttachment.Checked)
            {
                // The mail reference is added after the attachment markup, so it comes last in the
                // description.
                fields.Description = utils.addReferenceToMailAttachment(fields.Description, checkedListBoxAttachments, utils.getFileNameOfMailAttachment(mailItem));
            }
            if (checkBoxAssignToMe.Checked)
            {
                // The issue is assigned to the stored Jira user name, not to the name from the
                // mail.
                fields.Assignee = new JiraUser(userProperties.getJiraUsername());
            }
            JiraIssue issue;
            try
            {
                // Inside the try, so a failing metadata call is reported like a failing create and
                // nothing is sent.
                addMailAddressesToCustomFields(fields, project.Id, issueTypeId);
                if (userProperties.isDisplayEmbeddedBrowser())
                {
                    // The browser reports the new issue back through IssueHasBeenCreatedByBrowser.
                    CreateIssueBrowser browser = new CreateIssueBrowser(project.Id, issueTypeId, fields, checkBoxAssignToMe.Checked);
                    // The dialog stays open and nothing is uploaded until the browser calls
                    // IssueHasBeenCreatedByBrowser.
                    browser.Show(this);
                    return;
                }
                // The REST path is given the project Key, while the browser path gets the project
                // Id.
                issue = remoteJiraClient.CreateIssue(project.Key, issueTypeId, fields);
            }
            catch (Exception x)
            {
                MessageBox.Show(x.Message, resMan.GetString("error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // A refused issue leaves the dialog open, so the user can correct the fields.
            if (issue == null)
            {
                MessageBox.Show(resMan.GetString("issueCreateFailed"), resMan.GetString("error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            issueCreated(issue.Key);
        }

        /// <summary>
        /// The sender, To and CC addresses go into the custom fields chosen in the advanced
        /// configuration, where the create metadata of this project and issue type has them.
        /// </summary>
        private void addMailAddressesToCustomFields(IssueFields fields, string projectId, string issueTypeId)
        {
            // The raw JSON for this project and issue type; addCustomField only searches it as
            // text.
            string createMeta = remoteJiraClient.getRawResponseCreateMeta(projectId, issueTypeId);
            // The MailMessage is disposed once the three addresses have been read from it.
            using (MailMessage mimeMail = utils.convertMailitemToMime(mailItem))
            {
                addCustomField(fields, createMeta, userProperties.getCopyMailAddressToCFSender(), utils.GetSendersMailAddressFromMailitem(mailItem));
                // MailAddressCollection.ToString joins the addresses with commas. An empty To or
                // CC gives an empty string, which is still added when the field is configured.
                addCustomField(fields, createMeta, userProperties.getCopyMailAddressToCFRecipient(), mimeMail.To.ToString());
                addCustomField(fields, createMeta, userProperties.getCopyMailAddressToCFCc(), mimeMail.CC.ToString());
            }
        }

        /// <summary>
        /// Presence is a plain text search for the quoted field id, so it matches wherever that
        /// quoted string occurs in the metadata. A field that is found gets the value even when the
        /// value is empty.
        /// </summary>
        private void addCustomField(IssueFields fields, string createMeta, string fieldId, string value)
        {
            // "0" is the configuration's "deactivated" entry.
            if (!String.IsNullOrEmpty(fieldId) && !fieldId.Equals("0") && createMeta.Contains("\"" + fieldId + "\""))
            {
                fields.CustomField.Add(new CustomField { Id = fieldId, Value = value });
            }
        }

        /// <summary>
        /// The callback from the browser form once it has created the issue, so both creation paths
        /// finish through issueCreated.
        /// </summary>
        public void IssueHasBeenCreatedByBrowser(string issueKey)
        {
            issueCreated(issueKey);
        }

        /// <summary>
        /// Uploads the checked attachments and, when chosen, the mail to the new issue, confirms
        /// it unless that is switched off, and closes the dialog.
        /// </summary>
        private void issueCreated(string issueKey)
        {
            if (logging)
            {
                logger.Debug("Issue created: " + issueKey);
            }
            // Runs only after the issue exists, because the uploads need its key.
            utils.AddAttachmentsToIssue(issueKey, checkedListBoxAttachments, attachmentDictionary, attachmentSuffix, true);
            if (checkBoxAddMailAsAttachment.Checked)
            {
                utils.AddMailAsAttachment(issueKey, mailItem);
            }
            // The dialog is hidden first, so the confirmation box appears on its own.
            this.Visible = false;
            // The box appears when isDisplayConfirmation() returns false.
            if (!userProperties.isDisplayConfirmation())
            {
                // The link is the stored URL plus /browse/ plus the key; key ABC-12 gives the URL
                // followed by /browse/ABC-12.
                O2JMessageBox msgBox = new O2JMessageBox(resMan.GetString("issueSuccessfullyCreated"), resMan.GetString("issueCreated"), userProperties.getJiraUrl() + "/browse/" + issueKey);
                // Shown without an owner and without blocking, so it stays open after this dialog
                // closes just below.
                msgBox.Show();
                msgBox.TopMost = true;
            }
            this.Close();
        }

        private void checkBoxAddHeaderInformation_CheckedChanged(object sender, EventArgs e)
        {
            if (!userProperties.isDoNotAddDescription())
            {
                // Regenerating replaces the whole text, so edits the user made to the description
                // are lost.
                textBoxDescription.Text = utils.generateDescription(checkBoxAddHeaderInformation.Checked, mailItem, attachmentSuffix);
            }
        }

        private void comboBoxProject_SelectedValueChanged(object sender, EventArgs e)
        {
            loadIssueTypes();
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
