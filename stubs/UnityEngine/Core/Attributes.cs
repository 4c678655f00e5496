// Stand-in for the Unity engine: the attributes the game's scripts use.
using System;

namespace UnityEngine
{
    public sealed class SerializeField : Attribute { }
    public sealed class SerializeReference : Attribute { }
    public sealed class HideInInspector : Attribute { }

    public sealed class HeaderAttribute : Attribute
    {
        public readonly string header;
        public HeaderAttribute(string header) => this.header = header;
    }

    /// <summary>
    /// Unity's SpaceAttribute also has a constructor taking a height; this stub has only the
    /// parameterless one.
    /// </summary>
    public sealed class SpaceAttribute : Attribute { }

    public sealed class RangeAttribute : Attribute
    {
        public readonly float min, max;
        public RangeAttribute(float min, float max) { this.min = min; this.max = max; }
    }

    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
    }

    // AddComponent adds the required component first when it is missing.
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public readonly Type type;
        public RequireComponent(Type type) => this.type = type;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DefaultExecutionOrder : Attribute
    {
        public int order { get; }
        public DefaultExecutionOrder(int order) => this.order = order;
    }

    /// <summary>
    /// Unity also defines AfterSceneLoad (value 0, the default when no argument is given),
    /// BeforeSplashScreen and SubsystemRegistration; this stub has only these two values, and its
    /// attribute below always needs an argument.
    /// </summary>
    public enum RuntimeInitializeLoadType { BeforeSceneLoad = 1, AfterAssembliesLoaded }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeLoadType loadType { get; }
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) => this.loadType = loadType;
    }
}
