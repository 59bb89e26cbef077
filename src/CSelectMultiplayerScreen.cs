using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;

namespace Pajamorama
{
	/// <summary>
	/// Select Multiplayer Screen.
	/// </summary>
	class CSelectMultiplayerScreen : MenuLib.CMenuScreen
	{
		public CSelectMultiplayerScreen()
			: base("Multi Player")
		{
			// Create our menu entries.
			MenuLib.CMenuEntry pLocalMenuEntry = new MenuLib.CMenuEntry("Local");
			MenuLib.CMenuEntry pLiveMenuEntry = new MenuLib.CMenuEntry("LIVE");
			MenuLib.CMenuEntry pLinkMenuEntry = new MenuLib.CMenuEntry("System Link");
			MenuLib.CMenuEntry pBackButtonMenuEntry = new MenuLib.CMenuEntry("Back");

			// Hook up menu event handlers.
			pLocalMenuEntry.Selected += LocalMenuEntrySelected;
			pLiveMenuEntry.Selected += LiveMenuEntrySelected;
			pLinkMenuEntry.Selected += SystemLinkMenuEntrySelected;
			pBackButtonMenuEntry.Selected += OnCancel;

			// Add entries to the menu.
			MenuEntries.Add(pLocalMenuEntry);
			MenuEntries.Add(pLiveMenuEntry);
			MenuEntries.Add(pLinkMenuEntry);
			MenuEntries.Add(pBackButtonMenuEntry);
		}

		void LocalMenuEntrySelected(object sender, MenuLib.CPlayerIndexEventArgs e)
		{
			// Look up some options.
			int maxGamers = NetworkSessionComponent.MaxGamers;

			try
			{
				// Add local machine players first/
				List<SignedInGamer> localGamers = new List<SignedInGamer>();

				// A player without a signed-in profile raises GamerPrivilegeException, so the
				// error screen below shows it like any network failure.
				SignedInGamer gamer = SignedInGamer.SignedInGamers[e.PlayerIndex];

				if (gamer == null)
					throw new GamerPrivilegeException();

				localGamers.Add(gamer);

				// Create a session.
				NetworkSession session;

				// The local session begins with only the player who chose the entry; others can
				// join up to maxGamers, and 0 reserves no private slots.
				session = NetworkSession.Create(NetworkSessionType.Local, localGamers, maxGamers, 0, new NetworkSessionProperties());

				// Go create the lobby screen.
				NetworkSessionComponent.Create(ScreenManager, session);

				// The lobby screen is added without a controlling player, so any player can use
				// it.
				ScreenManager.AddScreen(new LobbyScreen(session), null);
			}
			catch (Exception exception)
			{
				ScreenManager.AddScreen(new MenuLib.NetworkErrorScreen(exception), ControllingPlayer);
			}
		}

		/// <summary>
		/// Completion handler for an asynchronous session create; EndCreate raises any failure from
		/// the create, which opens the error screen.
		/// </summary>
		void CreateSessionOperationCompleted(object sender, MenuLib.OperationCompletedEventArgs e)
		{
			try
			{
				// Get result.
				NetworkSession session = NetworkSession.EndCreate(e.AsyncResult);

				NetworkSessionComponent.Create(ScreenManager, session);

				ScreenManager.AddScreen(new LobbyScreen(session), null);
			}
			catch (Exception exception)
			{
				ScreenManager.AddScreen(new MenuLib.NetworkErrorScreen(exception), ControllingPlayer);
			}
		}

		void LiveMenuEntrySelected(object sender, MenuLib.CPlayerIndexEventArgs e)
		{
			CreateOrFindSession(NetworkSessionType.PlayerMatch, e.PlayerIndex);
		}

		void SystemLinkMenuEntrySelected(object sender, MenuLib.CPlayerIndexEventArgs e)
		{
			CreateOrFindSession(NetworkSessionType.SystemLink, e.PlayerIndex);
		}

		/// <summary>
		/// Creates a host or search for a network game for the specified session type.
		/// Requires a signed in gamer present to operate correctly.
		/// </summary>
		/// <param name="sessionType">NetworkSessionType type to host/find.
		/// Valid ones are SystemLink and PlayerMatch.</param>
		void CreateOrFindSession(NetworkSessionType sessionType, PlayerIndex playerIndex)
		{
			// Present messages to the user for storage device and/or user signin.
			ProfileSignInScreen signInScreen = new ProfileSignInScreen(sessionType);
			// The session screen is added only after sign-in completes, and for the player who
			// chose the menu entry.
			signInScreen.ProfileSignedIn += ((object sender, EventArgs e) =>
			{
				MenuLib.CGameScreen pScreen;

				// Create the main game session via a helper screen.
				pScreen = new CreateOrFindSessionScreen(sessionType);

				ScreenManager.AddScreen(pScreen, playerIndex);
			});
			ScreenManager.AddScreen(signInScreen, playerIndex);
		}
	}
}
