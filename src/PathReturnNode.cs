/*
 * Cell of a finished path: its position, grid coordinates and parent.
 */
namespace CYLATO
{

    public struct PathReturnNode
    {
        public uint Pos;
        public int PosX;
        public int PosY;
        public uint Parrent;

    }
}
