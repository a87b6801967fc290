/*
 * Shows a confirmation popup over the screens beneath it and reports the choice through events.
 * HandleInput reads only the controller of logical gamer one: an A press raises Accepted and a B
 * press raises Cancelled, and either way the screen then exits. Callers subscribe before adding
 * the box to the screen manager, as the lobby does for a forced start. Draw dims what is below,
 * then draws a gradient panel, the message at half scale and an A/B prompt image under it.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
#endregion

namespace CYLATO
{
	/// <summary>
	/// A popup message box screen, used to display "are you sure?"
	/// confirmation messages, which can be accepted or cancelled.
	/// </summary>
	/// <remarks>
	/// This is modified to use the A/B buttons instead of X/A buttons.
	/// </remarks>

	internal class MessageBoxScreen : GameScreen
	{
		#region Fields

		string message;

		Texture2D gradientTexture;
		Texture2D ButtonsABTexture;

		#endregion

		#region Events

		public event EventHandler<EventArgs> Accepted;
		public event EventHandler<EventArgs> Cancelled;

		#endregion

		#region Initialization

		/// <summary>
		/// Constructor automatically includes the standard "A=ok, B=cancel"
		/// usage text prompt.
		/// </summary>
		public MessageBoxScreen(string message)
		{
			this.message = message;

			// Marked as a popup so that the screens beneath it remain drawn and are darkened in
			// Draw.
			IsPopup = true;

			TransitionOnTime = TimeSpan.FromSeconds(0.2);
			TransitionOffTime = TimeSpan.FromSeconds(0.2);
		}

		/// <summary>
		/// Loads graphics content for this screen. This uses the shared ContentManager
		/// provided by the Game class, so the content will remain loaded forever.
		/// Whenever a subsequent MessageBoxScreen tries to load this same content,
		/// it will just get back another reference to the already loaded data.
		/// </summary>
		public override void LoadContent()
		{
			gradientTexture = Global.content.Load<Texture2D>(@"textures\gradient");
			ButtonsABTexture = Global.content.Load<Texture2D>(@"textures\AokBcancel");
		}

		#endregion

		#region Handle Input

		/// <summary>
		/// Responds to user input, accepting or cancelling the message box.
		/// </summary>
		public override void HandleInput(InputState input)
		{
			// Only the pad mapped to logical gamer one can answer the box.
			int playerIndex = (int)LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One);

			GamePadState lastGamePadState = input.LastGamePadStates[playerIndex];
			GamePadState currentGamePadState = input.CurrentGamePadStates[playerIndex];

			if (currentGamePadState.IsButtonDown(Buttons.A) &&
			   lastGamePadState.IsButtonUp(Buttons.A))
			{
				// Handlers run before the screen starts exiting; with no subscribers, the box
				// simply closes.
				if (Accepted != null)
					Accepted(this, EventArgs.Empty);

				ExitScreen();
			}
			else if (currentGamePadState.IsButtonDown(Buttons.B) &&
					 lastGamePadState.IsButtonUp(Buttons.B))
			{
				if (Cancelled != null)
					Cancelled(this, EventArgs.Empty);

				ExitScreen();
			}
		}
		#endregion

		#region Draw

		/// <summary>
		/// Draws the message box.
		/// </summary>
		public override void Draw(GameTime gameTime)
		{
			SpriteBatch spriteBatch = Global.spriteBatch;
			SpriteFont font = Global.spriteFont;

			// Darken down any other screens that were drawn beneath the popup.
			Global.screenManager.FadeBackBufferToBlack(TransitionAlpha * 2 / 3);

			// Center the message text in the viewport.
			Viewport viewport = Global.graphicsDevice.Viewport;
			Vector2 viewportSize = new Vector2(viewport.Width, viewport.Height);
			// textSize holds half the measured size, which matches the 0.5 draw scale.
			Vector2 textSize = font.MeasureString(message) / 2;
			Vector2 textPosition = (viewportSize - textSize) / 2;

			// The background includes a border somewhat larger than the text itself.
			Vector2 pos = Vector2.Zero;
			// The prompt image is drawn at half scale, so half its width is used to center it, 40
			// pixels below the text.
			pos.X = (viewport.Width - (ButtonsABTexture.Width * 0.5f)) / 2;
			pos.Y = textPosition.Y + textSize.Y + 40;

			// The panel pads the text by 32 pixels on each side and 16 above, with 80 extra pixels
			// below so that it also encloses the button prompt.
			Rectangle backgroundRectangle = new Rectangle((int)textPosition.X - 32, (int)textPosition.Y - 16, (int)textSize.X + 64, (int)textSize.Y + 32 + 80);

			// All three draws share the transition alpha, so the panel, text and prompt fade in
			// and out together.
			Color color = Color.White * TransitionAlpha;

			// Draw the background rectangle.
			spriteBatch.Begin();
			spriteBatch.Draw(gradientTexture, backgroundRectangle, color);
			spriteBatch.DrawString(font, message, textPosition, color, 0, Vector2.Zero, 0.5f, SpriteEffects.None, 0.5f);
			spriteBatch.Draw(ButtonsABTexture, pos, null, color, 0, Vector2.Zero, 0.5f, SpriteEffects.None, 0f);
			spriteBatch.End();
		}
		#endregion
	}
}
