// Stand-in for XNA 4.0's Microsoft.Xna.Framework.Net.NetworkSessionType, which MonoGame lacks.
// Local: a session of the gamers signed in on this machine (the only kind this stand-in can run).
// SystemLink: a LAN session; this stand-in has no network transport.
// PlayerMatch: an Xbox LIVE session; it needs a LIVE profile, and the only profile here is local.
namespace Microsoft.Xna.Framework.Net
{
    public enum NetworkSessionType
    {
        Local,
        SystemLink,
        PlayerMatch,
    }
}
