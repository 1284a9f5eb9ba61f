/*
 * Keeps the player's progress (coins, scores, unlocked vehicles, reward timers, items) in
 * anti-cheat obscured fields and persists all of it as one semicolon-separated string under a
 * single ObscuredPrefs key. Methods that change progress set the dirty flag, and SaveToDisk writes
 * the packed string and clears it. ToString and FromString share a fixed field order, and
 * FromString reads older versions by skipping fields added later. Playing time is the stored total
 * plus the time elapsed since load or reset.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public class GameData
{
	const string PREFS_DATA = "outrun.data";
	/// <summary>
	/// Written as "v3"; FromString reads field 11 only from version 2 and fields 12 to 14 only from
	/// version 3, so a new field needs a bump here and a matching branch there.
	/// </summary>
	const int VERSION = 3;

	public ObscuredString uid;
	public ObscuredInt coin;
	public ObscuredBool purchased;

	public ObscuredInt bestScore = 0;
	public ObscuredInt lastScore = 0;

	public ObscuredInt selectedVehicle;
	public List<ObscuredInt> unlockedVehicles;

	public ObscuredLong lastDailyRewardTimeAt;
	public ObscuredInt dailyRewardDay;
	public ObscuredLong lastCollectedCoinTimeAt;

	public ObscuredInt itemShield;
	public ObscuredInt itemWing;
	public ObscuredLong itemMagnetExpireAt;

	// non serialises
	public double playingTimeMilliseconds;
	[NonSerialized] private TimeSpan playingTimeSpan;
	[NonSerialized] private DateTime loadedTime;
	[NonSerialized] private bool isDirty = false;
	[NonSerialized] private bool isLoaded = false;

	public GameData()
	{
		// Gives every field its default; uid stays unset until FromString or ResetUID fills it.
		Reset();
	}

	public bool IsDirty
	{
		set
		{
			isDirty = value;
		}
		get
		{
			return isDirty;
		}
	}

	public bool IsLoaded
	{
		set
		{
			isLoaded = value;
		}
		get
		{
			return isLoaded;
		}
	}

	/// <summary>
	/// Leaves uid and the dirty flag untouched, and marks the data as loaded.
	/// </summary>
	public void Reset()
	{
		coin = 0;
		purchased = false;
		bestScore = 0;
		lastScore = 0;

		selectedVehicle = 0;
		unlockedVehicles = new List<ObscuredInt>();
		unlockedVehicles.Add(0);

		// Stored as UTC ticks 23 hours before now, not as zero.
		lastDailyRewardTimeAt = DateTime.UtcNow.AddHours(-23).Ticks;
		dailyRewardDay = 0;

		lastCollectedCoinTimeAt = 0;

		itemShield = 0;
		itemWing = 0;
		itemMagnetExpireAt = 0;
		playingTimeSpan = new TimeSpan();
		loadedTime = DateTime.Now;

		isLoaded = true;
	}

	public void ResetUID()
	{
		uid = DefaultGuidGenerator();
	}

	/// <summary>
	/// Accepts only unlocked vehicles; returns true even when that vehicle is already selected, but
	/// marks dirty only on a real change.
	/// </summary>
	public bool SelectVehicle(int index)
	{
		if (unlockedVehicles.Contains(index))
		{
			var changed = selectedVehicle != index;
			selectedVehicle = index;

			if (changed) isDirty = true;

			return true;
		}

		return false;
	}

	/// <summary>
	/// A zero or negative balance always fails, even for a cost of 0; with 50 coins, a cost of 50
	/// passes and 51 fails.
	/// </summary>
	public bool HaveCoin(int cost)
	{
		if (coin <= 0) return false;
			
		return coin >= cost;
	}

	/// <summary>
	/// Negative amounts spend coins, with no floor at zero; an amount of 0 leaves the dirty flag as
	/// it is.
	/// </summary>
	public void AddCoin(int amount)
	{
		if (amount == 0) return;

		coin = coin + amount;
		isDirty = true;
	}

	public void SetPurchase()
	{
		purchased = true;
		isDirty = true;
	}

	/// <summary>
	/// Returns true only when the index was not yet unlocked; a duplicate is ignored without
	/// marking dirty.
	/// </summary>
	public bool AddVehicle(int index)
	{
		if (!unlockedVehicles.Contains(index))
		{
			unlockedVehicles.Add(index);
			isDirty = true;

			return true;
		}

		return false;
	}

	/// <summary>
	/// With saveNow the prefs are flushed at once; either way the dirty flag is cleared after
	/// writing.
	/// </summary>
	public void SaveToDisk(bool saveNow = false)
	{
		playingTimeMilliseconds = TotalPlayingTime.TotalMilliseconds;

		ObscuredPrefs.SetString(PREFS_DATA, this.ToString());
		if (Debug.isDebugBuild)
		{
			Debug.Log("GameData.SaveToDisk()");
			Debug.Log(ToStringFull());
		}
		if (saveNow)
		{
			ObscuredPrefs.Save();
		}

		isDirty = false;
	}

	public static GameData LoadFromDisk()
	{
		return FromString(ObscuredPrefs.GetString(PREFS_DATA));
	}

	#region Packer

	private static Converter<ObscuredInt, string> Idata = (ObscuredInt value) => { return value.ToString(); };

	// data to string
	// first field is the version, prefixed with "v"
	// VERSION;ms;uid;coin;purchased;selectedVehicle;unlockedVehicles;lastScore;bestScore;lastDailyRewardTimeAt;dailyRewardDay;lastCollectedCoinTimeAt;itemShield;itemWing;itemMagnetExpireAt
	public override string ToString()
	{
		var data = "v" + VERSION; // version
		data += ";" + TotalPlayingTime.TotalMilliseconds;
		data += ";" + uid;
		data += ";" + coin.ToString();
		data += ";" + purchased;
		data += ";" + selectedVehicle.ToString();
		var convertedList = unlockedVehicles.ConvertAll<string>(Idata);
		// Vehicles 0, 2 and 5 become "0,2,5", which FromString splits back on commas.
		data += ";" + string.Join(",", convertedList.ToArray());
		data += ";" + lastScore.ToString();
		data += ";" + bestScore.ToString();

		data += ";" + lastDailyRewardTimeAt.ToString();
		data += ";" + dailyRewardDay.ToString();

		data += ";" + lastCollectedCoinTimeAt.ToString();

		data += ";" + itemShield.ToString();
		data += ";" + itemWing.ToString();

		data += ";" + itemMagnetExpireAt.ToString();
		return data;
	}

	/// <summary>
	/// Labels each packed field for debug logging; the labels follow ToString's 15-field order, so
	/// both must change together.
	/// </summary>
	public string ToStringFull()
	{
		var data = ToString();
		var fields = data.Split(';');
		var dump = string.Empty;

		var i = 0;
		dump += "VERSION: " + fields[i++] + "\n";
		dump += "TotalPlayingTime: " + fields[i++] + "\n";
		dump += "uid: " + fields[i++] + "\n";
		dump += "coin: " + fields[i++] + "\n";
		dump += "purchased: " + fields[i++] + "\n";
		dump += "selectedVehicle: " + fields[i++] + "\n";
		dump += "unlockedVehicles: " + fields[i++] + "\n";
		dump += "lastScore: " + fields[i++] + "\n";
		dump += "bestScore: " + fields[i++] + "\n";

		dump += "lastDailyRewardTimeAt: " + fields[i++] + "\n";
		dump += "dailyRewardDay: " + fields[i++] + "\n";

		dump += "lastCollectedCoinTimeAt: " + fields[i++] + "\n";

		dump += "itemShield: " + fields[i++] + "\n";
		dump += "itemWing: " + fields[i++] + "\n";
		dump += "itemMagnetTimeAt: " + fields[i++] + "\n";
		return dump;
	}

	internal static string DefaultGuidGenerator()
	{
		// Local clock ticks as lowercase hexadecimal text.
		return string.Format("{0:X}", DateTime.Now.Ticks).ToLower();
	}

	public static GameData FromString(string s)
	{
		var data = new GameData();
		data.loadedTime = DateTime.Now;

		var fields = s.Split(';');
		// Without the "v" prefix nothing is parsed: an error is logged and defaults with a new uid
		// are returned.
		if (!fields[0].StartsWith("v"))
		{
			Debug.LogError("Failed to parse game progress from: " + s);
			data.ResetUID();
			return data;
		}

		var version = Convert.ToInt32(fields[0].Substring(1)); // version
		var ms = double.Parse(fields[1]);
		// Playing time restarts from load: stored milliseconds, clamped to zero if negative, plus
		// time since loadedTime.
		data.playingTimeSpan = TimeSpan.FromMilliseconds((ms > 0) ? ms : 0);
		data.uid = fields[2];
		data.coin = Convert.ToInt32(fields[3]);
		data.purchased = Convert.ToBoolean(fields[4]);
		data.selectedVehicle = Convert.ToInt32(fields[5]);

		var strList = fields[6].Split(',');
		var intList = Array.ConvertAll(strList, value => (ObscuredInt)Convert.ToInt32(value));

		data.unlockedVehicles = new List<ObscuredInt>(intList);
		data.lastScore = Convert.ToInt32(fields[7]);
		data.bestScore = Convert.ToInt32(fields[8]);

		data.lastDailyRewardTimeAt = Convert.ToInt64(fields[9]);
		data.dailyRewardDay = Convert.ToInt32(fields[10]);

		// Older data keeps Reset defaults for later fields; "v1" data leaves
		// lastCollectedCoinTimeAt and all three items at 0.
		if (version >= 2)
		{
			data.lastCollectedCoinTimeAt = Convert.ToInt64(fields[11]);
		}

		if (version >= 3)
		{
			data.itemShield = Convert.ToInt32(fields[12]);
			data.itemWing = Convert.ToInt32(fields[13]);
			data.itemMagnetExpireAt = Convert.ToInt64(fields[14]);
		}

		return data;
	}

	// To Binary
	public byte[] ToBytes()
	{
		// Packed text goes through CryptoUtils.AES256Encrypt, then to bytes with Encoding.Default;
		// FromBytes undoes the two steps in reverse order.
		return System.Text.Encoding.Default.GetBytes(CryptoUtils.AES256Encrypt(this.ToString()));
	}

	public static GameData FromBytes(byte[] byteData)
	{
		return FromString(CryptoUtils.AES256Decrypt(System.Text.Encoding.Default.GetString(byteData)));
	}

	#endregion Packer

	#region getter

	/// <summary>
	/// Stored time plus wall time since load; loaded with 60000 ms and read 30 s later, it returns
	/// 90 s.
	/// </summary>
	public TimeSpan TotalPlayingTime
	{
		get
		{
			var diff = DateTime.Now.Subtract(loadedTime);
			return playingTimeSpan.Add(diff);
		}
	}
	#endregion
}
