/*
 * Draws a match with one SpriteBatch and a 1x1 white texture stretched into every rectangle and
 * tinted per use. Create must run first to make the batch and pixel; LoadContent then fills a
 * texture cache keyed by asset name. Get falls back to the plain pixel for any asset that is not
 * cached. DrawWorld begins and ends its own batches, while DrawHUD and DrawBanner draw into a
 * batch the caller has already begun. UnloadGraphicsContent disposes the batch and pixel and
 * empties the cache, and Create calls it first.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace SPFLib;

/// <summary>
/// Draws the match: background, platforms, players in their colours, particles and the HUD,
/// through a camera that frames the fighters and shakes.
/// </summary>
public class CRenderer
{
    private GraphicsDevice m_Device;
    private SpriteBatch m_Batch;
    private Texture2D m_Pixel;
    private SpriteFont m_Font;
    /// <summary>
    /// Keyed by the asset name exactly as the data gives it, backslashes included.
    /// </summary>
    private Dictionary<string, Texture2D> m_Textures = new Dictionary<string, Texture2D>();
    /// <summary>
    /// Used only for the camera jiggle.
    /// </summary>
    private Random m_Random = new Random();

    /// <summary>True once there is a device to draw with.</summary>
    internal bool IsReady => m_Batch != null;

    /// <summary>The engine's sprite batch.</summary>
    internal SpriteBatch Batch => m_Batch;

    /// <summary>Makes the sprite batch and the 1x1 white pixel.</summary>
    internal void Create(GraphicsDevice device)
    {
        // Releases any earlier batch, pixel and cache before making new ones.
        UnloadGraphicsContent();
        // With a null device everything stays released, so IsReady stays false.
        if (device == null)
            return;
        m_Device = device;
        m_Batch = new SpriteBatch(device);
        m_Pixel = new Texture2D(device, 1, 1);
        m_Pixel.SetData(new[] { Color.White });
    }

    /// <summary>Loads the board's and the characters' textures and the HUD font.</summary>
    internal void LoadContent(ContentManager content, CBoard board, List<CPlayerQueue> players)
    {
        // Does nothing until Create has stored a device; a null content manager skips the font
        // too.
        if (m_Device == null || content == null)
            return;
        if (board != null)
            Load(content, board.Background);
        foreach (CPlayerQueue q in players)
            Load(content, q.Character.Data.Texture);
        m_Font = content.Load<SpriteFont>("Fonts/MenuFont");
    }

    private void Load(ContentManager content, string asset)
    {
        // Empty names and names already cached are skipped, so a texture shared by several
        // fighters loads once.
        if (string.IsNullOrEmpty(asset) || m_Textures.ContainsKey(asset))
            return;
        // Backslashes become forward slashes for the content path, but the cache key keeps the
        // original spelling.
        m_Textures[asset] = content.Load<Texture2D>(asset.Replace('\\', '/'));
    }

    private Texture2D Get(string asset)
    {
        Texture2D t;
        // A missing or null texture draws as the tinted pixel, so a fighter with no texture still
        // appears as a coloured box.
        if (asset != null && m_Textures.TryGetValue(asset, out t) && t != null)
            return t;
        return m_Pixel;
    }

    /// <summary>Frees the sprite batch and pixel and forgets the loaded textures.</summary>
    public void UnloadGraphicsContent()
    {
        if (m_Batch != null)
            m_Batch.Dispose();
        if (m_Pixel != null)
            m_Pixel.Dispose();
        m_Batch = null;
        m_Pixel = null;
        m_Font = null;
        m_Textures.Clear();
    }

    /// <summary>Draws the background, then the world through the camera.</summary>
    internal void DrawWorld(CBoard board, List<CPlayerQueue> players, List<CParticle> particles, Vector2 center, float width, float shake)
    {
        Viewport vp = m_Device.Viewport;
        if (board != null)
        {
            // The background is stretched over the whole viewport without the camera transform,
            // tinted by the board colour.
            m_Batch.Begin();
            m_Batch.Draw(Get(board.Background), vp.Bounds, board.BackgroundColor);
            m_Batch.End();
        }
        // Zoom fits the camera width to the viewport; width 1920 on a 1280-pixel viewport gives
        // 0.667. Widths below 1 count as 1, which avoids dividing by zero.
        float zoom = vp.Width / Math.Max(1f, width);
        // A fresh random offset of up to shake pixels on each axis is applied every frame, in
        // screen space after scaling.
        Vector2 jiggle = new Vector2((float)m_Random.NextDouble() * 2 - 1, (float)m_Random.NextDouble() * 2 - 1) * shake;
        // Moves the camera centre to the origin, scales it, then moves it to the viewport middle
        // plus the jiggle.
        Matrix camera = Matrix.CreateTranslation(-center.X, -center.Y, 0) * Matrix.CreateScale(zoom) *
            Matrix.CreateTranslation(vp.Width / 2f + jiggle.X, vp.Height / 2f + jiggle.Y, 0);
        m_Batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null, camera);
        if (board != null)
        {
            foreach (CPlatform p in board.Platforms)
            {
                // Position comes from Left and Top, and size from the Start rectangle.
                Rectangle r = new Rectangle((int)p.Left, (int)p.Top, p.Start.Width, p.Start.Height);
                m_Batch.Draw(m_Pixel, r, p.Color);
                // A 4-pixel strip, 40% whiter, marks the standing surface.
                m_Batch.Draw(m_Pixel, new Rectangle(r.X, r.Y, r.Width, 4), Color.Lerp(p.Color, Color.White, 0.4f));
            }
        }
        foreach (CPlayerQueue q in players)
            DrawCharacter(q.Character);
        foreach (CParticle p in particles)
        {
            // Sparks fade and shrink with the life they have left: at half life alpha is 0.5 and
            // size is 75%.
            float a = p.Life / p.MaxLife;
            int s = (int)(p.Size * (0.5f + 0.5f * a));
            m_Batch.Draw(m_Pixel, new Rectangle((int)p.Position.X - s / 2, (int)p.Position.Y - s / 2, s, s), p.Color * a);
        }
        m_Batch.End();
    }

    private void DrawCharacter(CCharacter c)
    {
        if (!c.IsAlive)
            return;
        float alpha = 1f;
        // Dodging fighters are drawn see-through; invulnerable ones blink, half transparent when
        // (int)(Invulnerable*10) is even, so the blink toggles every tenth of a second.
        if (c.State == ECharacterState.Dodge)
            alpha = 0.4f;
        else if (c.Invulnerable > 0 && (int)(c.Invulnerable * 10) % 2 == 0)
            alpha = 0.5f;
        Color body = c.MyColor;
        // In hitstun the body flashes toward white, toggling every 0.05 s.
        if (c.State == ECharacterState.Hitstun && (int)(c.StateTime * 20) % 2 == 0)
            body = Color.Lerp(body, Color.White, 0.6f);
        Rectangle r = c.Bounds;
        // A 2-pixel black outline drawn behind the body.
        m_Batch.Draw(m_Pixel, new Rectangle(r.X - 2, r.Y - 2, r.Width + 4, r.Height + 4), Color.Black * alpha);
        m_Batch.Draw(Get(c.Data.Texture), r, body * alpha);
        // The 8x8 eye sits a third of the width in from the side the fighter faces.
        int eyeX = c.FacingRight ? r.Right - r.Width / 3 : r.Left + r.Width / 3 - 8;
        m_Batch.Draw(m_Pixel, new Rectangle(eyeX, r.Y + r.Height / 5, 8, 8), Color.Black * alpha);
        if (c.State == ECharacterState.Block)
            m_Batch.Draw(m_Pixel, new Rectangle(r.X - 10, r.Y - 10, r.Width + 20, r.Height + 20), Color.LightBlue * 0.4f);
        // Active hitboxes are drawn as translucent white rectangles.
        if (c.HitboxActive)
            m_Batch.Draw(m_Pixel, c.Hitbox, Color.White * 0.6f);
    }

    /// <summary>Draws name, damage and stocks of each player along the bottom of the screen.</summary>
    internal void DrawHUD(List<CPlayerQueue> players)
    {
        Viewport vp = m_Device.Viewport;
        CFontHelper text = new CFontHelper(m_Font);
        for (int i = 0; i < players.Count; i++)
        {
            CPlayerQueue q = players[i];
            CCharacter c = q.Character;
            // Panels are spread evenly; with two players they sit at 1/3 and 2/3 of the width.
            float x = vp.Width * (i + 1) / (players.Count + 1f);
            float y = vp.Height - 110;
            m_Batch.Draw(m_Pixel, new Rectangle((int)x - 90, (int)y, 180, 100), Color.Black * 0.5f);
            m_Batch.Draw(m_Pixel, new Rectangle((int)x - 90, (int)y, 180, 6), c.MyColor);
            text.Write(q.DisplayName, new Vector2(x, y + 8), Justify.Center, 0.5f, Color.White, m_Batch);
            // The damage text blends from white to red and is full red at 150%.
            Color damage = c.State == ECharacterState.Out ? Color.Gray : Color.Lerp(Color.White, Color.Red, Math.Min(1f, c.Damage / 150f));
            text.Write(c.State == ECharacterState.Out ? "OUT" : c.Damage + "%", new Vector2(x, y + 34), Justify.Center, 0.9f, damage, m_Batch);
            for (int s = 0; s < c.Stocks; s++)
                m_Batch.Draw(m_Pixel, new Rectangle((int)x - c.Stocks * 10 + s * 20 + 3, (int)y + 82, 14, 14), c.MyColor);
        }
    }

    /// <summary>Draws a line of text in the middle of the screen.</summary>
    internal void DrawBanner(string message)
    {
        Viewport vp = m_Device.Viewport;
        CFontHelper text = new CFontHelper(m_Font);
        Vector2 at = new Vector2(vp.Width / 2f, vp.Height / 3f);
        // The black copy, offset by 3 pixels, acts as a drop shadow behind the gold text.
        text.Write(message, at + new Vector2(3, 3), Justify.Center, 1.5f, Color.Black, m_Batch);
        text.Write(message, at, Justify.Center, 1.5f, Color.Gold, m_Batch);
    }
}
