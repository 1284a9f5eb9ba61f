/*
 * Serializable description of one course: its tile directions, coin and obstacle budgets, and the
 * grid cursor that Course advances while spawning. The constructor runs Clear, so a new instance
 * is one forward tile with 6 coins, no obstacles and a checkpoint at (0, 0, 2).
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class CourseData
{
    public int index = -1;
    public int difficult = 1;
    public int coins = 6;
    public int[] obstacles;
    public int obstaclesCooldown = 1;
    public string tags;
    public bool isCoinRush;
    [Header("Tiles")]
    public Vector3 startPosition;
    public Vector3 nextPosition;
    public Vector3 nextAngle;
    public Vector3 checkPointPosition;
    public List<GroundTile.Direction> directions;

    public CourseData()
    {
        Clear();
    }

    /// <summary>
    /// Leaves index, obstaclesCooldown and isCoinRush unchanged.
    /// </summary>
    public void Clear()
    {
        difficult = 1;
        coins = 6;
        obstacles = new int[0];
        tags = string.Empty;
        startPosition = nextPosition = nextAngle = Vector3.zero;
        directions = new List<GroundTile.Direction>();
        directions.Add(GroundTile.Direction.forward);
        checkPointPosition = new Vector3(0, 0, 2);
    }

    public CourseData Clone()
    {
        // The copy reuses the same obstacles array and directions list, so tile changes to one
        // course show in the other; isCoinRush is not copied and stays false.
        return new CourseData()
        {
            index = -1,
            difficult = difficult,
            coins = coins,
            obstacles = obstacles,
            obstaclesCooldown = obstaclesCooldown,
            tags = tags + "(DUP)",
            startPosition = startPosition,
            nextPosition = nextPosition,
            nextAngle = nextAngle,
            checkPointPosition = checkPointPosition,
            directions = directions
        };
    }
}
