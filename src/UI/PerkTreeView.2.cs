using System.Collections.Generic;
using Seldenor.Core;
using Seldenor.Data;
using UnityEngine;
using UnityEngine.UI;

namespace Seldenor.UI;

/// <summary>
/// The selected skill's tree, drawn as a constellation: every node at its own position,
/// with lines for the prerequisites between them. Dragged and wheeled.
///
/// Two things are worth saying out loud.
///   • The world is laid out flat, all of it, once. Nothing has to fit a screen. Zoom, don't crop.
///   • A click only becomes a drag after it has crossed a small radius, so picking a node
///     can never also nudge the view, and panning the view can never buy a perk.
/// </summary>
internal sealed class PerkTreeView
{
    const float NodeSize = 54f;
    const float LabelWidth = 168f;

    // How much room the node graph gets before zoom. These are far larger than a
    // viewport, so zoom-to-fit is out of the question.
    const float SpreadX = 2600f;
    const float SpreadY = 1700f;

    const float MinZoom = 0.45f;
    const float MaxZoom = 2.50f;

    // Thick enough to aim a click at even at the smallest readable zoom.
    const float EdgeHitThickness = 26f;

    /// <summary>
    /// A node became the selection — either clicked directly, or reached by following an edge.
    /// </summary>
    internal event System.Action<PerkNode> NodeSelected;

    readonly RectTransform _root;   // panelSurface root
    readonly RectTransform _viewport;   // masked
    readonly RectTransform _world;      // scaled & panned
    readonly RectTransform _edges;
    readonly RectTransform _nodes;
    readonly CanvasGroup _worldGroup;   // blocksRaycasts=false mid-drag so a node underneath can't fire

    readonly Dictionary<string, NodeWidget> _widgets = new();
    readonly Dictionary<string, string> _focusByTree = new();   // last node per tree, so coming back remembers

    PerkTree _tree;
    string _selected;

    float _zoom = 1f;
    Vector2 _pan;       // world anchoredPosition being displayed
    Vector2 _panTarget; // where it's easing toward

    bool _dragging;
    bool _dragArmed;            // pressed inside, not dragging yet
    Vector2 _dragOrigin;
    Vector2 _panAtDragStart;

    internal PerkTreeView(Transform parent)
    {
        _root = UiFactory.Rect("tree", parent, Vector2.zero, Vector2.one, new Vector2(12, 12), new Vector2(-12, -12));
        UiFactory.Fill(_root, Palette.Panel);

        _viewport = UiFactory.Rect("viewport", _root, Vector2.zero, Vector2.one, new Vector2(2, 2), new Vector2(-2, -2));
        _viewport.gameObject.AddComponent<RectMask2D>();

        _world = UiFactory.Point("world", _viewport, new Vector2(0.5f, 0.5f), new Vector2(5200f, 3400f));
        _worldGroup = _world.gameObject.AddComponent<CanvasGroup>();
        _edges = UiFactory.Rect("edges", _world, Vector2.zero, Vector2.one);
        _nodes = UiFactory.Rect("nodes", _world, Vector2.zero, Vector2.one);
    }

    internal string Selected => _selected;

    internal void Show(PerkTree tree)
    {
        _tree = tree;
        _zoom = Mathf.Clamp(Seldenor.Config.ModConfig.TreeZoom.Value, MinZoom, MaxZoom);

        Build();

        // Re-opening a tree goes back to wherever the player had left it; only the very
        // first visit starts at the default node.
        string focus = null;
        if (tree != null
            && _focusByTree.TryGetValue(tree.Key, out var remembered)
            && tree.Node(remembered) != null)
        { focus = remembered; }
        focus ??= DefaultFocus(tree);

        SetFocus(focus, animate: false);
    }

    static string DefaultFocus(PerkTree tree)
    {
        // The ranked node with the largest Y, otherwise the first node.
        if (tree == null || tree.Nodes.Count == 0) { return null; }

        var state = PerkState.Current;
        PerkNode taken = null;
        foreach (var n in tree.Nodes)
        {
            if (state.GetRank(n.Id) <= 0) { continue; }
            if (taken == null || n.Y > taken.Y) { taken = n; }
        }
        return (taken ?? tree.Nodes[0]).Id;
    }

    static Vector2 Place(PerkNode node)
    {
        return new Vector2(
            (node.X / 100f - 0.5f) * SpreadX,
            (0.5f - node.Y / 100f) * SpreadY);
    }

    void Build()
    {
        UiFactory.Clear(_edges);
        UiFactory.Clear(_nodes);
        _widgets.Clear();

        if (_tree == null) { return; }

        foreach (var node in _tree.Nodes)
        { _widgets[node.Id] = BuildNode(node); }

        Refresh();
    }

    NodeWidget BuildNode(PerkNode node)
    {
        var holder = UiFactory.Point("node_" + node.Id, _nodes, new Vector2(0.5f, 0.5f), new Vector2(LabelWidth, 106f));
        holder.anchoredPosition = Place(node);

        // ── ART: the colored ring + icon face ─────────────────────────────────────
        var art = UiFactory.Point("gem", holder, new Vector2(0.5f, 1f), new Vector2(NodeSize, NodeSize));
        art.anchoredPosition = new Vector2(0f, -NodeSize * 0.5f);

        var border = UiFactory.Fill(art, Palette.Line);
        var fill = UiFactory.Fill(UiFactory.Rect("fill", art, Vector2.zero, Vector2.one, new Vector2(2, 2), new Vector2(-2, -2)), Palette.Panel2);
        var button = UiFactory.Clickable(art, Palette.Line);
        var captured = node;
        button.onClick.AddListener(() => Select(captured));

        var rank = UiFactory.Label("rank", art, "", 15, Palette.InkDim, TextAnchor.MiddleCenter, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
        // ── NAME PLATE: say what this thing is, right under its ring ───────────────────
        var plate = UiFactory.Rect("plate", holder, new Vector2(0f, 0f), new Vector2(1f, 0f),
            new Vector2(14f, 22f), new Vector2(-14f, 44f));
        UiFactory.Fill(plate, Palette.Panel);
        var label = UiFactory.Label("label", plate, node.Name, 15, Palette.InkDim, TextAnchor.MiddleCenter, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
        label.horizontalOverflow = HorizontalWrapMode.Overflow;

        // Prerequisite level, on a solid plate BELOW the name so the two can never be read as
        // one line.
        var reqPlate = UiFactory.Rect("reqplate", holder, new Vector2(0f, 0f), new Vector2(1f, 0f),
            new Vector2(24f, 4f), new Vector2(-24f, 20f));
        UiFactory.Fill(reqPlate, Palette.Panel);
        var req = UiFactory.Label("req", reqPlate, "lv " + node.RequiresLevel, 12, Palette.InkDim,
            TextAnchor.MiddleCenter, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
        req.horizontalOverflow = HorizontalWrapMode.Overflow;

        return new NodeWidget { Node = node, Holder = holder, Border = border, Fill = fill, Rank = rank, Label = label, Req = req, Button = button };
    }

    void Select(PerkNode node)
    {
        SetFocus(node.Id, animate: true);
        NodeSelected?.Invoke(node);
    }

    /// <summary>
    /// Make <paramref name="nodeId"/> the focused (selected) node in this tree. Used both
    /// when the player picks one and when they follow an edge between two nodes.
    /// </summary>
    internal void SetFocus(string nodeId, bool animate)
    {
        _selected = nodeId;
        // Remember it: leaving this tree and coming back shouldn't reset the journey.
        if (_tree != null && nodeId != null) { _focusByTree[_tree.Key] = nodeId; }

        var node = _tree?.Node(nodeId);
        if (node != null)
        {
            _panTarget = -Place(node) * _zoom;
            if (!animate) { _pan = _panTarget; }
        }

        ApplyTransform();
        Refresh();
    }

    void Travel(string fromId, string toId)
    {
        // Clicking an edge goes to the end you're NOT standing on, so the same gesture
        // undoes itself.
        string to = _selected == toId ? fromId : toId;
        var node = _tree?.Node(to);
        if (node == null) { return; }

        SetFocus(to, animate: true);
        NodeSelected?.Invoke(node); // land on `to` as a selection, like clicking it
    }

    void ApplyTransform()
    {
        _world.localScale = new Vector3(_zoom, _zoom, 1f);
        _world.anchoredPosition = _pan;
    }

    // ── interaction ─────────────────────────────────────────────────────────────────

    internal void Tick(Vector2 mouse, bool pointerOverViewport, float wheel, float uiScale)
    {
        if (_tree == null) { return; }

        // Easing toward the focused node when travel is in flight.
        if ((_pan - _panTarget).sqrMagnitude > 0.5f && !_dragging)
        {
            float t = 1f - Mathf.Exp(-14f * Time.unscaledDeltaTime);
            _pan = Vector2.Lerp(_pan, _panTarget, t);
            ApplyTransform();
        }

        // Outside the viewport only the easing above applies, unless a drag is already running.
        if (!pointerOverViewport && !_dragging) { _dragArmed = false; return; }

        // ── wheel ──
        if (!Mathf.Approximately(wheel, 0f))
        {
            float before = _zoom;
            _zoom = Mathf.Clamp(_zoom * (1f + wheel * 0.18f), MinZoom, MaxZoom);
            if (!Mathf.Approximately(before, _zoom))
            {
                // Zoom from the middle of what's on screen, not the top-left corner.
                float r = _zoom / before;
                _pan *= r;
                _panTarget *= r;
                ApplyTransform();
            }
        }

        // ── drag ──
        if (Input.GetMouseButtonDown(0))
        {
            _dragArmed = true;
            _dragOrigin = mouse;
            _panAtDragStart = _pan;
        }

        if (_dragArmed && Input.GetMouseButton(0))
        {
            // Measure in viewport pixels before `uiScale` or the drag threshold means a
            // different thing at 150%.
            var d = (mouse - _dragOrigin) / Mathf.Max(0.01f, uiScale);
            if (!_dragging && d.sqrMagnitude > 30f) // ~5.5px: small enough to count as a drag.
            {
                _dragging = true;
                _worldGroup.blocksRaycasts = false;
            }
            if (_dragging)
            {
                _pan = _panAtDragStart + d;
                _panTarget = _pan; // dragging wins over traveling
                ApplyTransform();
            }
        }

        if (Input.GetMouseButtonUp(0))
        {
            _dragArmed = false;
            if (_dragging)
            {
                _dragging = false;
                _worldGroup.blocksRaycasts = true;
            }
        }
    }

    /// <summary>
    /// True when a point is over this tree view. The shell uses it to decide whether the
    /// mouse wheel is zooming the map or scrolling the skill rail.
    /// </summary>
    internal bool ContainsScreenPoint(Vector2 screen)
    {
        return UiFactory.ContainsScreenPoint(_viewport, screen);
    }

    // ── painting ────────────────────────────────────────────────────────────────────

    internal void Refresh()
    {
        if (_tree == null) { return; }
        var state = PerkState.Current;

        foreach (var widget in _widgets.Values)
        {
            var node = widget.Node;
            var visual = Visual(state, node);
            widget.Border.color = Palette.NodeBorder(visual);
            widget.Fill.color = Palette.NodeFill(visual);
            widget.Label.color = Palette.NodeLabel(visual);

            // "rank/max", within the icon.
            widget.Rank.text = $"{state.GetRank(node.Id)}/{node.MaxRank}";
            widget.Rank.color = visual switch
            {
                NodeVisualState.Available => Palette.Frost,
                NodeVisualState.Locked => Palette.InkDim,
                _ => new Color32(0x15, 0x0B, 0x05, 0xFF) // dark ink for nodes holding ranks
            };

            // Level prerequisite, plus whether the perk's effect is in place yet.
            if (!node.IsImplemented)
            {
                widget.Req.text = "lv " + node.RequiresLevel + "  ·  pending";
                widget.Req.color = Palette.Blood; // red == not implemented
            }
            else if (node.IsPartial)
            {
                widget.Req.text = "lv " + node.RequiresLevel + "  ·  partial";
                widget.Req.color = Palette.Gold;
            }
            else
            {
                widget.Req.text = "lv " + node.RequiresLevel;
                widget.Req.color = Palette.InkDim;
            }

            // Selected gets a larger ring.
            widget.Border.rectTransform.localScale = node.Id == _selected ? new Vector3(1.18f, 1.18f, 1f) : Vector3.one;
        }

        RebuildEdges(state);
    }

    void RebuildEdges(PerkState state)
    {
        UiFactory.Clear(_edges);

        foreach (var node in _tree.Nodes)
        {
            foreach (var reqId in node.Requires)
            {
                var req = _tree.Node(reqId);
                if (req == null) { continue; }

                bool reqTaken = state.GetRank(reqId) > 0;
                bool ours = state.GetRank(node.Id) > 0;

                Color color = reqTaken && ours ? Palette.Ember
                            : reqTaken ? Palette.Frost
                            : Palette.Line;

                var from = Place(req);
                var to = Place(node);
                string fromId = reqId, toId = node.Id;

                // A wide hit band under the drawn line, so a thin edge is still easy to click.
                var hit = UiFactory.HitLine(_edges, from, to, EdgeHitThickness);
                hit.onClick.AddListener(() => Travel(fromId, toId));

                UiFactory.Connector(_edges, from, to, (reqTaken && ours) ? 4f : 2.5f, color);
            }
        }
    }

    internal static NodeVisualState Visual(PerkState state, PerkNode node)
    {
        int rank = state.GetRank(node.Id);

        // A rank held while the tree is below the node's required level reads differently
        // from one that's fully earned.
        var tree = PerkDatabase.Tree(node.TreeKey);
        float level = tree != null ? PointMath.LevelFor(state, tree) : 0f;

        if (rank > 0 && level < node.RequiresLevel) { return NodeVisualState.Held; }
        if (rank >= node.MaxRank && rank > 0) { return NodeVisualState.Max; }
        if (rank > 0) { return NodeVisualState.Taken; }
        if (PointMath.CanBuy(state, node, out _) != PerkBlock.None) { return NodeVisualState.Locked; }
        return NodeVisualState.Available;
    }

    sealed class NodeWidget
    {
        public PerkNode Node;
        public RectTransform Holder;
        public Image Border;
        public Image Fill;
        public Text Rank;
        public Text Label;
        public Text Req;
        public Button Button;
    }
}
