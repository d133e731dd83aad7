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

        public int Length { get { return (int)_stream.Length; } }

        public int Position
        {
            get { return (int)_stream.Position; }
            set { _stream.Position = value; }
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

        public Matrix ReadMatrix()
        {
            Matrix value;
            value.M11 = ReadSingle();
            value.M12 = ReadSingle();
            value.M13 = ReadSingle();
            value.M14 = ReadSingle();
            value.M21 = ReadSingle();
            value.M22 = ReadSingle();
            value.M23 = ReadSingle();
            value.M24 = ReadSingle();
            value.M31 = ReadSingle();
            value.M32 = ReadSingle();
            value.M33 = ReadSingle();
            value.M34 = ReadSingle();
            value.M41 = ReadSingle();
            value.M42 = ReadSingle();
            value.M43 = ReadSingle();
            value.M44 = ReadSingle();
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
