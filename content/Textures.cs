/*
 * Writes the game's placeholder textures: every Texture2D the code loads, one plain colour each at
 * the size the code draws it, the menu atlas "textures/menu00" with its rectangle dictionary
 * "menu00", and the Texture3D "textures/flamevolume".
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Graphics;
using Microsoft.Xna.Framework.Content.Pipeline.Serialization.Compiler;

namespace ContentBuilder
{
    static class Textures
    {
        /// <summary>Menu atlas cell size; the menu draws its entry text over the cell.</summary>
        const int CellWidth = 300, CellHeight = 60, CellGap = 4;

        /// <summary>Menu atlas entries: each pair is (normal key, selected key), one atlas row per pair.</summary>
        static readonly string[,] MenuKeys =
        {
            { "play", "play_selected" },
            { "help", "help_selected" },
            { "hscore", "hscore_selected" },
            { "credit", "credit_selected" },
            { "exit", "exit_selected" },
            { "unlock0", "unlock1" },
            { "menu_resumegame0", "menu_resumegame1" },
            { "menu_quitgame0", "menu_quitgame1" },
            { "returnlobby0", "returnlobby1" },
            { "leavesession0", "leavesession1" },
            { "starscollector0", "starscollector1" },
            { "timesurvival0", "timesurvival1" },
        };

        public static void Write(string dir)
        {
            // Full-screen pictures (drawn at 0,0 or stretched over the 1280x720 viewport).
            Solid(dir, "textures/logolive", 1280, 720, new Color(25, 75, 85));
            Solid(dir, "textures/controlers", 1280, 720, new Color(45, 70, 50));

            // Text pictures drawn over their screen's title: a panel below the title, transparent
            // elsewhere.
            Panel(dir, "textures/help_txt", new Color(40, 60, 90));
            Panel(dir, "textures/credits", new Color(70, 50, 80));

            // Arena previews: drawn 510 wide from 340 - 30 = 310 pixels above the safe area's
            // bottom, so 510x310 ends exactly there. Locked previews are the same colour greyed.
            Color[] maps =
            {
                new Color(70, 110, 150), new Color(150, 120, 70), new Color(90, 140, 90),
                new Color(140, 80, 80), new Color(110, 90, 150), new Color(80, 130, 130),
            };
            for (int i = 0; i < maps.Length; i++)
            {
                string name = "textures/map0" + (i + 1);
                Solid(dir, name, 510, 310, maps[i]);
                if (i > 0)
                    Solid(dir, name + "locked", 510, 310, Color.Lerp(maps[i], new Color(45, 45, 45), 0.75f));
            }

            // Button prompts, bottom-aligned in the safe area; AokBcancel is drawn at half scale
            // inside the message box.
            Solid(dir, "textures/Aok", 128, 40, new Color(60, 150, 70));
            Solid(dir, "textures/Aselect", 128, 40, new Color(70, 160, 90));
            Solid(dir, "textures/Bback", 128, 40, new Color(170, 65, 60));
            Solid(dir, "textures/AokBcancel", 256, 64, new Color(120, 120, 70));
            Solid(dir, "textures/xboxControllerButtonA", 48, 48, new Color(60, 150, 70));

            // Message box panel, stretched over the text: a translucent vertical gradient.
            Gradient(dir, "textures/gradient", 64, 128, new Color(60, 70, 95, 230), new Color(20, 25, 40, 230));

            // HUD: the panel sits at the safe area's bottom-left and holds the star count at
            // (200, 580) and the energy bar at (131, 621) to (275, 639); the bonus icons are drawn
            // at the same corner, left of the bar.
            Solid(dir, "textures/hud", 256, 128, new Color(30, 40, 55));
            Solid(dir, "textures/bonus_Missile", 60, 60, new Color(200, 120, 40));
            Solid(dir, "textures/bonus_Mine", 60, 60, new Color(120, 60, 160));
            // Tinted by the code (energy bar, ammunition squares), so white.
            Solid(dir, "textures/blank", 4, 4, Color.White);

            // Flying stars: drawn at scale 0.25 around origin (128, 128).
            Disc(dir, "game/models/stars/star01", 256, new Color(230, 210, 90));
            Disc(dir, "game/models/stars/star10", 256, new Color(120, 200, 230));
            Disc(dir, "game/models/stars/star50", 256, new Color(230, 120, 180));

            // Explosion wave drawn into the distortion target around origin (64, 64).
            Disc(dir, "textures/explodewave", 128, Color.White);

            // Lobby icons, tinted by the code.
            Solid(dir, "chat_ready", 24, 24, Color.White);
            Solid(dir, "chat_able", 24, 24, Color.White);
            Solid(dir, "chat_talking", 24, 24, Color.White);
            Solid(dir, "chat_mute", 24, 24, Color.White);

            // Effect textures: lightning strips and particles.
            Solid(dir, "textures/lightning", 64, 64, new Color(170, 200, 255));
            Solid(dir, "textures/lightning2", 64, 64, new Color(255, 170, 170));
            Disc(dir, "textures/spark", 32, new Color(200, 230, 255));
            Soft(dir, "textures/smoke", 64, Color.White);
            Soft(dir, "textures/fire", 64, new Color(255, 140, 40));

            Menu(dir);
            FlameVolume(dir);
        }

        /// <summary>Writes a texture whose pixels are given as one Color per pixel, row by row.</summary>
        static void Write(string dir, string name, int width, int height, Func<int, int, Color> pixel)
        {
            byte[] data = new byte[width * height * 4];
            int i = 0;
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    Color c = pixel(x, y);
                    data[i++] = c.R;
                    data[i++] = c.G;
                    data[i++] = c.B;
                    data[i++] = c.A;
                }
            var bitmap = new PixelBitmapContent<Color>(width, height);
            bitmap.SetPixelData(data);
            var texture = new Texture2DContent();
            texture.Mipmaps.Add(bitmap);
            Xnb.Write(dir, name, texture);
        }

        static void Solid(string dir, string name, int width, int height, Color color)
        {
            Write(dir, name, width, height, (x, y) => color);
        }

        static void Panel(string dir, string name, Color color)
        {
            Write(dir, name, 1280, 720, (x, y) => x >= 240 && x < 1040 && y >= 320 && y < 620 ? color : Color.Transparent);
        }

        /// <summary>Top colour to bottom colour, row by row.</summary>
        static void Gradient(string dir, string name, int width, int height, Color top, Color bottom)
        {
            Write(dir, name, width, height, (x, y) => Color.Lerp(top, bottom, y / (float)(height - 1)));
        }

        /// <summary>A colour disc, transparent outside (premultiplied, as SpriteBatch blends it).</summary>
        static void Disc(string dir, string name, int size, Color color)
        {
            Write(dir, name, size, size, (x, y) => Radius(x, y, size) <= 1f ? color : Color.Transparent);
        }

        /// <summary>A colour whose alpha falls off from the centre to the edge (premultiplied).</summary>
        static void Soft(string dir, string name, int size, Color color)
        {
            Write(dir, name, size, size, (x, y) => color * Math.Max(0f, 1f - Radius(x, y, size)));
        }

        /// <summary>Distance of a pixel centre from the texture centre, 1 at the edge's middle.</summary>
        static float Radius(int x, int y, int size)
        {
            float half = size / 2f;
            float dx = (x + 0.5f - half) / half, dy = (y + 0.5f - half) / half;
            return (float)Math.Sqrt(dx * dx + dy * dy);
        }

        /// <summary>
        /// The menu atlas: one row per entry, its normal cell (dark) on the left and its selected
        /// cell (bright) on the right, cells apart by a transparent gap so filtering never mixes
        /// two cells.
        /// </summary>
        static void Menu(string dir)
        {
            int rows = MenuKeys.GetLength(0);
            int width = 2 * (CellWidth + CellGap), height = rows * (CellHeight + CellGap);
            var rects = new Dictionary<string, Rectangle>();
            for (int row = 0; row < rows; row++)
                for (int col = 0; col < 2; col++)
                    rects.Add(MenuKeys[row, col], new Rectangle(col * (CellWidth + CellGap), row * (CellHeight + CellGap), CellWidth, CellHeight));

            Color normal = new Color(35, 45, 70), selected = new Color(90, 150, 220);
            Write(dir, "textures/menu00", width, height, (x, y) =>
            {
                if (x % (CellWidth + CellGap) >= CellWidth || y % (CellHeight + CellGap) >= CellHeight)
                    return Color.Transparent;
                return x < CellWidth + CellGap ? normal : selected;
            });
            Xnb.Write(dir, "menu00", rects);
        }

        /// <summary>The flame thrower's volume texture: 16x16x8, soft orange.</summary>
        static void FlameVolume(string dir)
        {
            const int size = 16, depth = 8;
            var volume = new Texture3DContent();
            for (int z = 0; z < depth; z++)
            {
                var slice = new PixelBitmapContent<Color>(size, size);
                for (int y = 0; y < size; y++)
                    for (int x = 0; x < size; x++)
                        slice.SetPixel(x, y, new Color(255, 150, 60, 255));
                volume.Faces.Add(new MipmapChain(slice));
            }
            Xnb.Write(dir, "textures/flamevolume", volume);
        }
    }

    /// <summary>
    /// Writes a Texture3DContent (one face per depth slice, one mip level) in the layout of
    /// MonoGame's Texture3DReader: format, width, height, depth, level count, then each level's
    /// byte count and bytes.
    /// </summary>
    [ContentTypeWriter]
    class Texture3DWriter : ContentTypeWriter<Texture3DContent>
    {
        protected override void Write(ContentWriter output, Texture3DContent value)
        {
            BitmapContent first = value.Faces[0][0];
            if (!first.TryGetFormat(out Microsoft.Xna.Framework.Graphics.SurfaceFormat format))
                throw new InvalidContentException("Texture3D slices need a known pixel format.");
            output.Write((int)format);
            output.Write(first.Width);
            output.Write(first.Height);
            output.Write(value.Faces.Count);
            output.Write(1);
            var bytes = new List<byte>();
            foreach (MipmapChain slice in value.Faces)
                bytes.AddRange(slice[0].GetPixelData());
            output.Write(bytes.Count);
            output.Write(bytes.ToArray());
        }

        public override string GetRuntimeReader(TargetPlatform targetPlatform)
        {
            return "Microsoft.Xna.Framework.Content.Texture3DReader, MonoGame.Framework";
        }

        public override string GetRuntimeType(TargetPlatform targetPlatform)
        {
            return "Microsoft.Xna.Framework.Graphics.Texture3D, MonoGame.Framework";
        }
    }
}
