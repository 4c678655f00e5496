// Stand-in for the Unity engine: Transform (hierarchy and local/world space) and RectTransform.
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Transform : Component
    {
        internal Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();
        internal Vector3 lp;
        internal Quaternion lr = Quaternion.identity;
        internal Vector3 ls = Vector3.one;

        public Transform parent { get => parentT; set => SetParent(value, true); }
        public Transform root { get { var t = this; while (t.parentT is object) t = t.parentT; return t; } }
        public int childCount => children.Count;
        /// <summary>
        /// An index out of range throws the list's ArgumentOutOfRangeException, where Unity throws
        /// a UnityException saying the transform child is out of bounds.
        /// </summary>
        public Transform GetChild(int index) => children[index];
        public void SetAsLastSibling()
        {
            // A root transform keeps its place here; Unity moves a root to the end of its scene's
            // root order.
            if (parentT is null) return;
            parentT.children.Remove(this);
            parentT.children.Add(this);
        }

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, parentT)) return;
            for (var t = p; t is object; t = t.parentT)
                if (t == this) { Debug.LogError($"Can't parent '{name}' under its own child."); return; }
            Vector3 wp = position, ws = lossyScale;
            Quaternion wr = rotation;
            if (p is null) go.sceneHandle = root.go.sceneHandle;
            parentT?.children.Remove(this);
            parentT = p;
            p?.children.Add(this);
            if (worldPositionStays)
            {
                position = wp;
                rotation = wr;
                ls = p is null ? ws : Div(ws, p.lossyScale);
            }
            Life.RefreshTree(go);
        }

        // Puts r in this transform's place (same values, parent slot and children); used by AddComponent<RectTransform>.
        internal Transform ReplaceWith(Transform r)
        {
            r.go = go; r.lp = lp; r.lr = lr; r.ls = ls; r.parentT = parentT;
            if (parentT is object) parentT.children[parentT.children.IndexOf(this)] = r;
            foreach (var c in children) { c.parentT = r; r.children.Add(c); }
            go.components[0] = r;
            destroyed = true;
            return r;
        }

        public Vector3 localPosition { get => lp; set => lp = value; }
        public Quaternion localRotation { get => lr; set => lr = value; }
        public Vector3 localScale { get => ls; set => ls = value; }
        public Vector3 position
        {
            get => parentT is null ? lp : parentT.TransformPoint(lp);
            set => lp = parentT is null ? value : parentT.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => parentT is null ? lr : parentT.rotation * lr;
            set => lr = parentT is null ? value : Quaternion.Inverse(parentT.rotation) * value;
        }
        /// <summary>
        /// Read-only here, whereas Unity's eulerAngles can also be set.
        /// </summary>
        public Vector3 eulerAngles => rotation.eulerAngles;
        public Vector3 lossyScale => parentT is null ? ls : Vector3.Scale(parentT.lossyScale, ls);
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation) { this.position = position; this.rotation = rotation; }
        public void SetLocalPositionAndRotation(Vector3 localPosition, Quaternion localRotation) { lp = localPosition; lr = localRotation; }

        public Vector3 TransformPoint(Vector3 p)
        {
            var q = lp + lr * Vector3.Scale(ls, p);
            return parentT is null ? q : parentT.TransformPoint(q);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var q = parentT is null ? p : parentT.InverseTransformPoint(p);
            return Div(Quaternion.Inverse(lr) * (q - lp), ls);
        }
        public Vector3 TransformVector(Vector3 v)
        {
            var q = lr * Vector3.Scale(ls, v);
            return parentT is null ? q : parentT.TransformVector(q);
        }
        public Vector3 InverseTransformVector(Vector3 v)
        {
            var q = parentT is null ? v : parentT.InverseTransformVector(v);
            return Div(Quaternion.Inverse(lr) * q, ls);
        }
        public Matrix4x4 localToWorldMatrix =>
            parentT is null ? Matrix4x4.TRS(lp, lr, ls) : parentT.localToWorldMatrix * Matrix4x4.TRS(lp, lr, ls);

        static Vector3 Div(Vector3 a, Vector3 b) =>
            new Vector3(b.x == 0 ? a.x : a.x / b.x, b.y == 0 ? a.y : a.y / b.y, b.z == 0 ? a.z : a.z / b.z);
    }

    public partial class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
        // Anchors sit at the pivot here, so the anchored position is the local x/y.
        public Vector2 anchoredPosition { get => new Vector2(lp.x, lp.y); set => lp = new Vector3(value.x, value.y, lp.z); }
    }
}
