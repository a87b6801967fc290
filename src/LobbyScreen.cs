/*
 * Runs the pre-game lobby. Each frame, HandleInput first reads every incoming packet for each
 * local gamer, then turns A/B presses into ready changes and lets only the host step through six
 * maps, sending the chosen index to all gamers. Non-host gamers ask the host once for its current
 * index. The shared index, oldindex, fade and transition fields link input to Draw, which
 * cross-fades from the old preview to the new one. Update lets the host call StartGame once
 * everyone is ready, and when the session reaches Playing, every machine loads the gameplay screen
 * for the map at index.
 */
#region Using Statements
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.IO;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;
#endregion

namespace CYLATO
{
	/// <summary>
	/// pre-game server screen
	/// </summary>
	class LobbyScreen : GameScreen
	{
		/// <summary>
		/// Tags written as the first Int32 of each lobby packet; requestMapIndex asks the host for
		/// its index, and updateMapIndex carries the index as a second Int32.
		/// </summary>
		public enum PacketTypes
		{
			updateMapIndex,
			requestMapIndex
		}

		#region Fields

		NetworkSession networkSession;

		/// <summary>
		/// One writer and one reader are reused for every send and receive on this screen.
		/// </summary>
		PacketWriter packetWriter = new PacketWriter();
		PacketReader packetReader = new PacketReader();

		Texture2D isReadyTexture;
		Texture2D hasVoiceTexture;
		Texture2D isTalkingTexture;
		Texture2D voiceMutedTexture;

		Texture2D texA, texB;

		/// <summary>
		/// Parallel arrays indexed by index, holding the preview texture and the caption for each
		/// of the six maps.
		/// </summary>
		string[] mapname;
		Texture2D[] maps;
		/// <summary>
		/// Top-left corner of the map preview, computed once in LoadContent.
		/// </summary>
		Vector2 pos;

		/// <summary>
		/// oldindex is the map fading out, or -1 when only the current preview is drawn; index is
		/// the selected map, kept in 0 to 5.
		/// </summary>
		int oldindex;
		int index;
		/// <summary>
		/// transition is 1 while a cross-fade runs and is set to 0 by the interpolator's second
		/// callback; map changes and index requests wait for 0. fade goes from 0 to 1 and sets the
		/// new preview's alpha, with 1 - fade used for the old one.
		/// </summary>
		int transition;
		float fade;
		Color mapColor;
		Color imapColor;

		/// <summary>
		/// Set once a non-host gamer has sent requestMapIndex, so the request goes out only once
		/// for this screen.
		/// </summary>
		bool requestupdate;

		#endregion

		#region Initialization

		/// <summary>
		/// initialise lobby
		/// </summary>
		/// <param name="networkSession">the networksession</param>
		public LobbyScreen(NetworkSession networkSession)
		{
			this.networkSession = networkSession;
			this.TransitionOnTime = TimeSpan.FromSeconds(0.5);
			this.TransitionOffTime = TimeSpan.FromSeconds(0.5);
		}

		/// <summary>
		/// load graphics content for the server lobby, including player ready status
		/// and the map preview images.
		/// </summary>
		public override void LoadContent()
		{
			isReadyTexture = Global.content.Load<Texture2D>("chat_ready");
			hasVoiceTexture = Global.content.Load<Texture2D>("chat_able");
			isTalkingTexture = Global.content.Load<Texture2D>("chat_talking");
			voiceMutedTexture = Global.content.Load<Texture2D>("chat_mute");

			texA = Global.content.Load<Texture2D>(@"textures\Aselect");
			texB = Global.content.Load<Texture2D>(@"textures\Bback");

			// The order of these textures defines what each index means; slot 1 holds map06, which
			// matches the name that the Update switch loads for index 1.
			maps = new Texture2D[6];
			maps[0] = Global.content.Load<Texture2D>(@"textures\map01");
			maps[1] = Global.content.Load<Texture2D>(@"textures\map06");
			maps[2] = Global.content.Load<Texture2D>(@"textures\map02");
			maps[3] = Global.content.Load<Texture2D>(@"textures\map03");
			maps[4] = Global.content.Load<Texture2D>(@"textures\map04");
			maps[5] = Global.content.Load<Texture2D>(@"textures\map05");

			mapname = new string[6];
			mapname[0] = "< basement #1 >";
			mapname[1] = "< basement #2 >";

			mapname[2] = "< warehouse #1 >";
			mapname[3] = "< warehouse #2 >";
			
			mapname[4] = "< laboratory #1 >";
			mapname[5] = "< laboratory #2 >";

			// Starts on map 0 with no previous preview, so the first preview fades in from
			// transparent while transition blocks map changes.
			index = 0;
			oldindex = -1;
			transition = 1;
			fade = 0.0f;
			// Animates from 0 to 1 over 0.5 with a linear scale; the first lambda copies each
			// value into fade, and the second sets transition to 0, which unblocks map changes and
			// the index request.
			Global.interpolators.Create(0.0f, 1.0f, 0.5f, InterpolatorScales.Linear,
			i =>
			{
				this.fade = i.Value;
			},
			i =>
			{
				this.transition = 0;
			});
			pos = Vector2.Zero;
			// Centers a 510-pixel-wide preview in the safe area, with its top 310 pixels above the
			// safe area's bottom.
			pos.X = Global.SafeArea.X + (Global.SafeArea.Width - 510) / 2;
			pos.Y = Global.SafeArea.Y + Global.SafeArea.Height - 340 + 30;
		}
		#endregion

		#region Update and HandleInput
		/// <summary>
		/// update if other screen has the focus or covered by other screen
		/// </summary>
		/// <param name="gameTime">GameTime</param>
		/// <param name="otherScreenHasFocus">Bool</param>
		/// <param name="coveredByOtherScreen">Bool</param>
		public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
		{
			// Once a fade has ended, the old preview is dropped so that Draw renders only the
			// current map.
			if (transition == 0)
				oldindex = -1;

			base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

			if (!IsExiting)
			{
				// The host enters Playing with StartGame, and then every machine loads
				// GameplayScreen with the content name for its own index; any index outside 0 to 5
				// returns without loading.
				if (networkSession.SessionState == NetworkSessionState.Playing)
				{
					switch (index)
					{
						default:
							return;
						case 0:
							LoadingScreen.Load(new GameplayScreen(networkSession, "map01"));
							return;
						case 1:
							LoadingScreen.Load(new GameplayScreen(networkSession, "map06"));
							return;
						case 2:
							LoadingScreen.Load(new GameplayScreen(networkSession, "map02"));
							return;
						case 3:
							LoadingScreen.Load(new GameplayScreen(networkSession, "map03"));
							return;
						case 4:
							LoadingScreen.Load(new GameplayScreen(networkSession, "map04"));
							return;
						case 5:
							LoadingScreen.Load(new GameplayScreen(networkSession, "map05"));
							return;
					}
				}
				// Only the host starts the game here, and only once every gamer is ready; a forced
				// start goes through the confirmation box instead.
				if (networkSession.IsHost && networkSession.IsEveryoneReady)
				{
					networkSession.StartGame();
				}
			}
		}

		/// <summary>
		/// Handles user input.
		/// </summary>
		public override void HandleInput(InputState input)
		{
			for (int i = 0; i < networkSession.LocalGamers.Count; ++i)
			{
				// Read input from the player and send it to
				// the other machines.
				PlayerIndex playerIndex = networkSession.LocalGamers[i].SignedInGamer.PlayerIndex;
				LocalNetworkGamer gamer = networkSession.LocalGamers[i];
				// All pending packets are read before any buttons, so a map index received this
				// frame is applied before the host's own input.
				while (gamer.IsDataAvailable)
				{
					NetworkGamer sender;
					gamer.ReceiveData(packetReader, out sender);
					if (!sender.IsLocal)
					{
						int type = packetReader.ReadInt32();
						// Only the host answers a request, and it replies directly to the sender
						// with its current index.
						if ((type == (int)PacketTypes.requestMapIndex) && gamer.IsHost)
						{
							packetWriter.Write((int)PacketTypes.updateMapIndex);
							packetWriter.Write(index);
							gamer.SendData(packetWriter, SendDataOptions.ReliableInOrder, sender);
						}
						if ((type == (int)PacketTypes.updateMapIndex))
						{
							int newindex = packetReader.ReadInt32();
							// Out-of-range indexes are discarded, which keeps index valid for the
							// array lookups in Draw and Update.
							if (newindex >= 0 && newindex < maps.Length && newindex < mapname.Length)
							{
								oldindex = index;
								index = newindex;
								// A fade starts only when the index actually changes; receiving
								// the same index again leaves the display as it is.
								if (index != oldindex)
								{
									transition = 1;
									fade = 0.0f;
									Global.interpolators.Create(0.0f, 1.0f, 0.5f, InterpolatorScales.Linear,
									interpolator =>
									{
										this.fade = interpolator.Value;
									},
									interpolator =>
									{
										this.transition = 0;
									});
								}
							}
						}
					}
				}

				// Discover which input devices are participating in
				// the session.
				if (networkSession.LocalGamers[i].IsLocal)
				{
					// The signed-in gamer's PlayerIndex selects which controller's current and
					// previous state is read, so each local player uses their own pad.
					int playerIndex2 = (int) playerIndex;
					GamePadState lastGamePadState = input.LastGamePadStates[playerIndex2];
					GamePadState currentGamePadState = input.CurrentGamePadStates[playerIndex2];
					// Handle the pressing of the buttons.
					if (currentGamePadState.IsButtonDown(Buttons.A)
							&& lastGamePadState.IsButtonUp(Buttons.A))
					{
						// Buttons are edge-triggered: a press counts only on the frame the button
						// goes from up to down.
						this.HandleMenuSelect(networkSession.LocalGamers[i]);
					}
					else if (currentGamePadState.IsButtonDown(Buttons.B)
						&& lastGamePadState.IsButtonUp(Buttons.B))
					{
						this.HandleMenuCancel(networkSession.LocalGamers[i]);
					}
					// Read input that determines what map to display as the play screen.
					if (transition == 0)
					{
						// A non-host asks the host for the current map once its first fade ends;
						// the reply arrives as updateMapIndex and is handled in the receive loop
						// above.
						if ((gamer.IsHost == false) && (requestupdate == false))
						{
							requestupdate = true;
							packetWriter.Write((int)PacketTypes.requestMapIndex);
							gamer.SendData(packetWriter, SendDataOptions.ReliableInOrder); 
						}
					}

					// Only the host changes the map, and only between fades; since transition
					// stays 1 for 0.5 seconds, holding the D-pad or stick steps one map every half
					// second.
					if (transition == 0 && gamer.IsHost)
					{
						if ((currentGamePadState.DPad.Right == ButtonState.Pressed) ||
							(currentGamePadState.ThumbSticks.Left.X > 0.3f))
						{
							oldindex = index;
							index++;
							// Wraps around: pressing right on map 5 selects map 0.
							if (index > 5) 
								index = 0;
							transition = 1;
							fade = 0.0f;
							Global.interpolators.Create(0.0f, 1.0f, 0.5f, InterpolatorScales.Linear,
							interpolator =>
							{
								this.fade = interpolator.Value;
							},
							interpolator =>
							{
								this.transition = 0;
							});

							// With no recipient given, the index goes to all gamers in the
							// session, and remote machines apply it in their receive loop.
							packetWriter.Write((int)PacketTypes.updateMapIndex);
							packetWriter.Write(index);
							gamer.SendData(packetWriter, SendDataOptions.ReliableInOrder);
						}
							

						if ((currentGamePadState.DPad.Left == ButtonState.Pressed) ||
							(currentGamePadState.ThumbSticks.Left.X < -0.3f))
						{
							oldindex = index;
							index--;
							// Wraps around: pressing left on map 0 selects map 5.
							if (index < 0)
								index = 5;
							transition = 1;
							fade = 0.0f;
							Global.interpolators.Create(0.0f, 1.0f, 0.5f, InterpolatorScales.Linear,
							interpolator =>
							{
								this.fade = interpolator.Value;
							},
							interpolator =>
							{
								this.transition = 0;
							});

							packetWriter.Write((int)PacketTypes.updateMapIndex);
							packetWriter.Write(index);
							gamer.SendData(packetWriter, SendDataOptions.ReliableInOrder);
						}
					}              
				}
			}
		}

		/// <summary>
		/// Event handler for when the Ready button is pressed.
		/// </summary>
		/// <param name="gamer">LocalNetworkGamer</param>
		void HandleMenuSelect(LocalNetworkGamer gamer)
		{

			// The first A press marks the gamer ready; a later A press by the host opens a
			// confirmation box that can start the game before everyone is ready.
			if (!gamer.IsReady)
			{
				gamer.IsReady = true;
			}
			else if (gamer.IsHost)
			{
				MessageBoxScreen message = new MessageBoxScreen(Resources.ConfirmForceStartGame);
				message.Accepted += new EventHandler<EventArgs>(ConfirmStartGameMessageBoxAccepted);
				Global.screenManager.AddScreen(message);
			}
		}

		/// <summary>
		/// Starts the game for the host when all the players are ready
		/// </summary>
		void ConfirmStartGameMessageBoxAccepted(object sender, EventArgs e)
		{
			// StartGame is called only while the session is still in Lobby, so accepting the box
			// after Update has already started the game does nothing.
			if (networkSession.SessionState == NetworkSessionState.Lobby)
			{
				networkSession.StartGame();
			}
		}


		/// <summary>
		/// Event handler for when the user presses the cancel button.
		/// </summary>
		void HandleMenuCancel(LocalNetworkGamer gamer)
		{
			// The first B press clears ready; a B press while not ready makes that player leave
			// the session.
			if (gamer.IsReady)
			{
				gamer.IsReady = false;
			}
			else NetworkSessionComponent.LeaveSession(gamer.SignedInGamer.PlayerIndex);
		}

		public override void Draw(GameTime gameTime)
		{
			SpriteBatch spriteBatch = Global.spriteBatch;
			SpriteFont font = Global.spriteFont;

			Vector2 anchor = new Vector2(100, 300);

			// Squaring TransitionPosition eases the motion; the same offset is also applied to the
			// title below.
			float transitionOffset = (float)Math.Pow(TransitionPosition, 2);

			// We slide in and out in the opposite directions.
			switch (ScreenState)
			{
				case ScreenState.TransitionOn:
					anchor.X -= transitionOffset * 256;
					break;

				case ScreenState.TransitionOff:
					anchor.X += transitionOffset * 512;
					break;
			}




			spriteBatch.Begin();

			// Center the map
			anchor.X = Global.SafeArea.X+(float)(Global.SafeArea.Width/2);
			anchor.Y = 340;
			Vector2 center = font.MeasureString(mapname[index]) / 2;
			Color color = new Color(TransitionAlpha, TransitionAlpha, TransitionAlpha, TransitionAlpha);
			
			spriteBatch.DrawString(font, mapname[index], anchor, color, 0, center, 0.8f, SpriteEffects.None, 0);

			// fade between two images when index has changed
			mapColor = Color.Lerp(Color.Transparent, Color.White, fade);
			imapColor = Color.Lerp(Color.Transparent, Color.White, 1.0f - fade);
	
			// The old image is drawn first so that the new one blends over it.
			if (oldindex != -1)
			{
				spriteBatch.Draw(maps[oldindex], pos, imapColor);
				spriteBatch.Draw(maps[index], pos, mapColor);
			}
			else
			{
				spriteBatch.Draw(maps[index], pos, mapColor);
			}

			// Draw the gamers
			int i = 0;
			anchor.X = 100;
			anchor.Y = 360;
			foreach (NetworkGamer gamer in networkSession.AllGamers)
			{
				DrawGamer(gamer, anchor);
				if (++i == 8) // start a second column after eight gamers
				{
					anchor.X += 433;
					anchor.Y = 360;
				}
				else
				{
					// Each gamer row is placed three quarters of the font's line spacing below the
					// previous one.
					anchor.Y += (font.LineSpacing * 0.75f);
				}
			}

			// Draw the text
			string text = Resources.Lobby;
			Vector2 position = new Vector2(Global.graphicsDevice.Viewport.Width / 2, 260);
			Vector2 center1 = font.MeasureString(text) / 2;
			Color color1 = new Color(192, 192, 192) * TransitionAlpha;
			float scale1 = 1.25f;

			// The title rises by up to 100 pixels as the screen transitions.
			position.Y -= transitionOffset * 100;

			spriteBatch.DrawString(font, text, position, color1, 0, center1, scale1 ,
									SpriteEffects.None, 0);

			// Draw A prompt
			anchor.X = Global.SafeArea.X+(float)(Global.SafeArea.Width/2)-texA.Width;
			// Places the A prompt with its right edge at the safe-area center and its bottom on
			// the safe area's bottom edge.
			anchor.Y = Global.SafeArea.Y+Global.SafeArea.Height-texA.Height;
			spriteBatch.Draw(texA, anchor, Color.White);

			spriteBatch.End();
		}

		/// <summary>
		/// Draws the gamer card and ready status for the specified network session gamer.
		/// </summary>
		void DrawGamer(NetworkGamer gamer, Vector2 position)
		{
			SpriteBatch spriteBatch = Global.spriteBatch;
			SpriteFont font = Global.spriteFont;

			Vector2 offset = new Vector2(34, 0);
			Vector2 iconOffset = new Vector2(0, 12);
			// Each row has the ready icon 12 pixels below the row start, the voice icon 34 pixels
			// to its right, and the gamertag 68 pixels right of the row start.
			Vector2 iconPosition = position + (iconOffset);

			if (gamer.IsReady)
			{
				spriteBatch.Draw(isReadyTexture, iconPosition, Color.Lime * TransitionAlpha);
			}

			iconPosition += (offset);

			// Only one voice icon is shown: muted takes priority over talking, and talking over
			// merely having voice.
			if (gamer.IsMutedByLocalUser)
			{
				spriteBatch.Draw(voiceMutedTexture, iconPosition, Color.Red * TransitionAlpha);
			}
			else if (gamer.IsTalking)
			{
				spriteBatch.Draw(isTalkingTexture, iconPosition, Color.Yellow * TransitionAlpha);
			}
			else if (gamer.HasVoice)
			{
				spriteBatch.Draw(hasVoiceTexture, iconPosition, Color.White * TransitionAlpha);
			}

			string text = gamer.Gamertag;
			if (gamer.IsHost) text += Resources.HostSuffix;	
			// Local gamers are drawn in yellow, remote gamers in white.
			Color color = (gamer.IsLocal) ? Color.Yellow : Color.White;
			spriteBatch.DrawString(font, text, position + (offset * 2), color * TransitionAlpha,
				0, Vector2.Zero, 0.75f, SpriteEffects.None, 0);
		}

		#endregion
	}


}
