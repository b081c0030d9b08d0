/*
 * Builds a non-blocking message window whose size follows its content. A top-down panel holds the
 * message, an optional link and an OK button. Clicking the link passes its text to the system to
 * open.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;

namespace outlook2jira
{
    /// <summary>
    /// A message box that is shown without blocking and can carry a link, for example to the issue
    /// that was just created; the link opens in the browser.
    /// </summary>
    public class O2JMessageBox : Form
    {
        private ResourceManager resMan = new ResourceManager("outlook2jira.WinFormStrings", Assembly.GetExecutingAssembly());
        private FlowLayoutPanel panel;
        private Label labelMessage;
        private LinkLabel linkLabelLink;
        private Button buttonOk;

        /// <summary>
        /// Passes null as the link, so the link label is hidden.
        /// </summary>
        public O2JMessageBox(string message, string title) : this(message, title, null)
        {
        }

        public O2JMessageBox(string message, string title, string link)
        {
            InitializeComponent();
            this.Text = title;
            this.labelMessage.Text = message;
            this.linkLabelLink.Text = link;
            this.linkLabelLink.Visible = !String.IsNullOrEmpty(link);
        }

        private void InitializeComponent()
        {
            this.panel = new FlowLayoutPanel();
            this.labelMessage = new Label();
            this.linkLabelLink = new LinkLabel();
            this.buttonOk = new Button();
            this.panel.SuspendLayout();
            this.SuspendLayout();
            this.panel.FlowDirection = FlowDirection.TopDown;
            this.panel.AutoSize = true;
            this.panel.Padding = new Padding(10);
            this.panel.Controls.AddRange(new Control[] { this.labelMessage, this.linkLabelLink, this.buttonOk });
            this.labelMessage.AutoSize = true;
            this.labelMessage.MaximumSize = new Size(460, 0);
            this.linkLabelLink.AutoSize = true;
            this.linkLabelLink.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkLabelLink_LinkClicked);
            this.buttonOk.Text = resMan.GetString("ok");
            this.buttonOk.Click += new EventHandler(this.buttonOk_Click);
            this.AcceptButton = this.buttonOk;
            this.AutoSize = true;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.panel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.panel.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void linkLabelLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // The label text itself is opened, so it must be something the system can start, such
            // as a web address.
            Process.Start(linkLabelLink.Text);
        }

        private void buttonOk_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
