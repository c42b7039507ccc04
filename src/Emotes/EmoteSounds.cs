/*
 * Supplies the emote sounds as Unity clips. Unpack copies sounds embedded in the assembly into the
 * config directory once and leaves any existing file alone. Get later reads a file from that
 * directory, decodes it with the small WAV reader and keeps the clip. Results are remembered per
 * file name for the session: a decoded clip goes in Cache and a missing or bad file goes in
 * Failed, so each file is read at most once and each failure is logged once.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using BepInEx;
using UnityEngine;

namespace Seldenor.Emotes
{
    /// <summary>
    /// The emote sound playback. The sounds ship embedded in the assembly, are written out as
    /// loose 16-bit PCM WAV files, and are decoded once on first use and kept.
    /// </summary>
    internal static class EmoteSounds
    {
        // ------------------------------------------------------------------ materialise

        /// <summary>
        /// Write the bundled WAVs out if they are not already there. Never overwrites: an existing
        /// file is the player's to keep.
        /// </summary>
        internal static void Unpack(string directory, params string[] names)
        {
            // With no directory nothing is written, so Get will find no file and the emote stays
            // silent.
            if (string.IsNullOrEmpty(directory)) { return; }

            // One try surrounds the whole loop, so an I/O error on any file stops the remaining
            // ones and is logged as a single warning.
            try
            {
                Directory.CreateDirectory(directory);
                foreach (string name in names)
                {
                    string path = Path.Combine(directory, name);
                    if (File.Exists(path)) { continue; }   // an existing copy wins

                    byte[] bytes = Embedded(name);
                    if (bytes == null) { Util.Log.Warn($"No embedded copy of '{name}' in the assembly."); continue; }

                    File.WriteAllBytes(path, bytes);
                    Util.Log.Info($"Wrote emote sound {path}. Replace it to change the sound; it is never overwritten.");
                }
            }
            catch (System.Exception e)
            {
                Util.Log.Warn($"Could not unpack the emote sounds: {e.Message}");
            }
        }

        private static byte[] Embedded(string name)
        {
            // Resources are looked up under the name prefixed with "Seldenor.", so the embedded
            // file must carry that name in the assembly.
            using (Stream stream = Assembly.GetExecutingAssembly()
                .GetManifestResourceStream($"Seldenor.{name}"))
            {
                if (stream == null) { return null; }
                var bytes = new byte[stream.Length];
                int read = 0;
                // Read can return fewer bytes than asked for, so the loop keeps reading until the
                // buffer is full or the stream returns nothing more.
                while (read < bytes.Length)
                {
                    int n = stream.Read(bytes, read, bytes.Length - read);
                    if (n <= 0) { break; }
                    read += n;
                }
                return bytes;
            }
        }

        // ------------------------------------------------------------------ load

        private static readonly Dictionary<string, AudioClip> Cache = new Dictionary<string, AudioClip>();
        private static readonly HashSet<string> Failed = new HashSet<string>();

        /// <summary>The resolved clip for an emote, or null, logging once on first failure.</summary>
        internal static AudioClip Get(string directory, string name)
        {
            // A name that failed once is refused for the rest of the session, even if the file is
            // fixed or added later.
            if (string.IsNullOrEmpty(name) || Failed.Contains(name)) { return null; }
            // The cache is keyed by file name alone, so once a clip is cached the directory passed
            // on later calls makes no difference.
            if (Cache.TryGetValue(name, out AudioClip cached)) { return cached; }

            try
            {
                string path = Path.Combine(directory ?? string.Empty, name);
                if (!File.Exists(path))
                {
                    Failed.Add(name);
                    Util.Log.Warn($"Emote sound '{path}' is not there. That emote will be silent.");
                    return null;
                }

                AudioClip clip = FromWav(File.ReadAllBytes(path), name);
                if (clip == null) { Failed.Add(name); return null; }

                Cache[name] = clip;
                return clip;
            }
            catch (System.Exception e)
            {
                Failed.Add(name);
                Util.Log.Warn($"Could not read emote sound '{name}': {e.Message}");
                return null;
            }
        }

        // ------------------------------------------------------------------ decode

        /// <summary>
        /// A minimal RIFF/WAV reader: walks the chunks for "fmt " and "data" and accepts 16-bit
        /// PCM only.
        /// </summary>
        private static AudioClip FromWav(byte[] bytes, string name)
        {
            // The first 12 bytes are the RIFF header (tag, size and form type), and the chunks
            // start after them.
            if (bytes == null || bytes.Length < 12 || Encoding.ASCII.GetString(bytes, 0, 4) != "RIFF")
            {
                Util.Log.Warn($"'{name}' is not a RIFF/WAV file.");
                return null;
            }

            int channels = 0;
            int sampleRate = 0;
            int bits = 0;
            int dataStart = -1;
            int dataLength = 0;

            int offset = 12;
            // Each chunk is a 4-byte id, a 4-byte little-endian size and then the body, and the
            // loop only continues while that 8-byte header fits.
            while (offset + 8 <= bytes.Length)
            {
                string id = Encoding.ASCII.GetString(bytes, offset, 4);
                int size = System.BitConverter.ToInt32(bytes, offset + 4);
                int body = offset + 8;
                // A negative or overlong size is clamped to the bytes that are left, so a
                // truncated file still yields the data it has and the walk ends there.
                if (size < 0 || body + size > bytes.Length) { size = bytes.Length - body; }

                if (id == "fmt ")
                {
                    // The fmt fields are read at fixed offsets: channel count at 2, sample rate at
                    // 4 and bits per sample at 14.
                    channels = System.BitConverter.ToInt16(bytes, body + 2);
                    sampleRate = System.BitConverter.ToInt32(bytes, body + 4);
                    bits = System.BitConverter.ToInt16(bytes, body + 14);
                }
                else if (id == "data")
                {
                    dataStart = body;
                    dataLength = size;
                }

                // Example: a 7-byte body starting at offset 20 puts the next chunk at 28.
                offset = body + size + (size % 2);   // chunks are padded to an even length
            }

            if (dataStart < 0 || channels <= 0 || sampleRate <= 0)
            {
                Util.Log.Warn($"'{name}' has no usable fmt/data chunks.");
                return null;
            }

            if (bits != 16)
            {
                Util.Log.Warn($"'{name}' is {bits}-bit. Re-export it as 16-bit PCM WAV, mono - "
                    + "a stereo clip will not come from the right direction in the world.");
                return null;
            }

            // There are two bytes per sample, and an odd trailing byte is dropped.
            int samples = dataLength / 2;
            var data = new float[samples];
            for (int i = 0; i < samples; i++)
            {
                // Converts signed 16-bit to float: 16384 becomes 0.5 and -32768 becomes -1, so
                // every value lies in [-1, 1).
                data[i] = System.BitConverter.ToInt16(bytes, dataStart + i * 2) / 32768f;
            }

            // Samples are interleaved, so the clip length is counted in frames: 88200 bytes of
            // stereo data is 44100 samples and 22050 frames.
            AudioClip clip = AudioClip.Create(name, samples / channels, channels, sampleRate, false);
            clip.SetData(data, 0);

            // A multi-channel clip is still returned, and the only consequence is this warning.
            if (channels > 1)
            {
                Util.Log.Warn($"'{name}' is {channels}-channel. It will play, but Unity cannot "
                    + "place a stereo clip in the world, so nobody will hear which direction it came from. Mono is better for an emote.");
            }
            return clip;
        }
    }
}
