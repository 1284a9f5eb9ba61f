using UnityEngine;

namespace Outrun
{
    /// <summary>
    /// The car's engine sound, and fading out the ground tiles that stand between the main camera and the car.
    /// </summary>
    public class MyCarBehaviour : MonoBehaviour
    {
        public AudioSource engineSound;

        public void UpdateSound(bool on)
        {
            if (on)
                engineSound.Play();
            else
                engineSound.Stop();
        }

        void Update()
        {
            var mainCamera = Camera.main;
            if (!mainCamera) return;

            // Stops a unit short, so the tile the car stands on is not counted.
            var toCar = transform.position - mainCamera.transform.position;
            foreach (var hit in Physics.RaycastAll(mainCamera.transform.position, toCar, toCar.magnitude - 1f, 1 << LayerMask.NameToLayer("Ground")))
            {
                var tile = hit.collider.GetComponentInParent<GroundTile>();
                if (tile) tile.FadeOut();
            }
        }
    }
}
