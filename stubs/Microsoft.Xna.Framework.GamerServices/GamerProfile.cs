// Stand-in for XNA's Microsoft.Xna.Framework.GamerServices assembly (Xbox LIVE service, not rebuilt).
// A gamer's profile. Its picture is a blank 64x64 grey PNG, encoded here by hand (zlib data and
// CRC-32 chunk checksums) so Texture2D.FromStream can read it.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Microsoft.Xna.Framework.GamerServices
{
    public sealed class GamerProfile
    {
        private const int PictureSize = 64;
        private const byte PictureGrey = 0x80;

        private static readonly byte[] _blankPicture = CreateBlankPicture();
        private static uint[] _crcTable;

        internal GamerProfile()
        {
        }

        /// <summary>
        /// A new stream over the PNG bytes each time, positioned at its start.
        /// </summary>
        public Stream GetGamerPicture()
        {
            return new MemoryStream(_blankPicture, false);
        }

        private static byte[] CreateBlankPicture()
        {
            // Truecolour, 8 bits per channel: every row is a filter byte (0, none) then RGB pixels.
            int rowLength = 1 + PictureSize * 3;
            byte[] pixels = new byte[rowLength * PictureSize];
            for (int y = 0; y < PictureSize; y++)
            {
                pixels[y * rowLength] = 0;
                for (int x = 1; x < rowLength; x++)
                    pixels[y * rowLength + x] = PictureGrey;
            }

            byte[] compressed;
            using (MemoryStream zlibData = new MemoryStream())
            {
                using (ZLibStream zlib = new ZLibStream(zlibData, CompressionLevel.Optimal, true))
                    zlib.Write(pixels, 0, pixels.Length);
                compressed = zlibData.ToArray();
            }

            byte[] header = new byte[13];
            WriteBigEndian(header, 0, PictureSize);
            WriteBigEndian(header, 4, PictureSize);
            header[8] = 8;  // bit depth
            header[9] = 2;  // colour type: RGB
            header[10] = 0; // compression: deflate
            header[11] = 0; // filter method
            header[12] = 0; // no interlace

            using (MemoryStream png = new MemoryStream())
            {
                png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
                WriteChunk(png, "IHDR", header);
                WriteChunk(png, "IDAT", compressed);
                WriteChunk(png, "IEND", new byte[0]);
                return png.ToArray();
            }
        }

        private static void WriteChunk(Stream output, string type, byte[] data)
        {
            byte[] typeBytes = Encoding.ASCII.GetBytes(type);
            byte[] number = new byte[4];

            WriteBigEndian(number, 0, data.Length);
            output.Write(number, 0, 4);
            output.Write(typeBytes, 0, 4);
            output.Write(data, 0, data.Length);

            // The checksum covers the chunk type and data, not the length.
            uint crc = 0xFFFFFFFFu;
            crc = UpdateCrc(crc, typeBytes);
            crc = UpdateCrc(crc, data);
            WriteBigEndian(number, 0, (int)(crc ^ 0xFFFFFFFFu));
            output.Write(number, 0, 4);
        }

        private static uint UpdateCrc(uint crc, byte[] data)
        {
            if (_crcTable == null)
            {
                uint[] table = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++)
                        c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    table[n] = c;
                }
                _crcTable = table;
            }

            for (int i = 0; i < data.Length; i++)
                crc = _crcTable[(crc ^ data[i]) & 0xFF] ^ (crc >> 8);
            return crc;
        }

        private static void WriteBigEndian(byte[] buffer, int offset, int value)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }
    }
}
