using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using SPFLib;

namespace MenuLib
{
    /// <summary>
    /// Keeps the stack of screens: updates them top-down, gives input to the top
    /// active one and draws them bottom-up. Also owns the shared drawing objects
    /// and the music.
    /// </summary>
    public class CScreenManager : DrawableGameComponent
    {
        private List<CGameScreen> m_Screens = new List<CGameScreen>();
        private List<CGameScreen> m_ScreensToUpdate = new List<CGameScreen>();
        private bool m_bContentLoaded;
        private string m_strMusic;
        private Dictionary<string, Song> m_Songs = new Dictionary<string, Song>();

        /// <summary>The input read each frame and given to the top active screen.</summary>
        internal CInputState m_Input = new CInputState();

        /// <summary>Makes the manager.</summary>
        public CScreenManager(Game game)
            : base(game)
        {
        }

        /// <summary>The sprite batch the screens share.</summary>
        public SpriteBatch SpriteBatch { get; private set; }

        /// <summary>The menu font.</summary>
        public SpriteFont Font { get; private set; }

        /// <summary>The big font of titles.</summary>
        public SpriteFont MenuTitleFont { get; private set; }

        /// <summary>A 1x1 white texture for filled rectangles.</summary>
        internal Texture2D BlankTexture { get; private set; }

        /// <summary>Loads the shared content and that of the screens already added.</summary>
        protected override void LoadContent()
        {
            SpriteBatch = new SpriteBatch(GraphicsDevice);
            Font = Game.Content.Load<SpriteFont>("Fonts\\MenuFont");
            MenuTitleFont = Game.Content.Load<SpriteFont>("Fonts\\MenuTitleFont");
            BlankTexture = new Texture2D(GraphicsDevice, 1, 1);
            BlankTexture.SetData(new[] { Color.White });

            m_bContentLoaded = true;
            foreach (CGameScreen screen in m_Screens)
            {
                screen.LoadContent();
            }
        }

        /// <summary>Unloads the content of every screen.</summary>
        protected override void UnloadContent()
        {
            foreach (CGameScreen screen in m_Screens)
            {
                screen.UnloadContent();
            }
            m_bContentLoaded = false;
        }

        /// <summary>Reads the input and updates the screens, top first.</summary>
        public override void Update(GameTime gameTime)
        {
            m_Input.Update();

            m_ScreensToUpdate.Clear();
            m_ScreensToUpdate.AddRange(m_Screens);

            bool otherScreenHasFocus = false;
            bool coveredByOtherScreen = false;

            while (m_ScreensToUpdate.Count > 0)
            {
                CGameScreen screen = m_ScreensToUpdate[m_ScreensToUpdate.Count - 1];
                m_ScreensToUpdate.RemoveAt(m_ScreensToUpdate.Count - 1);

                screen.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

                if (screen.ScreenState == EScreenState.TransitionOn || screen.ScreenState == EScreenState.Active)
                {
                    // A screen told to exit in its own update, e.g. when the session ended, takes no input.
                    if (!otherScreenHasFocus && !screen.IsExiting && m_Screens.Contains(screen))
                    {
                        screen.HandleInput(m_Input, gameTime);
                        otherScreenHasFocus = true;
                    }
                    if (!screen.IsPopup)
                    {
                        coveredByOtherScreen = true;
                    }
                }
            }
        }

        /// <summary>Draws the screens that are not hidden, bottom first.</summary>
        public override void Draw(GameTime gameTime)
        {
            foreach (CGameScreen screen in m_Screens.ToArray())
            {
                if (screen.ScreenState != EScreenState.Hidden)
                {
                    screen.Draw(gameTime);
                }
            }
        }

        /// <summary>Puts a screen on top of the stack.</summary>
        public void AddScreen(CGameScreen screen, PlayerIndex? controllingPlayer)
        {
            screen.ControllingPlayer = controllingPlayer;
            screen.ScreenManager = this;
            screen.IsExiting = false;
            if (m_bContentLoaded)
            {
                screen.LoadContent();
            }
            m_Screens.Add(screen);
        }

        /// <summary>Takes a screen off the stack at once; ExitScreen is the gentle way.</summary>
        public void RemoveScreen(CGameScreen screen)
        {
            if (!m_Screens.Remove(screen))
            {
                return;
            }
            m_ScreensToUpdate.Remove(screen);
            if (m_bContentLoaded)
            {
                screen.UnloadContent();
            }
        }

        /// <summary>A copy of the stack, bottom first.</summary>
        internal CGameScreen[] GetScreens()
        {
            return m_Screens.ToArray();
        }

        /// <summary>Draws black with the given opacity (0..1) over the viewport.</summary>
        public void FadeBackBufferToBlack(float alpha)
        {
            SpriteBatch.Begin();
            SpriteBatch.Draw(BlankTexture, GraphicsDevice.Viewport.Bounds, Color.Black * alpha);
            SpriteBatch.End();
        }

        /// <summary>
        /// Plays a song over and over; the asset is an .ogg under the content folder.
        /// Does nothing when that song already plays. Each song is loaded once and kept, since
        /// disposing one that the player may still stream spoils the next song's audio source.
        /// </summary>
        public void PlayMusic(string asset)
        {
            if (string.IsNullOrEmpty(asset) ||
                (asset == m_strMusic && MediaPlayer.State == MediaState.Playing))
            {
                return;
            }
            Song song;
            if (!m_Songs.TryGetValue(asset, out song))
            {
                string path = Path.Combine(AppContext.BaseDirectory, Game.Content.RootDirectory,
                    asset.Replace('\\', '/') + ".ogg");
                song = Song.FromUri(asset, new Uri(Path.GetFullPath(path)));
                m_Songs[asset] = song;
            }
            MediaPlayer.Stop();
            m_strMusic = asset;
            MediaPlayer.IsRepeating = true;
            MediaPlayer.Volume = 1f;
            MediaPlayer.Play(song);
        }
    }
}
