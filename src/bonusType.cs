/*
 * Bonus kinds, numbered from zero: bonus01 and bonus02.
 */
namespace CYLATO
{
    public enum bonusType
    {
        bonus01 = 0,
        bonus02 = 1,
    }
}
