using UnityEngine;

public static class CameraExtensions
{
    static Camera mainCached;
    /// <summary>
    /// The camera is looked up once and reused; the ?? check does not see a destroyed camera, which
    /// still compares as non-null in C#.
    /// </summary>
    public static Camera main => mainCached ?? (mainCached = Camera.main);
}
