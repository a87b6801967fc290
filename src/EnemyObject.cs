/*
 * Enemy kinds compared with Enemy.Type. The game only creates types 0 and 1 (and Enemy handles 2),
 * so the mutant medic, which lightning bolts spare, is 3: no enemy of the game is one.
 */
namespace CYLATO
{
    public enum EnemyObject
    {
        TYPE_MUTANT_MEDIC = 3,
    }
}
