using UnityEngine;

public static class CameraExtensions
{
    static Camera mainCached;
    /// <summary>
    /// The camera is looked up once and reused until it is destroyed, then looked up again.
    /// </summary>
    public static Camera main => mainCached ? mainCached : (mainCached = Camera.main);
}
