// The build list and the menu scenes, as the Unity project's scenes would hold them.
using UnityEngine;

static partial class Scenes
{
    public static void Register()
    {
        EngineHost.RegisterScene("TestMission", TestMission);
        EngineHost.RegisterScene("MainMenu", Menu);
        EngineHost.RegisterScene("Menu", Menu);
        EngineHost.RegisterScene("SlapFest", SlapFest);
        EngineHost.RegisterScene("Survival", Survival);
        EngineHost.RegisterScene("Freeroam", Freeroam);
    }

    static void Menu() => new GameObject("MainMenuTrigger").AddComponent<MainMenuTrigger>();
}
