/*
 * Exercises the menus through clicks, sliders and Escape: the main menu's start, continue and
 * quit, the settings view's volume sliders, resets, tabs and saving, the pause menu and time
 * scale, and the rules of ViewManager and MessageWindow. Saved settings are seeded by writing the
 * per-test prefs file before boot. They are checked by reading that file back, or through
 * PlayerPrefs and the audio mixer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class MenuTests : GameTest
{
    /// <summary>
    /// Reads an exposed mixer parameter in decibels; the tests compare it with 20·log10 of the
    /// slider value, so 0.25 gives about −12.04 dB.
    /// </summary>
    static float Mixer(string name) { Find<SettingsView>().audioMixer.GetFloat(name, out var v); return v; }

    static bool Current<T>() where T : View => ViewManager.GetCurrentView() is T;

    /// <summary>
    /// Each line is key, type and value separated by tabs, written before Boot so that the game
    /// reads it at start.
    /// </summary>
    void Prefs(string lines) => File.WriteAllText(prefsFile, lines);

    [Fact]
    public void MainMenuStartLoadsFirstLevelWithLoadingWidget()
    {
        Boot("MainMenu");
        Assert.True(Shows("MainMenuView/Quit/Text: \"Quit\""));
        Assert.Equal("MenuTheme", MusicManager.instance.GetComponentInChildren<AudioSource>().clip.name);
        // With no saved progress, Continue starts disabled.
        Assert.False(Find<MainMenuView>().continueButton.interactable);

        Play("click Start");
        Assert.True(Shows("LoadingWidget/SceneName: \"SlapFest\""));
        var shown = new List<float>();
        // Samples the loading widget's Progress each 0.02 s frame until SlapFest is active; the
        // number is the text between the first pair of quotes, with the % sign stripped.
        while (SceneManager.GetActiveScene().name != "SlapFest")
        {
            shown.Add(float.Parse(Screen().Single(l => l.Contains("Progress")).Split('"')[1].TrimEnd('%')));
            Play("0.02");
        }
        // There must be more than one sample and each must be higher than the one before; the
        // samples form the failure message.
        Assert.True(shown.Count > 1 && shown.Zip(shown.Skip(1)).All(p => p.First < p.Second), string.Join(",", shown));
        Assert.False(Shows("LoadingWidget"));
        Assert.Null(ViewManager.GetCurrentView());
    }

    [Fact]
    public void ContinueWithSavedProgressOpensThatLevel()
    {
        // Saved progress of 2 completed levels makes Continue open Freeroam.
        Prefs("completed_levels\tint\t2\n");
        Boot("MainMenu");
        Play("click Continue", "0.5");
        Assert.Equal("Freeroam", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void QuitAsksInMessageWindow()
    {
        Boot("MainMenu");
        Play("click Quit", "0.2");
        foreach (var text in new[] { "Header: \"Выход\"", "Info: \"Хотите выйти из игры?\"", "Confirm/Text: \"Да\"", "Cancel/Text: \"Нет\"" })
            Assert.True(Shows("MessageWindow/" + text), text);
        Play("click Cancel");
        // Cancel closes the window without requesting quit and leaves the main menu as it was.
        Assert.False(Shows("MessageWindow") || EngineHost.quitRequested);
        Assert.True(Current<MainMenuView>() && Shows("MainMenuView/Start"));
        Play("click Quit", "click Confirm");
        Assert.True(EngineHost.quitRequested);
    }

    [Fact]
    public void SettingsSetVolumesSaveAndGoBack()
    {
        Boot("MainMenu");
        Play("click Settings", "slide Sfx 0.25");
        Assert.True(Shows("Sfx/Value: \"25%\""));
        Assert.Equal(0.25f, PlayerPrefs.GetFloat(SettingsView.KEY_SFX));
        // The slider at 0.25 saves 0.25 and sets the mixer to about −12.04 dB; the reset button
        // brings back 50%, about −6.02 dB.
        Assert.Equal(20f * MathF.Log10(0.25f), Mixer("sfx.volume"), 3);
        Play("click SfxReset");
        Assert.True(Shows("Sfx/Value: \"50%\""));
        Assert.Equal(20f * MathF.Log10(0.5f), Mixer("sfx.volume"), 3);
        Play("slide Music 0.75");
        Assert.Equal(20f * MathF.Log10(0.75f), Mixer("music.volume"), 3);

        // Closing saves, then tells the HUD and the camera, which rescale their shake.
        PlayerPrefs.SetFloat(SettingsView.KEY_UISHAKE, 0.5f);
        PlayerPrefs.SetFloat(SettingsView.KEY_CAMSHAKE, 0.25f);
        // Escape closes settings; the prefs file then holds the music value, and the impulse gains
        // match the shake values set above: 0.5 for the HUD, 0.25 for both camera listeners.
        Play("Escape", "0.2");
        Assert.True(Current<MainMenuView>() && Shows("MainMenuView/Start") && !Shows("SettingsView"));
        Assert.Contains("settings.audio.music\tfloat\t0.75", File.ReadAllLines(prefsFile));
        Assert.Equal(0.5f, GameplayScreen.instance.GetComponent<CinemachineExternalImpulseListener>().Gain);
        Assert.Equal(0.25f, CameraBehaviour.instance.hitImpulseListener.Gain);
        Assert.Equal(0.25f, CameraBehaviour.instance.knockoutImpulseListener.Gain);
    }

    [Fact]
    public void SavedVolumesReachSlidersAndMixerAtStart()
    {
        Prefs("settings.audio.sfx\tfloat\t0.4\nsettings.audio.music\tfloat\t0.1\n");
        Boot("MainMenu");
        Play("click Settings");
        Assert.True(Shows("Sfx/Value: \"40%\"") && Shows("Music/Value: \"10%\""));
        Assert.Equal(20f * MathF.Log10(0.4f), Mixer("sfx.volume"), 3);
        // 0.1 gives 20·log10(0.1), exactly −20 dB.
        Assert.Equal(-20f, Mixer("music.volume"), 3);
    }

    [Fact]
    public void ResetButtonOnlyAwayFromDefaultAndTabsShowOnePage()
    {
        Boot("MainMenu");
        Play("click Settings");
        // Click returns false here because the button does not respond: the reset button while the
        // volume is at its default, and the tab already selected.
        Assert.False(EngineHost.Click("SfxReset"));
        Play("click ControlsTab");
        Assert.True(Shows("ControlsPage/Title") && !Shows("AudioPage"));
        Assert.False(EngineHost.Click("ControlsTab"));
        Play("click AudioTab");
        Assert.True(Shows("AudioPage/Sfx") && !Shows("ControlsPage"));
        // The page came back enabled: its slider and reset button answer again.
        Play("slide Sfx 0.8", "click SfxReset");
        Assert.Equal(0.5f, PlayerPrefs.GetFloat(SettingsView.KEY_SFX));
        // The group has no third tab, so index 2 throws.
        Assert.Throws<IndexOutOfRangeException>(() => Find<TabUIGroup>().OnTabClicked(2));
    }

    [Fact]
    public void EscapeGoesBackThroughViewsAndOpensThePauseMenuInPlay()
    {
        Boot("MainMenu");
        Play("click Settings", "Escape", "Escape");
        // Two Escapes from settings return to the main menu with nothing left to go back to, and
        // time scale stays 1 outside play.
        Assert.True(Current<MainMenuView>() && !ViewManager.HasLastView());
        Assert.Equal(1f, Time.timeScale);

        // A game mode hides the menu and enters play.
        ViewManager.HideAndReset();
        // In the Game state Escape opens the pause menu at time scale 0; settings opened from it
        // return to it, and the pause holds.
        GameManager.ChangeGameState(GameState.Game);
        Play("Escape");
        Assert.True(Current<PauseMenuView>() && Shows("PauseMenuView/MainMenu/Text"));
        Assert.Equal(0f, Time.timeScale);
        Play("click Settings", "Escape");
        Assert.True(Current<PauseMenuView>());
        Assert.Equal(0f, Time.timeScale);
        // A last Escape closes the pause menu, locks the cursor and restores time scale 1.
        Play("Escape");
        Assert.Null(ViewManager.GetCurrentView());
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void ViewManagerRules()
    {
        Boot("MainMenu");
        // Registering a view a second time throws.
        Assert.Throws<Exception>(() => ViewManager.RegisterView(Find<MainMenuView>()));
        var changes = new List<(View, View)>();
        ViewManager.onViewChanged += (a, b) => changes.Add((a, b));
        // Shown without being remembered, settings leaves no earlier view behind, so ShowLast
        // leaves nothing shown; the two changes are the show and the hide.
        ViewManager.Show<SettingsView>(remember: false);
        ViewManager.ShowLast();
        Assert.Null(ViewManager.GetCurrentView());
        Assert.Equal(2, changes.Count);
        // Views shown with the default remember form the history, so ShowLast from pause returns
        // to settings with the main menu still behind it.
        ViewManager.Show<MainMenuView>();
        ViewManager.Show<SettingsView>();
        ViewManager.Show<PauseMenuView>();
        ViewManager.ShowLast();
        Assert.True(Current<SettingsView>() && ViewManager.HasLastView());
        // HideAndReset hides the current view and clears the history.
        ViewManager.HideAndReset();
        Assert.True(ViewManager.GetCurrentView() == null && !ViewManager.HasLastView());
    }

    [Fact]
    public void MessageWindowRules()
    {
        Boot("MainMenu");
        int confirmed = 0;
        // A window given only a confirm callback shows the confirm button and no cancel.
        MessageWindow.Show("A", "B", "OK", () => confirmed++);
        Play("0.1");
        Assert.True(Shows("Confirm/Text: \"OK\"") && !Shows("Cancel"));
        Play("click Confirm");
        Assert.False(MessageWindow.instance.gameObject.activeSelf);
        // With a 0.1 s fade the window is fully opaque after 0.2 s; a faded Hide keeps it active
        // until the fade ends.
        MessageWindow.Show("A", "C", "OK", null, 0.1f);
        Play("0.2");
        Assert.Equal(1f, MessageWindow.instance.GetComponent<CanvasGroup>().alpha);
        MessageWindow.Hide(0.1f);
        Assert.True(MessageWindow.instance.gameObject.activeSelf);
        Play("0.2");
        Assert.False(MessageWindow.instance.gameObject.activeSelf);
        // Only the first window's confirm callback ran; the second window had none.
        Assert.Equal(1, confirmed);
    }
}
