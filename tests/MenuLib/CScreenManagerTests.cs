/*
 * Tests CScreenManager against one real Game shared through CGameFixture, with input fed from
 * CScriptInput instead of real devices. Frame sets the keys for one update and moves the clock
 * forward by 0.1 seconds. Press follows each key frame with an empty frame, so the next press of
 * the same key starts from released. TScreen records the flags the manager passes it and counts
 * its input calls, and TMenu logs selections and cancels by player. With these the tests check
 * covering, focus, input routing, exit transitions, menu wrap-around, message box answers, the
 * loading screen hand-off and drawing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using MenuLib;
using SPFLib;
using Xunit;

namespace MenuLibTests
{
    /// <summary>One real Game (window under Xvfb) shared by the tests of the class.</summary>
    public class CGameFixture : IDisposable
    {
        /// <summary>
        /// Created as a field initializer, before the constructor attaches the
        /// GraphicsDeviceManager to it.
        /// </summary>
        public Game Game = new Game();
        public GraphicsDeviceManager Graphics;

        public CGameFixture()
        {
            Graphics = new GraphicsDeviceManager(Game);
            Game.Content.RootDirectory = "Content";
        }

        public void Dispose() { Game.Dispose(); }
    }

    /// <summary>Input that replays the keys (player one) and pad buttons (player two) set before each frame.</summary>
    class CScriptInput : CInputState
    {
        /// <summary>
        /// Keys that player one holds during the next update. Update consumes them and clears them,
        /// so each Frame call sets the input for a single frame only.
        /// </summary>
        public Keys[] Keys = new Keys[0];
        public Buttons Pad2;

        public override void Update()
        {
            // The current states are copied into the last states first, so a key set on two frames
            // in a row reads as held rather than as newly pressed.
            for (int i = 0; i < MaxInputs; i++)
            {
                m_LastKeyboardStates[i] = m_CurrentKeyboardStates[i];
                m_LastGamePadStates[i] = m_CurrentGamePadStates[i];
            }
            // Only the slot-0 keyboard and the slot-1 gamepad are rewritten; every other slot
            // keeps its previous state.
            m_CurrentKeyboardStates[0] = new KeyboardState(Keys);
            m_CurrentGamePadStates[1] = new GamePadState(new GamePadThumbSticks(), new GamePadTriggers(),
                new GamePadButtons(Pad2), new GamePadDPad());
            // Clearing after use means that a frame with no keys set reads as everything released.
            Keys = new Keys[0];
            Pad2 = 0;
        }
    }

    class TScreen : CGameScreen
    {
        public int Inputs;
        public bool Covered, OtherFocus;

        /// <summary>
        /// The popup flag sets IsPopup, so the screen does not cover the screens below it. offTime
        /// is the transition-off time in seconds, and 0 makes an exit immediate.
        /// </summary>
        public TScreen(bool popup, double offTime)
        {
            IsPopup = popup;
            TransitionOffTime = TimeSpan.FromSeconds(offTime);
        }

        /// <summary>
        /// The flags are stored before the call to base, so a test can read what the manager passed
        /// in the latest frame.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            OtherFocus = otherScreenHasFocus;
            Covered = coveredByOtherScreen;
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        /// <summary>
        /// Counts calls instead of reading the input, so a test can see which screens were given
        /// input.
        /// </summary>
        public override void HandleInput(CInputState input, GameTime gameTime) { Inputs++; }
    }

    class TMenu : CMenuScreen
    {
        public List<string> Log = new List<string>();

        public TMenu() : base("Test")
        {
            foreach (string text in new[] { "a", "b", "c" })
            {
                CMenuEntry entry = new CMenuEntry(text);
                // Each entry logs its text followed by the selecting player; for example, "c"
                // selected by player one logs "cOne".
                entry.Selected += (s, e) => Log.Add(text + e.PlayerIndex);
                MenuEntries.Add(entry);
            }
        }

        public int Selected { get { return m_iSelectedEntry; } }

        /// <summary>
        /// Replaces the base cancel with a log entry such as "cancelOne".
        /// </summary>
        protected override void OnCancel(PlayerIndex playerIndex) { Log.Add("cancel" + playerIndex); }
    }

    public class CScreenManagerTests : IClassFixture<CGameFixture>
    {
        CGameFixture m_Fixture;
        CScreenManager m_Manager;
        CScriptInput m_Input = new CScriptInput();
        double m_fTime;

        public CScreenManagerTests(CGameFixture fixture)
        {
            m_Fixture = fixture;
            // Each test instance gets a new manager on the shared game, with the manager's input
            // replaced by the script.
            m_Manager = new CScreenManager(fixture.Game);
            m_Manager.m_Input = m_Input;
        }

        void Frame(params Keys[] keys)
        {
            m_Input.Keys = keys;
            // Game time advances 0.1 seconds per frame, so a 0.25-second transition takes three
            // updates to finish.
            m_fTime += 0.1;
            m_Manager.Update(new GameTime(TimeSpan.FromSeconds(m_fTime), TimeSpan.FromSeconds(0.1)));
        }

        void Press(Keys key)
        {
            Frame(key);
            Frame();
        }

        CGameScreen[] Screens { get { return m_Manager.GetScreens(); } }

        [Fact]
        public void PopupDoesNotCoverAndOnlyTopGetsInput()
        {
            TScreen bottom = new TScreen(false, 0), popup = new TScreen(true, 0);
            m_Manager.AddScreen(bottom, null);
            m_Manager.AddScreen(popup, null);
            // After one frame, the popup leaves the screen below it uncovered and Active but
            // without focus, and only the popup handles input.
            Frame();
            Assert.False(bottom.Covered);
            Assert.True(bottom.OtherFocus);
            Assert.Equal(EScreenState.Active, bottom.ScreenState);
            Assert.Equal(1, popup.Inputs);
            Assert.Equal(0, bottom.Inputs);

            TScreen top = new TScreen(false, 0);
            m_Manager.AddScreen(top, null);
            // A non-popup added on top covers both lower screens and hides the bottom one. The
            // popup keeps its input count of 1, because input now goes only to the new top screen.
            Frame();
            Assert.True(popup.Covered);
            Assert.True(bottom.Covered);
            Assert.Equal(EScreenState.Hidden, bottom.ScreenState);
            Assert.Equal(1, top.Inputs);
            Assert.Equal(1, popup.Inputs);
        }

        [Fact]
        public void ExitedScreenIsRemovedAfterItsTransition()
        {
            TScreen slow = new TScreen(true, 0.25), quick = new TScreen(false, 0);
            m_Manager.AddScreen(quick, null);
            m_Manager.AddScreen(slow, null);
            Frame();
            // With a zero transition time, the screen is removed at once, without waiting for a
            // frame.
            quick.ExitScreen();
            Assert.DoesNotContain(quick, Screens);
            slow.ExitScreen();
            // With 0.25 seconds to run, two frames (0.2 s) leave slow in TransitionOff and still
            // on the stack; the third frame finishes the transition and removes it.
            Frame();
            Frame();
            Assert.Equal(EScreenState.TransitionOff, slow.ScreenState);
            Assert.Contains(slow, Screens);
            Frame();
            Assert.Empty(Screens);
        }

        [Fact]
        public void MenuNavigatesSelectsAndCancels()
        {
            TMenu menu = new TMenu();
            m_Manager.AddScreen(menu, PlayerIndex.One);
            // The menu has three entries: two Downs reach index 2, a third Down wraps to 0, and Up
            // wraps back to 2.
            Press(Keys.Down);
            Press(Keys.Down);
            Assert.Equal(2, menu.Selected);
            Press(Keys.Down);
            Assert.Equal(0, menu.Selected);
            Press(Keys.Up);
            Assert.Equal(2, menu.Selected);
            // Enter selects "c" and Escape cancels. Player two's A press is not logged, because
            // this menu is controlled by player one.
            Press(Keys.Enter);
            Press(Keys.Escape);
            m_Input.Pad2 = Buttons.A;
            Frame();
            Assert.Equal(new[] { "cOne", "cancelOne" }, menu.Log);

            TMenu anyone = new TMenu();
            // With a null controlling player, the menu accepts input from anyone. After one empty
            // frame, player two's A selects entry "a" and logs "aTwo".
            m_Manager.AddScreen(anyone, null);
            Frame();
            m_Input.Pad2 = Buttons.A;
            Frame();
            Assert.Equal(new[] { "aTwo" }, anyone.Log);
        }

        [Theory]
        [InlineData(Keys.Enter, "accepted")]
        [InlineData(Keys.Escape, "cancelled")]
        public void MessageBoxAnswersAndExits(Keys key, string expected)
        {
            CMessageBoxScreen box = new CMessageBoxScreen("Sure?");
            List<string> log = new List<string>();
            box.Accepted += (s, e) => log.Add("accepted" + e.PlayerIndex);
            box.Cancelled += (s, e) => log.Add("cancelled" + e.PlayerIndex);
            // A plain screen sits under the box, and it is the only screen left once the box
            // finishes exiting.
            m_Manager.AddScreen(new TScreen(false, 0), null);
            m_Manager.AddScreen(box, PlayerIndex.One);
            // An empty frame comes before the key, so the key arrives as a press after a released
            // frame.
            Frame();
            Frame(key);
            Assert.Equal(new[] { expected + "One" }, log);
            Assert.True(box.IsExiting);
            // Two more frames finish the box's exit transition.
            Frame();
            Frame();
            Assert.Single(Screens);
        }

        [Fact]
        public void LoadingScreenReplacesScreensOnceTheyAreGone()
        {
            m_Manager.AddScreen(new TScreen(false, 0.25), null);
            m_Manager.AddScreen(new TScreen(true, 0.25), null);
            Frame();
            TScreen first = new TScreen(false, 0), second = new TScreen(false, 0);
            // The old screens have 0.25-second exits. Load is called with its flag set to true and
            // with player two as the controlling player.
            CLoadingScreen.Load(m_Manager, true, PlayerIndex.Two, first, second);
            // For three frames (0.3 s) the old screens finish their exits and first is still not
            // added. After that, only the loading screen remains.
            for (int i = 0; i < 3; i++)
            {
                Frame();
                Assert.DoesNotContain(first, Screens);
            }
            Assert.IsType<CLoadingScreen>(Assert.Single(Screens));
            // Two more frames let the loading screen add first and second in the order they were
            // passed, with player two as their controlling player.
            Frame();
            Frame();
            Assert.Equal(new CGameScreen[] { first, second }, Screens);
            Assert.Equal(PlayerIndex.Two, second.ControllingPlayer);
        }

        [Fact]
        public void DrawsMenuAndMessageBox()
        {
            // Drawing needs the compiled menu font. Without that file the test returns early and
            // passes.
            if (!File.Exists(Path.Combine(AppContext.BaseDirectory, "Content", "Fonts", "MenuFont.xnb")))
            {
                return;
            }
            // The manager is added as a game component for RunOneFrame, then removed so that later
            // tests sharing the game do not run it.
            m_Fixture.Game.Components.Add(m_Manager);
            m_Manager.AddScreen(new TMenu(), null);
            m_Manager.AddScreen(new NetworkErrorScreen(new Exception()), null);
            m_Fixture.Game.RunOneFrame();
            m_Manager.Draw(new GameTime(TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(0.1)));
            m_Fixture.Game.Components.Remove(m_Manager);
            Assert.NotNull(m_Manager.Font);
        }
    }
}
