using System;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Loads scenes asynchronously by build index and tells listeners when a load starts and ends.
/// </summary>
public static class SceneChanger
{
    public static event Action<Scene, AsyncOperation> OnStartedSceneLoad;
    public static event Action<Scene> OnSceneLoaded;

    public static void Change(int buildIndex)
    {
        var operation = SceneManager.LoadSceneAsync(buildIndex);
        // A single-mode load makes the new scene the active one by the time it completes.
        operation.completed += _ => OnSceneLoaded?.Invoke(SceneManager.GetActiveScene());
        OnStartedSceneLoad?.Invoke(SceneManager.GetSceneByBuildIndex(buildIndex), operation);
    }
}
