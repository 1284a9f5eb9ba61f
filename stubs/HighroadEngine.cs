// Stands in for the Highroad Engine racing kit (and its MoreMountains tools): the bases the game builds on.
using UnityEngine;

namespace MoreMountains.HighroadEngine
{
    public class IsometricCameraController : MonoBehaviour
    {
        public float SingleDampTime = 0.3f;
        public bool GameHasStarted;
        public Transform[] HumanPlayers;
        public Vector3 Offset = new Vector3(-20, 28, -20);

        protected Camera _camera;

        protected virtual void Awake()
        {
            _camera = GetComponent<Camera>();
        }

        protected virtual void LateUpdate()
        {
            if (GameHasStarted)
                EvaluatePosition();
        }

        // Moves toward the first human player plus the isometric offset, damped by SingleDampTime.
        public virtual void EvaluatePosition()
        {
            if (HumanPlayers == null || HumanPlayers.Length == 0 || !HumanPlayers[0])
                return;
            float t = SingleDampTime > 0 ? Mathf.Clamp01(Time.deltaTime / SingleDampTime) : 1;
            transform.position = Vector3.Lerp(transform.position, HumanPlayers[0].position + Offset, t);
        }
    }

    public class BaseController : MonoBehaviour
    {
        public float MaximumVelocity;
        public float SteeringSpeed;

        protected bool _controlsEnabled;

        public virtual void EnableControls(int controllerId) { _controlsEnabled = true; }
        public virtual void DisableControls(int controllerId) { _controlsEnabled = false; }
    }

    public class VehicleAI : MonoBehaviour { }

    public class InformationAttribute : PropertyAttribute
    {
        public enum InformationType { Error, Info, None, Warning }

        public InformationAttribute(string message, InformationType type, bool messageAfterProperty) { }
    }
}

namespace MoreMountains.Tools
{
    public static class MMDebug
    {
        // The hit, or a default one (no transform) when nothing is hit; nothing is drawn.
        public static RaycastHit Raycast3D(Vector3 rayOriginPoint, Vector3 rayDirection, float rayDistance, LayerMask mask,
            Color color, bool drawGizmo = false)
        {
            return Physics.Raycast(new Ray(rayOriginPoint, rayDirection), out RaycastHit hit, rayDistance, mask) ? hit : default;
        }
    }
}
