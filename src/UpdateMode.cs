/// <summary>
/// Three values, Normal, Fixed and Late, numbered 0 to 2 by default.
/// </summary>
public enum UpdateMode
{
    Normal,
    Fixed,
    Late
}
