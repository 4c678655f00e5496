/*
 * Main menu actions: start from the first level, continue from saved progress, or quit after a
 * confirmation dialog.
 */
using ELRITRA.Utils;
using UnityEngine;
using UnityEngine.UI;

public class MainMenuView : View
{
    private const string levelProgressKey = "completed_levels";

    public SceneInfo[] levels;
    public Button continueButton;

    private int progress;

    private void Start()
    {
        // Completed-level count from PlayerPrefs. Zero leaves the continue button disabled.
        progress = PlayerPrefs.GetInt(levelProgressKey, 0);
        continueButton.interactable = progress > 0;
    }

    public void ContinueGame()
    {
        // Progress is used as a level index and clamped into range. With 3 levels and progress 5,
        // the level at index 2 loads.
        SceneChanger.Change(levels[Mathf.Clamp(progress, 0, levels.Length-1)].sceneIndex);
        ViewManager.HideAndReset();
    }

    public void StartGame()
    {
        SceneChanger.Change(levels[0].sceneIndex);
        ViewManager.HideAndReset();
    }

    public void QuitGame()
    {
        MessageWindow.Show("Выход", "Хотите выйти из игры?", "Да",  () =>
        {
            Application.Quit();
        }, "Нет", () => {}, 0.1f);
    }
}
