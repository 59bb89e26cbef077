// Stands in for XNA 4.0's Microsoft.Xna.Framework.Net (types), which no package registry serves.
using System.Collections;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net;

/// <summary>Over TCP, always reliable and in order.</summary>
[Flags] public enum SendDataOptions { None = 0, Reliable = 1, InOrder = 2, ReliableInOrder = 3, Chat = 4 }
public enum NetworkSessionType { Local, SystemLink, PlayerMatch, Ranked }
public enum NetworkSessionState { Creating, Lobby, Playing }
public enum NetworkSessionEndReason { ClientSignedOut, HostEndedSession, RemovedByHost, Disconnected }
/// <summary>
/// Empty here, so properties carry nothing and never filter a search; XNA's version holds eight
/// nullable integer slots.
/// </summary>
public class NetworkSessionProperties { }
public class GamerJoinedEventArgs(NetworkGamer gamer) : EventArgs { public NetworkGamer Gamer { get; } = gamer; }
public class GamerLeftEventArgs(NetworkGamer gamer) : EventArgs { public NetworkGamer Gamer { get; } = gamer; }
public class GameStartedEventArgs : EventArgs { }
public class GameEndedEventArgs : EventArgs { }
public class NetworkSessionEndedEventArgs(NetworkSessionEndReason reason) : EventArgs
{ public NetworkSessionEndReason EndReason { get; } = reason; }
public class InviteAcceptedEventArgs(SignedInGamer gamer) : EventArgs { public SignedInGamer Gamer { get; } = gamer; }
public class NetworkException(string message) : Exception(message) { }
public class NetworkSessionJoinException(string message) : NetworkException(message) { }

public class NetworkGamer : Gamer
{
	internal bool ready;
	internal Conn Conn; // host side: the connection of a remote gamer
	internal NetworkGamer(NetworkSession s, byte id, string gamertag, bool isHost)
	{ Session = s; Id = id; Gamertag = gamertag; IsHost = isHost; }
	public byte Id { get; }
	public bool IsLocal => this is LocalNetworkGamer;
	public bool IsHost { get; }
	public bool IsReady => ready;
	public NetworkSession Session { get; }
}

public class LocalNetworkGamer : NetworkGamer
{
	internal readonly Queue<(NetworkGamer from, byte[] data)> inbox = new();
	internal LocalNetworkGamer(NetworkSession s, byte id, SignedInGamer g, bool isHost)
		: base(s, id, g.Gamertag, isHost) { SignedInGamer = g; }
	public SignedInGamer SignedInGamer { get; }
	public bool IsDataAvailable { get { lock (Session.sync) return inbox.Count > 0; } }
	public new bool IsReady { get => ready; set => Session.SetReady(this, value); }
	/// <summary>To every gamer, the sender included; empties the writer.</summary>
	public void SendData(PacketWriter data, SendDataOptions options) => Session.Send(this, data.Take(), null);
	/// <summary>To one gamer; empties the writer.</summary>
	public void SendData(PacketWriter data, SendDataOptions options, NetworkGamer recipient)
		=> Session.Send(this, data.Take(), recipient ?? throw new ArgumentNullException(nameof(recipient)));
	/// <summary>Next packet into data at position 0; its length (0 if none).</summary>
	public int ReceiveData(PacketReader data, out NetworkGamer sender)
	{
		(NetworkGamer from, byte[] bytes) p;
		lock (Session.sync) if (!inbox.TryDequeue(out p)) p = (null, []);
		sender = p.from;
		data.Fill(p.bytes);
		return p.bytes.Length;
	}
}

/// <summary>Read-only; each change swaps in a new array.</summary>
public sealed class GamerCollection<T> : IReadOnlyList<T> where T : Gamer
{
	volatile T[] items = [];
	internal void Add(T g) => items = [.. items, g];
	internal void Remove(Gamer g) => items = items.Where(x => x != g).ToArray();
	public int Count => items.Length;
	public T this[int index] => items[index];
	public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)items).GetEnumerator();
	IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

public class AvailableNetworkSession
{
	internal NetworkSessionType type;
	internal List<SignedInGamer> localGamers;
	public string HostGamertag { get; internal set; }
	public int CurrentGamerCount { get; internal set; }
	public int OpenPublicGamerSlots { get; internal set; }
}

public class AvailableNetworkSessionCollection(IList<AvailableNetworkSession> list)
	: ReadOnlyCollection<AvailableNetworkSession>(list) { }
