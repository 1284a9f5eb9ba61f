/*
 * Moves every listed transform along direction at speed units per second and wraps it by adding
 * scrollMax once its local x or z drops below scrollMin. The x check runs first, so at most one
 * axis wraps per transform per frame.
 */
using UnityEngine;

public class Background : MonoBehaviour
{
    public Transform[] objects;
    public Vector3 scrollMax;
    public Vector3 scrollMin;
    public float speed = 1;
    public Vector3 direction = Vector3.back;

    private void Start()
    {

    }

    void Update()
    {
        foreach (Transform t in objects)
        {
            t.Translate(direction * speed * Time.deltaTime);

            // scroll
            if (t.localPosition.x < scrollMin.x) t.localPosition += new Vector3(scrollMax.x, 0, 0);
            else if (t.localPosition.z < scrollMin.z) t.localPosition += new Vector3(0, 0, scrollMax.z);
        }
    }

    public void ChangeDirection()
    {
    }
}
