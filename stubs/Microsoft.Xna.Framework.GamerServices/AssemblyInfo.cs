// Stand-in for XNA's Microsoft.Xna.Framework.GamerServices assembly (Xbox LIVE service, not rebuilt).
// The Net stand-in builds its gamer collections and asynchronous results from this assembly's
// internal helpers, as the real Net assembly did with the real GamerServices one.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Microsoft.Xna.Framework.Net")]
