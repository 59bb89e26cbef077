using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace SPFLib;

/// <summary>
/// Keeps the current and previous keyboard and gamepad state of the four players.
/// The keyboard belongs to PlayerIndex.One.
/// </summary>
public class CInputState
{
    /// <summary>Number of players.</summary>
    public const int MaxInputs = 4;

    /// <summary>Keyboard state this frame, by player.</summary>
    public KeyboardState[] m_CurrentKeyboardStates = new KeyboardState[MaxInputs];

    /// <summary>Keyboard state last frame, by player.</summary>
    public KeyboardState[] m_LastKeyboardStates = new KeyboardState[MaxInputs];

    /// <summary>Gamepad state this frame, by player.</summary>
    public GamePadState[] m_CurrentGamePadStates = new GamePadState[MaxInputs];

    /// <summary>Gamepad state last frame, by player.</summary>
    public GamePadState[] m_LastGamePadStates = new GamePadState[MaxInputs];

    /// <summary>Whether each gamepad has been connected at some point.</summary>
    public bool[] m_bGamePadWasConnected = new bool[MaxInputs];

    /// <summary>Copies current to last and reads the devices.</summary>
    public virtual void Update()
    {
        for (int i = 0; i < MaxInputs; i++)
        {
            m_LastKeyboardStates[i] = m_CurrentKeyboardStates[i];
            m_LastGamePadStates[i] = m_CurrentGamePadStates[i];
            m_CurrentKeyboardStates[i] = i == 0 ? ReadKeyboard() : new KeyboardState();
            m_CurrentGamePadStates[i] = ReadGamePad(i);
            if (m_CurrentGamePadStates[i].IsConnected)
                m_bGamePadWasConnected[i] = true;
        }
    }

    private static KeyboardState ReadKeyboard()
    {
        return Keyboard.GetState();
    }

    private static GamePadState ReadGamePad(int i)
    {
        return GamePad.GetState((PlayerIndex)i);
    }

    /// <summary>True if the key went down this frame, for the given player or any (null).</summary>
    public bool IsNewKeyPress(Keys key, PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
    {
        return IsNew(controllingPlayer, out playerIndex,
            i => m_CurrentKeyboardStates[i].IsKeyDown(key) && m_LastKeyboardStates[i].IsKeyUp(key));
    }

    /// <summary>True if the button went down this frame, for the given player or any (null).</summary>
    public bool IsNewButtonPress(Buttons button, PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
    {
        return IsNew(controllingPlayer, out playerIndex,
            i => m_CurrentGamePadStates[i].IsButtonDown(button) && m_LastGamePadStates[i].IsButtonUp(button));
    }

    private static bool IsNew(PlayerIndex? controllingPlayer, out PlayerIndex playerIndex, Func<int, bool> pressed)
    {
        for (int i = 0; i < MaxInputs; i++)
        {
            playerIndex = (PlayerIndex)i;
            if ((controllingPlayer == null || controllingPlayer == playerIndex) && pressed(i))
                return true;
        }
        playerIndex = controllingPlayer ?? PlayerIndex.One;
        return false;
    }

    /// <summary>Space, Enter, pad A or pad Start.</summary>
    public bool IsMenuSelect(PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
    {
        return IsNewKeyPress(Keys.Space, controllingPlayer, out playerIndex) ||
            IsNewKeyPress(Keys.Enter, controllingPlayer, out playerIndex) ||
            IsNewButtonPress(Buttons.A, controllingPlayer, out playerIndex) ||
            IsNewButtonPress(Buttons.Start, controllingPlayer, out playerIndex);
    }

    /// <summary>Escape, pad B or pad Back.</summary>
    public bool IsMenuCancel(PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
    {
        return IsNewKeyPress(Keys.Escape, controllingPlayer, out playerIndex) ||
            IsNewButtonPress(Buttons.B, controllingPlayer, out playerIndex) ||
            IsNewButtonPress(Buttons.Back, controllingPlayer, out playerIndex);
    }

    /// <summary>Up key, dpad up or left stick up.</summary>
    public bool IsMenuUp(PlayerIndex? controllingPlayer)
    {
        PlayerIndex playerIndex;
        return IsNewKeyPress(Keys.Up, controllingPlayer, out playerIndex) ||
            IsNewButtonPress(Buttons.DPadUp, controllingPlayer, out playerIndex) ||
            IsNewButtonPress(Buttons.LeftThumbstickUp, controllingPlayer, out playerIndex);
    }

    /// <summary>Down key, dpad down or left stick down.</summary>
    public bool IsMenuDown(PlayerIndex? controllingPlayer)
    {
        PlayerIndex playerIndex;
        return IsNewKeyPress(Keys.Down, controllingPlayer, out playerIndex) ||
            IsNewButtonPress(Buttons.DPadDown, controllingPlayer, out playerIndex) ||
            IsNewButtonPress(Buttons.LeftThumbstickDown, controllingPlayer, out playerIndex);
    }

    /// <summary>Escape, pad Back or pad Start.</summary>
    public bool IsPauseGame(PlayerIndex? controllingPlayer)
    {
        PlayerIndex playerIndex;
        return IsNewKeyPress(Keys.Escape, controllingPlayer, out playerIndex) ||
            IsNewButtonPress(Buttons.Back, controllingPlayer, out playerIndex) ||
            IsNewButtonPress(Buttons.Start, controllingPlayer, out playerIndex);
    }
}
