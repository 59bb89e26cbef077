using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using MenuLib;

namespace Pajamorama
{
    class CStartScreen : CMenuScreen
    {
        public CStartScreen()
            : base("")
        {
            // Create our menu entries.
            CMenuEntry startMenuEntry = new CMenuEntry("Press 'Start' to begin.");

            // Hook up menu event handlers.
            startMenuEntry.Selected += OnCancel;

            // Add entries to the menu.
            MenuEntries.Add(startMenuEntry);
        }

        /// <summary>
        /// Cancelling, or selecting the single entry, adds the main menu on top of this screen.
        /// This screen is not removed here.
        /// </summary>
        protected override void OnCancel(PlayerIndex playerIndex)
        {
            ScreenManager.AddScreen(new CMainMenuScreen(), null);
        }
    }
}
