// Stands in for XNA 4.0's Microsoft.Xna.Framework.Net (packets), which no package registry serves.
using System.IO;

namespace Microsoft.Xna.Framework.Net;

/// <summary>Builds a packet to send.</summary>
public class PacketWriter : BinaryWriter
{
    /// <summary>Creates an empty writer.</summary>
    public PacketWriter() : base(new MemoryStream()) { }
    /// <summary>Bytes written.</summary>
    public int Length => (int)BaseStream.Length;
    /// <summary>Write position.</summary>
    public int Position { get => (int)BaseStream.Position; set => BaseStream.Position = value; }
    /// <summary>Writes X then Y as floats.</summary>
    public void Write(Vector2 value) { Write(value.X); Write(value.Y); }
    /// <summary>Writes the packed colour value.</summary>
    public void Write(Color value) => Write(value.PackedValue);

    internal byte[] Take()
    {
        Flush();
        var ms = (MemoryStream)BaseStream;
        byte[] data = ms.ToArray();
        ms.SetLength(0);
        return data;
    }
}

/// <summary>Reads a received packet.</summary>
public class PacketReader : BinaryReader
{
    /// <summary>Creates an empty reader.</summary>
    public PacketReader() : base(new MemoryStream()) { }
    /// <summary>Bytes in the packet.</summary>
    public int Length => (int)BaseStream.Length;
    /// <summary>Read position.</summary>
    public int Position { get => (int)BaseStream.Position; set => BaseStream.Position = value; }
    /// <summary>Reads a Vector2 (X then Y).</summary>
    public Vector2 ReadVector2() => new Vector2(ReadSingle(), ReadSingle());
    /// <summary>Reads a packed colour value.</summary>
    public Color ReadColor() => new Color(ReadUInt32());

    internal void Fill(byte[] data)
    {
        var ms = (MemoryStream)BaseStream;
        ms.SetLength(0);
        ms.Write(data);
        ms.Position = 0;
    }
}
