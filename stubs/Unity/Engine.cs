// Stand-in for the Unity engine's objects, components and player loop: only what src/, example/ and stubs/Photon call.
using System.Collections;
using System.Collections.Concurrent;
using System.Reflection;
using System.Text.Json;
using UnityEngine.Windows.Speech;

namespace UnityEngine;

public class Object
{
    public string name;

    /// <summary>
    /// Only null gives false here; in Unity a destroyed object also tests false, but here it stays
    /// true.
    /// </summary>
    public static implicit operator bool(Object obj) => obj != null;

    /// <summary>
    /// Destruction happens at once rather than at the end of the frame as in Unity, and only
    /// GameObjects are accepted: a component throws an InvalidCastException instead of being
    /// removed.
    /// </summary>
    public static void Destroy(Object obj)
    {
        GameObject gameObject = (GameObject)obj;
        foreach (Transform child in gameObject.transform.children.ToArray()) Destroy(child.gameObject);
        gameObject.transform.SetParent(null, false);
        Engine.gameObjects.Remove(gameObject);
        foreach (MonoBehaviour behaviour in gameObject.GetComponents<MonoBehaviour>())
        {
            Engine.behaviours.Remove(behaviour);
            Engine.coroutines.RemoveAll(c => c.owner == behaviour);
            if (behaviour.awoken) Engine.Call(behaviour, "OnDestroy");
        }
    }

    public static T[] FindObjectsOfType<T>() where T : Object =>
        Engine.gameObjects.Where(g => g.activeInHierarchy).SelectMany(g => g.components.Prepend<Object>(g)).OfType<T>().ToArray();
}

public class GameObject : Object
{
    internal readonly List<Component> components = new();
    public readonly Transform transform;
    public bool activeSelf { get; private set; } = true;
    public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

    public GameObject(string name, params Type[] components)
    {
        this.name = name;
        Engine.gameObjects.Add(this);
        foreach (Type type in components) AddComponent(type);
        transform = GetComponent<Transform>() ?? AddComponent<Transform>();
    }

    /// <summary>
    /// Matches the whole name only; Unity's Find also accepts paths with slashes.
    /// </summary>
    public static GameObject Find(string name) => Engine.gameObjects.FirstOrDefault(g => g.name == name && g.activeInHierarchy);

    public Component AddComponent(Type type)
    {
        Component component = (Component)Activator.CreateInstance(type);
        component.gameObject = this;
        // Unity's serializer gives public string fields ""
        foreach (FieldInfo field in type.GetFields().Where(f => f.FieldType == typeof(string) && f.GetValue(component) == null)) field.SetValue(component, "");
        components.Add(component);
        if (component is MonoBehaviour behaviour)
        {
            Engine.behaviours.Add(behaviour);
            // OnEnable is never called here, and SetActive(false) calls no OnDisable, unlike
            // Unity.
            if (activeInHierarchy) behaviour.AwakeOnce();
        }
        return component;
    }

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

    public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();

    public T[] GetComponents<T>() where T : Component => components.OfType<T>().ToArray();

    public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : Component =>
        includeInactive || activeInHierarchy ? GetComponents<T>().Concat(transform.children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>(includeInactive))).ToArray() : [];

    // Components get Awake when their object first becomes active.
    public void SetActive(bool value)
    {
        activeSelf = value;
        foreach (MonoBehaviour behaviour in GetComponentsInChildren<MonoBehaviour>()) behaviour.AwakeOnce();
    }
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;

    public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();

    public T GetComponentInParent<T>() where T : Component => GetComponent<T>() ?? transform.parent?.GetComponentInParent<T>();
}

public class Behaviour : Component
{
    public bool enabled = true;
}

public class MonoBehaviour : Behaviour
{
    internal bool awoken, started;
    internal bool Live => enabled && gameObject.activeInHierarchy;

    internal void AwakeOnce()
    {
        if (!awoken) Engine.Call(this, "Awake");
        awoken = true;
    }

    public static void print(object message) => Debug.Log(message);

    public Coroutine StartCoroutine(IEnumerator routine)
    {
        Coroutine coroutine = new() { owner = this, routine = routine };
        Engine.coroutines.Add(coroutine);
        coroutine.Step();
        return coroutine;
    }

    public void InvokeRepeating(string methodName, float time, float repeatRate) => StartCoroutine(Repeat(methodName, time, repeatRate)).invoked = true;

    IEnumerator Repeat(string methodName, float time, float repeatRate)
    {
        yield return new WaitForSeconds(time);
        while (true)
        {
            Engine.Call(this, methodName);
            yield return new WaitForSeconds(repeatRate);
        }
    }

    public void CancelInvoke() => Engine.coroutines.RemoveAll(c => c.owner == this && c.invoked);
}

public class Transform : Component
{
    internal readonly List<Transform> children = new();
    public Vector3 localPosition;
    public Quaternion rotation = Quaternion.identity;
    public Transform parent { get; private set; }
    public int childCount => children.Count;

    public Vector3 position
    {
        // Parent rotation and scale are ignored: world position is the parent's position plus
        // localPosition, whereas Unity transforms localPosition by the parent.
        get => parent == null ? localPosition : parent.position + localPosition;
        set => localPosition = parent == null ? value : value - parent.position;
    }

    public Transform GetChild(int index) => children[index];

    public int GetSiblingIndex() => parent == null ? 0 : parent.children.IndexOf(this);

    /// <summary>
    /// worldPositionStays is ignored and localPosition is kept, so world position moves with the
    /// new parent even when true is passed, unlike Unity.
    /// </summary>
    public void SetParent(Transform newParent, bool worldPositionStays)
    {
        parent?.children.Remove(this);
        parent = newParent;
        newParent?.children.Add(this);
    }

    public void Translate(Vector3 translation, Space relativeTo) => position += rotation * translation;

    public void Rotate(float xAngle, float yAngle, float zAngle) => rotation *= Quaternion.Euler(xAngle, yAngle, zAngle);
}

public enum Space { Self }

public class WaitForSeconds(float seconds)
{
    internal readonly float seconds = seconds;
}

public class AsyncOperation
{
    internal Task task;
}

public class Coroutine
{
    internal MonoBehaviour owner;
    internal IEnumerator routine;
    internal bool done, invoked;
    object waitingFor;
    float until;

    internal bool Ready => waitingFor switch
    {
        Coroutine inner => inner.done,
        AsyncOperation operation => operation.task.IsCompleted,
        WaitForSeconds => Time.time >= until,
        _ => true
    };

    internal void Step()
    {
        done = true;
        Engine.Try(() => done = !routine.MoveNext());
        waitingFor = done ? null : routine.Current;
        if (waitingFor is WaitForSeconds wait) until = Time.time + wait.seconds;
    }
}

public static class Time
{
    public static float deltaTime { get; internal set; }
    public static float time { get; internal set; }
}

public static class Debug
{
    public static void Log(object message) => Console.WriteLine(message);

    public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);

    public static void LogError(object message) => Console.WriteLine("Error: " + message);
}

public static class JsonUtility
{
    static readonly JsonSerializerOptions options = new() { IncludeFields = true };

    public static string ToJson(object obj) => JsonSerializer.Serialize(obj, obj.GetType(), options);

    public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, options);
}

// The host's side of the engine: the example and the tests run frames with it, as the Unity player does.
public static class Engine
{
    internal static readonly List<GameObject> gameObjects = new();
    internal static readonly List<MonoBehaviour> behaviours = new();
    internal static readonly List<Coroutine> coroutines = new();
    static readonly ConcurrentQueue<Action> posted = new();
    public static event Action quitting;

    // Runs the action on the frame loop's thread, at the start of the next frame.
    public static void Post(Action action) => posted.Enqueue(action);

    public static void RunFrame(float deltaTime)
    {
        Time.deltaTime = deltaTime;
        Time.time += deltaTime;
        while (posted.TryDequeue(out Action action)) Try(action);
        foreach (MonoBehaviour behaviour in behaviours.Where(b => !b.started && b.Live).ToArray())
        {
            behaviour.started = true;
            Call(behaviour, "Start");
        }
        foreach (MonoBehaviour behaviour in behaviours.Where(b => b.started && b.Live).ToArray()) Call(behaviour, "Update");
        foreach (Coroutine coroutine in coroutines.ToArray())
        {
            if (!coroutine.done && coroutine.Ready) coroutine.Step();
        }
        coroutines.RemoveAll(c => c.done);
        Try(DictationRecognizer.Listen);
        Input.heldLastFrame = new HashSet<KeyCode>(Input.held);
    }

    // Destroys every object (OnDestroy runs), as quitting the player does.
    public static void Quit()
    {
        foreach (GameObject gameObject in gameObjects.Where(g => g.transform.parent == null).ToArray()) Object.Destroy(gameObject);
        quitting?.Invoke();
    }

    internal static void Call(object target, string method, params object[] args)
    {
        MethodInfo info = target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        if (info != null) Try(() => info.Invoke(target, args));
    }

    // An exception in a script is logged and the frame goes on, as in Unity.
    internal static void Try(Action action)
    {
        try
        {
            action();
        }
        catch (Exception e)
        {
            Exception error = e is TargetInvocationException ? e.InnerException : e;
            Debug.LogError(error.GetType().Name + ": " + error.Message);
        }
    }
}
