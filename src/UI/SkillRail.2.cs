using System.Collections.Generic;
using Seldenor.Core;
using Seldenor.Data;
using UnityEngine;
using UnityEngine.UI;

namespace Seldenor.UI;

/// <summary>
/// Every visible tree as a row of tabs across the top of the panel, grouped by kind,
/// with trees from other mods collected under their own group.
/// </summary>
internal sealed class SkillRail
{
    readonly RectTransform _root;
    readonly RectTransform _viewport;
    readonly RectTransform _content;
    readonly ScrollRect _scroll;

    string _selected;

    // One short line is what makes it read as a shelf rather than a second menu.
    internal const float RailHeight = 58f;
    const float TabPadding = 18f;
    const float GroupGap = 26f;       // between groups, so they read as separate lists
    const float FadeWidth = 54f;      // the rail runs off both ends of the panel
    const int NameSize = 17;

    /// <summary>A tab was clicked, or picked through <see cref="SelectFirst"/> or <see cref="TrySelect"/>.</summary>
    internal event System.Action<PerkTree> TreeSelected;

    readonly List<Row> _rows = new();

    internal SkillRail(Transform parent)
    {
        _root = UiFactory.Rect("rail", parent, new Vector2(0f, 1f), new Vector2(1f, 1f),
            new Vector2(0f, -RailHeight), new Vector2(0f, 0f));
        UiFactory.Fill(_root, Palette.Panel);

        _viewport = UiFactory.Rect("viewport", _root, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
        _viewport.gameObject.AddComponent<RectMask2D>();
        _content = UiFactory.Rect("content", _viewport, new Vector2(0f, 0f), new Vector2(0f, 1f),
            Vector2.zero, Vector2.zero);
        _content.pivot = new Vector2(0f, 0.5f);

        // ScrollRect only receives pointer events if something in its viewport can be hit
        // by a raycast: a fully transparent, raycast-only image across the whole rail.
        UiFactory.Fill(_viewport, new Color(0, 0, 0, 0)).raycastTarget = true;

        // Dragging it by hand as well, because a wheel over a rail that won't scroll reads as
        // the rail being broken.
        _scroll = _root.gameObject.AddComponent<ScrollRect>();
        _scroll.content = _content;
        _scroll.viewport = _viewport;
        _scroll.horizontal = true;
        _scroll.vertical = false;
        _scroll.movementType = ScrollRect.MovementType.Clamped;
        _scroll.scrollSensitivity = 42f;
        _scroll.inertia = true;
        _scroll.decelerationRate = 0.08f;

        // Fades at both ends show that the rail runs on past the panel.
        UiFactory.EdgeFade(UiFactory.Rect("fade_l", _root, new Vector2(0f, 0f), new Vector2(0f, 1f),
            new Vector2(0f, 0f), new Vector2(FadeWidth, 0f)), Palette.Ground, pointsRight: true);
        UiFactory.EdgeFade(UiFactory.Rect("fade_r", _root, new Vector2(1f, 0f), new Vector2(1f, 1f),
            new Vector2(-FadeWidth, 0f), new Vector2(0f, 0f)), Palette.Ground, pointsRight: false);
    }

    // What a tree groups under. Trees from other mods all go under the stub group.
    static TreeKind GroupOf(PerkTree tree) =>
        !tree.IsForeign ? tree.Kind : TreeKind.Stub;

    internal static bool Visible(PerkTree tree, PerkState state)
    {
        // A foreign tree whose skill isn't installed gets no tab at all.
        if (tree.IsForeign && !ForeignSkills.IsPresent(tree.Key)) { return false; }
        if (!Seldenor.Config.ModConfig.HideUnlearnedSkills.Value) { return true; }

        foreach (var node in tree.Nodes)
        { if (state.GetRank(node.Id) > 0) { return true; } }

        if (tree.IsSector)
        {
            foreach (var member in tree.Members)
            { if (state.GetHighWater(member) > 0f) { return true; } }
            return false;
        }

        // Conditional tabs show when any named skill has ever been raised, before any
        // node here holds a rank of its own.
        foreach (var condition in tree.RevealWith)
        { if (state.GetHighWater(condition) > 0f) { return true; } }

        // A tree that rides another skill shows once that skill has been raised;
        // otherwise its own key decides.
        if (tree.RidesAnotherSkill)
        { return state.GetHighWater(tree.RidesKey) > 0f; }
        return state.GetHighWater(tree.Key) > 0f;
    }

    /// <summary>Lay every tab out fresh. Cheap — tabs are labels, not widgets.</summary>
    internal void Build()
    {
        UiFactory.Clear(_content);
        _rows.Clear();

        var state = PerkState.Current;
        float x = 27f;   // over the left fade, and a little air before the first name

        x = Group("SKILLS", TreeKind.Skill, state, x);
        x = Group("NEW", TreeKind.New, state, x);
        x = Group("FORMS", TreeKind.Style, state, x);
        x = Group("DISCIPLINES", TreeKind.Fork, state, x);
        x = Group("SECTORS", TreeKind.Sector, state, x);
        x = Group("MODDED", TreeKind.Stub, state, x);

        // +27 clears the right fade on the way out.
        _content.sizeDelta = new Vector2(x + 27f, 0);

        Refresh();
    }

    /// <summary>A quiet label, then its tabs. Returns the x after the group.</summary>
    float Group(string title, TreeKind kind, PerkState state, float x)
    {
        var members = new List<string>();
        foreach (var pair in PerkDatabase.Trees)
        { if (GroupOf(pair.Value) == kind && Visible(pair.Value, state)) { members.Add(pair.Key); } }
        if (members.Count == 0) { return x; }

        if (x > FadeWidth) { x += GroupGap; }   // not the first group, so not the first line either

        var header = UiFactory.Rect("g_" + kind, _content, new Vector2(0f, 0f), new Vector2(0f, 1f),
            new Vector2(x, 6f), new Vector2(x + 16f, -6f));
        var htxt = UiFactory.Label("t", header, title, 10, Palette.InkDim, TextAnchor.MiddleCenter,
            new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), Vector2.zero, Vector2.zero);
        htxt.rectTransform.sizeDelta = new Vector2(44f, 16f);
        htxt.rectTransform.anchoredPosition = Vector2.zero;
        htxt.horizontalOverflow = HorizontalWrapMode.Overflow;
        htxt.rectTransform.localRotation = Quaternion.Euler(0f, 0f, 90f);
        x += GroupGap;

        foreach (var key in members)
        {
            var tree = PerkDatabase.Trees[key];
            float w = TabWidth(tree);
            _rows.Add(BuildTab(tree, x, w));
            x += w;
        }

        // No trailing gap — the next group, or the content's own right padding, provides it.
        return x;
    }

    // Fitted to the name, floored at a readable minimum so short names still make a
    // tab that's easy to click.
    static float TabWidth(PerkTree tree) => Mathf.Max(84f, tree.Name.Length * 9.2f + 36f);

    Row BuildTab(PerkTree tree, float x, float width)
    {
        var root = UiFactory.Rect("tab_" + tree.Key, _content, new Vector2(0f, 0f), new Vector2(0f, 1f),
            new Vector2(x, 4f), new Vector2(x + width, -4f));

        var button = UiFactory.Clickable(root, new Color(0, 0, 0, 0));
        var captured = tree;
        button.onClick.AddListener(() => Select(captured));

        var name = UiFactory.Label("name", root, tree.Name, NameSize, Palette.Ink2,
            TextAnchor.MiddleCenter, Vector2.zero, Vector2.one, new Vector2(6, 0), new Vector2(-6, 4));
        name.horizontalOverflow = HorizontalWrapMode.Overflow;

        // Accent line along the bottom of the selected tab.
        var accent = UiFactory.Fill(UiFactory.Rect("accent", root, new Vector2(0f, 0f), new Vector2(1f, 0f),
            new Vector2(9f, 0f), new Vector2(-9f, 3f)), new Color(0, 0, 0, 0));

        // Spent points, small, in the corner, so the count doesn't outweigh the name.
        var tally = UiFactory.Label("tally", root, "", 11, Palette.Gold, TextAnchor.LowerRight,
            new Vector2(0f, 0f), new Vector2(1f, 1f), new Vector2(0f, 0f), new Vector2(-5f, -4f));

        return new Row { Tree = tree, Root = root, Background = root.GetComponent<Image>(), Accent = accent, Name = name, Tally = tally };
    }

    void Select(PerkTree tree)
    {
        _selected = tree.Key;
        Refresh();
        ScrollInto(tree.Key);
        TreeSelected?.Invoke(tree);
    }

    /// <summary>Select the first visible tab — the first choice when a panel is asked for.</summary>
    internal void SelectFirst()
    {
        if (_rows.Count > 0) { Select(_rows[0].Tree); }
    }

    /// <summary>
    /// Select a tab by its key, if it is currently shown. Returns false when no visible
    /// tab was built for that key.
    /// </summary>
    internal bool TrySelect(string key)
    {
        foreach (var row in _rows)
        { if (row.Tree.Key == key) { Select(row.Tree); return true; } }
        return false;
    }

    /// <summary>Every tab was filtered out. Callers must not pass this to Select().</summary>
    internal bool IsEmpty => _rows.Count == 0;

    // Scroll so that the chosen tab's centre sits as near the middle of the rail as the
    // content allows.
    void ScrollInto(string key)
    {
        Row row = null;
        foreach (var r in _rows) { if (r.Tree.Key == key) { row = r; } }
        if (row == null) { return; }

        // A rail that fits needs no scrolling.
        float content = _content.sizeDelta.x, view = _viewport.rect.width;
        if (content <= view) { return; }

        float tabCenter = row.Root.offsetMin.x + row.Root.rect.width * 0.5f;
        float target = Mathf.Clamp01((tabCenter - view * 0.5f) / (content - view));
        _scroll.horizontalNormalizedPosition = target;
    }

    /// <summary>
    /// The wheel, over the tabs: moves the rail sideways by a fixed distance per notch.
    /// </summary>
    internal void Wheel(float delta)
    {
        float content = _content.sizeDelta.x, view = _viewport.rect.width;
        if (content <= view) { return; }
        _scroll.horizontalNormalizedPosition = Mathf.Clamp01(
            _scroll.horizontalNormalizedPosition - delta * 160f / (content - view));
    }

    /// <summary>True when a point is over this rail rather than the tree viewport.</summary>
    internal bool ContainsScreenPoint(Vector2 screen)
    {
        return UiFactory.ContainsScreenPoint(_root, screen);
    }

    internal void Refresh()
    {
        var state = PerkState.Current;
        foreach (var row in _rows)
        {
            bool sel = row.Tree.Key == _selected;
            int spent = PointMath.SpentIn(state, row.Tree);
            int prestige = state.GetPrestige(row.Tree.Key);

            // The selected tab gets a filled background and a coloured line by its kind.
            row.Background.color = sel ? Palette.Panel2 : new Color(0, 0, 0, 0);

            row.Accent.color = sel ? AccentFor(row.Tree.Kind) : new Color(0, 0, 0, 0);
            row.Name.color = sel ? Palette.Ink : TintFor(row.Tree.Kind);
            row.Name.text = prestige > 0 ? $"{row.Tree.Name} ✦{prestige}" : row.Tree.Name;
            row.Tally.text = spent > 0 ? spent.ToString() : "";
        }
    }

    static Color AccentFor(TreeKind kind)
    {
        switch (kind)
        {
            case TreeKind.Sector: return Palette.Frost;
            case TreeKind.New: return Palette.Blood;
            case TreeKind.Style: return Palette.Gold;
            case TreeKind.Fork: return Palette.Gold;
            case TreeKind.Stub: return Palette.InkDim;
            default: return Palette.Ember;
        }
    }

    static Color TintFor(TreeKind kind)
    {
        switch (kind)
        {
            case TreeKind.Sector: return Palette.Frost;
            case TreeKind.New: return Palette.Gold;
            case TreeKind.Style:
            case TreeKind.Fork: return Palette.Ink2;
            case TreeKind.Stub: return Palette.InkDim;
            default: return Palette.Ink2;
        }
    }

    sealed class Row
    {
        public PerkTree Tree;
        public RectTransform Root;
        public Image Background;
        public Image Accent;
        public Text Name;
        public Text Tally;
    }
}
