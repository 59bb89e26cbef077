using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using MenuLib;

namespace Pajamorama
{
    /// <summary>
    /// Keeps the network session updated every frame, shows notices when gamers join or leave,
    /// and takes everyone back to the main menu when the session ends or is left.
    /// </summary>
    class NetworkSessionComponent : GameComponent
    {
        /// <summary>Most gamers a session holds.</summary>
        public const int MaxGamers = 4;

        CScreenManager m_ScreenManager;
        NetworkSession m_NetworkSession;

        NetworkSessionComponent(CScreenManager rScreenManager, NetworkSession rNetworkSession)
            : base(rScreenManager.Game)
        {
            m_ScreenManager = rScreenManager;
            m_NetworkSession = rNetworkSession;
            m_NetworkSession.GamerJoined += (sender, e) => ShowMessage(e.Gamer.Gamertag + " joined");
            m_NetworkSession.GamerLeft += (sender, e) => ShowMessage(e.Gamer.Gamertag + " left");
            m_NetworkSession.SessionEnded += SessionEnded;
        }

        /// <summary>
        /// Registers the session with the game, replacing any earlier one.
        /// </summary>
        public static void Create(CScreenManager rScreenManager, NetworkSession rNetworkSession)
        {
            NetworkSessionComponent rOld = Find(rScreenManager);
            if (rOld != null)
                rOld.Close();
            rScreenManager.Game.Components.Add(new NetworkSessionComponent(rScreenManager, rNetworkSession));
        }

        /// <summary>
        /// True for the session types that need a LIVE profile.
        /// </summary>
        public static bool IsOnlineSessionType(NetworkSessionType eType)
        {
            return eType == NetworkSessionType.PlayerMatch || eType == NetworkSessionType.Ranked;
        }

        /// <summary>
        /// Leaves the session at once (callers confirm first) and returns to the main menu.
        /// </summary>
        public static void LeaveSession(CScreenManager rScreenManager, PlayerIndex playerIndex)
        {
            NetworkSessionComponent rComponent = Find(rScreenManager);
            if (rComponent != null)
                rComponent.Close();
            ToMainMenu(rScreenManager);
        }

        /// <summary>
        /// Leaves any current session, joins the one the invite is for and opens its lobby.
        /// </summary>
        public static void InviteAccepted(CScreenManager rScreenManager, InviteAcceptedEventArgs e)
        {
            NetworkSessionComponent rComponent = Find(rScreenManager);
            if (rComponent != null)
                rComponent.Close();
            try
            {
                NetworkSession rSession = NetworkSession.JoinInvited(new SignedInGamer[] { e.Gamer });
                Create(rScreenManager, rSession);
                ToMainMenu(rScreenManager, new LobbyScreen(rSession));
            }
            catch (Exception exception)
            {
                rScreenManager.AddScreen(new NetworkErrorScreen(exception), null);
            }
        }

        public override void Update(GameTime gameTime)
        {
            if (!m_NetworkSession.IsDisposed)
                m_NetworkSession.Update();
        }

        void SessionEnded(object sender, NetworkSessionEndedEventArgs e)
        {
            Close();
            string strMessage = e.EndReason == NetworkSessionEndReason.HostEndedSession ?
                "The host has ended the session." : "The network session has ended.";
            ToMainMenu(m_ScreenManager, new CMessageBoxScreen(strMessage, false));
        }

        void ShowMessage(string strMessage)
        {
            MessageDisplayComponent rMessages = Game.Components.OfType<MessageDisplayComponent>().FirstOrDefault();
            if (rMessages != null)
                rMessages.ShowMessage(strMessage);
        }

        /// <summary>
        /// Disposes the session and unregisters this component.
        /// </summary>
        void Close()
        {
            m_NetworkSession.Dispose();
            Game.Components.Remove(this);
        }

        /// <summary>
        /// Replaces every screen with the main menu over the attract screens, then the given one.
        /// </summary>
        static void ToMainMenu(CScreenManager rScreenManager, CGameScreen rOnTop = null)
        {
            CLoadingScreen.Load(rScreenManager, false, null, new CBlockScreen(), new CBackgroundScreen(), new CMainMenuScreen(), rOnTop);
        }

        static NetworkSessionComponent Find(CScreenManager rScreenManager)
        {
            return rScreenManager.Game.Components.OfType<NetworkSessionComponent>().FirstOrDefault(c => c.m_ScreenManager == rScreenManager);
        }
    }
}
