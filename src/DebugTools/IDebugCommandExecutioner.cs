/*
 * Contract for anything that takes a command string and runs it.
 */
namespace DebugTools
{
    using System.Runtime.CompilerServices;

    public interface IDebugCommandExecutioner
    {
        void ExecuteCommand(string command);
    }
}
