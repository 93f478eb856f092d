using CredentialForms;
using System;
using System.IO;

namespace SolneTro.CredentialProvider
{
    public static class Logger
    {
        public static void Write(string message)
        {
            try
            {
                File.AppendAllText(Common.GetInstallDir() + "credential-forms.log",
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff ") + message + Environment.NewLine);
            }
            catch
            {
                // Logging never breaks the caller
            }
        }
    }
}
