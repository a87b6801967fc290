// Stand-in for XNA 4.0's Microsoft.Xna.Framework.Net.NetworkSessionState, which MonoGame lacks:
// the lobby / playing / ended states the game reads from NetworkSession.SessionState.
namespace Microsoft.Xna.Framework.Net
{
    public enum NetworkSessionState
    {
        Lobby,
        Playing,
        Ended,
    }
}
