// Stand-in for the Unity engine: object lifecycle (coming alive, enable/disable, destroy) and messages by name.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Life
    {
        internal static readonly Assembly Engine = typeof(Object).Assembly;
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();   // enabled, by execution order
        static readonly List<Component> pending = new List<Component>();
        static readonly List<(Object obj, double due)> doomed = new List<(Object, double)>();
        static readonly Dictionary<(Type, string, Type), MethodInfo> methods = new Dictionary<(Type, string, Type), MethodInfo>();
        static readonly Dictionary<Type, int> orders = new Dictionary<Type, int>();
        static int batch;

        internal static void Reset()
        {
            foreach (var g in objects) { g.destroyed = true; foreach (var c in g.components) c.destroyed = true; }
            objects.Clear(); behaviours.Clear(); pending.Clear(); doomed.Clear(); batch = 0;
        }

        internal static int Order(Component c)
        {
            var t = c.GetType();
            if (!orders.TryGetValue(t, out var o))
                orders[t] = o = t.GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0;
            return o;
        }

        internal static void Enlist(MonoBehaviour b)
        {
            int o = Order(b), i = behaviours.Count;
            while (i > 0 && Order(behaviours[i - 1]) > o) i--;
            behaviours.Insert(i, b);
        }

        static bool CanRun(Component c) => !c.destroyed && c.go.activeInHierarchy && c.go.scene.IsValid();
        static bool ShouldBeOn(Component c) => c.EngineEnabled && CanRun(c);

        // Objects created inside a batch come alive together when the outermost batch ends.
        internal static void BeginBatch() => batch++;
        internal static void EndBatch()
        {
            if (--batch > 0) return;
            var list = pending.ToArray();
            pending.Clear();
            Wake(list);
        }

        // Awake (once) then OnEnable, in execution order, for each component that can run.
        internal static void Wake(IEnumerable<Component> cs)
        {
            if (batch > 0) { pending.AddRange(cs); return; }
            foreach (var c in cs.OrderBy(Order).ToList())
            {
                if (!CanRun(c)) continue;
                if (!c.lifeAwake) { c.lifeAwake = true; c.EngineAwake(); }
                if (!c.lifeOn && ShouldBeOn(c)) { c.lifeOn = true; c.EngineEnable(); }
            }
        }

        internal static void Refresh(Component c)
        {
            if (c.lifeOn && !ShouldBeOn(c)) { c.lifeOn = false; c.EngineDisable(); }
            else if (!c.lifeOn) Wake(new[] { c });
        }

        // After activation, parenting or a scene move: disables what can no longer run, wakes what now can.
        internal static void RefreshTree(GameObject g)
        {
            var cs = g.Tree().SelectMany(x => x.components).ToList();
            foreach (var c in cs)
            {
                if (c.lifeOn && !ShouldBeOn(c)) { c.lifeOn = false; c.EngineDisable(); }
                if (c is MonoBehaviour b && !c.go.activeInHierarchy) Coroutines.StopAll(b, null);
            }
            Wake(cs.Where(c => !c.lifeOn));
        }

        internal static void Schedule(Object o, float t) => doomed.Add((o, t > 0 ? Time.t + t : double.MinValue));

        internal static void EndOfFrame()
        {
            for (int i = 0; i < doomed.Count;)
            {
                if (doomed[i].due > Time.t + 1e-6) { i++; continue; }
                var o = doomed[i].obj;
                doomed.RemoveAt(i);
                DestroyNow(o);
            }
        }

        internal static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            if (o is Transform) { Debug.LogError($"Can't destroy Transform component of '{o.name}'."); return; }
            var gos = o is GameObject g ? g.Tree().ToList() : new List<GameObject>();
            var cs = o is Component one ? new List<Component> { one } : gos.SelectMany(x => x.components).ToList();
            foreach (var c in cs)
            {
                if (c.lifeOn) { c.lifeOn = false; c.EngineDisable(); }
                if (c is MonoBehaviour b) Coroutines.StopAll(b, null);
            }
            foreach (var c in cs) if (c.lifeAwake) { c.lifeAwake = false; c.EngineDestroy(); }
            foreach (var c in cs) { c.destroyed = true; if (o is Component) c.go.components.Remove(c); }
            foreach (var x in gos) { x.destroyed = true; objects.Remove(x); }
            if (o is GameObject root) root.transform.parentT?.children.Remove(root.transform);
            o.destroyed = true;
        }

        // The most derived method of that name (private too) taking nothing, or one parameter that accepts arg.
        static MethodInfo Find(Type type, string name, Type arg)
        {
            var key = (type, name, arg);
            if (methods.TryGetValue(key, out var m)) return m;
            for (var t = type; m == null && t != null && t.Assembly != Engine; t = t.BaseType)
                foreach (var x in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (x.Name != name) continue;
                    var ps = x.GetParameters();
                    if (ps.Length == 1 && arg != null && ps[0].ParameterType.IsAssignableFrom(arg)) { m = x; break; }
                    if (ps.Length == 0 && m == null) m = x;
                }
            return methods[key] = m;
        }

        // Sends a message; an exception is logged as Unity does and the frame goes on.
        internal static object Send(object target, string name, object arg = null)
        {
            var m = Find(target.GetType(), name, arg?.GetType());
            if (m == null) return null;
            try { return m.Invoke(target, m.GetParameters().Length == 1 ? new[] { arg } : null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
        }

        internal static void Safe(Action a)
        {
            if (a == null) return;
            foreach (Action d in a.GetInvocationList())
                try { d(); } catch (Exception e) { Debug.LogException(e); }
        }
    }
}
