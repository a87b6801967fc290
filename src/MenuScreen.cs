/*
 * A screen holding a vertical list of menu entries for logical player one: up and down move the
 * selection, A chooses the selected entry, B or Back cancels (by default the menu closes).
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace CYLATO
{
    /// <summary>
    /// Keeps an ordered list of entries and a selected index, and reads only the pad mapped to
    /// logical player one. Up and down move the index with wrap-around. A raises the chosen entry's
    /// Selected event, and B or Back goes through the virtual OnCancel so subclasses can replace
    /// the default exit. Draw slides the title and entries by the square of TransitionPosition,
    /// fades them by TransitionAlpha, and highlights the selection only while the screen is active.
    /// </summary>
    public abstract class MenuScreen : GameScreen
    {
        readonly List<MenuEntry> menuEntries = new List<MenuEntry>();
        readonly string menuTitle;
        /// <summary>
        /// Starts at 0. The modulo steps in HandleInput keep it within 0 to Count-1.
        /// </summary>
        int selectedEntry;

        protected MenuScreen(string menuTitle)
        {
            this.menuTitle = menuTitle;
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
        }

        protected IList<MenuEntry> MenuEntries { get { return menuEntries; } }

        public int SelectedEntry { get { return selectedEntry; } }

        public override void HandleInput(InputState input)
        {
            PlayerIndex playerIndex = LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One);
            // With no entries the modulo below would divide by zero, so all input is ignored.
            if (menuEntries.Count == 0)
                return;

            if (input.IsNewButtonPress(Buttons.DPadUp, playerIndex) || input.IsNewButtonPress(Buttons.LeftThumbstickUp, playerIndex))
                selectedEntry = (selectedEntry + menuEntries.Count - 1) % menuEntries.Count;

            if (input.IsNewButtonPress(Buttons.DPadDown, playerIndex) || input.IsNewButtonPress(Buttons.LeftThumbstickDown, playerIndex))
                selectedEntry = (selectedEntry + 1) % menuEntries.Count;

            // On a frame where A and B are both newly pressed, A wins and cancel is skipped.
            if (input.IsNewButtonPress(Buttons.A, playerIndex))
                menuEntries[selectedEntry].OnSelectEntry(playerIndex);
            else if (input.IsNewButtonPress(Buttons.B, playerIndex) || input.IsNewButtonPress(Buttons.Back, playerIndex))
                OnCancel();
        }

        protected virtual void OnCancel()
        {
            ExitScreen();
        }

        /// <summary>Lets a menu entry's Selected event cancel the menu.</summary>
        protected void OnCancel(object sender, EventArgs e)
        {
            OnCancel();
        }

        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = Global.spriteBatch;
            SpriteFont font = Global.spriteFont;
            Viewport viewport = Global.graphicsDevice.Viewport;
            // Squaring eases the slide: at position 0.5 the offset is 0.25, so the title sits 25
            // above its rest place and entries 64 to the left.
            float transitionOffset = (float)Math.Pow(TransitionPosition, 2);

            spriteBatch.Begin();

            Vector2 titlePosition = new Vector2(viewport.Width / 2, Global.SafeArea.Y + 110 - transitionOffset * 100);
            spriteBatch.DrawString(font, menuTitle, titlePosition, new Color(192, 192, 192) * TransitionAlpha, 0,
                font.MeasureString(menuTitle) / 2, 1.25f, SpriteEffects.None, 0);

            Vector2 position = new Vector2(viewport.Width / 2, Global.SafeArea.Y + 180);
            // Entries come in from the left and leave to the right, up to 512 at position 1.
            if (ScreenState == ScreenState.TransitionOn)
                position.X -= transitionOffset * 256;
            else
                position.X += transitionOffset * 512;

            for (int i = 0; i < menuEntries.Count; i++)
            {
                menuEntries[i].Draw(spriteBatch, position, IsActive && i == selectedEntry, TransitionAlpha);
                // Spacing follows each entry's atlas cell height plus a 10-pixel gap.
                position.Y += menuEntries[i].Height + 10;
            }

            spriteBatch.End();
        }
    }
}
