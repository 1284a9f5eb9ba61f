using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A dialog with a title and a message; confirming hides it and runs the given action.
/// </summary>
public class ConfirmUI : MonoBehaviour
{
    public Text titleText;
    public Text messageText;

    System.Action onConfirm;

    public void SetTitle(string title)
    {
        titleText.text = title;
    }

    public void SetMessage(string message)
    {
        messageText.text = message;
    }

    public void Show(System.Action onConfirm)
    {
        this.onConfirm = onConfirm;
        gameObject.SetActive(true);
    }

    public void OnConfirm()
    {
        // Cleared before the call, so the action may open this dialog again.
        var action = onConfirm;
        Close();
        if (action != null) action();
    }

    public void Close()
    {
        onConfirm = null;
        gameObject.SetActive(false);
    }
}
