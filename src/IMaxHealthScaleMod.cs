/// <summary>
/// Contract that maps a float input and an integer stack count to a float.
/// </summary>
public interface IMaxHealthScaleMod
{
    float ApplyScale(float input, int stackCount);
}
