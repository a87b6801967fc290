// Stand-in for XNA 4.0's Microsoft.Xna.Framework.Net.NetworkSession, which MonoGame lacks. There is
// no Xbox LIVE and no network transport on this machine:
// - a PlayerMatch (LIVE) session needs a LIVE profile and the only profile here is local, so Create
//   and Find throw GamerPrivilegeException for it (the designed answer of this stand-in);
// - a SystemLink session needs a network transport this stand-in does not have
//   (NetworkNotAvailableException);
// - a Local session is hosted here and holds the gamers signed in on this machine; its packets go
//   round by local loopback (see LocalNetworkGamer), so Update has nothing to pump.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    public sealed class NetworkSession : IDisposable
    {
        private const int MaxLocalGamersLimit = 4;

        private readonly GamerCollection<NetworkGamer> allGamers = new GamerCollection<NetworkGamer>();
        private readonly GamerCollection<LocalNetworkGamer> localGamers = new GamerCollection<LocalNetworkGamer>();
        private readonly GamerCollection<NetworkGamer> remoteGamers = new GamerCollection<NetworkGamer>();
        private readonly bool isHost;
        private NetworkSessionState sessionState = NetworkSessionState.Lobby;

        // A session hosted on this machine by the given signed-in gamers; the first one is its host.
        internal NetworkSession(IList<SignedInGamer> players)
        {
            if (players == null || players.Count == 0)
                throw new InvalidOperationException("A session needs at least one signed-in gamer.");

            isHost = true;
            for (int i = 0; i < players.Count; i++)
            {
                LocalNetworkGamer gamer = new LocalNetworkGamer(this, players[i], i == 0);
                localGamers.Add(gamer);
                allGamers.Add(gamer);
            }
        }

        public static NetworkSession Create(NetworkSessionType sessionType, int maxLocalGamers, int maxGamers)
        {
            CheckSessionType(sessionType);

            // Local: the gamers signed in on this machine, in player order, up to maxLocalGamers.
            List<SignedInGamer> players = new List<SignedInGamer>();
            foreach (PlayerIndex index in new[] { PlayerIndex.One, PlayerIndex.Two, PlayerIndex.Three, PlayerIndex.Four })
            {
                SignedInGamer gamer = Gamer.SignedInGamers[index];
                if (gamer != null && players.Count < maxLocalGamers)
                    players.Add(gamer);
            }
            return new NetworkSession(players);
        }

        public static NetworkSession Find(NetworkSessionType sessionType, int maxLocalGamers)
        {
            CheckSessionType(sessionType);

            // A local session lives only with the gamers who created it: there is none to join.
            throw new NetworkSessionJoinException(
                "A local session cannot be found and joined; create one instead.",
                NetworkSessionJoinError.SessionNotFound);
        }

        public GamerCollection<NetworkGamer> AllGamers
        {
            get { return allGamers; }
        }

        public GamerCollection<LocalNetworkGamer> LocalGamers
        {
            get { return localGamers; }
        }

        // Always empty: no gamer of another machine can be in a session of this stand-in.
        public GamerCollection<NetworkGamer> RemoteGamers
        {
            get { return remoteGamers; }
        }

        public bool IsHost
        {
            get { return isHost; }
        }

        public bool IsEveryoneReady
        {
            get
            {
                if (allGamers.Count == 0)
                    return false;
                foreach (NetworkGamer gamer in allGamers)
                {
                    if (!gamer.IsReady)
                        return false;
                }
                return true;
            }
        }

        public NetworkSessionState SessionState
        {
            get { return sessionState; }
        }

        // Lobby -> Playing (only the host starts the game).
        public void StartGame()
        {
            ThrowIfDisposed();
            if (!isHost)
                throw new InvalidOperationException("Only the host can start the game.");
            sessionState = NetworkSessionState.Playing;
        }

        // Playing -> Lobby (only the host ends the game); everyone has to get ready again.
        public void EndGame()
        {
            ThrowIfDisposed();
            if (!isHost)
                throw new InvalidOperationException("Only the host can end the game.");
            if (sessionState != NetworkSessionState.Playing)
                return;
            sessionState = NetworkSessionState.Lobby;
            foreach (NetworkGamer gamer in allGamers)
                gamer.SetReady(false);
        }

        // Nothing to pump: packets of a local session are delivered when they are sent.
        public void Update()
        {
            ThrowIfDisposed();
        }

        // Leaving the session ends it.
        public void Dispose()
        {
            sessionState = NetworkSessionState.Ended;
        }

        internal void ThrowIfDisposed()
        {
            if (sessionState == NetworkSessionState.Ended)
                throw new ObjectDisposedException("NetworkSession");
        }

        private static void CheckSessionType(NetworkSessionType sessionType)
        {
            switch (sessionType)
            {
                default:
                    return;
                case NetworkSessionType.SystemLink:
                    throw new NetworkNotAvailableException("System link needs a network transport, which this machine's stand-in does not have.");
                case NetworkSessionType.PlayerMatch:
                    throw new GamerPrivilegeException("A player match is an Xbox LIVE session and needs a LIVE profile; the only profile here is signed in locally.");
            }
        }
    }
}
