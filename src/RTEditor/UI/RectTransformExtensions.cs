/*
 * Extension helpers for UI layout: read a component's transform as a RectTransform, and pin one to
 * its parent's top-right corner.
 */
using UnityEngine;

namespace Battlehub.RTEditor.UI
{
    public static class RectTransformExtensions
    {
        /// <summary>
        /// Throws InvalidCastException when the transform is a plain Transform.
        /// </summary>
        public static RectTransform RectTransform(this Component component) => (RectTransform)component.transform;

        public static void TopRight(this RectTransform rectTransform, Vector2 offset, Vector2 size)
        {
            rectTransform.anchorMin = rectTransform.anchorMax = rectTransform.pivot = new Vector2(1, 1);
            rectTransform.anchoredPosition = offset;
            rectTransform.sizeDelta = size;
        }
    }
}
