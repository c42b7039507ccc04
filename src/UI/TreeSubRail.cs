/*
 * Builds the thin bar of related-tree tabs. Show clears the old tabs, asks TreeRelations for the
 * family of the given tree (filtered by SkillRail.Visible against the current PerkState), and lays
 * one tab per entry from left to right. Refresh then colours the tabs by comparing each one's key
 * with _selected. Clicking a tab only raises TreeSelected with that tab's tree. The bar is not
 * redrawn until Show or Refresh is called again.
 */
using System;
using System.Collections.Generic;
using Seldenor.Core;
using Seldenor.Data;
using Seldenor.Util;
using UnityEngine;
using UnityEngine.UI;

namespace Seldenor.UI
{
    /// <summary>
    /// The family bar between the Skills rail and the Tree area.
    ///
    /// The Skills rail is a list of schools; this is a list of the trees related
    /// to whichever tree is selected, the selected one first.
    ///
    /// Parent, Child and Overlap entries are told apart by a marker. The markers
    /// are symbols rather than words because they have to read at a glance over a
    /// tab this short.
    /// </summary>
    internal sealed class TreeSubRail
    {
        /// <summary>
        /// The root is anchored to the parent's top edge across its full width, so this value alone
        /// sets the strip's height.
        /// </summary>
        internal const float SubRailHeight = 34f;
        private const float TabPadding = 14f;
        private const int NameSize = 14;

        private readonly RectTransform _root;
        private readonly RectTransform _content;

        /// <summary>Fired when a family member's tab is clicked.</summary>
        internal event Action<PerkTree> TreeSelected;

        /// <summary>
        /// Holds one Row per tab built by the last Show, in family order. Refresh walks this list.
        /// </summary>
        private readonly List<Row> _rows = new List<Row>();
        /// <summary>
        /// Holds the Key of the tree passed to Show, or null. Tabs are matched against it by key,
        /// not by reference.
        /// </summary>
        private string _selected;

        internal TreeSubRail(Transform parent)
        {
            // Anchors (0,1)–(1,1) with offsetMin.y of -34 give a 34-unit strip hanging from the
            // top of the parent.
            _root = UiFactory.Rect("subrail", parent, new Vector2(0f, 1f), new Vector2(1f, 1f),
                new Vector2(0f, -SubRailHeight), new Vector2(0f, 0f));
            UiFactory.Fill(_root, Palette.Ground);

            // The content rect has zero width and is pinned to the left edge. Each tab's
            // horizontal offsets are therefore measured from that edge.
            _content = UiFactory.Rect("content", _root, new Vector2(0f, 0f), new Vector2(0f, 1f),
                Vector2.zero, Vector2.zero);
            _content.pivot = new Vector2(0f, 0.5f);
        }

        internal RectTransform Root { get { return _root; } }

        internal void Show(PerkTree tree)
        {
            // UiFactory.Clear defers destruction to the end of the frame, so the old tabs linger
            // for the rest of this frame while the new ones are built.
            UiFactory.Clear(_content);
            _rows.Clear();
            _selected = tree == null ? null : tree.Key;
            if (tree == null) return;

            PerkState state = PerkState.Current;
            List<TreeRelations.Entry> family = TreeRelations.FamilyOf(tree, t => SkillRail.Visible(t, state));

            float x = TabPadding;
            foreach (TreeRelations.Entry entry in family)
            {
                // The width is estimated from the character count, with a floor of 70. "Swords" (6
                // characters) gives 6 × 7.6 + 28 = 73.6. "Axe" gives 50.8, which is raised to 70.
                // The marker prefix is not counted.
                float width = Mathf.Max(70f, entry.Tree.Name.Length * 7.6f + 28f);
                _rows.Add(BuildTab(entry, x, width));
                // Tabs sit 4 units apart. The first one starts at TabPadding, 14.
                x += width + TabGap;
            }

            Refresh();
        }

        private const float TabGap = 4f;

        private Row BuildTab(TreeRelations.Entry entry, float x, float width)
        {
            // The vertical offsets inset each tab by TabGap at the top and bottom, so a tab is 26
            // units tall within the 34-unit bar.
            RectTransform root = UiFactory.Rect("sub_" + entry.Tree.Key, _content,
                new Vector2(0f, 0f), new Vector2(0f, 1f),
                new Vector2(x, TabGap), new Vector2(x + width, -TabGap));

            Button button = UiFactory.Clickable(root, new Color(0f, 0f, 0f, 0f));
            // The tree is copied into a local so that each listener sees its own tab's tree.
            PerkTree captured = entry.Tree;
            button.onClick.AddListener(() => { TreeSelected?.Invoke(captured); });

            Text name = UiFactory.Label("name", root, Label(entry), NameSize, Palette.Ink2, TextAnchor.MiddleCenter,
                Vector2.zero, Vector2.one, new Vector2(4f, 0f), new Vector2(-4f, 0f));
            // This overrides the Wrap default set by UiFactory.Label, so a long name spills past
            // the tab rather than breaking onto a second line.
            name.horizontalOverflow = HorizontalWrapMode.Overflow;

            return new Row
            {
                Entry = entry,
                Root = root,
                Background = root.GetComponent<Image>(),
                Name = name
            };
        }

        /// <summary>The tab text with the relationship made visible.</summary>
        private static string Label(TreeRelations.Entry entry)
        {
            switch (entry.Relation)
            {
                case TreeRelations.Relation.Parent: return "↰ " + entry.Tree.Name;
                case TreeRelations.Relation.Child: return "· " + entry.Tree.Name;
                case TreeRelations.Relation.Overlap: return "⇄ " + entry.Tree.Name;
                default: return entry.Tree.Name;
            }
        }

        internal void Refresh()
        {
            foreach (Row row in _rows)
            {
                // Show sets _selected to the shown tree's key, so after a Show the Self tab is the
                // highlighted one.
                bool selected = row.Entry.Tree.Key == _selected;
                row.Background.color = selected ? Palette.Panel2 : new Color(0f, 0f, 0f, 0f);
                // Tabs that are not selected take their relation's tint. Child has no case in
                // TintFor and uses the same InkDim as Self.
                row.Name.color = selected ? Palette.Ink : TintFor(row.Entry.Relation);
            }
        }

        private static Color TintFor(TreeRelations.Relation relation)
        {
            switch (relation)
            {
                case TreeRelations.Relation.Parent: return Palette.Gold;
                case TreeRelations.Relation.Overlap: return Palette.Frost;
                default: return Palette.InkDim;
            }
        }

        private sealed class Row
        {
            internal TreeRelations.Entry Entry;
            internal RectTransform Root;
            internal Image Background;
            internal Text Name;
        }
    }
}
