/*
 * Builds one full-screen page under Jotunn's CustomGUIFront each time that GUI reports itself
 * available, calling Destroy first so an earlier page is cleared away. Static fields hold the page
 * root, the tab rail, the family sub-rail, the tree graph and the detail pane. Selection flows
 * from either rail to ShowTree and from the graph to the detail pane. Every change ends in
 * RefreshAll, which rereads PerkState.Current and redraws the ledger, the tree header and all
 * three children. Open builds on demand, blocks game input and restores the last tree; Close only
 * hides the page and releases input. Tick, run every frame from PerkPanelInput, refits the scale
 * and routes the mouse wheel.
 */
using Jotunn.Managers;
using Seldenor.Config;
using Seldenor.Core;
using Seldenor.Data;
using Seldenor.Util;
using UnityEngine;
using UnityEngine.UI;

namespace Seldenor.UI
{
    /// <summary>
    /// The skill-tree panel: a screen-filling page of its own, not a floating window.
    ///
    /// The skills run across the top as tabs, each tree's nodes are drawn as a pannable and zoomable
    /// graph below them, with a panel for the selected node on the right.
    /// </summary>
    internal static class PerkPanel
    {
        /// <summary>
        /// Null before the first successful Build and after Destroy; IsOpen and RefreshAll both
        /// depend on it.
        /// </summary>
        private static GameObject _root;
        private static RectTransform _rootRect;

        private static SkillRail _rail;
        private static TreeSubRail _subRail;
        private static PerkTreeView _treeView;
        private static PerkDetailPane _detail;
        private static Text _ledger;
        private static Text _treeTitle, _treeBlurb, _treeFormula, _empty;
        private static Button _prestige;
        private static Text _prestigeLabel;

        /// <summary>
        /// The tree on display; it survives Close so Open can reselect it, and RefreshAll does
        /// nothing while it is null.
        /// </summary>
        private static PerkTree _current;

        /// <summary>
        /// The scale and screen size last applied, kept so Tick can tell when a refit is needed.
        /// </summary>
        private static float _sizedForScale;
        private static Vector2 _sizedForScreen;

        /// <summary>
        /// Rail, sub-rail and body offsets all stack downward from this header height.
        /// </summary>
        private const float HeaderHeight = 70f;

        internal static bool IsOpen => _root != null && _root.activeSelf;

        // =================================================================== //
        // Lifecycle
        // =================================================================== //

        internal static void Init()
        {
            // Build is only hooked here, not called, because CustomGUIFront may not exist yet at
            // this point.
            GUIManager.OnCustomGUIAvailable += Build;
            PerkEvents.AllocationChanged += OnAllocationChanged;
            Log.Debug("Perk panel subscribed to OnCustomGUIAvailable.");
        }

        internal static void Shutdown()
        {
            GUIManager.OnCustomGUIAvailable -= Build;
            PerkEvents.AllocationChanged -= OnAllocationChanged;
            Destroy();
        }

        private static void Destroy()
        {
            // An open page gives the cursor and the player back before it goes.
            if (IsOpen) GUIManager.BlockInput(false);
            // Object.Destroy is deferred by Unity, so the fields are nulled right away to make
            // IsOpen false and force a rebuild on the next Open.
            if (_root != null) Object.Destroy(_root);
            _root = null;
            _rootRect = null;
            _rail = null;
            _subRail = null;
            _treeView = null;
            _detail = null;
            // Clearing the tree means the first Open after a rebuild starts on the rail's first
            // tab.
            _current = null;
        }

        internal static void Toggle()
        {
            if (IsOpen) Close(); else Open();
        }

        internal static void Open()
        {
            // Lazy build; if Build bailed because CustomGUIFront was missing, _root is still null
            // and the next check warns.
            if (_root == null) Build();
            if (_root == null)
            {
                Log.Warn("Perk panel could not be built - custom GUI is not available yet.");
                return;
            }

            _root.SetActive(true);
            GUIManager.BlockInput(true);   // releases the cursor and holds the player still
            // Applied again on every open so screen or scale changes made while the page was
            // hidden take effect.
            ApplyScale();

            // Reopen on the tree the player was last looking at, or the first one that has mattered.
            _rail.Build();
            // The rail is rebuilt on each open; when the remembered tree is gone or no longer
            // selectable, it is forgotten and the first tab is chosen instead.
            if (_current == null || !_rail.TrySelect(_current.Key)) { _current = null; _rail.SelectFirst(); }
            _empty.enabled = _rail.IsEmpty;

            RefreshAll();
        }

        internal static void Close()
        {
            if (_root != null) _root.SetActive(false);
            GUIManager.BlockInput(false);
        }

        /// <summary>
        /// Sizes the whole page to fill the screen; UI Scale grows or shrinks everything drawn on it.
        /// </summary>
        private static void ApplyScale()
        {
            if (_rootRect == null) return;
            // The configured scale is clamped to 0.8–2.5, so 3 becomes 2.5. Dividing the size by
            // the scale cancels the enlargement: at 1920×1080 and scale 2 the rect is 960×540, and
            // localScale 2 brings it back to the full screen size.
            var scale = Mathf.Clamp(ModConfig.UiScale.Value, 0.8f, 2.5f);
            var screen = new Vector2(Screen.width, Screen.height);

            _rootRect.localScale = new Vector3(scale, scale, 1f);
            _rootRect.sizeDelta = screen / scale;
            _sizedForScale = scale;
            _sizedForScreen = screen;
        }

        // =================================================================== //
        // Build
        // =================================================================== //

        private static void Build()
        {
            // Without the front GUI nothing can be parented, so Build leaves any existing page
            // alone; otherwise Destroy runs first so repeated builds never stack two pages.
            if (GUIManager.CustomGUIFront == null) return;
            Destroy();

            var parent = GUIManager.CustomGUIFront.transform;

            // A plain, anchored object for the page. GUIManager.PixelPerfectCanvas would also set a canvas
            // scaler, but that drops any canvas.scaleFactor we apply afterwards; ApplyScale sizes this
            // rect by hand, which is the whole point of the option.
            _rootRect = UiFactory.Point("SeldenorPanel", parent, new Vector2(0.5f, 0.5f), new Vector2(1920f, 1080f));
            _root = _rootRect.gameObject;

            // Solid ground behind everything, which also swallows clicks meant for the world.
            UiFactory.Fill(_rootRect, Palette.Ground).raycastTarget = true;

            // The header and the body both parent to _rootRect, so it must exist before either is
            // built.
            BuildHeader();
            BuildBody();

            ApplyScale();
            // The page is built hidden; only Open shows it.
            _root.SetActive(false);
            Log.Debug("Perk panel built.");
        }

        private static void BuildHeader()
        {
            var header = UiFactory.Rect("header", _rootRect,
                new Vector2(0f, 1f), new Vector2(1f, 1f),
                new Vector2(16f, -HeaderHeight), new Vector2(-16f, 0f));

            UiFactory.Label("brand", header, "SELDENOR SKILL GROWTH", 26, Palette.Ember,
                TextAnchor.MiddleLeft, new Vector2(0f, 0f), new Vector2(0.38f, 1f),
                new Vector2(6f, 0f), Vector2.zero);

            _ledger = UiFactory.Label("ledger", header, "", 15, Palette.Ink, TextAnchor.MiddleRight,
                new Vector2(0.38f, 0f), new Vector2(1f, 1f), Vector2.zero, new Vector2(-104f, 0f));

            var closeRect = UiFactory.Rect("close", header, new Vector2(1f, 0f), new Vector2(1f, 1f),
                new Vector2(-92f, 14f), new Vector2(-6f, -14f));
            var close = UiFactory.Clickable(closeRect, Palette.Panel3);
            UiFactory.Label("t", closeRect, "CLOSE", 14, Palette.Ink2, TextAnchor.MiddleCenter,
                Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
            // Close both hides the page and releases input, the same as pressing the hotkey or
            // Esc.
            close.onClick.AddListener(Close);
        }

        private static void BuildBody()
        {
            // The rail: every tree, as a strip of tabs under the header.
            var railHost = UiFactory.Rect("railhost", _rootRect,
                new Vector2(0f, 1f), new Vector2(1f, 1f),
                new Vector2(0f, -HeaderHeight - SkillRail.RailHeight), new Vector2(0f, -HeaderHeight));
            // Choosing a tab on the main rail goes straight to ShowTree.
            _rail = new SkillRail(railHost);
            _rail.TreeSelected += ShowTree;

            // The family bar: the trees related to the selected one, between the rail and the tree area.
            var subHost = UiFactory.Rect("subrailhost", _rootRect,
                new Vector2(0f, 1f), new Vector2(1f, 1f),
                new Vector2(0f, -HeaderHeight - SkillRail.RailHeight - TreeSubRail.SubRailHeight), new Vector2(0f, -HeaderHeight - SkillRail.RailHeight));
            _subRail = new TreeSubRail(subHost);
            // A family pick is first offered to the main rail so its own tab gets selected; only
            // when the rail cannot select it is the tree shown directly.
            _subRail.TreeSelected += tree => { if (!_rail.TrySelect(tree.Key)) ShowTree(tree); };

            var body = UiFactory.Rect("body", _rootRect, Vector2.zero, Vector2.one,
                new Vector2(0f, 0f), new Vector2(0f, -HeaderHeight - SkillRail.RailHeight - TreeSubRail.SubRailHeight));

            // Empty state, shown in place of the graph when nothing has been levelled yet.
            _empty = UiFactory.Label("empty", body,
                "No skill has been levelled yet.\nSwing something, and its tree appears here.",
                18, Palette.InkDim, TextAnchor.MiddleCenter, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
            // Open turns this on when the rail has no trees.
            _empty.enabled = false;

            // The stage: header line, then the graph beside the detail column.
            var stage = UiFactory.Rect("stage", body, Vector2.zero, Vector2.one,
                new Vector2(14f, 12f), new Vector2(-386f - 8f, -12f));

            var stageHeader = UiFactory.Rect("stagehead", stage,
                new Vector2(0f, 1f), new Vector2(1f, 1f),
                new Vector2(0f, -116f), new Vector2(0f, 0f));
            UiFactory.Fill(stageHeader, Palette.Panel);

            _treeTitle = UiFactory.Label("title", stageHeader, "", 26, Palette.Ink, TextAnchor.UpperLeft,
                new Vector2(0f, 1f), new Vector2(1f, 1f), new Vector2(18f, -46f), new Vector2(-176f, -10f));
            _treeBlurb = UiFactory.Label("blurb", stageHeader, "", 14, Palette.Ink2, TextAnchor.UpperLeft,
                new Vector2(0f, 1f), new Vector2(1f, 1f), new Vector2(18f, -92f), new Vector2(-176f, -48f));
            _treeFormula = UiFactory.Label("formula", stageHeader, "", 12, Palette.InkDim, TextAnchor.LowerLeft,
                new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(18f, 6f), new Vector2(-18f, 26f));

            var prestigeRect = UiFactory.Rect("prestige", stageHeader, new Vector2(1f, 1f), new Vector2(1f, 1f),
                new Vector2(-166f, -48f), new Vector2(-14f, -14f));
            _prestige = UiFactory.Clickable(prestigeRect, new Color32(70, 28, 27, 255));
            _prestigeLabel = UiFactory.Label("t", prestigeRect, "PRESTIGE", 13, Palette.Blood, TextAnchor.MiddleCenter,
                Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
            _prestige.onClick.AddListener(DoPrestige);

            // The graph fills the rest of the stage.
            var graphRect = UiFactory.Rect("graph", stage, Vector2.zero, Vector2.one,
                new Vector2(0f, 0f), new Vector2(0f, -120f));
            _treeView = new PerkTreeView(graphRect);
            // The lambda reads _detail only when a node is clicked, so assigning the pane a few
            // lines below is fine as long as no selection fires during construction.
            _treeView.NodeSelected += node => _detail.Show(node);

            UiFactory.Label("hint", graphRect, "drag to pan  ·  wheel to zoom  ·  click a connector to travel",
                12, Palette.InkDim, TextAnchor.LowerLeft, new Vector2(0f, 0f), new Vector2(1f, 0f),
                new Vector2(22f, 18f), new Vector2(-22f, 38f));

            // Parented to body rather than stage, so it sits in the space the stage leaves free on
            // its right.
            _detail = new PerkDetailPane(body);
            // After a take or refund, the ledger, header, rail and graph all redraw along with the
            // pane.
            _detail.Changed += RefreshAll;
        }

        // =================================================================== //
        // Input
        // =================================================================== //

        /// <summary>Called every frame while the game polls hotkeys.</summary>
        internal static void Tick()
        {
            // Does nothing while the page is hidden or not yet built.
            if (!IsOpen || _rootRect == null) return;

            // Re-fit when the UI Scale or the window size changes under an open page.
            if (!Mathf.Approximately(_sizedForScale, ModConfig.UiScale.Value)
                || _sizedForScreen.x != Screen.width || _sizedForScreen.y != Screen.height)
                ApplyScale();

            var mouse = (Vector2)Input.mousePosition;
            var wheel = Input.GetAxis("Mouse ScrollWheel");

            // Over the rail the wheel scrolls the list, exactly as over the graph it zooms the graph.
            if (_rail != null && _rail.ContainsScreenPoint(mouse))
            {
                // The wheel goes to the rail only when it moved; the graph is still ticked, with
                // hover false and zero wheel, so it never zooms while the pointer is over the
                // rail.
                if (!Mathf.Approximately(wheel, 0f)) _rail.Wheel(wheel);
                _treeView?.Tick(mouse, false, 0f, _sizedForScale);
            }
            else _treeView?.Tick(mouse, _treeView.ContainsScreenPoint(mouse), wheel, _sizedForScale);
        }

        // =================================================================== //
        // State -> UI
        // =================================================================== //

        private static void ShowTree(PerkTree tree)
        {
            _current = tree;
            _subRail.Show(tree);
            _treeView.Show(tree);
            // After the graph has taken the tree, the detail pane shows whichever node the graph
            // now reports as selected; a null tree clears the pane.
            _detail.Show(tree != null ? tree.Node(_treeView.Selected) : null);
            RefreshAll();
        }

        private static void DoPrestige()
        {
            if (_current == null) return;
            // On success, the returned text is shown centre-screen and the graph is redrawn for
            // the new prestige; RefreshAll runs either way.
            if (Prestige.TryPrestige(PerkState.Current, _current, out var reason))
            {
                var player = Player.m_localPlayer;
                if (player != null) player.Message(MessageHud.MessageType.Center, reason);
                _treeView.Show(_current);
            }
            RefreshAll();
        }

        private static void OnAllocationChanged()
        {
            // Changes while the page is hidden are ignored; the RefreshAll in Open catches up.
            if (IsOpen) RefreshAll();
        }

        internal static void RefreshAll()
        {
            if (_root == null || _current == null) return;
            var state = PerkState.Current;

            // --- Ledger ---
            var earned = PointMath.Earned(state);
            var spent = PointMath.Spent(state);
            var inThis = PointMath.SpentIn(state, _current);
            // With 12 earned, 9 spent, 2 RP and 4 spent in this tree, this reads "12 earned 9
            // spent 3 to spend anywhere 2 RP 4 in" followed by the tree's name; the last part is
            // omitted when nothing was spent here.
            _ledger.text =
                $"{earned} earned    {spent} spent    " +
                $"<color=#E9B45F>{earned - spent} to spend anywhere</color>    " +
                $"<color=#6FA9C4>{state.RespecPoints} RP</color>" +
                (inThis > 0 ? $"     <color=#75858F>{inThis} in {_current.Name}</color>" : "");
            _ledger.supportRichText = true;

            // --- Tree header ---
            var prestige = state.GetPrestige(_current.Key);
            // A prestige of 0 shows the bare name, and anything higher appends a star and the
            // count.
            _treeTitle.text = prestige > 0 ? $"{_current.Name}  ✦{prestige}" : _current.Name;
            _treeBlurb.text = _current.Blurb;

            var level = PointMath.LevelFor(state, _current);
            // The four branches are exclusive and checked in this order: sector, foreign, riding
            // another skill, then a plain tree. For a plain tree, level 47 with interval 10 gives
            // FloorToInt(4.7) = 4 points.
            if (_current.IsSector)
                _treeFormula.text =
                    $"average member level {level:0}  →  {earned} points   " +
                    $"({_current.Members.Count} members)";
            else if (_current.IsForeign)
            {
                // A foreign tree whose skill is absent shows the install notice instead of a
                // formula.
                var present = ForeignSkills.IsPresent(_current.Key);
                _treeFormula.text = present
                    ? $"from the {_current.ForeignSkill} mod  ·  high-water {level:0} " +
                      $"/ interval {PerkDatabase.PointInterval}"
                    : "needs the " + _current.ForeignSkill + " mod, which is not installed";
            }
            else if (_current.RidesAnotherSkill)
            {
                // Falls back to the raw key when the followed tree cannot be found.
                var baseTree = PerkDatabase.Tree(_current.RidesKey);
                _treeFormula.text =
                    $"follows {baseTree?.Name ?? _current.RidesKey} " +
                    $"at level {level:0}  ·  earns no points of its own";
            }
            else
                _treeFormula.text =
                    $"high-water {level:0} / interval {PerkDatabase.PointInterval}" +
                    $"  →  {Mathf.FloorToInt(level / PerkDatabase.PointInterval)} points";

            // The button is enabled only when CanPrestige allows it; its label and colour follow
            // below.
            var showPrestige = Prestige.CanPrestige(state, _current, out var whyNot);
            _prestige.interactable = showPrestige;
            // Sector and riding trees show INHERITED instead of a prestige count.
            _prestigeLabel.text = _current.IsSector || _current.RidesAnotherSkill
                ? "INHERITED"
                : $"PRESTIGE ✦{prestige}/{ModConfig.PrestigeCap.Value}";
            _prestigeLabel.color = showPrestige ? Palette.Gold : Palette.InkDim;

            // The children redraw last, after the ledger and header, from the same state.
            _rail.Refresh();
            _treeView.Refresh();
            _detail.Refresh();
        }
    }
}
