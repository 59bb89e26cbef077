/*
 * Sets up and runs the game host. The constructor fixes a 1280 by 720 windowed back buffer and
 * starts audio from three content files. It registers the screen manager, gamer services and
 * message display as components, pushes the first screens, and passes accepted network invites to
 * the session component. Draw clears to white, lets the components draw, and then draws the
 * messages.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Net;

using MenuLib;
using SPFLib;
#endregion

namespace Pajamorama
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class CCakeFightGame: Game
    {
        /// <summary>
        /// Back buffer size requested in the constructor; IsFullScreen is false, so this is the
        /// window size.
        /// </summary>
        static int g_iScreenWidth = 1280;
        static int g_iScreenHeight = 720;

        GraphicsDeviceManager m_Graphics;
        CScreenManager m_ScreenManager;
        MessageDisplayComponent m_Messages;

        public CCakeFightGame()
        {
            // Trial simulation is off; the Guide reports trial mode until the game is bought.
            Guide.SimulateTrialMode = false;


            Content.RootDirectory = "Content";

            m_Graphics = new GraphicsDeviceManager(this);
            m_Graphics.PreferredBackBufferWidth = g_iScreenWidth;
            m_Graphics.PreferredBackBufferHeight = g_iScreenHeight;
            m_Graphics.IsFullScreen = false;

            // Audio starts from the engine settings, wave bank and sound bank paths under the
            // Content folder, before any component is registered.
            CAudioManager.Initialize(this, "Content\\Pajamorama.xgs",
                "Content\\Wave Bank.xwb",
                "Content\\Sound Bank.xsb");

            m_ScreenManager = new CScreenManager(this);
            m_Messages = new MessageDisplayComponent(this);

            Components.Add(m_ScreenManager);
            Components.Add(new GamerServicesComponent(this));
            Components.Add(m_Messages);

            // Screens stack in the order added, so the start screen sits above the background and
            // block screens.
            m_ScreenManager.AddScreen(new CBlockScreen(), null);
            m_ScreenManager.AddScreen(new CBackgroundScreen(), null);
 
            m_ScreenManager.AddScreen(new CStartScreen(), null);

            // The handler captures m_ScreenManager and passes it with the invite arguments to
            // NetworkSessionComponent.InviteAccepted.
            NetworkSession.InviteAccepted +=
                (sender, e) => NetworkSessionComponent.InviteAccepted(m_ScreenManager, e);
        }

        protected override void Initialize()
        {
            base.Initialize();
        }

        protected override void Draw(GameTime gameTime)
        {
            m_Graphics.GraphicsDevice.Clear(new Color(255,255,255));
            base.Draw(gameTime);
            // Called after base.Draw, so messages are drawn after everything the components drew.
            m_Messages.Draw(gameTime);
        }
    }
}
