/*
 * Drives the whole game through scripted key presses from the start screen. After each step it
 * checks which screen is on top, and it reads private fields by reflection to check the state
 * behind the menus. ToMainMenu gets every test past the start screen. The tests then walk a full
 * match against the AI with a rematch and quit, the credits, how-to-play and exit prompts, the
 * trial lock and purchase path, and a local session started with nobody signed in. Each test owns
 * its CTestGame inside a using block, so the game is disposed even when an assertion fails.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using MenuLib;
using Pajamorama;
using SPFLib;
using Xunit;

namespace Tests.Game
{
    public class SinglePlayerTests
    {
        /// <summary>
        /// Runs 20 frames and asserts that the start screen is on top, then presses Enter and
        /// asserts the main menu. Because both steps are asserted here, a failure during startup
        /// shows up in this helper rather than inside a test's own steps.
        /// </summary>
        static CTestGame ToMainMenu()
        {
            CTestGame game = new CTestGame();
            game.Frames(20);
            Assert.IsType<CStartScreen>(game.Top);
            game.Press(Keys.Enter);
            Assert.IsType<CMainMenuScreen>(game.Top);
            return game;
        }

        static List<CMenuEntry> Entries(CGameScreen screen)
        {
            // The field is looked up with CMenuScreen named as the type to search, because
            // MenuEntries is reached through that base type rather than through the concrete menu
            // screen.
            return CTestGame.Get<List<CMenuEntry>>(screen, "MenuEntries", typeof(CMenuScreen));
        }

        [Fact]
        public void SinglePlayerMatchAgainstAnAiToGameOverRematchAndQuit()
        {
            using (CTestGame game = ToMainMenu())
            {
                // Enter on the first main menu entry opens character select, and the next
                // assertion requires that it has also signed player one in.
                game.Press(Keys.Enter);
                Assert.NotNull(Gamer.SignedInGamers[PlayerIndex.One]);
                Assert.IsType<CCharSelectScreen>(game.Top);
                // Apple for the player, then a level 9 Merlot AI in the next slot.
                game.Press(Keys.Enter);
                // Enter picks the player's character, Right moves on to the next slot, and the
                // next two Enters activate that slot's AI and pick its character.
                game.Press(Keys.Right);
                game.Press(Keys.Enter);
                game.Press(Keys.Enter);
                // Four Right presses raise the AI difficulty. DescriptionTests shows that two
                // steps reach 7 and that the value stops at 9, so four steps land on the 9
                // asserted below.
                for (int i = 0; i < 4; i++)
                    game.Press(Keys.Right);
                game.Press(Keys.Enter);
                // m_GameDescription is private, so reading it lets the test check slot 1 directly
                // instead of through what is drawn.
                CGameDescription rDescription = CTestGame.Get<CGameDescription>(game.Top, "m_GameDescription");
                Assert.Equal(9, rDescription.Players[1].AIDifficulty);
                Assert.True(rDescription.Players[1].IsReady());
                // With both slots ready, Enter leaves character select for level select.
                game.Press(Keys.Enter);
                Assert.IsType<CLevelSelectScreen>(game.Top);
                // The Right press between Up and Down changes the board. BoardIndex ends at 1, and
                // that is checked before Enter starts the match.
                game.Press(Keys.Up);
                game.Press(Keys.Right);
                Assert.Equal(1, rDescription.BoardIndex);
                game.Press(Keys.Down);
                game.Press(Keys.Enter);
                // Loading takes several frames, so RunUntil polls for the gameplay screen with a
                // limit of 300 instead of asserting right after the key.
                Assert.True(game.RunUntil(() => game.Top is CGameplayScreen, 300));

                // The player stands still; the AI knocks him off until his stocks are gone.
                CSPFDonkey rEngine = CTestGame.Get<CSPFDonkey>(game.Top, "m_Engine");
                // Only the two ready slots become engine players, the human and the AI; the two
                // untouched slots do not join.
                Assert.Equal(2, rEngine.Players.Count);
                // The limit here is far larger than the 300 used for screen changes. It leaves
                // room for a whole match, since no keys are pressed while the AI takes every
                // stock.
                Assert.True(game.RunUntil(() => game.Top is CGameOverScreen, 60 * 400));
                // The player is found by PlayerName rather than by index, so the check holds in
                // whatever order the engine lists the players.
                Assert.Equal(0, rEngine.Players.First(p => p.PlayerName == "Player").Character.Stocks);

                // Enter on the game over screen asks for a rematch. The new gameplay screen must
                // be backed by a new CSPFDonkey, not by the old one reused.
                game.Press(Keys.Enter);
                Assert.True(game.RunUntil(() => game.Top is CGameplayScreen, 300));
                Assert.NotSame(rEngine, CTestGame.Get<CSPFDonkey>(game.Top, "m_Engine"));

                // Pause: Resume, then Quit Game with its confirmation.
                game.Frames(300);
                game.Press(Keys.Escape);
                Assert.IsType<CPauseMenuScreen>(game.Top);
                // Enter on the first pause entry resumes the match. Escape, Down and Enter then
                // choose Quit Game, which asks for confirmation in a message box.
                game.Press(Keys.Enter);
                Assert.IsType<CGameplayScreen>(game.Top);
                game.Press(Keys.Escape);
                game.Press(Keys.Down);
                game.Press(Keys.Enter);
                Assert.IsType<CMessageBoxScreen>(game.Top);
                game.Press(Keys.Enter);
                Assert.True(game.RunUntil(() => game.Top is CMainMenuScreen, 300));
                // Has confirms that the gameplay screen has left the stack and is not merely
                // hidden under the main menu.
                Assert.False(game.Has<CGameplayScreen>());
            }
        }

        [Fact]
        public void CreditsHowToPlayAndExitThroughTheBuyPrompt()
        {
            using (CTestGame game = ToMainMenu())
            {
                // Two Downs reach the credits entry, and Escape from the credits returns to the
                // main menu.
                game.Press(Keys.Down);
                game.Press(Keys.Down);
                game.Press(Keys.Enter);
                Assert.IsType<CCreditScreen>(game.Top);
                game.Press(Keys.Escape);
                Assert.IsType<CMainMenuScreen>(game.Top);

                // How to play: A turns to the next of four pages, B closes the page.
                game.Press(Keys.Down);
                // The first Enter opens how-to-play and the second turns its page. Only one
                // message box is on the stack afterwards, so a new page replaces the old one
                // rather than stacking on it.
                game.Press(Keys.Enter);
                game.Press(Keys.Enter);
                Assert.Single(game.Screens.GetScreens().OfType<CMessageBoxScreen>());
                game.Press(Keys.Escape);
                Assert.IsType<CMainMenuScreen>(game.Top);
                // Reopening it and pressing Enter three more times walks through all four pages.
                // The last page stays on top until one more Enter closes it.
                for (int i = 0; i < 4; i++)
                    game.Press(Keys.Enter);
                Assert.IsType<CMessageBoxScreen>(game.Top);
                game.Press(Keys.Enter);
                Assert.IsType<CMainMenuScreen>(game.Top);

                // Exit: confirm, then the trial's buy prompt; declining it quits.
                game.Press(Keys.Down);
                game.Press(Keys.Down);
                // The first Enter picks Exit and the second confirms it. The game has not asked to
                // quit yet, because a buy prompt follows.
                game.Press(Keys.Enter);
                game.Press(Keys.Enter);
                Assert.False(game.ExitRequested);
                Assert.IsType<CMessageBoxScreen>(game.Top);
                // Escape declines the buy prompt, and only then does the game ask to exit.
                game.Press(Keys.Escape);
                Assert.True(game.ExitRequested);
            }
        }

        [Fact]
        public void TrialLocksCharactersAndOnlyAPurchaseDropsTheMenuEntry()
        {
            using (CTestGame game = ToMainMenu())
            {
                // The main menu object is kept so its entries can still be counted after other
                // screens cover it.
                CGameScreen rMainMenu = game.Top;
                Assert.Equal(6, Entries(rMainMenu).Count);
                // Purchase Full Version: the marketplace answers unpaid.
                game.Press(Keys.Up);
                game.Press(Keys.Up);
                game.Press(Keys.Enter);
                game.Frames(10);
                Assert.True(Guide.IsTrialMode);
                Assert.Equal(6, Entries(rMainMenu).Count);

                // Olive is locked: starting with her brings the buy prompt, not level select.
                game.Press(Keys.Down);
                game.Press(Keys.Down);
                game.Press(Keys.Enter);
                game.Press(Keys.Left);
                game.Press(Keys.Left);
                game.Press(Keys.Enter);
                CGameDescription rDescription = CTestGame.Get<CGameDescription>(game.Top, "m_GameDescription");
                Assert.True(rDescription.Players[0].LockedCharacter);
                // Trying to start with a locked character opens the buy prompt. Enter on the
                // prompt tries a purchase that stays unpaid, so the prompt closes back onto
                // character select and trial mode remains.
                game.Press(Keys.Enter);
                Assert.IsType<CMessageBoxScreen>(game.Top);
                game.Press(Keys.Enter);
                Assert.IsType<CCharSelectScreen>(game.Top);
                Assert.True(Guide.IsTrialMode);

                // Declining the prompt with Escape closes it alone: Olive stays picked.
                game.Press(Keys.Enter);
                game.Press(Keys.Escape);
                Assert.IsType<CCharSelectScreen>(game.Top);
                Assert.True(rDescription.Players[0].CharacterSelected);

                // SimulatePurchase ends trial mode. Two frames later the main menu has dropped its
                // purchase entry, leaving five entries.
                Guide.SimulatePurchase();
                game.Frames(2);
                Assert.Equal(5, Entries(rMainMenu).Count);
                Assert.DoesNotContain(Entries(rMainMenu), e => e.Text == "Purchase Full Version");
            }
        }

        [Fact]
        public void LocalSessionWithoutASignedInProfileShowsTheError()
        {
            // A bare game with no one signed in: the multiplayer selection screen is pushed
            // directly, without going through the menus.
            using (CTestGame game = new CTestGame())
            {
                game.Screens.AddScreen(new CSelectMultiplayerScreen(), PlayerIndex.One);
                // Forty frames pass before Enter picks the first session type. That fails for lack
                // of a signed-in profile and brings up the network error screen.
                game.Frames(40);
                game.Press(Keys.Enter);
                Assert.IsType<NetworkErrorScreen>(game.Top);
            }
        }
    }
}
