// Stand-in for UnityEngine's media and rendering types (audio, textures, sprites, materials, fonts, canvas, camera): plain holders.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        internal float[] _data;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            var clip = new AudioClip { samples = lengthSamples, channels = channels, frequency = frequency };
            clip.name = name;
            clip._data = new float[lengthSamples * channels];
            return clip;
        }

        public bool SetData(float[] data, int offsetSamples)
        {
            int start = offsetSamples * channels;
            for (int i = 0; i < data.Length && start + i < _data.Length; i++)
            {
                _data[start + i] = data[i];
            }
            return true;
        }
    }

    public sealed class AudioSource : Behaviour
    {
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
        {
            // No speaker here: the console hears it instead.
            System.Console.WriteLine("Sound " + clip.name + " (" + ((float)clip.samples / clip.frequency).ToString("0.##", System.Globalization.CultureInfo.InvariantCulture)
                + " s) at " + position + " volume " + volume.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture));
        }
    }

    public class Font : Object
    {
    }

    public class Material : Object
    {
        private readonly Dictionary<string, Color> _colors = new Dictionary<string, Color>();

        public Material(Material source)
        {
            if (source is not null)
            {
                name = source.name;
                foreach (KeyValuePair<string, Color> kv in source._colors)
                {
                    _colors[kv.Key] = kv.Value;
                }
            }
        }

        /// <summary>True for a colour property set on this material or the one it was copied from.</summary>
        public bool HasProperty(string name)
        {
            return _colors.ContainsKey(name);
        }

        public void SetColor(string name, Color value)
        {
            _colors[name] = value;
        }
    }

    public class Renderer : Component
    {
        public Material[] sharedMaterials { get; set; } = new Material[0];
    }

    public enum FilterMode
    {
        Point,
        Bilinear,
        Trilinear,
    }

    public enum TextureWrapMode
    {
        Repeat,
        Clamp,
    }

    public enum TextureFormat
    {
        RGBA32 = 4,
    }

    public class Texture : Object
    {
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }
    }

    public sealed class Texture2D : Texture
    {
        public int width { get; private set; }
        public int height { get; private set; }
        private readonly Color[] _pixels;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            _pixels = new Color[width * height];
        }

        public void SetPixel(int x, int y, Color color)
        {
            _pixels[y * width + x] = color;
        }

        public void SetPixels(Color[] colors)
        {
            colors.CopyTo(_pixels, 0);
        }

        public void Apply()
        {
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return new Sprite { texture = texture, rect = rect };
        }
    }

    public enum RenderMode
    {
        ScreenSpaceOverlay,
        ScreenSpaceCamera,
        WorldSpace,
    }

    public sealed class Camera : Behaviour
    {
    }

    public sealed class Canvas : Behaviour
    {
        public Camera worldCamera { get; set; }
        public RenderMode renderMode { get; set; }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public bool blocksRaycasts { get; set; } = true;
    }

    public static class RectTransformUtility
    {
        /// <summary>
        /// Whether the screen point (pixels from the lower left) falls in the rectangle as drawn on an overlay
        /// canvas: its anchors, offsets and pivot inside each parent's rectangle, up to a root filling the
        /// screen, with every level's scale and rotation. The camera is not used.
        /// </summary>
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            if (rect is null || !TryToLocal(rect, screenPoint, out Vector2 p))
            {
                return false;
            }
            Rect r = rect.rect;
            return p.x >= r.x && p.x <= r.x + r.width && p.y >= r.y && p.y <= r.y + r.height;
        }

        /// <summary>The screen point in the rectangle's own space (its pivot at 0), taken down from the root.</summary>
        private static bool TryToLocal(RectTransform rt, Vector2 screen, out Vector2 local)
        {
            local = Vector2.zero;
            Vector2 inParent;
            Vector2 pivotAt;
            if (rt.parent is RectTransform parent)
            {
                if (!TryToLocal(parent, screen, out inParent))
                {
                    return false;
                }
                // The pivot sits at its point between the anchors in the parent's rectangle, moved by anchoredPosition.
                Rect pr = parent.rect;
                Vector2 anchor = rt.anchorMin + Vector2.Scale(rt.anchorMax - rt.anchorMin, rt.pivot);
                pivotAt = new Vector2(pr.x + pr.width * anchor.x, pr.y + pr.height * anchor.y) + rt.anchoredPosition;
            }
            else
            {
                // A root fills the screen.
                inParent = screen;
                pivotAt = Vector2.Scale(rt.pivot, new Vector2(Screen.width, Screen.height));
            }
            Vector3 d = Quaternion.Inverse(rt.localRotation) * (Vector3)(inParent - pivotAt);
            Vector3 scale = rt.localScale;
            if (Mathf.Abs(scale.x) < 1e-6f || Mathf.Abs(scale.y) < 1e-6f)
            {
                return false;
            }
            local = new Vector2(d.x / scale.x, d.y / scale.y);
            return true;
        }
    }

    public enum FontStyle
    {
        Normal,
        Bold,
        Italic,
        BoldAndItalic,
    }

    public enum TextAnchor
    {
        UpperLeft,
        UpperCenter,
        UpperRight,
        MiddleLeft,
        MiddleCenter,
        MiddleRight,
        LowerLeft,
        LowerCenter,
        LowerRight,
    }

    public enum HorizontalWrapMode
    {
        Wrap,
        Overflow,
    }

    public enum VerticalWrapMode
    {
        Truncate,
        Overflow,
    }
}
