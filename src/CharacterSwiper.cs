/*
 * Turns touch drags on a UI image into sideways movement of a target transform over a row of
 * vehicles, and zooms the vehicle under a fixed viewport point. A pointer-down records where the
 * drag started. Each frame, Update moves the target by how far the finger has travelled across the
 * vehicle layer, pulls it back inside viewMin/viewMax, then raycasts to decide which vehicle is
 * focused. Focus changes scale the new vehicle up, scale the old one back to 1 and notify
 * onSelectedVehicle.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class CharacterSwiper : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    [SerializeField] Camera swiperCamera;
    [SerializeField] Transform target;
    [SerializeField] Transform display;
    [SerializeField] LayerMask vehicleLayer;
    [SerializeField] Vector2 rayPosition;

    public float farClipPlane = 12f;
    public Vector3 viewMin;
    public Vector3 viewMax;
    public float xSensitivity = 1.5f;
    public float xSmooth = 8f;
    public float zoomInFactor = 1.2f;
    public float zoomDuration = 0.3f;

    bool m_Dragging;
    Vector2 m_PreviousTouchPos;
    Vector2 m_Center;
    Vector3 m_PreviousMouse;
    Vector3 targetPosition;

    public System.Action<VehicleInfo> onSelectedVehicle;
    VehicleInfo lastSelectedVehicle;
    VehicleInfo selectedInfo;

    public void OnPointerDown(PointerEventData data)
    {
        // Drag offsets are always applied to this snapshot, not to the moving position, so the
        // result does not build up from frame to frame.
        targetPosition = target.position;

        m_Center = Input.GetTouch(0).position;
        m_Dragging = true;
        TestRayOnClickPosition(Input.mousePosition, (info) =>
        {
            SelectVehicle(info);
        });
    }

    void Update()
    {
        if (m_Dragging)
        {
            Vector3 dragDelta = Vector3.zero;

            if (Input.touchCount > 0)
            {
                if (Input.GetTouch(0).phase == TouchPhase.Moved)
                {
                    // Both the current touch and the drag start are projected onto the vehicle
                    // layer, which gives the drag in world units. If either ray misses, the delta
                    // stays zero and the target is left where it is for that frame.
                    Ray ray = swiperCamera.ScreenPointToRay(Input.GetTouch(0).position);
                    Ray oldRay = swiperCamera.ScreenPointToRay(m_Center);
                    if (Physics.Raycast(ray, out RaycastHit hitResult, float.MaxValue, vehicleLayer)
                        && Physics.Raycast(oldRay, out RaycastHit oldHitResult, float.MaxValue, vehicleLayer))
                    {
                        dragDelta = hitResult.point - oldHitResult.point;
                    }
                }
            }

            if (dragDelta.x != 0)
            { 
                // The target moves opposite to the finger. With a world delta of 2 and the default
                // sensitivity of 1.5, it ends up 3 units left of its start.
                target.position = targetPosition + new Vector3(-dragDelta.x * xSensitivity, 0, 0);
            }
        }

        {
            // Clamp
            if (target.localPosition.x < viewMin.x)
            {
                // Out-of-range targets ease back rather than snap. With xSmooth 8 at 60 fps, about
                // 13% of the gap closes per frame, and y and z are set to the bound's values.
                float x = Mathf.Lerp(target.localPosition.x, viewMin.x, xSmooth * Time.deltaTime);
                target.localPosition = new Vector3(x, viewMin.y, viewMin.z);
            }
            else if (target.localPosition.x > viewMax.x)
            {
                float x = Mathf.Lerp(target.localPosition.x, viewMax.x, xSmooth * Time.deltaTime);
                target.localPosition = new Vector3(x, viewMax.y, viewMax.z);
            }
        }

        // Runs every frame, dragging or not, so whichever vehicle sits under rayPosition becomes
        // focused.
        TestRay(OnFocusVehicle);
    }

    public void SelectVehicle(VehicleInfo info)
    {
        var currentPos = target.position;
        currentPos.x = info.transform.position.x;
        target.position = currentPos;
        OnFocusVehicle(info);
    }

    private void TestRayOnClickPosition(Vector3 touchPosition, System.Action<VehicleInfo> onHit)
    {
        Ray ray = swiperCamera.ScreenPointToRay(touchPosition);
        RaycastHit hitResult;
        if (Physics.Raycast(ray, out hitResult, float.MaxValue, vehicleLayer))
        {
            var info = hitResult.collider.GetComponent<VehicleInfo>();
            if (info)
            {
                onHit(info);
            }
        }
    }

    private void TestRay(System.Action<VehicleInfo> onHit)
    {
        Ray ray = swiperCamera.ViewportPointToRay(rayPosition);
        RaycastHit hitResult;
        if (Physics.Raycast(ray, out hitResult, float.MaxValue, vehicleLayer))
        {
            var info = hitResult.collider.GetComponent<VehicleInfo>();
            if (info)
            {
                onHit(info);
            }
        }
    }

    public void OnPointerUp(PointerEventData data)
    {
        m_Dragging = false;
    }

    /// <summary>
    /// Only a change of vehicle does anything, so repeated hits on the same vehicle fire no tween
    /// and no callback.
    /// </summary>
    private void OnFocusVehicle(VehicleInfo info)
    {
        if (selectedInfo != info)
        {
            ClearFocus(selectedInfo);
            selectedInfo = info;
            info.gameObject.transform.DOScale(zoomInFactor, zoomDuration);
            if (onSelectedVehicle != null)
            {
                onSelectedVehicle(info);
            }
        }
    }

    private void ClearFocus(VehicleInfo info)
    {
        if (info == null) return;
        info.gameObject.transform.DOScale(1f, zoomDuration);
    }

    public void ResetPosition()
    {
        // Re-bases the drag on the current position and touch, so later deltas are measured from
        // here instead of the original press.
        targetPosition = target.position;
        if (m_Dragging)
        {
            m_Center = Input.GetTouch(0).position;
        }
    }
}
