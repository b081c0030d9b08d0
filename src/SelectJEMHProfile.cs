/*
 * Lets the user pick a mail handler profile, then forwards the mail with it. The profiles are
 * fetched while the dialog is built and listed by their ToString text, with the first one
 * preselected. A double-click, Enter or the Forward button closes the dialog and then forwards the
 * mail with the chosen profile's Id.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using outlook2jira.RemoteClient;
using Exception = System.Exception;

namespace outlook2jira
{
    /// <summary>
    /// Lets the user pick the mail handler profile when no default profile is set, then forwards
    /// the mail with it. The profiles are loaded from the server when the dialog is built.
    /// </summary>
    class SelectJEMHProfile : Form
    {
        private ResourceManager resMan = new ResourceManager("outlook2jira.WinFormStrings", Assembly.GetExecutingAssembly());
        private O2JUtils utils = new O2JUtils();
        private MailItem mailItem;
        /// <summary>
        /// Stays null when loading the profiles failed; the list box is then empty and only Cancel
        /// does anything.
        /// </summary>
        public List<JEMHProfile> jemhProfiles;
        private ListBox listBoxProfiles;
        private Button buttonForward;
        private Button buttonCancel;

        public SelectJEMHProfile(MailItem mailItem)
        {
            this.mailItem = mailItem;
            InitializeComponent();
            try
            {
                jemhProfiles = new JiraRestClient("jemh").GetJEMHProfiles();
                listBoxProfiles.Items.AddRange(jemhProfiles.ToArray());
                // Selecting the first entry lets Enter forward at once. An empty result leaves
                // nothing selected.
                if (jemhProfiles.Count > 0)
                {
                    listBoxProfiles.SelectedIndex = 0;
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, resMan.GetString("error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// A double-click on the list runs the same handler as the Forward button.
        /// </summary>
        private void InitializeComponent()
        {
            this.listBoxProfiles = new ListBox();
            this.buttonForward = new Button();
            this.buttonCancel = new Button();
            this.SuspendLayout();
            this.listBoxProfiles.SetBounds(12, 12, 360, 160);
            this.listBoxProfiles.DoubleClick += new EventHandler(this.buttonForward_Click);
            this.buttonForward.SetBounds(216, 180, 75, 25);
            this.buttonForward.Text = resMan.GetString("jemhForward");
            this.buttonForward.Click += new EventHandler(this.buttonForward_Click);
            this.buttonCancel.SetBounds(297, 180, 75, 25);
            this.buttonCancel.Text = resMan.GetString("cancel");
            this.buttonCancel.Click += new EventHandler(this.buttonCancel_Click);
            this.AcceptButton = this.buttonForward;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new Size(384, 217);
            this.Controls.AddRange(new Control[] { this.listBoxProfiles, this.buttonForward, this.buttonCancel });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = resMan.GetString("jemhSelectProfile");
            this.ResumeLayout(false);
        }

        private void buttonForward_Click(object sender, EventArgs e)
        {
            // With no selection the cast gives null and the click does nothing, leaving the dialog
            // open.
            JEMHProfile profile = listBoxProfiles.SelectedItem as JEMHProfile;
            if (profile != null)
            {
                // The dialog is closed before the forward call runs.
                this.Close();
                utils.forwardMailToJEMH(mailItem, profile.Id);
            }
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
