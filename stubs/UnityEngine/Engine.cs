// A plain stand-in for the Unity engine: the player loop, scenes, input, physics and camera (own code).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>Host only: the engine's loop, run by the host (example/) in place of the Unity player.</summary>
    public static class Engine
    {
        // Host: builds a scene's objects by name, as Unity reads a scene file.
        public static readonly Dictionary<string, Action> Scenes = new();

        internal static readonly List<GameObject> objects = new(), kept = new();
        internal static string pendingScene;
        private static bool loading, mouseWasHeld;
        private static readonly List<Behaviour> sleeping = new();
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new();

        // Host: a GameObject kept out of the scenes and never woken or updated, for Instantiate.
        public static GameObject Prefab(string name)
        {
            var prefab = new GameObject(name) { prefab = true };
            objects.Remove(prefab);
            return prefab;
        }

        // Host: runs one frame: a pending scene load, the mouse button's edges, OnMouseDown, Start and Update.
        public static void Step(float deltaTime)
        {
            if (pendingScene != null)
                Load();
            Time.deltaTime = deltaTime;
            Input.down = Input.mouseHeld && !mouseWasHeld;
            Input.up = !Input.mouseHeld && mouseWasHeld;
            mouseWasHeld = Input.mouseHeld;
            Camera camera = Camera.main;
            if (Input.down && camera != null
                && Physics.Raycast(camera.ScreenPointToRay(Input.mousePosition), out RaycastHit hit, Mathf.Infinity, ~0))
                foreach (Component component in hit.collider.gameObject.components.ToArray())
                    if (component is Behaviour { enabled: true } behaviour)
                        Send(behaviour, "OnMouseDown");
            List<Behaviour> live = Live().SelectMany(o => o.components).OfType<Behaviour>().Where(b => b.awake).ToList();
            foreach (Behaviour behaviour in live)
                if (!behaviour.started && behaviour.enabled && !behaviour.destroyed)
                {
                    behaviour.started = true;
                    Send(behaviour, "Start");
                }
            foreach (Behaviour behaviour in live)
                if (behaviour.enabled && !behaviour.destroyed)
                    Send(behaviour, "Update");
        }

        internal static List<GameObject> Live() => objects.Concat(kept).ToList();

        // Destroys the current scene, builds the next one, then wakes what was built.
        private static void Load()
        {
            string sceneName = pendingScene;
            pendingScene = null;
            foreach (GameObject gameObject in objects.ToArray())
                Kill(gameObject);
            loading = true;
            Scenes[sceneName]();
            loading = false;
            foreach (Behaviour behaviour in sleeping.ToArray())
                Wake(behaviour);
            sleeping.Clear();
        }

        internal static void Wake(Behaviour behaviour)
        {
            if (loading)
            {
                sleeping.Add(behaviour);
                return;
            }
            if (behaviour.destroyed)
                return;
            behaviour.awake = true;
            Send(behaviour, "Awake");
            if (behaviour.enabled && !behaviour.destroyed)
                Send(behaviour, "OnEnable");
        }

        internal static void Kill(GameObject gameObject)
        {
            if (gameObject.destroyed)
                return;
            foreach (Transform child in gameObject.transform.children.ToArray())
                Kill(child.gameObject);
            foreach (Component component in gameObject.components)
                if (component is Behaviour { awake: true, enabled: true } behaviour)
                    Send(behaviour, "OnDisable");
            foreach (Component component in gameObject.components)
                if (component is Behaviour { awake: true } behaviour)
                    Send(behaviour, "OnDestroy");
            gameObject.destroyed = gameObject.transform.destroyed = true;
            foreach (Component component in gameObject.components)
                component.destroyed = true;
            objects.Remove(gameObject);
            kept.Remove(gameObject);
        }

        // Calls a message method, private ones too, as Unity does.
        internal static void Send(Behaviour behaviour, string message)
        {
            var key = (behaviour.GetType(), message);
            if (!messages.TryGetValue(key, out MethodInfo method))
                messages[key] = method = key.Item1.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
            method?.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, null, null);
        }
    }

    /// <summary>Frame timing.</summary>
    public static class Time
    {
        public static float deltaTime { get; internal set; }
    }

    /// <summary>The mouse; the host sets its position and the left button.</summary>
    public static class Input
    {
        public static Vector3 mousePosition { get; set; }
        // Host: whether the left button is held.
        public static bool mouseHeld;
        internal static bool down, up;

        public static bool GetMouseButtonDown(int button) => button == 0 && down;
        public static bool GetMouseButtonUp(int button) => button == 0 && up;
    }

    /// <summary>A set of layers as bits.</summary>
    public struct LayerMask
    {
        public int value;

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new() { value = value };
    }

    /// <summary>What a raycast hit.</summary>
    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
    }

    /// <summary>A box that raycasts hit, in its object's space.</summary>
    public class Collider : Component
    {
        public bool enabled = true;
        // Host: the box's center and size.
        public Vector3 center;
        public Vector3 size = Vector3.one;

        // Slab test in the object's space; the distance stays that along the world ray.
        internal bool Raycast(Ray ray, out float distance)
        {
            Vector3 origin = transform.InverseTransformPoint(ray.origin) - center;
            Vector3 direction = transform.InverseTransformVector(ray.direction);
            float[] o = { origin.x, origin.y, origin.z }, d = { direction.x, direction.y, direction.z };
            float[] half = { size.x / 2, size.y / 2, size.z / 2 };
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                float a = (-half[i] - o[i]) / d[i], b = (half[i] - o[i]) / d[i];
                near = Math.Max(near, Math.Min(a, b));
                far = Math.Min(far, Math.Max(a, b));
            }
            distance = near;
            return near >= 0 && near <= far;
        }
    }

    /// <summary>Ray queries against the colliders of live objects.</summary>
    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            float nearest = maxDistance;
            foreach (GameObject gameObject in Engine.Live())
                if ((layerMask & (1 << gameObject.layer)) != 0)
                    foreach (Component component in gameObject.components)
                        if (component is Collider { enabled: true } collider && collider.Raycast(ray, out float distance) && distance <= nearest)
                        {
                            nearest = distance;
                            hitInfo.collider = collider;
                        }
            return hitInfo.collider != null;
        }
    }

    /// <summary>A perspective camera.</summary>
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        // Host: the screen's size in pixels.
        public int pixelWidth = 1920, pixelHeight = 1080;

        public static Camera main => Engine.Live().Select(o => o.GetComponent<Camera>()).FirstOrDefault(c => c != null);

        private float TanHalf => MathF.Tan(fieldOfView * Mathf.Deg2Rad / 2);
        private float Aspect => (float)pixelWidth / pixelHeight;

        public Ray ScreenPointToRay(Vector3 position) => new(transform.position, transform.rotation * new Vector3(
            (2 * position.x / pixelWidth - 1) * TanHalf * Aspect, (2 * position.y / pixelHeight - 1) * TanHalf, 1));

        // Host: where a world point is on the screen, to aim the mouse.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            return new Vector3((local.x / (local.z * TanHalf * Aspect) + 1) * pixelWidth / 2,
                (local.y / (local.z * TanHalf) + 1) * pixelHeight / 2, local.z);
        }
    }

    /// <summary>A particle emitter; only its state is kept, nothing is drawn.</summary>
    public class ParticleSystem : Component
    {
        public bool isPlaying;
        private float rate;

        public EmissionModule emission => new(this);

        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;

        /// <summary>Writes through to its particle system, as Unity's module does.</summary>
        public struct EmissionModule
        {
            private readonly ParticleSystem system;

            internal EmissionModule(ParticleSystem system) => this.system = system;

            public float rateOverTime
            {
                get => system.rate;
                set => system.rate = value;
            }
        }
    }

    /// <summary>An image asset; nothing is drawn here.</summary>
    public class Sprite : Object
    {
    }

    /// <summary>Log output to the console.</summary>
    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message, Object context = null) => Console.WriteLine("Error: " + message);
    }

    /// <summary>Player settings.</summary>
    public static class Application
    {
        public static int targetFrameRate;
    }

    /// <summary>Quality settings.</summary>
    public static class QualitySettings
    {
        public static int vSyncCount;
    }

    /// <summary>Marks a field the engine sets.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    /// <summary>A heading for the inspector.</summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    /// <summary>A menu entry that creates the asset.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string menuName;
    }
}

namespace UnityEngine.SceneManagement
{
    /// <summary>Loads scenes; the load happens at the start of the next frame, as in Unity.</summary>
    public static class SceneManager
    {
        public static void LoadScene(string sceneName) => Engine.pendingScene = sceneName;
    }
}
