/*
 * Runs two machines in one process: the game's own screen stack is the host, driven by keyboard
 * keys, and a second screen manager with its own scripted input is the client, driven by pad two.
 * Helpers walk both through the menus in a fixed order, first the host creating a session and then
 * the client finding and joining it, and each test then checks that states and choices on one side
 * show up on the other within a frame limit. RunUntil calls give a maximum frame count rather than
 * a fixed wait.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using MenuLib;
using Pajamorama;
using SPFLib;
using Xunit;

namespace Tests.Game
{
    /// <summary>
    /// Two machines in one process: the game's own screens on the keyboard (player one) host, and a
    /// second screen manager on pad two joins through the stand-in's loopback transport.
    /// </summary>
    public class MultiplayerTests
    {
        /// <summary>
        /// m_Game's own input drives the host, while m_ClientInput is handed to the second screen
        /// manager built in CreateAndJoin, so presses on it reach only the client. m_Client stays
        /// null until then.
        /// </summary>
        CTestGame m_Game = new CTestGame();
        CScriptedInput m_ClientInput = new CScriptedInput();
        CScreenManager m_Client;

        void Client(Buttons button)
        {
            m_Game.Pad(m_ClientInput, PlayerIndex.Two, button);
        }

        CGameScreen ClientTop
        {
            // The last screen in the client's list is the one on top.
            get { return m_Client.GetScreens().Last(); }
        }

        /// <summary>Main menu > Multi Player, then the entry at the given index.</summary>
        void HostMultiplayer(int entry)
        {
            // Enter, Down, Enter reach CSelectMultiplayerScreen, which is asserted before the
            // entry is chosen. Entry 0 is a local session, which goes straight to the lobby; entry
            // 1 is LIVE, a PlayerMatch session; entry 2 is System Link.
            m_Game.Frames(20);
            m_Game.Press(Keys.Enter);
            m_Game.Press(Keys.Down);
            m_Game.Press(Keys.Enter);
            Assert.IsType<CSelectMultiplayerScreen>(m_Game.Top);
            for (int i = 0; i < entry; i++)
                m_Game.Press(Keys.Down);
            m_Game.Press(Keys.Enter);
        }

        /// <summary>The host creates a session of the entry's type and the client finds and joins it.</summary>
        void HostAndJoin(int entry)
        {
            HostMultiplayer(entry);
            CreateAndJoin(entry);
        }

        void CreateAndJoin(int entry)
        {
            // Enter picks Create Session, entry 0, and the lobby must already be on top after that
            // one press.
            Assert.True(m_Game.RunUntil(() => m_Game.Top is CreateOrFindSessionScreen, 100));
            m_Game.Press(Keys.Enter);
            Assert.IsType<LobbyScreen>(m_Game.Top);

            // The client starts directly on the multiplayer select screen for PlayerIndex.Two and
            // gets 40 frames to settle before its first press.
            m_Client = m_Game.AddScreenManager(m_ClientInput);
            m_Client.AddScreen(new CSelectMultiplayerScreen(), PlayerIndex.Two);
            m_Game.Frames(40);
            // The client presses Down as many times as the host did, so both pick the same session
            // type; DPadDown then A picks Find Session, which joins the first session found, the
            // one just created.
            for (int i = 0; i < entry; i++)
                Client(Buttons.DPadDown);
            Client(Buttons.A);
            Assert.True(m_Game.RunUntil(() => ClientTop is CreateOrFindSessionScreen, 100));
            Client(Buttons.DPadDown);
            Client(Buttons.A);
            Assert.IsType<LobbyScreen>(ClientTop);
        }

        /// <summary>Both ready in the lobby; the host starts and both open character select.</summary>
        void ReadyUp()
        {
            // Enter toggles the host gamer's ready flag and A the client's; with both ready the
            // host starts, and both sides must reach character select within 100 frames.
            m_Game.Press(Keys.Enter);
            Client(Buttons.A);
            Assert.True(m_Game.RunUntil(() => m_Game.Top is CCharSelectScreen && ClientTop is CCharSelectScreen, 100));
        }

        /// <summary>From the lobby: both ready, both pick, the host picks a level and the match starts.</summary>
        void StartMatch()
        {
            ReadyUp();
            // The client confirms its character with A, and the host presses Enter twice before
            // the client waits for level select.
            Client(Buttons.A);
            m_Game.Press(Keys.Enter);
            m_Game.Press(Keys.Enter);
            Assert.True(m_Game.RunUntil(() => ClientTop is CLevelSelectScreen, 60));
            m_Game.Press(Keys.Enter);
            Assert.True(m_Game.RunUntil(() => m_Game.Top is CGameplayScreen && ClientTop is CGameplayScreen, 300));
            m_Game.Frames(300);
        }

        [Fact]
        public void SystemLinkMatchToGameOverRematchLobbyAndHostLeaving()
        {
            // The using disposes m_Game when the test ends, even when an assert fails.
            using (m_Game)
            {
                HostAndJoin(2);
                ReadyUp();

                // The client's choice travels to the host, and the host's state back.
                CGameDescription rHostGame = CTestGame.Get<CGameDescription>(m_Game.Top, "m_GameDescription");
                CGameDescription rClientGame = CTestGame.Get<CGameDescription>(ClientTop, "m_GameDescription");
                // The host's description is read right after the client's press, so the new
                // character index, 0, must already have reached the host. "Player 2" is the
                // gamertag signed in on the second slot.
                Client(Buttons.DPadLeft);
                Assert.Equal(0, rHostGame.FindPlayer("Player 2").CharacterIndex);
                Client(Buttons.A);
                Assert.True(rClientGame.FindPlayer("Player 2").CharacterSelected);

                // The host selects and adds a level 9 AI, then starts; the client follows.
                foreach (Keys key in new[] { Keys.Enter, Keys.Right, Keys.Enter, Keys.Enter, Keys.Right, Keys.Right, Keys.Right, Keys.Right, Keys.Enter, Keys.Enter })
                    m_Game.Press(key);
                // The client sees exactly one AI player, and it is already ready, before level
                // select opens.
                Assert.True(rClientGame.Players.Single(p => p.AIActivated).IsReady());
                Assert.True(m_Game.RunUntil(() => ClientTop is CLevelSelectScreen, 60));
                m_Game.Press(Keys.Enter);
                Assert.True(m_Game.RunUntil(() => m_Game.Top is CGameplayScreen && ClientTop is CGameplayScreen, 300));

                CSPFDonkey rHostEngine = CTestGame.Get<CSPFDonkey>(m_Game.Top, "m_Engine");
                CSPFDonkey rClientEngine = CTestGame.Get<CSPFDonkey>(ClientTop, "m_Engine");
                Assert.IsType<CSPFClient>(rClientEngine);
                // Three players: the host's gamer, the client's gamer and the AI.
                Assert.Equal(3, rClientEngine.Players.Count);
                // Waits up to 3600 frames for the first damage on the host, then 30 frames, then
                // requires the damage of each player, in the same order, to match on both engines.
                Assert.True(m_Game.RunUntil(() => rHostEngine.Players.Any(p => p.Character.Damage > 0), 60 * 60));
                m_Game.Frames(30);
                Assert.True(m_Game.RunUntil(() => rHostEngine.Players.Select(p => p.Character.Damage).SequenceEqual(rClientEngine.Players.Select(p => p.Character.Damage)), 60));

                // The AI wins; both show it, and the host's rematch restarts both.
                Assert.True(m_Game.RunUntil(() => m_Game.Top is CGameOverScreen && ClientTop is CGameOverScreen, 60 * 600));
                Assert.Equal(rHostEngine.WinnerName, rClientEngine.WinnerName);
                m_Game.Press(Keys.Enter);
                Assert.True(m_Game.RunUntil(() => m_Game.Top is CGameplayScreen && ClientTop is CGameplayScreen, 300));
                // A rematch must build a new client engine, not reuse the one from the last match.
                Assert.NotSame(rClientEngine, CTestGame.Get<CSPFDonkey>(ClientTop, "m_Engine"));

                // Return To Lobby from the pause menu brings both back to the lobby.
                m_Game.Frames(300);
                // Escape opens the pause menu; Down and Enter pick its second entry and the last
                // Enter confirms it.
                foreach (Keys key in new[] { Keys.Escape, Keys.Down, Keys.Enter, Keys.Enter })
                    m_Game.Press(key);
                Assert.True(m_Game.RunUntil(() => m_Game.Top is LobbyScreen && ClientTop is LobbyScreen, 300));

                // The host ending the session mid-match takes the client to the main menu, with a message.
                StartMatch();
                // Two Downs pick the third pause entry, which ends the session from the host's
                // side.
                foreach (Keys key in new[] { Keys.Escape, Keys.Down, Keys.Down, Keys.Enter, Keys.Enter })
                    m_Game.Press(key);
                Assert.True(m_Game.RunUntil(() => ClientTop is CMessageBoxScreen && m_Client.GetScreens().Any(s => s is CMainMenuScreen), 300));
                Assert.IsType<CMainMenuScreen>(m_Game.Top);
            }
        }

        [Fact]
        public void AClientQuittingMidMatchIsTakenOverByTheAi()
        {
            using (m_Game)
            {
                HostAndJoin(2);
                StartMatch();

                // Leave Session, confirmed.
                Client(Buttons.Start);
                // Start on pad two opens the client's own pause menu; Down, A and A then pick
                // Leave Session and confirm it.
                Assert.IsType<CPauseMenuScreen>(ClientTop);
                Client(Buttons.DPadDown);
                Client(Buttons.A);
                Client(Buttons.A);
                Assert.True(m_Game.RunUntil(() => m_Client.GetScreens().Any(s => s is CMainMenuScreen), 300));
                CSPFDonkey rHostEngine = CTestGame.Get<CSPFDonkey>(m_Game.Top, "m_Engine");
                // The host keeps the departed gamer's player and, within 60 frames, switches its
                // character to AI control.
                Assert.True(m_Game.RunUntil(() => rHostEngine.Players.Single(p => p.PlayerName == "Player 2").Character.Type == EObjectType.AI, 60));
            }
        }

        [Fact]
        public void LocalLobbyTakesASecondPadIntoTheMatch()
        {
            using (m_Game)
            {
                HostMultiplayer(0);
                Assert.IsType<LobbyScreen>(m_Game.Top);
                // Pad two presses on the host's own input: the controller is not in the session
                // yet, so the press signs it in and adds a second local gamer.
                m_Game.Pad(m_Game.Input, PlayerIndex.Two, Buttons.A);
                NetworkSession rSession = CTestGame.Get<NetworkSession>(m_Game.Top, "m_NetworkSession");
                Assert.Equal(2, rSession.LocalGamers.Count);
                m_Game.Press(Keys.Enter);
                // Now that pad two has a gamer, the same button toggles ready instead of joining
                // again.
                m_Game.Pad(m_Game.Input, PlayerIndex.Two, Buttons.A);
                Assert.True(m_Game.RunUntil(() => m_Game.Top is CCharSelectScreen, 60));
                m_Game.Pad(m_Game.Input, PlayerIndex.Two, Buttons.A);
                m_Game.Press(Keys.Enter);
                m_Game.Press(Keys.Enter);
                m_Game.Press(Keys.Enter);
                Assert.True(m_Game.RunUntil(() => m_Game.Top is CGameplayScreen, 300));
                CSPFDonkey rEngine = CTestGame.Get<CSPFDonkey>(m_Game.Top, "m_Engine");
                // Player names follow the signed-in gamertags in join order.
                Assert.Equal(new[] { "Player", "Player 2" }, rEngine.Players.Select(p => p.PlayerName));
            }
        }

        [Fact]
        public void LiveInTrialBringsTheBuyPromptAndAfterAPurchaseHostsAndJoins()
        {
            using (m_Game)
            {
                HostMultiplayer(1);
                Assert.IsType<CMessageBoxScreen>(m_Game.Top);
                // In trial mode the LIVE entry only shows a message box; Enter closes it and
                // leaves the player on the multiplayer select screen.
                m_Game.Press(Keys.Enter);
                Assert.True(Guide.IsTrialMode);
                Assert.IsType<CSelectMultiplayerScreen>(m_Game.Top);

                // Only the purchase flag changes; the cursor is still on LIVE, so the next Enter
                // picks it again and this time signs player one in to LIVE.
                Guide.SimulatePurchase();
                m_Game.Press(Keys.Enter);
                Assert.True(Gamer.SignedInGamers[PlayerIndex.One].IsSignedInToLive);
                CreateAndJoin(1);
                NetworkSession rSession = CTestGame.Get<NetworkSession>(ClientTop, "m_NetworkSession");
                Assert.Equal(NetworkSessionType.PlayerMatch, rSession.SessionType);
                Assert.Equal(2, rSession.AllGamers.Count);
            }
        }

        [Fact]
        public void AnAcceptedInviteOpensTheInvitingSessionsLobby()
        {
            using (m_Game)
            {
                Guide.ShowSignIn(2, false);
                using (NetworkSession rHost = NetworkSession.Create(NetworkSessionType.SystemLink,
                           new[] { Gamer.SignedInGamers[PlayerIndex.One] }, 4, 0, new NetworkSessionProperties()))
                {
                    NetworkSession.SimulateInviteAccepted(Gamer.SignedInGamers[PlayerIndex.Two]);
                    // No screen owns rHost, so the wait calls rHost.Update() itself each frame
                    // while the game handles the accepted invite for player two.
                    Assert.True(m_Game.RunUntil(() => { rHost.Update(); return m_Game.Top is LobbyScreen; }, 300));
                    Assert.Equal(2, rHost.AllGamers.Count);
                }
            }
        }
    }
}
