/// <summary>
/// Read-only contract exposing timeLeft and maxTime as float properties.
/// </summary>
public interface IRoundTimer
{
    float timeLeft { get; }
    float maxTime { get; }
}
