using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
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
        public CScriptedInput Input = new CScriptedInput();
        TimeSpan m_Total;

        public CTestGame()
        {
            Guide.Reset();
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

        /// <summary>Presses and releases keys, then lets the screens settle.</summary>
        public void Press(params Keys[] keys)
        {
            Input.m_Keys = keys;
            Frames(2);
            Input.m_Keys = new Keys[0];
            Frames(40);
        }

        /// <summary>Runs frames until the condition holds; false after maxFrames.</summary>
        public bool RunUntil(Func<bool> condition, int maxFrames)
        {
            for (int i = 0; i < maxFrames; i += 10)
            {
                if (condition())
                    return true;
                Frames(10);
            }
            return condition();
        }
    }
}
