/*
 * Shows the end-of-match popup menu and keeps the network session pumped while it is open. The
 * constructor picks entries from the player's role: only the host gets Rematch, and only a host in
 * a non-local session also gets Return to Lobby, while Quit always appears. When the host chooses
 * Rematch online, it first sends a RematchStart packet and then loads a new gameplay screen. Each
 * client's Update loop reads that packet and loads the same screen, so both sides restart
 * together. Quitting leaves the session and clears m_NetworkSession, which stops any further
 * network updates from this screen.
 */
using System;
using MenuLib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SPFLib;

namespace Pajamorama
{
	class CGameOverScreen : CMenuScreen
	{
        /// <summary>
        /// Session passed in by the caller; set to null once the player quits, after which
        /// UpdateNetworkSession returns at once.
        /// </summary>
        NetworkSession      m_NetworkSession;
        CGameDescription    m_GameDescription;
        /// <summary>
        /// One writer and one reader are reused for every packet this screen sends and receives.
        /// </summary>
        PacketWriter        m_PacketWriter = new PacketWriter();
        PacketReader        m_PacketReader = new PacketReader();

        /// <summary>
        /// Constructor.
        /// </summary>
        public CGameOverScreen(NetworkSession networkSession, CGameDescription rGameDescription)
            : base("Game Over")
        {            
            m_NetworkSession = networkSession;
            m_GameDescription = rGameDescription;
            IsPopup = true;

            // Create our menu entries.
            if (m_NetworkSession.IsHost)
            {
                CMenuEntry newGameMenuEntry = new CMenuEntry("Rematch");
                newGameMenuEntry.Selected += OnNewGame;
                MenuEntries.Add(newGameMenuEntry);
                // A local session has no lobby to return to, so this entry is offered only to an
                // online host.
                if (m_NetworkSession.SessionType != NetworkSessionType.Local)
                {
                    CMenuEntry backToLobby = new CMenuEntry("Return to Lobby");
                    backToLobby.Selected += OnReturnToLobby;
                    MenuEntries.Add(backToLobby);
                }
                    
            }
            if (Guide.IsTrialMode)
            {
                CMenuEntry purchaseMenuEntry = new CMenuEntry("Purchase Full Version");
                // Both handlers run in the order they were attached: the session is left first,
                // then the purchase flow starts.
                purchaseMenuEntry.Selected += QuitGameMenuEntrySelection;
                purchaseMenuEntry.Selected += PurchaseFullVersion;
                MenuEntries.Add(purchaseMenuEntry);
            }
            CMenuEntry quitGameMenuEntry = new CMenuEntry("Quit");

            // Hook up menu event handlers.
            quitGameMenuEntry.Selected += QuitGameMenuEntrySelection;

            // Add entries to the menu.
            MenuEntries.Add(quitGameMenuEntry);
        }


        /// <summary>
        /// Event handler for when the Rematch menu entry is selected.
        /// </summary>
        void OnNewGame(object sender, CPlayerIndexEventArgs e)
        {
 
            // Only an online host in the Playing state broadcasts the rematch; a local host just
            // loads the new gameplay screen below.
            if (m_NetworkSession.IsHost && m_NetworkSession.SessionType != NetworkSessionType.Local &&
                m_NetworkSession.SessionState == NetworkSessionState.Playing)
            {
                // The Host of a session where IsHost is true is one of this machine's gamers, so
                // the cast to LocalNetworkGamer holds.
                LocalNetworkGamer localGamer = (LocalNetworkGamer)m_NetworkSession.Host;

                // Packet layout is an int packet type followed by the game description; clients
                // read the type in ClientReadGameStateFromServer.
                m_PacketWriter.Write((int)EPacketTypes.RematchStart);
                m_GameDescription.WriteToNetwork(m_PacketWriter);

                // Reliable delivery so no client misses the rematch and stays stuck on this
                // screen.
                localGamer.SendData(m_PacketWriter, SendDataOptions.Reliable);
            }
            CAudioManager.PlayCue("Menu_Okay1");
            // Runs for the host in every session type, after the packet when one was sent.
            CLoadingScreen.Load(ScreenManager, true, null,
                                new CGameplayScreen(m_NetworkSession, m_GameDescription));
   
        }
        /// <summary>
        /// Ending the game takes an online session out of the Playing state; nothing happens if it
        /// is not playing.
        /// </summary>
        void OnReturnToLobby(object sender, CPlayerIndexEventArgs e)
        {
            if (m_NetworkSession.SessionState == NetworkSessionState.Playing)
            {
                m_NetworkSession.EndGame();
            }
        }

        /// <summary>
        /// Event handler for when the Quit Game menu entry is selected.
        /// </summary>
        void QuitGameMenuEntrySelection(object sender, CPlayerIndexEventArgs e)
        {
            NetworkSessionComponent.LeaveSession(ScreenManager, e.PlayerIndex);
            // Cleared after leaving so UpdateNetworkSession stops calling Update on the departed
            // session.
            m_NetworkSession = null;
        }


        /// <summary>
        /// The Back button does nothing on this screen.
        /// </summary>
        protected override void OnCancel(PlayerIndex playerIndex)
        {
        }
		public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
		{
			base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
			// Packets are processed only while this screen is active, and only after the base menu
			// update.
			if (IsActive)
				UpdateNetworkSession(gameTime);
		}
        private void UpdateNetworkSession(GameTime gameTime)
        {
            if (m_NetworkSession == null) return;
            m_NetworkSession.Update();
            // Only non-host local gamers read packets, since the host is the one sending
            // RematchStart.
            foreach (LocalNetworkGamer gamer in m_NetworkSession.LocalGamers)
            {
                // Start reading network packets.
                if (!gamer.IsHost)
                    ClientReadGameStateFromServer(gamer);
            }
        }
        private void ClientReadGameStateFromServer(LocalNetworkGamer gamer)
        {
            // Drains every queued packet in one frame so none are left waiting until the next
            // update.
            while (gamer.IsDataAvailable)
            {
                NetworkGamer sender;

                gamer.ReceiveData(m_PacketReader, out sender);
                // A packet from this machine's host was handled by the host's own screen.
                if (sender.IsLocal)
                    continue;
                // Only the type is read here; the client starts the rematch with its own
                // m_GameDescription.
                EPacketTypes packetType = (EPacketTypes)m_PacketReader.ReadInt32();

                switch (packetType)
                {
                    case(EPacketTypes.RematchStart):
                        {
                            if (m_NetworkSession.SessionType != NetworkSessionType.Local)
                            {
                                CAudioManager.PlayCue("Menu_Okay1");
                                CLoadingScreen.Load(ScreenManager, true, null,
                                                    new CGameplayScreen(m_NetworkSession, m_GameDescription));
                            }
                            break;
                        }
                }
            }
        }
		#region Draw
		/// <summary>
		/// Draws the backdrop dialog.
		/// </summary>
		public override void Draw(GameTime gameTime)
		{
			// Darkens the screens underneath to two thirds of the transition alpha, for example
			// 0.67 at full alpha, before the menu is drawn on top.
			ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 2f / 3f);
			base.Draw(gameTime);
		}

		#endregion

	}
}
