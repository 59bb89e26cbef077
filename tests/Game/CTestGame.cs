using System;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using MenuLib;
using Pajamorama;
using SPFLib;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests.Game
{
    /// <summary>
    /// Input whose keys and pads are set by the test instead of read from the devices.
    /// </summary>
    class CScriptedInput : CInputState
    {
        public Keys[] m_Keys = new Keys[0];
        public GamePadState[] m_Pads = new GamePadState[MaxInputs];

        public override void Update()
        {
            for (int i = 0; i < MaxInputs; i++)
            {
                m_LastKeyboardStates[i] = m_CurrentKeyboardStates[i];
                m_LastGamePadStates[i] = m_CurrentGamePadStates[i];
                m_CurrentGamePadStates[i] = m_Pads[i];
            }
            m_CurrentKeyboardStates[0] = new KeyboardState(m_Keys);
        }
    }

    /// <summary>
    /// The real game, stepped frame by frame with scripted keyboard input.
    /// </summary>
    class CTestGame : CCakeFightGame
    {
        // Field initialisers run before the game's constructor, which subscribes to invites.
        bool m_bGuideReset = Reset();
        public CScriptedInput Input = new CScriptedInput();
        TimeSpan m_Total;

        static bool Reset()
        {
            Guide.Reset();
            return true;
        }

        public CTestGame()
        {
            RunOneFrame();
            Screens.m_Input = Input;
        }

        public CScreenManager Screens
        {
            get { return Components.OfType<CScreenManager>().First(); }
        }

        public CGameScreen Top
        {
            get { return Screens.GetScreens().Last(); }
        }

        public bool Has<T>()
        {
            return Screens.GetScreens().Any(s => s is T);
        }

        /// <summary>Runs n frames of 1/60 s; draws every tenth.</summary>
        public void Frames(int n)
        {
            TimeSpan step = TimeSpan.FromSeconds(1.0 / 60.0);
            for (int i = 0; i < n; i++)
            {
                m_Total += step;
                GameTime gameTime = new GameTime(m_Total, step);
                Update(gameTime);
                if (i % 10 == 0)
                    Draw(gameTime);
            }
        }

        /// <summary>Runs 40 frames in real time enough for packets to cross the loopback.</summary>
        void Settle()
        {
            for (int i = 0; i < 40; i++)
            {
                Frames(1);
                System.Threading.Thread.Sleep(1);
            }
        }

        /// <summary>Presses and releases keys, then lets the screens settle.</summary>
        public void Press(params Keys[] keys)
        {
            Input.m_Keys = keys;
            Frames(2);
            Input.m_Keys = new Keys[0];
            Settle();
        }

        /// <summary>Presses and releases a button on a scripted pad.</summary>
        public void Pad(CScriptedInput input, PlayerIndex player, Buttons button)
        {
            input.m_Pads[(int)player] = new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, button);
            Frames(2);
            input.m_Pads[(int)player] = new GamePadState();
            Settle();
        }

        /// <summary>A second screen manager in this game, as another machine's screens.</summary>
        public CScreenManager AddScreenManager(CScriptedInput input)
        {
            CScreenManager rManager = new CScreenManager(this);
            Components.Add(rManager);
            rManager.m_Input = input;
            return rManager;
        }

        /// <summary>Leaves every session the game's screen managers hold, so the port is free.</summary>
        protected override void Dispose(bool disposing)
        {
            foreach (NetworkSessionComponent rComponent in Components.OfType<NetworkSessionComponent>().ToList())
                Get<NetworkSession>(rComponent, "m_NetworkSession").Dispose();
            base.Dispose(disposing);
        }

        /// <summary>True when Exit has been asked for.</summary>
        public bool ExitRequested
        {
            get { return (bool)typeof(Microsoft.Xna.Framework.Game).GetField("_shouldExit", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this); }
        }

        /// <summary>A private or protected field or property of a screen.</summary>
        public static T Get<T>(object o, string name, Type type = null)
        {
            type = type ?? o.GetType();
            BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
            FieldInfo field = type.GetField(name, flags);
            return (T)(field != null ? field.GetValue(o) : type.GetProperty(name, flags).GetValue(o));
        }

        /// <summary>Runs frames until the condition holds; false after maxFrames.</summary>
        public bool RunUntil(Func<bool> condition, int maxFrames)
        {
            for (int i = 0; i < maxFrames; i += 10)
            {
                if (condition())
                    return true;
                Frames(10);
                System.Threading.Thread.Sleep(1);
            }
            return condition();
        }
    }
}
