using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Seldenor.Emotes;
using UnityEngine;
using Xunit;

namespace Seldenor.Tests.Panel
{
    [CleanGame]
    public class EmoteTests
    {
        private static int Count(string text, string part) => Regex.Matches(text, Regex.Escape(part)).Count;

        /// <summary>Sounds the local player hears (the other client's lines are marked with its name).</summary>
        private static int Heard(string text) => Regex.Matches(text, "^Sound rawr.wav", RegexOptions.Multiline).Count;

        /// <summary>The line the stand-in prints when a clip plays: its length from the WAV header, where, how loud.</summary>
        private static string SoundLine(Vector3 at)
        {
            byte[] wav = File.ReadAllBytes(Path.Combine(TheGame.DataDir, "config", "Seldenor", "rawr.wav"));
            int channels = 0, rate = 0, bytes = 0;
            for (int c = 12; c + 8 <= wav.Length; c += 8 + BitConverter.ToInt32(wav, c + 4))
            {
                string id = System.Text.Encoding.ASCII.GetString(wav, c, 4);
                if (id == "fmt ") { channels = BitConverter.ToInt16(wav, c + 10); rate = BitConverter.ToInt32(wav, c + 12); }
                if (id == "data") bytes = BitConverter.ToInt32(wav, c + 4);
            }
            float seconds = (float)(bytes / 2 / channels) / rate;
            return "Sound rawr.wav (" + seconds.ToString("0.##", CultureInfo.InvariantCulture) + " s) at " + at + " volume 1";
        }

        [Fact]
        public void Job59_rawr_plays_the_roar_and_the_shipped_sound_and_another_player_hears_it_within_28_m()
        {
            TheGame.Run("spawn Player", "wait 0.5");
            Player me = TheGame.Player, other = Player.GetAllPlayers().Last();
            string name = other.name;
            other.transform.position = me.transform.position + new Vector3(5f, 0f, 0f);
            // The shipped placeholder, unpacked to the config folder as it was built in.
            string unpacked = Path.Combine(TheGame.DataDir, "config", "Seldenor", "rawr.wav");
            using (Stream shipped = typeof(Seldenor.Plugin).Assembly.GetManifestResourceStream("Seldenor.rawr.wav"))
            {
                var bytes = new MemoryStream();
                shipped.CopyTo(bytes);
                Assert.Equal(bytes.ToArray(), File.ReadAllBytes(unpacked));
            }

            // Mine: the roar and its sound, heard once by me.
            string mine = TheGame.Run("rawr", "wait 1");
            Assert.Equal(1, Count(mine, me.GetPlayerName() + " emotes: roar"));
            Assert.Equal(1, Count(mine, SoundLine(me.transform.position)));

            // Theirs, from their own client, once we have seen them: their first roar is heard here once, at them.
            string heard = TheGame.Run("as " + name + " rawr", "wait 1");
            Assert.Equal(1, Count(heard, name + "> " + name + " emotes: roar"));
            Assert.Equal(1, Heard(heard));
            Assert.Contains("\n" + SoundLine(other.transform.position), heard);

            // Beyond the emote's 28 m: not heard.
            other.transform.position = me.transform.position + new Vector3(EmoteLibrary.Find("rawr").Range + 1f, 0f, 0f);
            Assert.Equal(0, Heard(TheGame.Run("as " + name + " rawr", "wait 1")));
        }

        [Fact]
        public void A_roar_made_before_the_player_was_seen_is_not_replayed_nor_an_old_one_again()
        {
            TheGame.Run("spawn Player");
            Player other = Player.GetAllPlayers().Last();
            other.transform.position = TheGame.Player.transform.position + new Vector3(5f, 0f, 0f);
            Assert.Equal(0, Heard(TheGame.Run("as " + other.name + " rawr", "wait 1")));
            Assert.Equal(0, Heard(TheGame.Run("wait 1")));
        }
    }
}
