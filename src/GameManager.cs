/*
 * Runs one single-player session of the driving game: it spawns the chosen car, runs the start
 * countdown, tracks score and coins, and reacts to checkpoints, falls, obstacles, clears and game
 * over. ReadyGame must run before StartGame, because every other method works on the car stored
 * under key 0 of _players. StartGame's countdown sets IsPlaying. GameOver or Congratulate clears
 * it, and their fade callbacks call ReadyGame(true) again to prepare the next run. Around this
 * loop it also picks between two ad backends, offers continues, grants daily rewards, schedules a
 * reminder notification, steps through test courses and recolours the course when the run moves
 * into a new tile set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Outrun;
using AppAdvisory.Ads;
using CodeStage.AntiCheat.ObscuredTypes;
using DG.Tweening;
using Firebase.Analytics;
using UnityEngine;
using MoreMountains.HighroadEngine;
using MoreMountains.Tools;
using UnityEngine.Events;
using UnityEngine.Networking;
using Util;

public class GameManager : MonoBehaviour
{
    [Header("Start positions")]
    [Information("Add Gameobjects to the <b>Startpoints</b> (set the size first), then position the objects " +
                 "using either the inspector or by moving the handles directly in scene view. " +
                 "The order of the array will be the order the car positions.\n", InformationAttribute.InformationType.Info, false)]

    public Vector3 StartPosition;
    
    /// <summary>
    /// Yaw in degrees. InitPlayerVehicle uses it as the Y Euler angle of each spawned car.
    /// </summary>
    [Range(0, 359)]
    public int StartAngleDegree;

    [Header("Playing options")]
    public int StartGameCountDownTime = 3;

    // collisions
    [Information("If set to true, cars won't collide themselves. Please note that this value is overrided in network mode by the NetworkRaceManager class.\n",
                InformationAttribute.InformationType.Info,
                false)]
    public bool NoCollisions = true;

    /// <summary>
    /// Copied onto the spawned car by every ReadyGame call, so changes take effect at the next
    /// spawn.
    /// </summary>
    public bool AutoForward = true;
    
    // camera
    [Header("Camera")]
    [Information("If checked, provide below the list of cameras (of type CameraController) the player can switch between.\n", InformationAttribute.InformationType.Info, false)]
    public bool DynamicCameras;
    public CameraController[] CameraControllers;

    [Header("UI")]
    public UIGame ui;
    public bool IsTestMode;

    [Header("BGMs")]
    public AudioSource bgmSource;
    public AudioClip[] bgmClips;

    [Header("Sounds")]
    public AudioClip fallingClip;
    public AudioClip collectCoinClip;
    public AudioClip collectCoinsClip;
    public AudioClip clearedClip;
    public AudioClip startBeepClip;
    public AudioClip newVehicleClip;
    public AudioClip shieldClip;
    public AudioClip wingClip;
    public AudioClip levelUpClip;
    public AudioClip extraBonusClip;

    [Header("Fx")] 
    public GameObject DestroyFX;
    public GameObject CollectCoinFX;
    public GameObject ShieldFX;


    /// <summary>
    /// Set true as soon as the countdown starts, before controls are enabled. GameOver,
    /// Congratulate and _EndGame set it false. GameOver and Congratulate return early when it is
    /// already false, so a second call in the same run does nothing.
    /// </summary>
    public bool IsPlaying
    {
        get; private set;
    }
    /// <summary>
    /// Adds scaled Time.deltaTime, so time spent paused with timeScale 0 adds nothing. It is reset
    /// to zero at "GO !".
    /// </summary>
    protected float _currentGameTime;
    protected int _currentCamera; 
    protected CameraController[] _cameraControllersAvailable;    
    // a dictionary storing player numbers and their associated gameobjects/controllers
    public Dictionary<int, MyCarController> _players;
    protected bool paused;

    /// <summary>
    /// Assigned in Awake, so it is null before any GameManager has awoken, and the last instance to
    /// wake replaces earlier ones.
    /// </summary>
    protected static GameManager _instance;

    public static GameManager Instance
    {
        get { return _instance; }
    }

    private void Awake()
    {
        _instance = this;
        Application.targetFrameRate = 60;
        
        // When AppLovin is enabled, the SDK is initialised and a rewarded interstitial is
        // requested at startup, so one may be ready by the first game over.
        if (Constants.Instance.enableAppLovin)
        {
            AppLovin.InitializeSdk();
            AppLovin.LoadRewardedInterstitial();
            AppLovin.SetUnityAdListener("GameManager");
        }
    }

    public void UpdateSoundManager()
    {
        // Missing preferences default to 1, so sound and music start out on.
        SoundManager.Instance.SfxOn = PlayerPrefs.GetInt(PrefsKeys.sfxOn, 1) > 0;
        SoundManager.Instance.MusicOn = PlayerPrefs.GetInt(PrefsKeys.musicOn, 1) > 0;
        if (SoundManager.Instance.MusicOn)
        {
            if (bgmClips.Length > 0)
            {
                // The integer overload of Random.Range excludes its maximum, so with 3 clips the
                // index is 0, 1 or 2. The Length check keeps an empty array from indexing out of
                // range.
                int index = UnityEngine.Random.Range(0, bgmClips.Length);
                bgmSource.clip = bgmClips[index];
                SoundManager.Instance.PlayBackgroundMusic(bgmSource);
            }
        }
        else
        {
            SoundManager.Instance.StopBackGroundMusic();
        }
    }
    
    public void UpdateCarSound(bool forceOff = false)
    {
        // Does nothing when no car is spawned. forceOff silences the car even if sound effects are
        // enabled.
        if (_players.Count > 0)
        {
            _players[0].GetComponent<MyCarBehaviour>().UpdateSound(forceOff ? false : SoundManager.Instance.SfxOn);    
        }
    }
    

    private void Start () 
	{
		// set up the game
        IsPlaying = false;

        if (ui.cameraChangeButton != null)
        {
            // Listeners are removed before StartGame is added, so a start button already wired in
            // the scene cannot start the game twice.
            ui.cameraChangeButton.onClick.RemoveAllListeners();
            ui.cameraChangeButton.onClick.AddListener(OnCameraChange);
        }

        // spawn players

        _players = new Dictionary<int, MyCarController>();
        
        // initialize start screen
        if (ui.startButton != null)
        {
            ui.startButton.onClick.RemoveAllListeners();
            ui.startButton.onClick.AddListener(StartGame);
        }
        ui.fadeScreen.alpha = 0.0f;
        
        // InitGame shows the end-game screen first. ReadyGame(true) then spawns the car, resets
        // the run and loads the first course behind that screen.
        InitGame();
        ReadyGame(true);

        // handles cameras
        _cameraControllersAvailable = CameraControllers;
        // InitCameras, called from ReadyGame, has already filled this array with the same
        // controllers. The switch button is hidden when there is nothing to switch to.
        if (_cameraControllersAvailable.Length <= 1 && ui.cameraChangeButton != null)
        {
            ui.cameraChangeButton.gameObject.SetActive(false);            
        }


        if (IsReadyToShowAds())
        {
            ShowBanner();
        }
	}

    private void Update()
    {
        // Escape pauses while playing and otherwise goes to the UI's back action. Game time is not
        // added on the frame that Escape is pressed.
        if (IsPlaying)
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                Pause();
            }
            else
            {
                _currentGameTime += Time.deltaTime;                
            }
        }
        else
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                ui.OnBackButtonClick();
            }
        }
    }

    public void InitGame()
    {
        UpdateNoPlayersCollisions();
        ui.ShowEndGameScreen();
    }
        
    /// <summary>
    /// Destroys the car under key 0 and empties the dictionary. Calling it again is harmless
    /// because the count check then returns early, which matters when _EndGame clears the car and
    /// ReadyGame immediately clears again.
    /// </summary>
    private void ClearVehicle()
    {
        if (_players.Count <= 0)
        {
            return;
        }
        Destroy(_players[0].gameObject);
        _players.Clear();
    }

    /// <summary>
    /// Rebuilds the player car and the track. With setFirst true it starts a fresh run. With false
    /// it keeps score, coins and the continued flag and rebuilds the course at lastCourseIndex,
    /// which is how ContinueGame resumes after a crash.
    /// </summary>
    public void ReadyGame(bool setFirst = true)
    {
        Debug.Log("ReadyGame() setFirst: " + setFirst);
        
        ClearVehicle();
        
        // The selected vehicle index must be valid for Constants.Instance.vehicles. Otherwise the
        // lookup throws before any car is spawned.
        VehicleData vehicleData = Constants.Instance.vehicles[GD.SelectedVehicle];
        InitPlayerVehicle(vehicleData);
        
        // Cameras are pointed at the new car every time, because the previous car was destroyed by
        // ClearVehicle.
        InitCameras(_players[0].gameObject);

        _players[0].AutoForward = AutoForward;
        
        // Controls stay off until the countdown reaches "GO !".
        DisableControlForPlayers();
        ui.UpdateCountdownText(string.Empty);
        ui.UpdateCoin(GD.Coin);

        ui.ShowCoinButton(true);
        ui.UpdateItems();
        
        TrackManager.Instance.ClearCources();
        if (setFirst)
        {
            // Run state is reset before ChangeCourseTheme, because that method reads
            // lastCourseIndex. This way the first course gets the theme of tile set 0.
            score = 0;
            lastCourseIndex = 0;
            continued = false;
            collectedCoin = 0;

            ChangeCourseTheme(0.0f);
            TrackManager.Instance.ResetRandomCourses();
            TrackManager.Instance.LoadNextCourse();
                        
            UpdateSoundManager();
        }
        else
        {
            Debug.Log("Ready for continue ...");
            // lastCourseIndex still holds the track index of the last checkpoint reached, so
            // RestoreCourseIndex restarts the track from there.
            Debug.LogWarning("lastCourseIndex: " + lastCourseIndex);
            
            ChangeCourseTheme(0.0f);
            TrackManager.Instance.RestoreCourseIndex(lastCourseIndex);
            TrackManager.Instance.LoadNextCourse();
        }

        if (setFirst)
        {
            // Daily rewards and notifications are checked only on fresh runs, never when
            // continuing.
            CheckTimeEvents();
        }
    }

    public void UpdateNoPlayersCollisions()
    {
        if (NoCollisions)
        {
            // Actors are put on the "Actors" layer, so ignoring collisions between that layer and
            // itself stops cars from colliding with each other. Setting NoCollisions to false
            // later does not turn collisions back on here.
            int actorsLayer = LayerMask.NameToLayer("Actors");
            Physics.IgnoreLayerCollision(actorsLayer, actorsLayer);
        }
    }

    protected void InitPlayerVehicle(VehicleData vehicleData)
    {
        Debug.Log("InitPlayerVehicle: " + vehicleData.id);

        // The prefab's tuning is scaled by the vehicle's multipliers. For example, a
        // MaximumVelocity of 20 with speed 1.2 gives 24.
        GameObject vehicle = Instantiate(vehicleData.prefab, StartPosition, Quaternion.Euler(new Vector3(0.0f, StartAngleDegree, 0.0f)));
        MyCarController controller = vehicle.GetComponent<MyCarController>();
        _players[0] = controller;
        controller.name = vehicleData.id;
        controller.MaximumVelocity *= vehicleData.speed;
        controller.SteeringSpeed *= vehicleData.steeringSpeed;

        // the player drives this vehicle, so its AI stays off
        VehicleAI ai = vehicle.GetComponent<VehicleAI>();
        if (ai != null)
        {
            ai.enabled = false;
        }
    }

    /// <summary>
    /// Marks the run as continued before rebuilding it, so CanContinue refuses a second continue in
    /// this run.
    /// </summary>
    public void ContinueGame()
    {
        continued = true;
        ReadyGame(false);
        StartGame();
        ui.controls.SetActive(true);
    }

    public void StartGame()
    {
        // Hides the end-game screen immediately. Play actually begins inside the countdown
        // coroutine.
        ui.ShowEndGameScreen(false);

        StartCoroutine(StartGameCountdownCoroutine());
    }


    /// <summary>
    /// ObscuredInt keeps the value masked in memory. Arithmetic and comparisons work as on a plain
    /// int.
    /// </summary>
    private ObscuredInt score = 0;
    public void AddScore(int amount = 1, bool isExtra = false)
    {
        // An extra bonus also shows its own popup and plays the bonus sound in addition to
        // updating the score.
        score += amount;
        ui.UpdateScore(score);
        if (isExtra)
        {
            ui.ShowExtraScore(amount);
            SoundManager.Play2D(extraBonusClip);
        }
    }

    /// <summary>
    /// Counts only the base amounts picked up this run, without the doubling in CollectCoin. It is
    /// reported to analytics at the end of the run.
    /// </summary>
    private int collectedCoin = 0;

    public void CollectCoin(int amount, Vector3 position)
    {
        // When GD.HasPurchased is true the reward is doubled. For example, amount 5 credits 10
        // coins, shows "+10" and adds 5 to collectedCoin.
        ObscuredInt reward = amount;
        if (GD.HasPurchased)
        {
            reward += amount;
        }
        collectedCoin += amount;
        
        GameDataManager.Instance.AddCoin(reward);
        ui.ShowFloatingText(string.Format("+{0}", reward), position);
        ui.UpdateCoin(GD.Coin, reward);
        
        // Pooled effect, returned to the pool after 3 seconds instead of being destroyed.
        var fx = PoolManager.Spawn(CollectCoinFX, position, Quaternion.identity);
        PoolManager.Despawn(fx, 3f);
        SoundManager.Play2D(collectCoinClip);
    }

    public void PlayCollectCoinsClip()
    {
        SoundManager.Play2D(collectCoinsClip);
    }

    private Transform lastCheckpoint;

    /// <summary>
    /// Stores the checkpoint that ProtectFromFalling returns the car to. It also stores the track
    /// index that a continue restarts from and that selects the course theme.
    /// </summary>
    public void CheckPoint(Transform checkpoint, int trackIndex, int courseIndex)
    {
        lastCheckpoint = checkpoint;
        lastCourseIndex = trackIndex;
        // A negative courseIndex marks the level-up case, which plays the level-up sound.
        if (courseIndex < 0)
        {
            SoundManager.Play2D(levelUpClip);
        }

        TrackManager.Instance.LoadNextCourse();
        // Called after LoadNextCourse with the new lastCourseIndex, so the colour changes over
        // half a second only when the tile set changes.
        ChangeCourseTheme(0.5f);
    }


    public void GameOver(bool checkContinue = true)
    {
        if (!IsPlaying)
        {
            return;
        }

        IsPlaying = false;
        
        SoundManager.Play2D(fallingClip);
        // The car is hidden, not destroyed. ClearVehicle or the next ReadyGame removes it later.
        _players[0].gameObject.SetActive(false);

        var destroyFx = GameObject.Instantiate(DestroyFX);
        destroyFx.transform.position = _players[0].transform.position;
        Destroy(destroyFx, 5f);
       
        // GetCurrentCamera returns the first active controller, or null when none is active.
        GetCurrentCamera().Vibrate();
        
        DisableControlForPlayers();
    
        // With checkContinue false, or when no continue is allowed, the run ends at once and the
        // car is removed.
        if (checkContinue && CanContinue())
        {
            StartCoroutine(ShowContinue());
        }
        else
        {
            EndGame(true);
        }
    }

    public void Congratulate()
    {
        if (!IsPlaying)
        {
            return;
        }

        // Controls are disabled immediately, while the score is saved in the coroutine.
        IsPlaying = false;
        SoundManager.Play2D(clearedClip);
        
        DisableControlForPlayers();

        StartCoroutine(_Congratulate());
    }

    private IEnumerator _Congratulate()
    {
        var fadeOutDuration = 0.5f;

        var isNewBest = false;
        GameDataManager.Instance.SetLastScore(score);
        // SetBestScoreIf returns true only when it stored a new best. Only then is the score
        // posted to the leaderboard and the end screen flagged as a new best.
        if (GameDataManager.Instance.SetBestScoreIf(score))
        {
            isNewBest = true;
            GameServiceManager.PostToLeaderboard(score);
        }
        GameDataManager.Instance.AutoSave();
        
        ui.UpdateCountdownText("CLEARED!");
        // "CLEARED!" stays on screen for 3 seconds, then the screen fades and a fresh run is
        // prepared behind the end screen.
        yield return new WaitForSeconds(3.0f);    
        
        ui.FadeOut(fadeOutDuration, () => {
            ui.ShowEndGameScreen(true, isNewBest);
            ReadyGame(true);
        });

    }


    /// <summary>
    /// Set by ContinueGame and reset by ReadyGame(true), so at most one continue is allowed per run
    /// outside debug builds.
    /// </summary>
    private ObscuredBool continued = false;

    private bool CanContinue()
    {
        // Debug builds skip every condition below so the continue flow can be tested.
        if (Debug.isDebugBuild)
        {
            return true;
        }
        if (continued)
        {
            return false;
        }
        // The score must reach both thresholds. For example, with a best of 200 and continueRate
        // 0.5, a score below 100 gets no continue even if it is above newbieScoreMin.
        if (score < Constants.Instance.newbieScoreMin || score < GD.BestScore * Constants.Instance.continueRate)
        {
            return false;
        }
        
        var videoReady = IsReadyRewardedVideo();
        if (!videoReady)
        {
            Debug.Log("CanContinue? not ready video.");
        }

        var coinReady = GD.HaveCoin(Constants.Instance.continueCost);
        if (!coinReady)
        {
            Debug.Log("CanContinue? not enough coin.");
        }
        
        // Both checks are evaluated so that each missing option is logged. Either a ready rewarded
        // video or enough coins is enough to allow a continue.
        return videoReady || coinReady;
    }
    
    private IEnumerator ShowContinue()
    {
        // The collect-coin button is hidden right away, and the continue screen appears after a
        // one-second pause that lets the crash effect play.
        ui.ShowCollectCoinButton(false);
        
        yield return new WaitForSeconds(1.0f);
        ui.ShowContinue();
    }

    /// <summary>
    /// Holds the track index of the last checkpoint. ReadyGame(false) restores it,
    /// ChangeCourseTheme reads it, and it is sent as the level in the score event.
    /// </summary>
    private ObscuredInt lastCourseIndex = 0;

    private IEnumerator _EndGame(bool removeCar)
    {
        IsPlaying = false;

        var fadeOutDuration = 0.5f;

        var isNewBest = false;
        GameDataManager.Instance.SetLastScore(score);
        if (GameDataManager.Instance.SetBestScoreIf(score))
        {
            GameServiceManager.PostToLeaderboard(score);
            isNewBest = true;
        }
        GameDataManager.Instance.AutoSave();

        // The analytics events are sent only for non-zero values, so a run with no score or no
        // coins logs nothing for that metric.
        if (score > 0)
        {
            
            FirebaseAnalytics.LogEvent(
                FirebaseAnalytics.EventPostScore,
                new Parameter(FirebaseAnalytics.ParameterScore, this.score),
                new Parameter(FirebaseAnalytics.ParameterLevel, this.lastCourseIndex),
                new Parameter(FirebaseAnalytics.ParameterCharacter, GD.SelectedVehicle.ToString()) 
            );
        }

        if (collectedCoin > 0)
        {
            FirebaseAnalytics.LogEvent(
                FirebaseAnalytics.EventEarnVirtualCurrency,
                new Parameter(FirebaseAnalytics.ParameterVirtualCurrencyName, "coin"),
                new Parameter(FirebaseAnalytics.ParameterValue, this.collectedCoin)
            );
        }
        
        // The fade starts only after this half-second wait. If an interstitial is shown, the fade
        // is lengthened to one second.
        yield return new WaitForSeconds(fadeOutDuration);
        if (IsReadyToShowAds() && ShowInterstitial())
        {
            fadeOutDuration += 0.5f;
        }
        
        // The car is removed, the end screen is shown and a fresh run is prepared only after the
        // fade completes, so the player never sees the rebuild.
        ui.FadeOut(fadeOutDuration, () => {
            if (removeCar)
            {
                ClearVehicle();
            }

            ui.ShowEndGameScreen(true, isNewBest);
            
            ui.ShowCollectCoinButton(IsReadyToCollectCoins());

            ReadyGame(true);
            // In debug builds a chosen test course replaces the freshly loaded first course.
            if (Debug.isDebugBuild && TestCourseIndex > 0)
            {
                TrackManager.Instance.SetTestCourse(TestCourseIndex);
            }
        });
    }
    
    public void EndGame(bool removeCar)
    {
        StartCoroutine(_EndGame(removeCar));
    }

    
    private bool IsReadyToCollectCoins()
    {
        return GameDataManager.Instance.IsReadyToCollectCoins() && IsReadyRewardedVideo();
    }
    
    /// <summary>
    /// Ads are shown only while GD.HasPurchased is false and GD.TotalVehicles is above 1.
    /// </summary>
    private bool IsReadyToShowAds()
    {
        return !GD.HasPurchased && GD.TotalVehicles > 1;
    }
    
    private void ShowBanner()
    {
        if (Application.isEditor)
        {
            return;
        }
        
        if (Constants.Instance.enableAppLovin)
        {
            AppLovin.ShowAd(-10000, -50000);
        }
        else
        {
            AdsManager.Instance.ShowBanner();
        }                
    }

    public void HideBanner()
    {
        if (Application.isEditor)
        {
            return;
        }
        
        if (Constants.Instance.enableAppLovin)
        {
            AppLovin.HideAd();
        }
        else
        {
            AdsManager.Instance.HideBanner();
        } 
    }
    
    /// <summary>
    /// isInterstitialAdReady is set from AppLovin events. The try count allows up to two unready
    /// AppLovin attempts before this method moves on to AdsManager.
    /// </summary>
    private bool isInterstitialAdReady;
    private int showInterstitialTryCount;
    private bool ShowInterstitial()
    {
        if (Application.isEditor)
        {
            return false;
        }
        
        // Each unready call requests a preload and increments the count. The count is reset only
        // after a successful AppLovin show, so once two attempts have failed, every later call
        // uses AdsManager.
        if (Constants.Instance.enableAppLovin && showInterstitialTryCount < 2)
        {
            if (isInterstitialAdReady)
            {
                AppLovin.ShowInterstitial();
                showInterstitialTryCount = 0;
                return true;
            }
            AppLovin.PreloadInterstitial();
            showInterstitialTryCount++;
            return false;
        }
        // When AdsManager has no interstitial ready, it is asked to cache one and false is
        // returned, so _EndGame keeps the shorter fade.
        if (AdsManager.Instance.IsReadyInterstitial())
        {
            AdsManager.Instance.ShowInterstitial();
            return true;
        }
        AdsManager.Instance.CacheAllInterstitial();
        return false;
    }

    private bool isRewardedVideoReady;
    
    /// <summary>
    /// The AppLovin flag is used only when it is true. Otherwise readiness comes from AdsManager,
    /// so either backend can make a video available.
    /// </summary>
    public bool IsReadyRewardedVideo()
    {
        if (Constants.Instance.enableAppLovin && isRewardedVideoReady)
        {
            return true;
        }

        return AdsManager.Instance.IsReadyRewardedVideo();
    }

    private Action onShowRewardedVideo;
    
    public void ShowRewardedVideo(Action onSuccess)
    {
        Debug.Log("ShowRewardedVideo()");
        
        // The editor always goes through AdsManager. onSuccess runs only when the video reports
        // success.
        if (Application.isEditor)
        {
            AdsManager.Instance.ShowRewardedVideo(success => {
                print("rewarded video success ? ===> " + success);
                if (success)
                {
                    onSuccess();
                }
            });
            return;
        }
        
        if (Constants.Instance.enableAppLovin && isRewardedVideoReady)
        {
            Debug.Log("set onShowRewardedVideo()");
            // With AppLovin, the callback is stored and later run by onAppLovinEventReceived when
            // the reward-approved event arrives, not when the ad call returns.
            onShowRewardedVideo = onSuccess;
            Debug.Log("AppLovin.ShowRewardedInterstitial()");
            AppLovin.ShowRewardedInterstitial();            
        }
        else        
        {
            AdsManager.Instance.ShowRewardedVideo(success => {
                Debug.Log("AdsManager.Instance.ShowRewardedVideo");
                print("rewarded video success ? ===> " + success);
                if (success)
                {
                    onSuccess();
                }
            });
        }
    }
    
    void onAppLovinEventReceived(string ev)
    {
        Debug.Log("onAppLovinEventReceived() ev: " + ev);
        
        // Events are matched by substring, and only the first matching branch runs. Unknown events
        // are ignored.
        if (ev.Contains("REWARDAPPROVEDINFO"))
        {   
            if (onShowRewardedVideo != null)
            {
                onShowRewardedVideo();                
            }
        }
        else if (ev.Contains("LOADEDINTER")) 
        {
            // An interstitial ad was successfully loaded.
            isInterstitialAdReady = true;
        }
        else if (ev.Contains("LOADINTERFAILED")) 
        {
            // An interstitial ad failed to load 
            isInterstitialAdReady = false;
        }
        else if (ev.Contains("HIDDENINTER")) 
        {
            // Interstitial ad was displayed user cleared ad.
            AppLovin.PreloadInterstitial();
        }
        else if (ev.Contains("LOADEDREWARDED")) 
        {
            // A rewarded interstitial ad was successfully loaded.
            isRewardedVideoReady = true;
        }
        else if (ev.Contains("LOADREWARDEDFAILED")) 
        {
            // A rewarded interstitial ad failed to load 
            isRewardedVideoReady = false;
        }
        else if (ev.Contains("HIDDENREWARDED")) 
        {
            // Readiness is cleared before a new rewarded interstitial is requested, so
            // IsReadyRewardedVideo falls back to AdsManager until the load event arrives.
            isRewardedVideoReady = false;

            // Rewarded interstitial ad was displayed user cleared ad.
            AppLovin.LoadRewardedInterstitial();
        }
    }
    
    /*
     * coroutine
     */
    public virtual IEnumerator StartGameCountdownCoroutine()
    {
        // IsPlaying becomes true at the start of the countdown, so GameOver and Congratulate
        // already respond while controls are still off.
        IsPlaying = true;

        foreach (var camera in _cameraControllersAvailable)
        {
            // Cameras are switched into their in-game mode and snapped immediately, so the first
            // frame of play is not spent moving the camera.
            camera.GameHasStarted = true;
            camera.UpdateNow();            
        }
        
        ui.ShowCoinButton(true, false);
        
        ui.UpdateScore(score);
        ui.UpdateCountdownText("Ready");
        
        SoundManager.Play2D(startBeepClip);

        // Timeline: "Ready" at 0 s, "SET" at 1 s, controls on and "GO !" at 2 s, text cleared at 3
        // s.
        yield return new WaitForSeconds(1.0f);
        ui.UpdateCountdownText("SET");
        
        SoundManager.Play2D(startBeepClip);
        
        yield return new WaitForSeconds(1.0f);
        EnableControlForPlayers();
        ui.UpdateCountdownText("GO !");
        
        SoundManager.Play3D(startBeepClip, Camera.main.transform.position, 1.5f);
        
        // Game time is counted from "GO !", not from the start of the countdown.
        _currentGameTime = 0.0f;

        // The engine sound is turned on only once driving is possible.
        UpdateCarSound();        
        
        yield return new WaitForSeconds(1.0f);
       
        ui.UpdateCountdownText(string.Empty);    
    }

    /*
     * controls
     */
    /// Can be overridden to implement new control methods
    public virtual void EnableControlForPlayers()
    {
        // Works only on the car at key 0. Calling it before ReadyGame has spawned a car throws.
        _players[0].EnableControls(0);
    }

    public virtual void DisableControlForPlayers()
    {
        _players[0].DisableControls(0);		
    }

    protected virtual List<BaseController> UpdatePlayersList()
    {
        // Builds a new list on each call from whatever is currently in _players.
        List<BaseController> players = new List<BaseController>();
        foreach (MyCarController player in _players.Values)
        {
            players.Add(player);
        }
        return players;
    }

    /*
     * camera control
     */
    private void InitCameras(GameObject player)
    {
        // Every controller follows the same single player transform and is deactivated. With
        // DynamicCameras on, only controller 0 is then turned back on.
        List<Transform> humanPlayers = new List<Transform>();
        humanPlayers.Add(player.transform);

        List<CameraController> cameras = new List<CameraController>();
        foreach (CameraController cameraController in CameraControllers)
        {
            cameraController.gameObject.SetActive(false);
            cameraController.HumanPlayers = humanPlayers.ToArray();
            cameras.Add(cameraController);
        }
        _cameraControllersAvailable = cameras.ToArray();

        // With DynamicCameras on and no controllers, an error is logged and no camera is
        // activated.
        if (DynamicCameras && _cameraControllersAvailable.Length == 0)
        {
            Debug.LogError("No camera available found. Please ensure at least one camera is configurated in RaceManager inspector.");
            return;
        }

        if (DynamicCameras)
        {
            ChangeActiveCameraController(0);
        }
    }

    /// <summary>
    /// Activates only the controller at index and deactivates the rest. The default of -1, or any
    /// index out of range, turns all of them off.
    /// </summary>
    public void ChangeActiveCameraController(int index = -1)
    {
        for (int i = 0; i < _cameraControllersAvailable.Length; i++)
        {
            if (i == index)
            {
                _cameraControllersAvailable[i].gameObject.SetActive(true);
            }
            else
            {
                _cameraControllersAvailable[i].gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Returns the first controller active in the hierarchy, or null if none is.
    /// </summary>
    private CameraController GetCurrentCamera()
    {
        for (int i = 0; i < CameraControllers.Length; i++)
        {
            if (CameraControllers[i].gameObject.activeInHierarchy)
            {
                return CameraControllers[i];
            }
        }
        return null;
    }

    // can be overridden to enable customization of the behaviour
    protected virtual void OnCameraChange()
    {
        // rotates the camera among a given list of cameras
        _currentCamera = (_currentCamera + 1) % CameraControllers.Length;
        // With 3 controllers the index goes 0, 1, 2 and back to 0. The count of CameraControllers
        // is used, so it needs at least one controller.
        ChangeActiveCameraController(_currentCamera);
    }
    
    /*
     * pause & resume
     */
    private void OnApplicationPause(bool pause)
    {
        // Only an active run is paused when the app goes to the background. Menus are left as they
        // are.
        if (pause && IsPlaying)
        {
            Pause();
        }
    }

    private void OnApplicationFocus(bool focus)
    {
        // Losing focus reschedules the daily reminder. Regaining focus cancels it, so no reminder
        // is pending while the app is in front.
        if (!focus)
        {
            CancelAllNotification();
            SetNotification();
        }
        else
        {
            CancelAllNotification();
        }
    }
    private void OnApplicationQuit()
    {
        CancelAllNotification();
        SetNotification();
    }


    public void Pause()
    {
        ui.ShowPauseScreen(true);
        // Setting timeScale to 0 stops scaled time, the WaitForSeconds coroutines and the
        // game-time counter until Resume sets it back to 1.
        Time.timeScale = 0.0f;
        paused = true;

        if (IsPlaying)
        {
            // IsPlaying stays true while paused, so the car sound is forced off here and restored
            // by Resume according to the current sound setting.
            UpdateCarSound(true);
        }
    }

    public void Resume()
    {
        Time.timeScale = 1.0f;
        paused = false;
        
        if (IsPlaying)
        {
            UpdateCarSound();
        }
    }
    
    /// <summary>
    /// Context menu entry that runs TestDaily on the game data and then the normal daily reward
    /// check.
    /// </summary>
    [ContextMenu("ShowNextDailyReward")]
    internal void ShowNextDailyReward()
    {
        GameDataManager.Instance.TestDaily();
        CheckDailyReward();
    }

    private void CheckTimeEvents()
    {
        InitNotification();

        CheckDailyReward();
    }
    
    /// <summary>
    /// Without a network connection, or when time cheating has been detected, no reward is checked
    /// or shown.
    /// </summary>
    private void CheckDailyReward()
    {
        if (!HasNetworkConnection())
        {
            return;
        }
        
        if (CheckTimeCheatingDetected())
        {
            return;
        }

        // Read before CheckDailyReward runs, so it reflects what the player owned before this
        // check.
        var hasAllDailyRewardVehicles = GameDataManager.Instance.HasAllDailyRewardVehicles();
        
        var result = GameDataManager.Instance.CheckDailyReward();
        if (result == null)
        {
            return;
        }
                        
        ui.ShowCoinButton(true, false);
        
        // After the reward screen closes, a new vehicle reward takes priority over a coin reward,
        // and the coin button is shown again either way.
        ui.dailyRewardScreen.Show(result, hasAllDailyRewardVehicles, () =>
        {
            if (result.rewardVehicle > 0)
            {
                Instance.ui.ShowNewVehicle(result.rewardVehicle);
            }
            else if (result.rewardCoin > 0)
            {
                ui.coin.ShowWithChange(GD.Coin, result.rewardCoin);
            }
            
            ui.ShowCoinButton(true, true);
        });
    }

    public bool HasNetworkConnection()
    {
        return Application.internetReachability != NetworkReachability.NotReachable;
    }

    private bool CheckTimeCheatingDetected()
    {
        if (GameDataManager.TimeCheatingDetected)
        {
            Debug.LogWarning(Locale.Get("warning.time_cheating_detected"));
            return true;
        }

        return false;
    }
    
    public int TestCourseIndex { get; private set; }

    public void SetTestCourseNext()
    {
        // From the cleared state of -1, the index is raised to 0 and then incremented, so the
        // first test course chosen is 1. With 4 courses, 3 wraps around to 0.
        if (TestCourseIndex < 0)
        {
            TestCourseIndex = 0;
        }
        
        TestCourseIndex++;
        if (TestCourseIndex >= CourseList.Instance.courses.Count)
        {
            TestCourseIndex = 0;
        }

        ui.UpdateTestCourseText(TestCourseIndex);
        ChangeCourseTheme(0.5f);
        TrackManager.Instance.SetTestCourse(TestCourseIndex);
    }
    
    public void SetTestCoursePrev()
    {
        // Going back from 0, or from the cleared -1, wraps to the last course.
        TestCourseIndex--;
        if (TestCourseIndex < 0)
        {
            TestCourseIndex = CourseList.Instance.courses.Count - 1;
        }

        ui.UpdateTestCourseText(TestCourseIndex);
        ChangeCourseTheme(0.5f);
        TrackManager.Instance.SetTestCourse(TestCourseIndex);
    }
    
    public void ClearTestCourse()
    {
        // -1 means no test course. _EndGame applies a test course only when the index is above 0.
        TestCourseIndex = -1;
        ui.UpdateTestCourseText(TestCourseIndex);
    }

    public bool ProtectFromFalling()
    {
        // Without a checkpoint of this run (none reached yet, or the last one went with its
        // cleared course) there is nowhere to return to, and the wing is kept.
        if (!GameDataManager.Instance.HaveItem(ItemDataType.wing) || !lastCheckpoint)
        {
            return false;
        }
        
        GameDataManager.Instance.UseItem(ItemDataType.wing);
        ui.UpdateItems();
        
        SoundManager.Play2D(wingClip);
        
        // The car takes the rotation of the checkpoint's parent, not of the checkpoint itself.
        _players[0].transform.position = lastCheckpoint.position;
        _players[0].transform.localRotation = lastCheckpoint.parent.rotation;
        // Each camera is snapped to the moved car so it does not track across the jump.
        foreach (var camera in _cameraControllersAvailable)
        {
            camera.UpdateNow();
        }

        return true;
    }
    
    public bool ProtectFromObstacle(GameObject obstacle)
    {
        Debug.Log("ProtectFromObstacle() : " + obstacle.name);
        if (!GameDataManager.Instance.HaveItem(ItemDataType.shield))
        {
            return false;
        }

        // The obstacle's parent ObstacleObject is despawned before the shield is spent.
        obstacle.GetComponentInParent<ObstacleObject>().Despawn();

        GameDataManager.Instance.UseItem(ItemDataType.shield);
        ui.UpdateItems();
        
        var shield = PoolManager.Spawn(ShieldFX, _players[0].transform.position, Quaternion.identity);
        shield.transform.SetParent(_players[0].transform);
        // The pooled shield effect is attached to the car at its ground offset and scaled to the
        // collider's width. For example, a collider 2 units wide gives a scale of 2. It is
        // returned to the pool after one second.
        shield.transform.localPosition = new Vector3(0.0f, _players[0].CarGroundDistance, 0.0f);
        shield.transform.localScale = Vector3.one * _players[0].GetCollider().bounds.size.x;        
        PoolManager.Despawn(shield, 1.0f);
        
        SoundManager.Play2D(shieldClip);

        return true;
    }

#region Notification
    private void InitNotification()
    {
        NotificationManager.Initialize();
    }
    private void SetNotification()
    {
        // Does nothing if GameDataManager is not available, for example during app quit.
        if (!GameDataManager.Instance)
        {
            return;
        }
        
        // The reminder is due one day after the last daily reward. If that reward was 20 hours
        // ago, it fires in 4 hours. If the time has already passed, nothing is scheduled.
        var t = GameDataManager.Instance.GetLastDailyRewardTime().AddDays(1.0);
        var span = t - DateTime.UtcNow;
        if (span.TotalSeconds > 0.0)
        {
            NotificationManager.SetNotification(span, Locale.Get("title"), Locale.Get("notification.msg"));            
        }
    }
    private void CancelAllNotification()
    {
        NotificationManager.CancelAllNotification();
    }
#endregion    
    
    
        
    
    /// <summary>
    /// Starts at -1 so the first ChangeCourseTheme call always applies colours. It then suppresses
    /// repeated calls for the same tile set.
    /// </summary>
    private int oldTileSetIndex = -1;

    #region CourseTheme

    public int GetTileIndex(int trackIndex)
    {
        // The tile set changes every TileChangeInterval tracks and wraps around the palette. For
        // example, with an interval of 5 and 3 offsets, track 9 gives 10/5 = 2 and 2 % 3 = 2,
        // while track 14 gives 15/5 = 3 and 3 % 3 = 0.
        int tileSetIndex = (trackIndex + 1) / Constants.Instance.TileChangeInterval;
        tileSetIndex = tileSetIndex % Constants.Instance.TileColorOffsets.Length;
        Debug.Log("<color=green>trackIndex: " + trackIndex + " => tileSetIndex: " + tileSetIndex + " </color>");
        return tileSetIndex;
    }
    
    
    public void ChangeCourseTheme(float duration = 0.5f)
    {
        int tileSetIndex = GetTileIndex(lastCourseIndex);
        Debug.LogWarning("<color=green>ChangeCourseTheme() tileSetIndex: " + tileSetIndex + "</color>");

        // The same tile set means no recolour. The course colour and the camera background tween
        // are applied together, so they stay in step.
        if (oldTileSetIndex == tileSetIndex)
        {
            return;
        }

        oldTileSetIndex = tileSetIndex;
        TrackManager.Instance.ChangeCourseColor(tileSetIndex);
        Camera.main.DOColor(Constants.Instance.backgroundColors[tileSetIndex], duration);
    }
    #endregion
}
