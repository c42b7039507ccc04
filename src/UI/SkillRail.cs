/*
 * Builds a horizontal strip of tree tabs inside a clamped ScrollRect, always rebuilt in full by
 * Build. Pinned favourites come first, then one group per kind, each headed by a vertical tag,
 * with x carried from step to step and the content width set from the final x. Selecting a tab
 * stores its key, restyles every row, scrolls that tab into view and raises TreeSelected. A right
 * click toggles the favourite, rebuilds, then reselects by key so the selection survives. Refresh
 * restyles rows from current perk state without rebuilding.
 */
using System;
using System.Collections.Generic;
using Seldenor.Core;
using Seldenor.Data;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Seldenor.UI
{
    internal sealed class SkillRail
    {
        /// <summary>
        /// Raised on every selection, including the reselect after a pin toggle, so listeners may
        /// receive the same tree again.
        /// </summary>
        internal event Action<PerkTree> TreeSelected;

        /// <summary>
        /// The rail is attached to the parent's top edge, full width and this many units tall.
        /// </summary>
        internal const float RailHeight = 58f;
        private const float TabPadding = 18f;
        private const float GroupGap = 26f;
        /// <summary>
        /// Width of the left and right fade overlays; Build leaves half of it as margin at each end
        /// of the content.
        /// </summary>
        private const float FadeWidth = 54f;
        private const int NameSize = 17;

        private readonly RectTransform _root;
        private readonly RectTransform _viewport;
        private readonly RectTransform _content;
        private readonly ScrollRect _scroll;
        /// <summary>
        /// Rows in build order, pinned copies first; a pinned tree has two rows with the same Key.
        /// </summary>
        private readonly List<Row> _rows = new List<Row>();
        /// <summary>
        /// Shared by a tree's pinned copy and its regular tab, so both highlight together.
        /// </summary>
        private string _selected;

        internal SkillRail(Transform parent)
        {
            _root = UiFactory.Rect("rail", parent,
                new Vector2(0f, 1f), new Vector2(1f, 1f), new Vector2(0f, -RailHeight), new Vector2(0f, 0f));
            UiFactory.Fill(_root, Palette.Panel);

            _viewport = UiFactory.Rect("viewport", _root, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
            _viewport.gameObject.AddComponent<RectMask2D>();

            // Anchored left and stretched vertically with a left pivot, so the width Build sets
            // grows rightward and each tab's left offset equals its x.
            _content = UiFactory.Rect("content", _viewport, new Vector2(0f, 0f), new Vector2(0f, 1f), Vector2.zero, Vector2.zero);
            _content.pivot = new Vector2(0f, 0.5f);

            // Invisible fill so the whole viewport receives scroll-wheel events.
            Image viewportFill = UiFactory.Fill(_viewport, new Color(0, 0, 0, 0));
            viewportFill.raycastTarget = true;

            _scroll = _root.gameObject.AddComponent<ScrollRect>();
            _scroll.content = _content;
            _scroll.viewport = _viewport;
            _scroll.horizontal = true;
            _scroll.vertical = false;
            // Clamped movement stops at both ends; inertia with the configured deceleration, 0.16
            // if the config entry is null, lets Wheel's velocity kicks glide out.
            _scroll.movementType = ScrollRect.MovementType.Clamped;
            _scroll.scrollSensitivity = 42f;
            _scroll.inertia = true;
            _scroll.decelerationRate = Config.ModConfig.RailGlide?.Value ?? 0.16f;

            UiFactory.EdgeFade(UiFactory.Rect("fade_l", _root, new Vector2(0f, 0f), new Vector2(0f, 1f),
                new Vector2(0f, 0f), new Vector2(FadeWidth, 0f)), Palette.Ground, opaqueAtLeft: true);
            UiFactory.EdgeFade(UiFactory.Rect("fade_r", _root, new Vector2(1f, 0f), new Vector2(1f, 1f),
                new Vector2(-FadeWidth, 0f), new Vector2(0f, 0f)), Palette.Ground, opaqueAtLeft: false);
        }

        private static TreeKind GroupOf(PerkTree tree)
        {
            // Foreign trees always land in the Stub group, whatever their own Kind.
            return tree.IsForeign ? TreeKind.Stub : tree.Kind;
        }

        internal static bool Visible(PerkTree tree, PerkState state)
        {
            // Checks run in order and the first match decides: a foreign tree whose skill is
            // absent stays hidden even with hiding off; with hiding off everything else shows;
            // then AlwaysShown, any taken perk, and finally a high-water mark above zero.
            if (tree.IsForeign && !ForeignSkills.IsPresent(tree.Key))
            {
                return false;
            }

            if (!Config.ModConfig.HideUnlearnedSkills.Value)
            {
                return true;
            }

            if (tree.AlwaysShown)
            {
                return true;
            }

            foreach (PerkNode node in tree.Nodes)
            {
                if (state.GetRank(node.Id) > 0)
                {
                    return true;
                }
            }

            // Sectors are revealed only by their members' marks; RevealWith and the tree's own key
            // are never checked for them.
            if (tree.IsSector)
            {
                foreach (string member in tree.Members)
                {
                    if (state.GetHighWater(member) > 0f)
                    {
                        return true;
                    }
                }

                return false;
            }

            foreach (string reveal in tree.RevealWith)
            {
                if (state.GetHighWater(reveal) > 0f)
                {
                    return true;
                }
            }

            // A tree riding another skill is revealed by that skill's mark instead of its own key.
            if (tree.RidesAnotherSkill)
            {
                return state.GetHighWater(tree.RidesKey) > 0f;
            }

            return state.GetHighWater(tree.Key) > 0f;
        }

        internal void Build()
        {
            UiFactory.Clear(_content);
            _rows.Clear();

            PerkState state = PerkState.Current;
            // Starts at 27 (half the fade width) and adds another 27 after the last tab. Only
            // these four kinds get a group, so a non-foreign tree of any other kind appears only
            // as a pinned tab.
            float x = FadeWidth * 0.5f;

            x = Pinned(state, x);
            x = Group("SKILLS",  TreeKind.Skill,  state, x);
            x = Group("NEW",     TreeKind.New,    state, x);
            x = Group("SECTORS", TreeKind.Sector, state, x);
            x = Group("MODDED",  TreeKind.Stub,   state, x);

            _content.sizeDelta = new Vector2(x + FadeWidth * 0.5f, 0f);
            Refresh();
        }

        /// <summary>
        /// Pinned tabs are real buttons, not a different kind of thing: each
        /// one is a second view onto the same tree, so selecting it lands on
        /// the same place as clicking the copy further along. Built first, and
        /// only for trees that are visible.
        /// </summary>
        private float Pinned(PerkState state, float x)
        {
            // Favourites missing from the database or hidden are skipped, and no PINNED tag is
            // drawn if none remain.
            List<string> keys = new List<string>();
            foreach (string key in Favourites.All)
            {
                if (PerkDatabase.Trees.TryGetValue(key, out PerkTree tree) && Visible(tree, state))
                {
                    keys.Add(key);
                }
            }

            if (keys.Count == 0)
            {
                return x;
            }

            x = Tag("PINNED", x);
            foreach (string key in keys)
            {
                PerkTree tree = PerkDatabase.Trees[key];
                float w = TabWidth(tree);
                _rows.Add(BuildTab(tree, x, w, pinnedCopy: true));
                x += w;
            }

            // Group also adds GroupGap once x is past FadeWidth, so the next group starts 52 units
            // after the last pinned tab.
            return x + GroupGap;
        }

        private float Tag(string title, float x)
        {
            // A strip 16 units wide whose 44×16 label is turned 90° so the title reads vertically;
            // the return leaves 10 units before the first tab.
            RectTransform rt = UiFactory.Rect("g_" + title, _content,
                new Vector2(0f, 0f), new Vector2(0f, 1f), new Vector2(x, 6f), new Vector2(x + 16f, -6f));
            Text label = UiFactory.Label("t", rt, title, 10, Palette.InkDim, TextAnchor.MiddleCenter,
                new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), Vector2.zero, Vector2.zero);
            label.rectTransform.sizeDelta = new Vector2(44f, 16f);
            label.rectTransform.anchoredPosition = Vector2.zero;
            label.horizontalOverflow = HorizontalWrapMode.Overflow;
            label.rectTransform.localRotation = Quaternion.Euler(0f, 0f, 90f);
            return x + 16f + 10f;
        }

        private float Group(string title, TreeKind kind, PerkState state, float x)
        {
            // Matching visible trees are collected first so an empty group draws neither tag nor
            // gap.
            List<string> keys = new List<string>();
            foreach (KeyValuePair<string, PerkTree> pair in PerkDatabase.Trees)
            {
                if (GroupOf(pair.Value) != kind || !Visible(pair.Value, state))
                {
                    continue;
                }

                keys.Add(pair.Key);
            }

            if (keys.Count == 0)
            {
                return x;
            }

            // Skipped only for the first thing on the rail, where x is still 27.
            if (x > FadeWidth)
            {
                x += GroupGap;
            }

            x = Tag(title, x);
            foreach (string key in keys)
            {
                PerkTree tree = PerkDatabase.Trees[key];
                float w = TabWidth(tree);
                _rows.Add(BuildTab(tree, x, w, pinnedCopy: false));
                x += w;
            }

            return x;
        }

        private static float TabWidth(PerkTree tree)
        {
            // About 9.2 units per character plus 18 padding each side, never under 84: ten letters
            // give 128, four letters give 72.8, raised to 84.
            return Mathf.Max(84f, tree.Name.Length * 9.2f + TabPadding * 2f);
        }

        private Row BuildTab(PerkTree tree, float x, float width, bool pinnedCopy)
        {
            // Spans the content height inset 4 units top and bottom, from x to x + width; the
            // tab's own Image, transparent at first, becomes Background for Refresh to colour.
            RectTransform rt = UiFactory.Rect((pinnedCopy ? "pin_" : "tab_") + tree.Key, _content,
                new Vector2(0f, 0f), new Vector2(0f, 1f), new Vector2(x, 4f), new Vector2(x + width, -4f));
            Button button = UiFactory.Clickable(rt, new Color(0, 0, 0, 0));
            PerkTree captured = tree;
            button.onClick.AddListener(() => Select(captured, rt));
            RightClick.On(rt.gameObject, () =>
            {
                // Either copy toggles the favourite for the same tree key.
                Favourites.Toggle(captured.Key);
                // Pin and unpin both land here; rebuilding is what makes the
                // pinned copy appear or disappear.
                Build();
                // The first matching row wins, which is the pinned copy when one exists; with no
                // prior selection nothing is selected.
                TrySelect(_selected);
            });

            Text name = UiFactory.Label("name", rt, tree.Name, NameSize, Palette.Ink2, TextAnchor.MiddleCenter,
                Vector2.zero, Vector2.one, new Vector2(6f, 0f), new Vector2(-6f, 4f));
            name.horizontalOverflow = HorizontalWrapMode.Overflow;

            Image accent = UiFactory.Fill(UiFactory.Rect("accent", rt,
                new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(9f, 0f), new Vector2(-9f, 3f)), new Color(0, 0, 0, 0));

            // Points spent in this skill, in the tab's upper right corner.
            Text tally = UiFactory.Label("tally", rt, "", 11, Palette.Gold, TextAnchor.UpperRight,
                Vector2.zero, Vector2.one, new Vector2(0f, 0f), new Vector2(-5f, -4f));

            return new Row
            {
                Tree = tree,
                Root = rt,
                Background = rt.GetComponent<Image>(),
                Accent = accent,
                Name = name,
                Tally = tally,
                IsPinnedCopy = pinnedCopy,
            };
        }

        private void Select(PerkTree tree, RectTransform clicked)
        {
            // Restyle, then scroll the clicked tab into view, then notify; the clicked
            // RectTransform decides which copy is scrolled to.
            _selected = tree.Key;
            Refresh();
            ScrollInto(clicked);
            TreeSelected?.Invoke(tree);
        }

        internal void SelectFirst()
        {
            // The first row is the first pinned tab if any, otherwise the first tab of the
            // earliest non-empty group; an empty rail does nothing.
            if (_rows.Count > 0)
            {
                Select(_rows[0].Tree, _rows[0].Root);
            }
        }

        internal bool TrySelect(string key)
        {
            foreach (Row row in _rows)
            {
                // No matching row, for example after the tree became hidden, returns false and
                // changes nothing.
                if (row.Tree.Key != key)
                {
                    continue;
                }

                Select(row.Tree, row.Root);
                return true;
            }

            return false;
        }

        internal bool IsEmpty => _rows.Count == 0;

        /// <summary>
        /// Only scrolls once the tabs together outgrow the viewport.
        /// </summary>
        private void ScrollInto(RectTransform tab)
        {
            if (tab == null)
            {
                return;
            }

            float contentWidth = _content.sizeDelta.x;
            float viewportWidth = _viewport.rect.width;
            if (contentWidth <= viewportWidth)
            {
                return;
            }

            // Zeroing velocity stops leftover inertia from carrying the view off the tab.
            _scroll.velocity = Vector2.zero;
            float tabCenter = tab.offsetMin.x + tab.rect.width * 0.5f;
            // Centres the tab where possible: content 2000, viewport 800, tab at 1000 with width
            // 100 gives (1050 − 400) / 1200 ≈ 0.54; tabs near either end clamp to 0 or 1.
            float normalized = (tabCenter - viewportWidth * 0.5f) / (contentWidth - viewportWidth);
            _scroll.horizontalNormalizedPosition = Mathf.Clamp01(normalized);
        }

        internal void Wheel(float delta)
        {
            float contentWidth = _content.sizeDelta.x;
            float viewportWidth = _viewport.rect.width;
            if (contentWidth <= viewportWidth)
            {
                return;
            }

            // Kicked rather than stepped.
            float speed = Config.ModConfig.RailScrollSpeed?.Value ?? 2600f;
            // Delta times the configured speed, 2600 if the entry is null, is added to velocity,
            // so quick wheel steps stack and inertia slows them.
            _scroll.velocity += new Vector2(delta * speed, 0f);
        }

        internal bool ContainsScreenPoint(Vector2 screen)
        {
            return UiFactory.ContainsScreenPoint(_root, screen);
        }

        internal void Refresh()
        {
            PerkState state = PerkState.Current;
            foreach (Row row in _rows)
            {
                bool selected = row.Tree.Key == _selected;
                int spent = PointMath.SpentIn(state, row.Tree);
                int prestige = state.GetPrestige(row.Tree.Key);

                // Selected rows get the panel background, an accent bar and full ink; others go
                // transparent and take their kind's tint.
                row.Background.color = selected ? Palette.Panel2 : new Color(0, 0, 0, 0);
                row.Accent.color = selected ? AccentFor(row.Tree.Kind) : new Color(0, 0, 0, 0);

                // Prestige shows after the name, pinned copies get a star prefix, and the tally
                // stays blank when nothing is spent.
                string title = prestige > 0 ? row.Tree.Name + " ✦" + prestige : row.Tree.Name;
                row.Name.text = row.IsPinnedCopy ? "★ " + title : title;
                row.Name.color = selected ? Palette.Ink : TintFor(row.Tree.Kind);
                row.Tally.text = spent > 0 ? spent.ToString() : "";
            }
        }

        private static Color AccentFor(TreeKind kind)
        {
            // Colours use the tree's own Kind, not its group, so a foreign tree in the modded
            // group keeps its Kind's colour.
            switch (kind)
            {
                case TreeKind.Sector: return Palette.Frost;
                case TreeKind.New:    return Palette.Blood;
                case TreeKind.Style:  return Palette.Gold;
                case TreeKind.Fork:   return Palette.Gold;
                case TreeKind.Stub:   return Palette.InkDim;
                default:              return Palette.Ember;
            }
        }

        private static Color TintFor(TreeKind kind)
        {
            switch (kind)
            {
                case TreeKind.Sector: return Palette.Frost;
                case TreeKind.New:    return Palette.Gold;
                case TreeKind.Style:  return Palette.Ink2;
                case TreeKind.Fork:   return Palette.Ink2;
                case TreeKind.Stub:   return Palette.InkDim;
                default:              return Palette.Ink2;
            }
        }

        /// <summary>
        /// Per-tab references for Refresh; IsPinnedCopy marks the duplicate built by Pinned.
        /// </summary>
        private sealed class Row
        {
            internal PerkTree Tree;
            internal RectTransform Root;
            internal Image Background;
            internal Image Accent;
            internal Text Name;
            internal Text Tally;
            internal bool IsPinnedCopy;
        }
    }
}
