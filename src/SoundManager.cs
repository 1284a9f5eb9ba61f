/*
 * Plays sound effects through one AudioSource that it adds to its own object when first accessed.
 * Music plays on a source handed in by the caller, and both switches are read each time something
 * is played.
 */
using UnityEngine;

namespace Util
{
    /// <summary>
    /// Plays effects through its own AudioSource and keeps the background music source.
    /// </summary>
    public class SoundManager : MonoBehaviour
    {
        private static SoundManager _instance;

        public bool SfxOn = true;
        public bool MusicOn = true;

        private AudioSource sfxSource;
        private AudioSource musicSource;

        public static SoundManager Instance
        {
            get
            {
                // The instance and its effects source are created together on first access.
                if (_instance == null)
                {
                    var go = new GameObject("SoundManager");
                    _instance = go.AddComponent<SoundManager>();
                    _instance.sfxSource = go.AddComponent<AudioSource>();
                }
                return _instance;
            }
        }

        public void PlayBackgroundMusic(AudioSource source)
        {
            // The source is remembered even when music is off, so StopBackGroundMusic can still
            // stop it later.
            musicSource = source;
            // MusicOn is checked only when music starts, so turning it off later does not stop
            // music that is already playing.
            if (!MusicOn)
                return;

            source.loop = true;
            source.Play();
        }

        public void StopBackGroundMusic()
        {
            if (musicSource != null)
                musicSource.Stop();
        }

        public static void Play2D(AudioClip clip)
        {
            if (clip == null || !Instance.SfxOn)
                return;

            Instance.sfxSource.PlayOneShot(clip);
        }

        public static void Play3D(AudioClip clip, Vector3 position, float volume)
        {
            if (clip == null || !Instance.SfxOn)
                return;

            // All effects share one source, so each 3D call moves it to the new position.
            Instance.sfxSource.transform.position = position;
            Instance.sfxSource.PlayOneShot(clip, volume);
        }
    }
}
