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

    public class PrincipalContext : IDisposable
    {
        public PrincipalContext(ContextType contextType)
        {
        }

        // No connection is held: each lookup opens and closes the file itself.
        public void Dispose()
        {
        }
    }

    public class UserPrincipal : IDisposable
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

        public void Dispose()
        {
        }
    }
}
