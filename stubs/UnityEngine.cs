// Stand-in for the Unity engine, which is not on these machines and which no registry serves.
// It holds only what the kit calls, plus Player, which plays the part that Unity's player plays
// around scripts: the start methods, the frames and the quit.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }

        public static void DontDestroyOnLoad(Object target)
        {
            // There are no scenes here: every object lives until the player quits.
        }
    }

    public class GameObject : Object
    {
        public GameObject(string name)
        {
            this.name = name;
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public T AddComponent<T>() where T : MonoBehaviour, new()
        {
            var component = new T();
            component.name = name;
            Player.Add(component);
            return component;
        }
    }

    public class MonoBehaviour : Object
    {
        internal bool started;
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        /// <summary>
        /// Runs the routine to its first yield at once; the player resumes it in later frames.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine(routine);
            coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine)
        {
            routine.done = true;
            coroutines.Remove(routine);
        }
    }

    public sealed class Coroutine
    {
        readonly IEnumerator routine;
        float resumeAt;
        internal bool done;

        internal Coroutine(IEnumerator routine)
        {
            this.routine = routine;
        }

        internal bool Due
        {
            get { return !done && Time.realtimeSinceStartup >= resumeAt; }
        }

        /// <summary>
        /// Runs the body to its next yield. null waits one frame, the two waits that many seconds.
        /// </summary>
        internal void Step()
        {
            try
            {
                done = !routine.MoveNext();
            }
            catch (Exception e)
            {
                done = true;
                Debug.LogException(e);
                return;
            }
            // Any yielded value other than the two waits, a Coroutine included, resumes here after
            // one frame, whereas Unity waits for a yielded Coroutine to finish; WaitForSeconds
            // also counts real time here, not Unity's scaled time.
            float seconds = 0;
            if (routine.Current is WaitForSeconds)
            {
                seconds = ((WaitForSeconds)routine.Current).seconds;
            }
            else if (routine.Current is WaitForSecondsRealtime)
            {
                seconds = ((WaitForSecondsRealtime)routine.Current).seconds;
            }
            resumeAt = Time.realtimeSinceStartup + seconds;
        }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForSecondsRealtime
    {
        internal readonly float seconds;

        public WaitForSecondsRealtime(float time)
        {
            seconds = time;
        }
    }

    public static class Time
    {
        /// <summary>
        /// The clock starts on the first use of Time, so realtimeSinceStartup counts from then, not
        /// from the player's start as in Unity.
        /// </summary>
        static readonly Stopwatch clock = Stopwatch.StartNew();

        public static float realtimeSinceStartup
        {
            get { return (float)clock.Elapsed.TotalSeconds; }
        }
    }

    public static class Application
    {
        // The game's folder: where the player loaded the scripts from, else the running program's.
        internal static string gameFolder = AppDomain.CurrentDomain.BaseDirectory;

        public static string streamingAssetsPath
        {
            get { return Path.Combine(gameFolder, "StreamingAssets"); }
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            // Warnings go to standard output unmarked, exactly as Log does, while Unity logs them
            // as warnings.
            Console.WriteLine(message);
        }

        internal static void LogException(Exception exception)
        {
            Console.Error.WriteLine(exception);
        }
    }

    public static class Mathf
    {
        public static float Ceil(float f)
        {
            return (float)Math.Ceiling(f);
        }
    }

    public enum RuntimeInitializeLoadType
    {
        BeforeSceneLoad,
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        /// <summary>
        /// The load type is dropped: RunInitializeOnLoadMethods runs every marked method in one
        /// pass each time it is called, while Unity runs them at the stage given.
        /// </summary>
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType)
        {
        }
    }

    public sealed class SerializeField : Attribute
    {
    }

    /// <summary>
    /// The player's part around scripts. Call it from one thread, the main thread.
    /// </summary>
    public static class Player
    {
        static readonly List<MonoBehaviour> components = new List<MonoBehaviour>();

        internal static void Add(MonoBehaviour component)
        {
            components.Add(component);
            Call(component, "Awake");
        }

        /// <summary>
        /// Runs every [RuntimeInitializeOnLoadMethod] method of the assembly, as Unity does before
        /// the first scene loads.
        /// </summary>
        public static void RunInitializeOnLoadMethods(Assembly assembly)
        {
            Application.gameFolder = Path.GetDirectoryName(assembly.Location);
            foreach (var type in assembly.GetTypes())
            {
                foreach (var method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (method.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute), false))
                    {
                        method.Invoke(null, null);
                    }
                }
            }
        }

        /// <summary>
        /// One frame: Start for each new component, then Update, then the due coroutines.
        /// </summary>
        public static void Frame()
        {
            foreach (var component in components.ToArray())
            {
                if (!component.started)
                {
                    component.started = true;
                    Call(component, "Start");
                }
            }
            foreach (var component in components.ToArray())
            {
                Call(component, "Update");
            }
            foreach (var component in components.ToArray())
            {
                foreach (var coroutine in component.coroutines.ToArray())
                {
                    if (coroutine.Due)
                    {
                        coroutine.Step();
                    }
                }
                component.coroutines.RemoveAll(c => c.done);
            }
        }

        public static void Quit()
        {
            // Only OnApplicationQuit is sent and the components stay listed, whereas Unity, on
            // quit, also disables and destroys its objects, calling OnDisable and OnDestroy.
            foreach (var component in components.ToArray())
            {
                Call(component, "OnApplicationQuit");
            }
        }

        static void Call(MonoBehaviour component, string message)
        {
            // As Unity does, an exception in a script is logged and the player goes on.
            var method = component.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            try
            {
                if (method != null)
                {
                    method.Invoke(component, null);
                }
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
    public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

    public abstract class UnityEventBase
    {
        readonly List<Delegate> calls = new List<Delegate>();

        protected void AddCall(Delegate call)
        {
            calls.Add(call);
        }

        protected void RemoveCall(Delegate call)
        {
            calls.Remove(call);
        }

        protected IEnumerable<T> Calls<T>() where T : class
        {
            foreach (var call in calls.ToArray())
            {
                yield return call as T;
            }
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { AddCall(call); }
        public void RemoveListener(UnityAction<T0> call) { RemoveCall(call); }
        public void Invoke(T0 arg0)
        {
            foreach (var call in Calls<UnityAction<T0>>()) { call(arg0); }
        }
    }

    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) { AddCall(call); }
        public void RemoveListener(UnityAction<T0, T1> call) { RemoveCall(call); }
        public void Invoke(T0 arg0, T1 arg1)
        {
            foreach (var call in Calls<UnityAction<T0, T1>>()) { call(arg0, arg1); }
        }
    }

    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) { AddCall(call); }
        public void RemoveListener(UnityAction<T0, T1, T2> call) { RemoveCall(call); }
        public void Invoke(T0 arg0, T1 arg1, T2 arg2)
        {
            foreach (var call in Calls<UnityAction<T0, T1, T2>>()) { call(arg0, arg1, arg2); }
        }
    }

    public class UnityEvent<T0, T1, T2, T3> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2, T3> call) { AddCall(call); }
        public void RemoveListener(UnityAction<T0, T1, T2, T3> call) { RemoveCall(call); }
        public void Invoke(T0 arg0, T1 arg1, T2 arg2, T3 arg3)
        {
            foreach (var call in Calls<UnityAction<T0, T1, T2, T3>>()) { call(arg0, arg1, arg2, arg3); }
        }
    }
}

namespace UnityEditor
{
    public static class AssemblyReloadEvents
    {
        public delegate void AssemblyReloadCallback();

        public static event AssemblyReloadCallback beforeAssemblyReload;

        /// <summary>
        /// Raises beforeAssemblyReload, as the editor does before it reloads scripts.
        /// </summary>
        public static void RaiseBeforeAssemblyReload()
        {
            var handler = beforeAssemblyReload;
            if (handler != null)
            {
                handler();
            }
        }
    }
}
