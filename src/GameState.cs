/*
 * Values of Global.state: in the menus, or in a single-player game.
 */
namespace CYLATO
{
    public static class GameState
    {
        public const int MENU = 1;
        public const int SINGLE = 2;
    }
}
