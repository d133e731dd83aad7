// Stand-in for XNA's Microsoft.Xna.Framework.Net assembly (Xbox LIVE service, not rebuilt).
// Builds a packet in memory. Sending takes a copy of its bytes and empties it again.
using System.IO;

namespace Microsoft.Xna.Framework.Net
{
    public class PacketWriter : BinaryWriter
    {
        private readonly MemoryStream _stream;

        public PacketWriter()
            : base(new MemoryStream())
        {
            _stream = (MemoryStream)OutStream;
        }

        public void Write(Vector3 value)
        {
            Write(value.X);
            Write(value.Y);
            Write(value.Z);
        }

        public void Write(Quaternion value)
        {
            Write(value.X);
            Write(value.Y);
            Write(value.Z);
            Write(value.W);
        }

        /// <summary>
        /// Copies out what has been written, then leaves the writer empty.
        /// </summary>
        internal byte[] TakeData()
        {
            Flush();
            byte[] data = _stream.ToArray();
            _stream.SetLength(0);
            _stream.Position = 0;
            return data;
        }
    }
}
