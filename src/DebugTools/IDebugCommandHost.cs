/*
 * Debug console host that registers commands, broadcasts echoed text to registered listeners, and
 * runs commands through a stack of executioners.
 */
namespace DebugTools
{
    public interface IDebugCommandHost : IDebugEchoListner, IDebugCommandExecutioner
    {
        void RegisterCommand(string command, string description, DebugCommandExecute callback);
        void UnregisterCommand(string command);
        void Echo(string text);
        void EchoWarning(string text);
        void EchoError(string text);
        void RegisterEchoListner(IDebugEchoListner listner);
        void UnregisterEchoListner(IDebugEchoListner listner);
        /// <summary>
        /// Pushed executioners are removed again in reverse order by PopExecutioner.
        /// </summary>
        void PushExecutioner(IDebugCommandExecutioner executioner);
        void PopExecutioner();
    }
}
