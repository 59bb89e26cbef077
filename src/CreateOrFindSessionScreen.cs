/*
 * A menu screen whose create and find handlers each build a NetworkSession for the gamer signed in
 * on the controller that picked the entry, then pass it to OpenLobby. Any exception from the
 * network calls is caught and shown on a NetworkErrorScreen for that controller, so a failed
 * attempt never opens the lobby. Both handlers use the session type stored by the constructor.
 */
using System;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using MenuLib;

namespace Pajamorama
{
    /// <summary>
    /// Lets the player host a session of the given type or join the one found at the configured
    /// address; either way the lobby opens.
    /// </summary>
    class CreateOrFindSessionScreen : CMenuScreen
    {
        NetworkSessionType m_SessionType;

        /// <summary>
        /// The title is "LIVE" when NetworkSessionComponent.IsOnlineSessionType accepts the type,
        /// otherwise "System Link", and the type is kept so that creating and finding always use
        /// the same one.
        /// </summary>
        public CreateOrFindSessionScreen(NetworkSessionType sessionType)
            : base(NetworkSessionComponent.IsOnlineSessionType(sessionType) ? "LIVE" : "System Link")
        {
            m_SessionType = sessionType;

            CMenuEntry createMenuEntry = new CMenuEntry("Create Session");
            CMenuEntry findMenuEntry = new CMenuEntry("Find Session");
            CMenuEntry backMenuEntry = new CMenuEntry("Back");

            createMenuEntry.Selected += CreateSessionMenuEntrySelected;
            findMenuEntry.Selected += FindSessionMenuEntrySelected;
            backMenuEntry.Selected += OnCancel;

            // The order of the adds is the order on screen: Create is entry 0, Find entry 1 (one
            // Down press) and Back entry 2.
            MenuEntries.Add(createMenuEntry);
            MenuEntries.Add(findMenuEntry);
            MenuEntries.Add(backMenuEntry);
        }

        void CreateSessionMenuEntrySelected(object sender, CPlayerIndexEventArgs e)
        {
            try
            {
                // The session starts with one local gamer, the one on the selecting controller,
                // with NetworkSessionComponent.MaxGamers slots, no private slots and empty
                // properties.
                NetworkSession rSession = NetworkSession.Create(m_SessionType, new SignedInGamer[] { Gamer.SignedInGamers[e.PlayerIndex] },
                                                                NetworkSessionComponent.MaxGamers, 0, new NetworkSessionProperties());
                OpenLobby(rSession);
            }
            catch (Exception exception)
            {
                ScreenManager.AddScreen(new NetworkErrorScreen(exception), e.PlayerIndex);
            }
        }

        void FindSessionMenuEntrySelected(object sender, CPlayerIndexEventArgs e)
        {
            try
            {
                SignedInGamer[] rGamers = new SignedInGamer[] { Gamer.SignedInGamers[e.PlayerIndex] };
                AvailableNetworkSessionCollection rSessions = NetworkSession.Find(m_SessionType, rGamers, new NetworkSessionProperties());
                // Only the first session found is joined; an empty result shows a message box
                // instead of throwing. Join can still throw, for example when the session is full,
                // and then the catch below runs.
                if (rSessions.Count == 0)
                    ScreenManager.AddScreen(new CMessageBoxScreen("No sessions found."), e.PlayerIndex);
                else
                    OpenLobby(NetworkSession.Join(rSessions[0]));
            }
            catch (Exception exception)
            {
                ScreenManager.AddScreen(new NetworkErrorScreen(exception), e.PlayerIndex);
            }
        }

        /// <summary>
        /// Both the create and the join path end here; the session is handed to
        /// NetworkSessionComponent before the lobby exists, and the lobby gets a null player index
        /// because it matches each controller to a gamer itself.
        /// </summary>
        void OpenLobby(NetworkSession rSession)
        {
            NetworkSessionComponent.Create(ScreenManager, rSession);
            ScreenManager.AddScreen(new LobbyScreen(rSession), null);
        }
    }
}
