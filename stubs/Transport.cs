// Stands in for XNA 4.0's Microsoft.Xna.Framework.Net (TCP transport), which no package registry serves.
using System.Net.Sockets;

namespace Microsoft.Xna.Framework.Net;

// A TCP connection carrying frames: Int32 length, kind byte, body.
internal sealed class Conn
{
	readonly TcpClient tcp;
	readonly NetworkStream stream;
	readonly object sendLock = new();

	internal Conn(TcpClient client) { tcp = client; tcp.NoDelay = true; stream = tcp.GetStream(); }

	internal static string Address => Environment.GetEnvironmentVariable("XNA_NET_HOST") is { Length: > 0 } h ? h : "localhost";
	internal static int Port => int.TryParse(Environment.GetEnvironmentVariable("XNA_NET_PORT"), out int p) ? p : 31400;

	// Connects (3 s at most), sends msg, reads the reply (5 s; null if none).
	internal static Conn Connect(byte[] msg, out byte[] reply)
	{
		var client = new TcpClient();
		try { if (!client.ConnectAsync(Address, Port).Wait(3000)) throw new TimeoutException(); }
		catch { client.Dispose(); throw; }
		var c = new Conn(client);
		c.stream.ReadTimeout = 5000;
		c.Send(msg);
		reply = c.Read();
		return c;
	}

	// Kind, then each part (a byte, bool, int, string or byte[]).
	internal static byte[] Msg(char kind, params object[] parts)
	{
		var ms = new MemoryStream();
		var w = new BinaryWriter(ms);
		w.Write((byte)kind);
		foreach (var p in parts)
			switch (p) { case byte b: w.Write(b); break; case bool v: w.Write(v); break; case int n: w.Write(n); break;
				case string s: w.Write(s); break; default: w.Write((byte[])p); break; }
		return ms.ToArray();
	}

	internal void Send(byte[] body)
	{
		lock (sendLock)
			try { stream.Write([.. BitConverter.GetBytes(body.Length), .. body]); } catch { Close(); }
	}

	// One frame; null when the connection is gone.
	internal byte[] Read()
	{
		try
		{
			var head = new byte[4];
			stream.ReadExactly(head);
			var body = new byte[BitConverter.ToInt32(head) is var n and > 0 and < 1 << 24 ? n : throw new IOException()];
			stream.ReadExactly(body);
			return body;
		}
		catch { return null; }
	}

	// Feeds every frame, then null, to sink on a background thread.
	internal void StartReading(Action<Conn, byte[]> sink)
	{
		stream.ReadTimeout = Timeout.Infinite;
		new Thread(() =>
		{
			try { for (byte[] f; (f = Read()) != null;) sink(this, f); sink(this, null); }
			catch { Close(); } // a malformed frame drops the connection
		}) { IsBackground = true }.Start();
	}

	internal void Close()
	{
		try { tcp.Client.Shutdown(SocketShutdown.Both); } catch { }
		tcp.Close();
	}
}
