// Stand-in for UnityEngine.EventSystems: the UI base behaviour and the pointer-click handler contract.
namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Empty here, unlike Unity's UIBehaviour, which has virtual lifecycle methods.
    /// </summary>
    public abstract class UIBehaviour : MonoBehaviour
    {
    }

    public interface IEventSystemHandler
    {
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public class BaseEventData
    {
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton
        {
            Left,
            Right,
            Middle,
        }

        public PointerEventData.InputButton button { get; set; }
    }
}
