using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MenuLib
{
    /// <summary>
    /// Shows short notices (e.g. "Bob joined") in the top right corner: each fades in,
    /// stays about three seconds and fades out. The game draws it explicitly once a
    /// frame, so it is not Visible as a component.
    /// </summary>
    public class MessageDisplayComponent : DrawableGameComponent
    {
        private static readonly TimeSpan g_FadeInTime = TimeSpan.FromSeconds(0.25);
        private static readonly TimeSpan g_ShowTime = TimeSpan.FromSeconds(3);
        private static readonly TimeSpan g_FadeOutTime = TimeSpan.FromSeconds(0.5);

        private class CNotice
        {
            public string Text;
            public TimeSpan Age;
        }

        private List<CNotice> m_Notices = new List<CNotice>();
        private object m_Lock = new object();
        private SpriteBatch m_SpriteBatch;
        private SpriteFont m_Font;

        /// <summary>Makes the component; it is drawn by an explicit Draw call only.</summary>
        public MessageDisplayComponent(Game game)
            : base(game)
        {
            Visible = false;
        }

        /// <summary>Loads the font.</summary>
        protected override void LoadContent()
        {
            m_SpriteBatch = new SpriteBatch(GraphicsDevice);
            m_Font = Game.Content.Load<SpriteFont>("Fonts\\MenuFont");
        }

        /// <summary>Queues a notice; the message is a format string when parameters are given.</summary>
        public void ShowMessage(string message, params object[] parameters)
        {
            string text = parameters == null || parameters.Length == 0
                ? message : string.Format(message, parameters);
            lock (m_Lock)
            {
                m_Notices.Add(new CNotice { Text = text });
            }
        }

        /// <summary>Ages the notices and drops the finished ones.</summary>
        public override void Update(GameTime gameTime)
        {
            TimeSpan life = g_FadeInTime + g_ShowTime + g_FadeOutTime;
            lock (m_Lock)
            {
                foreach (CNotice notice in m_Notices)
                {
                    notice.Age += gameTime.ElapsedGameTime;
                }
                m_Notices.RemoveAll(n => n.Age >= life);
            }
        }

        /// <summary>Draws the notices, newest at the bottom.</summary>
        public override void Draw(GameTime gameTime)
        {
            if (m_Font == null)
            {
                return;
            }
            const float fScale = 0.75f;
            Rectangle safe = GraphicsDevice.Viewport.TitleSafeArea;
            Vector2 position = new Vector2(safe.Right - 16, safe.Top + 16);

            lock (m_Lock)
            {
                if (m_Notices.Count == 0)
                {
                    return;
                }
                m_SpriteBatch.Begin();
                foreach (CNotice notice in m_Notices)
                {
                    float alpha = 1f;
                    if (notice.Age < g_FadeInTime)
                    {
                        alpha = (float)(notice.Age.TotalSeconds / g_FadeInTime.TotalSeconds);
                    }
                    else if (notice.Age > g_FadeInTime + g_ShowTime)
                    {
                        alpha = 1f - (float)((notice.Age - g_FadeInTime - g_ShowTime).TotalSeconds / g_FadeOutTime.TotalSeconds);
                    }
                    alpha = MathHelper.Clamp(alpha, 0f, 1f);

                    Vector2 size = m_Font.MeasureString(notice.Text) * fScale;
                    Vector2 topLeft = new Vector2(position.X - size.X, position.Y);
                    m_SpriteBatch.DrawString(m_Font, notice.Text, topLeft + new Vector2(2f), Color.Black * (0.7f * alpha),
                        0f, Vector2.Zero, fScale, SpriteEffects.None, 0f);
                    m_SpriteBatch.DrawString(m_Font, notice.Text, topLeft, Color.White * alpha,
                        0f, Vector2.Zero, fScale, SpriteEffects.None, 0f);
                    position.Y += size.Y + 4;
                }
                m_SpriteBatch.End();
            }
        }
    }
}
