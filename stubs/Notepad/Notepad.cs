// Stand-in for Windows' notepad.exe, which the add-in starts with Process.Start("notepad.exe", path):
// a window showing the text of the file given as its argument.
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;

internal static class Notepad
{
    [STAThread]
    private static void Main(string[] args)
    {
        // A quoted path may arrive wrapped in single quotes.
        string path = string.Join(" ", args).Trim('\'');
        TextBox text = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, Text = Regex.Replace(File.ReadAllText(path), @"\r?\n", "\r\n") };
        Form window = new Form { Text = Path.GetFileName(path) + " - Notepad", Width = 700, Height = 500 };
        window.Controls.Add(text);
        Application.Run(window);
    }
}
