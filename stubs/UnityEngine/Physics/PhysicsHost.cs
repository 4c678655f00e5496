// Stand-in for the Unity engine: the host's physics settings (layer names).
namespace UnityEngine
{
    public static partial class EngineHost
    {
        // Names a layer (slots 8-31 are the project's own) in LayerMask.names.
        public static void SetLayerName(int layer, string name) => LayerMask.names[layer] = name;
    }
}
