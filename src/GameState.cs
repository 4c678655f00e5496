/// <summary>
/// Four values, Intro, MainMenu, Game and Cutscene, numbered 0 to 3 by default.
/// </summary>
public enum GameState
{
    Intro,
    MainMenu,
    Game,
    Cutscene,
}
