/*
 * Per-vehicle settings; GetFullName puts a space before each capital in id and trims, so "RedCar"
 * becomes "Red Car".
 */
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

[Serializable]
public class VehicleData
{
	public string id;
	public int index;
	public int grade;
	public bool isSecret;
	public GameObject prefab;

	public ObscuredInt pickRate;

	public float speed = 1f;
	public float steeringSpeed = 1f;

	public string GetFullName()
	{
		return Regex.Replace(id, "([A-Z])", " $1").Trim();
	}
}
