/*
 * Shows or hides the gameplay canvas through a static instance. It also scales the Cinemachine
 * impulse listener's gain by the saved UI shake factor, which defaults to 1. The gain set on the
 * component is captured once in Awake, and every settings save multiplies that captured value
 * again.
 */
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GameplayScreen : MonoBehaviour
{
    public static GameplayScreen instance;

    Canvas canvas;

    CinemachineExternalImpulseListener m_impulseListener;
    float maxHitImpulseGain;
    CinemachineExternalImpulseListener impulseListener => m_impulseListener ?? (m_impulseListener = GetComponent<CinemachineExternalImpulseListener>());

    void Awake()
    {
        SettingsView.OnSettingsSaved += OnSettingsSaved;

        canvas = GetComponent<Canvas>();
        instance = this;
        Hide();

        // Captured before any scaling, so repeated saves scale from the original gain and not from
        // the last scaled one.
        maxHitImpulseGain = impulseListener.Gain;
        impulseListener.Gain = maxHitImpulseGain * PlayerPrefs.GetFloat(SettingsView.KEY_UISHAKE, 1f);
    }

    void OnDestroy()
    {
        SettingsView.OnSettingsSaved -= OnSettingsSaved;
    }

    void Update()
    {

    }

    void OnSettingsSaved()
    {
        impulseListener.Gain = maxHitImpulseGain * PlayerPrefs.GetFloat(SettingsView.KEY_UISHAKE, 1f);
    }

    public static void Show()
    {
        instance.canvas.enabled = true;
    }

    public static void Hide()
    {
        instance.canvas.enabled = false;
    }
}
