using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;

namespace Pajamorama
{
	/// <summary>
	/// The screen that is used to select a level in a network game.
	/// </summary>
	class CLevelSelectScreen : MenuLib.CMenuScreen
	{
		/// <summary>
		/// The content manager
		/// </summary>
		ContentManager m_Content;

		/// <summary>
		/// The game settings
		/// </summary>
		SPFLib.CGameDescription m_GameDescription;

		/// <summary>
		/// Used for network multiplayer
		/// </summary>
		NetworkSession m_rNetworkSession;
		MenuLib.CMenuEntry m_LevelMenuEntry;
		MenuLib.CMenuEntry m_GameModeMenuEntry;
		MenuLib.CMenuEntry m_GameParamMenuEntry;

		/// <summary>
		/// Packet writer object for server to client synchronization.
		/// </summary>
		PacketWriter m_PacketWriter;

		/// <summary>
		/// Packet reader object for client to server synchronization.
		/// </summary>
		PacketReader m_PacketReader;

		/// <summary>
		/// The textures for the levels
		/// </summary>
		List<Texture2D> m_listLevelTextures;

		/// <summary>
		/// Constructs a new level select screen
		/// </summary>
		/// <param name="rNetworkSession"></param>
		public CLevelSelectScreen(NetworkSession rNetworkSession, SPFLib.CGameDescription rGameDescription)
			: base("Level Select")
		{
			m_rNetworkSession = rNetworkSession;
			m_GameDescription = rGameDescription;

			// One writer and one reader serve every packet this screen sends and receives.
			m_PacketWriter = new PacketWriter();
			m_PacketReader = new PacketReader();

			m_LevelMenuEntry		= new MenuLib.CMenuEntry(string.Empty);
			m_GameModeMenuEntry		= new MenuLib.CMenuEntry(string.Empty);
			m_GameParamMenuEntry	= new MenuLib.CMenuEntry(string.Empty);
			SetMenuEntryText();
			MenuLib.CMenuEntry pStartGame = new MenuLib.CMenuEntry("Start!");

			// Create our menu entries. 
			MenuEntries.Add(m_GameModeMenuEntry);
			MenuEntries.Add(m_GameParamMenuEntry);
			MenuEntries.Add(m_LevelMenuEntry);
			MenuEntries.Add(pStartGame);

			// Start with the cursor on "Start!", the last entry; MenuUp and MenuDown keep it
			// within entries 2 and 3.
			m_iSelectedEntry = (MenuEntries.Count - 1);

			m_Content = null;
			m_listLevelTextures = new List<Texture2D>();
		}

		private void SetMenuEntryText()
		{
			// Only the level entry gets its text here; the game mode and setting entries keep the
			// empty text they were built with.
			m_LevelMenuEntry.Text = m_GameDescription.BoardName;
		}

		public override void LoadContent()
		{
			base.LoadContent();

			m_Content = new ContentManager(ScreenManager.Game.Services, "Content");

			// The order of these loads must match the board index in the game description, because
			// Draw picks the picture by that index; six pictures cover indices 0 to 5.
			m_listLevelTextures.Add(m_Content.Load<Texture2D>(@"Resources\LevelSelect\Bedroom"));
			m_listLevelTextures.Add(m_Content.Load<Texture2D>(@"Resources\LevelSelect\Ducky"));
			m_listLevelTextures.Add(m_Content.Load<Texture2D>(@"Resources\LevelSelect\Beach"));
			m_listLevelTextures.Add(m_Content.Load<Texture2D>(@"Resources\LevelSelect\Shuttle"));
			m_listLevelTextures.Add(m_Content.Load<Texture2D>(@"Resources\LevelSelect\Cake"));
			m_listLevelTextures.Add(m_Content.Load<Texture2D>(@"Resources\LevelSelect\Random"));

			// Every local gamer's Tag becomes its controller; HandleInput and UpdateLocalGamer
			// cast Tag back without a null check, so this must run before input arrives.
			foreach (LocalNetworkGamer rGamer in m_rNetworkSession.LocalGamers)
			{
				rGamer.Tag = new SPFLib.CSPFController(rGamer.SignedInGamer.PlayerIndex);
			}

			foreach (NetworkGamer rGamer in m_rNetworkSession.RemoteGamers)
			{
				// Remote gamers get a controller that is only filled from their packets, so the
				// player index given here just satisfies the constructor.
				rGamer.Tag = new SPFLib.CSPFController(PlayerIndex.One);
			}
		}

		public override void UnloadContent()
		{
			m_Content.Unload();
		}

		public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
		{
			base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

			if (IsActive)
			{
				UpdateNetworkSession(gameTime);
			}
		}

		public override void HandleInput(SPFLib.CInputState input, GameTime rGameTime)
		{
			if (input == null)
			{
				throw new ArgumentNullException("input");
			}

			// Look up inputs for all local players
			foreach (LocalNetworkGamer rGamer in m_rNetworkSession.LocalGamers)
			{
				SPFLib.CSPFController rController = rGamer.Tag as SPFLib.CSPFController;
				rController.Update(input);

				// Only the host can modify the game settings.
				if (m_rNetworkSession.IsHost)
				{
					if (UpdatePlayerInput(rGamer.Gamertag, rController))
					{
						PlayerIndex nControllingPlayer = rGamer.SignedInGamer.PlayerIndex;

						// The pressed-by index is written back into nControllingPlayer, so the
						// cancel test below checks that same player.
						if (input.IsMenuSelect(nControllingPlayer, out nControllingPlayer))
						{
							// Start game on this computer
							HandleMenuSelect(rGamer);
							// Return at once, as this screen is being replaced or closed and the
							// remaining gamers need no more input this frame.
							return;
						}
						else if (input.IsMenuCancel(nControllingPlayer, out nControllingPlayer))
						{
							// Start pressed, return to main menu
							HandleMenuCancel(rGamer);
							return;
						}
					}
				}

				UpdateLocalGamer(rGamer);
			}
		}

		private void HandleMenuSelect(LocalNetworkGamer gamer)
		{
			if( gamer.IsHost )
			{
				// The host is taken to be local here, because this branch only runs when the given
				// gamer is the host.
				LocalNetworkGamer lng = (LocalNetworkGamer)m_rNetworkSession.Host;

				// Random choices are resolved before the description is sent, so every machine
				// starts the same board.
				m_GameDescription.SetRandomStuff();
				PlayNetworkSound("Menu_Okay1");

				if (m_rNetworkSession.SessionType != NetworkSessionType.Local)
				{
					// Write our state to the buffer and transmit
					m_PacketWriter.Write((int)EPacketTypes.GameDescription);
					// The description goes out twice: first as a settings update with the
					// selection, then as the start packet; clients handle GameStart on its own, so
					// the first copy keeps their menu in step before they load.
					m_GameDescription.WriteToNetwork(m_PacketWriter);
					m_PacketWriter.Write(m_iSelectedEntry);
					// ReliableInOrder makes the settings packet arrive before the start packet.
					lng.SendData(m_PacketWriter, SendDataOptions.ReliableInOrder);

					m_PacketWriter.Write((int)EPacketTypes.GameStart);
					m_GameDescription.WriteToNetwork(m_PacketWriter);
					lng.SendData(m_PacketWriter, SendDataOptions.ReliableInOrder);
				}

				MenuLib.CLoadingScreen.Load(ScreenManager, true, null, new CGameplayScreen(m_rNetworkSession, m_GameDescription));
			}
		}

		private void HandleMenuCancel(LocalNetworkGamer gamer)
		{
			if (m_rNetworkSession.IsHost && (m_rNetworkSession.SessionType != NetworkSessionType.Local))
			{
				LocalNetworkGamer lng = (LocalNetworkGamer)m_rNetworkSession.Host;

				// Write our state to the buffer and transmit
				m_PacketWriter.Write((int)EPacketTypes.GameWon);
				m_PacketWriter.Write(false);
				m_PacketWriter.Write(false);
				m_PacketWriter.Write("");
				lng.SendData(m_PacketWriter, SendDataOptions.Reliable);
			}

			ExitScreen();
		}

		protected override void MenuUp()
		{
			// Only entries 2 and 3 (level and Start) are reachable, so the cursor never moves
			// below index 2.
			if (m_iSelectedEntry > 2)
			{
				base.MenuUp();
			}
		}

		protected override void MenuDown()
		{
			if (m_iSelectedEntry < 3)
			{
				base.MenuDown();
			}
		}

		private bool UpdatePlayerInput(string strGamerTag, SPFLib.CSPFController rController)
		{
			if (rController.CheckButtonPress(SPFLib.EControllerAction.MenuUp))
			{
				PlayNetworkSound("menu move");
				MenuUp();
				SetMenuEntryText();
			}

			if (rController.CheckButtonPress(SPFLib.EControllerAction.MenuDown))
			{
				PlayNetworkSound("menu move");
				MenuDown();
				SetMenuEntryText();
			}

			// Left and right change the game data on every entry except Start (index 3).
			if (rController.CheckButtonPress(SPFLib.EControllerAction.MenuLeft) && (3 != m_iSelectedEntry))
			{
				PlayNetworkSound("menu move");
				m_GameDescription.ChangeGameData(false);
				SetMenuEntryText();
			}
			if (rController.CheckButtonPress(SPFLib.EControllerAction.MenuRight) && (3 != m_iSelectedEntry))
			{
				PlayNetworkSound("menu move");
				m_GameDescription.ChangeGameData(true);
				SetMenuEntryText();
			}

			// True means the caller may act on select or cancel: Accept counts only on the Start
			// entry, while Pause counts anywhere.
			if (rController.CheckButtonPress(SPFLib.EControllerAction.Accept) && (3 == m_iSelectedEntry))
			{
				return true;
			}

			if (rController.CheckButtonPress(SPFLib.EControllerAction.Pause))
			{
				return true;
			}
			return false;
		}

		private void PlayNetworkSound(string strSound)
		{
			SPFLib.CAudioManager.PlayCue(strSound);
			// Clients hear the same cue because the host sends its name; SendDataOptions.None
			// allows a lost cue to be skipped.
			if (m_rNetworkSession.IsHost && (m_rNetworkSession.SessionType != NetworkSessionType.Local))
			{
				// Write our state to the buffer and transmit
				m_PacketWriter.Write((int)EPacketTypes.PlaySound);
				m_PacketWriter.Write(strSound);
				LocalNetworkGamer lng = (LocalNetworkGamer)m_rNetworkSession.Host;
				lng.SendData(m_PacketWriter, SendDataOptions.None);
			}
		}

		public override void Draw(GameTime gameTime)
		{
			SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
			spriteBatch.Begin();

			float fHeight = ScreenRect.Height;
			float fWidth = ScreenRect.Width;

			// The picture is a square whose side is three quarters of the screen height, with its
			// top at 0.4 of that side above the vertical centre.
			float fImageSize = fHeight * 0.75f;
			float fShowWidth = fImageSize;

			int xPos, centerXPos, yPos;
			yPos = ScreenRect.Center.Y - (int)(fImageSize * 0.4f);
			centerXPos = ScreenRect.Center.X;

			//--Handle the menu transition effect.
			// We ignore when the screen is exposed.  In this menu, we always
			// go to another menu or gameplay.  A seamless transition is just
			// noise.
			if (ScreenState == MenuLib.EScreenState.Entering)	// Moving to new screen
			{
				// from 0 to 1 slide from left to 1/2 way point
				centerXPos = (int)(TransitionAlpha * (centerXPos));
			}
			else if (ScreenState == MenuLib.EScreenState.Leaving) // Returning to previous screen
			{
				// from 0 to 1 slide from here to off right side of the screen
				centerXPos = centerXPos + (int)(TransitionPosition * (ScreenRect.Right - centerXPos));
			}

			//--Compute the drawing rectangle.
			xPos = centerXPos - (int)(fShowWidth * 0.5f);
			Rectangle vBounds = new Rectangle();
			vBounds.Location = new Point(xPos, yPos);
			vBounds.Height = (int)fImageSize;
			vBounds.Width = (int)fShowWidth;
			// BoardIndex must lie within the six loaded pictures, or this indexing throws.
			spriteBatch.Draw(m_listLevelTextures[m_GameDescription.BoardIndex], vBounds, FadeAlphaDuringTransition(Color.White));
			
			spriteBatch.End();
			base.Draw(gameTime);
		}

		/// <summary>
		/// Updates the network session object.
		/// </summary>
		private void UpdateNetworkSession(GameTime gameTime)
		{
			// Check if there is a valid object.
			if (m_rNetworkSession == null)
			{
				return;
			}

			// Update the network session.
			m_rNetworkSession.Update();

			// Local sessions need no synchronization.
			if (m_rNetworkSession.SessionType == NetworkSessionType.Local)
			{
				return;
			}

			// Update the server if they are present.
			if (m_rNetworkSession.IsHost)
			{
				// The host sends the full settings every frame unreliably, so a dropped packet is
				// fixed by the next one.
				UpdateServer();
			}

			// Select the appropriate update code for the local gamers present.
			foreach (LocalNetworkGamer rLocalGamer in m_rNetworkSession.LocalGamers)
			{
				if (rLocalGamer.IsHost == true)
				{
					// Runs synchronization code from the server.
					ServerReadInputFromClients(rLocalGamer, gameTime);
				}
				else
				{
					// Runs synchronization code from the client.
					ClientReadGameStateFromServer(rLocalGamer);
				}
			}
		}

		/// <summary>
		/// Processes input and modifies the local or remote player data.
		/// </summary>
		/// <param name="gamer">Gamer to update and possibly transmit.</param>
		private void UpdateLocalGamer(LocalNetworkGamer gamer)
		{
			// Gets the player associated with the local gamer.
			SPFLib.CSPFController	rController = (gamer.Tag as SPFLib.CSPFController);

			// Transmit the local player's data if they are a client.
			if ((m_rNetworkSession.IsHost == false) && (m_rNetworkSession.Host != null))
			{
				rController.WriteToNetwork(m_PacketWriter);
				// Clients send only their controller state to the host, which applies it as if it
				// were its own input.
				gamer.SendData(m_PacketWriter, SendDataOptions.InOrder, m_rNetworkSession.Host);
			}
		}

		/// <summary>
		/// Allows the host to transmit the current game settings and selection to the other clients.
		/// </summary>
		private void UpdateServer()
		{
			if (m_rNetworkSession.SessionType == NetworkSessionType.Local)
			{
				return;
			}

			LocalNetworkGamer lng = (LocalNetworkGamer)m_rNetworkSession.Host;

			// Write our state to the buffer and transmit
			m_PacketWriter.Write((int)EPacketTypes.GameDescription);
			m_GameDescription.WriteToNetwork(m_PacketWriter);
			m_PacketWriter.Write(m_iSelectedEntry);
			lng.SendData(m_PacketWriter, SendDataOptions.None);
		}

		/// <summary>
		/// Handles the reading of user input from the local client, and sending the data to the server.
		/// </summary>
		private void ServerReadInputFromClients(LocalNetworkGamer gamer, GameTime rGameTime)
		{
			// Read all data from the gamer's network session.
			while (gamer.IsDataAvailable == true)
			{
				NetworkGamer rSender = null;

				// We're just using the data here.
				gamer.ReceiveData(m_PacketReader, out rSender);

				// There is no need to read our data if we sent the data.
				if (rSender.IsLocal == false)
				{
					SPFLib.CSPFController rController = rSender.Tag as SPFLib.CSPFController;

					// Get the reference to the controller so we can use the data.
					rController.ReadFromNetwork(m_PacketReader);
					// Remote input can change the settings and selection, but the return value is
					// ignored, so a remote player can never start or cancel the match.
					UpdatePlayerInput(rSender.Gamertag, rController);
				}
			}
		}

		/// <summary>
		/// Handles the reading of game data from the server, and sending it to the local clients.
		/// </summary>
		private void ClientReadGameStateFromServer(LocalNetworkGamer gamer)
		{
			while (gamer.IsDataAvailable == true)
			{
				NetworkGamer rSender;

				// Write the data sent by the server to our network session.
				gamer.ReceiveData(m_PacketReader, out rSender);
				// A packet from this machine's host was handled by the host's own screen.
				if (rSender.IsLocal == true)
					continue;

				// Every server packet starts with its type as an Int32, and each case must read
				// its fields in the order the host wrote them.
				EPacketTypes nType = (EPacketTypes)m_PacketReader.ReadInt32();
				switch (nType)
				{
					case EPacketTypes.GameWon:
						if (m_rNetworkSession.SessionType != NetworkSessionType.Local)
						{
							m_PacketReader.ReadBoolean();
							m_PacketReader.ReadBoolean();
							m_PacketReader.ReadString();
							ExitScreen();
						}
						break;
						// Let the server transmit sound messages to the known clients.
					case EPacketTypes.PlaySound:
						if (m_rNetworkSession.SessionType != NetworkSessionType.Local)
						{
							string strSound = m_PacketReader.ReadString();
							SPFLib.CAudioManager.PlayCue(strSound);
						}
						break;
					case EPacketTypes.GameDescription:
						if (m_rNetworkSession.SessionType != NetworkSessionType.Local)
						{
							// Read the local player's data from the packet reader.
							if (m_GameDescription.ReadFromNetwork(m_PacketReader))
							{
								SetMenuEntryText();
							}

							// The selected entry follows the description, as in UpdateServer and
							// HandleMenuSelect, and is read whether or not ReadFromNetwork
							// reported a change.
							m_iSelectedEntry = m_PacketReader.ReadInt32();
						}
						break;
					case EPacketTypes.GameStart:
						if (m_rNetworkSession.SessionType != NetworkSessionType.Local)
						{
							MenuLib.CLoadingScreen.Load(ScreenManager, true, null, new CGameplayScreen(m_rNetworkSession, m_GameDescription));
						}
						break;
				}
			}
		}
	}
}
