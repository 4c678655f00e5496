/*
 * Shows a loading canvas with the scene name and a progress bar while SceneChanger loads a scene,
 * and hides it when the load finishes. Update polls the async operation received from the start
 * event to fill the bar and the percentage.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LoadingWidget : MonoBehaviour
{
    Canvas canvas;
    public Text sceneNameLabel;
    public Text progressLabel;
    public Image progressFiller;

    AsyncOperation lastLoad;

    void Awake()
    {
        canvas = GetComponent<Canvas>();

        SceneChanger.OnStartedSceneLoad += OnStartedSceneLoad;
        SceneChanger.OnSceneLoaded += OnSceneLoaded;

        canvas.enabled = false;
    }

    void Update()
    {
        if (lastLoad == null)
        {
            return;
        }

        progressFiller.fillAmount = lastLoad.progress;
        // Progress is in 0..1, so 0.45 is shown as 45%.
        progressLabel.text = $"{lastLoad.progress * 100f:N0}%";
    }

    void OnDestroy()
    {
        SceneChanger.OnStartedSceneLoad -= OnStartedSceneLoad;
        SceneChanger.OnSceneLoaded -= OnSceneLoaded;
    }

    void OnStartedSceneLoad(Scene scene, AsyncOperation operation)
    {
        sceneNameLabel.text = scene.name;
        lastLoad = operation;

        canvas.enabled = true;
    }

    void OnSceneLoaded(Scene scene)
    {
        canvas.enabled = false;
    }
}
