/*
 * Values of Global.gamemode: TIME counts the clock up, STARS counts the five-minute round down.
 */
namespace CYLATO
{
    public static class GameMode
    {
        public const int TIME = 0;
        public const int STARS = 1;
    }
}
