/*
 * Object types stored in the collision grid cells (value >> 16), as the lightning bolts read them:
 * 1 player, 2 enemy; the two medic codes fall on teleporter (3) and item (4), which the bolts skip.
 */
namespace CYLATO
{
    public enum TypeObj
    {
        TYPEOBJ_PLAYER = 1,
        TYPEOBJ_ENEMY = 2,
        TYPEOBJ_MEDIC1 = 3,
        TYPEOBJ_MEDIC2 = 4,
    }
}
