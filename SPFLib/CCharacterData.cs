using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace SPFLib;

/// <summary>One attack of a character, read from its data file.</summary>
public class CMove
{
    /// <summary>Button of the move.</summary>
    public EAttackKind Kind;
    /// <summary>Direction held with the button.</summary>
    public EAttackDir Dir;
    /// <summary>Damage added to the target's percent.</summary>
    public int Damage;
    /// <summary>Knockback speed at 0 %.</summary>
    public float KnockbackBase;
    /// <summary>Knockback speed added per percent (divided by the target's weight).</summary>
    public float KnockbackGrowth;
    /// <summary>Launch angle in degrees above the forward direction.</summary>
    public float Angle;
    /// <summary>Hitbox centre relative to the feet, X forward, Y down.</summary>
    public Vector2 Offset;
    /// <summary>Hitbox size.</summary>
    public Vector2 Size;
    /// <summary>Seconds before the hitbox appears.</summary>
    public float Startup;
    /// <summary>Seconds the hitbox is out.</summary>
    public float Active;
    /// <summary>Seconds after the hitbox before the character can act.</summary>
    public float Recovery;
    /// <summary>Velocity given to the user when the move starts (X forward); zero keeps it.</summary>
    public Vector2 Impulse;

    /// <summary>Whole length of the move.</summary>
    public float Duration => Startup + Active + Recovery;
}

/// <summary>A character's stats and moves, read from "Resources\Name\Name Data.xml".</summary>
public class CCharacterData
{
    /// <summary>Character name.</summary>
    public string Name;
    /// <summary>Sprite texture asset.</summary>
    public string Texture;
    /// <summary>Body width.</summary>
    public float Width;
    /// <summary>Body height.</summary>
    public float Height;
    /// <summary>Walk speed.</summary>
    public float Speed;
    /// <summary>Jump speed.</summary>
    public float Jump;
    /// <summary>Weight; heavier characters fly less far.</summary>
    public float Weight;
    /// <summary>Every move.</summary>
    public List<CMove> Moves = new List<CMove>();

    /// <summary>The move for a button and direction, falling back to the neutral one.</summary>
    public CMove FindMove(EAttackKind kind, EAttackDir dir)
    {
        CMove neutral = null;
        foreach (CMove m in Moves)
        {
            if (m.Kind == kind && m.Dir == dir)
                return m;
            if (m.Kind == kind && m.Dir == EAttackDir.Neutral)
                neutral = m;
        }
        return neutral;
    }

    /// <summary>Reads a character file, relative to the content root.</summary>
    public static CCharacterData Load(ContentManager content, string file)
    {
        XElement root = CXml.Open(content, file);
        CCharacterData d = new CCharacterData();
        d.Name = CXml.Str(root, "name", "Player");
        d.Texture = CXml.Str(root, "texture", "");
        d.Width = CXml.F(root, "width", 60);
        d.Height = CXml.F(root, "height", 90);
        d.Speed = CXml.F(root, "speed", 350);
        d.Jump = CXml.F(root, "jump", 1000);
        d.Weight = CXml.F(root, "weight", 1);
        foreach (XElement e in root.Elements("Move"))
        {
            CMove m = new CMove();
            m.Kind = Enum.Parse<EAttackKind>(CXml.Str(e, "kind", "Quick"));
            m.Dir = Enum.Parse<EAttackDir>(CXml.Str(e, "dir", "Neutral"));
            m.Damage = (int)CXml.F(e, "damage", 5);
            m.KnockbackBase = CXml.F(e, "base", 200);
            m.KnockbackGrowth = CXml.F(e, "growth", 5);
            m.Angle = CXml.F(e, "angle", 30);
            m.Offset = new Vector2(CXml.F(e, "x", 40), CXml.F(e, "y", -50));
            m.Size = new Vector2(CXml.F(e, "w", 40), CXml.F(e, "h", 30));
            m.Startup = CXml.F(e, "startup", 0.1f);
            m.Active = CXml.F(e, "active", 0.1f);
            m.Recovery = CXml.F(e, "recovery", 0.2f);
            m.Impulse = new Vector2(CXml.F(e, "dx", 0), CXml.F(e, "dy", 0));
            d.Moves.Add(m);
        }
        return d;
    }
}

/// <summary>Reads the data files.</summary>
internal static class CXml
{
    /// <summary>Opens an XML file named relative to the content root ('\' allowed; ".xml" added when
    /// there is no extension).</summary>
    public static XElement Open(ContentManager content, string file)
    {
        string path = file.Replace('\\', '/');
        if (!Path.HasExtension(path))
            path += ".xml";
        path = Path.Combine(content.RootDirectory, path);
        if (!Path.IsPathRooted(path))
            path = Path.Combine(AppContext.BaseDirectory, path);
        using (Stream s = File.OpenRead(path))
        {
            return XDocument.Load(s).Root;
        }
    }

    public static string Str(XElement e, string name, string def)
    {
        XAttribute a = e.Attribute(name);
        return a != null ? a.Value : def;
    }

    public static float F(XElement e, string name, float def)
    {
        XAttribute a = e.Attribute(name);
        return a != null ? float.Parse(a.Value, CultureInfo.InvariantCulture) : def;
    }

    public static bool B(XElement e, string name)
    {
        XAttribute a = e.Attribute(name);
        return a != null && bool.Parse(a.Value);
    }

    /// <summary>Reads "r,g,b" as a colour.</summary>
    public static Color C(XElement e, string name, Color def)
    {
        XAttribute a = e.Attribute(name);
        if (a == null)
            return def;
        string[] p = a.Value.Split(',');
        return new Color(int.Parse(p[0].Trim()), int.Parse(p[1].Trim()), int.Parse(p[2].Trim()));
    }
}
