using SolneTro.CredentialProvider;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Windows.Forms;

namespace CredentialForms
{
    public static class Common
    {
        /// <summary>
        /// Software and SOFTWARE below name the same key, since registry paths are
        /// case-insensitive.
        /// </summary>
        private const string ROOT_PROFILE_KEY = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\ProfileList";
        [DllImport("userenv.dll", EntryPoint = "DeleteProfile")]
        private static extern bool DeleteProfile(string sidString, string path, string machine);
        /// <summary>
        /// Throws KeyNotFoundException when the ProfileList key cannot be opened or has no subkey
        /// for the SID; returns null if ProfileImagePath is absent.
        /// </summary>
        public static string GetProfileDir(SecurityIdentifier sid)
        {
            using (RegistryKey Key = Registry.LocalMachine.OpenSubKey(ROOT_PROFILE_KEY))
            {
                if (null != Key)
                {
                    foreach (string SubKeyName in Key.GetSubKeyNames())
                    {
                        // SID strings can differ in case from the subkey names.
                        if (string.Equals(SubKeyName, sid.ToString(), StringComparison.OrdinalIgnoreCase))
                        {
                            using (RegistryKey SubKey = Registry.LocalMachine.OpenSubKey(string.Format(@"{0}\{1}", ROOT_PROFILE_KEY, SubKeyName)))
                            {
                                return (string)SubKey.GetValue("ProfileImagePath", null, RegistryValueOptions.None);
                            }
                        }
                    }
                    throw new KeyNotFoundException(string.Format("Unable to find value for: {0}", sid));
                }
                throw new KeyNotFoundException(string.Format("Unable to open registry key"));
            }
        }
        /// <summary>
        /// Null path and machine leave the profile path to the SID lookup and act on the local
        /// machine.
        /// </summary>
        public static bool DeleteProfile(SecurityIdentifier sid)
        {
            return DeleteProfile(sid.ToString(), null, null);
        }

        /// <summary>
        /// Any failure, network or parsing, is logged and treated as MFA not required.
        /// </summary>
        public static bool IsMultiFactorAuthenticationRequired(string scheme, string domain, string username)
        {
            Logger.Write("Checking MFA status of user " + username);
            try
            {
                // Null parts become empty path segments, in the order domain, username, scheme.
                RequestStatus requestStatus = JsonConvert.DeserializeObject<RequestStatus>(HttpClient.ReadString(GetURL() + "app/api/winlogin/v4/mfa/" + Uri.EscapeDataString(domain ?? "") + "/" + Uri.EscapeDataString(username ?? "") + "/" + Uri.EscapeDataString(scheme ?? "")));
                Logger.Write(string.Format("MFA status returned {0} with message {1}", requestStatus.success, requestStatus.message));
                return requestStatus.success;
            }
            catch (Exception ex)
            {
                Logger.Write(ex.StackTrace);

            }
            return false;

        }
        public static string GetNameFromSid(string value)
        {
            String name = "";
            if (value != null)
            {
                SecurityIdentifier sid = new SecurityIdentifier(value);
                name = sid.Translate(typeof(NTAccount)).ToString();
            }
            return name;
        }
        public static string GetURL()
        {
            string url = (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\SolneTro\Credential Provider", "Url", null);
            if (url != null)
            {
                if (!url.EndsWith("/"))
                    url += "/";
                if (!url.StartsWith("http"))
                    url = "https://" + url;
            }
            return url;
        }
        /// <summary>
        /// Defaults apply only when the value is missing; the cast expects a DWORD.
        /// </summary>
        public static int GetUIDelay()
        {
            return (int)Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\SolneTro\Credential Provider", "UIDelay", 1000);
        }

        internal static int GetNetworkRetryPeriod()
        {
            return (int)Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\SolneTro\Credential Provider", "NetworkRetryPeriod", 1000);
        }

        internal static int GetNetworkRetryAttempts()
        {
            return (int)Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\SolneTro\Credential Provider", "NetworkRetryAttempts", 3);
        }

        public static int GetNetworkTimeout()
        {
            return (int)Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\SolneTro\Credential Provider", "NetworkTimeout", 5000);
        }

        /// <summary>
        /// Any stored value other than 1 disables networkless login.
        /// </summary>
        public static bool GetNetworklessPolicy()
        {
            return (int)Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\SolneTro\Credential Provider", "AllowNetworklessLogin", 1) == 1;
        }
        /// <summary>
        /// Always ends with a backslash so callers can append file names such as brand.png.
        /// </summary>
        public static string GetInstallDir()
        {
            string installDir = (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\SolneTro\Credential Provider", "InstallDir", null);
            if (installDir == null)
            {
                installDir = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + @"\LogonBox\Credential Provider";
            }
            if (!installDir.EndsWith(@"\"))
            {
                installDir += @"\";
            }
            return installDir;
        }

        public static void UpdateNetworklessPolicy(bool allowPasswordOnly)
        {
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\SolneTro\Credential Provider", "AllowNetworklessLogin", allowPasswordOnly ? 1 : 0);
        }
        public static string GetBackgroundColor()
        {
            return (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\SolneTro\Credential Provider", "BackgroundColor", "#1e0c51");
        }
        public static string GetForegroundColor()
        {
            return (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\SolneTro\Credential Provider", "ForegroundColor", "#ffffff");
        }
        public static void SetForegroundColor(string foreground)
        {
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\SolneTro\Credential Provider", "ForegroundColor", foreground);
        }

        public static void SetBackgroundColor(string background)
        {
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\SolneTro\Credential Provider", "BackgroundColor", background);
        }
        /// <summary>
        /// Uses the larger of the applied DPI and the override, or the override when the applied
        /// DPI reads 0. With the default override of 144, the scale is never below 1.5 unless
        /// OverrideDPI is lowered.
        /// </summary>
        public static System.Drawing.Size CalculateDPIAwareSize(int width, int height)
        {
            var systemDPI = (int)Registry.GetValue(@"HKEY_CURRENT_USER\Control Panel\Desktop\WindowMetrics", "AppliedDPI", 0);
            var overrideDPI = (int)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\SolneTro\Credential Provider", "OverrideDPI", 144);
            int dpi;
            if (systemDPI == 0)
                dpi = overrideDPI;
            else if (systemDPI > overrideDPI)
                dpi = systemDPI;
            else
                dpi = overrideDPI;
            // At 144 DPI, 200x100 becomes 300x150; fractions are truncated.
            var dpiFactor = dpi / 96d;
            int newWidth = (int)(width * dpiFactor);
            int newHeight = (int)(height * dpiFactor);
            Logger.Write(String.Format("Setting window size to {0}x{1} DPIFactor={2} AppliedDPI={3} SystemDPI={4}", newWidth, newHeight, dpiFactor, dpi, systemDPI));
            return new System.Drawing.Size(newWidth, newHeight);
        }
        /// <summary>
        /// A missing resource or undecodable data yields null.
        /// </summary>
        public static System.Drawing.Image GetDefaultImage()
        {
            string resourceName = "CredentialForms.solnetro.png";
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
            {
                try
                {
                    return System.Drawing.Image.FromStream(stream);
                }
                catch
                {
                }
            }
            return null;
        }
        /// <summary>
        /// Any read or decode failure yields null, as does a missing brand.png.
        /// </summary>
        internal static System.Drawing.Image GetBrandImage()
        {
            if (File.Exists(Common.GetInstallDir() + @"brand.png"))
            {
                try
                {
                    using (FileStream fs = File.OpenRead(Common.GetInstallDir() + @"brand.png"))
                    {
                        try
                        { 
                            return System.Drawing.Image.FromStream(fs);
                        } catch
                        {
                            // Ignored
                        }
                    }
                } catch
                {
                    // Ignored
                }
            }
            return null;
        }
    }
}
