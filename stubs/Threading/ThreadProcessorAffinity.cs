// Stand-in for XNA 4.0's Xbox 360-only Thread.SetProcessorAffinity (an extension the game calls as
// Thread.CurrentThread.SetProcessorAffinity(3) on its worker thread), which neither .NET nor
// MonoGame has. It pins a thread to one of the Xbox 360's hardware threads; on this machine the
// operating system schedules threads itself, so there is nothing to do.
using System;

namespace System.Threading
{
    public static class ThreadProcessorAffinity
    {
        public static void SetProcessorAffinity(this Thread thread, params int[] hardwareThreads)
        {
            // Xbox 360 only: nothing to do here.
        }
    }
}
