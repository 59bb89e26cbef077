/*
 * A menu screen that runs a computer-only match behind a pink tint. LoadContent builds the engine,
 * adds two AI players, loads a board and then starts the engine. Each AI player's data file is
 * picked at random from two choices. Update feeds fresh input to the engine and to each player
 * before advancing the engine, and Draw renders the match and then lays the tinted texture over
 * it. Update, Draw and UnloadContent check m_Engine for null, because it stays null until
 * LoadContent runs.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using MenuLib;
using SPFLib;


namespace Pajamorama
{
    public class CBlockScreen : CGameScreen
    {
        ContentManager m_Content = null;
        CSPFDemo m_Engine = null;
        Texture2D m_PinkBackground = null;
        protected CInputState m_Input = null;
        /// <summary>
        /// Shared by all instances and seeded from the current millisecond, so the seed falls in
        /// 0..999.
        /// </summary>
        static Random g_Random = new Random(DateTime.Now.Millisecond);
        
        public CBlockScreen()
            : base()
        {
            this.TransitionOnTime = TimeSpan.FromSeconds(0.5);
            this.TransitionOffTime = TimeSpan.FromSeconds(0.5);
            m_Content = null;
            m_Engine = null;
            m_PinkBackground = null;
            m_Input = new CInputState();
        }

        public override void LoadContent()
        {
            base.LoadContent();
            // m_Content owns the background, player and board assets until UnloadContent.
            // tempContent serves only the engine's own LoadContent call and is unloaded right
            // after it.
            m_Content = new ContentManager(ScreenManager.Game.Services, "Content");
            ContentManager tempContent = new ContentManager(ScreenManager.Game.Services, "Content");

            m_PinkBackground = m_Content.Load<Texture2D>("Resources\\pinkback");

            m_Engine = new CSPFDemo(ScreenManager.Game);
            
            m_Engine.LoadContent(tempContent, ScreenManager.GraphicsDevice, null);
            tempContent.Unload();

            // Next(2) returns 0 or 1, so each data file has an equal chance: 0 picks Apple and 1
            // picks Merlot.
            int i = g_Random.Next(2);
            string filePath;
            if (i == 0)
            {
                filePath = "Resources\\Apple\\Apple Data.xml";
            }
            else
            {
                filePath = "Resources\\Merlot\\Merlot Data.xml";
            }

            m_Engine.LoadAiPlayer(m_Content, Color.Red, filePath, 5, "AI");
            tempContent.Unload();

            i = g_Random.Next(2);
            if (i == 0)
            {
                filePath = "Resources\\Sashimi\\Sashimi Data.xml";
            }
            else
            {
                filePath = "Resources\\Olive\\Olive Data.xml";
            }

            m_Engine.LoadAiPlayer(m_Content, Color.Blue, filePath, 8, "AI");
            tempContent.Unload();

            m_Engine.LoadBoard(m_Content, "Resources\\DemoBoard\\Castle Board");
            tempContent.Unload();

            // Graphics content is loaded and the engine started only after both players and the
            // board are in place.
            m_Engine.LoadGraphicsContent();
            m_Engine.Start();
        }

        public override void UnloadContent()
        {
            if (m_Engine != null)
            {
                m_Engine.Renderer.UnloadGraphicsContent();
            }
            m_Content.Unload();
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // Passes false instead of the received coveredByOtherScreen value.
            base.Update(gameTime, otherScreenHasFocus, false);

            if (m_Engine != null)
            {
                m_Input.Update();
                m_Engine.UpdateInput(m_Input);
                // Engine input is updated before any player reads it, and every player is updated
                // before the engine advances the frame.
                for (int i = 0; i < m_Engine.Players.Count; ++i)
                {
                    m_Engine.Players[i].UpdateInput(m_Engine.Players);
                    m_Engine.Players[i].CheckHardCodedStates();//for when the AI is stuck
                }
                m_Engine.Update(gameTime);
            }
        }

        /// <summary>
        /// Draws the screen
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            if (m_Engine != null)
            {
                m_Engine.Render();
            }
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            spriteBatch.Begin();
            // The tint keeps red and blue at full strength and cuts green to a quarter. Its alpha
            // follows TransitionAlpha, so the overlay fades with the screen transition.
            Color pinkFilter = new Color(1f, 0.25f, 1f, TransitionAlpha);
            spriteBatch.Draw(m_PinkBackground, ScreenManager.Game.GraphicsDevice.Viewport.Bounds, pinkFilter);
            spriteBatch.End();
        }

    }
}
