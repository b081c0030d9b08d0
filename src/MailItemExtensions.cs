using System.Collections.Specialized;
using System.IO;
using System.Net.Mail;
using System.Text.RegularExpressions;
using Microsoft.Office.Interop.Outlook;
using MimeKit;

namespace outlook2jira
{
    public static class MailItemExtensions
    {
        // The MAPI property that holds the internet headers the mail arrived with.
        private const string PR_TRANSPORT_MESSAGE_HEADERS = "http://schemas.microsoft.com/mapi/proptag/0x007D001E";

        /// <summary>
        /// The mail's transport headers by name; folded lines are joined, and a header that occurs
        /// several times keeps every value. A mail without headers gives an empty collection.
        /// </summary>
        public static NameValueCollection HeaderCollection(MailItem mailItem)
        {
            NameValueCollection headers = new NameValueCollection();
            string headerText = mailItem.PropertyAccessor.GetProperty(PR_TRANSPORT_MESSAGE_HEADERS) as string;
            if (string.IsNullOrEmpty(headerText))
            {
                return headers;
            }
            headerText = Regex.Replace(headerText, @"\r?\n[ \t]+", " ");
            foreach (string line in Regex.Split(headerText, @"\r?\n"))
            {
                int colon = line.IndexOf(':');
                if (colon > 0)
                {
                    headers.Add(line.Substring(0, colon).Trim(), line.Substring(colon + 1).Trim());
                }
            }
            return headers;
        }

        /// <summary>
        /// Writes the message into the stream as an RFC 822 mail.
        /// </summary>
        public static void ToEMLStream(this MailMessage mailMessage, Stream stream)
        {
            MimeMessage.CreateFromMailMessage(mailMessage).WriteTo(stream);
        }
    }
}
