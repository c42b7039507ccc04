using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

namespace Seldenor.Tests.Panel
{
    /// <summary>The screen as the host's <c>screen</c> line prints it: an element's line found by names, its text, its button, where it sits.</summary>
    internal sealed class PanelScreen
    {
        private readonly string[] _lines;

        private PanelScreen(string printed) => _lines = printed.Replace("\r", "").Split('\n');

        internal static PanelScreen Now() => new PanelScreen(TheGame.Run("screen"));

        private int Depth(int i) => _lines[i].Length - _lines[i].TrimStart().Length;

        private string Name(int i) => _lines[i].Trim().Split(' ')[0];

        /// <summary>Walks down by name: each is the first line of that name below the one before; -1 when not on the screen.</summary>
        private int Find(string[] names)
        {
            int at = -1;
            foreach (string name in names)
            {
                int i = at + 1;
                while (i < _lines.Length && (at < 0 || Depth(i) > Depth(at)) && Name(i) != name) i++;
                if (i == _lines.Length || (at >= 0 && Depth(i) <= Depth(at))) return -1;
                at = i;
            }
            return at;
        }

        internal bool Has(params string[] names) => Find(names) >= 0;

        internal string Line(params string[] names)
        {
            int i = Find(names);
            Assert.True(i >= 0, "no '" + string.Join(" ", names) + "' on the screen");
            return _lines[i];
        }

        internal string Text(params string[] names) => Regex.Match(Line(names), "\"(.*)\"$").Groups[1].Value;

        internal bool On(params string[] names) => Line(names).Contains("[button on]");

        /// <summary>The centre on the screen of an element that takes clicks, and its width there.</summary>
        internal Vector2 At(params string[] names) => Point(Line(names));

        private static Vector2 Point(string line)
        {
            Match m = Regex.Match(line, @" @(-?\d+),(-?\d+) ");
            return new Vector2(float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture), float.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture));
        }

        internal float Width(params string[] names) =>
            float.Parse(Regex.Match(Line(names), @" (\d+)x\d+").Groups[1].Value, CultureInfo.InvariantCulture);

        internal List<string> Children(params string[] names)
        {
            int at = Find(names);
            var children = new List<string>();
            for (int i = at + 1; i < _lines.Length && Depth(i) > Depth(at); i++)
                if (Depth(i) == Depth(at) + 2) children.Add(Name(i));
            return children;
        }

        /// <summary>The elements of that name on the screen with their centres, in print order.</summary>
        internal List<Vector2> AllAt(string name) =>
            Enumerable.Range(0, _lines.Length).Where(i => Name(i) == name && _lines[i].Contains(" @")).Select(i => Point(_lines[i])).ToList();

        internal static string Xy(Vector2 p) =>
            p.x.ToString(CultureInfo.InvariantCulture) + " " + p.y.ToString(CultureInfo.InvariantCulture);
    }
}
