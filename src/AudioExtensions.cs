/*
 * Converts between decibels and linear volume clamped to 0..1: -6 dB gives about 0.5.
 */
using UnityEngine;

public static class AudioExtensions
{
    public static float DecibelToVolume(this float dB)
    {
        return Mathf.Clamp01(Mathf.Pow(10f, dB / 20f));
    }

    public static float VolumeToDecibel(this float volume)
    {
        float refinedVolume = Mathf.Clamp01(volume);
        // Zero maps to -144 dB instead of Log10's negative infinity.
        if (refinedVolume == 0f)
        {
            return -144f;
        }
        
        return 20f * Mathf.Log10(refinedVolume);
    }
}
