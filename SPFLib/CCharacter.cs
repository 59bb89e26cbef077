using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;

namespace SPFLib;

/// <summary>What a character is asked to do this frame, from a controller or the AI.</summary>
public class CCharacterCommand
{
    /// <summary>Walk direction, -1..1.</summary>
    public float MoveX;
    /// <summary>Block held.</summary>
    public bool Block;
    /// <summary>Jump pressed.</summary>
    public bool Jump;
    /// <summary>Drop through the platform underfoot.</summary>
    public bool Drop;
    /// <summary>Attack pressed, or None.</summary>
    public EAttackKind Attack;
    /// <summary>Direction held with the attack.</summary>
    public EAttackDir AttackDir;
    /// <summary>-1 or 1 for a side attack.</summary>
    public int AttackSide;
    /// <summary>Dodge pressed: -1 left, 1 right, 2 in place, 0 none.</summary>
    public int Dodge;

    /// <summary>Forgets everything.</summary>
    public void Clear()
    {
        MoveX = 0;
        Block = Jump = Drop = false;
        Attack = EAttackKind.None;
        AttackDir = EAttackDir.Neutral;
        AttackSide = 0;
        Dodge = 0;
    }
}

/// <summary>
/// A fighter on the board: body, movement, state and score. The engine applies hits to it.
/// </summary>
public class CCharacter
{
    private const float Gravity = 2400f;
    private const float MaxFall = 1200f;
    private const float GroundAccel = 5000f;
    private const float AirAccel = 1800f;
    private const float Drag = 1.2f;
    private const float DodgeTime = 0.35f;
    private const float DodgeInvulnerable = 0.25f;
    private const float DodgeSpeed = 650f;
    private const float DropTime = 0.25f;
    /// <summary>Seconds between a KO and the respawn.</summary>
    public const float RespawnDelay = 1.5f;

    /// <summary>Human or AI.</summary>
    public EObjectType Type;
    /// <summary>Stats and moves.</summary>
    public CCharacterData Data;
    /// <summary>Player colour.</summary>
    public Color MyColor;
    /// <summary>Feet position.</summary>
    public Vector2 Position;
    /// <summary>Velocity in units per second.</summary>
    public Vector2 Velocity;
    /// <summary>Damage percent.</summary>
    public int Damage;
    /// <summary>Stocks left.</summary>
    public int Stocks = 3;
    /// <summary>Current state.</summary>
    public ECharacterState State;
    /// <summary>Seconds in the current state.</summary>
    public float StateTime;
    /// <summary>Facing right (else left).</summary>
    public bool FacingRight = true;
    /// <summary>Standing on a platform.</summary>
    public bool OnGround;
    /// <summary>Air jumps left.</summary>
    public int AirJumps;
    /// <summary>Up special used since the last landing.</summary>
    public bool UpSpecialUsed;
    /// <summary>Move being performed in the Attack state.</summary>
    public CMove Move;
    /// <summary>Seconds of hitstun in the Hitstun state.</summary>
    public float HitstunTime;
    /// <summary>Seconds of invulnerability left after a respawn.</summary>
    public float Invulnerable;
    /// <summary>Seconds left before respawning when Dead.</summary>
    public float RespawnTime;
    /// <summary>Seconds since the match started.</summary>
    public float Age;
    /// <summary>Input for the next update.</summary>
    public CCharacterCommand Command = new CCharacterCommand();

    private float m_fDrop;
    private CPlatform m_Ground;
    internal List<CCharacter> m_HitTargets = new List<CCharacter>();

    /// <summary>Makes a character from its data.</summary>
    public CCharacter(CCharacterData data, EObjectType type, Color color)
    {
        Data = data;
        Type = type;
        MyColor = color;
    }

    /// <summary>On the board (not waiting to respawn and not out).</summary>
    public bool IsAlive => State != ECharacterState.Dead && State != ECharacterState.Out;

    /// <summary>Cannot be hit right now.</summary>
    public bool IsInvulnerable => Invulnerable > 0 || (State == ECharacterState.Dodge && StateTime < DodgeInvulnerable);

    /// <summary>-1 facing left, 1 facing right.</summary>
    public int Facing => FacingRight ? 1 : -1;

    /// <summary>The platform underfoot, or null.</summary>
    public CPlatform Ground => m_Ground;

    /// <summary>Body rectangle.</summary>
    public Rectangle Bounds => new Rectangle((int)(Position.X - Data.Width / 2), (int)(Position.Y - Data.Height), (int)Data.Width, (int)Data.Height);

    /// <summary>True while the move's hitbox is out.</summary>
    public bool HitboxActive => State == ECharacterState.Attack && Move != null && StateTime >= Move.Startup && StateTime < Move.Startup + Move.Active;

    /// <summary>True before the move's hitbox is out or while it is.</summary>
    public bool IsThreatening => State == ECharacterState.Attack && Move != null && StateTime < Move.Startup + Move.Active;

    /// <summary>The move's hitbox in world units.</summary>
    public Rectangle Hitbox
    {
        get
        {
            Vector2 c = Position + new Vector2(Move.Offset.X * Facing, Move.Offset.Y);
            return new Rectangle((int)(c.X - Move.Size.X / 2), (int)(c.Y - Move.Size.Y / 2), (int)Move.Size.X, (int)Move.Size.Y);
        }
    }

    /// <summary>Sets a state and restarts its clock.</summary>
    public void SetState(ECharacterState state)
    {
        State = state;
        StateTime = 0;
    }

    /// <summary>Back to free standing, e.g. when stuck.</summary>
    public void ForceIdle()
    {
        if (IsAlive)
        {
            SetState(ECharacterState.Idle);
            Move = null;
        }
    }

    /// <summary>Puts the character at a point, fresh, with 0 %.</summary>
    public void Spawn(Vector2 position, float invulnerable)
    {
        Position = position;
        Velocity = Vector2.Zero;
        Damage = 0;
        SetState(ECharacterState.Idle);
        Move = null;
        Invulnerable = invulnerable;
        AirJumps = 1;
        UpSpecialUsed = false;
        OnGround = false;
        m_Ground = null;
    }

    /// <summary>Knocks the character back.</summary>
    public void TakeHit(Vector2 velocity, float hitstun)
    {
        SetState(ECharacterState.Hitstun);
        Move = null;
        HitstunTime = hitstun;
        Velocity = velocity;
        if (velocity.Y < 0)
        {
            OnGround = false;
            m_Ground = null;
        }
    }

    /// <summary>Applies the command and moves the character for one step.</summary>
    internal void Update(float dt, CBoard board, CSPFDonkey engine)
    {
        Age += dt;
        StateTime += dt;
        Invulnerable -= dt;
        m_fDrop -= dt;
        if (State == ECharacterState.Dead)
        {
            RespawnTime -= dt;
            return;
        }
        if (State == ECharacterState.Out)
            return;
        ApplyCommand(engine);
        Step(dt, board);
    }

    private void ApplyCommand(CSPFDonkey engine)
    {
        CCharacterCommand c = Command;
        if ((State == ECharacterState.Hitstun && StateTime >= HitstunTime) ||
            (State == ECharacterState.Attack && (Move == null || StateTime >= Move.Duration)) ||
            (State == ECharacterState.Dodge && StateTime >= DodgeTime) ||
            (State == ECharacterState.Block && !c.Block))
        {
            SetState(ECharacterState.Idle);
            Move = null;
        }
        if (State == ECharacterState.Block && c.Dodge != 0)
            StartDodge(c.Dodge, engine);
        if (State != ECharacterState.Idle)
            return;
        if (c.Dodge != 0)
            StartDodge(c.Dodge, engine);
        else if (c.Attack != EAttackKind.None)
            StartAttack(c.Attack, c.AttackDir, c.AttackSide);
        else if (c.Block && OnGround)
            SetState(ECharacterState.Block);
        else
        {
            if (c.Jump)
            {
                if (OnGround)
                {
                    Velocity.Y = -Data.Jump;
                    OnGround = false;
                    m_Ground = null;
                }
                else if (AirJumps > 0)
                {
                    Velocity.Y = -Data.Jump * 0.9f;
                    AirJumps--;
                }
            }
            if (c.Drop && OnGround && m_Ground != null && !m_Ground.Solid)
            {
                m_fDrop = DropTime;
                OnGround = false;
                m_Ground = null;
            }
            if (c.MoveX != 0)
                FacingRight = c.MoveX > 0;
        }
    }

    private void StartDodge(int dir, CSPFDonkey engine)
    {
        SetState(ECharacterState.Dodge);
        Move = null;
        if (dir == -1 || dir == 1)
            Velocity.X = dir * DodgeSpeed * (OnGround ? 1f : 0.5f);
        else
            Velocity.X = 0;
        if (engine != null)
        {
            engine.PlayParticleEffect(EDefaultParticleEffects.Dodge, Velocity * 0.2f, Position, MyColor);
            engine.PlaySound("dodge");
        }
    }

    private void StartAttack(EAttackKind kind, EAttackDir dir, int side)
    {
        CMove move = Data.FindMove(kind, dir);
        if (move == null)
            return;
        if (kind == EAttackKind.Special && dir == EAttackDir.Up)
        {
            if (UpSpecialUsed)
                return;
            UpSpecialUsed = true;
        }
        if (side != 0)
            FacingRight = side > 0;
        SetState(ECharacterState.Attack);
        Move = move;
        m_HitTargets.Clear();
        if (move.Impulse.X != 0)
            Velocity.X = move.Impulse.X * Facing;
        if (move.Impulse.Y != 0)
        {
            Velocity.Y = move.Impulse.Y;
            OnGround = false;
            m_Ground = null;
        }
    }

    private void Step(float dt, CBoard board)
    {
        bool free = State == ECharacterState.Idle;
        float target = free ? Command.MoveX * Data.Speed : 0f;
        if (OnGround && m_Ground != null)
            Position += m_Ground.Delta;
        if (OnGround)
        {
            if (State != ECharacterState.Dodge)
                Velocity.X = Approach(Velocity.X, target, GroundAccel * dt);
        }
        else
        {
            Velocity.Y = Math.Min(Velocity.Y + Gravity * dt, MaxFall);
            if (State == ECharacterState.Hitstun)
                Velocity.X *= (float)Math.Exp(-Drag * dt);
            else if ((free || State == ECharacterState.Attack) && Command.MoveX != 0)
                Velocity.X = Approach(Velocity.X, Command.MoveX * Data.Speed * 0.85f, AirAccel * dt);
        }
        if (board == null)
        {
            Position += Velocity * dt;
            return;
        }

        float halfW = Data.Width / 2;
        Position.X += Velocity.X * dt;
        foreach (CPlatform p in board.Platforms)
        {
            if (p.Solid && Position.X + halfW > p.Left && Position.X - halfW < p.Right &&
                Position.Y > p.Top + 1 && Position.Y - Data.Height < p.Bottom)
            {
                Position.X = Position.X < (p.Left + p.Right) / 2 ? p.Left - halfW : p.Right + halfW;
                Velocity.X = 0;
            }
        }

        float prevFeet = Position.Y;
        Position.Y += Velocity.Y * dt;
        bool wasOnGround = OnGround;
        OnGround = false;
        m_Ground = null;
        foreach (CPlatform p in board.Platforms)
        {
            if (Position.X + halfW <= p.Left || Position.X - halfW >= p.Right)
                continue;
            if (Velocity.Y >= 0 && prevFeet <= p.Top + 1 && Position.Y >= p.Top && (p.Solid || m_fDrop <= 0))
            {
                Position.Y = p.Top;
                Velocity.Y = 0;
                OnGround = true;
                m_Ground = p;
            }
            else if (p.Solid && Velocity.Y < 0 && prevFeet - Data.Height >= p.Bottom - 1 && Position.Y - Data.Height < p.Bottom)
            {
                Position.Y = p.Bottom + Data.Height;
                Velocity.Y = 0;
            }
        }
        if (OnGround && !wasOnGround)
        {
            AirJumps = 1;
            UpSpecialUsed = false;
        }
    }

    private static float Approach(float value, float target, float step)
    {
        if (value < target)
            return Math.Min(value + step, target);
        return Math.Max(value - step, target);
    }

    /// <summary>Writes the state.</summary>
    internal void Write(PacketWriter w)
    {
        w.Write((int)Type);
        w.Write(Position);
        w.Write(Velocity);
        w.Write(Damage);
        w.Write(Stocks);
        w.Write((int)State);
        w.Write(StateTime);
        w.Write(FacingRight);
        w.Write(OnGround);
        w.Write(AirJumps);
        w.Write(UpSpecialUsed);
        w.Write(Move != null ? Data.Moves.IndexOf(Move) : -1);
        w.Write(HitstunTime);
        w.Write(Invulnerable);
        w.Write(RespawnTime);
    }

    /// <summary>Reads what Write wrote.</summary>
    internal void Read(PacketReader r)
    {
        Type = (EObjectType)r.ReadInt32();
        Position = r.ReadVector2();
        Velocity = r.ReadVector2();
        Damage = r.ReadInt32();
        Stocks = r.ReadInt32();
        State = (ECharacterState)r.ReadInt32();
        StateTime = r.ReadSingle();
        FacingRight = r.ReadBoolean();
        OnGround = r.ReadBoolean();
        AirJumps = r.ReadInt32();
        UpSpecialUsed = r.ReadBoolean();
        int move = r.ReadInt32();
        Move = move >= 0 && move < Data.Moves.Count ? Data.Moves[move] : null;
        HitstunTime = r.ReadSingle();
        Invulnerable = r.ReadSingle();
        RespawnTime = r.ReadSingle();
    }
}
