/*
 * Builds and fills the detail column for one selected perk node: a title, a meta line, a flavour
 * quote, a rich-text list of every rank, a block of gate notes, and take and refund buttons. Show
 * stores the node and calls Refresh, which reads PerkState.Current afresh on every call instead of
 * caching anything. Buy and Refund pass the work to PointMath.TryBuy and Respec.TryRefund, redraw
 * the pane, then raise Changed so the owner can redraw the rest of the page. With no node set,
 * Refresh blanks every field and disables both buttons.
 */
using System.Text;
using Seldenor.Config;
using Seldenor.Core;
using Seldenor.Data;
using UnityEngine;
using UnityEngine.UI;

namespace Seldenor.UI
{
    /// <summary>
    /// The right-hand read on the selected perk: what it does at its current rank, every rank's exact
    /// value, the unlock gates still missing, and the two actions.
    ///
    /// It renders each rank's own text rather than a guessed formula, so the panel never promises
    /// values the perk does not deliver.
    /// </summary>
    internal sealed class PerkDetailPane
    {
        private readonly RectTransform _root;
        private readonly Text _title, _meta, _flavour, _ranks, _gate;
        private readonly Button _buy, _refund;
        private readonly Text _buyLabel, _refundLabel;

        /// <summary>
        /// The node on display; null means nothing is selected, and Buy, Refund and Refresh all
        /// check for it before doing anything.
        /// </summary>
        private PerkNode _node;
        /// <summary>
        /// Raised after every take or refund click, whether or not the attempt succeeded; PerkPanel
        /// hooks it to RefreshAll.
        /// </summary>
        internal event System.Action Changed;

        internal PerkDetailPane(Transform parent)
        {
            // Right column, inside the card's border.
            _root = UiFactory.Rect("detail", parent, new Vector2(1f, 0f), new Vector2(1f, 1f),
                new Vector2(-330f, 12f), new Vector2(-12f, -12f));
            UiFactory.Fill(_root, Palette.Panel);

            _title = UiFactory.Label("title", _root, "", 22, Palette.Ink, TextAnchor.UpperLeft,
                new Vector2(0f, 1f), new Vector2(1f, 1f), new Vector2(16f, -50f), new Vector2(-16f, -14f));

            _meta = UiFactory.Label("meta", _root, "", 11, Palette.InkDim, TextAnchor.UpperLeft,
                new Vector2(0f, 1f), new Vector2(1f, 1f), new Vector2(16f, -70f), new Vector2(-16f, -50f));

            _flavour = UiFactory.Label("flavour", _root, "", 13, Palette.Ink2, TextAnchor.UpperLeft,
                new Vector2(0f, 1f), new Vector2(1f, 1f), new Vector2(18f, -118f), new Vector2(-16f, -74f));
            _flavour.fontStyle = FontStyle.Italic;

            _ranks = UiFactory.Label("ranks", _root, "", 13, Palette.Ink2, TextAnchor.UpperLeft,
                new Vector2(0f, 0f), new Vector2(1f, 1f), new Vector2(16f, 108f), new Vector2(-16f, -122f));

            _gate = UiFactory.Label("gate", _root, "", 12, Palette.Blood, TextAnchor.LowerLeft,
                new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(16f, 60f), new Vector2(-16f, 104f));

            var buyRect = UiFactory.Rect("buy", _root, new Vector2(0f, 0f), new Vector2(0.62f, 0f),
                new Vector2(16f, 16f), new Vector2(-4f, 52f));
            _buy = UiFactory.Clickable(buyRect, new Color32(90, 46, 20, 255));
            _buyLabel = UiFactory.Label("t", buyRect, "TAKE PERK", 13, Palette.Gold, TextAnchor.MiddleCenter,
                Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
            _buy.onClick.AddListener(Buy);

            var refundRect = UiFactory.Rect("refund", _root, new Vector2(0.62f, 0f), new Vector2(1f, 0f),
                new Vector2(4f, 16f), new Vector2(-16f, 52f));
            _refund = UiFactory.Clickable(refundRect, Palette.Panel3);
            _refundLabel = UiFactory.Label("t", refundRect, "REFUND", 13, Palette.InkDim, TextAnchor.MiddleCenter,
                Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
            _refund.onClick.AddListener(Refund);
        }

        /// <summary>
        /// A null node is allowed and leaves the pane on its "Pick a perk." prompt.
        /// </summary>
        internal void Show(PerkNode node)
        {
            _node = node;
            Refresh();
        }

        private void Buy()
        {
            if (_node == null) return;
            // A message is shown only when the purchase succeeds; Refresh and Changed run either
            // way, so the buttons and gate text also reflect a refused attempt.
            if (PointMath.TryBuy(PerkState.Current, _node, out var reason)) Toast(reason);
            Refresh();
            Changed?.Invoke();
        }

        private void Refund()
        {
            if (_node == null) return;
            // Same flow as Buy: on success the returned text is shown, then the pane and its owner
            // redraw unconditionally.
            if (Respec.TryRefund(PerkState.Current, _node, out var reason)) Toast(reason);
            Refresh();
            Changed?.Invoke();
        }

        private static void Toast(string message)
        {
            var player = Player.m_localPlayer;
            // Without a local player there is no HUD to message, so the text is dropped.
            if (player != null) player.Message(MessageHud.MessageType.TopLeft, message);
        }

        // ------------------------------------------------------------------ //

        internal void Refresh()
        {
            // Empty state: the meta line doubles as the prompt, and both buttons are disabled so a
            // click can never act on a missing node.
            if (_node == null)
            {
                _title.text = "";
                _meta.text = "Pick a perk.";
                _flavour.text = _ranks.text = _gate.text = "";
                _buy.interactable = _refund.interactable = false;
                return;
            }

            var state = PerkState.Current;
            var tree = PerkDatabase.Tree(_node.TreeKey);
            // Owned ranks for this node, 0 when none; it drives the rank count, the rank
            // colouring, the take-button label and whether refund is allowed.
            var rank = state.GetRank(_node.Id);
            var visual = PerkTreeView.Visual(state, _node);

            _title.text = _node.Name;

            // --- Meta ---
            var meta = new StringBuilder();
            // Falls back to the raw tree key when the tree lookup returns null.
            meta.Append(tree != null ? tree.Name : _node.TreeKey);
            // For example, a tree named Bows, RequiresLevel 20, one rank held of MaxRank 3 reads
            // "Bows   lv 20+   1 / 3 ranks".
            meta.Append("   lv ").Append(_node.RequiresLevel).Append("+");
            meta.Append("   ").Append(rank).Append(" / ").Append(_node.MaxRank).Append(" ranks");
            // Prerequisites are looked up only in this node's own tree; ids that are not found are
            // skipped, and nothing is appended if none resolve or the tree itself is missing.
            if (_node.Requires.Count > 0 && tree != null)
            {
                var names = new System.Collections.Generic.List<string>();
                foreach (var id in _node.Requires)
                {
                    var required = tree.Node(id);
                    if (required != null) names.Add(required.Name);
                }
                if (names.Count > 0) meta.Append("   after ").Append(string.Join(", ", names.ToArray()));
            }
            _meta.text = meta.ToString();

            _flavour.text = string.IsNullOrEmpty(_node.Flavour) ? "" : "“" + _node.Flavour + "”";

            // --- Every rank, with the level it earns and the bonus it reads. ---
            var ranks = new StringBuilder();
            // Ranks are 1-based and rank r counts as owned when r <= rank; with rank 2 of 3, ranks
            // 1 and 2 are drawn in the owned colours and rank 3 in grey. MaxRank 0 leaves the list
            // empty.
            for (var r = 1; r <= _node.MaxRank; r++)
            {
                var owned = r <= rank;
                ranks.Append(owned ? "<color=#DE7430>" : "<color=#75858F>")
                     .Append(r).Append("</color>   ")
                     .Append(owned ? "<color=#D8E0E8>" : "<color=#75858F>")
                     .Append(_node.RankText(r))
                     .Append("</color>\n\n");
            }
            // Needed for the color tags above to render as colour instead of literal text.
            _ranks.supportRichText = true;
            _ranks.text = ranks.ToString();

            // --- Why it is and is not available ---
            var gate = new System.Collections.Generic.List<string>();

            // What the player already holds, said plainly — the green halo on the node is not enough on its own.
            if (visual == NodeVisualState.Held)
                gate.Add("<color=#E9B45F>Held. Bought above this level and still applying — "
                         + "gates are checked at purchase only.</color>");

            // A null blocker means no sibling in the fork has been taken yet; otherwise the
            // blocker's name says which one locks this node.
            if (_node.IsExclusive)
            {
                var blocker = PointMath.ExclusiveBlocker(state, tree, _node);
                gate.Add(blocker == null
                    ? "<color=#6FA9C4>An exclusive fork. Taking it locks the others until refunded.</color>"
                    : "<color=#A8413F>Locked: you committed to " + blocker.Name + ".</color>");
            }

            // Spoiler rule: say plainly that work remains, never what that work will do.
            if (!_node.IsImplemented)
                gate.Add("<color=#A8413F>Not yet implemented: " + _node.PendingNote + "</color>");
            else if (_node.IsPartial)
                gate.Add("<color=#E9B45F>Partly implemented. What is missing: " + _node.PendingNote + "</color>");
            else if (!string.IsNullOrEmpty(_node.ImplementedNote))
                gate.Add("<color=#8FA8B8>" + _node.ImplementedNote + "</color>");

            // One call decides both the take button and the refusal text; the refusal is
            // suppressed for held nodes, because the Held note already explains why buying is
            // unavailable.
            var canBuy = PointMath.CanBuy(state, _node, out var why);
            if (canBuy != PointMath.Gate.Ok && visual != NodeVisualState.Held) gate.Add("<color=#E2A3A1>" + why + "</color>");

            _gate.supportRichText = true;
            _gate.text = string.Join("\n", gate.ToArray());

            // --- Actions ---
            _buy.interactable = canBuy == PointMath.Gate.Ok;
            // Once any rank is owned, the button buys the next rank instead of the first one.
            _buyLabel.text = rank > 0 ? "NEXT RANK" : "TAKE PERK";
            _buyLabel.color = _buy.interactable ? Palette.Gold : Palette.InkDim;

            // A missing config entry counts as refunds not being free.
            var free = ModConfig.FreeRespec != null && ModConfig.FreeRespec.Value;
            // Refund needs at least one owned rank plus either free respec or a respec point; rank
            // 1 with 0 RP and free respec off leaves the button disabled.
            _refund.interactable = rank > 0 && (free || state.RespecPoints > 0);
            _refundLabel.text = free ? "REFUND" : "REFUND · 1 RP";
        }
    }
}
