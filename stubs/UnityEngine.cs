// Stand-in for the Unity engine: the members this project calls, and a World that runs frames.
using System.Collections;
using System.Reflection;
namespace UnityEngine;

public class SerializeField : Attribute;
public class HeaderAttribute(string header) : Attribute;

public static class World
{
    internal static readonly List<GameObject> Objects = new();
    internal static readonly List<Coroutine> Coroutines = new();

    public static void Step()
    {
        Time.time += Time.deltaTime;
        // No Update is sent to components each frame, unlike Unity. Only coroutines and
        // NavMeshAgents advance.
        foreach (Coroutine routine in Coroutines.ToArray())
            if (!routine.done && Time.time >= routine.resumeAt) routine.Step();
        foreach (AI.NavMeshAgent agent in Objects.SelectMany(o => o.components).OfType<AI.NavMeshAgent>())
            if (agent.enabled) agent.Move();
    }

    public static void Clear()
    {
        Objects.Clear();
        Coroutines.Clear();
    }
}

public static class Time
{
    public static float time { get; internal set; }
    /// <summary>
    /// The step is fixed at 0.02 s, unlike Unity, where deltaTime varies with the frame rate.
    /// </summary>
    public static float deltaTime => 0.02f;
}

public class GameObject
{
    public int layer;
    public readonly Transform transform;
    internal readonly List<Component> components = new();
    private bool _active = true;

    public GameObject(string name)
    {
        components.Add(transform = new Transform { gameObject = this });
        World.Objects.Add(this);
    }

    private bool activeInHierarchy => _active && (transform.parent?.gameObject.activeInHierarchy ?? true);

    public T AddComponent<T>() where T : Component, new()
    {
        T component = new T { gameObject = this };
        components.Add(component);
        Wake();
        return component;
    }

    public void SetActive(bool value)
    {
        _active = value;
        Wake();
    }

    // Awake once for each component, when the object is active in the hierarchy
    private void Wake()
    {
        if (!activeInHierarchy) return;
        foreach (Component component in transform.GetComponentsInChildren<Component>().Where(c => !c.awake))
        {
            component.awake = true;
            component.Send("Awake");
        }
    }

    public void SendMessage(string methodName)
    {
        foreach (Component component in components.ToArray()) component.Send(methodName);
    }
}

public class Component
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    internal bool awake;

    internal void Send(string methodName) =>
        GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);

    public T GetComponent<T>() => gameObject.components.OfType<T>().FirstOrDefault();
    public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();
    public T[] GetComponentsInChildren<T>() => transform.Tree().SelectMany(t => t.gameObject.components.OfType<T>()).ToArray();
    public T GetComponentInParent<T>() where T : class => GetComponent<T>() ?? transform.parent?.GetComponentInParent<T>();
}

public class Transform : Component
{
    public Transform parent;
    public Vector3 forward = new(0, 0, 1);
    private Vector3 _localPosition;

    public Vector3 position
    {
        // Only the parent's position is added; unlike Unity, parent rotation and scale are
        // ignored.
        get => (parent?.position ?? default) + _localPosition;
        set => _localPosition = value - (parent?.position ?? default);
    }

    internal IEnumerable<Transform> Tree() => World.Objects.Where(o => o.transform.parent == this).SelectMany(o => o.transform.Tree()).Prepend(this);
}

public class Behaviour : Component
{
    /// <summary>
    /// Enabled is a plain field, so toggling it calls no OnEnable or OnDisable, unlike Unity.
    /// </summary>
    public bool enabled = true;
}

public class MonoBehaviour : Behaviour
{
    public Coroutine StartCoroutine(IEnumerator routine) => new(routine);
    public void StopCoroutine(Coroutine coroutine) => coroutine.done = true;
}

public class Coroutine
{
    private readonly IEnumerator _routine;
    internal float resumeAt;
    internal bool done;

    internal Coroutine(IEnumerator routine)
    {
        _routine = routine;
        World.Coroutines.Add(this);
        Step();
    }

    // Runs to the next yield: null resumes next frame, WaitForSeconds after that much game time
    internal void Step()
    {
        if (!_routine.MoveNext()) done = true;
        resumeAt = _routine.Current is WaitForSeconds wait ? Time.time + wait.seconds : 0;
    }
}

public record WaitForSeconds(float seconds);

public class Collider : Behaviour;

public class Rigidbody : Component
{
    public bool isKinematic;
}

public class Animator : Behaviour
{
    private readonly Dictionary<object, object> _values = new();
    public RuntimeAnimatorController runtimeAnimatorController;

    public void SetBool(string name, bool value) => _values[name] = value;
    public bool GetBool(string name) => (bool)_values.GetValueOrDefault(name, false);
    public void SetLayerWeight(int layer, float weight) => _values[layer] = weight;
    public float GetLayerWeight(int layer) => (float)_values.GetValueOrDefault(layer, 0f);
    /// <summary>
    /// Play only prints; unlike Unity, no animation state plays.
    /// </summary>
    public void Play(string stateName, int layer, float normalizedTime) => Console.WriteLine($"Animator: plays {stateName} on layer {layer}");
}

public class RuntimeAnimatorController
{
    public AnimationClip[] animationClips;
}

public class AnimationClip
{
    public string name;
    public float length;
}

public record struct LayerMask(int value)
{
    public static implicit operator int(LayerMask mask) => mask.value;
    public static implicit operator LayerMask(int value) => new(value);
}

public static class Physics
{
    /// <summary>
    /// Tests each object's position against the radius, unlike Unity, which tests collider shapes
    /// against the sphere.
    /// </summary>
    public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask) =>
        World.Objects.Where(o => (layerMask & 1 << o.layer) != 0 && Vector3.Distance(o.transform.position, position) <= radius)
            .SelectMany(o => o.components.OfType<Collider>()).Where(c => c.enabled).ToArray();
}

public static class Random
{
    public static float Range(float min, float max) => min + System.Random.Shared.NextSingle() * (max - min);
    public static int Range(int min, int max) => System.Random.Shared.Next(min, max);
}

public record struct Vector3(float x, float y, float z)
{
    public float magnitude => MathF.Sqrt(x * x + y * y + z * z);
    /// <summary>
    /// A zero vector gives NaN components here, whereas Unity returns the zero vector.
    /// </summary>
    public Vector3 normalized => this * (1 / magnitude);
    public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
    public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
    public static float Angle(Vector3 a, Vector3 b) =>
        MathF.Acos(Math.Clamp((a.x * b.x + a.y * b.y + a.z * b.z) / (a.magnitude * b.magnitude), -1, 1)) * 180 / MathF.PI;
    public override string ToString() => $"({x:F1}, {y:F1}, {z:F1})";
}

public record struct Color(float r, float g, float b, float a)
{
    public static Color green => new(0, 1, 0, 1);
}

public static class Debug
{
    public static void LogWarning(object message) => Console.WriteLine($"Warning: {message}");
}

public static class Gizmos
{
    public static Color color;
    public static void DrawWireSphere(Vector3 center, float radius) => Console.WriteLine($"Gizmos: {color} wire sphere at {center}, radius {radius}");
}
