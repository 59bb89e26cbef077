/*
 * Runs the networked character selection step: each slot in the shared game description shows a
 * character, its shirt color, its ready state and the gamer driving it, and players cycle, select
 * and deselect characters until the host starts. Only the host applies choices. It handles its own
 * local pads directly, applies remote pads read from client packets, and broadcasts the whole
 * description every frame. Clients only send controller state to the host and mirror what comes
 * back. Sounds play locally and are relayed to clients, and a GameStart packet moves clients to
 * level select alongside the host.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using MenuLib;
using SPFLib;
using Microsoft.Xna.Framework.Net;

namespace Pajamorama
{
    class CCharSelectScreen : CMenuScreen
    {
        /// <summary>
        /// Created in LoadContent and owned by this screen; UnloadContent releases every texture
        /// loaded through it.
        /// </summary>
        ContentManager m_Content;
        
        /// <summary>
        /// Shared state for all slots: on the host it changes through input, on clients it is
        /// overwritten by each GameDescription packet from the host.
        /// </summary>
        CGameDescription m_GameDescription;
        NetworkSession m_rNetworkSession;
        /// <summary>
        /// One writer and one reader serve every send and receive on this screen; each SendData
        /// call sends and empties the writer, so every packet is built right before its send.
        /// </summary>
        PacketWriter m_PacketWriter;
        PacketReader m_PacketReader;

        Texture2D m_CharacterBackground;
        /// <summary>
        /// Parallel to m_listClothesTextures and indexed by a player's CharacterIndex, so both
        /// lists must keep the same order.
        /// </summary>
        List<Texture2D> m_listCharacterTextures;
        List<Texture2D> m_listClothesTextures;
        /// <summary>
        /// Only loaded in trial mode; Draw uses it only under the same trial-mode check.
        /// </summary>
        Texture2D m_LockImage;
        Texture2D m_ThumbsUp;

        public CCharSelectScreen(NetworkSession rNetworkSession)
            : base("Select Your Characters")
        {
            m_rNetworkSession = rNetworkSession;
            m_PacketWriter = new PacketWriter();
            m_PacketReader = new PacketReader();
            m_GameDescription = new CGameDescription();

            m_Content = null;
            m_CharacterBackground = null;
            m_LockImage = null;
            m_ThumbsUp = null;
            m_listCharacterTextures = new List<Texture2D>();
            m_listClothesTextures = new List<Texture2D>();

            // Session departures go straight to the game description, which therefore has to be
            // constructed before this subscription.
            m_rNetworkSession.GamerLeft += m_GameDescription.GamerLeft;
        }

        public override void LoadContent()
        {
            base.LoadContent();

            m_Content = new ContentManager(ScreenManager.Game.Services, "Content");

            CAudioManager.PlayCue("LadyBecky_letsgo");

            // Fills the description from the session's gamers; Draw, input handling and networking
            // all read its Players list afterwards.
            m_GameDescription.PopulateGame(m_rNetworkSession);

            foreach (LocalNetworkGamer rGamer in m_rNetworkSession.LocalGamers)
            {
                // Each local gamer gets a controller bound to its own pad, which HandleInput
                // updates every frame through the Tag.
                rGamer.Tag = new CSPFController(rGamer.SignedInGamer.PlayerIndex);
            }

            foreach (NetworkGamer rGamer in m_rNetworkSession.RemoteGamers)
            {
                // Remote gamers also need a controller in their Tag, but on the host it is filled
                // only through ReadFromNetwork in ServerReadInputFromClients, never from a local
                // pad.
                rGamer.Tag = new CSPFController(PlayerIndex.One);
            }

            // Order matters: positions 0 to 3 are the four characters and position 4 is Random,
            // which is why name cues only play for CharacterIndex below 4.
            m_listCharacterTextures.Add(m_Content.Load<Texture2D>("Resources\\CharSelect\\Apple"));
            m_listClothesTextures.Add(m_Content.Load<Texture2D>("Resources\\CharSelect\\AppleClothes"));
            m_listCharacterTextures.Add(m_Content.Load<Texture2D>("Resources\\CharSelect\\Merlot"));
            m_listClothesTextures.Add(m_Content.Load<Texture2D>("Resources\\CharSelect\\MerlotClothes"));
            m_listCharacterTextures.Add(m_Content.Load<Texture2D>("Resources\\CharSelect\\Sashimi"));
            m_listClothesTextures.Add(m_Content.Load<Texture2D>("Resources\\CharSelect\\SashimiClothes"));
            m_listCharacterTextures.Add(m_Content.Load<Texture2D>("Resources\\CharSelect\\Olive"));
            m_listClothesTextures.Add(m_Content.Load<Texture2D>("Resources\\CharSelect\\OliveClothes"));
            m_listCharacterTextures.Add(m_Content.Load<Texture2D>("Resources\\CharSelect\\Random"));
            m_listClothesTextures.Add(m_Content.Load<Texture2D>("Resources\\CharSelect\\RandomClothes"));
            if (Guide.IsTrialMode)
            {
                m_LockImage = m_Content.Load<Texture2D>("Resources\\CharSelect\\lock");
            }

            m_CharacterBackground = m_Content.Load<Texture2D>("Resources\\HUDBackground");
            m_ThumbsUp = m_Content.Load<Texture2D>("Resources\\Textures\\chat_ready");
        }

        public override void UnloadContent()
        {
            m_Content.Unload();
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // Network traffic is pumped and read only while this screen is active.
            if (IsActive)
            {
                UpdateNetworkSession(gameTime);
            }
        }

        public override void HandleInput(CInputState input, GameTime rGameTime)
        {
            if (input == null)
                throw new ArgumentNullException("input");

            PlayerIndex playerIndex;

            foreach (LocalNetworkGamer rGamer in m_rNetworkSession.LocalGamers)
            {
                CSPFController rController = rGamer.Tag as CSPFController;

                // Every local controller is updated, even on clients, because UpdateLocalGamer
                // sends its state to the host.
                rController.Update(input);

                // Only the host applies input directly. Menu select or cancel is only considered
                // on a frame where UpdatePlayerInput returned true, that is, where Select or
                // Deselect returned true for this press.
                if (m_rNetworkSession.IsHost && UpdatePlayerInput(rGamer.Gamertag, rController))
                {
                    PlayerIndex rPlayerIndex = rGamer.SignedInGamer.PlayerIndex;

                    if (input.IsMenuSelect(rPlayerIndex, out playerIndex))
                    {
                        HandleMenuSelect(rGamer);
                        // Returning ends the loop, so any remaining local gamers are neither
                        // processed nor sent this frame.
                        return;
                    }
                    else if (input.IsMenuCancel(rPlayerIndex, out playerIndex))
                    {
                        HandleMenuCancel(rGamer);
                        return;
                    }
                }

                // On the host this sends nothing; on a client in an online session it forwards
                // this controller's state.
                UpdateLocalGamer(rGamer);
            }
        }

        private void HandleMenuSelect(LocalNetworkGamer gamer)
        {
            // Only the host may start the game; a press from any other gamer does nothing here.
            if (gamer.IsHost)
            {
                if (Guide.IsTrialMode)
                {
                    bool bFoundLockedPlayer = false;
                    // In trial mode a single locked character in any slot blocks the start and
                    // opens the purchase prompt instead.
                    for (int i = 0; i < m_GameDescription.Players.Count; i++)
                    {
                        if (m_GameDescription.Players[i].LockedCharacter) 
                        {
                            bFoundLockedPlayer = true;
                            break;
                        }
                    }
                    if (bFoundLockedPlayer)
                    {
                        CMessageBoxScreen rMBS = new CMessageBoxScreen("You've selected a character that is locked in the trial version.\n\nIn the full version, you can:\n-Play online over Xbox Live\n-Use all characters\n-No time limit\n\nWould you like to go to the marketplace and buy the full version?");
                        rMBS.Accepted += PurchaseFullVersion;
                        ScreenManager.AddScreen(rMBS, ControllingPlayer);
                        return;
                    }
                }

                CPlayerDescription rThisPlayer = m_GameDescription.FindPlayer(gamer.Gamertag);

                // Readiness is checked only for the host's own player before MakeReady is applied
                // to the description.
                if (rThisPlayer.IsReady())
                {
                    LocalNetworkGamer rNetworkHost = (LocalNetworkGamer)m_rNetworkSession.Host;
                    m_GameDescription.MakeReady();

                    PlayNetworkSound("LadyBecky_Ready4");

                    // Online, a final description goes out unreliably, then GameStart with the
                    // description goes out reliably so clients open level select too.
                    if (m_rNetworkSession.SessionType != NetworkSessionType.Local)
                    {
                        m_PacketWriter.Write((int)EPacketTypes.GameDescription);
                        m_GameDescription.WriteToNetwork(m_PacketWriter);
                        // Trailing zero int that ClientReadGameStateFromServer reads and discards
                        // after the description.
                        m_PacketWriter.Write(0);
                        rNetworkHost.SendData(m_PacketWriter, SendDataOptions.None);

                        m_PacketWriter.Write((int)EPacketTypes.GameStart);
                        m_GameDescription.WriteToNetwork(m_PacketWriter);
                        rNetworkHost.SendData(m_PacketWriter, SendDataOptions.Reliable);
                    }

                    // The same description object is handed on to level select.
                    ScreenManager.AddScreen(new CLevelSelectScreen(m_rNetworkSession, m_GameDescription), null);
                }
            }
        }

        private void HandleMenuCancel(LocalNetworkGamer gamer)
        {
            CPlayerDescription rThisPlayer = m_GameDescription.FindPlayer(gamer.Gamertag);

            // Leaving is allowed only when NothingReady holds for this gamer's player; otherwise
            // cancel does nothing.
            if (rThisPlayer.NothingReady())
            {
                PlayerIndex rIndex = gamer.SignedInGamer.PlayerIndex;
                NetworkSessionComponent.LeaveSession(ScreenManager, rIndex);
            }
        }

        private void PlayNetworkSound(string strSound)
        {
            // Plays here first; on the host of a non-local session it also broadcasts a PlaySound
            // packet so clients play the same cue, while a client calling this only plays it
            // locally.
            CAudioManager.PlayCue(strSound);

            if (m_rNetworkSession.IsHost && m_rNetworkSession.SessionType != NetworkSessionType.Local)
            {
                m_PacketWriter.Write((int)EPacketTypes.PlaySound);
                m_PacketWriter.Write(strSound);
                LocalNetworkGamer rNetworkHost = (LocalNetworkGamer)m_rNetworkSession.Host;

                rNetworkHost.SendData(m_PacketWriter, SendDataOptions.None);
            }
        }

        private bool UpdatePlayerInput(string strGamerTag, CSPFController rController)
        {
            // Returns what Select or Deselect returned, or false when neither button was pressed.
            // Left and right are checked independently, so pressing both in one frame decrements
            // and then increments.
            if (rController.CheckButtonPress(EControllerAction.Left) ||
                    rController.CheckButtonPress(EControllerAction.FacePadLeft))
            {
                PlayNetworkSound("menu move");
                m_GameDescription.DecrementChoice(strGamerTag);
            }

            if (rController.CheckButtonPress(EControllerAction.Right) ||
                    rController.CheckButtonPress(EControllerAction.FacePadRight))
            {
                PlayNetworkSound("menu move");
                m_GameDescription.IncrementChoice(strGamerTag);
            }

            // Check to see if they've selected a guy
            if (rController.CheckButtonPress(EControllerAction.SelectCharacter))
            {
                CPlayerDescription rThisPlayer = m_GameDescription.FindPlayer(strGamerTag);
                bool bWasAlreadySelected = rThisPlayer.CharacterSelected;

                bool bReturn = m_GameDescription.Select(strGamerTag);
                
                if (!bReturn) // They are different
                {
                    PlayNetworkSound("menu select");

                    // The name cue plays only when this press turned the selection from off to on,
                    // and only for CharacterIndex 0 to 3, so the Random entry at 4 never gets a
                    // name cue.
                    if (!bWasAlreadySelected && rThisPlayer.CharacterSelected &&
                        rThisPlayer.CharacterIndex < 4)
                            PlayNetworkSound(rThisPlayer.CharacterNameSound());         
                }

                return bReturn; // Return if they are different
            }
            
            // Check to see if they've deselected a guy
            if (rController.CheckButtonPress(EControllerAction.DeselectCharacter))
            {
                bool bReturn = m_GameDescription.Deselect(strGamerTag);

                if (!bReturn)
                {
                    PlayNetworkSound("menu select");
                }

                return bReturn;
            }
            return false;
        }

        public override void Draw(GameTime gameTime)
        {
            SpriteBatch rSpriteBatch = ScreenManager.SpriteBatch;
		    CFontHelper rFontHelper = new CFontHelper(ScreenManager.Font);

            rSpriteBatch.Begin();

            // Example with a 1280x720 ScreenRect at the origin: half height 360, quarter height
            // 180, iDrawY 324, iNameY 684 and fCenterX 640.
            float fHeight = ScreenRect.Height;
            float fWidth = ScreenRect.Width;
            float fHalfHeight = fHeight / 2f;
            float fQuarterHeight = fHeight / 4f;

            int iDrawY = ScreenRect.Top + (int)(fHeight * 0.45f);
            int iNameY = iDrawY + (int)fHalfHeight;
            float fCenterX = fWidth * 0.5f + ScreenRect.Left;

            for (int i = 0; i < m_GameDescription.Players.Count; ++i)
            {
                CPlayerDescription rThisPlayer = m_GameDescription.Players[i];

                // Draw a player
                int iCharacterCenterX = ScreenRect.X + (int)(fWidth / 5f * (i + 1));

                // Slots sit at fifths of the width, so with width 1280 player 0 is centered at 256
                // and player 3 at 1024. Transition on scales the center by TransitionAlpha,
                // sliding slots in from x 0; transition off pushes it toward the right edge by
                // TransitionPosition.
                if (ScreenState == EScreenState.TransitionOn)
                    iCharacterCenterX = (int)(TransitionAlpha * iCharacterCenterX);
                else if (ScreenState == EScreenState.TransitionOff)
                    iCharacterCenterX += (int)(TransitionPosition * (ScreenRect.Right - iCharacterCenterX));

                // The background is a quarter height wide and centered on the slot: 256 - 90 = 166
                // in the example.
                int iCharacterX = iCharacterCenterX - (int)(fQuarterHeight * 0.5f);

                Rectangle BackgroundRect = new Rectangle();
                BackgroundRect.Location = new Point(iCharacterX, iDrawY);
                BackgroundRect.Height = (int)fHalfHeight;
                BackgroundRect.Width = (int)fQuarterHeight;

                // Empty slots stay gray; human slots and activated AI slots use the player's color
                // for both the background and the shirt tint.
                Color rColorToDraw = Color.Gray;
                if (rThisPlayer.Type == EObjectType.kHumanPlayer || rThisPlayer.AIActivated)
                    rColorToDraw = rThisPlayer.MyColor;
                rColorToDraw = FadeAlphaDuringTransition(rColorToDraw);

                // Draw the color of that guys shirt
                rSpriteBatch.Draw(m_CharacterBackground, BackgroundRect, rColorToDraw);

                if (rThisPlayer.Type == EObjectType.kHumanPlayer || rThisPlayer.AIActivated)
                {
                    Rectangle DrawRect = new Rectangle();
                    // The face is a square half the screen height wide, centered on the slot: 166
                    // + 90 - 180 = 76 in the example, so it is wider than the background behind
                    // it.
                    int iImageX = iCharacterX + (int)(fQuarterHeight * 0.5f) - (int)(fHalfHeight * 0.5f);
                    DrawRect.Location = new Point(iImageX, iDrawY);
                    DrawRect.Height = BackgroundRect.Height;
                    DrawRect.Width = BackgroundRect.Height;

                    // The characters face
                    rSpriteBatch.Draw(m_listCharacterTextures[rThisPlayer.CharacterIndex], DrawRect, FadeAlphaDuringTransition(Color.White));

                    // Then the shirt image
                    rSpriteBatch.Draw(m_listClothesTextures[rThisPlayer.CharacterIndex], DrawRect, rColorToDraw);

                    if (Guide.IsTrialMode && rThisPlayer.LockedCharacter)
                        rSpriteBatch.Draw(m_LockImage, DrawRect, FadeAlphaDuringTransition(new Color(1f, 1f, 1f)));

                    string strName = rThisPlayer.CharacterName;

                    if (rThisPlayer.Type == EObjectType.kCPUPlayer)
                        strName += " - AI";

                    // Text sits one measured line above iNameY; CharacterName is measured rather
                    // than strName because the AI suffix only adds width.
                    float fNameHeight = iNameY - ScreenManager.Font.MeasureString(rThisPlayer.CharacterName).Y;

                    // Draw the text below the head
                    rFontHelper.Write(strName, new Vector2(iCharacterCenterX, fNameHeight + 2),
                       Justify.Center, 0.52f, FadeAlphaDuringTransition(Color.Black), rSpriteBatch);
                    // The white copy lands over the black one drawn just before it, 2 pixels
                    // higher and at 0.5 instead of 0.52, which gives the shadow.
                    rFontHelper.Write(strName, new Vector2(iCharacterCenterX, fNameHeight),
                        Justify.Center, .5f, FadeAlphaDuringTransition(Color.White), rSpriteBatch);

                    if (rThisPlayer.Type == EObjectType.kCPUPlayer && rThisPlayer.CharacterSelected)
                    {
                        // The AI level goes one more measured line above the name, and only once
                        // the AI slot has a selected character.
                        fNameHeight -= ScreenManager.Font.MeasureString(rThisPlayer.CharacterName).Y;

                        string strAILevel = "Level: " + rThisPlayer.AIDifficulty.ToString();

                        rFontHelper.Write(strAILevel, new Vector2(iCharacterCenterX, fNameHeight + 2),
                       Justify.Center, 0.52f, FadeAlphaDuringTransition(Color.Black), rSpriteBatch);
                        rFontHelper.Write(strAILevel, new Vector2(iCharacterCenterX, fNameHeight),
                            Justify.Center, .5f, FadeAlphaDuringTransition(Color.White), rSpriteBatch);
                    }
                }
                else
                {
                    string strName = "Press A";

                    // The two prompt lines start two and a half measured lines above iNameY, and
                    // the second one sits half a measured line lower.
                    float fNameHeight = iNameY - 2.5f*ScreenManager.Font.MeasureString(strName).Y;

                    rFontHelper.Write(strName, new Vector2(iCharacterCenterX, fNameHeight + 2),
                       Justify.Center, 0.52f, FadeAlphaDuringTransition(Color.Black), rSpriteBatch);
                    rFontHelper.Write(strName, new Vector2(iCharacterCenterX, fNameHeight),
                        Justify.Center, .5f, FadeAlphaDuringTransition(Color.White), rSpriteBatch);

                    strName = "to add AI";

                    fNameHeight += .5f*ScreenManager.Font.MeasureString(strName).Y;

                    rFontHelper.Write(strName, new Vector2(iCharacterCenterX, fNameHeight + 2),
                       Justify.Center, 0.52f, FadeAlphaDuringTransition(Color.Black), rSpriteBatch);
                    rFontHelper.Write(strName, new Vector2(iCharacterCenterX, fNameHeight),
                        Justify.Center, .5f, FadeAlphaDuringTransition(Color.White), rSpriteBatch);
                }

                if (rThisPlayer.IsReady())
                {
                    // The ready marker sits in the background's top-left corner at 0.4 by 0.44 of
                    // a quarter height, 72 by 79 in the example.
                    rSpriteBatch.Draw(m_ThumbsUp, new Rectangle(iCharacterX, iDrawY, (int)(fQuarterHeight * .4f), (int)(fQuarterHeight * .44f)), FadeAlphaDuringTransition(Color.Green));
                }

                // Writes the gamertag of whoever drives this slot at iNameY in that gamer's own
                // slot color; nothing is written if no slot carries that gamertag.
                for (int j = 0; j < m_GameDescription.Players.Count; ++j)
                {
                    if (rThisPlayer.CurrentPlayer == m_GameDescription.Players[j].GamerTag)
                    {
                        rFontHelper.Write(rThisPlayer.CurrentPlayer, new Vector2(iCharacterCenterX, iNameY),
                            Justify.Center, 0.5f, FadeAlphaDuringTransition(m_GameDescription.Players[j].MyColor), rSpriteBatch);
                        break;
                    }
                }
            }

            DrawMenuTitle("Character Select", 1f);

            for (int i = 0; i < m_GameDescription.Players.Count; ++i)
            {
                CPlayerDescription rThisPlayer = m_GameDescription.Players[i];
  
                // The begin prompt appears once, centered, when a slot driven by the host is
                // ready, tinted with the host's own slot color.
                if (rThisPlayer.CurrentPlayer == m_rNetworkSession.Host.Gamertag && rThisPlayer.IsReady())
                {
                    for (int j = 0; j < m_GameDescription.Players.Count; ++j)
                    {
                        if (m_rNetworkSession.Host.Gamertag == m_GameDescription.Players[j].GamerTag)
                        {
                            rFontHelper.Write("Press A to begin", new Vector2(fCenterX, iDrawY),
                                Justify.Center, 1.0f, FadeAlphaDuringTransition(m_GameDescription.Players[j].MyColor), rSpriteBatch);
                            break;
                        }
                    }
                    break;
                }
            }

            rSpriteBatch.End();
        }

        private void UpdateNetworkSession(GameTime gameTime)
        {
            if (m_rNetworkSession == null)
                return;

            // Session.Update runs even for local sessions, which then return before any packet
            // work.
            m_rNetworkSession.Update();

            if (m_rNetworkSession.SessionType == NetworkSessionType.Local)
                return;

            // Server sends our updated game state to all the clients.
            if (m_rNetworkSession.IsHost)
                UpdateServer();

            foreach (LocalNetworkGamer rGamer in m_rNetworkSession.LocalGamers)
            {
                // The server reads input from the clients, the clients read the game state.
                if (rGamer.IsHost)
                {
                    ServerReadInputFromClients(rGamer, gameTime);
                }
                else
                {
                    ClientReadGameStateFromServer(rGamer);
                }
            }
        }

        private void UpdateLocalGamer(LocalNetworkGamer gamer)
        {
            CSPFController rController = gamer.Tag as CSPFController;

            // Only send input data if we are a client talking to a remote host.
            if (!m_rNetworkSession.IsHost && m_rNetworkSession.SessionType != NetworkSessionType.Local)
            {
                rController.WriteToNetwork(m_PacketWriter);
                // Sent in order to the host only, one packet per local gamer per frame with no
                // packet type in front, which matches what ServerReadInputFromClients reads.
                gamer.SendData(m_PacketWriter, SendDataOptions.InOrder, m_rNetworkSession.Host);
            }
        }

        private void UpdateServer()
        {
            if (m_rNetworkSession.SessionType == NetworkSessionType.Local)
                return;

            // Broadcasts the full description unreliably every frame, so a lost packet is replaced
            // by the next one.
            LocalNetworkGamer rNetworkHost = (LocalNetworkGamer)m_rNetworkSession.Host;
            m_PacketWriter.Write((int)EPacketTypes.GameDescription);
            m_GameDescription.WriteToNetwork(m_PacketWriter);
            m_PacketWriter.Write(0);
            rNetworkHost.SendData(m_PacketWriter, SendDataOptions.None);
        }

        private void ServerReadInputFromClients(LocalNetworkGamer gamer, GameTime rGameTime)
        {
            // Server reads incoming network packets.
            while (gamer.IsDataAvailable)
            {
                NetworkGamer rNetworkGamer;

                gamer.ReceiveData(m_PacketReader, out rNetworkGamer);

                // Packets from gamers on this machine are received and then dropped; only remote
                // client packets carry controller state.
                if (!rNetworkGamer.IsLocal)
                {
                    // Read this remote client's inputs, and process them.
                    CSPFController rController = rNetworkGamer.Tag as CSPFController;
                    rController.ReadFromNetwork(m_PacketReader);

                    // The return value is discarded, so remote players can move, select and
                    // deselect but never trigger the host's start or leave handling.
                    UpdatePlayerInput(rNetworkGamer.Gamertag, rController);
                }
            }
        }

        private void ClientReadGameStateFromServer(LocalNetworkGamer gamer)
        {
            while (gamer.IsDataAvailable)
            {
                NetworkGamer rNetworkGamer;

                gamer.ReceiveData(m_PacketReader, out rNetworkGamer);
                // A packet from this machine's host was handled by the host's own screen.
                if (rNetworkGamer.IsLocal)
                    continue;

                // Every packet the host sends starts with an EPacketTypes int, which is read here
                // before the payload.
                EPacketTypes rType = (EPacketTypes)m_PacketReader.ReadInt32();

                switch (rType)
                {
                    case EPacketTypes.PlaySound:
                        if (m_rNetworkSession.SessionType != NetworkSessionType.Local)
                        {
                            string strSound = m_PacketReader.ReadString();
                            CAudioManager.PlayCue(strSound);
                        }
                        break;

                    case EPacketTypes.GameDescription:
                        if (m_rNetworkSession.SessionType != NetworkSessionType.Local)
                        {
                            m_GameDescription.ReadFromNetwork(m_PacketReader);
                            // Discards the trailing zero written after the description.
                            m_PacketReader.ReadInt32();
                        }
                        break;

                    case EPacketTypes.GameStart:
                        if (m_rNetworkSession.SessionType != NetworkSessionType.Local)
                            ScreenManager.AddScreen(new CLevelSelectScreen(m_rNetworkSession, m_GameDescription), null);
                        break;

                    // Countdown packets are accepted, but nothing is read from them.
                    case EPacketTypes.CountdownTimer:
                        break;
                }
            }
        }
    }
}
