using System;
using Microsoft.Xna.Framework;

namespace MenuLib
{
    /// <summary>
    /// States a screen goes through. Entering and Leaving are other names for
    /// TransitionOn and TransitionOff.
    /// </summary>
    public enum EScreenState
    {
        /// <summary>Fading or sliding in.</summary>
        TransitionOn,
        /// <summary>Fully shown.</summary>
        Active,
        /// <summary>Fading or sliding out.</summary>
        TransitionOff,
        /// <summary>Covered and not drawn.</summary>
        Hidden,
        /// <summary>Same as TransitionOn.</summary>
        Entering = TransitionOn,
        /// <summary>Same as TransitionOff.</summary>
        Leaving = TransitionOff
    }

    /// <summary>
    /// Event data naming the player who triggered an event.
    /// </summary>
    public class CPlayerIndexEventArgs : EventArgs
    {
        /// <summary>Makes the event data for a player.</summary>
        public CPlayerIndexEventArgs(PlayerIndex playerIndex)
        {
            PlayerIndex = playerIndex;
        }

        /// <summary>The player who triggered the event.</summary>
        public PlayerIndex PlayerIndex { get; private set; }
    }

    /// <summary>
    /// Event data for a finished asynchronous operation.
    /// </summary>
    public class OperationCompletedEventArgs : EventArgs
    {
        /// <summary>Makes the event data for a finished operation.</summary>
        public OperationCompletedEventArgs(IAsyncResult asyncResult)
        {
            AsyncResult = asyncResult;
        }

        /// <summary>The result of the operation.</summary>
        public IAsyncResult AsyncResult { get; set; }
    }
}
