/*
 * Holds the name, password, description and groups used to build a local account, with a group
 * list that rejects duplicates matched by name or SID.
 */
using System.Collections.Generic;
using System.Security.Principal;

namespace CredentialForms
{
    public class UserInformation
    {
        public string Username { get; internal set; }
        public string Password { get; internal set; }
        public string Description { get; internal set; }
        public string Fullname { get; internal set; }
        public List<GroupInformation> Groups { get; internal set; }

      /// <summary>
      /// Groups must already be set, since nothing here creates it. The method returns true only
      /// when the group was added.
      /// </summary>
      internal bool AddGroup(GroupInformation group)
      {
        if (!InGroup(group))
        {
          // We don't already have it, add it and return true
          Groups.Add(group);
          return true;
        }
        return false;
      }

      /// <summary>
      /// A name match counts as membership and copies a missing SID onto the stored entry. Without
      /// a name match, two non-null SIDs that compare equal also match.
      /// </summary>
      internal bool InGroup(GroupInformation group)
      {
        foreach (var g in Groups)
        {
          if (g.Name == group.Name)
            {
            // Matched by name, make sure our SID is updated
            if (g.SID == null && group.SID != null)
              g.SID = group.SID;
            return true;
            }
          else if (g.SID != null && group.SID != null && g.SID == group.SID)
          {
            return true;
          }
        }
        return false;
      }
    }
  }
