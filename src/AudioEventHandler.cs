/*
 * Plays the assigned AudioSource when its public method is called.
 */
using UnityEngine;

public class AudioEventHandler : MonoBehaviour
{
    public AudioSource audioSource;

    public void PlaySound()
    {
        audioSource.Play();
    }
}
