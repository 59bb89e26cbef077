/*
 * Engine variant for the demo that mutes the base engine's extras. It draws no HUD and plays no
 * sounds. Its winner check returns false, and so does its player stock-out check.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using SPFLib;


namespace Pajamorama
{
    class CSPFDemo : CSPFDonkey
    {
        public CSPFDemo(Game rGame)
            : base(rGame)
        {

        }

        protected override void DrawHUD()
        {
        }

        public override void PlaySound(String strCueName)
        {
        }

        /// <summary>
        /// Checks to see if a player has won.
        /// </summary>
        /// <returns>Returns true if a winner is found.</returns>
        protected override bool CheckForWinner()
        {
            return false;
        }

        protected override bool CheckIfPlayerStockOut(CPlayerQueue rPlayerQueue)
        {
            return false;
        }
    }
}
