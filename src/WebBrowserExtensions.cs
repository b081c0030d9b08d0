/*
 * Adds a WebBrowser extension that navigates to a URL while sending ASCII-encoded Basic
 * credentials and the X-Atlassian-Token no-check header as extra request headers.
 */
using System;
using System.Text;
using System.Windows.Forms;

namespace outlook2jira
{
     public static class WebBrowserExtensions
    {
        public static void NavigateWithAuthorization(this WebBrowser browser, String url, String jiraUsername, String jiraPassword)
        {
            String headers = "Authorization: Basic " + Convert.ToBase64String(
                    Encoding.ASCII.GetBytes(jiraUsername + ":" + jiraPassword)) + "\r\n" + "X-Atlassian-Token: no-check" + "\r\n"; 
            browser.Navigate(url, "",null,headers);
          
        }

    }
}
