// Stand-in for the WTS and advapi32 calls that find the user of the interactive session and act
// as that user. This machine has no session for the service to look into: the user is the one
// this process runs as, whose token is WindowsIdentity's, and acting as that user needs no
// impersonation.
using System;
using System.Security.Principal;

namespace TunnelClient
{
    public class ImpersonationHelper
    {
        public bool ImpersonateLoggedInUser()
        {
            return true;
        }

        public IntPtr ImpersonatedUserToken()
        {
            return WindowsIdentity.GetCurrent().Token;
        }

        public void RevertImpersonation()
        {
        }

        public bool GetCurrentUserToken(ref IntPtr token)
        {
            token = WindowsIdentity.GetCurrent().Token;
            return true;
        }
    }
}
