/*
 * Writes the game's placeholder content (textures, fonts, sounds, effects, models, arena data)
 * into the folder given as the first argument, as the game's ContentManager and AudioManager
 * read it.
 */
using System;
using System.IO;

namespace ContentBuilder
{
    static class Program
    {
        static int Main(string[] args)
        {
            string dir = Path.GetFullPath(args.Length > 0 ? args[0] : "Content");
            Directory.CreateDirectory(dir);
            Textures.Write(dir);
            Fonts.Write(dir);
            Audio.Write(dir);
            Effects.Write(dir);
            Models.Write(dir);
            Arenas.Write(dir);
            return 0;
        }
    }
}
