/*
 * Plays one pooled music source at a time and fades sources with a coroutine. Starting a theme or
 * a scene load fades out the current source, and a theme then spawns a fresh one. Fades move
 * volume at one unit per second, and a source that reaches zero is stopped and returned to the
 * pool. Separately, it eases the mixer's sfx.pitch toward the time scale every frame.
 */
using System.Collections;
using ELRITRA.Extensions;
using ELRITRA.PoolingSystem;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;

public class MusicManager : MonoBehaviour
{
    public static MusicManager instance;

    public AudioMixer audioMixer;
    public GameObject musicPlayerPrefab;

    public AudioClip mainMenuTheme;
    public AudioClip[] fightThemes;

    AudioSource currentSource;
    Coroutine volumeFade;

    float pitchValue = 1;

    private void Awake()
    {
        instance = this;
        SceneChanger.OnStartedSceneLoad += OnStartedSceneLoad;
    }

    private void OnDestroy()
    {
        SceneChanger.OnStartedSceneLoad -= OnStartedSceneLoad;
    }

    private void LateUpdate()
    {
        // Closes about 13 percent of the gap per frame at 60 frames per second, so pitch follows
        // time scale changes within a fraction of a second.
        pitchValue = Mathf.Lerp(pitchValue, Time.timeScale, Time.deltaTime * 8);
        audioMixer.SetFloat("sfx.pitch", pitchValue);        
    }

    void OnStartedSceneLoad(Scene scene, AsyncOperation operation)
    {
        StopMusicInternal();
    }

    public static void PlayMenuTheme() => instance?.PlayMenuThemeInternal();
    public static void PlayFightTheme() => instance?.PlayFightThemeInternal();

    /// <summary>
    /// Unlike the play calls, these two need an instance to exist.
    /// </summary>
    public static void StopMusic() => instance.StopMusicInternal();


    public static void ChangeVolume(float volume) => instance.ChangeVolumeInternal(volume);

    void PlayMenuThemeInternal() 
    {
        StopMusicInternal();

        SpawnNewMusicPlayer(mainMenuTheme);
    }
    void PlayFightThemeInternal() 
    {
        StopMusicInternal();

        SpawnNewMusicPlayer(fightThemes.GetRandom());
    }

    void SpawnNewMusicPlayer(AudioClip music)
    {
        GameObject spawnedMusicPlayer = ObjectPooler.GetFromPool(musicPlayerPrefab, Vector3.zero, Quaternion.identity, transform);
        currentSource = spawnedMusicPlayer.GetComponent<AudioSource>();
        currentSource.clip = music;
        // Resets to full volume, since a pooled player may come back after fading to zero.
        currentSource.volume = 1;
        currentSource.Play();
    }

    void StopMusicInternal()
    {
        if(currentSource != null)
        {            
            // A volume change still under way on this source gives way to the fade-out.
            if (volumeFade != null)
            {
                StopCoroutine(volumeFade);
            }
            // The fade-out is not kept in volumeFade, so later volume changes on a new source
            // leave it running.
            StartCoroutine(FadeSource(currentSource, 0));
        }
        currentSource = null;
    }

    void ChangeVolumeInternal(float volume)
    {
        if (currentSource != null)
        {
            if (volumeFade != null)
            {
                StopCoroutine(volumeFade);
            }
            volumeFade = StartCoroutine(FadeSource(currentSource, volume));
        }
    }

    IEnumerator FadeSource(AudioSource source, float volume)
    {
        // Steps by the frame time until within one step, then snaps to the target; fading from 1
        // to 0 takes about one second.
        while(Mathf.Abs(volume - source.volume) > Time.deltaTime)
        {
            source.volume = Mathf.MoveTowards(source.volume, volume, Time.deltaTime);
            yield return null;
        }

        source.volume = volume;

        if (source.volume == 0)
        {
            source.Stop();
            
            ObjectPooler.ReturnToPool(source.gameObject);
        }
    }
}
