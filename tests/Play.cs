using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Plays the example's scene the way its start command does: a save folder of its own, frames of game time.
/// </summary>
public static class Play
{
    public static string Launch(string saveFolder = null, bool debug = false)
    {
        saveFolder ??= Path.Combine(Path.GetTempPath(), "outrun-tests", Guid.NewGuid().ToString("N"));
        Application.persistentDataPath = saveFolder;
        Debug.isDebugBuild = debug;
        UnityEngine.Random.InitState(7);
        Engine.Exceptions.Clear();
        GameScene.Load();
        Engine.Step();
        return saveFolder;
    }

    public static void Wait(float seconds)
    {
        for (int i = (int)Math.Round(seconds * 60); i > 0; i--) Engine.Step();
    }

    public static T Find<T>() where T : Component => Engine.SceneComponents().OfType<T>().First();

    public static UIGame UI => GameManager.Instance.ui;
}
