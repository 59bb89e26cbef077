using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SPFLib;

/// <summary>Horizontal text alignment.</summary>
public enum Justify
{
    /// <summary>Text starts at the position.</summary>
    Left,
    /// <summary>Text is centred on the position.</summary>
    Center,
    /// <summary>Text ends at the position.</summary>
    Right
}

/// <summary>Draws aligned text with a sprite font.</summary>
public class CFontHelper
{
    private SpriteFont m_Font;

    /// <summary>Makes a helper for the given font.</summary>
    public CFontHelper(SpriteFont font)
    {
        m_Font = font;
    }

    /// <summary>Draws the text aligned at the position and returns its scaled size.</summary>
    public Vector2 Write(string text, Vector2 position, Justify justify, float scale, Color color, SpriteBatch spriteBatch)
    {
        if (m_Font == null || string.IsNullOrEmpty(text))
            return Vector2.Zero;
        Vector2 size = m_Font.MeasureString(text) * scale;
        Vector2 pos = position;
        if (justify == Justify.Center)
            pos.X -= size.X / 2f;
        else if (justify == Justify.Right)
            pos.X -= size.X;
        spriteBatch.DrawString(m_Font, text, pos, color, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
        return size;
    }
}
