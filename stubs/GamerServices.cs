// Stands in for XNA 4.0's Microsoft.Xna.Framework.GamerServices, which no package registry serves.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Xna.Framework.GamerServices;

/// <summary>The dashboard: trial mode, marketplace and sign-in.</summary>
public static class Guide
{
    static bool purchased;
    /// <summary>When true the game always runs as a trial.</summary>
    public static bool SimulateTrialMode { get; set; }
    /// <summary>True unless the game was bought (which the program itself cannot do).</summary>
    public static bool IsTrialMode => SimulateTrialMode || !purchased;
    /// <summary>The dashboard is never shown: always false.</summary>
    public static bool IsVisible => false;
    internal static void SimulatePurchase() => purchased = true;
    internal static void Reset() { purchased = false; SimulateTrialMode = false; Array.Clear(Gamer.SignedInGamers.slots); }
    /// <summary>Opens the marketplace; the answer is always "not bought".</summary>
    public static void ShowMarketplace(PlayerIndex player) { }

    /// <summary>Signs a profile in on each of the first paneCount player indexes that has none
    /// (gamertag from XNA_GAMERTAG); onlineOnly signs every profile in to LIVE.</summary>
    public static void ShowSignIn(int paneCount, bool onlineOnly)
    {
        string tag = Environment.GetEnvironmentVariable("XNA_GAMERTAG");
        if (string.IsNullOrEmpty(tag)) tag = "Player";
        var slots = Gamer.SignedInGamers.slots;
        for (int i = 0; i < Math.Clamp(paneCount, 0, 4); i++)
            slots[i] ??= new SignedInGamer((PlayerIndex)i, i == 0 ? tag : tag + " " + (i + 1));
        if (onlineOnly)
            foreach (var g in Gamer.SignedInGamers) g.IsSignedInToLive = g.Privileges.AllowOnlineSessions = true;
    }
}

/// <summary>A player known to the gamer services.</summary>
public abstract class Gamer
{
    /// <summary>The player's name.</summary>
    public string Gamertag { get; internal set; }
    /// <summary>Anything the game wants to attach.</summary>
    public object Tag { get; set; }
    /// <summary>The profiles signed in on this machine.</summary>
    public static SignedInGamerCollection SignedInGamers { get; } = new SignedInGamerCollection();
}

/// <summary>A profile signed in on this machine.</summary>
public class SignedInGamer : Gamer
{
    internal SignedInGamer(PlayerIndex index, string gamertag) { PlayerIndex = index; Gamertag = gamertag; }
    /// <summary>The controller it is signed in on.</summary>
    public PlayerIndex PlayerIndex { get; }
    /// <summary>True when signed in to LIVE.</summary>
    public bool IsSignedInToLive { get; internal set; }
    /// <summary>What the profile may do.</summary>
    public GamerPrivileges Privileges { get; } = new GamerPrivileges();
}

/// <summary>The signed-in profiles, indexed by player index.</summary>
public class SignedInGamerCollection : IEnumerable<SignedInGamer>
{
    internal readonly SignedInGamer[] slots = new SignedInGamer[4];
    /// <summary>How many profiles are signed in.</summary>
    public int Count => slots.Count(g => g != null);
    /// <summary>The profile on that index, or null when nobody is signed in there.</summary>
    public SignedInGamer this[PlayerIndex index] => slots[(int)index];
    /// <summary>Enumerates the profiles in player-index order.</summary>
    public IEnumerator<SignedInGamer> GetEnumerator() => slots.Where(g => g != null).ToList().GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

/// <summary>A profile's privileges.</summary>
public class GamerPrivileges
{
    /// <summary>True when the profile may play online sessions.</summary>
    public bool AllowOnlineSessions { get; internal set; }
}

/// <summary>Pumps the gamer services (nothing to do here).</summary>
public class GamerServicesComponent : GameComponent
{
    /// <summary>Creates the component.</summary>
    public GamerServicesComponent(Game game) : base(game) { }
}

/// <summary>Thrown when a profile lacks a privilege.</summary>
public class GamerPrivilegeException : Exception
{
    /// <summary>Creates the exception.</summary>
    public GamerPrivilegeException() : base("The gamer lacks the privilege.") { }
}
