using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the day's reward, coins or a secret vehicle.
/// </summary>
public class DailyRewardScreen : MonoBehaviour
{
    public Text dayText;
    public Text rewardText;

    System.Action onConfirm;

    public void Show(DailyRewardResult result, bool hasAllDailyRewardVehicles, System.Action onConfirm)
    {
        this.onConfirm = onConfirm;
        dayText.text = Locale.Get("daily.day", result.day);
        if (result.rewardVehicle > 0)
        {
            rewardText.text = Locale.Get("vehicle.new", Constants.Instance.vehicles[result.rewardVehicle].GetFullName());
        }
        else
        {
            // Coins on a vehicle day mean every secret vehicle is owned already.
            bool vehicleDay = Constants.Instance.dailyRewards[result.day - 1].rewardVehicles.Length > 0;
            rewardText.text = Locale.Get(hasAllDailyRewardVehicles && vehicleDay ? "daily.all_owned" : "daily.coins", (int)result.rewardCoin);
        }
        gameObject.SetActive(true);
    }

    public void OnConfirm()
    {
        var action = onConfirm;
        onConfirm = null;
        gameObject.SetActive(false);
        if (action != null) action();
    }
}
