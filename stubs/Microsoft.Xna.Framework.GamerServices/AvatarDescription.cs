// Stand-in for XNA's Microsoft.Xna.Framework.GamerServices assembly (Xbox LIVE service, not rebuilt).
// An avatar's look, made up for the stand-in as 20 bytes:
//   [0] 0xA7 marker, [1] layout version 1, [2] body type (0 female, 1 male),
//   [3] height (1.5 m + 0.4 m * value / 255),
//   [4..6] skin, [7..9] hair, [10..12] shirt, [13..15] trousers, [16..18] shoes (RGB each),
//   [19] checksum: the low byte of the sum of bytes 0 to 18.
// A gamer's avatar is made from its gamertag, so it is the same on every run and every machine.
using System;
using System.Text;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum AvatarBodyType
    {
        Female,
        Male,
    }

    /// <summary>
    /// The parts of the plain figure that take a colour from the description.
    /// </summary>
    internal enum AvatarPaint
    {
        Skin,
        Hair,
        Shirt,
        Trousers,
        Shoes,
        Dark,
    }

    public class AvatarDescription
    {
        private const int DataLength = 20;
        private const byte Marker = 0xA7;
        private const byte LayoutVersion = 1;
        private const float MinimumHeight = 1.5f;
        private const float HeightRange = 0.4f;
        private const float FallbackHeight = 1.7f;

        private static readonly Random _random = new Random();

        private static readonly byte[][] _skinTones = new byte[][]
        {
            new byte[] { 255, 220, 185 },
            new byte[] { 234, 192, 150 },
            new byte[] { 198, 144, 100 },
            new byte[] { 141, 94, 62 },
            new byte[] { 92, 58, 38 },
        };

        private static readonly byte[][] _hairColours = new byte[][]
        {
            new byte[] { 30, 22, 18 },
            new byte[] { 90, 56, 30 },
            new byte[] { 200, 160, 80 },
            new byte[] { 160, 60, 30 },
            new byte[] { 120, 120, 120 },
        };

        private readonly byte[] _data;

        public AvatarDescription(byte[] data)
        {
            _data = data == null ? null : (byte[])data.Clone();
        }

        public static AvatarDescription CreateRandom()
        {
            int seed;
            lock (_random)
                seed = _random.Next();
            return new AvatarDescription(Generate(new Random(seed)));
        }

        public static IAsyncResult BeginGetFromGamer(Gamer gamer, AsyncCallback callback, object state)
        {
            return StandInAsyncResult.Run(delegate
            {
                if (gamer == null)
                    throw new ArgumentNullException("gamer");
                return FromGamertag(gamer.Gamertag);
            }, callback, state);
        }

        public static AvatarDescription EndGetFromGamer(IAsyncResult result)
        {
            return StandInAsyncResult.End<AvatarDescription>(result);
        }

        public byte[] Description
        {
            get { return _data == null ? null : (byte[])_data.Clone(); }
        }

        public bool IsValid
        {
            get
            {
                if (_data == null || _data.Length != DataLength)
                    return false;
                if (_data[0] != Marker || _data[1] != LayoutVersion || _data[2] > 1)
                    return false;
                return _data[DataLength - 1] == Checksum(_data);
            }
        }

        /// <summary>
        /// Female for a description that is not valid.
        /// </summary>
        public AvatarBodyType BodyType
        {
            get { return IsValid && _data[2] == 1 ? AvatarBodyType.Male : AvatarBodyType.Female; }
        }

        /// <summary>
        /// In metres, 1.5 to 1.9; a typical 1.7 for a description that is not valid.
        /// </summary>
        public float Height
        {
            get { return IsValid ? MinimumHeight + HeightRange * _data[3] / 255f : FallbackHeight; }
        }

        internal Vector3 GetColour(AvatarPaint paint)
        {
            int offset;
            switch (paint)
            {
                case AvatarPaint.Skin:
                    offset = 4;
                    break;
                case AvatarPaint.Hair:
                    offset = 7;
                    break;
                case AvatarPaint.Shirt:
                    offset = 10;
                    break;
                case AvatarPaint.Trousers:
                    offset = 13;
                    break;
                case AvatarPaint.Shoes:
                    offset = 16;
                    break;
                default:
                    return new Vector3(0.08f, 0.08f, 0.1f);
            }
            return new Vector3(_data[offset] / 255f, _data[offset + 1] / 255f, _data[offset + 2] / 255f);
        }

        private static AvatarDescription FromGamertag(string gamertag)
        {
            // FNV-1a over the name's bytes: unlike string.GetHashCode it is the same on every run.
            uint hash = 2166136261u;
            foreach (byte b in Encoding.UTF8.GetBytes(gamertag ?? string.Empty))
            {
                hash ^= b;
                hash *= 16777619u;
            }
            return new AvatarDescription(Generate(new Random((int)(hash & 0x7FFFFFFF))));
        }

        private static byte[] Generate(Random random)
        {
            byte[] data = new byte[DataLength];
            data[0] = Marker;
            data[1] = LayoutVersion;
            data[2] = (byte)random.Next(2);
            data[3] = (byte)random.Next(256);
            Array.Copy(_skinTones[random.Next(_skinTones.Length)], 0, data, 4, 3);
            Array.Copy(_hairColours[random.Next(_hairColours.Length)], 0, data, 7, 3);
            for (int i = 10; i < 13; i++)
                data[i] = (byte)(60 + random.Next(196));
            for (int i = 13; i < 16; i++)
                data[i] = (byte)(20 + random.Next(120));
            for (int i = 16; i < 19; i++)
                data[i] = (byte)random.Next(80);
            data[DataLength - 1] = Checksum(data);
            return data;
        }

        private static byte Checksum(byte[] data)
        {
            int sum = 0;
            for (int i = 0; i < DataLength - 1; i++)
                sum += data[i];
            return (byte)sum;
        }
    }
}
