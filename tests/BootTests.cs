/*
 * Boots the main menu and checks its singletons and view, then loads build scene 2 and checks that
 * the systems root and the main menu view survive the switch.
 */
using ELRITRA.PoolingSystem;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class BootTests : GameTest
{
    [Fact]
    public void BootKeepsSystemsAcrossSceneLoadAndShowsMainMenu()
    {
        Boot("MainMenu");
        var systems = ObjectPooler.instance.transform.root.gameObject;
        Assert.NotNull(AnimationInfo.instance);
        Assert.IsType<MainMenuView>(ViewManager.GetCurrentView());
        Assert.NotNull(ObjectPooler.instance);
        Assert.True(Shows("MainMenuView/Start/Text: \"Start\""));

        SceneManager.LoadSceneAsync(2);
        Play("0.5");
        Assert.Equal("Menu", SceneManager.GetActiveScene().name);
        // Unity's overloaded != reports a destroyed object as null, so this fails if the systems
        // root was unloaded with the scene.
        Assert.True(systems != null);
        Assert.IsType<MainMenuView>(ViewManager.GetCurrentView());
    }
}
