using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ContentGenerator
{
    /// <summary>
    /// Writes the three XACT files that MonoGame's AudioEngine, WaveBank and SoundBank read:
    /// global settings (.xgs), an in-memory wave bank (.xwb) and a sound bank (.xsb).
    /// Every cue is a simple cue whose sound plays one silent, unlooped, mono 16-bit PCM wave.
    /// </summary>
    internal static class Xact
    {
        private const int SampleRate = 22050;
        private const int BytesPerSample = 2;
        private const byte ZeroDecibels = 0xB4;
        private const int DefaultCategory = 1;

        private static readonly string[] Categories = { "Global", "Default", "Music" };

        // Cue.Apply3D in MonoGame sets these two cue-instance variables and fails when they are missing.
        private static readonly string[] CueVariables = { "Distance", "OrientationAngle" };
        private static readonly float[] CueVariableMaximums = { float.MaxValue, 180.0f };

        public static void Write(string outputDir, string name, IList<(string Cue, double Seconds)> cues)
        {
            Directory.CreateDirectory(outputDir);

            using (BinaryWriter writer = new BinaryWriter(File.Create(Path.Combine(outputDir, name + ".xgs"))))
            {
                WriteGlobalSettings(writer);
            }

            using (BinaryWriter writer = new BinaryWriter(File.Create(Path.Combine(outputDir, name + ".xwb"))))
            {
                WriteWaveBank(writer, name, cues);
            }

            using (BinaryWriter writer = new BinaryWriter(File.Create(Path.Combine(outputDir, name + ".xsb"))))
            {
                WriteSoundBank(writer, name, cues);
            }
        }

        private static void WriteGlobalSettings(BinaryWriter writer)
        {
            const int HeaderSize = 77;
            const int CategorySize = 10;
            const int VariableSize = 13;

            uint categoriesOffset = HeaderSize;
            uint variablesOffset = categoriesOffset + (uint)(Categories.Length * CategorySize);
            uint categoryNamesOffset = variablesOffset + (uint)(CueVariables.Length * VariableSize);
            uint variableNamesOffset = categoryNamesOffset + (uint)NamesLength(Categories);

            writer.Write(Encoding.ASCII.GetBytes("XGSF"));
            writer.Write((ushort)46);                       // tool version
            writer.Write((ushort)42);                       // format version
            writer.Write((ushort)0);                        // crc (not checked)
            writer.Write(0L);                               // last modified
            writer.Write((byte)1);                          // platform
            writer.Write((ushort)Categories.Length);
            writer.Write((ushort)CueVariables.Length);
            writer.Write((ushort)0);                        // unknown
            writer.Write((ushort)0);                        // unknown
            writer.Write((ushort)0);                        // RPC curves
            writer.Write((ushort)0);                        // DSP presets
            writer.Write((ushort)0);                        // DSP parameters
            writer.Write(categoriesOffset);
            writer.Write(variablesOffset);
            writer.Write(0u);                               // unknown
            writer.Write(0u);                               // category name index
            writer.Write(0u);                               // unknown
            writer.Write(0u);                               // variable name index
            writer.Write(categoryNamesOffset);
            writer.Write(variableNamesOffset);
            writer.Write(0u);                               // RPC curves
            writer.Write(0u);                               // DSP presets
            writer.Write(0u);                               // DSP parameters

            for (int i = 0; i < Categories.Length; i++)
            {
                writer.Write((byte)0xFF);                   // no instance limit
                writer.Write((ushort)0);                    // fade in (ms)
                writer.Write((ushort)0);                    // fade out (ms)
                writer.Write((byte)0);                      // instance flags
                writer.Write((ushort)(i == 0 ? 0xFFFF : 0)); // parent category
                writer.Write(ZeroDecibels);                 // volume
                writer.Write((byte)0x02);                   // public
            }

            for (int i = 0; i < CueVariables.Length; i++)
            {
                writer.Write((byte)0x05);                   // public, cue instance
                writer.Write(0.0f);                         // initial value
                writer.Write(0.0f);                         // minimum
                writer.Write(CueVariableMaximums[i]);       // maximum
            }

            WriteNames(writer, Categories);
            WriteNames(writer, CueVariables);
        }

        private static void WriteWaveBank(BinaryWriter writer, string name, IList<(string Cue, double Seconds)> cues)
        {
            const int HeaderSize = 52;
            const int BankDataSize = 96;
            const int EntrySize = 24;
            const int Alignment = 4;

            int[] lengths = new int[cues.Count];
            int[] offsets = new int[cues.Count];
            int dataLength = 0;
            for (int i = 0; i < cues.Count; i++)
            {
                lengths[i] = (int)Math.Round(cues[i].Seconds * SampleRate) * BytesPerSample;
                offsets[i] = dataLength;
                dataLength += (lengths[i] + Alignment - 1) / Alignment * Alignment;
            }

            int entriesOffset = HeaderSize + BankDataSize;
            int dataOffset = entriesOffset + cues.Count * EntrySize;

            // Mini wave format: PCM tag (0), 1 channel, sample rate, block align 2, 16-bit.
            uint format = (1u << 2) | ((uint)SampleRate << 5) | ((uint)BytesPerSample << 23) | (1u << 31);

            writer.Write(Encoding.ASCII.GetBytes("WBND"));
            writer.Write(46);                               // content version
            writer.Write(44);                               // header version
            writer.Write(HeaderSize);                       // bank data segment
            writer.Write(BankDataSize);
            writer.Write(entriesOffset);                    // entry metadata segment
            writer.Write(cues.Count * EntrySize);
            writer.Write(0);                                // seek tables segment
            writer.Write(0);
            writer.Write(0);                                // entry names segment
            writer.Write(0);
            writer.Write(dataOffset);                       // wave data segment
            writer.Write(dataLength);

            writer.Write(0);                                // flags: in-memory bank, no names
            writer.Write(cues.Count);
            WriteFixed(writer, name, 64);
            writer.Write(EntrySize);
            writer.Write(0);                                // entry name size
            writer.Write(Alignment);
            writer.Write(0);                                // compact format
            writer.Write(0L);                               // build time

            for (int i = 0; i < cues.Count; i++)
            {
                writer.Write((lengths[i] / BytesPerSample) << 4); // duration in samples, no flags
                writer.Write(format);
                writer.Write(offsets[i]);                   // play region
                writer.Write(lengths[i]);
                writer.Write(0);                            // loop region
                writer.Write(0);
            }

            writer.Write(new byte[dataLength]);
        }

        private static void WriteSoundBank(BinaryWriter writer, string name, IList<(string Cue, double Seconds)> cues)
        {
            const int HeaderSize = 138;
            const int SimpleCueSize = 5;
            const int SoundSize = 12;

            string[] cueNames = new string[cues.Count];
            for (int i = 0; i < cues.Count; i++)
            {
                cueNames[i] = cues[i].Cue;
            }

            uint waveBankNamesOffset = HeaderSize;
            uint cueNamesOffset = waveBankNamesOffset + 64;
            uint simpleCuesOffset = cueNamesOffset + (uint)NamesLength(cueNames);
            uint soundsOffset = simpleCuesOffset + (uint)(cues.Count * SimpleCueSize);

            writer.Write(Encoding.ASCII.GetBytes("SDBK"));
            writer.Write((ushort)46);                       // tool version
            writer.Write((ushort)43);                       // format version
            writer.Write((ushort)0);                        // crc (not checked)
            writer.Write(0L);                               // last modified
            writer.Write((byte)1);                          // platform
            writer.Write((ushort)cues.Count);               // simple cues
            writer.Write((ushort)0);                        // complex cues
            writer.Write((ushort)0);                        // unknown
            writer.Write((ushort)cues.Count);               // total cues
            writer.Write((byte)1);                          // wave banks
            writer.Write((ushort)cues.Count);               // sounds
            writer.Write((ushort)NamesLength(cueNames));
            writer.Write((ushort)0);                        // unknown
            writer.Write(simpleCuesOffset);
            writer.Write(0u);                               // complex cues
            writer.Write(cueNamesOffset);
            writer.Write(0u);                               // unknown
            writer.Write(0u);                               // variation tables
            writer.Write(0u);                               // unknown
            writer.Write(waveBankNamesOffset);
            writer.Write(0u);                               // cue name hash table
            writer.Write(0u);                               // cue name hash values
            writer.Write(soundsOffset);
            WriteFixed(writer, name, 64);                   // sound bank name

            WriteFixed(writer, name, 64);                   // wave bank name
            WriteNames(writer, cueNames);

            for (int i = 0; i < cues.Count; i++)
            {
                writer.Write((byte)0);                      // flags
                writer.Write(soundsOffset + (uint)(i * SoundSize));
            }

            for (int i = 0; i < cues.Count; i++)
            {
                writer.Write((byte)0);                      // flags: simple sound, no RPC, no DSP
                writer.Write((ushort)DefaultCategory);
                writer.Write(ZeroDecibels);                 // volume
                writer.Write((short)0);                     // pitch
                writer.Write((byte)0);                      // priority
                writer.Write((ushort)0);                    // filter
                writer.Write((ushort)i);                    // wave (track) index
                writer.Write((byte)0);                      // wave bank index
            }
        }

        private static int NamesLength(string[] names)
        {
            int length = 0;
            foreach (string name in names)
            {
                length += Encoding.ASCII.GetByteCount(name) + 1;
            }
            return length;
        }

        private static void WriteNames(BinaryWriter writer, string[] names)
        {
            foreach (string name in names)
            {
                writer.Write(Encoding.ASCII.GetBytes(name));
                writer.Write((byte)0);
            }
        }

        private static void WriteFixed(BinaryWriter writer, string text, int size)
        {
            byte[] bytes = new byte[size];
            Encoding.ASCII.GetBytes(text, 0, Math.Min(text.Length, size - 1), bytes, 0);
            writer.Write(bytes);
        }
    }
}
