// Stand-in for the Unity engine: scenes (build list from the host, async loading, DontDestroyOnLoad).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Only Single is defined, so every load replaces the open scenes; Unity also offers Additive.
    /// </summary>
    public enum LoadSceneMode { Single }

    public struct Scene : IEquatable<Scene>
    {
        internal readonly int handle;
        internal Scene(int handle) => this.handle = handle;
        SceneManager.Data Data => SceneManager.Get(handle);

        public string name => Data?.name;
        public int buildIndex => Data?.index ?? -1;
        public bool IsValid() => Data != null && !Data.gone;
        public GameObject[] GetRootGameObjects()
        {
            int h = handle;
            return Life.objects.Where(g => g.transform.parentT is null && g.sceneHandle == h && !g.destroyed).ToArray();
        }

        public bool Equals(Scene other) => handle == other.handle;
        public override bool Equals(object o) => o is Scene s && Equals(s);
        public override int GetHashCode() => handle;
    }

    public static class SceneManager
    {
        internal class Data { public int handle, index; public string name; public bool loaded, gone; }

        internal static readonly List<(string name, Action build)> buildList = new List<(string, Action)>();
        static readonly Dictionary<int, Data> all = new Dictionary<int, Data>();
        static readonly List<Data> open = new List<Data>();   // loaded or loading
        static int nextHandle;
        static Data active, kept, building;
        internal static int prefabDepth;

        public static event Action<Scene, Scene> activeSceneChanged;

        internal static Data Get(int handle) => all.TryGetValue(handle, out var d) ? d : null;
        static Data Add(string name, int index, bool loaded)
        {
            var d = new Data { handle = ++nextHandle, name = name, index = index, loaded = loaded };
            all[d.handle] = d;
            open.Add(d);
            return d;
        }
        // Before any scene is loaded, objects go to an empty "Untitled" scene.
        static Data Active => active ??= Add("Untitled", -1, true);
        static Data Kept => kept ??= Add("DontDestroyOnLoad", -1, true);

        // The scene a new GameObject belongs to: none while the host builds a prefab or asset.
        internal static int CreationHandle => prefabDepth > 0 ? 0 : (building ?? Active).handle;

        internal static void Reset()
        {
            buildList.Clear(); all.Clear(); open.Clear();
            active = kept = building = null; prefabDepth = 0;
            activeSceneChanged = null;
        }

        public static Scene GetActiveScene() => new Scene(Active.handle);
        public static Scene GetSceneByBuildIndex(int buildIndex) => new Scene(open.FirstOrDefault(d => d.index == buildIndex)?.handle ?? 0);

        // Progress rises 0.3, 0.6, 0.9 over three frames; the next frame switches scenes.
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (sceneBuildIndex < 0 || sceneBuildIndex >= buildList.Count)
            {
                Debug.LogError($"Scene with build index: {sceneBuildIndex} couldn't be loaded because it has not been added to the build settings");
                return null;
            }
            var d = Add(buildList[sceneBuildIndex].name, sceneBuildIndex, false);
            var op = new AsyncOperation();
            EngineLoop.jobs.Add(() =>
            {
                if (op.progress < 0.9f) { op.progress = Math.Min(0.9f, op.progress + 0.3f); return false; }
                Activate(d, mode);
                op.Finish();
                return true;
            });
            return op;
        }

        // Loads a scene at once (the host's first scene).
        internal static void LoadNow(string nameOrIndex)
        {
            int i = int.TryParse(nameOrIndex, out var n) ? n : buildList.FindIndex(b => b.name == nameOrIndex);
            if (i < 0 || i >= buildList.Count) throw new ArgumentException($"No scene '{nameOrIndex}' in the build list.");
            Activate(Add(buildList[i].name, i, false), LoadSceneMode.Single);
        }

        static void Activate(Data d, LoadSceneMode mode)
        {
            var old = Active;
            if (mode == LoadSceneMode.Single)
            {
                foreach (var s in open.ToArray())
                {
                    if (s == d || s == kept) continue;
                    foreach (var g in new Scene(s.handle).GetRootGameObjects()) Life.DestroyNow(g);
                    s.gone = true;
                    open.Remove(s);
                }
                active = d;
            }
            d.loaded = true;
            building = d;
            Life.BeginBatch();
            try { buildList[d.index].build(); }
            catch (Exception e) { Debug.LogException(e); }
            finally { building = null; Life.EndBatch(); }
            if (old != active) Life.Safe(activeSceneChanged == null ? null : () => activeSceneChanged(new Scene(old.handle), new Scene(d.handle)));
        }

        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            if (go.transform.parentT is object) { Debug.LogError("Gameobject is not a root in a scene"); return; }
            if (!scene.IsValid()) { Debug.LogError("The scene is not valid."); return; }
            go.sceneHandle = scene.handle;
            Life.RefreshTree(go);
        }

        internal static void Keep(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.go;
            if (go is null || go.sceneHandle == 0) return;
            if (go.transform.parentT is object) { Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects."); return; }
            go.sceneHandle = Kept.handle;
        }
    }
}
