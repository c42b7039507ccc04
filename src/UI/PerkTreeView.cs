/*
 * Draws one perk tree as a pannable, zoomable map inside a masked viewport and keeps it in step
 * with the player's perk state. Show rebuilds one widget per node, then focuses a remembered or
 * default node. Refresh recolours every widget and recreates the connector lines, each with a
 * click area that calls Travel. Focus changes set a pan target that Tick eases toward every frame,
 * and Tick also applies wheel zoom and mouse dragging. The world rect is only scaled by _zoom and
 * moved by _pan, so node placements stay in unscaled world units.
 */
using System;
using System.Collections.Generic;
using Seldenor.Core;
using Seldenor.Data;
using UnityEngine;
using UnityEngine.UI;

namespace Seldenor.UI
{
    internal sealed class PerkTreeView
    {
        /// <summary>
        /// Raised after a node click or an edge click has moved focus, carrying the node now in
        /// focus; Show and outside callers of SetFocus never raise it.
        /// </summary>
        internal event Action<PerkNode> NodeSelected;

        private const float NodeSize     = 54f;
        private const float LabelWidth   = 168f;
        /// <summary>
        /// Place multiplies by these, so a step of 100 in a node's X or Y moves it SpreadX or
        /// SpreadY world units; the world rect is built twice as large in each direction.
        /// </summary>
        private const float SpreadX      = 2600f;
        private const float SpreadY      = 1700f;
        /// <summary>
        /// Clamp for both the configured starting zoom and wheel zoom.
        /// </summary>
        private const float MinZoom      = 0.45f;
        private const float MaxZoom      = 2.5f;
        /// <summary>
        /// Width in world units of the invisible click strip laid along each connector, so it
        /// scales with zoom.
        /// </summary>
        private const float EdgeHitThickness = 26f;

        private readonly RectTransform _root;
        private readonly RectTransform _viewport;
        private readonly RectTransform _world;
        private readonly RectTransform _edges;
        private readonly RectTransform _nodes;
        private readonly CanvasGroup   _worldGroup;
        /// <summary>
        /// One widget per node Id, refilled by Build; Refresh walks these, so a node added to the
        /// tree after Build has no widget until the next Build.
        /// </summary>
        private readonly Dictionary<string, NodeWidget> _widgets = new Dictionary<string, NodeWidget>();

        private PerkTree _tree;
        private string   _selected;
        /// <summary>
        /// Last focused node Id per tree Key; it outlives Show calls so reopening a tree returns to
        /// the same node, and it is ignored once that Id no longer names a node in the tree.
        /// </summary>
        private readonly Dictionary<string, string> _focusByTree = new Dictionary<string, string>();
        /// <summary>
        /// _pan is the world offset applied right now and _panTarget is where Tick's easing is
        /// heading; both are in viewport units, already multiplied by zoom.
        /// </summary>
        private Vector2  _pan;
        private Vector2  _panTarget;
        private float    _zoom = 1f;

        /// <summary>
        /// _dragArmed is set by a press inside the viewport, but _dragging only once the pointer
        /// passes the threshold in Tick, so a short press still reaches node buttons as a click.
        /// </summary>
        private bool _dragging;
        private bool _dragArmed;
        private Vector2 _dragOrigin;
        private Vector2 _panAtDragStart;

        internal string Selected => _selected;

        /// <summary>
        /// _edges is created before _nodes, so as the earlier sibling the connectors draw
        /// underneath the node widgets.
        /// </summary>
        internal PerkTreeView(Transform parent)
        {
            _root = UiFactory.Rect("tree", parent, Vector2.zero, Vector2.one,
                                   new Vector2(12f, 12f), new Vector2(-12f, -12f));
            UiFactory.Fill(_root, Palette.Panel);

            _viewport = UiFactory.Rect("viewport", _root, Vector2.zero, Vector2.one,
                                       new Vector2(2f, 2f), new Vector2(-2f, -2f));
            _viewport.gameObject.AddComponent<RectMask2D>();

            _world = UiFactory.Point("world", _viewport,
                new Vector2(0.5f, 0.5f), new Vector2(SpreadX * 2f, SpreadY * 2f));
            _worldGroup = _world.gameObject.AddComponent<CanvasGroup>();

            _edges = UiFactory.Rect("edges", _world, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
            _nodes = UiFactory.Rect("nodes", _world, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
        }

        internal void Show(PerkTree tree)
        {
            _tree = tree;
            // Zoom is reset from config on every Show, before SetFocus, because the focus pan is
            // computed from the zoom in effect.
            _zoom = Mathf.Clamp(Config.ModConfig.TreeZoom.Value, MinZoom, MaxZoom);
            Build();

            string focus = null;
            // A remembered focus is used only if that Id still resolves in this tree; otherwise
            // DefaultFocus chooses. Opening a tree snaps to the focus rather than animating.
            if (tree != null && _focusByTree.TryGetValue(tree.Key, out string remembered) && tree.Node(remembered) != null)
            {
                focus = remembered;
            }

            focus = focus ?? DefaultFocus(tree);
            SetFocus(focus, false);
        }

        /// <summary>
        /// Picks the taken node (rank above zero) with the largest Y, which Place draws lowest on
        /// the map; ties keep the first one met. With nothing taken it falls back to the first
        /// node, and it returns null for a null or empty tree.
        /// </summary>
        private static string DefaultFocus(PerkTree tree)
        {
            if (tree == null || tree.Nodes.Count == 0)
            {
                return null;
            }

            PerkState state = PerkState.Current;
            PerkNode best = null;
            foreach (PerkNode node in tree.Nodes)
            {
                if (state.GetRank(node.Id) <= 0)
                {
                    continue;
                }

                if (best == null || node.Y > best.Y)
                {
                    best = node;
                }
            }

            return (best ?? tree.Nodes[0]).Id;
        }

        /// <summary>
        /// Maps node coordinates to world units with Y flipped so larger Y goes down: X 75 and Y 25
        /// give ((0.75 − 0.5)·2600, (0.5 − 0.25)·1700) = (650, 425).
        /// </summary>
        private static Vector2 Place(PerkNode node)
        {
            return new Vector2((node.X / 100f - 0.5f) * SpreadX, (0.5f - node.Y / 100f) * SpreadY);
        }

        /// <summary>
        /// Destroys all node and edge objects and recreates them from the current tree; a null tree
        /// leaves the map empty.
        /// </summary>
        private void Build()
        {
            UiFactory.Clear(_edges);
            UiFactory.Clear(_nodes);
            _widgets.Clear();

            if (_tree == null)
            {
                return;
            }

            foreach (PerkNode node in _tree.Nodes)
            {
                _widgets[node.Id] = BuildNode(node);
            }

            Refresh();
        }

        /// <summary>
        /// Each node is a holder LabelWidth wide and NodeSize + 52 tall placed at Place(node); the
        /// gem hangs from its top edge, and the name plate (22 to 44 up) and level plate (4 to 20
        /// up) stretch along its bottom, inset from the sides.
        /// </summary>
        private NodeWidget BuildNode(PerkNode node)
        {
            RectTransform holder = UiFactory.Point("node_" + node.Id, _nodes,
                new Vector2(0.5f, 0.5f), new Vector2(LabelWidth, NodeSize + 52f));
            holder.anchoredPosition = Place(node);

            RectTransform gem = UiFactory.Point("gem", holder, new Vector2(0.5f, 1f), new Vector2(NodeSize, NodeSize));
            gem.anchoredPosition = new Vector2(0f, -NodeSize * 0.5f);

            Image border = UiFactory.Fill(gem, Palette.Line);
            Image fill   = UiFactory.Fill(UiFactory.Rect("fill", gem, Vector2.zero, Vector2.one,
                                                          new Vector2(2f, 2f), new Vector2(-2f, -2f)), Palette.Panel2);
            Button button = UiFactory.Clickable(gem, Palette.Line);

            PerkNode captured = node;
            button.onClick.AddListener(() => Select(captured));

            Text rank = UiFactory.Label("rank", gem, "", 15, Palette.InkDim, TextAnchor.MiddleCenter,
                                        Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);

            RectTransform plate = UiFactory.Rect("plate", holder,
                new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(14f, 22f), new Vector2(-14f, 44f));
            UiFactory.Fill(plate, Palette.Panel);
            Text label = UiFactory.Label("label", plate, node.Name, 15, Palette.InkDim, TextAnchor.MiddleCenter,
                                         Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
            // Overflow lets long names spill past the plate's sides instead of wrapping.
            label.horizontalOverflow = HorizontalWrapMode.Overflow;

            RectTransform reqplate = UiFactory.Rect("reqplate", holder,
                new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(24f, 4f), new Vector2(-24f, 20f));
            UiFactory.Fill(reqplate, Palette.Panel);
            Text req = UiFactory.Label("req", reqplate, "lv " + node.RequiresLevel, 12, Palette.InkDim, TextAnchor.MiddleCenter,
                                       Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
            req.horizontalOverflow = HorizontalWrapMode.Overflow;

            return new NodeWidget
            {
                Node   = node,
                Holder = holder,
                Border = border,
                Fill   = fill,
                Rank   = rank,
                Label  = label,
                Req    = req,
                Button = button
            };
        }

        /// <summary>
        /// Puts this one node in focus and reports it. It does not buy anything.
        /// </summary>
        private void Select(PerkNode node)
        {
            // Focus is set first, so NodeSelected listeners already read the new Selected value.
            SetFocus(node.Id, true);
            NodeSelected?.Invoke(node);
        }

        internal void SetFocus(string nodeId, bool animate)
        {
            // A null nodeId clears the selection but keeps the tree's remembered focus; an Id not
            // found in the tree is still stored as selected but leaves the pan untouched.
            _selected = nodeId;
            if (_tree != null && nodeId != null)
            {
                _focusByTree[_tree.Key] = nodeId;
            }

            PerkNode node = _tree?.Node(nodeId);
            if (node != null)
            {
                // With the world scaled by _zoom, a node at world point p sits p·_zoom from the
                // world's anchored position, so a target of −p·_zoom centres it: a node at (650,
                // 425) with zoom 2 gives (−1300, −850).
                _panTarget = -Place(node) * _zoom;
                if (!animate)
                {
                    // Without animation the pan jumps straight to the target, leaving Tick nothing
                    // to ease.
                    _pan = _panTarget;
                }
            }

            ApplyTransform();
            // Refresh runs here so the newly selected gem is enlarged and the previous one returns
            // to normal size.
            Refresh();
        }

        /// <summary>
        /// Clicking a line between two nodes moves focus to its dependent end,
        /// or back to the requirement when the dependent end is already selected.
        /// </summary>
        private void Travel(string fromId, string toId)
        {
            // Returns without change when the chosen end no longer resolves to a node; otherwise
            // it acts like a click on that end.
            string target = _selected == toId ? fromId : toId;
            PerkNode node = _tree?.Node(target);
            if (node == null)
            {
                return;
            }

            SetFocus(target, true);
            NodeSelected?.Invoke(node);
        }

        private void ApplyTransform()
        {
            // Every view change goes through here; only the world rect's scale and position
            // change, so node placements never need recomputing.
            _world.localScale = new Vector3(_zoom, _zoom, 1f);
            _world.anchoredPosition = _pan;
        }

        /// <summary>
        /// Expects one call per frame with the mouse in screen pixels, the wheel delta and the
        /// canvas scale factor; does nothing until a tree is shown.
        /// </summary>
        internal void Tick(Vector2 mousePosition, bool pointerOverViewport, float wheelDelta, float uiScale)
        {
            if (_tree == null)
            {
                return;
            }

            // Easing runs before the pointer check, so an animated focus finishes even while the
            // pointer is elsewhere; it pauses during a drag and stops once the squared gap is 0.5
            // or less.
            if ((_pan - _panTarget).sqrMagnitude > 0.5f && !_dragging)
            {
                // Each frame closes 1 − e^(−14·dt) of the gap, about 21% at 60 fps, which adds up
                // to the same amount per second at any frame rate.
                float t = 1f - Mathf.Exp(-14f * Time.unscaledDeltaTime);
                _pan = Vector2.Lerp(_pan, _panTarget, t);
                ApplyTransform();
            }

            // Leaving the viewport disarms a pending press, but an active drag keeps running
            // outside it until release.
            if (!pointerOverViewport && !_dragging)
            {
                _dragArmed = false;
                return;
            }

            // A wheel delta of 1 multiplies zoom by 1.18, clamped: 1 becomes 1.18, 2.4 becomes
            // 2.5. Pan and target are scaled by the same ratio so the point at the viewport centre
            // stays put.
            if (!Mathf.Approximately(wheelDelta, 0f))
            {
                float before = _zoom;
                _zoom = Mathf.Clamp(_zoom * (1f + wheelDelta * 0.18f), MinZoom, MaxZoom);
                if (!Mathf.Approximately(before, _zoom))
                {
                    float ratio = _zoom / before;
                    _pan *= ratio;
                    _panTarget *= ratio;
                    ApplyTransform();
                }
            }

            if (Input.GetMouseButtonDown(0))
            {
                // The drag is measured from this start point and the pan at this moment, not
                // accumulated frame by frame.
                _dragArmed = true;
                _dragOrigin = mousePosition;
                _panAtDragStart = _pan;
            }

            if (_dragArmed && Input.GetMouseButton(0))
            {
                // Screen pixels are divided by the UI scale to get canvas units, with a 0.01 floor
                // against dividing by zero; a drag starts past a squared distance of 30, about 5.5
                // units.
                Vector2 delta = (mousePosition - _dragOrigin) / Mathf.Max(0.01f, uiScale);
                if (!_dragging && delta.sqrMagnitude > 30f)
                {
                    _dragging = true;
                    // While dragging, the world takes no raycasts, so releasing over a gem or
                    // connector does not click it.
                    _worldGroup.blocksRaycasts = false;
                }

                if (_dragging)
                {
                    _pan = _panAtDragStart + delta;
                    // The target follows the pan so easing does not pull the view back after
                    // release.
                    _panTarget = _pan;
                    ApplyTransform();
                }
            }

            // Release always disarms, and restores raycasts only if a drag actually started.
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

        internal bool ContainsScreenPoint(Vector2 screen)
        {
            return UiFactory.ContainsScreenPoint(_viewport, screen);
        }

        /// <summary>
        /// Reads PerkState.Current once and restyles every existing widget without adding or
        /// removing nodes, but destroys and recreates every connector and its click area on each
        /// call.
        /// </summary>
        internal void Refresh()
        {
            if (_tree == null)
            {
                return;
            }

            PerkState state = PerkState.Current;

            foreach (NodeWidget widget in _widgets.Values)
            {
                PerkNode node = widget.Node;
                NodeVisualState visual = Visual(state, node);

                widget.Border.color = Palette.NodeBorder(visual);
                widget.Fill.color   = Palette.NodeFill(visual);
                widget.Label.color  = Palette.NodeLabel(visual);

                // Taken rank over maximum, such as 2/3.
                widget.Rank.text = state.GetRank(node.Id) + "/" + node.MaxRank;
                widget.Rank.color = visual == NodeVisualState.Available ? Palette.Frost
                                  : visual == NodeVisualState.Locked ? Palette.InkDim
                                  : (Color)new Color32(21, 11, 5, 255);

                // Unimplemented takes precedence over partial, so a node flagged both shows
                // pending.
                if (!node.IsImplemented)
                {
                    widget.Req.text  = "lv " + node.RequiresLevel + "  ·  pending";
                    widget.Req.color = Palette.Blood;
                }
                else if (node.IsPartial)
                {
                    widget.Req.text  = "lv " + node.RequiresLevel + "  ·  partial";
                    widget.Req.color = Palette.Gold;
                }
                else
                {
                    widget.Req.text  = "lv " + node.RequiresLevel;
                    widget.Req.color = Palette.InkDim;
                }

                // Only the selected node's border grows, by 18%; all others are reset to normal
                // size on each pass.
                widget.Border.rectTransform.localScale = node.Id == _selected ? new Vector3(1.18f, 1.18f, 1f) : Vector3.one;
            }

            UiFactory.Clear(_edges);
            foreach (PerkNode node in _tree.Nodes)
            {
                // A requirement naming an Id not in this tree draws no line.
                foreach (string requirement in node.Requires)
                {
                    PerkNode from = _tree.Node(requirement);
                    if (from == null)
                    {
                        continue;
                    }

                    int fromRank = state.GetRank(requirement);
                    int toRank = state.GetRank(node.Id);
                    // Both ends taken gives ember, only the requirement taken gives frost,
                    // otherwise the plain line colour.
                    Color line = fromRank > 0 && toRank > 0 ? Palette.Ember
                               : fromRank > 0               ? Palette.Frost
                               :                              Palette.Line;

                    Vector2 fromPoint = Place(from);
                    Vector2 toPoint = Place(node);
                    // Copied into per-edge locals so each click area's closure keeps its own pair
                    // of Ids.
                    string fromId = requirement;
                    string toId = node.Id;

                    // Hit area is wider than the drawn line.
                    UiFactory.HitLine(_edges, fromPoint, toPoint, EdgeHitThickness)
                        .onClick.AddListener(() => Travel(fromId, toId));
                    // Connectors between two taken nodes are drawn 4 units thick, the rest 2.5.
                    UiFactory.Connector(_edges, fromPoint, toPoint, fromRank > 0 && toRank > 0 ? 4f : 2.5f, line);
                }
            }
        }

        internal static NodeVisualState Visual(PerkState state, PerkNode node)
        {
            // Order decides: a taken node whose tree level is below its requirement shows Held
            // even when maxed, so rank 3 of 3 at level 10 against a requirement of 15 is Held, not
            // Max. If the tree is missing from PerkDatabase the level counts as 0.
            int rank = state.GetRank(node.Id);
            PerkTree tree = PerkDatabase.Tree(node.TreeKey);
            float level = tree != null ? PointMath.LevelFor(state, tree) : 0f;

            if (rank > 0 && level < node.RequiresLevel)
            {
                return NodeVisualState.Held;
            }

            // The rank > 0 test keeps an untaken node with MaxRank 0 from reading as Max; it falls
            // through to CanBuy instead.
            if (rank >= node.MaxRank && rank > 0)
            {
                return NodeVisualState.Max;
            }

            if (rank > 0)
            {
                return NodeVisualState.Taken;
            }

            return PointMath.CanBuy(state, node, out _) == PointMath.Gate.Ok ? NodeVisualState.Available : NodeVisualState.Locked;
        }

        /// <summary>
        /// Holds each node's parts so Refresh can recolour them without searching the hierarchy.
        /// </summary>
        private sealed class NodeWidget
        {
            internal PerkNode Node;
            internal RectTransform Holder;
            internal Image Border;
            internal Image Fill;
            internal Text Rank;
            internal Text Label;
            internal Text Req;
            internal Button Button;
        }
    }
}
