/*
 * Receives each echoed line of text together with its message kind.
 */
namespace DebugTools
{
    using System.Runtime.CompilerServices;

    public interface IDebugEchoListner
    {
        void Echo(DebugCommandMessage messageType, string text);
    }
}
