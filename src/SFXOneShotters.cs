/*
 * Static entry points that play one-shot sound prefabs by taking them from the object pooler at a
 * position. Each category method picks a random variant from its array and passes it to SpawnSFX.
 * SpawnSFX parents the sound to the given transform, or to this object. PlayCustomSFX instead
 * pools the universal prefab, sets its spatial blend and plays the supplied clip.
 */
using UnityEngine;
using ELRITRA.Extensions;
using ELRITRA.PoolingSystem;

public class SFXOneShotters : MonoBehaviour
{
    public static SFXOneShotters instance;

    public GameObject sfxUniversal;
    public GameObject[] sfxHitVariants;
    public GameObject[] sfxSwingVariants;
    public GameObject[] sfxBlockVariants;
    public GameObject[] sfxGruntVariants;
    public GameObject[] sfxDeathVariants;
    public GameObject[] sfxFootstepVariants;

    void Awake() => instance = this;

    public static void PlayHitSFX(Vector3 position, Transform parent = null) {
        // Each category method returns quietly when no SFXOneShotters has awoken.
        if (instance == null) {
            return;
        }

        SpawnSFX(instance.sfxHitVariants.GetRandom(), position, parent);
    }

    public static void PlayBlockedSFX(Vector3 position, Transform parent = null) {
        if (instance == null) {
            return;
        }

        SpawnSFX(instance.sfxBlockVariants.GetRandom(), position, parent);
    }

    public static void PlaySwingSFX(Vector3 position, Transform parent = null) {
        if (instance == null) {
            return;
        }

        SpawnSFX(instance.sfxSwingVariants.GetRandom(), position, parent);
    }

    public static void PlayGruntSFX(Vector3 position, Transform parent = null) {
        if (instance == null) {
            return;
        }

        SpawnSFX(instance.sfxGruntVariants.GetRandom(), position, parent);
    }

    public static void PlayDeathSFX(Vector3 position, Transform parent = null) {
        if (instance == null) {
            return;
        }

        SpawnSFX(instance.sfxDeathVariants.GetRandom(), position, parent);
    }

    public static void PlayFootstepSFX(Vector3 position, Transform parent = null) {
        if (instance == null) {
            return;
        }

        SpawnSFX(instance.sfxFootstepVariants.GetRandom(), position, parent);
    }

    static void SpawnSFX(GameObject sfx, Vector3 position, Transform parent) {
        // The parent test uses Unity's object truth check, so a destroyed parent falls back to
        // this object just like null.
        ObjectPooler.GetFromPool(sfx, position, Quaternion.identity, parent ? parent : instance.transform);
    }

    public static void PlayCustomSFX(AudioClip clip, bool is3DSound, Vector3 position, Transform parent = null) {
        SFXOneShot sfx = ObjectPooler.GetFromPool(instance.sfxUniversal, position, Quaternion.identity, parent ? parent : instance.transform).GetComponent<SFXOneShot>();
        // A spatial blend of 1 makes the clip fully positional, and 0 plays it flat in 2D.
        sfx.source.spatialBlend = is3DSound ? 1 : 0;
        sfx.PlayClip(clip);
    }
}
