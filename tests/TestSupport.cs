using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using JiraStub;
using Microsoft.Office.Interop.Outlook;
using outlook2jira;
using OutlookStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace O2J.Tests
{
    /// <summary>
    /// A test's world: the Jira stand-in on a free 127.0.0.1 port, the Outlook stand-in with a mail
    /// from stubs/mails and a fresh profile folder, and the add-in's settings pointing at the server.
    /// </summary>
    public class Env : IDisposable
    {
        public readonly JiraServer Jira;
        public readonly Host Host;
        public readonly StorageItemHandler Settings = StorageItemHandler.Instance;
        private readonly string profile = Path.Combine(Path.GetTempPath(), "o2j-test-" + Guid.NewGuid());

        public Env(string mail = "plain-demo-1.eml", bool connected = true)
        {
            Environment.SetEnvironmentVariable("O2J_OUTLOOK_PROFILE", profile);
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Jira = new JiraServer(port, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "seed.json"));
            Jira.Start();
            Host = new Host(MailPath(mail));
            Settings.initializeProperties(Host.Application);
            if (connected)
            {
                Settings.setJiraUrl(Jira.BaseUrl);
                Settings.setJiraUsername("demo");
                Settings.setJiraPassword("demo");
                Settings.setJiraDeploymentType("Server");
                Settings.saveStorageItem();
            }
        }

        public static string MailPath(string name)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "stubs", "mails", name);
        }

        public MailItem Mail(string name)
        {
            return MailItem.FromEml(MailPath(name));
        }

        public Issue LastIssue(string project)
        {
            return Jira.State.Issues.Last(i => i.ProjectKey == project);
        }

        public static string Text(string key)
        {
            return new ResourceManager("outlook2jira.WinFormStrings", typeof(StorageItemHandler).Assembly).GetString(key);
        }

        public void Dispose()
        {
            Jira.Stop();
            Directory.Delete(profile, true);
        }
    }

    /// <summary>
    /// Runs an action while a WinForms timer on the test's thread hands each new window to the
    /// test, records what it says and closes it, so modal dialogs and message boxes don't block.
    /// </summary>
    public static class Ui
    {
        public static List<string> Run(System.Action action)
        {
            return Run<Form>(action, null);
        }

        /// <summary>As Run, handing each new window of type T to handle before it is closed.</summary>
        public static List<string> Run<T>(System.Action action, Action<T> handle) where T : Form
        {
            List<string> seen = new List<string>();
            System.Exception failure = null;
            HashSet<Form> handled = new HashSet<Form>(Application.OpenForms.Cast<Form>());
            // From the timer, the window is handled after the tick returns, since Mono's timer
            // does not tick again while a tick runs and the handling may open a message box.
            Action<bool> sweep = fromTimer =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Visible && handled.Add(f)).ToList())
                {
                    seen.Add(Describe(form));
                    System.Action done = () =>
                    {
                        try
                        {
                            if (handle != null && form is T)
                            {
                                handle((T)form);
                            }
                        }
                        catch (System.Exception e)
                        {
                            failure = failure ?? e;
                        }
                        if (!form.IsDisposed)
                        {
                            form.Close();
                        }
                    };
                    if (fromTimer)
                    {
                        form.BeginInvoke(done);
                    }
                    else
                    {
                        done();
                    }
                }
            };
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += (sender, e) => sweep(true);
            timer.Start();
            try
            {
                action();
                Application.DoEvents();
                sweep(false);
            }
            finally
            {
                timer.Dispose();
            }
            if (failure != null)
            {
                throw new Xunit.Sdk.XunitException("In a window: " + failure);
            }
            return seen;
        }

        /// <summary>The window's title and every text it shows, a message box's message included.</summary>
        private static string Describe(Control control)
        {
            FieldInfo message = control.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
            return control.Text + " " + (message == null ? "" : message.GetValue(control)) + " "
                + string.Join(" ", control.Controls.Cast<Control>().Select(Describe));
        }

        public static T Get<T>(object owner, string field)
        {
            return (T)owner.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(owner);
        }
    }
}
