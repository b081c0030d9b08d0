// Stand-in for Outlook's object model (Microsoft.Office.Interop.Outlook): the application, the
// selected or opened mail, its recipients and attachments, as far as the add-in calls them. A mail
// is read from an .eml file with MimeKit. The objects that the add-in hands to
// Marshal.ReleaseComObject (Inspector, Selection, Recipients, AddressEntry, Attachment) are given
// out as COM wrappers, a fresh one on each access, like Outlook does.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using MimeKit;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlBodyFormat { olFormatPlain, olFormatHTML, olFormatRichText }
    public enum OlSaveAsType { olTXT, olRTF, olHTML, olMSG, olDoc }
    public enum OlAttachmentType { olByValue, olOLE }
    public enum OlMailRecipientType { olOriginator, olTo, olCC, olBCC }

    /// <summary>The Outlook application; its active explorer has the opened mail selected.</summary>
    public class _Application
    {
        private readonly MailItem mail;

        internal _Application(MailItem mail)
        {
            this.mail = mail;
        }

        public NameSpace Session { get; } = new NameSpace();

        public Explorer ActiveExplorer()
        {
            return new Explorer(mail);
        }
    }

    public class Explorer
    {
        private readonly MailItem mail;

        internal Explorer(MailItem mail)
        {
            this.mail = mail;
        }

        public Selection Selection
        {
            get { return Com.Wrap<Selection>(new SelectionImpl(mail)); }
        }
    }

    [ComImport, Guid("4d141af4-ef6b-40e3-906e-85b2ba97b8cc"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface Selection
    {
        int Count { get; }
        object this[int index] { get; }
    }

    [ComImport, Guid("de469053-cd66-4baa-97ab-b14419dce960"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface Inspector
    {
        object CurrentItem { get; }
        object WordEditor { get; }
    }

    [ComImport, Guid("7a6bdf11-bd7a-4361-a460-35fd3fb93fe0"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface Recipients
    {
        int Count { get; }
        // Declared here rather than inherited from IEnumerable: Mono's COM calls reach only the
        // members of the imported interface itself. foreach binds to it all the same.
        IEnumerator GetEnumerator();
    }

    [ComImport, Guid("088c68f9-846a-4ce4-bbff-27fa89cf47f2"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface AddressEntry
    {
        string Type { get; }
        string Address { get; }
        PropertyAccessor PropertyAccessor { get; }
    }

    [ComImport, Guid("d4220bad-e7d1-4b4f-9e8d-a07b31646e43"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface Attachment
    {
        string FileName { get; }
        string DisplayName { get; }
        OlAttachmentType Type { get; }
        PropertyAccessor PropertyAccessor { get; }
        void SaveAsFile(string Path);
    }

    [ComImport, Guid("55563e3e-f003-4331-b82a-1fe7a477face"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface PropertyAccessor
    {
        object GetProperty(string SchemaName);
    }

    /// <summary>A mail read from an .eml file.</summary>
    public class MailItem
    {
        internal const string PropTag = "http://schemas.microsoft.com/mapi/proptag/";
        private readonly MimeMessage message;
        private readonly string transportHeaders;
        private readonly List<Recipient> recipients;
        private readonly List<AttachmentImpl> attachments;

        private MailItem(MimeMessage message, string transportHeaders)
        {
            this.message = message;
            this.transportHeaders = transportHeaders;
            recipients = message.To.Mailboxes.Select(m => new Recipient(OlMailRecipientType.olTo, m))
                .Concat(message.Cc.Mailboxes.Select(m => new Recipient(OlMailRecipientType.olCC, m)))
                .Concat(message.Bcc.Mailboxes.Select(m => new Recipient(OlMailRecipientType.olBCC, m))).ToList();
            // Every part that is no text body: attachments and inline images.
            attachments = message.BodyParts.OfType<MimePart>().Where(p => p.IsAttachment || !(p is TextPart))
                .Select((p, i) => new AttachmentImpl(p, i + 1)).ToList();
        }

        public static MailItem FromEml(string path)
        {
            string text = File.ReadAllText(path);
            Match end = Regex.Match(text, @"\r?\n\r?\n");
            return new MailItem(MimeMessage.Load(path), end.Success ? text.Substring(0, end.Index) : text);
        }

        private Recipient Sender
        {
            get { return message.From.Mailboxes.Select(m => new Recipient(OlMailRecipientType.olOriginator, m)).FirstOrDefault(); }
        }

        public string Subject { get { return message.Subject; } }
        public string Body { get { return message.TextBody ?? WebUtility.HtmlDecode(Regex.Replace(message.HtmlBody ?? "", "<[^>]*>", "")); } }
        public string HTMLBody { get { return message.HtmlBody ?? "<html><body><pre>" + WebUtility.HtmlEncode(Body) + "</pre></body></html>"; } }
        public OlBodyFormat BodyFormat { get { return message.HtmlBody != null ? OlBodyFormat.olFormatHTML : OlBodyFormat.olFormatPlain; } }
        public string To { get { return Names(OlMailRecipientType.olTo); } }
        public string CC { get { return Names(OlMailRecipientType.olCC); } }
        public string BCC { get { return Names(OlMailRecipientType.olBCC); } }
        public string SenderName { get { return Sender?.Name; } }
        public string SenderEmailAddress { get { return Sender?.Address; } }
        /// <summary>
        /// The name is taken from the first To recipient, while Outlook gives the name of the
        /// account that received the mail.
        /// </summary>
        public string ReceivedByName { get { return recipients.Where(r => r.Type == (int)OlMailRecipientType.olTo).Select(r => r.Name).FirstOrDefault(); } }
        /// <summary>
        /// This is the message's Date header, which is when the mail was sent, whereas Outlook
        /// gives the time it arrived.
        /// </summary>
        public System.DateTime ReceivedTime { get { return message.Date.LocalDateTime; } }
        public Recipients Recipients { get { return Com.Wrap<Recipients>(new RecipientsImpl(recipients)); } }
        public Attachments Attachments { get { return new Attachments(attachments); } }
        public Inspector GetInspector { get { return Com.Wrap<Inspector>(new InspectorImpl(this)); } }

        public PropertyAccessor PropertyAccessor
        {
            get { return new PropertyAccessorImpl(new Dictionary<string, object> { [PropTag + "0x007D001E"] = transportHeaders }); }
        }

        private string Names(OlMailRecipientType type)
        {
            List<string> names = recipients.Where(r => r.Type == (int)type).Select(r => r.Name).ToList();
            return names.Count == 0 ? null : string.Join("; ", names);
        }

        /// <summary>A new mail to the sender.</summary>
        public MailItem Reply()
        {
            // The reply has only a subject and the first sender as its recipient, with no body,
            // unlike Outlook, which quotes the original message in the reply.
            MimeMessage reply = new MimeMessage();
            reply.Subject = "RE: " + Subject;
            reply.To.AddRange(message.From.Mailboxes.Take(1));
            return new MailItem(reply, null);
        }

        public void SaveAs(string Path, OlSaveAsType Type)
        {
            if (Type == OlSaveAsType.olMSG)
            {
                // This writes the MIME message as it is, not Outlook's binary .msg format.
                message.WriteTo(Path);
            }
            else if (Type == OlSaveAsType.olHTML)
            {
                File.WriteAllText(Path, HTMLBody);
            }
            else
            {
                // olTXT, olRTF and olDoc all give this plain text here, while Outlook writes RTF
                // and Word files for the latter two.
                string[] lines = { "From: " + SenderName, "Sent: " + ReceivedTime.ToString("f"), "To: " + To, "Cc: " + CC, "Subject: " + Subject };
                File.WriteAllText(Path, string.Join("\r\n", lines.Where(l => !l.EndsWith(": "))) + "\r\n\r\n" + Body);
            }
        }
    }

    public class Recipient
    {
        internal Recipient(OlMailRecipientType type, MailboxAddress mailbox)
        {
            Type = (int)type;
            Name = string.IsNullOrEmpty(mailbox.Name) ? mailbox.Address : mailbox.Name;
            Address = mailbox.Address;
        }

        public int Type { get; }
        public string Name { get; }
        public string Address { get; }
        public AddressEntry AddressEntry { get { return Com.Wrap<AddressEntry>(new AddressEntryImpl(Address)); } }
    }

    public class Attachments : IEnumerable
    {
        private readonly List<AttachmentImpl> items;

        internal Attachments(List<AttachmentImpl> items)
        {
            this.items = items;
        }

        public int Count { get { return items.Count; } }

        public IEnumerator GetEnumerator()
        {
            foreach (AttachmentImpl item in items)
            {
                yield return Com.Wrap<Attachment>(item);
            }
        }
    }

    [ComVisible(true)]
    internal class SelectionImpl : Selection
    {
        private readonly MailItem mail;

        internal SelectionImpl(MailItem mail)
        {
            this.mail = mail;
        }

        /// <summary>
        /// The selection is fixed at the one mail the host was built with, whereas Outlook's holds
        /// whatever the user selected, which may be several items or none.
        /// </summary>
        public int Count { get { return 1; } }
        public object this[int index] { get { return index == 1 ? mail : throw new System.IndexOutOfRangeException(); } }
    }

    [ComVisible(true)]
    internal class InspectorImpl : Inspector
    {
        private readonly MailItem mail;

        internal InspectorImpl(MailItem mail)
        {
            this.mail = mail;
        }

        public object CurrentItem { get { return mail; } }
        public object WordEditor { get { return new Word.Document(); } }
    }

    [ComVisible(true)]
    internal class RecipientsImpl : Recipients
    {
        private readonly List<Recipient> items;

        internal RecipientsImpl(List<Recipient> items)
        {
            this.items = items;
        }

        public int Count { get { return items.Count; } }

        public IEnumerator GetEnumerator()
        {
            foreach (Recipient item in items)
            {
                yield return item;
            }
        }
    }

    [ComVisible(true)]
    internal class AddressEntryImpl : AddressEntry
    {
        internal AddressEntryImpl(string address)
        {
            Address = address;
        }

        /// <summary>
        /// The type is fixed at SMTP here, while Outlook gives EX for Exchange entries.
        /// </summary>
        public string Type { get { return "SMTP"; } }
        public string Address { get; }
        public PropertyAccessor PropertyAccessor { get { return new PropertyAccessorImpl(new Dictionary<string, object>()); } }
    }

    [ComVisible(true)]
    internal class AttachmentImpl : Attachment
    {
        private readonly MimePart part;

        internal AttachmentImpl(MimePart part, int number)
        {
            this.part = part;
            string extension;
            FileName = part.FileName ?? "attachment" + number + (MimeTypes.TryGetExtension(part.ContentType.MimeType, out extension) ? extension : "");
        }

        public string FileName { get; }
        public string DisplayName { get { return FileName; } }
        /// <summary>
        /// Every attachment reports olByValue here, while Outlook reports olOLE and other types for
        /// some attachments.
        /// </summary>
        public OlAttachmentType Type { get { return OlAttachmentType.olByValue; } }

        public PropertyAccessor PropertyAccessor
        {
            get
            {
                return new PropertyAccessorImpl(new Dictionary<string, object>
                {
                    [MailItem.PropTag + "0x3712001E"] = part.ContentId,
                    [MailItem.PropTag + "0x370E001E"] = part.ContentType.MimeType
                });
            }
        }

        public void SaveAsFile(string Path)
        {
            using (FileStream file = File.Create(Path))
            {
                part.Content.DecodeTo(file);
            }
        }
    }

    /// <summary>Answers the MAPI properties it was given; any other property is null.</summary>
    [ComVisible(true)]
    internal class PropertyAccessorImpl : PropertyAccessor
    {
        private readonly Dictionary<string, object> properties;

        internal PropertyAccessorImpl(Dictionary<string, object> properties)
        {
            this.properties = properties;
        }

        public object GetProperty(string SchemaName)
        {
            object value;
            // A property that was not given yields null here, unlike Outlook, whose GetProperty
            // raises an error for a property it cannot find.
            return properties.TryGetValue(SchemaName, out value) ? value : null;
        }
    }

    [ComImport, Guid("b89665b3-7971-441d-9416-28b8addd1e02")]
    internal class ComObject
    {
    }

    internal static class Com
    {
        /// <summary>A COM object whose calls of interface T cross to impl.</summary>
        internal static T Wrap<T>(object impl)
        {
            System.IntPtr unknown = Marshal.GetComInterfaceForObject(impl, typeof(T));
            try
            {
                return (T)Marshal.GetTypedObjectForIUnknown(unknown, typeof(ComObject));
            }
            finally
            {
                Marshal.Release(unknown);
            }
        }
    }
}
