using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;

namespace SPFLib;

/// <summary>One of the four slots of the character select screen.</summary>
public class CPlayerDescription
{
    /// <summary>Character names by index; the last one is the random choice.</summary>
    internal static readonly string[] CharacterNames = { "Apple", "Merlot", "Sashimi", "Olive", "Random" };

    /// <summary>Index of the random choice.</summary>
    internal const int RandomCharacter = 4;

    /// <summary>Human or CPU slot.</summary>
    public EObjectType Type { get; internal set; }

    /// <summary>The gamer who owns the slot; "" for a CPU slot.</summary>
    public string GamerTag { get; internal set; }

    /// <summary>The slot's colour.</summary>
    public Color MyColor { get; internal set; }

    /// <summary>Chosen character, 0..4 (4 = random).</summary>
    public int CharacterIndex { get; internal set; }

    /// <summary>True once the character is picked.</summary>
    public bool CharacterSelected { get; internal set; }

    /// <summary>True when a human has added an AI to this CPU slot.</summary>
    public bool AIActivated { get; internal set; }

    /// <summary>AI level 1..9.</summary>
    public int AIDifficulty { get; internal set; }

    /// <summary>True once the AI level is confirmed.</summary>
    internal bool AILevelSet { get; set; }

    /// <summary>The gamer whose cursor is on this slot, or "".</summary>
    public string CurrentPlayer { get; internal set; }

    /// <summary>Name of the chosen character.</summary>
    public string CharacterName => CharacterNames[CharacterIndex];

    /// <summary>Character data file, relative to the content folder.</summary>
    public string CharacterFile => "Resources\\" + CharacterName + "\\" + CharacterName + " Data.xml";

    /// <summary>True in trial mode when the choice is a character the trial does not have.</summary>
    public bool LockedCharacter => IsInUse && IsLocked(CharacterIndex);

    private bool IsInUse => Type == EObjectType.Human || AIActivated;

    internal static bool IsLocked(int index)
    {
        return Guide.IsTrialMode && (index == 2 || index == 3);
    }

    /// <summary>Makes an empty CPU slot.</summary>
    internal CPlayerDescription(Color color)
    {
        MyColor = color;
        MakeCpu();
    }

    internal void MakeCpu()
    {
        Type = EObjectType.kCPUPlayer;
        GamerTag = "";
        CurrentPlayer = "";
        AIActivated = false;
        AILevelSet = false;
        CharacterSelected = false;
        AIDifficulty = 5;
    }

    /// <summary>True when the slot is fully set up.</summary>
    public bool IsReady()
    {
        if (Type == EObjectType.Human)
            return CharacterSelected;
        return AIActivated && CharacterSelected && AILevelSet;
    }

    /// <summary>True when nothing is selected here and no AI is being set up.</summary>
    public bool NothingReady()
    {
        return !CharacterSelected && !AIActivated;
    }

    /// <summary>Cue that calls out the character's name.</summary>
    public string CharacterNameSound()
    {
        return CharacterName + "_name";
    }

    internal void CycleCharacter(int step)
    {
        CharacterIndex = (CharacterIndex + step + CharacterNames.Length) % CharacterNames.Length;
    }

    internal void Write(PacketWriter w)
    {
        w.Write((int)Type);
        w.Write(GamerTag);
        w.Write(CurrentPlayer);
        w.Write(MyColor);
        w.Write(CharacterIndex);
        w.Write(CharacterSelected);
        w.Write(AIActivated);
        w.Write(AIDifficulty);
        w.Write(AILevelSet);
    }

    internal void Read(PacketReader r)
    {
        Type = (EObjectType)r.ReadInt32();
        GamerTag = r.ReadString();
        CurrentPlayer = r.ReadString();
        MyColor = r.ReadColor();
        CharacterIndex = r.ReadInt32();
        CharacterSelected = r.ReadBoolean();
        AIActivated = r.ReadBoolean();
        AIDifficulty = r.ReadInt32();
        AILevelSet = r.ReadBoolean();
    }
}

/// <summary>
/// The match being set up: four player slots and the board.
/// </summary>
public class CGameDescription
{
    private const int SlotCount = 4;
    private static readonly Color[] SlotColors = { Color.Red, Color.Blue, Color.Green, Color.Yellow };
    private static readonly string[] BoardFiles = { "Bedroom", "Ducky", "Beach", "Shuttle", "Cake", "Random" };
    private static readonly string[] BoardNames = { "Bedroom", "Rubber Ducky", "Beach", "Space Shuttle", "Cake", "Random" };
    private const int RandomBoard = 5;
    private static readonly Random g_Random = new Random();

    private List<CPlayerDescription> m_Players = new List<CPlayerDescription>();
    private int m_iBoardIndex;

    /// <summary>The four slots.</summary>
    public List<CPlayerDescription> Players => m_Players;

    /// <summary>Chosen board, 0..5 (5 = random).</summary>
    public int BoardIndex => m_iBoardIndex;

    /// <summary>Displayed board name.</summary>
    public string BoardName => BoardNames[m_iBoardIndex];

    /// <summary>Board data file (no extension), relative to the content folder.</summary>
    public string BoardFile => "Resources\\Boards\\" + BoardFiles[m_iBoardIndex] + " Board";

    /// <summary>Makes four empty CPU slots.</summary>
    public CGameDescription()
    {
        for (int i = 0; i < SlotCount; i++)
            m_Players.Add(new CPlayerDescription(SlotColors[i]));
    }

    /// <summary>Gives each gamer of the session a slot; the rest are CPU slots.</summary>
    public void PopulateGame(NetworkSession session)
    {
        int slot = 0;
        foreach (NetworkGamer gamer in session.AllGamers)
        {
            if (slot >= SlotCount)
                break;
            CPlayerDescription p = m_Players[slot];
            p.MakeCpu();
            p.Type = EObjectType.Human;
            p.GamerTag = gamer.Gamertag;
            p.CurrentPlayer = gamer.Gamertag;
            p.CharacterIndex = CPlayerDescription.IsLocked(slot) ? slot % 2 : slot;
            slot++;
        }
        for (; slot < SlotCount; slot++)
        {
            m_Players[slot].MakeCpu();
            m_Players[slot].CharacterIndex = slot % 2;
        }
    }

    /// <summary>The slot the gamer's cursor is on, or null.</summary>
    public CPlayerDescription FindPlayer(string gamertag)
    {
        return m_Players.Find(p => p.CurrentPlayer == gamertag);
    }

    private CPlayerDescription OwnSlot(string gamertag)
    {
        return m_Players.Find(p => p.Type == EObjectType.Human && p.GamerTag == gamertag);
    }

    private void MoveCursor(string gamertag, CPlayerDescription to)
    {
        CPlayerDescription from = FindPlayer(gamertag);
        if (from != null)
            from.CurrentPlayer = "";
        if (to != null)
            to.CurrentPlayer = gamertag;
    }

    /// <summary>Moves to the next choice: character, AI level or CPU slot.</summary>
    public void IncrementChoice(string gamertag)
    {
        ChangeChoice(gamertag, 1);
    }

    /// <summary>Moves to the previous choice: character, AI level or CPU slot.</summary>
    public void DecrementChoice(string gamertag)
    {
        ChangeChoice(gamertag, -1);
    }

    private void ChangeChoice(string gamertag, int step)
    {
        CPlayerDescription p = FindPlayer(gamertag);
        if (p == null)
            return;
        bool browsing = p.Type == EObjectType.Human ? p.CharacterSelected : !p.AIActivated || p.AILevelSet;
        if (!browsing)
        {
            if (!p.CharacterSelected)
                p.CycleCharacter(step);
            else
                p.AIDifficulty = MathHelper.Clamp(p.AIDifficulty + step, 1, 9);
            return;
        }
        // Nothing left to choose here: the cursor goes on to a CPU slot nobody else drives.
        int start = m_Players.IndexOf(p);
        for (int n = 1; n < SlotCount; n++)
        {
            CPlayerDescription q = m_Players[(start + step * n + SlotCount * SlotCount) % SlotCount];
            if (q.Type == EObjectType.kCPUPlayer && q.CurrentPlayer == "")
            {
                MoveCursor(gamertag, q);
                return;
            }
        }
    }

    /// <summary>Selects at the gamer's cursor. False means the selection changed; true that the
    /// gamer's own character was already selected.</summary>
    public bool Select(string gamertag)
    {
        CPlayerDescription p = FindPlayer(gamertag);
        if (p == null)
            return true;
        if (p.Type == EObjectType.Human)
        {
            if (p.CharacterSelected)
                return true;
            p.CharacterSelected = true;
        }
        else if (!p.AIActivated)
            p.AIActivated = true;
        else if (!p.CharacterSelected)
            p.CharacterSelected = true;
        else
        {
            p.AILevelSet = true;
            MoveCursor(gamertag, OwnSlot(gamertag));
        }
        return false;
    }

    /// <summary>Steps back at the gamer's cursor. True means there was nothing to undo on the
    /// gamer's own slot.</summary>
    public bool Deselect(string gamertag)
    {
        CPlayerDescription p = FindPlayer(gamertag);
        if (p == null)
            return true;
        if (p.Type == EObjectType.Human)
        {
            if (!p.CharacterSelected)
                return true;
            p.CharacterSelected = false;
        }
        else if (!p.AIActivated)
            MoveCursor(gamertag, OwnSlot(gamertag));
        else if (!p.CharacterSelected)
            p.AIActivated = false;
        else if (!p.AILevelSet)
            p.CharacterSelected = false;
        else
            p.AILevelSet = false;
        return false;
    }

    /// <summary>Makes every human and activated AI slot ready and sends cursors home.</summary>
    public void MakeReady()
    {
        foreach (CPlayerDescription p in m_Players)
        {
            if (p.Type == EObjectType.Human)
            {
                p.CharacterSelected = true;
                p.CurrentPlayer = p.GamerTag;
            }
            else
            {
                if (p.AIActivated)
                {
                    p.CharacterSelected = true;
                    p.AILevelSet = true;
                }
                p.CurrentPlayer = "";
            }
        }
    }

    /// <summary>Turns a random character or board into a real one (never a locked one).</summary>
    public void SetRandomStuff()
    {
        foreach (CPlayerDescription p in m_Players)
        {
            if (p.CharacterIndex == CPlayerDescription.RandomCharacter)
            {
                int pick;
                do
                {
                    pick = g_Random.Next(CPlayerDescription.RandomCharacter);
                }
                while (CPlayerDescription.IsLocked(pick));
                p.CharacterIndex = pick;
            }
        }
        if (m_iBoardIndex == RandomBoard)
            m_iBoardIndex = g_Random.Next(RandomBoard);
    }

    /// <summary>Moves to the next or previous board.</summary>
    public void ChangeGameData(bool increment)
    {
        m_iBoardIndex = (m_iBoardIndex + (increment ? 1 : -1) + BoardFiles.Length) % BoardFiles.Length;
    }

    /// <summary>Turns the slot of a gamer who left into an empty CPU slot.</summary>
    public void GamerLeft(object sender, GamerLeftEventArgs e)
    {
        string tag = e.Gamer.Gamertag;
        foreach (CPlayerDescription p in m_Players)
        {
            if (p.CurrentPlayer == tag)
                p.CurrentPlayer = "";
            if (p.Type == EObjectType.Human && p.GamerTag == tag)
                p.MakeCpu();
        }
    }

    /// <summary>Writes the board and every slot.</summary>
    public void WriteToNetwork(PacketWriter writer)
    {
        writer.Write(m_iBoardIndex);
        writer.Write(m_Players.Count);
        foreach (CPlayerDescription p in m_Players)
            p.Write(writer);
    }

    /// <summary>Reads what WriteToNetwork wrote; true if anything changed.</summary>
    public bool ReadFromNetwork(PacketReader reader)
    {
        byte[] before = Bytes();
        m_iBoardIndex = reader.ReadInt32();
        int count = reader.ReadInt32();
        for (int i = 0; i < count; i++)
        {
            if (i >= m_Players.Count)
                m_Players.Add(new CPlayerDescription(Color.Gray));
            m_Players[i].Read(reader);
        }
        return !before.AsSpan().SequenceEqual(Bytes());
    }

    private byte[] Bytes()
    {
        PacketWriter w = new PacketWriter();
        WriteToNetwork(w);
        w.Flush();
        return ((MemoryStream)w.BaseStream).ToArray();
    }
}
