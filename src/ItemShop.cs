/*
 * Lists the usable items with their coin costs and sells them. Show opens the panel and refreshes
 * the list. Buy finds an item by id, lets GameDataManager.BuyItem decide, then updates the coin
 * and item UI and the list, or shows an alert.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Sells the items in use (shield, wing, magnet) for coins.
/// </summary>
public class ItemShop : MonoBehaviour
{
    public Text listText;

    public void Show()
    {
        gameObject.SetActive(true);
        Refresh();
    }

    void Refresh()
    {
        var data = GameDataManager.Instance;
        var sb = new StringBuilder();
        foreach (var item in Constants.Instance.items)
        {
            // Items not in use are left out of the list.
            if (!item.isUse) continue;
            // Items already held use a different line text.
            string line = data.HaveItem(item.id) ? "item.line_held" : "item.line";
            sb.AppendLine(Locale.Get(line, Locale.Get("item." + item.id), (int)item.costCoins));
        }
        // The player's coin total closes the list.
        sb.Append(Locale.Get("item.coins", GD.Coin));
        listText.text = sb.ToString();
    }

    public void Buy(string itemId)
    {
        // Matches the id's string form, for example "magnet". Find returns null when nothing
        // matches.
        var item = Constants.Instance.items.Find(i => i.id.ToString() == itemId);
        var ui = GameManager.Instance.ui;
        if (GameDataManager.Instance.BuyItem(item))
        {
            // The coin UI shows the new total and a change of minus the cost.
            ui.UpdateCoin(GD.Coin, -(int)item.costCoins);
            ui.UpdateItems();
            Refresh();
        }
        else
        {
            // An alert with no follow-up action.
            ui.Alert(Locale.Get("alert.title"), Locale.Get("item.short"), null);
        }
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }
}
