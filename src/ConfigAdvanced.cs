/*
 * Advanced settings dialog that loads the user's stored options into the form's controls, lets the
 * user edit them, and writes them back on Save. The constructor first checks the Jira connection;
 * if that fails it opens the login dialog instead of loading anything. After loading, it fills the
 * issue-type and custom-field combo boxes from Jira and sets which dependent controls are enabled.
 * Most controls share one handler that only turns the Save button on. buttonSave_Click validates a
 * custom issue-key pattern, copies every control value into the shared storage item, saves it and
 * closes the dialog.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Resources;
using System.Reflection;
using System.Text.RegularExpressions;
using NLog;
using NLog.Config;
using System.IO;
using System.Diagnostics;

namespace outlook2jira
{
    public partial class ConfigAdvanced : System.Windows.Forms.Form
    {
        /// <summary>
        /// Text of the JEMH profile that was selected last, kept so that choosing the same profile
        /// again clears the selection.
        /// </summary>
        private string selected;
        private bool logging;
        /// <summary>
        /// Source of the localized message and placeholder strings this dialog shows.
        /// </summary>
        private ResourceManager resMan = new ResourceManager("outlook2jira.WinFormStrings", Assembly.GetExecutingAssembly());
        // Initiate my Logger to be used in class
        private static Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Shared settings store that every load and save in this form reads from or writes to.
        /// </summary>
        private StorageItemHandler userProperties = StorageItemHandler.Instance;
        private O2JUtils utils = new O2JUtils();
        /// <summary>
        /// Created in the constructor and used later by loadIssueTypes and loadCustomFields; the
        /// JEMH profiles use a separate client.
        /// </summary>
        private RemoteClient.IJiraRemoteClient remoteJiraClient;
        public ConfigAdvanced()
        {
            logging = userProperties.isLogging();
            // Must run before any control is touched, because every field below is created here.
            InitializeComponent();
            try
            {
                remoteJiraClient = new RemoteClient.JiraRestClient();
                // Serves as a connection and credential check; any exception from creating the
                // client or from this call leads to the catch block.
                remoteJiraClient.GetUser(userProperties.getJiraUsername(), userProperties.getJiraPassword(), userProperties.getJiraUrl());
            }
            catch (Exception)
            {
                // On failure the form closes, the login dialog is shown modally and disposed, and
                // the constructor returns without loading settings or lists.
                this.Close();
                // redirect to login page
                ConfigLogin conf = new ConfigLogin();
                conf.ShowDialog();
                conf.Dispose();
                return;
            }

            // Runs before loadIssueTypes, which reads the checkbox and radio states set here to
            // decide which controls start disabled.
            loadSettingFromStorageItem();

            // disable JEMH when Cloud is seleted instance
            if (!String.IsNullOrEmpty(userProperties.getJiraDeploymentType()) && userProperties.getJiraDeploymentType().ToLower().Contains("cloud")){
                // The match ignores case, so a deployment type such as "Cloud" also locks JEMH
                // off. Unchecking it here can fire checkBoxAcivateJEMH_CheckedChanged.
                checkBoxAcivateJEMH.Checked = false;
                checkBoxAcivateJEMH.Enabled = false;
            }
            else {
                // The note that JEMH is unavailable stays visible only for cloud deployments.
                labelJemhNotForCloud.Visible = false;
            }

            loadIssueTypes();
            loadCustomFields();
        }

        /// <summary>
        /// Copies each stored setting into its control. Setting Checked or Text can fire the
        /// controls' change handlers, which turn Save on.
        /// </summary>
        private void loadSettingFromStorageItem() {
            textBoxProjectMapping.Text = userProperties.getProjectMapping();
            checkBoxHeaderInformation.Checked = userProperties.isHeaderInformation();
            checkBoxDisplayConfirmation.Checked = userProperties.isDisplayConfirmation();
            checkBoxDisplayConfirmationComment.Checked = userProperties.isDisplayConfirmationComment();
            checkBoxEmbeddedBrowser.Checked = userProperties.isDisplayEmbeddedBrowser();
            checkBoxAssign.Checked = userProperties.isAssignToUser();
            checkBoxDefaultIssueType.Checked = userProperties.isUseDefaultIssueType();
            checkBoxLogging.Checked = userProperties.isLogging();
            checkBoxDebug.Checked = userProperties.isDebug();
            // Both radio buttons are set from separate stored flags; the custom one is set last,
            // so if both flags are true it is the one left checked.
            radioButtonCommentDefaultIssueKey.Checked = userProperties.isUseDefaultIssueKeyPattern();
            radioButtonCommentCustomPattern.Checked = userProperties.isUseCustomIssueKeyPattern();
            textBoxCommentCustomPattern.Text = userProperties.getCustomIssueKeyPattern();
            checkBoxThumbnailImages.Checked = userProperties.isUseThumbnailAttribute();
            checkBoxAddTimestampToAttachment.Checked = userProperties.isAddTimestampToAttachmentFilename();
            checkBoxPreselectAttachments.Checked = userProperties.isPreselectAttachments();
            checkBoxPreselectAttachmentsImages.Checked = userProperties.isPreselectAttachmentsImages();
            checkBoxPreselectAttachmentsAllOther.Checked = userProperties.isPreselectAttachmentsAllOther();
            checkBoxAcivateJEMH.Checked = userProperties.isJEMHActivated();
            checkBoxAddMailAsAttachment.Checked = userProperties.isAddMailAsAttachment();
            checkBoxAddDescription.Checked = userProperties.isDoNotAddDescription();
            checkBoxDisableWikify.Checked = userProperties.isWikifyDisabled();
            // An empty stored format selects the first entry in the list; otherwise the stored
            // text is selected by matching an item's text.
            if (String.IsNullOrEmpty(userProperties.getAddMailAsAttachmentMailFormat())) {
                comboBoxMailAsAttachmentMailFormat.SelectedIndex = 0;
            }
            else
            {
                comboBoxMailAsAttachmentMailFormat.Text = userProperties.getAddMailAsAttachmentMailFormat();
            }            
            if (String.IsNullOrEmpty(userProperties.getAddMailAsAttachmentFileName()))
            {
                comboBoxMailAsAttachmentFileName.SelectedIndex = 0;
            }
            else {
                comboBoxMailAsAttachmentFileName.Text = userProperties.getAddMailAsAttachmentFileName();
            }
            
            // Must be the last step: the assignments above fire handlers that enable Save, and
            // this resets it so a freshly loaded form shows no pending change.
            buttonSave.Enabled = false;
        }

        /// <summary>
        /// Writes every control back to storage in one pass, then saves and closes. Nothing is
        /// written if the custom pattern check fails.
        /// </summary>
        private void buttonSave_Click(object sender, EventArgs e)
        {
            if (radioButtonCommentCustomPattern.Checked) {
                // Only runs when the custom pattern is chosen. A failed check returns early,
                // leaving the dialog open and storage unchanged.
                if (!utils.isIssueKeyPatternValid(textBoxCommentCustomPattern.Text)) {
                    return;
                }
            }

            userProperties.setProjectMapping(this.textBoxProjectMapping.Text);
            userProperties.setHeaderInformation(checkBoxHeaderInformation.Checked);
            userProperties.setDisplayConfirmation(checkBoxDisplayConfirmation.Checked);
            userProperties.setDisplayConfirmationComment(checkBoxDisplayConfirmationComment.Checked);
            userProperties.setDisplayEmbeddedBrowser(checkBoxEmbeddedBrowser.Checked);
            userProperties.setAssignToUser(checkBoxAssign.Checked);
            userProperties.setUseDefaultIssueType(checkBoxDefaultIssueType.Checked);
            // Stores the displayed issue type name rather than its Id; loadIssueTypes restores it
            // by matching this text.
            userProperties.setDefaultIssueType(this.comboBoxAllIssueTypes.Text);
            userProperties.setLogging(checkBoxLogging.Checked);
            userProperties.setDebug(checkBoxDebug.Checked);
            userProperties.setUseDefaultIssueKeyPattern(radioButtonCommentDefaultIssueKey.Checked);
            userProperties.setUseCustomIssueKeyPattern(radioButtonCommentCustomPattern.Checked);
            userProperties.setCustomIssueKeyPattern(textBoxCommentCustomPattern.Text);
            userProperties.setUseThumbnailAttribute(checkBoxThumbnailImages.Checked);
            userProperties.setAddTimestampToAttachmentFilename(checkBoxAddTimestampToAttachment.Checked);
            userProperties.setPreselectAttachments(checkBoxPreselectAttachments.Checked);
            userProperties.setPreselectAttachmentsImages(checkBoxPreselectAttachmentsImages.Checked);
            userProperties.setPreselectAttachmentsAllOther(checkBoxPreselectAttachmentsAllOther.Checked);
            userProperties.setJEMHActivated(checkBoxAcivateJEMH.Checked);
            userProperties.setAddMailAsAttachment(checkBoxAddMailAsAttachment.Checked);
            userProperties.setAddMailAsAttachmentMailFormat(comboBoxMailAsAttachmentMailFormat.Text);
            userProperties.setAddMailAsAttachmentFileName(comboBoxMailAsAttachmentFileName.Text);
            userProperties.setDoNotAddDescription(checkBoxAddDescription.Checked);
            userProperties.setWikifyDisabled(checkBoxDisableWikify.Checked);
            // copy email address to Custom Field combobox values
            userProperties.setCopyMailAddressToCFSender(Convert.ToString(comboBoxCFMapSender.SelectedValue));
            // SelectedValue is the Field Id, so "0" is stored when the placeholder is chosen.
            // Convert.ToString turns a null SelectedValue into an empty string.
            userProperties.setCopyMailAddressToCFRecipient(Convert.ToString(comboBoxCFMapRecipient.SelectedValue));
            userProperties.setCopyMailAddressToCFCc(Convert.ToString(comboBoxCFMapCC.SelectedValue));

            // JEMH Profile
            if (listBoxJEMHProfiles.SelectedIndex != -1)
            {
                // Items in the list are JEMHProfile objects added in
                // checkBoxAcivateJEMH_CheckedChanged, so the cast holds. With no selection an
                // empty Id is stored instead.
                RemoteClient.JEMHProfile jemhProfile = (RemoteClient.JEMHProfile)listBoxJEMHProfiles.SelectedItem;
                userProperties.setJEMHDefaultProfileId(jemhProfile.Id);
            }
            else {
                userProperties.setJEMHDefaultProfileId("");
            }


            // save settings
            userProperties.saveStorageItem();
            // close window
            this.closeWindow();
        }

        /// <summary>
        /// Keeps the issue type combo usable only while the default-issue-type option is on, and
        /// marks the form as changed.
        /// </summary>
        private void checkBoxDefaultIssueType_CheckedChanged(object sender, EventArgs e)
        {
            if (checkBoxDefaultIssueType.Checked)
            {
                this.comboBoxAllIssueTypes.Enabled = true;
            }
            else
            {
                this.comboBoxAllIssueTypes.Enabled = false;
            }
            inputControls_TextChanged(sender, e);
        }

        /// <summary>
        /// Fills the issue type combo from Jira with a placeholder entry on top, then sets the
        /// starting enabled state of several dependent controls.
        /// </summary>
        private void loadIssueTypes() {
            // load issue types
            List<RemoteClient.IssueType> issueTypes = new List<RemoteClient.IssueType>();
            try
            {
                // If this throws, the error is shown and the list stays empty, so the combo holds
                // only the placeholder whose Id is "0".
                issueTypes = remoteJiraClient.GetIssueTypes();
            }
            catch (Exception error)
            {
                MessageBox.Show(error.Message, resMan.GetString("error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            
            // add selection text as first item
            RemoteClient.IssueType selectIssueType = new RemoteClient.IssueType();
            selectIssueType.Name = resMan.GetString("selectDefaultIssueType");
            selectIssueType.Id = "0";

            // insert selection item in issue type list
            List<RemoteClient.IssueType> newIssueList = new List<RemoteClient.IssueType>();
            newIssueList.AddRange(issueTypes);
            // Placed at index 0 after the real types, so it shows first and is selected when no
            // stored default matches.
            newIssueList.Insert(0, selectIssueType);

            // bind ><
            comboBoxAllIssueTypes.DisplayMember = "Name";
            comboBoxAllIssueTypes.ValueMember = "Id";
            comboBoxAllIssueTypes.DataSource = newIssueList;

            // check default issue type item
            String defaultIssueType = userProperties.getDefaultIssueType();
            if (!String.IsNullOrEmpty(defaultIssueType))
            {
                // Selects by display text; if no item has this name, the selection stays on the
                // placeholder.
                comboBoxAllIssueTypes.Text = defaultIssueType;
            }

            // Needed because a checkbox already unchecked at load never raises CheckedChanged, so
            // the handler that disables these controls never ran. The same applies to the
            // custom-pattern radio and the preselect checkbox below.
            if (!checkBoxDefaultIssueType.Checked)
            {
                comboBoxAllIssueTypes.Enabled = false;
            }
            if (!this.radioButtonCommentCustomPattern.Checked)
            {
                this.textBoxCommentCustomPattern.Enabled = false;
                this.textBoxTestRegex.Enabled = false;
                this.buttonTestRegex.Enabled = false;
                this.labelProjectKeyPattern.Enabled = false;
                this.labelExampleString.Enabled = false;
            }
            if (!checkBoxPreselectAttachments.Checked)
            {
                this.panelPreselectAttachments.Enabled = false;
            }
        }

        /// <summary>
        /// Enables the image and all-other preselect checkboxes only while preselection is on, and
        /// marks the form as changed.
        /// </summary>
        private void checkBoxPreselectAttachments_CheckedChanged(object sender, EventArgs e)
        {
            if (checkBoxPreselectAttachments.Checked)
            {
                this.panelPreselectAttachments.Enabled = true;
            }
            else {
                this.panelPreselectAttachments.Enabled = false;
            }
            inputControls_TextChanged(sender, e);
        }

        /// <summary>
        /// Loads Jira fields, keeps only custom fields whose schema type is "string", and binds the
        /// same list to the sender, recipient and CC combos with a "deactivated" entry first.
        /// </summary>
        private void loadCustomFields() {
            // load fields
            List<RemoteClient.Field> allFields = new List<RemoteClient.Field>();
            try
            {
                // On an exception the list stays empty, so each combo offers only the deactivated
                // entry.
                allFields = remoteJiraClient.GetFields();
            }
            catch (Exception error)
            {
                MessageBox.Show(error.Message, resMan.GetString("error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            // add selection text as first item
            RemoteClient.Field deactivated = new RemoteClient.Field();
            deactivated.Name = resMan.GetString("copyToCFDeactivated");
            // Id "0" marks "do not copy"; buttonSave_Click stores this Id when the entry is
            // selected.
            deactivated.Id = "0";

            // filter list
            List<RemoteClient.Field> filteredFields = allFields.Where(x => x.Custom == true)
                .Where(x => x.Schema != null)
                .Where(x => x.Schema.Type.Equals("string")).ToList();

            // insert selection item in field list
            List<RemoteClient.Field> newAllFieldsList = new List<RemoteClient.Field>();
            // For example, a custom field with a "string" schema is kept, while a system field or
            // one with no schema is dropped.
            newAllFieldsList.AddRange(filteredFields);
            newAllFieldsList.Insert(0, deactivated);

            // bind ><
            BindCustomFieldsToCombobox(this.comboBoxCFMapSender , newAllFieldsList);
            BindCustomFieldsToCombobox(this.comboBoxCFMapRecipient , newAllFieldsList);
            BindCustomFieldsToCombobox(this.comboBoxCFMapCC , newAllFieldsList);

            // check value
            String copyMailAddressToCFSender = userProperties.getCopyMailAddressToCFSender();
            if (!String.IsNullOrEmpty(copyMailAddressToCFSender))
            {
                // Selects by Field Id. An Id that is not in the filtered list does not match any
                // item.
                this.comboBoxCFMapSender.SelectedValue = copyMailAddressToCFSender;
            }

            // check value
            String copyMailAddressToCFRecipient = userProperties.getCopyMailAddressToCFRecipient();
            if (!String.IsNullOrEmpty(copyMailAddressToCFRecipient))
            {
                this.comboBoxCFMapRecipient.SelectedValue = copyMailAddressToCFRecipient;
            }

            // check value
            String copyMailAddressToCFCc = userProperties.getCopyMailAddressToCFCc();
            if (!String.IsNullOrEmpty(copyMailAddressToCFCc))
            {
                this.comboBoxCFMapCC.SelectedValue = copyMailAddressToCFCc;
            }
        }

        /// <summary>
        /// Binds one combo to the shared field list with Name shown and Id as the value.
        /// </summary>
        private void BindCustomFieldsToCombobox(ComboBox comboBox, List<RemoteClient.Field> fields)
        {
            // bind ><
            comboBox.BindingContext = new BindingContext();
            // Each combo gets its own BindingContext first. Without it, the three combos bound to
            // the same list would share one currency manager and change selection together.
            comboBox.DataSource = fields;
            comboBox.DisplayMember = "Name";
            comboBox.ValueMember = "Id";
        }

        /// <summary>
        /// Shows the configured log file path and opens it in Notepad. If the file is missing, or
        /// no file target is configured, a warning or error is shown instead.
        /// </summary>
        private void buttonShowLogfile_Click(object sender, EventArgs e)
        {
            String logFile = getLogFile();
            if (logFile != null) {
                // Single quotes are stripped for the existence check and for notepad; the quoted
                // path is what gets shown.
                string unquotedLogFile = Regex.Replace(logFile, @"'", "");
                if (File.Exists(unquotedLogFile))
                {
                    MessageBox.Show(logFile);
                    Process.Start("notepad.exe", unquotedLogFile);
                }
                else {
                   MessageBox.Show(resMan.GetString("showLogNoLogFileFound") +" "+ logFile,"Logging", 
                       MessageBoxButtons.OK,  MessageBoxIcon.Warning);
                }
                
            }
            else {
                MessageBox.Show(resMan.GetString("showLogNoConfigFound"), "Logging", 
                    MessageBoxButtons.OK,  MessageBoxIcon.Error);
            }
        }

        /**
         * Extract Logfile name from Confighandler
         */ 
        private String getLogFile()
        {
            // Stays null when logging has no configuration or no "logfile" target of type
            // FileTarget, and buttonShowLogfile_Click checks for that.
            String logFile = null;
            LoggingConfiguration config = LogManager.Configuration;
            if (config != null)
            {
                NLog.Targets.FileTarget fileTarget = config.FindTargetByName("logfile") as NLog.Targets.FileTarget;
                if (fileTarget != null)
                {
                    // Evaluating the target's file name as a layout expands any layout renderers
                    // in it into a concrete path.
                    logFile = NLog.Layouts.SimpleLayout.Evaluate(fileTarget.FileName.ToString());
                }
            }
            return logFile;
        }        

        /// <summary>
        /// Enables the custom pattern box, the test input, the test button and their labels only
        /// while the custom pattern radio is checked, and marks the form as changed.
        /// </summary>
        private void radioButtonCommentCustomPattern_CheckedChanged(object sender, EventArgs e)
        {
            if (this.radioButtonCommentCustomPattern.Checked)
            {
                this.textBoxCommentCustomPattern.Enabled = true;
                this.textBoxTestRegex.Enabled = true;
                this.buttonTestRegex.Enabled = true;
                this.labelProjectKeyPattern.Enabled = true;
                this.labelExampleString.Enabled = true;
            }
            else
            {
                this.textBoxCommentCustomPattern.Enabled = false;
                this.textBoxTestRegex.Enabled = false;
                this.buttonTestRegex.Enabled = false;
                this.labelProjectKeyPattern.Enabled = false;
                this.labelExampleString.Enabled = false;
            }
            inputControls_TextChanged(sender, e);
        }

        /// <summary>
        /// Runs the custom pattern against the sample text and reports the issue keys it finds. If
        /// either box is empty, the "no input" message is shown.
        /// </summary>
        private void buttonTestRegex_Click(object sender, EventArgs e)
        {
            String testResult = resMan.GetString("testRegexNoInput");
            if (!String.IsNullOrEmpty(textBoxCommentCustomPattern.Text) && !String.IsNullOrEmpty(textBoxTestRegex.Text))
            {
                if (!utils.isIssueKeyPatternValid(textBoxCommentCustomPattern.Text)) {
                    // An invalid pattern ends the test here without showing a result box.
                    return;
                }
                List<String> result = utils.GetIssueKeyFromSubject(this.textBoxTestRegex.Text, this.textBoxCommentCustomPattern.Text);
                if (result.Count > 0) {
                    // Matches are joined with ", ", so two keys X and Y are reported as "X, Y"
                    // after the match text.
                    testResult = resMan.GetString("testRegexMatch") + " " + String.Join(", ", result);
                }
                else {
                    testResult = resMan.GetString("testRegexNoMatch");
                }
            }
            MessageBox.Show(testResult, resMan.GetString("testRegexProjectKey"), MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Marks the form as changed, then either reloads the profile list from the JEMH endpoint
        /// or disables the list and its label.
        /// </summary>
        private void checkBoxAcivateJEMH_CheckedChanged(object sender, EventArgs e)
        {
            inputControls_TextChanged(sender, e);
            if (checkBoxAcivateJEMH.Checked)
            {
                this.listBoxJEMHProfiles.Enabled = true;
                this.labelJEMHInfoProfiles.Enabled = true;
                // The list is cleared on each activation so that turning JEMH off and on again
                // does not add the profiles twice.
                this.listBoxJEMHProfiles.Items.Clear();
                RemoteClient.IJiraRemoteClient jemh = new RemoteClient.JiraRestClient("jemh");
                try
                {
                    List<RemoteClient.JEMHProfile> listProfiles = jemh.GetJEMHProfiles();
                    if (listProfiles.Count == 0)
                    {
                        MessageBox.Show(resMan.GetString("jemhNoProfilesFound"), "JEMH", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        // Unchecking here runs this handler again through its else branch, which
                        // disables the list before the return.
                        this.checkBoxAcivateJEMH.Checked = false;
                        return;
                    }
                    
                    String defaultProfileId = userProperties.getJEMHDefaultProfileId();
                    foreach (RemoteClient.JEMHProfile profile in listProfiles)
                    {
                        int index = this.listBoxJEMHProfiles.Items.Add(profile);
                        // Only the profile whose Id matches the stored default is selected; every
                        // other profile is explicitly left unselected.
                        this.listBoxJEMHProfiles.SetSelected(index, defaultProfileId.Equals(profile.Id));
                    }
                }
                catch (Exception err)
                {
                    MessageBox.Show(err.Message, resMan.GetString("error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            else
            {
                this.listBoxJEMHProfiles.Enabled = false;
                this.labelJEMHInfoProfiles.Enabled = false;
            }
        }

        /// <summary>
        /// When the newly selected item's text equals the remembered one, the item is deselected.
        /// That raises this event again with no selection, which resets the remembered text to
        /// null.
        /// </summary>
        private void listBoxJEMHProfiles_SelectedValueChanged(object sender, EventArgs e)
        {
            ListBox listBox = sender as ListBox;
            if (listBox == null) return;

            if (listBox.SelectedItem != null && listBox.SelectedItem.ToString() == selected)
            {
                // deselect
                selected = listBox.SelectedItem.ToString();
                listBox.SetSelected(listBox.SelectedIndex, false);
                return;
            }
            else
            {
                // select whatever user selected
                selected = listBox.SelectedItem == null ? null : listBox.SelectedItem.ToString();
                return;
            }
        }

        /**
         * enable save button
         */
        private void inputControls_TextChanged(object sender, EventArgs e)
        {
            // Shared by most input controls. It only enables Save; loadSettingFromStorageItem is
            // the only place that disables it again.
            this.buttonSave.Enabled = true;
        }

        private void closeWindow()
        {
            this.Close();
        }
        private void buttonCancel_Click(object sender, EventArgs e)
        {
            // Closes without writing anything to storage, so unsaved edits are discarded.
            closeWindow();
        }
    }
}
