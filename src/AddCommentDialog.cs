/*
 * A dialog that posts the text of an Outlook mail, and optionally its attachments and the mail
 * itself, as a comment on one or more Jira issues. The constructor loads projects and statuses
 * through the remote client, fills the description and attachment list from the mail, and looks up
 * any issue keys found in the subject. Typing a search pattern, or changing the project or status
 * filter, rebuilds a JQL query whose results fill the issue list. Most input changes end in
 * setAddCommentButtonStatus, which enables the submit button. Submitting calls addComment once per
 * selected issue, shows a summary and closes. The handlers share mailItem, attachmentDictionary,
 * attachmentSuffix and remoteJiraClient, which the constructor sets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using Attachment = Microsoft.Office.Interop.Outlook.Attachment;
using Exception = System.Exception;

namespace outlook2jira
{
    /// <summary>
    /// Modal form built on the Outlook interop MailItem; the designer region holds the layout, and
    /// the later regions hold the search, submit and button-state logic.
    /// </summary>
    class AddCommentDialog : Form
    {
        #region DESIGNER
        /// <summary>
        /// Owns toolTip1, which is created with this container, so Dispose frees it together with
        /// the form.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ComboBox comboBoxSelectProject;
        private System.Windows.Forms.Label labelSelectProject;
        private System.Windows.Forms.Label labelSearchPattern;
        private System.Windows.Forms.TextBox textBoxSearchPattern;
        private System.Windows.Forms.Label labelSearchScope;
        private System.Windows.Forms.CheckBox checkBoxSummary;
        private System.Windows.Forms.CheckBox checkBoxDescription;
        private System.Windows.Forms.CheckBox checkBoxComment;
        private System.Windows.Forms.ListBox listBoxIssues;
        private System.Windows.Forms.Label labelAdditionalSettings;
        private System.Windows.Forms.CheckBox checkBoxAddHeaderInformation;
        private System.Windows.Forms.Label labelComment;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Button buttonAddComment;
        private System.Windows.Forms.ListBox listBoxStatus;
        private System.Windows.Forms.Label labelStatus;
        private System.Windows.Forms.Label labelIssue;
        private System.Windows.Forms.TextBox textBoxIssueKey;
        private System.Windows.Forms.Label labelIssueKey;
        private System.Windows.Forms.Button buttonIssueKey;
        private System.Windows.Forms.CheckedListBox checkedListBoxAttachments;
        private System.Windows.Forms.Label labelAttachments;
        private System.Windows.Forms.CheckBox checkBoxAddMailAsAttachment;
        private System.Windows.Forms.RichTextBox textBoxDescription;
        private System.Windows.Forms.CheckBox checkBoxAddHeaderInformationComment;
        private System.Windows.Forms.CheckBox checkBoxAttachmentsOnly;
        private System.Windows.Forms.ToolTip toolTip1;

        /// <summary>
        /// Disposes the designer container before the base form; the MailItem and attachments are
        /// not released here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Text, size and position come from the form's resource file through ApplyResources keyed
        /// by control name, so renaming a control also needs its resource keys renamed. Event
        /// handlers are wired here, so a renamed handler must be renamed in this method as well.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddCommentDialog));
            this.comboBoxSelectProject = new System.Windows.Forms.ComboBox();
            this.labelSelectProject = new System.Windows.Forms.Label();
            this.labelSearchPattern = new System.Windows.Forms.Label();
            this.textBoxSearchPattern = new System.Windows.Forms.TextBox();
            this.labelSearchScope = new System.Windows.Forms.Label();
            this.checkBoxSummary = new System.Windows.Forms.CheckBox();
            this.checkBoxDescription = new System.Windows.Forms.CheckBox();
            this.checkBoxComment = new System.Windows.Forms.CheckBox();
            this.listBoxIssues = new System.Windows.Forms.ListBox();
            this.labelAdditionalSettings = new System.Windows.Forms.Label();
            this.checkBoxAddHeaderInformation = new System.Windows.Forms.CheckBox();
            this.labelComment = new System.Windows.Forms.Label();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonAddComment = new System.Windows.Forms.Button();
            this.listBoxStatus = new System.Windows.Forms.ListBox();
            this.labelStatus = new System.Windows.Forms.Label();
            this.labelIssue = new System.Windows.Forms.Label();
            this.textBoxIssueKey = new System.Windows.Forms.TextBox();
            this.labelIssueKey = new System.Windows.Forms.Label();
            this.buttonIssueKey = new System.Windows.Forms.Button();
            this.checkedListBoxAttachments = new System.Windows.Forms.CheckedListBox();
            this.labelAttachments = new System.Windows.Forms.Label();
            this.checkBoxAddMailAsAttachment = new System.Windows.Forms.CheckBox();
            this.textBoxDescription = new System.Windows.Forms.RichTextBox();
            this.checkBoxAddHeaderInformationComment = new System.Windows.Forms.CheckBox();
            this.checkBoxAttachmentsOnly = new System.Windows.Forms.CheckBox();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.SuspendLayout();
            // 
            // comboBoxSelectProject
            // 
            resources.ApplyResources(this.comboBoxSelectProject, "comboBoxSelectProject");
            this.comboBoxSelectProject.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
            this.comboBoxSelectProject.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
            this.comboBoxSelectProject.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxSelectProject.FormattingEnabled = true;
            this.comboBoxSelectProject.Name = "comboBoxSelectProject";
            this.toolTip1.SetToolTip(this.comboBoxSelectProject, resources.GetString("comboBoxSelectProject.ToolTip"));
            this.comboBoxSelectProject.SelectedValueChanged += new System.EventHandler(this.comboBoxSelectProject_SelectedValueChanged);
            // 
            // labelSelectProject
            // 
            resources.ApplyResources(this.labelSelectProject, "labelSelectProject");
            this.labelSelectProject.Name = "labelSelectProject";
            this.toolTip1.SetToolTip(this.labelSelectProject, resources.GetString("labelSelectProject.ToolTip"));
            // 
            // labelSearchPattern
            // 
            resources.ApplyResources(this.labelSearchPattern, "labelSearchPattern");
            this.labelSearchPattern.Name = "labelSearchPattern";
            this.toolTip1.SetToolTip(this.labelSearchPattern, resources.GetString("labelSearchPattern.ToolTip"));
            // 
            // textBoxSearchPattern
            // 
            resources.ApplyResources(this.textBoxSearchPattern, "textBoxSearchPattern");
            this.textBoxSearchPattern.Name = "textBoxSearchPattern";
            this.toolTip1.SetToolTip(this.textBoxSearchPattern, resources.GetString("textBoxSearchPattern.ToolTip"));
            this.textBoxSearchPattern.TextChanged += new System.EventHandler(this.textBoxSearchPattern_TextChanged);
            // 
            // labelSearchScope
            // 
            resources.ApplyResources(this.labelSearchScope, "labelSearchScope");
            this.labelSearchScope.Name = "labelSearchScope";
            this.toolTip1.SetToolTip(this.labelSearchScope, resources.GetString("labelSearchScope.ToolTip"));
            // 
            // checkBoxSummary
            // 
            resources.ApplyResources(this.checkBoxSummary, "checkBoxSummary");
            this.checkBoxSummary.Checked = true;
            this.checkBoxSummary.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxSummary.Name = "checkBoxSummary";
            this.toolTip1.SetToolTip(this.checkBoxSummary, resources.GetString("checkBoxSummary.ToolTip"));
            this.checkBoxSummary.UseVisualStyleBackColor = true;
            // 
            // checkBoxDescription
            // 
            resources.ApplyResources(this.checkBoxDescription, "checkBoxDescription");
            this.checkBoxDescription.Name = "checkBoxDescription";
            this.toolTip1.SetToolTip(this.checkBoxDescription, resources.GetString("checkBoxDescription.ToolTip"));
            this.checkBoxDescription.UseVisualStyleBackColor = true;
            // 
            // checkBoxComment
            // 
            resources.ApplyResources(this.checkBoxComment, "checkBoxComment");
            this.checkBoxComment.Name = "checkBoxComment";
            this.toolTip1.SetToolTip(this.checkBoxComment, resources.GetString("checkBoxComment.ToolTip"));
            this.checkBoxComment.UseVisualStyleBackColor = true;
            // 
            // listBoxIssues
            // 
            resources.ApplyResources(this.listBoxIssues, "listBoxIssues");
            this.listBoxIssues.FormattingEnabled = true;
            this.listBoxIssues.Name = "listBoxIssues";
            this.listBoxIssues.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.toolTip1.SetToolTip(this.listBoxIssues, resources.GetString("listBoxIssues.ToolTip"));
            // 
            // labelAdditionalSettings
            // 
            resources.ApplyResources(this.labelAdditionalSettings, "labelAdditionalSettings");
            this.labelAdditionalSettings.Name = "labelAdditionalSettings";
            this.toolTip1.SetToolTip(this.labelAdditionalSettings, resources.GetString("labelAdditionalSettings.ToolTip"));
            // 
            // checkBoxAddHeaderInformation
            // 
            resources.ApplyResources(this.checkBoxAddHeaderInformation, "checkBoxAddHeaderInformation");
            this.checkBoxAddHeaderInformation.Name = "checkBoxAddHeaderInformation";
            this.toolTip1.SetToolTip(this.checkBoxAddHeaderInformation, resources.GetString("checkBoxAddHeaderInformation.ToolTip"));
            this.checkBoxAddHeaderInformation.UseVisualStyleBackColor = true;
            this.checkBoxAddHeaderInformation.CheckedChanged += new System.EventHandler(this.checkBoxAddHeaderInformation_CheckedChanged);
            // 
            // labelComment
            // 
            resources.ApplyResources(this.labelComment, "labelComment");
            this.labelComment.Name = "labelComment";
            this.toolTip1.SetToolTip(this.labelComment, resources.GetString("labelComment.ToolTip"));
            // 
            // buttonCancel
            // 
            resources.ApplyResources(this.buttonCancel, "buttonCancel");
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Name = "buttonCancel";
            this.toolTip1.SetToolTip(this.buttonCancel, resources.GetString("buttonCancel.ToolTip"));
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // buttonAddComment
            // 
            resources.ApplyResources(this.buttonAddComment, "buttonAddComment");
            this.buttonAddComment.Name = "buttonAddComment";
            this.toolTip1.SetToolTip(this.buttonAddComment, resources.GetString("buttonAddComment.ToolTip"));
            this.buttonAddComment.UseVisualStyleBackColor = true;
            this.buttonAddComment.Click += new System.EventHandler(this.buttonAddComment_Click);
            // 
            // listBoxStatus
            // 
            resources.ApplyResources(this.listBoxStatus, "listBoxStatus");
            this.listBoxStatus.FormattingEnabled = true;
            this.listBoxStatus.Name = "listBoxStatus";
            this.listBoxStatus.SelectionMode = System.Windows.Forms.SelectionMode.MultiSimple;
            this.toolTip1.SetToolTip(this.listBoxStatus, resources.GetString("listBoxStatus.ToolTip"));
            this.listBoxStatus.SelectedValueChanged += new System.EventHandler(this.listBoxStatus_SelectedValueChanged);
            // 
            // labelStatus
            // 
            resources.ApplyResources(this.labelStatus, "labelStatus");
            this.labelStatus.Name = "labelStatus";
            this.toolTip1.SetToolTip(this.labelStatus, resources.GetString("labelStatus.ToolTip"));
            // 
            // labelIssue
            // 
            resources.ApplyResources(this.labelIssue, "labelIssue");
            this.labelIssue.Name = "labelIssue";
            this.toolTip1.SetToolTip(this.labelIssue, resources.GetString("labelIssue.ToolTip"));
            // 
            // textBoxIssueKey
            // 
            resources.ApplyResources(this.textBoxIssueKey, "textBoxIssueKey");
            this.textBoxIssueKey.Name = "textBoxIssueKey";
            this.toolTip1.SetToolTip(this.textBoxIssueKey, resources.GetString("textBoxIssueKey.ToolTip"));
            this.textBoxIssueKey.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.issueKeyCheckKeys);
            // 
            // labelIssueKey
            // 
            resources.ApplyResources(this.labelIssueKey, "labelIssueKey");
            this.labelIssueKey.Name = "labelIssueKey";
            this.toolTip1.SetToolTip(this.labelIssueKey, resources.GetString("labelIssueKey.ToolTip"));
            // 
            // buttonIssueKey
            // 
            resources.ApplyResources(this.buttonIssueKey, "buttonIssueKey");
            this.buttonIssueKey.Name = "buttonIssueKey";
            this.toolTip1.SetToolTip(this.buttonIssueKey, resources.GetString("buttonIssueKey.ToolTip"));
            this.buttonIssueKey.UseVisualStyleBackColor = true;
            this.buttonIssueKey.Click += new System.EventHandler(this.buttonIssueKey_Click);
            // 
            // checkedListBoxAttachments
            // 
            resources.ApplyResources(this.checkedListBoxAttachments, "checkedListBoxAttachments");
            this.checkedListBoxAttachments.CheckOnClick = true;
            this.checkedListBoxAttachments.FormattingEnabled = true;
            this.checkedListBoxAttachments.Name = "checkedListBoxAttachments";
            this.toolTip1.SetToolTip(this.checkedListBoxAttachments, resources.GetString("checkedListBoxAttachments.ToolTip"));
            this.checkedListBoxAttachments.SelectedIndexChanged += new System.EventHandler(this.checkedListBoxAttachments_SelectedIndexChanged);
            // 
            // labelAttachments
            // 
            resources.ApplyResources(this.labelAttachments, "labelAttachments");
            this.labelAttachments.Name = "labelAttachments";
            this.toolTip1.SetToolTip(this.labelAttachments, resources.GetString("labelAttachments.ToolTip"));
            // 
            // checkBoxAddMailAsAttachment
            // 
            resources.ApplyResources(this.checkBoxAddMailAsAttachment, "checkBoxAddMailAsAttachment");
            this.checkBoxAddMailAsAttachment.Name = "checkBoxAddMailAsAttachment";
            this.toolTip1.SetToolTip(this.checkBoxAddMailAsAttachment, resources.GetString("checkBoxAddMailAsAttachment.ToolTip"));
            this.checkBoxAddMailAsAttachment.UseVisualStyleBackColor = true;
            this.checkBoxAddMailAsAttachment.CheckedChanged += new System.EventHandler(this.checkBoxAddMailAsAttachment_CheckedChanged);
            // 
            // textBoxDescription
            // 
            resources.ApplyResources(this.textBoxDescription, "textBoxDescription");
            this.textBoxDescription.Name = "textBoxDescription";
            this.toolTip1.SetToolTip(this.textBoxDescription, resources.GetString("textBoxDescription.ToolTip"));
            this.textBoxDescription.TextChanged += new System.EventHandler(this.textBoxDescription_TextChanged);
            this.textBoxDescription.MouseUp += new System.Windows.Forms.MouseEventHandler(this.textBoxDescription_MouseUp);
            // 
            // checkBoxAddHeaderInformationComment
            // 
            resources.ApplyResources(this.checkBoxAddHeaderInformationComment, "checkBoxAddHeaderInformationComment");
            this.checkBoxAddHeaderInformationComment.Name = "checkBoxAddHeaderInformationComment";
            this.toolTip1.SetToolTip(this.checkBoxAddHeaderInformationComment, resources.GetString("checkBoxAddHeaderInformationComment.ToolTip"));
            this.checkBoxAddHeaderInformationComment.UseVisualStyleBackColor = true;
            this.checkBoxAddHeaderInformationComment.CheckedChanged += new System.EventHandler(this.checkBoxAddHeaderInformationComment_CheckedChanged);
            // 
            // checkBoxAttachmentsOnly
            // 
            resources.ApplyResources(this.checkBoxAttachmentsOnly, "checkBoxAttachmentsOnly");
            this.checkBoxAttachmentsOnly.Name = "checkBoxAttachmentsOnly";
            this.toolTip1.SetToolTip(this.checkBoxAttachmentsOnly, resources.GetString("checkBoxAttachmentsOnly.ToolTip"));
            this.checkBoxAttachmentsOnly.UseVisualStyleBackColor = true;
            this.checkBoxAttachmentsOnly.CheckedChanged += new System.EventHandler(this.checkBoxAttachmentsOnly_CheckedChanged);
            // 
            // AddCommentDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.CancelButton = this.buttonCancel;
            this.Controls.Add(this.checkBoxAttachmentsOnly);
            this.Controls.Add(this.checkBoxAddHeaderInformationComment);
            this.Controls.Add(this.textBoxDescription);
            this.Controls.Add(this.checkBoxAddMailAsAttachment);
            this.Controls.Add(this.labelAttachments);
            this.Controls.Add(this.checkedListBoxAttachments);
            this.Controls.Add(this.buttonIssueKey);
            this.Controls.Add(this.labelIssueKey);
            this.Controls.Add(this.textBoxIssueKey);
            this.Controls.Add(this.labelIssue);
            this.Controls.Add(this.labelStatus);
            this.Controls.Add(this.listBoxStatus);
            this.Controls.Add(this.buttonAddComment);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.labelComment);
            this.Controls.Add(this.labelAdditionalSettings);
            this.Controls.Add(this.checkBoxAddHeaderInformation);
            this.Controls.Add(this.listBoxIssues);
            this.Controls.Add(this.checkBoxComment);
            this.Controls.Add(this.checkBoxDescription);
            this.Controls.Add(this.checkBoxSummary);
            this.Controls.Add(this.labelSearchScope);
            this.Controls.Add(this.textBoxSearchPattern);
            this.Controls.Add(this.labelSearchPattern);
            this.Controls.Add(this.labelSelectProject);
            this.Controls.Add(this.comboBoxSelectProject);
            this.Name = "AddCommentDialog";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.toolTip1.SetToolTip(this, resources.GetString("$this.ToolTip"));
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion


        #region PRIVATE MEMBERS
        /// <summary>
        /// Looks up localized UI strings such as "error" from the embedded WinFormStrings
        /// resources; GetString returns null for a missing key.
        /// </summary>
        System.Resources.ResourceManager resMan = new System.Resources.ResourceManager("outlook2jira.WinFormStrings", System.Reflection.Assembly.GetExecutingAssembly());
        /// <summary>
        /// Shared settings singleton, read in the constructor and again when the comment is
        /// submitted.
        /// </summary>
        StorageItemHandler userProperties = StorageItemHandler.Instance;
        MailItem mailItem;
        O2JUtils utils = new O2JUtils();
        /// <summary>
        /// Read once in the constructor, so changing the setting has no effect on a dialog that is
        /// already open.
        /// </summary>
        bool logging = false;
        //list of attachments and corresponding dictionary
        Dictionary<int, Attachment> attachmentDictionary;
        /// <summary>
        /// Either a "_yyyyMMdd_HHmm" stamp taken when the dialog was built, or empty. It stays
        /// fixed so that the names listed, the generated description and the uploaded files all
        /// carry the same suffix.
        /// </summary>
        string attachmentSuffix;
        /// <summary>
        /// Stays null if loading the project metadata throws.
        /// </summary>
        List<RemoteClient.Project> projects;
        /// <summary>
        /// Created in LoadAndPreselectProjects; status loading, searches and comment posting all go
        /// through this one instance.
        /// </summary>
        RemoteClient.IJiraRemoteClient remoteJiraClient;
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        #endregion


        #region CONSTRUCTORS
        /// <summary>
        /// Order matters here: the controls must exist before they are filled, the remote client
        /// must be created before statuses and issues are loaded, and attachmentSuffix must be set
        /// before the description and attachment names are built from it.
        /// </summary>
        public AddCommentDialog(MailItem mail)
        {
            this.mailItem = mail;
            // Logging is captured before any search can run, so early queries are already logged.
            this.logging = userProperties.isLogging();

            InitializeComponent();

            // Creates remoteJiraClient as a side effect, which the status loading and issue-key
            // lookup below depend on.
            LoadAndPreselectProjects();           
            
            // Setting Checked raises CheckedChanged when the value changes, which regenerates the
            // description before attachmentSuffix is assigned; the call further down replaces that
            // text with the suffixed version.
            checkBoxAddHeaderInformation.Checked = userProperties.isHeaderInformation();
            // Can raise CheckedChanged, which only re-evaluates the button state.
            checkBoxAddMailAsAttachment.Checked = userProperties.isAddMailAsAttachment();
            
            // Evaluated once here, so every attachment name in this dialog shares the same stamp.
            attachmentSuffix = userProperties.isAddTimestampToAttachmentFilename()?DateTime.Now.ToString("_yyyyMMdd_HHmm"):"";
            if (!userProperties.isDoNotAddDescription())
            {
                // Skipped when the user has chosen not to prefill a description, which leaves the
                // box empty.
                textBoxDescription.Text = utils.generateDescription(checkBoxAddHeaderInformation.Checked, mailItem, attachmentSuffix);
            }
            //get attachment dictionary to be able to get attachment later on by name
            Attachments attachments = mailItem.Attachments;
            // The same dictionary is passed to utils again at submit time together with the
            // checked list box, so the list entries are added in the dictionary's enumeration
            // order.
            attachmentDictionary = utils.getFilledAttachmentDictionary(attachments);
            
            //fill checkedListBox with attachment names
            string attachmentNameWithSuffix;
            // Each entry becomes one list item showing the file name plus the suffix.
            foreach(KeyValuePair<int, Attachment> attEntry in attachmentDictionary)
            {
                attachmentNameWithSuffix = utils.getAttachmentNameWithSuffix(attEntry.Value.FileName, attachmentSuffix);
                // The second argument is the item's initial checked state, decided by utils from
                // the suffixed name.
                checkedListBoxAttachments.Items.Add(attachmentNameWithSuffix, utils.preselectAttachment(attachmentNameWithSuffix));
            }
            // Puts the caret at the start of the prefilled text instead of at its end.
            textBoxDescription.SelectionStart = 0;

            //disable comment button in case there is no text and no attachment to be added as it makes no sense to add an empty comment
            buttonAddComment.Enabled = false;

            //load statuses to show them in the list
            try
            {
                // Throws if the remote call fails; the catch below reports the error and the
                // status list stays empty.
                List<RemoteClient.Status> statuses = remoteJiraClient.GetStatuses();
                listBoxStatus.DisplayMember = "Name";
                listBoxStatus.ValueMember = "Id";
                // DisplayMember and ValueMember are set before DataSource so the binding uses them
                // from the start. Binding raises SelectedValueChanged, but that handler only
                // searches when a pattern is typed, which is never the case during construction.
                listBoxStatus.DataSource = statuses;
                //do not preselect any status
                listBoxStatus.ClearSelected();
            }
            catch (Exception x)
            {
                // A failed status load is reported but does not stop the dialog from opening.
                MessageBox.Show(x.Message, this.resMan.GetString("error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            //extract possible JIRA keys - then search for issues
            List<string> keys = utils.GetIssueKeyFromSubject(mailItem.Subject);
            // Shows the found keys joined by ", ", so the user can resubmit them with the key
            // button.
            textBoxIssueKey.Text = String.Join(", ", keys);
            if (keys.Count != 0)
            {
                // Only queries when the subject yielded at least one key; a successful lookup
                // fills the issue list before the user types anything.
                GetIssueByKey(keys, false);
            }
            // Focuses the search box so the user can start typing a pattern at once.
            ActiveControl = textBoxSearchPattern;
        }
        #endregion
        

        #region PRIVATE METHODS
        /// <summary>
        /// Any exception from creating the client or loading metadata is shown, projects stays
        /// null, and then the "noProjectsFound" message follows as well. On success the combo box
        /// lists a synthetic all-projects entry first, followed by the real projects.
        /// </summary>
        private void LoadAndPreselectProjects()
        {
            try{
                remoteJiraClient = new RemoteClient.JiraRestClient();
                projects = remoteJiraClient.GetCreateIssueMetaData().Projects;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, this.resMan.GetString("error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            if (projects != null && projects.Count > 0)
            {
                //Insert search in all projects
                RemoteClient.Project globalSearch = new RemoteClient.Project();
                // Synthetic entry whose Id "0" tells searchForIssues to leave out the project
                // clause.
                globalSearch.Name = this.resMan.GetString("addCommentGlobalSearch");
                globalSearch.Id = "0";
                globalSearch.Key = "<-->";

                // An ArrayList takes the synthetic entry plus the loaded projects without changing
                // the projects list itself, which is still passed to preselectProject below.
                ArrayList limitedList = new ArrayList();
                limitedList.AddRange(projects);
                limitedList.Insert(0, globalSearch);

                // Binds by property name: Display is shown, and Id becomes SelectedValue, which
                // searchForIssues reads as a string.
                comboBoxSelectProject.DisplayMember = "Display";
                comboBoxSelectProject.ValueMember = "Id";
                comboBoxSelectProject.DataSource = limitedList;
                string preselectedProject;
                // The sender's address decides the preselection; a null result leaves the first
                // entry, the all-projects search, selected.
                preselectedProject = utils.preselectProject(projects, utils.GetSendersMailAddressFromMailitem(mailItem));
                if (preselectedProject != null)
                {
                    // Raises SelectedValueChanged, but no search runs because the pattern box is
                    // still empty.
                    comboBoxSelectProject.SelectedValue = preselectedProject;
                }
            }
            else
            {
                MessageBox.Show(this.resMan.GetString("noProjectsFound"), this.resMan.GetString("error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Builds JQL from the project, the pattern, the scope checkboxes and the statuses, adding
        /// AND only between parts that are present. For example, project Id 10000, pattern "foo
        /// bar", Summary and Comment checked, and statuses 1 and 3 give: project = 10000 AND
        /// (summary ~ "foo bar*" OR comment ~ "foo bar*") AND status in (1, 3) ORDER BY issuekey
        /// DESC. The remote search only runs when the cleaned pattern is not empty.
        /// </summary>
        private void searchForIssues()
        {
            //query to select project
            string jqlProjectQuery = "";
            // A null value means nothing is bound yet; "0" is the all-projects entry. In both
            // cases the project clause is left out.
            if (comboBoxSelectProject.SelectedValue != null && !((string)comboBoxSelectProject.SelectedValue).Equals("0"))
            {
                // The trailing space lets the next part be appended directly.
                jqlProjectQuery = "project = " + (string)comboBoxSelectProject.SelectedValue + " ";
            }

            //remove special characters of the search syntax
            string searchPattern = textBoxSearchPattern.Text.Trim();
            // The removed characters are JQL text-search operators, and a double quote would close
            // the quoted pattern early. A pattern such as "(*)" becomes empty here, so the list is
            // cleared and no search runs.
            searchPattern = searchPattern.Replace("*", "").Replace("/", "").Replace("\"", "").Replace("~", "")
                                        .Replace("!", "").Replace("(", "").Replace(")", "").Replace("[", "")
                                        .Replace("]", "").Replace("{", "").Replace("}", "").Replace("^", "");
            if (!searchPattern.Equals(""))
            {
                // The wildcard turns the last word into a prefix match, so typing "repor" matches
                // "report".
                searchPattern = searchPattern + "*";
            }

            //query to select by summary, comment, description
            string jqlScopeQuery = "";
            // With no scope box checked the pattern is not used in the query at all, but the
            // search still runs and matches on project and status alone.
            if (checkBoxSummary.Checked || checkBoxDescription.Checked || checkBoxComment.Checked)
            {
                jqlScopeQuery += "(";
                if (checkBoxSummary.Checked)
                {
                    // Each scope clause puts the cleaned pattern in double quotes.
                    jqlScopeQuery = jqlScopeQuery + "summary ~ \"" + searchPattern + "\"";
                }
                if (checkBoxDescription.Checked)
                {
                    if (checkBoxSummary.Checked)
                    {
                        jqlScopeQuery += " OR ";
                    }
                    jqlScopeQuery = jqlScopeQuery + "description ~ \"" + searchPattern + "\"";
                }
                if (checkBoxComment.Checked)
                {
                    if (checkBoxSummary.Checked || checkBoxDescription.Checked)
                    {
                        jqlScopeQuery += " OR ";
                    }
                    jqlScopeQuery = jqlScopeQuery + "comment ~ \"" + searchPattern + "\"";
                }
                // The trailing space separates the group from whatever is appended after it.
                jqlScopeQuery += ") ";
            }
            
            //complete jql query
            string jqlQuery = jqlProjectQuery + (jqlProjectQuery.Equals("") || jqlScopeQuery.Equals("") ? "" : "AND ") + jqlScopeQuery;

            //query to select by status
            if (listBoxStatus.SelectedItems.Count > 0)
            {
                // Appends the selected status Ids, for example "AND status in (1, 3)", with AND
                // only after a project or scope. The counter keeps a separator from following the
                // last Id.
                jqlQuery += (jqlQuery.Equals("") ? "" : "AND ") + "status in (";
                // Starts at 1 so it equals SelectedItems.Count on the last Id.
                int count = 1;
                foreach (RemoteClient.Status status in listBoxStatus.SelectedItems)
                {
                    string statusID = status.Id;
                    jqlQuery += statusID;
                    if (count < listBoxStatus.SelectedItems.Count)
                    {
                        jqlQuery += ", ";
                    }
                    count++;
                }
                jqlQuery += ")";
            }

            //sort by key
            jqlQuery += " ORDER BY issuekey DESC";
            
            // Logs the full query text at Debug level whenever logging was enabled at
            // construction.
            if (logging)
            {
                logger.Debug("Add as comment: JQL query: {0}", jqlQuery);
            }
            
            //only search if there is a search pattern
            if (!string.IsNullOrEmpty(searchPattern))
            {
                try
                {
                    // Runs for every keystroke that leaves a non-empty pattern, so each one is a
                    // round trip to the server.
                    RemoteClient.JiraSearchResult remoteSearchResult = remoteJiraClient.SearchByJql(jqlQuery);
                    //process results
                    if (remoteSearchResult != null)
                    {
                        List<RemoteClient.JiraIssue> remoteIssues = remoteSearchResult.Issues;
                        // A null search result skips rendering and leaves the previous list as it
                        // was.
                        renderSearchResult(remoteIssues);
                    }
                }
                catch (Exception x)
                {
                    // Remote failures are shown, and the issue list keeps its previous contents.
                    MessageBox.Show(x.Message, this.resMan.GetString("error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            //empty search pattern - clear issues list
            else
            {
                // Clearing the binding also empties the selection, so the button state is
                // recomputed right after.
                listBoxIssues.DataSource = null;
                setAddCommentButtonStatus();
            }
        }

        /// <summary>
        /// A null or empty list clears the issue box. Replacing the DataSource changes which issues
        /// are selected, so the button state is always recomputed afterwards.
        /// </summary>
        private void renderSearchResult(List<RemoteClient.JiraIssue> remoteIssues)
        {
            if (remoteIssues != null && remoteIssues.Count > 0)
            {
                //show remote issue in listbox
                listBoxIssues.DisplayMember = "Display";
                // Key is read back as each JiraIssue's Key when comments are added.
                listBoxIssues.ValueMember = "Key";
                listBoxIssues.DataSource = remoteIssues;
            }
            else
            {
                listBoxIssues.DataSource = null;
            }
            setAddCommentButtonStatus();
        }

        /// <summary>
        /// Joins the keys with commas into a single query; for example ["ABC-1", "ABC-2"] gives
        /// issuekey in (ABC-1,ABC-2). Zero results leave the current list unchanged. Any exception,
        /// for example from an unknown key, shows a message naming all the requested keys.
        /// </summary>
        private void GetIssueByKey(List<string> issueKeys, bool showErrorMsg)
        {
            //query to select by issue key
            try
            {
                string jql = "issuekey in (" + String.Join(",", issueKeys) + ")";
                RemoteClient.JiraSearchResult searchResult = remoteJiraClient.SearchByJql(jql);
                if (searchResult != null && searchResult.Issues.Count > 0)
                {
                    List<RemoteClient.JiraIssue> remoteIssues = searchResult.Issues;
                    renderSearchResult(remoteIssues);
                }
            }
            catch (Exception)
            {
                string errorMessage = String.Format(this.resMan.GetString("searchIssueByKeyFailed"), String.Join(",", issueKeys));
                MessageBox.Show(errorMessage, this.resMan.GetString("error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Builds the attachment markup once and reuses it for every selected issue. An issue
        /// counts as done if its comment was created, and in attachments-only mode every selected
        /// issue counts. The dialog is then hidden, an optional summary is shown, and the dialog
        /// closes.
        /// </summary>
        private void buttonAddComment_Click(object sender, EventArgs e)
        {
            //add attachment images
            string imageMarkup = utils.addMarkupForAttachments(checkedListBoxAttachments, attachmentDictionary, textBoxDescription.Text, attachmentSuffix);

            //add comment to issues selected in list box
            IList<string> addedComments = new List<string>();
            // One-based position in the selection; it equals the selection count on the last
            // issue.
            int i = 1;
            // Turns true only for the last selected issue, so whatever utils does with this flag
            // happens once, after the final upload.
            bool releaseAttachmentObject = false;

            foreach (RemoteClient.JiraIssue remoteIssue in listBoxIssues.SelectedItems)
            {
                if (i == listBoxIssues.SelectedItems.Count)
                {
                    releaseAttachmentObject = true;
                }
                if (addComment(remoteIssue.Key, imageMarkup, releaseAttachmentObject) != null || checkBoxAttachmentsOnly.Checked)
                {
                    addedComments.Add(remoteIssue.Key);
                }
                i++;
            }
            // Hides the dialog first so that the summary box is not shown on top of it.
            this.Visible = false;
            //show success message box if user is wishing to do so
            if (!userProperties.isDisplayConfirmationComment() && addedComments.Count > 0)
            {
                // Only shown when the confirmation setting is off and at least one issue counted.
                O2JMessageBox mgsBox;
                if (addedComments.Count == 1)
                {
                    // A single issue gets a link built from the Jira base URL plus /browse/ plus
                    // the key.
                    mgsBox = new O2JMessageBox(resMan.GetString("commentSuccessfullyAdded"), resMan.GetString("commentAdded"), userProperties.getJiraUrl() + "/browse/" + addedComments[0]);
                }
                else
                {
                    // Several issues are listed with a done/selected count; for example 2 of 3
                    // gives "... ABC-1, ABC-2 (2/3)".
                    mgsBox = new O2JMessageBox(resMan.GetString("commentSuccessfullyAdded")+ " "+ String.Join(", ", addedComments) + 
                        " ("+ addedComments.Count + "/"+ listBoxIssues.SelectedItems.Count + ")", resMan.GetString("commentAdded"));
                }
                mgsBox.Show();
                // Set after Show so the non-modal box stays above Outlook once this dialog closes.
                mgsBox.TopMost = true;
            }

            this.Close();
        }

        /// <summary>
        /// Returns the created comment, or null when posting failed or attachments-only mode is on.
        /// Attachments and the mail file are uploaded only after a comment succeeds or in
        /// attachments-only mode, so a failed comment uploads nothing for that issue.
        /// </summary>
        private RemoteClient.JiraComment addComment(string issueKey, string imageMarkup, bool releaseAttachmentObject)
        {
            RemoteClient.JiraComment comment = null;
            if (!checkBoxAttachmentsOnly.Checked)
            {
                //add user entered text
                string text = textBoxDescription.Text + imageMarkup;
                //add mail as attachment if wished by user
                if (checkBoxAddMailAsAttachment.Checked)
                {
                    string fileName = utils.getFileNameOfMailAttachment(mailItem);
                    // Replaces the literal [^mail] placeholder in the text with a reference to the
                    // mail's actual attachment file name.
                    text = text.Replace("[^mail]", "[^" + fileName + "]");
                    //append reference to mail attachment to the end of the description
                    text = utils.addReferenceToMailAttachment(text, checkedListBoxAttachments, fileName);
                }

                try
                {
                    // Only O2JJiraRestException is caught here; other exception types propagate
                    // out of the click handler.
                    comment = remoteJiraClient.AddComment(issueKey, text);
                }
                catch (O2JJiraRestException j)
                {
                    MessageBox.Show(j.Message, resMan.GetString("error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            //if description was added or only attachments were selected, attachments can be added
            if (comment != null || checkBoxAttachmentsOnly.Checked)
            {
                // Uploads the checked attachments under their suffixed names; the release flag is
                // passed through unchanged.
                utils.AddAttachmentsToIssue(issueKey, checkedListBoxAttachments, attachmentDictionary, attachmentSuffix, releaseAttachmentObject);

                if (checkBoxAddMailAsAttachment.Checked)
                {
                    // The mail file is uploaded separately from the checked attachments, once per
                    // issue.
                    utils.AddMailAsAttachment(issueKey, mailItem);
                }
            }
            return comment;
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            // Closes without posting; the Cancel button's DialogResult and the form's CancelButton
            // also let Escape close it.
            this.Close();
        }

        /// <summary>
        /// Regenerates the whole description, which discards any edits the user made in the box.
        /// </summary>
        private void checkBoxAddHeaderInformation_CheckedChanged(object sender, EventArgs e)
        {
            if (!userProperties.isDoNotAddDescription())
            {
                textBoxDescription.Text = utils.generateDescription(checkBoxAddHeaderInformation.Checked, mailItem, attachmentSuffix);
            }
        }

        private void textBoxSearchPattern_TextChanged(object sender, EventArgs e)
        {
            // Every text change triggers a remote search; an empty or fully stripped pattern only
            // clears the list.
            searchForIssues();  
        }

        private void listBoxStatus_SelectedValueChanged(object sender, EventArgs e)
        {
            //do not search on clearing the selection, only novel search results in rendering the result list
            if(!textBoxSearchPattern.Text.Trim().Equals(""))
            {
                searchForIssues();
            }
        }

        /// <summary>
        /// Enables submit only when at least one issue is selected, and either there is description
        /// text with attachments-only off, or attachments-only is on and at least one attachment is
        /// checked or the mail itself is to be attached. For example, attachments-only on with
        /// nothing checked and mail unchecked keeps the button disabled.
        /// </summary>
        private void setAddCommentButtonStatus()
        {
            if (listBoxIssues.SelectedItems.Count > 0 && (
                    //normal case: description must contain some text and must be selected though
                    (!string.IsNullOrEmpty(textBoxDescription.Text) && !checkBoxAttachmentsOnly.Checked) ||
                    //alternate case: description can be empty if only attachments should be added
                    (checkBoxAttachmentsOnly.Checked && (checkedListBoxAttachments.CheckedIndices.Count > 0 || checkBoxAddMailAsAttachment.Checked))
                   )
               )
            {
                buttonAddComment.Enabled = true;
            }
            //disable comment button in case there is no text or no attachment to be added for whatever reason
            //as it makes no sense to add an empty comment
            else
            {
                buttonAddComment.Enabled = false;
            }
        }

        private void comboBoxSelectProject_SelectedValueChanged(object sender, EventArgs e)
        {
            //do not search on clearing the selection, only novel search results in rendering the result list
            if (!textBoxSearchPattern.Text.Trim().Equals(""))
            {
                searchForIssues();
            }
        }

        /// <summary>
        /// Splits on commas without trimming the parts, so "ABC-1, ABC-2" gives "ABC-1" and "
        /// ABC-2" for the query.
        /// </summary>
        private void buttonIssueKey_Click(object sender, EventArgs e)
        {
            string issueKeys = textBoxIssueKey.Text.Trim();
            if (!issueKeys.Equals(string.Empty))
            {
                //split issue keys
                List<string> issueKeysAsList = issueKeys.Split(',').ToList();
                    GetIssueByKey(issueKeysAsList, true);
            }
        }

        private void issueKeyCheckKeys(object sender, KeyPressEventArgs e)
        {
            // Pressing Enter in the key box runs the same lookup as the button.
            if (e.KeyChar == (char)Keys.Return)
            {
                buttonIssueKey.PerformClick();
            }
        }

        private void textBoxDescription_TextChanged(object sender, EventArgs e)
        {
            // Emptying the text disables submit unless attachments-only mode allows it.
            setAddCommentButtonStatus();
        }

        private void checkBoxAddHeaderInformationComment_CheckedChanged(object sender, EventArgs e)
        {
            if (!userProperties.isDoNotAddDescription())
            {
                // Same regeneration as the other header checkbox, but driven by this checkbox's
                // own state.
                textBoxDescription.Text = utils.generateDescription(checkBoxAddHeaderInformationComment.Checked, mailItem, attachmentSuffix);
            }
        }

        /// <summary>
        /// Builds a fresh localized Cut/Copy/Paste menu on each right-button release and assigns it
        /// to the box, replacing the previous one.
        /// </summary>
        private void textBoxDescription_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                ContextMenu m = new ContextMenu();

                MenuItem m1 = new System.Windows.Forms.MenuItem(resMan.GetString("cut"));
                m1.Click += new EventHandler(CutAction);
                m.MenuItems.Add(m1);

                m1 = new System.Windows.Forms.MenuItem(resMan.GetString("copy"));
                m1.Click += new EventHandler(CopyAction);
                m.MenuItems.Add(m1);

                m1 = new System.Windows.Forms.MenuItem(resMan.GetString("paste"));
                m1.Click += new EventHandler(PasteAction);
                m.MenuItems.Add(m1);

                textBoxDescription.ContextMenu = m;
            }
        }

        private void CutAction(object sender, EventArgs e)
        {
            textBoxDescription.Cut();
        }

        private void CopyAction(object sender, EventArgs e)
        {
            // Clipboard.SetText throws on an empty string, so copying is skipped when nothing is
            // selected.
            if (!string.IsNullOrEmpty(textBoxDescription.SelectedText))
            {
                Clipboard.SetText(textBoxDescription.SelectedText);
            }
        }

        private void PasteAction(object sender, EventArgs e)
        {
            if (Clipboard.ContainsText() == true)
            {
                // Appends the clipboard text to the end of the box rather than at the caret; the
                // resulting TextChanged event re-evaluates the button.
                textBoxDescription.Text += Clipboard.GetText(TextDataFormat.Text);
            }
        }

        private void checkBoxAttachmentsOnly_CheckedChanged(object sender, EventArgs e)
        {
            // Toggling attachments-only switches which rule in setAddCommentButtonStatus decides
            // the button state.
            setAddCommentButtonStatus();
        }

        private void checkedListBoxAttachments_SelectedIndexChanged(object sender, EventArgs e)
        {
            // With CheckOnClick, a click both selects and toggles an item, so this selection event
            // is what re-evaluates the button.
            setAddCommentButtonStatus();
        }

        private void checkBoxAddMailAsAttachment_CheckedChanged(object sender, EventArgs e)
        {
            // The mail checkbox alone can satisfy the attachments-only rule.
            setAddCommentButtonStatus();
        }
        #endregion
    }
}
