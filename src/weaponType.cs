/*
 * The six weapon kinds, numbered from zero to five.
 */
namespace CYLATO
{
    public enum weaponType
    {
        weapon01 = 0,
        weapon02 = 1,
        weapon03 = 2,
        weapon04 = 3,
        weapon05 = 4,
        weapon06 = 5,
    }
}
