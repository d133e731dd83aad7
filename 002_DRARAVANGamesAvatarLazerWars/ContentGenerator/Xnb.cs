/*
 * Builds uncompressed MonoGame .xnb files and the models stored in them. Xnb collects an object's
 * bytes in memory through Writer, and Save puts the header, the type-reader table and the
 * shared-resource count in front of them. ModelData turns polygons, boxes and spheres into
 * MeshParts, grouping triangles by colour and alpha, and can also gather them as collision
 * triangles. ModelData.Save writes in ModelReader order: bones, hierarchy, meshes, root bone and
 * tag, then three shared resources per part. Those resources are a vertex buffer, an index buffer
 * and an effect, and the meshes refer to them by their written position. The caller writes the
 * primary object and then its shared resources, sets SharedResourceCount, and calls Save last.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Numerics;
using System.Text;

namespace ContentGenerator
{
    /// <summary>
    /// One uncompressed .xnb file for MonoGame DesktopGL: the caller writes the primary object
    /// (type-reader index first) and then the shared resources into <see cref="Writer"/>; Save puts
    /// the header, the type-reader list and the shared-resource count in front.
    /// </summary>
    internal sealed class Xnb
    {
        /// <summary>
        /// Assembly-qualified suffixes that are appended to the reader type names; the resulting
        /// strings are written unchanged into the file's type-reader table.
        /// </summary>
        private const string Xna = ", Microsoft.Xna.Framework, Version=4.0.0.0, Culture=neutral, PublicKeyToken=842cf8be1de50553";
        private const string XnaGraphics = ", Microsoft.Xna.Framework.Graphics, Version=4.0.0.0, Culture=neutral, PublicKeyToken=842cf8be1de50553";
        private const string CoreLib = ", mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089";
        private const string Content = "Microsoft.Xna.Framework.Content.";

        public const string Texture2DReader = Content + "Texture2DReader" + XnaGraphics;
        public const string SpriteFontReader = Content + "SpriteFontReader" + XnaGraphics;
        public const string RectangleListReader = Content + "ListReader`1[[Microsoft.Xna.Framework.Rectangle" + Xna + "]]";
        public const string RectangleReader = Content + "RectangleReader" + Xna;
        public const string CharListReader = Content + "ListReader`1[[System.Char" + CoreLib + "]]";
        public const string CharReader = Content + "CharReader" + Xna;
        public const string Vector3ListReader = Content + "ListReader`1[[Microsoft.Xna.Framework.Vector3" + Xna + "]]";
        public const string Vector3Reader = Content + "Vector3Reader" + Xna;
        public const string ModelReader = Content + "ModelReader" + XnaGraphics;
        public const string StringReader = Content + "StringReader" + Xna;
        public const string VertexBufferReader = Content + "VertexBufferReader" + XnaGraphics;
        public const string VertexDeclarationReader = Content + "VertexDeclarationReader" + XnaGraphics;
        public const string IndexBufferReader = Content + "IndexBufferReader" + XnaGraphics;
        public const string BasicEffectReader = Content + "BasicEffectReader" + XnaGraphics;
        public const string BSPTreeReader = "DRARAVAN.Drawing.Collision.BSPTreeReader, DRARAVAN";
        public const string SkinningDataReader = "DRARAVAN.Drawing.Animation.SkinningDataReader, DRARAVAN";
        public const string AvatarAnimationReader = "DRARAVAN.Avatars.CustomAvatarAnimationDataReader, DRARAVAN.Avatars";

        /// <summary>
        /// The order of this array fixes the type ids, because WriteTypeId writes a reader's
        /// position plus one and keeps 0 for a null object.
        /// </summary>
        private readonly string[] _readers;
        /// <summary>
        /// Receives everything written through Writer; none of it reaches disk until Save copies it
        /// behind the header.
        /// </summary>
        private readonly MemoryStream _body = new MemoryStream();

        public readonly BinaryWriter Writer;
        /// <summary>
        /// Must equal the number of shared objects the caller wrote after the primary object, and
        /// must be set before Save, which writes it in front of the body.
        /// </summary>
        public int SharedResourceCount;

        public Xnb(params string[] readers)
        {
            _readers = readers;
            Writer = new BinaryWriter(_body, Encoding.UTF8);
        }

        /// <summary>The 1-based index that ReadObject reads in front of an object of this reader.</summary>
        public void WriteTypeId(string reader)
        {
            // The first reader gets id 1, the second 2, and so on; a reader that is not in the
            // list gets 0, which reads back as a null object.
            Writer.Write7BitEncodedInt(Array.IndexOf(_readers, reader) + 1);
        }

        public void WriteMatrix(Matrix4x4 m)
        {
            // Sixteen floats in row order, M11 through M44, which is 64 bytes per matrix.
            float[] values =
            {
                m.M11, m.M12, m.M13, m.M14, m.M21, m.M22, m.M23, m.M24,
                m.M31, m.M32, m.M33, m.M34, m.M41, m.M42, m.M43, m.M44
            };
            foreach (float value in values)
            {
                Writer.Write(value);
            }
        }

        public void WriteVector3(Vector3 v)
        {
            Writer.Write(v.X);
            Writer.Write(v.Y);
            Writer.Write(v.Z);
        }

        /// <summary>Writes the file outputDir/assetName.xnb (assetName uses '/' between folders).</summary>
        public void Save(string outputDir, string assetName)
        {
            // The reader table and the shared-resource count are built in a second stream, because
            // they come before the body but are only final once the body is written.
            MemoryStream content = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(content, Encoding.UTF8);
            writer.Write7BitEncodedInt(_readers.Length);
            foreach (string reader in _readers)
            {
                writer.Write(reader);
                // Each reader name is followed by a 32-bit reader version of 0.
                writer.Write(0);
            }
            writer.Write7BitEncodedInt(SharedResourceCount);
            // Flushing Writer puts all of the body's bytes in _body before they are appended to
            // content.
            Writer.Flush();
            _body.WriteTo(content);
            writer.Flush();

            string path = Path.Combine(outputDir, assetName + ".xnb");
            // Creates every folder named in assetName, so an asset name such as "Models/Ship" gets
            // a Models subfolder.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (BinaryWriter file = new BinaryWriter(File.Create(path)))
            {
                // The magic "XNB", the platform byte 'd', format version 5, and a flag byte of 0,
                // which marks the file as uncompressed.
                file.Write(new byte[] { (byte)'X', (byte)'N', (byte)'B', (byte)'d', 5, 0 });
                // The size field counts the whole file: 6 header bytes plus this 4-byte field plus
                // the content, so 100 content bytes give 110.
                file.Write((int)(10 + content.Length));
                content.WriteTo(file.BaseStream);
            }
        }
    }

    /// <summary>One mesh (one part) of a model: VertexPositionNormalTexture triangles and a BasicEffect colour.</summary>
    internal sealed class MeshPart
    {
        public string Name;
        public Vector3 Color;
        public float Alpha = 1.0f;
        /// <summary>
        /// Positions and Normals are parallel lists. Each triangle adds three vertices of its own,
        /// so no vertex is shared between triangles.
        /// </summary>
        public readonly List<Vector3> Positions = new List<Vector3>();
        public readonly List<Vector3> Normals = new List<Vector3>();
        public readonly List<int> Indices = new List<int>();

        /// <summary>
        /// Adds a triangle whose front (normal = cross(b - a, c - a)) faces out; it is stored
        /// clockwise as XNA's default culling wants.
        /// </summary>
        public void AddTriangle(Vector3 a, Vector3 b, Vector3 c, Vector3 na, Vector3 nb, Vector3 nc)
        {
            // The three indices are written as first, first+2, first+1, which reverses the
            // counter-clockwise order a, b, c into clockwise. For example, when first is 6 the
            // indices are 6, 8, 7.
            int first = Positions.Count;
            Positions.Add(a);
            Positions.Add(b);
            Positions.Add(c);
            Normals.Add(na);
            Normals.Add(nb);
            Normals.Add(nc);
            Indices.Add(first);
            Indices.Add(first + 2);
            Indices.Add(first + 1);
        }
    }

    /// <summary>A model in the making: bones (0 is the root, every other bone its child), meshes and a tag writer.</summary>
    internal sealed class ModelData
    {
        /// <summary>
        /// Bone 0 always exists as the identity root, so a model with no added bones still has one
        /// bone.
        /// </summary>
        public readonly List<(string Name, Matrix4x4 Transform)> Bones = new List<(string, Matrix4x4)> { ("Root", Matrix4x4.Identity) };
        public readonly List<MeshPart> Parts = new List<MeshPart>();

        /// <summary>Triangles (A, B, C, normal = cross(B - A, C - A) to the free side) gathered for a BSPTree, or null.</summary>
        public List<Vector3[]> Collision;

        /// <summary>When set, each face gets its colour darkened by its direction (for unlit drawing).</summary>
        public bool ShadeByDirection;

        /// <summary>The BasicEffect Alpha of the parts made from here on.</summary>
        public float Alpha = 1.0f;

        /// <summary>
        /// Reuses any part with the same colour and the current Alpha, whatever its name. The name
        /// is used only when a new part is created, and it gets the part count appended: "wall"
        /// with two existing parts becomes "wall_2".
        /// </summary>
        public MeshPart Part(string name, Vector3 color)
        {
            foreach (MeshPart part in Parts)
            {
                if (part.Color == color && part.Alpha == Alpha)
                {
                    return part;
                }
            }
            MeshPart created = new MeshPart { Name = name + "_" + Parts.Count, Color = color, Alpha = Alpha };
            Parts.Add(created);
            return created;
        }

        /// <summary>A flat convex polygon facing along normal (the winding is put right here).</summary>
        public void Polygon(string name, Vector3 color, Vector3 normal, params Vector3[] points)
        {
            // Checks the winding of the first three points against the requested normal and
            // reverses the whole array if they disagree. This relies on the polygon being convex
            // and on those three points not being collinear.
            if (Vector3.Dot(Vector3.Cross(points[1] - points[0], points[2] - points[0]), normal) < 0)
            {
                Array.Reverse(points);
            }
            if (ShadeByDirection)
            {
                // Faces pointing up keep their full colour, faces pointing down get half, faces
                // along ±X get 0.8 and all others get 0.65. The shading happens before Part, so
                // each shade ends up in its own part.
                float shade = normal.Y > 0.5f ? 1.0f : normal.Y < -0.5f ? 0.5f : Math.Abs(normal.X) > 0.5f ? 0.8f : 0.65f;
                color *= shade;
            }
            MeshPart part = Part(name, color);
            // Fan triangulation from points[0]: n points give n-2 triangles, so a pentagon gives
            // 3.
            for (int i = 1; i + 1 < points.Length; i++)
            {
                part.AddTriangle(points[0], points[i], points[i + 1], normal, normal, normal);
                if (Collision != null)
                {
                    Collision.Add(new[] { points[0], points[i], points[i + 1] });
                }
            }
        }

        /// <summary>An axis-aligned box; the bottom face is left out when withBottom is false.</summary>
        public void Box(string name, Vector3 color, Vector3 min, Vector3 max, bool withBottom = true)
        {
            for (int axis = 0; axis < 3; axis++)
            {
                // side -1 takes the face at min and side +1 the face at max on this axis.
                for (int side = -1; side <= 1; side += 2)
                {
                    // Axis 1 is Y, so this skips only the face at min.Y.
                    if (axis == 1 && side < 0 && !withBottom)
                    {
                        continue;
                    }
                    Vector3 normal = With(Vector3.Zero, axis, side);
                    float at = Get(side < 0 ? min : max, axis);
                    // u and v are the other two axes, taken in cyclic order.
                    int u = (axis + 1) % 3;
                    int v = (axis + 2) % 3;
                    Vector3[] corners = new Vector3[4];
                    // The corners take (min,min), (max,min), (max,max) and (min,max) in (u,v),
                    // which goes once around the rectangle; Polygon then fixes the winding.
                    for (int i = 0; i < 4; i++)
                    {
                        Vector3 corner = With(Vector3.Zero, axis, at);
                        corner = With(corner, u, Get(i == 1 || i == 2 ? max : min, u));
                        corner = With(corner, v, Get(i >= 2 ? max : min, v));
                        corners[i] = corner;
                    }
                    Polygon(name, color, normal, corners);
                }
            }
        }

        /// <summary>A smooth sphere (an octahedron split 'levels' times); flat-shaded when smooth is false.</summary>
        public void Sphere(string name, Vector3 color, Vector3 center, float radius, int levels, bool smooth)
        {
            List<Vector3[]> triangles = new List<Vector3[]>();
            // Bits 0, 1 and 2 of i choose the signs of the X, Y and Z unit vectors, which gives
            // the eight faces of an octahedron.
            for (int i = 0; i < 8; i++)
            {
                triangles.Add(new[]
                {
                    new Vector3((i & 1) == 0 ? 1 : -1, 0, 0),
                    new Vector3(0, (i & 2) == 0 ? 1 : -1, 0),
                    new Vector3(0, 0, (i & 4) == 0 ? 1 : -1)
                });
            }
            // Each level splits every triangle into four, so there are 8·4^levels triangles in the
            // end: 128 for two levels.
            for (int level = 0; level < levels; level++)
            {
                List<Vector3[]> split = new List<Vector3[]>();
                foreach (Vector3[] t in triangles)
                {
                    // The edge midpoints are normalized so that the new vertices lie on the unit
                    // sphere.
                    Vector3 ab = Vector3.Normalize(t[0] + t[1]);
                    Vector3 bc = Vector3.Normalize(t[1] + t[2]);
                    Vector3 ca = Vector3.Normalize(t[2] + t[0]);
                    split.Add(new[] { t[0], ab, ca });
                    split.Add(new[] { ab, t[1], bc });
                    split.Add(new[] { ca, bc, t[2] });
                    split.Add(new[] { ab, bc, ca });
                }
                triangles = split;
            }
            MeshPart part = Part(name, color);
            foreach (Vector3[] t in triangles)
            {
                Vector3 a = t[0];
                Vector3 b = t[1];
                Vector3 c = t[2];
                // If the face normal points away from the centroid direction, b and c are swapped
                // so that the front faces outward.
                if (Vector3.Dot(Vector3.Cross(b - a, c - a), a + b + c) < 0)
                {
                    (b, c) = (c, b);
                }
                Vector3 face = Vector3.Normalize(Vector3.Cross(b - a, c - a));
                // Unit positions are scaled by radius and moved to center. Smooth shading uses
                // each unit position as its vertex normal, and flat shading uses the face normal
                // for all three vertices.
                part.AddTriangle(center + a * radius, center + b * radius, center + c * radius,
                    smooth ? a : face, smooth ? b : face, smooth ? c : face);
            }
        }

        /// <summary>
        /// Writes the model with MonoGame's ModelReader layout; tagReader/writeTag give the model's
        /// Tag (or null for none).
        /// </summary>
        public void Save(string outputDir, string assetName, string tagReader = null, Action<Xnb> writeTag = null)
        {
            // This order gives ModelReader id 1, StringReader 2, VertexBufferReader 3,
            // VertexDeclarationReader 4, IndexBufferReader 5 and BasicEffectReader 6, and
            // tagReader 7 when one is given.
            List<string> readers = new List<string>
            {
                Xnb.ModelReader, Xnb.StringReader, Xnb.VertexBufferReader, Xnb.VertexDeclarationReader,
                Xnb.IndexBufferReader, Xnb.BasicEffectReader
            };
            if (tagReader != null)
            {
                readers.Add(tagReader);
            }
            Xnb xnb = new Xnb(readers.ToArray());
            BinaryWriter w = xnb.Writer;
            int boneCount = Bones.Count;

            xnb.WriteTypeId(Xnb.ModelReader);
            w.Write((uint)boneCount);
            foreach ((string name, Matrix4x4 transform) in Bones)
            {
                xnb.WriteTypeId(Xnb.StringReader);
                w.Write(name);
                xnb.WriteMatrix(transform);
            }
            // Hierarchy: the root's parent reference is the null value, and it lists every other
            // bone as its child. Every other bone names bone 0 as its parent and has no children.
            for (int i = 0; i < boneCount; i++)
            {
                WriteBoneReference(w, i == 0 ? -1 : 0);
                w.Write((uint)(i == 0 ? boneCount - 1 : 0));
                if (i == 0)
                {
                    for (int child = 1; child < boneCount; child++)
                    {
                        WriteBoneReference(w, child);
                    }
                }
            }

            w.Write(Parts.Count);
            for (int i = 0; i < Parts.Count; i++)
            {
                MeshPart part = Parts[i];
                xnb.WriteTypeId(Xnb.StringReader);
                w.Write(part.Name);
                WriteBoneReference(w, 0);
                // The bounding sphere is centred on the part's axis-aligned box, and its radius is
                // the distance to the farthest vertex.
                Vector3 min = new Vector3(float.MaxValue);
                Vector3 max = new Vector3(float.MinValue);
                foreach (Vector3 p in part.Positions)
                {
                    min = Vector3.Min(min, p);
                    max = Vector3.Max(max, p);
                }
                Vector3 center = (min + max) * 0.5f;
                float radius = 0;
                foreach (Vector3 p in part.Positions)
                {
                    radius = Math.Max(radius, Vector3.Distance(center, p));
                }
                xnb.WriteVector3(center);
                w.Write(radius);
                w.Write7BitEncodedInt(0);           // mesh tag
                // Each mesh holds exactly one part, which covers all of its vertices and
                // triangles.
                w.Write(1);                         // part count
                w.Write(0);                         // vertex offset
                w.Write(part.Positions.Count);
                w.Write(0);                         // start index
                w.Write(part.Indices.Count / 3);
                w.Write7BitEncodedInt(0);           // part tag
                // Shared resources are numbered from 1 in the order they are written below, so
                // part i uses i*3+1 to i*3+3; part 2, for example, uses 7, 8 and 9.
                w.Write7BitEncodedInt(i * 3 + 1);   // shared vertex buffer
                w.Write7BitEncodedInt(i * 3 + 2);   // shared index buffer
                w.Write7BitEncodedInt(i * 3 + 3);   // shared effect
            }
            WriteBoneReference(w, 0);               // root bone
            // When there is a tag, its type id is written first and then its body. Otherwise 0
            // marks the tag as null.
            if (writeTag != null)
            {
                xnb.WriteTypeId(tagReader);
                writeTag(xnb);
            }
            else
            {
                w.Write7BitEncodedInt(0);
            }

            foreach (MeshPart part in Parts)
            {
                xnb.WriteTypeId(Xnb.VertexBufferReader);
                // A stride of 32 bytes is a 12-byte position, a 12-byte normal and an 8-byte
                // texture coordinate, which matches the offsets 0, 12 and 24 below.
                w.Write(32);                        // VertexPositionNormalTexture stride
                w.Write(3);
                int[][] elements = { new[] { 0, 2, 0 }, new[] { 12, 2, 3 }, new[] { 24, 1, 2 } };
                foreach (int[] element in elements)
                {
                    w.Write(element[0]);            // offset
                    w.Write(element[1]);            // VertexElementFormat: Vector2 = 1, Vector3 = 2
                    w.Write(element[2]);            // VertexElementUsage: Position 0, TextureCoordinate 2, Normal 3
                    w.Write(0);                     // usage index
                }
                w.Write((uint)part.Positions.Count);
                for (int v = 0; v < part.Positions.Count; v++)
                {
                    Vector3 p = part.Positions[v];
                    xnb.WriteVector3(p);
                    xnb.WriteVector3(part.Normals[v]);
                    // The texture coordinate is taken from the position (X+Z, Y).
                    w.Write(p.X + p.Z);             // texture coordinates: planar, for wrapped sampling
                    w.Write(p.Y);
                }

                xnb.WriteTypeId(Xnb.IndexBufferReader);
                w.Write(true);                      // 16-bit indices
                // The byte length of the index data is two bytes for each 16-bit index.
                w.Write(part.Indices.Count * 2);
                foreach (int index in part.Indices)
                {
                    w.Write((ushort)index);
                }

                xnb.WriteTypeId(Xnb.BasicEffectReader);
                // An empty texture name leaves the effect without a texture.
                w.Write("");                        // no texture
                xnb.WriteVector3(part.Color);       // diffuse
                xnb.WriteVector3(Vector3.Zero);     // emissive
                xnb.WriteVector3(new Vector3(0.2f)); // specular
                w.Write(16.0f);                     // specular power
                w.Write(part.Alpha);
                w.Write(false);                     // vertex colours
            }
            // Three shared resources per part, matching the indices written with each mesh.
            xnb.SharedResourceCount = Parts.Count * 3;
            xnb.Save(outputDir, assetName);
        }

        private void WriteBoneReference(BinaryWriter w, int bone)
        {
            // Bone references are one byte when there are fewer than 255 bones and four bytes
            // otherwise. Either way the value is the bone index plus one, so 0 means no bone and
            // the root is 1.
            if (Bones.Count < 255)
            {
                w.Write((byte)(bone + 1));
            }
            else
            {
                w.Write((uint)(bone + 1));
            }
        }

        private static float Get(Vector3 v, int axis)
        {
            return axis == 0 ? v.X : axis == 1 ? v.Y : v.Z;
        }

        /// <summary>
        /// Vector3 is a struct, so this changes the copy it was given and returns that copy; axis
        /// 0, 1 and 2 stand for X, Y and Z.
        /// </summary>
        private static Vector3 With(Vector3 v, int axis, float value)
        {
            if (axis == 0)
            {
                v.X = value;
            }
            else if (axis == 1)
            {
                v.Y = value;
            }
            else
            {
                v.Z = value;
            }
            return v;
        }
    }
}
