// Stand-in for XNA 4.0's Microsoft.Xna.Framework.Net.PacketReader, which MonoGame lacks:
// LocalNetworkGamer.ReceiveData loads one received packet into it, and the game reads the values
// back in the order PacketWriter wrote them. Reading past the end of the packet throws
// EndOfStreamException.
using System.IO;

namespace Microsoft.Xna.Framework.Net
{
    public class PacketReader
    {
        private MemoryStream buffer = new MemoryStream(new byte[0], false);
        private BinaryReader reader;

        public PacketReader()
        {
            reader = new BinaryReader(buffer);
        }

        public int ReadInt32()
        {
            return reader.ReadInt32();
        }

        public float ReadSingle()
        {
            return reader.ReadSingle();
        }

        public byte ReadByte()
        {
            return reader.ReadByte();
        }

        public Vector2 ReadVector2()
        {
            float x = reader.ReadSingle();
            float y = reader.ReadSingle();
            return new Vector2(x, y);
        }

        public Vector3 ReadVector3()
        {
            float x = reader.ReadSingle();
            float y = reader.ReadSingle();
            float z = reader.ReadSingle();
            return new Vector3(x, y, z);
        }

        // Replaces what is left of the previous packet with a received one, read from its start.
        internal void Load(byte[] packet)
        {
            buffer = new MemoryStream(packet, false);
            reader = new BinaryReader(buffer);
        }
    }
}
