/*
 * Shows a fixed-size dialog with the add-in logo and the running assembly's name and version; its
 * one button closes it. The texts come from the WinFormStrings resources, so the dialog follows
 * the UI language.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;

namespace outlook2jira
{
    /// <summary>
    /// The about box: the add-in's name and the assembly version that the licence check compares.
    /// </summary>
    public class AboutO2J : Form
    {
        /// <summary>
        /// Looks up the localized texts in the WinFormStrings table embedded in this assembly.
        /// </summary>
        private ResourceManager resMan = new ResourceManager("outlook2jira.WinFormStrings", Assembly.GetExecutingAssembly());
        private PictureBox pictureBoxLogo;
        private Label labelName;
        private Button buttonClose;

        public AboutO2J()
        {
            InitializeComponent();
            AssemblyName assembly = Assembly.GetExecutingAssembly().GetName();
            // The version is passed to the localized aboutVersion text as {0}. If that resource is
            // missing, String.Format gets null and throws.
            this.labelName.Text = assembly.Name + Environment.NewLine + String.Format(resMan.GetString("aboutVersion"), assembly.Version);
        }

        /// <summary>
        /// The close button is both the accept and the cancel button, so Enter and Esc both close
        /// the dialog.
        /// </summary>
        private void InitializeComponent()
        {
            this.pictureBoxLogo = new PictureBox();
            this.labelName = new Label();
            this.buttonClose = new Button();
            this.SuspendLayout();
            this.pictureBoxLogo.Image = Properties.Resources.oifj2015_128x128;
            this.pictureBoxLogo.Location = new Point(12, 12);
            this.pictureBoxLogo.Size = new Size(128, 128);
            this.labelName.Location = new Point(150, 12);
            this.labelName.Size = new Size(220, 80);
            this.buttonClose.Location = new Point(295, 117);
            this.buttonClose.Text = resMan.GetString("ok");
            this.buttonClose.Click += new EventHandler(this.buttonClose_Click);
            this.AcceptButton = this.buttonClose;
            this.CancelButton = this.buttonClose;
            this.ClientSize = new Size(382, 152);
            this.Controls.AddRange(new Control[] { this.pictureBoxLogo, this.labelName, this.buttonClose });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = resMan.GetString("aboutTitle");
            this.ResumeLayout(false);
        }

        private void buttonClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
