// Stand-in for XNA 4.0's Microsoft.Xna.Framework.GamerServices.SignedInGamer, which MonoGame lacks:
// a profile signed in on this machine at a controller index. There is no Xbox LIVE here: the
// profile is signed in locally (IsSignedInToLive false), so it may not buy content.
namespace Microsoft.Xna.Framework.GamerServices
{
    public sealed class SignedInGamer : Gamer
    {
        private readonly PlayerIndex playerIndex;
        private readonly bool isSignedInToLive;
        private readonly GamerPrivileges privileges;

        internal SignedInGamer(string gamertag, PlayerIndex playerIndex, bool isSignedInToLive)
            : base(gamertag)
        {
            this.playerIndex = playerIndex;
            this.isSignedInToLive = isSignedInToLive;
            privileges = new GamerPrivileges(isSignedInToLive);
        }

        public PlayerIndex PlayerIndex
        {
            get { return playerIndex; }
        }

        public bool IsSignedInToLive
        {
            get { return isSignedInToLive; }
        }

        public GamerPrivileges Privileges
        {
            get { return privileges; }
        }
    }
}
