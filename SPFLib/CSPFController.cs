// Controls. Pad / keyboard (the keyboard is player one):
//   Move (Left/Right/Up/Down): left stick, d-pad, arrow keys or W A S D. Up also jumps.
//   Quick attack: X or J.  Strong attack: A or K.  Special attack: Y or L.
//   Block: hold B or I.  Dodge: B or I with a direction.
//   Menus: select A, Enter or Space; back B, Escape or Backspace; pause Start, Back or Escape.
//   Character select also cycles with the d-pad or the A / D keys.
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;

namespace SPFLib;

/// <summary>What a player can ask for with the controller.</summary>
public enum EControllerAction
{
    /// <summary>Move or point left.</summary>
    Left,
    /// <summary>Move or point right.</summary>
    Right,
    /// <summary>Move or point up; also jumps.</summary>
    Up,
    /// <summary>Move or point down.</summary>
    Down,
    /// <summary>D-pad left (or A key).</summary>
    FacePadLeft,
    /// <summary>D-pad right (or D key).</summary>
    FacePadRight,
    /// <summary>Picks a character.</summary>
    SelectCharacter,
    /// <summary>Drops a character choice.</summary>
    DeselectCharacter,
    /// <summary>Menu up.</summary>
    MenuUp,
    /// <summary>Menu down.</summary>
    MenuDown,
    /// <summary>Menu left.</summary>
    MenuLeft,
    /// <summary>Menu right.</summary>
    MenuRight,
    /// <summary>Confirms a menu.</summary>
    Accept,
    /// <summary>Pauses or backs out.</summary>
    Pause,
    /// <summary>Quick attack.</summary>
    QuickAttack,
    /// <summary>Strong attack.</summary>
    StrongAttack,
    /// <summary>Special attack.</summary>
    SpecialAttack,
    /// <summary>Block (held), dodge with a direction.</summary>
    Block,
    /// <summary>Jump.</summary>
    Jump
}

/// <summary>
/// One player's controller: the set of actions held this frame and last frame.
/// </summary>
public class CSPFController
{
    private const float StickThreshold = 0.5f;

    private PlayerIndex m_PlayerIndex;
    private int m_iCurrent;
    private int m_iLast;
    private bool m_bSampled;

    /// <summary>Makes a controller for the given pad (and the keyboard for PlayerIndex.One).</summary>
    public CSPFController(PlayerIndex index)
    {
        m_PlayerIndex = index;
    }

    /// <summary>
    /// Samples this frame's and last frame's actions from the input state, so a press that
    /// another screen took while this one had no focus is no new press here.
    /// </summary>
    public void Update(CInputState input)
    {
        int i = (int)m_PlayerIndex;
        bool keyboard = m_PlayerIndex == PlayerIndex.One;
        m_iLast = Sample(input.m_LastGamePadStates[i], keyboard ? input.m_LastKeyboardStates[0] : new KeyboardState());
        m_iCurrent = Sample(input.m_CurrentGamePadStates[i], keyboard ? input.m_CurrentKeyboardStates[0] : new KeyboardState());
    }

    private static int Sample(GamePadState pad, KeyboardState keys)
    {
        Vector2 stick = pad.ThumbSticks.Left;

        bool left = stick.X < -StickThreshold || pad.IsButtonDown(Buttons.DPadLeft) || keys.IsKeyDown(Keys.Left) || keys.IsKeyDown(Keys.A);
        bool right = stick.X > StickThreshold || pad.IsButtonDown(Buttons.DPadRight) || keys.IsKeyDown(Keys.Right) || keys.IsKeyDown(Keys.D);
        bool up = stick.Y > StickThreshold || pad.IsButtonDown(Buttons.DPadUp) || keys.IsKeyDown(Keys.Up) || keys.IsKeyDown(Keys.W);
        bool down = stick.Y < -StickThreshold || pad.IsButtonDown(Buttons.DPadDown) || keys.IsKeyDown(Keys.Down) || keys.IsKeyDown(Keys.S);
        bool select = pad.IsButtonDown(Buttons.A) || keys.IsKeyDown(Keys.Enter) || keys.IsKeyDown(Keys.Space);
        bool back = pad.IsButtonDown(Buttons.B) || keys.IsKeyDown(Keys.Escape) || keys.IsKeyDown(Keys.Back);

        int bits = 0;
        Set(ref bits, EControllerAction.Left, left);
        Set(ref bits, EControllerAction.Right, right);
        Set(ref bits, EControllerAction.Up, up);
        Set(ref bits, EControllerAction.Down, down);
        Set(ref bits, EControllerAction.FacePadLeft, pad.IsButtonDown(Buttons.DPadLeft) || keys.IsKeyDown(Keys.A));
        Set(ref bits, EControllerAction.FacePadRight, pad.IsButtonDown(Buttons.DPadRight) || keys.IsKeyDown(Keys.D));
        Set(ref bits, EControllerAction.SelectCharacter, select);
        Set(ref bits, EControllerAction.DeselectCharacter, back);
        Set(ref bits, EControllerAction.MenuUp, up);
        Set(ref bits, EControllerAction.MenuDown, down);
        Set(ref bits, EControllerAction.MenuLeft, left);
        Set(ref bits, EControllerAction.MenuRight, right);
        Set(ref bits, EControllerAction.Accept, select);
        Set(ref bits, EControllerAction.Pause, pad.IsButtonDown(Buttons.Start) || pad.IsButtonDown(Buttons.Back) || keys.IsKeyDown(Keys.Escape));
        Set(ref bits, EControllerAction.QuickAttack, pad.IsButtonDown(Buttons.X) || keys.IsKeyDown(Keys.J));
        Set(ref bits, EControllerAction.StrongAttack, pad.IsButtonDown(Buttons.A) || keys.IsKeyDown(Keys.K));
        Set(ref bits, EControllerAction.SpecialAttack, pad.IsButtonDown(Buttons.Y) || keys.IsKeyDown(Keys.L));
        Set(ref bits, EControllerAction.Block, pad.IsButtonDown(Buttons.B) || keys.IsKeyDown(Keys.I));
        Set(ref bits, EControllerAction.Jump, up);
        return bits;
    }

    /// <summary>Keeps last frame's actions and takes the new ones. On the first read the
    /// last ones are the same, so a button still held from an earlier screen is no press.</summary>
    private void Store(int bits)
    {
        m_iLast = m_bSampled ? m_iCurrent : bits;
        m_iCurrent = bits;
        m_bSampled = true;
    }

    private static void Set(ref int bits, EControllerAction action, bool down)
    {
        if (down)
            bits |= 1 << (int)action;
    }

    /// <summary>True if the action is held this frame and was not last frame.</summary>
    public bool CheckButtonPress(EControllerAction action)
    {
        int bit = 1 << (int)action;
        return (m_iCurrent & bit) != 0 && (m_iLast & bit) == 0;
    }

    /// <summary>True if the action is held this frame.</summary>
    public bool IsHeld(EControllerAction action)
    {
        return (m_iCurrent & (1 << (int)action)) != 0;
    }

    /// <summary>Writes the held actions.</summary>
    public void WriteToNetwork(PacketWriter writer)
    {
        writer.Write(m_iCurrent);
    }

    /// <summary>Reads the held actions; the previous ones become last frame's.</summary>
    public void ReadFromNetwork(PacketReader reader)
    {
        Store(reader.ReadInt32());
    }
}
