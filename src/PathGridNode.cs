/*
 * Pathfinding grid cell holding its parent, position, F and Gone costs, and an open/closed mark.
 */
namespace CYLATO
{

    public struct PathGridNode
    {
        public uint Parrent;
        public uint Pos;
        public int PosX;
        public int PosY;
        public int F;
        public int Gone;
        public byte OpenOrClosed;
    }
}
