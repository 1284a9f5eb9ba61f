/*
 * Adds three things to the isometric follow camera: a half-second tweened background colour
 * change, an immediate catch-up step and a short screen shake.
 */
using DG.Tweening;
using MoreMountains.HighroadEngine;
using UnityEngine;

public class CameraController : IsometricCameraController
{

    public float QuickDampTime;
    private float oldDampTime;

    internal void ChangeBackgroundColor(Color color)
    {
        _camera.DOColor(color, 0.5f);
    }

    public void UpdateNow()
    {
        // The quick damp time is used for this one EvaluatePosition call only, then restored so
        // later frames follow at the normal pace.
        oldDampTime = SingleDampTime;
        SingleDampTime = QuickDampTime;
        EvaluatePosition();
        SingleDampTime = oldDampTime;
    }

    public void Vibrate()
    {
        _camera.DOShakePosition(0.2f, 3, 5, 90f, true);
    }
}
