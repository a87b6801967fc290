// Stand-in for XNA 4.0's Microsoft.Xna.Framework.GamerServices.GamerProfile, which MonoGame lacks:
// the game reads only the gamer picture (fed to Texture2D.FromStream). A local profile has no
// picture of its own, so it is a blank 64x64 placeholder in one flat colour (taken from the
// gamertag, so two gamers differ), encoded as PNG each time it is asked for.
using System.IO;

namespace Microsoft.Xna.Framework.GamerServices
{
    public sealed class GamerProfile
    {
        private const int PictureSize = 64;

        private readonly string gamertag;

        internal GamerProfile(string gamertag)
        {
            this.gamertag = gamertag;
        }

        public Stream GetGamerPicture()
        {
            Color colour = PictureColour(gamertag);
            byte[] png = PlaceholderPng.Encode(PictureSize, PictureSize, colour.R, colour.G, colour.B);
            return new MemoryStream(png, false);
        }

        // A mid-tone colour derived from the gamertag (FNV-1a hash, stable between runs).
        private static Color PictureColour(string tag)
        {
            uint hash = 2166136261;
            foreach (char c in tag)
            {
                hash ^= c;
                hash *= 16777619;
            }
            return new Color(64 + (int)(hash & 0x7F), 64 + (int)((hash >> 8) & 0x7F), 64 + (int)((hash >> 16) & 0x7F));
        }
    }
}
