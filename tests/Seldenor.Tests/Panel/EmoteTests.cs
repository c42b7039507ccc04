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

        private static string Payload(Player player) =>
            player.GetComponent<ZNetView>().GetZDO().GetString(EmoteBroadcast.ZdoKey, "");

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
        public void Job59_rawr_plays_the_roar_and_the_shipped_sound_once_counts_and_announces_on_the_zdo()
        {
            TheGame.Run();
            Player me = TheGame.Player;
            // The shipped placeholder, unpacked to the config folder as it was built in.
            string unpacked = Path.Combine(TheGame.DataDir, "config", "Seldenor", "rawr.wav");
            Assert.True(File.Exists(unpacked));
            using (Stream shipped = typeof(Seldenor.Plugin).Assembly.GetManifestResourceStream("Seldenor.rawr.wav"))
            {
                var bytes = new MemoryStream();
                shipped.CopyTo(bytes);
                Assert.Equal(bytes.ToArray(), File.ReadAllBytes(unpacked));
            }

            int performed = Emotes.Emotes.PerformedThisSession;
            string first = TheGame.Run("rawr", "wait 1");
            Assert.Equal(1, Count(first, me.GetPlayerName() + " emotes: roar"));
            Assert.Equal(1, Count(first, SoundLine(me.transform.position)));
            Assert.Equal(performed + 1, Emotes.Emotes.PerformedThisSession);
            string announced = Payload(me);
            Assert.EndsWith(":rawr", announced);

            // Again: a new announcement (the counter moves on), and the sender still hears it once.
            string second = TheGame.Run("rawr", "wait 1");
            Assert.Equal(1, Count(second, "Sound rawr.wav"));
            Assert.Equal(performed + 2, Emotes.Emotes.PerformedThisSession);
            int n = int.Parse(announced.Split(':')[0]);
            Assert.Equal((n + 1) + ":rawr", Payload(me));
        }

        [Fact]
        public void Another_players_announcement_is_heard_once_at_them_only_when_new_and_in_range()
        {
            // What a player announced before we first saw them is history, not an event.
            TheGame.Run("spawn Player");
            Player early = Player.GetAllPlayers().Last();
            early.GetComponent<ZNetView>().GetZDO().Set(EmoteBroadcast.ZdoKey, "1:rawr");
            Assert.Equal(0, Count(TheGame.Run("wait 0.5"), "Sound rawr.wav"));

            // Another is seen before announcing anything.
            string spawned = TheGame.Run("spawn Player", "wait 0.5");
            Player other = Player.GetAllPlayers().Last();
            Assert.Contains("Spawned " + other.gameObject.name, spawned);
            Assert.NotSame(TheGame.Player, other);
            var zdo = other.GetComponent<ZNetView>().GetZDO();
            try
            {
                other.transform.position = TheGame.Player.transform.position + new Vector3(5f, 0f, 0f);

                // Their first roar: heard once, at them.
                zdo.Set(EmoteBroadcast.ZdoKey, "2:rawr");
                string heard = TheGame.Run("wait 1");
                Assert.Equal(1, Count(heard, "Sound rawr.wav"));
                Assert.Equal(1, Count(heard, SoundLine(other.transform.position)));

                // Out of the emote's range (28 m): nothing.
                float range = EmoteLibrary.Find("rawr").Range;
                other.transform.position = TheGame.Player.transform.position + new Vector3(range + 5f, 0f, 0f);
                zdo.Set(EmoteBroadcast.ZdoKey, "3:rawr");
                Assert.Equal(0, Count(TheGame.Run("wait 1"), "Sound rawr.wav"));

                // An announcement of no known emote: nothing either.
                other.transform.position = TheGame.Player.transform.position + new Vector3(5f, 0f, 0f);
                zdo.Set(EmoteBroadcast.ZdoKey, "4:nosuchemote");
                Assert.Equal(0, Count(TheGame.Run("wait 1"), "Sound rawr.wav"));
            }
            finally
            {
                UnityEngine.Object.Destroy(other.gameObject);
                UnityEngine.Object.Destroy(early.gameObject);
            }
        }
    }
}
