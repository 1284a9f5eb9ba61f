using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

public class GameDataManager : PersistentSingleton<GameDataManager> {

	[SerializeField]
	private TextAsset localeAsset;

	public Font[] fonts;

	public bool onStartInit;

	public static bool Initialized { get; private set; }
	public static bool DataLoaded { get; private set; }

	public static bool TimeCheatingDetected {get; private set;}

	private GameData data;
	private Dictionary<string, VehicleData> vehicles = new Dictionary<string, VehicleData>();
	private Dictionary<string, ShopItemData> shopItems = new Dictionary<string, ShopItemData>();

	protected override void Awake () {
		TimeCheatingDetected = false;		
		base.Awake();
		if (onStartInit) {
			Init();
		}
	}

	public void Init() {
		if (Initialized) return;
		Initialized = true;

		// locale data
		InitDataDictionary(localeAsset.text, out Dictionary<string, LocaleData> localeDic);
		Locale.Init(localeDic);

		if (PlayerPrefs.HasKey(PrefsKeys.Lang)) {
			Locale.SetLang(PlayerPrefs.GetString(PrefsKeys.Lang), false);
		}

		Debug.Log("init vehicles .." + Constants.Instance.vehicles.Count);
		foreach (VehicleData v in Constants.Instance.vehicles) {
			vehicles[v.id] = v;
			Debug.Log("vehicle: " + v.id + "...");
		}
		foreach (ShopItemData s in Constants.Instance.shopItems) {
			shopItems[s.id] = s;
		}
	}


	public void LoadDiskData() {
		LoadData(GameData.LoadFromDisk());
	}

	public void LoadData(GameData data) {
		this.data = data;

		GD.LoadData(data);
		data.IsLoaded = true;

		if (Debug.isDebugBuild) {
			Debug.Log("GameDataManager.LoadData()");
			Debug.Log(data.ToStringFull());
			Debug.Log("data.TotalPlayingTime: " + data.TotalPlayingTime);
		}
	}

	public void ResetData() {
		PlayerPrefs.DeleteAll();
		data.Reset();
		data.ResetUID();
		data.SaveToDisk(false);
	}

	public void AutoSave(bool saveNow=false) {
		if (data.IsDirty || saveNow) {
			data.SaveToDisk(saveNow);
		}
		GameServiceManager.SaveToCloud("Autosaved");
	}
		
	// ------------------------------
	/// <summary>
	/// Gameplay
	/// </summary>
	public void AddCoin(int amount) {
		data.AddCoin(amount);
	}

	public bool SelectVehicle(int index) {
		return data.SelectVehicle(index);
	}

	public void SetPurchase() {
		data.SetPurchase();
		GameManager.Instance.HideBanner();
	}

	// ------------------------------
	/// <summary>
	/// Random vehicle picker
	/// </summary>
	[ContextMenu("TestPick()")]
	private void TestPick() {
		int tryCount = 1000;
		Dictionary<int, int> dic = new Dictionary<int, int>(Constants.Instance.vehicles.Count);

		for(int i = 0; i < tryCount; i++) {
			int r = PickVehicle();
			if (dic.ContainsKey(r)) {
				dic[r]++;
			} else {
				dic[r] = 1;
			}
		}
		List<int> sortedKeys = dic.Keys.ToList();
		sortedKeys.Sort();
		foreach (int key in sortedKeys) {
			print(key + " picked: " + dic[key] + ", rate: " + ((float)dic[key] / tryCount * 100f));
		}
	}

	public bool CanPickByCoin() {
		return GD.HaveCoin(GetPickCost());
	}

	public int PickAndAddVehicle() {
		ObscuredInt price = GetPickCost();
		AddCoin(-price);

		ObscuredInt pickedIndex = PickVehicle();
		data.AddVehicle(pickedIndex);

		Firebase.Analytics.FirebaseAnalytics.LogEvent(
			Firebase.Analytics.FirebaseAnalytics.EventSpendVirtualCurrency,
			new Firebase.Analytics.Parameter[]  {
				new Firebase.Analytics.Parameter(Firebase.Analytics.FirebaseAnalytics.ParameterItemName, "pick"),
				new Firebase.Analytics.Parameter(Firebase.Analytics.FirebaseAnalytics.ParameterVirtualCurrencyName, "coin"),
				new Firebase.Analytics.Parameter(Firebase.Analytics.FirebaseAnalytics.ParameterValue, price)
				}
			);
		return pickedIndex;
	}

	private int PickVehicle() {
		int limit = Constants.Instance.vehicles.Count;
		int accumulated = 0;
		List<int> milestone = new List<int>(limit);
		for(int i = 0; i < limit; i++) {
			milestone.Add(0);
			var v = Constants.Instance.vehicles[i];

			if (v.isSecret) continue;
			if (HaveVehicle(i)) continue;

			accumulated += v.pickRate;
			milestone[i] = accumulated;
		}

		int randomResult = UnityEngine.Random.Range(0, accumulated);

		for(int i = 0; i < milestone.Count; i++) {
			if (milestone[i] == 0) continue;

			if (randomResult < milestone[i]) {
				return i;
			}
		}
		return -1;
	}

	public bool HaveVehicle(int index) {
		return data.unlockedVehicles.Contains(index);
	}

	public bool HasAllPickableVehicles() {
		foreach(VehicleData v in Constants.Instance.vehicles) {
			if (v.isSecret) continue;
			if (HaveVehicle(v.index) == false) {
				return false;
			}
		}
		return true;
	}

	public bool UnlockVehicle(int index, bool isBuy = true) {
		if (HaveVehicle(index)) {
			Debug.LogError("Already owned character: " + index);
			return false;
		}

		return true;
	}

	public int GetPickCost() {
		ObscuredInt price = Constants.Instance.buyCost;
		price = Mathf.Clamp(price + (GD.UnlockedVehicles.Count - 1) * Constants.Instance.buyCostIncPerLevel, Constants.Instance.buyCost, Constants.Instance.buyCostMax);
		return price;
	}

	// ads policy
	public bool IsReadyShowAds() {
		return data.purchased == false && data.TotalPlayingTime.TotalMinutes > 10;
	}

	#if UNITY_EDITOR
	/// <summary>
	/// reset collect extra coin time
	/// </summary>
	public void TestCollectExtraCoin() {
		data.lastCollectedCoinTimeAt = DateTime.UtcNow.AddHours(-25).Ticks;
		AutoSave(true);
	}
	#endif

	internal void TestDaily() {		
		data.lastDailyRewardTimeAt = DateTime.UtcNow.AddHours(-25).Ticks;
		AutoSave(true);
	}

	public bool IsReadyToCollectCoins() {
		var nowTime = DateTime.UtcNow;
		var lastTime = new DateTime(data.lastCollectedCoinTimeAt, DateTimeKind.Utc);
		return ((nowTime - lastTime).TotalMinutes >= Constants.Instance.collectableIntervalMinites);
	}

	public void CheckCollectExtraCoinTime() {		
		data.lastCollectedCoinTimeAt = DateTime.UtcNow.Ticks;
	}
		
	public DateTime GetLastDailyRewardTime() {
		return new DateTime(data.lastDailyRewardTimeAt, DateTimeKind.Utc);
	}

	public DailyRewardResult CheckDailyReward() {		
		var nowTime = DateTime.UtcNow;
		var lastTime = new DateTime(data.lastDailyRewardTimeAt, DateTimeKind.Utc);
		var timeSpan = (nowTime - lastTime);

		DailyRewardResult result = null;

		if (timeSpan.TotalHours >= 24) {

			if (timeSpan.TotalHours > 48) {
				data.dailyRewardDay = 0;
			}
			data.dailyRewardDay++;
			data.lastDailyRewardTimeAt = nowTime.Ticks;

			if (data.dailyRewardDay > 0 && data.dailyRewardDay <= Constants.Instance.dailyRewards.Count) {
				DailyRewardData rewardData = Constants.Instance.dailyRewards[data.dailyRewardDay - 1];
				result = new DailyRewardResult();
				result.day = data.dailyRewardDay;

				// add secret vehicle
				if (rewardData.rewardVehicles.Length > 0) {
					if (HasAllDailyRewardVehicles() == false) {					
						var secretVehicles = new List<int>();
						foreach(int id in rewardData.rewardVehicles) {
							if (HaveVehicle(id) == false) {
								secretVehicles.Add(id);
							}
						}						
						result.rewardVehicle = secretVehicles[UnityEngine.Random.Range(0, secretVehicles.Count)];
						UnlockSecretVehicle(result.rewardVehicle);
					} else {
						result.rewardCoin = rewardData.rewardCoin;
						AddCoin(rewardData.rewardCoin);
					}
				} else if (rewardData.rewardCoin > 0)  {
					result.rewardCoin = rewardData.rewardCoin;
					AddCoin(rewardData.rewardCoin);
				}

				if (data.dailyRewardDay >= Constants.Instance.dailyRewards.Count) {
					data.dailyRewardDay = 0;
					Debug.Log("dailyRewardDay reset.");
				}
			}

			if (result != null && result.rewardVehicle > 0) {
				AutoSave(true);
			} else {
				data.SaveToDisk(true);
			}

		}

		return result;
	}

	public bool HasAllDailyRewardVehicles() {
		DailyRewardData rewardData = Constants.Instance.dailyRewards[5];
		foreach(int v in rewardData.rewardVehicles) {
			if (HaveVehicle(v) == false) return false;
		}
		return true;
	}

	private bool UnlockSecretVehicle(int index) {
		Debug.Log("UnlockSecretVehicle: " + index);
		if (HaveVehicle(index)) {
			Debug.LogError("Already owned character: " + index);
			return false;
		}

		VehicleData vehicle = Constants.Instance.vehicles[index];
		if (vehicle.isSecret == false) {
			Debug.LogError("invalid vehicle: " + index);
			return false;
		}

		data.AddVehicle(index);
		data.SelectVehicle(index);

		return true;
	}

	public void OnTimeCheatingDetected() {
		Debug.LogWarning("OnTimeCheatingDetected()");
		TimeCheatingDetected = true;

		// reset time variables to now
		DateTime now = Constants.Instance.GetNow();
		data.dailyRewardDay = 0;
		data.lastDailyRewardTimeAt = now.Ticks;
		data.itemMagnetExpireAt = now.Ticks;
		data.SaveToDisk(true);
	}

	// ------------------------------
	/// <summary>
	/// Items
	/// </summary>
	public bool SetBestScoreIf(int score) {
		if (score > data.bestScore) {
			data.bestScore = score;
			data.IsDirty = true;
			return true;
		}
		return false;
	}

	public void SetLastScore(int score) {
		data.lastScore = score;
		data.IsDirty = true;
	}

	public bool BuyItem(ItemData itemData) {
		if (itemData.costCoins > 0 && GD.HaveCoin(itemData.costCoins)) {
			AddCoin(-itemData.costCoins);
			AddItem(itemData);

			Firebase.Analytics.FirebaseAnalytics.LogEvent(
				Firebase.Analytics.FirebaseAnalytics.EventSpendVirtualCurrency,
				new Firebase.Analytics.Parameter[]  {
					new Firebase.Analytics.Parameter(Firebase.Analytics.FirebaseAnalytics.ParameterItemName, itemData.id.ToString()),
					new Firebase.Analytics.Parameter(Firebase.Analytics.FirebaseAnalytics.ParameterVirtualCurrencyName, "coin"),
					new Firebase.Analytics.Parameter(Firebase.Analytics.FirebaseAnalytics.ParameterValue, itemData.costCoins)
				}
			);

			return true;
		}
		return false;
	}

	public bool HaveItem(ItemDataType id) {
		switch(id) {
		case ItemDataType.shield:
			return data.itemShield > 0;
		case ItemDataType.wing:
			return data.itemWing > 0;
		case ItemDataType.magnet:
			return data.itemMagnetExpireAt > DateTime.UtcNow.Ticks;
		}
		return false;
	}

	public void UseItem(ItemDataType id) {
		switch(id) {
		case ItemDataType.shield:
			data.itemShield = 0;
			break;
		case ItemDataType.wing:
			data.itemWing = 0;
			break;
		}
		data.IsDirty = true;
	}

	public void AddItem(ItemData itemData) {
		switch(itemData.id) {
		case ItemDataType.shield:
			data.itemShield = 1;
			data.IsDirty = true;
			break;
		case ItemDataType.wing:
			data.itemWing = 1;
			data.IsDirty = true;
			break;
		case ItemDataType.magnet:
			data.itemMagnetExpireAt = DateTime.UtcNow.AddMinutes(10).Ticks;
			data.IsDirty = true;
			break;
		default:
			Debug.LogError("AddItem() invalid: " + itemData.id);
			return;
		}

		AutoSave(true);
	}

	// -----------------------------------------------------

	/// <summary>
	/// Data list (GsheetSync.cs)
	/// </summary>
	private void InitDataList<T>(string text, out List<T> list) {
		list = new List<T>();

		string[][] grid = CSVReader.SplitCsvGrid(text);

		// start from 1 to skip the first row 
		for(int i = 1; i < grid.Length; i++) {
			if (grid[i][0].StartsWith("#")) continue;

			Type[] paramTypes = new Type[] { typeof(string[]) };
			System.Reflection.ConstructorInfo ctorInfo = typeof(T).GetConstructor(paramTypes);
			T item = (T)ctorInfo.Invoke(new object[] {grid[i]});
			list.Add(item);
		}
	}

	private void InitDataDictionary<T>(string text, out Dictionary<string, T> dictionary) {
		dictionary = new Dictionary<string, T>();

		string[][] grid = CSVReader.SplitCsvGrid(text);

		// start from 1 to skip the first row 
		for(int i = 1; i < grid.Length; i++) {
			Type[] paramTypes = new Type[] { typeof(string[]) };
			System.Reflection.ConstructorInfo ctorInfo = typeof(T).GetConstructor(paramTypes);
			T item = (T)ctorInfo.Invoke(new object[] {grid[i]});
			if (dictionary.ContainsKey( grid[i][0] )) {
				Debug.LogWarning("DUPLICATE! " + grid[i][0]);
				dictionary[grid[i][0]] = item;
			} else {
				dictionary.Add(grid[i][0], item);
			}
		}
	}
		
	public ShopItemData OnPurchaseComplete(string productId) {
		if (shopItems.ContainsKey(productId) == false) {
			Debug.LogError("OnPurchaseComplete failed. invalid product: " + productId);
			return null;
		}
		ShopItemData itemData = shopItems[productId];
		if (itemData.removeAds == true) {
			SetPurchase();

		} else if (itemData.coins > 0) {
			AddCoin(itemData.coins);
			GameManager.Instance.PlayCollectCoinsClip();
		}

		return itemData;
	}

	public VehicleData GetVehicle(string id) {
		if (vehicles.ContainsKey(id)) {
			return vehicles[id];
		}

		Debug.LogError("not found vehicle: " + id);
		return null;
	}

}
