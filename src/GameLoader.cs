using CodeStage.AntiCheat.Detectors;
using UnityEngine;

/// <summary>
/// Sits on the scene's first object: loads the locale and the saved progress before the rest of the scene wakes,
/// then starts watching for clock tampering.
/// </summary>
public class GameLoader : MonoBehaviour
{
    void Awake()
    {
        var dataManager = GameDataManager.Instance;
        dataManager.Init();
        dataManager.LoadDiskData();
        TimeCheatingDetector.StartDetection(dataManager.OnTimeCheatingDetected);
    }
}
