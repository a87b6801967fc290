// Stand-in for XNA 4.0's Microsoft.Xna.Framework.GamerServices.GamerPrivilegeException, which
// MonoGame lacks: thrown when the profile may not do what was asked; here by NetworkSession.Create /
// Find for a PlayerMatch (LIVE) session, since the only profile is signed in locally.
using System;

namespace Microsoft.Xna.Framework.GamerServices
{
    public class GamerPrivilegeException : Exception
    {
        public GamerPrivilegeException()
            : base("The gamer does not have the privilege this operation needs.")
        {
        }

        public GamerPrivilegeException(string message)
            : base(message)
        {
        }

        public GamerPrivilegeException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
