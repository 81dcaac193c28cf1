// Stand-in for the Unity engine (UnityEngine): only the members that src/, the example and the tests
// call. A plain scene with script messages, transforms and a small sphere-against-box physics step; no
// renderer, sound or input device. The host (example/, tests/) builds the scene and runs its frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public class Object
{
    public string name;
    internal bool destroyed;

    internal virtual bool alive => !destroyed;

    public static implicit operator bool(Object o) => o is not null && o.alive;

    public static bool operator ==(Object a, Object b) => (bool)a || (bool)b ? ReferenceEquals(a, b) : true;

    public static bool operator !=(Object a, Object b) => !(a == b);

    /// <summary>
    /// Only a GameObject can be destroyed here, while Unity's Destroy also takes a component or an
    /// asset and an optional delay.
    /// </summary>
    public static void Destroy(GameObject obj) => Host.destroying.Add(obj);

    /// <summary>
    /// Deep-copies the tree; fields that point inside it, also in lists, point at the copies.
    /// </summary>
    public static GameObject Instantiate(GameObject original)
    {
        var map = new Dictionary<object, object>();
        var copy = Copy(original, map);
        foreach (var pair in map.Where(p => p.Key is Component))
        {
            for (var t = pair.Key.GetType(); t != typeof(MonoBehaviour) && t != typeof(Component); t = t.BaseType)
            {
                // Every instance field below MonoBehaviour or Component is copied, private and
                // non-serialized ones too, whereas Unity's Instantiate copies only serialized
                // fields.
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    f.SetValue(pair.Value, Map(f.GetValue(pair.Key), map));
                }
            }
        }
        copy.name += "(Clone)";
        copy.transform.parentT = null;
        Host.Refresh(copy);
        return copy;
    }

    static GameObject Copy(GameObject original, Dictionary<object, object> map)
    {
        var copy = new GameObject(original.name) { tag = original.tag, active = original.active };
        map[original] = copy;
        foreach (var c in original.components)
        {
            map[c] = copy.Add(c.GetType());
        }
        foreach (var child in original.transform.children)
        {
            Copy(child.gameObject, map);
        }
        return copy;
    }

    static object Map(object value, Dictionary<object, object> map)
    {
        if (value is IList list && value.GetType().IsGenericType)
        {
            var copy = (IList)Activator.CreateInstance(value.GetType());
            foreach (var item in list)
            {
                copy.Add(Map(item, map));
            }
            return copy;
        }
        return value is not null && map.TryGetValue(value, out var mapped) ? mapped : value;
    }
}

public class GameObject : Object
{
    public string tag = "Untagged";
    internal bool active = true;
    internal List<Component> components = new List<Component>();

    public GameObject(string name)
    {
        this.name = name;
        components.Add(new Transform { gameObject = this });
        Host.objects.Add(this);
    }

    public Transform transform => (Transform)components[0];
    public bool activeSelf => active;
    public bool activeInHierarchy => active && (transform.parentT is null || transform.parentT.gameObject.activeInHierarchy);

    public void SetActive(bool value)
    {
        active = value;
        Host.Refresh(this);
    }

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

    public T AddComponent<T>() where T : Component
    {
        var c = (T)Add(typeof(T));
        Host.Refresh(this);
        return c;
    }

    internal Component Add(Type type)
    {
        var c = (Component)Activator.CreateInstance(type);
        c.gameObject = this;
        if (c is Transform)
        {
            components[0] = c;
        }
        else
        {
            components.Add(c);
        }
        return c;
    }
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public string tag => gameObject.tag;

    internal override bool alive => gameObject.alive;

    public T GetComponent<T>() => gameObject.GetComponent<T>();
}

public class MonoBehaviour : Component
{
    internal bool awoken, started, on;
}

public class Transform : Component
{
    public Vector3 localPosition, localEulerAngles, localScale = Vector3.one;
    internal Transform parentT;
    internal List<Transform> children = new List<Transform>();

    /// <summary>
    /// Setting it keeps the world position.
    /// </summary>
    public Transform parent
    {
        get => parentT;
        set
        {
            var p = position;
            parentT?.children.Remove(this);
            parentT = value;
            value?.children.Add(this);
            position = p;
            Host.Refresh(gameObject);
        }
    }

    public Vector3 position
    {
        get => parentT is null ? localPosition : parentT.TransformPoint(localPosition);
        set => localPosition = parentT is null ? value : parentT.InverseTransformPoint(value);
    }

    public int childCount => children.Count;

    public Transform GetChild(int index) => children[index];

    public void SetParent(Transform p) => parent = p;

    /// <summary>
    /// Angles only add up and are never wrapped, so localEulerAngles can leave the 0 to 360 range
    /// that Unity's getter returns.
    /// </summary>
    public void Rotate(Vector3 eulers) => localEulerAngles += eulers;

    internal Vector3 TransformPoint(Vector3 v)
    {
        var e = localEulerAngles;
        var p = localPosition + Turn(Turn(Turn(Vector3.Scale(v, localScale), e.z, 2), e.x, 0), e.y, 1);
        return parentT is null ? p : parentT.TransformPoint(p);
    }

    internal Vector3 InverseTransformPoint(Vector3 v)
    {
        var e = localEulerAngles;
        var p = Turn(Turn(Turn((parentT is null ? v : parentT.InverseTransformPoint(v)) - localPosition, -e.y, 1), -e.x, 0), -e.z, 2);
        return new Vector3(p.x / localScale.x, p.y / localScale.y, p.z / localScale.z);
    }

    /// <summary>
    /// Turns v about one axis (0 x, 1 y, 2 z) as Unity does; Euler angles apply z, then x, then y.
    /// </summary>
    static Vector3 Turn(Vector3 v, float degrees, int axis)
    {
        float c = (float)Math.Cos(degrees * Math.PI / 180), s = (float)Math.Sin(degrees * Math.PI / 180);
        return axis == 0 ? new Vector3(v.x, v.y * c - v.z * s, v.y * s + v.z * c)
            : axis == 1 ? new Vector3(v.x * c + v.z * s, v.y, v.z * c - v.x * s)
            : new Vector3(v.x * c - v.y * s, v.x * s + v.y * c, v.z);
    }
}

public class RectTransform : Transform
{
}

public struct Vector3
{
    public float x, y, z;

    public Vector3(float x, float y, float z)
    {
        this.x = x;
        this.y = y;
        this.z = z;
    }

    public static Vector3 zero => new Vector3(0, 0, 0);
    public static Vector3 one => new Vector3(1, 1, 1);
    public static Vector3 up => new Vector3(0, 1, 0);
    internal float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);

    public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);

    internal static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;

    internal static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
}

public struct Color
{
    public float r, g, b, a;

    public Color(float r, float g, float b, float a = 1)
    {
        this.r = r;
        this.g = g;
        this.b = b;
        this.a = a;
    }

    public static Color operator /(Color c, float d) => new Color(c.r / d, c.g / d, c.b / d, c.a / d);
}

public static class Mathf
{
    public static float Min(float a, float b) => Math.Min(a, b);
}

public static class Random
{
    static readonly System.Random random = new System.Random();

    public static int Range(int min, int max) => random.Next(min, max);

    public static Vector3 insideUnitSphere
    {
        get
        {
            Vector3 v;
            do
            {
                v = new Vector3((float)random.NextDouble(), (float)random.NextDouble(), (float)random.NextDouble()) * 2 - Vector3.one;
            }
            while (v.magnitude > 1);
            return v;
        }
    }
}

public static class Time
{
    /// <summary>
    /// The frame time here is fixed at 0.02 s, while Unity's varies from frame to frame.
    /// </summary>
    public static float deltaTime => 0.02f;
}

/// <summary>
/// The host sets the mouse: where it is, and whether its button is held.
/// </summary>
public static class Input
{
    public static Vector3 mousePosition;
    public static bool held;
    internal static bool wasHeld;

    /// <summary>
    /// Both of these checks ignore the button number, so any button reads as the one held; Unity
    /// tracks each mouse button separately.
    /// </summary>
    public static bool GetMouseButtonDown(int button) => held && !wasHeld;

    public static bool GetMouseButtonUp(int button) => !held && wasHeld;
}

/// <summary>
/// Kept in the file that the host names, one key=value a line.
/// </summary>
public static class PlayerPrefs
{
    public static string path;

    static Dictionary<string, int> Read() => File.Exists(path)
        ? File.ReadAllLines(path).Select(l => l.Split('=')).ToDictionary(p => p[0], p => int.Parse(p[1]))
        : new Dictionary<string, int>();

    public static int GetInt(string key, int defaultValue) => Read().TryGetValue(key, out var v) ? v : defaultValue;

    public static void SetInt(string key, int value)
    {
        var prefs = Read();
        prefs[key] = value;
        File.WriteAllLines(path, prefs.Select(p => p.Key + "=" + p.Value));
    }
}

public static class Application
{
    public static string identifier;
    public static bool hasQuit;
    public static string openedURL;

    public static void Quit() => hasQuit = true;

    /// <summary>
    /// No browser here: prints the address and keeps it.
    /// </summary>
    public static void OpenURL(string url)
    {
        openedURL = url;
        Console.WriteLine("open " + url);
    }
}

public class Camera : Component
{
    public static Camera main => Host.objects.Where(o => o.tag == "MainCamera" && o.activeInHierarchy).Select(o => o.GetComponent<Camera>()).FirstOrDefault();
}

public class Material : Object
{
    public Color color;
}

public class MeshRenderer : Component
{
    public Material sharedMaterial;
    Material instance;

    public Material material
    {
        // Reading material here copies only the colour, and sharedMaterial keeps the original
        // afterwards. In Unity the copy carries every property, and sharedMaterial then returns
        // the copy too.
        get => instance ??= new Material { color = sharedMaterial.color };
        set => instance = sharedMaterial = value;
    }
}

public class Rigidbody : Component
{
    public Vector3 velocity;
    public float mass = 1;
    internal Vector3 force;

    public void AddForce(Vector3 f) => force += f;
}

public class Collider : Component
{
    public bool isTrigger;
}

public class SphereCollider : Collider
{
    public float radius = 0.5f;
}

public class BoxCollider : Collider
{
    public Vector3 center, size = Vector3.one;
}

public struct ContactPoint
{
    public Vector3 point;
}

public class Collision
{
    public GameObject gameObject;
    public ContactPoint[] contacts;
    public Transform transform => gameObject.transform;
}

public class Animation : Component
{
    public bool isPlaying;

    /// <summary>
    /// isPlaying stays true until Stop, while in Unity it turns false once a clip that does not
    /// loop has ended.
    /// </summary>
    public void Play() => isPlaying = true;

    public void Stop() => isPlaying = false;
}

public class ParticleSystem : Component
{
    public bool isPlaying;
    Color color;

    public MainModule main => new MainModule { system = this };

    public void Play() => isPlaying = true;

    public struct MainModule
    {
        internal ParticleSystem system;

        public Color startColor
        {
            get => system.color;
            set => system.color = value;
        }
    }
}

public class AudioClip : Object
{
}

public class AudioSource : Component
{
    public void PlayOneShot(AudioClip clip)
    {
    }
}

/// <summary>
/// The host's part of Unity's player loop: load the scene built so far, run frames, reset.
/// </summary>
public static class Host
{
    internal static List<GameObject> objects = new List<GameObject>();
    internal static List<GameObject> destroying = new List<GameObject>();
    static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();
    static bool loaded;

    public static void Reset()
    {
        objects.ForEach(o => o.destroyed = true);
        objects.Clear();
        destroying.Clear();
        touching.Clear();
        loaded = Input.held = Input.wasHeld = Application.hasQuit = false;
        DG.Tweening.DOTween.playing.Clear();
    }

    /// <summary>
    /// Awake, then OnEnable, for every object active in hierarchy; Start comes with the first frame.
    /// </summary>
    public static void Load()
    {
        loaded = true;
        foreach (var o in objects.Where(o => o.transform.parentT is null).ToList())
        {
            Refresh(o);
        }
    }

    /// <summary>
    /// One frame of 0.02 s: Start for new scripts, FixedUpdate, the physics step, Update,
    /// LateUpdate, then the pending Destroys.
    /// </summary>
    public static void Frame()
    {
        if (Application.hasQuit)
        {
            return;
        }
        foreach (var b in Behaviours().Where(b => !b.started))
        {
            b.started = true;
            Call(b, "Start");
        }
        // FixedUpdate and the physics step run exactly once per frame here; Unity runs them on
        // their own fixed clock, zero or more times per frame.
        Each("FixedUpdate");
        Step();
        Each("Update");
        Each("LateUpdate");
        foreach (var o in destroying)
        {
            o.transform.parentT?.children.Remove(o.transform);
            o.transform.parentT = null;
            Tree(o).ToList().ForEach(d => d.destroyed = true);
        }
        destroying.Clear();
        objects.RemoveAll(o => o.destroyed);
        Input.wasHeld = Input.held;
    }

    /// <summary>
    /// Sends OnEnable / OnDisable where activeInHierarchy changed, with Awake first the first time.
    /// </summary>
    internal static void Refresh(GameObject root)
    {
        if (!loaded)
        {
            return;
        }
        foreach (var o in Tree(root).ToList())
        {
            bool active = o.activeInHierarchy;
            foreach (var b in o.components.OfType<MonoBehaviour>().ToList())
            {
                if (b.on == active)
                {
                    continue;
                }
                b.on = active;
                if (active && !b.awoken)
                {
                    b.awoken = true;
                    Call(b, "Awake");
                }
                Call(b, active ? "OnEnable" : "OnDisable");
            }
        }
    }

    static IEnumerable<GameObject> Tree(GameObject o) => o.transform.children.SelectMany(c => Tree(c.gameObject)).Prepend(o);

    static List<MonoBehaviour> Behaviours() => objects.SelectMany(o => o.components).OfType<MonoBehaviour>().Where(b => b.on).ToList();

    static void Each(string message)
    {
        foreach (var b in Behaviours())
        {
            if (b.on && b.started)
            {
                Call(b, message);
            }
        }
    }

    static void Call(MonoBehaviour b, string message, params object[] args) =>
        b.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(b, args);

    static void Send(GameObject o, string message, object arg)
    {
        foreach (var b in o.components.OfType<MonoBehaviour>().Where(b => b.on).ToList())
        {
            Call(b, message, arg);
        }
    }

    /// <summary>
    /// Gravity and forces on each Rigidbody, then each sphere against each box in the box's own
    /// frame: a solid contact pushes the sphere out, and a new overlap sends its Enter message.
    /// </summary>
    static void Step()
    {
        var live = objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components).ToList();
        foreach (var body in live.OfType<Rigidbody>())
        {
            body.velocity += (new Vector3(0, -9.81f, 0) + body.force / body.mass) * Time.deltaTime;
            body.force = Vector3.zero;
            body.transform.position += body.velocity * Time.deltaTime;
        }
        var now = new HashSet<(Collider, Collider)>();
        foreach (var sphere in live.OfType<SphereCollider>())
        {
            foreach (var box in live.OfType<BoxCollider>())
            {
                if (!sphere.gameObject.activeInHierarchy || !box.gameObject.activeInHierarchy)
                {
                    continue;
                }
                Vector3 c = sphere.transform.position, l = box.transform.InverseTransformPoint(c), lo = box.center - box.size / 2, hi = box.center + box.size / 2;
                var p = box.transform.TransformPoint(new Vector3(Math.Clamp(l.x, lo.x, hi.x), Math.Clamp(l.y, lo.y, hi.y), Math.Clamp(l.z, lo.z, hi.z)));
                float distance = (c - p).magnitude;
                if (!(distance < sphere.radius))
                {
                    continue;
                }
                bool trigger = sphere.isTrigger || box.isTrigger;
                if (!trigger)
                {
                    var n = distance > 0 ? (c - p) / distance : Vector3.up;
                    sphere.transform.position = p + n * sphere.radius;
                    var body = sphere.GetComponent<Rigidbody>();
                    body.velocity -= n * Math.Min(Vector3.Dot(body.velocity, n), 0);
                }
                // Only the Enter messages are sent; unlike Unity, no Stay or Exit message follows
                // while a pair keeps touching or after it parts.
                if (now.Add((sphere, box)) && !touching.Contains((sphere, box)))
                {
                    Send(sphere.gameObject, trigger ? "OnTriggerEnter" : "OnCollisionEnter", trigger ? (object)box : Hit(box.gameObject, p));
                    Send(box.gameObject, trigger ? "OnTriggerEnter" : "OnCollisionEnter", trigger ? (object)sphere : Hit(sphere.gameObject, p));
                }
            }
        }
        touching = now;
    }

    static Collision Hit(GameObject other, Vector3 point) => new Collision { gameObject = other, contacts = new[] { new ContactPoint { point = point } } };
}
