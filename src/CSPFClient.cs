using Microsoft.Xna.Framework;
using SPFLib;

namespace Pajamorama
{
    /// <summary>
    /// A client's engine. Effects are played locally; the winner and stock-outs are decided by
    /// the host and arrive in its packets.
    /// </summary>
    class CSPFClient : CSPFDonkey
    {
        public CSPFClient(Game rGame)
            : base(rGame)
        {
        }

        /// <summary>
        /// The client never decides the winner; the GameWon packet does.
        /// </summary>
        protected override bool CheckForWinner()
        {
            return false;
        }

        /// <summary>
        /// The client never takes a stock; the host's score packets do.
        /// </summary>
        protected override bool CheckIfPlayerStockOut(CPlayerQueue rPlayerQueue)
        {
            return false;
        }
    }
}
