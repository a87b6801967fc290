/*
 * Item categories for pickups, numbered from zero: bonus, star and weapon.
 */
namespace CYLATO
{
    public enum itemType
    {
        bonus = 0,
        star  = 1 ,
        weapon= 2
    }
}
