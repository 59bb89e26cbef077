/*
 * Builds the top-level menu and turns each entry into a flow: sign-in checks before play, a
 * one-player local session for single player, the multiplayer selection screen, credits, a
 * four-page tutorial and a confirmed exit. In trial mode every entry is shrunk and a purchase
 * entry is inserted just before Exit. Update watches for the trial ending while the menu is open,
 * then removes that entry and restores full size. Exiting in trial mode passes through a second
 * prompt offering the marketplace, and the game closes only when that offer is declined.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using MenuLib;
using Microsoft.Xna.Framework.Net;
using SPFLib;

namespace Pajamorama
{
    /// <summary>
    /// The main menu screen, with entries for play modes, credits, the tutorial and exit.
    /// </summary>
    internal class CMainMenuScreen : CMenuScreen
    {
        /// <summary>
        /// Trial state captured at construction, so Update can tell when a purchase has happened
        /// since; cleared after the menu is rebuilt so the rebuild runs once.
        /// </summary>
        private bool m_bStartedInTrialMode;

        #region Initialization

        /// <summary>
        /// Constructor
        /// </summary>
        public CMainMenuScreen()
            : base("")
        {
            m_bStartedInTrialMode = Guide.IsTrialMode;

            // Create our menu entries.
            CMenuEntry singlePlayerMenuEntry = new CMenuEntry("Single Player");
            CMenuEntry multiPlayerMenuEntry = new CMenuEntry("Multi Player");
            CMenuEntry creditsMenuEntry = new CMenuEntry("Credits");
            CMenuEntry tutorialMenuEntry = new CMenuEntry("How to play");
            CMenuEntry exitMenuEntry = new CMenuEntry("Exit");

            // Hook up menu event handlers.
            singlePlayerMenuEntry.Selected += SinglePlayerMenuEntrySelected;
            multiPlayerMenuEntry.Selected += MultiPlayerMenuEntrySelected;
            creditsMenuEntry.Selected += CreditsMenuEntrySelected;
            tutorialMenuEntry.Selected += Tutorial1Menu;
            exitMenuEntry.Selected += OnExit;

            // Add entries to the menu.
            MenuEntries.Add(singlePlayerMenuEntry);
            MenuEntries.Add(multiPlayerMenuEntry);
            MenuEntries.Add(creditsMenuEntry);
            MenuEntries.Add(tutorialMenuEntry);

            //Add demo purchase entry if demo
            if (Guide.IsTrialMode)
            {
                // Every entry, including the purchase entry below, is drawn at 0.7 of normal size
                // in trial mode; Update sets them back to 1 after purchase.
                singlePlayerMenuEntry.SizeMultiplier = 0.7f;
                multiPlayerMenuEntry.SizeMultiplier = 0.7f;
                creditsMenuEntry.SizeMultiplier = 0.7f;
                tutorialMenuEntry.SizeMultiplier = 0.7f;
                exitMenuEntry.SizeMultiplier = 0.7f;
                CMenuEntry purchaseEntry = new CMenuEntry("Purchase Full Version");
                purchaseEntry.Selected += PurchaseFullVersion;
                purchaseEntry.SizeMultiplier = 0.7f;
                MenuEntries.Add(purchaseEntry);
            }

            // Added last so Exit stays at the bottom, below the purchase entry in trial mode.
            MenuEntries.Add(exitMenuEntry);
        }


        /// <summary>
        /// Loads content for this screen and starts the menu music.
        /// </summary>
        public override void LoadContent()
        {
            base.LoadContent();
            // Music starts only after the base content has loaded.
            ScreenManager.PlayMusic("Resources\\Sounds\\Music\\intro_loop");
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            //if true at start, will show one "demo purchase" and then get rid of it after
            if (m_bStartedInTrialMode && !Guide.IsTrialMode)
            {
                // Reached on the first update after the trial ends; clearing the flag keeps the
                // menu from being rebuilt again.
                m_bStartedInTrialMode = false;
                for (int i = 0; i < MenuEntries.Count; i++)
                {
                    // Entries are matched by text, so this string must match the one the
                    // constructor gives the purchase entry.
                    if (MenuEntries[i].Text == "Purchase Full Version")
                        MenuEntries.RemoveAt(i);
                }
                // Undoes the trial-mode 0.7 shrink on every remaining entry.
                for (int i = 0; i < MenuEntries.Count; i++)
                    MenuEntries[i].SizeMultiplier = 1f;
            }
            // The entry list is changed before the base update so this frame's update already sees
            // it.
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        #endregion

        #region Handle Input


        /// <summary>
        /// Needs the selecting controller to have a signed-in gamer; without one it opens the
        /// sign-in Guide instead of starting a game.
        /// </summary>
        void SinglePlayerMenuEntrySelected(object sender, CPlayerIndexEventArgs e)
        {
            // Count is tested first, then the PlayerIndex indexer, which gives null for a
            // controller with no signed-in gamer.
            if (SignedInGamer.SignedInGamers.Count == 0 || SignedInGamer.SignedInGamers[e.PlayerIndex] == null)
            {
                try
                {
                    // Skipped while the Guide is already open, because a Guide call at that time
                    // throws; any exception is shown on a NetworkErrorScreen.
                    if (!Guide.IsVisible)
                        Guide.ShowSignIn(4, false);
                }
                catch (Exception err)
                {
                    NetworkErrorScreen e2 = new NetworkErrorScreen(err);
                    ScreenManager.AddScreen(e2, ControllingPlayer);
                }


            }

            // Checked again after the prompt; ShowSignIn returns without waiting for the player,
            // so someone who signs in through it has to select the entry again.
            if (SignedInGamer.SignedInGamers.Count > 0 && SignedInGamer.SignedInGamers[e.PlayerIndex] != null)
            {

                try
                {
                    // One gamer slot and no private slots, so the session holds only the selecting
                    // player.
                    int maxGamerCount = 1, privateGamerCount = 0;
                    List<SignedInGamer> gamers = new List<SignedInGamer>(maxGamerCount);

                    //do a local session
                    gamers.Add(SignedInGamer.SignedInGamers[e.PlayerIndex]);

                    // A Local session runs on this machine only, which also means CGameOverScreen
                    // sends no rematch packets for it.
                    NetworkSession networkSession =
                            NetworkSession.Create(NetworkSessionType.Local,
                                                  gamers,
                                                  maxGamerCount,
                                                  privateGamerCount,
                                                  new NetworkSessionProperties());
                    // Registered with the screen manager so later screens can leave it through
                    // NetworkSessionComponent.LeaveSession, as CGameOverScreen's Quit entry does.
                    NetworkSessionComponent.Create(ScreenManager, networkSession);

                    // Started at once, putting the session in the Playing state before character
                    // select appears.
                    networkSession.StartGame();

                    ScreenManager.AddScreen(new CCharSelectScreen(networkSession), null);
                }
                catch (Exception err)
                {
                    // A failure while creating or starting the session is shown on a
                    // NetworkErrorScreen and the menu stays open.
                    NetworkErrorScreen e2 = new NetworkErrorScreen(err);
                    ScreenManager.AddScreen(e2, ControllingPlayer);
                }


            }
        }


        /// <summary>
        /// Same sign-in check as single player, but on success it only pushes the multiplayer
        /// selection screen for that controller.
        /// </summary>
        void MultiPlayerMenuEntrySelected(object sender, CPlayerIndexEventArgs e)
        {
            if (SignedInGamer.SignedInGamers.Count == 0 || SignedInGamer.SignedInGamers[e.PlayerIndex] == null)
            {
                try
                {
                    if (!Guide.IsVisible)
                        Guide.ShowSignIn(4, false);
                }
                catch (Exception err)
                {
                    NetworkErrorScreen e2 = new NetworkErrorScreen(err);
                    ScreenManager.AddScreen(e2, ControllingPlayer);
                }


            }
            if (SignedInGamer.SignedInGamers.Count > 0 && SignedInGamer.SignedInGamers[e.PlayerIndex] != null)
                ScreenManager.AddScreen(new CSelectMultiplayerScreen(), e.PlayerIndex);
        }


        void CreditsMenuEntrySelected(object sender, CPlayerIndexEventArgs e)
        {
            ScreenManager.AddScreen(new CCreditScreen(), e.PlayerIndex);
        }


        /// <summary>
        /// Event handler for when the Exit menu entry is selected.
        /// </summary>
        protected void OnExit(object sender, CPlayerIndexEventArgs e)
        {
            const string message = "Are you sure you want to exit?";

            // Only Accepted is handled here; declining the box triggers nothing from this screen.
            CMessageBoxScreen confirmExitMessageBox = new CMessageBoxScreen(message);

            confirmExitMessageBox.Accepted += ConfirmExitMessageBoxAccepted;

            ScreenManager.AddScreen(confirmExitMessageBox, e.PlayerIndex);
        }


        void ConfirmExitMessageBoxAccepted(object sender, CPlayerIndexEventArgs e)
        {
            // In trial mode the exit is interrupted by a marketplace offer instead of closing the
            // game.
            if (Guide.IsTrialMode)
            {

                const string message =
                        "Thank you for trying the trial mode of Pajamorama!\n\n" +
                        "In the full version, you can:\n" +
                        "-Play online over Xbox Live\n" +
                        "-Use all characters\n" +
                        "-No time limit\n\n" +
                        "Would you like to go to the marketplace and buy the full version?";

                CMessageBoxScreen confirmDemoFinishedMessageBox =
                        new CMessageBoxScreen(message);

                // Declining the offer exits the game; accepting starts PurchaseFullVersion and
                // does not exit from here.
                confirmDemoFinishedMessageBox.Cancelled += MarketplaceDenied;
                confirmDemoFinishedMessageBox.Accepted += PurchaseFullVersion;

                ScreenManager.AddScreen(confirmDemoFinishedMessageBox, e.PlayerIndex);
                // Returns so the game does not close while the offer is on screen.
                return;
            }

            ScreenManager.Game.Exit();
        }

        /// <summary>
        /// Cancel handler for the trial marketplace offer; closes the game.
        /// </summary>
        void MarketplaceDenied(object sender, CPlayerIndexEventArgs e)
        {
            ScreenManager.Game.Exit();
        }

        /// <summary>
        /// Cancelling the main menu does nothing; use the Exit entry instead.
        /// </summary>
        protected override void OnCancel(PlayerIndex playerIndex)
        {
        }


        /// <summary>
        /// First of four chained tutorial pages; each page's Accepted handler pushes the next page
        /// for the same controller.
        /// </summary>
        protected void Tutorial1Menu(object sender, CPlayerIndexEventArgs e)
        {
            String text = "Welcome to Pajamorama!!!\nThe goal of this game is to knock other players off the board.\n" +
                          "Attack the other players to add damage to their percentatge.\n" +
                          "The higher a player's percentage, the farther they fly when attacked.\n" +
                          "Be the last player standing!\n\n" +
                          "Press A to continue tutorial\nPress B to go back";
            CMessageBoxScreen t = new CMessageBoxScreen(text, false);
            t.Accepted += Tutorial2Menu;
            ScreenManager.AddScreen(t, e.PlayerIndex);
        }

        protected void Tutorial2Menu(object sender, CPlayerIndexEventArgs e)
        {
            String text = "Controls:\nLeft thumbstick/dpad: movement\n" +
                          "X: Quick Attack\nA: Strong Attack\nY: Special Attack\nB: Defense\n\n" +
                          "Press A to continue tutorial\nPress B to go back";
            CMessageBoxScreen t = new CMessageBoxScreen(text, false);
            t.Accepted += Tutorial3Menu;
            ScreenManager.AddScreen(t, e.PlayerIndex);
        }

        protected void Tutorial3Menu(object sender, CPlayerIndexEventArgs e)
        {
            String text = "Press the attack buttons to attack other players.\n" +
                          "You can also hold a direction and press an attack button.\n" +
                          "All attacks in Pajamorama are either a button OR a direction and a button\n" +
                          "There are no quarter circles/etc!!!\n\n" +
                          "Press A to continue tutorial\nPress B to go back";
            CMessageBoxScreen t = new CMessageBoxScreen(text, false);
            t.Accepted += Tutorial4Menu;
            ScreenManager.AddScreen(t, e.PlayerIndex);
        }

        protected void Tutorial4Menu(object sender, CPlayerIndexEventArgs e)
        {
            String text = "You can hold the defense button to block.\n" +
                          "You can also hold a direction and press the defense button to do a dodge.\n\n" +
                          "Press A/B to go back";
            // The last page has no Accepted handler, so the tutorial chain ends here.
            CMessageBoxScreen t = new CMessageBoxScreen(text, false);
            ScreenManager.AddScreen(t, e.PlayerIndex);
        }
        #endregion
    }
}
