using System;
using System.Linq;
using Outrun;
using UnityEngine;
using Xunit;
using Dir = GroundTile.Direction;
using Object = UnityEngine.Object;

public class CourseRuleTests
{
    static Course NewCourse()
    {
        Play.Launch();
        TrackManager.Instance.ClearCources();
        return new GameObject("Test Course").AddComponent<Course>();
    }

    static CourseData Data(int coins, int cooldown, int[] obstacles, params Dir[] dirs) =>
        new CourseData { coins = coins, obstaclesCooldown = cooldown, obstacles = obstacles, directions = dirs.ToList() };

    // Index of the course tile whose cell holds p, or -1.
    static int TileAt(GroundTile[] tiles, Vector3 p) =>
        Array.FindIndex(tiles, t => Mathf.Abs(t.transform.position.x - p.x) < 10 && Mathf.Abs(t.transform.position.z - p.z) < 10);

    [Fact]
    public void TilesStepAcrossTheGridAndTurnsWrapTheHeading()
    {
        var c = Constants.Instance;
        var course = NewCourse();
        var data = Data(0, 0, new int[0], Dir.forward, Dir.right, Dir.up, Dir.forward, Dir.left, Dir.down);
        course.Load(data, new Vector3(2, 1, -1), new Vector3(0, 270, 0));

        var cells = new[] { (2, 1, -1), (1, 1, -1), (1, 1, 0), (1, 2, 1), (1, 2, 2), (0, 2, 2) };
        var tiles = course.GetComponentsInChildren<GroundTile>();
        Assert.Equal(cells.Select(p => new Vector3(p.Item1 * c.TileSize, p.Item2 * c.TileHeight, p.Item3 * c.TileSize)), tiles.Select(t => t.transform.position));
        Assert.Equal(new[] { 270, 270, 0, 0, 0, 270 }.Select(a => Quaternion.Euler(0, a, 0) * Vector3.forward), tiles.Select(t => t.transform.forward));
        Assert.Equal(tiles[0].transform.position, course.transform.position);
        // right from 270 gives 0, left from 0 gives 270
        Assert.Equal(new Vector3(-1, 1, 2), data.nextPosition);
        Assert.Equal(new Vector3(0, 270, 0), data.nextAngle);
    }

    [Fact]
    public void CoinsAndObstaclesGoOnlyWhereTheCourseAllows()
    {
        var course = NewCourse();
        for (int seed = 0; seed < 20; seed++)
        {
            UnityEngine.Random.InitState(seed);
            var data = Data(8, 1, new[] { 3, 1, 0, 2 }, Dir.forward, Dir.forward, Dir.right, Dir.forward, Dir.jump,
                Dir.forward, Dir.forward, Dir.left, Dir.right, Dir.left);
            course.Load(data, new Vector3(10, 0, 10), Vector3.zero);
            var tiles = course.GetComponentsInChildren<GroundTile>();

            var coins = Object.FindObjectsOfType<Coin>().ToLookup(k => TileAt(tiles, k.transform.position), k => (int)k.Coins);
            // The count is spent by the end; a tile's group may overshoot it by two.
            Assert.InRange(coins.Sum(g => g.Count()), data.coins, data.coins + 2);
            for (int i = 0; i < tiles.Length; i++)
            {
                var dir = data.directions[i];
                var expected = i == 0 || dir == Dir.jump ? new int[0]
                    : dir == Dir.forward ? new[] { 1, 1, 1 } : new[] { (int)Constants.Instance.goldCoinValue };
                Assert.True(!coins[i].Any() || coins[i].SequenceEqual(expected));
            }

            var placed = Object.FindObjectsOfType<ObstacleObject>().Select(o => (tile: TileAt(tiles, o.transform.position), type: o.name[9] - '0'))
                .OrderBy(o => o.tile).ToArray();
            Assert.All(placed, o => Assert.True(o.tile > 0 && data.directions[o.tile] == Dir.forward));
            Assert.Equal(data.obstacles.Take(placed.Length), placed.Select(o => o.type));
        }

        // A coin rush: rows of five with side copies on the boosters after the first, none on the three closing tiles.
        course.LoadCoinRush(new Vector3(10, 0, 10), Vector3.zero, 0);
        var rush = course.GetComponentsInChildren<GroundTile>();
        var rushCoins = Object.FindObjectsOfType<Coin>().ToLookup(k => TileAt(rush, k.transform.position));
        Assert.Equal(new[] { 0, 15, 15, 0, 0, 0 }, Enumerable.Range(0, rush.Length).Select(i => rushCoins[i].Count()));
    }

    [Fact]
    public void ObstacleCooldownSkipsATileAfterItsRunUnlessZero()
    {
        var course = NewCourse();
        foreach (var (cooldown, pattern) in new[] { (0, "XXXXXX"), (2, "XX_XX_") })
        {
            // As many obstacles as forward tiles after the first: every allowed tile gets one.
            course.Load(Data(0, cooldown, new[] { 3, 2, 1, 0, 3, 2 }, Enumerable.Repeat(Dir.forward, 7).ToArray()), new Vector3(10, 0, 10), Vector3.zero);
            var tiles = course.GetComponentsInChildren<GroundTile>();
            var used = Object.FindObjectsOfType<ObstacleObject>().Select(o => TileAt(tiles, o.transform.position)).ToList();
            Assert.Equal(pattern, string.Concat(Enumerable.Range(1, 6).Select(i => used.Contains(i) ? 'X' : '_')));
        }
    }

    static bool Crash(int best, int score, bool debug = false)
    {
        Play.Launch(debug: debug);
        GameDataManager.Instance.SetBestScoreIf(best);
        GameManager.Instance.StartGame();
        GameManager.Instance.AddScore(score);
        GameManager.Instance.GameOver();
        Play.Wait(1.1f);
        bool offered = Play.UI.continueScreen.gameObject.activeSelf;
        // Without a continue the end-game path saves the score at once.
        Assert.Equal(offered ? 0 : score, (int)GD.LastScore);
        return offered;
    }

    [Fact]
    public void ContinueNeedsBothScoreThresholdsUnlessDebug()
    {
        // newbieScoreMin 20, continueRate 0.6
        Assert.False(Crash(0, Constants.Instance.newbieScoreMin - 1));
        Assert.False(Crash(100, 59));
        Assert.True(Crash(100, 61));
        Assert.True(Crash(0, 0, debug: true));
    }

    [Fact]
    public void TileSetsChangeInBlocksOfTheIntervalAndCycle()
    {
        Play.Launch();
        var c = Constants.Instance;
        int interval = c.TileChangeInterval;
        var offsets = c.TileColorOffsets;
        try
        {
            c.TileChangeInterval = 3;
            c.TileColorOffsets = new Vector2[4];
            Assert.Equal(new[] { 0, 0, 1, 1, 1, 2, 2, 2, 3, 3, 3, 0, 0, 0 }, Enumerable.Range(0, 14).Select(GameManager.Instance.GetTileIndex));
        }
        finally
        {
            c.TileChangeInterval = interval;
            c.TileColorOffsets = offsets;
        }
    }
}
