/// <summary>
/// Three values, Info, Warning and Error, numbered 0 to 2 by default.
/// </summary>
public enum PopupType
{
    Info,
    Warning,
    Error,
}
