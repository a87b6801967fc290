/*
 * Event arguments that carry a single PlayerIndex, set once in the constructor and read-only
 * afterwards.
 */
using Microsoft.Xna.Framework;

namespace CYLATO
{
    internal class PlayerIndexEventArgs : System.EventArgs
    {
        PlayerIndex playerIndex;

        public PlayerIndexEventArgs(PlayerIndex playerIndex)
        {
            this.playerIndex = playerIndex;
        }

        public PlayerIndex PlayerIndex
        {
            get { return playerIndex; }
        }
    }
}
