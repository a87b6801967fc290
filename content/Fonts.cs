/*
 * Writes the game's three SpriteFonts, "gamefont", "outline" and "menufont", built from the
 * .spritefont files in data/ (copied beside this program) through the content pipeline's
 * FontDescriptionImporter and FontDescriptionProcessor.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Processors;
using MonoGame.Framework.Content.Pipeline.Builder;

namespace ContentBuilder
{
    static class Fonts
    {
        static readonly string[] Names = { "gamefont", "outline", "menufont" };

        public static void Write(string dir)
        {
            string data = Path.Combine(AppContext.BaseDirectory, "data");
            // The manager only supplies the importer and processor contexts here; it writes nothing.
            var manager = new PipelineManager(data, dir, dir)
            {
                Platform = TargetPlatform.DesktopGL,
                Profile = Microsoft.Xna.Framework.Graphics.GraphicsProfile.HiDef,
            };
            foreach (string name in Names)
            {
                var build = new PipelineBuildEvent
                {
                    SourceFile = Path.Combine(data, name + ".spritefont"),
                    Importer = "FontDescriptionImporter",
                    Processor = "FontDescriptionProcessor",
                    // Uncompressed glyph texture, so no texture compressor is needed.
                    Parameters = new OpaqueDataDictionary { { "TextureFormat", TextureProcessorOutputFormat.Color } },
                };
                Xnb.Write(dir, name, manager.ProcessContent(build));
            }
        }
    }
}
