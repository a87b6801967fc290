/*
 * Kinds of echoed console text, numbered from one: standard, error, warning.
 */
namespace DebugTools
{
    public enum DebugCommandMessage
    {
        Standard = 1,
        Error = 2,
        Warning = 3
    }
}
