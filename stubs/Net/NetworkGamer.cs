// Stand-in for XNA 4.0's Microsoft.Xna.Framework.Net.NetworkGamer, which MonoGame lacks: a gamer in
// a NetworkSession. Sessions of this stand-in hold only the gamers of this machine (no network, no
// voice chat), so every gamer is a LocalNetworkGamer, none has a headset, and packets go round in
// no time.
using System;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    public class NetworkGamer : Gamer
    {
        private readonly NetworkSession session;
        private readonly bool isHost;
        private bool isReady;

        internal NetworkGamer(NetworkSession session, string gamertag, bool isHost)
            : base(gamertag)
        {
            this.session = session;
            this.isHost = isHost;
        }

        public bool IsLocal
        {
            get { return this is LocalNetworkGamer; }
        }

        public bool IsHost
        {
            get { return isHost; }
        }

        public bool IsReady
        {
            get { return isReady; }
        }

        // No voice chat in this stand-in: nobody talks, has a headset, or is muted.
        public bool IsTalking
        {
            get { return false; }
        }

        public bool HasVoice
        {
            get { return false; }
        }

        public bool IsMutedByLocalUser
        {
            get { return false; }
        }

        // Packets are delivered on this machine, so the round trip takes no time.
        public TimeSpan RoundtripTime
        {
            get { return TimeSpan.Zero; }
        }

        internal NetworkSession Session
        {
            get { return session; }
        }

        internal void SetReady(bool ready)
        {
            isReady = ready;
        }
    }
}
