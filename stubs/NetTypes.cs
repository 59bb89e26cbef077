// Stands in for XNA 4.0's Microsoft.Xna.Framework.Net (types), which no package registry serves.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net;

/// <summary>Delivery options (over TCP always reliable and in order).</summary>
[Flags] public enum SendDataOptions { None = 0, Reliable = 1, InOrder = 2, ReliableInOrder = 3, Chat = 4 }
/// <summary>Kind of session.</summary>
public enum NetworkSessionType { Local, SystemLink, PlayerMatch, Ranked }
/// <summary>Stage of a session.</summary>
public enum NetworkSessionState { Creating, Lobby, Playing }
/// <summary>Why a session ended.</summary>
public enum NetworkSessionEndReason { ClientSignedOut, HostEndedSession, RemovedByHost, Disconnected }
/// <summary>Search properties of a session (unused).</summary>
public class NetworkSessionProperties { }

/// <summary>A gamer joined.</summary>
public class GamerJoinedEventArgs(NetworkGamer gamer) : EventArgs
{ /// <summary>Who joined.</summary>
  public NetworkGamer Gamer { get; } = gamer; }
/// <summary>A gamer left.</summary>
public class GamerLeftEventArgs(NetworkGamer gamer) : EventArgs
{ /// <summary>Who left.</summary>
  public NetworkGamer Gamer { get; } = gamer; }
/// <summary>The game started.</summary>
public class GameStartedEventArgs : EventArgs { }
/// <summary>The game ended.</summary>
public class GameEndedEventArgs : EventArgs { }
/// <summary>The session ended.</summary>
public class NetworkSessionEndedEventArgs(NetworkSessionEndReason reason) : EventArgs
{ /// <summary>Why it ended.</summary>
  public NetworkSessionEndReason EndReason { get; } = reason; }
/// <summary>A gamer accepted an invitation.</summary>
public class InviteAcceptedEventArgs(SignedInGamer gamer) : EventArgs
{ /// <summary>Who accepted.</summary>
  public SignedInGamer Gamer { get; } = gamer; }
/// <summary>A network failure.</summary>
public class NetworkException(string message) : Exception(message) { }
/// <summary>Joining failed: the session is full or gone.</summary>
public class NetworkSessionJoinException(string message) : NetworkException(message) { }

/// <summary>A gamer in a session.</summary>
public class NetworkGamer : Gamer
{
    internal bool ready;
    internal Conn Conn; // host side: the connection of a remote gamer
    internal NetworkGamer(NetworkSession s, byte id, string gamertag, bool isHost)
    { Session = s; Id = id; Gamertag = gamertag; IsHost = isHost; }
    /// <summary>Id, unique in the session.</summary>
    public byte Id { get; }
    /// <summary>True when the gamer plays on this machine.</summary>
    public bool IsLocal => this is LocalNetworkGamer;
    /// <summary>True for the session's host.</summary>
    public bool IsHost { get; }
    /// <summary>True when the gamer is ready.</summary>
    public bool IsReady => ready;
    /// <summary>The session.</summary>
    public NetworkSession Session { get; }
}

/// <summary>A gamer playing on this machine.</summary>
public class LocalNetworkGamer : NetworkGamer
{
    internal readonly Queue<(NetworkGamer from, byte[] data)> inbox = new();
    internal LocalNetworkGamer(NetworkSession s, byte id, SignedInGamer g, bool isHost)
        : base(s, id, g.Gamertag, isHost) { SignedInGamer = g; }
    /// <summary>The profile behind this gamer.</summary>
    public SignedInGamer SignedInGamer { get; }
    /// <summary>True when a packet waits.</summary>
    public bool IsDataAvailable { get { lock (Session.sync) return inbox.Count > 0; } }
    /// <summary>Ready flag; a change reaches every machine.</summary>
    public new bool IsReady { get => ready; set => Session.SetReady(this, value); }
    /// <summary>Sends to every gamer, the sender included, and empties the writer.</summary>
    public void SendData(PacketWriter data, SendDataOptions options) => Session.Send(this, data.Take(), null);
    /// <summary>Sends to one gamer and empties the writer.</summary>
    public void SendData(PacketWriter data, SendDataOptions options, NetworkGamer recipient)
        => Session.Send(this, data.Take(), recipient ?? throw new ArgumentNullException(nameof(recipient)));

    /// <summary>Puts the next packet in data (at position 0), gives its sender and returns its length (0 if none).</summary>
    public int ReceiveData(PacketReader data, out NetworkGamer sender)
    {
        (NetworkGamer from, byte[] bytes) p;
        lock (Session.sync) if (!inbox.TryDequeue(out p)) p = (null, Array.Empty<byte>());
        sender = p.from;
        data.Fill(p.bytes);
        return p.bytes.Length;
    }
}

/// <summary>A read-only list of gamers (a snapshot is taken on each change).</summary>
public sealed class GamerCollection<T> : IReadOnlyList<T> where T : Gamer
{
    volatile T[] items = [];
    internal void Add(T g) => items = [.. items, g];
    internal void Remove(Gamer g) => items = items.Where(x => x != g).ToArray();
    /// <summary>Number of gamers.</summary>
    public int Count => items.Length;
    /// <summary>The gamer at that index.</summary>
    public T this[int index] => items[index];
    /// <summary>Enumerates the gamers.</summary>
    public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)items).GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

/// <summary>A session found by Find.</summary>
public class AvailableNetworkSession
{
    internal NetworkSessionType type;
    internal List<SignedInGamer> localGamers;
    /// <summary>The host's gamertag.</summary>
    public string HostGamertag { get; internal set; }
    /// <summary>Gamers in the session.</summary>
    public int CurrentGamerCount { get; internal set; }
    /// <summary>Free public slots.</summary>
    public int OpenPublicGamerSlots { get; internal set; }
}

/// <summary>Sessions found by Find.</summary>
public class AvailableNetworkSessionCollection(IList<AvailableNetworkSession> list)
    : ReadOnlyCollection<AvailableNetworkSession>(list) { }
