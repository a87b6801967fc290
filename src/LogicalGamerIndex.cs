/*
 * Four local player slots, numbered zero to three by default.
 */
namespace CYLATO
{
    public enum LogicalGamerIndex
    {
        One,
        Two,
        Three,
        Four
    }
}
