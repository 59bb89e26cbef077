using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Input;
using SPFLib;
using MenuLib;


namespace Pajamorama
{
    class CGameplayScreen : CGameScreen
    {
        //The Network session in its entirety for this game.
        private NetworkSession m_rNetworkSession;
        //Handles the writing of network data for the game.
        private PacketWriter packetWriter;

        //Handles the reading of data in the same way packetWriter does.
        private PacketReader packetReader;

        //Initializes information about the game.. such as win condition, types of players, and ai difficulty..
        private CGameDescription m_rGameDescription;
        //Engine variables
        //Holds the main engine that controls the game
        private CSPFDonkey m_Engine;
        //Determines if the game is over or not
        private bool m_bIsGameOver;

        //Timers
        //Used to create a countdown before the game starts..
        private CEggTimer m_CountdownTimer;

        //Timer used for networking to send the entire engine
        private CEggTimer m_SendEngineNetworkUpdateTimer;

        /// <summary>
        /// Whether this game screen should be updated.
        /// </summary>
        private bool IsActive
        {
            // In online games the screen keeps updating while covered, for example by the pause
            // menu, so packets keep flowing. Local games and finished games fall back to the
            // normal focus rule.
            get
            {
                //Keeps the game updated even when it isn't being focused on, which is
                //important so the networking continues to be updated properly..
                if (m_bIsGameOver || (networkSession.SessionType == NetworkSessionType.Local))
                    return base.IsActive;
                else
                    return !base.IsExiting;
            }
        }

        /// <summary>Network session for this game screen.</summary>
        public NetworkSession networkSession
        {
            get { return m_rNetworkSession; }
        }

        public CGameplayScreen(NetworkSession networkSession, CGameDescription rGameDescription)
        {

            m_rNetworkSession = networkSession;
            // This subscribes so that players whose gamer leaves mid-match are taken over by AI.
            networkSession.GamerLeft += GamerLeft;

            // Transition on in half a second and off in one second.
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(1.0);
            m_rGameDescription = rGameDescription;
            //Stream for network data writing...
            packetWriter = new PacketWriter();
            //Stream for network data reading..
            packetReader = new PacketReader();
            m_CountdownTimer = new CEggTimer();
            m_SendEngineNetworkUpdateTimer = new CEggTimer();

        }

        public override void LoadContent()
        {

            //Called when this game screen has to load content.

            base.LoadContent();

            // This content manager is unloaded after each load step, so every asset has to be
            // copied or finished by the engine before the next Unload.
            ContentManager content = new ContentManager(ScreenManager.Game.Services, "Content");

            // The host gets a CSPFServer that shares this screen's packetWriter, so its sound,
            // shake and particle calls are also sent to clients. Clients get an engine that only
            // plays them locally.
            if (m_rNetworkSession.IsHost)
            {
                m_Engine = new CSPFServer(m_rNetworkSession, packetWriter, ScreenManager.Game);
            }
            else
            {
                m_Engine = new CSPFClient(ScreenManager.Game);
            }

            m_Engine.LoadContent(content, ScreenManager.GraphicsDevice, null);
            content.Unload();

            for (int i = 0; i < m_rGameDescription.Players.Count; i++)
            {
                if (m_rGameDescription.Players[i].Type == EObjectType.Human)
                {
                    NetworkGamer matchedGamer = null;

                    // Check local gamers
                    foreach (LocalNetworkGamer gamer in networkSession.LocalGamers)
                    {
                        if (gamer.Gamertag == m_rGameDescription.Players[i].GamerTag)
                        {
                            CPlayerQueue tag = m_Engine.LoadHumanPlayer(content, m_rGameDescription.Players[i].MyColor, m_rGameDescription.Players[i].CharacterFile,
                                                      gamer.SignedInGamer.PlayerIndex, gamer.Gamertag);
                            content.Unload();
                            matchedGamer = gamer;
                            // The gamer's Tag holds its CPlayerQueue. HandleInput, UpdateServer
                            // and the network readers all cast it back.
                            gamer.Tag = tag;
                            break;
                        }
                    }

                    if (matchedGamer == null)
                    {
                        // It didn't match a local gamer, so let's look for
                        // one in our remote gamers
                        foreach (NetworkGamer gamer in networkSession.RemoteGamers)
                        {
                            if (gamer.Gamertag == m_rGameDescription.Players[i].GamerTag)
                            {
                                matchedGamer = gamer;
                                // Remote gamers have no local controller, so PlayerIndex.One is
                                // passed only to fill the parameter. Their input comes over the
                                // network.
                                CPlayerQueue tag = m_Engine.LoadHumanPlayer(content, m_rGameDescription.Players[i].MyColor,
                                                          m_rGameDescription.Players[i].CharacterFile,
                                                                            PlayerIndex.One,
                                                                            gamer.Gamertag);
                                content.Unload();
                                gamer.Tag = tag;
                                break;
                            }
                        }
                    }
                }
                else if (m_rGameDescription.Players[i].AIActivated)
                {
                    // AI players load only when activated. A slot that is neither human nor
                    // AI-activated adds no player.
                    m_Engine.LoadAiPlayer(content, m_rGameDescription.Players[i].MyColor, m_rGameDescription.Players[i].CharacterFile,
                                          m_rGameDescription.Players[i].AIDifficulty, "AI");
                    content.Unload();
                }
            }
            m_Engine.LoadBoard(content, m_rGameDescription.BoardFile);
            content.Unload();

            m_Engine.LoadGraphicsContent();
            m_bIsGameOver = false;

            if (m_Engine.Music.Length > 0)
                ScreenManager.PlayMusic(m_Engine.Music);

            // This stops the time spent loading from counting as one long first frame.
            ScreenManager.Game.ResetElapsedTime();

            // The countdown starts at 6 seconds. The "three", "two" and "one" cues fire as it
            // passes 5, 4 and 3, and the banner cue fires at 2.1. Input is accepted from 2.0 down,
            // so play begins about 4 seconds after loading.
            m_CountdownTimer.Start(6.0f);
            m_Engine.Start();

        }

        public override void UnloadContent()
        {
            m_Engine.Renderer.UnloadGraphicsContent();
            // The session outlives this screen, so its handler is removed with the screen.
            m_rNetworkSession.GamerLeft -= GamerLeft;
        }

        /// <summary>
        /// Updates the state of the game. This method checks the IsActive
        /// property, so the game will stop updating when it should not run.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {

            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            if (IsActive)
            {
                UpdateNetworkSession(gameTime);

                // The remaining time is captured before the timer advances, so each cue fires only
                // on the frame its threshold is crossed, not on every frame below it.
                float fPrevRemaining = m_CountdownTimer.RemainingTime();
                m_CountdownTimer.Update(gameTime);
                m_SendEngineNetworkUpdateTimer.Update(gameTime);
                // The win is handled once, since GameOver is skipped after the game-over flag is
                // set.
                if (m_Engine.Update(gameTime) && !m_bIsGameOver)
                {
                    GameOver();
                }

                if (m_bIsGameOver)
                {
                    // Once the 3-second post-win timer runs out, the results screen is pushed.
                    if (m_CountdownTimer.RemainingTime() <= 0.0f)
                    {
                        CGameOverScreen newGameOverScreen = new CGameOverScreen(m_rNetworkSession, m_rGameDescription);
                        ScreenManager.AddScreen(newGameOverScreen, ControllingPlayer);
                    }
                }
                else if (m_CountdownTimer.RemainingTime() <= 2.0f)
                {
                    // Only the host runs players' input and state rules. Clients get the outcome
                    // through PlayerData and AIData packets.
                    if (networkSession.IsHost)
                    {
                        //Update the input of every player once the countdown is over.
                        for (int i = 0; i < m_Engine.Players.Count; i++)
                        {
                            m_Engine.Players[i].UpdateInput(m_Engine.Players);
                            m_Engine.Players[i].CheckHardCodedStates();
                        }
                    }
                }
                else if (fPrevRemaining >= 5.0f && m_CountdownTimer.RemainingTime() < 5.0f)
                {
                    // Because this is an else-if chain, at most one cue plays per frame.
                    CAudioManager.PlayCue("three");
                }
                else if (fPrevRemaining >= 4.0f && m_CountdownTimer.RemainingTime() < 4.0f)
                {
                    CAudioManager.PlayCue("two");
                }
                else if (fPrevRemaining >= 3.0f && m_CountdownTimer.RemainingTime() < 3.0f)
                {
                    CAudioManager.PlayCue("one");
                }
                else if (fPrevRemaining >= 2.1f && m_CountdownTimer.RemainingTime() < 2.1f)
                {
                    CAudioManager.PlayCue("pajamorama");
                }
            }

            // If the session is back in its lobby state,
            // go back to the main menu
            if (!IsExiting && m_rNetworkSession.SessionState == NetworkSessionState.Lobby)
            {
                // A session back in its Lobby state means this match has ended, so the screen
                // returns to the menu and lobby.
                CLoadingScreen.Load(ScreenManager, true, null, new CBlockScreen(),
                                    new CBackgroundScreen(), new CMainMenuScreen(), new LobbyScreen(m_rNetworkSession));
            }

        }

        /// <summary>
        /// Lets the game respond to player input. Unlike the Update method,
        /// this will only be called when the gameplay screen is active.
        /// </summary>
        public override void HandleInput(CInputState input, GameTime rGameTime)
        {

            if (input == null)
                throw new ArgumentNullException("input");

            foreach (LocalNetworkGamer gamer in m_rNetworkSession.LocalGamers)
            {
                // A pause pushes the pause menu and stops input handling for the rest of the local
                // gamers this frame.
                if (!HandlePlayerInput(input, gamer.SignedInGamer.PlayerIndex))
                    break;

                // This uses the same 2.0-second gate as the host's player update, so no input is
                // queued during the countdown.
                if (m_CountdownTimer.RemainingTime() <= 2.0f)
                {
                    CPlayerQueue tag = gamer.Tag as CPlayerQueue;
                    tag.InputQueue.Update(input, tag.Character);
                    UpdateLocalGamer(gamer);
                }
            }

        }

        /// <summary>
        /// Handles input for pausing the game.
        /// </summary>
        private bool HandlePlayerInput(CInputState input, PlayerIndex playerIndex)
        {
            GamePadState gamepadState = input.m_CurrentGamePadStates[(int)playerIndex];

            // This pauses only when a pad that was connected is now disconnected, so a pad that
            // was never plugged in does not keep pausing.
            bool gamepadDisconnected = !gamepadState.IsConnected &&
                                       input.m_bGamePadWasConnected[(int)playerIndex];

            //If the selected player paused or the gamepad got disconnected...
            if (input.IsPauseGame(playerIndex) || gamepadDisconnected)
            {
                ScreenManager.AddScreen(new CPauseMenuScreen(m_rNetworkSession), playerIndex);
                return false;
            }
            else
            {
                return true;
            }

        }

        private void UpdateNetworkSession(GameTime gameTime)
        {

            if (networkSession == null)
                return;

            // The session must be updated every frame, even in local games. Local games stop here
            // because they exchange no packets.
            networkSession.Update();
            if (m_rNetworkSession.SessionType == NetworkSessionType.Local)
                return;

            if (networkSession.IsHost)
            {
                // The host sends its state before reading this frame's client input.
                UpdateServer();
            }

            foreach (LocalNetworkGamer gamer in networkSession.LocalGamers)
            {
                //The host reads the clients' input, everyone else reads the game state..
                if (gamer.IsHost)
                {
                    // Handle the packet reading on the server
                    ServerReadInputFromClients(gamer, gameTime);
                }
                else
                {
                    //Get the packets coming from the server
                    ClientReadGameStateFromServer(gamer);
                }
            }

        }

        private void UpdateLocalGamer(LocalNetworkGamer gamer)
        {

            //Let the server handle the culmination of all the clients' data and send it back to them..

            if (!networkSession.IsHost && networkSession.SessionType != NetworkSessionType.Local)
            {

                //This client sends its local input to the server..

                CPlayerQueue tag = gamer.Tag as CPlayerQueue;
                tag.InputQueue.Controller.WriteToNetwork(packetWriter);
                // Client input is sent unreliably to the host only. A lost packet is replaced by
                // the next frame's.
                gamer.SendData(packetWriter, SendDataOptions.None, networkSession.Host);

            }

        }

        private void UpdateServer()
        {

            if (networkSession.SessionType == NetworkSessionType.Local)
                return;

            // This cast holds only on the host, which is the only caller.
            LocalNetworkGamer gamer = (LocalNetworkGamer)networkSession.Host;

            //Writes each gamer's player data to the network, so that it is
            //available to each client.
            foreach (NetworkGamer _gamer in networkSession.AllGamers)
            {
                CPlayerQueue tag = _gamer.Tag as CPlayerQueue;
                // Layout: Int32 packet type, then the gamer's byte id, then the queue data.
                // ClientReadGameStateFromServer reads it back in this order.
                packetWriter.Write((int)EPacketTypes.PlayerData);
                packetWriter.Write(_gamer.Id);
                tag.WriteToNetwork(packetWriter);
                // SendData sends what has been written and empties the writer, so each
                // write-and-send pair is one separate packet. With no recipient, it goes to every
                // gamer in the session.
                gamer.SendData(packetWriter, SendDataOptions.None);
                // A score packet is sent only while the player's ScoreTimer has at least 2 seconds
                // left.
                if (tag.ScoreTimer.RemainingTime() >= 2.0f)
                {
                    packetWriter.Write((int)EPacketTypes.PlayerScore);
                    packetWriter.Write(_gamer.Id);
                    tag.WriteScoreToNetwork(packetWriter);
                    gamer.SendData(packetWriter, SendDataOptions.None);
                }
            }

            //Writes the AI players' data to the network so that any new changes are
            //received by each client.
            for (int i = 0; i < m_Engine.Players.Count; i++)
            {
                if (m_Engine.Players[i].Character.Type == EObjectType.AI)
                {
                    CPlayerQueue playerQueue = m_Engine.Players[i];
                    packetWriter.Write((int)EPacketTypes.AIData);
                    playerQueue.WriteToNetwork(packetWriter);
                    gamer.SendData(packetWriter, SendDataOptions.None);
                }
            }

            //Determine if we even need to send anything real quick...
            if (m_SendEngineNetworkUpdateTimer.RemainingTime() <= 0.0f)
            {
                //Writes the board data to the network to ensure that the client can see the changes made to it..
                packetWriter.Write((int)EPacketTypes.BoardData);
                m_Engine.LevelObjects.WriteToNetwork(packetWriter);
                gamer.SendData(packetWriter, SendDataOptions.None);

                //Writes the engine data to the network to ensure that the client can see the changes made to the engine..
                packetWriter.Write((int)EPacketTypes.EngineData);
                m_Engine.WriteToNetwork(packetWriter);
                gamer.SendData(packetWriter, SendDataOptions.None);

                //writes the countdown related timers for the whole game
                packetWriter.Write((int) EPacketTypes.CountdownTimer);
                m_CountdownTimer.WriteToNetwork(packetWriter);
                gamer.SendData(packetWriter, SendDataOptions.None);
                // Board, engine and countdown state are resent in full every 6 seconds. This lets
                // clients resync without a packet every frame.
                m_SendEngineNetworkUpdateTimer.Start(6.0f);
            }
        }

        private void ServerReadInputFromClients(LocalNetworkGamer gamer, GameTime rGameTime)
        {

            //Client to server data transfer..
            while (gamer.IsDataAvailable)
            {

                NetworkGamer machineWhoSent;
                //Pulls data that all clients sent for your machine..
                gamer.ReceiveData(packetReader, out machineWhoSent);
                // Only packets from remote machines are read as input. Client packets carry raw
                // controller data with no packet-type header, unlike the host's broadcasts.
                if (!machineWhoSent.IsLocal)
                {
                    //Reads the data from the PlayerQueue with info pertaining to that player's
                    //machine and character..
                    CPlayerQueue tag = machineWhoSent.Tag as CPlayerQueue;
                    // The remote player's queue is updated at once from the received controller
                    // state.
                    tag.InputQueue.Controller.ReadFromNetwork(packetReader);
                    tag.InputQueue.Update(tag.Character);
                    tag.UpdateInput(m_Engine.Players);

                }

            }

        }

        private void ClientReadGameStateFromServer(LocalNetworkGamer gamer)
        {

            while (gamer.IsDataAvailable)
            {

                NetworkGamer machineWhoSent;
                gamer.ReceiveData(packetReader, out machineWhoSent);
                // A packet from this machine's host was handled by the host's own screen.
                if (machineWhoSent.IsLocal)
                    continue;

                // Every packet from the host starts with an Int32 EPacketTypes value. The fields
                // after it must be read in the same order UpdateServer, GameOver and CSPFServer
                // wrote them.
                EPacketTypes packetType = (EPacketTypes)packetReader.ReadInt32();

                switch (packetType)
                {
                    case EPacketTypes.PlayerData:
                        {
                            if (networkSession.SessionType != NetworkSessionType.Local)
                            {
                                // Gamer ids are written as bytes, so the id is read as a byte.
                                byte id = packetReader.ReadByte();
                                NetworkGamer remoteGamer = networkSession.FindGamerById(id);
                                if (remoteGamer != null)
                                {
                                    //Match the remote gamer to its queue and update it
                                    CPlayerQueue queue = remoteGamer.Tag as CPlayerQueue;
                                    // CPlayerQueue.WriteToNetwork begins with an Int32 queue ID,
                                    // which ReadPlayerQueue consumes for AI packets. Here the
                                    // queue comes from the gamer id instead, so the ID is read and
                                    // dropped before ReadFromNetwork.
                                    packetReader.ReadInt32();
                                    queue.ReadFromNetwork(packetReader);
                                }
                                else
                                {
                                    // No gamer with this id, so read it into the queue with a matching id
                                    ReadPlayerQueue(packetReader);
                                }
                            }
                            break;
                        }
                    case EPacketTypes.PlayerScore:
                        {
                            if (networkSession.SessionType != NetworkSessionType.Local)
                            {
                                byte id = packetReader.ReadByte();
                                NetworkGamer remoteGamer = networkSession.FindGamerById(id);
                                if (remoteGamer != null)
                                {
                                    //Match the remote gamer to its queue and update it
                                    CPlayerQueue queue = remoteGamer.Tag as CPlayerQueue;
                                    // For an unknown gamer, the score payload is read as two
                                    // Int32s and thrown away.
                                    queue.ReadScoreFromNetwork(packetReader);
                                }
                                else
                                {
                                    // Server requested update for a player we don't have, so read it and throw it away
                                    packetReader.ReadInt32();
                                    packetReader.ReadInt32();
                                }
                            }
                            break;
                        }
                    case EPacketTypes.AIData:
                        {
                            if (networkSession.SessionType != NetworkSessionType.Local)
                            {
                                ReadPlayerQueue(packetReader);
                            }
                            break;
                        }
                    case EPacketTypes.BoardData:
                        {
                            if (networkSession.SessionType != NetworkSessionType.Local)
                            {
                                m_Engine.LevelObjects.ReadFromNetwork(packetReader);
                            }
                            break;
                        }
                    case EPacketTypes.EngineData:
                        {
                            if (networkSession.SessionType != NetworkSessionType.Local)
                            {
                                m_Engine.ReadFromNetwork(packetReader);
                            }
                            break;
                        }
                    case EPacketTypes.GameWon:
                        {
                            if (networkSession.SessionType != NetworkSessionType.Local)
                            {
                                // This mirrors GameOver on the host: the game is flagged over, the
                                // music is lowered and the 3-second wait before the results screen
                                // starts.
                                m_bIsGameOver = true;
                                m_Engine.ReadGameOver(packetReader);
                                CAudioManager.MusicVolume(0.3f);

                                m_CountdownTimer.Start(3.0f);
                            }
                            break;
                        }
                    case EPacketTypes.PlaySound:
                        {
                            if (networkSession.SessionType != NetworkSessionType.Local)
                            {
                                string strCueName = packetReader.ReadString();
                                m_Engine.PlaySound(strCueName);
                            }
                            break;
                        }
                    case EPacketTypes.CameraShake:
                        {
                            if (networkSession.SessionType != NetworkSessionType.Local)
                            {
                                float fShakeAmount = packetReader.ReadSingle();
                                m_Engine.AddCameraShake(fShakeAmount);
                            }
                            break;
                        }
                    case EPacketTypes.ParticleEffect:
                        {
                            if (networkSession.SessionType != NetworkSessionType.Local)
                            {
                                EDefaultParticleEffects eEffect = (EDefaultParticleEffects)packetReader.ReadInt32();
                                Vector2 Velocity = packetReader.ReadVector2();
                                Vector2 Position = packetReader.ReadVector2();
                                Color myColor = packetReader.ReadColor();
                                m_Engine.PlayParticleEffect(eEffect, Velocity, Position, myColor);
                            }
                            break;
                        }
                    case EPacketTypes.GameDescription:
                        {
                            if (networkSession.SessionType != NetworkSessionType.Local)
                            {
                                m_rGameDescription.ReadFromNetwork(packetReader);
                                // The description is followed by one Int32 that is read and not
                                // used.
                                packetReader.ReadInt32();
                            }
                            break;
                        }
                    case EPacketTypes.CountdownTimer:
                        {
                            if (networkSession.SessionType != NetworkSessionType.Local)
                            {
                                m_CountdownTimer.ReadFromNetwork(packetReader);
                            }
                            break;
                        }
                    case EPacketTypes.GameStart:
                        {
                            if (networkSession.SessionType != NetworkSessionType.Local)
                            {
                                // The value is read and not used.
                                packetReader.ReadBoolean();
                            }
                            break;
                        }
                }

            }

        }

        private void ReadPlayerQueue(PacketReader packetReader)
        {
            // The leading Int32 picks the queue. If no player has that QueueID, the packet's data
            // is not read.
            int queueID = packetReader.ReadInt32();
            for (int i = 0; i < m_Engine.Players.Count; i++)
            {
                if (m_Engine.Players[i].QueueID == queueID)
                {
                    m_Engine.Players[i].ReadFromNetwork(packetReader);
                }
            }
        }

        //Called when someone wins the game..
        protected void GameOver()
        {
            // This runs on every machine that sees the engine report a win. Only the host flags
            // the game over and tells the clients.
            CAudioManager.MusicVolume(0.3f);
            m_Engine.PlaySound("cheer");
            m_CountdownTimer.Start(3.0f);
            if (networkSession.IsHost)
            {
                m_bIsGameOver = true;
                LocalNetworkGamer gamer = (LocalNetworkGamer)networkSession.Host;
                packetWriter.Write((int)EPacketTypes.GameWon);
                m_Engine.WriteGameOver(packetWriter);
                // The win is sent reliably, unlike the per-frame state, because clients only leave
                // play when this packet arrives.
                gamer.SendData(packetWriter, SendDataOptions.Reliable);

            }

        }

        void GamerLeft(object sender, GamerLeftEventArgs e)
        {
            for (int i = 0; i < m_Engine.Players.Count; i++)
            {
                // Players are matched by gamertag, and any player with the leaver's tag is handed
                // to the AI.
                if (e.Gamer.Gamertag == m_Engine.Players[i].PlayerName)
                {
                    m_Engine.Players[i].ReplacePlayerWithAI();
                }
            }
        }

        /// <summary>
        /// Draws the gameplay screen.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {

            //Engine rendering the action...
            m_Engine.Render();

            //Handle the hud of the engine..
            if (m_bIsGameOver == false && m_CountdownTimer.RemainingTime() >= 0.0f)
                DrawHUD(gameTime);

            // If the game is transitioning on or off, fade it out to black.
            if (TransitionPosition > 0)
                ScreenManager.FadeBackBufferToBlack(1.0f - TransitionAlpha);

        }

        public void DrawHUD(GameTime gameTime)
        {

            // The HUD value is the whole seconds remaining minus one. With 4.5 s left it shows 3,
            // with 2.5 s it shows 1, and below 2.0 s it goes to 0 or less, which shows the banner.
            // Above 5.0 s the value is 4 or more and nothing is drawn.
            int TimeLeft = (int)m_CountdownTimer.RemainingTime() - 1;
            if (TimeLeft > 3)
                return;

            Rectangle titleSafeArea = ScreenManager.Game.GraphicsDevice.Viewport.TitleSafeArea;
            Vector2 hudLocation = new Vector2(titleSafeArea.Width / 2.0f + titleSafeArea.Left, titleSafeArea.Height / 2.0f + titleSafeArea.Top);

            CFontHelper fontHelper = new CFontHelper(ScreenManager.MenuTitleFont);
            SpriteBatch batch = ScreenManager.SpriteBatch;

            batch.Begin();

            // From 3 down to 1, a half-transparent red digit is drawn in the middle of the
            // title-safe area.
            if (TimeLeft >= 1)
            {

                Color countDownColor = Color.Red;
                countDownColor.A = 100;
                //Draw the diminishing countdown (3-2-1)
                fontHelper.Write(TimeLeft.ToString(), hudLocation, Justify.Center, 3.0f, countDownColor, batch);
            }
            else
            {

                SpriteFont font = ScreenManager.MenuTitleFont;
                string message = "PAJAMORAMA!";

                Vector2 messageScale = new Vector2(0.0f);
                messageScale.X = 1.5f;
                messageScale.Y = 1.45f;
                float x = ScreenRect.Center.X - (font.MeasureString(message) * messageScale / 2.0f).X;
                float y = ScreenRect.Center.Y - (font.MeasureString(message) * messageScale / 2.0f).Y;
                Vector2 letterLocation = new Vector2(x, y);
                //100% opacity
                Color letterColor = Color.LightGreen;

                double time = gameTime.TotalGameTime.TotalSeconds;
                for (int i = 0; i < message.Length; i++)
                {
                    // Sin times 40 already stays within -40 to 40. Even and odd letters move in
                    // opposite directions with a period of about 0.63 s.
                    float wave = MathHelper.Clamp((40) * (float)Math.Sin(time * 10), -40, 40);
                    if (i % 2 == 0)
                        wave *= -1;
                    Vector2 letterWaveLocation = letterLocation;
                    letterWaveLocation.Y += wave;
                    string value = "" + message[i];

                    batch.DrawString(font, value, letterWaveLocation, letterColor, 0, Vector2.Zero, messageScale, SpriteEffects.None, 0.0f);
                    // Each letter advances by its own scaled width, so the wave keeps the word's
                    // normal spacing.
                    letterLocation.X += (font.MeasureString(value).X) * messageScale.X;
                }

            }
            batch.End();

        }

    }
}
