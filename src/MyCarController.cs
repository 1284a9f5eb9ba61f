/*
 * Moves the player's car every frame while controls are enabled: it turns and advances it, draws
 * in nearby coins when the magnet item is held, then either sets it on the ground or lets it fall.
 * Trigger and collision contacts are sorted in a fixed order into checkpoint, finish, scored tile,
 * coin or obstacle, and each kind is reported to GameManager. fallingTime and fallSpeed carry the
 * fall from frame to frame and are cleared as soon as ground is found again. lastCheckpoint keeps
 * one checkpoint from being counted twice in a row.
 */
using MoreMountains.HighroadEngine;
using MoreMountains.Tools;
using UnityEngine;
using Util;

namespace Outrun
{
    /// <summary>
    /// Drives the player's car over the tiles: ahead at MaximumVelocity, turned by holding the left or right half
    /// of the screen, falling where no ground is under it. What it drives into goes to GameManager.
    /// </summary>
    public class MyCarController : BaseController
    {
        public bool AutoForward = true;
        /// <summary>The ground ray starts this high above the car and reaches as far below it.</summary>
        public float CarGroundDistance = 6f;
        public float Gravity = 30f;

        private float fallingTime;
        private float fallSpeed;
        private Transform lastCheckpoint;

        public Collider GetCollider()
        {
            return GetComponent<Collider>();
        }

        void Update()
        {
            // While controls are off the car neither moves, falls nor collects coins.
            if (!_controlsEnabled) return;

            bool holding = Input.touchCount > 0 || Input.GetMouseButton(0);
            if (holding)
            {
                // A touch takes precedence over the mouse, and only the first touch is read.
                float x = Input.touchCount > 0 ? Input.GetTouch(0).position.x : Input.mousePosition.x;
                // The left half of the screen turns left and the right half turns right, with the
                // exact middle counting as right. For example, SteeringSpeed 90 at a deltaTime of
                // 0.02 turns the car 1.8 degrees in one frame.
                transform.Rotate(0, (x < Screen.width * 0.5f ? -1f : 1f) * SteeringSpeed * Time.deltaTime, 0);
            }
            // With AutoForward off, the car moves ahead only while the screen is held.
            if (AutoForward || holding)
            {
                transform.position += transform.forward * MaximumVelocity * Time.deltaTime;
            }

            // Every coin in the scene is checked each frame against half a tile. With a TileSize
            // of 4, any coin within 2 units is collected.
            if (GameDataManager.Instance.HaveItem(ItemDataType.magnet))
            {
                foreach (var coin in FindObjectsOfType<Coin>())
                {
                    if (Vector3.Distance(coin.transform.position, transform.position) < Constants.Instance.TileSize * 0.5f)
                        Collect(coin);
                }
            }

            // The ray starts CarGroundDistance above the car and runs twice that length down on
            // the Ground layer only. With the default of 6 it finds ground from 6 units above the
            // car to 6 units below.
            var hit = MMDebug.Raycast3D(transform.position + Vector3.up * CarGroundDistance, Vector3.down, CarGroundDistance * 2, 1 << LayerMask.NameToLayer("Ground"), Color.red);
            if (hit.transform != null)
            {
                var position = transform.position;
                // Only the height is snapped to the hit point, so the car keeps its x and z.
                position.y = hit.point.y;
                transform.position = position;
                // Landing clears the fall, and the return skips the falling code below.
                fallingTime = 0;
                fallSpeed = 0;
                return;
            }

            // The fall speed grows linearly: with Gravity 30, after 0.5 s the car moves down at 15
            // units/s and has dropped about 3.75 units.
            fallSpeed += Gravity * Time.deltaTime;
            transform.position += Vector3.down * fallSpeed * Time.deltaTime;
            fallingTime += Time.deltaTime;
            // The counters are cleared before GameManager is asked, so when protection saves the
            // car, a further fall is timed from zero.
            if (fallingTime > Constants.Instance.FallingTimeCounter)
            {
                fallingTime = 0;
                fallSpeed = 0;
                if (!GameManager.Instance.ProtectFromFalling())
                    GameManager.Instance.GameOver();
            }
        }

        void OnTriggerEnter(Collider other)
        {
            // Contacts are ignored outside play.
            if (!GameManager.Instance.IsPlaying) return;

            if (other.CompareTag("Checkpoint"))
            {
                // Each course's checkpoint counts once, also when the wing brings the car back onto it.
                if (other.transform == lastCheckpoint) return;
                lastCheckpoint = other.transform;
                var course = other.GetComponentInParent<Course>();
                // The track and course-data indices come from the Course that the checkpoint sits
                // under.
                GameManager.Instance.CheckPoint(other.transform, course.TrackIndex, course.Data.index);
            }
            else if (other.CompareTag("Finish"))
            {
                GameManager.Instance.Congratulate();
            }
            else if (other.GetComponentInParent<GroundTile>())
            {
                // The tag checks come first, so a tagged checkpoint or finish under a tile is
                // never scored as a tile. The scored trigger is then hidden, so it counts only
                // once.
                GameManager.Instance.AddScore();
                other.gameObject.SetActive(false);
            }
            else if (other.GetComponentInParent<Coin>() is Coin coin)
            {
                Collect(coin);
            }
            else
            {
                // Anything not matched above goes to HitObstacle, which ignores objects that are
                // not obstacles.
                HitObstacle(other.gameObject);
            }
        }

        void OnCollisionEnter(Collision collision)
        {
            if (GameManager.Instance.IsPlaying)
                HitObstacle(collision.gameObject);
        }

        private void HitObstacle(GameObject other)
        {
            // Only contacts under an ObstacleObject can end the run, and GameManager may first
            // absorb the hit.
            if (!other.GetComponentInParent<ObstacleObject>()) return;
            if (!GameManager.Instance.ProtectFromObstacle(other))
                GameManager.Instance.GameOver();
        }

        private void Collect(Coin coin)
        {
            GameManager.Instance.CollectCoin(coin.Coins, coin.transform.position);
            // The coin is credited before it goes back to the pool.
            PoolManager.Despawn(coin.gameObject);
        }
    }
}
