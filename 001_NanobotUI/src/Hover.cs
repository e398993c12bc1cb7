using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Nanobot.UI
{
    // Reports when the pointer enters or leaves a card.
    public sealed class Hover : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        /// <summary>
        /// Single delegates, so assigning replaces any earlier handler.
        /// </summary>
        public Action Entered;
        public Action Exited;

        /// <summary>
        /// An unassigned callback is skipped without error.
        /// </summary>
        public void OnPointerEnter(PointerEventData eventData) => Entered?.Invoke();
        public void OnPointerExit(PointerEventData eventData) => Exited?.Invoke();
    }
}
