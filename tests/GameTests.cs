/*
 * Scene-level tests, each launching the example game through Play and driving it with Engine's
 * simulated frames, touches and keys. They then check the shown UI texts, the live profile through
 * GD and Play.Data, the save on disk, and the log of platform calls. SaveWith prepares saves in a
 * fresh folder for Play.Launch to load. Constants.Instance, Locale, Application.isPlaying, the
 * billing answer and the time-cheat offset are shared between tests, so a test that changes one of
 * them puts it back in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using CodeStage.AntiCheat.Detectors;
using Outrun;
using UnityEngine;
using UnityEngine.UI;
using Util;
using Xunit;

/// <summary>
/// One test for each thing the game does for a player, each played through the example's scene.
/// </summary>
public class GameTests
{
    /// <summary>
    /// Points Application.persistentDataPath at a new folder, gives a new profile a uid, lets the
    /// caller edit it, then saves it to disk and returns the folder for Play.Launch.
    /// </summary>
    static string SaveWith(Action<GameData> change)
    {
        var folder = Play.NewSaveFolder();
        Application.persistentDataPath = folder;
        var data = new GameData();
        data.ResetUID();
        change(data);
        data.SaveToDisk(true);
        return folder;
    }

    /// <summary>
    /// Runs the button's click handlers directly, with no pointer input.
    /// </summary>
    static void Click(GameObject button) => button.GetComponent<Button>().onClick.Invoke();

    [Fact]
    public void LaunchShowsTitleWithSavedProgressAndTheCar()
    {
        var folder = SaveWith(d => { d.coin = 250; d.lastScore = 12; d.bestScore = 30; });
        Play.Launch(folder);

        Assert.Equal("Grid Driver", Play.UI.titleText.text);
        Assert.Equal("12", Play.Text("LastScore"));
        Assert.Equal("30", Play.Text("BestScore"));
        Assert.Equal("250", Play.Text("Coins"));
        Assert.True(Play.UI.endGamePanel.gameObject.activeInHierarchy);
        // The car is named by the selected vehicle's id, and the course starts with a tile at the
        // origin.
        Assert.Equal("RedRoadster", Play.Car.name);
        Assert.Contains(UnityEngine.Object.FindObjectsOfType<GroundTile>(), t => t.transform.position == Vector3.zero);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void RunCountsDownDrivesSteersScoresCollectsAndLaysCourses()
    {
        Play.Launch();
        Play.UI.startButton.onClick.Invoke();
        Assert.Equal("Ready", Play.UI.startGameCountdown.text);
        // Each countdown word lasts about a second; waits of 1.02 s pass each change with a small
        // margin.
        Play.Wait(1.02f);
        Assert.Equal("SET", Play.UI.startGameCountdown.text);
        Play.Wait(1.02f);
        Assert.Equal("GO !", Play.UI.startGameCountdown.text);

        // By 1.3 s into the run, the car has passed z 20, scored 2 and picked up at least one
        // coin.
        Play.Wait(1.3f);
        Assert.True(Play.Car.transform.position.z > 20);
        Assert.Equal("2", Play.UI.scoreText.text);
        Assert.True(GD.Coin > 0);

        // Holding near the left edge turns the car left until its heading is about 30 degrees off
        // straight, where forward.x is near -0.5.
        Engine.Touch(100, 960);
        Play.Wait(0.2f);
        Assert.InRange(Play.Car.transform.forward.x, -0.55f, -0.45f);
        // Touching the right side turns it back, but by then the left turn has already carried the
        // car past x -1.
        Engine.Touch(1000, 960);
        Play.Wait(0.2f);
        Engine.Release();
        Assert.True(Play.Car.transform.position.x < -1);

        // Each course's checkpoint lays the next one; the wing would bring the car to one the same way.
        Course Track(int i) => UnityEngine.Object.FindObjectsOfType<Course>().SingleOrDefault(c => c.TrackIndex == i);
        for (int i = 1; i <= 3; i++)
        {
            // Placing the car on course i's checkpoint and stepping one frame triggers that
            // checkpoint, which lays course i + 1.
            Play.Car.transform.position = Track(i).GetComponentsInChildren<Transform>().First(t => t.CompareTag("Checkpoint")).position;
            Engine.Step();
        }
        // The course laid from course 3's checkpoint is a coin rush.
        Assert.True(Track(4).Data.isCoinRush);
        // The coin rush reuses course 0's tiles, scored ones too: their checkpoints count again.
        Assert.All(Track(4).GetComponentsInChildren<GroundTile>(), t => Assert.Contains(t.GetComponentsInChildren<Transform>(), c => c.name == "checkpoint"));
        Assert.Null(Track(0));
        // The 0.6 s wait lets the background colour and the tile texture offset move to tile set
        // 1.
        Play.Wait(0.6f);
        Assert.Equal(Constants.Instance.backgroundColors[1], Camera.main.backgroundColor);
        var tileMesh = Track(4).GetComponentsInChildren<MeshRenderer>().First(r => r.name == "TileMesh");
        Assert.Equal(Constants.Instance.TileColorOffsets[1], tileMesh.material.GetTextureOffset("_MainTex"));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void FallEndsTheRunWithEffectsScoresLeaderboardAndAd()
    {
        Play.Launch();
        Play.Data.AddCoin(1000);
        Play.Data.PickAndAddVehicle();
        Play.StartRun();
        Play.Wait(0.5f);
        // Play.Log collects the log lines written while the action runs; here the car leaves the
        // road and the fall plays out for 1.5 s.
        var log = Play.Log(() => { Play.DriveOff(); Play.Wait(1.5f); });
        int score = int.Parse(Play.Text("LastScore"));

        Assert.NotNull(GameObject.Find("DestroyFX(Clone)"));
        Assert.Contains(GameManager.Instance.fallingClip, GameObject.Find("SoundManager").GetComponent<AudioSource>().played);
        Assert.Contains("AdsManager.ShowInterstitial()", log);
        Assert.True(Play.UI.endGamePanel.gameObject.activeInHierarchy);
        // With no earlier best, the run's score is a new best: it is saved as both last and best
        // score and reported to the leaderboard.
        Assert.Equal("NEW BEST!", Play.Text("BestScoreLabel"));
        Assert.True(score > 0);
        Assert.Equal(score, (int)GameData.LoadFromDisk().lastScore);
        Assert.Equal(score, (int)GameData.LoadFromDisk().bestScore);
        Assert.Equal(score, Social.ReportedScores.Last());
    }

    [Fact]
    public void ContinueOncePerRunForCoinsOrVideoKeepsTheScore()
    {
        // Any score may continue here; the thresholds have their own test.
        int newbieScoreMin = Constants.Instance.newbieScoreMin;
        float continueRate = Constants.Instance.continueRate;
        Constants.Instance.newbieScoreMin = 0;
        Constants.Instance.continueRate = 0;
        try
        {
            Play.Launch();
            Play.Data.AddCoin(500);
            Play.StartRun();
            Play.Wait(0.5f);
            Play.DriveOff();
            string score = Play.UI.scoreText.text;
            // The fall offers a continue instead of ending the run.
            Assert.True(Play.UI.continueScreen.isActiveAndEnabled);

            // Continuing for coins costs 100, taking 500 to 400; about two seconds later the car
            // is back and the score is unchanged.
            Play.UI.continueScreen.coinButton.onClick.Invoke();
            Assert.Equal(400, GD.Coin);
            Play.Wait(2.05f);
            Assert.True(Play.Car.isActiveAndEnabled);
            Assert.Equal(score, Play.UI.scoreText.text);

            // A second fall in the same run offers no continue, so the run ends.
            Play.DriveOff();
            Assert.False(Play.UI.continueScreen.isActiveAndEnabled);
            Play.Wait(1.5f);
            Assert.True(Play.UI.endGamePanel.gameObject.activeInHierarchy);

            Play.StartRun();
            Play.DriveOff();
            // In a new run, the video continue works as well and costs no coins.
            Play.UI.continueScreen.videoButton.onClick.Invoke();
            Play.Wait(2.05f);
            Assert.True(GameManager.Instance.IsPlaying);
            Assert.True(Play.Car.isActiveAndEnabled);
            Assert.Equal(400, GD.Coin);
        }
        finally
        {
            Constants.Instance.newbieScoreMin = newbieScoreMin;
            Constants.Instance.continueRate = continueRate;
        }
    }

    [Fact]
    public void ItemsBoughtWithCoinsShieldWingAndMagnet()
    {
        Play.Launch();
        Play.Data.AddCoin(1000);
        // Buy takes each item's costCoins from the profile.
        foreach (var item in new[] { "shield", "wing", "magnet" }) Play.UI.itemShop.Buy(item);
        Assert.Equal(1000 - Constants.Instance.items.Sum(i => (int)i.costCoins), GD.Coin);
        Assert.Equal("Shield: ready", Play.Text("ItemStatus shield"));
        Assert.Equal("Magnet: 10 min left", Play.Text("ItemStatus magnet"));

        Play.StartRun();
        // By 2.2 s into the run, the shield has been spent and the car is still in play.
        Play.Wait(2.2f);
        Assert.True(Play.Car.isActiveAndEnabled);
        Assert.False(Play.Data.HaveItem(ItemDataType.shield));

        int coins = GD.Coin;
        var car = Play.Car.transform;
        // A one-coin pickup is spawned 8 units to the car's side, off its path; collecting it
        // within one frame shows the magnet pulling it in.
        PoolManager.Spawn(Constants.Instance.CoinPrefab, car.position + car.right * 8, Quaternion.identity).GetComponent<Coin>().Init(1, _ => { });
        Engine.Step();
        Assert.Equal(coins + 1, GD.Coin);

        // With the wing owned, driving off does not end the run: the car is put back on the course
        // at x 0 and the wing is spent.
        Play.DriveOff();
        Assert.True(Play.Car.isActiveAndEnabled);
        Assert.True(GameManager.Instance.IsPlaying);
        Assert.False(Play.Data.HaveItem(ItemDataType.wing));
        Assert.Equal(0, Play.Car.transform.position.x, 3);

        // In the next run, a fall before its first checkpoint keeps the wing: the last one went with its course.
        GameManager.Instance.GameOver(false);
        Play.Wait(1.5f);
        Play.UI.itemShop.Buy("wing");
        Play.StartRun();
        // A 100-unit sideways shove makes the car fall at once.
        Play.Car.transform.position += Vector3.right * 100;
        Play.Wait(1);
        Assert.True(Play.Data.HaveItem(ItemDataType.wing));
        Assert.False(GameManager.Instance.IsPlaying);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TappingOrDraggingToAnOwnedVehicleMakesItTheNextCar()
    {
        Play.Launch();
        Play.Data.AddCoin(1000);
        int picked = Play.Data.PickAndAddVehicle();
        Click(Play.UI.selectVehicleButton);
        // The wait lets the selection screen settle with the current car, vehicle 0, in the
        // centre.
        Play.Wait(0.6f);
        Assert.Equal("Red Roadster", Play.Text("VehicleName"));

        var camera = Play.UI.vehicleSelectCamera.transform;
        var model = UnityEngine.Object.FindObjectsOfType<VehicleInfo>().Single(v => v.index == picked).transform;
        // Projects a point one unit above the model into screen pixels. v is that point in the
        // selection camera's space. With a 60-degree vertical field of view (h = tan 30°), v.x /
        // v.z / (h × aspect) and v.y / v.z / h run from -1 to 1 across the screen, and (n + 1) / 2
        // maps them onto width and height. A point straight ahead gives n = 0, the screen centre.
        var v = Quaternion.Inverse(camera.rotation) * (model.position + Vector3.up - camera.position);
        float h = MathF.Tan(30 * Mathf.Deg2Rad), aspect = (float)Screen.width / Screen.height;
        Engine.Touch((v.x / v.z / (h * aspect) + 1) / 2 * Screen.width, (v.y / v.z / h + 1) / 2 * Screen.height);
        Engine.Release();
        // Tapping an owned model selects it and shows its full name.
        Assert.Equal(picked, GD.SelectedVehicle);
        Assert.Equal(Constants.Instance.vehicles[picked].GetFullName(), Play.Text("VehicleName"));

        // A drag to the right brings a lower model under the centre.
        Engine.Touch(540, 960);
        // Seven moves of 60 px each, with a frame after each move: 420 px in all.
        for (int x = 600; x <= 960; x += 60) { Engine.Move(x, 960); Engine.Step(); }
        Engine.Release();
        Play.Wait(0.6f);
        Assert.NotEqual(Constants.Instance.vehicles[picked].GetFullName(), Play.Text("VehicleName"));

        // Leaving the screen replaces the run car with the selected vehicle, named by its id.
        Play.UI.vehicleSelectUI.BackToMenu();
        Play.Wait(0.6f);
        Assert.Equal(Constants.Instance.vehicles[GD.SelectedVehicle].id, Play.Car.name);
    }

    [Fact]
    public void BuyingARandomVehicleShowsItOnTheNewVehicleScreen()
    {
        Play.Launch();
        Play.Data.AddCoin(1000);
        Play.UI.ShowVehicle(0);
        // With only vehicle 0 owned, the pick costs buyCost under the pick-cost rule, shown here
        // as 200.
        Assert.Equal("Random vehicle: 200 coins", Play.Text("PickCost"));

        Play.UI.vehicleSelectUI.pickButton.onClick.Invoke();

        Assert.Equal(800, GD.Coin);
        // The picked vehicle is appended last to the unlocked list.
        int picked = GD.UnlockedVehicles.Last();
        Assert.Equal("New vehicle: " + Constants.Instance.vehicles[picked].GetFullName(), Play.Text("NewVehicleName"));
        Assert.True(Play.UI.newVehicleCamera.isActiveAndEnabled);
        Assert.False(Play.UI.vehicleSelectUI.isActiveAndEnabled);
    }

    [Fact]
    public void DailyRewardGivesCoinsOrTheSecretVehicleOnItsDay()
    {
        // 25 hours after the last claim on a new profile, day 1 is due at launch, and its coins
        // are already paid when the screen shows.
        Play.Launch(SaveWith(d => d.lastDailyRewardTimeAt = DateTime.UtcNow.AddHours(-25).Ticks));
        Assert.Equal("Day 1 reward", Play.Text("DailyDay"));
        Assert.Equal((int)Constants.Instance.dailyRewards[0].rewardCoin, GD.Coin);

        // A stored day 5 makes day 6 due. Its reward selects a secret vehicle during launch, and
        // confirming leads to the new-vehicle screen.
        Play.Launch(SaveWith(d => { d.lastDailyRewardTimeAt = DateTime.UtcNow.AddHours(-25).Ticks; d.dailyRewardDay = 5; }));
        Assert.Equal("Day 6 reward", Play.Text("DailyDay"));
        Assert.True(Constants.Instance.vehicles[GD.SelectedVehicle].isSecret);
        Play.UI.dailyRewardScreen.OnConfirm();
        Assert.True(Play.UI.newVehicleUI.isActiveAndEnabled);
    }

    [Fact]
    public void CollectButtonGivesCoinsForARewardedAd()
    {
        Play.Launch();
        // On the title menu, the collect button shows while a coin collection is due; a new
        // profile qualifies.
        Play.UI.GoTitleMenu();
        Play.Wait(0.6f);
        Assert.True(Play.UI.collectCoinButton.gameObject.activeInHierarchy);

        Click(Play.UI.collectCoinButton.gameObject);

        // The payout equals continueCost, and afterwards the button stays hidden until the next
        // collection is due.
        Assert.Equal((int)Constants.Instance.continueCost, GD.Coin);
        Assert.False(Play.UI.collectCoinButton.gameObject.activeInHierarchy);
        Assert.False(Play.Data.IsReadyToCollectCoins());
    }

    [Fact]
    public void CoinShopChangesNothingUnpaidAndPaysOutWhenPaid()
    {
        Play.Launch();
        Click(Play.UI.getMoreCoinButton);
        Assert.Contains("coins_1000: +1000 coins", Play.Text("ShopList"));

        // With billing answering unpaid, a purchase leaves the coins at 0 and shows an alert.
        Play.UI.shop.Buy("coins_1000");
        Assert.Equal(0, GD.Coin);
        Assert.Equal("The purchase did not complete.", Play.Text("AlertDialogMessage"));

        Platform.Billing.AnswerPaid = true;
        try
        {
            Play.UI.shop.Buy("coins_1000");
            Play.UI.shop.Buy("remove_ads");
        }
        finally
        {
            Platform.Billing.AnswerPaid = false;
        }
        Assert.Equal(1000, GD.Coin);
        Assert.True(GD.HasPurchased);
        // After these purchases, a one-coin pickup pays 2 and floats "+2", which is gone after
        // about a second.
        GameManager.Instance.CollectCoin(1, Vector3.zero);
        Assert.Equal(1002, GD.Coin);
        Assert.Equal("+2", Play.Find<FloatingText>().text.text);
        Play.Wait(1.1f);
        Assert.Empty(UnityEngine.Object.FindObjectsOfType<FloatingText>());
    }

    [Fact]
    public void PauseResumeQuitToTitleAndTheBackKey()
    {
        Play.Launch();
        Play.StartRun();
        // While paused, the car does not move even over a full second of frames.
        Click(Play.UI.pauseButton);
        var position = Play.Car.transform.position;
        Play.Wait(1);
        Assert.True(Play.UI.pausedScreen.activeInHierarchy);
        Assert.Equal(position, Play.Car.transform.position);

        Play.UI.OnResumeButtonClick();
        Play.Wait(0.2f);
        Assert.NotEqual(position, Play.Car.transform.position);

        Click(Play.UI.pauseButton);
        Play.UI.OnMenuButtonClick();
        Play.Wait(1.5f);
        Assert.True(Play.UI.endGamePanel.gameObject.activeInHierarchy);

        Play.UI.settings.Show();
        // Escape closes the open settings panel first. With nothing open it asks to quit, and a
        // further Escape closes that dialog.
        Engine.Key(KeyCode.Escape);
        Engine.Step();
        Assert.False(Play.UI.settings.isActiveAndEnabled);
        Engine.Key(KeyCode.Escape);
        Engine.Step();
        Assert.Equal("Quit the game?", Play.Text("ConfirmDialogMessage"));
        Engine.Key(KeyCode.Escape);
        Engine.Step();
        Assert.False(Play.UI.confirmDialog.isActiveAndEnabled);
    }

    [Fact]
    public void SettingsSwitchSoundLanguageResetAndCredits()
    {
        Play.Launch();
        var settings = Play.UI.settings;
        settings.Show();
        settings.ToggleMusic();
        settings.ToggleSound();
        Assert.False(SoundManager.Instance.MusicOn);
        Assert.False(SoundManager.Instance.SfxOn);
        Assert.Equal("Music: off", Play.Text("Music"));

        // SetLanguage saves the choice, unlike Locale.SetLang with false; the finally block
        // restores English without saving.
        settings.SetLanguage("ja");
        try
        {
            Assert.Equal("言語: 日本語", Play.Text("Language"));
            Assert.Equal("ja", PlayerPrefs.GetString(PrefsKeys.Lang));
        }
        finally
        {
            Locale.SetLang("en", false);
        }

        Play.Data.AddCoin(300);
        // The reset waits for confirmation, then clears both the live profile and the save on
        // disk.
        settings.ResetProgress();
        Play.UI.confirmDialog.OnConfirm();
        Assert.Equal(0, GD.Coin);
        Assert.Equal(0, (int)GameData.LoadFromDisk().coin);

        settings.ShowCredits();
        Assert.True(Play.UI.creditUI.activeInHierarchy);
    }

    [Fact]
    public void ShareScreenshotLeaderboardAndStorePage()
    {
        // Play.Launch returns the save folder, which is where the screenshot is written.
        var folder = Play.Launch();
        var screenshot = Path.Combine(folder, "screenshot.png");
        var collect = Play.UI.collectCoinButton.gameObject;
        Play.UI.GoTitleMenu();
        Play.Wait(0.6f);
        var log = Play.Log(() =>
        {
            Play.UI.OnShareButtonClick();
            // The capture is taken at the frame's end, with the collect button still hidden.
            Engine.Step();
            Assert.True(File.Exists(screenshot));
            Assert.False(collect.activeSelf);
            Play.Wait(0.1f);
            Play.UI.OnRankingButtonClick();
            Play.UI.OnReviewButtonClick();
        });

        // After the capture, the collect button is shown again.
        Assert.True(collect.activeSelf);
        // The log records the share text with the Android store address, the screenshot path, the
        // leaderboard call and the opened store page.
        Assert.Contains("Can you beat my score? Android: https://example.com/store/android", log);
        Assert.Contains("file: " + screenshot, log);
        Assert.Contains("Leaderboard:", log);
        Assert.Contains("OpenURL: https://example.com/store/android", log);
    }

    [Fact]
    public void CloudCopyIsTheEncryptedSave()
    {
        Play.Launch();
        Play.Data.AddCoin(120);
        // AutoSave(true) writes the save now, both to disk and to Platform.SavedGames.
        Play.Data.AutoSave(true);

        var cloud = Platform.SavedGames.Data;
        // The cloud copy holds the encrypted bytes, so the plain coin field cannot be read in it.
        Assert.DoesNotContain(";120;", Encoding.UTF8.GetString(cloud));
        // All but the playing time, which runs on.
        Assert.Equal(GameData.LoadFromDisk().ToString().Split(';').Skip(2), GameData.FromBytes(cloud).ToString().Split(';').Skip(2));
    }

    [Fact]
    public void ReminderForTheNextDailyRewardWhenFocusIsLostOrOnQuit()
    {
        Play.Launch();
        // Losing focus schedules one notification due within the hour. Regaining focus cancels it,
        // and quitting schedules it again.
        Engine.SendToAll("OnApplicationFocus", false);
        var reminder = Assert.Single(NotificationManager.Pending);
        Assert.InRange(reminder.Delay.TotalMinutes, 55, 60);
        Assert.Equal("Your daily reward is ready!", reminder.Message);

        Engine.SendToAll("OnApplicationFocus", true);
        Assert.Empty(NotificationManager.Pending);
        Application.Quit();
        Assert.Single(NotificationManager.Pending);
    }

    [Fact]
    public void TimeCheatingResetsRewardAndMagnetAndWithholdsRewards()
    {
        var folder = SaveWith(d =>
        {
            d.lastDailyRewardTimeAt = DateTime.UtcNow.AddHours(-30).Ticks;
            d.dailyRewardDay = 3;
            d.itemMagnetExpireAt = DateTime.UtcNow.AddMinutes(5).Ticks;
        });
        // An online time 3 hours behind the device clock is caught as cheating during launch; the
        // offset is cleared once the launch is done.
        TimeCheatingDetector.OnlineTimeOffset = TimeSpan.FromHours(-3);
        try
        {
            Play.Launch(folder);
        }
        finally
        {
            TimeCheatingDetector.OnlineTimeOffset = TimeSpan.Zero;
        }

        // When cheating is caught, no daily reward is offered, the magnet is removed and the
        // stored day is reset to 0 on disk. The last-claim time is moved to about 3 hours before
        // the device clock, in line with the offset, instead of the 30 hours saved.
        Assert.True(GameDataManager.TimeCheatingDetected);
        Assert.False(Play.UI.dailyRewardScreen.isActiveAndEnabled);
        Assert.False(Play.Data.HaveItem(ItemDataType.magnet));
        Assert.Equal(0, (int)GameData.LoadFromDisk().dailyRewardDay);
        Assert.InRange((DateTime.UtcNow - Play.Data.GetLastDailyRewardTime()).TotalHours, 2.9, 3.1);
    }

    [Fact]
    public void DebugBuildTestCoursesAndTheirGoalPost()
    {
        // A debug launch shows the developer screen.
        Play.Launch(debug: true);
        Assert.True(Play.UI.devScreen.activeInHierarchy);
        // Stepping through test courses updates the label and lays a single course named "Test…";
        // clearing sets the count back to 0.
        GameManager.Instance.SetTestCourseNext();
        Assert.Equal("Course: 2/6", Play.Text("TestCourse"));
        Assert.Equal("Test Course 1", Assert.Single(UnityEngine.Object.FindObjectsOfType<Course>(), c => c.name.StartsWith("Test")).name);
        GameManager.Instance.SetTestCoursePrev();
        Assert.Equal("Course: 1/6", Play.Text("TestCourse"));
        GameManager.Instance.ClearTestCourse();
        Assert.Equal("Course: 0/6", Play.Text("TestCourse"));

        Play.StartRun();
        // Reaching the goal post shows "CLEARED!" in the countdown text.
        Play.Car.transform.position = GameObject.Find("GoalPost(Clone)").transform.position;
        Engine.Step();
        Assert.Equal("CLEARED!", Play.UI.startGameCountdown.text);
    }

    [Fact]
    public void CameraSwitchShakeOnCrashAndBackgroundColourPerTileSet()
    {
        Play.Launch();
        var cameras = GameManager.Instance.CameraControllers;
        // The camera button switches to the second controller, whose camera becomes Camera.main.
        Play.UI.cameraChangeButton.onClick.Invoke();
        Assert.False(cameras[0].isActiveAndEnabled);
        Assert.Same(cameras[1].GetComponent<Camera>(), Camera.main);

        // This checkpoint call moves the background to backgroundColors[1] within 0.6 s.
        GameManager.Instance.CheckPoint(new GameObject().transform, 2, 0);
        Play.Wait(0.6f);
        Assert.Equal(Constants.Instance.backgroundColors[1], Camera.main.backgroundColor);

        Play.UI.startButton.onClick.Invoke();
        Play.Wait(0.5f);
        // Mid-run, the camera sits exactly at the car's position plus its Offset.
        var target = Play.Car.transform.position + cameras[1].Offset;
        Assert.Equal(target, cameras[1].transform.position);
        // GameOver shakes the camera, so one frame later it has left that spot.
        GameManager.Instance.GameOver();
        Engine.Step();
        Assert.NotEqual(target, cameras[1].transform.position);
    }

    [Fact]
    public void CourseLayingOutsidePlayMode()
    {
        Play.Launch();
        var data = CourseList.Instance.courses[0].Clone();
        // Clone copies obstaclesCooldown even when it is 0.
        Assert.Equal(0, new CourseData { obstaclesCooldown = 0 }.Clone().obstaclesCooldown);
        // Copying the directions list keeps tile additions in this test's list and out of the list
        // held by CourseList.Instance.
        data.directions = new List<GroundTile.Direction>(data.directions);
        var course = new GameObject("Edited").AddComponent<Course>();
        int Tiles() => course.GetComponentsInChildren<GroundTile>().Length;
        // The course is driven as if outside play mode; isPlaying is restored in finally for the
        // tests that follow.
        Application.isPlaying = false;
        try
        {
            course.Load(data, Vector3.zero, Vector3.zero);
            Assert.Equal(data.directions.Count, Tiles());
            course.AddTrackTile(GroundTile.Direction.right);
            // Reload lays the course again, one tile per direction in data.
            course.Reload();
            Assert.Equal(data.directions.Count, Tiles());
            course.LoadCoinRush(Vector3.zero, Vector3.zero, 0);
            // A coin rush lays coinRushTiles tiles plus 3.
            Assert.Equal(Constants.Instance.coinRushTiles + 3, Tiles());
            course.Clear();
            Assert.Equal(0, Tiles());
        }
        finally
        {
            Application.isPlaying = true;
        }
    }

    [Fact]
    public void BackgroundWrapsAndATileHidingTheCarFadesOutAndBack()
    {
        Play.Launch();
        var background = Play.Find<Background>();
        // After 4 s of scrolling, the first background object has wrapped back inside 0 to
        // scrollMax.z.
        Play.Wait(4);
        Assert.InRange(background.objects[0].localPosition.z, 0, background.scrollMax.z);

        var camera = Camera.main.transform.position;
        // A tile halfway between the camera and the car hides the car, so within a frame its mesh
        // switches to the material named "Transparent".
        var tile = PoolManager.Spawn(Constants.Instance.TilePrefabs[0], (camera + Play.Car.transform.position) * 0.5f, Quaternion.identity);
        var mesh = tile.GetComponentsInChildren<MeshRenderer>().First(r => r.name == "TileMesh");
        Engine.Step();
        Assert.Equal("Transparent", mesh.sharedMaterial.name);
        // A theme change while faded shows once the tile is back.
        tile.GetComponent<GroundTile>().ChangeTileColor(1);
        // Moving the tile far up clears the view; after 0.6 s its own material is back, with the
        // offset for tile set 1.
        tile.transform.position += Vector3.up * 100;
        Play.Wait(0.6f);
        Assert.Equal("TileMesh", mesh.sharedMaterial.name);
        Assert.Equal(Constants.Instance.TileColorOffsets[1], mesh.material.GetTextureOffset("_MainTex"));
    }
}
