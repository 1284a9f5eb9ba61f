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
    public static string NewSaveFolder() => Path.Combine(Path.GetTempPath(), "outrun-tests", Guid.NewGuid().ToString("N"));

    public static string Launch(string saveFolder = null, bool debug = false)
    {
        saveFolder ??= NewSaveFolder();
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
    public static GameDataManager Data => GameDataManager.Instance;
    public static Outrun.MyCarController Car => GameManager.Instance._players[0];

    /// <summary>The text shown by the scene object of that name.</summary>
    public static string Text(string name) => Engine.SceneComponents().OfType<UnityEngine.UI.Text>().First(t => t.name == name).text;

    /// <summary>The start button, then the Ready/SET countdown until the car drives.</summary>
    public static void StartRun()
    {
        UI.startButton.onClick.Invoke();
        Wait(2.05f);
    }

    /// <summary>Holds the right half of the screen for a quarter turn, so the car drives off the road.</summary>
    public static void DriveOff()
    {
        Engine.Touch(1000, 960);
        Wait(0.6f);
        Engine.Release();
        Wait(2f);
    }

    /// <summary>What the game writes to the console while the action runs.</summary>
    public static string Log(Action action)
    {
        var output = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        try { action(); }
        finally { Console.SetOut(output); }
        return log.ToString();
    }
}
