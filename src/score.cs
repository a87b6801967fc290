/*
 * High score entry that pairs a player name with a star count.
 */
namespace CYLATO
{
    public struct score
    {
        public string name;
        public int stars;
    }
}
