// Stand-in for XNA's Microsoft.Xna.Framework.Net assembly (Xbox LIVE service, not rebuilt).
// Reads a received packet. ReceiveData replaces its contents and puts the position at the start.
using System.IO;

namespace Microsoft.Xna.Framework.Net
{
    public class PacketReader : BinaryReader
    {
        private readonly MemoryStream _stream;

        public PacketReader()
            : base(new MemoryStream())
        {
            _stream = (MemoryStream)BaseStream;
        }

        public Vector3 ReadVector3()
        {
            Vector3 value;
            value.X = ReadSingle();
            value.Y = ReadSingle();
            value.Z = ReadSingle();
            return value;
        }

        public Quaternion ReadQuaternion()
        {
            Quaternion value;
            value.X = ReadSingle();
            value.Y = ReadSingle();
            value.Z = ReadSingle();
            value.W = ReadSingle();
            return value;
        }

        internal void SetData(byte[] data)
        {
            _stream.SetLength(0);
            _stream.Write(data, 0, data.Length);
            _stream.Position = 0;
        }
    }
}
