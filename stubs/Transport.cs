// Stands in for XNA 4.0's Microsoft.Xna.Framework.Net (TCP transport), which no package registry serves.
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace Microsoft.Xna.Framework.Net;

/// <summary>One TCP connection carrying frames: Int32 length, then a kind byte and its body.</summary>
internal sealed class Conn
{
    readonly TcpClient tcp;
    readonly NetworkStream stream;
    readonly object sendLock = new();

    internal Conn(TcpClient client) { tcp = client; tcp.NoDelay = true; stream = tcp.GetStream(); }

    internal static string Address => Environment.GetEnvironmentVariable("XNA_NET_HOST") is { Length: > 0 } h ? h : "localhost";
    internal static int Port => int.TryParse(Environment.GetEnvironmentVariable("XNA_NET_PORT"), out int p) ? p : 31400;

    /// <summary>Connects to the configured address (3 s at most); reads then time out after 5 s.</summary>
    internal static Conn Connect()
    {
        var client = new TcpClient();
        try { if (!client.ConnectAsync(Address, Port).Wait(3000)) throw new TimeoutException(); }
        catch { client.Dispose(); throw; }
        var c = new Conn(client);
        c.stream.ReadTimeout = 5000;
        return c;
    }

    internal static byte[] Msg(char kind, Action<BinaryWriter> body = null)
    {
        var ms = new MemoryStream();
        ms.WriteByte((byte)kind);
        body?.Invoke(new BinaryWriter(ms));
        return ms.ToArray();
    }

    internal void Send(byte[] body)
    {
        var frame = new byte[body.Length + 4];
        BitConverter.TryWriteBytes(frame, body.Length);
        body.CopyTo(frame, 4);
        lock (sendLock)
            try { stream.Write(frame); } catch (Exception) { Close(); }
    }

    /// <summary>Reads one frame; null when the connection is gone.</summary>
    internal byte[] Read()
    {
        try
        {
            var head = new byte[4];
            stream.ReadExactly(head);
            int n = BitConverter.ToInt32(head);
            var body = new byte[n is > 0 and < 1 << 24 ? n : throw new IOException()];
            stream.ReadExactly(body);
            return body;
        }
        catch (Exception) { return null; }
    }

    /// <summary>Feeds every frame to sink on a background thread, then null at the end.</summary>
    internal void StartReading(Action<Conn, byte[]> sink)
    {
        stream.ReadTimeout = Timeout.Infinite;
        new Thread(() =>
        {
            try { for (byte[] f; (f = Read()) != null;) sink(this, f); sink(this, null); }
            catch (Exception) { Close(); } // a malformed frame drops the connection
        }) { IsBackground = true }.Start();
    }

    internal void Close()
    {
        try { tcp.Client.Shutdown(SocketShutdown.Both); } catch (Exception) { }
        tcp.Close();
    }
}
