/*
 * Defines a palette asset with ally, enemy, neutral and accent colors plus a four-entry team color
 * array.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "ColorScheme", menuName = "Scriptable Objects/ColorScheme")]
public class ColorScheme : ScriptableObject
{
    public Color ally = Color.green;
    public Color enemy = Color.red;
    public Color neutral = Color.gray;
    public Color accent = Color.cyan;
    public Color[] teamColor = new Color[] { Color.green, Color.red, Color.blue, Color.yellow };
}
