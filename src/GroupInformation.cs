using System.Security.Principal;

namespace CredentialForms
{
    /// <summary>
    /// Setters are internal so only this assembly fills it.
    /// </summary>
    public class GroupInformation
    {
        public string Name { get; internal set; }
        public string Description { get; internal set; }
        public SecurityIdentifier SID { get; internal set; }
    }
}
