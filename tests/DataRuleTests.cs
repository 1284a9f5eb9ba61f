/*
 * Tests for the profile and data rules that run without driving the scene: the semicolon-separated
 * save text and its older versions, the encrypted save bytes, coin and vehicle ownership,
 * random-pick pricing, the daily-reward streak, CSV splitting and localisation. The pick and
 * daily-reward tests launch the game and hand a new profile to GameDataManager.Instance through
 * LoadData, so GD and the manager work on it. Constants.Instance and Locale are shared between
 * tests, so changes to them are undone in finally blocks.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using Xunit;

public class DataRuleTests
{
    /// <summary>
    /// Fields in order: version, playing time in milliseconds, uid, coins, purchased, selected
    /// vehicle, comma-separated unlocked vehicles, last score, best score, last daily reward time,
    /// daily reward day, last coin collection time, shield, wing and magnet expiry.
    /// </summary>
    const string Save = "v3;60000;uid-1;42;True;2;0,2;7;9;111;3;222;1;1;333";

    static GameDataManager Gdm => GameDataManager.Instance;

    /// <summary>
    /// Drops the version and the playing time, so saves are compared on the profile fields alone;
    /// the playing time keeps counting after a load.
    /// </summary>
    static string[] Fields(string s) => s.Split(';').Skip(2).ToArray();

    [Fact]
    public void SaveTextKeepsEveryFieldAndReadsOlderVersions()
    {
        var d = GameData.FromString(Save);
        Assert.Equal("uid-1", (string)d.uid);
        Assert.True(d.purchased);
        Assert.Equal(new[] { 0, 2 }, d.unlockedVehicles.Select(v => (int)v));
        Assert.Equal(new long[] { 42, 2, 7, 9, 111, 3, 222, 1, 1, 333 }, new long[] { d.coin, d.selectedVehicle,
            d.lastScore, d.bestScore, d.lastDailyRewardTimeAt, d.dailyRewardDay, d.lastCollectedCoinTimeAt,
            d.itemShield, d.itemWing, d.itemMagnetExpireAt });
        // The loaded 60000 ms go on counting from the load, hence a range and not an exact value.
        Assert.InRange(d.TotalPlayingTime.TotalMilliseconds, 60000, 70000);
        var back = d.ToString().Split(';');
        // ToString writes the running playing time, so that field is set back to the saved value
        // before the whole line is compared.
        back[1] = "60000";
        Assert.Equal(Save, string.Join(";", back));

        // v1 has 11 fields, v2 adds field 11; a negative playing time counts as zero.
        var v1 = GameData.FromString("v1;-5000;u;1;False;0;0;0;0;111;1");
        Assert.InRange(v1.TotalPlayingTime.TotalSeconds, 0, 60);
        Assert.Equal(0L, (long)v1.lastCollectedCoinTimeAt);
        var v2 = GameData.FromString("v2;0;u;1;False;0;0;0;0;111;1;222");
        Assert.Equal(new long[] { 222, 0, 0, 0 }, new long[] { v2.lastCollectedCoinTimeAt, v2.itemShield, v2.itemWing, v2.itemMagnetExpireAt });

        // Text that does not parse yields a new profile with a fresh uid and only vehicle 0
        // unlocked.
        var fresh = GameData.FromString("garbage");
        Assert.False(string.IsNullOrEmpty(fresh.uid));
        Assert.Equal(new[] { 0 }, fresh.unlockedVehicles.Select(v => (int)v));
    }

    [Fact]
    public void SaveBytesAreTheSaveTextUnderAesWithTheConstantsKey()
    {
        var d = GameData.FromString(Save);
        // ToBytes encrypts the v3 save text with AES-CBC under the UTF-8 bytes of sercetKey and
        // sercetIV, then returns the Base64 of the ciphertext as UTF-8 bytes; the test undoes
        // these steps in reverse order.
        var bytes = d.ToBytes();
        var text = Encoding.UTF8.GetString(bytes);
        Assert.DoesNotContain("uid-1", text);
        using var aes = Aes.Create();
        aes.Key = Encoding.UTF8.GetBytes((string)Constants.Instance.sercetKey);
        var plain = Encoding.UTF8.GetString(aes.DecryptCbc(Convert.FromBase64String(text), Encoding.UTF8.GetBytes((string)Constants.Instance.sercetIV)));
        Assert.StartsWith("v3;", plain);
        Assert.Equal(Fields(Save), Fields(plain));
        Assert.Equal(Fields(Save), Fields(GameData.FromBytes(bytes).ToString()));
    }

    [Fact]
    public void CoinsAndVehiclesFollowTheProfileRules()
    {
        var d = new GameData();
        // With zero coins, even HaveCoin(0) is false.
        Assert.False(d.HaveCoin(0));
        d.AddCoin(0);
        // Adding zero coins leaves the profile unchanged, so it is not marked dirty.
        Assert.False(d.IsDirty);
        d.AddCoin(5);
        Assert.True(d.IsDirty);
        Assert.True(d.HaveCoin(5));
        Assert.False(d.HaveCoin(6));
        // A vehicle must be unlocked before it can be selected, and a duplicate unlock is refused.
        Assert.False(d.SelectVehicle(3));
        Assert.True(d.AddVehicle(3));
        Assert.False(d.AddVehicle(3));
        Assert.Equal(new[] { 0, 3 }, d.unlockedVehicles.Select(v => (int)v));
        Assert.True(d.SelectVehicle(3));
        Assert.Equal(3, (int)d.selectedVehicle);
    }

    [Fact]
    public void PickCostGrowsAndPicksAreNewAndNotSecret()
    {
        Play.Launch();
        var c = Constants.Instance;
        var d = new GameData();
        d.AddCoin(100000);
        Gdm.LoadData(d);
        // Even a secret vehicle with a pick rate is never picked.
        var secret = c.vehicles.First(v => v.isSecret);
        int rate = secret.pickRate;
        try
        {
            // The rate is raised only for this loop and restored in finally, since
            // Constants.Instance is shared with the other tests.
            secret.pickRate = 1000;
            while (!Gdm.HasAllPickableVehicles())
            {
                int cost = Gdm.GetPickCost(), coins = GD.Coin, owned = d.unlockedVehicles.Count;
                // The cost grows by buyCostIncPerLevel for each owned vehicle beyond the first:
                // with one owned it is buyCost, with three it is buyCost + 2 × buyCostIncPerLevel.
                Assert.Equal(c.buyCost + (owned - 1) * c.buyCostIncPerLevel, cost);
                int picked = Gdm.PickAndAddVehicle();
                Assert.Equal(owned + 1, d.unlockedVehicles.Count);
                Assert.False(c.vehicles[picked].isSecret);
                Assert.Equal(coins - cost, GD.Coin);
            }
        }
        finally
        {
            secret.pickRate = rate;
        }
        // Twenty more ids (10 to 29) push the formula past the ceiling, where the cost stays at
        // buyCostMax.
        d.unlockedVehicles.AddRange(Enumerable.Range(10, 20).Select(i => (ObscuredInt)i));
        Assert.Equal((int)c.buyCostMax, Gdm.GetPickCost());
    }

    [Fact]
    public void DailyRewardCountsDaysAndGivesSecretVehiclesOnDaySix()
    {
        Play.Launch();
        var rewards = Constants.Instance.dailyRewards;
        var d = new GameData();
        Gdm.LoadData(d);
        // Sets the stored day count and the time of the last claim, then asks the manager whether
        // a reward is due.
        DailyRewardResult Claim(int day, double hoursAgo)
        {
            d.dailyRewardDay = day;
            d.lastDailyRewardTimeAt = DateTime.UtcNow.AddHours(-hoursAgo).Ticks;
            return Gdm.CheckDailyReward();
        }

        // 23 hours after the last claim, no reward is due yet.
        Assert.Null(Claim(2, 23));
        // After 30 hours, day 3 follows a stored 2. Its coins come from rewards[2], the zero-based
        // entry for that day, are paid into the profile, and the claim time is stamped as now.
        var r = Claim(2, 30);
        Assert.Equal(3, r.day);
        Assert.Equal((int)rewards[2].rewardCoin, (int)r.rewardCoin);
        Assert.Equal((int)rewards[2].rewardCoin, GD.Coin);
        Assert.InRange(DateTime.UtcNow.Ticks - d.lastDailyRewardTimeAt, 0, TimeSpan.TicksPerMinute);
        // After 50 hours the streak restarts at day 1, and claiming the final day resets the
        // stored day to 0.
        Assert.Equal(1, Claim(2, 50).day);
        Assert.Equal(rewards.Count, Claim(rewards.Count - 1, 30).day);
        Assert.Equal(0, (int)d.dailyRewardDay);

        int coins = GD.Coin;
        var secrets = rewards[5].rewardVehicles;
        // The eight passes cycle which secret vehicle is already owned, by i % secrets.Length;
        // these claims pay no coins.
        for (int i = 0; i < 8; i++)
        {
            // With one secret vehicle owned, day 6 unlocks and selects another.
            d.unlockedVehicles.RemoveAll(secrets.Contains);
            d.unlockedVehicles.Add(secrets[i % secrets.Length]);
            r = Claim(5, 30);
            Assert.Equal(6, r.day);
            Assert.Contains(r.rewardVehicle, secrets);
            Assert.NotEqual(secrets[i % secrets.Length], r.rewardVehicle);
            Assert.True(Gdm.HaveVehicle(r.rewardVehicle));
            Assert.Equal((int)r.rewardVehicle, GD.SelectedVehicle);
        }
        Assert.Equal(coins, GD.Coin);
        // After the last pass, day 6 yields no vehicle (0) and pays rewards[5].rewardCoin instead.
        r = Claim(5, 30);
        Assert.Equal(0, (int)r.rewardVehicle);
        Assert.Equal(coins + rewards[5].rewardCoin, GD.Coin);
    }

    [Fact]
    public void CsvSplitsQuotedCellsAndSkipsEmptyLines()
    {
        // CRLF and LF both end a row and blank rows are dropped. Quoted cells keep commas and
        // newlines, a doubled quote becomes one, and a trailing comma gives an empty last cell.
        var grid = CSVReader.SplitCsvGrid("id,text\r\n\r\na,\"x, \"\"y\"\"\"\n\nb,\"1\n2\",\r\n");
        Assert.Equal(new[] { new[] { "id", "text" }, new[] { "a", "x, \"y\"" }, new[] { "b", "1\n2", "" } }, grid);
    }

    [Fact]
    public void LocaleFormatsFallsBackToTheIdAndSavesTheLanguageOnlyWhenAsked()
    {
        Play.Launch();
        try
        {
            // Get fills its arguments into the text, and an unknown id comes back as itself.
            Assert.Equal("Continue for 100 coins", Locale.Get("continue.cost", 100));
            Assert.Equal("no.such.id", Locale.Get("no.such.id"));
            // A false second argument switches the language without writing it to PlayerPrefs.
            Locale.SetLang("ja", false);
            Assert.Equal("100コインでコンティニュー", Locale.Get("continue.cost", 100));
            Assert.False(PlayerPrefs.HasKey(PrefsKeys.Lang));
            Locale.SetLang("ko", true);
            // An unknown code leaves the current language, and the saved "ko", in place.
            Locale.SetLang("xx", true);
            Assert.Equal("100 코인으로 계속", Locale.Get("continue.cost", 100));
            Assert.Equal("ko", PlayerPrefs.GetString(PrefsKeys.Lang));
        }
        finally
        {
            // Locale is static, so English is restored unsaved for the tests that follow.
            Locale.SetLang("en", false);
        }
    }
}
