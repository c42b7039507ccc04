/*
 * Copies emote wav files out of the assembly's embedded resources into a folder, then turns them
 * into Unity audio clips on demand. Unpack writes each named resource only where no file of that
 * name exists. Get later reads a file from the same folder, decodes it with FromWav and caches the
 * clip by name. A name that fails at any stage is kept in Failed, and every later Get for it
 * returns null without touching the disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Seldenor.Util;
using UnityEngine;

namespace Seldenor.Emotes
{
    /// <summary>
    /// Custom emote sounds, loaded from wav files in the sounds folder and
    /// played at a position in the world.
    /// </summary>
    internal static class EmoteSounds
    {
        /// <summary>
        /// Write every sound we ship to disk, unless a file is already there.
        /// Existing files are never overwritten, so replacing one with a file of
        /// the same name is how you change it.
        /// </summary>
        internal static void Unpack(string directory, params string[] names)
        {
            // With no directory nothing is created or written.
            if (string.IsNullOrEmpty(directory))
            {
                return;
            }

            // One try wraps the whole loop, so an exception on one file stops the remaining files
            // too, leaving only a warning.
            try
            {
                Directory.CreateDirectory(directory);
                foreach (string name in names)
                {
                    string path = Path.Combine(directory, name);
                    if (File.Exists(path))
                    {
                        continue;
                    }

                    byte[] data = Embedded(name);
                    if (data == null)
                    {
                        Log.Warn("No embedded copy of '" + name + "' in the assembly.");
                        continue;
                    }

                    File.WriteAllBytes(path, data);
                    Log.Info("Wrote emote sound " + path + ". Replace it to change the sound; it is never overwritten.");
                }
            }
            catch (Exception ex)
            {
                Log.Warn("Could not unpack the emote sounds: " + ex.Message);
            }
        }

        private static byte[] Embedded(string name)
        {
            // Resources are looked up with a prefix, so rawr.wav is read from Seldenor.rawr.wav. A
            // missing resource gives a null stream.
            using (Stream stream = System.Reflection.Assembly.GetExecutingAssembly()
                                        .GetManifestResourceStream("Seldenor." + name))
            {
                if (stream == null)
                {
                    return null;
                }

                byte[] data = new byte[stream.Length];
                int read = 0;
                // Read may return fewer bytes than asked, so it loops until the buffer is full. If
                // the stream ends early, the rest of the array stays zero and is still returned.
                while (read < data.Length)
                {
                    int chunk = stream.Read(data, read, data.Length - read);
                    if (chunk <= 0)
                    {
                        break;
                    }

                    read += chunk;
                }

                return data;
            }
        }

        // name -> clip. A name that failed to load is not tried again.
        private static readonly Dictionary<string, AudioClip> Cache = new Dictionary<string, AudioClip>();
        private static readonly HashSet<string> Failed = new HashSet<string>();

        internal static AudioClip Get(string directory, string name)
        {
            // A failed name is never retried in this session, even if the file appears later.
            if (string.IsNullOrEmpty(name) || Failed.Contains(name))
            {
                return null;
            }

            AudioClip cached;
            if (Cache.TryGetValue(name, out cached))
            {
                return cached;
            }

            try
            {
                // A null directory is treated as empty, which makes the path just the file name.
                string path = Path.Combine(directory ?? string.Empty, name);
                if (!File.Exists(path))
                {
                    Failed.Add(name);
                    Log.Warn("Emote sound '" + path + "' is not there. That emote will be silent.");
                    return null;
                }

                AudioClip clip = FromWav(File.ReadAllBytes(path), name);
                if (clip == null)
                {
                    Failed.Add(name);
                    return null;
                }

                Cache[name] = clip;
                return clip;
            }
            catch (Exception ex)
            {
                Failed.Add(name);
                Log.Warn("Could not read emote sound '" + name + "': " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// 16-bit PCM only, with any channel count and sample rate.
        /// </summary>
        private static AudioClip FromWav(byte[] bytes, string name)
        {
            // Only the RIFF tag and a 12-byte minimum are checked; chunks are read from offset 12
            // onward.
            if (bytes == null || bytes.Length < 12
                || bytes[0] != (byte)'R' || bytes[1] != (byte)'I' || bytes[2] != (byte)'F' || bytes[3] != (byte)'F')
            {
                Log.Warn("'" + name + "' is not a RIFF/WAV file.");
                return null;
            }

            int channels = 0, rate = 0, bits = 0;
            int dataStart = -1, dataLength = 0;

            int offset = 12;
            while (offset + 8 <= bytes.Length)
            {
                string id = System.Text.Encoding.ASCII.GetString(bytes, offset, 4);
                // Each chunk header is a four-character id followed by a 32-bit size.
                int size = BitConverter.ToInt32(bytes, offset + 4);
                int body = offset + 8;

                if (size < 0 || body + size > bytes.Length)
                {
                    // Some encoders over-report the chunk size; clamp it to what
                    // the file actually holds.
                    size = bytes.Length - body;
                }

                if (id == "fmt ")
                {
                    // These fields sit at fixed offsets in the fmt body: channel count at 2,
                    // sample rate at 4 and bits per sample at 14.
                    channels = BitConverter.ToInt16(bytes, body + 2);
                    rate = BitConverter.ToInt32(bytes, body + 4);
                    bits = BitConverter.ToInt16(bytes, body + 14);
                }
                else if (id == "data")
                {
                    dataStart = body;
                    dataLength = size;
                }

                // Chunks are padded to an even length, so an odd size skips one more byte: a
                // 9-byte chunk whose body starts at 20 moves the offset to 30.
                offset = body + size + (size % 2);
            }

            // Without a data chunk, or without a fmt chunk giving channels and rate, there is
            // nothing to build.
            if (dataStart < 0 || channels <= 0 || rate <= 0)
            {
                Log.Warn("'" + name + "' has no usable fmt/data chunks.");
                return null;
            }

            if (bits != 16)
            {
                Log.Warn("'" + name + "' is " + bits + "-bit. Re-export it as 16-bit PCM WAV, mono - "
                         + "a stereo clip will not come from the right direction in the world.");
                return null;
            }

            // This is the number of 16-bit samples across all channels: 88200 data bytes give
            // 44100 samples, which in stereo is 22050 per channel.
            int frames = dataLength / 2;
            // Unity takes a stereo AudioClip fine; only 3D spatialisation needs
            // mono.
            float[] samples = new float[frames];
            for (int i = 0; i < frames; i += 1)
            {
                // Each signed 16-bit sample is scaled into -1..1, so 16384 becomes 0.5 and -32768
                // becomes -1.
                samples[i] = BitConverter.ToInt16(bytes, dataStart + i * 2) / 32768f;
            }

            // The clip length is per channel, so the sample count is divided by channels, and the
            // interleaved samples are passed as they are. False makes a non-streamed clip that
            // holds all its data.
            AudioClip clip = AudioClip.Create(name, frames / channels, channels, rate, false);
            clip.SetData(samples, 0);

            if (channels > 1)
            {
                Log.Warn("'" + name + "' is " + channels + "-channel. It will play, but Unity cannot "
                         + "place a stereo clip in the world, so nobody will hear which direction it came from. Mono is better for an emote.");
            }

            return clip;
        }
    }
}
