// Stand-in for Unity's scene components (UnityEngine: Camera, Renderer, Material, Texture, AudioSource, AudioClip, Animator, CanvasGroup); nothing is drawn or heard.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public Color backgroundColor;

        /// <summary>The first active, enabled camera tagged MainCamera.</summary>
        public static Camera main => Engine.SceneObjects().Where(g => g.CompareTag("MainCamera") && g.activeInHierarchy)
            .Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c && c.enabled);

        public Ray ScreenPointToRay(Vector3 position) => ViewportPointToRay(new Vector3(position.x / Screen.width, position.y / Screen.height, 0));

        /// <summary>A perspective ray from the camera through a viewport point (0..1 on both axes).</summary>
        public Ray ViewportPointToRay(Vector3 position)
        {
            float h = System.MathF.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad), aspect = (float)Screen.width / Screen.height;
            var dir = new Vector3((position.x * 2 - 1) * h * aspect, (position.y * 2 - 1) * h, 1);
            // Rays start at the camera's position here, not on its near plane as in Unity.
            return new Ray(transform.position, transform.rotation * dir);
        }
    }

    public class Texture : Object { }

    public class Material : Object
    {
        public Color color = Color.white;
        public Texture mainTexture;
        Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();

        public Material() { }

        public Material(Material source)
        {
            name = source.name;
            color = source.color;
            mainTexture = source.mainTexture;
            offsets = new Dictionary<string, Vector2>(source.offsets);
        }

        public void SetTextureOffset(string name, Vector2 value) => offsets[name] = value;
        public Vector2 GetTextureOffset(string name) => offsets.TryGetValue(name, out var v) ? v : default;
    }

    public class Renderer : Component
    {
        public Material sharedMaterial;
        bool instanced;

        /// <summary>This renderer's own material: the shared one is copied on first use.</summary>
        public Material material
        {
            get
            {
                // The copy keeps the source's name, whereas Unity adds " (Instance)" to a
                // renderer's own material.
                if (!instanced && sharedMaterial) sharedMaterial = new Material(sharedMaterial);
                instanced = true;
                return sharedMaterial;
            }
            set { sharedMaterial = value; instanced = true; }
        }
    }

    public class MeshRenderer : Renderer { }

    public class AudioClip : Object { }

    /// <summary>No sound device: records what it was asked to play.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public readonly List<AudioClip> played = new List<AudioClip>();
        public bool isPlaying { get; private set; }

        public void Play()
        {
            // isPlaying stays true until Stop, since no clip ever ends here; Unity clears it when
            // a non-looping clip finishes.
            isPlaying = clip;
            if (clip) played.Add(clip);
        }

        public void Stop() => isPlaying = false;
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f) { if (clip) played.Add(clip); }
    }

    public class Animator : Behaviour
    {
        public string state;
        public void Play(string stateName) => state = stateName;
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
    }
}
