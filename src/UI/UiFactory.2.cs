/*
 * Builds the Unity UI pieces that the perk-tree screen is made of: rect and point transforms, flat
 * fills, labels, buttons, connector bars and faded edge images, all on the UI layer under a given
 * parent. Most helpers start from Rect or Connector and then add one graphic, so a caller builds a
 * node by making a transform and then decorating it. The two fade sprites are built once and
 * shared by every edge through static fields. Clear empties a container before it is rebuilt, and
 * ContainsScreenPoint hit-tests a built element against its canvas camera.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Seldenor.UI
{
    internal static class UiFactory
    {
        /// <summary>
        /// Layer 5 is Unity's built-in UI layer, and every object made here goes on it.
        /// </summary>
        internal const int UiLayer = 5;

        /// <summary>
        /// This is null while Jotunn's GUI manager is not up, and labels made then get no font.
        /// </summary>
        internal static Font Font => Jotunn.Managers.GUIManager.Instance?.AveriaSerifBold;

        internal static RectTransform Rect(string name, Transform parent, Vector2 anchorMin,
            Vector2 anchorMax, Vector2 offsetMin, Vector2 offsetMax)
        {
            var go = new GameObject(name, typeof(RectTransform)) { layer = UiLayer };
            var rt = go.GetComponent<RectTransform>();
            // Passing false keeps the anchors and offsets set below relative to the parent instead
            // of preserving a world position.
            rt.SetParent(parent, false);
            rt.anchorMin = anchorMin;
            rt.anchorMax = anchorMax;
            rt.offsetMin = offsetMin;
            rt.offsetMax = offsetMax;
            return rt;
        }

        // A zero-size anchor point with an explicit size: positions by coordinate, not by anchors.
        internal static RectTransform Point(string name, Transform parent, Vector2 anchor,
            Vector2 size)
        {
            var go = new GameObject(name, typeof(RectTransform)) { layer = UiLayer };
            var rt = go.GetComponent<RectTransform>();
            rt.SetParent(parent, false);
            rt.anchorMin = anchor;
            rt.anchorMax = anchor;
            // With both anchors equal, sizeDelta is the real width and height, and a zero
            // anchoredPosition puts the rect's centre on the anchor point.
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = size;
            rt.anchoredPosition = Vector2.zero;
            return rt;
        }

        internal static Image Fill(RectTransform rt, Color colour)
        {
            var image = rt.gameObject.AddComponent<Image>();
            image.color = colour;
            // Fills are decoration, so they do not take raycasts that are meant for buttons.
            image.raycastTarget = false;
            return image;
        }

        internal static Text Label(string name, Transform parent, string content, int size,
            Color colour, TextAnchor align, Vector2 anchorMin, Vector2 anchorMax,
            Vector2 offsetMin, Vector2 offsetMax)
        {
            var rt = Rect(name, parent, anchorMin, anchorMax, offsetMin, offsetMax);
            var text = rt.gameObject.AddComponent<Text>();
            text.font = Font;
            text.fontSize = size;
            text.color = colour;
            text.alignment = align;
            text.text = content;
            text.raycastTarget = false;
            text.horizontalOverflow = HorizontalWrapMode.Wrap;
            text.verticalOverflow = VerticalWrapMode.Overflow;
            return text;
        }

        // Makes an existing graphic pressable: hover brightens, press dips.
        internal static Button Clickable(RectTransform rt, Color idle)
        {
            var image = rt.gameObject.GetComponent<Image>();
            // This reuses an Image already added by Fill, so the idle colour replaces that fill
            // instead of adding a second graphic.
            if (image == null) image = rt.gameObject.AddComponent<Image>();
            image.color = idle;
            image.raycastTarget = true;

            var button = rt.gameObject.AddComponent<Button>();
            button.targetGraphic = image;
            var colors = button.colors;
            // Button tints multiply the image colour. White leaves the idle colour as it is, 1.25
            // brightens it on hover, 0.85 darkens it on press, and a disabled button keeps 35%
            // opacity.
            colors.normalColor = Color.white;
            colors.highlightedColor = new Color(1.25f, 1.25f, 1.25f, 1f);
            colors.pressedColor = new Color(0.85f, 0.85f, 0.85f, 1f);
            colors.disabledColor = new Color(1f, 1f, 1f, 0.35f);
            colors.fadeDuration = 0.08f;
            button.colors = colors;
            return button;
        }

        // A thin bar between two points, parented like the node (so it shares the node's scale and
        // layout), angled and sized to run corner to corner.
        internal static RectTransform Connector(Transform parent, Vector2 from, Vector2 to,
            float thickness, Color colour)
        {
            var span = to - from;
            // Centre anchors make from and to offsets from the parent's centre.
            var rt = Rect("edge", parent, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f),
                Vector2.zero, Vector2.zero);
            // With the pivot at the left middle, the bar starts at from and its length runs toward
            // to. For example, from (0,0) to (30,40) gives a bar 50 long turned about 53.1
            // degrees.
            rt.pivot = new Vector2(0f, 0.5f);
            rt.sizeDelta = new Vector2(span.magnitude, thickness);
            rt.anchoredPosition = from;
            rt.localRotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(span.y, span.x) * Mathf.Rad2Deg);
            Fill(rt, colour);
            return rt;
        }

        // Edges washed to nothing before they reach the nodes. A gradient with
        // opaqueAtLeft fades out toward the right; the mirror image for the other end.
        // The colour and its fading live in the sprite, so the image itself stays white.
        internal static Image EdgeFade(RectTransform rt, Color colour, bool opaqueAtLeft)
        {
            var image = rt.gameObject.AddComponent<Image>();
            image.sprite = FadeSprite(colour, opaqueAtLeft);
            image.color = Color.white;
            image.type = Image.Type.Simple;
            image.raycastTarget = false;
            return image;
        }

        private static Sprite _fadeLeft;
        private static Sprite _fadeRight;

        private static Sprite FadeSprite(Color colour, bool opaqueAtLeft)
        {
            // The cache is keyed by direction only, so each direction's sprite keeps the colour of
            // the first request.
            var cached = opaqueAtLeft ? _fadeLeft : _fadeRight;
            if (cached != null) return cached;

            const int width = 64;
            var texture = new Texture2D(width, 1, TextureFormat.RGBA32, false);
            // Clamp stops bilinear filtering from blending the two ends of the strip into each
            // other.
            texture.wrapMode = TextureWrapMode.Clamp;
            texture.filterMode = FilterMode.Bilinear;
            for (var x = 0; x < width; x++)
            {
                var t = x / (width - 1f);
                // Over 64 pixels, t moves in steps of 1/63. At x = 32, t is about 0.508; with
                // opaqueAtLeft the alpha is 0.492 before squaring and about 0.242 after.
                var a = opaqueAtLeft ? 1f - t : t;
                a *= a; // linger on the node before letting go
                texture.SetPixel(x, 0, new Color(colour.r, colour.g, colour.b, a));
            }
            texture.Apply();

            var sprite = Sprite.Create(texture, new Rect(0f, 0f, width, 1f),
                new Vector2(0.5f, 0.5f), 100f);
            if (opaqueAtLeft) _fadeLeft = sprite; else _fadeRight = sprite;
            return sprite;
        }

        // An otherwise invisible click target along a line, for connectors that carry no art.
        internal static Button HitLine(Transform parent, Vector2 from, Vector2 to, float thickness)
        {
            var rt = Connector(parent, from, to, thickness, new Color(0f, 0f, 0f, 0f));
            var image = rt.GetComponent<Image>();
            // A fully transparent Image still catches raycasts once raycastTarget is on, and that
            // is what makes the line clickable.
            image.raycastTarget = true;

            var button = rt.gameObject.AddComponent<Button>();
            button.targetGraphic = image;
            button.transition = Selectable.Transition.None; // a bar, not something to light up
            return button;
        }

        // Hit-testing against the UI camera (null only for overlay canvases).
        internal static bool ContainsScreenPoint(RectTransform rt, Vector2 screen)
        {
            if (rt == null) return false;
            var canvas = rt.GetComponentInParent<Canvas>();
            // Overlay canvases need a null camera, while camera and world-space canvases use their
            // worldCamera. A rect with no canvas above it is also tested with null.
            var camera = canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay ? canvas.worldCamera : null;
            return RectTransformUtility.RectangleContainsScreenPoint(rt, screen, camera);
        }

        internal static void Clear(Transform parent)
        {
            if (parent == null) return;
            // Destroy takes effect at the end of the frame, so the children still exist and still
            // count in childCount until then.
            for (var i = parent.childCount - 1; i >= 0; i--)
                UnityEngine.Object.Destroy(parent.GetChild(i).gameObject);
        }
    }
}
