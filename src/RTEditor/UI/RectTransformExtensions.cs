using UnityEngine;

namespace Battlehub.RTEditor.UI
{
    public static class RectTransformExtensions
    {
        public static RectTransform RectTransform(this Component component)
        {
            return (RectTransform)component.transform;
        }

        /// <summary>
        /// Pins to the top-right corner of the parent: offset from the corner, at the given size.
        /// </summary>
        public static void TopRight(this RectTransform rectTransform, Vector2 offset, Vector2 size)
        {
            rectTransform.anchorMin = rectTransform.anchorMax = rectTransform.pivot = new Vector2(1, 1);
            rectTransform.anchoredPosition = offset;
            rectTransform.sizeDelta = size;
        }
    }
}
