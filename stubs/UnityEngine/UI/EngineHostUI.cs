// Stand-in for the Unity engine: the host's view of the UI (what is drawn, clicks, slider drags, GUI labels).
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

namespace UnityEngine
{
    public static partial class EngineHost
    {
        // GUILayout labels drawn in the last frame's OnGUI.
        public static IReadOnlyList<string> GUILabels => GUILayout.frameLabels;

        // Live Texts and Images that are drawn: active, enabled and under an enabled Canvas.
        public static List<Graphic> DrawnGraphics() => Graphic.live.Where(IsDrawn).ToList();

        // Clicks the first drawn, interactable Button named name; false when there is none.
        public static bool Click(string name)
        {
            var button = FindSelectable<Button>(name);
            button?.onClick.Invoke();
            return button != null;
        }

        // Sets the first drawn, interactable Slider named name (clamped; onValueChanged on change).
        public static bool Slide(string name, float value)
        {
            var slider = FindSelectable<Slider>(name);
            if (slider != null) slider.value = value;
            return slider != null;
        }

        static T FindSelectable<T>(string name) where T : Selectable =>
            Selectable.live.OfType<T>().FirstOrDefault(s => s.name == name && s.interactable && IsDrawn(s));

        // Active and enabled, with at least one Canvas on the object or above it and every such Canvas enabled.
        public static bool IsDrawn(Behaviour b)
        {
            if (!b || !b.isActiveAndEnabled) return false;
            bool underCanvas = false;
            for (var t = b.transform; t != null; t = t.parent)
            {
                var canvas = t.GetComponent<Canvas>();
                if (canvas != null) { if (!canvas.enabled) return false; underCanvas = true; }
            }
            return underCanvas;
        }
    }
}
