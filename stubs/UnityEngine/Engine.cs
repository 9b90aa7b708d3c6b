// Stand-in for the Unity engine: the frame loop and the engine's services (time, input, the
// application, resources and scenes). Engine is the host's part: example/ and the tests drive it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Plays Unity's player loop, one call a frame: scene loads, Awake and Start, FixedUpdate, the
    /// physics step with its messages, Update, coroutines and Invoke, LateUpdate, then the destroys
    /// (those made between frames go before the scene loads).
    /// Messages are found by name, private ones too, on started behaviours of active objects.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static int frameCount;

        public static void Frame(float deltaTime = 0.02f)
        {
            // What was destroyed between frames (a host's click) is gone before a pending load.
            DestroyQueued();
            SceneManager.LoadPending();
            Time.unscaledDeltaTime = deltaTime;
            Time.deltaTime = Time.smoothDeltaTime = deltaTime * Time.timeScale;
            Time.time += Time.deltaTime;

            var fresh = Behaviours().Where(b => !b.started && b.enabled).ToList();
            fresh.ForEach(b => b.started = true);
            fresh.ForEach(b => Send(b, "Awake"));
            fresh.ForEach(b => Send(b, "Start"));

            Broadcast("FixedUpdate");
            Physics.Simulate(Time.deltaTime);
            Broadcast("Update");
            foreach (var coroutine in coroutines.ToList())
            {
                if (coroutine.done || coroutine.owner == null) coroutines.Remove(coroutine);
                else if (frameCount >= coroutine.resumeFrame && Time.time >= coroutine.resumeTime) coroutine.Step();
            }
            Broadcast("LateUpdate");
            foreach (var source in Live<AudioSource>().Where(s => s.isPlaying)) source.Advance(Time.deltaTime);

            DestroyQueued();
            Input.EndFrame();
            frameCount++;
        }

        private static void DestroyQueued()
        {
            foreach (var obj in destroyQueue.ToList()) DestroyNow(obj);
            destroyQueue.Clear();
        }

        /// <summary>Runs frames for the given seconds of game time.</summary>
        public static void Run(float seconds, float deltaTime = 0.02f)
        {
            for (float t = 0; t < seconds - deltaTime / 2; t += deltaTime) Frame(deltaTime);
        }

        /// <summary>Destroys every object, the persistent ones too, for a fresh start.</summary>
        public static void Reset()
        {
            foreach (var obj in objects.Where(g => g.transform.parent == null).ToList()) DestroyNow(obj);
            destroyQueue.Clear();
            coroutines.Clear();
            Time.time = 0;
            Input.EndFrame();
            Input.ReleaseAxes();
        }

        internal static IEnumerable<T> Live<T>()
        {
            return objects.ToList().SelectMany(g => g.components.OfType<T>().ToList());
        }

        private static IEnumerable<MonoBehaviour> Behaviours()
        {
            return Live<MonoBehaviour>().Where(b => !b.destroyed && b.gameObject.activeInHierarchy);
        }

        private static void Broadcast(string message)
        {
            foreach (var behaviour in Behaviours())
                if (behaviour.started && behaviour.enabled && !behaviour.destroyed && behaviour.gameObject.activeInHierarchy)
                    Send(behaviour, message);
        }

        /// <summary>Sends a physics or scene message to every started behaviour of the object.</summary>
        internal static void SendAll(GameObject target, string message, object argument)
        {
            foreach (var behaviour in target.components.OfType<MonoBehaviour>().Where(b => b.started).ToList())
                Send(behaviour, message, argument);
        }

        /// <summary>Calls the named method if the object has one; an exception is logged, as Unity does.</summary>
        internal static void Send(object target, string message, params object[] arguments)
        {
            MethodInfo method = null;
            for (var type = target.GetType(); method == null && type != null; type = type.BaseType)
                method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                    null, arguments.Select(a => a.GetType()).ToArray(), null);
            try
            {
                method?.Invoke(target, arguments);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject gameObject)
            {
                foreach (var child in gameObject.transform.children.ToList()) DestroyNow(child.gameObject);
                foreach (var component in gameObject.components.ToList()) DestroyNow(component);
                gameObject.transform.parent?.children.Remove(gameObject.transform);
                objects.Remove(gameObject);
            }
            else if (obj is Component component)
            {
                if (component is MonoBehaviour behaviour) Send(behaviour, "OnDestroy");
                if (!(component is Transform)) component.gameObject.components.Remove(component);
            }
            obj.destroyed = true;
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float smoothDeltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float timeScale { get; set; } = 1;
    }

    /// <summary>Axes and buttons that the host part sets; a pressed button is down for one frame.</summary>
    public static class Input
    {
        private static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        private static readonly HashSet<string> down = new HashSet<string>();

        public static float GetAxis(string axisName) { return axes.TryGetValue(axisName, out var value) ? value : 0; }
        public static bool GetButtonDown(string buttonName) { return down.Contains(buttonName); }

        public static void SetAxis(string axisName, float value) { axes[axisName] = value; }
        public static void PressButton(string buttonName) { down.Add(buttonName); }

        internal static void EndFrame() { down.Clear(); }
        internal static void ReleaseAxes() { axes.Clear(); }
    }

    public enum SystemLanguage { English, German, Russian, Unknown }

    /// <summary>The host part sets the paths, language and version; Quit and OpenURL are recorded.</summary>
    public static class Application
    {
        public static string persistentDataPath = ".";
        public static SystemLanguage systemLanguage = SystemLanguage.English;
        public static string version = "1.0";
        public static int targetFrameRate;
        public static bool QuitCalled { get; private set; }
        public static readonly List<string> OpenedUrls = new List<string>();

        public static void Quit() { QuitCalled = true; }
        public static void OpenURL(string url) { OpenedUrls.Add(url); }
    }

    public enum ScreenOrientation { AutoRotation }

    public static class Screen
    {
        public static ScreenOrientation orientation;
    }

    public static class Cursor
    {
        public static bool visible = true;
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogError(object message) { Console.WriteLine("Error: " + message); }
        public static void LogException(Exception exception) { Console.WriteLine("Exception: " + exception); }
    }

    /// <summary>
    /// GameObject prefabs come from builders that the host part registers by path; any other asset
    /// (a Sprite, an AudioClip) is a blank placeholder named by the last part of its path.
    /// </summary>
    public static class Resources
    {
        private static readonly Dictionary<string, Func<GameObject>> prefabs = new Dictionary<string, Func<GameObject>>();

        public static void Register(string path, Func<GameObject> builder) { prefabs[path] = builder; }

        public static T Load<T>(string path) where T : Object
        {
            var name = path.Substring(path.LastIndexOf('/') + 1);
            if (typeof(T) == typeof(GameObject))
                return prefabs.TryGetValue(path, out var builder) ? (T)(Object)new GameObject(name, builder) : null;
            var asset = (T)Activator.CreateInstance(typeof(T), true);
            asset.name = name;
            return asset;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
        public int buildIndex;
    }

    /// <summary>
    /// Scenes are builders that the host part registers, the build index in order. A load runs at
    /// the start of the next frame: it destroys all but DontDestroyOnLoad objects, builds the scene
    /// and sends those kept OnLevelWasLoaded(index).
    /// </summary>
    public static class SceneManager
    {
        private static readonly List<KeyValuePair<string, Action>> scenes = new List<KeyValuePair<string, Action>>();
        private static Scene active;
        private static int? pending;

        public static void Register(string name, Action builder)
        {
            var index = scenes.FindIndex(s => s.Key == name);
            if (index < 0) scenes.Add(new KeyValuePair<string, Action>(name, builder));
            else scenes[index] = new KeyValuePair<string, Action>(name, builder);
        }

        public static Scene GetActiveScene() { return active; }

        public static void LoadScene(string sceneName) { LoadScene(scenes.FindIndex(s => s.Key == sceneName)); }

        public static void LoadScene(int sceneBuildIndex)
        {
            if (sceneBuildIndex < 0 || sceneBuildIndex >= scenes.Count)
                throw new ArgumentException("Scene " + sceneBuildIndex + " is not in the build");
            pending = sceneBuildIndex;
        }

        internal static void LoadPending()
        {
            if (pending == null) return;
            var index = pending.Value;
            pending = null;
            foreach (var obj in Engine.objects.Where(g => g.transform.parent == null && !g.keep).ToList())
                Engine.DestroyNow(obj);
            active = new Scene { name = scenes[index].Key, buildIndex = index };
            var kept = Engine.objects.ToList();
            scenes[index].Value();
            foreach (var obj in kept) Engine.SendAll(obj, "OnLevelWasLoaded", index);
        }
    }
}
