// Stand-in for XNA 4.0's Microsoft.Xna.Framework.GamerServices.Gamer, which MonoGame lacks: the base
// of SignedInGamer and NetworkGamer (gamertag, the game's Tag, the profile request) and the list of
// signed-in gamers. The profile lives on this machine, so the request completes at once: the
// callback runs before BeginGetProfile returns, with an IAsyncResult that is already completed.
using System;

namespace Microsoft.Xna.Framework.GamerServices
{
    public abstract class Gamer
    {
        private static readonly SignedInGamerCollection signedInGamers = new SignedInGamerCollection();

        private readonly string gamertag;

        internal Gamer(string gamertag)
        {
            this.gamertag = gamertag;
        }

        public static SignedInGamerCollection SignedInGamers
        {
            get { return signedInGamers; }
        }

        public string Gamertag
        {
            get { return gamertag; }
        }

        // Free for the game's own use (it stores its Player here).
        public object Tag { get; set; }

        public IAsyncResult BeginGetProfile(AsyncCallback callback, object asyncState)
        {
            ProfileRequest request = new ProfileRequest(this, new GamerProfile(gamertag), asyncState);
            if (callback != null)
                callback(request);
            return request;
        }

        public GamerProfile EndGetProfile(IAsyncResult result)
        {
            ProfileRequest request = result as ProfileRequest;
            return request.Profile;
        }

        public override string ToString()
        {
            return gamertag;
        }
    }
}
