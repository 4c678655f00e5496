using System;

namespace ELRITRA.Utils
{
    /// <summary>
    /// A level as the menu lists it: the scene's index in the build list.
    /// </summary>
    [Serializable]
    public class SceneInfo
    {
        public int sceneIndex;
    }
}
