/*
 * A popup that waits until the controlling player has a profile fit for the requested session
 * type, then raises ProfileSignedIn and exits. Until then, on each active frame with the Guide
 * hidden, it first offers the purchase prompt for online sessions in trial mode, or otherwise
 * opens the sign-in Guide. On a later active frame, once either has been shown without success, it
 * exits. The two flags make each dialog appear at most once. ControllingPlayer must be set,
 * because its Value is read on every update.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Content;
using SPFLib;
using MenuLib;
using Microsoft.Xna.Framework.Net;

namespace Pajamorama
{
    class ProfileSignInScreen : CGameScreen
    {
        NetworkSessionType m_SessionType;
        bool m_bHaveShownGuide;
        bool m_bHaveShownMarketplace;

        public event EventHandler<EventArgs> ProfileSignedIn;

        public ProfileSignInScreen(NetworkSessionType sessionType)
        {
            m_SessionType = sessionType;
            IsPopup = true;
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // See if we have already been given a valid SignedInGamer.
            if (ValidProfileSignedIn())
            {
                if (ProfileSignedIn != null)
                {
                    ProfileSignedIn(this, EventArgs.Empty);
                }

                ExitScreen();
            }
            else if (IsActive && !Guide.IsVisible)
            {
                // If the player is in trial mode, they need to be reminded to buy the game.
                if (Guide.IsTrialMode && NetworkSessionComponent.IsOnlineSessionType(m_SessionType))
                {
                    // Only a player who is already signed in sees the purchase prompt; the return
                    // keeps the sign-in Guide from opening on the same frame.
                    if (Gamer.SignedInGamers[ControllingPlayer.Value] != null && !m_bHaveShownMarketplace)
                    {
                        ShowMarketplace();
                        m_bHaveShownMarketplace = true;
                        return;
                    }
                }

                // Otherwise show the Guide sign in UI.
                if (!m_bHaveShownGuide && !m_bHaveShownMarketplace)
                {
                    // Four sign-in panes, restricted to Live profiles when the session type is
                    // online.
                    Guide.ShowSignIn(4, NetworkSessionComponent.IsOnlineSessionType(m_SessionType));
                    m_bHaveShownGuide = true;
                }
                // If neither of the above conditions are met, exit the screen.
                else
                {
                    ExitScreen();
                }
            }
        }

        private bool ValidProfileSignedIn()
        {
            // Local sessions accept any signed-in profile; online ones also need Live sign-in and
            // the online-sessions privilege.
            SignedInGamer rSignedInGamer = Gamer.SignedInGamers[ControllingPlayer.Value];

            if (rSignedInGamer == null)
                return false;

            if (NetworkSessionComponent.IsOnlineSessionType(m_SessionType))
            {
                if (!rSignedInGamer.IsSignedInToLive)
                    return false;

                if (!rSignedInGamer.Privileges.AllowOnlineSessions)
                    return false;
            }

            return true;
        }

        private void ShowMarketplace()
        {
            CMessageBoxScreen rMBS = new CMessageBoxScreen("Online gameplay is not available in trial mode.\nWould you like to buy the full version?");
            rMBS.Accepted += PurchaseFullVersion;
            ScreenManager.AddScreen(rMBS, ControllingPlayer);
        }
    }
}
