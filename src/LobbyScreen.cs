/*
 * A screen that drives one NetworkSession from its lobby stage: HandleInput changes ready flags,
 * adds local gamers or asks to leave; Update watches the session; Draw lists AllGamers. Only the
 * host calls StartGame, yet every machine, the host included, pushes character select when it sees
 * the Playing state, so the start reaches clients through the session and not through this screen.
 * Leaving always goes through a confirmation box.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;
using MenuLib;
using SPFLib;

namespace Pajamorama
{
    /// <summary>
    /// Lists the session's gamers and who is ready. A toggles ready, another controller joins a
    /// local session with A, B leaves after a confirmation; once everyone is ready the host starts
    /// and every machine opens character select.
    /// </summary>
    class LobbyScreen : CGameScreen
    {
        NetworkSession m_NetworkSession;

        public LobbyScreen(NetworkSession rNetworkSession)
        {
            m_NetworkSession = rNetworkSession;
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // Nothing runs unless the screen is active, and a disposed session is never read, so
            // the state checks below cannot touch a session that has already been closed.
            if (!IsActive || m_NetworkSession.IsDisposed)
                return;

            if (m_NetworkSession.SessionState == NetworkSessionState.Playing)
                ScreenManager.AddScreen(new CCharSelectScreen(m_NetworkSession), null);
            else if (m_NetworkSession.IsHost && m_NetworkSession.IsEveryoneReady)
                m_NetworkSession.StartGame();
        }

        public override void HandleInput(CInputState input, GameTime rGameTime)
        {
            PlayerIndex playerIndex;

            if (input.IsMenuSelect(null, out playerIndex))
            {
                // A press from a gamer already in the session only toggles that gamer's flag and
                // returns, so it can never fall through to the join below.
                foreach (LocalNetworkGamer rGamer in m_NetworkSession.LocalGamers)
                {
                    if (rGamer.SignedInGamer.PlayerIndex == playerIndex)
                    {
                        rGamer.IsReady = !rGamer.IsReady;
                        return;
                    }
                }

                // A controller that is not in a local session yet signs in and joins it.
                if (m_NetworkSession.SessionType == NetworkSessionType.Local &&
                    m_NetworkSession.AllGamers.Count < NetworkSessionComponent.MaxGamers)
                {
                    // Sign-in asks for MaxGamers panes, and the slot is read again afterwards: the
                    // gamer is added only if that controller is signed in by the time the call
                    // returns, otherwise the press does nothing.
                    if (Gamer.SignedInGamers[playerIndex] == null)
                        Guide.ShowSignIn(NetworkSessionComponent.MaxGamers, false);
                    if (Gamer.SignedInGamers[playerIndex] != null)
                        m_NetworkSession.AddLocalGamer(Gamer.SignedInGamers[playerIndex]);
                }
            }
            else if (input.IsMenuCancel(null, out playerIndex))
            {
                CMessageBoxScreen rConfirm = new CMessageBoxScreen("Are you sure you want to leave this session?");
                // The leave uses the index of whoever accepts the box, which is passed on to
                // NetworkSessionComponent.LeaveSession.
                rConfirm.Accepted += (sender, e) => NetworkSessionComponent.LeaveSession(ScreenManager, e.PlayerIndex);
                ScreenManager.AddScreen(rConfirm, playerIndex);
            }
        }

        public override void Draw(GameTime gameTime)
        {
            SpriteBatch rSpriteBatch = ScreenManager.SpriteBatch;
            SpriteFont rFont = ScreenManager.Font;
            // Text starts 20% across and 30% down the screen rectangle; on a 1280 by 720 rectangle
            // at the origin that is (256, 216), and each gamer line sits 1.2 line spacings below
            // the last.
            Vector2 vPosition = new Vector2(ScreenRect.Left + ScreenRect.Width * 0.2f, ScreenRect.Top + ScreenRect.Height * 0.3f);

            // The back buffer is dimmed by up to two thirds, following the transition.
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 2f / 3f);
            rSpriteBatch.Begin();
            rSpriteBatch.DrawString(rFont, "Lobby", vPosition, FadeAlphaDuringTransition(Color.White));
            foreach (NetworkGamer rGamer in m_NetworkSession.AllGamers)
            {
                vPosition.Y += rFont.LineSpacing * 1.2f;
                // For example the host, ready, reads "Player (host) - Ready" and is drawn light
                // green.
                string strLine = rGamer.Gamertag + (rGamer.IsHost ? " (host)" : "") + (rGamer.IsReady ? " - Ready" : " - Not ready");
                rSpriteBatch.DrawString(rFont, strLine, vPosition, FadeAlphaDuringTransition(rGamer.IsReady ? Color.LightGreen : Color.White));
            }
            vPosition.Y += rFont.LineSpacing * 2f;
            string strHelp = "A: ready    B: leave";
            if (m_NetworkSession.SessionType == NetworkSessionType.Local)
                strHelp += "\nAnother controller: press A to join";
            // The help text is drawn at 0.7 scale, and the join hint appears only in a local
            // session, the only kind the input code lets a second controller join.
            rSpriteBatch.DrawString(rFont, strHelp, vPosition, FadeAlphaDuringTransition(Color.Yellow), 0, Vector2.Zero, 0.7f, SpriteEffects.None, 0);
            rSpriteBatch.End();
        }
    }
}
