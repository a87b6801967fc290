// Part of the stand-in for XNA 4.0's GamerServices (which MonoGame lacks): encodes the flat-colour
// placeholder gamer picture as a PNG file (8-bit RGBA, zlib-compressed rows, CRC-32 per chunk), so
// Texture2D.FromStream can read it without any file on disk.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Microsoft.Xna.Framework.GamerServices
{
    internal static class PlaceholderPng
    {
        private static readonly byte[] Signature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
        private static readonly uint[] CrcTable = BuildCrcTable();

        internal static byte[] Encode(int width, int height, byte r, byte g, byte b)
        {
            MemoryStream file = new MemoryStream();
            file.Write(Signature, 0, Signature.Length);

            // IHDR: size, bit depth 8, colour type 6 (RGBA), deflate, adaptive filtering, no interlace.
            byte[] header = new byte[13];
            PutUInt32(header, 0, (uint)width);
            PutUInt32(header, 4, (uint)height);
            header[8] = 8;
            header[9] = 6;
            WriteChunk(file, "IHDR", header);

            // IDAT: each row is filter byte 0 (none) then width RGBA pixels.
            byte[] row = new byte[1 + width * 4];
            for (int x = 0; x < width; x++)
            {
                row[1 + x * 4] = r;
                row[2 + x * 4] = g;
                row[3 + x * 4] = b;
                row[4 + x * 4] = 255;
            }
            MemoryStream compressed = new MemoryStream();
            using (ZLibStream zlib = new ZLibStream(compressed, CompressionLevel.Optimal, true))
            {
                for (int y = 0; y < height; y++)
                    zlib.Write(row, 0, row.Length);
            }
            WriteChunk(file, "IDAT", compressed.ToArray());

            WriteChunk(file, "IEND", new byte[0]);
            return file.ToArray();
        }

        // length, type, data, CRC-32 of type and data.
        private static void WriteChunk(Stream file, string type, byte[] data)
        {
            byte[] typeBytes = Encoding.ASCII.GetBytes(type);
            byte[] number = new byte[4];

            PutUInt32(number, 0, (uint)data.Length);
            file.Write(number, 0, 4);
            file.Write(typeBytes, 0, 4);
            file.Write(data, 0, data.Length);

            uint crc = 0xFFFFFFFFu;
            crc = UpdateCrc(crc, typeBytes);
            crc = UpdateCrc(crc, data);
            PutUInt32(number, 0, crc ^ 0xFFFFFFFFu);
            file.Write(number, 0, 4);
        }

        private static uint UpdateCrc(uint crc, byte[] data)
        {
            foreach (byte value in data)
                crc = CrcTable[(crc ^ value) & 0xFF] ^ (crc >> 8);
            return crc;
        }

        // CRC-32 (polynomial 0xEDB88320, reflected), as the PNG specification asks.
        private static uint[] BuildCrcTable()
        {
            uint[] table = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++)
                    c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                table[n] = c;
            }
            return table;
        }

        // PNG numbers are big-endian.
        private static void PutUInt32(byte[] buffer, int offset, uint value)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }
    }
}
