/*
 * Decides whether the add-in may run against the configured Jira server. It asks a REST client for
 * the license status, info and version, compares that version with the add-in's own, and shows a
 * message box whenever the check fails. A passing result is kept in the process-wide MemoryCache
 * for 24 hours, under a key built from the hash of the Jira URL, so later calls skip the server
 * until the entry expires or the URL changes. IsLicenseValid is the entry point.
 * GetLicenseStatusFromJira fills the three license fields, which the version checks then read, so
 * it must run before them.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using NLog;
using outlook2jira.RemoteClient;
using System.Reflection;
using System.Runtime.Caching;
using System.Resources;
using Microsoft.Win32;

namespace outlook2jira
{
    /// <summary>
    /// This class is intended to caching License status.
    /// </summary>
    class LicenseManager
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        private const double CACHING_TIME_IN_HOURS = 24;

        private bool logging;
        private ResourceManager resMan = new ResourceManager("outlook2jira.WinFormStrings", Assembly.GetExecutingAssembly());

        // License
        private string licenseStatus;
        private string licenseInfo;
        private string licenseVersion;
        /// <summary>
        /// When false, IsLicenseValid reports a valid license without consulting the cache or the
        /// server.
        /// </summary>
        private bool isLicenseCheckEnabled = true;

        private StorageItemHandler userProperties = StorageItemHandler.Instance;


        internal LicenseManager()
        {
            // Read once per instance, so a later change to the logging setting does not affect
            // this instance's debug output.
            logging = userProperties.isLogging();
        }

        public bool IsLicenseValid()
        {
            if (!isLicenseCheckEnabled)
            {
                return true;
            }

            try
            {
                MemoryCache cache = MemoryCache.Default;
                // Any non-empty cached value counts as valid, and only "1" is ever stored; the key
                // changes whenever the Jira URL string changes.
                string isLicenseValidFromCasheForThisJiraUri = cache["o2j_license_" + userProperties.getJiraUrl().GetHashCode()] as string;
                if (!String.IsNullOrEmpty(isLicenseValidFromCasheForThisJiraUri))
                {
                    logger.Debug("License status from cache: " + userProperties.getJiraUrl().GetHashCode() + " - " + isLicenseValidFromCasheForThisJiraUri);
                    return true;
                }
                else
                {
                    logger.Debug("License status: nothing in cache");
                    // Exceptions from the REST call propagate to the catch blocks below.
                    GetLicenseStatusFromJira();

                    if (licenseStatus != null)
                    {
                        // Status "1" or "2" counts as licensed; null or any other value falls
                        // through to the warnings.
                        if (licenseStatus.Equals("1") || licenseStatus.Equals("2"))
                        {
                            // This is the only path that writes to the cache, so failures are
                            // re-checked against the server on every call.
                            if (IsPluginVersionGreaterOrEqual())
                            {
                                AddLicenseStateToCache();
                                return true;
                            }
                        }  
                    }

                    // Here a status of "1" or "2" can only mean the version comparison failed, so
                    // the add-in-newer warning is shown; any other status gets the invalid-license
                    // text with the server's info.
                    if (licenseStatus != null && IsAddinVersionGreaterThanPluginAndPluginLicenseValid())
                    {
                        String warningMessage = String.Format(resMan.GetString("licenseAddinNewerThanPlugin"), GetAddinVersion(), licenseVersion);
                        MessageBox.Show(warningMessage, resMan.GetString("licenseMessageBoxLabel"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        return false;
                    }
                    else
                    {
                        String warningMessage = String.Format(resMan.GetString("licenseInvalid"), licenseInfo);
                        MessageBox.Show(warningMessage, resMan.GetString("licenseMessageBoxLabel"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        return false;
                    }      
                }
            }
            catch (O2JJiraRestException e)
            {
                String warningMessage = String.Format(resMan.GetString("licenseInaccessible"), e.Message);
                MessageBox.Show(warningMessage, resMan.GetString("licenseMessageBoxLabel"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, resMan.GetString("error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        private void AddLicenseStateToCache()
        {
            MemoryCache cache = MemoryCache.Default;
            CacheItemPolicy policy = new CacheItemPolicy();
            // The expiry is absolute, so the entry drops after 24 hours however often it is read,
            // forcing a new server query.
            policy.AbsoluteExpiration = DateTimeOffset.Now.AddHours(CACHING_TIME_IN_HOURS);
            cache.Set("o2j_license_" + userProperties.getJiraUrl().GetHashCode(), "1", policy);
        }

        private bool IsPluginVersionGreaterOrEqual()
        {
            // A cloud deployment passes without any version comparison.
            if (!String.IsNullOrEmpty(userProperties.getJiraDeploymentType()) && userProperties.getJiraDeploymentType().ToLower().Contains("cloud"))
            {
                return true;
            }

            // license plugin version should be newer or equal than add-in version
            Version addinVersion = Assembly.GetExecutingAssembly().GetName().Version;

            // The version parts are joined without separators: add-in 1.10.0 gives 1100, while
            // plugin "1.9.5" gives 195, so 195 < 1100 fails the check.
            int addinVersionValue = int.Parse(addinVersion.Major.ToString() + addinVersion.Minor.ToString() + addinVersion.Build.ToString());
            // licenseVersion must be non-null, dot-separated digits; otherwise int.Parse throws,
            // and IsLicenseValid's general catch reports the error.
            int pluginVersionValue = int.Parse(licenseVersion.Replace(".", ""));

            return pluginVersionValue >= addinVersionValue;
        }

        private String GetAddinVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        private bool IsAddinVersionGreaterThanPluginAndPluginLicenseValid()
        {
            // This is computed for every status, so it parses licenseVersion even when the status
            // alone decides the result.
            bool isOlderVersionCheckerOn = IsPluginVersionGreaterOrEqual();
            // && binds tighter than ||, so status "1" returns true on its own, while "2" returns
            // true only when the plugin version is lower.
            if (licenseStatus.Equals("1") || licenseStatus.Equals("2") && !isOlderVersionCheckerOn)
            {
                return true;
            }

            return false;
        }

        private void GetLicenseStatusFromJira()
        {
            try
            {
                IJiraRemoteClient client;
                // The deployment type selects the client argument, "o2j_cloud" for cloud and "o2j"
                // otherwise.
                if (!String.IsNullOrEmpty(userProperties.getJiraDeploymentType()) && userProperties.getJiraDeploymentType().ToLower().Contains("cloud"))
                {
                    client = new JiraRestClient("o2j_cloud");
                }
                else
                {
                    client = new JiraRestClient("o2j");
                }
                // These fields stay on the instance and are overwritten by each server query.
                License ext_pluginVersion = client.GetLicenseInfo();
                licenseStatus = ext_pluginVersion.Status;
                licenseInfo = ext_pluginVersion.Info;
                licenseVersion = ext_pluginVersion.Version;

                if (logging)
                {
                    logger.Debug("License status: " + licenseStatus + ", info: " + licenseInfo + ", version: " + licenseVersion);
                }
            }
            catch (Exception)
            {
                // The exception is rethrown unchanged so that IsLicenseValid's handlers choose the
                // message.
                throw;
            }
            
        }
    }
}
