// Stand-in for XNA 4.0's Microsoft.Xna.Framework.GamerServices.SignedInGamerCollection, which
// MonoGame lacks: the profiles signed in on this machine, looked up by controller index (null where
// nobody is signed in). This machine has one profile: the local account's user, signed in locally
// (not to LIVE) as player one; players two to four are not signed in.
using System;

namespace Microsoft.Xna.Framework.GamerServices
{
    public sealed class SignedInGamerCollection
    {
        private readonly SignedInGamer[] gamers = new SignedInGamer[4];

        internal SignedInGamerCollection()
        {
            gamers[(int)PlayerIndex.One] = new SignedInGamer(LocalGamertag(), PlayerIndex.One, false);
        }

        public SignedInGamer this[PlayerIndex index]
        {
            get
            {
                return gamers[(int)index];
            }
        }

        // The name of the user running the program.
        private static string LocalGamertag()
        {
            string name = Environment.UserName;
            return string.IsNullOrWhiteSpace(name) ? "Player" : name;
        }
    }
}
