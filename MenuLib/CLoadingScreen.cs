using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MenuLib
{
    /// <summary>
    /// Replaces every screen with new ones: it waits until the old screens have
    /// transitioned off and gone, then adds the new ones and removes itself.
    /// A slow load shows "Loading..." meanwhile.
    /// </summary>
    public class CLoadingScreen : CGameScreen
    {
        private bool m_bLoadingIsSlow;
        private bool m_bShownAlone;
        private CGameScreen[] m_ScreensToLoad;

        private CLoadingScreen(bool loadingIsSlow, CGameScreen[] screensToLoad)
        {
            m_bLoadingIsSlow = loadingIsSlow;
            m_ScreensToLoad = screensToLoad;
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
        }

        /// <summary>
        /// Exits every screen and, once they are gone, adds the given screens in order
        /// with the controlling player.
        /// </summary>
        public static void Load(CScreenManager screenManager, bool loadingIsSlow,
            PlayerIndex? controllingPlayer, params CGameScreen[] screensToLoad)
        {
            foreach (CGameScreen screen in screenManager.GetScreens())
            {
                screen.ExitScreen();
            }
            screenManager.AddScreen(new CLoadingScreen(loadingIsSlow, screensToLoad), controllingPlayer);
        }

        /// <summary>Loads the new screens once this is the only screen left.</summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            if (ScreenManager.GetScreens().Length != 1)
            {
                return;
            }
            // A slow load first lets one frame of "Loading..." be drawn.
            if (m_bLoadingIsSlow && !m_bShownAlone)
            {
                m_bShownAlone = true;
                return;
            }

            ScreenManager.RemoveScreen(this);
            foreach (CGameScreen screen in m_ScreensToLoad)
            {
                if (screen != null)
                {
                    ScreenManager.AddScreen(screen, ControllingPlayer);
                }
            }
            // The load may have taken long; don't let the game try to catch up.
            ScreenManager.Game.ResetElapsedTime();
        }

        /// <summary>Draws "Loading..." on black for a slow load.</summary>
        public override void Draw(GameTime gameTime)
        {
            if (!m_bLoadingIsSlow)
            {
                return;
            }
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha);

            SpriteFont font = ScreenManager.Font;
            const string strMessage = "Loading...";
            Vector2 size = font.MeasureString(strMessage);
            Vector2 position = new Vector2(ScreenRect.Center.X, ScreenRect.Center.Y) - size / 2f;

            ScreenManager.SpriteBatch.Begin();
            ScreenManager.SpriteBatch.DrawString(font, strMessage, position, FadeAlphaDuringTransition(Color.White));
            ScreenManager.SpriteBatch.End();
        }
    }
}
