/*
 * Small helpers that create Unity UI objects on the UI layer and set them up. Rect and Point make
 * positioned RectTransforms. Fill, Label, Clickable and EdgeFade add components to them. Connector
 * and HitLine lay rotated thin rectangles between two points. Clear and ContainsScreenPoint help
 * with teardown and pointer tests. Most helpers build on Rect, Point or Fill, so a change to those
 * three affects every element built here.
 */
using System;
using Jotunn.Managers;
using UnityEngine;
using UnityEngine.UI;

namespace Seldenor.UI
{
    /// <summary>
    /// Small helpers for building UI with plain Unity primitives.
    ///
    /// Every element is placed on the UI layer, and the font is Valheim's own,
    /// borrowed from GUIManager, so nothing ships a font file.
    /// </summary>
    internal static class UiFactory
    {
        /// <summary>
        /// Layer 5 is Unity's built-in UI layer.
        /// </summary>
        internal const int UiLayer = 5;

        internal static Font Font
        {
            get
            {
                // Returns null until Jotunn's GUIManager exists. A Label made before then has no
                // font.
                return GUIManager.Instance == null ? null : GUIManager.Instance.AveriaSerifBold;
            }
        }

        /// <summary>A stretch-anchored rectangle, inset from each edge by the given offsets.</summary>
        internal static RectTransform Rect(string name, Transform parent,
            Vector2 anchorMin, Vector2 anchorMax, Vector2 offsetMin, Vector2 offsetMax)
        {
            GameObject go = new GameObject(name, typeof(RectTransform));
            go.layer = UiLayer;
            RectTransform rt = go.GetComponent<RectTransform>();
            // Passing false keeps the local values instead of preserving the world position, so
            // the anchors and offsets below apply in the parent's space.
            rt.SetParent(parent, false);
            rt.anchorMin = anchorMin;
            rt.anchorMax = anchorMax;
            rt.offsetMin = offsetMin;
            rt.offsetMax = offsetMax;
            return rt;
        }

        /// <summary>A fixed-size rectangle anchored at a single point.</summary>
        internal static RectTransform Point(string name, Transform parent, Vector2 anchor, Vector2 size)
        {
            GameObject go = new GameObject(name, typeof(RectTransform));
            go.layer = UiLayer;
            RectTransform rt = go.GetComponent<RectTransform>();
            rt.SetParent(parent, false);
            rt.anchorMin = anchor;
            rt.anchorMax = anchor;
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = size;
            rt.anchoredPosition = Vector2.zero;
            return rt;
        }

        internal static Image Fill(RectTransform rt, Color colour)
        {
            Image image = rt.gameObject.AddComponent<Image>();
            image.color = colour;
            // A plain fill does not catch the pointer, so it never blocks clicks on elements
            // beneath it. Clickable turns raycasting back on.
            image.raycastTarget = false;
            return image;
        }

        internal static Text Label(string name, Transform parent, string content, int size, Color colour,
            TextAnchor align, Vector2 anchorMin, Vector2 anchorMax, Vector2 offsetMin, Vector2 offsetMax)
        {
            RectTransform rt = Rect(name, parent, anchorMin, anchorMax, offsetMin, offsetMax);
            Text text = rt.gameObject.AddComponent<Text>();
            text.font = Font;
            text.fontSize = size;
            text.color = colour;
            text.alignment = align;
            text.text = content;
            text.raycastTarget = false;
            // Text wraps horizontally and may overflow vertically, so long text grows downward
            // rather than being cut off. Callers override this where needed.
            text.horizontalOverflow = HorizontalWrapMode.Wrap;
            text.verticalOverflow = VerticalWrapMode.Overflow;
            return text;
        }

        /// <summary>Turns a rectangle into a button and returns the wired-up component.</summary>
        internal static Button Clickable(RectTransform rt, Color idle)
        {
            Image image = rt.gameObject.GetComponent<Image>();
            // An Image already added by Fill is reused rather than stacking a second graphic.
            if (image == null)
            {
                image = rt.gameObject.AddComponent<Image>();
            }

            image.color = idle;
            image.raycastTarget = true;

            Button button = rt.gameObject.AddComponent<Button>();
            button.targetGraphic = image;

            // Colour-tint press feedback rather than a sprite swap, so the
            // palette stays the only source of hue. The existing fill is reused
            // as the button's target graphic rather than adding another.
            ColorBlock colours = button.colors;
            // Colour tint multiplies the graphic's colour, so white leaves the idle colour
            // unchanged. A fully transparent idle colour stays invisible in every state.
            colours.normalColor = Color.white;
            colours.highlightedColor = new Color(1.25f, 1.25f, 1.25f, 1f);
            colours.pressedColor = new Color(0.85f, 0.85f, 0.85f, 1f);
            colours.disabledColor = new Color(1f, 1f, 1f, 0.35f);
            colours.fadeDuration = 0.08f;
            button.colors = colours;

            return button;
        }

        /// <summary>
        /// A thin rectangle joining two points, used for the lines between
        /// nodes in the tree. A rotated Image is the cheapest way to get a
        /// straight connector without a texture or a mesh.
        /// </summary>
        internal static RectTransform Connector(Transform parent, Vector2 from, Vector2 to, float thickness, Color colour)
        {
            Vector2 delta = to - from;
            // Anchored at the parent's centre, so from and to are measured from that centre.
            RectTransform edge = Point("edge", parent, new Vector2(0.5f, 0.5f), Vector2.zero);
            // The pivot is moved to the middle of the left end, so the rectangle starts at from
            // and grows toward to once it is rotated.
            edge.pivot = new Vector2(0f, 0.5f);
            // The length is the distance between the points. For example, from (0,0) to (30,40)
            // gives a length of 50 and a rotation of atan2(40,30), about 53.13°.
            edge.sizeDelta = new Vector2(delta.magnitude, thickness);
            edge.anchoredPosition = from;
            edge.localRotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(delta.y, delta.x) * Mathf.Rad2Deg);
            Fill(edge, colour);
            return edge;
        }

        /// <summary>
        /// Fades a line out along its length rather than ending in a sharp cut.
        ///
        /// The fade comes from the sprite's alpha: a 64x1 strip drawn as a
        /// Simple sprite, stretched to the rectangle.
        /// </summary>
        internal static Image EdgeFade(RectTransform rt, Color colour, bool opaqueAtLeft)
        {
            Image image = rt.gameObject.AddComponent<Image>();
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
            // One sprite is built per direction on the first call, then reused by every later call
            // in that direction.
            Sprite cached = opaqueAtLeft ? _fadeLeft : _fadeRight;
            if (cached != null) return cached;

            Texture2D texture = new Texture2D(64, 1, TextureFormat.RGBA32, false);
            // Clamp stops bilinear sampling at one end of the strip from blending in the opposite
            // end.
            texture.wrapMode = TextureWrapMode.Clamp;
            texture.filterMode = FilterMode.Bilinear;

            Color[] pixels = new Color[64];
            for (int i = 0; i < 64; i++)
            {
                // t runs from 0 to 1 across the 64 pixels. With opaqueAtLeft, pixel 32 has t ≈
                // 0.508, so 1 − t ≈ 0.492 and the squared alpha is about 0.242.
                float t = i / 63f;
                float alpha = opaqueAtLeft ? 1f - t : t;

                // Squared, so the fade falls off quickly near the faint end.
                alpha *= alpha;

                pixels[i] = new Color(colour.r, colour.g, colour.b, alpha);
            }

            texture.SetPixels(pixels);
            texture.Apply();

            // The sprite covers the whole 64×1 texture with a centred pivot, at 100 pixels per
            // unit. Because the Image is Simple, it is stretched to fit its rectangle.
            Sprite sprite = Sprite.Create(texture, new Rect(0f, 0f, 64f, 1f), new Vector2(0.5f, 0.5f), 100f);
            if (opaqueAtLeft) _fadeLeft = sprite;
            else _fadeRight = sprite;
            return sprite;
        }

        /// <summary>
        /// An invisible hit target laid along a connector, so a line that is
        /// too thin to click still has a target of the given thickness.
        /// </summary>
        internal static Button HitLine(Transform parent, Vector2 from, Vector2 to, float thickness)
        {
            // The line is fully transparent but has raycasting enabled, so it catches the pointer
            // without being seen.
            Component edge = Connector(parent, from, to, thickness, new Color(0f, 0f, 0f, 0f));
            Image image = edge.GetComponent<Image>();
            image.raycastTarget = true;

            Button button = edge.gameObject.AddComponent<Button>();
            button.targetGraphic = image;
            // No transition, so hovering or pressing never tints the invisible line.
            button.transition = Selectable.Transition.None;
            return button;
        }

        /// <summary>
        /// Hit-tests a rectangle against a pointer position, using the camera
        /// the canvas renders through - none for a screen-space overlay canvas.
        /// </summary>
        internal static bool ContainsScreenPoint(RectTransform rt, Vector2 screen)
        {
            if (rt == null) return false;
            Canvas canvas = rt.GetComponentInParent<Canvas>();
            // RectangleContainsScreenPoint needs a null camera for a screen-space overlay canvas.
            // Other render modes use the canvas's world camera. If no canvas is found, null is
            // used as well.
            Camera camera = canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay
                ? canvas.worldCamera
                : null;
            return RectTransformUtility.RectangleContainsScreenPoint(rt, screen, camera);
        }

        /// <summary>Destroys every child of a container, leaving the container itself.</summary>
        internal static void Clear(Transform parent)
        {
            if (parent == null) return;
            // Children are walked from the last to the first. Object.Destroy takes effect at the
            // end of the frame, so the children still count as children until then.
            for (int i = parent.childCount - 1; i >= 0; i--)
            {
                UnityEngine.Object.Destroy(parent.GetChild(i).gameObject);
            }
        }
    }
}
