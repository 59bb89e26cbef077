// Stands in for XNA 4.0's Microsoft.Xna.Framework.Net (packets), which no package registry serves.
namespace Microsoft.Xna.Framework.Net;

public class PacketWriter : BinaryWriter
{
	public PacketWriter() : base(new MemoryStream()) { }
	public int Length => (int)BaseStream.Length;
	public int Position { get => (int)BaseStream.Position; set => BaseStream.Position = value; }
	public void Write(Vector2 value) { Write(value.X); Write(value.Y); }
	public void Write(Color value) => Write(value.PackedValue);
	/// <summary>
	/// Copies the written bytes out, then empties the stream so the next packet starts at length
	/// zero.
	/// </summary>
	internal byte[] Take() { Flush(); var ms = (MemoryStream)BaseStream; byte[] data = ms.ToArray(); ms.SetLength(0); return data; }
}

public class PacketReader : BinaryReader
{
	public PacketReader() : base(new MemoryStream()) { }
	public int Length => (int)BaseStream.Length;
	public int Position { get => (int)BaseStream.Position; set => BaseStream.Position = value; }
	public Vector2 ReadVector2() => new Vector2(ReadSingle(), ReadSingle());
	public Color ReadColor() => new Color(ReadUInt32());
	internal void Fill(byte[] data) { var ms = (MemoryStream)BaseStream; ms.SetLength(0); ms.Write(data); ms.Position = 0; }
}
