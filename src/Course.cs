/*
 * Builds one stretch of track from a CourseData, at runtime from the pool or in the editor with
 * Instantiate. Load and LoadCoinRush place the root from grid coordinates, and each direction then
 * goes through SpawnTile, which places a tile at Data.nextPosition and may add coins and an
 * obstacle, and UpdateNextPlaceInfo, which moves that grid cursor and heading on. The left*
 * counters are reset before spawning and counted down per tile, coin and obstacle to spread the
 * course's budgets over its length. ClearObjects returns the spawned objects before a rebuild.
 */
using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using MoreMountains.Tools;
using UnityEngine;
using Util;
using Random = UnityEngine.Random;

public class Course : MonoBehaviour
{
    public CourseData Data;
    public int TrackIndex { get; set; }
    private List<GroundTile> tiles = new List<GroundTile>();
    /// <summary>
    /// Coins still out; a coin removes itself through OnCollectCoin, so ClearObjects leaves it
    /// alone.
    /// </summary>
    private List<GameObject> dropCoins = new List<GameObject>();
    private List<GameObject> obstacles = new List<GameObject>();

    private Transform checkpoint;
    /// <summary>
    /// Counts down once per spawned tile from Data.directions.Count; the coin check weighs the coin
    /// budget against it.
    /// </summary>
    private int leftTiles;
    private int leftCoins;
    private int leftObstacles;
    private int leftForwardTiles;
    /// <summary>
    /// Obstacles placed since the last skipped tile; once it reaches Data.obstaclesCooldown the
    /// next forward tile gets none and the count restarts.
    /// </summary>
    private int obstaclesCooldown;
    /// <summary>
    /// Set by ClearObjects so a second unforced call does nothing until a reload spawns again.
    /// </summary>
    private bool cleared;
    private int tileSetIndex;

    public void Load(CourseData data, Vector3 nextPosition, Vector3 nextAngle, int tileSetIndex = 0)
    {
        Data = data;
        this.tileSetIndex = tileSetIndex;
        // The root sits on the first tile's cell, because SpawnTile applies the same scaling to
        // Data.nextPosition.
        transform.position = new Vector3(nextPosition.x * Constants.Instance.TileSize, nextPosition.y * Constants.Instance.TileHeight, nextPosition.z * Constants.Instance.TileSize);
        transform.rotation = Quaternion.Euler(nextAngle);
        Reload(nextPosition, nextAngle);
    }

    public void LoadCoinRush(Vector3 nextPosition, Vector3 nextAngle, int tileSetIndex)
    {
        transform.position = new Vector3(nextPosition.x * Constants.Instance.TileSize, nextPosition.y * Constants.Instance.TileHeight, nextPosition.z * Constants.Instance.TileSize);
        transform.rotation = Quaternion.Euler(nextAngle);
        // Coin rush uses no authored directions: Data is replaced by a fresh CourseData whose
        // empty obstacle array leaves leftObstacles at 0.
        ClearObjects();
        cleared = false;

        Data = new CourseData()
        {
            isCoinRush = true,
            coins = 999
        };
        Data.nextPosition = nextPosition;
        Data.nextAngle = nextAngle;
        this.tileSetIndex = tileSetIndex;
        // With leftTiles at 0 and counting down, the forced branch of the coin check holds while
        // coins remain, so every booster tile after the first gets its coins.
        leftTiles = 0;
        leftCoins = Data.coins;
        leftObstacles = Data.obstacles.Length;
        obstaclesCooldown = 0;
        leftForwardTiles = 0;

        var dir = GroundTile.Direction.booster;
        for (int i = 0; i < Constants.Instance.coinRushTiles;i++)
        {
            SpawnTile(dir, Data.nextPosition, Data.nextAngle.y);
            UpdateNextPlaceInfo(dir);
        }

        dir = GroundTile.Direction.forward;
        // Budget set to zero so the three closing forward tiles carry no coins.
        leftCoins = 0;
        for(int i = 0; i < 3; i++)
        {
            SpawnTile(dir, Data.nextPosition, Data.nextAngle.y);
            UpdateNextPlaceInfo(dir);
        }
        InitCheckPoint();
    }

    public void SetGoalPost(GameObject GoalPostPrefab, Vector3 angle)
    {
        GameObject go = Instantiate(GoalPostPrefab, transform);
        // Needs at least one spawned tile; the post takes the last tile's position with the given
        // rotation.
        go.transform.position = tiles[tiles.Count - 1].transform.position;
        go.transform.rotation = Quaternion.Euler(angle);
    }

    public void Reload()
    {
        Reload(Vector3.zero, Vector3.zero);
    }

    public void Reload(Vector3 nextPosition, Vector3 nextAngle)
    {
        ClearObjects();
        cleared = false;
        Data.nextPosition = nextPosition;
        Data.nextAngle = nextAngle;
        leftTiles = Data.directions.Count;
        leftCoins = Data.coins;
        leftObstacles = Data.obstacles.Length;
        obstaclesCooldown = 0;
        leftForwardTiles = 0;
        // Forward tiles are counted up front because only they can take an obstacle, and the
        // obstacle chance divides by how many remain.
        foreach (var dir  in Data.directions)
        {
            if (dir.Equals(GroundTile.Direction.forward))
                leftForwardTiles++;
        }
        foreach (var dir in Data.directions)
        {
            Spawn(dir);
        }
        InitCheckPoint();
    }

    private void InitCheckPoint()
    {
        // Built once and kept across reloads; Data.checkPointPosition is applied only at creation,
        // later moves go through UpdateCheckpointPosition.
        if (checkpoint == null)
        {
            GameObject cp = new GameObject("Checkpoint");
            BoxCollider col = cp.AddComponent<BoxCollider>();
            cp.transform.SetParent(transform);
            cp.tag = "Checkpoint";
            col.isTrigger = true;
            col.size = new Vector3(20, 10, 2);
            checkpoint = cp.transform;
            cp.transform.localPosition = Data.checkPointPosition;
            cp.transform.localRotation = Quaternion.identity;
        }
    }

    public void UpdateCheckpointPosition(Vector3 pos)
    {
        InitCheckPoint();
        checkpoint.position = pos;
    }

    public void ClearData()
    {
        // Data.Clear leaves a single forward tile and the default coin count, so the course is not
        // empty afterwards.
        Data.Clear();
        leftTiles = 0;
        leftCoins = 0;
        leftObstacles = 0;
        leftForwardTiles = 0;
    }

    public void Clear()
    {
        ClearData();
        ClearObjects(true);
    }

    public void ClearObjects(bool force = false)
    {
        if (!force && cleared)
            return;

        foreach (var t in tiles)
        {
            if (Application.isPlaying)
                PoolManager.Despawn(t.gameObject);
            else
                DestroyImmediate(t.gameObject);
        }
        tiles.Clear();

        if (Application.isPlaying)
        {
            for (int i = dropCoins.Count - 1; i >= 0; i--)
            {
                GameObject go = dropCoins[i];
                if (!go.activeSelf)
                    continue;
                PoolManager.Despawn(go);
            }
            dropCoins.Clear();
            for (int i = obstacles.Count - 1; i >= 0; i--)
            {
                GameObject go = obstacles[i];
                if (go.activeInHierarchy)
                    PoolManager.Despawn(go);
            }
            obstacles.Clear();
        }
        cleared = true;
    }

    public void Undo()
    {

    }

    public void AddTrackTile(GroundTile.Direction dir)
    {
        Data.directions.Add(dir);
        // Appends to the saved directions and builds the tile at the current cursor, advancing it
        // as a reload would.
        Spawn(dir);
    }

    public void Spawn(GroundTile.Direction dir)
    {
        SpawnTile(dir, Data.nextPosition, Data.nextAngle.y);
        UpdateNextPlaceInfo(dir);
    }

    private void ChechAndSpawnCoin(Transform tileTransform, int count, int value = 1)
    {
        if (leftTiles >= Data.directions.Count) return;

        bool spawn = false;
        // Placement is forced once remaining coins reach remaining tiles, otherwise it is a 50%
        // chance; with no coins left there is none. leftCoins drops per coin, so a 3-coin tile uses 3.
        if (leftCoins > 0 && leftCoins >= leftTiles)
            spawn = true;
        else if (leftCoins > 0 && Random.Range(0, 100) < 50)
            spawn = true;

        if (spawn)
        {
            for (int i = 0; i < count; i++)
            {
                // Coin slots run 0, 1, 2, then -2 and -1 for the fourth and fifth coin, so a coin
                // rush tile with CoinSpawnRange 3 gets offsets -6, -3, 0, 3 and 6 along the tile.
                var index = i;
                if (i >= 3)
                    index = i - 5;
                var pos = tileTransform.position + tileTransform.forward * (index * Constants.Instance.CoinSpawnRange);
                SpawnCoin(pos, value);
                if (Data.isCoinRush)
                {
                    // Coin rush adds a coin 5 units to each side of every slot, fifteen per tile.
                    SpawnCoin(pos + tileTransform.right * 5, value);
                    SpawnCoin(pos - tileTransform.right * 5, value);
                }
            }
        }
    }

    private void SpawnCoin(Vector3 pos, int value)
    {
        var instance = PoolManager.Spawn(Constants.Instance.CoinPrefab, GetCoinPosition(pos), Quaternion.identity).GetComponent<Coin>();
        instance.Init(value, OnCollectCoin);
        // Every coin counts, side coins included, so the budget can end below zero.
        leftCoins--;
        dropCoins.Add(instance.gameObject);
    }

    /// <summary>
    /// Passed to Coin.Init; dropping the coin here keeps ClearObjects from despawning it.
    /// </summary>
    void OnCollectCoin(GameObject coinObj)
    {
        if (dropCoins.Contains(coinObj))
            dropCoins.Remove(coinObj);
    }

    private void UpdateNextPlaceInfo(GroundTile.Direction dir)
    {
        // Headings 0, 90, 180 and 270 move the cursor +z, +x, -z and -x for straight-type tiles; a
        // right turn steps toward the heading clockwise of that and a left turn counter-clockwise,
        // e.g. right at heading 0 moves +x. The exact float tests hold because the heading only
        // changes by 90 and is wrapped below.
        if (((dir == GroundTile.Direction.forward || dir == GroundTile.Direction.jump || dir == GroundTile.Direction.up || dir == GroundTile.Direction.down || dir == GroundTile.Direction.booster) && Data.nextAngle.y == 90f) || (dir == GroundTile.Direction.right && Data.nextAngle.y == 0) || (dir == GroundTile.Direction.left && Data.nextAngle.y == 180f))
            Data.nextPosition.x++;
        else if(((dir == GroundTile.Direction.forward || dir == GroundTile.Direction.jump || dir == GroundTile.Direction.up || dir == GroundTile.Direction.down || dir == GroundTile.Direction.booster) && Data.nextAngle.y == 270f) || (dir == GroundTile.Direction.right && Data.nextAngle.y == 180f) || (dir == GroundTile.Direction.left && Data.nextAngle.y == 0))
            Data.nextPosition.x--;
        else if (((dir == GroundTile.Direction.forward || dir == GroundTile.Direction.jump || dir == GroundTile.Direction.up || dir == GroundTile.Direction.down || dir == GroundTile.Direction.booster) && Data.nextAngle.y == 0f) || (dir == GroundTile.Direction.right && Data.nextAngle.y == 270f) || (dir == GroundTile.Direction.left && Data.nextAngle.y == 90))
            Data.nextPosition.z++;
        else if (((dir == GroundTile.Direction.forward || dir == GroundTile.Direction.jump || dir == GroundTile.Direction.up || dir == GroundTile.Direction.down || dir == GroundTile.Direction.booster) && Data.nextAngle.y == 180f) || (dir == GroundTile.Direction.right && Data.nextAngle.y == 90f) || (dir == GroundTile.Direction.left && Data.nextAngle.y == 270))
            Data.nextPosition.z--;

        if (dir == GroundTile.Direction.up)
        {
            Data.nextPosition.y += 1;
        }
        else if (dir == GroundTile.Direction.down) {
            Data.nextPosition.y -= 1;
        }

        // Adding 360 before the turn keeps the result positive: a left turn at 0 gives 360 - 90 =
        // 270, and the modulo folds 450 back to 90.
        Data.nextAngle.y += 360;
        switch (dir)
        {
            case GroundTile.Direction.left:
                Data.nextAngle.y -= 90;
                break;
            case GroundTile.Direction.right:
                Data.nextAngle.y += 90f;
                break;
        }
        Data.nextAngle.y %= 360f;
    }

    private void SpawnTile(GroundTile.Direction dir, Vector3 nextPosition, float axisY)
    {
        // The direction's numeric value indexes TilePrefabs, so the array must follow the enum's
        // order.
        int d = (int)dir;
        var instancePos = new Vector3(nextPosition.x * Constants.Instance.TileSize, nextPosition.y * Constants.Instance.TileHeight, nextPosition.z * Constants.Instance.TileSize);

        GroundTile instance;
        if (Application.isPlaying)
        {
            instance = PoolManager.Spawn(Constants.Instance.TilePrefabs[d], instancePos, Quaternion.Euler(0, axisY, 0)).GetComponent<GroundTile>();
        }
        else
        {
            instance = Instantiate(Constants.Instance.TilePrefabs[d], instancePos, Quaternion.Euler(0, axisY, 0), transform).GetComponent<GroundTile>();
        }
        instance.ChangeTileColor(tileSetIndex);
        instance.transform.SetParent(transform);
        tiles.Add(instance);
        if (Application.isPlaying)
            instance.UpdateFence(GD.BestScore < Constants.Instance.newbieScoreMin);

        // The first tile of a build never gets coins or an obstacle.
        if (Application.isPlaying && tiles.Count > 1)
        {
            // Jump tiles never carry coins; turn tiles get one coin worth goldCoinValue, other
            // tiles three worth 1, and coin rush raises the count to five.
            if (dir != GroundTile.Direction.jump)
            {
                ObscuredInt coinCount = 3;
                ObscuredInt value = 1;
                if (dir == GroundTile.Direction.left || dir == GroundTile.Direction.right)
                {
                    coinCount = 1;
                    value = Constants.Instance.goldCoinValue;
                }

                if (Data.isCoinRush)
                    coinCount = 5;

                ChechAndSpawnCoin(instance.transform, coinCount, value);
            }

            if(dir == GroundTile.Direction.forward)
                ChechAndSpawnObstacle(instance.transform);
        }

        // Lowered after the obstacle check, so the ratio there still counts the current tile.
        if (dir == GroundTile.Direction.forward)
            leftForwardTiles--;

        // 잔여 트랙 타일 줄이기
        leftTiles--;
    }

    private Vector3 GetCoinPosition(Vector3 origin)
    {
        var pos = origin;
        // Casts from TileHeight above the point down 3 * TileHeight, reaching 10 units below it
        // with the default 5, against the Ground layer only.
        var hit = MMDebug.Raycast3D(pos + Vector3.up * Constants.Instance.TileHeight, Vector3.down, Constants.Instance.TileHeight * 3, 1 << LayerMask.NameToLayer("Ground"), Color.green);
        if (hit.transform != null)
        {
            pos.y = hit.point.y + Constants.Instance.CoinSpawnPosYOffset;
        }
        else
        {
            // With no ground hit the offset is added to the point's own height.
            pos.y += Constants.Instance.CoinSpawnPosYOffset;
        }
        return pos;
    }

    public void ChangeTileColor(int tileSetIndex)
    {
        foreach (var tile in tiles)
            tile.ChangeTileColor(tileSetIndex);
    }

    private void ChechAndSpawnObstacle(Transform tileTransform)
    {
        if (leftObstacles <= 0)
            return;
        
        if (Data.obstaclesCooldown > 0 && obstaclesCooldown >= Data.obstaclesCooldown)
        {
            obstaclesCooldown = 0;
            return;
        }

        // Example: 2 obstacles left over 4 forward tiles gives 0.5, so about half of draws in [0,
        // 0.95) place one; the 0.3 floor keeps a minimum chance and any ratio of 0.95 or more
        // always places.
        float ratio = (float)leftObstacles / leftForwardTiles;
        if (ratio < 0.3f)
            ratio = 0.3f;

        // 획득 확률이 적용되어 생성을 안할 수도 있음
        var number = Random.Range(0f, 0.95f);
        if (number < ratio)
        {
            // Obstacle types are taken from Data.obstacles in order, indexed by how many have been
            // placed so far.
            var index = Data.obstacles[obstacles.Count];
            var randY = 0f;
            var randPos = tileTransform.position;
            // Type 0 gets any yaw from 0 to 180 and a grounded, shifted position; types 1 and 2
            // pick between two fixed yaws; other types keep the tile's rotation.
            if(index == 0)
            {
                randY = Random.Range(0f, 180f);
                randPos = GetObstaclePosition(randPos);
            }                
            else if (index == 1)
                randY = Random.Range(0, 100) < 50 ? 0 : 90f;
            else if (index == 2)
                randY = Random.Range(0, 100) < 50 ? 0f : 180;

            var instance = PoolManager.Spawn(Constants.Instance.StaticObstacles[index], randPos, tileTransform.rotation);
            obstacles.Add(instance);
            instance.transform.Rotate(0, randY, 0);
            obstaclesCooldown++;
            leftObstacles--;
        }
    }

    private Vector3 GetObstaclePosition(Vector3 origin)
    {
        var pos = origin;
        // Casts from half a tile height above down 1.5 tile heights, so it reaches one TileHeight
        // below the origin.
        var hit = MMDebug.Raycast3D(pos + Vector3.up * Constants.Instance.TileHeight * 0.5f, Vector3.down, Constants.Instance.TileHeight * 1.5f, 1 << LayerMask.NameToLayer("Ground"), Color.green);
        if (hit.transform != null)
        {
            // With TileSize 20 this is 8, so the obstacle shifts up to 8 units along world x, not
            // the tile's own axis.
            var half = Constants.Instance.TileSize * 0.5f - 2;
            pos.x += Random.Range(-half, half);
            pos.y = hit.point.y;
        }
        return pos;
    }
}
