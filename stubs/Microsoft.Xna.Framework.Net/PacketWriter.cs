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

        public int Length
        {
            get
            {
                Flush();
                return (int)_stream.Length;
            }
        }

        public int Position
        {
            get
            {
                Flush();
                return (int)_stream.Position;
            }
            set
            {
                Flush();
                _stream.Position = value;
            }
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

        public void Write(Matrix value)
        {
            Write(value.M11);
            Write(value.M12);
            Write(value.M13);
            Write(value.M14);
            Write(value.M21);
            Write(value.M22);
            Write(value.M23);
            Write(value.M24);
            Write(value.M31);
            Write(value.M32);
            Write(value.M33);
            Write(value.M34);
            Write(value.M41);
            Write(value.M42);
            Write(value.M43);
            Write(value.M44);
        }

        /// <summary>
        /// Copies out what has been written, then leaves the writer empty (Length and Position 0).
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
