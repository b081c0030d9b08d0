/*
 * Bridges Outlook mail items and a Jira server. It finds the mail behind a window or selection
 * context, builds wiki-style issue descriptions from the body, headers and attachments, preselects
 * a project or attachments from user settings, extracts issue keys from subjects, and uploads
 * attachments or the whole mail through JiraRestClient. Settings come from the StorageItemHandler
 * singleton, while the logging flag is read once when the object is built. Attachment names gain a
 * caller-given suffix only in getAttachmentNameWithSuffix, so description markup and uploaded file
 * names agree only when the same suffix is passed to both. Sender and recipient SMTP addresses are
 * resolved by address entry type, for Exchange either through the object model or, on older hosts,
 * through raw Extended MAPI using the COM interfaces and struct declared at the end.
 */
using AddinExpress.MSO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Resources;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using NLog;
using outlook2jira.RemoteClient;
using Exception = System.Exception;
using Attachment = Microsoft.Office.Interop.Outlook.Attachment;
using System.Reflection;

namespace outlook2jira
{
    public class O2JUtils
    {
        /// <summary>
        /// Lower-case extensions with a leading dot, compared against lower-cased extensions or
        /// file-name endings; an extension not listed here, such as ".tiff", is treated as a plain
        /// file rather than an image.
        /// </summary>
        private string[] imagesFormats = { ".jpg", ".jpeg", ".png", ".gif", ".bmp" };
        private static Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Default issue-key prefix of 1 to 15 upper-case ASCII letters; GetIssueKeyFromSubject
        /// appends "-\d+" to it and adds no anchor, so keys are also found inside longer words.
        /// </summary>
        private const string JIRA_ISSUE_KEY_PATTERN = @"[A-Z]{1,15}";
        /// <summary>
        /// Inserted inside the image markup when the thumbnail setting is on, giving
        /// "!name|thumbnail!".
        /// </summary>
        private const string WIKI_MARKUP_THUMBNAIL_ATTRIBUTE = "|thumbnail";
        /// <summary>
        /// Upper bound used by getFilenameOfSubject when shortening a subject into a file name; the
        /// extension is appended after that cut, so it is not counted.
        /// </summary>
        private const int MAX_FILENAME_LENGTH = 240;
        /// <summary>
        /// Cached once by the constructor; a later change to the logging setting is not seen by an
        /// instance that already exists.
        /// </summary>
        private bool logging;
        /// <summary>
        /// Looks up localized texts, such as error titles and result messages, by key from the
        /// WinFormStrings resources of this assembly.
        /// </summary>
        private ResourceManager resMan = new ResourceManager("outlook2jira.WinFormStrings", Assembly.GetExecutingAssembly());
        /// <summary>
        /// Shared settings store; every setting used in this class is fetched from it at call time,
        /// except the logging flag.
        /// </summary>
        private StorageItemHandler userProperties = StorageItemHandler.Instance;

        public O2JUtils()
        {
            logging = userProperties.isLogging();
        }

        /// <summary>
        /// Accepts a Selection, an Inspector or an Explorer and returns the first selected item, or
        /// the inspector's current item, when it is a MailItem. Other item kinds, such as meetings,
        /// give null through the 'as' casts, as does any other context type. The context object is
        /// released here, so callers must not use it afterwards. An exception is logged and the
        /// item found so far, usually null, is returned.
        /// </summary>
        public MailItem GetMailItemFromContext(Object context)
        {
            MailItem mailItem = null;
            Selection selection = null;
            try
            {
                if (context is Selection)
                {
                    selection = (Selection)context;
                    if (selection.Count > 0)
                    {
                        // Outlook collections are 1-based, so index 1 is the first selected item;
                        // with several items selected, only that one is used.
                        mailItem = selection[1] as MailItem;
                    }
                }
                else
                {
                    if (context is Inspector)
                    {
                        var inspector = (Inspector)context;
                        mailItem = inspector.CurrentItem as MailItem;
                    }
                    else
                    {
                        if (context is Explorer)
                        {
                            selection = (context as Explorer).Selection;
                            if (selection.Count > 0)
                            {
                                mailItem = selection[1] as MailItem;
                            }
                        }
                        else if (logging)
                        {
                            logger.Debug("Could not get MailItem from context, because the context is not handled.");
                        }
                    }
                }
                // The context is released only on the normal path; when an exception is thrown
                // earlier, the catch block skips this release.
                if(context != null) {
                    Marshal.ReleaseComObject(context);
                }
            }
            catch (Exception ex)
            {
                if (logging)
                {
                    logger.Error("Error while accessing MailItem via context");
                }
            }
            finally
            {
                // The Selection wrapper is released in every case, including when it was fetched
                // from Explorer.Selection rather than passed in.
                if (selection != null)
                {
                    Marshal.ReleaseComObject(selection);
                }
            }
            return mailItem;
        }

        /// <summary>
        /// Builds the issue description text. Text selected in the mail's Word editor wins when it
        /// is longer than five characters after trimming, and it is used as is. Otherwise HTML and
        /// rich-text bodies get inline images turned into image markup, are optionally wikified,
        /// and are stripped of HTML, while plain bodies are taken unchanged; both then pass through
        /// removeUnwantedWikiSyntax. When header is true, the getMailHeader block goes in front. A
        /// null Body gives an empty string, even when header is true.
        /// </summary>
        public string generateDescription(bool header, MailItem mailItem, string attachmentSuffix)
        {
            string mailDescription = "";
            if (mailItem.Body != null)
            {
                // check for text selection first if mailItem is open in own window
                string selectedText = string.Empty;
                // A failure while reading the inspector, its Word editor or the selection leaves
                // selectedText empty, and the method falls back to the mail body.
                try
                {
                    Inspector inspector = mailItem.GetInspector;
                    Microsoft.Office.Interop.Word.Document mailitemDocument = inspector.WordEditor as Microsoft.Office.Interop.Word.Document;
                    selectedText = mailitemDocument.Application.Selection.Text;
                }
                catch (Exception ex)
                {
                    if (logging)
                    {
                        logger.Error("Error while checking for selected text: " + ex.Message);
                    }
                }
                // Example: a selection of "  ok  " trims to two characters and is ignored, so the
                // whole body is used. A stray caret or a very short pick does not replace the
                // mail.
                if (!string.IsNullOrEmpty(selectedText) && selectedText.Trim().Length > 5)
                {
                    mailDescription = selectedText.Trim();
                }
                else
                {
                    if (mailItem.BodyFormat == OlBodyFormat.olFormatHTML || mailItem.BodyFormat == OlBodyFormat.olFormatRichText)
                    {
                        // Images are replaced while the HTML is still intact, because StripHTML
                        // afterwards removes the img tags together with the src values that point
                        // to the attachments.
                        string wikifiedBody = renderInlineImagesAsMarkup(mailItem, attachmentSuffix);
                        if (!userProperties.isWikifyDisabled())
                        {
                            wikifiedBody = TextUtils.WikifyContent(wikifiedBody);
                        }
                        mailDescription = TextUtils.StripHTML(wikifiedBody);
                    }
                    else
                    {
                        mailDescription = mailItem.Body;
                    }
                    // Runs for both body formats but not for selected text, which keeps whatever
                    // markup the user highlighted.
                    mailDescription = TextUtils.removeUnwantedWikiSyntax(mailDescription).Trim();
                }
                if (header)
                {
                    mailDescription = getMailHeader(mailItem) + mailDescription;
                }
            }
            return mailDescription;
        }

        /// <summary>
        /// Writes one bold-labelled line for each available field, in the order Date, Subject,
        /// From, To, CC and BCC, each ending in CRLF. Labels are padded with spaces so the values
        /// roughly line up.
        /// </summary>
        private string getMailHeader(MailItem mailItem)
        {
            string mailHeader = "";
            if (mailItem.ReceivedTime != null)
            {
                // Date and time follow the current culture's long-date and short-time patterns.
                mailHeader = "*Date:*     " + mailItem.ReceivedTime.ToLongDateString() + " " + mailItem.ReceivedTime.ToShortTimeString() + "\r\n";
            }
            if (mailItem.Subject != null)
            {
                mailHeader += "*Subject:* " + mailItem.Subject + "\r\n";
            }
            // The sender address comes from building a reply, and this line does that twice, once
            // for the check and once for the text.
            if (mailItem.SenderName != null && GetSendersMailAddressFromMailitem(mailItem) != null)
            {
                mailHeader += "*From:*     " + mailItem.SenderName + " (" + GetSendersMailAddressFromMailitem(mailItem) + ")\r\n";
            }
            // With a receiving name, the To line reads "name (To field)"; without one, only the To
            // field is shown.
            if (mailItem.ReceivedByName != null && mailItem.To != null)
            {
                mailHeader += "*To:*       " + mailItem.ReceivedByName + " (" + mailItem.To + ")\r\n";
            }
            else if (mailItem.To != null)
            {
                mailHeader += "*To:*       " + mailItem.To + "\r\n";
            }
            if (mailItem.CC != null)
            {
                mailHeader += "*CC:*       " + mailItem.CC + "\r\n";
            }
            if (mailItem.BCC != null)
            {
                mailHeader += "*BCC:*      " + mailItem.BCC + "\r\n";
            }
            // The dashed separator and blank line are added only when at least one field line was
            // written, so a header with no fields stays empty.
            if (!mailHeader.Equals(""))
            {
                mailHeader +="----------------------------------------------------------------------------------------\r\n\r\n";
            }
            return mailHeader;
        }
        /// <summary>
        /// Replaces img tags of the HTML body with Jira image markup for the attachments their src
        /// values point to. All tags are matched first, and markup is collected only for those that
        /// resolve to an attachment. Each collected markup then replaces the first img tag still
        /// left in the body, so the markups fill the tags in document order.
        /// </summary>
        private string renderInlineImagesAsMarkup(MailItem mailItem, string attachmentSuffix)
        {
            string mailbody = mailItem.HTMLBody;
            // register all images of this mail to be replaced by a JIRA image reference
            string imageTag = "<img[^>]*?src\\s*=\\s*[\"']?([^'\" >]+?)[ '\"][^>]*?>";
            // Built separately with the same pattern and options so that Replace with a count of 1
            // can be applied once per collected markup.
            Regex exp = new Regex(imageTag, RegexOptions.IgnoreCase | RegexOptions.Singleline);

            MatchCollection m = Regex.Matches(mailbody, imageTag, RegexOptions.IgnoreCase | RegexOptions.Singleline);

            LinkedList<string> images = new LinkedList<string>();

            foreach (Match match in m)
            {
                // Groups[1] is the captured src value that is matched against the attachments.
                string imgMarkup = imageContentIdToMarkup(match.Groups[1].Value, mailItem, attachmentSuffix);
                if (!string.IsNullOrEmpty(imgMarkup))
                {
                    images.AddLast(imgMarkup);
                }
            }
            for (int i = 0; i < images.Count; i++)
            {
                // In a Regex replacement string '$' starts a substitution, so each '$' in a file
                // name is doubled to stay literal. Without this, a name such as "cost$1.png" would
                // have "$1" replaced by a captured group.
                mailbody = exp.Replace(mailbody, images.ElementAt(i).Replace("$", "$$"), 1);
            }

            return mailbody;
        }

        /// <summary>
        /// Finds the first attachment whose stored id occurs inside the img src and turns its
        /// suffixed file name into " !name! " or " !name|thumbnail! ". Returns an empty string when
        /// nothing matches. The surrounding spaces keep the markup from sticking to neighbouring
        /// words once the HTML is stripped. OLE attachments are never chosen.
        /// </summary>
        private string imageContentIdToMarkup(string contentId, MailItem mailItem, string attachmentSuffix)
        {
            string imgMarkup = "";
            string attachmentName = "";

            try
            {
                foreach (Attachment att in mailItem.Attachments)
                {
                    PropertyAccessor accessor = att.PropertyAccessor;
                    // The string read under this tag is held as cid and matched against the src by
                    // containment, so a src of "cid:abc" matches a stored "abc". Attachments whose
                    // value is null or empty are passed over.
                    string cid = (string)accessor.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x3712001E");

                    // OLE attachments are excluded here, as in getFilledAttachmentDictionary, so
                    // an image is never linked to a file that cannot be offered for upload.
                    if (!string.IsNullOrEmpty(cid) && contentId.Contains(cid) && att.Type != OlAttachmentType.olOLE)
                    {
                        attachmentName = getAttachmentNameWithSuffix(att.FileName, attachmentSuffix);
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                if (logging)
                {
                    logger.Error("Could not add attachment to list of attachments.");
                }
            }
            if (!string.IsNullOrEmpty(attachmentName))
            {
                if (logging)
                {
                    logger.Debug("imageContentIdToMarkup: filename of image with contentID " + contentId + " is: " + attachmentName);
                }
                if (userProperties.isUseThumbnailAttribute())
                {
                    imgMarkup = " !" + attachmentName + WIKI_MARKUP_THUMBNAIL_ATTRIBUTE + "! ";
                }
                else
                {
                    imgMarkup = " !" + attachmentName + "! ";
                }
            }
            else
            {
                if (logging)
                {
                    logger.Debug("imageContentIdToMarkup: no filename of image with contentID " + contentId + " found");
                }
            }
            return imgMarkup;
        }

        /// <summary>
        /// Returns the id of the project named by the first mapping rule whose wildcard pattern
        /// matches the whole sender address. Returns null when the address is null, no rule
        /// matches, or the mapped key is not among the given projects. Rules come one per line as
        /// pattern|projectKey, and both halves are trimmed.
        /// </summary>
        public string preselectProject(List<RemoteClient.Project> projects, string senderMailAddress)
        {
            string projectId = null;
            if (senderMailAddress != null)
            {
                string projectKey = null;
                string projectMapping = userProperties.getProjectMapping();
                // test if regular expression matches email address and project should be preselected
                // mapping rules are of the form sEmailPattern|sProjectKey:
                foreach (var line in projectMapping.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries))
                {
                    // Empty lines were already dropped by RemoveEmptyEntries; a line with no '|'
                    // or with more than one '|' yields a part count other than 2 and is skipped.
                    var parts = line.Split(new[] { '|' });
                    if (parts.Length == 2)
                    {
                        var mailPattern = parts[0].Trim();
                        var mailProject = parts[1].Trim();
                        // Generate regular expression from joker syntax
                        var regExStr = "^" + Regex.Escape(mailPattern);
                        regExStr = regExStr.Replace("\\*", ".*");
                        regExStr = regExStr.Replace("\\?", ".") + "$";
                        // No IgnoreCase option is passed, so the pattern and the address must
                        // agree in letter case.
                        Match match = Regex.Match(senderMailAddress, regExStr, RegexOptions.Singleline);
                        if (match.Success)
                        {
                            if (logging)
                            {
                                logger.Debug("Preselecting project: Sender's mail address (" + senderMailAddress + ") matches regex pattern '" + regExStr + "', try to preselect project '" + mailProject + "' now.");
                            }
                            projectKey = mailProject;
                            break;
                        }
                    }
                }
                // A key that matches a rule but names no loaded project still yields null, so no
                // project is preselected.
                if (projectKey != null)
                {
                    projectId = getProjectIdFromProjectKey(projects, projectKey);
                    if (logging)
                    {
                        if (projectId != null)
                        {
                            logger.Debug("Pre-select project: Got project id '{0}' for project key '{1}'.", projectId, projectKey);
                        }
                        else
                        {
                            logger.Debug("Pre-select project: Project '{0}' does not exist, no  project id found.", projectKey, projectId);
                        }
                    }
                }
            }
            return projectId;
        }

        /// <summary>
        /// Linear search by exact, case-sensitive key. The first project with that key gives its
        /// id; otherwise the result is null.
        /// </summary>
        public string getProjectIdFromProjectKey(List<RemoteClient.Project> projects, string projectKey)
        {
            foreach (RemoteClient.Project project in projects)
            {
                if (project.Key.Equals(projectKey))
                {
                    return project.Id;
                }
            }
            return null;
        }

        /// <summary>Extracts all Jira issue keys from a subject.</summary>
        /// <param name="subject">The subject.</param>
        /// <returns>List of issue keys</returns>
        internal List<string> GetIssueKeyFromSubject(string subject, string regex = "")
        {
            // The pattern is chosen in this order: the explicit regex argument, then the custom
            // pattern from the settings when that option is enabled and the pattern is non-empty,
            // and otherwise the built-in prefix. Each is wrapped as (?<IssueKey>prefix-\d+)
            // without a group of its own, so an alternation inside a custom prefix applies to the
            // whole key pattern. All matches are returned in subject order, duplicates included.
            // Example with the default: "Re: ABC-12 and XY-3" gives ABC-12 and XY-3, while a run
            // of 17 letters before "-1" yields only its last 15 letters plus "-1".
            var issueKeyList = new List<string>();
            if (string.IsNullOrEmpty(subject))
            {
                return issueKeyList;
            }
            string pattern = "";
            if (!string.IsNullOrEmpty(regex)) {
                pattern = string.Format(@"(?<IssueKey>{0}-\d+)", regex);
            }
            else if(userProperties.isUseCustomIssueKeyPattern() && !string.IsNullOrEmpty(userProperties.getCustomIssueKeyPattern())) {
                pattern = string.Format(@"(?<IssueKey>{0}-\d+)", userProperties.getCustomIssueKeyPattern());
            }
            else {
                pattern = string.Format(@"(?<IssueKey>{0}-\d+)", JIRA_ISSUE_KEY_PATTERN);
            }

            // Singleline only changes what '.' matches, so it has no effect on the built-in
            // pattern.
            MatchCollection matches = Regex.Matches(subject, pattern, RegexOptions.Singleline);
            foreach (Match match in matches)
            {
                issueKeyList.Add(match.Groups["IssueKey"].Value);
            }
            return issueKeyList;
        }

        /// <summary>
        /// A pattern is accepted when it is non-empty and parsing it does not throw an
        /// ArgumentException; matching against an empty string is only a way to force that parse.
        /// On failure, an error box shows the localized text followed by the parser's message, and
        /// false is returned. Only syntax is checked, not whether the pattern finds any keys.
        /// </summary>
        internal bool isIssueKeyPatternValid(string pattern)
        {
            if(string.IsNullOrEmpty(pattern)) {
                return false;
            }
            try {
                Match m = Regex.Match("", pattern);
            }
            catch(ArgumentException e) {
                String errMsg = resMan.GetString("testRegexError") + "\n" + e.Message;
                showErrorMessage(errMsg, resMan.GetString("error"));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Logs the message when logging is on, then shows a modal error box that blocks the
        /// calling thread until the user closes it.
        /// </summary>
        internal void showErrorMessage(string errMsg, string title)
        {
            if (logging)
            {
                logger.Error(errMsg);
            }
            MessageBox.Show(errMsg, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Best-effort removal. Null, empty or missing paths are ignored, and errors such as a
        /// locked file are logged rather than thrown, so the cleanup in finally blocks cannot
        /// replace the result or exception of the surrounding code.
        /// </summary>
        private void deleteFile(string filename)
        {
            try
            {
                if (!string.IsNullOrEmpty(filename) && File.Exists(filename))
                {
                    File.Delete(filename);
                }
            }
            catch (Exception e)
            {
                if (logging)
                {
                    logger.Error("Could not delete file " + filename + " Exception: " + e.Message);
                }
            }
        }

        /// <summary>
        /// Returns a folder named after this assembly inside the user's temp path and creates it
        /// when absent. The existence check runs on every call, so a folder deleted in between is
        /// created again.
        /// </summary>
        public string GetTempFolder()
        {
            string tempFolderPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Assembly.GetExecutingAssembly().GetName().Name);
            if (!System.IO.Directory.Exists(tempFolderPath))
            {
                System.IO.Directory.CreateDirectory(tempFolderPath);
            }
            return tempFolderPath;
        }

        /// <summary>
        /// Reads the MIME type string stored on the attachment and falls back to
        /// application/octet-stream when it is null or empty, so MailMessage always receives a
        /// content type.
        /// </summary>
        private string GetMimeType(Attachment attachment)
        {
            var accessor = attachment.PropertyAccessor;
            string mimeType = (string)accessor.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x370E001E");

            if (!string.IsNullOrEmpty(mimeType))
            {
                return mimeType;
            }
            return "application/octet-stream";
        }

        /// <summary>
        /// Inserts the suffix before the last extension: "photo.png" with "_1" gives "photo_1.png",
        /// "a.tar.gz" gives "a.tar_1.gz", and "README" gives "README_1". Any directory part of
        /// fileName is dropped.
        /// </summary>
        public string getAttachmentNameWithSuffix(string fileName, string attachmentSuffix)
        {
            return System.IO.Path.GetFileNameWithoutExtension(fileName) + attachmentSuffix + System.IO.Path.GetExtension(fileName);
        }

        /// <summary>
        /// Uploads the checked attachments to issueKey in one AddAttachment call and does nothing
        /// when nothing is checked. Checked list indices are used as keys into
        /// attachmentDictionary, which getFilledAttachmentDictionary numbers in list order. Each
        /// attachment is saved under its own name in the temp folder, read into memory, and paired
        /// with its suffixed name.
        /// </summary>
        public void AddAttachmentsToIssue(string issueKey, CheckedListBox checkedListBoxAttachments, Dictionary<int, Attachment> attachmentDictionary, string attachmentSuffix, bool releaseAttachmentObject)
        {
            if (checkedListBoxAttachments.CheckedItems.Count > 0)
            {
                var client = new JiraRestClient("jira");
                List<KeyValuePair<string, MemoryStream>> attachmentList = new List<KeyValuePair<string, MemoryStream>>();
                List<KeyValuePair<string, Attachment>> savedAttachments = new List<KeyValuePair<string, Attachment>>();
                try
                {
                    foreach (int index in checkedListBoxAttachments.CheckedIndices) 
                    {
                        Attachment attachment = attachmentDictionary[index];
                        string targetpath = string.Empty;
                        // The temp file uses the original name, not the suffixed one. Two
                        // attachments with the same name reuse one path, but each is read into
                        // memory right after it is saved.
                        targetpath = System.IO.Path.Combine(GetTempFolder(), attachment.FileName);
                        attachment.SaveAsFile(targetpath);
                        savedAttachments.Add(new KeyValuePair<string, Attachment>(targetpath, attachment));
                        byte[] bFile = System.IO.File.ReadAllBytes(targetpath);
                        MemoryStream attachmentMemoryStream = new MemoryStream(bFile);
                        attachmentList.Add(new KeyValuePair<string, MemoryStream>(getAttachmentNameWithSuffix(attachment.FileName, attachmentSuffix), attachmentMemoryStream));
                    }
                    // All streams go up together after the loop, so a failure while saving or
                    // reading any checked attachment means none of them reach this call.
                    client.AddAttachment(issueKey, attachmentList);
                }
                catch (Exception e)
                {
                    if (logging)
                    {
                        logger.Error("Could not save attachments to " + GetTempFolder() + ". Error message: " + e.Message);
                    }
                }
                finally
                {
                    // Cleanup runs in this order: the Outlook attachment wrappers are released if
                    // requested, every saved temp file is deleted, and the upload streams are
                    // closed. Files saved before a failure are still deleted. Pass false for
                    // releaseAttachmentObject when the caller still needs the Attachment objects
                    // in the dictionary.
                    if (releaseAttachmentObject)
                    {
                        foreach (KeyValuePair<string, Attachment> savedAttachment in savedAttachments)
                        {
                            Marshal.ReleaseComObject(savedAttachment.Value);
                        }
                    }
                    foreach (KeyValuePair<string, Attachment> savedAttachment in savedAttachments)
                    {
                        deleteFile(savedAttachment.Key);
                    }
                    foreach (KeyValuePair<string, MemoryStream> attachment in attachmentList)
                    {
                        attachment.Value.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Builds the attachment section of the description. Each checked image, judged by its
        /// lower-cased extension, becomes "!name!" or "!name|thumbnail!", and every other file
        /// becomes "[^name]", one per line, using suffixed names. An attachment whose "!name"
        /// already appears in mailBody, such as an inline image placed there by
        /// renderInlineImagesAsMarkup, is left out so it is not listed twice.
        /// </summary>
        internal string addMarkupForAttachments(CheckedListBox checkedListBox, Dictionary<int, Attachment> attachmentDictionary, string mailBody, string attachmentSuffix)
        {
            string attachmentText = "";
            if (checkedListBox.CheckedItems.Count > 0)
            {
                foreach (int index in checkedListBox.CheckedIndices)
                {
                    Attachment att = attachmentDictionary[index];

                    // if image file format, add inline image reference instead of attachment reference
                    if (imagesFormats.Contains(Path.GetExtension(att.FileName).ToLower()) && !mailBody.Contains("!" + getAttachmentNameWithSuffix(att.FileName, attachmentSuffix)))
                    {
                        // The thumbnail choice matches the one used for inline images, so images
                        // in the body and in the list render alike.
                        if (userProperties.isUseThumbnailAttribute())
                        {
                            attachmentText += "!" + getAttachmentNameWithSuffix(att.FileName, attachmentSuffix) + WIKI_MARKUP_THUMBNAIL_ATTRIBUTE + "!" + Environment.NewLine;
                        }
                        else
                        {
                            attachmentText += "!" + getAttachmentNameWithSuffix(att.FileName, attachmentSuffix) + "!" + Environment.NewLine;
                        }
                    }
                    else if (!mailBody.Contains("!" + getAttachmentNameWithSuffix(att.FileName, attachmentSuffix))) {
                        attachmentText += "[^" + getAttachmentNameWithSuffix(att.FileName, attachmentSuffix) + "]" + Environment.NewLine;
                    }
                }
                if (!attachmentText.Equals(""))
                {
                    // The "Outlook attachments:" header goes in front only when at least one line
                    // was produced; otherwise the result is an empty string.
                    attachmentText = getAttachmentHeaderForDescription() + attachmentText;
                }
            }
            return attachmentText;
        }

        /// <summary>
        /// Appends a "[^file]" link to the uploaded mail file. When no attachment is checked, the
        /// attachment header is written here first; when some are checked, the link is appended
        /// directly after the existing text.
        /// </summary>
        internal string addReferenceToMailAttachment(string description, CheckedListBox checkedListBox, string fileNameOfMailAttachment)
        {
            if (checkedListBox.CheckedItems.Count == 0)
            {
                description += getAttachmentHeaderForDescription();
            }
            return description + "[^" + fileNameOfMailAttachment + "]" + Environment.NewLine;
        }

        /// <summary>
        /// The two leading line breaks separate the section from the text above it.
        /// </summary>
        private string getAttachmentHeaderForDescription() {
            return Environment.NewLine + Environment.NewLine + "Outlook attachments:" + Environment.NewLine;
        }

        /// <summary>
        /// Maps consecutive keys starting at 0 to the non-OLE attachments, in collection order. OLE
        /// items are logged and skipped without using up a key, so with attachments pdf, OLE and
        /// png the keys are 0 for the pdf and 1 for the png. An exception stops the loop and
        /// returns whatever was collected so far.
        /// </summary>
        internal Dictionary<int, Attachment> getFilledAttachmentDictionary(Attachments attachments)
        {
            Dictionary<int, Attachment> attachmentDictionary = new Dictionary<int, Attachment>();
            try
            {
                int index = 0;
                foreach (Attachment att in attachments)
                {
                    if (att.Type != OlAttachmentType.olOLE)
                    {
                        attachmentDictionary.Add(index, att);
                        index++;
                    }
                    else
                    {
                        if (logging)
                        {
                            logger.Debug("Attachment skipped: olOLE type (" + att.DisplayName + ") cannot be added (usually inline image of rich text mail).");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (logging)
                {
                    logger.Error("Could not add attachment to list of attachments.");
                }
            }
            return attachmentDictionary;
        }

        /// <summary>
        /// Decides the initial check state of one attachment. Nothing is checked unless
        /// preselection is on. With both image and other-file preselection on, everything is
        /// checked without looking at the name.
        /// </summary>
        internal CheckState preselectAttachment(string attachmentFileName)
        {
            // Precheck Image attachment or all other attachments
            if (userProperties.isPreselectAttachments() && userProperties.isPreselectAttachmentsImages() && userProperties.isPreselectAttachmentsAllOther())
            {
                return CheckState.Checked;
            }
            else if (userProperties.isPreselectAttachments())
            {
                //// Check whether attachment image or all other attachments should be checked(preselected) on the formular
                bool isAttachmentImage = false;
                foreach (string format in imagesFormats)
                {
                    // The name is lower-cased before comparison, so "Scan.JPEG" counts as an
                    // image.
                    if (attachmentFileName.ToLower().EndsWith(format))
                    {
                        isAttachmentImage = true;
                    }
                }
                // The image and non-image categories are independent, so with only image
                // preselection on, "notes.pdf" stays unchecked.
                if (isAttachmentImage && userProperties.isPreselectAttachmentsImages())
                {
                    return CheckState.Checked;
                }
                else if (!isAttachmentImage && userProperties.isPreselectAttachmentsAllOther())
                {
                    return CheckState.Checked;
                }
            }
            return CheckState.Unchecked;
        }

        /// <summary>
        /// Uploads the whole mail to issueKey as a single file whose name and format come from
        /// getFileNameOfMailAttachment. The name is returned in every case, even when saving or
        /// uploading failed, so the caller can still write a reference. A stream that is null or
        /// has zero length is not uploaded.
        /// </summary>
        internal string AddMailAsAttachment(string issueKey, MailItem mailItem)
        {
            string outputFileName = getFileNameOfMailAttachment(mailItem);
            string outputFileExt = System.IO.Path.GetExtension(outputFileName);
            string targetpath = string.Empty;
            MemoryStream outputMemoryStream = null;

            targetpath = System.IO.Path.Combine(GetTempFolder(), outputFileName);
            // Extensions are tested with Contains in the order eml, msg, doc, rtf, html. So
            // ".docx" takes the Word branch, and any unmatched extension, ".mht" for example,
            // falls through to plain text.
            try
            {
                // save as EML (multipart/mixed without UUENCODE attachments)
                if (outputFileExt.Contains("eml"))
                {
                    // The EML form is built in memory from the MIME conversion, and no temp file
                    // is written for it.
                    var mailMessage = convertMailitemToMime(mailItem);
                    outputMemoryStream = new MemoryStream();
                    mailMessage.ToEMLStream(outputMemoryStream);
                    // Rewind so the upload reads from the start of what was just written.
                    outputMemoryStream.Position = 0;
                }
                else
                {

                    // save as MSG ("Outlook MAPI" email format)
                    if (outputFileExt.Contains("msg"))
                    {
                        // The other formats are written by Outlook itself to targetpath in the
                        // temp folder.
                        mailItem.SaveAs(targetpath, Microsoft.Office.Interop.Outlook.OlSaveAsType.olMSG);
                    }
                    // save as DOC ("Word" email format)
                    else if (outputFileExt.Contains("doc"))
                    {
                        mailItem.SaveAs(targetpath, Microsoft.Office.Interop.Outlook.OlSaveAsType.olDoc);
                    }
                    // save as RTF ("Outlook Rich Text Format" email format)
                    else if (outputFileExt.Contains("rtf"))
                    {
                        mailItem.SaveAs(targetpath, Microsoft.Office.Interop.Outlook.OlSaveAsType.olRTF);
                    }
                    // save as HTML ("HTML" email format)
                    else if (outputFileExt.Contains("html"))
                    {
                        mailItem.SaveAs(targetpath, Microsoft.Office.Interop.Outlook.OlSaveAsType.olHTML);
                    }
                    // save as TXT ("Text" email format)
                    else
                    {
                        mailItem.SaveAs(targetpath, Microsoft.Office.Interop.Outlook.OlSaveAsType.olTXT);
                    }
                    // The bytes are copied into memory so the upload does not depend on the file,
                    // which the finally block deletes.
                    byte[] bFile = System.IO.File.ReadAllBytes(targetpath);
                    outputMemoryStream = new MemoryStream(bFile);
                }

                if (outputMemoryStream != null && outputMemoryStream.Length > 0)
                {
                    var client = new JiraRestClient("jira");
                    List<KeyValuePair<string, MemoryStream>> attachmentList = new List<KeyValuePair<string, MemoryStream>>();
                    attachmentList.Add(new KeyValuePair<string, MemoryStream>(outputFileName, outputMemoryStream));
                    client.AddAttachment(issueKey, attachmentList);
                }
                return outputFileName;
            }
            catch (Exception e)
            {
                if (logging)
                {
                    logger.Error("Could not save attachment to " + targetpath + ". Error message: " + e.Message);
                }
                return outputFileName;
            }
            finally
            {
                // For the EML branch no file exists at targetpath, and deleteFile ignores the
                // missing path.
                if (!string.IsNullOrEmpty(targetpath))
                {
                    deleteFile(targetpath);
                }
            }
        }

        /// <summary>
        /// Builds the file name for the uploaded mail from two settings. The format setting
        /// defaults to "Outlook MAPI (.msg)", and the text inside its first pair of parentheses,
        /// here ".msg", becomes the extension. A setting without parentheses is appended whole.
        /// </summary>
        internal string getFileNameOfMailAttachment(MailItem mailItem)
        {
            string attachmentFileFormatString = string.Empty;
            if (string.IsNullOrEmpty(userProperties.getAddMailAsAttachmentMailFormat()))
            {
                attachmentFileFormatString = "Outlook MAPI (.msg)";
            }
            else
            {
                attachmentFileFormatString = userProperties.getAddMailAsAttachmentMailFormat();
            }
            string ext_pattern = @"\(([^\)]+)\)";
            Regex formatStringRegex = new Regex(ext_pattern, RegexOptions.IgnoreCase);
            Match formatStringMatch = formatStringRegex.Match(attachmentFileFormatString);
            // Example: "Plain text (.txt)" yields ".txt"; when there are several pairs of
            // parentheses, only the first is used.
            if (formatStringMatch.Success)
            {
                attachmentFileFormatString = formatStringMatch.Groups[1].Value;
            }
            string outputFileName = string.Empty;
            string dateFormat = "yyyy-MM-dd_HHmm"; // Remark to german users: We might not want to use the localized date format e.g. "23.04.2014" because of Jira users with an english default language receiving and expecting a date format as follows "2014-04-23"
            // An empty naming setting falls into the date-and-sender branch. Any value other than
            // the two placeholders uses the subject alone.
            if (string.IsNullOrEmpty(userProperties.getAddMailAsAttachmentFileName()) || userProperties.getAddMailAsAttachmentFileName().Equals("<date>_<sendersMail>"))
            {
                // The date pattern gives year, month and day joined by dashes, then an underscore,
                // then hours and minutes on the 24-hour clock.
                outputFileName = mailItem.ReceivedTime.ToString(dateFormat) + "_" + GetSendersMailAddressFromMailitem(mailItem) + attachmentFileFormatString;
                // The replacement runs over the whole name, so each "@" becomes "_AT_".
                outputFileName = outputFileName.Replace("@", "_AT_");
            }
            else if (userProperties.getAddMailAsAttachmentFileName().Equals("<date>_<subject>"))
            {
                outputFileName = mailItem.ReceivedTime.ToString(dateFormat) + "_" + getFilenameOfSubject(mailItem.Subject) + attachmentFileFormatString;
            }
            else
            {
                outputFileName = getFilenameOfSubject(mailItem.Subject) + attachmentFileFormatString;
            }
            return outputFileName;
        }

        /// <summary>
        /// Replaces every character that GetInvalidFileNameChars reports with '_' and cuts anything
        /// longer than MAX_FILENAME_LENGTH down to MAX_FILENAME_LENGTH - 1 characters before
        /// trimming. A 300-character subject becomes 239 characters, and trimming can shorten it
        /// further. "Re: A/B?" becomes "Re_ A_B_".
        /// </summary>
        private string getFilenameOfSubject(string subject)
        {
            foreach (char c in System.IO.Path.GetInvalidFileNameChars()) 
            { 
                subject = subject.Replace(c, '_'); 
            }
            // @see http://www.boost.org/doc/libs/1_44_0/libs/filesystem/doc/portability_guide.htm
            if (subject.Length > MAX_FILENAME_LENGTH)
            {
                subject = subject.Substring(0, MAX_FILENAME_LENGTH - 1);
            }
            return subject.Trim();
        }

        /// <summary>
        /// Sends the mail as raw EML text, together with jemhProfileId, through the client created
        /// with "jemh", and then shows a non-modal box describing the outcome. Any exception from
        /// the conversion, the transport or reading the response ends in a modal error box showing
        /// its message.
        /// </summary>
        public void forwardMailToJEMH(MailItem mail, string jemhProfileId)
        {
            MemoryStream memoryStreamMail = new MemoryStream();
            StreamReader streamReaderMail = new StreamReader(memoryStreamMail);
            try
            {
                var client = new JiraRestClient("jemh");
                //create MailMessage
                var mailMessage = convertMailitemToMime(mail);
                mailMessage.ToEMLStream(memoryStreamMail);
                // Rewind before reading; otherwise ReadToEnd would return an empty string, because
                // the write leaves the position at the end.
                memoryStreamMail.Position = 0;
                JEMHResponse jemhResponse = client.ForwardMailToJEMH(streamReaderMail.ReadToEnd(), jemhProfileId);
                O2JMessageBox msgbox = null;
                // Only the first issue of the first non-empty list is reported. Created wins over
                // updated, and updated over commented, and the link is the configured Jira URL
                // plus "/browse/" plus the key.
                if (jemhResponse.CreatedIssues.Count >= 1)
                {
                    msgbox = new O2JMessageBox(resMan.GetString("jemhIssueCreated"), resMan.GetString("issueCreated"), userProperties.getJiraUrl() + "/browse/" + jemhResponse.CreatedIssues.First().Key);
                }
                else if (jemhResponse.UpdatedIssues.Count >= 1)
                {
                    msgbox = new O2JMessageBox(resMan.GetString("jemhIssueUpdated"), resMan.GetString("issueUpdated"), userProperties.getJiraUrl() + "/browse/" + jemhResponse.UpdatedIssues.First().Key);
                }
                else if (jemhResponse.CommentedIssues.Count >= 1)
                {
                    msgbox = new O2JMessageBox(resMan.GetString("jemhIssueCommented"), resMan.GetString("issueCommented"), userProperties.getJiraUrl() + "/browse/" + jemhResponse.CommentedIssues.First().Key);
                }
                else
                {
                    string reason = "";
                    // When no issue was touched, the filter reason and every hint are each
                    // followed by a line break and shown under the localized no-issue text.
                    if (!String.IsNullOrEmpty(jemhResponse.FilterResult.Reason))
                    {
                        reason = jemhResponse.FilterResult.Reason + System.Environment.NewLine;
                    }
                    if (jemhResponse.Hints.Count > 0)
                    {
                        foreach (JEMHHint hints in jemhResponse.Hints)
                        {
                            reason += hints.HintText + System.Environment.NewLine;
                        }
                    }
                    msgbox = new O2JMessageBox(resMan.GetString("jemhNoIssueCreated") + System.Environment.NewLine + reason, resMan.GetString("information"));
                }
                if(null != msgbox) {
                    msgbox.Show();
                    // TopMost is set after Show, keeping the box above other windows.
                    msgbox.TopMost = true;
                }
            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show(e.Message, resMan.GetString("error"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
            finally
            {
                // Disposing the reader also disposes the same stream, and MemoryStream tolerates
                // being disposed twice.
                memoryStreamMail.Dispose();
                streamReaderMail.Dispose();
            }
        }

        /// <summary>
        /// Builds a System.Net.Mail.MailMessage from the Outlook item. It copies the subject or a
        /// placeholder, the To and CC recipients resolved to SMTP addresses, the sender as From
        /// when it contains '@', the item's headers, and each attachment. BCC and other recipient
        /// types are not copied. Attachment streams stay open because MailMessage reads them only
        /// when the message is written later, for example by ToEMLStream.
        /// </summary>
        public MailMessage convertMailitemToMime(MailItem mailItem)
        {
            MailMessage mimeMail = new MailMessage();
            // Only the plain-text Body is copied; HTML formatting is not carried into the MIME
            // message.
            mimeMail.Body = mailItem.Body;
            if (!String.IsNullOrEmpty(mailItem.Subject))
            {
                mimeMail.Subject = mailItem.Subject;
            }
            else
            {
                mimeMail.Subject = "<No mail subject set>";
            }
            Recipients recipients = mailItem.Recipients;
            foreach (Recipient recipient in recipients)
            {
                if (recipient.Type == (int)OlMailRecipientType.olTo || recipient.Type == (int)OlMailRecipientType.olCC)
                {
                    var addrEntry = recipient.AddressEntry;
                    if (addrEntry != null)
                    {
                        try
                        {
                            // GetSMTPAddressByMailAccountType releases the entry it receives in
                            // its own finally block.
                            string recipientMailAddress = GetSMTPAddressByMailAccountType(recipient.AddressEntry);
                            if (recipient.Type == (int)OlMailRecipientType.olTo)
                            {
                                mimeMail.To.Add(new MailAddress(recipientMailAddress));
                            }
                            else
                            {
                                mimeMail.CC.Add(new MailAddress(recipientMailAddress));
                            }
                        }
                        finally
                        {
                            Marshal.ReleaseComObject(addrEntry);
                        }
                    }
                }
            }
            // The Recipients collection wrapper is released once the loop is done with it.
            Marshal.ReleaseComObject(recipients);
            string senderMailAddress = GetSendersMailAddressFromMailitem(mailItem);
            // A sender without '@', such as an unresolved name or the empty string from a failed
            // lookup, would make MailAddress throw. In that case From is left unset and only a
            // debug line is written.
            if (!string.IsNullOrEmpty(senderMailAddress) && senderMailAddress.Contains("@"))
            {
                mimeMail.From = new MailAddress(senderMailAddress);
            }
            else
            {
                if (logging)
                {
                    logger.Debug("Could not retrieve a valid recipients mail address from MAPI mail while converting to MIME message: " + senderMailAddress);
                }
            }
            var coll = MailItemExtensions.HeaderCollection(mailItem);
            // SelectMany flattens the header collection into one pair per value, so a header that
            // occurs several times is added once for each of its values.
            var allValues = coll.AllKeys.SelectMany(coll.GetValues, (key, value) => new { key, value });
            foreach (var item in allValues)
            {
                // Content-Type and Content-Transfer-Encoding are left to MailMessage, which writes
                // them for the body and attachments it produces.
                if (!item.key.Equals("Content-Type") && !item.key.Equals("Content-Transfer-Encoding"))
                {
                    mimeMail.Headers.Add(item.key, item.value);
                }
            }
            if (mailItem.Attachments.Count > 0)
            {
                foreach (Attachment attachment in mailItem.Attachments)
                {
                    // SaveAsFile writes to a path, so each attachment's bytes are taken from a
                    // temp file that is deleted as soon as it has been read.
                    string targetpath = System.IO.Path.Combine(GetTempFolder(), attachment.FileName);
                    attachment.SaveAsFile(targetpath);
                    byte[] bFile = System.IO.File.ReadAllBytes(targetpath);
                    MemoryStream attachmentMemoryStream = new MemoryStream(bFile);

                    mimeMail.Attachments.Add(new System.Net.Mail.Attachment(attachmentMemoryStream, attachment.FileName, GetMimeType(attachment)));
                    // Each attachment wrapper is released inside the loop rather than after it.
                    Marshal.ReleaseComObject(attachment);
                    deleteFile(targetpath); 
                }
            }
            return mimeMail;
        }

        /// <summary>
        /// Gets the sender's SMTP address by creating a reply, whose To recipient stands for the
        /// original sender, and passing that recipient's address entry to
        /// GetSMTPAddressByMailAccountType. If the reply has several To recipients, the last one
        /// wins. Every exception is swallowed and the value held so far, initially empty, is
        /// returned, so callers test for emptiness or '@' instead of catching. The reply item is
        /// created but not sent or saved here.
        /// </summary>
        public string GetSendersMailAddressFromMailitem(MailItem mailItem)
        {
            string senderMailAddress = "";
            try
            {
                // Reply() builds a new item on each call, and getMailHeader and
                // convertMailitemToMime each trigger it separately.
                var reply = mailItem.Reply();
                Recipients recipients = reply.Recipients;
                foreach (Recipient recipient in recipients) 
                {
                    if (recipient.Type == (int)OlMailRecipientType.olTo) 
                    {
                            senderMailAddress = GetSMTPAddressByMailAccountType(recipient.AddressEntry);
                    }
                }
                // Only the Recipients collection is released here; the reply item itself is not
                // released.
                Marshal.ReleaseComObject(recipients);
            }
            catch (Exception ex)
            {
            }
            return senderMailAddress;
        }

        /// <summary>
        /// Chooses the lookup by address entry type. "EX" entries go through GetExchangeUser on
        /// hosts of major version 14 or higher and through raw MAPI below that. "ZARAFA" entries
        /// read the property with the same tag as MAPI.PR_SMTP_ADDRESS, and any other type returns
        /// entry.Address unchanged. The entry is released in finally, so the caller must not use it
        /// afterwards; exceptions are not caught here.
        /// </summary>
        private string GetSMTPAddressByMailAccountType(AddressEntry entry)
        {
            string exchangeAddress = string.Empty;
            try
            {
                // Type is compared with the exact, case-sensitive strings "EX" and "ZARAFA".
                if (entry.Type == "EX") //Exchange Environment or Outlook.com Account
                {
                    if (ADXAddinModule.CurrentInstance.HostMajorVersion >= 14) //Outlook 2010 or higher
                    {
                        exchangeAddress = GetSMTPAddressViaOutlookObjectModel(entry);
                    }
                    else //Outlook 2007
                    {
                        exchangeAddress = GetSMTPAddress(entry.Address);
                    }
                }
                else if (entry.Type == "ZARAFA") //Zarafa Environment 
                {
                    Microsoft.Office.Interop.Outlook.PropertyAccessor pa = entry.PropertyAccessor;
                    exchangeAddress = pa.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x39FE001E").ToString();
                }
                else 
                {
                    // For SMTP and other address types, Address already holds a usable address.
                    exchangeAddress = entry.Address;
                }

                return exchangeAddress;
            }
            finally
            {
                Marshal.ReleaseComObject(entry);
            }
        }

        //Nutzbar für Exchange Server mit Outlook ab 2010
        private string GetSMTPAddressViaOutlookObjectModel(AddressEntry entry) 
        {
            //For objects to be accessed late-bound via the Run-Time Callable Wrapper (RCW), the values obtained by the 
            //Type.InvokeMember method and properties have to be assigned to variables of type object, not to variables 
            //with a strong type (such as String). Visual Basic by default allows late binding.

            if (entry != null)
            {
                // GetExchangeUser returns null when the entry is not an Exchange user, which leads
                // to an empty string. Otherwise PrimarySmtpAddress is read late-bound, and the
                // user wrapper is released whether or not that read succeeds.
                var exchangeUser = entry.GetType().InvokeMember("GetExchangeUser", System.Reflection.BindingFlags.InvokeMethod, null, entry, new object[] { });
                if (exchangeUser != null)
                {
                    try
                    {
                        return exchangeUser.GetType().InvokeMember("PrimarySmtpAddress", System.Reflection.BindingFlags.GetProperty, null, exchangeUser, new object[] { }).ToString();
                    }
                    finally
                    {
                        Marshal.ReleaseComObject(exchangeUser);
                    }
                }
            }

            return String.Empty;
        }

        /// <summary>
        /// Resolves an Exchange address to an SMTP address with Extended MAPI. It builds an ADRLIST
        /// in unmanaged memory holding one entry with one PR_DISPLAY_NAME property set to the
        /// address, and lets IAddrBook.ResolveName resolve it. It then opens the resolved entry
        /// through its PR_ENTRYID and scans PR_EMS_AB_PROXY_ADDRESSES for a value starting with
        /// "SMTP:". All offsets assume 4-byte pointers. The result is an empty string when no
        /// address book opens or resolution fails.
        /// </summary>
        private string GetSMTPAddress(string exchangeAddress)
        {
            var smtp = string.Empty;
            var addrBook = GetAddrBook();
            if (addrBook != null)
            {
                try
                {
                    var addr = IntPtr.Zero;
                    // lpEntries holds one 16-byte SPropValue: the tag at offset 0, padding at 4,
                    // and the value at 8, which here is the pointer to the ANSI address string.
                    var lpEntries = Marshal.AllocHGlobal(16);
                    var lpAdrList = Marshal.AllocHGlobal(16);
                    Marshal.WriteInt32(lpEntries, unchecked((int)MAPI.PR_DISPLAY_NAME));
                    Marshal.WriteInt32(new System.IntPtr(lpEntries.ToInt32() + 4), 0);
                    addr = Marshal.StringToHGlobalAnsi(exchangeAddress);
                    Marshal.WriteInt64(new System.IntPtr(lpEntries.ToInt32() + 8), addr.ToInt32());
                    // lpAdrList holds an ADRLIST with cEntries = 1 at offset 0, followed by one
                    // ADRENTRY: a reserved word at 4, cValues = 1 at 8, and the pointer to
                    // lpEntries at 12.
                    Marshal.WriteInt32(lpAdrList, 1);
                    Marshal.WriteInt32(new System.IntPtr(lpAdrList.ToInt32() + 4), 0);
                    Marshal.WriteInt32(new System.IntPtr(lpAdrList.ToInt32() + 8), 1);
                    Marshal.WriteInt32(new System.IntPtr(lpAdrList.ToInt32() + 12), lpEntries.ToInt32());

                    try
                    {
                        // MAPI_DIALOG lets MAPI ask the user when a name is ambiguous, and
                        // ulUIParam 0 gives that dialog no parent window. On success, the entry's
                        // property array is replaced by the resolved properties.
                        int hr = addrBook.ResolveName(0, MAPI.MAPI_DIALOG, null, lpAdrList);
                        if (hr == MAPI.S_OK)
                        {
                            // cValues and the array pointer are read back from offsets 8 and 12
                            // because ResolveName has rewritten them.
                            int cValues = Marshal.ReadInt32(new System.IntPtr(lpAdrList.ToInt32() + 8));
                            IntPtr lpPropVal = new System.IntPtr(Marshal.ReadInt32(new System.IntPtr(lpAdrList.ToInt32() + 12)));
                            for (int i = 0; i < cValues; i++)
                            {
                                // Each SPropValue is 16 bytes, so element i sits at 16 * i from
                                // the start of the array.
                                SPropValue adrlist = (SPropValue)Marshal.PtrToStructure(new System.IntPtr(lpPropVal.ToInt32() + (16 * i)), typeof(SPropValue));
                                if (adrlist.ulPropTag == MAPI.PR_ENTRYID)
                                {
                                    IntPtr peMapiProp = IntPtr.Zero;
                                    IntPtr ppMapiProp = IntPtr.Zero;
                                    uint ulObjType = 0;
                                    // For a binary property, the 8-byte value holds the byte count
                                    // in its low 32 bits and the pointer to the bytes in its high
                                    // 32 bits. These are the two arguments OpenEntry takes.
                                    uint entryIDValue = (uint)(adrlist.Value & 0xFFFFFFFF);
                                    IntPtr EntryID = new System.IntPtr((int)(adrlist.Value >> 32));
                                    if (addrBook.OpenEntry(entryIDValue, EntryID, IntPtr.Zero, 0, out ulObjType, out peMapiProp) == MAPI.S_OK)
                                    {
                                        try
                                        {
                                            // The proxy property is multi-valued: its count sits
                                            // in the low half of Value, and a pointer to an array
                                            // of 4-byte string pointers sits in the high half.
                                            if (MAPI.HrGetOneProp(peMapiProp, MAPI.PR_EMS_AB_PROXY_ADDRESSES, out ppMapiProp) == MAPI.S_OK)
                                            {
                                                IntPtr ppS = IntPtr.Zero;
                                                SPropValue PreportValue = (SPropValue)Marshal.PtrToStructure(ppMapiProp, typeof(SPropValue));
                                                int ulCount = (int)(PreportValue.Value & 0xFFFFFFFF);
                                                IntPtr lpszA = new System.IntPtr((int)(PreportValue.Value >> 32));

                                                for (int j = 0; j < ulCount; j++)
                                                {
                                                    ppS = new System.IntPtr(Marshal.ReadInt32(new System.IntPtr(lpszA.ToInt32() + (4 * j))));
                                                    smtp = Marshal.PtrToStringAnsi(ppS);
                                                    // IndexOf is case-sensitive here, so only values
                                                    // with the upper-case "SMTP:" prefix match. The
                                                    // first one found is kept with its five-character
                                                    // prefix cut off.
                                                    if (smtp.IndexOf("SMTP:") == 0)
                                                    {
                                                        smtp = smtp.Substring(5, smtp.Length - 5);
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                        finally
                                        {
                                            if (ppMapiProp != IntPtr.Zero)
                                            {
                                                Marshal.Release(ppMapiProp);
                                            }

                                            if (peMapiProp != IntPtr.Zero)
                                            {
                                                Marshal.Release(peMapiProp);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    finally
                    {
                        // The three unmanaged blocks are freed after each resolve attempt, whether
                        // it succeeded or not.
                        Marshal.FreeHGlobal(addr);
                        Marshal.FreeHGlobal(lpEntries);
                        Marshal.FreeHGlobal(lpAdrList);
                    }
                }
                finally
                {
                    // The address book wrapper from GetAddrBook is released on every path through
                    // the outer try.
                    Marshal.ReleaseComObject(addrBook);
                }
            }
            return smtp;
        }

        /// <summary>
        /// Initializes MAPI and logs on, first by sharing an existing session and, if that yields
        /// none, by starting a new session on the default profile. It then opens the address book
        /// without dialogs. Each raw pointer is wrapped into a runtime-callable wrapper and
        /// released right away, so only the returned IAddrBook keeps the book alive, and the caller
        /// must release it. Returns null when no session or book is obtained, and throws
        /// ApplicationException when MAPIInitialize fails.
        /// </summary>
        private IAddrBook GetAddrBook()
        {
            if (MAPI.MAPIInitialize(IntPtr.Zero) == MAPI.S_OK)
            {
                var session = IntPtr.Zero;
                // The logon's return code is not used; only whether session was set decides
                // whether the second logon is tried.
                MAPI.MAPILogonEx(0, null, null, MAPI.MAPI_EXTENDED | MAPI.MAPI_ALLOW_OTHERS, out session);
                if (session == IntPtr.Zero)
                {
                    MAPI.MAPILogonEx(0, null, null, MAPI.MAPI_USE_DEFAULT | MAPI.MAPI_EXTENDED | MAPI.MAPI_NEW_SESSION, out session);
                }
                if (session != IntPtr.Zero)
                {
                    try
                    {
                        object obj = Marshal.GetObjectForIUnknown(session);
                        if (obj != null)
                        {
                            try
                            {
                                IMAPISession MAPISession = obj as IMAPISession;
                                if (MAPISession != null)
                                {
                                    var pAdrBook = IntPtr.Zero;
                                    // The return code is not used; a zero pAdrBook is what signals
                                    // failure.
                                    MAPISession.OpenAddressBook(0, IntPtr.Zero, MAPI.AB_NO_DIALOG, out pAdrBook);
                                    if (pAdrBook != IntPtr.Zero)
                                    {
                                        try
                                        {
                                            var obj2 = Marshal.GetObjectForIUnknown(pAdrBook);
                                            if (obj2 != null)
                                            {
                                                // Returned from inside the try blocks, so the
                                                // finally blocks still release the raw book pointer,
                                                // the session wrapper and the session pointer. The
                                                // returned wrapper holds its own reference to the
                                                // book.
                                                return obj2 as IAddrBook;
                                            }
                                        }
                                        finally
                                        {
                                            Marshal.Release(pAdrBook);
                                        }
                                    }
                                }
                            }
                            finally
                            {
                                Marshal.ReleaseComObject(obj);
                            }
                        }
                    }
                    finally
                    {
                        Marshal.Release(session);
                    }
                }
            }
            else
            {
                throw new ApplicationException("MAPI can not be initialized.");
            }

            return null;
        }

        /// <summary>
        /// Reads one string property from a MAPI-backed COM object. It takes the object's IUnknown,
        /// queries IMAPIProp by its IID, calls HrGetOneProp, and reads the value as the address of
        /// an ANSI string, so it suits only tags of type PT_STRING8. Returns an empty string for a
        /// null object, an object without IMAPIProp, or a missing property. The property buffer and
        /// both interface pointers are released in finally.
        /// </summary>
        private string GetMAPIProp(object oMAPIObject, uint uiPropertyTag)
        {
            //Parameters check
            if (oMAPIObject == null)
            {
                return "";
            }

            string sReturn = "";
            IntPtr pProp = IntPtr.Zero;
            IntPtr myIUnknown = IntPtr.Zero;
            IntPtr pMapiProp = IntPtr.Zero;

            try
            {
                MAPI.MAPIInitialize(IntPtr.Zero);

                myIUnknown = Marshal.GetIUnknownForObject(oMAPIObject);

                Guid iidMapiProp = new Guid(MAPI.IID_IMAPIProp);
                // A nonzero HRESULT means the object does not expose IMAPIProp, and the method
                // returns empty without calling into MAPI.
                if (Marshal.QueryInterface(myIUnknown, ref iidMapiProp, out pMapiProp) != 0)
                {
                    return "";
                }

                try
                {
                    MAPI.HrGetOneProp(pMapiProp, uiPropertyTag, out pProp);
                    if (pProp == IntPtr.Zero)
                    {
                        return "";
                    }

                    SPropValue sProp = (SPropValue)Marshal.PtrToStructure((pProp), typeof(SPropValue));
                    // Value is taken as the address of the ANSI string that MAPI allocated
                    // together with the property block.
                    sReturn = Marshal.PtrToStringAnsi(new IntPtr(sProp.Value));
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            finally
            {
                if (pProp != IntPtr.Zero)
                {
                    // The property block comes from MAPI's allocator, so it is returned through
                    // MAPIFreeBuffer.
                    MAPI.MAPIFreeBuffer(pProp);
                }

                if (pMapiProp != IntPtr.Zero)
                {
                    Marshal.Release(pMapiProp);
                }

                if (myIUnknown != IntPtr.Zero)
                {
                    Marshal.Release(myIUnknown);
                }
            }
            return sReturn;
        }

        /*
        MAPI helper methods
        */

        #region Mapi

        internal class MAPI
        {
            /// <summary>
            /// Constants and MAPI32 entry points used by the raw MAPI code above. S_OK is the
            /// success HRESULT that the PreserveSig methods return.
            /// </summary>
            public const int S_OK = 0;
            /// <summary>
            /// MV_FLAG marks a multi-valued type: PT_MV_TSTRING is 0x1000 | 30, which is 0x101E.
            /// </summary>
            public const uint MV_FLAG = 0x1000;
            /// <summary>
            /// Property types. A property tag holds the property id in its high 16 bits and one of
            /// these types in its low 16 bits.
            /// </summary>
            public const uint PT_UNSPECIFIED = 0;
            public const uint PT_NULL = 1;
            public const uint PT_I2 = 2;
            public const uint PT_LONG = 3;
            public const uint PT_R4 = 4;
            public const uint PT_DOUBLE = 5;
            public const uint PT_CURRENCY = 6;
            public const uint PT_APPTIME = 7;
            public const uint PT_ERROR = 10;
            public const uint PT_BOOLEAN = 11;
            public const uint PT_OBJECT = 13;
            public const uint PT_I8 = 20;
            /// <summary>
            /// PT_STRING8 is 30, or 0x1E, the low word of the ANSI tags below such as 0x3001001E;
            /// PT_UNICODE is 31, or 0x1F, the ending of the _W variants.
            /// </summary>
            public const uint PT_STRING8 = 30;
            public const uint PT_UNICODE = 31;
            public const uint PT_SYSTIME = 64;
            public const uint PT_CLSID = 72;
            /// <summary>
            /// PT_BINARY is 258, or 0x102, the low word of PR_ENTRYID.
            /// </summary>
            public const uint PT_BINARY = 258;
            public const uint PT_MV_TSTRING = MV_FLAG | PT_STRING8;
            public const uint PR_SENDER_ADDRTYPE = 0x0C1E001E;
            public const uint PR_SENDER_EMAIL_ADDRESS = 0x0C1F001E;
            public const uint PR_SENDER_NAME = 0x0C1A001E;
            public const uint PR_ADDRTYPE = 0x3002001E;
            public const uint PR_ADDRTYPE_W = 0x3002001F;
            public const uint PR_EMAIL_ADDRESS = 0x3003001E;
            public const uint PR_EMAIL_ADDRESS_W = 0x3003001F;
            /// <summary>
            /// GetSMTPAddress fills this property with the address to resolve.
            /// </summary>
            public const uint PR_DISPLAY_NAME = 0x3001001E;
            public const uint PR_DISPLAY_NAME_W = 0x3001001F;
            /// <summary>
            /// A binary property; GetSMTPAddress looks for it among the resolved properties to open
            /// the entry.
            /// </summary>
            public const uint PR_ENTRYID = 0x0FFF0102;
            /// <summary>
            /// Its low word 0x101E equals PT_MV_TSTRING, so the value is an array of ANSI strings.
            /// </summary>
            public const uint PR_EMS_AB_PROXY_ADDRESSES = 0x800F101E;
            /// <summary>
            /// Same tag that the ZARAFA branch of GetSMTPAddressByMailAccountType reads through its
            /// schema name.
            /// </summary>
            public const uint PR_SMTP_ADDRESS = 0x39FE001E;
            public const uint PR_SMTP_ADDRESS_W = 0x39FE001F;
            /// <summary>
            /// Logon flags. GetAddrBook combines MAPI_EXTENDED with MAPI_ALLOW_OTHERS first, and
            /// with MAPI_USE_DEFAULT and MAPI_NEW_SESSION for the fallback.
            /// </summary>
            public const uint MAPI_NEW_SESSION = 0x00000002;
            public const uint MAPI_FORCE_DOWNLOAD = 0x00001000;
            public const uint MAPI_LOGON_UI = 0x00000001;
            public const uint MAPI_ALLOW_OTHERS = 0x00000008;
            public const uint MAPI_EXPLICIT_PROFILE = 0x00000010;
            public const uint MAPI_EXTENDED = 0x00000020;
            public const uint MAPI_SERVICE_UI_ALWAYS = 0x00002000;
            public const uint MAPI_NO_MAIL = 0x00008000;
            public const uint MAPI_USE_DEFAULT = 0x00000040;
            /// <summary>
            /// AB_NO_DIALOG is passed to OpenAddressBook and MAPI_DIALOG to ResolveName.
            /// </summary>
            public const uint AB_NO_DIALOG = 0x00000001;
            public const uint MAPI_DIALOG = 0x00000008;
            /// <summary>
            /// Interface id that GetMAPIProp passes to QueryInterface.
            /// </summary>
            public const string IID_IMAPIProp = "00020303-0000-0000-C000-000000000046";

            [DllImport("MAPI32.DLL", EntryPoint = "HrGetOneProp@12", CharSet = CharSet.Ansi)]
            public static extern int HrGetOneProp(IntPtr pmp, uint ulPropTag, out IntPtr ppProp);

            /// <summary>
            /// Frees buffers that MAPI allocated, such as the property block returned by
            /// HrGetOneProp.
            /// </summary>
            [DllImport("MAPI32.DLL", EntryPoint = "MAPIFreeBuffer@4", CharSet = CharSet.Ansi)]
            public static extern void MAPIFreeBuffer(IntPtr lpBuffer);

            /// <summary>
            /// Passing IntPtr.Zero requests default initialization options.
            /// </summary>
            [DllImport("MAPI32.DLL", EntryPoint = "MAPIInitialize@4", CharSet = CharSet.Ansi)]
            public static extern int MAPIInitialize(IntPtr lpMapiInit);

            [DllImport("MAPI32.DLL", EntryPoint = "MAPILogonEx@20", CharSet = CharSet.Ansi)]
            public static extern int MAPILogonEx(
                uint ulUIParam,
                [MarshalAs(UnmanagedType.LPWStr)] 
                string lpszProfileName,
                [MarshalAs(UnmanagedType.LPWStr)] 
                string lpszPassword,
                uint flFlags,
                out IntPtr lppSession
                );
        }
        #endregion

        #region ComInterfaces

        /// <summary>
        /// Declared as IUnknown-based with its methods in native vtable order: the IMAPIProp
        /// methods from GetLastError to GetIDsFromNames come first, then the address book methods.
        /// Calls bind by slot position, so reordering or removing any method would call the wrong
        /// native function. PreserveSig keeps each HRESULT as the int return value instead of
        /// turning failures into exceptions, which is why callers compare the result with S_OK.
        /// </summary>
        [ComImport(), ComVisibleAttribute(false)]
        [Guid("00020309-0000-0000-C000-000000000046")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IAddrBook
        {
            [PreserveSig]
            int GetLastError(
                [In, MarshalAs(UnmanagedType.Error)] int hResult,
                [In, MarshalAs(UnmanagedType.U4)] uint ulFlags,
                [Out] out IntPtr lppMAPIError);
            [PreserveSig]
            int SaveChanges(
                [In, MarshalAs(UnmanagedType.U4)] uint ulFlags
                );
            [PreserveSig]
            int GetProps(
                [In] IntPtr lpPropTagArray,
                [In, MarshalAs(UnmanagedType.U4)] uint ulFlags,
                [Out, MarshalAs(UnmanagedType.U4)] out uint lpcValues,
                [Out] out IntPtr lppPropArray
                );
            [PreserveSig]
            int GetPropList(
                [In, MarshalAs(UnmanagedType.U4)] uint ulFlags,
                [Out] out IntPtr lppPropTagArray
                );
            [PreserveSig]
            int OpenProperty(
                [In, MarshalAs(UnmanagedType.U4)] uint ulPropTag,
                [In] ref Guid lpiid,
                [In, MarshalAs(UnmanagedType.U4)] uint ulInterfaceOptions,
                [In, MarshalAs(UnmanagedType.U4)] uint ulFlags,
                [Out] out IntPtr lppUnk
                );
            [PreserveSig]
            int SetProps(
                [In, MarshalAs(UnmanagedType.U4)] uint cValues,
                [In] IntPtr lpPropArray,
                [Out] out IntPtr lppProblems
                );
            [PreserveSig]
            int DeleteProps(
                [In] IntPtr lpPropTagArray,
                [Out] out IntPtr lppProblems
                );
            [PreserveSig]
            int CopyTo(
                [In, MarshalAs(UnmanagedType.U4)] uint ciidExclude,
                [In] ref Guid rgiidExclude,
                [In] IntPtr lpExcludeProps,
                [In, MarshalAs(UnmanagedType.U4)] uint ulUIParam,
                [In] IntPtr lpProgress,
                [In] ref Guid lpInterface,
                [In] IntPtr lpDestObj,
                [In, MarshalAs(UnmanagedType.U4)] uint ulFlags,
                [Out] out IntPtr lppProblems
                );
            [PreserveSig]
            int CopyProps(
                [In] IntPtr lpIncludeProps,
                [In, MarshalAs(UnmanagedType.U4)] uint ulUIParam,
                [In] IntPtr lpProgress,
                [In] ref Guid lpInterface,
                [In] IntPtr lpDestObj,
                [In, MarshalAs(UnmanagedType.U4)] uint ulFlags,
                [Out] out IntPtr lppProblems
                );
            [PreserveSig]
            int GetNamesFromIDs(
                [Out] out IntPtr lppPropTags,
                [In] ref Guid lpPropSetGuid,
                [In, MarshalAs(UnmanagedType.U4)] uint ulFlags,
                [Out, MarshalAs(UnmanagedType.U4)] out uint lpcPropNames,
                [Out] out IntPtr lpppPropNames
                );
            [PreserveSig]
            int GetIDsFromNames(
                [In, MarshalAs(UnmanagedType.U4)]uint cPropNames,
                [In, Out] ref IntPtr lppPropNames,
                [In, MarshalAs(UnmanagedType.U4)]uint ulFlags,
                [Out] out IntPtr lppPropTags
                );
            /// <summary>
            /// GetSMTPAddress passes the count and pointer taken from PR_ENTRYID, with a zero
            /// lpInterface to request the entry's standard interface.
            /// </summary>
            [PreserveSig]
            int OpenEntry(
                [In, MarshalAs(UnmanagedType.U4)] uint cbEntryID,
                [In] IntPtr lpEntryID,
                [In] IntPtr lpInterface,
                [In, MarshalAs(UnmanagedType.U4)] uint ulFlags,
                [Out, MarshalAs(UnmanagedType.U4)] out uint lpulObjType,
                [Out] out IntPtr lppUnk
                );
            [PreserveSig]
            int CompareEntryIDs(
                [In, MarshalAs(UnmanagedType.U4)] uint cbEntryID1,
                [In] IntPtr lpEntryID1,
                [In, MarshalAs(UnmanagedType.U4)] uint cbEntryID2,
                [In] IntPtr lpEntryID2,
                [In, MarshalAs(UnmanagedType.U4)] uint ulFlags,
                [Out, MarshalAs(UnmanagedType.U4)] out uint lpulResult
                );
            [PreserveSig]
            int Advise(
                [In, MarshalAs(UnmanagedType.U4)] uint cbEntryID,
                [In] IntPtr lpEntryID,
                [In, MarshalAs(UnmanagedType.U4)] uint ulEventMask,
                [In] IntPtr lpAdviseSink,
                [Out, MarshalAs(UnmanagedType.U4)] out uint lpulConnection
                );
            [PreserveSig]
            int Unadvise(
                [In, MarshalAs(UnmanagedType.U4)] uint ulConnection
                );
            [PreserveSig]
            int CreateOneOff(
                [In, MarshalAs(UnmanagedType.LPWStr)] string lpszName,
                [In, MarshalAs(UnmanagedType.LPWStr)] string lpszAdrType,
                [In, MarshalAs(UnmanagedType.LPWStr)] string lpszAddress,
                [In, MarshalAs(UnmanagedType.U4)] uint ulFlags,
                [Out, MarshalAs(UnmanagedType.U4)] out uint lpcbEntryID,
                [Out] out IntPtr lppEntryID
                );
            [PreserveSig]
            int NewEntry(
                [In, MarshalAs(UnmanagedType.U4)] uint ulUIParam,
                [In, MarshalAs(UnmanagedType.U4)] uint ulFlags,
                [In, MarshalAs(UnmanagedType.U4)] uint cbEIDContainer,
                [In] IntPtr lpEIDContainer,
                [In, MarshalAs(UnmanagedType.U4)] uint cbEIDNewEntryTpl,
                [In] IntPtr lpEIDNewEntryTpl,
                [Out, MarshalAs(UnmanagedType.U4)] out uint lpcbEIDNewEntry,
                [Out] out IntPtr lppEIDNewEntry
                );
            /// <summary>
            /// lpAdrList is a raw pointer because MAPI reads and rewrites the ADRLIST in place.
            /// </summary>
            [PreserveSig]
            int ResolveName(
                [In, MarshalAs(UnmanagedType.U4)] uint ulUIParam,
                [In, MarshalAs(UnmanagedType.U4)] uint ulFlags,
                [In, MarshalAs(UnmanagedType.LPWStr)] string lpszNewEntryTitle,
                [In] IntPtr lpAdrList
                );

            [PreserveSig]
            int Address(
                [In, Out, MarshalAs(UnmanagedType.U4)] ref uint lpulUIParam,
                [In] IntPtr lpAdrParms,
                [Out] out IntPtr lppAdrList
                );

            [PreserveSig]
            int Details(
                [In, Out, MarshalAs(UnmanagedType.U4)] ref uint lpulUIParam,
                [In] IntPtr lpfnDismiss,
                [In] IntPtr lpvDismissContext,
                [In, MarshalAs(UnmanagedType.U4)] uint cbEntryID,
                [In] IntPtr lpEntryID,
                [In] IntPtr lpfButtonCallback,
                [In] IntPtr lpvButtonContext,
                [In, MarshalAs(UnmanagedType.LPWStr)] string lpszButtonText,
                [In, MarshalAs(UnmanagedType.U4)] uint ulFlags
                );

            [PreserveSig]
            int RecipOptions(
                [In, MarshalAs(UnmanagedType.U4)] uint ulUIParam,
                [In, MarshalAs(UnmanagedType.U4)] uint ulFlags,
                [In] IntPtr lpRecip
                );

            [PreserveSig]
            int QueryDefaultRecipOpt(
                [In, MarshalAs(UnmanagedType.LPWStr)] string lpszAdrType,
                [In, MarshalAs(UnmanagedType.U4)] uint ulFlags,
                [Out, MarshalAs(UnmanagedType.U4)] out uint lpcValues,
                [Out] out IntPtr lppOptions
                );

            [PreserveSig]
            int GetPAB(
                [Out, MarshalAs(UnmanagedType.U4)] out uint lpcbEntryID,
                [Out] out IntPtr lppEntryID
                );

            [PreserveSig]
            int SetPAB(
                [In, MarshalAs(UnmanagedType.U4)] uint cbEntryID,
                [In] IntPtr lpEntryID
                );

            [PreserveSig]
            int GetDefaultDir(
                [Out, MarshalAs(UnmanagedType.U4)] out uint lpcbEntryID,
                [Out] out IntPtr lppEntryID
                );

            [PreserveSig]
            int SetDefaultDir(
                [In, MarshalAs(UnmanagedType.U4)] uint cbEntryID,
                [In] IntPtr lpEntryID
                );

            [PreserveSig]
            int GetSearchPath(
                [In, MarshalAs(UnmanagedType.U4)] uint ulFlags,
                [Out] out IntPtr lppSearchPath
                );

            [PreserveSig]
            int SetSearchPath(
                [In, MarshalAs(UnmanagedType.U4)] uint ulFlags,
                [In] IntPtr lpSearchPath
                );

            [PreserveSig]
            int PrepareRecips(
                [In, MarshalAs(UnmanagedType.U4)] uint ulFlags,
                [In] IntPtr lpSPropTagArray,
                [In, Out] IntPtr lpRecipList
                );
        }

        /// <summary>
        /// Follows the same rules as IAddrBook: slot order mirrors the native vtable. GetAddrBook
        /// calls only OpenAddressBook, but every earlier method must stay declared so that slot
        /// stays correct.
        /// </summary>
        [ComImport(), ComVisibleAttribute(false)]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        [Guid("00020300-0000-0000-C000-000000000046")]
        public interface IMAPISession
        {
            [PreserveSig]
            int GetLastError(
                [In, MarshalAs(UnmanagedType.Error)] int hResult,
                [In, MarshalAs(UnmanagedType.U4)] uint ulFlags,
                [Out] out IntPtr lppMAPIError);

            [PreserveSig]
            int GetMsgStoresTable(
                [In, MarshalAs(UnmanagedType.U4)] uint ulFlags,
                [Out] out IntPtr lppTable
                );
            [PreserveSig]
            int OpenMsgStore(
                [In, MarshalAs(UnmanagedType.U4)] uint ulUIParam,
                [In, MarshalAs(UnmanagedType.U4)] uint cbEntryID,
                [In] IntPtr lpEntryID,
                [In] ref Guid lpInterface,
                [In, MarshalAs(UnmanagedType.U4)] uint ulFlags,
                [Out] out IntPtr lppMDB
                );
            /// <summary>
            /// GetAddrBook passes IntPtr.Zero for lpInterface and AB_NO_DIALOG for the flags, and
            /// receives a raw IUnknown pointer that it wraps itself.
            /// </summary>
            [PreserveSig]
            int OpenAddressBook(
                [In, MarshalAs(UnmanagedType.U4)] uint ulUIParam,
                [In] IntPtr lpInterface,
                [In, MarshalAs(UnmanagedType.U4)] uint ulFlags,
                [Out] out IntPtr lppAdrBook
                );
            [PreserveSig]
            int OpenProfileSection(
                [In] ref Guid lpUID,
                [In] ref Guid lpInterface,
                [In, MarshalAs(UnmanagedType.U4)] uint ulFlags,
                [Out] out IntPtr lppProfSect
                );
            [PreserveSig]
            int GetStatusTable(
                [In, MarshalAs(UnmanagedType.U4)] uint ulFlags,
                [Out] out IntPtr lppTable
                );

            [PreserveSig]
            int OpenEntry(
                [In, MarshalAs(UnmanagedType.U4)] uint cbEntryID,
                [In] IntPtr lpEntryID,
                [In] ref Guid lpInterface,
                [In, MarshalAs(UnmanagedType.U4)] uint ulFlags,
                [Out, MarshalAs(UnmanagedType.U4)] out uint lpulObjType,
                [Out] out IntPtr lppUnk
                );
            [PreserveSig]
            int CompareEntryIDs(
                [In, MarshalAs(UnmanagedType.U4)] uint cbEntryID1,
                [In] IntPtr lpEntryID1,
                [In, MarshalAs(UnmanagedType.U4)] uint cbEntryID2,
                [In] IntPtr lpEntryID2,
                [In, MarshalAs(UnmanagedType.U4)] uint ulFlags,
                [Out, MarshalAs(UnmanagedType.U4)] out uint lpulResult
                );
            [PreserveSig]
            int Advise(
                [In, MarshalAs(UnmanagedType.U4)] uint cbEntryID,
                [In] IntPtr lpEntryID,
                [In, MarshalAs(UnmanagedType.U4)] uint ulEventMask,
                [In] IntPtr lpAdviseSink,
                [Out, MarshalAs(UnmanagedType.U4)] out uint lpulConnection
                );
            [PreserveSig]
            int Unadvise(
                [In, MarshalAs(UnmanagedType.U4)] uint ulConnection
                );
            [PreserveSig]
            int MessageOptions(
                [In, MarshalAs(UnmanagedType.U4)] uint ulUIParam,
                [In, MarshalAs(UnmanagedType.U4)] uint ulFlags,
                [In, MarshalAs(UnmanagedType.LPWStr)] string lpszAdrType,
                [In] IntPtr lpMessage
                );
            [PreserveSig]
            int QueryDefaultMessageOpt(
                [In, MarshalAs(UnmanagedType.LPWStr)] string lpszAdrType,
                [In, MarshalAs(UnmanagedType.U4)] uint ulFlags,
                [Out, MarshalAs(UnmanagedType.U4)] out uint lpcValues,
                [Out] out IntPtr lppOptions
                );
            [PreserveSig]
            int EnumAdrTypes(
                [In, MarshalAs(UnmanagedType.U4)] uint ulFlags,
                [Out, MarshalAs(UnmanagedType.U4)] out uint lpcAdrTypes,
                [Out] out IntPtr lpppszAdrTypes
                );
            [PreserveSig]
            int QueryIdentity(
                [Out, MarshalAs(UnmanagedType.U4)] out uint lpcbEntryID,
                [Out] out IntPtr lppEntryID
                );
            [PreserveSig]
            int Logoff(
                [In, MarshalAs(UnmanagedType.U4)] uint ulUIParam,
                [In, MarshalAs(UnmanagedType.U4)] uint ulFlags,
                [In, MarshalAs(UnmanagedType.U4)] uint ulReserved
                );
            [PreserveSig]
            int SetDefaultStore(
                [In, MarshalAs(UnmanagedType.U4)] uint ulFlags,
                [In, MarshalAs(UnmanagedType.U4)] uint cbEntryID,
                [In] IntPtr lpEntryID
                );

            [PreserveSig]
            int AdminServices(
                [In, MarshalAs(UnmanagedType.U4)] uint ulFlags,
                [Out] out IntPtr lppServiceAdmin
                );
            [PreserveSig]
            int ShowForm(
                [In, MarshalAs(UnmanagedType.U4)] uint ulUIParam,
                [In] IntPtr lpMsgStore,
                [In] IntPtr lpParentFolder,
                [In] ref Guid lpInterface,
                [In, MarshalAs(UnmanagedType.U4)] uint ulMessageToken,
                [In] IntPtr lpMessageSent,
                [In, MarshalAs(UnmanagedType.U4)] uint ulFlags,
                [In, MarshalAs(UnmanagedType.U4)] uint ulMessageStatus,
                [In, MarshalAs(UnmanagedType.U4)] uint ulMessageFlags,
                [In, MarshalAs(UnmanagedType.U4)] uint ulAccess,
                [In, MarshalAs(UnmanagedType.LPWStr)] string lpszMessageClass
                );

            [PreserveSig]
            int PrepareForm(
                [In] ref Guid lpInterface,
                [In] IntPtr lpMessage,
                [Out, MarshalAs(UnmanagedType.U4)] out uint lpulMessageToken
                );
        }

        /// <summary>
        /// Managed view of a 16-byte SPropValue: the tag, 4 bytes of padding so Value starts at
        /// offset 8, and the 8-byte value union. The code above reads string results as a pointer
        /// in Value, and counted results as a count in the low 32 bits and a pointer in the high 32
        /// bits.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Size = 16)]
        public struct SPropValue
        {
            public uint ulPropTag;
            public uint dwAlignPad;
            public Int64 Value;
        };
        #endregion
    }
}
