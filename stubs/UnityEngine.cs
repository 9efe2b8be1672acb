// Stand-in for the Unity engine: plain objects, components, maths, textures and a flat-ground physics,
// enough for the plug-in's code to run. Nothing is rendered. StandIn.Step() advances one fixed step.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;
        static readonly List<Object> pendingDestroys = new List<Object>();

        public static implicit operator bool(Object o) => o != null && !o.destroyed;

        public static void Destroy(Object o) => pendingDestroys.Add(o);

        public static void DestroyImmediate(Object o)
        {
            // Removing a component here sends it no OnDestroy; Unity calls OnDestroy on a
            // destroyed MonoBehaviour.
            if (o is Component c)
                c.gameObject.components.Remove(c);
            else if (o is GameObject g)
            {
                // A live object's behaviours get OnDestroy, as Unity does.
                if (GameObject.live.Remove(g))
                    g.components.ForEach(gc => gc.Send("OnDestroy"));
                foreach (Transform child in g.transform.children.ToArray())
                    DestroyImmediate(child.gameObject);
            }
            o.destroyed = true;
        }

        internal static void RunDestroys()
        {
            Object[] due = pendingDestroys.ToArray();
            pendingDestroys.Clear();
            foreach (Object o in due)
                DestroyImmediate(o);
        }

        /// <summary>
        /// Only a GameObject is copied in this stub; Unity's Instantiate also clones a component,
        /// returning the matching component on the copy, and other assets.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            GameObject copy = Copy(original as GameObject, true);
            copy.name = original.name + "(Clone)";
            return copy as T;
        }

        // Copies the object, its children and every component field by field; references into the
        // copied hierarchy (arrays too) are pointed at the copies. A live copy's behaviours get Awake.
        internal static GameObject Copy(GameObject original, bool live)
        {
            var map = new Dictionary<Object, Object>();
            GameObject copy = CopyTree(original, null, live, map);
            foreach (KeyValuePair<Object, Object> pair in map.ToArray())
            {
                if (!(pair.Key is Component) || pair.Key is Transform)
                    continue;
                for (Type t = pair.Key.GetType(); t != typeof(Component); t = t.BaseType)
                {
                    // Every instance field is copied, private and unserialized ones included;
                    // Unity's Instantiate copies only serialized fields.
                    foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        field.SetValue(pair.Value, Remap(field.GetValue(pair.Key), map));
                }
            }
            if (live)
            {
                foreach (Component c in copy.GetComponentsInChildren<Component>())
                    c.Send("Awake");
            }
            return copy;
        }

        static GameObject CopyTree(GameObject original, Transform parent, bool live, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(original.name, live) { layer = original.layer, activeSelf = original.activeSelf };
            copy.transform.parent = parent;
            copy.transform.localPosition = original.transform.localPosition;
            copy.transform.rotation = original.transform.rotation;
            copy.transform.localScale = original.transform.localScale;
            map[original] = copy;
            map[original.transform] = copy.transform;
            foreach (Component c in original.components.Skip(1))
            {
                var cc = (Component)Activator.CreateInstance(c.GetType());
                cc.gameObject = copy;
                copy.components.Add(cc);
                map[c] = cc;
            }
            foreach (Transform child in original.transform.children)
                CopyTree(child.gameObject, copy.transform, live, map);
            return copy;
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o && map.TryGetValue(o, out Object copy))
                return copy;
            if (!(value is Array array))
                return value;
            var result = (Array)array.Clone();
            for (int i = 0; i < result.Length; i++)
                result.SetValue(Remap(result.GetValue(i), map), i);
            return result;
        }
    }

    /// <summary>The engine's loop: one call advances one fixed step.</summary>
    public static class StandIn
    {
        public static void Step(int steps = 1)
        {
            for (int i = 0; i < steps; i++)
            {
                // Only FixedUpdate and Update are sent, one of each per step; Unity also calls
                // Start before a behaviour's first update and sends LateUpdate, neither of which
                // happens here.
                foreach (string message in new[] { "FixedUpdate", "Update" })
                {
                    foreach (GameObject g in GameObject.live.ToArray())
                    {
                        if (!g.activeInHierarchy)
                            continue;
                        foreach (Component c in g.components.ToArray())
                        {
                            if (c is Behaviour b && b.enabled && !b.destroyed)
                                b.Send(message);
                        }
                    }
                }
                Object.RunDestroys();
            }
        }
    }

    public static class Time
    {
        /// <summary>
        /// Fixed at one sixtieth of a second per step; Unity's default fixed timestep is 0.02 s.
        /// </summary>
        public static float fixedDeltaTime = 1f / 60f;
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> live = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        internal readonly bool isLive;
        public Transform transform;
        public int layer;
        public bool activeSelf = true;

        public GameObject(string name = "GameObject") : this(name, true) { }

        internal GameObject(string name, bool live)
        {
            this.name = name;
            isLive = live;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            if (live)
                GameObject.live.Add(this);
        }

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Only the flag changes; Unity also sends OnEnable or OnDisable to the object's
        /// behaviours.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component
        {
            var c = (T)Activator.CreateInstance(typeof(T));
            c.gameObject = this;
            components.Add(c);
            if (isLive)
                c.Send("Awake");
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();
        /// <summary>
        /// Inactive children are searched too; Unity's parameterless GetComponentsInChildren skips
        /// inactive objects.
        /// </summary>
        public T[] GetComponentsInChildren<T>() => components.OfType<T>().Concat(transform.children.SelectMany(t => t.gameObject.GetComponentsInChildren<T>())).ToArray();

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var g = new GameObject(type.ToString());
            g.AddComponent<MeshRenderer>().material = new Material();
            return g;
        }
    }

    public enum PrimitiveType { Cube }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();

        // Calls the message by name, as Unity does.
        internal void Send(string message) => GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(this, null);
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        public static void print(object message) => Console.WriteLine(message);
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// No Awake is sent to the new instance here; Unity calls Awake on a ScriptableObject when
        /// it is created.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject => Activator.CreateInstance<T>();
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentTransform;
        public Vector3 localPosition;
        public Quaternion rotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent
        {
            get => parentTransform;
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }

        public Vector3 position
        {
            // World position is the parents' local positions summed, leaving out their rotation
            // and scale, which Unity applies; rotation is likewise kept apart from the parent's.
            get => parent == null ? localPosition : parent.position + localPosition;
            set => localPosition = parent == null ? value : value - parent.position;
        }

        public void Translate(Vector3 translation) => localPosition += rotation * translation;
    }

    public static class Resources
    {
        internal static readonly Dictionary<string, Object> table = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

        public static T Load<T>(string path) where T : Object => table.TryGetValue(path, out Object o) ? o as T : null;
    }

    public class Collider : Component { }

    public class CapsuleCollider : Collider
    {
        public float radius;
        public float height;
        public Vector3 center;
    }

    public class Renderer : Component
    {
        public Material material;
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer { }

    public class Material : Object
    {
        readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        public Texture mainTexture;
        public Vector2 mainTextureOffset;

        public void SetTexture(string name, Texture value) => textures[name] = value;
        public Texture GetTexture(string name) => textures.TryGetValue(name, out Texture t) ? t : null;
    }

    public enum TextureFormat { ARGB32, RGBA32 }
    public enum FilterMode { Point, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp }

    public class Texture : Object
    {
        public int width;
        public int height;
        public FilterMode filterMode;
        public TextureWrapMode wrapMode;
    }

    public class Texture2D : Texture
    {
        readonly Color[] pixels;
        public TextureFormat format;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            format = textureFormat;
            pixels = new Color[width * height];
        }

        /// <summary>
        /// Coordinates index the array directly; Unity's GetPixel clamps or wraps coordinates
        /// outside the texture by its wrap mode.
        /// </summary>
        public void SetPixel(int x, int y, Color color) => pixels[y * width + x] = color;
        public Color GetPixel(int x, int y) => pixels[y * width + x];
        public void Apply() { }
    }

    public class Sprite : Object
    {
        public Texture2D texture;
        public Rect rect;
        public Vector2 pivot;
        public float pixelsPerUnit;

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit };
    }

    public struct Keyframe
    {
        public float time;
        public float value;
        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    public class AnimationCurve
    {
        public Keyframe[] keys;

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd) => new AnimationCurve { keys = new[] { new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd) } };
    }

    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask mask) => mask.value;
    }

    public struct Ray
    {
        public Vector3 origin;
        public Vector3 direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
    }

    /// <summary>The world is a flat ground plane at y = 0.</summary>
    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);
        static readonly Collider ground = new GameObject("Ground", false).AddComponent<Collider>();

        /// <summary>
        /// The layer mask is ignored and the only surface is the plane at y = 0.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            Vector3 d = ray.direction.normalized;
            float distance = d.y < 0 ? ray.origin.y / -d.y : -1;
            hitInfo = new RaycastHit { point = ray.origin + d * distance, normal = Vector3.up };
            return distance >= 0 && distance <= maxDistance;
        }

        /// <summary>
        /// Position x and z and the layer mask are ignored: anything reaching down to y = 0
        /// overlaps the one ground collider.
        /// </summary>
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask) => position.y - radius <= 0 ? new[] { ground } : new Collider[0];
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color clear => new Color(0, 0, 0, 0);
        public static implicit operator Color32(Color c) => new Color32(To(c.r), To(c.g), To(c.b), To(c.a));
        static byte To(float f) => (byte)Math.Round(Mathf.Clamp(f, 0, 1) * 255);
    }

    public struct Color32
    {
        public byte r, g, b, a;
        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 up => new Vector3(0, 1, 0);
        public static Vector3 down => new Vector3(0, -1, 0);
        public static Vector3 forward => new Vector3(0, 0, 1);

        public float sqrMagnitude => x * x + y * y + z * z;
        public float magnitude => (float)Math.Sqrt(sqrMagnitude);
        public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : zero;

        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator *(float d, Vector3 a) => a * d;
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
        public static bool operator ==(Vector3 a, Vector3 b) => (a - b).sqrMagnitude < 1e-10f;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public static Quaternion identity => new Quaternion(0, 0, 0, 1);

        public static Quaternion LookRotation(Vector3 forward)
        {
            Vector3 f = forward.normalized;
            Vector3 r = Vector3.Cross(Vector3.up, f);
            // Straight up or down has no horizontal right: take world right then.
            r = r.sqrMagnitude < 1e-8f ? new Vector3(1, 0, 0) : r.normalized;
            Vector3 u = Vector3.Cross(f, r);
            float trace = r.x + u.y + f.z;
            if (trace > 0)
            {
                float s = (float)Math.Sqrt(trace + 1) * 2;
                return new Quaternion((u.z - f.y) / s, (f.x - r.z) / s, (r.y - u.x) / s, s / 4);
            }
            if (r.x > u.y && r.x > f.z)
            {
                float s = (float)Math.Sqrt(1 + r.x - u.y - f.z) * 2;
                return new Quaternion(s / 4, (u.x + r.y) / s, (f.x + r.z) / s, (u.z - f.y) / s);
            }
            if (u.y > f.z)
            {
                float s = (float)Math.Sqrt(1 + u.y - r.x - f.z) * 2;
                return new Quaternion((u.x + r.y) / s, s / 4, (f.y + u.z) / s, (f.x - r.z) / s);
            }
            float t = (float)Math.Sqrt(1 + f.z - r.x - u.y) * 2;
            return new Quaternion((f.x + r.z) / t, (f.y + u.z) / t, t / 4, (r.y - u.x) / t);
        }

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            var axis = new Vector3(q.x, q.y, q.z);
            Vector3 t = 2 * Vector3.Cross(axis, v);
            return v + q.w * t + Vector3.Cross(axis, t);
        }
    }

    public static class Mathf
    {
        public const float PI = (float)Math.PI;
        public const float Deg2Rad = PI / 180f;
        public static int Abs(int value) => Math.Abs(value);
        public static float Max(float a, float b) => Math.Max(a, b);
        public static float Sin(float f) => (float)Math.Sin(f);
        public static float Cos(float f) => (float)Math.Cos(f);
        public static float Clamp(float value, float min, float max) => Math.Min(Math.Max(value, min), max);
    }

    public static class Random
    {
        static System.Random random = new System.Random();

        public static void InitState(int seed) => random = new System.Random(seed);
        public static int Range(int min, int max) => random.Next(min, max);
        public static float Range(float min, float max) => min + (float)random.NextDouble() * (max - min);

        public static Vector3 insideUnitSphere
        {
            get
            {
                var v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                return v.sqrMagnitude <= 1 ? v : insideUnitSphere;
            }
        }
    }
}

namespace UnityEngine.Networking
{
    /// <summary>Placeholder: src only imports this namespace; nothing is sent over a network.</summary>
    public class NetworkBehaviour : MonoBehaviour { }
}
