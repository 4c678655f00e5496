using System;

namespace ELRITRA.Utils
{
    /// <summary>
    /// Marks a field the inspector shows without letting it be edited; no effect at runtime.
    /// </summary>
    public class EditorReadOnlyAttribute : Attribute
    {
    }

    /// <summary>
    /// Marks a method the inspector offers as a button; no effect at runtime.
    /// </summary>
    public class EditorMethodButtonAttribute : Attribute
    {
    }
}
