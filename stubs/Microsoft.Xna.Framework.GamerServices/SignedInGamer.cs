// Stand-in for XNA's Microsoft.Xna.Framework.GamerServices assembly (Xbox LIVE service, not rebuilt).
// A profile signed in on a controller. The stand-in's profiles are never guests, may play online
// and talk to everyone, and keep the default controller settings. Nothing here ever signs a
// profile out, so SignedOut is never raised by the stand-in itself.
using System;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum GamerPrivilegeSetting
    {
        Blocked,
        Everyone,
    }

    public enum GamerPresenceMode
    {
        CoOpLevel,
    }

    public sealed class GamerPrivileges
    {
        internal GamerPrivileges()
        {
        }

        public bool AllowOnlineSessions { get { return true; } }

        public GamerPrivilegeSetting AllowCommunication { get { return GamerPrivilegeSetting.Everyone; } }
    }

    public sealed class GameDefaults
    {
        internal GameDefaults()
        {
        }

        public bool InvertYAxis { get { return false; } }
    }

    public sealed class GamerPresence
    {
        private GamerPresenceMode _presenceMode;

        internal GamerPresence()
        {
        }

        /// <summary>
        /// Only kept: nobody else can see it.
        /// </summary>
        public GamerPresenceMode PresenceMode
        {
            get { return _presenceMode; }
            set { _presenceMode = value; }
        }
    }

    public class SignedOutEventArgs : EventArgs
    {
        private readonly SignedInGamer _gamer;

        public SignedOutEventArgs(SignedInGamer gamer)
        {
            _gamer = gamer;
        }

        public SignedInGamer Gamer { get { return _gamer; } }
    }

    public sealed class SignedInGamer : Gamer
    {
        private readonly PlayerIndex _playerIndex;
        private readonly GamerPrivileges _privileges = new GamerPrivileges();
        private readonly GameDefaults _gameDefaults = new GameDefaults();
        private readonly GamerPresence _presence = new GamerPresence();

#pragma warning disable 0067
        public static event EventHandler<SignedOutEventArgs> SignedOut;
#pragma warning restore 0067

        /// <summary>
        /// Not public: the stand-in makes the one local profile itself. Test code may make more
        /// profiles through this constructor by reflection.
        /// </summary>
        internal SignedInGamer(string gamertag, PlayerIndex playerIndex)
            : base(gamertag)
        {
            _playerIndex = playerIndex;
        }

        public PlayerIndex PlayerIndex { get { return _playerIndex; } }

        public bool IsGuest { get { return false; } }

        public GamerPrivileges Privileges { get { return _privileges; } }

        public GameDefaults GameDefaults { get { return _gameDefaults; } }

        public GamerPresence Presence { get { return _presence; } }
    }
}
