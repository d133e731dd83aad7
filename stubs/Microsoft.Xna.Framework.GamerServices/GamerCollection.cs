// Stand-in for XNA's Microsoft.Xna.Framework.GamerServices assembly (Xbox LIVE service, not rebuilt).
// Read-only gamer lists. The owner keeps the list it wraps and changes it; readers see the changes.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.Xna.Framework.GamerServices
{
    public class GamerCollection<T> : ReadOnlyCollection<T> where T : Gamer
    {
        internal GamerCollection(IList<T> list)
            : base(list)
        {
        }
    }

    public sealed class SignedInGamerCollection : GamerCollection<SignedInGamer>
    {
        private readonly List<SignedInGamer> _gamers;

        internal SignedInGamerCollection(List<SignedInGamer> gamers)
            : base(gamers)
        {
            _gamers = gamers;
        }

        /// <summary>
        /// The profile signed in on the given controller, or null when there is none.
        /// </summary>
        public SignedInGamer this[PlayerIndex index]
        {
            get
            {
                lock (_gamers)
                {
                    foreach (SignedInGamer gamer in _gamers)
                    {
                        if (gamer.PlayerIndex == index)
                            return gamer;
                    }
                }
                return null;
            }
        }

        internal void SignIn(SignedInGamer gamer)
        {
            lock (_gamers)
            {
                if (!_gamers.Contains(gamer) && this[gamer.PlayerIndex] == null)
                    _gamers.Add(gamer);
            }
        }
    }
}
