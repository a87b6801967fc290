/*
 * The credits screen: the help screen with the credits title and image.
 */
namespace CYLATO
{
    internal class CreditsScreen : HelpScreen
    {
        public CreditsScreen()
        {
            menuTitle = "credits";
            textureName = "textures\\credits";
        }
    }
}
