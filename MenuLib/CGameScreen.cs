using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using SPFLib;

namespace MenuLib
{
    /// <summary>
    /// A layer of the screen stack (a menu, the game, a popup). It can be
    /// shown or hidden with a transition and gets input while it is on top.
    /// </summary>
    public abstract class CGameScreen
    {
        private bool m_bOtherScreenHasFocus;

        /// <summary>Makes a screen; it starts fully transitioned off.</summary>
        protected CGameScreen()
        {
            TransitionPosition = 1f;
            ScreenState = EScreenState.TransitionOn;
        }

        /// <summary>A popup leaves the screens beneath it visible.</summary>
        public bool IsPopup { get; protected set; }

        /// <summary>How long the screen takes to transition on.</summary>
        public TimeSpan TransitionOnTime { get; protected set; }

        /// <summary>How long the screen takes to transition off.</summary>
        public TimeSpan TransitionOffTime { get; protected set; }

        /// <summary>0 when fully on, 1 when fully off.</summary>
        public float TransitionPosition { get; protected set; }

        /// <summary>1 when fully on, 0 when fully off.</summary>
        public float TransitionAlpha
        {
            get { return 1f - TransitionPosition; }
        }

        /// <summary>The current transition state.</summary>
        public EScreenState ScreenState { get; protected set; }

        /// <summary>True once ExitScreen was called: the screen goes away after its transition off.</summary>
        public bool IsExiting { get; protected internal set; }

        /// <summary>True while the screen is on (or coming on) and has the focus.</summary>
        public bool IsActive
        {
            get
            {
                return !m_bOtherScreenHasFocus &&
                    (ScreenState == EScreenState.TransitionOn || ScreenState == EScreenState.Active);
            }
        }

        /// <summary>The only player whose input drives this screen, or null for anyone.</summary>
        public PlayerIndex? ControllingPlayer { get; internal set; }

        /// <summary>The manager this screen belongs to.</summary>
        public CScreenManager ScreenManager { get; internal set; }

        /// <summary>The bounds of the viewport.</summary>
        public Rectangle ScreenRect
        {
            get { return ScreenManager.GraphicsDevice.Viewport.Bounds; }
        }

        /// <summary>Loads the screen's content.</summary>
        public virtual void LoadContent() { }

        /// <summary>Releases the screen's content.</summary>
        public virtual void UnloadContent() { }

        /// <summary>
        /// Runs the transition; called every frame whether or not the screen has the focus.
        /// </summary>
        public virtual void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            m_bOtherScreenHasFocus = otherScreenHasFocus;

            if (IsExiting)
            {
                ScreenState = EScreenState.TransitionOff;
                if (!UpdateTransition(gameTime, TransitionOffTime, 1))
                {
                    ScreenManager.RemoveScreen(this);
                }
            }
            else if (coveredByOtherScreen)
            {
                ScreenState = UpdateTransition(gameTime, TransitionOffTime, 1)
                    ? EScreenState.TransitionOff : EScreenState.Hidden;
            }
            else
            {
                ScreenState = UpdateTransition(gameTime, TransitionOnTime, -1)
                    ? EScreenState.TransitionOn : EScreenState.Active;
            }
        }

        /// <summary>Moves the transition position; false once it has reached its end.</summary>
        private bool UpdateTransition(GameTime gameTime, TimeSpan time, int direction)
        {
            float delta = time <= TimeSpan.Zero ? 1f
                : (float)(gameTime.ElapsedGameTime.TotalMilliseconds / time.TotalMilliseconds);

            TransitionPosition += delta * direction;

            if ((direction < 0 && TransitionPosition <= 0f) || (direction > 0 && TransitionPosition >= 1f))
            {
                TransitionPosition = MathHelper.Clamp(TransitionPosition, 0f, 1f);
                return false;
            }
            return true;
        }

        /// <summary>Handles input; called only for the screen that has the focus.</summary>
        public virtual void HandleInput(CInputState input, GameTime gameTime) { }

        /// <summary>Draws the screen.</summary>
        public virtual void Draw(GameTime gameTime) { }

        /// <summary>
        /// Transitions the screen off and then removes it; with no transition-off time it is removed at once.
        /// </summary>
        public void ExitScreen()
        {
            if (TransitionOffTime <= TimeSpan.Zero)
            {
                ScreenManager.RemoveScreen(this);
            }
            else
            {
                IsExiting = true;
            }
        }

        /// <summary>The colour faded by the transition.</summary>
        protected Color FadeAlphaDuringTransition(Color color)
        {
            return color * TransitionAlpha;
        }

        /// <summary>Opens the marketplace for the player; an event handler for "buy" entries and boxes.</summary>
        protected void PurchaseFullVersion(object sender, CPlayerIndexEventArgs e)
        {
            Guide.ShowMarketplace(e.PlayerIndex);
        }
    }
}
