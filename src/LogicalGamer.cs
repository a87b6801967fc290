/*
 * Maps the logical players to controller slots. The title screen makes the pad that pressed Start
 * logical player one; until then logical player N is pad N.
 */
using Microsoft.Xna.Framework;

namespace CYLATO
{
    public static class LogicalGamer
    {
        static readonly PlayerIndex[] playerIndices =
        {
            PlayerIndex.One, PlayerIndex.Two, PlayerIndex.Three, PlayerIndex.Four
        };

        public static PlayerIndex GetPlayerIndex(LogicalGamerIndex index)
        {
            return playerIndices[(int)index];
        }

        public static void SetPlayerIndex(LogicalGamerIndex index, PlayerIndex playerIndex)
        {
            playerIndices[(int)index] = playerIndex;
        }
    }
}
