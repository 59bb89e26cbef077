using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SPFLib;

namespace MenuLib
{
    /// <summary>
    /// A popup message in a box over the dimmed screens; select accepts, cancel cancels,
    /// and either closes it.
    /// </summary>
    public class CMessageBoxScreen : CGameScreen
    {
        private const string g_strUsageText = "A button, Space, Enter = ok\nB button, Esc = cancel";
        private string m_strMessage;

        /// <summary>Raised when the player accepts.</summary>
        public event EventHandler<CPlayerIndexEventArgs> Accepted;

        /// <summary>Raised when the player cancels.</summary>
        public event EventHandler<CPlayerIndexEventArgs> Cancelled;

        /// <summary>Makes a message box with the usage text under the message.</summary>
        public CMessageBoxScreen(string message)
            : this(message, true)
        {
        }

        /// <summary>Makes a message box, with or without the usage text.</summary>
        public CMessageBoxScreen(string message, bool includeUsageText)
        {
            m_strMessage = includeUsageText ? message + "\n\n" + g_strUsageText : message;
            IsPopup = true;
            TransitionOnTime = TimeSpan.FromSeconds(0.2);
            TransitionOffTime = TimeSpan.FromSeconds(0.2);
        }

        /// <summary>Accepts or cancels for the player who pressed, then exits.</summary>
        public override void HandleInput(CInputState input, GameTime gameTime)
        {
            PlayerIndex playerIndex;
            if (input.IsMenuSelect(ControllingPlayer, out playerIndex))
            {
                if (Accepted != null)
                {
                    Accepted(this, new CPlayerIndexEventArgs(playerIndex));
                }
                ExitScreen();
            }
            else if (input.IsMenuCancel(ControllingPlayer, out playerIndex))
            {
                if (Cancelled != null)
                {
                    Cancelled(this, new CPlayerIndexEventArgs(playerIndex));
                }
                ExitScreen();
            }
        }

        /// <summary>Draws the message in a box in the middle, over darkened screens.</summary>
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            SpriteFont font = ScreenManager.Font;
            Rectangle rect = ScreenRect;

            ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 2f / 3f);

            Vector2 size = font.MeasureString(m_strMessage);
            float scale = Math.Min(1f, Math.Min(rect.Width * 0.85f / size.X, rect.Height * 0.8f / size.Y));
            size *= scale;
            Vector2 position = new Vector2(rect.Center.X, rect.Center.Y) - size / 2f;
            const int iPad = 24;
            Rectangle box = new Rectangle((int)position.X - iPad, (int)position.Y - iPad,
                (int)size.X + iPad * 2, (int)size.Y + iPad * 2);

            spriteBatch.Begin();
            spriteBatch.Draw(ScreenManager.BlankTexture, box, new Color(40, 30, 70) * (0.9f * TransitionAlpha));
            spriteBatch.DrawString(font, m_strMessage, position, FadeAlphaDuringTransition(Color.White),
                0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
            spriteBatch.End();
        }
    }
}
