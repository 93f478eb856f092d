// Stand-in for System.DirectoryServices.AccountManagement, which Mono does not have: only the members that
// CredentialForms' LocalAccount calls. The machine's local accounts are kept in one plain file, one line an account:
// name, SHA-256 of the password (hex), description, display name and groups, separated by tabs. Its path is the
// environment variable ACCOUNTMANAGEMENT_STORE, else accounts.txt beside this assembly. Groups are not kept apart:
// every group name is found, and its members are the accounts that name it.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace System.DirectoryServices.AccountManagement
{
    public enum ContextType { Machine, Domain, ApplicationDirectory }

    public enum IdentityType { SamAccountName, Name, UserPrincipalName, DistinguishedName, Sid, Guid }

    public class PrincipalContext : IDisposable
    {
        private readonly string store = Environment.GetEnvironmentVariable("ACCOUNTMANAGEMENT_STORE")
            ?? Path.Combine(Path.GetDirectoryName(typeof(PrincipalContext).Assembly.Location), "accounts.txt");

        public PrincipalContext(ContextType contextType)
        {
            if (contextType != ContextType.Machine)
                throw new NotSupportedException("Only the machine's accounts are kept here");
        }

        internal List<string[]> Read()
        {
            return File.Exists(store) ? File.ReadAllLines(store).Select(line => line.Split('\t')).ToList() : new List<string[]>();
        }

        internal void Write(string[] account)
        {
            var accounts = Read().Where(a => !string.Equals(a[0], account[0], StringComparison.OrdinalIgnoreCase)).ToList();
            accounts.Add(account);
            File.WriteAllLines(store, accounts.Select(a => string.Join("\t", a)));
        }

        public void Dispose()
        {
        }
    }

    public abstract class Principal : IDisposable
    {
        public string SamAccountName { get; set; }
        public string Description { get; set; }
        public string DisplayName { get; set; }

        public abstract void Save();

        public void Dispose()
        {
        }
    }

    public class UserPrincipal : Principal
    {
        private readonly PrincipalContext context;
        private string passwordHash = "";
        internal List<string> Groups = new List<string>();

        public UserPrincipal(PrincipalContext context)
        {
            this.context = context;
        }

        public static UserPrincipal FindByIdentity(PrincipalContext context, IdentityType identityType, string identityValue)
        {
            var account = context.Read().FirstOrDefault(a => string.Equals(a[0], identityValue, StringComparison.OrdinalIgnoreCase));
            return account == null ? null : new UserPrincipal(context)
            {
                SamAccountName = account[0],
                passwordHash = account[1],
                Description = account[2],
                DisplayName = account[3],
                Groups = account[4].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList()
            };
        }

        public void SetPassword(string newPassword)
        {
            using (var sha = SHA256.Create())
                passwordHash = string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(newPassword)).Select(b => b.ToString("x2")));
        }

        public override void Save()
        {
            context.Write(new[] { SamAccountName, passwordHash, Description ?? "", DisplayName ?? "", string.Join(",", Groups) });
        }
    }

    public class GroupPrincipal : Principal
    {
        public PrincipalCollection Members { get; private set; }

        public static GroupPrincipal FindByIdentity(PrincipalContext context, string identityValue)
        {
            return new GroupPrincipal { SamAccountName = identityValue, Members = new PrincipalCollection(identityValue) };
        }

        public override void Save()
        {
            foreach (var member in Members.Added)
                member.Save();
        }
    }

    public class PrincipalCollection
    {
        private readonly string group;
        internal readonly List<UserPrincipal> Added = new List<UserPrincipal>();

        internal PrincipalCollection(string group)
        {
            this.group = group;
        }

        public bool Contains(Principal principal)
        {
            return ((UserPrincipal)principal).Groups.Contains(group);
        }

        public void Add(Principal principal)
        {
            ((UserPrincipal)principal).Groups.Add(group);
            Added.Add((UserPrincipal)principal);
        }
    }
}
