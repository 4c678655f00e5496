/*
 * Keeps static caches for debug GUI drawing: styles from a DebugSettings asset keyed by the hash
 * of their names, and one-pixel textures per colour. The first instance to wake wins, and later
 * ones destroy their whole GameObject. Lookups of unknown names fall back to the current skin's
 * label style.
 */
using System.Collections.Generic;
using UnityEngine;

public class DebugManager : MonoBehaviour
{
    static Dictionary<int, GUIStyle> styleDictionary = new Dictionary<int, GUIStyle>();
    private static Dictionary<Color, Texture2D> colorTex = new Dictionary<Color, Texture2D>();

    public static DebugManager Instance;

    public DebugSettings settings;

    static GUIStyle defaultGUIStyle => GUI.skin.label;

    void Awake() {
        if (Instance != null) {
            Destroy(this.gameObject);
            return;
        }

        Instance = this;

        UpdateStyles();
    }

    void UpdateStyles() {
        styleDictionary.Clear();
        for (int i = 0; i < settings.guiStyles.Length; i++) {
            // Dictionary.Add throws on a duplicate key, so two styles with the same name stop the
            // rebuild partway.
            styleDictionary.Add(settings.guiStyles[i].name.GetHashCode(), settings.guiStyles[i]);
        }
    }

    public static GUIStyle GetGUIStyle(string name) => GetGUIStyle(name.GetHashCode());

    public static GUIStyle GetGUIStyle(int nameHash) {
        if (styleDictionary.TryGetValue(nameHash, out GUIStyle guiStyle)) {
            return guiStyle;
        }

        return defaultGUIStyle;
    }

    public static Texture2D GetColorTexture(Color color) {
        // Each distinct colour gets one 1x1 texture, created on first request and kept for the
        // rest of the session; keys must match the colour exactly.
        if (!colorTex.TryGetValue(color, out Texture2D colorTexture)) {
            colorTexture = new Texture2D(1, 1);
            colorTexture.SetPixel(0, 0, color);
            colorTexture.Apply();

            colorTex.Add(color, colorTexture);
        }

        return colorTexture;
    }
}
