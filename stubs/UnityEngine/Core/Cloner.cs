// Stand-in for the Unity engine: Instantiate's copy of hierarchies and assets (fields by reflection).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        static readonly Type[] stops = { typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform),
            typeof(ScriptableObject), typeof(Object), typeof(object), typeof(ValueType) };
        static readonly Dictionary<Type, List<FieldInfo>> fields = new Dictionary<Type, List<FieldInfo>>();

        internal static T Instantiate<T>(T original, Transform parent, bool worldStays, bool place, Vector3 pos, Quaternion rot) where T : Object
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<Object, Object>();
            var src = original as GameObject ?? (original as Component)?.go;
            if (src is null)
            {
                var copy = (Object)Create(original.GetType());
                map[original] = copy;
                CopyFields(original, copy, map);
                copy.name = original.name + "(Clone)";
                if (copy is ScriptableObject so) so.Created();
                return (T)copy;
            }
            Life.BeginBatch();
            try
            {
                var pairs = new List<(Component, Component)>();
                var root = CopyTree(src, map, pairs);
                foreach (var (a, b) in pairs)
                {
                    if (a is Behaviour ab) ((Behaviour)b).m_enabled = ab.m_enabled;
                    CopyFields(a, b, map);
                }
                foreach (var (_, b) in pairs) b.EngineAfterCopy();
                root.name = src.name + "(Clone)";
                if (!place && (parent is null || worldStays)) { place = true; pos = src.transform.position; rot = src.transform.rotation; }
                root.transform.SetParent(parent, false);
                if (place) root.transform.SetPositionAndRotation(pos, rot);
                return (T)map[original];
            }
            finally { Life.EndBatch(); }
        }

        static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var st = src.transform;
            var g = new GameObject(src.name, st is RectTransform) { layer = src.layer, tag = src.tag };
            g.SetActiveRaw(src.activeSelf);
            var t = g.transform;
            map[src] = g; map[st] = t;
            t.lp = st.lp; t.lr = st.lr; t.ls = st.ls;
            CopyFields(st, t, map);
            foreach (var c in src.components)
            {
                if (c is Transform) continue;
                var n = (Component)Create(c.GetType());
                map[c] = n;
                pairs.Add((c, n));
                g.Attach(n);
            }
            foreach (var child in st.children)
            {
                var ct = CopyTree(child.go, map, pairs).transform;
                ct.parentT = t;
                t.children.Add(ct);
            }
            return g;
        }

        static object Create(Type t)
        {
            try { return Activator.CreateInstance(t, true); }
            catch (MissingMethodException) { return RuntimeHelpers.GetUninitializedObject(t); }
        }

        // Stand-in types: all instance fields but [NonSerialized]; game types: what Unity serializes.
        static List<FieldInfo> Fields(Type type)
        {
            if (fields.TryGetValue(type, out var list)) return list;
            list = new List<FieldInfo>();
            for (var t = type; t != null && Array.IndexOf(stops, t) < 0; t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (t.Assembly == Life.Engine ? !NonSerialized(f) : Serialized(f)) list.Add(f);
            return fields[type] = list;
        }

        static bool NonSerialized(FieldInfo f) => f.IsDefined(typeof(NonSerializedAttribute));

        static bool Serialized(FieldInfo f)
        {
            if (NonSerialized(f) || f.IsInitOnly) return false;
            if (f.IsDefined(typeof(SerializeReference))) return true;
            return (f.IsPublic || f.IsDefined(typeof(SerializeField))) && SerializableType(f.FieldType);
        }

        static bool SerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface) return false;
            if (t.Assembly == Life.Engine || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && SerializableType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return SerializableType(t.GetGenericArguments()[0]);
            return Deep(t);
        }

        static bool Deep(Type t) => t.IsDefined(typeof(SerializableAttribute), false) && !(t.Namespace ?? "").StartsWith("System");

        static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth = 0)
        {
            foreach (var f in Fields(src.GetType())) f.SetValue(dst, Copy(f.GetValue(src), map, depth));
        }

        static object Copy(object v, Dictionary<Object, Object> map, int depth)
        {
            // A null field stays null in the copy; Unity's serializer instead fills a null field
            // of a custom [Serializable] class with a new default instance.
            if (v == null) return null;
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string) return v;
            if (v is Object o) return map.TryGetValue(o, out var n) ? n : o;
            if (v is Delegate d) return Rebind(d, map);
            if (depth > 10 || (t.IsValueType && t.Assembly == Life.Engine)) return v;
            if (v is Array a && t.GetArrayRank() == 1)
            {
                var r = (Array)a.Clone();
                for (int i = 0; i < r.Length; i++) r.SetValue(Copy(a.GetValue(i), map, depth + 1), i);
                return r;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var r = (IList)Activator.CreateInstance(t);
                foreach (var x in (IList)v) r.Add(Copy(x, map, depth + 1));
                return r;
            }
            if (!Deep(t)) return v;
            var c = t.IsValueType ? v : Create(t);
            CopyFields(v, c, map, depth + 1);
            return c;
        }

        // Delegates aimed at an object of the copied hierarchy are re-aimed at its copy.
        static Delegate Rebind(Delegate d, Dictionary<Object, Object> map)
        {
            Delegate r = null;
            foreach (var x in d.GetInvocationList())
                r = Delegate.Combine(r, x.Target is Object o && map.TryGetValue(o, out var n)
                    ? Delegate.CreateDelegate(x.GetType(), n, x.Method) : x);
            return r;
        }
    }
}
