// Stand-in for System.DirectoryServices.AccountManagement off Windows, where Active Directory can't be
// had: the domain's accounts come from the file that DOMAIN_USERS names, one a line: DOMAIN\name, a tab,
// the account's SID.
using System.IO;
using System.Linq;

namespace System.DirectoryServices.AccountManagement
{
    public enum ContextType
    {
        Domain
    }

    public class PrincipalContext
    {
        public PrincipalContext(ContextType contextType)
        {
        }
    }

    public class UserPrincipal
    {
        // The SID as written: Program only calls its ToString().
        public string Sid { get; private set; }

        public static UserPrincipal FindByIdentity(PrincipalContext context, string identityValue)
        {
            return File.ReadLines(Environment.GetEnvironmentVariable("DOMAIN_USERS"))
                .Select(line => line.Split('\t'))
                .Where(account => string.Equals(account[0], identityValue, StringComparison.OrdinalIgnoreCase))
                .Select(account => new UserPrincipal { Sid = account[1] })
                .FirstOrDefault();
        }
    }
}
