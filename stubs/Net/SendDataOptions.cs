// Stand-in for XNA 4.0's Microsoft.Xna.Framework.Net.SendDataOptions, which MonoGame lacks.
// The game passes these to LocalNetworkGamer.SendData; the local loopback of this stand-in always
// delivers every packet, in order, so the option only states what the caller asked for.
namespace Microsoft.Xna.Framework.Net
{
    public enum SendDataOptions
    {
        None,
        Reliable,
        InOrder,
        ReliableInOrder,
    }
}
