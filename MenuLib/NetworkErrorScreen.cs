using System;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;

namespace MenuLib
{
    /// <summary>
    /// A message box telling in plain words what went wrong with a network or profile operation.
    /// </summary>
    public class NetworkErrorScreen : CMessageBoxScreen
    {
        /// <summary>Makes the box for the exception.</summary>
        public NetworkErrorScreen(Exception exception)
            : base(GetErrorMessage(exception) + "\n\nA button, Space, Enter = ok", false)
        {
        }

        /// <summary>The message for the exception's type.</summary>
        private static string GetErrorMessage(Exception exception)
        {
            if (exception is GamerPrivilegeException)
            {
                return "You must sign in a suitable gamer profile in order to access this functionality.";
            }
            if (exception is NetworkSessionJoinException)
            {
                return "This session is full or no longer available.";
            }
            if (exception is NetworkException)
            {
                return "There was an error while accessing the network.";
            }
            return "An unexpected error occurred.";
        }
    }
}
