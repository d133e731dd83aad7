// Stand-in for XNA's Microsoft.Xna.Framework.GamerServices assembly (Xbox LIVE service, not rebuilt).
// A gamer is a name and a profile. One local profile is signed in on controller one from the
// start; its gamertag comes from the environment variable XNA_GAMERTAG ("LocalPlayer" if unset).
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.GamerServices
{
    public abstract class Gamer
    {
        private const string DefaultGamertag = "LocalPlayer";

        internal static readonly SignedInGamer LocalProfile = new SignedInGamer(ReadLocalGamertag(), PlayerIndex.One);

        private static readonly SignedInGamerCollection _signedInGamers =
            new SignedInGamerCollection(new List<SignedInGamer>(new SignedInGamer[] { LocalProfile }));

        private readonly string _gamertag;

        protected Gamer(string gamertag)
        {
            _gamertag = gamertag;
        }

        public static SignedInGamerCollection SignedInGamers { get { return _signedInGamers; } }

        public string Gamertag { get { return _gamertag; } }

        /// <summary>
        /// Completes at once with a profile holding a small blank picture.
        /// </summary>
        public IAsyncResult BeginGetProfile(AsyncCallback callback, object asyncState)
        {
            return StandInAsyncResult.Run(delegate { return new GamerProfile(); }, callback, asyncState);
        }

        public GamerProfile EndGetProfile(IAsyncResult result)
        {
            return StandInAsyncResult.End<GamerProfile>(result);
        }

        private static string ReadLocalGamertag()
        {
            string gamertag = Environment.GetEnvironmentVariable("XNA_GAMERTAG");
            if (string.IsNullOrWhiteSpace(gamertag))
                return DefaultGamertag;
            return gamertag.Trim();
        }
    }
}
