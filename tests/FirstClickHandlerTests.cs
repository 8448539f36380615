using System.Reflection;
using Battlehub.RTEditor;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class FirstClickHandlerTests
{
    [Fact]
    public void FirstClickPinsTheButtonAndLaterClicksReachOnlyItsOtherListeners()
    {
        GameObject canvas = new GameObject("Canvas", typeof(RectTransform));
        Image background = new GameObject("Background", typeof(RectTransform), typeof(Image)).GetComponent<Image>();
        Button button = new GameObject("Button", typeof(RectTransform), typeof(Button)).GetComponent<Button>();
        FirstClickHandler handler = canvas.AddComponent<FirstClickHandler>();
        typeof(FirstClickHandler).GetField("m_button", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(handler, button);
        typeof(FirstClickHandler).GetField("m_background", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(handler, background);
        int clicks = 0;
        button.onClick.AddListener(handler.OnFirstClick);
        button.onClick.AddListener(() => clicks++);

        button.onClick.Invoke();
        Application.EndFrame();
        RectTransform rect = (RectTransform)button.transform;
        Assert.Equal((new Vector2(1, 1), new Vector2(-10, -10), new Vector2(64, 64)), (rect.anchorMin, rect.anchoredPosition, rect.sizeDelta));
        Assert.Null(background.gameObject.GetComponent<Image>());
        rect.sizeDelta = new Vector2(1, 1);
        button.onClick.Invoke();
        Application.Quit();

        Assert.Equal(new Vector2(1, 1), rect.sizeDelta);
        Assert.Equal(2, clicks);
    }
}
