/*
 * Reads and writes the add-in's settings through one shared instance. initializeProperties must
 * run first to fetch the storage item. Until then every string getter returns the empty string and
 * every flag getter returns its default, while any setter or saveStorageItem throws a
 * NullReferenceException. Each setting is one named user property: string settings pass through
 * getValue and setValue unchanged, and flags are stored as text and read back through getFlag.
 * Setters change only the in-memory item, so nothing reaches the mailbox until saveStorageItem is
 * called.
 */
using System;
using Microsoft.Office.Interop.Outlook;

namespace outlook2jira
{
    /// <summary>
    /// The add-in's settings, kept as user properties of a hidden StorageItem in the mailbox's
    /// inbox. initializeProperties opens the item; setters change it and saveStorageItem writes it
    /// back. String getters give "" when nothing is stored; a stored flag that is no boolean
    /// cannot be read and throws.
    /// </summary>
    public class StorageItemHandler
    {
        /// <summary>
        /// The message class that GetStorage looks up with olIdentifyByMessageClass. Outlook
        /// returns the existing hidden item of this class, or creates a new one when none exists.
        /// Changing the value would therefore start from an empty item and leave the settings saved
        /// under the old class unread.
        /// </summary>
        private const string STORAGE_IDENTIFIER = "IPM.Configuration.outlook2jira";
        /// <summary>
        /// Created by the static initializer. Every caller of Instance shares this object's
        /// storageItem, so one initializeProperties call serves all getters and setters reached
        /// through it.
        /// </summary>
        private static readonly StorageItemHandler instance = new StorageItemHandler();
        /// <summary>
        /// Null until initializeProperties runs. getValue tolerates null, but setValue and
        /// saveStorageItem dereference it directly.
        /// </summary>
        private StorageItem storageItem;

        public static StorageItemHandler Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Uses the inbox of the session's default store, so the settings belong to that mailbox
        /// and not to any other opened store. Calling this again replaces the reference held in
        /// storageItem with what GetStorage returns then.
        /// </summary>
        public void initializeProperties(_Application outlookApp)
        {
            MAPIFolder inbox = outlookApp.Session.GetDefaultFolder(OlDefaultFolders.olFolderInbox);
            storageItem = inbox.GetStorage(STORAGE_IDENTIFIER, OlStorageIdentifierType.olIdentifyByMessageClass);
        }

        public void saveStorageItem()
        {
            // Writes back every property change the setters made since the last save; before
            // initializeProperties this throws a NullReferenceException.
            storageItem.Save();
        }

        private string getValue(string name)
        {
            // Find returns null for a name that was never added. An unset setting and an
            // uninitialized handler therefore both end in the empty string.
            UserProperty property = storageItem == null ? null : storageItem.UserProperties.Find(name);
            // A property whose Value is null also counts as unset, so callers cannot tell a stored
            // null from a missing property.
            return property == null || property.Value == null ? "" : property.Value.ToString();
        }

        private void setValue(string name, string value)
        {
            // The property is added as text on its first write and reused on later writes. Flag
            // setters also go through here, so flags are stored as text rather than as Outlook
            // yes/no properties.
            UserProperty property = storageItem.UserProperties.Find(name) ?? storageItem.UserProperties.Add(name, OlUserPropertyType.olText);
            property.Value = value;
        }

        private bool getFlag(string name, bool defaultValue)
        {
            string value = getValue(name);
            // Only the exact empty string counts as unset. Anything else goes to bool.Parse, which
            // ignores case and surrounding whitespace: " true " gives true, while "yes" or "1"
            // throws FormatException.
            return value.Equals("") ? defaultValue : bool.Parse(value);
        }

        /// <summary>
        /// String settings are stored and returned as given; nothing here trims or checks them, and
        /// setting "" makes the getter treat the setting as unset.
        /// </summary>
        public string getJiraUrl() { return getValue("JiraUrl"); }
        public void setJiraUrl(string value) { setValue("JiraUrl", value); }
        public string getJiraUsername() { return getValue("JiraUsername"); }
        public void setJiraUsername(string value) { setValue("JiraUsername", value); }
        public string getJiraPassword() { return getValue("JiraPassword"); }
        public void setJiraPassword(string value) { setValue("JiraPassword", value); }
        public string getJiraDeploymentType() { return getValue("JiraDeploymentType"); }
        public void setJiraDeploymentType(string value) { setValue("JiraDeploymentType", value); }
        public string getProjectMapping() { return getValue("ProjectMapping"); }
        public void setProjectMapping(string value) { setValue("ProjectMapping", value); }
        public string getCustomIssueKeyPattern() { return getValue("CustomIssueKeyPattern"); }
        public void setCustomIssueKeyPattern(string value) { setValue("CustomIssueKeyPattern", value); }
        public string getDefaultIssueType() { return getValue("DefaultIssueType"); }
        public void setDefaultIssueType(string value) { setValue("DefaultIssueType", value); }
        public string getJEMHDefaultProfileId() { return getValue("JEMHDefaultProfileId"); }
        public void setJEMHDefaultProfileId(string value) { setValue("JEMHDefaultProfileId", value); }
        public string getAddMailAsAttachmentMailFormat() { return getValue("AddMailAsAttachmentMailFormat"); }
        public void setAddMailAsAttachmentMailFormat(string value) { setValue("AddMailAsAttachmentMailFormat", value); }
        public string getAddMailAsAttachmentFileName() { return getValue("AddMailAsAttachmentFileName"); }
        public void setAddMailAsAttachmentFileName(string value) { setValue("AddMailAsAttachmentFileName", value); }
        public string getCopyMailAddressToCFSender() { return getValue("CopyMailAddressToCFSender"); }
        public void setCopyMailAddressToCFSender(string value) { setValue("CopyMailAddressToCFSender", value); }
        public string getCopyMailAddressToCFRecipient() { return getValue("CopyMailAddressToCFRecipient"); }
        public void setCopyMailAddressToCFRecipient(string value) { setValue("CopyMailAddressToCFRecipient", value); }
        public string getCopyMailAddressToCFCc() { return getValue("CopyMailAddressToCFCc"); }
        public void setCopyMailAddressToCFCc(string value) { setValue("CopyMailAddressToCFCc", value); }
        public bool isAddMailAsAttachment() { return getFlag("AddMailAsAttachment", false); }
        /// <summary>
        /// bool.ToString writes "True" or "False", which getFlag reads back through bool.Parse.
        /// </summary>
        public void setAddMailAsAttachment(bool value) { setValue("AddMailAsAttachment", value.ToString()); }
        public bool isAddTimestampToAttachmentFilename() { return getFlag("AddTimestampToAttachmentFilename", false); }
        public void setAddTimestampToAttachmentFilename(bool value) { setValue("AddTimestampToAttachmentFilename", value.ToString()); }
        public bool isAssignToUser() { return getFlag("AssignToUser", false); }
        public void setAssignToUser(bool value) { setValue("AssignToUser", value.ToString()); }
        public bool isDebug() { return getFlag("Debug", false); }
        public void setDebug(bool value) { setValue("Debug", value.ToString()); }
        public bool isDisplayConfirmation() { return getFlag("DisplayConfirmation", false); }
        public void setDisplayConfirmation(bool value) { setValue("DisplayConfirmation", value.ToString()); }
        public bool isDisplayConfirmationComment() { return getFlag("DisplayConfirmationComment", false); }
        public void setDisplayConfirmationComment(bool value) { setValue("DisplayConfirmationComment", value.ToString()); }
        public bool isDisplayEmbeddedBrowser() { return getFlag("DisplayEmbeddedBrowser", false); }
        public void setDisplayEmbeddedBrowser(bool value) { setValue("DisplayEmbeddedBrowser", value.ToString()); }
        public bool isDoNotAddDescription() { return getFlag("DoNotAddDescription", false); }
        public void setDoNotAddDescription(bool value) { setValue("DoNotAddDescription", value.ToString()); }
        public bool isHeaderInformation() { return getFlag("HeaderInformation", false); }
        public void setHeaderInformation(bool value) { setValue("HeaderInformation", value.ToString()); }
        public bool isJEMHActivated() { return getFlag("JEMHActivated", false); }
        public void setJEMHActivated(bool value) { setValue("JEMHActivated", value.ToString()); }
        public bool isLogging() { return getFlag("Logging", false); }
        public void setLogging(bool value) { setValue("Logging", value.ToString()); }
        public bool isPreselectAttachments() { return getFlag("PreselectAttachments", false); }
        public void setPreselectAttachments(bool value) { setValue("PreselectAttachments", value.ToString()); }
        public bool isPreselectAttachmentsAllOther() { return getFlag("PreselectAttachmentsAllOther", false); }
        public void setPreselectAttachmentsAllOther(bool value) { setValue("PreselectAttachmentsAllOther", value.ToString()); }
        public bool isPreselectAttachmentsImages() { return getFlag("PreselectAttachmentsImages", false); }
        public void setPreselectAttachmentsImages(bool value) { setValue("PreselectAttachmentsImages", value.ToString()); }
        public bool isUseCustomIssueKeyPattern() { return getFlag("UseCustomIssueKeyPattern", false); }
        public void setUseCustomIssueKeyPattern(bool value) { setValue("UseCustomIssueKeyPattern", value.ToString()); }
        /// <summary>
        /// The only flag that defaults to true: on a mailbox where nothing is stored yet, the
        /// default issue key pattern is in use.
        /// </summary>
        public bool isUseDefaultIssueKeyPattern() { return getFlag("UseDefaultIssueKeyPattern", true); }
        public void setUseDefaultIssueKeyPattern(bool value) { setValue("UseDefaultIssueKeyPattern", value.ToString()); }
        public bool isUseDefaultIssueType() { return getFlag("UseDefaultIssueType", false); }
        public void setUseDefaultIssueType(bool value) { setValue("UseDefaultIssueType", value.ToString()); }
        public bool isUseThumbnailAttribute() { return getFlag("UseThumbnailAttribute", false); }
        public void setUseThumbnailAttribute(bool value) { setValue("UseThumbnailAttribute", value.ToString()); }
        public bool isWikifyDisabled() { return getFlag("WikifyDisabled", false); }
        public void setWikifyDisabled(bool value) { setValue("WikifyDisabled", value.ToString()); }
    }
}
