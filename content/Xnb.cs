/*
 * Writes one object as an .xnb asset through the content pipeline's compiler.
 */
using System.IO;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Serialization.Compiler;
using Microsoft.Xna.Framework.Graphics;

namespace ContentBuilder
{
    static class Xnb
    {
        static readonly ContentCompiler compiler = new ContentCompiler();

        /// <summary>Writes obj to dir/assetName.xnb; assetName uses '/' between folders.</summary>
        public static void Write(string dir, string assetName, object obj)
        {
            string path = Path.Combine(dir, assetName + ".xnb");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (FileStream stream = File.Create(path))
                compiler.Compile(stream, obj, TargetPlatform.DesktopGL, GraphicsProfile.HiDef, false, dir, dir);
        }
    }
}
