using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Net;

namespace SPFLib;

/// <summary>A platform. Solid ones block from every side; the others can be stood on and
/// dropped through.</summary>
public class CPlatform
{
    /// <summary>Rectangle at the start position.</summary>
    public Rectangle Start;
    /// <summary>True for solid ground.</summary>
    public bool Solid;
    /// <summary>Colour it is drawn in.</summary>
    public Color Color;
    /// <summary>How far it swings from the start position.</summary>
    public Vector2 Swing;
    /// <summary>Seconds for one swing back and forth; 0 = still.</summary>
    public float Period;
    /// <summary>Top-left corner now.</summary>
    public Vector2 Position;
    /// <summary>How far it moved in the last update.</summary>
    public Vector2 Delta;

    /// <summary>Left edge now.</summary>
    public float Left => Position.X;
    /// <summary>Right edge now.</summary>
    public float Right => Position.X + Start.Width;
    /// <summary>Top edge now.</summary>
    public float Top => Position.Y;
    /// <summary>Bottom edge now.</summary>
    public float Bottom => Position.Y + Start.Height;

    /// <summary>Places the platform for the board time.</summary>
    internal void Place(float time)
    {
        Vector2 old = Position;
        float f = Period > 0 ? (float)Math.Sin(time * MathHelper.TwoPi / Period) : 0f;
        Position = new Vector2(Start.X, Start.Y) + Swing * f;
        Delta = Position - old;
    }
}

/// <summary>
/// The board: platforms, spawn points, blast zone, background and music, read from a board file.
/// It is the engine's LevelObjects; its network state is the board time (moving platforms).
/// </summary>
public class CBoard
{
    /// <summary>Board name.</summary>
    public string Name = "";
    /// <summary>Background texture asset.</summary>
    public string Background = "";
    /// <summary>Tint of the background.</summary>
    public Color BackgroundColor = Color.CornflowerBlue;
    /// <summary>Music asset, or "".</summary>
    public string Music = "";
    /// <summary>Leaving this area costs a stock.</summary>
    public Rectangle BlastZone = new Rectangle(-600, -700, 2480, 1900);
    /// <summary>Platforms.</summary>
    public List<CPlatform> Platforms = new List<CPlatform>();
    /// <summary>Where players start and respawn (feet position).</summary>
    public List<Vector2> Spawns = new List<Vector2>();

    private float m_fTime;

    /// <summary>Reads a board file ("Resources\Boards\Name Board", ".xml" is added).</summary>
    public static CBoard Load(ContentManager content, string file)
    {
        XElement root = CXml.Open(content, file);
        CBoard b = new CBoard();
        b.Name = CXml.Str(root, "name", "");
        b.Music = CXml.Str(root, "music", "");
        XElement bg = root.Element("Background");
        if (bg != null)
        {
            b.Background = CXml.Str(bg, "texture", "");
            b.BackgroundColor = CXml.C(bg, "color", Color.White);
        }
        XElement bz = root.Element("BlastZone");
        if (bz != null)
            b.BlastZone = Rect(bz);
        foreach (XElement e in root.Elements("Platform"))
        {
            CPlatform p = new CPlatform();
            p.Start = Rect(e);
            p.Solid = CXml.B(e, "solid");
            p.Color = CXml.C(e, "color", p.Solid ? new Color(90, 70, 60) : new Color(200, 180, 140));
            p.Swing = new Vector2(CXml.F(e, "swingX", 0), CXml.F(e, "swingY", 0));
            p.Period = CXml.F(e, "period", 0);
            b.Platforms.Add(p);
        }
        foreach (XElement e in root.Elements("Spawn"))
            b.Spawns.Add(new Vector2(CXml.F(e, "x", 0), CXml.F(e, "y", 0)));
        if (b.Spawns.Count == 0)
            b.Spawns.Add(new Vector2(b.BlastZone.Center.X, b.BlastZone.Center.Y));
        b.Reset(0);
        return b;
    }

    private static Rectangle Rect(XElement e)
    {
        return new Rectangle((int)CXml.F(e, "x", 0), (int)CXml.F(e, "y", 0), (int)CXml.F(e, "width", 100), (int)CXml.F(e, "height", 20));
    }

    /// <summary>Horizontal middle of the solid ground.</summary>
    public float CenterX
    {
        get
        {
            float min = float.MaxValue, max = float.MinValue;
            foreach (CPlatform p in Platforms)
            {
                if (p.Solid)
                {
                    min = Math.Min(min, p.Left);
                    max = Math.Max(max, p.Right);
                }
            }
            return min <= max ? (min + max) / 2 : BlastZone.Center.X;
        }
    }

    /// <summary>Moves the moving platforms on.</summary>
    internal void Update(float dt)
    {
        SetTime(m_fTime + dt);
    }

    private void SetTime(float time)
    {
        m_fTime = time;
        foreach (CPlatform p in Platforms)
            p.Place(time);
    }

    /// <summary>Writes the board time.</summary>
    public void WriteToNetwork(PacketWriter writer)
    {
        writer.Write(m_fTime);
    }

    /// <summary>Reads the board time and places the platforms.</summary>
    public void ReadFromNetwork(PacketReader reader)
    {
        Reset(reader.ReadSingle());
    }

    private void Reset(float time)
    {
        SetTime(time);
        foreach (CPlatform p in Platforms)
            p.Delta = Vector2.Zero;
    }
}
