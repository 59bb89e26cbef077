using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;

namespace SPFLib;

/// <summary>
/// A player in the match: its character, its input queue (human) or AI, and its score timer.
/// </summary>
public class CPlayerQueue
{
    private const float StuckTime = 3f;

    private CSPFDonkey m_Engine;
    private CInputQueue m_InputQueue;
    private CCharacter m_Character;
    private int m_iQueueID;
    private string m_strPlayerName;
    private CEggTimer m_ScoreTimer = new CEggTimer();
    private CAIBrain m_AI;
    private int m_iLastStocks;
    private int m_iLastDamage;
    private Vector2 m_StuckPosition;
    private float m_fStuckSince;

    internal CPlayerQueue(CSPFDonkey engine, int queueID, string playerName, CCharacter character, PlayerIndex index, int difficulty)
    {
        m_Engine = engine;
        m_iQueueID = queueID;
        m_strPlayerName = playerName;
        m_Character = character;
        m_InputQueue = new CInputQueue(index);
        if (character.Type == EObjectType.AI)
            m_AI = new CAIBrain(difficulty);
        m_iLastStocks = character.Stocks;
    }

    /// <summary>Human input, queued.</summary>
    public CInputQueue InputQueue => m_InputQueue;

    /// <summary>The fighter.</summary>
    public CCharacter Character => m_Character;

    /// <summary>Unique within the engine.</summary>
    public int QueueID => m_iQueueID;

    /// <summary>Gamertag, or "AI".</summary>
    public string PlayerName => m_strPlayerName;

    /// <summary>Started (3 s) whenever stocks or damage change.</summary>
    public CEggTimer ScoreTimer => m_ScoreTimer;

    /// <summary>AI level, or 0 for a human.</summary>
    public int AIDifficulty => m_AI != null ? m_AI.Level : 0;

    /// <summary>Name shown in the HUD and the winner banner.</summary>
    public string DisplayName => m_Character.Type == EObjectType.AI ? m_Character.Data.Name + " (AI)" : m_strPlayerName;

    /// <summary>Turns queued input (human) or the AI's decisions into the character's command.</summary>
    public void UpdateInput(List<CPlayerQueue> players)
    {
        if (!m_Character.IsAlive)
            return;
        if (m_Character.Type == EObjectType.AI && m_AI != null)
            m_AI.Think(m_Character, players, m_Engine != null ? m_Engine.LevelObjects : null, m_Character.Command);
        else
            m_InputQueue.Fill(m_Character.Command);
    }

    /// <summary>Frees an AI stuck in one state or standing still for too long.</summary>
    public void CheckHardCodedStates()
    {
        CCharacter c = m_Character;
        if (c.Type != EObjectType.AI || m_AI == null || !c.IsAlive)
            return;
        if (c.State != ECharacterState.Idle && c.StateTime > StuckTime)
            c.ForceIdle();
        if (Vector2.Distance(c.Position, m_StuckPosition) > 20)
        {
            m_StuckPosition = c.Position;
            m_fStuckSince = c.Age;
        }
        else if (c.Age - m_fStuckSince > StuckTime)
        {
            m_AI.Unstick(c.Age);
            m_fStuckSince = c.Age;
        }
    }

    /// <summary>Hands the player to the AI, keeping damage and stocks.</summary>
    public void ReplacePlayerWithAI()
    {
        m_Character.Type = EObjectType.AI;
        if (m_AI == null)
            m_AI = new CAIBrain(5);
    }

    /// <summary>Runs the score timer and restarts it when the score changed.</summary>
    internal void UpdateScore(float dt)
    {
        m_ScoreTimer.Update(dt);
        if (m_Character.Stocks != m_iLastStocks || m_Character.Damage != m_iLastDamage)
        {
            m_iLastStocks = m_Character.Stocks;
            m_iLastDamage = m_Character.Damage;
            m_ScoreTimer.Start(3f);
        }
    }

    /// <summary>Writes Int32 QueueID, then the character state.</summary>
    public void WriteToNetwork(PacketWriter writer)
    {
        writer.Write(m_iQueueID);
        m_Character.Write(writer);
    }

    /// <summary>Reads the character state (the QueueID has already been read).</summary>
    public void ReadFromNetwork(PacketReader reader)
    {
        m_Character.Read(reader);
        if (m_Character.Type == EObjectType.AI && m_AI == null)
            m_AI = new CAIBrain(5);
    }

    /// <summary>Writes two Int32: stocks, damage.</summary>
    public void WriteScoreToNetwork(PacketWriter writer)
    {
        writer.Write(m_Character.Stocks);
        writer.Write(m_Character.Damage);
    }

    /// <summary>Reads stocks and damage.</summary>
    public void ReadScoreFromNetwork(PacketReader reader)
    {
        m_Character.Stocks = reader.ReadInt32();
        m_Character.Damage = reader.ReadInt32();
    }
}
