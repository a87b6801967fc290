/*
 * The namespace CYLATO.LiveStorage, which HighScores.cs imports; nothing in it is used.
 */
namespace CYLATO.LiveStorage
{
    internal static class LiveStorageNamespace
    {
    }
}
