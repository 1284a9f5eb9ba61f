using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows whether one item is held, and the magnet's minutes left.
/// </summary>
public class ItemIcon : MonoBehaviour
{
    public ItemDataType item;
    public Text statusText;

    public void UpdateStatus()
    {
        string label = Locale.Get("item." + item);
        if (!GameDataManager.Instance.HaveItem(item))
            statusText.text = Locale.Get("icon.none", label);
        else if (item == ItemDataType.magnet)
            statusText.text = Locale.Get("icon.magnet", label, Mathf.CeilToInt((float)GD.MagnetLeftSeconds / 60f));
        else
            statusText.text = Locale.Get("icon.held", label);
    }
}
