using UnityEngine;

/// <summary>
/// The vehicle index of one carousel model.
/// </summary>
public class VehicleInfo : MonoBehaviour
{
    public int index;
}
