using System;
using UnityEngine;

namespace Battlehub.UIControls
{
    public class Splash : MonoBehaviour
    {
        public string Text { get; private set; }

        /// <summary>
        /// Shows the text and calls onShown; with close the splash then goes, else it stays until
        /// Hide.
        /// </summary>
        public void Show(Action onShown, string text, bool close)
        {
            Text = text;
            onShown?.Invoke();
            if (close)
            {
                Hide();
            }
        }

        public void Hide() => Destroy(gameObject);
    }
}
