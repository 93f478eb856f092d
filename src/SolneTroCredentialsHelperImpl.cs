/*
 * Runs each network or account step as a VerifyForm operation and shows the form as a dialog owned
 * by the current foreground window. Results are written to variables captured by the operation
 * lambda and read after ShowDialog returns. Logon state from the server's state endpoint is cached
 * per scheme, domain and username for the life of the process, but only after the server answered.
 * MFA, account unlock and password reset open a Browser dialog. VPN start reads registry settings,
 * launches an external client and waits for it to exit.
 */
using CredentialForms.Properties;
using SolneTro.CredentialProvider;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace CredentialForms
{
    [ClassInterface(ClassInterfaceType.None), Guid("58F4B87D-9930-49A8-A643-832BB5BFA273")]
    public class SolneTroCredentialsHelperImpl : SolneTroCredentialsHelper
    {
        /// <summary>
        /// The handle comes back as an int, so it is wrapped in an IntPtr for Control.FromHandle.
        /// FromHandle returns null for a window that is not a WinForms control of this process, and
        /// the dialogs then open without an owner.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        static extern int GetForegroundWindow();

        /// <summary>
        /// The dictionary is static, so all helper instances share it and it lasts for the whole
        /// process. Entries are never removed. Example key: scheme "logon", domain "CORP" and a
        /// null username give "logon,CORP,".
        /// </summary>
        private static Dictionary<string, LogonStateImpl> cachedStates = new Dictionary<string, LogonStateImpl>();

        public LogonState GetLogonState(int pWindow, string scheme, string domain, string username)
        {
            LogonStateImpl state;

            Logger.Write("Getting logon " + scheme + " state for " + domain + "\\" + username);

            // Is this in the cache already?
            string cacheKey = scheme + "," + domain + "," + username;
            // A cache hit skips both the dialog and the server. Only connected states are stored,
            // so an offline lookup is retried on every call.
            if (cachedStates.TryGetValue(cacheKey, out state))
                return state;

            var v = new VerifyForm();
            state = new LogonStateImpl();
            v.Operation = proxy =>
            {
                v.SetText("Checking Logon State");
                // These defaults describe the offline case: password required, the standard link
                // texts, and password-only login taken from the stored networkless policy. A blank
                // URL or an unsuccessful response leaves them unchanged.
                state.Connected = false;
                state.PasswordlessLoginText = "";
                state.PasswordRequired = true;
                state.ResetPasswordText = "Reset Password";
                state.AccountUnlockText = "Unlock Account";
                state.VPNLoginText = "Start VPN Connection";
                state.AutoStartPasswordless = false;
                state.AllowPasswordOnly = Common.GetNetworklessPolicy();

                try
                {
                    var URL = Common.GetURL();
                    Logger.Write("Using URL " + URL);
                    if (!string.IsNullOrWhiteSpace(URL))
                    {

                        string response;
                        if (username == null)
                            response = HttpClient.ReadString(URL + "app/api/winlogin/v4/state");
                        else
                            response = HttpClient.ReadString(URL + "app/api/winlogin/v4/state/" + domain + "/" + username);
                        var status = JsonConvert.DeserializeObject<CredentialProviderStatus>(response);
                        if (status.success)
                        {
                            v.SetText("Updating Logon State");
                            Logger.Write("Got credential provider state from " + URL);
                            state.Connected = true;
                            state.PasswordlessLoginText = status.resource.cachedPasswordText;
                            state.ResetPasswordText = status.resource.resetText;
                            state.AccountUnlockText = status.resource.unlockText;
                            state.VPNLoginText = status.resource.loginText;
                            state.PasswordRequired = status.resource.providePassword;
                            state.AutoStartPasswordless = status.resource.autoStartPasswordless;
                            state.AllowPasswordOnly = status.resource.allowPasswordOnly;
                            state.SolneTroDirectory = status.resource.solneTroDirectory;

                            // Passes the server's password-only setting to
                            // UpdateNetworklessPolicy, the counterpart of the GetNetworklessPolicy
                            // call that seeded the default.
                            Common.UpdateNetworklessPolicy(status.resource.allowPasswordOnly);
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any exception here, whether a network error or a parse failure, is logged.
                    // The two-second sleep keeps the failure text on the form before the operation
                    // ends.
                    Logger.Write("Failed to get credential provider state");
                    Logger.Write(e.Message);
                    v.SetText("State Update Failed!");
                    System.Threading.Thread.Sleep(2000);
                }
            };
            // The owner is looked up when the dialog is about to be shown, so it is whatever
            // window is in the foreground at that moment.
            var w = Control.FromHandle(new IntPtr(GetForegroundWindow()));

            v.ShowDialog(w);

            // Only a state the server confirmed is cached, so offline defaults are never reused.
            if (state.Connected)
                cachedStates.Add(cacheKey, state);

            Logger.Write(string.Format("Allow Networkless Login: {0}", state.AllowPasswordOnly));
            Logger.Write(string.Format("Autostart: {0}", state.AutoStartPasswordless));
            Logger.Write(string.Format("Connected: {0}", state.Connected));
            Logger.Write("Passwordless Text: " + state.PasswordlessLoginText);
            Logger.Write(string.Format("Password Required: {0}", state.PasswordRequired));
            Logger.Write("Reset Text: " + state.ResetPasswordText);
            Logger.Write("Unlock text: " + state.AccountUnlockText);
            Logger.Write("VPN Text: " + state.VPNLoginText);
            Logger.Write(string.Format("Is SolneTro Directory: {0}", state.SolneTroDirectory));

            return state;
        }

        /// <summary>
        /// Builds a UserInformation with an empty group list and syncs it to a local account inside
        /// the verify dialog. synchronized is set only after SyncToLocalUser returns, so a throw
        /// from that call leaves the result false.
        /// </summary>
        public bool CreateOrUpdateDirectoryAccount(string username, string password)
        {

            Logger.Write("Looking up user account " + username);
            var v = new VerifyForm();
            bool synchronized = false;
            v.Operation = proxy =>
            {
                // The operation receives its form as proxy, and the cast expects it to be a
                // VerifyForm.
                var verifyForm = (VerifyForm)proxy;
                verifyForm.SetText("Synchronizing User with Directory");

                var userInformation = new UserInformation()
                {
                    Username = username,
                    Password = password,
                    Fullname = "",
                    Description = "SolneTro Directory User",
                    Groups = new List<GroupInformation>()
                };

                System.Threading.Thread.Sleep(1000);

                var localAccount = new LocalAccount(userInformation);
                localAccount.SyncToLocalUser();
                synchronized = true;


            };
            var w = Control.FromHandle(new IntPtr(GetForegroundWindow()));
            v.ShowDialog(w);

            return synchronized;

        }

        public LogonResult ShowMFADialog(IWin32Window hwnd, string scheme, string domain, string username, string password)
        {
            var v = new VerifyForm();
            // Only the Connected flag of this state object is used later, to build the non-MFA
            // result.
            var logonState = new LogonStateImpl();
            bool mfaRequired = false;
            v.Operation = proxy =>
            {
                System.Threading.Thread.Sleep(500);
                v.SetText("Checking MFA Policy");
                Logger.Write("Checking MFA status of user " + username);
                try
                {
                    // The server's success flag means that MFA is required for this domain, user
                    // and scheme. Example: success false with the server reachable gives Connected
                    // true and MFARequired false.
                    var response = HttpClient.ReadString(Common.GetURL() + "app/api/winlogin/v4/mfa/" + domain + "/" + username + "/" + scheme);
                    var status = JsonConvert.DeserializeObject<RequestStatus>(response);
                    Logger.Write(string.Format("MFA status returned {0} with message {1}", status.success, status.message));
                    // Connected is set only after the response is read and logged, so a network or
                    // JSON failure leaves it false.
                    logonState.Connected = true;
                    mfaRequired = status.success;
                }
                catch (Exception e)
                {
                    Logger.Write(e.StackTrace);
                }
                System.Threading.Thread.Sleep(500);
            };
            var w = Control.FromHandle(new IntPtr(GetForegroundWindow()));
            v.ShowDialog(w);

            if (mfaRequired)
            {
                // Initialize is called before every Browser is built in this class.
                Browser.Initialize();
                var b = new Browser(GetURL());

                b.Scheme = scheme;
                b.Domain = domain;
                b.Username = username;
                b.Password = password;

                b.ShowDialog(w);

                // Connected and MFARequired are fixed to true here, Success comes from the
                // browser, and the credentials are read back from it.
                return new LogonResultImpl(
                    true,
                    true,
                    b.isAuthenticated(),
                    b.Domain,
                    b.Username,
                    b.Password
                );
            }
            // Reached when MFA is not required or the check failed, and Connected tells the two
            // apart. Example: an unreachable server gives false, false, false with the caller's
            // credentials unchanged.
            return new LogonResultImpl(
                    logonState.Connected,
                    false,
                    false,
                    domain,
                    username,
                    password
                );
        }

        public void ShowAccountUnlockDialog(int pHwnd)
        {
            Browser.Initialize();
            var b = new Browser(GetURL());

            // The credentials are blank, so the unlock page starts with no user filled in. The
            // dialog is owned by the foreground window.
            b.Scheme = "accountUnlock";
            b.Username = "";
            b.Domain = "";
            b.Password = "";

            var owner = Control.FromHandle(new IntPtr(GetForegroundWindow()));
            b.ShowDialog(owner);
        }

        public void ShowPasswordResetDialog(IntPtr pHwnd)
        {
            Browser.Initialize();
            var b = new Browser(GetURL());

            // Works the same way as the unlock dialog but uses the passwordReset scheme.
            b.Scheme = "passwordReset";
            b.Username = "";
            b.Domain = "";
            b.Password = "";

            var owner = Control.FromHandle(new IntPtr(GetForegroundWindow()));
            b.ShowDialog(owner);
        }

        public string GetURL()
        {
            return Common.GetURL();
        }

        public bool IsMultiFactorAuthenticationRequired(string scheme, string domain, string username)
        {
            return Common.IsMultiFactorAuthenticationRequired(scheme, domain, username);
        }

        public string GetInstallDir()
        {
            return Common.GetInstallDir();
        }

        /// <summary>
        /// This explicit interface member is reachable only through the interface, and it returns
        /// false for every domain and user.
        /// </summary>
        bool SolneTroCredentialsHelper.IsPasswordCached(string domain, string username)
        {
            return false;
        }

        public bool IsVPNConnectionAvailable()
        {
            // Returns false at once when the InstallDir value is absent. Otherwise it adds a
            // trailing backslash if needed, appends the client executable name and checks that the
            // file exists.
            string InstallPath = (string)Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\Software\\SolneTro\\VPN", "InstallDir", null);
            if (InstallPath == null)
                return false;
            else
            {
                if (!InstallPath.EndsWith("\\"))
                    InstallPath += "\\";
                InstallPath += "solnetro-vpn-gui-remote.exe";
                return File.Exists(InstallPath);
            }
        }

        public void StartVPNConnection(string domain, string username)
        {
            // All failures below are logged and swallowed, so the caller learns nothing about the
            // outcome.
            if (!IsVPNConnectionAvailable())
            {
                Logger.Write("VPN client is not available");
                return;
            }

            try
            {
                Logger.Write("Getting VPN client options from registry");
                string vpnConnection = (string)Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\Software\\SolneTro\\Credential Provider", "VPNConnection", null);
                // The default string applies when the value is missing. When the key itself is
                // missing, GetValue returns null, which the next check handles.
                string vpnOptions = (string)Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\Software\\SolneTro\\Credential Provider", "VPNOptions", "-BDMSTU");
                if (vpnOptions != null)
                {
                    // The placeholders are replaced with quoted values whose inner quotes are
                    // backslash-escaped. Example: "-u ${username}" with al"ice becomes -u
                    // "al\"ice", and a null name becomes "".
                    vpnOptions = vpnOptions.Replace("${domain}", "\"" + domain?.Replace("\"", "\\\"") + "\"");
                    vpnOptions = vpnOptions.Replace("${username}", "\"" + username?.Replace("\"", "\\\"") + "\"");
                }

                System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo();
                psi.FileName = GetVPNClientPath();
                // UseShellExecute must be false for output redirection. Reading all output before
                // WaitForExit keeps a full pipe from blocking the client.
                psi.UseShellExecute = false;
                psi.RedirectStandardOutput = true;
                psi.CreateNoWindow = true;
                if (vpnConnection != null)
                {
                    // In the connection string the placeholders are substituted raw, and the whole
                    // string is quoted and escaped once. Example: "${domain}-vpn" with CORP gives
                    // --create "CORP-vpn".
                    vpnConnection = vpnConnection.Replace("${domain}", domain);
                    vpnConnection = vpnConnection.Replace("${username}", username);
                    psi.Arguments = "-- " + vpnOptions + " --create \"" + vpnConnection.Replace("\"", "\\\"") + "\"";
                }
                else
                {
                    // Example: CORP and alice give --as-user "CORP\alice". A null domain gives
                    // "\alice".
                    string asUser = (domain + "\\" + username).Replace("\"", "\\\"");
                    psi.Arguments = "-- " + vpnOptions + " --as-user \"" + asUser + "\" --connect";
                }
                Logger.Write("Starting VPN client with " + psi.Arguments);
                var p = System.Diagnostics.Process.Start(psi);
                p.StandardOutput.ReadToEnd();
                p.WaitForExit();

                Logger.Write(string.Format("Got exit code {0}", p.ExitCode));
            }
            catch (Exception e)
            {
                Logger.Write(e.Message);
                Logger.Write(e.StackTrace);
            }
        }

        public string GetVPNClientPath()
        {
            // Uses the same lookup as IsVPNConnectionAvailable, but throws when InstallDir is
            // missing and does not check that the file exists. StartVPNConnection runs the
            // availability check first.
            string InstallPath = (string)Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\Software\\SolneTro\\VPN", "InstallDir", null);
            if (InstallPath == null)
                throw new Exception("No VPN client installation is available");
            else
            {
                if (!InstallPath.EndsWith("\\"))
                    InstallPath += "\\";
                InstallPath += "solnetro-vpn-gui-remote.exe";
                return InstallPath;
            }
        }
    }

    /// <summary>
    /// Json.NET binds the mfa endpoint's response to these properties by name, and success is read
    /// as the MFA-required flag.
    /// </summary>
    internal class RequestStatus
    {
        public string message { get; set; }
        public bool success { get; set; }
    }

}
