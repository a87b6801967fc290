/*
 * Star pickup kinds, numbered from zero: star01, star10 and star50.
 */
namespace CYLATO
{
    public enum starType
    {
        star01 = 0,
        star10 = 1,
        star50 = 2
    }
}
