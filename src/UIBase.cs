/*
 * Converts a world point to canvas units 1080 high, keeping viewport depth in z.
 */
using UnityEngine;

public class UIBase : MonoBehaviour
{
    public static Vector3 WorldToCanvasPoint(Vector3 worldPoint)
    {
		var point = Camera.main.WorldToViewportPoint(worldPoint);
		var aspectRatio = (float)Screen.width / Screen.height;
		return new Vector3(point.x*aspectRatio*1080f, point.y*1080f, point.z);
    }
}
