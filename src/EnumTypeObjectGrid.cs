/*
 * Object types stored in the collision grid cells (value >> 16), as enemies write and shells read
 * them: 1 player, 2 enemy; Static and Dynamic fall on teleporter (3) and item (4), which are skipped.
 */
namespace CYLATO
{
    public enum EnumTypeObjectGrid
    {
        Player = 1,
        Enemy = 2,
        Static = 3,
        Dynamic = 4,
    }
}
