// Stand-in for the Unity engine: LayoutGroup (laid out each frame) and RectOffset.
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public abstract class LayoutGroup : MonoBehaviour
    {
        static readonly List<LayoutGroup> live = new List<LayoutGroup>();

        static LayoutGroup() { EngineLoop.AfterLateUpdate += LayoutAll; EngineHost.OnReset += live.Clear; }

        public RectOffset padding { get; } = new RectOffset();

        public virtual void CalculateLayoutInputHorizontal() { }
        public abstract void CalculateLayoutInputVertical();
        public abstract void SetLayoutHorizontal();
        public abstract void SetLayoutVertical();

        internal override void EngineEnable() { base.EngineEnable(); live.Add(this); }
        internal override void EngineDisable() { base.EngineDisable(); live.Remove(this); }

        // Each frame after LateUpdate, every live group lays out: horizontal axis first, then vertical.
        static void LayoutAll()
        {
            foreach (var group in live.ToArray())
            {
                if (!group || !group.isActiveAndEnabled) continue;
                group.CalculateLayoutInputHorizontal();
                group.SetLayoutHorizontal();
                group.CalculateLayoutInputVertical();
                group.SetLayoutVertical();
            }
        }
    }

    [System.Serializable]
    public class RectOffset
    {
        /// <summary>
        /// Only top exists here and it is always 0; Unity's RectOffset also has left, right and
        /// bottom, and all four can be set.
        /// </summary>
        public int top { get; }
    }
}
