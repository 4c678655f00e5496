// Stand-in for the Unity engine: immediate-mode GUI (GUI, GUILayout, GUISkin, GUIStyle, GUIContent) and textures.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class GUI
    {
        public static GUISkin skin { get; } = new GUISkin();
    }

    public static class GUILayout
    {
        static readonly List<string> labels = new List<string>();

        // The frame's labels are dropped just before OnGUI messages are sent.
        static GUILayout() { EngineLoop.OnGUI += labels.Clear; EngineHost.OnReset += labels.Clear; }

        internal static IReadOnlyList<string> frameLabels => labels;

        public static void Label(string text) => labels.Add(text);
    }

    public sealed class GUISkin : ScriptableObject
    {
        public GUIStyle label { get; } = new GUIStyle { name = "label" };
    }

    [Serializable]
    public class GUIStyle
    {
        public string name = "";
        public int fontSize;
        public GUIStyleState normal = new GUIStyleState();

        // fontSize 0 means the default font size.
        public Vector2 CalcSize(GUIContent content) => UI.Text.Measure(content.text, fontSize > 0 ? fontSize : UI.Text.DefaultFontSize);
    }

    [Serializable]
    public class GUIStyleState
    {
        public Color textColor;
        public Texture2D background;
    }

    public class GUIContent
    {
        public string text;
        public GUIContent(string text) => this.text = text;
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        readonly Color[] pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        // Coordinates outside the texture repeat (the default wrap mode).
        int Index(int x, int y) => ((y % height + height) % height) * width + (x % width + width) % width;

        public void SetPixel(int x, int y, Color color) => pixels[Index(x, y)] = color;
        public Color GetPixel(int x, int y) => pixels[Index(x, y)];
        public void Apply() { } // uploads to the GPU in Unity; nothing to upload here
    }
}
