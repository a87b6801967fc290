// Part of the stand-in for XNA 4.0's GamerServices (which MonoGame lacks): the IAsyncResult of
// Gamer.BeginGetProfile. The profile lives on this machine, so the request is completed (and
// completed synchronously) from the moment it exists.
using System;
using System.Threading;

namespace Microsoft.Xna.Framework.GamerServices
{
    internal sealed class ProfileRequest : IAsyncResult
    {
        private readonly Gamer gamer;
        private readonly GamerProfile profile;
        private readonly object asyncState;
        private ManualResetEvent waitHandle;

        internal ProfileRequest(Gamer gamer, GamerProfile profile, object asyncState)
        {
            this.gamer = gamer;
            this.profile = profile;
            this.asyncState = asyncState;
        }

        internal Gamer Gamer
        {
            get { return gamer; }
        }

        internal GamerProfile Profile
        {
            get { return profile; }
        }

        public object AsyncState
        {
            get { return asyncState; }
        }

        public WaitHandle AsyncWaitHandle
        {
            get
            {
                lock (this)
                {
                    if (waitHandle == null)
                        waitHandle = new ManualResetEvent(true);
                    return waitHandle;
                }
            }
        }

        public bool CompletedSynchronously
        {
            get { return true; }
        }

        public bool IsCompleted
        {
            get { return true; }
        }
    }
}
