/*
 * Shows a static list of credit lines at three-quarter size followed by a Back entry, which starts
 * out highlighted. Menu select runs the highlighted entry and plays a cue, and menu cancel closes
 * the screen.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using MenuLib;
using SPFLib;

namespace Pajamorama
{
    class CCreditScreen : CMenuScreen
    {
        public CCreditScreen()
            : base("Credits")
        {
            CMenuEntry rMenuEntry = new CMenuEntry("Programming/Art: Alex Reed");
            rMenuEntry.SizeMultiplier = .75f;
            MenuEntries.Add(rMenuEntry);

            rMenuEntry = new CMenuEntry("Music: Sam Porter");
            rMenuEntry.SizeMultiplier = .75f;
            MenuEntries.Add(rMenuEntry);

            rMenuEntry = new CMenuEntry("Sound Effects:  Jordan Blake");
            rMenuEntry.SizeMultiplier = .75f;
            MenuEntries.Add(rMenuEntry);

            rMenuEntry = new CMenuEntry("Cover Art: Casey Lind");
            rMenuEntry.SizeMultiplier = .75f;
            MenuEntries.Add(rMenuEntry);

            CMenuEntry rBackEntry = new CMenuEntry("Back");
            rBackEntry.Selected += OnCancel;
            MenuEntries.Add(rBackEntry);

            // Points at Back, the last entry at index 4, because Back is the only entry given a
            // Selected handler here.
            m_iSelectedEntry = MenuEntries.Count - 1;
        }

        public override void HandleInput(CInputState input, GameTime rGameTime)
        {
            PlayerIndex playerIndex;

            if (input.IsMenuSelect(ControllingPlayer, out playerIndex))
            {
                OnSelectEntry(m_iSelectedEntry, playerIndex);
                // The cue plays after the entry's handler has run, whichever entry is highlighted.
                CAudioManager.PlayCue("menu select");
            }
            else if (input.IsMenuCancel(ControllingPlayer, out playerIndex))
            {
                OnCancel(playerIndex);
            }
        }
    }
}
