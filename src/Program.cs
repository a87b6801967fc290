/*
 * Entry point: runs the game until it exits.
 */
namespace CYLATO
{
    public static class Program
    {
        public static void Main()
        {
            using (CylatoGame game = new CylatoGame())
                game.Run();
        }
    }
}
