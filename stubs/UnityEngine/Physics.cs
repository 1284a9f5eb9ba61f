// Stand-in for Unity's physics (UnityEngine: Collider, BoxCollider, Rigidbody, Physics, LayerMask, RaycastHit, Collision): box bounds, rays and trigger contacts, no dynamics.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider : Component
    {
        [SerializeField] bool m_Enabled = true;
        public bool isTrigger;
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
        internal bool Live => !destroyed && m_Enabled && gameObject.InScene && gameObject.activeInHierarchy;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        /// <summary>World axis-aligned box around the rotated, scaled box.</summary>
        public override Bounds bounds
        {
            get
            {
                var h = Vector3.Scale(size * 0.5f, transform.lossyScale);
                var r = transform.rotation;
                var ax = r * new Vector3(h.x, 0, 0);
                var ay = r * new Vector3(0, h.y, 0);
                var az = r * new Vector3(0, 0, h.z);
                var ext = new Vector3(Mathf.Abs(ax.x) + Mathf.Abs(ay.x) + Mathf.Abs(az.x),
                    Mathf.Abs(ax.y) + Mathf.Abs(ay.y) + Mathf.Abs(az.y), Mathf.Abs(ax.z) + Mathf.Abs(ay.z) + Mathf.Abs(az.z));
                return new Bounds(transform.TransformPoint(center), ext * 2f);
            }
        }
    }

    /// <summary>Marks a moving body: its colliders (and its children's) report new contacts.</summary>
    public class Rigidbody : Component { }

    public struct RaycastHit
    {
        public Vector3 point;
        public float distance;
        public Collider collider;
        public Transform transform => collider ? collider.transform : null;
    }

    public class Collision
    {
        public Collider collider;
        public GameObject gameObject => collider.gameObject;
    }

    public struct LayerMask
    {
        static readonly Dictionary<string, int> layers = new Dictionary<string, int>
        {
            ["Default"] = 0, ["TransparentFX"] = 1, ["Ignore Raycast"] = 2, ["Water"] = 4, ["UI"] = 5
        };

        public int value;
        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };

        /// <summary>Unity's built-in layers; a new name takes the next free user layer (8 and up).</summary>
        public static int NameToLayer(string layerName)
        {
            if (!layers.TryGetValue(layerName, out var layer))
                layers[layerName] = layer = 8 + layers.Count - 5;
            return layer;
        }
    }

    public static class Physics
    {
        static readonly bool[,] ignored = new bool[32, 32];
        static HashSet<(Collider, Collider)> contacts = new HashSet<(Collider, Collider)>();

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true) =>
            ignored[layer1, layer2] = ignored[layer2, layer1] = ignore;

        static List<Collider> LiveColliders() => Engine.SceneComponents().OfType<Collider>().Where(c => c.Live).ToList();

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.MaxValue, int layerMask = -5)
        {
            var hits = new List<RaycastHit>();
            foreach (var c in LiveColliders())
                if ((layerMask & (1 << c.gameObject.layer)) != 0 && c.bounds.IntersectRay(ray, out var d) && d <= maxDistance)
                    hits.Add(new RaycastHit { point = ray.GetPoint(d), distance = d, collider = c });
            return hits.ToArray();
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.MaxValue, int layerMask = -5) =>
            RaycastAll(new Ray(origin, direction), maxDistance, layerMask);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.MaxValue, int layerMask = -5)
        {
            var hits = RaycastAll(ray, maxDistance, layerMask);
            hitInfo = hits.OrderBy(h => h.distance).FirstOrDefault();
            return hits.Length > 0;
        }

        /// <summary>
        /// Each frame, a moving body's new overlaps send OnTriggerEnter when either side is a trigger, else
        /// OnCollisionEnter, to the body's object and to the other collider's object.
        /// </summary>
        internal static void Step()
        {
            var all = LiveColliders();
            var now = new HashSet<(Collider, Collider)>();
            var entered = new List<(Rigidbody, Collider, Collider)>();
            foreach (var body in all.Select(c => c.GetComponentInParent<Rigidbody>()).Where(b => b).Distinct().ToList())
            {
                var own = body.GetComponentsInChildren<Collider>().Where(c => c.Live).ToList();
                foreach (var a in own)
                    foreach (var b in all)
                    {
                        if (own.Contains(b) || now.Contains((b, a)) || ignored[a.gameObject.layer, b.gameObject.layer]
                            || !a.bounds.Intersects(b.bounds)) continue;
                        if (now.Add((a, b)) && !contacts.Contains((a, b)) && !contacts.Contains((b, a))) entered.Add((body, a, b));
                    }
            }
            contacts = now;
            foreach (var (body, a, b) in entered)
            {
                if (!a.Live || !b.Live) continue;
                if (a.isTrigger || b.isTrigger)
                {
                    body.gameObject.SendMessage("OnTriggerEnter", b, SendMessageOptions.DontRequireReceiver);
                    b.gameObject.SendMessage("OnTriggerEnter", a, SendMessageOptions.DontRequireReceiver);
                }
                else
                {
                    body.gameObject.SendMessage("OnCollisionEnter", new Collision { collider = b }, SendMessageOptions.DontRequireReceiver);
                    b.gameObject.SendMessage("OnCollisionEnter", new Collision { collider = a }, SendMessageOptions.DontRequireReceiver);
                }
            }
        }
    }
}
