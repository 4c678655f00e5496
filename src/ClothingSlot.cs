/// <summary>
/// Three values, head, torso and legs, numbered 0 to 2 by default.
/// </summary>
public enum ClothingSlot
{
    head,
    torso,
    legs,
}
