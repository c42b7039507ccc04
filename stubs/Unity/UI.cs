// Stand-in for UnityEngine.UI: graphics, text, buttons and scroll views as plain holders; a button raises onClick on a left click.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;

        public RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        public enum Type
        {
            Simple,
            Sliced,
            Tiled,
            Filled,
        }

        public Sprite sprite { get; set; }
        public Image.Type type { get; set; }
    }

    public class Text : MaskableGraphic
    {
        public string text { get; set; } = "";
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool supportRichText { get; set; } = true;
        public HorizontalWrapMode horizontalOverflow { get; set; }
        public VerticalWrapMode verticalOverflow { get; set; }
    }

    public struct ColorBlock
    {
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }
        public Color pressedColor { get; set; }
        public Color disabledColor { get; set; }
        public float fadeDuration { get; set; }
    }

    public class Selectable : UIBehaviour
    {
        public enum Transition
        {
            None,
            ColorTint,
            SpriteSwap,
            Animation,
        }

        /// <summary>
        /// Unity starts a Selectable with its default color block (white normal color, a 0.1 second
        /// fade); here colors starts all zero with no fade.
        /// </summary>
        public ColorBlock colors { get; set; }
        public Graphic targetGraphic { get; set; }
        public Selectable.Transition transition { get; set; } = Transition.ColorTint;
        public bool interactable { get; set; } = true;
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public Button.ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        // A left click on an active button that is on raises onClick.
        public void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && gameObject.activeInHierarchy && enabled && interactable)
            {
                onClick.Invoke();
            }
        }
    }

    public class RectMask2D : UIBehaviour
    {
    }

    public class ScrollRect : UIBehaviour
    {
        public enum MovementType
        {
            Unrestricted,
            Elastic,
            Clamped,
        }

        public RectTransform content { get; set; }
        public RectTransform viewport { get; set; }
        /// <summary>
        /// Unity's ScrollRect starts Elastic; this one starts Unrestricted.
        /// </summary>
        public ScrollRect.MovementType movementType { get; set; }
        public Vector2 velocity { get; set; }
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        public bool inertia { get; set; } = true;
        public float decelerationRate { get; set; } = 0.135f;
        /// <summary>
        /// A plain value here: setting it moves no content, unlike Unity.
        /// </summary>
        public float horizontalNormalizedPosition { get; set; }
        public float scrollSensitivity { get; set; } = 1f;
    }
}
