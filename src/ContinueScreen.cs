/*
 * Runs the continue offer after a crash. CountDown sets up the buttons and starts a coroutine that
 * ticks once a second and calls Skip when time runs out. Coin, video and Skip all go through
 * Decide, which lets only the first one through, stops the countdown and hides the screen. So the
 * game is continued or ended once per countdown.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Counts down after a crash, offering a continue for coins or by a rewarded video.
/// </summary>
public class ContinueScreen : MonoBehaviour
{
    public Text countdownText;
    public Text costText;
    public Button coinButton;
    public Button videoButton;
    /// <summary>
    /// Seconds of the countdown, shown one by one.
    /// </summary>
    public int seconds = 5;

    /// <summary>
    /// The running countdown, or null once it is stopped or finished.
    /// </summary>
    Coroutine countdown;
    // True once this countdown has had its outcome (continue or end).
    bool decided = true;

    void Awake()
    {
        // The listeners are added once, at Awake, so the buttons must already be assigned by then.
        coinButton.onClick.AddListener(ContinueByCoin);
        videoButton.onClick.AddListener(ContinueByVideo);
    }

    public void Show(bool visible)
    {
        gameObject.SetActive(visible);
    }

    public void CountDown()
    {
        int cost = Constants.Instance.continueCost;
        costText.text = Locale.Get("continue.cost", cost);
        // The coin button can be pressed only if GD.HaveCoin passes for the cost.
        coinButton.interactable = GD.HaveCoin(cost);
        videoButton.interactable = GameManager.Instance.IsReadyRewardedVideo();
        // Opens this countdown to a single decision.
        decided = false;
        Show(true);
        countdown = StartCoroutine(CoCountDown());
    }

    IEnumerator CoCountDown()
    {
        // With seconds = 5 it shows 5, 4, 3, 2, 1, one second each, and runs out after 5 seconds.
        for (int i = seconds; i > 0; i--)
        {
            countdownText.text = i.ToString();
            yield return new WaitForSeconds(1f);
        }
        // Cleared before Skip, so Decide does not try to stop this coroutine while it is still
        // running.
        countdown = null;
        Skip();
    }

    public void Skip()
    {
        if (Decide()) GameManager.Instance.EndGame(true);
    }

    void ContinueByCoin()
    {
        int cost = Constants.Instance.continueCost;
        // Coins are checked again at click time. A second click after a decision does nothing.
        if (!GD.HaveCoin(cost) || !Decide()) return;
        GameDataManager.Instance.AddCoin(-cost);
        GameDataManager.Instance.AutoSave(true);
        // The UI is given the new total and the change of -cost.
        GameManager.Instance.ui.UpdateCoin(GD.Coin, -cost);
        GameManager.Instance.ContinueGame();
    }

    void ContinueByVideo()
    {
        // The clock stops while the video plays; Skip stays open if it is not watched.
        StopCountDown();
        // Both buttons are disabled, so no second continue can be tried while the video plays.
        coinButton.interactable = videoButton.interactable = false;
        GameManager.Instance.ShowRewardedVideo(() =>
        {
            // If the video callback comes after another decision, Decide refuses it.
            if (Decide()) GameManager.Instance.ContinueGame();
        });
    }

    bool Decide()
    {
        // Starts true, so Skip called before any CountDown does nothing.
        if (decided) return false;
        decided = true;
        StopCountDown();
        Show(false);
        return true;
    }

    void StopCountDown()
    {
        if (countdown != null) StopCoroutine(countdown);
        countdown = null;
    }
}
