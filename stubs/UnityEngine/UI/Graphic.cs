// Stand-in for the Unity engine: UI graphics (Graphic, Text, Image), Outline and GraphicRaycaster.
using System.Collections.Generic;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : MonoBehaviour
    {
        internal static readonly List<Graphic> live = new List<Graphic>();
        static Graphic() => EngineHost.OnReset += live.Clear;

        public Color color { get; set; } = Color.white;
        public RectTransform rectTransform => transform as RectTransform;

        internal override void EngineEnable() { base.EngineEnable(); live.Add(this); }
        internal override void EngineDisable() { base.EngineDisable(); live.Remove(this); }
    }

    public class Text : Graphic
    {
        internal const int DefaultFontSize = 14;

        public string text { get; set; } = "";
        /// <summary>
        /// Read-only here and fixed at 14; Unity's Text.fontSize can be set.
        /// </summary>
        public int fontSize { get; } = DefaultFontSize;
        public float preferredWidth => Measure(text, fontSize).x;
        public float preferredHeight => Measure(text, fontSize).y;

        // Plain text metrics: each character is half the font size wide, each line the font size high.
        internal static Vector2 Measure(string text, int fontSize)
        {
            if (string.IsNullOrEmpty(text)) return Vector2.zero;
            string[] lines = text.Split('\n');
            int longest = 0;
            foreach (string line in lines) longest = System.Math.Max(longest, line.Length);
            return new Vector2(longest * fontSize * 0.5f, lines.Length * fontSize);
        }
    }

    public class Image : Graphic
    {
        float m_FillAmount = 1f;
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = value < 0f ? 0f : value > 1f ? 1f : value; }
    }

    public class Outline : MonoBehaviour
    {
        public Color effectColor { get; set; } = new Color(0f, 0f, 0f, 0.5f);
    }

    /// <summary>
    /// Empty here; in Unity it finds the Graphics under a pointer for the EventSystem.
    /// </summary>
    public class GraphicRaycaster : MonoBehaviour { }
}
