// Stands in for XNA 4.0's Microsoft.Xna.Framework.Net (sessions), which no package registry serves.
using System.Collections.Concurrent;
using System.Net.Sockets;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net;

/// <summary>Local: in-process; others: TCP through the relaying host. Events fire in Update.</summary>
public sealed class NetworkSession : IDisposable
{
	// Frames to the host: F find, J join, A add gamer, D data, R ready. To clients: d description,
	// W welcome, X rejected, j joined, l left, r ready, s state, D data, E end.
	const byte All = 255;
	internal readonly object sync = new();
	readonly List<Action> events = new();
	readonly ConcurrentQueue<(Conn c, byte[] f)> incoming = new();
	readonly List<Conn> clients = new(); // host side (empty on clients)
	readonly Queue<SignedInGamer> pendingAdds = new(); // client side: local gamers awaiting the host
	TcpListener listener;
	Conn server; // client side
	bool ended;
	int nextId;

	NetworkSession(NetworkSessionType type, int max, bool isHost)
	{ SessionType = type; MaxGamers = max; IsHost = isHost; SessionState = NetworkSessionState.Lobby; }

	/// <summary>
	/// Raised here only through SimulateInviteAccepted, never by a Guide action as in XNA.
	/// </summary>
	public static event EventHandler<InviteAcceptedEventArgs> InviteAccepted;
	/// <summary>The first Update also reports the gamers present at Create/Join.</summary>
	public event EventHandler<GamerJoinedEventArgs> GamerJoined;
	public event EventHandler<GamerLeftEventArgs> GamerLeft;
	public event EventHandler<GameStartedEventArgs> GameStarted;
	public event EventHandler<GameEndedEventArgs> GameEnded;
	public event EventHandler<NetworkSessionEndedEventArgs> SessionEnded;
	/// <summary>Always true for Local.</summary>
	public bool IsHost { get; }
	public NetworkSessionType SessionType { get; }
	public NetworkSessionState SessionState { get; private set; }
	public NetworkGamer Host { get; private set; }
	public GamerCollection<LocalNetworkGamer> LocalGamers { get; } = new();
	public GamerCollection<NetworkGamer> RemoteGamers { get; } = new();
	public GamerCollection<NetworkGamer> AllGamers { get; } = new();
	public int MaxGamers { get; private set; }
	public bool IsEveryoneReady => AllGamers.Count > 0 && AllGamers.All(g => g.IsReady);
	public bool IsDisposed { get; private set; }
	public NetworkGamer FindGamerById(byte id) => AllGamers.FirstOrDefault(g => g.Id == id);
	internal static void SimulateInviteAccepted(SignedInGamer g) => InviteAccepted?.Invoke(null, new InviteAcceptedEventArgs(g));
	internal static void ClearInviteAccepted() => InviteAccepted = null;

	/// <summary>Network types listen on XNA_NET_PORT (NetworkException if taken).</summary>
	public static NetworkSession Create(NetworkSessionType sessionType, IEnumerable<SignedInGamer> localGamers,
		int maxGamers, int privateGamerSlots, NetworkSessionProperties sessionProperties)
	{
		var list = localGamers.Where(g => g != null).ToList();
		if (list.Count == 0) throw new ArgumentException("No local gamers.", nameof(localGamers));
		// privateGamerSlots and sessionProperties are ignored and maxGamers is silently capped at
		// 250; XNA reserves the private slots for invited gamers and stores the properties with
		// the session.
		var s = new NetworkSession(sessionType, Math.Min(maxGamers, 250), true);
		if (sessionType != NetworkSessionType.Local) s.Listen();
		lock (s.sync) foreach (var g in list) s.AddGamer(new LocalNetworkGamer(s, s.NextId(), g, s.AllGamers.Count == 0));
		s.Host = s.LocalGamers[0];
		return s;
	}

	public static NetworkSession EndCreate(IAsyncResult result) => ((Task<NetworkSession>)result).GetAwaiter().GetResult();

	/// <summary>Asks the configured address for an open session of this type.</summary>
	public static AvailableNetworkSessionCollection Find(NetworkSessionType sessionType,
		IEnumerable<SignedInGamer> localGamers, NetworkSessionProperties searchProperties)
	{
		var found = new List<AvailableNetworkSession>();
		// searchProperties is ignored, a Local search always returns nothing, and only the one
		// configured address is asked, with any failure counted as no session; XNA searches the
		// network for every matching session.
		if (sessionType != NetworkSessionType.Local)
			try
			{
				Conn.Connect(Conn.Msg('F', (byte)sessionType), out var f).Close();
				if (f?[0] == 'd' && Reader(f) is var r && r.ReadBoolean())
					found.Add(new AvailableNetworkSession { type = sessionType, localGamers = localGamers.ToList(),
						HostGamertag = r.ReadString(), CurrentGamerCount = r.ReadInt32(), OpenPublicGamerSlots = r.ReadInt32() });
			}
			catch { }
		return new AvailableNetworkSessionCollection(found);
	}

	/// <summary>Throws NetworkSessionJoinException when full or gone.</summary>
	public static NetworkSession Join(AvailableNetworkSession session) => JoinAt((byte)session.type, session.localGamers);
	/// <summary>Whatever type the configured address hosts.</summary>
	public static NetworkSession JoinInvited(IEnumerable<SignedInGamer> localGamers) => JoinAt(All, localGamers);

	static NetworkSession JoinAt(byte type, IEnumerable<SignedInGamer> localGamers)
	{
		var list = localGamers.Where(g => g != null).ToList();
		var msg = Conn.Msg('J', [type, (byte)list.Count, .. list.Select(g => g.Gamertag)]);
		Conn c; byte[] f;
		try { c = Conn.Connect(msg, out f); } catch { throw new NetworkSessionJoinException("The session is gone."); }
		if (f?[0] != 'W') { c.Close(); throw new NetworkSessionJoinException(f?[0] == 'X' ? Reader(f).ReadString() : "The host did not answer."); }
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

	/// <summary>On a client the gamer appears once the host confirms.</summary>
	public void AddLocalGamer(SignedInGamer gamer)
	{
		lock (sync)
			if (AllGamers.Count + pendingAdds.Count >= MaxGamers) throw new InvalidOperationException("The session is full.");
			else if (server == null) AddGamer(new LocalNetworkGamer(this, NextId(), gamer, false));
			else { pendingAdds.Enqueue(gamer); server.Send(Conn.Msg('A', gamer.Gamertag)); }
	}

	/// <summary>Host only; reaches every machine.</summary>
	public void StartGame() => ChangeState(NetworkSessionState.Lobby, NetworkSessionState.Playing);
	/// <summary>Host only; also clears ready flags.</summary>
	public void EndGame() => ChangeState(NetworkSessionState.Playing, NetworkSessionState.Lobby);

	void ChangeState(NetworkSessionState from, NetworkSessionState to)
	{
		lock (sync)
			if (IsHost && SessionState == from) SetState(to);
			else throw new InvalidOperationException($"Only the host can do this, in the {from} state.");
	}

	public void Update()
	{
		if (IsDisposed) return;
		while (incoming.TryDequeue(out var m))
			lock (sync) if (IsHost) HostHandle(m.c, m.f); else ClientHandle(m.f);
		Action[] ev;
		lock (sync) { ev = events.ToArray(); events.Clear(); }
		foreach (var e in ev) if (!IsDisposed) e();
	}

	/// <summary>The host leaving ends the session for everyone.</summary>
	public void Dispose()
	{
		lock (sync)
		{
			if (IsDisposed) return;
			IsDisposed = true;
			listener?.Stop(); server?.Close();
			Broadcast('E');
			foreach (var c in clients) c.Close();
			clients.Clear();
		}
	}

	internal void Send(LocalNetworkGamer from, byte[] data, NetworkGamer to)
	{
		lock (sync)
		{
			ObjectDisposedException.ThrowIf(IsDisposed, this);
			if (server == null) Route(from, to?.Id ?? All, data);
			else if (to is LocalNetworkGamer) Deliver(from, to.Id, data);
			else server.Send(DataMsg(from.Id, to?.Id ?? All, data));
		}
	}

	internal void SetReady(LocalNetworkGamer g, bool ready)
	{
		lock (sync)
			if (g.ready == ready) return;
			else if (server == null) SetReadyCore(g, ready);
			else { g.ready = ready; server.Send(Conn.Msg('R', g.Id, ready)); }
	}

	static BinaryReader Reader(byte[] f) => new(new MemoryStream(f, 1, f.Length - 1));
	static byte[] DataMsg(byte from, byte to, byte[] data) => Conn.Msg('D', from, to, data.Length, data);
	static object[] WriteGamer(NetworkGamer g, bool yours) => [g.Id, g.Gamertag, g.IsHost, g.ready, yours];
	void Broadcast(char kind, params object[] parts) { foreach (var c in clients) c.Send(Conn.Msg(kind, parts)); }
	void Deliver(NetworkGamer from, byte to, byte[] data)
	{ foreach (var l in LocalGamers) if (to == All || l.Id == to) l.inbox.Enqueue((from, data)); }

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
		foreach (var c in clients) c.Send(Conn.Msg('j', WriteGamer(g, g.Conn == c)));
	}

	void RemoveGamer(NetworkGamer g)
	{
		AllGamers.Remove(g); LocalGamers.Remove(g); RemoteGamers.Remove(g);
		events.Add(() => GamerLeft?.Invoke(this, new GamerLeftEventArgs(g)));
		Broadcast('l', g.Id);
	}

	void SetReadyCore(NetworkGamer g, bool ready) { g.ready = ready; Broadcast('r', g.Id, ready); }

	void SetState(NetworkSessionState state)
	{
		SessionState = state;
		if (state == NetworkSessionState.Playing) events.Add(() => GameStarted?.Invoke(this, new GameStartedEventArgs()));
		else { foreach (var g in AllGamers) g.ready = false; events.Add(() => GameEnded?.Invoke(this, new GameEndedEventArgs())); }
		Broadcast('s', (byte)state);
	}

	// Host side.
	void Listen()
	{
		var l = TcpListener.Create(Conn.Port);
		try { l.Start(); }
		catch (SocketException e) { l.Stop(); throw new NetworkException($"Cannot host on port {Conn.Port}: {e.Message}"); }
		listener = l;
		new Thread(() => { try { while (true) new Conn(l.AcceptTcpClient()).StartReading(OnHostFrame); } catch { } })
		{ IsBackground = true }.Start();
	}

	// On a reader thread: Find and Join are answered at once (the host's game thread may be
	// blocked in a Join of its own); everything else waits for Update.
	void OnHostFrame(Conn c, byte[] f)
	{
		if (f?[0] is not ((byte)'F' or (byte)'J')) { incoming.Enqueue((c, f)); return; }
		var r = Reader(f);
		lock (sync)
		{
			byte type = r.ReadByte();
			bool gone = IsDisposed || (type != All && type != (byte)SessionType);
			var tags = new string[f[0] == 'J' ? r.ReadByte() : 0];
			for (int i = 0; i < tags.Length; i++) tags[i] = r.ReadString();
			string err = gone ? "The session is gone." : AllGamers.Count + tags.Length > MaxGamers ? "The session is full." : null;
			if (f[0] == 'F' || err != null)
			{
				c.Send(f[0] == 'J' ? Conn.Msg('X', err) : Conn.Msg('d', !gone, Host?.Gamertag ?? "", AllGamers.Count, MaxGamers - AllGamers.Count));
				c.Close();
				return;
			}
			foreach (var tag in tags) AddGamer(new NetworkGamer(this, NextId(), tag, false) { Conn = c });
			c.Send(Conn.Msg('W', [(byte)SessionType, (byte)SessionState, MaxGamers, (byte)AllGamers.Count,
				.. AllGamers.SelectMany(g => WriteGamer(g, g.Conn == c))]));
			clients.Add(c);
		}
	}

	void HostHandle(Conn c, byte[] f)
	{
		if (f == null) { clients.Remove(c); foreach (var g in AllGamers.Where(g => g.Conn == c)) RemoveGamer(g); return; }
		var r = Reader(f);
		if (f[0] == 'A') { if (AllGamers.Count < MaxGamers) AddGamer(new NetworkGamer(this, NextId(), r.ReadString(), false) { Conn = c }); return; }
		var from = FindGamerById(r.ReadByte());
		if (from == null || from.Conn != c) return;
		if (f[0] == 'R') SetReadyCore(from, r.ReadBoolean());
		if (f[0] == 'D') Route(from, r.ReadByte(), r.ReadBytes(r.ReadInt32()));
	}

	void Route(NetworkGamer from, byte to, byte[] data)
	{
		Deliver(from, to, data);
		var m = DataMsg(from.Id, to, data);
		foreach (var c in clients) if (to == All || FindGamerById(to)?.Conn == c) c.Send(m);
	}

	// Client side.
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
			ended = true; server.Close();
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
		if (f[0] == 'D') Deliver(g, r.ReadByte(), r.ReadBytes(r.ReadInt32()));
	}
}
