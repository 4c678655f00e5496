// Stand-in for the Unity engine: Canvas and CanvasGroup.
namespace UnityEngine
{
    // Graphics under a disabled Canvas are not drawn (see EngineUI.OnScreen).
    public sealed class Canvas : Behaviour { }

    public sealed class CanvasGroup : Behaviour
    {
        float m_Alpha = 1f;
        public float alpha { get => m_Alpha; set => m_Alpha = value < 0f ? 0f : value > 1f ? 1f : value; }
    }
}
