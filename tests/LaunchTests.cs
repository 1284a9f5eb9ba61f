using UnityEngine;
using Xunit;

public class LaunchTests
{
    [Fact]
    public void LaunchShowsTitleWithSavedProgress()
    {
        var folder = Play.Launch();
        PersistentSingleton<GameDataManager>.Instance.AddCoin(250);
        PersistentSingleton<GameDataManager>.Instance.SetLastScore(12);
        PersistentSingleton<GameDataManager>.Instance.SetBestScoreIf(30);
        PersistentSingleton<GameDataManager>.Instance.AutoSave(true);

        Play.Launch(folder);

        var ui = Play.UI;
        Assert.Equal("Grid Driver", ui.titleText.text);
        Assert.Equal("12", ui.lastScoreText.text);
        Assert.Equal("30", ui.bestScoreText.text);
        Assert.True(ui.endGamePanel.gameObject.activeSelf);
        Assert.Equal("RedRoadster", GameManager.Instance._players[0].name);
        Assert.Contains(Object.FindObjectsOfType<GroundTile>(), t => t.transform.position == Vector3.zero);
        Assert.Empty(Engine.Exceptions);
    }
}
