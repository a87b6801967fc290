/*
 * Object types stored in the collision grid cells (value >> 16), as the incoming laser reads them:
 * 1 player, 2 enemy; tomys and lasers fall on teleporter (3) and item (4), which the laser skips.
 */
namespace CYLATO
{
    public enum objTypes
    {
        players = 1,
        enemies = 2,
        tomys = 3,
        lasers = 4,
    }
}
