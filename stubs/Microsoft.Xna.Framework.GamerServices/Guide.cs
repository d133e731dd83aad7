// Stand-in for XNA's Microsoft.Xna.Framework.GamerServices assembly (Xbox LIVE service, not rebuilt).
// The Guide is the console's system overlay. Here nothing is sold and no overlay is shown: the
// game always runs as a trial, message boxes are printed to standard output and close with no
// button chosen, and invitations and the marketplace are only reported.
using System;
using System.Collections.Generic;
using System.Text;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum MessageBoxIcon
    {
        Warning,
        Alert,
    }

    public static class Guide
    {
        /// <summary>
        /// The game is never bought through the stand-in. There is no setter, setting or
        /// environment switch for this; only test code may change the field by reflection.
        /// </summary>
        private static bool _isTrialMode = true;

        public static bool IsTrialMode { get { return _isTrialMode; } }

        /// <summary>
        /// No overlay is ever drawn over the game.
        /// </summary>
        public static bool IsVisible { get { return false; } }

        public static void ShowMarketplace(PlayerIndex player)
        {
            Console.WriteLine("[Guide] The marketplace would open for controller " + player + " (stand-in: nothing is bought).");
        }

        /// <summary>
        /// Signs the local profile in on controller one again if it is not signed in.
        /// </summary>
        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            Gamer.SignedInGamers.SignIn(Gamer.LocalProfile);
        }

        public static IAsyncResult BeginShowMessageBox(PlayerIndex player, string title, string text,
            IEnumerable<string> buttons, int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            StringBuilder box = new StringBuilder();
            box.AppendLine("[Guide] Message box for controller " + player + " (" + icon + "): " + title);
            box.AppendLine(text);
            if (buttons != null)
            {
                box.Append("Buttons:");
                foreach (string button in buttons)
                    box.Append(" [" + button + "]");
                box.AppendLine();
            }
            Console.Write(box.ToString());

            return StandInAsyncResult.Run(delegate { return null; }, callback, state);
        }

        /// <summary>
        /// The printed box has no one to answer it: no button is ever chosen.
        /// </summary>
        public static int? EndShowMessageBox(IAsyncResult result)
        {
            return StandInAsyncResult.End<int?>(result);
        }

        public static void ShowGameInvite(PlayerIndex player, IEnumerable<Gamer> recipients)
        {
            Console.WriteLine("[Guide] A game invitation would be sent by controller " + player + " (stand-in: no invitation is sent).");
        }
    }
}
