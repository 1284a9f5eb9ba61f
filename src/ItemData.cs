/*
 * Shop item entry pairing an item type with an obscured coin cost and an isUse flag.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System;

[Serializable]
public class ItemData
{
	public ItemDataType id;

	public ObscuredInt costCoins;

	public bool isUse = true;
}
