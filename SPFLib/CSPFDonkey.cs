/*
 * Runs a stock-based platform fighting match. Players come from LoadHumanPlayer or LoadAiPlayer
 * and the board from LoadBoard. LoadContent makes the renderer's device objects,
 * LoadGraphicsContent loads textures through the board's content manager, and Start then places
 * everyone. Each Update moves board and characters, resolves hits and blast-zone KOs, then updates
 * scores, particles, camera and shake, and checks for a winner; after game over, hits and KOs stop
 * but movement goes on. Render draws the world through the smoothed camera, then the HUD and
 * banner in screen space, and game-over state and camera can be sent to and read from the network.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;

namespace SPFLib;

/// <summary>A spark of a particle effect.</summary>
internal class CParticle
{
    public Vector2 Position;
    public Vector2 Velocity;
    public Color Color;
    /// <summary>
    /// Seconds left; Life/MaxLife is the fade fraction the renderer uses.
    /// </summary>
    public float Life;
    public float MaxLife;
    public float Size;
}

/// <summary>
/// The fighting engine: loads players and a board, runs movement, hits, knockback, blocking,
/// dodging, stocks and the winner, and draws the match through its Renderer.
/// </summary>
public class CSPFDonkey
{
    private const int StartStocks = 3;
    /// <summary>
    /// Effects stop adding sparks once 400 are alive.
    /// </summary>
    private const int MaxParticles = 400;

    /// <summary>The game.</summary>
    protected Game m_Game;

    private List<CPlayerQueue> m_Players = new List<CPlayerQueue>();
    private CBoard m_Board;
    private ContentManager m_BoardContent;
    private CRenderer m_Renderer = new CRenderer();
    private List<CParticle> m_Particles = new List<CParticle>();
    private Random m_Random = new Random();
    /// <summary>
    /// The camera starts here and is snapped to the fighters by Start.
    /// </summary>
    private Vector2 m_CameraCenter = new Vector2(640, 360);
    private float m_fCameraWidth = 1280;
    /// <summary>
    /// Shake in pixels, capped at 30 and decaying every frame.
    /// </summary>
    private float m_fShake;
    /// <summary>
    /// Once set, hits and blast-zone checks stop and the banner is drawn.
    /// </summary>
    private bool m_bGameOver;
    private bool m_bDraw;
    /// <summary>
    /// What Update returns; only Start clears it.
    /// </summary>
    private bool m_bWinnerFound;
    private string m_strWinner = "";

    /// <summary>Makes an empty engine.</summary>
    public CSPFDonkey(Game game)
    {
        m_Game = game;
    }

    /// <summary>Every player, in load order.</summary>
    public List<CPlayerQueue> Players => m_Players;

    /// <summary>The board.</summary>
    public CBoard LevelObjects => m_Board;

    /// <summary>Draws the match; owns the engine's graphics.</summary>
    public CRenderer Renderer => m_Renderer;

    /// <summary>The board's music asset, or "".</summary>
    public string Music => m_Board != null ? m_Board.Music : "";

    /// <summary>Name of the winner once the match is over ("" for a draw).</summary>
    public string WinnerName => m_strWinner;

    /// <summary>Keeps the device and makes the engine's own graphics. Nothing is kept from the
    /// content manager, which the caller unloads.</summary>
    public void LoadContent(ContentManager content, GraphicsDevice device, object unused)
    {
        // Only the device is used; the content manager and the last argument are ignored.
        m_Renderer.Create(device);
    }

    /// <summary>Loads a human-controlled player from a character file.</summary>
    public CPlayerQueue LoadHumanPlayer(ContentManager content, Color color, string characterFile, PlayerIndex index, string playerName)
    {
        return AddPlayer(content, color, characterFile, EObjectType.Human, index, 0, playerName);
    }

    /// <summary>Loads an AI player (level 1..9) from a character file.</summary>
    public CPlayerQueue LoadAiPlayer(ContentManager content, Color color, string characterFile, int difficulty, string playerName)
    {
        return AddPlayer(content, color, characterFile, EObjectType.AI, PlayerIndex.One, difficulty, playerName);
    }

    private CPlayerQueue AddPlayer(ContentManager content, Color color, string file, EObjectType type, PlayerIndex index, int difficulty, string name)
    {
        CCharacter c = new CCharacter(CCharacterData.Load(content, file), type, color);
        c.Stocks = StartStocks;
        // Player numbers start at 1, in load order.
        CPlayerQueue q = new CPlayerQueue(this, m_Players.Count + 1, name, c, index, difficulty);
        m_Players.Add(q);
        return q;
    }

    /// <summary>Loads the board file; its content manager is kept for LoadGraphicsContent.</summary>
    public void LoadBoard(ContentManager content, string boardFile)
    {
        m_Board = CBoard.Load(content, boardFile);
        // Kept so LoadGraphicsContent loads from the same manager.
        m_BoardContent = content;
    }

    /// <summary>Loads the textures the data names and the HUD font.</summary>
    public void LoadGraphicsContent()
    {
        // Needs LoadBoard first; without it the content manager is null and nothing, not even the
        // font, is loaded.
        m_Renderer.LoadContent(m_BoardContent, m_Board, m_Players);
    }

    /// <summary>Puts every player at a spawn point with full stocks.</summary>
    public void Start()
    {
        m_bGameOver = m_bDraw = m_bWinnerFound = false;
        m_strWinner = "";
        m_Particles.Clear();
        for (int i = 0; i < m_Players.Count; i++)
        {
            CCharacter c = m_Players[i].Character;
            // Player i takes spawn i, wrapping when players outnumber spawns. Without a board,
            // players line up 200 apart from x = 300.
            Vector2 spawn = m_Board != null ? m_Board.Spawns[i % m_Board.Spawns.Count] : new Vector2(300 + 200 * i, 400);
            c.Spawn(spawn, 0);
            c.Stocks = StartStocks;
            // Each fighter faces the board centre, and always faces right without a board.
            c.FacingRight = m_Board == null || spawn.X < m_Board.CenterX;
            c.Command.Clear();
        }
        // Snapping places the camera at once instead of easing from its old view.
        UpdateCamera(0, true);
    }

    /// <summary>Feeds every human player's input queue from the input state.</summary>
    public void UpdateInput(CInputState input)
    {
        foreach (CPlayerQueue q in m_Players)
        {
            // AI players are skipped here; their commands are filled elsewhere.
            if (q.Character.Type == EObjectType.Human)
                q.InputQueue.Update(input, q.Character);
        }
    }

    /// <summary>Runs one frame of the match. True once somebody has won.</summary>
    public bool Update(GameTime gameTime)
    {
        // Frame time is clamped to 0..0.05 s, so a long stall advances the match by at most 50 ms.
        float dt = MathHelper.Clamp((float)gameTime.ElapsedGameTime.TotalSeconds, 0f, 0.05f);
        if (m_Board != null)
            m_Board.Update(dt);
        foreach (CPlayerQueue q in m_Players)
        {
            q.Character.Update(dt, m_Board, this);
            // Clearing right after each character's update makes every command last exactly one
            // frame.
            q.Character.Command.Clear();
        }
        if (!m_bGameOver)
        {
            ResolveHits();
            CheckBlastZone();
        }
        foreach (CPlayerQueue q in m_Players)
            q.UpdateScore(dt);
        UpdateParticles(dt);
        UpdateCamera(dt, false);
        // Shake decays exponentially, losing about 10% per 1/60 s frame (e^-0.1 ≈ 0.905).
        m_fShake *= (float)Math.Exp(-6 * dt);
        if (!m_bGameOver && CheckForWinner())
        {
            m_bGameOver = true;
            m_bWinnerFound = true;
        }
        return m_bWinnerFound;
    }

    /// <summary>
    /// Tests every active hitbox against every other living fighter's bounds. A hit is blocked,
    /// ignored for invulnerable targets, or applied through Hit.
    /// </summary>
    private void ResolveHits()
    {
        foreach (CPlayerQueue a in m_Players)
        {
            CCharacter ca = a.Character;
            if (!ca.IsAlive || !ca.HitboxActive)
                continue;
            Rectangle hitbox = ca.Hitbox;
            foreach (CPlayerQueue t in m_Players)
            {
                CCharacter ct = t.Character;
                // Each swing records its targets in m_HitTargets, so one swing touches each target
                // once. The record is made before the invulnerability test, so a target
                // invulnerable at contact is skipped for the rest of that swing.
                if (t == a || !ct.IsAlive || ca.m_HitTargets.Contains(ct) || !hitbox.Intersects(ct.Bounds))
                    continue;
                ca.m_HitTargets.Add(ct);
                Rectangle overlap = Rectangle.Intersect(hitbox, ct.Bounds);
                Vector2 point = new Vector2(overlap.Center.X, overlap.Center.Y);
                if (ct.IsInvulnerable)
                    continue;
                if (ct.State == ECharacterState.Block)
                {
                    // A blocked hit deals no damage; it pushes the blocker at 250 in the
                    // attacker's facing direction.
                    ct.Velocity.X = ca.Facing * 250f;
                    PlayParticleEffect(EDefaultParticleEffects.Block, new Vector2(ca.Facing * 100f, 0), point, Color.LightBlue);
                    PlaySound("block");
                    continue;
                }
                Hit(ca, ct, point);
            }
        }
    }

    private void Hit(CCharacter attacker, CCharacter target, Vector2 point)
    {
        CMove m = attacker.Move;
        // Damage is capped at 999.
        target.Damage = Math.Min(999, target.Damage + m.Damage);
        // Knockback uses the damage after this hit and is divided by weight. For example, base
        // 200, growth 3, damage 50 and weight 100 give 201.5.
        float knockback = m.KnockbackBase + m.KnockbackGrowth * target.Damage / target.Data.Weight;
        float angle = MathHelper.ToRadians(m.Angle);
        // The angle is in degrees from horizontal and mirrored by the attacker's facing; Y is
        // negated so positive angles launch upward. For example, 45° at 400 facing right gives
        // about (283, -283).
        Vector2 velocity = new Vector2((float)Math.Cos(angle) * attacker.Facing, -(float)Math.Sin(angle)) * knockback;
        // TakeHit's second argument is 0.1 plus 0.0004 per knockback unit, which is 0.26 for a
        // knockback of 400.
        target.TakeHit(velocity, 0.1f + knockback * 0.0004f);
        // The target turns to face the attacker.
        target.FacingRight = attacker.Facing < 0;
        PlayParticleEffect(EDefaultParticleEffects.Hit, velocity * 0.25f, point, attacker.MyColor);
        // Shake grows with knockback; 400 adds 1.6 pixels.
        AddCameraShake(knockback / 250f);
        PlaySound(m.Kind == EAttackKind.Quick ? "hit_quick" : m.Kind == EAttackKind.Strong ? "hit_strong" : "hit_special");
    }

    private void CheckBlastZone()
    {
        if (m_Board == null)
            return;
        foreach (CPlayerQueue q in m_Players)
        {
            CCharacter c = q.Character;
            // The tested point is half the character height above Position, at the middle of the
            // body.
            Point middle = new Point((int)c.Position.X, (int)(c.Position.Y - c.Data.Height / 2));
            if (c.IsAlive && !m_Board.BlastZone.Contains(middle))
            {
                Rectangle z = m_Board.BlastZone;
                // The KO effect starts at the exit point clamped to the zone edge and throws
                // sparks toward the zone centre.
                Vector2 at = new Vector2(MathHelper.Clamp(middle.X, z.Left, z.Right), MathHelper.Clamp(middle.Y, z.Top, z.Bottom));
                Vector2 inward = new Vector2(z.Center.X, z.Center.Y) - at;
                inward.Normalize();
                c.SetState(ECharacterState.Dead);
                c.Move = null;
                // Starts the respawn countdown; the respawn below waits for it to reach zero.
                c.RespawnTime = CCharacter.RespawnDelay;
                PlayParticleEffect(EDefaultParticleEffects.Death, inward * 600f, at, c.MyColor);
                AddCameraShake(25f);
                PlaySound("ko");
                // The virtual stock check runs after every KO. When it reports none left, stocks
                // are forced to 0 and the player is Out, a state the respawn branch never revives.
                if (CheckIfPlayerStockOut(q))
                {
                    c.Stocks = 0;
                    c.SetState(ECharacterState.Out);
                }
            }
            else if (c.State == ECharacterState.Dead && c.RespawnTime <= 0)
            {
                // Spawn gets 2 here, where Start passes 0.
                c.Spawn(PickSpawn(c), 2f);
                PlayParticleEffect(EDefaultParticleEffects.Land, Vector2.Zero, c.Position, c.MyColor);
            }
        }
    }

    /// <summary>
    /// Picks the spawn whose nearest living opponent is farthest away. A spawn with no living
    /// opponents scores float.MaxValue, and ties keep the earlier spawn.
    /// </summary>
    private Vector2 PickSpawn(CCharacter who)
    {
        Vector2 best = m_Board.Spawns[0];
        float bestDistance = -1;
        foreach (Vector2 s in m_Board.Spawns)
        {
            float nearest = float.MaxValue;
            foreach (CPlayerQueue q in m_Players)
            {
                if (q.Character != who && q.Character.IsAlive)
                    nearest = Math.Min(nearest, Vector2.Distance(s, q.Character.Position));
            }
            if (nearest > bestDistance)
            {
                bestDistance = nearest;
                best = s;
            }
        }
        return best;
    }

    /// <summary>Called when a player leaves the blast zone: takes a stock, and returns true when
    /// none are left (the player is out).</summary>
    protected virtual bool CheckIfPlayerStockOut(CPlayerQueue rPlayerQueue)
    {
        rPlayerQueue.Character.Stocks--;
        return rPlayerQueue.Character.Stocks <= 0;
    }

    /// <summary>
    /// True when at most one player has stocks left, or a lone fighter has none; records the winner (or a draw).
    /// </summary>
    protected virtual bool CheckForWinner()
    {
        CPlayerQueue last = null;
        int left = 0;
        foreach (CPlayerQueue q in m_Players)
        {
            if (q.Character.State != ECharacterState.Out)
            {
                left++;
                last = q;
            }
        }
        // The match goes on while two or more players are not Out; a one-player match ends only
        // when that player is Out.
        if (left > 1 || (left == 1 && m_Players.Count == 1))
            return false;
        // None left is a draw, and the winner name stays empty.
        m_bDraw = left == 0;
        m_strWinner = last != null ? last.DisplayName : "";
        return true;
    }

    /// <summary>Plays a sound cue.</summary>
    public virtual void PlaySound(string strCueName)
    {
        CAudioManager.PlayCue(strCueName);
    }

    /// <summary>Shakes the camera by the given amount (pixels).</summary>
    public virtual void AddCameraShake(float fShakeAmount)
    {
        // Shakes add up, but the total never exceeds 30.
        m_fShake = Math.Min(30f, m_fShake + fShakeAmount);
    }

    /// <summary>Throws out sparks for an effect.</summary>
    public virtual void PlayParticleEffect(EDefaultParticleEffects eEffect, Vector2 Velocity, Vector2 Position, Color myColor)
    {
        // These defaults serve Hit and every effect the switch does not list, and they keep the
        // caller's colour.
        int count = 10;
        float speed = 300, life = 0.4f, size = 8;
        switch (eEffect)
        {
            // Block and Dodge replace the caller's colour with their own.
            case EDefaultParticleEffects.Block: count = 8; speed = 200; life = 0.3f; myColor = Color.LightBlue; break;
            case EDefaultParticleEffects.Dodge: count = 6; speed = 120; life = 0.3f; myColor = Color.LightGray; break;
            case EDefaultParticleEffects.Death: count = 30; speed = 700; life = 1.0f; size = 12; break;
            case EDefaultParticleEffects.Land: count = 8; speed = 150; life = 0.4f; size = 6; break;
        }
        for (int i = 0; i < count && m_Particles.Count < MaxParticles; i++)
        {
            double a = m_Random.NextDouble() * Math.PI * 2;
            // Each spark gets 40% to 100% of the effect's speed in a random direction, added to
            // the given velocity.
            float s = speed * (0.4f + 0.6f * (float)m_Random.NextDouble());
            CParticle p = new CParticle();
            p.Position = Position;
            p.Velocity = Velocity + new Vector2((float)Math.Cos(a), (float)Math.Sin(a)) * s;
            p.Color = myColor;
            p.Life = p.MaxLife = life;
            p.Size = size;
            m_Particles.Add(p);
        }
    }

    private void UpdateParticles(float dt)
    {
        foreach (CParticle p in m_Particles)
        {
            p.Position += p.Velocity * dt;
            // Drag halves velocity in about 0.35 s; gravity then adds 400 per second downward.
            p.Velocity *= (float)Math.Exp(-2 * dt);
            p.Velocity.Y += 400 * dt;
            p.Life -= dt;
        }
        m_Particles.RemoveAll(p => p.Life <= 0);
    }

    private void UpdateCamera(float dt, bool snap)
    {
        // Bounds of the living fighters, with the top taken at head height.
        float minX = float.MaxValue, maxX = float.MinValue, minY = float.MaxValue, maxY = float.MinValue;
        foreach (CPlayerQueue q in m_Players)
        {
            CCharacter c = q.Character;
            if (c.IsAlive)
            {
                minX = Math.Min(minX, c.Position.X);
                maxX = Math.Max(maxX, c.Position.X);
                minY = Math.Min(minY, c.Position.Y - c.Data.Height);
                maxY = Math.Max(maxY, c.Position.Y);
            }
        }
        // With no living fighter the camera frames the board centre at the first spawn's height,
        // or stays put without a board.
        if (minX > maxX)
        {
            if (m_Board == null)
                return;
            minX = maxX = m_Board.CenterX;
            minY = maxY = m_Board.Spawns[0].Y;
        }
        Vector2 center = new Vector2((minX + maxX) / 2, (minY + maxY) / 2);
        // Width is the largest of 900, the horizontal spread plus 500, and the vertical spread
        // plus 400 stretched to 16:9, capped by the blast-zone width. For example, 600 apart and
        // 200 tall give max(900, 1100, 1066.7) = 1100.
        float width = Math.Max(900f, Math.Max(maxX - minX + 500f, (maxY - minY + 400f) * 16f / 9f));
        if (m_Board != null)
            width = Math.Min(width, m_Board.BlastZone.Width);
        // The camera eases toward its target by 1 - e^(-3dt) per frame, about 5% at 60 fps; snap
        // moves it there at once.
        float k = snap ? 1f : 1f - (float)Math.Exp(-3 * dt);
        m_CameraCenter = Vector2.Lerp(m_CameraCenter, center, k);
        m_fCameraWidth = MathHelper.Lerp(m_fCameraWidth, width, k);
    }

    /// <summary>Draws the board, players, particles, HUD and the winner banner.</summary>
    public void Render()
    {
        if (!m_Renderer.IsReady)
            return;
        m_Renderer.DrawWorld(m_Board, m_Players, m_Particles, m_CameraCenter, m_fCameraWidth, m_fShake);
        // The HUD and banner share this one screen-space batch, since the renderer's HUD and
        // banner methods do not begin their own.
        m_Renderer.Batch.Begin();
        DrawHUD();
        if (m_bGameOver)
            m_Renderer.DrawBanner(m_bDraw ? "Draw!" : m_strWinner + " wins!");
        m_Renderer.Batch.End();
    }

    /// <summary>Draws each player's name, damage and stocks.</summary>
    protected virtual void DrawHUD()
    {
        m_Renderer.DrawHUD(m_Players);
    }

    /// <summary>Writes the engine state: game over, winner and camera.</summary>
    public void WriteToNetwork(PacketWriter writer)
    {
        // Field order must match ReadFromNetwork: the game-over block, then camera centre, width
        // and shake.
        WriteGameOver(writer);
        writer.Write(m_CameraCenter);
        writer.Write(m_fCameraWidth);
        writer.Write(m_fShake);
    }

    /// <summary>Reads what WriteToNetwork wrote.</summary>
    public void ReadFromNetwork(PacketReader reader)
    {
        ReadGameOver(reader);
        m_CameraCenter = reader.ReadVector2();
        m_fCameraWidth = reader.ReadSingle();
        m_fShake = reader.ReadSingle();
    }

    /// <summary>Writes (bool game over, bool draw, string winner name).</summary>
    public void WriteGameOver(PacketWriter writer)
    {
        writer.Write(m_bGameOver);
        writer.Write(m_bDraw);
        writer.Write(m_strWinner);
    }

    /// <summary>Reads what WriteGameOver wrote.</summary>
    public void ReadGameOver(PacketReader reader)
    {
        // Reads in the order WriteGameOver writes: game over, draw, winner name.
        m_bGameOver = reader.ReadBoolean();
        m_bDraw = reader.ReadBoolean();
        m_strWinner = reader.ReadString();
    }
}
