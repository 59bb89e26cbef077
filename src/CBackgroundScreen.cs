using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MenuLib;
using SPFLib;

namespace Pajamorama
{
    /// <summary>
    /// The background screen sits behind all the other menu screens.
    /// It draws the animated game title that remains fixed in place regardless
    /// of whatever transitions the screens on top of it may be doing.
    /// </summary>
    class CBackgroundScreen : CGameScreen
    {

        #region Initialization

        public CBackgroundScreen()
        {
            // Half a second each way, matching the fades of the screens drawn above it.
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
        }

        /// <summary>
        /// Load graphics content for the screen.                
        /// </summary>
        public override void LoadContent()
        {
            base.LoadContent();
        }

        public override void UnloadContent()
        {
        }

        /// <summary>
        /// Updates the background screen. Unlike most screens, this should not
        /// transition off even if it has been covered by another screen: it is
        /// supposed to be covered, after all! This overload forces the
        /// coveredByOtherScreen parameter to false in order to stop the base
        /// Update method wanting to transition off.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus,
                                                       bool coveredByOtherScreen)
        {
            // Always passing false keeps this screen from fading out while it is covered.
            base.Update(gameTime, otherScreenHasFocus, false);
        }


        /// <summary>
        /// Draws the background screen.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            spriteBatch.Begin();
            SpriteFont menuFont = ScreenManager.MenuTitleFont;

            double t = gameTime.TotalGameTime.TotalSeconds;
            // The dark grey layer is scaled 1.45 by 1.4 and drawn behind the coloured
            // layer, which is scaled 1.5 by 1.45.
            Color dropShadowColor = new Color(.156f, .156f, .156f, TransitionAlpha);
            string text = "Pajamorama";

            // Center the title horizontally, above the middle of the screen.
            Vector2 textScale = new Vector2(0f);
            textScale.X = 1.5f;
            textScale.Y = 1.45f;
            // Centring uses the measured width times the scale halved; the height is shifted up by
            // 1.4 times the scaled height so the title sits above the middle.
            float textX = ScreenRect.Center.X - (menuFont.MeasureString(text) * textScale / 2f).X;
            float textY = ScreenRect.Center.Y - (menuFont.MeasureString(text) * textScale).Y * 1.4f;
            Vector2 textPosition = new Vector2(textX, textY);

            Vector2 dropShadowScale = new Vector2(0f);
            dropShadowScale.X = 1.45f;
            dropShadowScale.Y = 1.4f;
            float shadowX = ScreenRect.Center.X - (menuFont.MeasureString(text) * dropShadowScale / 2f).X;
            float shadowY = ScreenRect.Center.Y - (menuFont.MeasureString(text) * dropShadowScale).Y * 1.4f;
            Vector2 shadowPosition = new Vector2(shadowX,shadowY);
            // Letters are drawn one by one and advanced by each letter's own scaled width, to
            // match the coloured pass below, which has to go per letter.
            for (int i = 0; i < text.Length; i++)
            {
                string s = "" + text[i];
                spriteBatch.DrawString(menuFont, s, shadowPosition,
                                                dropShadowColor, 0,
                                                Vector2.Zero, dropShadowScale,
                                                SpriteEffects.None, 0);
                shadowPosition.X += menuFont.MeasureString(s).X*dropShadowScale.X;
            }
            /////////RGB Text
            t = gameTime.TotalGameTime.TotalSeconds;
            // The hue moves two colour stops per second. Adding the length and subtracting 0.6 per
            // letter puts each letter 0.6 of a stop behind the one before it.
            t *= 2;
            t += text.Length;

            for (int i = 0; i < text.Length; i++)
            {
                Color textColor = Color.White;
                t -= .6;
                // Six colour stops form a loop; the fractional part blends between neighbouring
                // stops. For example, t = 7.3 gives stop 1, a blend 30% of the way from purple to
                // blue.
                int whole = (int)t % 6;
                float afterDecimal = (float)(t - (int)t);
                switch (whole)
                {
                    case (0):
                        textColor = Color.Lerp(Color.Red, Color.Purple, afterDecimal);
                        break;
                    case (1):
                        textColor = Color.Lerp(Color.Purple, Color.Blue, afterDecimal);
                        break;
                    case (2):
                        textColor = Color.Lerp(Color.Blue, Color.Green, afterDecimal);
                        break;
                    case (3):
                        textColor = Color.Lerp(Color.Green, Color.Yellow, afterDecimal);
                        break;
                    case (4):
                        textColor = Color.Lerp(Color.Yellow, Color.Orange, afterDecimal);
                        break;
                    case (5):
                        textColor = Color.Lerp(Color.Orange, Color.Red, afterDecimal);
                        break;
                }
                string s = "" + text[i];

                spriteBatch.DrawString(menuFont, s, textPosition, FadeAlphaDuringTransition(textColor),
                                                0, Vector2.Zero,
                                                textScale,
                                                SpriteEffects.None, 0);
                textPosition.X += menuFont.MeasureString(s).X * textScale.X;
            }
            String credits = "fennefen games  ";
            // The trailing spaces in the measured string leave a right margin, while the text
            // actually drawn has none.
            float creditX = ScreenRect.Right - menuFont.MeasureString(credits).X*.3f;
            // Anchored to the bottom of the title safe area so it is not cut off on televisions
            // that crop the picture edges.
            float creditY = ScreenManager.GraphicsDevice.Viewport.TitleSafeArea.Bottom - menuFont.MeasureString(credits).Y * .3f;
            spriteBatch.DrawString(menuFont, "fennefen games", new Vector2(creditX,creditY),
                                        new Color(1f, 1f, 1f, TransitionAlpha), 0,
                                        Vector2.Zero,.3f,
                                        SpriteEffects.None, 0);
            spriteBatch.End();
        }
        #endregion
    }
}
