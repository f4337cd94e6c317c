using UnityEngine;

/// <summary>
/// The collapsed chat bar: shows the newest live line of the global room while the chat window is
/// closed, and opens the window on request.
/// </summary>
public class PanelChatMinimized : MonoBehaviour
{
    public UILabel FromLabel;
    public UILabel MessageLabel;

    public void OnMessageReceived(string roomName, string fromNick, string message, string uberId)
    {
        FromLabel.text = fromNick;
        MessageLabel.text = ProfanityFilter.FilterText(message);
    }

    /// <summary>
    /// The bar sits under the chat window, so its OnMaximize handler is reached upwards, as a
    /// button of the bar would call it.
    /// </summary>
    public void Maximize()
    {
        SendMessageUpwards("OnMaximize", gameObject);
    }
}
