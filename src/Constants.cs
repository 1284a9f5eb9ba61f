/*
 * Keeps the game's tuning numbers, prefabs and data lists in one ScriptableSingleton asset that
 * other code reads through Constants.Instance, with many values held in the anti-cheat library's
 * obscured types. GetNow asks an NTP server for the current time and falls back to the device
 * clock.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System;
using System.Collections.Generic;
using UnityEngine;
using Util;

public class Constants : ScriptableSingleton<Constants>
{
    public ObscuredString googlePlayStoreMarketURL;
    public ObscuredString appStoreMarketURL;
    public ObscuredString companyURL;
    public ObscuredString email;

    public ObscuredString sercetKey;
    public ObscuredString sercetIV;

    public GameObject[] TilePrefabs;
    public Vector2[] TileColorOffsets;
    public Vector2[] RoadColorOffsets;
    public Color[] backgroundColors;
    public GameObject CoinPrefab;
    public GameObject[] StaticObstacles;
    public List<VehicleData> vehicles;

    public List<ShopItemData> shopItems;

    public List<DailyRewardData> dailyRewards;

    public List<ItemData> items;

    public bool enableAppLovin;

    public float FallingTimeCounter = 0.7f;
    /// <summary>
    /// Spacing along a tile's forward axis between neighbouring coins; Course places up to five
    /// coins at multiples of it.
    /// </summary>
    public float CoinSpawnRange = 3;
    public float CoinSpawnPosYOffset = 1.1f;
    public ObscuredInt buyCost = 200;
    public ObscuredInt buyCostIncPerLevel = 50;
    public ObscuredInt buyCostMax = 1000;
    public ObscuredInt continueCost = 100;
    public ObscuredInt collectableIntervalMinites = 1;
    public ObscuredInt goldCoinValue = 5;
    public ObscuredFloat continueRate = 0.6f;
    /// <summary>
    /// Tiles show their fences while the best score is below this value.
    /// </summary>
    public ObscuredInt newbieScoreMin = 20;
    public ObscuredFloat magnetDuration = 600;

    public int RandomCourseCountPer = 3;
    public int RandomCourseInterval = 5;

    public ObscuredInt coinRushInterval = 6;
    public ObscuredInt coinRushTiles = 3;

    /// <summary>
    /// Course scales grid coordinates by these, x and z by TileSize and y by TileHeight, so with
    /// the defaults cell (1, 2, 3) sits at world (20, 10, 60).
    /// </summary>
    public float TileSize = 20f;
    public float TileHeight = 5f;
    public int TileChangeInterval = 10;

    /// <summary>
    /// Returns the online time added to a 1900 UTC reference. Fractional milliseconds are dropped
    /// by the long cast. A failed lookup answers a negative value; the device's UTC time stands in then.
    /// </summary>
    public DateTime GetNow()
    {
        var milliseconds = CodeStage.AntiCheat.Detectors.TimeCheatingDetector.GetOnlineTime("pool.ntp.org");
        if (milliseconds < 0)
            return DateTime.UtcNow;
        var epoch = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        var milliSec = new TimeSpan((long)milliseconds * TimeSpan.TicksPerMillisecond);

        return epoch + milliSec;
    }
}
