using System;
using Microsoft.Xna.Framework;

namespace MenuLib
{
    /// <summary>
    /// One line of a menu; raises Selected when chosen.
    /// </summary>
    public class CMenuEntry
    {
        /// <summary>Makes an entry with the given text.</summary>
        public CMenuEntry(string text)
        {
            Text = text;
            SizeMultiplier = 1f;
        }

        /// <summary>The text shown.</summary>
        public string Text { get; set; }

        /// <summary>Scale of the text and of its line height (1 = normal).</summary>
        public float SizeMultiplier { get; set; }

        /// <summary>Raised when the entry is chosen.</summary>
        public event EventHandler<CPlayerIndexEventArgs> Selected;

        /// <summary>Raises Selected for the player who chose the entry.</summary>
        internal void OnSelectEntry(PlayerIndex playerIndex)
        {
            if (Selected != null)
            {
                Selected(this, new CPlayerIndexEventArgs(playerIndex));
            }
        }
    }
}
