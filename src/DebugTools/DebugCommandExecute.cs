/*
 * Callback run for a debug command, given its host, name and arguments.
 */
namespace DebugTools
{
    using System.Collections.Generic;

    public delegate void DebugCommandExecute(IDebugCommandHost host, string command, IList<string> arguments);
}
