/*
 * Shop product: an id and its reward of coins and an ads-removal flag.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System;

[Serializable]
public class ShopItemData
{
	public string id;

	// reward
	public ObscuredInt coins;
	public ObscuredBool removeAds;
}
