/*
 * Writes the three XACT files AudioManager opens by path: audio/Cylato.xgs (categories Global,
 * Default and Music; the per-cue variables Distance and OrientationAngle that Cue.Apply3D sets),
 * audio/Wave Bank.xwb (one short quiet sine per cue, 16-bit mono PCM) and audio/Sound Bank.xsb
 * (one simple cue per name the game plays), in the layouts MonoGame's AudioEngine, WaveBank and
 * SoundBank read.
 */
using System;
using System.IO;
using System.Text;

namespace ContentBuilder
{
    static class Audio
    {
        const string WaveBankName = "Wave Bank";
        const int SampleRate = 22050;

        /// <summary>Category names; the index is what a sound refers to.</summary>
        static readonly string[] Categories = { "Global", "Default", "Music" };
        const int DefaultCategory = 1, MusicCategory = 2;

        /// <summary>Every cue the game plays: name, category, tone frequency (Hz), length (s).</summary>
        static readonly (string Name, int Category, float Frequency, float Seconds)[] Cues =
        {
            ("ingame1", MusicCategory, 220f, 0.5f),
            ("ingame2", MusicCategory, 247f, 0.5f),
            ("ingame3", MusicCategory, 262f, 0.5f),
            ("ingame4", MusicCategory, 294f, 0.5f),
            ("results", MusicCategory, 330f, 0.5f),
            ("loading", MusicCategory, 196f, 0.5f),
            ("star", DefaultCategory, 880f, 0.2f),
            ("ExplosionMed02", DefaultCategory, 110f, 0.3f),
            ("explosion1", DefaultCategory, 131f, 0.3f),
            ("m16shoot", DefaultCategory, 523f, 0.2f),
            ("minigunshoot", DefaultCategory, 587f, 0.2f),
            ("laser", DefaultCategory, 659f, 0.2f),
            ("flame", DefaultCategory, 165f, 0.3f),
            ("Electric", DefaultCategory, 698f, 0.2f),
            ("teleport", DefaultCategory, 440f, 0.3f),
        };

        public static void Write(string dir)
        {
            string audio = Path.Combine(dir, "audio");
            Directory.CreateDirectory(audio);
            File.WriteAllBytes(Path.Combine(audio, "Cylato.xgs"), GlobalSettings());
            File.WriteAllBytes(Path.Combine(audio, "Wave Bank.xwb"), WaveBank());
            File.WriteAllBytes(Path.Combine(audio, "Sound Bank.xsb"), SoundBank());
        }

        /// <summary>The engine's global settings: categories and variables.</summary>
        static byte[] GlobalSettings()
        {
            var variables = new (string Name, float Max)[] { ("Distance", float.MaxValue), ("OrientationAngle", 180f) };
            const int header = 77;
            int categoryTable = header;
            int variableTable = categoryTable + Categories.Length * 10;
            int categoryNames = variableTable + variables.Length * 13;
            int variableNames = categoryNames + NamesLength(Categories);

            var stream = new MemoryStream();
            var w = new BinaryWriter(stream);
            w.Write(Encoding.ASCII.GetBytes("XGSF"));
            w.Write((ushort)0);     // tool version
            w.Write((ushort)42);    // format version
            w.Write((ushort)0);     // crc
            w.Write(0u); w.Write(0u); // build time
            w.Write((byte)1);       // platform
            w.Write((ushort)Categories.Length);
            w.Write((ushort)variables.Length);
            w.Write((ushort)0); w.Write((ushort)0);
            w.Write((ushort)0);     // RPC curves
            w.Write((ushort)0);     // DSP presets
            w.Write((ushort)0);     // DSP parameters
            w.Write((uint)categoryTable);
            w.Write((uint)variableTable);
            w.Write(0u); w.Write(0u); w.Write(0u); w.Write(0u);
            w.Write((uint)categoryNames);
            w.Write((uint)variableNames);
            w.Write(0u); w.Write(0u); w.Write(0u); // RPC table, unused, DSP table

            foreach (string unused in Categories)
            {
                w.Write((byte)255);      // max instances
                w.Write((ushort)0);      // fade in
                w.Write((ushort)0);      // fade out
                w.Write((byte)0);        // flags
                w.Write((ushort)0xFFFF); // no parent
                w.Write((byte)180);      // volume, about 0 dB
                w.Write((byte)0);        // visibility
            }
            foreach (var variable in variables)
            {
                w.Write((byte)0x0F);     // 0x04: one value per cue instance, as Cue.Apply3D needs
                w.Write(0f);
                w.Write(0f);
                w.Write(variable.Max);
            }
            WriteNames(w, Categories);
            WriteNames(w, Array.ConvertAll(variables, v => v.Name));
            return stream.ToArray();
        }

        /// <summary>An in-memory wave bank holding one 16-bit mono PCM tone per cue.</summary>
        static byte[] WaveBank()
        {
            var waves = new MemoryStream();
            var offsets = new int[Cues.Length];
            var lengths = new int[Cues.Length];
            for (int i = 0; i < Cues.Length; i++)
            {
                offsets[i] = (int)waves.Length;
                byte[] tone = Tone(Cues[i].Frequency, Cues[i].Seconds);
                waves.Write(tone, 0, tone.Length);
                lengths[i] = tone.Length;
            }

            const int header = 4 + 4 + 4 + 5 * 8;
            const int bankDataLength = 96, entrySize = 24;
            int entries = header + bankDataLength;
            int waveData = entries + Cues.Length * entrySize;

            var stream = new MemoryStream();
            var w = new BinaryWriter(stream);
            w.Write(Encoding.ASCII.GetBytes("WBND"));
            w.Write(46u);           // content version
            w.Write(44u);           // header version
            w.Write(header); w.Write(bankDataLength);
            w.Write(entries); w.Write(Cues.Length * entrySize);
            w.Write(0); w.Write(0); // seek tables
            w.Write(0); w.Write(0); // entry names
            w.Write(waveData); w.Write((int)waves.Length);

            w.Write(0u);            // flags: in memory, not compact
            w.Write(Cues.Length);
            w.Write(FixedName(WaveBankName));
            w.Write(entrySize);
            w.Write(0);             // entry name size
            w.Write(4);             // alignment
            w.Write(0);             // compact format
            w.Write(0L);            // build time

            // Format: codec PCM (0), 1 channel, sample rate, block align 2, 16-bit.
            uint format = 0u | (1u << 2) | ((uint)SampleRate << 5) | (2u << 23) | (1u << 31);
            for (int i = 0; i < Cues.Length; i++)
            {
                w.Write((uint)(lengths[i] / 2) << 4); // flags and duration in samples
                w.Write(format);
                w.Write(offsets[i]);
                w.Write(lengths[i]);
                w.Write(0);         // loop start
                w.Write(0);         // loop length
            }
            waves.WriteTo(stream);
            return stream.ToArray();
        }

        /// <summary>A sound bank with one simple cue per name, each playing its own wave.</summary>
        static byte[] SoundBank()
        {
            string[] names = Array.ConvertAll(Cues, c => c.Name);
            const int header = 74, cueSize = 5, soundSize = 12;
            int waveBankNames = header;
            int simpleCues = waveBankNames + 64;
            int sounds = simpleCues + Cues.Length * cueSize;
            int cueNames = sounds + Cues.Length * soundSize;
            int cueNamesLength = NamesLength(names);

            var stream = new MemoryStream();
            var w = new BinaryWriter(stream);
            w.Write(Encoding.ASCII.GetBytes("SDBK"));
            w.Write((ushort)0);     // tool version
            w.Write((ushort)43);    // format version
            w.Write((ushort)0);     // crc
            w.Write(0u); w.Write(0u); // build time
            w.Write((byte)1);       // platform
            w.Write((ushort)Cues.Length); // simple cues
            w.Write((ushort)0);     // complex cues
            w.Write((ushort)0);
            w.Write((ushort)Cues.Length); // all cues
            w.Write((byte)1);       // wave banks
            w.Write((ushort)Cues.Length); // sounds
            w.Write((ushort)cueNamesLength);
            w.Write((ushort)0);
            w.Write((uint)simpleCues);
            w.Write(0u);            // complex cue table
            w.Write((uint)cueNames);
            w.Write(0u); w.Write(0u); w.Write(0u);
            w.Write((uint)waveBankNames);
            w.Write(0u); w.Write(0u); w.Write(0u);

            w.Write(FixedName(WaveBankName));
            for (int i = 0; i < Cues.Length; i++)
            {
                w.Write((byte)0);   // flags
                w.Write((uint)(sounds + i * soundSize));
            }
            for (int i = 0; i < Cues.Length; i++)
            {
                w.Write((byte)0);   // simple sound, no RPC, no reverb
                w.Write((ushort)Cues[i].Category);
                w.Write((byte)180); // volume, about 0 dB
                w.Write((short)0);  // pitch
                w.Write((byte)0);   // priority
                w.Write((ushort)0);
                w.Write((ushort)i); // wave index
                w.Write((byte)0);   // wave bank index
            }
            WriteNames(w, names);
            return stream.ToArray();
        }

        /// <summary>A quiet sine (about -20 dB) with short fades so it starts and ends without a click.</summary>
        static byte[] Tone(float frequency, float seconds)
        {
            int count = (int)(SampleRate * seconds);
            int fade = SampleRate / 100;
            byte[] data = new byte[count * 2];
            for (int i = 0; i < count; i++)
            {
                float envelope = Math.Min(1f, Math.Min(i, count - 1 - i) / (float)fade);
                short sample = (short)(3000 * envelope * Math.Sin(2 * Math.PI * frequency * i / SampleRate));
                data[2 * i] = (byte)sample;
                data[2 * i + 1] = (byte)(sample >> 8);
            }
            return data;
        }

        static byte[] FixedName(string name)
        {
            byte[] bytes = new byte[64];
            Encoding.ASCII.GetBytes(name, 0, name.Length, bytes, 0);
            return bytes;
        }

        static int NamesLength(string[] names)
        {
            int length = 0;
            foreach (string name in names)
                length += name.Length + 1;
            return length;
        }

        static void WriteNames(BinaryWriter w, string[] names)
        {
            foreach (string name in names)
            {
                w.Write(Encoding.ASCII.GetBytes(name));
                w.Write((byte)0);
            }
        }
    }
}
