// Stand-in for the Unity engine's object model (UnityEngine): objects, game objects, components,
// the transform hierarchy, Time, and the frame loop that the engine would run (Engine, the
// stand-in's own). Only the members that the mod and the example call.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public class Object
{
    public virtual string name { get; set; } = "";
    public HideFlags hideFlags { get; set; }
    internal bool _destroyed;

    /// <summary>
    /// Copies the whole hierarchy with fresh components, so their field initialisers run as in
    /// Unity; public fields are copied over. The copy is a root at the given place.
    /// </summary>
    public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
    {
        GameObject copy = Copy(original, null);
        copy.name = original.name + "(Clone)";
        copy.transform.localPosition = position;
        copy.transform.localRotation = rotation;
        foreach (Component c in copy.transform.GetComponentsInChildren<Component>())
        {
            if (c.gameObject.activeInHierarchy)
            {
                c.Wake();
            }
        }
        return copy;
    }

    private static GameObject Copy(GameObject original, Transform? parent)
    {
        var copy = new GameObject(original.name) { layer = original.layer, _active = original._active };
        copy.transform.SetParent(parent, false);
        copy.transform.localPosition = original.transform.localPosition;
        copy.transform.localRotation = original.transform.localRotation;
        copy.transform.localScale = original.transform.localScale;
        foreach (Component c in original._components.Where(c => c is not Transform))
        {
            Component fresh = copy.Attach((Component)Activator.CreateInstance(c.GetType())!);
            foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                f.SetValue(fresh, f.GetValue(c));
            }
        }
        foreach (Transform child in original.transform._children)
        {
            Copy(child.gameObject, copy.transform);
        }
        return copy;
    }

    /// <summary>Destroys at once, not at the end of the frame; the frame loop skips what is destroyed.</summary>
    public static void Destroy(Object obj)
    {
        if (obj is Component component)
        {
            component._destroyed = true;
            component.gameObject._components.Remove(component);
            return;
        }
        var go = (GameObject)obj;
        foreach (Transform t in go.transform.GetComponentsInChildren<Transform>())
        {
            Engine.Objects.Remove(t.gameObject);
            t.gameObject._destroyed = true;
            t.gameObject._components.ForEach(c => c._destroyed = true);
        }
        go.transform.SetParent(null, false);
    }

    /// <summary>Keeps a root object when Engine.UnloadScene clears the scene.</summary>
    public static void DontDestroyOnLoad(Object target) => ((GameObject)target)._kept = true;

    /// <summary>The components of type T on active objects.</summary>
    public static T[] FindObjectsOfType<T>() where T : Component =>
        Engine.Objects.Where(o => o.activeInHierarchy).SelectMany(o => o._components.OfType<T>()).ToArray();
}

public sealed class GameObject : Object
{
    internal readonly List<Component> _components = new();
    internal bool _active = true;
    internal bool _kept;

    public GameObject(string name)
    {
        this.name = name;
        transform = (Transform)Attach(new Transform());
        Engine.Objects.Add(this);
    }

    public Transform transform { get; }
    public int layer { get; set; }
    public bool activeSelf => _active;
    public bool activeInHierarchy => _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

    public void SetActive(bool value) => _active = value;

    public T AddComponent<T>() where T : Component
    {
        Component c = Attach((Component)Activator.CreateInstance(typeof(T))!);
        if (activeInHierarchy)
        {
            c.Wake();
        }
        return (T)c;
    }

    public T GetComponent<T>() => _components.OfType<T>().FirstOrDefault()!;

    internal Component Attach(Component c)
    {
        c.gameObject = this;
        _components.Add(c);
        return c;
    }
}

public class Component : Object
{
    private static readonly Dictionary<(Type, string), MethodInfo?> Messages = new();
    private bool _awoken;
    internal bool _started;

    public GameObject gameObject { get; internal set; } = null!;
    public Transform transform => gameObject.transform;
    public override string name { get => gameObject.name; set => gameObject.name = value; }

    public T GetComponent<T>() => gameObject.GetComponent<T>();

    public T GetComponentInParent<T>()
    {
        for (Transform? t = transform; t != null; t = t.parent)
        {
            T found = t.gameObject.GetComponent<T>();
            if (found != null)
            {
                return found;
            }
        }
        return default!;
    }

    /// <summary>This object's and all its descendants' components of type T, inactive ones included.</summary>
    public T[] GetComponentsInChildren<T>() =>
        gameObject._components.OfType<T>()
            .Concat(transform._children.SelectMany(c => c.GetComponentsInChildren<T>())).ToArray();

    internal void Wake()
    {
        if (!_awoken)
        {
            _awoken = true;
            Send("Awake");
        }
    }

    /// <summary>Calls the message method of that name, public or not, as the engine does.</summary>
    internal void Send(string message)
    {
        Type type = GetType();
        if (!Messages.TryGetValue((type, message), out MethodInfo? method))
        {
            for (Type? t = type; t != null && method == null; t = t.BaseType)
            {
                method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic
                    | BindingFlags.DeclaredOnly, Type.EmptyTypes);
            }
            Messages[(type, message)] = method;
        }
        try
        {
            method?.Invoke(this, null);
        }
        catch (TargetInvocationException e)
        {
            // As in Unity, an exception in a message is logged and the frame goes on.
            Console.Error.WriteLine($"{message} of {name} failed: {e.InnerException}");
        }
    }
}

public class Behaviour : Component
{
    public bool enabled { get; set; } = true;
}

public class MonoBehaviour : Behaviour
{
}

public class Transform : Component
{
    internal readonly List<Transform> _children = new();

    public Transform? parent { get; private set; }
    public Vector3 localPosition { get; set; }
    public Quaternion localRotation { get; set; } = Quaternion.identity;
    public Vector3 localScale { get; set; } = Vector3.one;

    public Vector3 position
    {
        get => parent == null ? localPosition : parent.TransformPoint(localPosition);
        set => localPosition = parent == null ? value : parent.InverseTransformPoint(value);
    }

    public Quaternion rotation
    {
        get => parent == null ? localRotation : parent.rotation * localRotation;
        set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
    }

    public Vector3 forward => rotation * Vector3.forward;

    public void SetParent(Transform? newParent, bool worldPositionStays)
    {
        Vector3 p = position;
        Quaternion r = rotation;
        parent?._children.Remove(this);
        parent = newParent;
        newParent?._children.Add(this);
        if (worldPositionStays)
        {
            position = p;
            rotation = r;
        }
    }

    /// <summary>Finds a descendant by a path of names such as "A/B".</summary>
    public Transform? Find(string path)
    {
        Transform? t = this;
        foreach (string part in path.Split('/'))
        {
            t = t?._children.FirstOrDefault(c => c.name == part);
        }
        return t;
    }

    private Vector3 TransformPoint(Vector3 p)
    {
        Vector3 v = localPosition + localRotation * Vector3.Scale(localScale, p);
        return parent == null ? v : parent.TransformPoint(v);
    }

    private Vector3 InverseTransformPoint(Vector3 p)
    {
        Vector3 v = Quaternion.Inverse(localRotation) * ((parent == null ? p : parent.InverseTransformPoint(p)) - localPosition);
        return new Vector3(v.x / localScale.x, v.y / localScale.y, v.z / localScale.z);
    }
}

public static class Time
{
    public static float deltaTime { get; internal set; }
    public static float unscaledDeltaTime { get; internal set; }
    public static float fixedDeltaTime => 0.02f;
}

/// <summary>
/// The stand-in's own frame loop, in place of the engine's: Start once before a behaviour's first
/// update, FixedUpdate for each 0.02 s of game time, Update once a frame; only for enabled
/// behaviours on active objects, never for destroyed ones.
/// </summary>
public static class Engine
{
    internal static readonly List<GameObject> Objects = new();
    private static float _fixedTime;

    public static void Step(float deltaTime)
    {
        Time.deltaTime = Time.unscaledDeltaTime = deltaTime;
        for (_fixedTime += deltaTime; _fixedTime >= Time.fixedDeltaTime - 1e-6f; _fixedTime -= Time.fixedDeltaTime)
        {
            Send("FixedUpdate");
        }
        Send("Update");
    }

    /// <summary>Destroys every root object that was not kept with DontDestroyOnLoad, as loading a scene does.</summary>
    public static void UnloadScene()
    {
        foreach (GameObject o in Objects.Where(o => o.transform.parent == null && !o._kept).ToList())
        {
            Object.Destroy(o);
        }
    }

    private static void Send(string message)
    {
        foreach (MonoBehaviour b in Objects.SelectMany(o => o._components).OfType<MonoBehaviour>().ToList())
        {
            if (b._destroyed || !b.enabled || !b.gameObject.activeInHierarchy)
            {
                continue;
            }
            // An object activated since the last frame gets its Awake now.
            b.Wake();
            if (!b._started)
            {
                b._started = true;
                b.Send("Start");
            }
            b.Send(message);
        }
    }
}
