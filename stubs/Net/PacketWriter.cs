// Stand-in for XNA 4.0's Microsoft.Xna.Framework.Net.PacketWriter, which MonoGame lacks: the game
// writes its packets through it (int, float, byte, Vector2, Vector3) and hands it to
// LocalNetworkGamer.SendData. The values are written in order, little-endian, into a memory buffer;
// SendData takes a copy of the bytes and empties the writer.
using System.IO;

namespace Microsoft.Xna.Framework.Net
{
    public class PacketWriter
    {
        private readonly MemoryStream buffer = new MemoryStream();
        private readonly BinaryWriter writer;

        public PacketWriter()
        {
            writer = new BinaryWriter(buffer);
        }

        public void Write(int value)
        {
            writer.Write(value);
        }

        public void Write(float value)
        {
            writer.Write(value);
        }

        public void Write(byte value)
        {
            writer.Write(value);
        }

        public void Write(Vector2 value)
        {
            writer.Write(value.X);
            writer.Write(value.Y);
        }

        public void Write(Vector3 value)
        {
            writer.Write(value.X);
            writer.Write(value.Y);
            writer.Write(value.Z);
        }

        // The bytes written since the writer was last emptied.
        internal byte[] ToArray()
        {
            writer.Flush();
            return buffer.ToArray();
        }

        // Empties the writer, as sending does.
        internal void Clear()
        {
            writer.Flush();
            buffer.SetLength(0);
            buffer.Position = 0;
        }
    }
}
