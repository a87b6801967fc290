// Stand-in for XNA 4.0's Microsoft.Xna.Framework.Net.NetworkSessionJoinError, which MonoGame lacks:
// why joining a session failed (NetworkErrorScreen switches on these values).
namespace Microsoft.Xna.Framework.Net
{
    public enum NetworkSessionJoinError
    {
        SessionFull,
        SessionNotFound,
        SessionNotJoinable,
    }
}
