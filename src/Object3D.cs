/*
 * The namespace CYLATO.Object3D, which teleporterParticle.cs imports; nothing in it is used.
 */
namespace CYLATO.Object3D
{
    internal static class Object3DNamespace
    {
    }
}
