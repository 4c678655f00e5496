/*
 * Holds the global game state and broadcasts each change. While in Game or Cutscene, any open view
 * pauses the game mode, and a null current view unpauses it.
 */
using System;
using UnityEngine;

public class GameManager : MonoBehaviour
{
    public static GameState gameState {
        get; private set;
    }

    public static event Action<GameState> OnGameStateChange;

    void Awake() {
        ViewManager.onViewChanged += OnViewChanged;
    }

    void OnDestroy() {
        ViewManager.onViewChanged -= OnViewChanged;
    }

    void OnViewChanged(View previous, View current) {
        // In any other state, view changes leave the pause state untouched.
        if (gameState == GameState.Game || gameState == GameState.Cutscene) {
            bool isPaused = current != null;
            GameModeBase.TogglePause(isPaused);
        }
    }

    public static void ChangeGameState(GameState newState) {
        gameState = newState;
        OnGameStateChange?.Invoke(newState);
    }
}
