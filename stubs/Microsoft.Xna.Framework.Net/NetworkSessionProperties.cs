// Stand-in for XNA's Microsoft.Xna.Framework.Net assembly (Xbox LIVE service, not rebuilt).
// Eight optional numbers describing a session; a search matches a session when every number the
// search sets is equal to the session's.
using System;

namespace Microsoft.Xna.Framework.Net
{
    public sealed class NetworkSessionProperties
    {
        private const int SlotCount = 8;

        private readonly int?[] _values = new int?[SlotCount];

        public int? this[int index]
        {
            get { return _values[index]; }
            set { _values[index] = value; }
        }

        internal NetworkSessionProperties Copy()
        {
            NetworkSessionProperties copy = new NetworkSessionProperties();
            Array.Copy(_values, copy._values, SlotCount);
            return copy;
        }

        /// <summary>
        /// Whether these (a session's) properties satisfy a search; a null search matches all.
        /// </summary>
        internal bool Matches(NetworkSessionProperties search)
        {
            if (search == null)
                return true;

            for (int i = 0; i < SlotCount; i++)
            {
                if (search._values[i].HasValue && _values[i] != search._values[i])
                    return false;
            }
            return true;
        }
    }
}
