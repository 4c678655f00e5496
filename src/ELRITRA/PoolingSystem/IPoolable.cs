/// <summary>
/// Declares two same-shaped interfaces, one global and one namespaced; they are distinct types.
/// </summary>
public interface IPoolable
{
    void OnObjectPooled();
    void OnObjectSpawned();
}

namespace ELRITRA.PoolingSystem
{
    public interface IPoolable
    {
        void OnObjectPooled();
        void OnObjectSpawned();
    }
}
