/*
 * Groups the intro, main loop and outro clips for one piece of music.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "MusicInfo", menuName = "Scriptable Objects/MusicInfo")]
public class MusicInfo : ScriptableObject
{
    public AudioClip intro;
    public AudioClip mainLoop;
    public AudioClip outro;
}
