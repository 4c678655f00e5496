/*
 * Pause menu actions: resume play, or leave to the main menu.
 */
using ELRITRA.PoolingSystem;
using UnityEngine;

public class PauseMenuView : View
{
    public override void Show(bool useAnimation = true)
    {
        base.Show(useAnimation);
    }

    public override void Hide(bool useAnimation = true)
    {
        base.Hide(useAnimation);
    }

    public void Continue()
    {
        GameplayScreen.Show();
        GameModeBase.TogglePause(false);
    }

    public void MainMenu()
    {
        GameplayScreen.Hide();

        ViewManager.HideAndReset();

        // Everything pooled is returned before the change to scene index 1.
        ObjectPooler.PoolEverything();
        SceneChanger.Change(1);
    }
}
