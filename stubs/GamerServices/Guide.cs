// Stand-in for XNA 4.0's Microsoft.Xna.Framework.GamerServices.Guide, which MonoGame lacks. There is
// no Xbox Guide and no LIVE marketplace here:
// - IsTrialMode answers true, always, in the program: the game runs as its trial. The value lives in
//   the private static field isTrialMode, which nothing in the program changes (no setter, option,
//   setting or variable); only test code flips it, by reflection.
// - IsVisible is false: the Guide never opens over the game.
// - ShowMarketplace and ShowSignIn only write one line to the console saying they were asked; the
//   stand-in never makes anything paid and never signs anybody in.
using System;

namespace Microsoft.Xna.Framework.GamerServices
{
    public static class Guide
    {
        private static bool isTrialMode = true;

        public static bool IsTrialMode
        {
            get { return isTrialMode; }
        }

        public static bool IsVisible
        {
            get { return false; }
        }

        public static void ShowMarketplace(PlayerIndex player)
        {
            Console.WriteLine("Guide: asked to show the marketplace for player " + player + "; there is no LIVE marketplace here.");
        }

        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            Console.WriteLine("Guide: asked to show the sign-in with " + paneCount + (paneCount == 1 ? " pane" : " panes")
                + (onlineOnly ? " (LIVE profiles only)" : "") + "; there is no LIVE sign-in here.");
        }
    }
}
