/*
 * Edits the Jira URL, user name and password and checks them against the server before anything is
 * stored. The constructor fills the fields with the stored values. On save, the input is trimmed
 * and checked for blanks, then sent with a server info call and a user call. Only when both
 * succeed are the values and the server's deployment type written to the shared storage item and
 * saved.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using outlook2jira.RemoteClient;

namespace outlook2jira
{
    /// <summary>
    /// The connection settings: Jira URL, user name and password. They are stored only after the
    /// server answered both the server info and the user request with them.
    /// </summary>
    public class ConfigLogin : Form
    {
        private ResourceManager resMan = new ResourceManager("outlook2jira.WinFormStrings", Assembly.GetExecutingAssembly());
        private StorageItemHandler userProperties = StorageItemHandler.Instance;
        private Label labelJiraUrl;
        private TextBox textBoxJiraUrl;
        private Label labelUsername;
        private TextBox textBoxUsername;
        private Label labelPassword;
        private TextBox textBoxPassword;
        private Button buttonSave;
        private Button buttonCancel;

        public ConfigLogin()
        {
            InitializeComponent();
            // Prefilled from storage, so saving unchanged values runs the server check again.
            textBoxJiraUrl.Text = userProperties.getJiraUrl();
            textBoxUsername.Text = userProperties.getJiraUsername();
            textBoxPassword.Text = userProperties.getJiraPassword();
        }

        /// <summary>
        /// The loop places each label at y = 15 + i*15 and its box 3 px higher: i = 0, 2, 4 gives
        /// labels at 15, 45 and 75. The boxes get tab order 0, 1 and 2, and Save and Cancel follow
        /// as 3 and 4.
        /// </summary>
        private void InitializeComponent()
        {
            this.labelJiraUrl = new Label();
            this.textBoxJiraUrl = new TextBox();
            this.labelUsername = new Label();
            this.textBoxUsername = new TextBox();
            this.labelPassword = new Label();
            this.textBoxPassword = new TextBox();
            this.buttonSave = new Button();
            this.buttonCancel = new Button();
            this.SuspendLayout();
            this.labelJiraUrl.Text = resMan.GetString("loginJiraUrl");
            this.labelUsername.Text = resMan.GetString("loginUsername");
            this.labelPassword.Text = resMan.GetString("loginPassword");
            this.textBoxPassword.UseSystemPasswordChar = true;
            Control[] rows = { this.labelJiraUrl, this.textBoxJiraUrl, this.labelUsername, this.textBoxUsername, this.labelPassword, this.textBoxPassword };
            for (int i = 0; i < rows.Length; i += 2)
            {
                rows[i].SetBounds(12, 15 + i * 15, 110, 20);
                rows[i + 1].SetBounds(125, 12 + i * 15, 300, 20);
                rows[i + 1].TabIndex = i / 2;
            }
            this.buttonSave.SetBounds(269, 105, 75, 25);
            this.buttonSave.TabIndex = 3;
            this.buttonSave.Text = resMan.GetString("save");
            this.buttonSave.Click += new EventHandler(this.buttonSave_Click);
            this.buttonCancel.SetBounds(350, 105, 75, 25);
            this.buttonCancel.TabIndex = 4;
            this.buttonCancel.Text = resMan.GetString("cancel");
            this.buttonCancel.Click += new EventHandler(this.buttonCancel_Click);
            this.AcceptButton = this.buttonSave;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new Size(440, 142);
            this.Controls.AddRange(rows);
            this.Controls.Add(this.buttonSave);
            this.Controls.Add(this.buttonCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = resMan.GetString("loginTitle");
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Probes the server with the entered values; only when it accepts them are they stored,
        /// with the server's deployment type, and the dialog closes.
        /// </summary>
        private void buttonSave_Click(object sender, EventArgs e)
        {
            // Trailing slashes are removed so that paths such as /browse/KEY, appended elsewhere,
            // do not end up with a doubled slash.
            string jiraUrl = textBoxJiraUrl.Text.Trim().TrimEnd('/');
            string username = textBoxUsername.Text.Trim();
            // The password is not trimmed, so leading or trailing spaces are kept as part of it.
            string password = textBoxPassword.Text;
            // This runs after trimming, so a URL or user name made only of spaces counts as
            // missing.
            if (jiraUrl.Equals("") || username.Equals("") || password.Equals(""))
            {
                MessageBox.Show(resMan.GetString("loginFieldsMissing"), resMan.GetString("error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            ServerInfo serverInfo;
            try
            {
                // The client is built from the entered URL, because nothing has been stored yet.
                IJiraRemoteClient client = new JiraRestClient(true, jiraUrl);
                serverInfo = client.GetServerInfo(username, password, jiraUrl);
                // The result is discarded; the call only has to succeed. An exception from either
                // call leaves the stored settings untouched.
                client.GetUser(username, password, jiraUrl);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, resMan.GetString("error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            userProperties.setJiraUrl(jiraUrl);
            userProperties.setJiraUsername(username);
            userProperties.setJiraPassword(password);
            userProperties.setJiraDeploymentType(serverInfo.DeploymentType);
            // The setters only fill the storage item; this call persists the values.
            userProperties.saveStorageItem();
            // Lets a caller that opened the dialog modally tell a successful save from a cancel.
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
