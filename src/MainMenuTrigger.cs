using UnityEngine;

/// <summary>
/// Invokes menu trigger if an actor is near.
/// </summary>
public class MainMenuTrigger : MonoBehaviour
{
    void Awake()
    {
        GameManager.ChangeGameState(GameState.MainMenu);
        // Entering this scene forces the main menu state and view.
        ViewManager.Show<MainMenuView>(remember: true);
        MusicManager.PlayMenuTheme();
    }
}
