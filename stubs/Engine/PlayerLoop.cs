// Stand-in for the Unity player's frame loop, Time, Debug, Application, Screen, SystemInfo,
// Profiler and SceneManager. PlayerLoop.Step(seconds) runs one frame: Start (once) and Update of
// every active behaviour, then coroutines, tweens and animators, then the frame's Destroy calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        internal static readonly List<Object> pendingDestroy = new List<Object>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Every line printed by Debug, the audio stand-ins and scene loads.</summary>
        public static readonly List<string> Output = new List<string>();
        public static bool QuitRequested { get; internal set; }
        public static int frameCount { get; private set; }

        internal static void Print(string line)
        {
            Output.Add(line);
            Console.WriteLine(line);
        }

        /// <summary>Clears the whole world: objects, coroutines, tweens, time and scene hooks.</summary>
        public static void Reset()
        {
            foreach (var go in GameObject.all.ToList()) DestroyNow(go);
            GameObject.all.Clear();
            pendingDestroy.Clear();
            coroutines.Clear();
            DG.Tweening.Tween.active.Clear();
            SceneManager.Reset();
            Time.timeScale = 1f;
            Time.time = 0f;
            Output.Clear();
            QuitRequested = false;
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        }

        /// <summary>Runs one frame of the given length in seconds.</summary>
        public static void Step(float seconds)
        {
            frameCount++;
            Time.unscaledDeltaTime = seconds;
            Time.deltaTime = seconds * Time.timeScale;
            Time.time += Time.deltaTime;

            // Of the message methods, Step calls only Start and Update on behaviours. Unity's
            // frame also calls FixedUpdate and LateUpdate.
            var behaviours = GameObject.all.Where(g => !g.isPrefab).SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();
            foreach (var mb in behaviours)
            {
                if (mb.started || !Live(mb)) continue;
                mb.started = true;
                var result = Call(mb, "Start");
                if (result is IEnumerator routine) mb.StartCoroutine(routine);
            }
            foreach (var mb in behaviours)
            {
                if (mb.started && Live(mb)) Call(mb, "Update");
            }

            foreach (var co in coroutines.ToList()) Resume(co);
            foreach (var tween in DG.Tweening.Tween.active.ToList()) tween.Step(Time.deltaTime, Time.unscaledDeltaTime);
            foreach (var animator in GameObject.all.Where(g => !g.isPrefab).SelectMany(g => g.components.OfType<Animator>()).ToList())
            {
                if (Live(animator)) Guard(() => animator.Advance(Time.deltaTime));
            }

            foreach (var obj in pendingDestroy.ToList()) DestroyNow(obj);
            pendingDestroy.Clear();
        }

        static bool Live(Behaviour b) => !b.destroyed && b.enabled && b.gameObject.activeInHierarchy && !b.gameObject.isPrefab;

        /// <summary>
        /// Nothing here calls OnDestroy or OnDisable on the removed components. Unity sends
        /// OnDestroy to each destroyed behaviour.
        /// </summary>
        internal static void DestroyNow(Object obj)
        {
            if (obj is Component c)
            {
                c.gameObject.components.Remove(c);
                c.destroyed = true;
                return;
            }
            var go = (GameObject)obj;
            go.transform.SetParent(null, false);
            foreach (var t in go.transform.SelfAndDescendants())
            {
                t.gameObject.destroyed = true;
                foreach (var comp in t.gameObject.components) comp.destroyed = true;
                GameObject.all.Remove(t.gameObject);
            }
        }

        internal static MethodInfo FindMethod(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out var m)) return m;
            for (var t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1);
            return methods[(type, name)] = m;
        }

        static object Call(MonoBehaviour mb, string name)
        {
            var m = FindMethod(mb.GetType(), name);
            object result = null;
            if (m != null && m.GetParameters().Length == 0) Guard(() => result = m.Invoke(mb, null));
            return result;
        }

        /// <summary>Runs a callback; an exception is logged, as the player does, and the frame goes on.</summary>
        public static void Guard(Action action)
        {
            try { action(); }
            catch (Exception e)
            {
                if (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
                Print($"[Exception] {e.GetType().Name}: {e.Message}");
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner, routine = routine, lastFrame = -1 };
            coroutines.Add(co);
            Resume(co);
            return co;
        }

        static void Resume(Coroutine co)
        {
            if (co.owner.destroyed || !co.owner.gameObject.activeInHierarchy) { coroutines.Remove(co); return; }
            if (co.lastFrame == frameCount) return;
            co.waitLeft -= Time.deltaTime;
            if (co.waitLeft > 1e-5) return;
            bool moved = false;
            Guard(() => moved = co.routine.MoveNext());
            // Any yielded value other than WaitForSeconds resumes on the next frame, including a
            // yielded coroutine or IEnumerator. Unity waits for a yielded coroutine to finish
            // first.
            if (!moved) { coroutines.Remove(co); return; }
            // null waits a frame, WaitForSeconds scaled time; a web request is done when sent.
            co.waitLeft = co.routine.Current is WaitForSeconds w ? w.seconds : 0;
            co.lastFrame = frameCount;
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float timeScale { get; set; } = 1f;
    }

    public static class Debug
    {
        public static void Log(object message) => PlayerLoop.Print(message?.ToString());
        public static void LogError(object message) => PlayerLoop.Print("[Error] " + message);
    }

    public enum NetworkReachability { NotReachable, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        /// <summary>Defaults to "&lt;current folder&gt;/Assets", as in the editor; tests may set it.</summary>
        public static string dataPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "Assets").Replace('\\', '/');
        public static string streamingAssetsPath => dataPath + "/StreamingAssets";
        /// <summary>
        /// Fixed text in this stub. Unity returns the version set in the project.
        /// </summary>
        public static string version => "1.0.0";
        /// <summary>Stand-in value, reachable unless a test sets it.</summary>
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        /// <summary>
        /// Only prints and raises the flag; the process keeps running. A Unity player shuts down.
        /// </summary>
        public static void Quit()
        {
            PlayerLoop.Print("Application.Quit");
            PlayerLoop.QuitRequested = true;
        }
    }

    public struct RefreshRate { public uint numerator, denominator; }
    public struct Resolution { public int width, height; public RefreshRate refreshRateRatio; }

    public static class Screen
    {
        /// <summary>
        /// The screen is always 1920 by 1080 at 60 Hz here. Unity reports the actual window and
        /// display.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
        public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRateRatio = new RefreshRate { numerator = 60, denominator = 1 } };
    }

    public static class SystemInfo
    {
        public static string operatingSystem => RuntimeInformation.OSDescription;
        public static string processorType => RuntimeInformation.ProcessArchitecture + " x" + Environment.ProcessorCount;
        /// <summary>
        /// Fixed name and the Null device type, whatever the machine has. Unity reports the real
        /// graphics device.
        /// </summary>
        public static string graphicsDeviceName => "None (stand-in)";
        public static Rendering.GraphicsDeviceType graphicsDeviceType => Rendering.GraphicsDeviceType.Null;
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / 1048576);
    }

    namespace Rendering
    {
        public enum GraphicsDeviceType { Null }
    }

    namespace Profiling
    {
        public static class Profiler
        {
            public static long usedHeapSizeLong => GC.GetTotalMemory(false);
        }
    }

    // Challenge1's "using UnityEngine.Serialization;" needs the namespace to hold a type; nothing
    // uses the attribute itself.
    namespace Serialization
    {
        public class FormerlySerializedAsAttribute : Attribute { }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public enum LoadSceneMode { Single }

    public static class SceneManager
    {
        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static string activeScene = "";

        public static event Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;

        /// <summary>Host side: the player registers the builder that makes a scene's objects.</summary>
        public static void RegisterBuilder(string sceneName, Action build) => builders[sceneName] = build;

        public static Scene GetActiveScene() => new Scene { name = activeScene };

        internal static void Reset()
        {
            sceneLoaded = null;
            activeScene = "";
        }

        /// <summary>
        /// Removes the old scene's objects (but those kept by DontDestroyOnLoad), builds the new
        /// one, then raises sceneLoaded before the new objects' Start.
        /// </summary>
        public static void LoadScene(string sceneName)
        {
            // The scene is swapped during this call, so code after LoadScene already sees the new
            // objects. Unity loads the scene in the next frame.
            if (!builders.TryGetValue(sceneName, out var build))
            {
                Debug.LogError($"Scene '{sceneName}' couldn't be loaded");
                return;
            }
            PlayerLoop.Print("Scene " + sceneName);
            foreach (var go in GameObject.all.Where(g => g.transform.parent == null && !g.keepOnLoad).ToList())
                PlayerLoop.DestroyNow(go);
            activeScene = sceneName;
            build();
            var scene = new Scene { name = sceneName };
            foreach (var handler in sceneLoaded?.GetInvocationList() ?? Array.Empty<Delegate>())
                PlayerLoop.Guard(() => ((Events.UnityAction<Scene, LoadSceneMode>)handler)(scene, LoadSceneMode.Single));
        }
    }
}
