/*
 * Generates each placeholder XNB asset the game loads and saves it in the output directory under
 * that asset's name. Main runs the writers one after another. Each writer builds an Xnb with its
 * list of type readers, writes a type id before each object's fields, and saves it. Textures hold
 * premultiplied colour, and fonts rasterise Font8x8 into a glyph sheet. The level's collision
 * triangles, gathered while its visual model is built, go to a separate BSP tree asset. Avatar
 * animation files use the field order that CustomAvatarAnimationDataReader reads back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Numerics;

namespace ContentGenerator
{
    /// <summary>
    /// Writes the game's placeholder content: plain-coloured textures, bitmap SpriteFonts, simple
    /// models with the bones the game looks up, the level's collision triangles, the menu camera
    /// path, the avatar animations and the XACT sound files. Usage: ContentGenerator &lt;outputDir&gt;.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Each cue name with its length in seconds, passed to Xact.Write.
        /// </summary>
        private static readonly List<(string Cue, double Seconds)> Cues = new List<(string, double)>
        {
            ("Applause", 1.0), ("Birds", 1.0), ("Cash", 0.3), ("Click", 0.1), ("Cock", 0.3), ("Countdown", 3.0),
            ("FootStep", 0.1), ("Heartbeat", 0.5), ("HyperSpeed", 0.5), ("MenuAccept", 0.2), ("MenuError", 0.2),
            ("NoAmmoClick", 0.1), ("Poof", 0.3), ("Ricochet", 0.3), ("Scrape", 0.3), ("Shield", 0.5), ("Shoot", 0.2),
            ("Shotgun", 0.3), ("Sonar", 0.5), ("Splat", 0.2), ("TargetPopup", 0.3), ("Teleport", 0.5), ("Theme", 2.0)
        };

        private static int Main(string[] args)
        {
            // Exactly one argument is accepted; any other count prints the usage and returns 1.
            if (args.Length != 1)
            {
                Console.Error.WriteLine("Usage: ContentGenerator <outputDir>");
                return 1;
            }
            string outputDir = args[0];
            WriteTextures(outputDir);
            WriteFonts(outputDir);
            WriteSmallModels(outputDir);
            WriteLevel(outputDir);
            WriteCameraPath(outputDir);
            WriteAvatarAnimations(outputDir);
            Xact.Write(outputDir, "Sounds", Cues);
            return 0;
        }

        #region Textures

        private static void WriteTextures(string outputDir)
        {
            // Colours are given straight, not premultiplied. An alpha below 1 makes these
            // backgrounds see-through.
            WriteSolid(outputDir, "Advert", 1280, 720, new Vector4(0.1f, 0.3f, 0.6f, 0.75f));
            WriteSolid(outputDir, "Upsell", 1280, 720, new Vector4(0.5f, 0.15f, 0.4f, 0.75f));
            WriteSolid(outputDir, "StartScreen", 1600, 1080, new Vector4(0, 0, 0, 0.5f));
            WriteSolid(outputDir, "LoadScreen", 1280, 720, new Vector4(0.1f, 0.1f, 0.15f, 1));
            WriteSolid(outputDir, "MenuBack", 900, 300, new Vector4(0.8f, 0.4f, 0.1f, 0.8f));
            WriteSolid(outputDir, "Controls", 1400, 1000, new Vector4(0.15f, 0.15f, 0.2f, 0.85f));
            WriteSolid(outputDir, "ChooseWeapon", 800, 120, new Vector4(0.2f, 0.5f, 0.2f, 0.9f));
            WriteSolid(outputDir, "Arrow", 120, 200, new Vector4(1, 0.8f, 0.2f, 1));
            WriteSolid(outputDir, "Locked", 400, 400, new Vector4(0.4f, 0.05f, 0.05f, 0.8f));
            WriteSolid(outputDir, "PressXtoCancel", 600, 80, new Vector4(0.1f, 0.2f, 0.7f, 0.9f));
            WriteSolid(outputDir, "PressYToPurchase", 700, 80, new Vector4(0.7f, 0.6f, 0.1f, 0.9f));

            WriteTexture(outputDir, "CrossHair", 64, 64, (x, y) =>
            {
                // 31.5 is the midpoint between pixels 31 and 32. Pixels within 2 of either centre
                // line and more than 6 from the centre are white, giving four arms and an empty
                // middle. For example, (31, 10) has dx 0.5 and dy 21.5, so it is drawn, while (31,
                // 33) has a max of 1.5, so it is not.
                float dx = Math.Abs(x - 31.5f);
                float dy = Math.Abs(y - 31.5f);
                bool line = (dx < 2 || dy < 2) && Math.Max(dx, dy) > 6;
                return line ? Vector4.One : Vector4.Zero;
            });

            foreach (string name in new[] { "Smoke", "Puff", "Flash2", "Seg", "Sparkle", "Star", "MotionBall" })
            {
                WriteTexture(outputDir, name, 64, 64, (x, y) =>
                {
                    // Distance is 0 at the centre and 1 at 32 pixels out. Alpha is (1 - d)², so a
                    // pixel 16 pixels out has d 0.5 and alpha 0.25, and the corners clamp to 0.
                    float distance = new Vector2(x - 31.5f, y - 31.5f).Length() / 32.0f;
                    float alpha = Math.Clamp(1 - distance, 0, 1);
                    return new Vector4(1, 1, 1, alpha * alpha);
                });
            }
        }

        private static void WriteSolid(string outputDir, string name, int width, int height, Vector4 color)
        {
            WriteTexture(outputDir, name, width, height, (x, y) => color);
        }

        private static void WriteTexture(string outputDir, string name, int width, int height, Func<int, int, Vector4> pixel)
        {
            // The reader list given to the constructor comes before the type id that starts this
            // texture's data.
            Xnb xnb = new Xnb(Xnb.Texture2DReader);
            xnb.WriteTypeId(Xnb.Texture2DReader);
            WriteTextureData(xnb, width, height, pixel);
            xnb.Save(outputDir, name);
        }

        /// <summary>SurfaceFormat.Color, one level; pixel gives straight RGBA, stored premultiplied.</summary>
        private static void WriteTextureData(Xnb xnb, int width, int height, Func<int, int, Vector4> pixel)
        {
            byte[] data = new byte[width * height * 4];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    Vector4 c = pixel(x, y);
                    int i = (y * width + x) * 4;
                    // Each colour channel is scaled by alpha, and rounding replaces the truncation
                    // a plain cast would do. For example, (1, 0, 0.5, 0.8) is stored as 204, 0,
                    // 102, 204.
                    data[i] = (byte)MathF.Round(c.X * c.W * 255);
                    data[i + 1] = (byte)MathF.Round(c.Y * c.W * 255);
                    data[i + 2] = (byte)MathF.Round(c.Z * c.W * 255);
                    data[i + 3] = (byte)MathF.Round(c.W * 255);
                }
            }
            BinaryWriter w = xnb.Writer;
            w.Write(0);             // SurfaceFormat.Color
            w.Write(width);
            w.Write(height);
            w.Write(1);             // mip levels
            // Byte count of the single mip level.
            w.Write(data.Length);
            w.Write(data);
        }

        #endregion

        #region Fonts

        private static void WriteFonts(string outputDir)
        {
            // MenuFont and ConsoleFont grow by 1.5 from the 720 set to the 1080 set, the ratio of
            // 1080 to 720.
            WriteFont(outputDir, "Fonts/720/MenuFont", 4);
            WriteFont(outputDir, "Fonts/720/ConsoleFont", 2);
            WriteFont(outputDir, "Fonts/720/Font1", 3);
            WriteFont(outputDir, "Fonts/1080/MenuFont", 6);
            WriteFont(outputDir, "Fonts/1080/ConsoleFont", 3);
            WriteFont(outputDir, "Fonts/1080/Font1", 4);
        }

        /// <summary>A SpriteFont of the 8x8 font scaled by 'scale', glyphs in 16 columns with a 1-pixel gap.</summary>
        private static void WriteFont(string outputDir, string name, int scale)
        {
            const int Columns = 16;
            // Characters from First to Last inclusive.
            int count = Font8x8.Last - Font8x8.First + 1;
            int size = 8 * scale;
            // Each glyph gets a 1-pixel border on every side. For example, scale 4 gives 32-pixel
            // glyphs in 34-pixel cells.
            int cell = size + 2;
            Xnb xnb = new Xnb(Xnb.SpriteFontReader, Xnb.Texture2DReader, Xnb.RectangleListReader, Xnb.RectangleReader,
                Xnb.CharListReader, Xnb.CharReader, Xnb.Vector3ListReader, Xnb.Vector3Reader);
            BinaryWriter w = xnb.Writer;

            xnb.WriteTypeId(Xnb.SpriteFontReader);
            xnb.WriteTypeId(Xnb.Texture2DReader);
            // The row count is rounded up, so 20 glyphs in 16 columns need 2 rows of cells.
            WriteTextureData(xnb, Columns * cell, (count + Columns - 1) / Columns * cell, (x, y) =>
            {
                // Maps a texel to its cell index and to glyph coordinates inside that cell,
                // shifted by the 1-pixel border. Dividing by scale later turns each source bit
                // into a scale×scale block.
                int index = y / cell * Columns + x / cell;
                int gx = x % cell - 1;
                int gy = y % cell - 1;
                // Cells past the last glyph, and the borders, stay transparent.
                bool set = index < count && gx >= 0 && gx < size && gy >= 0 && gy < size
                    && Font8x8.IsSet((char)(Font8x8.First + index), gx / scale, gy / scale);
                return set ? Vector4.One : Vector4.Zero;
            });

            xnb.WriteTypeId(Xnb.RectangleListReader);   // glyph bounds in the texture
            w.Write(count);
            for (int i = 0; i < count; i++)
            {
                // The +1 skips the border, matching the offset used when the sheet was drawn.
                w.Write(i % Columns * cell + 1);
                w.Write(i / Columns * cell + 1);
                w.Write(size);
                w.Write(size);
            }
            // A zero offset with the full glyph size draws each glyph as it is.
            xnb.WriteTypeId(Xnb.RectangleListReader);   // cropping
            w.Write(count);
            for (int i = 0; i < count; i++)
            {
                w.Write(0);
                w.Write(0);
                w.Write(size);
                w.Write(size);
            }
            xnb.WriteTypeId(Xnb.CharListReader);
            w.Write(count);
            for (int i = 0; i < count; i++)
            {
                // Characters are written in the same order as the rectangles, so index i pairs
                // each character with its glyph.
                w.Write((char)(Font8x8.First + i));
            }
            // One source row more than the glyph height, leaving scale pixels between lines.
            w.Write(9 * scale);                         // line spacing
            w.Write(0.0f);                              // spacing
            xnb.WriteTypeId(Xnb.Vector3ListReader);     // kerning: left bearing, width, right bearing
            w.Write(count);
            for (int i = 0; i < count; i++)
            {
                // With no bearings and an advance equal to the glyph width, the font is
                // monospaced.
                xnb.WriteVector3(new Vector3(0, size, 0));
            }
            // true says a default character follows; '?' is then drawn for characters outside the
            // range.
            w.Write(true);                              // default character
            w.Write('?');
            xnb.Save(outputDir, name);
        }

        #endregion

        #region Models

        private static void WriteSmallModels(string outputDir)
        {
            (string Name, Vector3 Color)[] powerUps =
            {
                ("PaintBallPowerUp", new Vector3(1, 0.2f, 0.2f)), ("SpeedPowerUp", new Vector3(1, 0.9f, 0.1f)),
                ("AccuracyPowerup", new Vector3(0.2f, 0.9f, 0.2f)), ("TeleportPowerup", new Vector3(0.7f, 0.3f, 1)),
                ("ShieldPowerup", new Vector3(0.2f, 0.8f, 1)), ("StealthPowerup", new Vector3(0.35f, 0.35f, 0.4f)),
                ("BouncePowerup", new Vector3(1, 0.5f, 0.1f))
            };
            foreach ((string name, Vector3 color) in powerUps)
            {
                ModelData model = new ModelData();
                // Every power-up uses the same mesh name; only the colour differs.
                model.Sphere("PowerUp", color, new Vector3(0, 0.5f, 0), 0.25f, 0, false);
                model.Save(outputDir, name);
            }

            (string Name, float Length, float Thickness, Vector3 Color)[] guns =
            {
                ("GunBasic", 0.3f, 0.05f, new Vector3(0.5f)), ("Gun1", 0.35f, 0.05f, new Vector3(0.2f, 0.3f, 0.8f)),
                ("Shotgun", 0.4f, 0.07f, new Vector3(0.5f, 0.3f, 0.15f)), ("AutoGun", 0.35f, 0.06f, new Vector3(0.2f, 0.5f, 0.2f))
            };
            foreach ((string name, float length, float thickness, Vector3 color) in guns)
            {
                ModelData model = new ModelData();
                float half = thickness / 2;
                // The barrel runs from the origin along +X, with its thickness centred on the
                // axis.
                model.Box("Barrel", color, new Vector3(0, -half, -half), new Vector3(length, half, half));
                // BarrelTip sits at the barrel's far end; for example, Shotgun's is 0.4 along X.
                model.Bones.Add(("BarrelTip", Matrix4x4.CreateTranslation(length, 0, 0)));
                model.Save(outputDir, name);
            }

            Vector3[] boardColors =
            {
                new Vector3(0.9f, 0.2f, 0.2f), new Vector3(0.2f, 0.4f, 0.9f), new Vector3(0.2f, 0.8f, 0.3f), new Vector3(0.9f, 0.8f, 0.2f),
                new Vector3(0.8f, 0.3f, 0.8f), new Vector3(0.2f, 0.8f, 0.8f), new Vector3(0.9f, 0.5f, 0.1f), new Vector3(0.9f, 0.9f, 0.9f)
            };
            for (int i = 0; i < boardColors.Length; i++)
            {
                ModelData model = new ModelData();
                // 1 wide, 1.8 tall and 0.1 thick, standing on its origin.
                model.Box("Board", boardColors[i], new Vector3(-0.5f, 0, -0.05f), new Vector3(0.5f, 1.8f, 0.05f));
                // Numbered from 1, giving Billboard1 to Billboard8.
                model.Save(outputDir, "Billboard" + (i + 1));
            }

            ModelData praxis = new ModelData();
            Vector3[] rim = new Vector3[32];
            for (int i = 0; i < rim.Length; i++)
            {
                // 32 points evenly spaced on a circle of radius 0.05 in the XZ plane.
                float angle = MathF.PI * 2 * i / rim.Length;
                rim[i] = new Vector3(0.05f * MathF.Cos(angle), 0, 0.05f * MathF.Sin(angle));
            }
            praxis.Polygon("Wave", new Vector3(0.6f, 0.9f, 1), Vector3.UnitY, rim);
            praxis.Save(outputDir, "Praxis");

            ModelData bubble = new ModelData();
            bubble.Sphere("Bubble", new Vector3(0.4f, 0.7f, 1), new Vector3(0, 1, 0), 1, 3, true);
            bubble.Save(outputDir, "SheildBubble");

            // Alpha 0.5 makes it translucent. At a height of 0.01 the quad sits just above the
            // floor polygon at 0.
            ModelData shadow = new ModelData { Alpha = 0.5f };
            shadow.Polygon("Shadow", Vector3.Zero, Vector3.UnitY, new Vector3(-0.5f, 0.01f, -0.5f), new Vector3(0.5f, 0.01f, -0.5f),
                new Vector3(0.5f, 0.01f, 0.5f), new Vector3(-0.5f, 0.01f, 0.5f));
            shadow.Save(outputDir, "Shadow");
        }

        /// <summary>
        /// BaseVisual (floor [-30, 30]², walls on the edges, two blocks, spawn bones PS_*, item bones
        /// IS_*), BaseCol (the same surfaces as a BSPTree) and BaseAlpha (a translucent overlay).
        /// </summary>
        private static void WriteLevel(string outputDir)
        {
            // Collision starts empty; the shapes added below fill it for BaseCol.
            ModelData level = new ModelData { ShadeByDirection = true, Collision = new List<Vector3[]>() };
            level.Polygon("Floor", new Vector3(0.45f, 0.55f, 0.4f), Vector3.UnitY, new Vector3(-30, 0, -30), new Vector3(30, 0, -30),
                new Vector3(30, 0, 30), new Vector3(-30, 0, 30));
            Vector3 wall = new Vector3(0.6f);
            // Four walls, each 1 thick and 3 tall, inside the floor's edges. The last two stop at
            // ±29 so they do not overlap the side walls.
            level.Box("Wall", wall, new Vector3(29, 0, -30), new Vector3(30, 3, 30), false);
            level.Box("Wall", wall, new Vector3(-30, 0, -30), new Vector3(-29, 3, 30), false);
            level.Box("Wall", wall, new Vector3(-29, 0, 29), new Vector3(29, 3, 30), false);
            level.Box("Wall", wall, new Vector3(-29, 0, -30), new Vector3(29, 3, -29), false);
            Vector3[] blocks = { new Vector3(10, 0, 10), new Vector3(-10, 0, -10) };
            foreach (Vector3 block in blocks)
            {
                // Blocks 4×4 in plan and 2 tall, centred on (10, 10) and (-10, -10).
                level.Box("Block", new Vector3(0.6f, 0.5f, 0.4f), block - new Vector3(2, 0, 2), block + new Vector3(2, 2, 2), false);
            }

            Vector3[] spawns =
            {
                new Vector3(-20, 0, -20), new Vector3(20, 0, -20), new Vector3(-20, 0, 20), new Vector3(20, 0, 20),
                new Vector3(0, 0, -20), new Vector3(0, 0, 20), new Vector3(-20, 0, 0), new Vector3(20, 0, 0)
            };
            for (int i = 0; i < spawns.Length; i++)
            {
                // Spawn bones are named PS_1 to PS_8.
                level.Bones.Add(("PS_" + (i + 1), Matrix4x4.CreateTranslation(spawns[i])));
            }
            int items = 0;
            // The grid runs from -24 to 24 in steps of 6, giving 9 × 9 = 81 candidate points.
            for (int x = -24; x <= 24; x += 6)
            {
                for (int z = -24; z <= 24; z += 6)
                {
                    // Keeps points at least 3 from the inner wall faces at ±29. At |x| and |z| of
                    // 24 or less the margin is 5.
                    bool clear = 29 - Math.Max(Math.Abs(x), Math.Abs(z)) >= 3;
                    foreach (Vector3 block in blocks)
                    {
                        // Measures how far the point lies beyond each axis of the block's
                        // footprint (half-width 2, zero inside), and keeps the point only if it is
                        // at least 3 away. For example, (6, 6) against (10, 10) gives 2² + 2² = 8
                        // < 9 and is dropped. (6, 0) gives 4 + 64 = 68 and is kept.
                        float dx = Math.Max(Math.Abs(x - block.X) - 2, 0);
                        float dz = Math.Max(Math.Abs(z - block.Z) - 2, 0);
                        clear &= dx * dx + dz * dz >= 9;
                    }
                    if (clear)
                    {
                        // Counts only the points kept, so the IS_ names run from 1 with no gaps.
                        items++;
                        level.Bones.Add(("IS_" + items, Matrix4x4.CreateTranslation(x, 0, z)));
                    }
                }
            }
            level.Save(outputDir, "BaseVisual");

            Xnb collision = new Xnb(Xnb.BSPTreeReader);
            collision.WriteTypeId(Xnb.BSPTreeReader);
            // Only the triangle count is written, so each entry must hold exactly three corners.
            collision.Writer.Write(level.Collision.Count);
            foreach (Vector3[] triangle in level.Collision)
            {
                foreach (Vector3 corner in triangle)
                {
                    collision.WriteVector3(corner);
                }
            }
            collision.Save(outputDir, "BaseCol");

            ModelData overlay = new ModelData { Alpha = 0.4f };
            Vector3 paint = new Vector3(0.9f, 0.9f, 0.6f);
            (float X0, float Z0, float X1, float Z1)[] strips = { (-17, 15, 17, 17), (-17, -17, 17, -15), (15, -15, 17, 15), (-17, -15, -15, 15) };
            foreach ((float x0, float z0, float x1, float z1) in strips)
            {
                overlay.Polygon("Overlay", paint, Vector3.UnitY, new Vector3(x0, 0.02f, z0), new Vector3(x1, 0.02f, z0),
                    new Vector3(x1, 0.02f, z1), new Vector3(x0, 0.02f, z1));
            }
            overlay.Save(outputDir, "BaseAlpha");
        }

        /// <summary>
        /// CameraPath1: a root bone, no meshes, Tag = SkinningData with clip "Take 001": 40 s, twenty keyframes a
        /// second for bone 0, circling the level centre at radius 40000, height 16000, looking at the origin.
        /// </summary>
        private static void WriteCameraPath(string outputDir)
        {
            new ModelData().Save(outputDir, "CameraPath1", Xnb.SkinningDataReader, xnb =>
            {
                BinaryWriter w = xnb.Writer;
                // One clip.
                w.Write(1);
                w.Write("Take 001");
                w.Write(40 * TimeSpan.TicksPerSecond);
                // 801 keyframes for steps 0 to 800 inclusive. Step 800 is at angle 2π, the same
                // position as step 0, so the circle closes.
                w.Write(801);
                for (int step = 0; step <= 800; step++)
                {
                    double angle = Math.PI * 2 * step / 800;
                    Vector3 position = new Vector3((float)(40000 * Math.Cos(angle)), 16000, (float)(40000 * Math.Sin(angle)));
                    w.Write(0);
                    // Step / 20 seconds, so step 800 lands at 40 s, the clip's end. Step 10, for
                    // example, is at 0.5 s and angle 2π·10/800 ≈ 0.0785 rad.
                    w.Write(step * TimeSpan.TicksPerSecond / 20);
                    // The forward vector points from the camera position back toward the origin,
                    // with +Y up.
                    xnb.WriteMatrix(Matrix4x4.CreateWorld(position, Vector3.Normalize(-position), Vector3.UnitY));
                }
                // One-entry lists: an identity matrix, then the parent index -1 for the single
                // root bone.
                w.Write(1);
                xnb.WriteMatrix(Matrix4x4.Identity);
                w.Write(1);
                w.Write(-1);
            });
        }

        #endregion

        #region Avatar animations

        /// <summary>Each animation moves bone 0 (the skeleton root) only, with five keyframes over its length.</summary>
        private static void WriteAvatarAnimations(string outputDir)
        {
            (string Name, double Seconds, string Motion)[] clips =
            {
                ("Walk", 1.0, "Walk"), ("Run", 0.7, "Run"), ("Faint", 2.0, "Faint"), ("HoldGun", 1.0, "Breathe"),
                ("Strafe Left", 1.0, "Walk"), ("Strafe Right", 1.0, "Walk"), ("Throw", 1.5, "Twist"),
                ("ThrowWindUp", 0.5, "Twist"), ("ThrowRelease", 0.5, "Twist"), ("Swim Underwater", 1.5, "Swim"),
                ("Swim Freestyle", 1.5, "Swim"), ("Sit Idle", 3.0, "Sit"), ("Sitting", 2.0, "Sit"),
                ("StandToSit", 1.5, "SitDown"), ("GetInBed", 3.0, "LieDown"), ("LoopGesticulate1", 2.5, "Sway"),
                ("LoopGesticulate2", 2.5, "Sway"), ("LoopGesticulate3", 2.5, "Sway"), ("LoopGesticulate4", 2.5, "Sway"),
                ("FlairUp", 3.0, "Hop"), ("LoopPose02", 3.0, "Sway"), ("Flair01", 3.0, "Hop"), ("LoopDance02", 3.0, "Hop")
            };
            foreach ((string name, double seconds, string motion) in clips)
            {
                // Seconds to ticks; 0.7 s becomes 7,000,000.
                long length = (long)Math.Round(seconds * TimeSpan.TicksPerSecond);
                Xnb xnb = new Xnb(Xnb.AvatarAnimationReader);
                BinaryWriter w = xnb.Writer;
                xnb.WriteTypeId(Xnb.AvatarAnimationReader);
                w.Write(name);
                w.Write(length);
                // Five keyframes, at 0, ¼, ½, ¾ and the full length.
                w.Write(5);
                for (int i = 0; i <= 4; i++)
                {
                    w.Write(0);
                    // For a 0.7 s clip the times are 0, 1,750,000, 3,500,000, 5,250,000 and
                    // 7,000,000 ticks.
                    w.Write(length * i / 4);
                    xnb.WriteMatrix(RootPose(motion, i / 4.0f));
                }
                xnb.Save(outputDir, "Avatars/Animation/" + name);
            }
        }

        /// <summary>The root bone's transform at 'progress' (0..1) through a clip of the given motion.</summary>
        private static Matrix4x4 RootPose(string motion, float progress)
        {
            // Rounding to 4 places makes the sine exactly 0 at progress 0.5 and 1 instead of a
            // tiny float residue. The last pose of each wave-based motion then matches its first.
            float wave = MathF.Round(MathF.Sin(MathF.PI * 2 * progress), 4);
            // Peaks at progress 0.25 and 0.75, giving two rises per clip.
            float bounce = Math.Abs(wave);
            switch (motion)
            {
                case "Walk":
                    return Matrix4x4.CreateTranslation(0, 0.03f * bounce, 0);
                case "Run":
                    return Matrix4x4.CreateTranslation(0, 0.06f * bounce, 0);
                case "Breathe":
                    return Matrix4x4.CreateTranslation(0, 0.01f * bounce, 0);
                case "Faint":
                    // Reaches a full quarter turn at progress 2/3 and holds it: at 0.75, 1.5 ×
                    // 0.75 = 1.125 clamps to 1.
                    return Matrix4x4.CreateRotationX(-MathF.PI / 2 * Math.Min(1, progress * 1.5f));
                case "Twist":
                    return Matrix4x4.CreateRotationY(0.2f * wave);
                case "Swim":
                    // In System.Numerics row-vector order the rotation applies first, then the
                    // lift.
                    return Matrix4x4.CreateRotationX(-1.3f) * Matrix4x4.CreateTranslation(0, 0.4f + 0.05f * wave, 0);
                case "Sit":
                    return Matrix4x4.CreateRotationZ(0.03f * wave) * Matrix4x4.CreateTranslation(0, -0.3f, 0);
                case "SitDown":
                    // Sinks linearly to -0.3 by the end, the same offset the Sit poses use.
                    return Matrix4x4.CreateTranslation(0, -0.3f * progress, 0);
                case "LieDown":
                    return Matrix4x4.CreateRotationX(-MathF.PI / 2 * progress) * Matrix4x4.CreateTranslation(0, 0.5f * progress, 0);
                case "Hop":
                    return Matrix4x4.CreateTranslation(0, 0.1f * bounce, 0);
                // Covers "Sway", the only motion name in the table without its own case.
                default:
                    return Matrix4x4.CreateRotationZ(0.08f * wave);
            }
        }

        #endregion
    }
}
