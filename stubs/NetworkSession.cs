// Stands in for XNA 4.0's Microsoft.Xna.Framework.Net (sessions), which no package registry serves.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net;

/// <summary>A multiplayer session: Local ones live in this process, the others connect copies of the
/// game over TCP through the host, which relays every packet. Events are raised from Update.</summary>
public sealed class NetworkSession : IDisposable
{
    // Frame kinds. To the host: F find, J join, A add gamer, D data, R ready.
    // To clients: d description, W welcome, X rejected, j joined, l left, r ready, s state, D data, E end.
    const byte All = 255;
    internal readonly object sync = new();
    readonly List<Action> events = new();
    readonly ConcurrentQueue<(Conn c, byte[] f)> incoming = new();
    readonly List<Conn> clients = new(); // host side; empty on clients
    readonly Queue<SignedInGamer> pendingAdds = new(); // client side: local gamers the host has not yet confirmed
    TcpListener listener;
    Conn server; // client side
    bool ended;
    int nextId;

    NetworkSession(NetworkSessionType type, int max, bool isHost)
    { SessionType = type; MaxGamers = max; IsHost = isHost; SessionState = NetworkSessionState.Lobby; }

    /// <summary>A gamer accepted an invitation on the dashboard.</summary>
    public static event EventHandler<InviteAcceptedEventArgs> InviteAccepted;
    /// <summary>A gamer joined (the first Update also reports those present at Create/Join).</summary>
    public event EventHandler<GamerJoinedEventArgs> GamerJoined;
    /// <summary>A gamer left.</summary>
    public event EventHandler<GamerLeftEventArgs> GamerLeft;
    /// <summary>Lobby -> Playing.</summary>
    public event EventHandler<GameStartedEventArgs> GameStarted;
    /// <summary>Playing -> Lobby.</summary>
    public event EventHandler<GameEndedEventArgs> GameEnded;
    /// <summary>The session ended for this machine.</summary>
    public event EventHandler<NetworkSessionEndedEventArgs> SessionEnded;

    /// <summary>True on the hosting machine (always for Local).</summary>
    public bool IsHost { get; }
    /// <summary>Kind of session.</summary>
    public NetworkSessionType SessionType { get; }
    /// <summary>Lobby or Playing.</summary>
    public NetworkSessionState SessionState { get; private set; }
    /// <summary>The hosting gamer (a LocalNetworkGamer on the host machine).</summary>
    public NetworkGamer Host { get; private set; }
    /// <summary>Gamers on this machine.</summary>
    public GamerCollection<LocalNetworkGamer> LocalGamers { get; } = new();
    /// <summary>Gamers on other machines.</summary>
    public GamerCollection<NetworkGamer> RemoteGamers { get; } = new();
    /// <summary>Every gamer.</summary>
    public GamerCollection<NetworkGamer> AllGamers { get; } = new();
    /// <summary>Most gamers allowed.</summary>
    public int MaxGamers { get; private set; }
    /// <summary>True when every gamer is ready.</summary>
    public bool IsEveryoneReady => AllGamers.Count > 0 && AllGamers.All(g => g.IsReady);
    /// <summary>True once disposed.</summary>
    public bool IsDisposed { get; private set; }
    /// <summary>The gamer with that id, or null.</summary>
    public NetworkGamer FindGamerById(byte id) => AllGamers.FirstOrDefault(g => g.Id == id);

    internal static void SimulateInviteAccepted(SignedInGamer g) => InviteAccepted?.Invoke(null, new InviteAcceptedEventArgs(g));

    /// <summary>Hosts a session; network types listen on XNA_NET_PORT (NetworkException if taken).</summary>
    public static NetworkSession Create(NetworkSessionType sessionType, IEnumerable<SignedInGamer> localGamers,
        int maxGamers, int privateGamerSlots, NetworkSessionProperties sessionProperties)
    {
        var list = localGamers.Where(g => g != null).ToList();
        if (list.Count == 0) throw new ArgumentException("No local gamers.", nameof(localGamers));
        var s = new NetworkSession(sessionType, Math.Min(maxGamers, 250), true);
        if (sessionType != NetworkSessionType.Local) s.Listen();
        lock (s.sync) foreach (var g in list) s.AddGamer(new LocalNetworkGamer(s, s.NextId(), g, s.AllGamers.Count == 0));
        s.Host = s.LocalGamers[0];
        return s;
    }

    /// <summary>Ends a create run as a Task&lt;NetworkSession&gt;, rethrowing its exception.</summary>
    public static NetworkSession EndCreate(IAsyncResult result) => ((Task<NetworkSession>)result).GetAwaiter().GetResult();

    /// <summary>Asks the configured address for its open session of this type; empty when none answers.</summary>
    public static AvailableNetworkSessionCollection Find(NetworkSessionType sessionType,
        IEnumerable<SignedInGamer> localGamers, NetworkSessionProperties searchProperties)
    {
        var found = new List<AvailableNetworkSession>();
        if (sessionType != NetworkSessionType.Local)
            try
            {
                var c = Conn.Connect();
                c.Send(Conn.Msg('F', w => w.Write((byte)sessionType)));
                var f = c.Read();
                c.Close();
                var r = f?[0] == 'd' ? Reader(f) : null;
                if (r != null && r.ReadBoolean())
                    found.Add(new AvailableNetworkSession { type = sessionType, localGamers = localGamers.ToList(),
                        HostGamertag = r.ReadString(), CurrentGamerCount = r.ReadInt32(), OpenPublicGamerSlots = r.ReadInt32() });
            }
            catch (Exception) { }
        return new AvailableNetworkSessionCollection(found);
    }

    /// <summary>Joins a found session (NetworkSessionJoinException when full or gone).</summary>
    public static NetworkSession Join(AvailableNetworkSession session) => JoinAt((byte)session.type, session.localGamers);

    /// <summary>Joins the session at the configured address, whatever its type.</summary>
    public static NetworkSession JoinInvited(IEnumerable<SignedInGamer> localGamers) => JoinAt(All, localGamers);

    static NetworkSession JoinAt(byte type, IEnumerable<SignedInGamer> localGamers)
    {
        var list = localGamers.Where(g => g != null).ToList();
        Conn c;
        try { c = Conn.Connect(); } catch (Exception) { throw new NetworkSessionJoinException("The session is gone."); }
        c.Send(Conn.Msg('J', w => { w.Write(type); w.Write((byte)list.Count); foreach (var g in list) w.Write(g.Gamertag); }));
        var f = c.Read();
        if (f?[0] != 'W')
        {
            c.Close();
            throw new NetworkSessionJoinException(f?[0] == 'X' ? Reader(f).ReadString() : "The host did not answer.");
        }
        var r = Reader(f);
        var s = new NetworkSession((NetworkSessionType)r.ReadByte(), 0, false) { server = c };
        lock (s.sync)
        {
            s.SessionState = (NetworkSessionState)r.ReadByte();
            s.MaxGamers = r.ReadInt32();
            foreach (var g in list) s.pendingAdds.Enqueue(g);
            for (int n = r.ReadByte(); n > 0; n--) s.ReadGamer(r);
        }
        c.StartReading((_, frame) => s.incoming.Enqueue((c, frame)));
        return s;
    }

    /// <summary>Adds another local player (on a client it appears once the host confirms).</summary>
    public void AddLocalGamer(SignedInGamer gamer)
    {
        lock (sync)
        {
            if (AllGamers.Count + pendingAdds.Count >= MaxGamers) throw new InvalidOperationException("The session is full.");
            if (server == null) AddGamer(new LocalNetworkGamer(this, NextId(), gamer, false));
            else { pendingAdds.Enqueue(gamer); server.Send(Conn.Msg('A', w => w.Write(gamer.Gamertag))); }
        }
    }

    /// <summary>Lobby -> Playing on every machine (host only).</summary>
    public void StartGame() => ChangeState(NetworkSessionState.Lobby, NetworkSessionState.Playing);

    /// <summary>Playing -> Lobby on every machine, clearing ready flags (host only).</summary>
    public void EndGame() => ChangeState(NetworkSessionState.Playing, NetworkSessionState.Lobby);

    void ChangeState(NetworkSessionState from, NetworkSessionState to)
    {
        lock (sync)
            if (IsHost && SessionState == from) SetState(to);
            else throw new InvalidOperationException($"Only the host can do this, in the {from} state.");
    }

    /// <summary>Pumps the network and raises the events.</summary>
    public void Update()
    {
        if (IsDisposed) return;
        while (incoming.TryDequeue(out var m))
            lock (sync) if (IsHost) HostHandle(m.c, m.f); else ClientHandle(m.f);
        Action[] ev;
        lock (sync) { ev = events.ToArray(); events.Clear(); }
        foreach (var e in ev) if (!IsDisposed) e();
    }

    /// <summary>Leaves; the host leaving ends the session for everyone.</summary>
    public void Dispose()
    {
        lock (sync)
        {
            if (IsDisposed) return;
            IsDisposed = true;
            listener?.Stop();
            foreach (var c in clients) { c.Send(Conn.Msg('E')); c.Close(); }
            clients.Clear();
            server?.Close();
        }
    }

    internal void Send(LocalNetworkGamer from, byte[] data, NetworkGamer to)
    {
        lock (sync)
        {
            ObjectDisposedException.ThrowIf(IsDisposed, this);
            if (server == null) Route(from, to?.Id ?? All, data);
            else if (to is LocalNetworkGamer l) l.inbox.Enqueue((from, data));
            else server.Send(DataMsg(from.Id, to?.Id ?? All, data));
        }
    }

    internal void SetReady(LocalNetworkGamer g, bool ready)
    {
        lock (sync)
            if (g.ready != ready)
            {
                if (server == null) SetReadyCore(g, ready);
                else { g.ready = ready; server.Send(Conn.Msg('R', w => { w.Write(g.Id); w.Write(ready); })); }
            }
    }

    // Shared by host and client, under the lock. On a client `clients` is empty, so nothing is sent.
    static BinaryReader Reader(byte[] f) => new(new MemoryStream(f, 1, f.Length - 1));

    static byte[] DataMsg(byte from, byte to, byte[] data)
        => Conn.Msg('D', w => { w.Write(from); w.Write(to); w.Write(data.Length); w.Write(data); });

    byte NextId()
    {
        while (FindGamerById((byte)(nextId % 255)) != null) nextId++;
        return (byte)(nextId++ % 255);
    }

    void AddGamer(NetworkGamer g)
    {
        AllGamers.Add(g);
        if (g is LocalNetworkGamer l) LocalGamers.Add(l); else RemoteGamers.Add(g);
        events.Add(() => GamerJoined?.Invoke(this, new GamerJoinedEventArgs(g)));
        foreach (var c in clients) c.Send(Conn.Msg('j', w => WriteGamer(w, g, g.Conn == c)));
    }

    void RemoveGamer(NetworkGamer g)
    {
        AllGamers.Remove(g); LocalGamers.Remove(g); RemoteGamers.Remove(g);
        events.Add(() => GamerLeft?.Invoke(this, new GamerLeftEventArgs(g)));
        foreach (var c in clients) c.Send(Conn.Msg('l', w => w.Write(g.Id)));
    }

    void SetReadyCore(NetworkGamer g, bool ready)
    {
        g.ready = ready;
        foreach (var c in clients) c.Send(Conn.Msg('r', w => { w.Write(g.Id); w.Write(ready); }));
    }

    void SetState(NetworkSessionState state)
    {
        SessionState = state;
        if (state == NetworkSessionState.Playing) events.Add(() => GameStarted?.Invoke(this, new GameStartedEventArgs()));
        else
        {
            foreach (var g in AllGamers) g.ready = false;
            events.Add(() => GameEnded?.Invoke(this, new GameEndedEventArgs()));
        }
        foreach (var c in clients) c.Send(Conn.Msg('s', w => w.Write((byte)state)));
    }

    // ---- host side ----
    void Listen()
    {
        var l = TcpListener.Create(Conn.Port);
        try { l.Start(); }
        catch (SocketException e) { l.Stop(); throw new NetworkException($"Cannot host on port {Conn.Port}: {e.Message}"); }
        listener = l;
        new Thread(() =>
        {
            try { while (true) new Conn(l.AcceptTcpClient()).StartReading(OnHostFrame); } catch (Exception) { }
        }) { IsBackground = true }.Start();
    }

    // On a reader thread: Find and Join are answered at once (the host's game thread may be blocked
    // in a Join of its own); everything else waits for Update.
    void OnHostFrame(Conn c, byte[] f)
    {
        if (f?[0] is not ((byte)'F' or (byte)'J')) { incoming.Enqueue((c, f)); return; }
        var r = Reader(f);
        lock (sync)
        {
            byte type = r.ReadByte();
            bool gone = IsDisposed || (type != All && type != (byte)SessionType);
            if (f[0] == 'F')
            {
                c.Send(Conn.Msg('d', w => { w.Write(!gone); w.Write(Host?.Gamertag ?? ""); w.Write(AllGamers.Count); w.Write(MaxGamers - AllGamers.Count); }));
                c.Close();
                return;
            }
            var tags = new string[r.ReadByte()];
            for (int i = 0; i < tags.Length; i++) tags[i] = r.ReadString();
            string err = gone ? "The session is gone." : AllGamers.Count + tags.Length > MaxGamers ? "The session is full." : null;
            if (err != null) { c.Send(Conn.Msg('X', w => w.Write(err))); c.Close(); return; }
            foreach (var tag in tags) AddGamer(new NetworkGamer(this, NextId(), tag, false) { Conn = c });
            c.Send(Conn.Msg('W', w =>
            {
                w.Write((byte)SessionType); w.Write((byte)SessionState); w.Write(MaxGamers); w.Write((byte)AllGamers.Count);
                foreach (var g in AllGamers) WriteGamer(w, g, g.Conn == c);
            }));
            clients.Add(c);
        }
    }

    static void WriteGamer(BinaryWriter w, NetworkGamer g, bool yours)
    { w.Write(g.Id); w.Write(g.Gamertag); w.Write(g.IsHost); w.Write(g.ready); w.Write(yours); }

    void HostHandle(Conn c, byte[] f)
    {
        if (f == null)
        {
            clients.Remove(c);
            foreach (var g in AllGamers.Where(g => g.Conn == c).ToList()) RemoveGamer(g);
            return;
        }
        var r = Reader(f);
        if (f[0] == 'A') { if (AllGamers.Count < MaxGamers) AddGamer(new NetworkGamer(this, NextId(), r.ReadString(), false) { Conn = c }); return; }
        var from = FindGamerById(r.ReadByte());
        if (from == null || from.Conn != c) return;
        if (f[0] == 'R') SetReadyCore(from, r.ReadBoolean());
        if (f[0] == 'D') { byte to = r.ReadByte(); Route(from, to, r.ReadBytes(r.ReadInt32())); }
    }

    void Route(NetworkGamer from, byte to, byte[] data)
    {
        foreach (var l in LocalGamers) if (to == All || l.Id == to) l.inbox.Enqueue((from, data));
        var m = DataMsg(from.Id, to, data);
        foreach (var c in clients) if (to == All || FindGamerById(to)?.Conn == c) c.Send(m);
    }

    // ---- client side ----
    void ReadGamer(BinaryReader r)
    {
        byte id = r.ReadByte();
        string tag = r.ReadString();
        bool host = r.ReadBoolean(), ready = r.ReadBoolean(), mine = r.ReadBoolean();
        var g = mine && pendingAdds.Count > 0 ? new LocalNetworkGamer(this, id, pendingAdds.Dequeue(), host) : new NetworkGamer(this, id, tag, host);
        g.ready = ready;
        AddGamer(g);
        if (host) Host = g;
    }

    void ClientHandle(byte[] f)
    {
        if (f == null || f[0] == 'E')
        {
            if (ended) return;
            ended = true;
            server.Close();
            var why = f == null ? NetworkSessionEndReason.Disconnected : NetworkSessionEndReason.HostEndedSession;
            events.Add(() => SessionEnded?.Invoke(this, new NetworkSessionEndedEventArgs(why)));
            return;
        }
        var r = Reader(f);
        if (f[0] == 'j') { ReadGamer(r); return; }
        if (f[0] == 's') { SetState((NetworkSessionState)r.ReadByte()); return; }
        var g = FindGamerById(r.ReadByte());
        if (g == null) return;
        if (f[0] == 'l') RemoveGamer(g);
        if (f[0] == 'r') g.ready = r.ReadBoolean();
        if (f[0] == 'D')
        {
            byte to = r.ReadByte();
            var data = r.ReadBytes(r.ReadInt32());
            foreach (var l in LocalGamers) if (to == All || l.Id == to) l.inbox.Enqueue((g, data));
        }
    }
}
