/*
 * Single entry point of the debug tools: Instance is created on first use (from any thread) and
 * holds the time ruler that measures how long marked sections of the game take.
 */
namespace DebugTools
{
    public sealed class DebugSystem
    {
        static readonly object sync = new object();
        static DebugSystem instance;

        /// <summary>
        /// The one DebugSystem, created on first use.
        /// </summary>
        public static DebugSystem Instance
        {
            get
            {
                lock (sync)
                {
                    if (instance == null)
                        instance = new DebugSystem();
                    return instance;
                }
            }
        }

        /// <summary>
        /// Timing of marked sections, one bar per thread or subsystem.
        /// </summary>
        public TimeRuler TimeRuler { get; private set; }

        DebugSystem()
        {
            TimeRuler = new TimeRuler();
        }
    }
}
