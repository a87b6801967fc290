// Stand-in for XNA 4.0's namespace Microsoft.Xna.Framework.Storage, which MonoGame lacks. Five of the
// game's files have `using Microsoft.Xna.Framework.Storage;` but use nothing from it (the game saves
// through EasyStorage's SaveDevice), so only the namespace must exist: this empty internal class is
// the smallest thing that makes it exist.
namespace Microsoft.Xna.Framework.Storage
{
    internal static class StorageNamespace
    {
    }
}
