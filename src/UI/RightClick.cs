/*
 * Reports right-button clicks on a UI object through a stored callback, ignoring other buttons and
 * null event data.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Seldenor.UI
{
    /// <summary>
    /// Buttons only raise onClick for the left button; this component reports
    /// right clicks on the element it is attached to.
    /// </summary>
    internal sealed class RightClick : MonoBehaviour, IPointerClickHandler
    {
        internal Action Clicked;

        public void OnPointerClick(PointerEventData eventData)
        {
            if (eventData == null || eventData.button != PointerEventData.InputButton.Right)
            {
                return;
            }

            Clicked?.Invoke();
        }

        /// <summary>
        /// Adds a new component on every call, so calling it twice on one object makes both
        /// callbacks fire on each right click.
        /// </summary>
        internal static RightClick On(GameObject host, Action action)
        {
            RightClick self = host.AddComponent<RightClick>();
            self.Clicked = action;
            return self;
        }
    }
}
