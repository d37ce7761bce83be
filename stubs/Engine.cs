// Stand-in for the Unity engine: objects, frames with coroutines and a trigger-only physics step.
// No renderer, no sound. The host registers and loads scenes, then calls Engine.Frame or Run.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine;

public class SerializeField : Attribute { }

public class Object
{
    internal bool destroyed;
    public virtual string name { get; set; }

    private static bool Alive(Object o) => !ReferenceEquals(o, null) && !o.destroyed;

    // As in the engine, a destroyed object compares equal to null.
    public static implicit operator bool(Object o) => Alive(o);
    public static bool operator ==(Object a, Object b) => ReferenceEquals(a, b) || !Alive(a) && !Alive(b);
    public static bool operator !=(Object a, Object b) => !(a == b);

    public static void Destroy(Object o)
    {
        if (o is GameObject g && Alive(g))
        {
            g.transform.children.ToList().ForEach(child => Destroy(child.gameObject));
            g.components.ToList().ForEach(Destroy);
            Engine.objects.Remove(g);
        }
        else if (o is Component c && Alive(c) && c.awoken)
        {
            Engine.Call(c, "OnDestroy");
        }
        // The object is gone at once here; Unity destroys it at the end of the frame.
        o.destroyed = true;
    }

    public static T[] FindObjectsOfType<T>() where T : Object =>
        Engine.objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().ToArray();
}

public class GameObject : Object
{
    internal readonly List<Component> components = new List<Component>();
    public Transform transform { get; private set; }
    public bool activeSelf { get; private set; } = true;
    public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

    public GameObject(string name = null, params Type[] types)
    {
        this.name = name;
        Engine.objects.Add(this);
        types.Prepend(typeof(Transform)).ToList().ForEach(type => AddComponent(type));
    }

    public Component AddComponent(Type type)
    {
        var c = (Component)Activator.CreateInstance(type);
        c.gameObject = this;
        if (c is Transform t)
        {
            // A RectTransform takes the place of the plain Transform.
            components.Remove(transform);
            transform = t;
        }
        components.Add(c);
        Engine.Wake(c);
        return c;
    }

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
    public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();

    public void SetActive(bool value)
    {
        activeSelf = value;
        Engine.Wake(this);
    }

    public void SendMessage(string method, object value = null) => components.ToList().ForEach(c => Engine.Call(c, method, value));
}

public class Component : Object
{
    internal bool awoken, started;
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public override string name { get => gameObject.name; set => gameObject.name = value; }
    public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
    public void SendMessage(string method, object value = null) => gameObject.SendMessage(method, value);

    public T GetComponentInParent<T>() where T : Component => GetComponent<T>() ?? transform.parent?.GetComponentInParent<T>();
}

public class MonoBehaviour : Component
{
    /// <summary>
    /// Starts even on an inactive object here; Unity refuses to start a coroutine there.
    /// </summary>
    public void StartCoroutine(IEnumerator routine) => Engine.Step(new Engine.Routine { owner = this, it = routine });
}

public class Transform : Component
{
    internal readonly List<Transform> children = new List<Transform>();
    public Vector3 position;
    public Vector3 localScale = Vector3.one;
    public Quaternion localRotation = Quaternion.identity;
    public Transform parent { get; private set; }
    public Transform root => parent == null ? this : parent.root;
    public int childCount => children.Count;
    public Transform GetChild(int index) => children[index];

    public void SetParent(Transform p)
    {
        parent?.children.Remove(this);
        parent = p;
        p?.children.Add(this);
    }
}

public class RectTransform : Transform { public Vector2 anchoredPosition; }

// The host's side: the frame loop and the calls it makes on components.
public static class Engine
{
    internal class Routine { public MonoBehaviour owner; public IEnumerator it; public int frame; public float time; }

    internal static readonly List<GameObject> objects = new List<GameObject>();
    internal static bool loading;
    private static readonly List<Routine> _routines = new List<Routine>();
    private static float _fixedTime;

    public static void Run(float seconds)
    {
        for (float t = 0; t < seconds; t += 0.02f)
            Frame(0.02f);
    }

    public static void Frame(float step)
    {
        SceneManager.LoadPending();
        Time.frameCount++;
        Time.deltaTime = step * Time.timeScale;
        Time.time += Time.deltaTime;
        Each("Start", c => !c.started);
        Each("Update", c => c.started);
        DG.Tweening.ShortcutExtensions.Step(Time.deltaTime);
        _routines.RemoveAll(r => r.owner.destroyed);
        foreach (var r in _routines.ToArray())
        {
            if (r.owner.gameObject.activeInHierarchy && Time.frameCount >= r.frame && Time.time >= r.time)
                Step(r);
        }
        Each("LateUpdate", c => c.started);
        // FixedUpdate runs after LateUpdate here, while Unity runs it before Update.
        for (_fixedTime += Time.deltaTime; _fixedTime >= Time.fixedDeltaTime; _fixedTime -= Time.fixedDeltaTime)
            Each("FixedUpdate", c => c.started);
        Input.up = false;
    }

    private static void Each(string method, Func<Component, bool> when)
    {
        foreach (var c in objects.ToArray().SelectMany(g => g.components).ToArray())
        {
            if (!c.destroyed && c.awoken && c.gameObject.activeInHierarchy && when(c))
            {
                c.started = true;
                Call(c, method);
            }
        }
    }

    internal static void Step(Routine r)
    {
        _routines.Remove(r);
        if (r.it.MoveNext())
        {
            r.frame = Time.frameCount + 1;
            r.time = Time.time + ((r.it.Current as WaitForSeconds)?.seconds ?? 0);
            _routines.Add(r);
        }
    }

    internal static void Wake(GameObject g)
    {
        g.components.ToList().ForEach(Wake);
        g.transform.children.ToList().ForEach(child => Wake(child.gameObject));
    }

    internal static void Wake(Component c)
    {
        if (!loading && !c.awoken && !c.destroyed && c.gameObject.activeInHierarchy)
        {
            c.awoken = true;
            Call(c, "Awake");
        }
    }

    // Calls a method by name, private ones too, as the engine's messages do.
    internal static void Call(Component c, string method, object value = null)
    {
        var m = c.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        m?.Invoke(c, BindingFlags.DoNotWrapExceptions, null, m.GetParameters().Length == 0 ? null : new[] { value }, null);
    }
}

public struct Vector2 { public float x, y; }

public struct Vector3
{
    public float x, y, z;
    public Vector3(float x, float y, float z) => (this.x, this.y, this.z) = (x, y, z);
    public static Vector3 zero => new Vector3(0, 0, 0);
    public static Vector3 one => new Vector3(1, 1, 1);
    public static Vector3 up => new Vector3(0, 1, 0);
    public float magnitude => MathF.Sqrt(x * x + y * y + z * z);
    public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : zero;
    public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator *(Vector3 a, float k) => new Vector3(a.x * k, a.y * k, a.z * k);
    public static Vector3 operator /(Vector3 a, float k) => new Vector3(a.x / k, a.y / k, a.z / k);
    public static implicit operator Vector2(Vector3 v) => new Vector2 { x = v.x, y = v.y };
    public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
    public static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
    public override string ToString() => $"({x:0.#}, {y:0.#}, {z:0.#})";
}

public struct Quaternion
{
    public float x, y, z, w;
    public static Quaternion identity => new Quaternion { w = 1 };

    public static Quaternion AngleAxis(float angle, Vector3 axis)
    {
        var half = angle * MathF.PI / 360;
        var a = axis.normalized * MathF.Sin(half);
        return new Quaternion { x = a.x, y = a.y, z = a.z, w = MathF.Cos(half) };
    }

    public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion
    {
        w = a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z,
        x = a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
        y = a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
        z = a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
    };
}

public struct Color
{
    public float r, g, b, a;
    public Color(float r, float g, float b, float a = 1) => (this.r, this.g, this.b, this.a) = (r, g, b, a);
    public static Color gray => new Color(0.5f, 0.5f, 0.5f);
    public static Color Lerp(Color p, Color q, float t) => new Color(p.r + (q.r - p.r) * t, p.g + (q.g - p.g) * t, p.b + (q.b - p.b) * t, p.a + (q.a - p.a) * t);
}

public static class Mathf
{
    public static int Clamp(int value, int min, int max) => Math.Max(min, Math.Min(max, value));
    public static float Min(float a, float b) => Math.Min(a, b);
    public static int RoundToInt(float f) => (int)Math.Round(f);
}

public static class Random
{
    private static readonly System.Random _random = new System.Random();
    public static float value => (float)_random.NextDouble();
    public static int Range(int min, int max) => _random.Next(min, max);
    public static float Range(float min, float max) => min + value * (max - min);
}

public static class Time
{
    public static float deltaTime, time, timeScale = 1, fixedDeltaTime = 0.02f;
    public static int frameCount;
}

public class WaitForSeconds
{
    internal readonly float seconds;
    public WaitForSeconds(float seconds) => this.seconds = seconds;
}

// Kept in a file in the working folder, so progress and settings survive a restart.
public static class PlayerPrefs
{
    private const string Path = "playerprefs.txt";
    private static readonly Dictionary<string, string> _prefs = File.Exists(Path)
        ? File.ReadAllLines(Path).Select(l => l.Split('\t', 2)).ToDictionary(p => p[0], p => p[1])
        : new Dictionary<string, string>();

    /// <summary>
    /// A key holding a non-number throws here; Unity returns the default for a key of another type.
    /// </summary>
    public static int GetInt(string key, int defaultValue = 0) => _prefs.TryGetValue(key, out var v) ? int.Parse(v) : defaultValue;
    public static string GetString(string key, string defaultValue = "") => _prefs.TryGetValue(key, out var v) ? v : defaultValue;
    public static void SetInt(string key, int value) => SetString(key, value.ToString());

    public static void SetString(string key, string value)
    {
        _prefs[key] = value;
        Save();
    }

    public static void DeleteAll()
    {
        _prefs.Clear();
        Save();
    }

    private static void Save() => File.WriteAllLines(Path, _prefs.Select(p => p.Key + "\t" + p.Value));
}

public static class Application
{
    public static int targetFrameRate;

    // There is no browser here.
    public static void OpenURL(string url) => Console.WriteLine("open " + url);
    public static AsyncOperation LoadLevelAsync(string name) => SceneManager.LoadAsync(name);
}

public class AsyncOperation { internal int scene; public float progress { get; internal set; } }

public class Rigidbody : Component { public Vector3 velocity; }

public class Collider : Component { }

public class BoxCollider : Collider
{
    public Vector3 size = Vector3.one;

    /// <summary>
    /// Ignores rotation and scale, which Unity's box applies.
    /// </summary>
    internal bool Contains(Vector3 p)
    {
        var d = p - transform.position;
        return Math.Abs(d.x) <= size.x / 2 && Math.Abs(d.y) <= size.y / 2 && Math.Abs(d.z) <= size.z / 2;
    }
}

public static class Physics
{
    // A body that enters another object's box gets OnTriggerEnter.
    public static void Simulate(float step)
    {
        // No gravity, and only the body's centre point is tested, where Unity moves by gravity and
        // tests collider shapes.
        foreach (var body in Object.FindObjectsOfType<Rigidbody>())
        {
            var from = body.transform.position;
            var to = body.transform.position = from + body.velocity * step;
            foreach (var box in Object.FindObjectsOfType<BoxCollider>())
            {
                if (body.gameObject.activeInHierarchy && box.gameObject != body.gameObject && box.Contains(to) && !box.Contains(from))
                    body.SendMessage("OnTriggerEnter", box);
            }
        }
    }
}

public class Camera : Component
{
    public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault();
    /// <summary>
    /// Screen and world are the same here; Unity projects through the camera.
    /// </summary>
    public Vector3 WorldToScreenPoint(Vector3 p) => p;
    public Vector3 ScreenToWorldPoint(Vector3 p) => p;
}

public static class Input
{
    public static Vector3 mousePosition;
    internal static bool up;
    public static bool GetMouseButtonUp(int button) => button == 0 && up;

    // The host's tap, for one frame.
    public static void Tap(Vector3 at)
    {
        mousePosition = at;
        up = true;
    }
}

public class Light : Component { public float intensity; }

public static class RenderSettings
{
    public static bool fog;
    public static Color fogColor;
    public static float fogDensity;
}

public class Material : Object { }

public class Renderer : Component { public Material material; }

public class AudioClip : Object { }

public class AudioSource : Component
{
    public void PlayOneShot(AudioClip clip) { }
}

public static class AudioListener { public static float volume = 1; }

public class Canvas : Component { public float scaleFactor = 1; }
