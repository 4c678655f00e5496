/*
 * Keeps the active palette on a static instance; reads fall back to a cached default ColorScheme
 * when no manager or scheme is set.
 */
using System;
using UnityEngine;

public class ColorSchemeManager : MonoBehaviour
{
    public static ColorSchemeManager instance;
    public static ColorScheme fallback;
    public static ColorScheme scheme => instance?.currentSceme ?? (fallback ??= ScriptableObject.CreateInstance<ColorScheme>());
    public static Action OnSchemeChanged;

    public ColorScheme currentSceme;

    void Awake()
    {
        instance = this;
        if (fallback == null) { fallback = ScriptableObject.CreateInstance<ColorScheme>(); }
    }

    public static void ChangeScheme(ColorScheme newScheme)
    {
        // Requires a manager whose Awake has run, since instance is dereferenced before listeners
        // are notified through OnSchemeChanged.
        instance.currentSceme = newScheme;
        OnSchemeChanged?.Invoke();
    }
}
