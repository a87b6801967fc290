/*
 * Offers two game modes from the shared menu atlas. Each entry sets the single-player state and
 * its mode, then pushes the map selection screen. The two handlers differ only in the GameMode
 * value, which the map selection screen and later gameplay read from Global.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;

namespace CYLATO
{
    internal class SelectGameMode : MenuScreen
    {
        private Texture2D texture;
        private Dictionary<string, Rectangle> texrect;

        public SelectGameMode() : base(Resources.SelectGameMode) { }

        public override void LoadContent()
        {
            this.texture = Global.content.Load<Texture2D>("textures/menu00");
            // The dictionary must contain the starscollector and timesurvival keys for both looks,
            // or the lookup throws.
            texrect = Global.content.Load<Dictionary<string, Rectangle>>("menu00");

            var Mode1 = new MenuEntry("Stars Collector", texture, texrect["starscollector0"], texrect["starscollector1"]);
            var Mode2 = new MenuEntry("Time Survival", texture, texrect["timesurvival0"], texrect["timesurvival1"]);

            Mode1.Selected += new EventHandler<EventArgs>(Mode1EntrySelected);
            Mode2.Selected += new EventHandler<EventArgs>(Mode2EntrySelected);

            MenuEntries.Add(Mode1);
            MenuEntries.Add(Mode2);
        }

        private void Mode1EntrySelected(object sender, System.EventArgs e)
        {
            // Sets the same state and mode as the main menu's play entry.
            Global.state = GameState.SINGLE;
            Global.gamemode = GameMode.STARS;

            Global.screenManager.AddScreen(new SelectMapScreen());
        }

        private void Mode2EntrySelected(object sender, System.EventArgs e)
        {
            Global.state = GameState.SINGLE;
            // The only difference from the stars handler is GameMode.TIME.
            Global.gamemode = GameMode.TIME;

            Global.screenManager.AddScreen(new SelectMapScreen());
        }
    }
}
