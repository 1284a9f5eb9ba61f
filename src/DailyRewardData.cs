/*
 * Daily reward records: each day's coin amount and vehicle list, plus a result carrying one coin
 * amount and one vehicle.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

[System.Serializable]
public class DailyRewardData
{
    public int day;
    public ObscuredInt rewardCoin;
    public ObscuredInt[] rewardVehicles;
}

public class DailyRewardResult
{
    public int day;
    public ObscuredInt rewardCoin;
    public ObscuredInt rewardVehicle;
}
