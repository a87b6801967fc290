/*
 * One entry of a menu: a cell of the menu atlas drawn in its normal or selected look, with the
 * entry's text over it, raising Selected when the player chooses it.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CYLATO
{
    public class MenuEntry
    {
        readonly string text;
        readonly Texture2D texture;
        readonly Rectangle normal;
        readonly Rectangle selected;

        public event EventHandler<EventArgs> Selected;

        public MenuEntry(string text, Texture2D texture, Rectangle normal, Rectangle selected)
        {
            this.text = text;
            this.texture = texture;
            this.normal = normal;
            this.selected = selected;
        }

        public int Height { get { return normal.Height; } }

        protected internal virtual void OnSelectEntry(PlayerIndex playerIndex)
        {
            if (Selected != null)
                Selected(this, new PlayerIndexEventArgs(playerIndex));
        }

        /// <summary>Draws the entry centred on position.</summary>
        public void Draw(SpriteBatch spriteBatch, Vector2 position, bool isSelected, float alpha)
        {
            Rectangle source = isSelected ? selected : normal;
            Vector2 origin = new Vector2(source.Width, source.Height) / 2;
            spriteBatch.Draw(texture, position, source, Color.White * alpha, 0, origin, 1, SpriteEffects.None, 0);

            SpriteFont font = Global.spriteFont;
            Color color = (isSelected ? Color.Black : Color.White) * alpha;
            spriteBatch.DrawString(font, text, position, color, 0, font.MeasureString(text) / 2, 1, SpriteEffects.None, 0);
        }
    }
}
