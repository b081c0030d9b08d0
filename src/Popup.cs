using System.Windows.Forms;

namespace outlook2jira
{
    /// <summary>
    /// Holds a window that a page in the embedded browser opens, so it loads inside the add-in.
    /// </summary>
    public class Popup : Form
    {
        public System.Windows.Forms.WebBrowser WebBrowser1;

        public Popup()
        {
            this.WebBrowser1 = new System.Windows.Forms.WebBrowser();
            this.WebBrowser1.Dock = DockStyle.Fill;
            this.ClientSize = new System.Drawing.Size(800, 600);
            this.Controls.Add(this.WebBrowser1);
        }
    }
}
