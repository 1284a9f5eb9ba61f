/*
 * Moves a label upward while fading it out, then hands it back through PoolManager.Despawn.
 * InitPosition places it, and Show sets the text and color and starts the coroutine.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Util;

/// <summary>
/// A pooled label that rises and fades, then goes back to the pool.
/// </summary>
public class FloatingText : MonoBehaviour
{
    public Text text;
    public float riseSpeed = 2f;
    public float duration = 1f;

    public void InitPosition(Vector3 worldPosition)
    {
        transform.position = worldPosition;
    }

    public void Show(string value, Color color)
    {
        text.text = value;
        text.color = color;
        StartCoroutine(Rise(color));
    }

    IEnumerator Rise(Color color)
    {
        // Each frame it moves riseSpeed times the frame time upward. With the defaults it rises 2
        // units over 1 second.
        for (float t = 0; t < duration; t += Time.deltaTime)
        {
            transform.position += Vector3.up * riseSpeed * Time.deltaTime;
            // Alpha falls linearly from 1. For example, at t = 0.25 of a 1-second duration it is
            // 0.75.
            color.a = 1f - t / duration;
            text.color = color;
            yield return null;
        }
        // Returned to the pool only after the full duration.
        PoolManager.Despawn(gameObject);
    }
}
