using System.Runtime.InteropServices;

namespace CredentialForms
{
    [ClassInterface(ClassInterfaceType.None)]
    public class LogonResultImpl : LogonResult
    {
        public LogonResultImpl(bool connected, bool mfaRequired, bool success, string domain, string username, string password)
        {
            Connected = connected;
            MFARequired = mfaRequired;
            Success = success;
            Domain = domain;
            Username = username;
            Password = password;
        }

        public bool Connected { get; }
        public bool MFARequired { get; }
        public bool Success { get; }
        public string Domain { get; }
        public string Username { get; }
        public string Password { get; }
    }
}
