/*
 * Lists the shop items as localized lines. Buy passes the product id to Platform.Billing and, once
 * payment succeeds, records the purchase, saves and redraws the coin count.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The coin shop: coin packs and ad removal, bought through the app store.
/// </summary>
public class ShopUI : MonoBehaviour
{
    public Text listText;

    public void Show()
    {
        var sb = new StringBuilder();
        foreach (var item in Constants.Instance.shopItems)
        {
            // The coin amount is cast to int for display.
            sb.AppendLine(item.removeAds ? Locale.Get("shop.remove_ads", item.id) : Locale.Get("shop.coins", item.id, (int)item.coins));
        }
        // TrimEnd removes the newline that AppendLine leaves after the last item.
        listText.text = sb.ToString().TrimEnd();
        gameObject.SetActive(true);
    }

    public void Buy(string productId)
    {
        Platform.Billing.Purchase(productId, (id, paid) =>
        {
            var ui = GameManager.Instance.ui;
            if (!paid)
            {
                ui.Alert(Locale.Get("alert.title"), Locale.Get("shop.failed"), null);
                return;
            }
            var data = GameDataManager.Instance;
            // A null result ends here, with no save and no coin update.
            if (data.OnPurchaseComplete(id) == null) return;
            data.AutoSave(true);
            ui.UpdateCoin(GD.Coin);
        });
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }
}
