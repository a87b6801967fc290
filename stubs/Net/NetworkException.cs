// Stand-in for XNA 4.0's Microsoft.Xna.Framework.Net.NetworkException, which MonoGame lacks:
// the base of the networking errors NetworkErrorScreen tells apart.
using System;

namespace Microsoft.Xna.Framework.Net
{
    public class NetworkException : Exception
    {
        public NetworkException()
            : base("A networking error occurred.")
        {
        }

        public NetworkException(string message)
            : base(message)
        {
        }

        public NetworkException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
