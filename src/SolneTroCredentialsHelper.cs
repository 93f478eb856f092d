/*
 * Declares the interop contracts a logon front end calls. The helper interface reports logon state
 * for a scheme, domain and user, runs the MFA check, and opens the unlock and password-reset
 * dialogs. It also syncs a local account and starts a VPN client. LogonState and LogonResult are
 * read-only views of the objects the helper returns. The fixed Guid attributes give each interface
 * a stable identifier for COM interop.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace CredentialForms
{
    [Guid("4E01E7D8-9237-4C6B-85B9-C0ED210071E6")]
    public interface SolneTroCredentialsHelper
    {
        /// <summary>
        /// pWindow is an integer window handle. A null username asks the server for the general
        /// state rather than the state of one user.
        /// </summary>
        LogonState GetLogonState(int pWindow, string scheme, string domain, string username);
        bool CreateOrUpdateDirectoryAccount(string username, string password);
        /// <summary>
        /// The result carries the domain, username and password as read back after the dialog, so
        /// callers log on with those values rather than their inputs.
        /// </summary>
        LogonResult ShowMFADialog(IWin32Window hwnd, string scheme, string domain, string username, string password);
        void ShowAccountUnlockDialog(int pHwnd);
        void ShowPasswordResetDialog(IntPtr pHwnd);
        bool IsMultiFactorAuthenticationRequired(string scheme, string domain, string username);
        bool IsPasswordCached(string domain, string username);
        string GetURL();
        string GetInstallDir();
        void StartVPNConnection(string domain, string username);
        bool IsVPNConnectionAvailable();
    }

    [Guid("B0C1E664-BA74-46CF-AB9B-48718CBD6CCA")]
    public interface LogonState
    {
        bool Connected {get;}
        bool PasswordRequired { get; }
        string ResetPasswordText {get;}
        string AccountUnlockText { get; }
        string PasswordlessLoginText { get; }
        string VPNLoginText { get; }
        bool AllowPasswordOnly { get; }
        bool AutoStartPasswordless { get; }
        bool SolneTroDirectory { get; }
    }

    [Guid("10F2C3D2-4EC7-4A5A-952C-E200D0FF46ED")]
    public interface LogonResult
    {
        bool Connected { get; }
        /// <summary>
        /// MFARequired separates an MFA attempt that failed (MFARequired true, Success false) from
        /// a check where MFA was not asked for or the server was not reached.
        /// </summary>
        bool MFARequired { get; }
        bool Success { get; }
        string Domain { get; }
        string Username { get; }
        string Password { get; }
    }
}
