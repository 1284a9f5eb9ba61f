/*
 * Drives the game's screen-level UI: score and coin readouts, the end-game/title panel, the
 * vehicle-select and new-vehicle screens, dialogs, pause, sharing and the ad-reward coin button.
 * Screen switches go through FadeOut, which fades a full-screen canvas group to opaque and back,
 * and runs the switch callback while the screen is covered. The title, vehicle and new-vehicle
 * views each set both vehicle cameras and ask GameManager to change the active camera controller.
 * The back button closes the first open panel in a fixed order. The isFadeOut flag ties
 * HideControls to ShowControls.
 */
using System.Collections;
using System.IO;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Util;

public class UIGame : MonoBehaviour
{
  //タイトル画面
  [SerializeField] GameObject FloatingTextPrefab;
  public RectTransform endGamePanel;
  public Button startButton;
  public Text startGameCountdown;
  public GameObject pauseButton;
  public string ScreenshotName = "screenshot.png";

  public Button cameraChangeButton;
  public GameObject controls;
  public CanvasGroup fadeScreen;
  public float ControlFadeOutDuration = 1.5f;
  public UICoin coin;
  public GameObject getMoreCoinButton;
  public RectTransform collectCoinButton;
  public Text collectCoinText;
  public RectTransform collectCoinPositionOnTitle;
  public RectTransform collectCoinPositionOnVehicles;

  public Text titleText;

  public Text lastScoreText;
  public Text bestScoreLabel;
  public Text bestScoreText;
  public Text scoreText;
  public Text extraScoreText;
  public Animator bestScoreAnim;
  public ContinueScreen continueScreen;
  public GameObject pausedScreen;
  public DailyRewardScreen dailyRewardScreen;

  //車選択画面
  public VehicleSelectUI vehicleSelectUI;

  //新しい車解禁
  public NewVehicleUI newVehicleUI;
  public ShopUI shop;
  public ItemShop itemShop;
  public SettingsUI settings;
  public GameObject creditUI;

  public ConfirmUI confirmDialog;

  public ConfirmUI alertDialog;

  //カメラ
  public Camera vehicleSelectCamera;

  public Camera newVehicleCamera;

  //車エフェクトエリア
  public GameObject selectVehicleButton;

  //評価テスト用
  public GameObject devScreen;
  public Text testCourseText;

  public ItemIcon[] itemIcons;
  /// <summary>
  /// Set by HideControls and cleared only by ShowControls, so the controls fade out at most once
  /// per ShowControls.
  /// </summary>
  private bool isFadeOut = false;

  void Awake()
  {
    // Sets the initial hidden state of overlays, buttons and the pause screen. The developer
    // screen is enabled only in debug builds.
    titleText.text = Locale.Get("title");

    // The label shows continueCost, which is the same amount the ad reward grants.
    collectCoinText.text = string.Format("+{0}", Constants.Instance.continueCost);

    continueScreen.Show(false);

    ShowPauseScreen(false);
    dailyRewardScreen.gameObject.SetActive(false);

    pauseButton.SetActive(false);

    collectCoinButton.gameObject.SetActive(false);

    devScreen.gameObject.SetActive(Debug.isDebugBuild);
    if (devScreen.activeSelf)
    {
      testCourseText.text = string.Empty;
    }
  }

  public void UpdateScore(int score)
  {
    UpdateScoreText(string.Format("{0:d}", score));
  }

  public void ShowExtraScore(int extra)
  {
    extraScoreText.text = string.Format("Bonus! +{0:d}", extra);
    // The bonus text is shown by playing the "ExtraBonus" state on its animator.
    extraScoreText.GetComponent<Animator>().Play("ExtraBonus");
  }

  public void UpdateScoreText(string text)
  {
    scoreText.text = text;
  }

  public void UpdateLastScore(int score)
  {
    lastScoreText.text = string.Format("{0:d}", score);
  }

  public void UpdateBestScore(int score, bool isNewBest = false)
  {
    bestScoreText.text = string.Format("{0:d}", score);
    bestScoreLabel.text = Locale.Get(isNewBest ? "new_best" : "best");
    bestScoreLabel.color = isNewBest ? Color.yellow : Color.white;
    // A new best gets a yellow label and an enabled animator. Otherwise the label is white and the
    // animator stops.
    bestScoreAnim.enabled = isNewBest;
  }

  public virtual void UpdateCountdownText(string text)
  {
    startGameCountdown.text = text;
  }

  //コインを表示
  public void UpdateCoin(int amount)
  {
    coin.Show(amount);
  }

  public void UpdateCoin(int amount, int delta)
  {
    coin.ShowWithChange(amount, delta);
  }

  //コインボタンの表示設定
  public void ShowCoinButton(bool visible = true, bool showGetMoreButton = true)
  {
    Debug.Log("ShowCoinButton() visible: " + visible + ", showGetMoreButton: " + showGetMoreButton);
    // The coin counter and the get-more button are toggled independently.
    coin.gameObject.SetActive(visible);
    getMoreCoinButton.SetActive(showGetMoreButton);
  }

  public void ShowCollectCoinButton(bool visible, bool onTitle = true)
  {
    Debug.Log("ShowCollectCoinButton() visible: " + visible + ", onTitle: " + onTitle);
    collectCoinButton.gameObject.SetActive(visible);
    // The position is copied from one of two anchor rectangles, one for the title layout and one
    // for the vehicle layout. It is applied even when the button is being hidden.
    collectCoinButton.anchoredPosition = onTitle ? collectCoinPositionOnTitle.anchoredPosition : collectCoinPositionOnVehicles.anchoredPosition;
  }

  //タイトルメニューを表示
  void ShowTitle()
  {
    // Turns off both vehicle cameras, shows the end-game panel and coins, shows the collect button
    // only when game data reports it ready, and then tells GameManager to get the game ready.
    vehicleSelectCamera.gameObject.SetActive(false);
    newVehicleCamera.gameObject.SetActive(false);
    ShowEndGameScreen();
    ShowCoinButton();
    ShowCollectCoinButton(GameDataManager.Instance.IsReadyToCollectCoins());
    GameManager.Instance.ReadyGame();
  }

  //エンドゲーム画面に関する表示処理
  public void ShowEndGameScreen(bool visible = true, bool isNewBest = false)
  {
    Debug.Log("ShowEndGameScreen() visible: " + visible);
    if (visible)
    {
      UpdateLastScore(GD.LastScore);
      UpdateBestScore(GD.BestScore, isNewBest);
      scoreText.text = string.Empty;
      extraScoreText.text = string.Empty;

      //バージョンアップ情報をチェック
      bool hasUpdates = !GameDataManager.Instance.HasAllPickableVehicles() && GameDataManager.Instance.CanPickByCoin();
      // The select-vehicle button animates only when some pickable vehicle is not yet owned and a
      // coin pick is possible.
      var anim = selectVehicleButton.GetComponent<Animator>();
      anim.enabled = hasUpdates;
    }

    else
    {
      // ゲームオーバー以外の画面に最新情報の表示は終始不要。
      this.ShowCollectCoinButton(false, true);
    }

    // The end panel and the in-game pause button and controls are shown mutually exclusively.
    endGamePanel.gameObject.SetActive(visible);
    pauseButton.SetActive(!visible);
    controls.SetActive(!visible);
  }

  //車選択画面へ移行
  public void ShowVehicle(int index)
  {
    vehicleSelectCamera.gameObject.SetActive(true);
    newVehicleCamera.gameObject.SetActive(false);
    GameManager.Instance.ChangeActiveCameraController();
    endGamePanel.gameObject.SetActive(false);
    this.ShowCoinButton(true, true);
    // Keeps the collect button's current visibility but moves it to the vehicle-screen position.
    // activeInHierarchy is false if it was hidden.
    this.ShowCollectCoinButton(this.collectCoinButton.gameObject.activeInHierarchy, false);

    vehicleSelectUI.Show(index);
  }

  public void ShowFloatingText(string text, Vector3 position)
  {
    // The text is taken from the pool at this UI's position, then moved to the given position by
    // InitPosition.
    var ft = PoolManager.Spawn(FloatingTextPrefab, transform.position, Quaternion.identity).GetComponent<FloatingText>();
    ft.InitPosition(position);
    ft.Show(text, Color.yellow);
  }

  //フェードアウト
  public void FadeOut(float duration = 0.5f)
  {
    // Fades to opaque over duration and then back over the same duration, so 0.5 takes 1 s in
    // total. A one-argument call resolves to this overload.
    fadeScreen.DOFade(1, duration).OnComplete(
      () => fadeScreen.DOFade(0, duration));
  }

  //フェードアウト+コールバック
  public void FadeOut(float duration, TweenCallback callback = null)
  {
    // The callback runs the moment the screen is fully covered, as the fade back begins, so the
    // screen change happens out of sight.
    fadeScreen.DOFade(1, duration).OnComplete(
      () =>
      {
        fadeScreen.DOFade(0, duration);
        if (callback != null) callback();
      });
  }

  public void GoTitleMenu()
  {
    GameManager.Instance.ui.FadeOut(0.5f, () => ShowTitle());
  }

  public void ShowNewVehicle(int picked)
  {
    endGamePanel.gameObject.SetActive(false);
    GameManager.Instance.ChangeActiveCameraController();
    SoundManager.Play2D(GameManager.Instance.newVehicleClip);

    newVehicleCamera.gameObject.SetActive(true);
    vehicleSelectCamera.gameObject.SetActive(false);

    ShowCoinButton(visible: false, showGetMoreButton: false);
    ShowCollectCoinButton(false);

    newVehicleUI.Show(picked);
  }

  //コンティニュー画面の表示
  public void ShowContinue()
  {
    controls.SetActive(false);
    continueScreen.CountDown();
  }

  //一時停止画面の表示設定
  public void ShowPauseScreen(bool visible = true)
  {
    pausedScreen.SetActive(visible);
  }

  //確認ダイアログの設定
  public void Confirm(string title, string message, System.Action onConfirm)
  {
    confirmDialog.SetTitle(title);
    confirmDialog.SetMessage(message);
    confirmDialog.Show(onConfirm);
  }

  public void Alert(string title, string message, System.Action onConfirm)
  {
    alertDialog.SetTitle(title);
    alertDialog.SetMessage(message);
    alertDialog.Show(onConfirm);
  }

  //ボタンイベント

  //戻るボタンが押された時の処理
  public void OnBackButtonClick()
  {
    // Closes only the first open item found in this order. The quit confirmation appears only when
    // nothing in the list is open.
    if (confirmDialog && confirmDialog.isActiveAndEnabled)
    {
      confirmDialog.Close();
    }
    else if (dailyRewardScreen.isActiveAndEnabled)
    {
      dailyRewardScreen.OnConfirm();
    }
    else if (shop.isActiveAndEnabled)
    {
      shop.Close();
    }
    else if (itemShop.isActiveAndEnabled)
    {
      itemShop.Close();
    }
    else if (settings.isActiveAndEnabled)
    {
      settings.Close();
    }
    else if (creditUI.activeSelf)
    {
      creditUI.SetActive(false);
    }
    else if (newVehicleUI.isActiveAndEnabled)
    {
      // タイトル画面に戻る
      newVehicleUI.OnConfirm();
    }
    else if (vehicleSelectUI.isActiveAndEnabled)
    {
      vehicleSelectUI.BackToMenu();
    }
    else if (alertDialog && alertDialog.isActiveAndEnabled)
    {
      alertDialog.OnConfirm();
    }
    else if (confirmDialog && confirmDialog.isActiveAndEnabled)
    {
      confirmDialog.Close();
    }
    else
    {
      Confirm(Locale.Get("confirm.title"), Locale.Get("confirm.quit"), () => Application.Quit());
    }
  }

  //ポーズボタンが押された時の処理
  public void OnPauseButtonClick()
  {
    GameManager.Instance.Pause();
  }

  //ポーズ画面で戻るボタンが押された時の処理
  public void OnResumeButtonClick()
  {
    ShowPauseScreen(false);
    GameManager.Instance.Resume();
  }

  //タイトルに戻るボタンを押された時の処理
  public void OnMenuButtonClick()
  {
    ShowPauseScreen(false);
    GameManager.Instance.Resume();
    // The pause screen is hidden and the game resumed before the game is ended with
    // GameOver(false).
    GameManager.Instance.GameOver(false);
  }

  //車選択に行くボタンが押された時の処理
  public void OnChangeButtonClick()
  {
    GameManager.Instance.ui.FadeOut(0.5f, () => ShowVehicle(GD.SelectedVehicle));
  }

  //ランキングボタンが押された時の処理
  public void OnRankingButtonClick()
  {
    GameServiceManager.ShowLeaderboardUI();
  }

  //レビューボタンが押された時の処理
  public void OnReviewButtonClick()
  {
    GameServiceManager.OpenAppMarket();
  }

  //共有ボタンが押された時の処理
  public void OnShareButtonClick()
  {
    // ローカルの場合に、Share される画像が更新されない問題が起こるので、先に既存のファイルを削除
    string path = Path.Combine(Application.persistentDataPath, ScreenshotName);
    if (File.Exists(path))
    {
      File.Delete(path);
    }
    // Hidden so it does not appear in the screenshot. delayedShare restores it.
    GameManager.Instance.ui.ShowCollectCoinButton(false);

    // The polled path combines persistentDataPath with this same file name.
    ScreenCapture.CaptureScreenshot(ScreenshotName);

    var constants = Constants.Instance;
    // Both store URLs are formatted into the localized share message.
    var text = Locale.Get("msg.share", constants.googlePlayStoreMarketURL, constants.appStoreMarketURL);

    StartCoroutine(delayedShare(path, text));
  }

  //ゲームオーバー時の広告再生
  public void OnCollectCoinByAdsButtonClick()
  {
    // Hidden right away so one press triggers a single rewarded video.
    ShowCollectCoinButton(false);

    GameManager.Instance.ShowRewardedVideo(() =>
    {
      var constants = Constants.Instance;
      var gameData = GameDataManager.Instance;
      // The reward is continueCost, the same value shown on the button label.
      gameData.AddCoin(constants.continueCost);

      // 広告視聴以外のコイン獲得方法と足並みを揃えるためにセーブ処理を追加
      gameData.CheckCollectExtraCoinTime();
      gameData.AutoSave();
      // Passing the new total with the delta makes UICoin count up from total minus continueCost.
      UpdateCoin(GD.Coin, constants.continueCost);

      GameManager.Instance.PlayCollectCoinsClip();

      // Logs an earn-virtual-currency event with the coin amount under the item name "show_ads".
      Firebase.Analytics.FirebaseAnalytics.LogEvent(
        Firebase.Analytics.FirebaseAnalytics.EventEarnVirtualCurrency,
        new Firebase.Analytics.Parameter(Firebase.Analytics.FirebaseAnalytics.ParameterItemName, "show_ads"),
        new Firebase.Analytics.Parameter(Firebase.Analytics.FirebaseAnalytics.ParameterVirtualCurrencyName, "coin"),
        new Firebase.Analytics.Parameter(Firebase.Analytics.FirebaseAnalytics.ParameterValue, constants.continueCost)
     );
    });
  }

  private IEnumerator delayedShare(string screenShotPath, string text)
  {
    // Polls every 0.05 s until the screenshot file exists, because the capture finishes after this
    // coroutine starts. The collect button stays hidden until then, so it is not in the picture.
    while (!File.Exists(screenShotPath))
    {
      yield return new WaitForSeconds(0.05f);
    }
    // Visibility comes back from game data rather than from the state before sharing.
    ShowCollectCoinButton(GameDataManager.Instance.IsReadyToCollectCoins());
    NativeShare.Share(text, screenShotPath, null, string.Empty, "image/png", true, string.Empty);
  }

  /// <summary>
  /// The index is zero-based. For example, index 0 of 5 courses shows "Course: 1/5".
  /// </summary>
  public void UpdateTestCourseText(int index)
  {
    //評価テスト用
    testCourseText.text = "Course: " + (index + 1) + "/" + CourseList.Instance.courses.Count;
  }

  public void ShowControls()
  {
    // Restores full opacity at once and re-arms HideControls.
    controls.GetComponent<CanvasGroup>().alpha = 1.0f;
    isFadeOut = false;
  }

  public void HideControls(bool hideFadeOut)
  {
    // Repeated calls do nothing until ShowControls clears the flag. The tween starts only if the
    // controls are still visible.
    if (isFadeOut) return;
    isFadeOut = true;

    var cg = controls.GetComponent<CanvasGroup>();
    if (cg.alpha > 0.0f)
    {
      cg.DOFade(0, ControlFadeOutDuration);
    }
  }

  // 現状、ゲーム開始後からは使われない
  public void ShowItemShop()
  {
    // Does nothing while a game is being played.
    if (GameManager.Instance.IsPlaying) return;
    itemShop.Show();
  }

  public void UpdateItems()
  {
    // アイテムのJSONデータが単なる任意の順序の配列なので、それぞれに最新データを当てていく。
    foreach (var icon in itemIcons)
    {
      // Each icon refreshes its own status.
      icon.UpdateStatus();
    }
  }
}
