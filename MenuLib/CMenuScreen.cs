using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SPFLib;

namespace MenuLib
{
    /// <summary>
    /// A screen with a title and a list of entries chosen with up, down and select.
    /// </summary>
    public abstract class CMenuScreen : CGameScreen
    {
        private List<CMenuEntry> m_MenuEntries = new List<CMenuEntry>();
        private string m_strTitle;

        /// <summary>Index of the highlighted entry.</summary>
        protected int m_iSelectedEntry = 0;

        /// <summary>Makes a menu with the given title ("" for none).</summary>
        protected CMenuScreen(string menuTitle)
        {
            m_strTitle = menuTitle;
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
        }

        /// <summary>The entries, top first.</summary>
        protected List<CMenuEntry> MenuEntries
        {
            get { return m_MenuEntries; }
        }

        /// <summary>Moves the selection, raises Selected or cancels; only the controlling player counts.</summary>
        public override void HandleInput(CInputState input, GameTime gameTime)
        {
            ClampSelection();
            if (input.IsMenuUp(ControllingPlayer))
            {
                MenuUp();
            }
            if (input.IsMenuDown(ControllingPlayer))
            {
                MenuDown();
            }

            PlayerIndex playerIndex;
            if (input.IsMenuSelect(ControllingPlayer, out playerIndex))
            {
                OnSelectEntry(m_iSelectedEntry, playerIndex);
            }
            else if (input.IsMenuCancel(ControllingPlayer, out playerIndex))
            {
                OnCancel(playerIndex);
            }
        }

        private void ClampSelection()
        {
            m_iSelectedEntry = Math.Max(0, Math.Min(m_iSelectedEntry, m_MenuEntries.Count - 1));
        }

        /// <summary>Selects the entry above, wrapping to the last.</summary>
        protected virtual void MenuUp()
        {
            if (m_MenuEntries.Count > 0)
            {
                m_iSelectedEntry = (m_iSelectedEntry + m_MenuEntries.Count - 1) % m_MenuEntries.Count;
            }
        }

        /// <summary>Selects the entry below, wrapping to the first.</summary>
        protected virtual void MenuDown()
        {
            if (m_MenuEntries.Count > 0)
            {
                m_iSelectedEntry = (m_iSelectedEntry + 1) % m_MenuEntries.Count;
            }
        }

        /// <summary>Raises the Selected event of an entry.</summary>
        protected void OnSelectEntry(int entryIndex, PlayerIndex playerIndex)
        {
            if (entryIndex >= 0 && entryIndex < m_MenuEntries.Count)
            {
                m_MenuEntries[entryIndex].OnSelectEntry(playerIndex);
            }
        }

        /// <summary>Called when the player backs out; exits the screen by default.</summary>
        protected virtual void OnCancel(PlayerIndex playerIndex)
        {
            ExitScreen();
        }

        /// <summary>Event handler form of OnCancel, for a "Back" entry.</summary>
        protected void OnCancel(object sender, CPlayerIndexEventArgs e)
        {
            OnCancel(e.PlayerIndex);
        }

        /// <summary>Draws the title and the entries, centred, faded and slid by the transition.</summary>
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            SpriteFont font = ScreenManager.Font;
            Rectangle rect = ScreenRect;
            ClampSelection();

            float slide = TransitionPosition * TransitionPosition;
            slide *= ScreenState == EScreenState.TransitionOn ? -256f : 512f;
            float pulse = (float)Math.Sin(gameTime.TotalGameTime.TotalSeconds * 6) + 1f;
            float y = rect.Top + rect.Height * 0.5f;

            spriteBatch.Begin();
            DrawMenuTitle(m_strTitle, 1f);
            for (int i = 0; i < m_MenuEntries.Count; i++)
            {
                CMenuEntry entry = m_MenuEntries[i];
                bool bSelected = i == m_iSelectedEntry;
                float scale = entry.SizeMultiplier;
                float lineHeight = font.LineSpacing * scale;
                if (bSelected && IsActive)
                {
                    scale *= 1f + pulse * 0.05f;
                }
                if (!string.IsNullOrEmpty(entry.Text))
                {
                    Vector2 size = font.MeasureString(entry.Text);
                    Vector2 position = new Vector2(rect.Center.X + slide, y + lineHeight / 2f);
                    Color color = bSelected ? new Color(255, 220, 40) : Color.White;
                    spriteBatch.DrawString(font, entry.Text, position + new Vector2(2f),
                        Color.Black * (0.6f * TransitionAlpha), 0f, size / 2f, scale, SpriteEffects.None, 0f);
                    spriteBatch.DrawString(font, entry.Text, position,
                        FadeAlphaDuringTransition(color), 0f, size / 2f, scale, SpriteEffects.None, 0f);
                }
                y += lineHeight;
            }
            spriteBatch.End();
        }

        /// <summary>
        /// Draws a title with the title font near the top, inside a SpriteBatch.Begin/End
        /// the caller has opened; an empty title draws nothing.
        /// </summary>
        protected void DrawMenuTitle(string title, float scale)
        {
            if (string.IsNullOrEmpty(title))
            {
                return;
            }
            SpriteFont font = ScreenManager.MenuTitleFont;
            Rectangle rect = ScreenRect;
            Vector2 size = font.MeasureString(title);
            float slide = TransitionPosition * TransitionPosition * 100f;
            Vector2 position = new Vector2(rect.Center.X, rect.Top + rect.Height * 0.08f + size.Y * scale / 2f - slide);
            ScreenManager.SpriteBatch.DrawString(font, title, position + new Vector2(3f),
                Color.Black * (0.6f * TransitionAlpha), 0f, size / 2f, scale, SpriteEffects.None, 0f);
            ScreenManager.SpriteBatch.DrawString(font, title, position,
                FadeAlphaDuringTransition(Color.White), 0f, size / 2f, scale, SpriteEffects.None, 0f);
        }
    }
}
