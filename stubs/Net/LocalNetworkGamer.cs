// Stand-in for XNA 4.0's Microsoft.Xna.Framework.Net.LocalNetworkGamer, which MonoGame lacks: a
// gamer of this machine in a NetworkSession. There is no network: SendData hands a copy of the
// written bytes straight to the inbox of each receiving LocalNetworkGamer of the same session (local
// loopback, always reliable and in order) and empties the writer; IsDataAvailable and ReceiveData
// read the inbox, oldest packet first.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    public class LocalNetworkGamer : NetworkGamer
    {
        private readonly SignedInGamer signedInGamer;
        private readonly Queue<KeyValuePair<NetworkGamer, byte[]>> inbox = new Queue<KeyValuePair<NetworkGamer, byte[]>>();

        internal LocalNetworkGamer(NetworkSession session, SignedInGamer signedInGamer, bool isHost)
            : base(session, signedInGamer.Gamertag, isHost)
        {
            this.signedInGamer = signedInGamer;
        }

        public SignedInGamer SignedInGamer
        {
            get { return signedInGamer; }
        }

        // A local gamer marks itself ready (or not) in the lobby.
        public new bool IsReady
        {
            get { return base.IsReady; }
            set { SetReady(value); }
        }

        public bool IsDataAvailable
        {
            get
            {
                lock (inbox)
                {
                    return inbox.Count > 0;
                }
            }
        }

        // Loads the oldest packet of the inbox into data and names its sender; returns its size in
        // bytes.
        public int ReceiveData(PacketReader data, out NetworkGamer sender)
        {

            KeyValuePair<NetworkGamer, byte[]> packet;
            lock (inbox)
            {
                if (inbox.Count == 0)
                    throw new InvalidOperationException("No packet is waiting for " + Gamertag + "; check IsDataAvailable first.");
                packet = inbox.Dequeue();
            }
            data.Load(packet.Value);
            sender = packet.Key;
            return packet.Value.Length;
        }

        // Sends the packet to every gamer of the session, this one included.
        public void SendData(PacketWriter data, SendDataOptions options)
        {
            Session.ThrowIfDisposed();

            byte[] packet = data.ToArray();
            data.Clear();
            foreach (LocalNetworkGamer gamer in Session.LocalGamers)
                gamer.Deliver(this, packet);
        }

        // Sends the packet to one gamer of the session.
        public void SendData(PacketWriter data, SendDataOptions options, NetworkGamer recipient)
        {
            Session.ThrowIfDisposed();

            LocalNetworkGamer local = recipient as LocalNetworkGamer;

            byte[] packet = data.ToArray();
            data.Clear();
            local.Deliver(this, packet);
        }

        private void Deliver(NetworkGamer sender, byte[] packet)
        {
            // Each receiver gets its own copy, so no reader can see another's changes.
            byte[] copy = (byte[])packet.Clone();
            lock (inbox)
            {
                inbox.Enqueue(new KeyValuePair<NetworkGamer, byte[]>(sender, copy));
            }
        }
    }
}
