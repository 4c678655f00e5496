// Placeholders until the game-mode scenes are built (example/Modes.cs).
static partial class Scenes
{
    static void TestMission() { }
    static void SlapFest() { }
    static void Survival() { }
    static void Freeroam() { }
}
