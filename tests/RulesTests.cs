using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using outlook2jira;
using outlook2jira.RemoteClient;
using Xunit;

namespace O2J.Tests
{
    /// <summary>The rules the mail actions rest on: mail text to wiki markup, attachment markup and names, headers, keys.</summary>
    public class RulesTests
    {
        [Fact]
        public void HtmlBecomesWikiMarkupAndPlainText()
        {
            string html = "<html><head><style>p {color:red}</style></head><body><p>Hello <b>Bob</b>,</p>"
                + "<p>see <a href=\"https://status.example.com\">the status page</a> or <a href=\"https://x.org\">https://x.org</a>.</p>"
                + "<ul><li>Open</li><li>Enter</li></ul><ol><li>First</li></ol><p>5 &lt; 6 &amp;&nbsp;done</p></body></html>";
            // Wikify runs before stripping so tags become markup first. Bold turns into *Bob* with
            // a space before the comma, a link whose text equals its href collapses to [url], and
            // list items get "* " or "# ".
            string text = TextUtils.StripHTML(TextUtils.WikifyContent(html));
            Assert.Equal("Hello *Bob* ,\nsee [the status page|https://status.example.com] or [https://x.org].\n\n* Open\n* Enter\n\n# First\n5 < 6 & done", text);
            // Stripping alone drops the style block and all tags, so list items run together as
            // "OpenEnterFirst".
            Assert.Equal("Hello Bob,\nsee the status page or https://x.org.\nOpenEnterFirst5 < 6 & done", TextUtils.StripHTML(html));
            // Braces are escaped, the [cid:...] inline image reference is removed, and the four
            // newlines come back as two Environment.NewLine.
            Assert.Equal("use \\{code\\} here " + Environment.NewLine + Environment.NewLine + "end",
                TextUtils.removeUnwantedWikiSyntax("use {code} here [cid:image001.png@01D0]\n\n\n\nend"));
        }

        [Fact]
        public void CheckedAttachmentsGetMarkupOnce()
        {
            using (Env env = new Env())
            {
                O2JUtils utils = new O2JUtils();
                string header = Environment.NewLine + Environment.NewLine + "Outlook attachments:" + Environment.NewLine;
                // Only the one name checked in the list can get markup. The "_1" argument is
                // passed through unchanged.
                Func<MailItem, string, string, string> markup = (mail, name, body) =>
                {
                    CheckedListBox list = new CheckedListBox();
                    list.Items.Add(name, true);
                    return utils.addMarkupForAttachments(list, utils.getFilledAttachmentDictionary(mail.Attachments), body, "_1");
                };
                MailItem html = env.Mail("html-inline-image.eml");
                Assert.Equal(header + "!screenshot_1.png!" + Environment.NewLine, markup(html, "screenshot_1.png", "text"));
                // An image already referenced in the body yields an empty string, so it is not
                // added a second time.
                Assert.Equal("", markup(html, "screenshot_1.png", "see !screenshot_1.png!"));
                // A non-image attachment becomes a [^name] link instead of !name!.
                Assert.Equal(header + "[^printer-log_1.txt]" + Environment.NewLine, markup(env.Host.Mail, "printer-log_1.txt", "text"));
                // From here on, image markup carries the |thumbnail attribute.
                env.Settings.setUseThumbnailAttribute(true);
                Assert.Equal(header + "!screenshot_1.png|thumbnail!" + Environment.NewLine, markup(html, "screenshot_1.png", "text"));
            }
        }

        [Fact]
        public void MailAttachmentIsNamedAfterTheConvention()
        {
            using (Env env = new Env())
            {
                O2JUtils utils = new O2JUtils();
                // The default name puts the sender's address at the end, with "@" written as
                // "_AT_", and uses the .msg extension.
                Assert.EndsWith("_alice.sender_AT_example.com.msg", utils.getFileNameOfMailAttachment(env.Host.Mail));
                env.Settings.setAddMailAsAttachmentMailFormat("MIME (.eml)");
                env.Settings.setAddMailAsAttachmentFileName("<subject>");
                // The <subject> template and MIME format give the bare subject plus .eml.
                Assert.Equal("DEMO-1 Printer on the second floor is jammed again.eml", utils.getFileNameOfMailAttachment(env.Host.Mail));
            }
        }

        [Fact]
        public void ProjectMappingAndIssueKeysComeFromSettings()
        {
            using (Env env = new Env())
            {
                O2JUtils utils = new O2JUtils();
                List<Project> projects = new List<Project> { new Project { Id = "10000", Key = "DEMO" }, new Project { Id = "10001", Key = "SUP" } };
                // The first line has no pipe and must not break the mapping. alice.sender matches
                // both patterns and gets SUP, the one listed first, so the result is 10001. bob
                // matches only *@example.com, so 10000. example.org matches nothing, so null.
                env.Settings.setProjectMapping("no pipe here" + Environment.NewLine + "alice.*@example.com|SUP" + Environment.NewLine + "*@example.com|DEMO");
                Assert.Equal("10001", utils.preselectProject(projects, "alice.sender@example.com"));
                Assert.Equal("10000", utils.preselectProject(projects, "bob@example.com"));
                Assert.Null(utils.preselectProject(projects, "bob@example.org"));

                // Keys come back in subject order, and the lowercase demo-3 is not taken as a key.
                Assert.Equal(new[] { "DEMO-1", "SUP-22" }, utils.GetIssueKeyFromSubject("Re: DEMO-1 and SUP-22, not demo-3"));
                env.Settings.setUseCustomIssueKeyPattern(true);
                // With the custom pattern "SUP", only SUP keys are recognized.
                env.Settings.setCustomIssueKeyPattern("SUP");
                Assert.Equal(new[] { "SUP-22" }, utils.GetIssueKeyFromSubject("Re: DEMO-1 and SUP-22"));
            }
        }

        [Fact]
        public void TransportHeadersAreParsed()
        {
            // The temp file is deleted as soon as the headers are read.
            string eml = Path.GetTempFileName();
            File.WriteAllText(eml, "Received: from a.example.com\r\n by b.example.com; Tue, 10 Jun 2025\r\nReceived: from c.example.com\r\n"
                + "Subject: Folded\r\n\tsubject line\r\nX-Test:value\r\n\r\nbody\r\n");
            System.Collections.Specialized.NameValueCollection headers = MailItemExtensions.HeaderCollection(MailItem.FromEml(eml));
            File.Delete(eml);
            // Both Received headers stay as separate values. The folded continuation line joins
            // the previous line with a single space.
            Assert.Equal(new[] { "from a.example.com by b.example.com; Tue, 10 Jun 2025", "from c.example.com" }, headers.GetValues("Received"));
            Assert.Equal("Folded subject line", headers["Subject"]);
            // A header written with no space after the colon still parses.
            Assert.Equal("value", headers["X-Test"]);
        }
    }
}
