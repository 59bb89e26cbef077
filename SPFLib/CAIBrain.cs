/*
 * Drives a computer fighter by filling a CCharacterCommand every frame. Think makes a fresh
 * decision only once per reaction interval; between decisions it replays the stored horizontal
 * move and block window. A decision takes one branch. Recover steers toward a solid platform when
 * nothing is below, and the Unstick timer walks toward the board centre. Otherwise Fight picks a
 * target, answers threats by dodging or blocking, closes in, and hands off to ChooseAttack when in
 * reach. The level, clamped to 1..9, shortens the reaction time and raises most of the random
 * chances, which all brains draw from one shared static Random.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace SPFLib;

/// <summary>
/// Computer player: approaches the nearest opponent, attacks in range, sometimes blocks or
/// dodges, and recovers to the board. Higher levels (1..9) react sooner and choose better.
/// </summary>
internal class CAIBrain
{
    private static readonly Random g_Random = new Random();

    private int m_iLevel;
    /// <summary>
    /// Character age at which the next decision is made; Think compares it with me.Age, so every
    /// timer here runs on the character's own clock.
    /// </summary>
    private float m_fNextThink;
    /// <summary>
    /// Direction chosen at the last decision (-1, 0 or 1) and repeated on every frame until the
    /// next one.
    /// </summary>
    private float m_fMoveX;
    /// <summary>
    /// Age until which the block is held; it is zero unless Fight chose to block against a threat.
    /// </summary>
    private float m_fBlockUntil;
    /// <summary>
    /// Age until which decisions walk toward the board centre; only Unstick sets it.
    /// </summary>
    private float m_fUnstickUntil;

    public CAIBrain(int level)
    {
        // Levels outside the range are clamped, so level 0 plays as 1 and level 12 plays as 9.
        m_iLevel = MathHelper.Clamp(level, 1, 9);
    }

    /// <summary>Level 1..9.</summary>
    public int Level => m_iLevel;

    /// <summary>Seconds between decisions.</summary>
    public float ReactionTime => 0.5f - 0.045f * (m_iLevel - 1);

    private static float Rand()
    {
        return (float)g_Random.NextDouble();
    }

    /// <summary>Makes the AI head for the middle of the board for a moment.</summary>
    public void Unstick(float now)
    {
        m_fUnstickUntil = now + 0.6f;
        // Pulling the next decision to now makes the AI react on the very next frame instead of
        // after the rest of its current interval.
        m_fNextThink = now;
    }

    /// <summary>Fills the command for this frame.</summary>
    public void Think(CCharacter me, List<CPlayerQueue> players, CBoard board, CCharacterCommand cmd)
    {
        float now = me.Age;
        // Between decisions only MoveX and Block are written, so jump, drop, dodge and attack are
        // sent only on decision frames.
        if (now < m_fNextThink)
        {
            cmd.MoveX = m_fMoveX;
            cmd.Block = now < m_fBlockUntil;
            return;
        }
        // With no board the AI never counts as off stage.
        bool offStage = board != null && !IsOverGround(me, board);
        // Off stage it rethinks at least every 0.2 s. Otherwise the interval is ReactionTime times
        // a random 0.75..1.25: level 1 gives 0.5 s (0.375..0.625), and level 9 gives 0.14 s
        // (0.105..0.175).
        m_fNextThink = now + (offStage ? Math.Min(ReactionTime, 0.2f) : ReactionTime * (0.75f + 0.5f * Rand()));
        // Clearing move and block first means a branch that sets neither leaves the AI standing
        // still and unguarded until the next decision.
        m_fMoveX = 0;
        m_fBlockUntil = 0;
        if (offStage)
            Recover(me, board, cmd);
        else if (now < m_fUnstickUntil && board != null)
        {
            m_fMoveX = Math.Sign(board.CenterX - me.Position.X);
            // Jumps only from the ground, so no air jumps are spent while heading for the centre.
            cmd.Jump = me.OnGround;
        }
        else if (Rand() >= (9 - m_iLevel) * 0.03f)
            Fight(me, players, board, cmd, now);
        cmd.MoveX = m_fMoveX;
    }

    /// <summary>
    /// Scans the opponents once. A threatening one may trigger a defensive reaction that ends the
    /// decision at once; otherwise the nearest eligible opponent becomes the target.
    /// </summary>
    private void Fight(CCharacter me, List<CPlayerQueue> players, CBoard board, CCharacterCommand cmd, float now)
    {
        CCharacter target = null;
        float best = float.MaxValue;
        foreach (CPlayerQueue q in players)
        {
            CCharacter o = q.Character;
            if (o == me || !o.IsAlive)
                continue;
            float d = Vector2.Distance(o.Position, me.Position);
            // An opponent is a threat when it is attacking, within 220 units, and facing this
            // fighter (the sign of our offset equals its Facing). The reaction then fires with
            // chance 7% per level, for example 63% at level 9.
            if (o.IsThreatening && d < 220 && Math.Sign(me.Position.X - o.Position.X) == o.Facing && Rand() < 0.07f * m_iLevel)
            {
                int away = Math.Sign(me.Position.X - o.Position.X);
                // From level 4 on, half of the grounded reactions are dodges instead of blocks.
                if (m_iLevel >= 4 && me.OnGround && Rand() < 0.5f)
                {
                    // A sideways dodge is sent only when a 150-unit move away stays inside the
                    // current platform's edges; otherwise Dodge 2 is sent, the value human input
                    // gives when no side is held.
                    bool safe = me.Ground != null && me.Position.X + away * 150 > me.Ground.Left && me.Position.X + away * 150 < me.Ground.Right;
                    cmd.Dodge = safe ? away : 2;
                }
                else
                {
                    // The block lasts for the rest of the opponent move's startup plus active
                    // time, with a 0.1 s margin. For example, startup 0.1, active 0.1 and state
                    // time 0.05 give now + 0.25.
                    m_fBlockUntil = now + o.Move.Startup + o.Move.Active - o.StateTime + 0.1f;
                    cmd.Block = true;
                }
                return;
            }
            // From level 6, opponents that are not over ground are never chosen as targets; lower
            // levels chase them too.
            if (d < best && (board == null || IsOverGround(o, board) || m_iLevel < 6))
            {
                best = d;
                target = o;
            }
        }
        if (target == null)
            return;

        float dx = target.Position.X - me.Position.X;
        float dy = target.Position.Y - me.Position.Y;
        CMove jab = me.Data.FindMove(EAttackKind.Quick, EAttackDir.Neutral);
        // Reach is the neutral quick move's horizontal extent (offset plus half its width), or 60
        // without such a move, plus half the target's width. For example, offset 40, size 50 and
        // target width 60 give 40 + 25 + 30 = 95.
        float reach = (jab != null ? jab.Offset.X + jab.Size.X / 2 : 60) + target.Data.Width / 2;
        int side = dx >= 0 ? 1 : -1;
        // In vertical range means within one character height. An attack is then tried with chance
        // 35% plus 7% per level; otherwise the AI holds still for this decision.
        if (Math.Abs(dx) <= reach && Math.Abs(dy) < me.Data.Height)
        {
            if (Rand() < 0.35f + 0.07f * m_iLevel)
                ChooseAttack(me, target, side, dy, board, cmd);
            return;
        }
        // A target more than 150 higher (smaller Y) and within 300 sideways is chased by jumping.
        if (dy < -150 && Math.Abs(dx) < 300 && me.OnGround)
            cmd.Jump = true;
        // A target more than 100 lower is followed by dropping through a non-solid platform.
        if (dy > 100 && me.OnGround && me.Ground != null && !me.Ground.Solid)
            cmd.Drop = true;
        m_fMoveX = side;
        if (me.OnGround && me.Ground != null && board != null)
        {
            // Looks one body width ahead to decide whether the next step would leave the platform.
            float next = me.Position.X + side * me.Data.Width;
            if (next < me.Ground.Left || next > me.Ground.Right)
            {
                // At an edge: hop over to a platform the target stands on, else wait there.
                if (IsOverGround(target, board) && !cmd.Drop)
                    cmd.Jump = true;
                else
                    m_fMoveX = 0;
            }
        }
    }

    private void ChooseAttack(CCharacter me, CCharacter target, int side, float dy, CBoard board, CCharacterCommand cmd)
    {
        bool facing = side == me.Facing;
        // The kill threshold falls with level, from 125% damage at level 1 to 85% at level 9.
        // Above it, a side strong attack is chosen with chance 36% to 84%.
        float killPercent = 130 - 5 * m_iLevel;
        // This one roll drives both of the kind choices below.
        float r = Rand();
        if (target.Damage >= killPercent && Rand() < 0.3f + 0.06f * m_iLevel)
        {
            cmd.Attack = EAttackKind.Strong;
            cmd.AttackDir = EAttackDir.Side;
        }
        else if (dy < -40)
        {
            cmd.Attack = r < 0.6f ? EAttackKind.Quick : EAttackKind.Strong;
            cmd.AttackDir = EAttackDir.Up;
        }
        else
        {
            // r below 0.5 gives a quick attack, 0.5 to 0.8 a strong one, and the rest a special.
            cmd.Attack = r < 0.5f ? EAttackKind.Quick : r < 0.8f ? EAttackKind.Strong : EAttackKind.Special;
            cmd.AttackDir = facing && Rand() < 0.5f ? EAttackDir.Neutral : EAttackDir.Side;
        }
        // Side attacks, and any attack made while facing away, are aimed at the target: up stays
        // up, and every other direction becomes a side attack toward the target.
        if (cmd.AttackDir == EAttackDir.Side || !facing)
        {
            cmd.AttackDir = cmd.AttackDir == EAttackDir.Up ? EAttackDir.Up : EAttackDir.Side;
            cmd.AttackSide = side;
        }
        // Never lunge off the board.
        CMove move = me.Data.FindMove(cmd.Attack, cmd.AttackDir);
        // A move with horizontal impulse is swapped for a quick attack in the same direction when
        // airborne, when there is no board, or when 40% of its impulse ahead is not over ground.
        // For example, impulse 300 probes 120 units toward the target.
        if (move != null && move.Impulse.X != 0 && (!me.OnGround || board == null ||
            !IsOverGround(me.Position + new Vector2(side * move.Impulse.X * 0.4f, 0), board)))
        {
            cmd.Attack = EAttackKind.Quick;
        }
    }

    /// <summary>
    /// Picks the nearest solid platform by cost: the horizontal gap outside its span plus a quarter
    /// of the vertical gap to its top. For example, 100 past an edge and 200 below costs 150.
    /// </summary>
    private void Recover(CCharacter me, CBoard board, CCharacterCommand cmd)
    {
        CPlatform ground = null;
        float best = float.MaxValue;
        foreach (CPlatform p in board.Platforms)
        {
            float d = Math.Max(0, Math.Max(p.Left - me.Position.X, me.Position.X - p.Right)) + Math.Abs(p.Top - me.Position.Y) * 0.25f;
            if (p.Solid && d < best)
            {
                best = d;
                ground = p;
            }
        }
        // With no solid platform the AI does not steer at all.
        if (ground == null)
            return;
        float x = me.Position.X;
        float targetX;
        float half = me.Data.Width / 2;
        // The body overlaps the platform's span with a 5-unit inset and is more than 10 below its
        // top.
        if (me.Position.Y > ground.Top + 10 && x + half > ground.Left + 5 && x - half < ground.Right - 5)
        {
            // Under the ground: get out past its nearest side first.
            targetX = x < (ground.Left + ground.Right) / 2 ? ground.Left - 80 : ground.Right + 80;
        }
        else
            targetX = MathHelper.Clamp(x, ground.Left + 60, ground.Right - 60);
        // Outside that case the goal is the current x pulled at least 60 inside the edges, aiming
        // for firm footing rather than the lip.
        m_fMoveX = Math.Sign(targetX - x);
        // Low means less than 60 above the top, or anywhere below it.
        bool low = me.Position.Y > ground.Top - 60;
        // Recovery fires only when not already rising faster than 200, and when low or more than
        // 250 away. Air jumps are spent first, and the up special is used only when low.
        if (me.Velocity.Y > -200 && (low || Math.Abs(targetX - x) > 250))
        {
            if (me.AirJumps > 0)
                cmd.Jump = true;
            else if (!me.UpSpecialUsed && low)
            {
                cmd.Attack = EAttackKind.Special;
                cmd.AttackDir = EAttackDir.Up;
            }
        }
    }

    /// <summary>True when a platform lies under the character.</summary>
    internal static bool IsOverGround(CCharacter c, CBoard board)
    {
        // A fighter still standing on an edge counts, though its centre is past it.
        return c.OnGround || IsOverGround(c.Position, board);
    }

    /// <summary>
    /// A point counts when it lies within 10 of a platform's span and that platform's top is no
    /// more than 5 above it, however far below the platform is.
    /// </summary>
    private static bool IsOverGround(Vector2 at, CBoard board)
    {
        foreach (CPlatform p in board.Platforms)
        {
            if (at.X > p.Left - 10 && at.X < p.Right + 10 && p.Top >= at.Y - 5)
                return true;
        }
        return false;
    }
}
