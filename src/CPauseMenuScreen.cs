/*
 * A pop-up pause menu for a game running in the given network session. The constructor picks
 * entries by session type and host status. A local session gets Resume and Quit. A networked host
 * gets Resume, Return To Lobby and End Session, and a client gets Resume and Leave Session. Each
 * exit or return choice opens a confirmation box, and only its Accepted event ends the game or
 * leaves the session.
 */
#region Using Statements

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;

using MenuLib;
#endregion

namespace Pajamorama
{
    class CPauseMenuScreen : CMenuScreen
    {
        NetworkSession m_NetworkSession;

        public CPauseMenuScreen(NetworkSession networkSession): base("Paused")
        {
            m_NetworkSession = networkSession;

            IsPopup = true;

            CMenuEntry resumeGameMenuEntry = new CMenuEntry("Resume Game");
            CMenuEntry exitMenuEntry = new CMenuEntry("Quit Game");

            // Resume uses the base cancel handler, so choosing it acts like backing out of the
            // menu.
            resumeGameMenuEntry.Selected += OnCancel;
            exitMenuEntry.Selected += LeaveSessionMenuEntrySelected;
            MenuEntries.Add(resumeGameMenuEntry);

            // A local session returns early, so it never gets the lobby entry or the host/client
            // exit text; exitMenuEntry is added only in this branch.
            if (networkSession.SessionType == NetworkSessionType.Local)
            {
                MenuEntries.Add(exitMenuEntry);
                return;
            }
           

            if (networkSession.IsHost)
            {
                CMenuEntry returnToLobbyMenuEntry = new CMenuEntry("Return To Lobby");
                returnToLobbyMenuEntry.Selected += ReturnToLobbyMenuEntrySelected;
                MenuEntries.Add(returnToLobbyMenuEntry);
                  
            }
                

            // Only the label differs; both choices use the same leave handler and confirmation.
            string exitMenuText = networkSession.IsHost ? "End Session" : "Leave Session";
            CMenuEntry exitMenuEntry2 = new CMenuEntry(exitMenuText);
            exitMenuEntry2.Selected += LeaveSessionMenuEntrySelected;

            MenuEntries.Add(exitMenuEntry2);
        }

        void ReturnToLobbyMenuEntrySelected(object sender, CPlayerIndexEventArgs e)
        {
            string message = "Are you sure you want to end the current game?";

            CMessageBoxScreen confirmReturnMessageBox =
                                         new CMessageBoxScreen(message);

            confirmReturnMessageBox.Accepted += ReturnToLobbyAccepted;

            ScreenManager.AddScreen(confirmReturnMessageBox, e.PlayerIndex);
        }

        void ReturnToLobbyAccepted(object sender, CPlayerIndexEventArgs e)
        {
                // EndGame is called only in the Playing state; in any other state accepting does
                // nothing.
                if (m_NetworkSession.SessionState ==
                    NetworkSessionState.Playing)
                {
                    m_NetworkSession.EndGame();
                }
        }

        void LeaveSessionMenuEntrySelected(object sender, CPlayerIndexEventArgs e)
        {
            string message = "Are you sure you want to quit?";

            CMessageBoxScreen confirmExitMessageBox =
                                         new CMessageBoxScreen(message);

            confirmExitMessageBox.Accepted += ConfirmExitMessageBoxAccepted;

            ScreenManager.AddScreen(confirmExitMessageBox, e.PlayerIndex);
        }


        void ConfirmExitMessageBoxAccepted(object sender, CPlayerIndexEventArgs e)
        {
            // Leaving goes through the network session component with the screen manager and the
            // confirming player's index.
            NetworkSessionComponent.LeaveSession(ScreenManager, e.PlayerIndex);
        }
          

        public override void Draw(GameTime gameTime)
        {
            // Dims to two thirds of the transition alpha, e.g. 1 * 2 / 3 = 0.67, so the game
            // stays faintly visible.
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 2 / 3);
            // The fade runs before base.Draw, so the menu itself is drawn on top of the dimmed
            // game and is not darkened.
            base.Draw(gameTime);
        }
    }
}
