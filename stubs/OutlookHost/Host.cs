// Stand-in for Outlook as the add-in's host program: it opens a mail from an .eml file, loads the
// add-in module (ProgId o2jexpress.AddinModule) the way Outlook does, raises AddinInitialize and
// shows the module's ribbon tab as buttons. Host is also the API that the tests drive.
//   mono OutlookHost.exe <mail.eml> [addin.dll]
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using AddinExpress.MSO;
using Microsoft.Office.Interop.Outlook;

namespace OutlookStandIn
{
    public class Host
    {
        public const string ProgId = "o2jexpress.AddinModule";

        public Host(string emlPath)
        {
            Mail = MailItem.FromEml(emlPath);
            Application = new _Application(Mail);
        }

        public MailItem Mail { get; }
        public _Application Application { get; }
        public ADXAddinModule Module { get; private set; }
        public List<ADXRibbonTab> Tabs { get; private set; } = new List<ADXRibbonTab>();

        /// <summary>The buttons of the module's ribbon tabs, group by group.</summary>
        public IEnumerable<ADXRibbonButton> Buttons
        {
            get { return Tabs.SelectMany(t => t.Controls).SelectMany(g => g.Controls).OfType<ADXRibbonButton>(); }
        }

        /// <summary>The class deriving from ADXAddinModule with the add-in's ProgId, or null.</summary>
        public static Type FindModule(Assembly addin)
        {
            return addin.GetTypes().FirstOrDefault(t => typeof(ADXAddinModule).IsAssignableFrom(t)
                && t.GetCustomAttributes<ProgIdAttribute>().Any(p => p.Value == ProgId));
        }

        public ADXAddinModule Load(Assembly addin)
        {
            Type module = FindModule(addin);
            if (module == null)
            {
                throw new ArgumentException("No module with ProgId " + ProgId + " in " + addin.Location);
            }
            return Load(module);
        }

        /// <summary>Constructs the module, hands it the application and raises AddinInitialize.</summary>
        public ADXAddinModule Load(Type moduleType)
        {
            Module = (ADXAddinModule)Activator.CreateInstance(moduleType);
            Module.HostApplication = Application;
            Tabs = moduleType.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(f => f.FieldType == typeof(ADXRibbonTab)).Select(f => (ADXRibbonTab)f.GetValue(Module)).ToList();
            Module.RaiseAddinInitialize();
            return Module;
        }

        /// <summary>Raises every button's PropertyChanging for Visible, as Outlook asks for getVisible.</summary>
        public void RefreshVisible()
        {
            foreach (ADXRibbonButton button in Buttons)
            {
                button.RaiseVisibleChanging();
            }
        }

        /// <summary>Clicks the visible button with that caption; the context is a new Inspector of the mail.</summary>
        public void Click(string caption)
        {
            Click(Buttons.First(b => b.Visible && b.Caption == caption));
        }

        public void Click(ADXRibbonButton button)
        {
            button.RaiseOnClick(Mail.GetInspector);
        }
    }

    internal class HostForm : Form
    {
        private readonly Host host;
        private readonly Dictionary<ADXRibbonButton, Button> buttons = new Dictionary<ADXRibbonButton, Button>();

        internal HostForm(Host host)
        {
            this.host = host;
            Text = host.Mail.Subject + " - Outlook stand-in";
            ClientSize = new Size(800, 600);
            FlowLayoutPanel ribbon = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink };
            foreach (ADXRibbonTab tab in host.Tabs.Where(t => t.Visible))
            {
                foreach (ADXRibbonGroup group in tab.Controls.OfType<ADXRibbonGroup>())
                {
                    FlowLayoutPanel panel = new FlowLayoutPanel { Location = new Point(3, 16), AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink };
                    foreach (ADXRibbonButton button in group.Controls.OfType<ADXRibbonButton>())
                    {
                        Button shown = new Button { Text = button.Caption, AutoSize = true };
                        shown.Click += (sender, e) => ClickButton(button);
                        panel.Controls.Add(shown);
                        buttons[button] = shown;
                    }
                    GroupBox box = new GroupBox { Text = group.Caption, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink };
                    box.Controls.Add(panel);
                    ribbon.Controls.Add(box);
                }
            }
            Label header = new Label { Dock = DockStyle.Top, Height = 40, Text = "Subject: " + host.Mail.Subject + "\nFrom: " + host.Mail.SenderName + " <" + host.Mail.SenderEmailAddress + ">" };
            TextBox body = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, Text = Regex.Replace(host.Mail.Body, @"\r?\n", "\r\n") };
            // Docking lays out the last added control first: the ribbon on top, then the header.
            Controls.Add(body);
            Controls.Add(header);
            Controls.Add(ribbon);
            RefreshRibbon();
            Activated += (sender, e) => RefreshRibbon();
        }

        private void RefreshRibbon()
        {
            try
            {
                host.RefreshVisible();
            }
            catch (System.Exception ex)
            {
                Console.Error.WriteLine(ex);
            }
            foreach (KeyValuePair<ADXRibbonButton, Button> button in buttons)
            {
                button.Value.Visible = button.Key.Visible;
            }
        }

        private void ClickButton(ADXRibbonButton button)
        {
            try
            {
                host.Click(button);
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(this, ex.ToString(), button.Caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            // The window is active again when the add-in's modal dialogs close; Mono raises
            // Activated only under a window manager that reports the active window.
            RefreshRibbon();
        }
    }

    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: mono OutlookHost.exe <mail.eml> [addin.dll]");
                return 1;
            }
            Host host = new Host(args[0]);
            string[] candidates = args.Length > 1 ? new[] { args[1] }
                : Directory.GetFiles(Path.GetDirectoryName(typeof(Program).Assembly.Location), "*.dll");
            Type module = candidates.Select(FindModuleIn).FirstOrDefault(t => t != null);
            if (module == null)
            {
                Console.Error.WriteLine("No add-in module with ProgId " + Host.ProgId + " in " + string.Join(", ", candidates));
                return 1;
            }
            host.Load(module);
            System.Windows.Forms.Application.Run(new HostForm(host));
            return 0;
        }

        private static Type FindModuleIn(string dll)
        {
            try
            {
                return Host.FindModule(Assembly.LoadFrom(dll));
            }
            catch (System.Exception)
            {
                return null;
            }
        }
    }
}
