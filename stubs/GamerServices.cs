// Stands in for XNA 4.0's Microsoft.Xna.Framework.GamerServices, which no package registry serves.
using System.Collections;

namespace Microsoft.Xna.Framework.GamerServices;

public static class Guide
{
	static bool purchased;
	public static bool SimulateTrialMode { get; set; }
	/// <summary>True unless bought (only tests can buy).</summary>
	public static bool IsTrialMode => SimulateTrialMode || !purchased;
	/// <summary>
	/// Always false in this stub; in XNA it is true while the Guide is on screen.
	/// </summary>
	public static bool IsVisible => false;
	internal static void SimulatePurchase() => purchased = true;
	internal static void Reset()
	{
		purchased = false; SimulateTrialMode = false; Array.Clear(Gamer.SignedInGamers.slots);
		Net.NetworkSession.ClearInviteAccepted();
	}
	/// <summary>
	/// Does nothing in this stub; XNA opens the Marketplace.
	/// </summary>
	public static void ShowMarketplace(PlayerIndex player) { }
	/// <summary>Fills free slots below paneCount (XNA_GAMERTAG); onlineOnly puts all on LIVE.</summary>
	public static void ShowSignIn(int paneCount, bool onlineOnly)
	{
		// Signs gamers in at once with no user interface, unlike XNA, which opens the sign-in
		// panes and returns before anyone signs in.
		string tag = Environment.GetEnvironmentVariable("XNA_GAMERTAG") is { Length: > 0 } t ? t : "Player";
		var slots = Gamer.SignedInGamers.slots;
		for (int i = 0; i < Math.Clamp(paneCount, 0, 4); i++)
			slots[i] ??= new SignedInGamer((PlayerIndex)i, i == 0 ? tag : tag + " " + (i + 1));
		if (onlineOnly)
			foreach (var g in Gamer.SignedInGamers) g.IsSignedInToLive = g.Privileges.AllowOnlineSessions = true;
	}
}

public abstract class Gamer
{
	public string Gamertag { get; internal set; }
	public object Tag { get; set; }
	public static SignedInGamerCollection SignedInGamers { get; } = new();
}

public class SignedInGamer : Gamer
{
	internal SignedInGamer(PlayerIndex index, string gamertag) { PlayerIndex = index; Gamertag = gamertag; }
	public PlayerIndex PlayerIndex { get; }
	public bool IsSignedInToLive { get; internal set; }
	public GamerPrivileges Privileges { get; } = new();
}

public class SignedInGamerCollection : IEnumerable<SignedInGamer>
{
	internal readonly SignedInGamer[] slots = new SignedInGamer[4];
	public int Count => slots.Count(g => g != null);
	public SignedInGamer this[PlayerIndex index] => slots[(int)index];
	public IEnumerator<SignedInGamer> GetEnumerator() => slots.Where(g => g != null).ToList().GetEnumerator();
	IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

public class GamerPrivileges { public bool AllowOnlineSessions { get; internal set; } }

public class GamerServicesComponent(Game game) : GameComponent(game) { }

public class GamerPrivilegeException() : Exception("The gamer lacks the privilege.") { }
