/// <summary>
/// Three void hooks, Tick, OnEnter and OnExit, called by whatever code drives the state.
/// </summary>
public interface IState
{
    void Tick();
    void OnEnter();
    void OnExit();
}
