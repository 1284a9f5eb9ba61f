/*
 * Static read access to the single GameData passed to LoadData. Every member except IsLoaded reads
 * through _data, so any of them throws a NullReferenceException if LoadData has not run.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System;
using System.Collections.Generic;
using UnityEngine;

public class GD
{
    private static GameData _data;

    public static bool IsLoaded {  get { return _data != null && _data.IsLoaded; } }

    public static string UID { get { return _data.uid; } }
    public static int Coin { get { return _data.coin; } }
    public static int SelectedVehicle { get { return _data.selectedVehicle; } }
    public static List<ObscuredInt> UnlockedVehicles { get { return _data.unlockedVehicles; } }
    /// <summary>
    /// Counts the entries of the unlocked vehicle list.
    /// </summary>
    public static int TotalVehicles { get { return _data.unlockedVehicles.Count; } }

    public static bool HaveCoin(int cost) { return _data.HaveCoin(cost); }

    public static bool HasPurchased { get { return _data.purchased; } }

    public static byte[] ToBytes()
    {
        return _data.ToBytes();
    }

    public static TimeSpan TotalPlayingTime { get { return _data.TotalPlayingTime; } }

    public static ObscuredInt BestScore { get { return _data.bestScore; } }

    public static ObscuredInt LastScore { get { return _data.lastScore; } }

    public static ObscuredLong MagnetExpireAt { get { return _data.itemMagnetExpireAt; } }

    /// <summary>
    /// Subtracts current UTC ticks from the stored expiry, so an expiry 30 seconds ahead gives 30
    /// and a past one gives a negative value.
    /// </summary>
    public static double MagnetLeftSeconds {  get { return new TimeSpan(MagnetExpireAt - DateTime.UtcNow.Ticks).TotalSeconds; } }

    public static void LoadData(GameData data)
    {
        _data = data;
    }
}
