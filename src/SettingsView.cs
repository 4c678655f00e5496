/*
 * Lets the player set SFX and music volume with two sliders, starting from the values stored in
 * PlayerPrefs with a default of 0.5. Each slider change is stored in PlayerPrefs and applied to
 * the audio mixer at once. The stored values are pushed to the sliders in both Awake and Start.
 * Closing the view writes PlayerPrefs to disk and raises OnSettingsSaved.
 */
using System;
using UnityEngine;
using UnityEngine.Audio;

public class SettingsView : View
{
    public static Action OnSettingsSaved;
    public static bool isOpen;
    public FloatSliderElement sfxVolumeSlider, musicVolumeSlider;
    float initialSFXValue, initialMusicValue;
    public AudioMixer audioMixer;

    public static string KEY_SFX = "settings.audio.sfx";
    public static string KEY_MUSIC = "settings.audio.music";
    public static string KEY_CAMSHAKE = "settings.shake.camera";
    public static string KEY_UISHAKE = "settings.shake.ui";

    float lastSFXTest;
    protected override void Awake()
    {
        base.Awake();

        initialSFXValue = PlayerPrefs.GetFloat(KEY_SFX, 0.5f);
        initialMusicValue = PlayerPrefs.GetFloat(KEY_MUSIC, 0.5f);

        sfxVolumeSlider.Setup("Звуки", 1f, 0.5f, 0, 1, (value) => {
            PlayerPrefs.SetFloat(KEY_SFX, value);
            // Turns the linear slider value into decibels for the mixer, so 1 gives 0 dB and 0.5
            // gives about -6 dB.
            audioMixer.SetFloat("sfx.volume", Mathf.Log10(value) * 20f);
            // Limits the test sound to one play per half second while the slider is dragged.
            if (lastSFXTest + 0.5f < Time.time)
            {
                lastSFXTest = Time.time;
                // Plays the test hit 20 units in front of the main camera so it can be heard.
                SFXOneShotters.PlayHitSFX(Camera.main.transform.position + Camera.main.transform.forward * 20f, null);
            }
        });
        musicVolumeSlider.Setup("Музыка", 1f, 0.5f, 0, 1, (value) => {
            PlayerPrefs.SetFloat(KEY_MUSIC, value);
            audioMixer.SetFloat("music.volume", Mathf.Log10(value) * 20f);
        });

        sfxVolumeSlider.valueFormat = "0%";
        sfxVolumeSlider.SetValue(initialSFXValue);
        musicVolumeSlider.valueFormat = "0%";
        musicVolumeSlider.SetValue(initialMusicValue);
    }

    private void Start()
    {
        sfxVolumeSlider.SetValue(initialSFXValue);
        musicVolumeSlider.SetValue(initialMusicValue);
    }

    /// <summary>
    /// Closing the open view saves the settings, then tells their listeners; the hide in Awake
    /// closes nothing.
    /// </summary>
    public override void Hide(bool animate)
    {
        if (canvas.enabled)
        {
            PlayerPrefs.Save();
            OnSettingsSaved?.Invoke();
        }
        base.Hide(animate);
    }
}
