// Stand-in for the Unity engine: the host's side (prefabs, build list, resources, boot, frames, keys, reset).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static partial class EngineHost
    {
        public static bool quitRequested { get; internal set; }
        // Raised by Reset so other parts of the stand-in can clear their static state.
        internal static event Action OnReset;

        // Objects created inside build belong to no scene and get no messages: prefabs and assets.
        public static T Prefab<T>(Func<T> build)
        {
            SceneManager.prefabDepth++;
            try { return build(); }
            finally { SceneManager.prefabDepth--; }
        }

        public static void RegisterScene(string name, Action build) => SceneManager.buildList.Add((name, build));
        public static void AddResource(string path, Object asset) => Resources.table[path] = asset;

        // Calls [RuntimeInitializeOnLoadMethod] statics: AfterAssembliesLoaded, then BeforeSceneLoad.
        public static void RunRuntimeInitializeMethods(Assembly assembly)
        {
            var found = assembly.GetTypes()
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Select(m => (m, a: m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>()))
                .Where(x => x.a != null).ToList();
            foreach (var phase in new[] { RuntimeInitializeLoadType.AfterAssembliesLoaded, RuntimeInitializeLoadType.BeforeSceneLoad })
                foreach (var x in found.Where(x => x.a.loadType == phase)) Call(x.m);
        }

        // Loads the scene (name or build index) at once: its objects are awake and enabled; Start runs in the next Step.
        public static void LoadFirstScene(string scene)
        {
            SceneManager.LoadNow(scene);
        }

        public static void Boot(Assembly game, string scene) { RunRuntimeInitializeMethods(game); LoadFirstScene(scene); }

        // One frame: 0.02 s of unscaled time.
        public static void Step() => EngineLoop.Step();

        // These keys are held from the next frame on, until changed.
        public static void HoldKeys(params KeyCode[] keys) => HoldKeys((IEnumerable<KeyCode>)keys);
        public static void HoldKeys(IEnumerable<KeyCode> keys) => Input.Hold(keys);

        // The host ends: PlayerPrefs are saved.
        public static void Quit() => PlayerPrefs.Save();

        // Clears all engine state (objects, scenes, build list, resources, time, input, prefs in memory) for a new run.
        public static void Reset()
        {
            Life.Reset();
            Coroutines.running.Clear();
            EngineLoop.Reset();
            SceneManager.Reset();
            Resources.table.Clear();
            Time.Reset();
            Input.Reset();
            PlayerPrefs.Forget();
            Cursor.lockState = CursorLockMode.None;
            quitRequested = false;
            Life.Safe(OnReset);
        }

        static void Call(MethodInfo m)
        {
            try { m.Invoke(null, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }
    }
}
