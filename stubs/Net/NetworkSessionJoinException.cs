// Stand-in for XNA 4.0's Microsoft.Xna.Framework.Net.NetworkSessionJoinException, which MonoGame
// lacks: a failed join, with the reason in JoinError (read by NetworkErrorScreen).
using System;

namespace Microsoft.Xna.Framework.Net
{
    public class NetworkSessionJoinException : NetworkException
    {
        private readonly NetworkSessionJoinError joinError;

        public NetworkSessionJoinException(NetworkSessionJoinError joinError)
            : this(DefaultMessage(joinError), joinError)
        {
        }

        public NetworkSessionJoinException(string message, NetworkSessionJoinError joinError)
            : base(message)
        {
            this.joinError = joinError;
        }

        public NetworkSessionJoinError JoinError
        {
            get { return joinError; }
        }

        private static string DefaultMessage(NetworkSessionJoinError joinError)
        {
            switch (joinError)
            {
                case NetworkSessionJoinError.SessionFull:
                    return "The session is full.";
                case NetworkSessionJoinError.SessionNotFound:
                    return "The session was not found.";
                default:
                    return "The session cannot be joined.";
            }
        }
    }
}
