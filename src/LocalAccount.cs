using SolneTro.CredentialProvider;
using System.DirectoryServices.AccountManagement;

namespace CredentialForms
{
    class LocalAccount
    {
        private readonly UserInformation userInformation;

        public LocalAccount(UserInformation userInformation)
        {
            this.userInformation = userInformation;
        }

        public void SyncToLocalUser()
        {
            using (var context = new PrincipalContext(ContextType.Machine))
            {
                var user = UserPrincipal.FindByIdentity(context, IdentityType.SamAccountName, userInformation.Username);
                if (user == null)
                {
                    Logger.Write("Creating local account " + userInformation.Username);
                    user = new UserPrincipal(context) { SamAccountName = userInformation.Username };
                }
                else
                    Logger.Write("Updating local account " + userInformation.Username);

                using (user)
                {
                    user.SetPassword(userInformation.Password);
                    user.Description = userInformation.Description;
                    if (!string.IsNullOrEmpty(userInformation.Fullname))
                        user.DisplayName = userInformation.Fullname;
                    user.Save();

                    foreach (var groupInformation in userInformation.Groups)
                    {
                        using (var group = GroupPrincipal.FindByIdentity(context, groupInformation.Name))
                        {
                            if (group == null)
                                Logger.Write("No local group " + groupInformation.Name);
                            else if (!group.Members.Contains(user))
                            {
                                Logger.Write("Adding " + userInformation.Username + " to " + groupInformation.Name);
                                group.Members.Add(user);
                                group.Save();
                            }
                        }
                    }
                }
            }
        }
    }
}
