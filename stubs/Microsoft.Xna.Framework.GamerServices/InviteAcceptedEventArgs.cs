// Stand-in for XNA's Microsoft.Xna.Framework.GamerServices assembly (Xbox LIVE service, not rebuilt).
// Carried by NetworkSession.InviteAccepted, which the stand-in never raises: no invitation exists.
using System;

namespace Microsoft.Xna.Framework.GamerServices
{
    public class InviteAcceptedEventArgs : EventArgs
    {
        private readonly SignedInGamer _gamer;

        public InviteAcceptedEventArgs(SignedInGamer gamer)
        {
            _gamer = gamer;
        }

        public SignedInGamer Gamer { get { return _gamer; } }
    }
}
