using System.Runtime.InteropServices;

namespace CredentialForms
{
    [ClassInterface(ClassInterfaceType.None)]
    public class LogonStateImpl : LogonState
    {
        public bool Connected { get; set; }
        public bool PasswordRequired { get; set; }
        public string ResetPasswordText { get; set; }
        public string AccountUnlockText { get; set; }
        public string PasswordlessLoginText { get; set; }
        public string VPNLoginText { get; set; }
        public bool AllowPasswordOnly { get; set; }
        public bool AutoStartPasswordless { get; set; }
        public bool SolneTroDirectory { get; set; }
    }
}
