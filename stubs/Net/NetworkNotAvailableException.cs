// Stand-in for XNA 4.0's Microsoft.Xna.Framework.Net.NetworkNotAvailableException, which MonoGame
// lacks: thrown by NetworkSession.Create/Find for a SystemLink session, since this stand-in has no
// network transport.
using System;

namespace Microsoft.Xna.Framework.Net
{
    public class NetworkNotAvailableException : NetworkException
    {
        public NetworkNotAvailableException()
            : base("The network is not available.")
        {
        }

        public NetworkNotAvailableException(string message)
            : base(message)
        {
        }

        public NetworkNotAvailableException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
