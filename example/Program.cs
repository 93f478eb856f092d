using System;

namespace CredentialForms.Example
{
    // Does the native credential provider's part: creates the helper and calls it through its COM interface.
    static class Program
    {
        const string Usage = @"usage: CredentialForms.Example.exe COMMAND
  state SCHEME [DOMAIN USERNAME]
  mfa-required SCHEME DOMAIN USERNAME
  mfa SCHEME DOMAIN USERNAME PASSWORD
  unlock | reset
  account USERNAME PASSWORD
  vpn DOMAIN USERNAME
  settings";

        [STAThread]
        static int Main(string[] args)
        {
            SolneTroCredentialsHelper helper = new SolneTroCredentialsHelperImpl();
            switch ((args.Length > 0 ? args[0] : "") + " " + args.Length)
            {
                case "state 2":
                case "state 4":
                    Print(helper.GetLogonState(0, args[1], args.Length > 2 ? args[2] : null, args.Length > 3 ? args[3] : null));
                    break;
                case "mfa-required 4":
                    Console.WriteLine("MFARequired: " + helper.IsMultiFactorAuthenticationRequired(args[1], args[2], args[3]));
                    break;
                case "mfa 5":
                    Print(helper.ShowMFADialog(null, args[1], args[2], args[3], args[4]));
                    break;
                case "unlock 1":
                    helper.ShowAccountUnlockDialog(0);
                    break;
                case "reset 1":
                    helper.ShowPasswordResetDialog(IntPtr.Zero);
                    break;
                case "account 3":
                    Console.WriteLine("Result: " + helper.CreateOrUpdateDirectoryAccount(args[1], args[2]));
                    break;
                case "vpn 3":
                    Console.WriteLine("VPNAvailable: " + helper.IsVPNConnectionAvailable());
                    helper.StartVPNConnection(args[1], args[2]);
                    break;
                case "settings 1":
                    Console.WriteLine("URL: " + helper.GetURL());
                    Console.WriteLine("InstallDir: " + helper.GetInstallDir());
                    Console.WriteLine("PasswordCached: " + helper.IsPasswordCached(null, null));
                    break;
                default:
                    Console.Error.WriteLine(Usage);
                    return 1;
            }
            return 0;
        }

        static void Print<T>(T value)
        {
            foreach (var property in typeof(T).GetProperties())
                Console.WriteLine(property.Name + ": " + property.GetValue(value));
        }
    }
}
