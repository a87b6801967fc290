/*
 * Values of GameplayScreen.gamestate that screens write: 0 loading, 1 match started, 2 match
 * running (Playing), 3 end of match, 4 leaving the match (clear).
 */
namespace CYLATO
{
    public static class GameplayState
    {
        public const int Playing = 2;
        public const int clear = 4;
    }
}
