/*
 * On first click, destroys the background image and repositions the button with the TopRight
 * extension using (-10,-10) and (64,64). It then destroys this component so the handler runs only
 * once.
 */
using Battlehub.RTEditor.UI;
using Battlehub.UIControls;
using UnityEngine;
using UnityEngine.UI;

namespace Battlehub.RTEditor
{
    public class FirstClickHandler : MonoBehaviour
    {
        [SerializeField]
        private Button m_button = null;
        [SerializeField]
        private Image m_background = null;


        public void OnFirstClick()
        {
            Destroy(m_background);
            m_button.RectTransform().TopRight(new Vector2(-10, -10), new Vector2(64, 64));
            Destroy(this);
        }
    }
}
